/*
 * Holds a camera reference; its Start and Update methods do nothing.
 */
using UnityEngine;

public class StoreStudioPrefab : MonoBehaviour {
    public Camera cam;

    void Start () {
    
    }
    
    void Update () {
    
    }
}
