/*
 * Rotates and scales the object named brain_bone from four inputs: a mouse drag on this object, a
 * two-finger pinch, the Horizontal and Vertical axes, and the zoom and reset keys. Scale is
 * checked only on x and snapped back into about 0.2 to 5.4. Turns about the up axis get three
 * extra steps while the rotation's quaternion y lies in either of two bands. Home restores a fixed
 * position, scale and rotation.
 */
using UnityEngine;
using UnityEngine.UI;


public class CubeEvent : MonoBehaviour {
    public float perspectiveZoomSpeed = 0.5f;  // The rate of change of the field of view in perspective mode.
    public float orthoZoomSpeed = 0.5f;      // The rate of change of the orthographic size in orthographic mode.
    /// <summary>
    /// Used only by OnMouseDrag; Update declares its own rotSpeed of 50 that hides this field.
    /// </summary>
    public float rotSpeed = 5f;

    public bool isDrawing = false;
    float initialFingersDistance;
    Vector3 initialScale;

    Text infoText;

    private Vector3 mousePosition;
    private Vector3 initialPosition;
    private Vector3 deltaPosition;


    /// <summary>
    /// Unity calls this while the mouse is held after pressing on this object's collider, and
    /// brain_bone is looked up again on each call.
    /// </summary>
    void OnMouseDrag() {

        GameObject lumbar = GameObject.Find ("brain_bone");

        //calcuate the coordinate   
        float rotateX = Input.GetAxis ("Mouse X") * rotSpeed * Mathf.Deg2Rad;
        float rotateY = Input.GetAxis ("Mouse Y") * rotSpeed * Mathf.Deg2Rad;
        // A rightward drag gives a positive rotateX, which turns the object the opposite way about
        // world up.
        lumbar.transform.RotateAround (Vector3.up, -rotateX);
        lumbar.transform.RotateAround (Vector3.right, rotateY);

        infoText = GameObject.Find ("displayInfo").GetComponent <Text> ();
        infoText.text = "one finger rotateX = " + rotateX + ", rotateY = " +  rotateY ;

        print("mouse drag rotX  " + rotateX);
        if (rotateX < 0f) {
            // localRotation.y is the quaternion's y component, not an angle; while it is in either
            // band, three extra turns of Time.deltaTime×50 follow in the direction set by the sign
            // of rotateX.
            if (lumbar.transform.localRotation.y < 0.834f && lumbar.transform.localRotation.y > 0.537f ||
                 lumbar.transform.localRotation.y < -0.544f && lumbar.transform.localRotation.y > -0.8f ) {
                lumbar.transform.Rotate (Vector3.up * Time.deltaTime * 50);
                lumbar.transform.Rotate (Vector3.up * Time.deltaTime * 50);
                lumbar.transform.Rotate (Vector3.up * Time.deltaTime * 50);
            }
        }
        if (rotateX > 0f) {
            if (lumbar.transform.localRotation.y < 0.834f && lumbar.transform.localRotation.y > 0.537f ||
                 lumbar.transform.localRotation.y < -0.544f && lumbar.transform.localRotation.y > -0.8f ) {
                print ("-- in the bad view zoon " + lumbar.transform.localRotation.y  ); 
                lumbar.transform.Rotate (Vector3.down * Time.deltaTime * 50);
                lumbar.transform.Rotate (Vector3.down * Time.deltaTime * 50);
                lumbar.transform.Rotate (Vector3.down * Time.deltaTime * 50);

            }
        }
    }


    void Update() {
        GameObject lumbar = GameObject.Find ("brain_bone");

        // These locals take precedence over the rotSpeed field inside Update.
        float v, h, rotSpeed;
        if ( Input.touchCount == 2 ) {             //zoom in or zoom out                        
            // Store both touches.
            Touch touch_0 = Input.touches[0];
            Touch touch_1 = Input.touches[1];

            // Find the position in the previous frame of each touch.
            Vector2 touch_0_previous_position = touch_0.position - touch_0.deltaPosition;
            Vector2 touch_1_previous_position = touch_1.position - touch_1.deltaPosition;

            // Find the magnitude of the vector (the distance) between the touches in each frame.
            float previous_touch_aspect = (touch_0_previous_position - touch_1_previous_position).magnitude;
            float touch_aspect = (touch_0.position - touch_1.position).magnitude;

            // Find the difference in the distances between each frame.
            float deltaMagnitudeDiff = previous_touch_aspect - touch_aspect;

            //zoom in ana zoom out
            if (lumbar.transform.localScale.x >= 5.5f) {
                lumbar.transform.localScale = new Vector3 (5.4f, 5.4f, 5.4f);
            } else if (lumbar.transform.localScale.x <= 0.1f) {
                lumbar.transform.localScale = new Vector3 (0.2f, 0.2f, 0.2f);
            } else {
                float deltascale = (-deltaMagnitudeDiff) / (150);
                lumbar.transform.localScale += new Vector3 (deltascale, deltascale, deltascale);
            }

        }     // zoom end.
        h = Input.GetAxis ("Horizontal");
        v = Input.GetAxis ("Vertical");
        rotSpeed = 50.0f;
        if (h < 0) {
            print ("left y " + lumbar.transform.localRotation.y);
            // Turns at 50 degrees per second about the local up axis, then three extra turns when
            // the quaternion y is inside either band.
            lumbar.transform.Rotate (Vector3.up * Time.deltaTime * rotSpeed);
            if (lumbar.transform.localRotation.y < 0.834f && lumbar.transform.localRotation.y > 0.537f ||
                 lumbar.transform.localRotation.y < -0.544f && lumbar.transform.localRotation.y > -0.8f ) {
                lumbar.transform.Rotate (Vector3.up * Time.deltaTime * 50);
                lumbar.transform.Rotate (Vector3.up * Time.deltaTime * 50);
                lumbar.transform.Rotate (Vector3.up * Time.deltaTime * 50);
            }
        }
        if (h > 0) {
            print ("right y " + lumbar.transform.localRotation.y);
            lumbar.transform.Rotate (Vector3.down * Time.deltaTime * rotSpeed);
            if (lumbar.transform.localRotation.y < 0.834f && lumbar.transform.localRotation.y > 0.537f ||
                 lumbar.transform.localRotation.y < -0.544f && lumbar.transform.localRotation.y > -0.8f ) {
                print ("-- in the bad view zoon " + lumbar.transform.localRotation.y  ); 
                lumbar.transform.Rotate (Vector3.down * Time.deltaTime * 50);
                lumbar.transform.Rotate (Vector3.down * Time.deltaTime * 50);
                lumbar.transform.Rotate (Vector3.down * Time.deltaTime * 50);
            }
        }

        if (v < 0) {
            print ("down");
            // Vertical input tilts about the local left or right axis, with no band check.
            lumbar.transform.Rotate (Vector3.left * Time.deltaTime * rotSpeed);
        }
        if (v > 0) {
            print ("up");
            lumbar.transform.Rotate (Vector3.right * Time.deltaTime * rotSpeed);
        }
        // for keyboard                

        //magifier + key
        if (Input.GetKey (KeyCode.Plus) || Input.GetKey (KeyCode.PageUp) || Input.GetKey(KeyCode.Equals) )
        {
            print ("+ key.");
            // Holding a zoom key adds 0.5 per frame, so the growth rate depends on the frame rate.
            if (lumbar.transform.localScale.x >= 5.5f) {
                lumbar.transform.localScale = new Vector3 (5.4f, 5.4f, 5.4f);
            } else if (lumbar.transform.localScale.x <= 0.1f) {
                lumbar.transform.localScale = new Vector3 (0.2f, 0.2f, 0.2f);
            } else {
                float deltaScale = 0.5f;
                lumbar.transform.localScale += new Vector3 (deltaScale, deltaScale, deltaScale);
            }
        }

        //magifier 
        if (Input.GetKey (KeyCode.Minus) || Input.GetKey (KeyCode.PageDown) || Input.GetKey(KeyCode.Underscore) ) {
            print ("- key.");
            // A step that would take the scale to 0.1 or below stops it at 0.2 instead.
            if (lumbar.transform.localScale.x >= 5.5f) {
                lumbar.transform.localScale = new Vector3 (5.4f, 5.4f, 5.4f);
            } else if (lumbar.transform.localScale.x <= 0.6f) {
                lumbar.transform.localScale = new Vector3 (0.2f, 0.2f, 0.2f);
            } else {
                float deltaScale = -0.5f;
                lumbar.transform.localScale += new Vector3 (deltaScale, deltaScale, deltaScale);
            }
        }
        if (Input.GetKey (KeyCode.Home) ) {
            print ("reset key.");
            // Home runs after all other input this frame, so its fixed position, scale 3 and zero
            // rotation win.
            lumbar.transform.position = new Vector3 (1f, 1f, 5f);
            lumbar.transform.localScale = new Vector3 (3f, 3f, 3f);
            lumbar.transform.rotation = Quaternion.Euler( 0f, 0f, 0f);
        }
    }    

}
