/*
 * Marks its game object to survive scene loads, doing so from Start.
 */
using UnityEngine;

public class DontDestroy : MonoBehaviour {
    void Start() {
        DontDestroyOnLoad(gameObject);
    }
}
