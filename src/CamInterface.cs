/*
 * Wraps the camera rig; its setters drop writes when locked or when the CamType disallows them.
 * Only map accepts position and zoom, map or orbit accepts orientation. Awake fixes the motion
 * constants CamControl reads.
 */
using UnityEngine;

public class CamInterface : MonoBehaviour
{
	public Camera cam;
	public CamType type;
	public GameObject area;
    [SerializeField]
	protected float __maxZoom = 11.0f;
	public float maxZoom { 
		get { return __maxZoom; }
	}

	public float moveFactor { get; protected set; }
	public float zoomSpeed { get; protected set; }
	public float moveSpeed { get; protected set; }
	public bool locked { get; protected set; }
	public Rect moveRect { get; protected set; }

    protected void Awake()
    {
		moveFactor = 10.0f;
		zoomSpeed = 2.5f;
		moveSpeed = 40.0f;

		// The area object's scale gives the rect size around its centre: position 0 and scale (20,
		// 1, 10) give x from -10 to 10 and z from -5 to 5. The object is then hidden.
		if (area != null) {
			moveRect = new Rect (area.transform.position.x - area.transform.localScale.x * 0.5f,
				area.transform.position.z - area.transform.localScale.z * 0.5f,
				area.transform.localScale.x, area.transform.localScale.z);
			area.SetActive(false);
		}
    }

    public Vector3 position
	{
		get { return this.transform.position; }
		set { if(!locked && type == CamType.map) { this.transform.position = value; } 
		}
	}

	public Quaternion orientation
	{
		get { return this.transform.rotation; }
		set { if (!locked) { if (type == CamType.map || type == CamType.orbit) { this.transform.rotation = value; } } 
		}
	}

	public Vector3 rotation
	{
		get { return this.transform.eulerAngles; }
		set { if(!locked && type == CamType.map) { this.transform.eulerAngles = value; } } 
	}

	/// <summary>
	/// Yaw of the inner camera; CamControl rotates drag vectors by it.
	/// </summary>
	public float GetViewRotation()
	{
		return cam.transform.eulerAngles.y;
	}

	public float zoomLevel
	{
		// A fraction of maxZoom along the child camera's local z: 0.5 with maxZoom 11 gives z 5.5.
		get { return cam.transform.localPosition.z / maxZoom; }
		set { if(!locked && type == CamType.map) { cam.transform.localPosition = new Vector3(0, 0, value * maxZoom); } } 
	}

	public float fov
	{
		get { return cam.fieldOfView; }
		set { if(!locked) { cam.fieldOfView = value; } } 
	}
}
