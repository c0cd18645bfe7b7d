// The start: does the engine's part for the viewer app on the stand-ins, and no more. A FileServer
// serves the case list, the host builds case_list_screen and viewer_screen as those scenes hold their
// objects and scripts, steps frames, clicks one case and prints what the screens show. The art is not
// here: blank placeholder PNGs are written for the slices and the colour ramp the viewer loads.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Three cases, served as data.json. The second has fileName image00375.png, startIndex 375 and
// numberOfFile 216, the same numbers as the placeholder slice names written below.
const string cases = @"[
  {""id"": 1, ""patientId"": ""A7A36864"", ""title"": ""12/28/2017~"", ""numberOfFile"": 60, ""path"": ""cases/1"", ""fileName"": ""A7A36864_000030.jpg"",
   ""imageHeight"": 512, ""imageWidth"": 512, ""fileType"": ""jpg"", ""startIndex"": 1, ""spaceBetweenSlices"": 2.0, ""sliceThickness"": 2.0,
   ""pixelSpacing"": 0.800781, ""enterDate"": ""2017-12-28"", ""deleteDate"": null, ""status"": ""N"", ""ownerId"": ""dr01""},
  {""id"": 2, ""patientId"": ""B1C20911"", ""title"": ""brain CT bone"", ""numberOfFile"": 216, ""path"": ""cases/2"", ""fileName"": ""image00375.png"",
   ""imageHeight"": 512, ""imageWidth"": 512, ""fileType"": ""png"", ""startIndex"": 375, ""spaceBetweenSlices"": 1.0, ""sliceThickness"": 1.0,
   ""pixelSpacing"": 0.488281, ""enterDate"": ""2019-03-04"", ""deleteDate"": null, ""status"": ""N"", ""ownerId"": ""dr01""},
  {""id"": 3, ""patientId"": ""C9F00412"", ""title"": ""knee MR"", ""numberOfFile"": 256, ""path"": ""cases/3"", ""fileName"": ""knee0.png"",
   ""imageHeight"": 256, ""imageWidth"": 256, ""fileType"": ""png"", ""startIndex"": 0, ""spaceBetweenSlices"": 0.5, ""sliceThickness"": 0.5,
   ""pixelSpacing"": 0.5, ""enterDate"": ""2020-06-15"", ""deleteDate"": null, ""status"": ""N"", ""ownerId"": ""dr02""}
]";

// A scratch folder: the web host's folder and the Resources folder with placeholder art.
string scratch = Path.Combine(Path.GetTempPath(), "viewer-example-" + Guid.NewGuid().ToString("N"));
// The web folder is what FileServer serves, and Resources is handed to Engine.ResourcesFolder.
// Both sit under one scratch folder, so the single delete at the end removes them.
string web = Path.Combine(scratch, "web"), resources = Path.Combine(scratch, "Resources");
Directory.CreateDirectory(web);
Directory.CreateDirectory(Path.Combine(resources, "CT_IS_bone_1MM"));
File.WriteAllText(Path.Combine(web, "data.json"), cases);
// The bytes of one blank 2x2 PNG serve as the colour ramp and as every slice.
byte[] png = new Texture2D(2, 2).EncodeToPNG();
File.WriteAllBytes(Path.Combine(resources, "lut41.png"), png);
// Only odd numbers are written: i runs 375, 377, … 589, giving 108 files, image00375.png to
// image00589.png.
for (int i = 375; i < 591; i += 2)
{
    File.WriteAllBytes(Path.Combine(resources, "CT_IS_bone_1MM", "image00" + i + ".png"), png);
}

// Reset comes first because it clears Scenes, Prefabs, the log and prefs, so anything registered
// before it would be wiped. It does not touch ResourcesFolder, so the next line's setting holds.
Engine.Reset();
Engine.ResourcesFolder = resources;
// The prefs file is kept inside the scratch folder, which is deleted at the end.
PlayerPrefs.FilePath = Path.Combine(scratch, "playerprefs.json");
int status = 0;
// The server stops when this block ends, which is before the scratch folder is deleted.
using (var host = new FileServer(web))
{
    Console.WriteLine("case-list host (FileServer): " + host.Url + "data.json");

    // The case button prefab: a button with a label.
    var buttonPrefab = new GameObject("button", typeof(Button));
    new GameObject("Text", typeof(Text)).transform.SetParent(buttonPrefab.transform);
    Engine.Prefabs["button"] = buttonPrefab;
    var crossSection = new Shader { name = "CrossSection" };

    // The build list: the objects each scene holds, with its scripts.
    Engine.Scenes["case_list_screen"] = () =>
    {
        // Each builder runs when its scene loads. This one gives LoadCaseFromURL a canvas that
        // holds an input label, a bt0 button with a Text child, and the LoadingCircle.
        var canvas = new GameObject("Canvas", typeof(RectTransform));
        new GameObject("input", typeof(Text)).transform.SetParent(canvas.transform);
        var bt0 = new GameObject("bt0", typeof(Button));
        bt0.transform.SetParent(canvas.transform);
        new GameObject("Text", typeof(Text)).transform.SetParent(bt0.transform);
        var loading = new GameObject("LoadingCircle", typeof(RectTransform));
        loading.transform.SetParent(canvas.transform);
        loading.AddComponent<LoadingCircle>();
        var list = new GameObject("CaseList").AddComponent<LoadCaseFromURL>();
        // The script fetches its list from the FileServer started above.
        list.url = host.Url + "data.json";
        list.buttonPrefab = buttonPrefab;
        list.canvas = canvas;
        list.LoadingCircle = loading;
        list.clip = new AudioClip { name = "click" };
    };
    Engine.Scenes["viewer_screen"] = () =>
    {
        // brain_bone is created before SceneLoad and is looked up by name after the click, to
        // print its scale and position.
        new GameObject("brain_bone");
        var viewer = new GameObject("SceneLoad").AddComponent<SceneLoad>();
        viewer.model = "brain1";
        viewer.CrossSectionShader = crossSection;
    };

    SceneManager.LoadScene("case_list_screen");
    // One frame is stepped before Canvas is looked up, because Engine.Step ends by calling
    // SceneManager.ApplyPending.
    Engine.Step();
    Transform canvasTransform = GameObject.Find("Canvas").transform;
    // Steps up to 600 frames, sleeping 2 ms after each, until a cloned button sits directly under
    // the canvas. If none appears, listed is false, the click is skipped and the exit status is 1.
    bool listed = Engine.StepUntil(() => canvasTransform.Cast<Transform>().Any(t => t.name == "button(Clone)"));
    var buttons = canvasTransform.Cast<Transform>().Where(t => t.name == "button(Clone)").ToList();
    // The loading circle counts as gone when GameObject.Find returns null, which it does for a
    // destroyed or an inactive object.
    Console.WriteLine("active scene: " + SceneManager.GetActiveScene().name + ", cases listed: " + buttons.Count
        + ", loading circle " + (GameObject.Find("LoadingCircle") ? "still shown" : "gone"));
    foreach (var b in buttons)
    {
        // Prints each button's world y and its label, which shows how the list laid them out.
        Console.WriteLine("  [y=" + b.position.y + "] " + b.GetComponentInChildren<Text>().text);
    }

    if (listed)
    {
        // Clicks the second listed button by invoking its onClick directly.
        Console.WriteLine("click: " + buttons[1].GetComponentInChildren<Text>().text);
        buttons[1].GetComponent<Button>().onClick.Invoke();
        // Waits up to 600 frames for any active object tagged slide, the sign that the viewer
        // scene has built its slices.
        bool built = Engine.StepUntil(() => GameObject.FindGameObjectsWithTag("slide").Length > 0);
        // Single throws unless exactly one SceneLoad exists. Its c field holds the chosen case,
        // which is read back field by field.
        var c = UnityEngine.Object.FindObjectsOfType<SceneLoad>().Single().c;
        Console.WriteLine("chosen case read back: id=" + c.id + ", patientId=" + c.patientId + ", title=" + c.title
            + ", #=" + c.numberOfFile + ", path=" + c.path + ", " + c.imageWidth + "x" + c.imageHeight + " " + c.fileType
            + ", pixelSpacing=" + c.pixelSpacing + ", enterDate=" + c.enterDate + ", status=" + c.status);
        Console.WriteLine("active scene: " + SceneManager.GetActiveScene().name);
        var slides = GameObject.FindGameObjectsWithTag("slide");
        Transform bone = GameObject.Find("brain_bone").transform;
        Console.WriteLine("slides under brain_bone: " + slides.Length + " (" + slides.First().name + " .. " + slides.Last().name + ")");
        Console.WriteLine("brain_bone scale " + bone.localScale + ", position " + bone.position);
        // The exit status is 0 only when the list appeared and slides were built.
        status = built ? 0 : 1;
    }
    else
    {
        status = 1;
    }
    // Engine.Errors holds what Debug.LogError and logged exceptions collected during the run; it
    // is printed whatever the status.
    foreach (var e in Engine.Errors)
    {
        Console.WriteLine("error: " + e);
    }
}
Directory.Delete(scratch, true);
// The value returned from the top-level statements becomes the process exit code.
return status;
