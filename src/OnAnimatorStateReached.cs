/*
 * An animator state behaviour that, on entering its state, passes its visible flag to
 * IngameStoreUI.StateReached, which hides the store background when it is false.
 */
using UnityEngine;

public class OnAnimatorStateReached : StateMachineBehaviour {
    public bool visible;

    public override void OnStateEnter(Animator _animator, AnimatorStateInfo _stateInfo, int _layerIndex) {
        Store.IngameStoreUI.StateReached(visible);
    }

    public override void OnStateExit(Animator _animator, AnimatorStateInfo _stateInfo, int _layerIndex) {
    }
    
    public override void OnStateUpdate(Animator _animator, AnimatorStateInfo _stateInfo, int _layerIndex) {
    }
}
