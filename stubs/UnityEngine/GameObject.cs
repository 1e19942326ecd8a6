// Stand-in for the Unity engine API (not Unity itself): GameObject with its components and active flags.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		internal bool isAsset;
		internal bool keepOnLoad;
		readonly Transform _transform;
		string _tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			isAsset = FrameLoop.buildingPrefab > 0;
			_transform = new Transform();
			_transform.go = this;
			components.Add(_transform);
			if (!isAsset) FrameLoop.AddObject(this);
		}

		public Transform transform { get { return _transform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any string is accepted, while Unity throws when the tag is not defined in the project's
		/// tag list.
		/// </summary>
		public string tag { get { return _tag; } set { _tag = value; } }
		public int layer { get; set; }
		public bool activeSelf { get { return activeSelfValue; } }
		public bool activeInHierarchy
		{
			get { return activeSelfValue && ((object)_transform.parentValue == null || _transform.parentValue.go.activeInHierarchy); }
		}
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public void SetActive(bool value)
		{
			if (activeSelfValue == value) return;
			bool before = activeInHierarchy;
			activeSelfValue = value;
			FrameLoop.ActiveChanged(this, before);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponentRaw(typeof(T), true); }
		public Component AddComponent(string className)
		{
			Type t = FrameLoop.FindType(className);
			if (t == null || !typeof(Component).IsAssignableFrom(t)) {
				Debug.LogError("Can't add component because class '" + className + "' doesn't exist!");
				return null;
			}
			return AddComponentRaw(t, true);
		}

		internal Component AddComponentRaw(Type type, bool required)
		{
			if (required)
				foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
					if (rc.type != null && GetComponentOf(rc.type) == null) AddComponentRaw(rc.type, true);
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			if (!isAsset) FrameLoop.ComponentAdded(c);
			return c;
		}

		internal Component GetComponentOf(Type t)
		{
			foreach (Component c in components)
				if (!c.destroyed && t.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>() where T : Component { return (T)GetComponentOf(typeof(T)); }
		public T[] GetComponents<T>() where T : Component
		{
			var l = new List<T>();
			foreach (Component c in components)
				if (!c.destroyed && c is T) l.Add((T)c);
			return l.ToArray();
		}
		public T GetComponentInChildren<T>() where T : Component
		{
			var l = new List<T>();
			Collect(this, l, false, true);
			return l.Count > 0 ? l[0] : null;
		}
		public T[] GetComponentsInChildren<T>() where T : Component { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
		{
			var l = new List<T>();
			Collect(this, l, includeInactive, false);
			return l.ToArray();
		}

		static void Collect<T>(GameObject go, List<T> l, bool inactive, bool first) where T : Component
		{
			if (!inactive && !go.activeInHierarchy) return;
			foreach (Component c in go.components)
				if (!c.destroyed && c is T) { l.Add((T)c); if (first) return; }
			foreach (Transform ch in go._transform.children.ToArray()) {
				if (ch.destroyed) continue;
				Collect(ch.go, l, inactive, first);
				if (first && l.Count > 0) return;
			}
		}

		/// <summary>
		/// Empty body, so nothing is sampled, while Unity applies the clip's pose at the given time
		/// to this object.
		/// </summary>
		public void SampleAnimation(AnimationClip clip, float time) { }

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver, false); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options, false); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver, true); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { SendMessage(methodName, value, options, true); }

		void SendMessage(string methodName, object value, SendMessageOptions options, bool hasValue)
		{
			bool found = false;
			if (!destroyed && activeInHierarchy)
				foreach (Component c in components.ToArray())
					if (c is MonoBehaviour && !c.destroyed && FrameLoop.CallMessage(c, methodName, value, hasValue)) found = true;
			if (!found && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			if (name == null) return null;
			string[] path = name.Trim('/').Split('/');
			foreach (GameObject go in FrameLoop.Objects()) {
				if (go.destroyed || !go.activeInHierarchy || go.name != path[path.Length - 1]) continue;
				Transform t = go.transform;
				bool ok = true;
				for (int i = path.Length - 2; i >= 0 && ok; i--) {
					t = t.parentValue;
					ok = (object)t != null && t.go.name == path[i];
				}
				if (ok && name.StartsWith("/") && (object)t.parentValue != null) ok = false;
				if (ok) return go;
			}
			return null;
		}

		/// <summary>
		/// An undefined tag simply matches nothing and yields an empty array, whereas Unity throws
		/// for it.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			var l = new List<GameObject>();
			foreach (GameObject go in FrameLoop.Objects())
				if (!go.destroyed && go.activeInHierarchy && go._tag == tag) l.Add(go);
			return l.ToArray();
		}
	}
}
