using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Touch version: one finger rotates this object, two fingers zoom brain_bone, three move this
/// object; all are disabled while drawing.
/// </summary>
public class CubeEventold : MonoBehaviour {
    public float perspectiveZoomSpeed = 0.5f;  // The rate of change of the field of view in perspective mode.
    public float orthoZoomSpeed = 0.5f;      // The rate of change of the orthographic size in orthographic mode.
    public float rotSpeed = 40f;
    public bool isDrawing = false;
    float initialFingersDistance;
    Vector3 initialScale;

    Text infoText;

    void Update() {
        GameObject DrawButton = GameObject.Find ("Draw");
        // Reads the drawing flag from the Draw object each frame so touches do not rotate while
        // drawing.
        isDrawing = DrawButton.GetComponent<MoveViewer>().drawing;

        GameObject targetObject = GameObject.Find ("brain_bone");
        if (!isDrawing && Input.touchCount == 1) {
            //calcuate the coordinate   
            float rotateX = Input.GetAxis ("Mouse X") * rotSpeed * Mathf.Deg2Rad;
            float rotateY = Input.GetAxis ("Mouse Y") * rotSpeed * Mathf.Deg2Rad;
            transform.RotateAround (Vector3.up, -rotateX);
            transform.RotateAround (Vector3.right, rotateY);
            infoText = GameObject.Find ("displayInfo").GetComponent <Text> ();
            infoText.text = "one finger";

        } else if (!isDrawing && Input.touchCount == 2) {             //zoom in or zoom out                        
            infoText = GameObject.Find ("displayInfo").GetComponent <Text> ();
            infoText.text = "two finger";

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
            if (targetObject.transform.localScale.x >= 2.5f) {
                targetObject.transform.localScale = new Vector3 (2.4f, 2.4f, 2.4f);
            } else if (targetObject.transform.localScale.x <= 0.1f) {
                targetObject.transform.localScale = new Vector3 (0.2f, 0.2f, 0.2f);
            } else {
                float deltascale = (-deltaMagnitudeDiff) / (100);
                targetObject.transform.localScale +=new Vector3 (deltascale, deltascale, deltascale);
                infoText.text = deltascale.ToString();
            }

        } else if ( !isDrawing && Input.touchCount == 3) {
            // Store the first touch.
            Touch touch_0 = Input.touches[0];

            float speed =  50 * Time.deltaTime;     
            // Moves toward the touch's screen position in pixels, treated as a world position.
            transform.position = Vector3.MoveTowards( transform.position, touch_0.position, speed);
        }
    }    
}
