/*
 * Moves one camera rig between fixed viewpoints and a free, draggable map view. Input comes from
 * the static SceneInput delegates subscribed in Start. Every static SetMode overload ends in one
 * method, which saves the last free pose, sets the start and target poses and starts a timed
 * transition. Update then advances that transition, eases zoom toward its target and decays drag
 * momentum. It pushes the result to the CamInterface through Apply whenever the shared calculated
 * flag is set. Awake must run before any static call, because each one goes through instance.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CamControl : MonoBehaviour
{
	/// <summary>
	/// Update invokes this on every frame that applies a pose after the transition has ended, so it
	/// fires repeatedly while drag momentum moves the view. An instant SetMode invokes it once. The
	/// empty default lets callers invoke it without a null check.
	/// </summary>
	public static System.Action onTransitionFinished = () => {};

	/// <summary>
	/// SetMode assigns this only after applying the pose, so inside SetMode it still holds the
	/// previous mode.
	/// </summary>
	public static CamMode mode { get; protected set; }

	public float startZoomFactor;
	public CamInterface cam;
	public CameraTarget[] standardTargets;

	/// <summary>
	/// Zoom restored on return to free mode; SetMode saves it whenever it is called while the mode
	/// is free.
	/// </summary>
	protected float lastFreeZoom;

	/// <summary>
	/// Update steps curZoom toward targetZoom at cam.zoomSpeed per second; fix mode targets 0.
	/// </summary>
	protected float curZoom;
	protected float targetZoom;

	/// <summary>
	/// curPosition is the pose applied to the camera. When no transition is running, targetPosition
	/// doubles as the drag goal that curPosition chases on x and z.
	/// </summary>
	protected MovePosition curPosition;
	protected MovePosition startPosition;
	protected MovePosition targetPosition;

	/// <summary>
	/// Remembered by OnClickable so SetFreeMode can use that target's camTargetLeave pose, then
	/// cleared.
	/// </summary>
	protected IClickable lastClickable;
	protected MovePosition lastFreePosition;

	/// <summary>
	/// Goes from 0 to 1 or past it; 1 or more means the camera is at its target. transitionSpeed is
	/// 1 divided by the duration in seconds.
	/// </summary>
	protected float transitionProgress;
	protected float transitionSpeed;
	public const float transitionStandardTime = 0.5f;

	protected bool dragActiv = false;
	protected Vector2 dragSpeed = Vector2.zero;
	/// <summary>
	/// The new speed is 0.3 of the old speed plus 0.7 of this frame's drag vector.
	/// </summary>
	public const float dragSpeedAddFactor = 0.7f;
	/// <summary>
	/// Applied once per frame after release: a speed of 0.01 falls below the 0.001 cutoff after 22
	/// frames (0.9^22 ≈ 0.098).
	/// </summary>
	public const float dragSpeedFadeFactor = 0.9f;

	/// <summary>
	/// Marks that curPosition or curZoom changed and must be applied; Apply clears it.
	/// </summary>
	protected static bool calculated = false;

	public static CamControl instance;

	protected void Awake()
	{
		instance = this;

		mode = CamMode.fix;

		// Seeding from the camera's current pose makes the first transition start where the camera
		// already is.
		curPosition = new MovePosition(instance.cam.position, instance.cam.orientation, instance.cam.fov);

		lastFreeZoom = startZoomFactor;
		curZoom = startZoomFactor;
		targetZoom = startZoomFactor;

		cam.zoomLevel = startZoomFactor;


		// Time 0 snaps to the menu standard target; if none exists, this returns false and nothing
		// moves.
		SetMode(CamMode.fix, CameraTargetType.menu, 0);
	}
    /// <summary>
    /// Subscriptions are made in Start and removed in OnDestroy.
    /// </summary>
    protected void Start()
    {
		SceneInput.onZoom += OnZoom;
		SceneInput.onTap += OnTap;
		SceneInput.onSwipe += OnSwipe;
		SceneInput.onDrag += OnDrag;
		SceneInput.onDragEnd += OnDragEnd;
	}

	protected void OnDestroy()
	{
		SceneInput.onZoom -= OnZoom;
		SceneInput.onTap -= OnTap;
		SceneInput.onSwipe -= OnSwipe;
		SceneInput.onDrag -= OnDrag;
		SceneInput.onDragEnd -= OnDragEnd;
	}

	/// <summary>
	/// Fallback order: the leave pose of the last clicked target, then the last free pose, then the
	/// start standard target. _instant forces a duration of 0.
	/// </summary>
	public static void SetFreeMode(bool _instant)
	{
		if(instance.lastClickable != null && instance.lastClickable.target != null && instance.lastClickable.target.camTargetLeave != null)
		{
			// null signals that no new target replaces the one being left.
			instance.lastClickable.target.OnLeave(null);
			SetMode(CamMode.free, new MovePosition(instance.lastClickable.target.camTargetLeave), _instant ? 0 : instance.lastClickable.target.camTargetLeave.timeFadeTo);
			instance.lastClickable = null;
		}
		else if(instance.lastFreePosition != null)
		{
			SetMode(CamMode.free, instance.lastFreePosition, _instant ? 0 : transitionStandardTime);
		}
		else
		{
			SetMode(CamMode.free, CameraTargetType.start, _instant ? 0 : transitionStandardTime);
		}
	}

	public static bool SetMode(CamMode _mode, CameraTargetType _type)
	{
		return SetMode(_mode, _type, transitionStandardTime);
	}

	public static bool SetMode(CamMode _mode, CameraTargetType _type, float _transitionTime)
	{
		// Linear search; the first target of the requested type wins.
		for(int i = 0; i < instance.standardTargets.Length; i++)
		{
			if(instance.standardTargets[i].type == _type)
			{
				SetMode(_mode, new MovePosition(instance.standardTargets[i]), _transitionTime);
				return true;
			}
		}
		return false;
	}

	public static void SetMode(CamMode _mode, CameraTarget _target)
	{
		SetMode(_mode, new MovePosition(_target));
	}
	public static void SetMode(CamMode _mode, CameraTarget _target, float _transitionTime)
	{
		SetMode(_mode, new MovePosition(_target), _transitionTime);
	}
	public static void SetMode(CamMode _mode, MovePosition _pos)
	{
		SetMode(_mode, _pos.pos, _pos.rot.eulerAngles, _pos.fov, transitionStandardTime);
	}
	public static void SetMode(CamMode _mode, MovePosition _pos, float _transitionTime)
	{
		SetMode(_mode, _pos.pos, _pos.rot.eulerAngles, _pos.fov, _transitionTime);
	}
	public static void SetMode(CamMode _mode, Vector3 _pos, Vector3 _euler, float _fov)
	{
		SetMode(_mode, _pos, _euler, _fov, transitionStandardTime);
	}
	public static void SetMode(CamMode _mode, Vector3 _pos, Vector3 _euler, float _fov, float _time)
	{
		calculated = true;
		// mode still holds the old value here, so the free pose is saved only when leaving free
		// mode or re-entering it.
		if (mode == CamMode.free)
		{
			instance.lastFreePosition = new MovePosition(instance.curPosition);
			instance.lastFreeZoom = instance.curZoom;
		}
		
		if (_mode == CamMode.fix)
		{
			// Stops drag momentum, so Update's decay cannot keep shifting targetPosition in fixed
			// mode.
			instance.dragActiv = false;
			instance.dragSpeed = Vector2.zero;
			instance.targetZoom = 0;
		}
		// Zero time snaps pose and zoom at once and reports the transition finished right away.
		if (_time == 0) {
			instance.transitionProgress = 1;
			instance.curPosition = new MovePosition(_pos, _euler, _fov);
			instance.targetPosition = new MovePosition(instance.curPosition);
			instance.targetZoom = (_mode == CamMode.free ? instance.lastFreeZoom : 0);
			instance.curZoom = instance.targetZoom;
			onTransitionFinished();
		} else {
			instance.transitionProgress = 0;
			// A negative time, such as a timeFadeTo of -1, gives speed 2, which is 0.5 s; 0.25 s
			// gives speed 4.
			instance.transitionSpeed = (_time < 0 ? 2 : 1 / _time);
			instance.startPosition = new MovePosition(instance.curPosition);
			instance.targetPosition = new MovePosition(_pos, _euler, _fov);
			instance.targetZoom = (_mode == CamMode.free ? instance.lastFreeZoom : 0);
		}

		// For an animated change this still applies the starting pose; Update moves it from there.
		Apply(instance.curPosition, instance.curZoom);
		mode = _mode;
	}

	/// <summary>
	/// The CamInterface setters may ignore these values, depending on locked and the camera type.
	/// </summary>
	private static void Apply(MovePosition _pos, float _zoom)
	{
		if (instance.cam == null) {
			Debug.LogError("CamControl: Apply - no cam is set!");
			return;
		}

		instance.cam.orientation = _pos.rot;
		instance.cam.position = _pos.pos;
		instance.cam.fov = _pos.fov;
		instance.cam.zoomLevel = _zoom;

		calculated = false;
	}

    protected void Update()
	{
        // Step towards target:
		if (transitionProgress < 1)
		{
			// At speed 2 and 60 fps each frame adds about 0.033, so about 30 frames.
			transitionProgress += transitionSpeed * Time.deltaTime;
			if (transitionProgress >= 1) {
				// Ending on an exact copy of the target avoids leaving a lerp result slightly
				// short of it.
				curPosition = new MovePosition (targetPosition);
			} else {
              curPosition = MovePosition.Lerp(startPosition, targetPosition, transitionProgress);
            }
			calculated = true;
		}
        // Zoom:
		if(Mathf.Abs(targetZoom - curZoom) > 0.001f)
		{
			calculated = true;
			if(curZoom < targetZoom) {
				// The clamp stops at targetZoom without overshoot: at zoomSpeed 2.5, going from 0
				// to 1 takes 0.4 s.
				curZoom = Mathf.Clamp(curZoom + Time.deltaTime * cam.zoomSpeed, curZoom, targetZoom);
            } else {
				curZoom = Mathf.Clamp(curZoom - Time.deltaTime * cam.zoomSpeed, targetZoom, curZoom);
            }
		}
        // Drag slow down:
		if(!dragActiv && dragSpeed.magnitude > 0)
		{
			dragSpeed *= dragSpeedFadeFactor;
			if(dragSpeed.magnitude < 0.001f)
				dragSpeed = Vector2.zero;
			else
				ApplyDrag(dragSpeed);
		}
        
		// Cancel target smoothing, when touch is used:
		if (calculated && transitionProgress >= 1)
        {
			// Once the transition is done, curPosition chases targetPosition on x and z only, at
			// cam.moveSpeed units per second. With a speed of 40 and a frame time of 0.02 s, the
			// step is 0.8 units.
			Vector3 norm = new Vector3 (targetPosition.pos.x - curPosition.pos.x, 0, targetPosition.pos.z - curPosition.pos.z);
			norm.Normalize ();
			norm *= cam.moveSpeed * Time.deltaTime;
			
			// Each axis is clamped between its current and target values, with the bounds picked
			// by step sign, so the chase stops exactly on target.
			curPosition.pos.x = Mathf.Clamp(curPosition.pos.x + norm.x, norm.x > 0 ? curPosition.pos.x : targetPosition.pos.x, norm.x > 0 ? targetPosition.pos.x : curPosition.pos.x);
			curPosition.pos.z = Mathf.Clamp(curPosition.pos.z + norm.z, norm.z > 0 ? curPosition.pos.z : targetPosition.pos.z, norm.z > 0 ? targetPosition.pos.z : curPosition.pos.z);
		}

        // Update cam with new position:
		if(calculated) 
		{
			Apply(curPosition, curZoom);
			if (transitionProgress >= 1) {
				onTransitionFinished ();
			}
        }
	}

    public void OnZoom(float _value)
	{
		// Only free mode zooms; the target stays in the range 0 to 1.
		if(mode == CamMode.free)
			targetZoom = Mathf.Clamp01(targetZoom + _value);
	}
    public void OnTap(PointerEventData _data, GameObject _obj)
	{
		OnClickable (_obj != null ? _obj.GetComponent<IClickable> () : null);
	}
	/// <summary>
	/// A clickable whose own OnClick returns true consumes the tap; otherwise the tap goes to its
	/// target, and it is remembered for SetFreeMode.
	/// </summary>
	public static void OnClickable(IClickable _clickable)
	{
		if (_clickable == null) {
			return;
		}

		if(_clickable.OnClick())
		{
			return;
		}
		if (_clickable.target == null) {
			Debug.LogError("Clickable: " + _clickable.gameObject.name + " layer not set to clickable!");
			return;
		}
		_clickable.target.OnClick(_clickable);


		instance.lastClickable = _clickable;
	}
	public void OnSwipe(Direction _dir)
	{
	}
    public void OnDrag(PointerEventData _data, IClickable _obj)
	{
		// Drag input is ignored in fixed mode and during a transition.
		if (mode != CamMode.free || transitionProgress < 1)
			return;

		dragActiv = true;
		// Converts the pixel delta to a fraction of the screen: 96 px on a 1920-wide screen gives
		// 0.05.
		Vector2 vec = new Vector2(_data.delta.x / UnityEngine.Screen.width, _data.delta.y / UnityEngine.Screen.height);
		ApplyDrag(vec);
		dragSpeed = Vector2.Lerp(dragSpeed, vec, dragSpeedAddFactor);
	}
	public void OnDragEnd(PointerEventData _data, GameObject _target, IClickable _obj)
	{
		dragActiv = false;
	}

	public void ApplyDrag(Vector2 _vec)
	{
		// Rotates the screen vector by the negative view yaw into world x/z. The result is scaled
		// by moveFactor and subtracted, so the view follows the finger. At yaw 0, a vec.x of 0.05
		// with moveFactor 10 moves x by -0.5.
		float sin = Mathf.Sin(Mathf.Deg2Rad * -cam.GetViewRotation());
		float cos = Mathf.Cos(Mathf.Deg2Rad * -cam.GetViewRotation());
		targetPosition.pos.x -= (_vec.x * cos - _vec.y * sin) * cam.moveFactor;
		targetPosition.pos.z -= (_vec.y * cos + _vec.x * sin) * cam.moveFactor;
		if (cam.area != null) {
			// moveRect's y range bounds world z.
			targetPosition.pos.x = Mathf.Clamp(targetPosition.pos.x, cam.moveRect.min.x, cam.moveRect.max.x);
			targetPosition.pos.z = Mathf.Clamp(targetPosition.pos.z, cam.moveRect.min.y, cam.moveRect.max.y);
		}
		calculated = true;
	}


	/// <summary>
	/// SceneInput uses this to drop pointer input while the camera moves.
	/// </summary>
	public static bool IsAtTarget()
	{
		return instance.transitionProgress >= 1;
	}

	public static Camera GetCamera()
	{
		return instance.cam.cam;
	}

	public static void SetCurPosition(MovePosition _pos)
	{
		// Doesn't set calculated, so the new pose shows only when something next applies.
		instance.curPosition = _pos;
	}
}
