// Stand-in for the NGUI 2 toolkit (not NGUI itself): NGUITools, Localization, UIGrid and UITable.
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools {
	public static GameObject AddChild(GameObject parent) {
		return Attach(parent, new GameObject());
	}

	public static GameObject AddChild(GameObject parent, GameObject prefab) {
		return Attach(parent, Object.Instantiate(prefab) as GameObject);
	}

	static GameObject Attach(GameObject parent, GameObject go) {
		if (go != null && parent != null) {
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	// A trigger BoxCollider around the widgets under go (see WidgetBounds).
	public static BoxCollider AddWidgetCollider(GameObject go) {
		if (go == null) return null;
		BoxCollider box = go.GetComponent<BoxCollider>();
		if (box == null) box = go.AddComponent<BoxCollider>();
		Vector3 min, max;
		WidgetBounds(go.transform, out min, out max);
		box.isTrigger = true;
		box.center = (min + max) * 0.5f;
		box.size = new Vector3(max.x - min.x, max.y - min.y, 0f);
		return box;
	}

	// Bounds of the active widgets under root, in root's local space. A widget covers relativeSize
	// around its position, scaled by its localScale; parents' rotations are left out.
	internal static bool WidgetBounds(Transform root, out Vector3 min, out Vector3 max) {
		min = Vector3.zero;
		max = Vector3.zero;
		bool any = false;
		foreach (UIWidget w in root.GetComponentsInChildren<UIWidget>()) {
			Vector2 size = w.relativeSize;
			for (int corner = 0; corner < 4; corner++) {
				Vector3 p = new Vector3((corner & 1) == 0 ? -0.5f * size.x : 0.5f * size.x,
					(corner & 2) == 0 ? -0.5f * size.y : 0.5f * size.y, 0f);
				for (Transform t = w.transform; t != null && t != root; t = t.parent) {
					Vector3 s = t.localScale;
					p = new Vector3(p.x * s.x, p.y * s.y, p.z * s.z) + t.localPosition;
				}
				if (!any) { min = p; max = p; any = true; continue; }
				min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
				max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
			}
		}
		return any;
	}

	// Detaches a GameObject at once (so lists see it gone), then destroys it at the end of the frame.
	public static void Destroy(Object obj) {
		if (obj == null) return;
		GameObject go = obj as GameObject;
		if (go != null) go.transform.parent = null;
		Object.Destroy(obj);
	}

	internal static List<Transform> Children(Transform parent, bool hideInactive, bool sorted) {
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < parent.childCount; i++) {
			Transform t = parent.GetChild(i);
			if (t != null && (!hideInactive || t.gameObject.activeInHierarchy)) list.Add(t);
		}
		if (sorted) list.Sort(delegate(Transform a, Transform b) { return string.CompareOrdinal(a.name, b.name); });
		return list;
	}
}

// Strings come from the text asset Resources/<language> (e.g. Resources/Japanese.txt): one
// "key = value" a line, "//" starts a comment line, "\n" in a value is a line break.
public class Localization : MonoBehaviour {
	static Localization mInstance;

	string mLanguage;
	Dictionary<string, string> mDictionary = new Dictionary<string, string>();

	public static Localization instance {
		get {
			if (mInstance == null) {
				GameObject go = new GameObject("_Localization");
				DontDestroyOnLoad(go);
				mInstance = go.AddComponent<Localization>();
			}
			return mInstance;
		}
	}

	void Awake() {
		if (mInstance == null) {
			mInstance = this;
			DontDestroyOnLoad(gameObject);
		} else {
			Destroy(gameObject);
		}
	}

	void OnDestroy() { if (mInstance == this) mInstance = null; }

	public string currentLanguage {
		get { return mLanguage; }
		set {
			if (mLanguage == value) return;
			mLanguage = value;
			mDictionary.Clear();
			TextAsset asset = string.IsNullOrEmpty(value) ? null : Resources.Load(value, typeof(TextAsset)) as TextAsset;
			if (asset == null) return;
			foreach (string raw in asset.text.Split('\n')) {
				string line = raw.TrimEnd('\r');
				if (line.StartsWith("//")) continue;
				string[] split = line.Split(new char[] { '=' }, 2, System.StringSplitOptions.RemoveEmptyEntries);
				if (split.Length == 2) mDictionary[split[0].Trim()] = split[1].Trim().Replace("\\n", "\n");
			}
		}
	}

	public string Get(string key) {
		string val;
		return mDictionary.TryGetValue(key, out val) ? val : key;
	}
}

// Lays its children out in cells, row by row (Horizontal) or column by column (Vertical),
// maxPerLine to a line (0: one line); sorted: by name.
public class UIGrid : MonoBehaviour {
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool sorted;
	public bool hideInactive = true;

	void Start() { Reposition(); }

	public void Reposition() {
		int x = 0, y = 0;
		foreach (Transform t in NGUITools.Children(transform, hideInactive, sorted)) {
			float z = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * x, -cellHeight * y, z)
				: new Vector3(cellWidth * y, -cellHeight * x, z);
			if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
		}
	}
}

// Lays its children out downwards by the size of their widgets, columns to a row (0: one row),
// padding around each; sorted: by name.
public class UITable : MonoBehaviour {
	public int columns;
	public Vector2 padding = Vector2.zero;
	public bool sorted;
	public bool hideInactive = true;

	void Start() { Reposition(); }

	public void Reposition() {
		List<Transform> list = NGUITools.Children(transform, hideInactive, sorted);
		int n = list.Count;
		Vector3[] bMin = new Vector3[n], bMax = new Vector3[n];
		// Column and row extents start at the origin, as NGUI's do.
		Vector3[] colMin = new Vector3[n], colMax = new Vector3[n], rowMin = new Vector3[n], rowMax = new Vector3[n];
		for (int i = 0; i < n; i++) {
			Transform t = list[i];
			NGUITools.WidgetBounds(t, out bMin[i], out bMax[i]);
			Vector3 s = t.localScale;
			bMin[i] = new Vector3(bMin[i].x * s.x, bMin[i].y * s.y, 0f);
			bMax[i] = new Vector3(bMax[i].x * s.x, bMax[i].y * s.y, 0f);
			int x = columns > 0 ? i % columns : i, y = columns > 0 ? i / columns : 0;
			colMin[x] = new Vector3(Mathf.Min(colMin[x].x, bMin[i].x), Mathf.Min(colMin[x].y, bMin[i].y), 0f);
			colMax[x] = new Vector3(Mathf.Max(colMax[x].x, bMax[i].x), Mathf.Max(colMax[x].y, bMax[i].y), 0f);
			rowMin[y] = new Vector3(Mathf.Min(rowMin[y].x, bMin[i].x), Mathf.Min(rowMin[y].y, bMin[i].y), 0f);
			rowMax[y] = new Vector3(Mathf.Max(rowMax[y].x, bMax[i].x), Mathf.Max(rowMax[y].y, bMax[i].y), 0f);
		}
		float xOffset = 0f, yOffset = 0f;
		for (int i = 0; i < n; i++) {
			int x = columns > 0 ? i % columns : i, y = columns > 0 ? i / columns : 0;
			Vector3 pos = list[i].localPosition;
			pos.x = xOffset - colMin[x].x + padding.x;
			pos.y = -yOffset - bMax[i].y + ((bMax[i].y - bMin[i].y) - (rowMax[y].y - rowMin[y].y)) * 0.5f - padding.y;
			list[i].localPosition = pos;
			xOffset += colMax[x].x - colMin[x].x + padding.x * 2f;
			if (columns > 0 && x == columns - 1) {
				xOffset = 0f;
				yOffset += rowMax[y].y - rowMin[y].y + padding.y * 2f;
			}
		}
	}
}
