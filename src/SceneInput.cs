/*
 * Turns EventSystem pointer callbacks and raw two-finger touches into static events (tap, long
 * press, drag, swipe, pinch zoom) that components such as CamControl subscribe to. The public On*
 * handlers cast their argument to PointerEventData without a check. Pointer down, tap and drag
 * begin are dropped while CamControl is mid-transition. The handlers raycast the screen point
 * against the clickable layer through Camera.main. The pointerMoved, downPointer and
 * draggedClickable fields carry state from down through drag to up.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SceneInput : MonoBehaviour
{
	/// <summary>
	/// No-op defaults let the handlers invoke these without subscribers; listeners attach with +=.
	/// </summary>
	public static Action<float> onZoom = (float a) => { return; };
	public static Action<PointerEventData, IClickable> onPointerDown = (PointerEventData a, IClickable b) => { return; };
	public static Action<PointerEventData, IClickable> onPointerUp = (PointerEventData a, IClickable b) => { return; };
	public static Action<PointerEventData, IClickable> onDragBegin = (PointerEventData a, IClickable b) => { return; };
	public static Action<PointerEventData, IClickable> onDrag = (PointerEventData a, IClickable b) => { return; };
	public static Action<PointerEventData, GameObject, IClickable> onDragEnd = (PointerEventData a, GameObject b, IClickable c) => { return; };
	public static Action<PointerEventData, GameObject> onTap = (PointerEventData a, GameObject b) => { return; };
	public static Action<PointerEventData, GameObject> onDownLong = (PointerEventData a, GameObject b) => { return; };
	public static Action<Direction> onSwipe = (Direction a) => { return; };

	public Canvas canvas;

	private static SceneInput instance;

	/// <summary>
	/// Distances are measured as fractions of the screen diagonal: 1920x1080 gives about 2203 px.
	/// Init computes this once.
	/// </summary>
	private float screenDiagonalInv;
    
    private static Vector2 mousePosOld;

	public static RaycastHit hitInfo;

    public static GameObject instanceGameObject { get { return instance.gameObject; } }
    
    /// <summary>
    /// Bit mask that selects the single clickable layer.
    /// </summary>
    private const int layerMaskClickable = 1 << ClickableManager.layerClickable;
    private const float maxRaycastDist = 100;
	/// <summary>
	/// The swipe distance is a fraction of screen width and height, the tap distance a fraction of
	/// the diagonal, the durations are real-time seconds and the angle is in degrees.
	/// </summary>
	private const float minSwipeDistance = 0.25f;
	private const float maxSwipeDuration = 1;
	private const float maxSwipeAngle = 10;
	private const float maxTapDistance = 0.05f;
	private const float longDownDuration = 1f;

	public float zoomFactor = 2;

	private Vector2 swipeStartPoint;
	private float swipeStartTime;

	private float pointerDownTime;
	/// <summary>
	/// Starting true means no long press fires before the first pointer down.
	/// </summary>
	private bool pointerMoved = true;
	private PointerEventData downPointer;

    public static IClickable draggedClickable { get; protected set;}

    private void Awake()
	{
		Init();
	}

	void Init()
	{
		instance = this;
		screenDiagonalInv = 1.0f / Mathf.Sqrt(UnityEngine.Screen.width * UnityEngine.Screen.width + UnityEngine.Screen.height * UnityEngine.Screen.height);
	}
	
	void Update ()
	{
		if (Input.touchCount > 0) {
			Debug.Log("touch");	
		}
		if (Input.touchCount == 2)
		{
			Touch touchZero = Input.GetTouch(0);
			Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
			Vector2 pos0 = touchZero.position;
 
			Touch touchOne = Input.GetTouch(1);
			Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;
			Vector2 pos1 = touchOne.position;
 
			// The change in finger distance this frame, relative to the diagonal; spreading the
			// fingers is positive. Going from 400 to 444 px apart on 1920x1080 gives about 0.02,
			// which zoomFactor 2 turns into 0.04.
			float deltaMagnitude = ((pos0 - pos1).magnitude - (touchZeroPrevPos - touchOnePrevPos).magnitude) * screenDiagonalInv;

            if (deltaMagnitude != 0){
                onZoom(deltaMagnitude * zoomFactor);
			}
		}

		// check is pointer falls into downlong
		if (pointerMoved == false && Time.realtimeSinceStartup - pointerDownTime > longDownDuration)
		{
			// After a second without movement, raycasts at the press position; setting
			// pointerMoved makes it fire only once per press.
			GameObject obj = Raycast(downPointer.position.x, downPointer.position.y);
			onDownLong(downPointer, obj);
			pointerMoved = true;
		}
	}

	public void OnClick() { Debug.Log("Click"); }
    /// <summary>
    /// Rejects a release more than 5% of the diagonal from the press point, about 110 px on
    /// 1920x1080.
    /// </summary>
    public void OnTap(BaseEventData _data)
	{
		if (CamControl.IsAtTarget() == false)
			return;
		pointerMoved = true;
		Vector2 diff = ((PointerEventData)_data).position - ((PointerEventData)_data).pressPosition;
		float distance = diff.magnitude * screenDiagonalInv;

		if(distance > maxTapDistance)
			return;

        GameObject obj = Raycast(((PointerEventData)_data).position.x, ((PointerEventData)_data).position.y);
        onTap((PointerEventData)_data, obj);
	}
    public void OnPointerDown(BaseEventData _data)
	{
		if (CamControl.IsAtTarget() == false)
			return;
		// Arms the long-press timer checked in Update.
		pointerMoved = false;
		pointerDownTime = Time.realtimeSinceStartup;
		downPointer = (PointerEventData)_data;
        GameObject obj = Raycast(((PointerEventData)_data).position.x, ((PointerEventData)_data).position.y);
		IClickable com = (obj != null ? obj.GetComponent<IClickable>() : null);
        onPointerDown((PointerEventData)_data, com);
	}
    public void OnPointerUp(BaseEventData _data)
	{
		pointerMoved = true;
        GameObject obj = Raycast(((PointerEventData)_data).position.x, ((PointerEventData)_data).position.y);
		IClickable com = (obj != null ? obj.GetComponent<IClickable>() : null);
        onPointerUp((PointerEventData)_data, com);
	}
    public void OnDragBegin(BaseEventData _data)
	{
		if (CamControl.IsAtTarget() == false)
			return;
		// Records the swipe start; draggedClickable is what onDrag and onDragEnd later receive.
		swipeStartTime = Time.realtimeSinceStartup;
		swipeStartPoint = ((PointerEventData)_data).position;
		pointerMoved = true;
        GameObject obj = Raycast(((PointerEventData)_data).position.x, ((PointerEventData)_data).position.y);
        IClickable com = (obj != null ? obj.GetComponent<IClickable>() : null);
        draggedClickable = com;
        onDragBegin((PointerEventData)_data, com);
	}
    public void OnDragEnd(BaseEventData _data)
	{
        // Swipes:
        if (draggedClickable == null || draggedClickable.dragable == false)
        {
            // Swipes count only when no draggable clickable is held and the drag lasts at most 1
            // s. The move must reach 0.25 as a per-axis screen fraction.
            if (Time.realtimeSinceStartup - swipeStartTime <= maxSwipeDuration)
            {
                Vector2 diff = ((PointerEventData)_data).position - swipeStartPoint;
                Vector2 dir = new Vector2(diff.x / Screen.width, diff.y / Screen.height);

                // Swipe distance:
                if (dir.magnitude >= minSwipeDistance)
                {
                    // The angle runs clockwise from up, and each direction has a ±10° cone. A
                    // diagonal move such as (100, 100) gives 45° and fires no swipe.
                    float angle = Angle(new Vector2(0, 1), diff);
                    // Swipe up:
                    if (angle >= -maxSwipeAngle && angle <= maxSwipeAngle) { onSwipe(Direction.up); }
                    // Swipe down:
                    else if (angle >= 180 - maxSwipeAngle || angle <= -180 + maxSwipeAngle) { onSwipe(Direction.down); }
                    // Swipe right:
                    else if (angle >= 90 - maxSwipeAngle && angle <= 90 + maxSwipeAngle) { onSwipe(Direction.right); }
                    // Swipe left:
                    else if (angle >= -90 - maxSwipeAngle && angle <= -90 + maxSwipeAngle) { onSwipe(Direction.left); }
                }
            }
        }

        // Drag end:
        GameObject obj = Raycast(((PointerEventData)_data).position.x, ((PointerEventData)_data).position.y);
        // Drag end is reported even after a swipe, then the dragged clickable is reset.
        onDragEnd((PointerEventData)_data, obj, draggedClickable);
        draggedClickable = null;
	}
    public void OnDrag(BaseEventData _data)
	{
		// Not gated by IsAtTarget; CamControl.OnDrag does its own check.
		onDrag((PointerEventData)_data, draggedClickable);
		pointerMoved = true;
	}

	/// <summary>
	/// Signed angle from a to b in degrees, from -180 to 180: cross reduces to b.x when a is up, so
	/// rightward is +90.
	/// </summary>
	float Angle(Vector2 a, Vector2 b)
	{
		Vector2 na = a.normalized;
		Vector2 nb = b.normalized;

		float dot	= na.x * nb.x + na.y * nb.y;
		float cross	= na.y * nb.x - na.x * nb.y;
		return Mathf.Atan2(cross, dot)  * Mathf.Rad2Deg;
	}


    /// <summary>
    /// Overloads without an out parameter store the hit in the static hitInfo, and every such call
    /// overwrites it.
    /// </summary>
    public static GameObject Raycast(float _x, float _y)
    {
        return Raycast(_x, _y, layerMaskClickable, out hitInfo);
    }
    public static GameObject Raycast(Vector3 _pos)
    {
        return Raycast(_pos, layerMaskClickable, out hitInfo);
    }
    public static GameObject Raycast(Vector3 _pos, int _mask)
    {
        return Raycast(_pos, _mask, out hitInfo);
    }
    public static GameObject Raycast(float _x, float _y, int _mask)
    {
        return Raycast(new Vector3(_x, _y, 0), _mask, out hitInfo);
    }
    public static GameObject Raycast(float _x, float _y, int _mask, out RaycastHit _hitInfo)
    {
        return Raycast(new Vector3(_x, _y, 0), _mask, out _hitInfo);
    }
    public static GameObject Raycast(Vector3 _pos, int _mask, out RaycastHit _hitInfo)
	{
		// Get clicked object:
		Ray ray = Camera.main.ScreenPointToRay(_pos);        
		// Hits are limited to 100 units and to the mask; a miss returns null.
		if (Physics.Raycast(ray, out _hitInfo, maxRaycastDist, _mask))
        {
            GameObject obj = _hitInfo.collider.gameObject;
			if (obj != null)
            {
                return obj;
			}
		}
        return null;
    }
}
