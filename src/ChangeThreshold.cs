/*
 * Trigger button that raises or lowers the cut-off threshold in the tt-tagged text by 0.05, or
 * resets it to 0.05, depending on how. The result goes into the material of every slide-tagged
 * slice, into the label text and back into the tt text. That text carries the value from one press
 * to the next.
 */
using System;
using UnityEngine;

public class ChangeThreshold : MonoBehaviour
{
    public string how = "";
    private decimal default_threshold = (decimal)0.05;
    Material originalMat;
    public Color color1;
    public Color color2;

    void Start()
    {

        originalMat = GetComponent<Renderer>().material;

        color1 = originalMat.color;
        color2 = originalMat.color;
        color2.r = 0;

    }
    void OnTriggerExit()
    {

        TextMesh thresholdtx = (TextMesh)GameObject.FindWithTag("tt").GetComponent(typeof(TextMesh));
        // Convert.ToDecimal throws if the text is not a number. Decimal keeps the 0.05 steps
        // exact, so repeated presses do not drift.
        default_threshold = Convert.ToDecimal(thresholdtx.text);
        GameObject[] pointCubes = null;
        pointCubes = GameObject.FindGameObjectsWithTag("slide");

        // Text outside 0 to 1 falls back to 0.05 before the step is applied.
        if (default_threshold > 1 || default_threshold < 0)
            default_threshold = (decimal)0.05;
        switch (how)
        {

            case "+":
                // Stepping only from 0.95 or below keeps the result at most 1: 0.95 becomes 1.00,
                // while 0.97 stays unchanged.
                if (default_threshold <= (decimal)0.95)
                    default_threshold = Math.Round(default_threshold + (decimal)0.05, 2);
                break;
            case "-":
                if (default_threshold >= (decimal)0.05)
                    default_threshold = Math.Round(default_threshold - (decimal)0.05, 2);
                break;
            case "reset":
                default_threshold = (decimal)0.05;
                break;
        }
        foreach (GameObject c in pointCubes)
        {
            c.GetComponent<SpriteRenderer>().material.SetFloat("_CutOffThreshold", (float)default_threshold);
        }

        TextMesh labeltx = (TextMesh)GameObject.FindWithTag("label").GetComponent(typeof(TextMesh));
        labeltx.text = "Threshold = " + default_threshold.ToString();
        if (default_threshold < 0)
            thresholdtx.text = "0";
        else if (default_threshold > 1)
            thresholdtx.text = "1";
        else
            thresholdtx.text = default_threshold.ToString();
        gameObject.GetComponent<Renderer>().material.color = color1;

    }
    
        void OnTriggerEnter() {
        gameObject.GetComponent<Renderer>().material.color = color2;
    }
}
