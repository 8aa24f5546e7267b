/*
 * Marks an object as tappable; Start checks its layer and falls back to a sibling IClickTarget.
 */
using UnityEngine;

public class IClickable : MonoBehaviour
{
	public IClickTarget target;
	public bool dragable;

	protected void Start()
	{
		if (gameObject.layer != ClickableManager.layerClickable) {
			Debug.LogError("Clickable: " + gameObject.name + " layer not set to clickable!");
		}
		if (target == null) {
            target = GetComponent<IClickTarget>();
		}
	}

	public virtual bool OnClick() {
		return false;
	}
}
