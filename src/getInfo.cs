/*
 * Shows the graphics device name in this Text at start, then rewrites it every frame with the
 * scale, Euler rotation and position of the object named Cube. Text set by UpdateText lasts only
 * until the next Update.
 */
using UnityEngine;
using UnityEngine.UI;

public class getInfo : MonoBehaviour {

    Text thisText;
    GameObject bone;

    void Start () {
        thisText = gameObject.GetComponent<Text> ();                // Get the text component of this gameObject
        thisText.text = SystemInfo.graphicsDeviceName.ToString ();
        Debug.Log (SystemInfo.graphicsDeviceName);
        // Found by name once at Start, so Update keeps using this object even if another named
        // Cube appears later.
        bone = GameObject.Find ("Cube");
    }

    void Update () {
        string outstr;
        outstr = SystemInfo.graphicsDeviceName.ToString () + ", scale =  " + bone.transform.localScale.x.ToString () + ", r.x =" + bone.transform.rotation.eulerAngles.x
         + ", r.y =" + bone.transform.rotation.eulerAngles.y + ", r.z =" + bone.transform.rotation.eulerAngles.z
         + ", p.x =" + bone.transform.position.x
         + ", p.y =" + bone.transform.position.y + ", p.z =" + bone.transform.position.z;
        thisText.text = outstr;
    }

    public void UpdateText (string str) {
        thisText.text = str;
    }
}
