// Stand-in for the Unity engine API (not Unity itself): Object, ScriptableObject and the attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		string _name = "";

		public string name { get { return GetName(); } set { SetName(value); } }
		internal virtual string GetName() { return _name; }
		internal virtual void SetName(string value) { _name = value; }

		internal static bool IsNull(Object o) { return (object)o == null || o.destroyed; }

		public static bool operator ==(Object x, Object y)
		{
			bool xn = IsNull(x), yn = IsNull(y);
			if (xn || yn) return xn && yn;
			return ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) { return !(x == y); }
		public static implicit operator bool(Object exists) { return !IsNull(exists); }
		public override bool Equals(object o)
		{
			if (o != null && !(o is Object)) return false;
			return this == (Object)o;
		}
		public override int GetHashCode() { return base.GetHashCode(); }

		public static void Destroy(Object obj) { FrameLoop.DestroyLater(obj, 0f); }
		public static void Destroy(Object obj, float t) { FrameLoop.DestroyLater(obj, t); }
		public static void DestroyImmediate(Object obj) { FrameLoop.DestroyNow(obj); }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if ((object)go == null && target is Component) go = ((Component)target).gameObject;
			if ((object)go != null) go.keepOnLoad = true;
		}

		// Active GameObjects, or the components of that type on them.
		public static Object[] FindObjectsOfType(Type type)
		{
			var l = new List<Object>();
			foreach (GameObject go in FrameLoop.Objects().ToArray()) {
				if (go.destroyed || !go.activeInHierarchy) continue;
				if (type == typeof(GameObject)) { l.Add(go); continue; }
				foreach (Component c in go.components)
					if (!c.destroyed && type.IsInstanceOfType(c)) l.Add(c);
			}
			return l.ToArray();
		}

		public static Object Instantiate(Object original) { return Copier.Copy(original); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object o = Copier.Copy(original);
			Transform t = o is GameObject ? ((GameObject)o).transform : o is Component ? ((Component)o).transform : null;
			if ((object)t != null) { t.position = position; t.rotation = rotation; }
			return o;
		}
	}

	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			FrameLoop.CallMessage(so, "Awake");
			FrameLoop.CallMessage(so, "OnEnable");
			return so;
		}
		public static ScriptableObject CreateInstance(string className)
		{
			Type t = FrameLoop.FindType(className);
			if (t == null || !typeof(ScriptableObject).IsAssignableFrom(t)) {
				Debug.LogError("Instance of " + className + " couldn't be created because there is no script with that name.");
				return null;
			}
			return CreateInstance(t);
		}
	}

	// Object.Instantiate: copies a GameObject with its children and components (fields shallow,
	// references into the copied hierarchy remapped to the copies).
	static class Copier
	{
		internal static Object Copy(Object original)
		{
			if (IsNullObj(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			if (original is GameObject) return CopyTree((GameObject)original);
			if (original is Component) {
				Component c = (Component)original;
				CopyTree(c.gameObject, c, out Component found);
				return found;
			}
			var m = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
			m.name = original.name + "(Clone)";
			return m;
		}

		static bool IsNullObj(Object o) { return Object.IsNull(o); }

		static GameObject CopyTree(GameObject src) { return CopyTree(src, null, out Component _); }

		static GameObject CopyTree(GameObject src, Component want, out Component found)
		{
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject root;
			FrameLoop.deferAwake++;
			try {
				root = Clone(src, null, map);
				root.name = src.name + "(Clone)";
				foreach (var kv in map)
					if (kv.Key is Component && !(kv.Key is Transform)) CopyFields((Component)kv.Key, (Component)kv.Value, map);
			} finally {
				FrameLoop.deferAwake--;
			}
			FrameLoop.FlushAwake();
			found = want == null ? null : (Component)map[want];
			return root;
		}

		static GameObject Clone(GameObject src, Transform parent, Dictionary<object, object> map)
		{
			var go = new GameObject(src.name);
			map[src] = go;
			go.activeSelfValue = src.activeSelfValue;
			go.tag = src.tag;
			go.layer = src.layer;
			Transform st = src.transform, t = go.transform;
			map[st] = t;
			if (parent != null) t.SetParentRaw(parent);
			t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
			foreach (Component c in src.components.ToArray()) {
				if (c is Transform || c.destroyed) continue;
				map[c] = go.AddComponentRaw(c.GetType(), false);
			}
			foreach (Transform ch in st.children.ToArray())
				if (!ch.destroyed) Clone(ch.gameObject, t, map);
			return go;
		}

		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		static FieldInfo[] Fields(Type t)
		{
			lock (fieldCache) {
				if (fieldCache.TryGetValue(t, out FieldInfo[] fs)) return fs;
				var list = new List<FieldInfo>();
				for (Type x = t; x != typeof(MonoBehaviour) && x != typeof(Behaviour) && x != typeof(Component) && x != null; x = x.BaseType)
					foreach (FieldInfo f in x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						list.Add(f);
				return fieldCache[t] = list.ToArray();
			}
		}

		static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
		{
			if (src is Behaviour) ((Behaviour)dst).enabledValue = ((Behaviour)src).enabledValue;
			// Every instance field is copied, private and unserialized ones too, unlike Unity,
			// which copies only serialized fields and leaves the rest at their initial values.
			foreach (FieldInfo f in Fields(src.GetType())) {
				if (f.IsInitOnly) continue;
				f.SetValue(dst, Remap(f.GetValue(src), map));
			}
			if (src is Animation) ((Animation)dst).CopyStates((Animation)src);
		}

		static object Remap(object v, Dictionary<object, object> map)
		{
			if (v == null) return null;
			if (v is Object) return map.TryGetValue(v, out object m) ? m : v;
			if (v is Array) {
				var a = (Array)v;
				Type et = a.GetType().GetElementType();
				if (!typeof(Object).IsAssignableFrom(et)) return v;
				var n = Array.CreateInstance(et, a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(Remap(a.GetValue(i), map), i);
				return n;
			}
			if (v is IList && v.GetType().IsGenericType && typeof(Object).IsAssignableFrom(v.GetType().GetGenericArguments()[0])) {
				var l = (IList)Activator.CreateInstance(v.GetType());
				foreach (object e in (IList)v) l.Add(Remap(e, map));
				return l;
			}
			return v;
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal Type type;
		public RequireComponent(Type requiredComponent) { type = requiredComponent; }
	}
}
