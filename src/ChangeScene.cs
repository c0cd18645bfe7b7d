/*
 * Works as a trigger button. Entering tints it with its red channel removed. Leaving clears the
 * slices under brain_bone, restores the colour and loads NextScene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ChangeScene : MonoBehaviour
{
    public string NextScene = "";
    Material originalMat;
    private Color color1;
    private Color color2;

    void Start()
    {

        originalMat = GetComponent<Renderer>().material;

        color1 = originalMat.color;
        color2 = originalMat.color;
        color2.r = 0;

    }

    void OnTriggerExit()
    {

        GameObject bone_parent = GameObject.Find("brain_bone");
        foreach (Transform child in bone_parent.transform)
        {
            Destroy(child.gameObject);
        }
        System.GC.Collect();
        gameObject.GetComponent<Renderer>().material.color = color1;
        Scene currentScene = SceneManager.GetActiveScene();
        // Additive mode loads NextScene alongside the scenes already open instead of replacing
        // them.
        SceneManager.LoadScene(NextScene, LoadSceneMode.Additive);

    }
    void OnTriggerEnter() {
        gameObject.GetComponent<Renderer>().material.color = color2;
    }
}
