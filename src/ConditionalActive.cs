/*
 * Shows or hides a set of objects based on OnlineTester.online. Start hides them all, and Update
 * calls SetVisibility only when the wanted state differs from the last one, so each change toggles
 * the objects once.
 */
using UnityEngine;

public enum ConditionalActiveType {
    undef,
    online,
    offline
}

public class ConditionalActive : MonoBehaviour {
    public ConditionalActiveType type;
    public GameObject[] objects;

    private bool state;

    void Start() {
        SetVisibility(false);
    }

    void Update() {
        bool oldState = state;

        // With type undef neither case matches, so state stays false and the objects stay hidden.
        switch (type) {
            case ConditionalActiveType.online:
                state = OnlineTester.online;
                break;
            case ConditionalActiveType.offline:
                state = !OnlineTester.online;
                break;
        }

        if (state != oldState) {
            SetVisibility(state);
        }
    }

    public void SetVisibility(bool _visible) {
        for (int i = 0; i < objects.Length; ++i) {
            objects[i].SetActive(_visible);
        }

        state = _visible;
    }
}
