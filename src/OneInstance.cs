/*
 * Keeps the first instance to start and destroys the game objects of later ones.
 */
using UnityEngine;

public class OneInstance : MonoBehaviour {
    private static OneInstance instance;

    void Start() {
        if (instance != null) {
            Destroy(gameObject);
        } else {
            instance = this;
        }
    }
}
