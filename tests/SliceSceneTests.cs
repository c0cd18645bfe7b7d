/*
 * Checks the slice-stack scene scripts, which turn numbered PNG resources, and image sets listed
 * in a web XML index, into child quads that carry sprites, the cross-section shader, a cutting
 * controller and the "slide" tag. Each test points the harness's resources folder at a fresh
 * temporary folder, writes PNGs named as a script expects, builds the brain_bone and brain_soft
 * parents, adds the script and steps frames. Web tests serve the same folder through FileServer,
 * which Dispose stops before deleting the folder. Slide and Web hold the per-quad checks the tests
 * share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SliceSceneTests : IDisposable
{
    /// <summary>
    /// One encoded 1 x 1 PNG, reused for every slide file unless a test passes its own bytes.
    /// </summary>
    static readonly byte[] png = new Texture2D(1, 1).EncodeToPNG();
    readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    /// <summary>
    /// Compared by reference in Slide, so the scripts must hand this exact shader to their
    /// materials.
    /// </summary>
    readonly Shader shader = new Shader { name = "CrossSection" };
    FileServer server;

    public SliceSceneTests()
    {
        Engine.Reset();
        Engine.ResourcesFolder = dir;
        Directory.CreateDirectory(dir);
    }

    public void Dispose()
    {
        // Only the web tests create a server, hence the null check.
        server?.Dispose();
        Directory.Delete(dir, true);
    }

    void Png(string name, byte[] data = null)
    {
        // Names may contain subfolders, which are created first; CreateNew throws if the file
        // already exists.
        string file = Path.Combine(dir, name + ".png");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        // CreateNew, not WriteAllBytes: a truncated file makes the folder's delete take seconds here.
        using (var f = new FileStream(file, FileMode.CreateNew))
        {
            f.Write(data ?? png);
        }
    }

    // script, resource name before the number, first loop index, slides, index-to-number offset
    public static TheoryData<Type, string, int, int, int> Stacks = new TheoryData<Type, string, int, int, int>
    {
        { typeof(Scene1), "CT_IS_bone_1MM/image00", 0, 216, 375 },
        { typeof(Scene2), "fox/mr_t2/fox_mr_t2_jpg_", 1, 151, 0 },
        { typeof(Scene3), "knee", 1, 2255, 0 },
        { typeof(Scene4), "rgb", 254, 501, 1001 },
        { typeof(loadImagesFromResource), "CT_IS_bone_1MM/image00", 0, 216, 375 },
    };

    /// <summary>
    /// Writes prefix + (i + offset) for i from first to first + count - 1; for example, Scene1
    /// writes image00375 to image00590 and Scene4 writes rgb1255 to rgb1755.
    /// </summary>
    Transform Scene(Type script, string prefix, int first, int count, int offset, string url)
    {
        for (int i = first; i < first + count; i++)
        {
            Png(prefix + (i + offset));
        }
        var bone = new GameObject("brain_bone").transform;
        new GameObject("brain_soft");
        // dynamic lets one helper set CrossSectionShader and URLString on any of the script types.
        dynamic s = new GameObject("scene").AddComponent(script);
        s.CrossSectionShader = shader;
        s.URLString = url;
        // One step runs the script's start-up, which builds the local stack.
        Engine.Step();
        return bone;
    }

    void Slide(Transform t, float scale)
    {
        // Unity's Vector3 == is approximate, unlike Assert.Equal.
        Assert.True(t.lossyScale == Vector3.one * scale);
        Assert.Same(shader, t.GetComponent<Renderer>().material.shader);
        Assert.NotNull(t.GetComponent<OnePlaneCuttingController>());
        Assert.Equal("slide", t.tag);
    }

    [Theory, MemberData(nameof(Stacks))]
    public void LocalStackStandsAndAMissingHostIsLogged(Type script, string prefix, int first, int count, int offset)
    {
        var bone = Scene(script, prefix, first, count, offset, "http://127.0.0.1:1/index.xml");
        // The unreachable URL ends in a single logged XmlException and no web slides.
        Assert.True(Engine.StepUntil(() => Engine.Errors.Any()));
        Assert.StartsWith("XmlException", Engine.Errors.Single());
        Assert.Equal(0, GameObject.Find("brain_soft").transform.childCount);
        Assert.Equal(count, bone.childCount);
        for (int k = 0; k < count; k++)
        {
            Transform t = bone.GetChild(k);
            int i = first + k;
            Assert.Equal("quad_brain_bone_" + i, t.name);
            Assert.Equal(Path.GetFileName(prefix + (i + offset)), t.GetComponent<SpriteRenderer>().sprite.texture.name);
            // Example: Scene4's first slide, i 254, sits at z = 254 * 0.00075 + 0.1 = 0.2905.
            Assert.True(t.position == new Vector3(-0.3f, 1.1f, i * 0.00075f + 0.1f));
            Slide(t, 0.05f);
        }
    }

    [Fact]
    public void AMissingSlideStopsStartBeforeTheWebLoad()
    {
        // One slide short: the last resource, image00590, is never written.
        var bone = Scene(typeof(Scene1), "CT_IS_bone_1MM/image00", 0, 215, 375, "http://127.0.0.1:1/index.xml");
        Assert.StartsWith("NullReferenceException", Engine.Errors.Single());
        Assert.Equal(215, bone.childCount);
        // The url log line never appears, so the failure stops start-up before the web load.
        Assert.DoesNotContain("load xml from url", Engine.Log);
    }

    [Theory, MemberData(nameof(Stacks))]
    public void WebIndexSetsArriveAsSlides(Type script, string prefix, int first, int count, int offset)
    {
        server = new FileServer(dir);
        // Each imageSet gives a file prefix, a count, a path under the server's web/ folder and a
        // first index; soft covers files 5 and 6, bone files 1 to 3.
        string set(string file, int n, int start) => $"<imageSet><title>{file}</title><numberOfFile>{n}</numberOfFile><fileName>{file}</fileName><imageSizeHeight>1</imageSizeHeight><imageSizeWidth>1</imageSizeWidth><path>{server.Url}web/</path><fileType>png</fileType><startIndex>{start}</startIndex></imageSet>";
        File.WriteAllText(Path.Combine(dir, "index.xml"), "<index>" + set("soft", 2, 5) + set("bone", 3, 1) + "</index>");
        foreach (var n in new[] { "soft5", "soft6", "bone1", "bone2", "bone3" })
        {
            Png("web/" + n);
        }
        var bone = Scene(script, prefix, first, count, offset, server.Url + "index.xml");
        Assert.True(Engine.StepUntil(() => Engine.Log.Contains("finished build model from url")));
        Assert.Empty(Engine.Errors);
        Web(GameObject.Find("brain_soft").transform.Cast<Transform>(), "quad_brain_bone_", 2);
        // Web slides on brain_bone come after the count local slides.
        Web(bone.Cast<Transform>().Skip(count), "quad_brain_soft_", 3);
    }

    void Web(IEnumerable<Transform> slides, string name, int n)
    {
        var list = slides.ToList();
        Assert.Equal(n, list.Count);
        for (int i = 0; i < n; i++)
        {
            Assert.Equal(name + i, list[i].name);
            // Example: the third web slide, i 2, sits at z = 2 * 0.0015 + 1 = 1.003.
            Assert.True(list[i].position == new Vector3(1.5f, 1, i * 0.0015f + 1));
            Slide(list[i], 0.1f);
        }
    }

    [Fact]
    public void SceneLoadX3BuildsThreeStacksOnOneCounter()
    {
        Png("lut41");
        // Odd indices only: BSA stops below 399, giving 199 files, while BSC and BSS run to 511,
        // giving 256 each.
        for (int i = 1; i < 512; i += 2)
        {
            if (i < 399)
            {
                Png("BSA/bsa" + i);
            }
            Png("BSC/bsc" + i);
            Png("BSS/bss" + i);
        }
        var bone = new GameObject("brain_bone").transform;
        // A "slide"-tagged child of brain_bone must be destroyed, while the untagged "kept" child
        // stays.
        var old = new GameObject("old") { tag = "slide" };
        old.transform.parent = bone;
        new GameObject("kept").transform.parent = bone;
        var stacks = new[] { "BSA", "BSC", "BSS" }.Select(n => new GameObject("brain_bone_" + n).transform).ToArray();
        var x3 = new GameObject("x3").AddComponent<SceneLoadX3>();
        x3.model = "brain3";
        x3.CrossSectionShader = shader;
        Engine.Step();

        Assert.Empty(Engine.Errors);
        Assert.False(old);
        Assert.Equal("kept", bone.GetChild(0).name);
        int counter = 0;
        foreach (var (stack, n, step) in new[] { (stacks[0], 199, 0.0065f), (stacks[1], 256, 0.0045f), (stacks[2], 256, 0.0045f) })
        {
            Assert.Equal(n, stack.childCount);
            // Drops the 11-character "brain_bone_" prefix, leaving BSA, BSC or BSS.
            string set = stack.name.Substring(11);
            for (int k = 0; k < n; k++, counter += 2)
            {
                Transform t = stack.GetChild(k);
                Assert.Equal(set + "_" + (2 * k + 1), t.name);
                Assert.Equal(set.ToLower() + (2 * k + 1), t.GetComponent<SpriteRenderer>().sprite.texture.name);
                // The counter rises by 2 per slide and carries across stacks. Example: the first
                // BSC slide has counter 398, so z = 398 * 0.0045 - 0.32 = 1.471.
                Assert.True(t.localPosition == new Vector3(-1.5f, -1, counter * step - 0.32f));
                Slide(t, 0.5f);
                Material m = t.GetComponent<Renderer>().material;
                Assert.Equal("lut41", m.GetTexture("_RampTex").name);
                Assert.Equal(0.8f, m.GetFloat("_CutOffThreshold"));
            }
        }
        // Only the BSS stack's rotation is checked.
        Assert.True(stacks[2].rotation == Quaternion.Euler(180, -90, 90));
    }

    [Fact]
    public void ImageLoaderURLIsRedWhileLoadingThenShowsTheImage()
    {
        Png("a", new Texture2D(3, 2).EncodeToPNG());
        server = new FileServer(dir);
        var loader = new GameObject("plane").AddComponent<ImageLoaderURL>();
        loader.thisRenderer = loader.gameObject.AddComponent<MeshRenderer>();
        loader.url = server.Url + "a.png";
        Engine.Step();
        Material m = loader.thisRenderer.material;
        // Red is the colour while loading, after the first step; white follows once the image
        // arrives.
        Assert.True(m.color == Color.red);
        Assert.True(Engine.StepUntil(() => m.color == Color.white));
        // The 3 x 2 size shows that the texture is the served image.
        Assert.Equal((3, 2), (m.mainTexture.width, m.mainTexture.height));
    }

    [Fact]
    public void RandomTexture3DIsFilledOver16FramesThenMade()
    {
        new GameObject("t").AddComponent<HowToMakeATexture3DAsset>();
        for (int f = 0; f < 17; f++)
        {
            Engine.Step();
        }
        // No 3D texture exists after 17 steps; the 18th step makes exactly one.
        Assert.Empty(Engine.Textures3D);
        Engine.Step();
        Texture3D t = Engine.Textures3D.Single();
        Assert.Equal((16, 16, 16, TextureFormat.ARGB32, FilterMode.Point, TextureWrapMode.Clamp), (t.width, t.height, t.depth, t.format, t.filterMode, t.wrapMode));
        // All 16 x 16 x 16 = 4096 texels are distinct colours.
        Assert.Equal(4096, t.GetPixels().Distinct().Count());
        Engine.Step();
        // A further step adds no errors.
        Assert.Empty(Engine.Errors);
    }
}
