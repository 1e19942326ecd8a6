// Stand-in for the NGUI 2 toolkit (not NGUI itself): tweens and springs, moved on in Update by the engine's time.
using UnityEngine;

namespace AnimationOrTween {
	public enum Direction { Reverse = -1, Forward = 1 }
}

public class IgnoreTimeScale : MonoBehaviour {
	float mTimeStart;
	float mTimeDelta;
	bool mTimeStarted;

	protected float realTime { get { return mTimeStart; } }

	protected virtual void OnEnable() {
		mTimeStarted = true;
		mTimeDelta = 0f;
		mTimeStart = Time.realtimeSinceStartup;
	}

	// Seconds since the last call, whatever Time.timeScale is.
	protected float UpdateRealTimeDelta() {
		float time = Time.realtimeSinceStartup;
		if (mTimeStarted) {
			mTimeDelta = Mathf.Min(Mathf.Max(0f, time - mTimeStart), 1f);
		} else {
			mTimeStarted = true;
			mTimeDelta = 0f;
		}
		mTimeStart = time;
		return mTimeDelta;
	}

	// NGUIMath.SpringLerp: the share of the way covered in deltaTime.
	protected static Vector3 SpringLerp(Vector3 from, Vector3 to, float strength, float deltaTime) {
		if (deltaTime > 1f) deltaTime = 1f;
		int ms = Mathf.RoundToInt(deltaTime * 1000f);
		float f = 1f - (float)System.Math.Pow(1f - 0.001f * strength, ms);
		return from + (to - from) * f;
	}
}

public abstract class UITweener : IgnoreTimeScale {
	public enum Style { Once, Loop, PingPong }

	public Style style = Style.Once;
	public float delay;
	public float duration = 1f;
	/// <summary>
	/// This stub never reads this field; in NGUI it makes the ease-in and ease-out curves steeper.
	/// </summary>
	public bool steeperCurves;
	public GameObject eventReceiver;
	public string callWhenFinished;

	bool mStarted;
	float mStartTime;
	float mDuration;
	float mAmountPerDelta = 1000f;
	float mFactor;

	float amountPerDelta {
		get {
			if (mDuration != duration) {
				mDuration = duration;
				mAmountPerDelta = Mathf.Abs(duration > 0f ? 1f / duration : 1000f);
			}
			return mAmountPerDelta;
		}
	}

	public AnimationOrTween.Direction direction {
		get { return mAmountPerDelta < 0f ? AnimationOrTween.Direction.Reverse : AnimationOrTween.Direction.Forward; }
	}

	void Start() { Update(); }

	void Update() {
		float delta = UpdateRealTimeDelta();
		if (!mStarted) {
			mStarted = true;
			mStartTime = realTime + delay;
		}
		if (realTime < mStartTime) return;

		mFactor += amountPerDelta * delta;
		if (style == Style.Loop) {
			if (mFactor > 1f) mFactor -= Mathf.FloorToInt(mFactor);
		} else if (style == Style.PingPong) {
			if (mFactor > 1f) {
				mFactor = 1f - (mFactor - Mathf.FloorToInt(mFactor));
				mAmountPerDelta = -mAmountPerDelta;
			} else if (mFactor < 0f) {
				mFactor = -mFactor;
				mFactor -= Mathf.FloorToInt(mFactor);
				mAmountPerDelta = -mAmountPerDelta;
			}
		}

		// The factor reaches OnUpdate unshaped, as a straight line from 0 to 1; NGUI first passes
		// it through the tweener's easing method.
		if (style == Style.Once && (mFactor > 1f || mFactor < 0f)) {
			mFactor = Mathf.Clamp(mFactor, 0f, 1f);
			OnUpdate(mFactor, true);
			if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
				eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
			if ((mFactor == 1f && mAmountPerDelta > 0f) || (mFactor == 0f && mAmountPerDelta < 0f)) enabled = false;
		} else {
			OnUpdate(mFactor, false);
		}
	}

	void OnDisable() { mStarted = false; }

	public void Play(bool forward) {
		mAmountPerDelta = Mathf.Abs(amountPerDelta);
		if (!forward) mAmountPerDelta = -mAmountPerDelta;
		enabled = true;
		Update();
	}

	public void Reset() {
		mStarted = false;
		mFactor = mAmountPerDelta < 0f ? 1f : 0f;
		OnUpdate(mFactor, false);
	}

	public void Toggle() {
		if (mFactor > 0f) mAmountPerDelta = -amountPerDelta;
		else mAmountPerDelta = Mathf.Abs(amountPerDelta);
		enabled = true;
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	protected UIWidget mWidget;
	protected UIWidget widget { get { if (mWidget == null) mWidget = GetComponentInChildren<UIWidget>(); return mWidget; } }
}

public class TweenPosition : UITweener {
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float factor, bool isFinished) {
		transform.localPosition = from * (1f - factor) + to * factor;
	}
}

public class TweenColor : UITweener {
	public Color from = Color.white;
	public Color to = Color.white;

	public Color color {
		get { return widget != null ? widget.color : Color.white; }
		set { if (widget != null) widget.color = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished) {
		color = from * (1f - factor) + to * factor;
	}
}

public class TweenAlpha : UITweener {
	public float from = 1f;
	public float to = 1f;

	protected override void OnUpdate(float factor, bool isFinished) {
		if (widget != null) widget.alpha = from * (1f - factor) + to * factor;
	}
}

// Moves its object's local position to target; at the end sends callWhenFinished to eventReceiver.
public class SpringPosition : IgnoreTimeScale {
	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public GameObject eventReceiver;
	public string callWhenFinished;

	float mThreshold;

	void Update() {
		Transform t = transform;
		if (mThreshold == 0f) mThreshold = (target - t.localPosition).magnitude * 0.001f;
		t.localPosition = SpringLerp(t.localPosition, target, strength, Time.deltaTime);
		if (mThreshold >= (target - t.localPosition).magnitude) {
			t.localPosition = target;
			mThreshold = 0f;
			if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
				eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
			enabled = false;
		}
	}
}

// Moves a clipped panel to target, shifting its clip range the other way so the view follows.
public class SpringPanel : IgnoreTimeScale {
	public Vector3 target = Vector3.zero;
	public float strength = 10f;

	float mThreshold;

	void Update() {
		float delta = UpdateRealTimeDelta();
		Transform t = transform;
		if (mThreshold == 0f) mThreshold = (target - t.localPosition).magnitude * 0.005f;
		Vector3 before = t.localPosition;
		Vector3 after = SpringLerp(before, target, strength, delta);
		bool done = mThreshold >= (after - target).magnitude;
		if (done) { after = target; mThreshold = 0f; enabled = false; }
		t.localPosition = after;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null) {
			Vector4 cr = panel.clipRange;
			cr.x -= after.x - before.x;
			cr.y -= after.y - before.y;
			panel.clipRange = cr;
		}
	}
}
