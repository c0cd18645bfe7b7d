using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Renders the attached camera into a new Texture2D at a fixed interval and shows it on the
/// RawImage.
/// </summary>
public class Moniter : MonoBehaviour
{
    [SerializeField] private RawImage display;
    [SerializeField] private Camera cam;
    [SerializeField] private float cam_ratio = 1f;
    [SerializeField]private float rate = 20f;
    [SerializeField] private bool AutoPlay = true;
    bool onPlay = true;
    Coroutine onDisplay;
    Texture2D shown;

    // Start is called before the first frame update
    void Start()
    {
        cam = GetComponent<Camera>();
        // The camera found on this object replaces any camera assigned in the inspector.
        cam.aspect = cam_ratio;
        if (AutoPlay)
        {
            StartMonitoring();
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void StartMonitoring()
    {
        // Stopping first keeps only one capture coroutine running when this is called repeatedly.
        StopMonitoring();
        onPlay = true;
        onDisplay = StartCoroutine(OnDisplay());
    }

    public void StopMonitoring()
    {
        if(onDisplay != null)
        {
            StopCoroutine(onDisplay);
        }
        onPlay = false;
    }


    IEnumerator OnDisplay()
    {
        while (onPlay)
        {
            // The wait is rate/60 seconds in real time; the default 20 gives about a third of a
            // second, about three frames per second.
            yield return new WaitForSecondsRealtime(rate/60f);
            // The image shown until now is destroyed once the new one replaces it.
            if (shown != null)
            {
                Destroy(shown);
            }
            display.texture = shown = RTImage();
        }
    }


    /// <summary>
    /// Needs cam.targetTexture set; the active render texture is restored afterwards so other
    /// rendering is not affected.
    /// </summary>
    Texture2D RTImage()
    {
        RenderTexture activeRenderTexture = RenderTexture.active;
        RenderTexture.active = cam.targetTexture;
        cam.Render();
        // A new texture is allocated on every call; OnDisplay destroys the one it replaces.
        Texture2D image = new Texture2D(cam.targetTexture.width, cam.targetTexture.height);
        image.ReadPixels(new Rect(0, 0, cam.targetTexture.width, cam.targetTexture.height), 0, 0);
        image.Apply();
        RenderTexture.active = activeRenderTexture;
        return image;
    }

}
