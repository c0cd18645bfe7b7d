using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Spins its RectTransform about z at 200 degrees per second regardless of frame rate.
/// </summary>
public class LoadingCircle : MonoBehaviour
{
    private float rotateSpeed = 200f;
    private RectTransform rectComponent;
    // Start is called before the first frame update
    void Start()
    {
        rectComponent = GetComponent<RectTransform>();
    }

    // Update is called once per frame
    void Update()
    {
        rectComponent.Rotate(0f, 0f, rotateSpeed * Time.deltaTime);
    }
}
