/*
 * Tests camera moves, gestures and taps on a scene built in the constructor. The scene has a
 * CamInterface rig holding the main camera, a menu target at the origin with field of view 40, a
 * start target at (0, 20, 0) with field of view 60, a CamControl and a SceneInput. Each SceneInput
 * event is first set to one empty delegate, so later += subscriptions and the invocation-count
 * check after CamControl is destroyed start from a known list. Each test activates the root, runs
 * one 0.02 s frame and then compares rig pose and field of view after timed frames.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class CameraTests : SceneTest
{
	readonly GameObject root;
	readonly CamInterface rig;
	readonly Camera camera;
	readonly CamControl control;
	readonly CameraTarget menu;
	readonly CameraTarget start;
	readonly SceneInput input;

	public CameraTests()
	{
		SceneInput.onTap = delegate { };
		SceneInput.onDrag = delegate { };
		SceneInput.onDragEnd = delegate { };
		SceneInput.onZoom = delegate { };
		SceneInput.onSwipe = delegate { };
		SceneInput.onDownLong = delegate { };

		root = Root();
		GameObject rigObject = Child(root, "rig", typeof(CamInterface));
		GameObject cameraObject = Child(rigObject, "camera", typeof(Camera));
		cameraObject.tag = "MainCamera";
		camera = cameraObject.GetComponent<Camera>();
		rig = rigObject.GetComponent<CamInterface>();
		rig.cam = camera;
		rig.type = CamType.map;
		menu = Target("menu", CameraTargetType.menu, Vector3.zero, Vector3.zero, 40, -1);
		start = Target("start", CameraTargetType.start, new Vector3(0, 20, 0), new Vector3(30, 90, 0), 60, -1);
		control = Child(root, "control", typeof(CamControl)).GetComponent<CamControl>();
		control.cam = rig;
		control.standardTargets = new[] { menu, start };
		input = Child(root, "input", typeof(SceneInput)).GetComponent<SceneInput>();
	}

	/// <summary>
	/// A target is a camera object whose pose and fieldOfView describe the view to reach. The
	/// __timeFadeTo value acts as the move's length in seconds for the click targets (1 and 0.5),
	/// while -1 gives the 0.5 s seen in the first test.
	/// </summary>
	CameraTarget Target(string _name, CameraTargetType _type, Vector3 _position, Vector3 _euler, float _fov, float _timeFadeTo)
	{
		GameObject go = Child(root, _name, typeof(Camera), typeof(CameraTarget));
		go.transform.position = _position;
		go.transform.eulerAngles = _euler;
		go.GetComponent<Camera>().fieldOfView = _fov;
		var target = go.GetComponent<CameraTarget>();
		Set(target, "__type", _type);
		Set(target, "__timeFadeTo", _timeFadeTo);
		return target;
	}

	void Activate()
	{
		root.SetActive(true);
		Host.Frame(0.02f);
	}

	static PointerEventData Pointer(float _x, float _y)
	{
		return new PointerEventData { position = new Vector2(_x, _y), pressPosition = new Vector2(_x, _y) };
	}

	static void Near(Vector3 _expected, Vector3 _actual)
	{
		Assert.True((_expected - _actual).magnitude < 0.01f, "expected " + _expected + ", was " + _actual);
	}

	[Fact]
	public void TransitionsMoveTheCameraBetweenTargets()
	{
		Activate();
		Near(Vector3.zero, rig.transform.position);
		Assert.Equal(40, camera.fieldOfView);
		Assert.True(CamControl.IsAtTarget());
		Assert.Same(camera, CamControl.GetCamera());

		int finished = 0;
		CamControl.onTransitionFinished = () => finished++;
		// Halfway through the 0.5 s move the rig is halfway up at (0, 10, 0) and the field of view
		// is halfway from 40 to 60 at 50; onTransitionFinished fires only once the move is
		// complete.
		Assert.True(CamControl.SetMode(CamMode.free, CameraTargetType.start));
		Run(0.25f, 0.025f);
		Near(new Vector3(0, 10, 0), rig.transform.position);
		Assert.Equal(50, camera.fieldOfView, 1);
		Assert.False(CamControl.IsAtTarget());
		Assert.Equal(0, finished);

		Run(0.3f, 0.025f);
		Near(new Vector3(0, 20, 0), rig.transform.position);
		Near(new Vector3(30, 90, 0), rig.transform.eulerAngles);
		Assert.Equal(60, camera.fieldOfView, 3);
		Assert.Equal(1, finished);
		Assert.Equal(CamMode.free, CamControl.mode);

		control.standardTargets = new[] { menu };
		// Once start is no longer among the standard targets, SetMode returns false and the rig
		// stays where it was.
		Assert.False(CamControl.SetMode(CamMode.fix, CameraTargetType.start));
		Run(0.2f);
		Near(new Vector3(0, 20, 0), rig.transform.position);
		// Destroying CamControl must remove its handlers, leaving each event with only the empty
		// delegate set in the constructor.
		Object.Destroy(control);
		Assert.All(new System.Delegate[] { SceneInput.onZoom, SceneInput.onTap, SceneInput.onSwipe, SceneInput.onDrag, SceneInput.onDragEnd }, d => Assert.Single(d.GetInvocationList()));
	}

	[Fact]
	public void TapFocusesTheClickedObject()
	{
		GameObject cube = Child(root, "cube", typeof(BoxCollider), typeof(IClickable), typeof(ClickableCamTarget));
		cube.layer = ClickableManager.layerClickable;
		cube.transform.position = new Vector3(0, 0, 10);
		cube.GetComponent<BoxCollider>().size = new Vector3(2, 2, 2);
		var clickTarget = cube.GetComponent<ClickableCamTarget>();
		clickTarget.camTarget = Target("focus", CameraTargetType.menu, new Vector3(0, 1, 7), Vector3.zero, 30, 1);
		clickTarget.camTargetLeave = Target("leave", CameraTargetType.menu, new Vector3(0, 5, 0), Vector3.zero, 50, 0.5f);
		Activate();

		// A tap at (100, 100) misses the cube, and a tap whose press began at (960, 300) is not
		// taken as a click because the pointer moved, so the camera stays on its target.
		input.OnTap(Pointer(100, 100));
		var moved = Pointer(960, 540);
		moved.pressPosition = new Vector2(960, 300);
		input.OnTap(moved);
		Assert.True(CamControl.IsAtTarget());

		// The centre tap hits the cube and starts the 1 s move to focus. The second tap comes 0.5
		// s in and must not restart that move, since 1.05 s after the first tap the rig is already
		// on focus.
		input.OnTap(Pointer(960, 540));
		Assert.False(CamControl.IsAtTarget());
		Run(0.5f, 0.025f);
		input.OnTap(Pointer(960, 540));
		Run(0.55f, 0.025f);
		Near(new Vector3(0, 1, 7), rig.transform.position);
		Assert.Equal(30, camera.fieldOfView, 3);

		// SetFreeMode(false) leaves through camTargetLeave over its 0.5 s and keeps the mode free,
		// while SetFreeMode(true) puts the rig on the leave target at once with no time run.
		CamControl.SetFreeMode(false);
		Run(0.55f, 0.025f);
		Near(new Vector3(0, 5, 0), rig.transform.position);
		Assert.Equal(CamMode.free, CamControl.mode);

		CamControl.OnClickable(cube.GetComponent<IClickable>());
		Run(1.05f, 0.025f);
		Near(new Vector3(0, 1, 7), rig.transform.position);
		CamControl.SetFreeMode(true);
		Assert.True(CamControl.IsAtTarget());
		Near(new Vector3(0, 5, 0), rig.transform.position);
	}

	/// <summary>
	/// The two touches are 320 px apart and move 50 px outward during one frame, a spreading pinch.
	/// They are then removed so that later frames see no touches.
	/// </summary>
	static void Pinch()
	{
		Host.touches.Add(new Touch { position = new Vector2(800, 540), deltaPosition = new Vector2(-50, 0) });
		Host.touches.Add(new Touch { position = new Vector2(1120, 540), deltaPosition = new Vector2(50, 0) });
		Host.Frame(0.02f);
		Host.touches.Clear();
	}

	[Fact]
	public void FreeCameraDragsWithInertiaInsideTheAreaAndZooms()
	{
		GameObject area = Child(root, "area");
		area.transform.localScale = new Vector3(6, 1, 6);
		rig.area = area;
		Activate();
		var zooms = new List<float>();
		SceneInput.onZoom += z => zooms.Add(z);

		// In the mode set on activation, neither a drag nor the pinch moves the rig or the
		// camera's local z, though the pinch still raises one onZoom event.
		input.OnDrag(new PointerEventData { delta = new Vector2(-192, 0) });
		Pinch();
		Run(0.5f);
		Near(Vector3.zero, rig.transform.position);
		Assert.Equal(0, camera.transform.localPosition.z);
		Assert.Single(zooms);

		// A time of 0 puts the rig on start at once. Five drags of -76.8 px, 384 px in all, then
		// move it 2 units to z = -2, so 192 px make one unit here.
		CamControl.SetMode(CamMode.free, CameraTargetType.start, 0);
		for (int i = 0; i < 5; i++)
		{
			input.OnDrag(new PointerEventData { delta = new Vector2(-76.8f, 0) });
			Host.Frame(0.02f);
		}
		Near(new Vector3(0, 20, -2), rig.transform.position);

		// After release the rig keeps drifting and has come to rest at z = -3 a second later,
		// still inside the area object scaled 6 by 6.
		input.OnDragEnd(Pointer(960, 540));
		Run(1);
		Near(new Vector3(0, 20, -3), rig.transform.position);

		Pinch();
		Run(0.5f);
		Assert.Equal(2, zooms.Count);
		// In free mode the camera's local z equals the latest zoom value times rig.maxZoom.
		Assert.Equal(zooms[1] * rig.maxZoom, camera.transform.localPosition.z, 3);
	}

	[Fact]
	public void GesturesBecomeSwipesAndLongPresses()
	{
		GameObject box = Child(root, "box", typeof(BoxCollider), typeof(IClickable));
		box.layer = ClickableManager.layerClickable;
		box.transform.position = new Vector3(5, 0, 10);
		box.GetComponent<BoxCollider>().size = new Vector3(2, 2, 2);
		var clickable = box.GetComponent<IClickable>();
		clickable.dragable = true;
		Activate();
		var swipes = new List<Direction>();
		SceneInput.onSwipe += d => swipes.Add(d);
		void Stroke(float _x0, float _y0, float _x1, float _y1, float _seconds)
		{
			input.OnDragBegin(Pointer(_x0, _y0));
			input.OnDrag(new PointerEventData { delta = new Vector2(_x1 - _x0, _y1 - _y0) });
			Run(_seconds);
			input.OnDragEnd(Pointer(_x1, _y1));
		}

		// Fast long strokes along one axis give up, down, right and left, with screen y growing
		// upward. The 100 px stroke, the 1.5 s stroke and the diagonal stroke give no swipe.
		Stroke(960, 200, 960, 800, 0.2f);
		Stroke(960, 800, 960, 200, 0.2f);
		Stroke(400, 540, 1400, 540, 0.2f);
		Stroke(1400, 540, 400, 540, 0.2f);
		Stroke(960, 500, 960, 600, 0.2f);
		Stroke(960, 200, 960, 800, 1.5f);
		Stroke(400, 200, 1400, 900, 0.2f);
		Assert.Equal(new[] { Direction.up, Direction.down, Direction.right, Direction.left }, swipes);

		IClickable dragged = null, dropped = null;
		SceneInput.onDrag += (data, c) => dragged = c;
		SceneInput.onDragEnd += (data, obj, c) => dropped = c;
		// Starting on the screen point over the draggable box, the stroke drags and drops that box
		// and adds no swipe. Once the box is moved behind the camera, the same stroke is a plain
		// swipe up.
		Stroke(1702, 540, 1702, 1000, 0.2f);
		Assert.Same(clickable, dragged);
		Assert.Same(clickable, dropped);
		Assert.Equal(4, swipes.Count);
		box.transform.position = new Vector3(0, 0, -10);
		Stroke(1702, 540, 1702, 1000, 0.2f);
		Assert.Equal(Direction.up, swipes[4]);

		int longPresses = 0;
		SceneInput.onDownLong += (data, obj) => longPresses++;
		// A press held 0.9 s raises no long press; by 2.4 s exactly one has fired.
		input.OnPointerDown(Pointer(960, 540));
		Run(0.9f);
		Assert.Equal(0, longPresses);
		Run(1.5f);
		Assert.Equal(1, longPresses);
	}
}
