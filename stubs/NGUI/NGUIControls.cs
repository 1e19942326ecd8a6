// Stand-in for the NGUI 2 toolkit (not NGUI itself): buttons, event listener, input, slider, scroll bar, draggable panel.
using UnityEngine;

public class UIButtonColor : MonoBehaviour {
	protected Color mDefaultColor;
	protected bool mHasDefault;
}

public class UIButton : UIButtonColor {
	public Color disabledColor = Color.gray;
	bool mEnabled = true;

	// As in NGUI, a button is enabled by its collider; one without a collider keeps the flag itself.
	public bool isEnabled {
		get { Collider col = collider; return col != null ? col.enabled : mEnabled; }
		set {
			Collider col = collider;
			bool was = col != null ? col.enabled : mEnabled;
			mEnabled = value;
			if (col != null) col.enabled = value;
			if (was != value) UpdateColor(value, false);
		}
	}

	// Colours the first widget of the button (the colour is set at once, not tweened).
	public void UpdateColor(bool shouldBeEnabled, bool immediate) {
		UIWidget w = GetComponentInChildren<UIWidget>();
		if (w == null) return;
		if (!mHasDefault) { mHasDefault = true; mDefaultColor = w.color; }
		w.color = shouldBeEnabled ? mDefaultColor : disabledColor;
	}
}

public class UIButtonMessage : MonoBehaviour {
	public GameObject target;
	public string functionName;

	void OnClick() {
		if (!enabled || string.IsNullOrEmpty(functionName)) return;
		if (target == null) target = gameObject;
		target.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}

public class UIButtonOffset : MonoBehaviour { }

public class UIEventListener : MonoBehaviour {
	public delegate void VoidDelegate(GameObject go);

	public VoidDelegate onClick;

	void OnClick() { if (onClick != null) onClick(gameObject); }

	public static UIEventListener Get(GameObject go) {
		UIEventListener listener = go.GetComponent<UIEventListener>();
		if (listener == null) listener = go.AddComponent<UIEventListener>();
		return listener;
	}
}

// Typed text arrives as the OnInput(string) message while the input is selected ('\b' deletes,
// '\n' or '\r' submits: onSubmit, then functionName sent to eventReceiver, then deselect).
public class UIInput : MonoBehaviour {
	public delegate void OnSubmit(string inputString);

	public UILabel label;
	public int maxChars;
	public GameObject eventReceiver;
	public string functionName = "OnSubmit";
	public OnSubmit onSubmit;

	static UIInput mSelection;
	string mText = "";
	string mDefaultText = "";
	bool mDoInit = true;

	void Awake() { Init(); }

	public bool selected {
		get { return mSelection != null && mSelection == this; }
		set { if (value) mSelection = this; else if (mSelection == this) mSelection = null; }
	}

	public string text {
		get { Init(); return mText; }
		set { Init(); mText = value ?? ""; UpdateLabel(); }
	}

	void Init() {
		if (!mDoInit) return;
		mDoInit = false;
		if (label == null) label = GetComponentInChildren<UILabel>();
		if (label != null) mDefaultText = label.text;
	}

	void UpdateLabel() {
		if (maxChars > 0 && mText.Length > maxChars) mText = mText.Substring(0, maxChars);
		if (label != null) label.text = string.IsNullOrEmpty(mText) ? mDefaultText : mText;
	}

	void OnSelect(bool isSelected) { Init(); selected = isSelected; }

	void OnInput(string input) {
		Init();
		if (!selected || !enabled || !gameObject.activeInHierarchy) return;
		foreach (char c in input) {
			if (c == '\b') {
				if (mText.Length > 0) mText = mText.Substring(0, mText.Length - 1);
			} else if (c == '\r' || c == '\n') {
				UpdateLabel();
				if (onSubmit != null) onSubmit(mText);
				if (eventReceiver == null) eventReceiver = gameObject;
				eventReceiver.SendMessage(functionName, mText, SendMessageOptions.DontRequireReceiver);
				selected = false;
				return;
			} else if (c >= ' ') {
				mText += c;
			}
		}
		UpdateLabel();
	}
}

// Setting sliderValue to a new value sends functionName (with the value) to eventReceiver.
public class UISlider : IgnoreTimeScale {
	public GameObject eventReceiver;
	public string functionName = "OnSliderChange";

	float mValue = 1f;

	public float sliderValue {
		get { return mValue; }
		set {
			float v = Mathf.Clamp(value, 0f, 1f);
			if (v < 0.001f) v = 0f;
			if (v == mValue) return;
			mValue = v;
			if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
				eventReceiver.SendMessage(functionName, v, SendMessageOptions.DontRequireReceiver);
		}
	}
}

public class UIScrollBar : MonoBehaviour {
	float mValue;
	float mAlpha = 1f;

	public float scrollValue { get { return mValue; } set { mValue = Mathf.Clamp(value, 0f, 1f); } }
	public float alpha { get { return mAlpha; } set { mAlpha = value; } }
}

// Moves the panel's transform and shifts its clip range the other way. ResetPosition goes back to
// where the panel was before its first move (the top of its content in this game's lists).
public class UIDraggablePanel : IgnoreTimeScale {
	public bool mPressed;

	bool mHome;
	Vector3 mHomePos;

	void Start() { Home(); }

	void OnPress(bool pressed) { mPressed = pressed; }

	void Home() {
		if (mHome) return;
		mHome = true;
		mHomePos = transform.localPosition;
	}

	public void DisableSpring() {
		SpringPanel sp = GetComponent<SpringPanel>();
		if (sp != null) sp.enabled = false;
	}

	public void MoveRelative(Vector3 relative) {
		Home();
		transform.localPosition = transform.localPosition + relative;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null) {
			Vector4 cr = panel.clipRange;
			cr.x -= relative.x;
			cr.y -= relative.y;
			panel.clipRange = cr;
		}
	}

	public void ResetPosition() {
		Home();
		MoveRelative(mHomePos - transform.localPosition);
	}
}

public class UIDragObject : IgnoreTimeScale {
	public Transform target;
}

public class UIDragPanelContents : MonoBehaviour { }
