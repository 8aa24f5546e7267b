/*
 * An empty MonoBehaviour whose Start and Update do nothing.
 */
using UnityEngine;

public class IngameStorePrefab : MonoBehaviour 
{
	void Start() 
	{
	}
	
	void Update() 
	{
	}
}
