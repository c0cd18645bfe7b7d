/*
 * Each public method loads one fixed scene by name in single mode, replacing the current scene, so
 * every name must be in the build settings.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
public class SceneChanger : MonoBehaviour
{
    public void GoCaseListScreen()
    {
        SceneManager.LoadScene("case_list_screen");
    }
    public void CancelCurrent() {
        SceneManager.LoadScene("login_screen");
    }
    public void GoRegisterScreen() {
        SceneManager.LoadScene("register_screen");
    }
    public void GoResetListScreen() {
        SceneManager.LoadScene("reset_screen");
    }
    public void GoViewerScreen() {
        SceneManager.LoadScene("viewer_screen");
    }
}
