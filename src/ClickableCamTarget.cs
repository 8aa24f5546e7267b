using UnityEngine;

/// <summary>
/// Click target that moves the camera to the CameraTarget set in the scene.
/// </summary>
public class ClickableCamTarget : IClickTarget
{
	public CameraTarget camTarget;

	public override CameraTarget GetCamTarget()
	{
		return camTarget;
	}
}
