// Stand-in for the Unity engine API (not Unity itself): Component, Behaviour and the Transform hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject go;

		internal override string GetName() { return (object)go == null ? base.GetName() : go.name; }
		internal override void SetName(string value) { if ((object)go == null) base.SetName(value); else go.name = value; }

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }
		public Animation animation { get { return go.GetComponent<Animation>(); } }
		public AudioSource audio { get { return go.GetComponent<AudioSource>(); } }
		public Camera camera { get { return go.GetComponent<Camera>(); } }
		public Collider collider { get { return go.GetComponent<Collider>(); } }
		public Renderer renderer { get { return go.GetComponent<Renderer>(); } }
		public Rigidbody rigidbody { get { return go.GetComponent<Rigidbody>(); } }

		public T GetComponent<T>() where T : Component { return go.GetComponent<T>(); }
		public T GetComponentInChildren<T>() where T : Component { return go.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() where T : Component { return go.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component { return go.GetComponentsInChildren<T>(includeInactive); }
		public void SendMessage(string methodName) { go.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { go.SendMessage(methodName, value); }
	}

	public class Behaviour : Component
	{
		internal bool enabledValue = true;

		public bool enabled
		{
			get { return enabledValue; }
			set {
				if (enabledValue == value) return;
				enabledValue = value;
				FrameLoop.EnabledChanged(this);
			}
		}
	}

	public enum Space { World = 0, Self = 1 }

	public class Transform : Component, IEnumerable
	{
		internal Transform parentValue;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 _localPosition;
		Quaternion _localRotation = Quaternion.identity;
		Vector3 _localScale = new Vector3(1f, 1f, 1f);

		public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
		public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }
		public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }

		/// <summary>
		/// Internal here but public in Unity, and it multiplies scales axis by axis up the parents
		/// while ignoring any rotation between levels, whereas Unity derives it from the full world
		/// matrix, so a rotated child under a non-uniformly scaled parent gets a different value.
		/// </summary>
		internal Vector3 lossyScale
		{
			get {
				if ((object)parentValue == null) return _localScale;
				Vector3 p = parentValue.lossyScale;
				return new Vector3(p.x * _localScale.x, p.y * _localScale.y, p.z * _localScale.z);
			}
		}

		public Vector3 position
		{
			get {
				if ((object)parentValue == null) return _localPosition;
				Vector3 s = parentValue.lossyScale;
				Vector3 l = new Vector3(s.x * _localPosition.x, s.y * _localPosition.y, s.z * _localPosition.z);
				return parentValue.position + Quaternion.Rotate(parentValue.rotation, l);
			}
			set {
				if ((object)parentValue == null) { _localPosition = value; return; }
				Vector3 l = Quaternion.Rotate(Quaternion.Inverse(parentValue.rotation), value - parentValue.position);
				Vector3 s = parentValue.lossyScale;
				_localPosition = new Vector3(Div(l.x, s.x), Div(l.y, s.y), Div(l.z, s.z));
			}
		}

		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		public Quaternion rotation
		{
			get { return (object)parentValue == null ? _localRotation : Quaternion.Mul(parentValue.rotation, _localRotation); }
			set { _localRotation = (object)parentValue == null ? value : Quaternion.Mul(Quaternion.Inverse(parentValue.rotation), value); }
		}

		public Vector3 eulerAngles
		{
			get { return Quaternion.ToEuler(rotation); }
			set { rotation = Quaternion.FromEuler(value); }
		}

		public Vector3 forward
		{
			get { return Quaternion.Rotate(rotation, new Vector3(0f, 0f, 1f)); }
			set { rotation = Quaternion.FromTo(new Vector3(0f, 0f, 1f), value); }
		}

		public Vector3 right
		{
			get { return Quaternion.Rotate(rotation, new Vector3(1f, 0f, 0f)); }
			set { rotation = Quaternion.FromTo(new Vector3(1f, 0f, 0f), value); }
		}

		public Transform parent
		{
			get { return parentValue; }
			set {
				if ((object)value == (object)parentValue) return;
				Vector3 p = position, s = lossyScale;
				Quaternion r = rotation;
				bool before = go.activeInHierarchy;
				SetParentRaw(value);
				position = p;
				rotation = r;
				if ((object)value != null) {
					Vector3 ps = value.lossyScale;
					_localScale = new Vector3(Div(s.x, ps.x), Div(s.y, ps.y), Div(s.z, ps.z));
				} else {
					_localScale = s;
				}
				FrameLoop.ActiveChanged(go, before);
			}
		}

		internal void SetParentRaw(Transform value)
		{
			if ((object)parentValue != null) parentValue.children.Remove(this);
			parentValue = value;
			if ((object)value != null) value.children.Add(this);
		}

		public int childCount { get { return children.Count; } }
		public int GetChildCount() { return children.Count; }
		/// <summary>
		/// An index out of range throws the List's ArgumentOutOfRangeException here, while Unity
		/// throws its own UnityException.
		/// </summary>
		public Transform GetChild(int index) { return children[index]; }

		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/')) {
				Transform next = null;
				foreach (Transform c in t.children)
					if (!c.destroyed && c.go.name == part) { next = c; break; }
				if ((object)next == null) return null;
				t = next;
			}
			return t;
		}
		public Transform FindChild(string name) { return Find(name); }

		public void Rotate(Vector3 eulerAngles) { _localRotation = Quaternion.Mul(_localRotation, Quaternion.FromEuler(eulerAngles)); }
		public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(new Vector3(xAngle, yAngle, zAngle)); }
		public void Rotate(Vector3 axis, float angle) { _localRotation = Quaternion.Mul(_localRotation, Quaternion.AngleAxis(angle, axis)); }
		public void RotateAroundLocal(Vector3 axis, float angle) { Rotate(axis, angle * Mathf.Rad2Deg); }
		public void Translate(Vector3 translation) { position = position + Quaternion.Rotate(rotation, translation); }
		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }

		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
	}
}
