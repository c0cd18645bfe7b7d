/*
 * Handlers for UI controls that restyle and move a stack of renderers tagged "slide", many of them
 * children of the object named "brain_bone". The two threshold handlers write the _CutOffThreshold
 * and _CutOffThresholdMin shader floats and call each other to keep their sliders apart, sharing
 * the keepingGap flag while they do. ChnageLUT steps through 28 ramp textures loaded from
 * Resources, and ChangeLUTVaule sets an index within the current one. Other handlers reset and
 * zoom brain_bone, shift the rulers, swap slide shaders while keeping two toggles in step, and
 * save a screenshot through NativeGallery. Scene objects are looked up by name on every call, so a
 * renamed or missing object makes that handler throw.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MoveViewer : MonoBehaviour
{

    /// <summary>
    /// ChnageLUT sets this slider back to 0 after each texture change, matching the _ColorIndex
    /// reset it applies to the slides.
    /// </summary>
    public Slider sliderUI;
    public GameObject Canvas1;
    /// <summary>
    /// Sound played by Saving when a screenshot is requested.
    /// </summary>
    public AudioClip clip;

    /// <summary>
    /// Index from 1 to 28 of the ramp texture that the next ChnageLUT call loads. It advances after
    /// each call and wraps from 28 to 1, so with the start value 2 the first call loads "lut2".
    /// </summary>
    public int currentLUT = 2;

    /// <summary>
    /// Refilled by FindGameObjectsWithTag on each threshold or texture call, so it holds only the
    /// active slides found by the latest such call.
    /// </summary>
    public GameObject[] slides;

    /// <summary>
    /// Shaders put on slide materials: switchShader picks NormalShader or CrossSectionShader, and
    /// switchNormalMap picks CrossSectionShaderNoBump or CrossSectionShader.
    /// </summary>
    public Shader CrossSectionShader, NormalShader, CrossSectionShaderNoBump;

    /// <summary>
    /// Whether the rulers are in their shifted position; only StartDrawing flips it.
    /// </summary>
    public bool drawing { get; private set; }

    /// <summary>
    /// Light turned off with the NormalShader view and back on with the cross-section view.
    /// </summary>
    public Light l;

    /// <summary>
    /// ChnageLUT overwrites this with the "indexNumber" object, whose Text shows the texture index
    /// just loaded.
    /// </summary>
    public GameObject currentlutindex;

    public GameObject[] list;

    /// <summary>
    /// Shared by MoveThreshold and MoveThreshold_min. It is set only around the calls in which one
    /// handler moves the other's slider, and cleared right after.
    /// </summary>
    bool keepingGap;

    void Start()
    {
        // Unity ignores targetFrameRate while vSyncCount is above 0, so vsync is turned off first
        // for the 12 frames per second cap to take effect.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 12;
    }

    // Update is called once per frame
    void Update()
    {
        // Re-applies the 12 fps cap each frame in case anything else has set a different target.
        if(Application.targetFrameRate != 12)
        {
            Application.targetFrameRate = 12;
        }


    }

    /// <summary>
    /// Sets Viewer1's world z to the slider value and moves "cross" along its local y by half of
    /// it, so z = 0.4 puts cross at local y 0.2. Viewer1's x and y are kept.
    /// </summary>
    public void MoveViewer1(float z)
    {
        GameObject viewer1 = GameObject.Find("Viewer1");
        viewer1.transform.position = new Vector3(viewer1.transform.position.x, viewer1.transform.position.y, z);

        // The cross object is optional, but a missing Viewer1 makes the call throw.
        if (GameObject.Find("cross") != null)
        {
            GameObject.Find("cross").transform.localPosition = new Vector3(0, z / 2, 0);
        }
    }

    /// <summary>
    /// Writes t as _CutOffThreshold on every slide, after first pushing the MoveThreshold2 slider
    /// so it stays above t.
    /// </summary>
    public void MoveThreshold(float t)
    {
        //first handle enforcement and correction of logic between two sliders
        if (GameObject.Find("MoveThreshold2") != null)
        {
            float temp = GameObject.Find("MoveThreshold2").GetComponent<Slider>().value;
            // With the other slider at 1.0 and t at 0.99 or more, the other slider is held at 1.0
            // and the value written becomes 0.95, although this slider itself is not moved.
            // Otherwise, when the other slider is no more than 0.05 above t, or is below it, it is
            // raised to t + 0.05. For example, t = 0.5 with the other slider at 0.52 raises it to
            // 0.55.
            if(temp >= 1.0f && t >= 0.99)
            {
                MoveThreshold_min(1.0f);
                GameObject.Find("MoveThreshold2").GetComponent<Slider>().value = 1.0f;
                t = 0.95f;
            }
            else if(!keepingGap && temp - t <= 0.05f && t >= 0.0f)
            {
                // Raising the lower slider to t + 0.05 calls MoveThreshold_min, directly and through
                // the slider write; keepingGap stops those nested calls from keeping the gap again.
                keepingGap = true;
                MoveThreshold_min(t + 0.05f);
                GameObject.Find("MoveThreshold2").GetComponent<Slider>().value = t + 0.05f;
                keepingGap = false;
            }
        }

        //after the logic stuff, apply to slides.
        slides = GameObject.FindGameObjectsWithTag("slide");

        // Accessing Renderer.material gives each slide its own material instance, so the value is
        // set per slide.
        foreach (GameObject slide in slides)
        {
            slide.GetComponent<Renderer>().material.SetFloat("_CutOffThreshold", t);
        }

        // Iterating brain_bone's transform also reaches its direct children that are inactive,
        // which FindGameObjectsWithTag skips. Active tagged children get the same value twice.
        foreach (Transform child in GameObject.Find("brain_bone").transform)
        {
            if(child.tag == "slide")
            {
                child.GetComponent<Renderer>().material.SetFloat("_CutOffThreshold", t);
            }
        }


    }

    /// <summary>
    /// Writes t as _CutOffThresholdMin on every slide, after flooring t and nudging the
    /// MoveThreshold slider down when the two come close.
    /// </summary>
    public void MoveThreshold_min(float t)
    {
        // do logic

        float temp = GameObject.Find("MoveThreshold").GetComponent<Slider>().value;

        // With the other slider at 0, t is floored at 0.05, so in that case the written minimum
        // never reaches 0.
        if (temp == 0.0f && t <= 0.05)
        {
            t = 0.05f;
        }
        else if (!keepingGap && t - temp <= 0.05f && t >= 0.05f)
        {
            keepingGap = true;
            // The other slider drops 0.05 from its own current value, not from t. For example, t =
            // 0.3 with the other slider at 0.28 moves it to 0.23. This runs only when t is 0.05 or
            // more and at most 0.05 above the other slider.
            MoveThreshold(temp - 0.05f);
            GameObject.Find("MoveThreshold").GetComponent<Slider>().value = temp - 0.05f;
            keepingGap = false;
        }
      
        slides = GameObject.FindGameObjectsWithTag("slide");

        foreach (GameObject slide in slides)
        {
            slide.GetComponent<Renderer>().material.SetFloat("_CutOffThresholdMin", t);
        }

        foreach (Transform child in GameObject.Find("brain_bone").transform)
        {
            if (child.tag == "slide")
            {
                child.GetComponent<Renderer>().material.SetFloat("_CutOffThresholdMin", t);
            }
        }
    }

    /// <summary>
    /// Loads the ramp texture for currentLUT and shows that index in the "indexNumber" text. It
    /// then puts the texture on every slide with _ColorIndex reset to 0, advances currentLUT and
    /// zeroes sliderUI.
    /// </summary>
    public void ChnageLUT()
    {
        string lutname = "lut11";

        // Indices 1 to 6 map to single-digit names and 7 to 28 map to the longer names. Both 7 and
        // any out-of-range index give "lut11".
        switch (currentLUT)
        {
            case 1:
                lutname = "lut1";
                break;
            case 2:
                lutname = "lut2";
                break;
            case 3:
                lutname = "lut3";
                break;
            case 4:
                lutname = "lut4";
                break;
            case 5:
                lutname = "lut5";
                break;
            case 6:
                lutname = "lut6";
                break;
            case 7:
                lutname = "lut11";
                break;
            case 8:
                lutname = "lut12";
                break;
            case 9:
                lutname = "lut21";
                break;
            case 10:
                lutname = "lut22";
                break;
            case 11:
                lutname = "lut31";
                break;
            case 12:
                lutname = "lut32";
                break;
            case 13:
                lutname = "lut41";
                break;
            case 14:
                lutname = "lut42";
                break;
            case 15:
                lutname = "lut61";
                break;
            case 16:
                lutname = "lut62";
                break;
            case 17:
                lutname = "lut63";
                break;
            case 18:
                lutname = "lut64";
                break;
            case 19:
                lutname = "lut71";
                break;
            case 20:
                lutname = "lut72";
                break;
            case 21:
                lutname = "lut81";
                break;
            case 22:
                lutname = "lut82";
                break;
            case 23:
                lutname = "lut91";
                break;
            case 24:
                lutname = "lut92";
                break;
            case 25:
                lutname = "lut101";
                break;
            case 26:
                lutname = "lut102";
                break;
            case 27:
                lutname = "lut111";
                break;
            case 28:
                lutname = "lut112";
                break;
            default:
                lutname = "lut11";
                break;
        }

        currentlutindex = GameObject.Find("indexNumber");
        // The number shown is the index used by this call, before the increment below, so it names
        // the texture now on screen.
        currentlutindex.GetComponent<Text>().text = currentLUT.ToString();


        GameObject parent = GameObject.Find("brain_bone");
        Texture2D objTexture;
        objTexture = new Texture2D(256, 24);
        Destroy(objTexture);
        // Resources.Load replaces the texture created and destroyed above. The resource name has
        // to match a texture under a Resources folder.
        objTexture = (Texture2D)Resources.Load<Texture2D>(lutname);

        slides = GameObject.FindGameObjectsWithTag("slide");

        foreach (GameObject slide in slides)
        {
            slide.GetComponent<Renderer>().material.SetTexture("_RampTex", objTexture);
            // Each new ramp starts at index 0, matching sliderUI being set to 0 at the end.
            slide.GetComponent<Renderer>().material.SetFloat("_ColorIndex", 0);
        }

        foreach (Transform child in parent.transform)
        {
            if (child.tag == "slide")
            {
                child.GetComponent<Renderer>().material.SetTexture("_RampTex", objTexture);
                child.GetComponent<Renderer>().material.SetFloat("_ColorIndex", 0);
            }
        }

        Debug.Log("lut name = "+ lutname);

        // Wraps after 28, so repeated presses cycle through all 28 textures in order.
        currentLUT++;
        if (currentLUT > 28)
        {
            currentLUT = 1;
        }
        sliderUI.value = 0;
    }


    /// <summary>
    /// Writes the slider value v as _ColorIndex on every slide, reaching both the tagged objects
    /// and the tagged children of brain_bone. ChnageLUT sets the same property back to 0.
    /// </summary>
    public void ChangeLUTVaule(float v)
    {
        slides = GameObject.FindGameObjectsWithTag("slide");
        foreach (GameObject slide in slides)
        {
            slide.GetComponent<Renderer>().material.SetFloat("_ColorIndex", v);
        }

        foreach (Transform child in GameObject.Find("brain_bone").transform)
        {
            if (child.tag == "slide")
            {
                child.GetComponent<Renderer>().material.SetFloat("_ColorIndex", v);
            }
        }
    }

    /// <summary>
    /// Toggles the rulers. Showing and hiding them shift localPosition by the same amounts, so the
    /// two moves cancel out.
    /// </summary>
    public void StartDrawing()
    {
        drawing = !drawing;

        GameObject ruller1 = GameObject.Find("ruler1");
        GameObject ruller2 = GameObject.Find("ruler2");

        Debug.Log(GameObject.Find("p"));

        // Each toggle adds fixed offsets rather than setting positions, so any other moves made to
        // the rulers between calls are kept.
        if (drawing)
        {
            ruller1.transform.localPosition += new Vector3(-9f, 0, 0);
            ruller2.transform.localPosition += new Vector3(2.5f, 0, 0);
        }
        else
        {
            ruller1.transform.localPosition += new Vector3(9f, 0, 0);
            ruller2.transform.localPosition += new Vector3(-2.5f, 0, 0);
        }
    }

    /// <summary>
    /// The capture coroutine waits for the end of this frame, so the clip starts playing before the
    /// screenshot is taken.
    /// </summary>
    public void Saving()
    {
        StartCoroutine(TakeScreenshotAndSave());
        AudioSource.PlayClipAtPoint(this.clip, Vector3.zero);
    }

    IEnumerator CaptureIt()
    {
        string timeStamp = System.DateTime.Now.ToString("dd-MM-yyyy-HH-mm-ss");
        ScreenCapture.CaptureScreenshot("Screenshot" + timeStamp + ".png");

        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Reads the finished frame into a screen-sized RGB24 texture and passes it to NativeGallery
    /// for the "DICOM_Captures" album under a time-stamped name. The save result is only logged.
    /// </summary>
    IEnumerator TakeScreenshotAndSave()
    {
        // Wait until the end of the frame to ensure everything is rendered
        yield return new WaitForEndOfFrame();

        // Create a texture the size of the screen
        Texture2D screenTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);

        // Read the screen pixels
        screenTexture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        // Apply uploads the pixels just read into the texture before it is handed on.
        screenTexture.Apply();

        // Generate a unique filename
        string filename = "DICOM_Capture_" + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".png";

        // Save to the device's gallery using NativeGallery
        Debug.Log("Permission result: " + NativeGallery.SaveImageToGallery(screenTexture, "DICOM_Captures", filename, null));
        // Frees the screen-sized texture once the save call has returned, so repeated captures do
        // not pile up in memory.
        Destroy(screenTexture);
    }

    /// <summary>
    /// Puts brain_bone back at world position (1, 1, 5) with uniform scale 3 and no rotation. Scale
    /// 3 lies inside the range the zoom handlers clamp to.
    /// </summary>
    public void ResetCube()
    {
        GameObject cube = GameObject.Find("brain_bone");

        cube.transform.position = new Vector3(1f, 1f, 5f);
        cube.transform.localScale = new Vector3(3f, 3f, 3f);
        cube.transform.rotation = Quaternion.Euler(0, 0, 0);
    }

    /// <summary>
    /// Grows brain_bone's scale by 0.5 per call, reading only the x component; at the clamps any
    /// non-uniform scale is replaced by a uniform one. From 3 it goes to 3.5. At 5.5 or more it is
    /// set to 5.4, so from 5.4 a call gives 5.9 and the next call sets 5.4 again.
    /// </summary>
    public void ZoomIn()
    {
        GameObject cube = GameObject.Find("brain_bone");
        if (cube.transform.localScale.x >= 5.5f)
        {
            cube.transform.localScale = new Vector3(5.4f, 5.4f, 5.4f);
        }
        else if (cube.transform.localScale.x <= 0.1f)
        {
            cube.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
        }
        else
        {
            float temp = 0.5f;
            cube.transform.localScale += new Vector3(temp, temp, temp);
        }
    }
    /// <summary>
    /// Shrinks the scale by 0.5 per step with the same clamps as ZoomIn. A step that would take it
    /// to 0.1 or below sets it to 0.2.
    /// </summary>
    public void ZoomOut()
    {
        GameObject cube = GameObject.Find("brain_bone");
        // A scale of 5.5 or more first snaps to 5.4; otherwise each step subtracts 0.5, so 3
        // becomes 2.5.
        if (cube.transform.localScale.x >= 5.5f)
        {

            cube.transform.localScale = new Vector3(5.4f, 5.4f, 5.4f);
        }
        else if (cube.transform.localScale.x <= 0.6f)
        {
            cube.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
        }
        else
        {
            float temp = -0.5f;
            cube.transform.localScale += new Vector3(temp, temp, temp);
        }
    }

    /// <summary>
    /// Switches slides between NormalShader with the light off (orig true) and CrossSectionShader
    /// with the light on. It first clears the "noNormalMap" toggle, so the no-bump mode is turned
    /// off whenever this view is chosen. Setting Toggle.isOn raises that toggle's onValueChanged
    /// event, so any listeners on "viewOrig" and "noNormalMap" also run.
    /// </summary>
    public void switchShader(bool orig)
    {
        list = GameObject.FindGameObjectsWithTag("slide");

        GameObject b = GameObject.Find("noNormalMap");

        if (b.GetComponent<Toggle>().isOn)
        {
            foreach (GameObject Obj in list)
            {
                Obj.GetComponent<Renderer>().material.shader = CrossSectionShader;
            }

            b.GetComponent<Toggle>().isOn = false;
        }

        GameObject a = GameObject.Find("viewOrig");

        if (orig)
        {
            foreach (GameObject Obj in list)
            {
                Obj.GetComponent<Renderer>().material.shader = NormalShader;
            }

            a.GetComponent<Toggle>().isOn = true;
            l.enabled = false;
        }
        else
        {

            foreach (GameObject Obj in list)
            {
                Obj.GetComponent<Renderer>().material.shader = CrossSectionShader;
            }

            a.GetComponent<Toggle>().isOn = false;
            l.enabled = true;
        }

    }

    /// <summary>
    /// Mirrors switchShader: it first clears "viewOrig" if that is on. It then gives every slide
    /// CrossSectionShaderNoBump when addMap is true, or CrossSectionShader when false, and sets
    /// "noNormalMap" to match. Unlike switchShader, it leaves the light as it is.
    /// </summary>
    public void switchNormalMap(bool addMap)
    {
        list = GameObject.FindGameObjectsWithTag("slide");

        GameObject c = GameObject.Find("viewOrig");
        if (c.GetComponent<Toggle>().isOn)
        {
            foreach (GameObject Obj in list)
            {
                Obj.GetComponent<Renderer>().material.shader = CrossSectionShader;
            }
            c.GetComponent<Toggle>().isOn = false;
        }

        GameObject b = GameObject.Find("noNormalMap");
        if (addMap)
        {
            foreach (GameObject Obj in list)
            {
                Obj.GetComponent<Renderer>().material.shader = CrossSectionShaderNoBump;
            }

            b.GetComponent<Toggle>().isOn = true;
        }
        else
        {

            foreach (GameObject Obj in list)
            {
                Obj.GetComponent<Renderer>().material.shader = CrossSectionShader;
            }

            b.GetComponent<Toggle>().isOn = false;
        }
    }

}
