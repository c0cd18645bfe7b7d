/*
 * Drives scene navigation components through the Engine test harness. Each test resets it,
 * registers scene builders and prefabs by name, calls a component method and steps frames, then
 * checks the active scene, the surviving objects, the logged errors or the opened URLs. Scene
 * loads requested through SceneManager take effect on Engine.Step, not at the call.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class NavigationTests
{
    public NavigationTests()
    {
        Engine.Reset();
    }

    [Fact]
    public void SceneChangerButtonsOpenTheirScreens()
    {
        foreach (var name in new[] { "case_list_screen", "login_screen", "register_screen", "reset_screen", "viewer_screen" })
        {
            // Every screen's builder spawns a fresh "buttons" changer, so each step can click the
            // one in the newly loaded scene.
            Engine.Scenes[name] = () => new GameObject("buttons").AddComponent<SceneChanger>();
        }
        var changer = new GameObject("buttons").AddComponent<SceneChanger>();
        // CancelCurrent is expected to lead back to the login screen.
        var steps = new (System.Action<SceneChanger> click, string scene)[]
        {
            (c => c.GoCaseListScreen(), "case_list_screen"),
            (c => c.CancelCurrent(), "login_screen"),
            (c => c.GoRegisterScreen(), "register_screen"),
            (c => c.GoResetListScreen(), "reset_screen"),
            (c => c.GoViewerScreen(), "viewer_screen"),
        };
        foreach (var (click, scene) in steps)
        {
            click(changer);
            // The load stays pending until the next step.
            Assert.NotEqual(scene, SceneManager.GetActiveScene().name);
            Engine.Step();
            Assert.Equal(scene, SceneManager.GetActiveScene().name);
            // The previous changer left with its scene; the final Single check shows that no
            // copies linger.
            changer = GameObject.Find("buttons").GetComponent<SceneChanger>();
        }
        Assert.Single(GameObject.FindObjectsOfType<SceneChanger>());
    }

    [Fact]
    public void LevelResetLeavesOnlyTheFirstScene()
    {
        Engine.Scenes["first"] = () => new GameObject("reset").AddComponent<LevelReset>();
        Engine.Scenes["second"] = () => new GameObject("extra");
        SceneManager.LoadScene("first");
        Engine.Step();
        // The additive load keeps "first" loaded alongside "second".
        SceneManager.LoadScene("second", LoadSceneMode.Additive);
        Engine.Step();
        Assert.Equal(2, SceneManager.sceneCount);
        Assert.NotNull(GameObject.Find("extra"));

        // The click handler is called directly with a default event.
        GameObject.Find("reset").GetComponent<LevelReset>().OnPointerClick(new UnityEngine.EventSystems.PointerEventData());
        Engine.Step();

        Assert.Equal(1, SceneManager.sceneCount);
        Assert.Equal("first", SceneManager.GetSceneAt(0).name);
        // The reset drops the additive scene's objects but keeps the first scene's.
        Assert.Null(GameObject.Find("extra"));
        Assert.NotNull(GameObject.Find("reset"));
    }

    [Fact]
    public void UnknownSceneLoadsNothingAndLogsAnError()
    {
        var marker = new GameObject("marker");
        // No builder is registered for viewer_screen, so this load has nothing to load.
        new GameObject("buttons").AddComponent<SceneChanger>().GoViewerScreen();
        Engine.Step();
        Assert.Equal("", SceneManager.GetActiveScene().name);
        // UnityEngine.Object converts to false once destroyed, so the marker outlived the failed
        // load.
        Assert.True(marker);
        Assert.Contains(Engine.Errors, e => e.Contains("viewer_screen"));
    }

    [Fact]
    public void CurrentCaseSurvivesAndTheSecondCopyIsDestroyed()
    {
        Engine.Scenes["a"] = () => new GameObject("case").AddComponent<CurrentCase>().caseNumber = 1;
        Engine.Scenes["b"] = () => new GameObject("case").AddComponent<CurrentCase>().caseNumber = 2;
        // The static instance is cleared so that a value left by another test cannot pass as the
        // first copy.
        CurrentCase.Instance = null;
        SceneManager.LoadScene("a");
        Engine.Step();
        var first = CurrentCase.Instance;
        SceneManager.LoadScene("b");
        Engine.Step();
        // After two steps, only the copy with caseNumber 1 must remain.
        Engine.Step();

        Assert.Same(first, CurrentCase.Instance);
        Assert.True(first.gameObject);
        Assert.Equal(1, GameObject.FindObjectsOfType<CurrentCase>().Single().caseNumber);
    }

    [Fact]
    public void MenuLoaderSpawnsOneMenuAndTheLoaderUnpausesAndLoads()
    {
        var menu = new GameObject("menu");
        Engine.Prefabs["menu"] = menu;
        menu.AddComponent<UnityEngine.UI.Text>();
        var host = new GameObject("host");
        // The host is inactive while menuUI is assigned, so its start-up hooks run on activation
        // with the field already set.
        host.SetActive(false);
        host.AddComponent<MenuSceneLoader>().menuUI = menu;
        host.SetActive(true);
        // Only active, enabled Text components count, so exactly one clone must exist.
        Assert.Equal("menu(Clone)", Object.FindObjectsOfType<UnityEngine.UI.Text>().Single(t => t.isActiveAndEnabled).name);

        Engine.Scenes["x"] = () => { };
        var loader = new GameObject("loader");
        new GameObject("pause").transform.parent = loader.transform;
        loader.transform.GetChild(0).gameObject.AddComponent<PauseMenu>();
        var sceneLoader = loader.AddComponent<SceneAndURLLoader>();
        // Time is paused here; SceneLoad must restore 1 at once, before the step loads the scene.
        Time.timeScale = 0f;
        sceneLoader.SceneLoad("x");
        Assert.Equal(1f, Time.timeScale);
        Engine.Step();
        Assert.Equal("x", SceneManager.GetActiveScene().name);

        sceneLoader.LoadURL("http://127.0.0.1/help");
        // The opened URL appears exactly once in Engine.OpenedUrls.
        Assert.Equal(new[] { "http://127.0.0.1/help" }, Engine.OpenedUrls);
    }
}
