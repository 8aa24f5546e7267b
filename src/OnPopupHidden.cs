/*
 * Deactivates the animator's game object as soon as the attached state is entered.
 */
using UnityEngine;

public class OnPopupHidden : StateMachineBehaviour {
    public override void OnStateEnter(Animator _animator, AnimatorStateInfo _stateInfo, int _layerIndex) {
        _animator.gameObject.SetActive(false);
    }
}
