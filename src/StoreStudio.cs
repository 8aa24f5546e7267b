/*
 * Switches between preview sets that render a prefab to a texture. Awake collects all sets,
 * inactive ones too, and deactivates them. SetPreview first stops any running preview, then
 * activates the set with the matching id and returns its texture. It returns null when no id
 * matches.
 */
using UnityEngine;

public class StoreStudio : MonoBehaviour {
	private StoreStudioSet[] sets;
	private StoreStudioSet activeSet;

	private static StoreStudio instance;

	void Awake () {
		instance = this;
		
		sets = GetComponentsInChildren<StoreStudioSet>(true);
		for (int i = 0; i < sets.Length; ++i) {
			sets[i].Deactivate();
		}
	}

	public static RenderTexture SetPreview(int _id, GameObject _prefab) {
		StopPreview();

		for (int i = 0; i < instance.sets.Length; ++i) {
			if (instance.sets[i].id == _id) {
				instance.activeSet = instance.sets[i];
				return instance.sets[i].Activate(_prefab);
			}
		}
		return null;
	}

	public static void StopPreview() {
		if (instance.activeSet != null) {
			instance.activeSet.Deactivate();
			instance.activeSet = null;
		}
	}
}
