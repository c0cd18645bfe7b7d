/*
 * Drives the viewer's controls inside the test engine and checks what they leave on the brain_bone
 * model, its 108 slide materials, the camera, texts and files. The static constructor writes the
 * PNG fixtures once into a shared temp folder. Each test then gets a fresh scene from Scene() and
 * a new MoveViewer. Field initialisers run in textual order, so Engine.Reset in Scene() runs
 * before the MoveViewer is created. Input comes from Input.SetKey, SetAxis and SetTouches, and
 * Engine.Step runs a frame. Dispose puts back the screen size that the saving test shrinks.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ViewerControlsTests : IDisposable
{
    /// <summary>
    /// Shared with every test in the class and with ViewerWidgetsTests, which builds its scene
    /// through Scene().
    /// </summary>
    static readonly string Res = Path.Combine(Path.GetTempPath(), "viewer_res");
    readonly GameObject bone = Scene();
    readonly MoveViewer mv = new GameObject("Draw").AddComponent<MoveViewer>();

    static ViewerControlsTests()
    {
        // The same 2x2 encoded texture is written for every fixture, so only the file names matter
        // to the loader.
        byte[] png = new Texture2D(2, 2).EncodeToPNG();
        Directory.CreateDirectory(Res + "/CT_IS_bone_1MM");
        // Range(187, 108) yields 187 to 294, so the slide files run over the odd numbers 375 to
        // 589: 108 files, matching the 108 materials the tests expect.
        foreach (var n in Enumerable.Range(187, 108).Select(i => "CT_IS_bone_1MM/image00" + (2 * i + 1))
            .Concat("1 4 5 6 11 21 22 41 61 112".Split().Select(i => "lut" + i)))
        {
            File.WriteAllBytes(Path.Combine(Res, n + ".png"), png);
        }
    }

    /// <summary>The viewer scene as SceneLoad leaves it: brain_bone holding 108 "slide" children.</summary>
    internal static GameObject Scene()
    {
        // Reset comes first so that objects left by an earlier test cannot be found by the
        // loader's first frame.
        Engine.Reset();
        Engine.ResourcesFolder = Res;
        var bone = new GameObject("brain_bone");
        new GameObject("loader").AddComponent<SceneLoad>();
        // One frame lets the SceneLoad component run against the brain_bone object created just
        // before it.
        Engine.Step();
        return bone;
    }

    /// <summary>
    /// Screen.width and Screen.height are static, so without this the 8x6 screen set by the saving
    /// test would carry into later tests.
    /// </summary>
    public void Dispose()
    {
        Screen.width = 1920;
        Screen.height = 1080;
    }

    /// <summary>
    /// Reads the material of every Renderer under the model at the moment it is called, so
    /// materials replaced after a shader switch are also seen.
    /// </summary>
    Material[] Mats => bone.GetComponentsInChildren<Renderer>().Select(r => r.material).ToArray();

    /// <summary>
    /// Compares to four decimal places, because the shader values come from float arithmetic such
    /// as 0.875 + 0.05.
    /// </summary>
    void All(string prop, float v) => Assert.All(Mats, m => Assert.Equal(v, m.GetFloat(prop), 4));

    void Ramp(string n) => Assert.All(Mats, m => Assert.Equal(n, m.GetTexture("_RampTex").name));

    /// <summary>
    /// maxValue is set before value because a Slider clamps value to its range; with the default
    /// maximum of 1, setting 2 first would store 1.
    /// </summary>
    static Slider Sl(string name, float v, float max = 1)
    {
        var s = new GameObject(name).AddComponent<Slider>();
        s.maxValue = max;
        s.value = v;
        return s;
    }

    static Text Tx(string name) => new GameObject(name).AddComponent<Text>();

    static (GameObject, GameObject) Rulers() => (new GameObject("ruler1"), new GameObject("ruler2"));

    /// <summary>
    /// lo and hi start the two sliders, moveUpper picks which one is set to `to`, and cut and
    /// cutMin are the expected material values. In the first row the lower slider moves from 0.5 to
    /// 0.7, which is still 0.2 below 0.9, so both values pass through unchanged.
    /// </summary>
    [Theory]
    [InlineData(0.5f, 0.9f, false, 0.7f, 0.7f, 0.9f)]
    [InlineData(0.5f, 0.9f, false, 0.875f, 0.875f, 0.925f)] // upper pushed to t + 0.05
    [InlineData(0.5f, 0.9f, true, 0.52f, 0.45f, 0.52f)] // lower dropped by 0.05
    [InlineData(0.5f, 1f, false, 0.995f, 0.95f, 1f)] // both at the top
    [InlineData(0f, 0.9f, true, 0.03f, 0.8f, 0.05f)] // lower at zero: upper no less than 0.05
    [InlineData(0.5f, 0.7f, true, 0.45f, 0.45f, 0.45f)] // upper moved below the lower: lower dropped by 0.05, and the move ends
    public void ThresholdSlidersKeepTheGap(float lo, float hi, bool moveUpper, float to, float cut, float cutMin)
    {
        // The listeners are added after the starting values are set, so only the single move below
        // reaches MoveThreshold or MoveThreshold_min.
        Slider a = Sl("MoveThreshold", lo), b = Sl("MoveThreshold2", hi);
        a.onValueChanged.AddListener(mv.MoveThreshold);
        b.onValueChanged.AddListener(mv.MoveThreshold_min);
        (moveUpper ? b : a).value = to;
        Assert.Equal(108, Mats.Length);
        All("_CutOffThreshold", cut);
        All("_CutOffThresholdMin", cutMin);
    }

    [Theory]
    [InlineData(15, "lut61", 16)]
    [InlineData(28, "lut112", 1)]
    [InlineData(29, "lut11", 1)]
    public void ChnageLUTAppliesTheRampAndMovesOn(int index, string ramp, int next)
    {
        // The label is created before ChnageLUT runs; the test expects it to show the LUT index
        // that was just applied.
        var label = Tx("indexNumber");
        mv.sliderUI = Sl("colour", 0);
        mv.sliderUI.onValueChanged.AddListener(mv.ChangeLUTVaule);
        // Setting 0.3 first makes the later reset of _ColorIndex to 0 and of the slider to 0
        // something the test can observe.
        mv.sliderUI.value = 0.3f;
        All("_ColorIndex", 0.3f);
        mv.currentLUT = index;
        mv.ChnageLUT();
        Assert.Equal(index.ToString(), label.text);
        Ramp(ramp);
        All("_ColorIndex", 0);
        Assert.Equal((next, 0f), (mv.currentLUT, mv.sliderUI.value));
    }

    /// <summary>
    /// The three SelectLut picks each apply their own ramp. A PickLut button named lut21 with
    /// nameLut lut22 applies lut21 while upright. After FlipIt turns the lutBT-tagged button to 180
    /// degrees on z it applies lut22, and after a second flip it is upright and applies lut21
    /// again.
    /// </summary>
    [Fact]
    public void LutButtonsPutTheirRampOnTheModel()
    {
        var select = new GameObject("luts").AddComponent<SelectLut>();
        foreach (var (pick, n) in new (Action, string)[] { (select.PickLut4, "lut4"), (select.PickLut5, "lut5"), (select.PickLut6, "lut6") })
        {
            pick();
            Ramp(n);
        }
        var flip = new GameObject("FlipLUT").AddComponent<PickLut>();
        var button = new GameObject("lut21") { tag = "lutBT" }.AddComponent<PickLut>();
        button.nameLut = "lut22";
        button.Lut();
        Ramp("lut21");
        flip.FlipIt();
        Assert.Equal(180, button.transform.eulerAngles.z, 3);
        button.Lut();
        Ramp("lut22");
        flip.FlipIt();
        Assert.True(button.transform.rotation == Quaternion.identity);
        button.Lut();
        Ramp("lut21");
    }

    [Fact]
    public void ChangeShaderPushesTheTextsTruncatedValues()
    {
        Slider th = Sl("threshold", 0.12399f), ci = Sl("index", 0.7f);
        // Each label is refreshed through its slider's onValueChanged, so ResetAll changing the
        // slider values also rewrites the texts.
        Text Label(string name, Slider s, string title)
        {
            var t = Tx(name).gameObject.AddComponent<SliderValueToText>();
            (t.sliderUI, t.title) = (s, title);
            s.onValueChanged.AddListener(_ => t.ShowSliderValue());
            return t.GetComponent<Text>();
        }
        Text a = Label("Txt_threshold", th, "Threshold"), b = Label("Txt_ColorIndex", ci, "Color");
        // One frame lets the SliderValueToText components write their first text before anything
        // is asserted.
        Engine.Step();
        // The label shows 0.12399 rounded to three decimals as 0.124, while the shader below
        // receives 0.123, the value cut after three decimals.
        Assert.Equal("Threshold 0.124", a.text);
        var shader = new GameObject("apply").AddComponent<ChangeShader>();
        shader.changeShaderVal();
        All("_CutOffThreshold", 0.123f);
        All("_ColorIndex", 0.7f); // a float just below 0.7 keeps its third decimal
        shader.ResetAll();
        Assert.Equal(("Threshold 0.050", "Color 0.000", 0.05f, 0f), (a.text, b.text, th.value, ci.value));
        All("_CutOffThreshold", 0.05f);
        All("_ColorIndex", 0);
    }

    /// <summary>
    /// Starting from scale 3, one ZoomIn gives 3.5 and two ZoomOut calls give 2.5, so each press
    /// moves the scale by 0.5. ResetCube then restores position (1, 1, 5), scale 3 and zero
    /// rotation, whatever the earlier moves were.
    /// </summary>
    [Fact]
    public void ZoomButtonsStepTheScaleAndResetCubeRestores()
    {
        mv.ZoomIn();
        Assert.Equal(Vector3.one * 3.5f, bone.transform.localScale);
        mv.ZoomOut();
        mv.ZoomOut();
        Assert.Equal(Vector3.one * 2.5f, bone.transform.localScale);
        bone.transform.position = Vector3.zero;
        bone.transform.rotation = Quaternion.Euler(10, 20, 30);
        mv.ResetCube();
        Assert.Equal((new Vector3(1, 1, 5), Vector3.one * 3), (bone.transform.position, bone.transform.localScale));
        Assert.True(bone.transform.rotation == Quaternion.identity);
    }

    /// <summary>
    /// Row one starts at 5.5, above the 5.4 ceiling, so even a zoom in lands on 5.4. Row two starts
    /// at 0.1 and a zoom out lands on the 0.2 floor. Row three goes 0.5 - 0.5 = 0 and is lifted to
    /// 0.2.
    /// </summary>
    [Theory]
    [InlineData(5.5f, true, 5.4f)]
    [InlineData(0.1f, false, 0.2f)]
    [InlineData(0.5f, false, 0.2f)]
    public void ZoomClampsOnlyPastTheEnds(float from, bool zoomIn, float to)
    {
        bone.transform.localScale = Vector3.one * from;
        (zoomIn ? (Action)mv.ZoomIn : mv.ZoomOut)();
        Assert.Equal(Vector3.one * to, bone.transform.localScale);
    }

    [Fact]
    public void CubeEventTurnsAndZoomsByMouseKeysAndPinch()
    {
        var info = Tx("displayInfo");
        bone.AddComponent<CubeEvent>();
        foreach (var (key, scale) in new[] { (KeyCode.Equals, 3.5f), (KeyCode.PageDown, 3f) })
        {
            Input.SetKey(key, true);
            Engine.Step();
            Input.SetKey(key, false);
            Assert.Equal(scale, bone.transform.localScale.x);
        }
        Input.SetKey(KeyCode.Minus, true); // held down: the scale stops at 0.2
        for (int i = 0; i < 8; i++)
        {
            Engine.Step();
        }
        Input.SetKey(KeyCode.Minus, false);
        Assert.Equal(0.2f, bone.transform.localScale.x, 4);
        bone.transform.localScale = Vector3.one * 3;
        // A touch's deltaPosition is its movement since the last frame, so the second finger was
        // 150 pixels from the first and is now 300; the test expects the scale to go from 3 to 4.
        Input.SetTouches(new Touch(), new Touch { position = new Vector2(300, 0), deltaPosition = new Vector2(150, 0) });
        Engine.Step();
        Input.SetTouches();
        Assert.Equal(4f, bone.transform.localScale.x, 4);
        Input.SetAxis("Horizontal", 1);
        Engine.Step();
        Input.SetAxis("Horizontal", 0);
        // One frame of the Horizontal axis turns the model by 50/60 of a degree in the negative
        // direction, which Unity reports as 360 minus that.
        Assert.Equal(360 - 50 / 60f, bone.transform.eulerAngles.y, 3);
        // Home restores the same pose as ResetCube: position (1, 1, 5), scale 3 and no rotation.
        Input.SetKey(KeyCode.Home, true);
        Engine.Step();
        Assert.Equal((new Vector3(1, 1, 5), Vector3.one * 3), (bone.transform.position, bone.transform.localScale));
        Assert.True(bone.transform.rotation == Quaternion.identity);

        Input.SetAxis("Mouse X", 2);
        Engine.Send(bone, "OnMouseDrag");
        // Mouse X of 2 turns the model by -10 degrees; 0.1745 in the info text is 10 degrees in
        // radians.
        Assert.Equal(350, bone.transform.eulerAngles.y, 3);
        Assert.StartsWith("one finger rotateX = 0.1745", info.text);
        // a drag into the bad view zone (70 + 5 degrees) turns on by three frames' worth at 50 a second
        bone.transform.rotation = Quaternion.Euler(0, 70, 0);
        Input.SetAxis("Mouse X", -1);
        Engine.Send(bone, "OnMouseDrag");
        // 70 + 5 from the drag + 2.5, which is three frames of 50/60 of a degree, gives 77.5.
        Assert.Equal(77.5f, bone.transform.eulerAngles.y, 3);
    }

    [Fact]
    public void CubeEventoldTouchesTurnZoomAndMoveUnlessDrawing()
    {
        var info = Tx("displayInfo");
        // The script sits on a separate model object, but its pinch zoom is checked on
        // brain_bone's scale.
        var model = new GameObject("model").AddComponent<CubeEventold>().transform;
        Input.SetAxis("Mouse X", 1);
        Input.SetTouches(new Touch());
        Engine.Step();
        Assert.Equal((320f, "one finger"), ((float)Math.Round(model.eulerAngles.y, 3), info.text));
        // The second finger's spread grows from 100 to 200 pixels; the test expects 2.4 after the
        // first frame and 3.4 with the label "1" after a second frame with the same touches.
        Input.SetTouches(new Touch(), new Touch { position = new Vector2(200, 0), deltaPosition = new Vector2(100, 0) });
        Engine.Step();
        Assert.Equal(2.4f, bone.transform.localScale.x, 4); // 3 is past the 2.5 clamp
        Engine.Step();
        Assert.Equal((3.4f, "1"), ((float)Math.Round(bone.transform.localScale.x, 4), info.text));
        // With three touches the model moves along x by 50/60 in one frame.
        Input.SetTouches(new Touch { position = new Vector2(100, 0) }, new Touch(), new Touch());
        Engine.Step();
        Assert.Equal(50 / 60f, model.position.x, 4);
        // StartDrawing places ruler1 and ruler2, so both must exist; once drawing is on, the same
        // three-finger frame leaves the model where it was.
        Rulers();
        mv.StartDrawing();
        Engine.Step();
        Assert.Equal(50 / 60f, model.position.x, 4);
    }

    [Fact]
    public void SlidersScaleTurnAndPlaceTheModel()
    {
        var host = new GameObject("controls");
        // Maximum 5 lets the value 2 through.
        var scale = Sl("scale", 1, 5);
        scale.onValueChanged.AddListener(host.AddComponent<SetScale>().NewScale);
        scale.value = 2;
        Assert.Equal(Vector3.one * 2, bone.transform.localScale);
        var turn = host.AddComponent<RotationController>();
        (turn.XRot, turn.YRot, turn.ZRot) = (Sl("rx", 10, 360), Sl("ry", 20, 360), Sl("rz", 30, 360));
        turn.UpdateObjectPosition(bone.transform);
        Assert.True(bone.transform.rotation == Quaternion.Euler(10, 20, 30));
        var place = host.AddComponent<PositionController>();
        (place.XPos, place.ZPos) = (Sl("px", 0.5f), Sl("pz", 0.25f));
        place.UpdateObjectPosition(bone.transform);
        Assert.Equal(new Vector3(0.5f, 0, 0.25f), bone.transform.localPosition);
    }

    /// <summary>
    /// The fingers sit 20000 pixels apart and the second moved by -closer, so a positive closer
    /// shrinks the spread and a large negative one widens it by 10000. A shrink of 100 widens the
    /// field of view to 61. The large widening stops at the 0.8 floor, for field of view and
    /// orthographic size alike.
    /// </summary>
    [Theory]
    [InlineData(false, 100, 61f)]
    [InlineData(false, -10000, 0.8f)]
    [InlineData(true, -10000, 0.8f)]
    public void PinchChangesTheCameraInsideTheClamps(bool ortho, float closer, float expected)
    {
        var cam = new GameObject("cam") { tag = "MainCamera" }.AddComponent<Camera>();
        cam.orthographic = ortho;
        cam.gameObject.AddComponent<CameraMoveZoom>();
        Input.SetTouches(new Touch(), new Touch { position = new Vector2(20000, 0), deltaPosition = new Vector2(-closer, 0) });
        Engine.Step();
        Assert.Equal(expected, ortho ? cam.orthographicSize : cam.fieldOfView, 4);
    }

    [Fact]
    public void OneFingerPansTheCamera()
    {
        var cam = new GameObject("cam") { tag = "MainCamera" }.AddComponent<Camera>();
        cam.orthographic = true;
        cam.gameObject.AddComponent<CameraMoveZoom>();
        // The touch begins at the centre of the 1920x1080 screen and then moves 108 pixels to the
        // right.
        Input.SetTouches(new Touch { position = new Vector2(960, 540), phase = TouchPhase.Began });
        Engine.Step();
        Input.SetTouches(new Touch { position = new Vector2(1068, 540), phase = TouchPhase.Moved });
        Engine.Step();
        Engine.Step();
        // The camera moves opposite to the finger, one unit for the 108-pixel drag.
        Assert.Equal(-1f, cam.transform.position.x, 4);
    }

    /// <summary>
    /// The two toggles exclude each other. Turning viewOrig on gives the normal shader with the
    /// light off and clears noNormalMap. Turning noNormalMap on gives the no-bump shader with the
    /// light on and clears viewOrig. Turning viewOrig off with neither on falls back to the
    /// cross-section shader with the light on.
    /// </summary>
    [Fact]
    public void ShaderTogglesStayExclusive()
    {
        Shader cross = new Shader { name = "x" }, normal = new Shader { name = "n" }, noBump = new Shader { name = "b" };
        (mv.CrossSectionShader, mv.NormalShader, mv.CrossSectionShaderNoBump) = (cross, normal, noBump);
        mv.l = new GameObject("light").AddComponent<Light>();
        var orig = new GameObject("viewOrig").AddComponent<Toggle>();
        var noMap = new GameObject("noNormalMap").AddComponent<Toggle>();
        orig.onValueChanged.AddListener(mv.switchShader);
        noMap.onValueChanged.AddListener(mv.switchNormalMap);
        void Is(Shader s, bool o, bool n, bool light)
        {
            Assert.All(Mats, m => Assert.Same(s, m.shader));
            Assert.Equal((o, n, light), (orig.isOn, noMap.isOn, mv.l.enabled));
        }
        orig.isOn = true;
        Is(normal, true, false, false);
        noMap.isOn = true;
        Is(noBump, false, true, true);
        orig.isOn = true;
        Is(normal, true, false, false);
        orig.isOn = false;
        Is(cross, false, false, true);
    }

    [Fact]
    public void RulersToggleWithDrawingAndTheViewerPlaneMoves()
    {
        var (r1, r2) = Rulers();
        mv.StartDrawing();
        Assert.Equal((true, new Vector3(-9, 0, 0), new Vector3(2.5f, 0, 0)), (mv.drawing, r1.transform.position, r2.transform.position));
        // StartDrawing flips the drawing flag, and turning it off moves both rulers back to the
        // origin.
        mv.StartDrawing();
        Assert.Equal((false, Vector3.zero, Vector3.zero), (mv.drawing, r1.transform.position, r2.transform.position));
        var viewer = new GameObject("Viewer1").transform;
        viewer.position = new Vector3(1, 2, 3);
        var cross = new GameObject("cross").transform;
        cross.parent = viewer;
        // The argument 2 becomes the viewer's z, taking it from 3 to 2, and the child cross is
        // expected at local (0, 1, 0).
        mv.MoveViewer1(2);
        Assert.Equal((new Vector3(1, 2, 2), new Vector3(0, 1, 0)), (viewer.position, cross.localPosition));
    }

    [Fact]
    public void DraggedRulerEndIsLabelledWithItsDistance()
    {
        new GameObject("cam") { tag = "MainCamera" }.AddComponent<Camera>().transform.position = new Vector3(0, 0, -10);
        var line = new GameObject("line").transform;
        var end = new GameObject("end").transform;
        new GameObject("start").transform.parent = line;
        end.parent = line;
        var label = new GameObject("label").AddComponent<TextMesh>();
        label.transform.parent = end;
        line.gameObject.AddComponent<Line>();
        end.gameObject.AddComponent<MoveLine>();
        // The mouse is at the top-right corner of the 1920x1080 screen.
        Input.mousePosition = new Vector3(1920, 1080, 0);
        Engine.Send(end.gameObject, "OnMouseDrag");
        Engine.Step();
        float h = Mathf.Tan(30 * Mathf.Deg2Rad) * 2; // half height two units before a 60 degree camera
        // The end lands two units in front of the camera, at z = -8, on the ray through that
        // corner: y is the half height h, and x is h scaled by 16/9.
        Assert.True((new Vector3(h * 16 / 9, h, -8) - end.position).magnitude < 1e-4f);
        // The start stays at the origin, so the distance is sqrt(2.053^2 + 1.155^2 + 8^2) =
        // sqrt(69.55) = 8.34, shown as millimetres.
        Assert.Equal("8.34mm", label.text);
        Assert.Equal(end.position, line.GetComponent<LineRenderer>().GetPosition(1));
    }

    [Fact]
    public void SavingPlaysItsClipAndSavesTheScreenToTheGallery()
    {
        NativeGallery.Folder = Path.Combine(Path.GetTempPath(), "viewer_gallery");
        // An empty gallery makes the Exists check below meaningful and lets Single() see only this
        // test's capture.
        if (Directory.Exists(NativeGallery.Folder))
        {
            Directory.Delete(NativeGallery.Folder, true);
        }
        (Screen.width, Screen.height) = (8, 6);
        mv.clip = new AudioClip { name = "ding" };
        mv.Saving();
        Assert.Equal("ding", Engine.Sounds.Single().name);
        // The clip plays at once, but the capture is written only after the next frame.
        Assert.False(Directory.Exists(NativeGallery.Folder));
        Engine.Step();
        string file = Directory.GetFiles(Path.Combine(NativeGallery.Folder, "DICOM_Captures")).Single();
        // The file name carries a date and time stamp in the form yyyy-MM-dd_HH-mm-ss.
        Assert.Matches(@"DICOM_Capture_\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d\.png$", file);
        var tex = new Texture2D(1, 1);
        Assert.True(tex.LoadImage(File.ReadAllBytes(file)));
        // The saved image has the 8x6 screen size set above.
        Assert.Equal((8, 6), (tex.width, tex.height));
        Assert.Contains("Permission result: Granted", Engine.Log);
    }
}
