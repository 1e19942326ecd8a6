// Stand-in for the FingerGestures input plugin (not the plugin): its gesture events, raised by Tap/Drag from the start or a test.
using UnityEngine;

public class FingerGestures : MonoBehaviour {
	public delegate void FingerDownEventHandler(int fingerIndex, Vector2 fingerPos);
	public delegate void FingerUpEventHandler(int fingerIndex, Vector2 fingerPos, float timeHeldDown);
	public delegate void FingerTapEventHandler(int fingerIndex, Vector2 fingerPos);
	public delegate void FingerMoveEventHandler(int fingerIndex, Vector2 fingerPos);
	public delegate void FingerDragBeginEventHandler(int fingerIndex, Vector2 fingerPos, Vector2 startPos);
	public delegate void FingerDragMoveEventHandler(int fingerIndex, Vector2 fingerPos, Vector2 delta);

	public static event FingerDownEventHandler OnFingerDown;
	public static event FingerUpEventHandler OnFingerUp;
	public static event FingerTapEventHandler OnFingerTap;
	public static event FingerMoveEventHandler OnFingerMoveBegin;
	public static event FingerMoveEventHandler OnFingerMove;
	public static event FingerDragBeginEventHandler OnFingerDragBegin;
	public static event FingerDragMoveEventHandler OnFingerDragMove;

	static FingerGestures _instance;
	public static FingerGestures Instance { get { return _instance; } }

	void Awake() { _instance = this; }

	// Input is off while the scene's FingerGestures object is disabled.
	static bool Off { get { return _instance != null && !_instance.enabled; } }

	// A finger pressed and released at pos: down, up, tap.
	public static void Tap(Vector2 pos) {
		if (Off) return;
		if (OnFingerDown != null) OnFingerDown(0, pos);
		if (OnFingerUp != null) OnFingerUp(0, pos, 0.1f);
		if (OnFingerTap != null) OnFingerTap(0, pos);
	}

	// A finger pressed at from, dragged to to, released there.
	public static void Drag(Vector2 from, Vector2 to) {
		if (Off) return;
		if (OnFingerDown != null) OnFingerDown(0, from);
		if (OnFingerMoveBegin != null) OnFingerMoveBegin(0, from);
		if (OnFingerDragBegin != null) OnFingerDragBegin(0, from, from);
		if (OnFingerMove != null) OnFingerMove(0, to);
		if (OnFingerDragMove != null) OnFingerDragMove(0, to, new Vector2(to.x - from.x, to.y - from.y));
		if (OnFingerUp != null) OnFingerUp(0, to, 0.5f);
	}
}
