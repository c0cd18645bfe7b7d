using UnityEngine;
using System.Collections;

// load image from an URL
// make an plane object with this script

public class ImageLoaderURL : MonoBehaviour {
    public string url  = "https://i.pinimg.com/originals/9e/1d/d6/9e1dd6458c89b03c506b384f537423d9.jpg" ;
    public Renderer thisRenderer;

    // Use this for initialization
    void Start () {
        // The red tint marks the plane as loading until the download finishes and turns it white.
        StartCoroutine (LoadFromLikeCoroutine ());
        thisRenderer.material.color = Color.red;

    }

    IEnumerator LoadFromLikeCoroutine(){
    Debug.Log ("Loading ....");
    WWW wwwLoader = new WWW(url);
    yield return wwwLoader;
    Debug.Log ("Loaded");
    thisRenderer.material.color = Color.white;
    // The texture is applied only after the download yields, after the white reset.
    thisRenderer.material.mainTexture = wwwLoader.texture;
    wwwLoader.Dispose();

    }
}
