/*
 * Deactivates its own game object in Awake, as soon as it loads.
 */
using UnityEngine;

public class DisableOnStart : MonoBehaviour {
    void Awake() {
        gameObject.SetActive(false);
    }
}
