// The start: stands in for the player's hand: a typed handler name is sent as the message a button would send.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

public static class Player
{
	// Sends handler (with arg, converted to the receiver's parameter type) to every object a tap could reach that has it
	// (those taking as many arguments as given, if any do), or, given only, to the first such object named only
	// (or path "Parent/Name"); returns the classes that received it, or null when the argument names no object that
	// those taking an object could be given (no tap can send a button that isn't there): then none receives it.
	public static List<string> Send(string handler, string arg, string only = null)
	{
		var n = new List<string>();
		var to = new List<KeyValuePair<GameObject, MethodInfo>>();
		foreach (GameObject go in Reachable(only)) {
			MethodInfo m = Receiver(go, handler, arg != null);
			if (m != null) to.Add(new KeyValuePair<GameObject, MethodInfo>(go, m));
		}
		int args = arg != null ? 1 : 0;
		bool exact = to.Exists(r => r.Value.GetParameters().Length == args), unreached = false;
		foreach (KeyValuePair<GameObject, MethodInfo> r in to) {
			if (exact && r.Value.GetParameters().Length != args) continue;
			object v = arg == null ? null : Value(arg, r.Value);
			if (v == null && arg != null) { unreached = true; continue; }
			n.Add(r.Value.DeclaringType.Name);
			if (arg == null) r.Key.SendMessage(handler, SendMessageOptions.DontRequireReceiver);
			else r.Key.SendMessage(handler, v, SendMessageOptions.DontRequireReceiver);
			if (only != null) break;
		}
		return n.Count == 0 && unreached ? null : n;
	}

	// The active objects (named name, when given) that a finger could press: their own collider and button, if any, on.
	static List<GameObject> Reachable(string name)
	{
		var l = new List<GameObject>();
		foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(GameObject))) {
			var go = (GameObject)o;
			if (go == null || name != null && !Named(go.transform, name.Split('/'))) continue;
			Collider c = go.GetComponent<Collider>();
			UIButton b = go.GetComponent<UIButton>();
			if ((c == null || c.enabled) && (b == null || b.enabled && b.isEnabled)) l.Add(go);
		}
		return l;
	}

	static bool Named(Transform t, string[] path)
	{
		for (int i = path.Length - 1; i >= 0; i--, t = t.parent)
			if (t == null || t.name != path[i]) return false;
		return true;
	}

	// A finger tap at the middle of the screen (the toolkit casting it first).
	public static void Tap()
	{
		var p = new Vector2(Screen.width / 2f, Screen.height / 2f);
		UICamera.Raycast(p, ref UICamera.lastHit);
		FingerGestures.Tap(p);
	}

	// The first reachable input box named box selected, its text replaced by text and submitted, as the keyboard does.
	public static bool Type(string box, string text)
	{
		foreach (GameObject go in Reachable(box)) {
			UIInput input = go.GetComponent<UIInput>();
			if (input == null) continue;
			go.SendMessage("OnSelect", true);
			go.SendMessage("OnInput", new string('\b', input.text.Length) + text + "\n");
			return true;
		}
		return false;
	}

	// What the screen shows: the texts of the active labels on the first reachable object named name and under it,
	// or of all active labels without a name.
	public static List<string> Look(string name)
	{
		List<GameObject> at = Reachable(name);
		var l = new List<string>();
		foreach (UILabel u in name == null ? UnityEngine.Object.FindObjectsOfType(typeof(UILabel)) : at.Count > 0 ? at[0].GetComponentsInChildren<UILabel>() : new UILabel[0])
			if (!string.IsNullOrEmpty(u.text)) l.Add(Path(u.transform) + ": " + u.text.Replace("\n", " / "));
		return l;
	}

	// A finger pressed at from (the toolkit casting it first), dragged to to and lifted there; returns the names of what
	// it pressed and where it let go.
	public static string Drag(Vector2 from, Vector2 to)
	{
		UICamera.Raycast(from, ref UICamera.lastHit);
		FingerGestures.Drag(from, to);
		return Under(from) + " -> " + Under(to);
	}

	static string Under(Vector2 p)
	{
		RaycastHit hit;
		string at = string.Format(CultureInfo.InvariantCulture, "({0:0.0}, {1:0.0})", p.x, p.y);
		if (Eye() == null || !Physics.Raycast(Eye().ScreenPointToRay(p), out hit)) return at;
		// and where in the world: the ground's point that the finger meets, else where the object's owner stands (a body's fighter)
		Transform owner = hit.collider.tag == "Ground" ? null : hit.collider.transform.parent;
		Vector3 w = owner != null ? owner.position : hit.point;
		return at + " " + Path(hit.collider.transform) + string.Format(CultureInfo.InvariantCulture, " at ({0:0.00}, {1:0.00}, {2:0.00})", w.x, w.y, w.z);
	}

	static string Path(Transform t) { return (t.parent != null ? t.parent.name + "/" : "") + t.name; }

	// The screen point where the first reachable object named name is seen: the middle of its collider, else its position.
	public static Vector2? Seen(string name)
	{
		List<GameObject> l = Reachable(name);
		if (l.Count == 0) return null;
		Vector3 p = l[0].collider != null ? l[0].collider.bounds.center : l[0].transform.position;
		return Eye() == null ? p : (Vector2)Eye().WorldToScreenPoint(p);
	}

	static Camera Eye() { Camera[] c = Camera.allCameras; return Camera.main ?? (c.Length > 0 ? c[0] : null); }

	static MethodInfo Receiver(GameObject go, string name, bool hasArg)
	{
		foreach (MonoBehaviour b in go.GetComponents<MonoBehaviour>()) {
			MethodInfo other = null;
			for (Type t = b.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (m.Name != name) continue;
					int p = m.GetParameters().Length;
					if (p == (hasArg ? 1 : 0)) return m;
					if (p <= 1 && other == null) other = m;
				}
			if (other != null) return other;
		}
		return null;
	}

	static object Value(string arg, MethodInfo m)
	{
		ParameterInfo[] p = m.GetParameters();
		if (p.Length == 0) return arg;
		Type t = p[0].ParameterType;
		if (t == typeof(GameObject)) return GameObject.Find(arg);
		if (typeof(Component).IsAssignableFrom(t)) {	// the named object's component of that type
			foreach (GameObject go in Reachable(arg))
				foreach (Component c in go.GetComponents<Component>()) if (t.IsInstanceOfType(c)) return c;
			return null;
		}
		if (t.IsPrimitive) return Convert.ChangeType(arg, t, CultureInfo.InvariantCulture);
		return arg;
	}
}
