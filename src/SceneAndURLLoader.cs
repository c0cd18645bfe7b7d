using UnityEngine;
using UnityEngine.SceneManagement;
public class SceneAndURLLoader : MonoBehaviour
{
    PauseMenu m_PauseMenu;

    void Awake()
    {
        // SceneLoad needs a PauseMenu on this object or a child, or it throws before loading.
        m_PauseMenu = GetComponentInChildren<PauseMenu>();
    }

    public void SceneLoad(string sceneName)
    {
        //This loads the scene and removes the Pause Menu as well, so we make sure to stop the game, otherwise the level keeps playing in the background but the player is back in the menu scene
        m_PauseMenu.MenuOff();
        UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
    }
    public void LoadURL(string url)
    {
        Application.OpenURL(url);
    }
}
