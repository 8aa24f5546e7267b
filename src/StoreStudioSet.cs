/*
 * One preview setup. Activate shows the set, places a copy of the prefab under the position object
 * and sets the Animator "preview" flag if an Animator is present. It then returns the camera's
 * target texture. Deactivate destroys the copy and hides the set.
 */
using UnityEngine;

public class StoreStudioSet : MonoBehaviour {
    [SerializeField] protected int __id;
	[SerializeField] protected Camera cam;
	[SerializeField] protected GameObject position;
	
	protected GameObject obj;

	public int id {
		get { return __id; }
	}

	public RenderTexture Activate(GameObject _prefab) {
		gameObject.SetActive(true);

		obj = GameObject.Instantiate(_prefab);
		obj.transform.SetParent(position.transform, false);
		obj.transform.localScale = Vector3.one;
		obj.SetActive(true);

		Animator animator = obj.GetComponent<Animator>();
		if (animator != null) {
			animator.SetBool("preview", true);
		}

		return cam.targetTexture;
	}

	public void Deactivate() {
		if (obj != null) {
			GameObject.Destroy(obj);
			obj = null;
		}

		gameObject.SetActive(false);
	}
}
