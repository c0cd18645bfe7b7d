/*
 * Tests the case-list screen and the slice viewer against the stubbed engine. Each test starts
 * from Engine.Reset and its own temporary folder, which serves as both the resources folder and
 * the prefs file location, and Dispose deletes it. The folder holds a 2×2 lookup PNG and 108 2×2
 * slice PNGs. CaseList builds the canvas, input text, retry button and button prefab that
 * LoadCaseFromURL is given. Viewer builds the brain_bone root that SceneLoad fills with slices.
 * Tests drive the scripts with Engine.Step or StepUntil, then read back children, prefs, sounds,
 * log lines and errors.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class CaseListTests : System.IDisposable
{
    /// <summary>
    /// The second case differs from the first in every field, so any stored value can be traced to
    /// the case that was clicked.
    /// </summary>
    const string Json = "[{\"id\":1,\"patientId\":\"P1\",\"title\":\"head\",\"numberOfFile\":60,\"path\":\"cases/1\",\"fileName\":\"a.jpg\",\"imageHeight\":512,\"imageWidth\":512,\"fileType\":\"jpg\",\"startIndex\":1,\"spaceBetweenSlices\":2.5,\"sliceThickness\":1.25,\"pixelSpacing\":0.75,\"enterDate\":\"2017-12-28\",\"deleteDate\":\"\",\"status\":\"N\",\"ownerId\":\"o1\"},"
        + "{\"id\":2,\"patientId\":\"P2\",\"title\":\"knee\",\"numberOfFile\":3,\"path\":\"cases/2\",\"fileName\":\"b.png\",\"imageHeight\":256,\"imageWidth\":128,\"fileType\":\"png\",\"startIndex\":7,\"spaceBetweenSlices\":0.5,\"sliceThickness\":3.5,\"pixelSpacing\":0.25,\"enterDate\":\"2018-01-02\",\"deleteDate\":\"2019-01-02\",\"status\":\"D\",\"ownerId\":\"o2\"}]";

    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own folder and cannot see
    /// another test's files.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "caselist-" + System.Guid.NewGuid().ToString("N"));
    readonly Shader shader = new Shader { name = "CrossSection" };

    public CaseListTests()
    {
        Engine.Reset();
        Directory.CreateDirectory(dir + "/CT_IS_bone_1MM");
        Engine.ResourcesFolder = dir;
        PlayerPrefs.FilePath = dir + "/prefs.json";
        // One blank 2×2 image is the content of every file written, so any texture loaded from
        // these files is 2×2.
        byte[] png = new Texture2D(2, 2).EncodeToPNG();
        File.WriteAllBytes(dir + "/lut41.png", png);
        // These are the odd numbers 375 to 589: (589 - 375) / 2 + 1 = 108 slice files.
        for (int i = 375; i < 591; i += 2)
        {
            File.WriteAllBytes(dir + "/CT_IS_bone_1MM/image00" + i + ".png", png);
        }
    }

    public void Dispose()
    {
        Directory.Delete(dir, true);
    }

    LoadCaseFromURL CaseList(string url)
    {
        var canvas = new GameObject("Canvas", typeof(RectTransform));
        var input = new GameObject("input", typeof(Text));
        input.transform.SetParent(canvas.transform);
        input.GetComponent<Text>().text = "old";
        var bt0 = new GameObject("bt0", typeof(Button));
        bt0.transform.SetParent(canvas.transform);
        new GameObject("Text", typeof(Text)).transform.SetParent(bt0.transform);
        bt0.GetComponentInChildren<Text>().text = "retry";
        var prefab = new GameObject("button", typeof(Button));
        new GameObject("Text", typeof(Text)).transform.SetParent(prefab.transform);
        Engine.Prefabs["button"] = prefab;
        var list = new GameObject("list").AddComponent<LoadCaseFromURL>();
        list.url = url;
        list.canvas = canvas;
        list.buttonPrefab = prefab;
        list.clip = new AudioClip { name = "ding" };
        list.LoadingCircle = new GameObject("loading", typeof(RectTransform));
        list.LoadingCircle.AddComponent<LoadingCircle>();
        return list;
    }

    static List<Transform> Buttons(LoadCaseFromURL list)
    {
        // Clones get "(Clone)" on their name and are parented to the canvas, so this skips the
        // prefab itself and bt0.
        return list.canvas.transform.Cast<Transform>().Where(t => t.name == "button(Clone)").ToList();
    }

    [Fact]
    public void CasesAreListedAndAClickStoresTheCaseAndOpensTheViewer()
    {
        Directory.CreateDirectory(dir + "/web");
        File.WriteAllText(dir + "/web/data.json", Json);
        using var host = new FileServer(dir + "/web");
        // An empty loader is enough to put the name in the build list; without it, LoadScene would
        // log an error and load nothing.
        Engine.Scenes["viewer_screen"] = () => { };
        var list = CaseList(host.Url + "data.json");
        // A destroyed object tests false, so this waits until the list script has removed its
        // loading circle.
        Assert.True(Engine.StepUntil(() => !list.LoadingCircle));

        var buttons = Buttons(list);
        Assert.Equal(new[] { "1. id=P1, title=head, #=60, path=cases/1\\a.jpg.", "2. id=P2, title=knee, #=3, path=cases/2\\b.png." },
            buttons.Select(b => b.GetComponentInChildren<Text>().text));
        // The first button sits at 580 and each later one 60 lower.
        Assert.Equal(new[] { 580f, 520f }, buttons.Select(b => b.position.y));

        list.CreateButton();
        var made = (RectTransform)list.canvas.transform.GetChild(list.canvas.transform.childCount - 1);
        Assert.Equal(new Vector2(160, 30), made.sizeDelta);
        Assert.NotNull(made.GetComponent<Button>());

        // Clicking the second button should store the knee case, not the head case.
        buttons[1].GetComponent<Button>().onClick.Invoke();
        var saved = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(PlayerPrefs.FilePath));
        var want = JsonSerializer.Deserialize<Dictionary<string, JsonElement>[]>(Json)[1];
        Assert.Equal(want.Count, saved.Count);
        foreach (var (key, value) in want)
        {
            // The label joins path and file name with a backslash, but the stored path uses a
            // forward slash. Every other value must keep its raw JSON form, so numbers keep their
            // type and strings stay strings.
            Assert.Equal(key == "path" ? "\"cases/2/b.png\"" : value.GetRawText(), saved[key].GetRawText());
        }
        Assert.Equal("cases/2/b.png", PlayerPrefs.GetString("path"));
        Assert.Equal(new[] { list.clip }, Engine.Sounds);
        // LoadScene only queues the load; the scene changes when the next Step applies it.
        Engine.Step();
        Assert.Equal("viewer_screen", SceneManager.GetActiveScene().name);
    }

    [Theory]
    [InlineData("http://127.0.0.1:1/data.json", "", "FalseFalseTrue0", 0)]
    [InlineData("missing.json", "", "TrueFalseFalse404", 0)]
    public void AFailedRequestListsNoCases(string url, string input, string bt0, int errors)
    {
        using var host = new FileServer(dir);
        var list = CaseList(url.StartsWith("http") ? url : host.Url + url);
        // Either line means the request has finished, whether it failed or got a reply.
        Assert.True(Engine.StepUntil(() => Engine.Log.Any(l => l.StartsWith("Error: ") || l.StartsWith("Received: "))));
        Assert.Equal(input, GameObject.Find("Canvas/input").GetComponent<Text>().text);
        Assert.Equal(bt0, GameObject.Find("bt0").GetComponentInChildren<Text>().text);
        Assert.Equal(errors, Engine.Errors.Count);
        // With no errors logged, the loading circle must be gone even though no case was listed.
        Assert.Equal(errors == 1, (bool)list.LoadingCircle);
        Assert.Empty(Buttons(list));
    }

    (GameObject bone, SceneLoad viewer) Viewer()
    {
        var bone = new GameObject("brain_bone");
        // The slide-tagged "old" child must not survive the stacking, while "label" must stay
        // first.
        var old = new GameObject("old") { tag = "slide" };
        old.transform.parent = bone.transform;
        new GameObject("label").transform.parent = bone.transform;
        var viewer = new GameObject("viewer").AddComponent<SceneLoad>();
        viewer.model = "brain1";
        viewer.CrossSectionShader = shader;
        return (bone, viewer);
    }

    [Fact]
    public void ViewerStacksEverySecondSliceUnderBrainBone()
    {
        // These are set before the first Step, so SceneLoad reads them when it starts.
        PlayerPrefs.SetInt("id", 2);
        PlayerPrefs.SetString("path", "cases/2/b.png");
        var (bone, viewer) = Viewer();
        Engine.Step();

        Assert.Equal(2, viewer.c.id);
        Assert.Equal("cases/2/b.png", viewer.c.path);
        Assert.Equal("label", bone.transform.GetChild(0).name);
        var slides = bone.transform.Cast<Transform>().Skip(1).ToList();
        // One slide is made per file written in the constructor (108), and the stale "old" slide
        // is gone.
        Assert.Equal(108, slides.Count);
        Assert.All(slides, s => Assert.Equal("slide", s.tag));
        Assert.Equal("quad_brain_bone_589", slides[107].name);
        Assert.Equal("image00589", slides[107].GetComponent<SpriteRenderer>().sprite.name);
        // 0.015 is the z distance between neighbouring slides, checked to five places.
        Assert.Equal(0.015f, slides[1].localPosition.z - slides[0].localPosition.z, 5);
        var m = slides[0].GetComponent<Renderer>().material;
        Assert.Same(shader, m.shader);
        Assert.Equal("lut41", m.GetTexture("_RampTex").name);
        Assert.Equal((0.8f, 0.9f), (m.GetFloat("_CutOffThreshold"), m.GetFloat("_CutOffThresholdMin")));
        Assert.NotNull(slides[0].GetComponent<OnePlaneCuttingController>());
        Assert.Equal(new Vector3(3, 3, 3), bone.transform.localScale);
        Assert.Equal(new Vector3(1, 1, 5), bone.transform.position);
        // Every file is 2×2, so a wider texture cannot have been loaded from them.
        Assert.DoesNotContain(Engine.Textures2D, t => t != null && t.width > 2); // no blank texture is left behind
    }

    [Fact]
    public void TheThirdHumanRangeIsSpacedAsTheOtherRanges()
    {
        Directory.CreateDirectory(dir + "/human");
        byte[] png = new Texture2D(2, 2).EncodeToPNG();
        // The even numbers 1656 to 2028 make (2028 - 1656) / 2 + 1 = 187 files.
        for (int i = 1656; i < 2030; i += 2)
        {
            File.WriteAllBytes(dir + "/human/rgb" + i + ".png", png);
        }
        var (bone, viewer) = Viewer();
        viewer.model = "human3";
        Engine.Step();

        var slides = bone.transform.Cast<Transform>().Skip(1).ToList();
        Assert.Equal(187, slides.Count);
        Assert.Equal(0.011f, slides[1].localPosition.z - slides[0].localPosition.z, 5);
    }

    [Fact]
    public void AMissingSliceStopsTheStackThereWithTheErrorLogged()
    {
        // 381 is the fourth slice, so only 375, 377 and 379 come before the gap.
        File.Delete(dir + "/CT_IS_bone_1MM/image00381.png");
        var (bone, _) = Viewer();
        Engine.Step();

        Assert.Equal(new[] { "label", "quad_brain_bone_375", "quad_brain_bone_377", "quad_brain_bone_379" },
            bone.transform.Cast<Transform>().Select(t => t.name));
        Assert.Single(Engine.Errors);
        // The scale stays at one when the stack stops early.
        Assert.Equal(Vector3.one, bone.transform.localScale);
    }
}
