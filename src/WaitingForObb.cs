/*
 * Polls once per second until the resource named test can be loaded, then instantiates and
 * activates each non-null entry of objectsToInstantiate and destroys its own object.
 */
using UnityEngine;
using System.Collections;

public class WaitingForObb : MonoBehaviour
{
	public GameObject[] objectsToInstantiate;

	void Awake ()
	{
		StartCoroutine(CheckObb());
	}

	IEnumerator CheckObb ()
	{
		Debug.Log("WaitingForObb:  CheckObb()");

		// The do-while waits a full second before the first check.
		do
		{
			yield return new WaitForSeconds(1f);
			Debug.Log("WaitingForObb: not found yet");
		}
		while (Resources.Load("test") == null);

		OnObbLoaded();
	}

	void OnObbLoaded ()
	{
		for (int i = 0; i < objectsToInstantiate.Length; i++)
		{
			if (objectsToInstantiate[i] != null)
			{
				GameObject obj = Instantiate(objectsToInstantiate[i]);
				if (obj != null)
				{
					obj.SetActive(true);
				}
			}
		}

		Destroy(gameObject);
	}
}
