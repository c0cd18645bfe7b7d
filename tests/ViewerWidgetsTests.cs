/*
 * Checks the viewer's small widgets, each in the scene built by ViewerControlsTests.Scene(), where
 * brain_bone starts at scale 3 with no rotation. Most tests add a component, run one or more
 * frames with Engine.Step and compare texts, transforms or engine state. Timed widgets are given
 * explicit frame lengths, so the elapsed time is the sum of the steps.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ViewerWidgetsTests
{
    readonly GameObject bone = ViewerControlsTests.Scene();

    [Fact]
    public void DisplayInfoShowsTheModelsScaleAndRotationEachFrame()
    {
        var text = new GameObject("info").AddComponent<Text>();
        text.gameObject.AddComponent<DisplayInfo>();
        Engine.Step();
        // The device name comes from the engine, followed by the scale and rotation angles of the
        // model.
        Assert.Equal("Null Device, scale =  3, r.x =0, r.y =0, r.z =0", text.text);
        bone.transform.localScale = Vector3.one * 2;
        bone.transform.rotation = Quaternion.Euler(0, 0, 90);
        Engine.Step();
        Assert.Equal("Null Device, scale =  2, r.x =0, r.y =0, r.z =90", text.text);
    }

    [Fact]
    public void GetInfoAndTrackingFollowTheirObjects()
    {
        var cube = new GameObject("Cube");
        cube.transform.position = new Vector3(1, 2, 3);
        cube.AddComponent<MeshRenderer>();
        // tracking sits on the Cube and drives both CubeP and the text of the TextMesh tagged
        // label from the Cube's position.
        cube.AddComponent<tracking>();
        var p = new GameObject("CubeP").transform;
        var label = new GameObject("label") { tag = "label" }.AddComponent<TextMesh>();
        var text = new GameObject("info").AddComponent<Text>();
        text.gameObject.AddComponent<getInfo>();
        Engine.Step();
        // getInfo appends the Cube's position to the same scale-and-rotation text that DisplayInfo
        // writes.
        Assert.Equal("Null Device, scale =  1, r.x =0, r.y =0, r.z =0, p.x =1, p.y =2, p.z =3", text.text);
        Assert.Equal((new Vector3(1, 2, 3), "1 2 3"), (p.position, label.text));
        cube.transform.position = new Vector3(4, 5, 6);
        Engine.Step();
        Assert.Equal((new Vector3(4, 5, 6), "4 5 6"), (p.position, label.text));
        Assert.EndsWith("p.x =4, p.y =5, p.z =6", text.text);
    }

    [Fact]
    public void LoadingCircleTurns200DegreesASecond()
    {
        var circle = new GameObject("circle", typeof(RectTransform)).AddComponent<LoadingCircle>().transform;
        Engine.Step(0.25f);
        Engine.Step(0.25f);
        // Two 0.25-second frames make 0.5 seconds, which at 200 degrees a second gives 100.
        Assert.Equal(100, circle.eulerAngles.z, 3);
    }

    [Fact]
    public void ClickSoundPlaysWhenClicked()
    {
        var button = new GameObject("button").AddComponent<Button>();
        button.gameObject.AddComponent<ClickSound>().sound = new AudioClip { name = "click" };
        // A frame runs first so the ClickSound has set itself up before the click, and it must not
        // play on its own.
        Engine.Step();
        Assert.Empty(Engine.Sounds);
        button.onClick.Invoke();
        Assert.Equal("click", Engine.Sounds.Single().name);
    }

    [Fact]
    public void DestroyBlinkRemovesItsObjectAfterHalfASecond()
    {
        var blink = new GameObject("blink");
        blink.AddComponent<DestroyBlink>();
        Engine.Step(0.2f);
        Engine.Step(0.4f);
        // The implicit bool of a Unity object turns false once the object is destroyed. After 0.6
        // seconds of frames the object still exists; one more 0.2-second frame removes it.
        Assert.True(blink);
        Engine.Step(0.2f);
        Assert.False(blink);
    }

    [Fact]
    public void CameraSwitchShowsTheCurrentNameAndWraps()
    {
        var cams = new[] { "front", "side", "top" }.Select(n => new GameObject(n)).ToArray();
        var host = new GameObject("switch");
        // The host stays inactive while objects and text are assigned, so the component sees them
        // when the host is activated.
        host.SetActive(false);
        var sw = host.AddComponent<CameraSwitch>();
        (sw.objects, sw.text) = (cams, new GameObject("name").AddComponent<Text>());
        host.SetActive(true);
        Assert.Equal("front", sw.text.text);
        foreach (var n in new[] { "side", "top", "front" })
        {
            sw.NextCamera();
            Assert.Equal(n, sw.text.text);
            // After each NextCamera exactly one object is active and its name is shown; the third
            // call wraps from top back to front.
            Assert.Equal(new[] { n }, cams.Where(c => c.activeSelf).Select(c => c.name));
        }
    }

    [Fact]
    public void MoniterShowsCameraImagesUntilStopped()
    {
        var go = new GameObject("monitor");
        go.AddComponent<Camera>().targetTexture = new RenderTexture(4, 3, 0);
        var m = go.AddComponent<Moniter>();
        var image = new GameObject("screen").AddComponent<RawImage>();
        // display is a private instance field, so it is set through reflection.
        typeof(Moniter).GetField("display", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(m, image);
        Engine.Step(0.2f);
        Engine.Step(0.2f);
        Assert.Null(image.texture); // the default rate 20 waits a third of a second
        Engine.Step(0.2f);
        var first = image.texture;
        Assert.Equal((4, 3), (first.width, first.height));
        m.StopMonitoring();
        // After StopMonitoring a full second passes without the image being replaced.
        Engine.Step(1);
        Assert.Same(first, image.texture);
        m.StartMonitoring();
        Engine.Step(0.4f);
        Assert.NotSame(first, image.texture);
        Assert.False(first); // the replaced image is destroyed
    }
}
