/*
 * Copies the threshold and colour-index values from two slider label objects into the material of
 * every child of brain_bone. ResetAll sets both labels and all materials back to 0.05 and 0.
 */
using UnityEngine;

public class ChangeShader : MonoBehaviour
{
    public void changeShaderVal() {
        float CutOffThreshold = GameObject.Find("Txt_threshold").GetComponent<SliderValueToText>().GetValue();
        float ColorIndex = GameObject.Find("Txt_ColorIndex").GetComponent <SliderValueToText>().GetValue();
        foreach (Transform child in GameObject.Find("brain_bone").transform)
        {
            Renderer spriteRenderer = child.GetComponent<Renderer>();
            // Each child needs a Renderer, and these property names must match those declared by
            // the slices' shader.
            spriteRenderer.material.SetFloat("_CutOffThreshold", CutOffThreshold);
            spriteRenderer.material.SetFloat("_ColorIndex", ColorIndex);
        }
    }

    public void ResetAll () 
    {
        GameObject.Find("Txt_threshold").GetComponent<SliderValueToText>().SetValue(0.05f);
        GameObject.Find("Txt_ColorIndex").GetComponent<SliderValueToText>().SetValue(0);
        foreach (Transform child in GameObject.Find("brain_bone").transform)
        {
            Renderer spriteRenderer = child.GetComponent<Renderer>();
            spriteRenderer.material.SetFloat("_CutOffThreshold", 0.05f);
            spriteRenderer.material.SetFloat("_ColorIndex", 0);
        }
    }
}
