/*
 * Puts a ramp texture on every child of brain_bone and resets their _ColorIndex to 0. The texture
 * is named after this GameObject, or after nameLut when the flag on the PickLut attached to
 * "FlipLUT" is set. FlipIt toggles that flag and turns each "lutBT"-tagged object 180 degrees
 * about z.
 */
using UnityEngine;


public class PickLut : MonoBehaviour
{
    public string nameLut;
    public bool flip ;

    private GameObject[] respawns;  

    public void Lut()
    {
        GameObject parent = GameObject.Find("brain_bone");
        Texture2D objTexture;
        objTexture = new Texture2D(256, 24);
        Destroy(objTexture);
        string slideName = name.ToString();


        flip = getFlip();
        Debug.Log(flip);
        if (! flip){ objTexture = (Texture2D)Resources.Load<Texture2D>(slideName);}
        else{ objTexture = (Texture2D)Resources.Load<Texture2D>(nameLut);}

        foreach (Transform child in parent.transform)
        {
            child.GetComponent<Renderer>().material.SetTexture("_RampTex", objTexture);
            child.GetComponent<Renderer>().material.SetFloat("_ColorIndex", 0);
        }
    }

    public void FlipIt(){

        if (! flip){flip = true;}
        else {flip = false;}

        if (respawns == null)
        {
        // Tagged objects are found once and cached, so objects tagged later are not rotated.
        respawns = GameObject.FindGameObjectsWithTag("lutBT");
        }
        foreach (GameObject respawn in respawns)
        {

            respawn.transform.Rotate(0, 0, 180);
 
        }
    }

    public bool getFlip(){
        PickLut foo = GameObject.Find("FlipLUT").GetComponent<PickLut>();
        return foo.flip;
   
    }
}
