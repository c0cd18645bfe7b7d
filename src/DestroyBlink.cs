/*
 * Destroys the GameObject it is on half a second after it starts.
 */
using UnityEngine;

public class DestroyBlink : MonoBehaviour {

    void Start() {
        Destroy (gameObject, 0.5f);
    }
}
