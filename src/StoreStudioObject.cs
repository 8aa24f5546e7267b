/*
 * A component with empty Start and Update methods and no other behaviour.
 */
using UnityEngine;

public class StoreStudioObject : MonoBehaviour {
	void Start () {
	
	}
	
    void Update () {
	
	}
}
