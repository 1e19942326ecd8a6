// The start: stands in for the player's hand: a typed handler name is sent as the message a button would send.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

public static class Player
{
	// Sends handler (with arg, converted to the receiver's parameter type) to every active object that has it;
	// returns the classes that received it.
	public static List<string> Send(string handler, string arg)
	{
		var n = new List<string>();
		foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(GameObject))) {
			var go = (GameObject)o;
			if (go == null || !go.activeInHierarchy) continue;
			MethodInfo m = Receiver(go, handler, arg != null);
			if (m == null) continue;
			n.Add(m.DeclaringType.Name);
			if (arg == null) go.SendMessage(handler, SendMessageOptions.DontRequireReceiver);
			else go.SendMessage(handler, Value(arg, m), SendMessageOptions.DontRequireReceiver);
		}
		return n;
	}

	// A finger tap at the middle of the screen.
	public static void Tap()
	{
		FingerGestures.Tap(new Vector2(Screen.width / 2f, Screen.height / 2f));
	}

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
		if (t.IsPrimitive) return Convert.ChangeType(arg, t, CultureInfo.InvariantCulture);
		return arg;
	}
}
