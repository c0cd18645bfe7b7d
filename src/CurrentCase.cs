/*
 * Keeps the first CurrentCase alive across scene loads to hold a case number; later copies destroy
 * themselves.
 */
using UnityEngine;

public class CurrentCase : MonoBehaviour {
    public static CurrentCase Instance;

    public int caseNumber;

    void Awake() {
        if (Instance == null) {
            DontDestroyOnLoad (gameObject);
            Instance = this;
        } else if (Instance != this) {
            Destroy (gameObject);
        }
    }
}
