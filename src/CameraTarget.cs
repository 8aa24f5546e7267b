using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Placeholder pose in the scene. It takes over a design-time Camera's fov and aspect, then removes
/// that Camera.
/// </summary>
public class CameraTarget : MonoBehaviour
{
	[SerializeField]
	protected string editorID;

    [SerializeField]
	protected CameraTargetType __type;
	public CameraTargetType type
	{
		get { return __type; }
	}
	/// <summary> Specify time to fade to this CamTarget after pressing Object with IClickTarget, if Time = -1 take General FadeTime
	/// </summary>
    [SerializeField]
	protected float __timeFadeTo = -1;
	public float timeFadeTo
	{
		get { return __timeFadeTo; }
	}

	public float fov { get; protected set; }
	public float aspect { get; protected set; }

	protected void Awake()
	{
		Camera cam = GetComponent<Camera>();
		if (cam != null) {
			fov = cam.fieldOfView;
			aspect = cam.aspect;
			// Removed so the placeholder never renders. fov and aspect stay 0 when there is no
			// Camera.
			Destroy (cam);
		}
	}

    public void Apply(Camera _cam)
	{
		_cam.transform.position = this.transform.position;
		_cam.transform.rotation = this.transform.rotation;
		_cam.fieldOfView = fov;
		_cam.aspect = aspect;
	}
}
