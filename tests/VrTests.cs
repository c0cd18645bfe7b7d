/*
 * Tests the VR grab-and-snap game with two simulated hands and trigger buttons. Scene() builds the
 * pieces, buttons, WorldManager and ControllerManager, and sets the manager's private fields
 * through reflection. Setup waits until the ControllerManager has equipped the hands. Helpers move
 * a hand's box onto a target and hold or release its grip button for whole frames, so each test is
 * a sequence of hand moves and frames. Tests that use only trigger buttons move a bare boxed hand
 * with Enter and Leave instead.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class VrTests
{
    GameObject R, L, hand;
    /// <summary>
    /// Parking spot for hands, away from every piece and button.
    /// </summary>
    static readonly Vector3 Far = new Vector3(0, -20, 0);

    public VrTests()
    {
        Engine.Reset();
        // The Controller layer is mapped to 8, the layer each hand must end up on.
        LayerMask.Layers["Controller"] = 8;
    }

    static GameObject Box(string name, Vector3 pos, string tag = "Untagged")
    {
        var go = new GameObject(name) { tag = tag };
        go.transform.position = pos;
        go.transform.localScale = Vector3.one * 0.2f;
        // The colour (1, 0.5, 0.5) is a box's idle colour; the tests compare against it after
        // drops and button exits.
        go.AddComponent<MeshRenderer>().material.color = new Color(1, 0.5f, 0.5f);
        go.AddComponent<BoxCollider>().isTrigger = true;
        return go;
    }

    static InteractiveObject Piece(string name, float x, InteractiveObject.Type type = InteractiveObject.Type.manipulation)
    {
        // Pieces stand at y = 1, so each piece's starting pose is where it is built.
        var io = Box(name, new Vector3(x, 1, 0), "Interactable").AddComponent<InteractiveObject>();
        io.type = type;
        return io;
    }

    static GameObject Hand(string name)
    {
        var h = new GameObject(name);
        h.transform.position = Far;
        var model = new GameObject("Model").transform;
        model.SetParent(h.transform, false);
        new GameObject("Handle").transform.SetParent(model, false);
        // The handle starts 0.1 long on y, which the extension test changes.
        model.Find("Handle").localScale = new Vector3(0.03f, 0.1f, 0.03f);
        new GameObject("Grabber").transform.SetParent(model, false);
        new GameObject("Label").AddComponent<Text>().transform.SetParent(h.transform, false);
        return h;
    }

    /// <summary>
    /// GetField returns null for an unknown name, so a misspelt field ends in a
    /// NullReferenceException rather than a silent miss.
    /// </summary>
    static void Set(object o, string field, object v) =>
        o.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(o, v);

    /// The grab-and-snap scene: two pieces, the level, game and view buttons, the managers and the rig.
    InteractiveObject[] Scene()
    {
        var pieces = new[] { Piece("Skull", 0), Piece("Jaw", 3) };
        var names = new[] { "Level1", "Level2", "Level3", "GameButton", "Switch1", "Switch2" };
        for (int i = 0; i < names.Length; i++)
        {
            // The six buttons sit 2 apart on x from -4 to 6, at height 5, clear of the pieces.
            Box(names[i], new Vector3(2 * i - 4, 5, 0), "Interactable").AddComponent<InteractiveObject>().type = InteractiveObject.Type.button;
        }
        new GameObject("caption").AddComponent<Text>().transform.SetParent(G("GameButton").transform);
        // Mask 5 is the starting value that the switch test replaces.
        new GameObject("Main", typeof(Camera)) { tag = "MainCamera" }.GetComponent<Camera>().cullingMask = 5;
        var effects = new GameObject("effects");
        // Registered as a prefab so that the end of a round can spawn "effects(Clone)".
        Engine.Prefabs["effects"] = effects;
        var ding = new GameObject("ding").AddComponent<AudioSource>();
        ding.clip = new AudioClip { name = "ding" };
        var wm = new GameObject("WorldManager").AddComponent<WorldManager>();
        Set(wm, "endEffects", effects);
        Set(wm, "ding", ding);
        Set(wm, "level_list", new List<LevelInfo>
        {
            new LevelInfo { Position_Threshold = 0.2f, Rotation_Threshold = 360, Associate_Button = G("Level1") },
            new LevelInfo { Position_Threshold = 0.2f, Rotation_Threshold = 20, Associate_Button = G("Level2") },
            new LevelInfo { Position_Threshold = 0.1f, Rotation_Threshold = 10, Associate_Button = G("Level3") },
        });
        new GameObject("ControllerManager").AddComponent<ControllerManager>();
        R = Hand("RightController");
        L = Hand("LeftController");
        return pieces;
    }

    void Setup()
    {
        // StepUntil runs frames until the condition holds, up to 62, and reports whether it did;
        // the extra frame lets the new components start.
        Assert.True(Engine.StepUntil(() => L.GetComponent<ControllerInteraction>(), 62));
        Engine.Step();
    }

    static GameObject G(string name) => GameObject.Find(name);
    static Color Col(GameObject go) => go.GetComponent<Renderer>().material.color;
    static Transform Grabber(GameObject h) => h.transform.GetChild(0).Find("Grabber");

    static void Steps(int n)
    {
        for (int i = 0; i < n; i++) Engine.Step();
    }

    static void Near(Vector3 a, Vector3 b) => Assert.True((a - b).magnitude < 1e-4f, a + " != " + b);

    /// Moves the hand so that its box is centred on p.
    static void To(GameObject h, Vector3 p) => h.transform.position += p - h.GetComponent<BoxCollider>().bounds.center;

    static void Hold(GameObject h, bool held)
    {
        // The right hand's grip is joystick button 5 and the left's is button 4. Pressing runs two
        // frames and releasing one.
        Input.SetKey(h.name[0] == 'R' ? "joystick button 5" : "joystick button 4", held);
        Engine.Step();
        if (held) Engine.Step();
    }

    static void Press(GameObject h, string button)
    {
        To(h, G(button).transform.position);
        Hold(h, true);
        Hold(h, false);
        h.transform.position = Far;
    }

    static void Grab(GameObject h, Component piece)
    {
        To(h, piece.transform.position);
        Hold(h, true);
    }

    [Fact]
    public void ControllersGrabAndSnapThePiecesAndTheRoundEnds()
    {
        // Two levels are checked first. Level3 copies 0.1 and 10 from its entry in level_list and
        // turns its button green and the others red.
        var pieces = Scene();
        Setup();
        foreach (var h in new[] { R, L })
        {
            Assert.Equal(new Vector3(0.1f, 0.2f, 0.1f), h.GetComponent<BoxCollider>().size);
            Assert.Equal(8, h.layer);
            Assert.True(h.GetComponent<Rigidbody>().isKinematic && !h.GetComponent<Rigidbody>().useGravity);
        }
        Press(R, "Level3");
        Assert.Equal((0.1f, 10f), (WorldManager.Pos_Threshold, WorldManager.Rot_Threshold));
        Assert.Equal(Color.green, Col(G("Level3")));
        Assert.Equal(Color.red, Col(G("Level1")));

        var caption = G("GameButton").GetComponentInChildren<Text>();
        Press(R, "GameButton");
        float t = Time.time;
        Assert.Equal("Stop Game", caption.text);
        // The round starts between 2 and 4 seconds after the button press.
        Assert.True(Engine.StepUntil(() => WorldManager.instance.isStart, 250));
        Assert.InRange(Time.time - t, 2, 4);
        Press(R, "GameButton");
        Assert.Equal("Start Game", caption.text);
        Assert.True(Engine.StepUntil(() => !WorldManager.instance.inTransition, 250));
        Assert.All(pieces, p => Near(p.originalPos, p.transform.position));
        Press(R, "GameButton");
        Assert.True(Engine.StepUntil(() => WorldManager.instance.isStart, 250));
        foreach (var p in pieces)
        {
            Assert.NotEqual(p.originalPos, p.transform.position);
            Assert.NotEqual(Quaternion.identity, p.transform.rotation);
            Grab(R, p);
            Assert.Same(Grabber(R), p.transform.parent);
            Assert.Equal(p.name, R.GetComponentInChildren<Text>().text);
            // Left-multiplying the hand by the inverse of the piece's rotation turns the held
            // piece back to zero rotation. The position line below runs after this, because the
            // turn also swings the piece.
            R.transform.rotation = Quaternion.Inverse(p.transform.rotation) * R.transform.rotation;
            // The piece is left 0.05 from its start, inside level 3's 0.1 limit.
            R.transform.position += p.originalPos + new Vector3(0.05f, 0, 0) - p.transform.position;
            Hold(R, false);
            Assert.Null(p.transform.parent);
            Assert.True(p.isSnapped);
            Assert.Equal(p.originalPos, p.transform.position);
            Assert.Equal(Color.white, Col(p.gameObject));
        }
        // One sound for each of the two snaps.
        Assert.Equal(2, Engine.Sounds.Count);
        // The round ends one frame after the last snap, spawning the effects and resetting the
        // caption.
        Engine.Step();
        Assert.NotNull(G("effects(Clone)"));
        Assert.False(WorldManager.instance.isStart);
        Assert.Equal("Start Game", caption.text);
    }

    [Fact]
    public void ASnapPutsAPieceUnderAParentBackOnItsStartPose()
    {
        var p = Scene()[0];
        var group = new GameObject("group").transform;
        group.position = new Vector3(1, 2, 3);
        group.rotation = Quaternion.Euler(0, 90, 0);
        // The parent is attached before Setup runs any frame, so the start pose is in world space
        // under a moved and turned parent.
        p.transform.SetParent(group);
        Setup();
        p.transform.position += new Vector3(0.05f, 0, 0);
        p.transform.Rotate(0, 5, 0);
        p.Snap();
        Near(p.originalPos, p.transform.position);
        Assert.Equal(0, Quaternion.Angle(Quaternion.Euler(p.originalRot), p.transform.rotation), 2);
    }

    [Theory]
    [InlineData(0, 0.15f, 0f, true)]
    [InlineData(0, 0.25f, 0f, false)]
    [InlineData(1, 0.05f, 15f, true)]
    [InlineData(1, 0.05f, 30f, false)]
    public void ADroppedPieceSnapsOnlyInsideTheLevelThresholds(int level, float dx, float yaw, bool snaps)
    {
        var p = Scene()[0];
        Setup();
        WorldManager.instance.SetLevel(level);
        Grab(R, p);
        R.transform.Rotate(0, yaw, 0);
        var drop = p.originalPos + new Vector3(dx, 0, 0);
        R.transform.position += drop - p.transform.position;
        Hold(R, false);
        Assert.Equal(snaps, p.isSnapped);
        // A snapped piece goes back to its start pose, turns white and plays one sound; otherwise
        // it keeps the drop pose and its idle colour.
        Near(snaps ? p.originalPos : drop, p.transform.position);
        Assert.Equal(snaps ? 0 : yaw, Quaternion.Angle(Quaternion.identity, p.transform.rotation), 2);
        Assert.Equal(snaps ? Color.white : new Color(1, 0.5f, 0.5f), Col(p.gameObject));
        Assert.Equal(snaps ? 1 : 0, Engine.Sounds.Count);
    }

    [Fact]
    public void TwoHandsScaleThePieceByTheirSpreadAndItScalesBackWhenDropped()
    {
        var p = Scene()[0];
        Setup();
        Grab(R, p);
        // The left hand grips 0.1 from the right hand, then moves 0.2 further, taking the spread
        // from 0.1 to 0.3. That triples the scale from 0.2 to 0.6.
        To(L, p.transform.position + new Vector3(0.1f, 0, 0));
        Hold(L, true);
        L.transform.position += new Vector3(0.2f, 0, 0);
        Engine.Step();
        Near(Vector3.one * 0.6f, p.transform.localScale);
        // Letting go with the right hand passes the piece to the left hand's grabber.
        Hold(R, false);
        Assert.Same(Grabber(L), p.transform.parent);
        Hold(L, false);
        Assert.Null(p.transform.parent);
        Steps(60);
        // After the last hand lets go the scale eases back: partway after 60 frames, and back at
        // 0.2 after 105.
        Assert.InRange(p.transform.localScale.x, 0.25f, 0.55f);
        Steps(45);
        Near(Vector3.one * 0.2f, p.transform.localScale);
    }

    [Theory]
    [InlineData("RightController", "Vertical_Right", 1f, 2f)]
    [InlineData("LeftController", "Mouse ScrollWheel", -1f, 0.03f)]
    public void TheHandleExtendsWithinItsLimits(string name, string axis, float value, float length)
    {
        Scene();
        Setup();
        Input.SetAxis(axis, value);
        Steps(100);
        var h = G(name);
        Assert.Equal(length, h.transform.GetChild(0).Find("Handle").localScale.y, 4);
        Assert.Equal(length + 0.17f, h.GetComponent<BoxCollider>().center.z, 4);
        Assert.Equal(length + 0.12f, Grabber(h).localPosition.z, 4);
    }

    [Fact]
    public void SwitchesSetTheCameraMask()
    {
        Scene();
        Setup();
        Press(R, "Switch1");
        // -1025 is every layer except 10, and -513 is every layer except 9; each switch turns
        // itself green and the other red.
        Assert.Equal(-1025, Camera.main.cullingMask);
        Assert.Equal((Color.green, Color.red), (Col(G("Switch1")), Col(G("Switch2"))));
        Press(L, "Switch2");
        Assert.Equal(-513, Camera.main.cullingMask);
        Assert.Equal((Color.red, Color.green), (Col(G("Switch1")), Col(G("Switch2"))));
    }

    [Fact]
    public void AHeldTubeSpinsOrLengthensItsLastBendAndTheViewersFollow()
    {
        Scene();
        var scope = Piece("Scope", -3, InteractiveObject.Type.tube);
        var line = new GameObject("Tube").AddComponent<LineRenderer>();
        line.positionCount = 4;
        // The last bend runs from (0, 0, 2) to (0.5, 0, 2.5): sqrt(0.5) long and 45 degrees off
        // forward.
        line.SetPosition(1, new Vector3(0, 0, 1));
        line.SetPosition(2, new Vector3(0, 0, 2));
        line.SetPosition(3, new Vector3(0.5f, 0, 2.5f));
        var con = new GameObject("connecter").transform;
        var top = new GameObject("ViewerTop", typeof(Camera)).transform;
        var bot = new GameObject("ViewerBot", typeof(Camera)).transform;
        Setup();
        Grab(R, scope);
        Input.SetAxis("Horizontal_Right", 1);
        Engine.Step();
        Vector3 p2 = line.GetPosition(2), seg = line.GetPosition(3) - p2;
        Assert.Equal(scope.transform.position, line.GetPosition(0));
        // Horizontal_Right spins the last bend to a new direction while keeping its length and its
        // 45 degrees to forward.
        Assert.True((seg - new Vector3(0.5f, 0, 0.5f)).magnitude > 0.1f);
        Assert.Equal(Mathf.Sqrt(0.5f), seg.magnitude, 4);
        Assert.Equal(45, Vector3.Angle(Vector3.forward, seg), 2);
        // The connecter sits at the bend's start and faces forward.
        Near(p2, con.position);
        Near(Vector3.forward, con.forward);
        Assert.Equal(5, top.GetComponent<Camera>().cullingMask);

        Input.SetAxis("Vertical_Right", 2);
        Steps(10);
        var longer = line.GetPosition(3) - p2;
        Near(seg.normalized, longer.normalized);
        // Ten frames of Vertical_Right lengthen the bend by 0.2 without changing its direction.
        Assert.Equal(seg.magnitude + 0.2f, longer.magnitude, 4);
        foreach (var v in new[] { top, bot })
        {
            // Both viewer cameras sit at the tube's end and look along the last bend.
            Near(line.GetPosition(3), v.position);
            Near(seg.normalized, v.forward);
        }
    }

    static TextMesh Tagged(string tag, string text)
    {
        var t = new GameObject(tag) { tag = tag }.AddComponent<TextMesh>();
        t.text = text;
        return t;
    }

    /// A trigger button at x, and the hand (a controller's box) that passes through it.
    T Button<T>(float x) where T : Component
    {
        // One shared hand with a 0.1 box is created on first use and parked far away between
        // presses.
        if (hand == null)
        {
            hand = new GameObject("hand");
            hand.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
            hand.transform.position = Far;
        }
        return Box(typeof(T).Name, new Vector3(x, 0, 0)).AddComponent<T>();
    }

    void Enter(Component button)
    {
        // One frame is enough for the hand to enter the trigger; the tests check each button's
        // effect after Leave.
        hand.transform.position = button.transform.position;
        Engine.Step();
    }

    void Leave()
    {
        hand.transform.position = Far;
        Engine.Step();
    }

    [Fact]
    public void TriggerButtonsChangeTheModelTheThresholdAndTheScene()
    {
        var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "vr-knee")).FullName;
        var png = new Texture2D(2, 2).EncodeToPNG();
        // 256 fixture slides named knee0 to knee255 are written for the knee model.
        for (int i = 0; i < 256; i++) File.WriteAllBytes(Path.Combine(dir, "knee" + i + ".png"), png);
        Engine.ResourcesFolder = dir;
        var bone = new GameObject("brain_bone");
        var box = bone.AddComponent<BoxCollider>();
        // The old slide must be gone afterwards, so the model load replaces brain_bone's children.
        new GameObject("old slide").transform.parent = bone.transform;
        var cube = new GameObject("CubeP").transform;
        var label = Tagged("label", "");
        var tt = Tagged("tt", "0.05");
        var shader = new Shader { name = "CrossSection" };
        var model = Button<ChangeModel>(5);
        model.model = "knee";
        model.CrossSectionShader = shader;
        var plus = Button<ChangeThreshold>(7);
        plus.how = "+";
        var next = Button<ChangeScene>(9);
        next.NextScene = "Next";
        Engine.Scenes["Next"] = () => new GameObject("next");
        Engine.Step();

        Enter(model);
        var centre = new Vector3(-2.26651f, -1.647582f, -0.5358511f);
        Assert.Equal(new Color(0, 0.5f, 0.5f), Col(model.gameObject));
        // While the hand is inside, the button shows (0, 0.5, 0.5), and the label shows the centre
        // that CubeP is moved to.
        Assert.Equal("-2.26651 -1.647582 -0.5358511", label.text);
        Assert.Equal(centre, cube.position);
        Leave();
        Assert.Equal(new Color(1, 0.5f, 0.5f), Col(model.gameObject));
        Assert.Equal(new Vector3(0.087f, 2.046f, -0.943f), bone.transform.position);
        Assert.Equal((centre, new Vector3(0.3143028f, 0.5150648f, 0.4233878f)), (box.center, box.size));
        var slides = bone.transform.Cast<Transform>().ToList();
        Assert.Equal(256, slides.Count);
        Assert.Equal(("knee0", "knee255"), (slides[0].GetComponent<SpriteRenderer>().sprite.name, slides[255].GetComponent<SpriteRenderer>().sprite.name));
        // Slides are stacked 0.00075 apart on z, so the last one sits at 0.1 + 255 * 0.00075.
        Near(new Vector3(-0.3f, 1.1f, 0.1f + 255 * 0.00075f), slides[255].position);
        Assert.All(slides, s => Assert.Same(shader, s.GetComponent<Renderer>().material.shader));

        Enter(plus);
        Assert.Equal(new Color(0, 0.5f, 0.5f), Col(plus.gameObject));
        Leave();
        // One + step takes the threshold from 0.05 to 0.10, written with two decimals to tt, to
        // the label and to every slide.
        Assert.Equal(("0.10", "Threshold = 0.10"), (tt.text, label.text));
        Assert.All(slides, s => Assert.Equal(0.1f, s.GetComponent<Renderer>().material.GetFloat("_CutOffThreshold")));

        Enter(next);
        Leave();
        // Two scenes are counted after the change, and brain_bone has no children left.
        Assert.Equal(0, bone.transform.childCount);
        Assert.NotNull(G("next"));
        Assert.Equal(2, SceneManager.sceneCount);
    }

    [Theory]
    [InlineData("0.95", "+", "1.00")]
    [InlineData("1", "+", "1")]
    [InlineData("0.05", "-", "0.00")]
    [InlineData("0", "-", "0")]
    [InlineData("1.5", "-", "0.00")]
    [InlineData("0.5", "reset", "0.05")]
    public void TheThresholdStepsStayInsideZeroToOne(string start, string how, string end)
    {
        var tt = Tagged("tt", start);
        var label = Tagged("label", "");
        var slide = new GameObject("s") { tag = "slide" }.AddComponent<SpriteRenderer>();
        var button = Button<ChangeThreshold>(0);
        button.how = how;
        Engine.Step();
        Enter(button);
        Leave();
        Assert.Equal((end, "Threshold = " + end), (tt.text, label.text));
        Assert.Equal(float.Parse(end), slide.material.GetFloat("_CutOffThreshold"));
    }
}
