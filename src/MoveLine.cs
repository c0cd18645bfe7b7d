/*
 * While the object is dragged with the mouse, moves it to the world point under the cursor, 2
 * units in front of the main camera, and logs its x and y.
 */
using UnityEngine;

public class MoveLine : MonoBehaviour
{
    private Vector3 mousePosition;
    private Vector3 initialPosition;
    private Vector3 deltaPosition;
    void Start()
    {

    }

    void OnMouseDown()
    {
    }

    private void OnMouseDrag()
    {
        Vector3 mousePositionInput = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 2.0f);
        Vector3 gameWorldPos = Camera.main.ScreenToWorldPoint(mousePositionInput);
        gameObject.transform.position = gameWorldPos;
        Debug.Log(transform.position.x + " - " + transform.position.y);
    }
}
