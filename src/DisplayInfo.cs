using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the graphics device name on this Text at start, then each frame brain_bone's scale and
/// rotation.
/// </summary>
public class DisplayInfo : MonoBehaviour {

    Text thisText;
    GameObject bone;

    void Start () {
        thisText = gameObject.GetComponent<Text> ();                // Get the text component of this gameObject
        thisText.text = SystemInfo.graphicsDeviceName.ToString ();
        Debug.Log (SystemInfo.graphicsDeviceName);
        bone = GameObject.Find ("brain_bone");
    }

    void Update () {
        string outstr;
        // The status string is built and shown each frame.
        outstr = SystemInfo.graphicsDeviceName.ToString () + ", scale =  " + bone.transform.localScale.x.ToString () + ", r.x =" + bone.transform.rotation.eulerAngles.x
         + ", r.y =" + bone.transform.rotation.eulerAngles.y + ", r.z =" + bone.transform.rotation.eulerAngles.z;
        thisText.text = outstr;
    }

    public void UpdateText (string str) {
        thisText.text = str;
    }
}
