// Stand-in for the NGUI 2 toolkit (not NGUI itself): widgets, panel, root and camera. Widgets keep what is set on them.
using UnityEngine;

public abstract class UIWidget : MonoBehaviour {
	Color mColor = Color.white;
	int mDepth;

	public Color color { get { return mColor; } set { mColor = value; } }
	public float alpha { get { return mColor.a; } set { Color c = mColor; c.a = value; mColor = c; } }
	public int depth { get { return mDepth; } set { mDepth = value; } }
	public Transform cachedTransform { get { return transform; } }

	// Size of the content in local units (scaled by localScale); one quad for most widgets.
	public virtual Vector2 relativeSize { get { return new Vector2(1f, 1f); } }

	// Pixel sizes come from atlases and fonts, which are not here.
	public virtual void MakePixelPerfect() { }
	public void MarkAsChangedLite() { }
}

public class UIAtlas : MonoBehaviour { }

public class UISprite : UIWidget {
	UIAtlas mAtlas;
	string mSpriteName = "";

	public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }
	public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }
}

public class UISlicedSprite : UISprite { }

public class UIFilledSprite : UISprite {
	float mFillAmount = 1f;
	public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp(value, 0f, 1f); } }
}

public class UITexture : UIWidget {
	Texture mTex;
	Material mMat;
	Shader mShader;

	public Texture mainTexture {
		get { return mMat != null ? mMat.mainTexture : mTex; }
		set { mTex = value; if (mMat != null) mMat.mainTexture = value; }
	}
	public Material material {
		get {
			if (mMat == null) { mMat = new Material(mShader); mMat.mainTexture = mTex; }
			return mMat;
		}
		set { mMat = value; }
	}
	public Shader shader { get { return mShader; } set { mShader = value; } }
}

// Text is laid out as if every glyph were one unit wide (localScale.x pixels) and one line high;
// [rrggbb] and [-] colour tags take no room.
public class UILabel : UIWidget {
	string mText = "";
	Color mEffectColor = Color.black;
	int mLineWidth;
	bool mPassword;

	public string text { get { return mText; } set { if (value != null) mText = value; } }
	public Color effectColor { get { return mEffectColor; } set { mEffectColor = value; } }
	public int lineWidth { get { return mLineWidth; } set { mLineWidth = value; } }
	public bool password { get { return mPassword; } set { mPassword = value; } }

	public string processedText {
		get {
			string s = mPassword ? new string('*', mText.Length) : mText;
			float sx = transform.localScale.x;
			int max = (mLineWidth > 0 && sx > 0f) ? Mathf.Max(1, Mathf.FloorToInt(mLineWidth / sx)) : int.MaxValue;
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			int w = 0;
			for (int i = 0; i < s.Length; i++) {
				int tag = TagLength(s, i);
				if (tag > 0) { sb.Append(s, i, tag); i += tag - 1; continue; }
				char c = s[i];
				if (c == '\n') { w = 0; } else if (w >= max) { sb.Append('\n'); w = 1; } else { w++; }
				sb.Append(c);
			}
			return sb.ToString();
		}
	}

	public override Vector2 relativeSize {
		get {
			string s = processedText;
			int lines = 1, w = 0, maxW = 0;
			for (int i = 0; i < s.Length; i++) {
				int tag = TagLength(s, i);
				if (tag > 0) { i += tag - 1; continue; }
				if (s[i] == '\n') { lines++; w = 0; } else { w++; if (w > maxW) maxW = w; }
			}
			return new Vector2(maxW, lines);
		}
	}

	static int TagLength(string s, int i) {
		if (s[i] != '[') return 0;
		if (i + 2 < s.Length && s[i + 1] == '-' && s[i + 2] == ']') return 3;
		if (i + 7 < s.Length && s[i + 7] == ']') {
			for (int k = 1; k < 7; k++) if (!System.Uri.IsHexDigit(s[i + k])) return 0;
			return 8;
		}
		return 0;
	}
}

public class UIPanel : MonoBehaviour {
	Vector4 mClipRange;
	public Vector4 clipRange { get { return mClipRange; } set { mClipRange = value; } }
}

public class UIRoot : MonoBehaviour {
	public bool automatic = true;
	public int manualHeight = 720;
	public int minimumHeight = 320;
}

// Touches are the start's and the tests' part: they send OnClick/OnPress/OnInput/OnSelect with
// SendMessage, and cast each touch where it presses with Raycast(pos, ref lastHit), as the toolkit does.
public class UICamera : MonoBehaviour {
	public static RaycastHit lastHit;

	// The nearest collider under the screen point, seen by the scene's camera (every camera sees head-on); none: an empty hit.
	public static bool Raycast(Vector3 inPos, ref RaycastHit hit) {
		Camera[] c = Camera.allCameras;
		hit = new RaycastHit();
		return c.Length > 0 && Physics.Raycast(c[0].ScreenPointToRay(inPos), out hit);
	}
}

public class UISpriteAnimation : MonoBehaviour { }
