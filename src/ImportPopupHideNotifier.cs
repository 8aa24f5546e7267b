using UnityEngine;

public class ImportPopupHideNotifier : StateMachineBehaviour {

	public override void OnStateEnter(Animator _animator, AnimatorStateInfo _stateInfo, int _layerIndex) {
	}
	
	// OnStateExit is called when a transition ends and the state machine finishes evaluating this state
	public override void OnStateExit(Animator _animator, AnimatorStateInfo _stateInfo, int _layerIndex) {
		ImportPopup com = _animator.gameObject.GetComponent<ImportPopup>();
		if (com != null) {
			com.OnHideComplete();
		} else {
			Debug.LogError("ImportPopupHideNotifier - popup not found!");
		}
	}
}
