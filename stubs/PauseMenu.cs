// Stand-in for the engine maker's sample pause menu (PauseMenu): only what src/ calls. MenuOff
// turns the menu off and lets time run again.
using UnityEngine;

public class PauseMenu : MonoBehaviour
{
    public bool menuOn;

    public void MenuOff()
    {
        menuOn = false;
        Time.timeScale = 1f;
    }
}
