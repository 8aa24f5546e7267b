using UnityEngine;

/// <summary>
/// Clickable whose camera target comes from GetCamTarget. The base returns null, so subclasses must
/// supply it.
/// </summary>
public class IClickTarget : MonoBehaviour
{
	public CameraTarget camTargetLeave;
    public static IClickTarget selectedClickTarget;
    private CamMode prevcamMode;
	public CamMode camTargetMode = CamMode.fix;
	public virtual bool OnClick(IClickable _clickable)
	{
		if (GetCamTarget() != null) {
            // call OnLeave on currently active ClickableCamTarget
            if (selectedClickTarget != null) {
				selectedClickTarget.OnLeave(this);
            }
            selectedClickTarget = this;
            OnEnter ();
            prevcamMode =CamControl.mode;
			CamControl.SetMode(camTargetMode, new MovePosition(GetCamTarget()), GetCamTarget().timeFadeTo);
		}
		// Always returns true, even when there is no camera target.
		return true;
	}
	
	/// <summary> Called, when player has selected this CamTarget.
	/// </summary>
	public virtual void OnEnter(bool _instant = false) { }
	public virtual void OnCammArrived() { }
	
	/// <summary> Called, when player wants to leave this CamTarget.
	/// </summary>
	public virtual void OnLeave(IClickTarget _new) { }
	public virtual CameraTarget GetCamTarget() { return null; }
}
