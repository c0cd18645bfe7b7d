/*
 * Three button handlers that swap the colour ramp on every direct child of brain_bone. Each loads
 * a different lut resource, sets it as _RampTex on the child's material and resets _ColorIndex to
 * 0. Every direct child needs a Renderer, or GetComponent returns null and the loop throws.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectLut : MonoBehaviour
{

    public void PickLut4()
    {
        GameObject model = GameObject.Find("brain_bone");
        Texture2D tex_lut = new Texture2D(256, 24);
        Destroy(tex_lut);
        tex_lut = Resources.Load<Texture2D>("lut4");
        foreach (Transform child in model.transform)
        {
            // Renderer.material gives each child its own instance, so only these objects change,
            // not other users of the shared material.
            child.GetComponent<Renderer>().material.SetTexture("_RampTex", tex_lut);
            child.GetComponent<Renderer>().material.SetFloat("_ColorIndex", 0);
        }
    }

    public void PickLut5()
    {
        GameObject model = GameObject.Find("brain_bone");
        Texture2D tex_lut = new Texture2D(256, 24);
        Destroy(tex_lut);
        tex_lut = Resources.Load<Texture2D>("lut5");
        foreach (Transform child in model.transform)
        {
            child.GetComponent<Renderer>().material.SetTexture("_RampTex", tex_lut);
            child.GetComponent<Renderer>().material.SetFloat("_ColorIndex", 0);
        }
    }

    public void PickLut6()
    {
        GameObject model = GameObject.Find("brain_bone");
        Texture2D tex_lut = new Texture2D(256, 24);
        Destroy(tex_lut);
        tex_lut = Resources.Load<Texture2D>("lut6");
        foreach (Transform child in model.transform)
        {
            child.GetComponent<Renderer>().material.SetTexture("_RampTex", tex_lut);
            child.GetComponent<Renderer>().material.SetFloat("_ColorIndex", 0);
        }
    }

}
