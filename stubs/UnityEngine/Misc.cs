// Stand-in for the Unity engine API (not Unity itself): devices, rendering, audio and animation, plain; they keep the values set on them.
// Rays meet colliders; OnGUI answers the start's or a test's Press/Type; the Android intent carries the deep link of a setting.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Loop = 2 }
	public enum AnimationCullingType { AlwaysAnimate = 0 }
	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1 }
	public enum AndroidActivityIndicatorStyle { DontShow = -1, Large = 0, InversedLarge = 1, Small = 2, InversedSmall = 3 }
	public enum KeyCode { None = 0, A = 97, D = 100 }
	public enum SystemLanguage { Chinese = 6, English = 10, Japanese = 22, Unknown = 40 }

	public sealed class AnimationClip : Object
	{
		public AnimationClip() { }
		public float length { get; internal set; }
	}

	public sealed class AnimationState : TrackedReference
	{
		internal AnimationClip clip;
		internal bool playing;
		float _time, startAt;

		public string name { get; set; }
		public float speed { get; set; } = 1f;
		public WrapMode wrapMode { get; set; }
		public float length { get { return (object)clip == null ? 0f : clip.length; } }
		public float time
		{
			get { return playing ? _time + (Time.time - startAt) * speed : _time; }
			set { _time = value; startAt = Time.time; }
		}

		internal void Play() { playing = true; _time = 0f; startAt = Time.time; }
		internal void Stop() { _time = time; playing = false; }
		internal bool IsPlaying { get { return playing && (wrapMode == WrapMode.Loop || time < length); } }
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		readonly List<AnimationState> states = new List<AnimationState>();

		public AnimationClip clip { get; set; }
		public bool animatePhysics { get; set; }
		public AnimationCullingType cullingType { get; set; }

		public AnimationState this[string name]
		{
			get {
				foreach (AnimationState s in states) if (s.name == name) return s;
				return null;
			}
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			AnimationState s = this[newName];
			if (s == null) { s = new AnimationState { name = newName }; states.Add(s); }
			s.clip = clip;
		}

		public AnimationClip GetClip(string name)
		{
			AnimationState s = this[name];
			return s == null ? null : s.clip;
		}

		public bool isPlaying
		{
			get {
				foreach (AnimationState s in states) if (s.IsPlaying) return true;
				return false;
			}
		}

		public bool IsPlaying(string name)
		{
			AnimationState s = this[name];
			return s != null && s.IsPlaying;
		}

		public bool Play()
		{
			if ((object)clip == null) return false;
			foreach (AnimationState s in states)
				if (s.clip == (object)clip) return Play(s.name);
			AddClip(clip, clip.name);
			return Play(clip.name);
		}

		public bool Play(string animation)
		{
			AnimationState s = this[animation];
			if (s == null) return false;
			foreach (AnimationState o in states) if (o != s) o.playing = false;
			s.Play();
			return true;
		}

		/// <summary>
		/// Both overloads start the named state at once and ignore fadeLength, unlike Unity, which
		/// blends it in over the fade time.
		/// </summary>
		public void CrossFade(string animation) { Play(animation); }
		public void CrossFade(string animation, float fadeLength) { Play(animation); }
		public AnimationState CrossFadeQueued(string animation) { return PlayQueued(animation); }
		/// <summary>
		/// If any state is playing, nothing is queued, and the named state itself is returned (null
		/// if there is none), unlike Unity, which plays it after the current animations end and
		/// returns a new copy of the state.
		/// </summary>
		public AnimationState PlayQueued(string animation)
		{
			if (!isPlaying) Play(animation);
			return this[animation];
		}
		public void Rewind() { foreach (AnimationState s in states) s.time = 0f; }
		public void Rewind(string name) { AnimationState s = this[name]; if (s != null) s.time = 0f; }
		/// <summary>
		/// The empty body samples nothing, unlike Unity, which applies the current state of every
		/// animation to the object.
		/// </summary>
		public void Sample() { }
		public void Stop() { foreach (AnimationState s in states) s.Stop(); }

		public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }

		internal void CopyStates(Animation src)
		{
			foreach (AnimationState s in src.states)
				states.Add(new AnimationState { name = s.name, clip = s.clip, speed = s.speed, wrapMode = s.wrapMode });
		}
	}

	public sealed class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	public sealed class AudioSource : Behaviour
	{
		bool playing;
		float startAt;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float volume { get; set; } = 1f;
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public AudioRolloffMode rolloffMode { get; set; }
		public bool isPlaying
		{
			get { return playing && (object)clip != null && (loop || Time.time - startAt < clip.length); }
		}
		public void Play() { playing = true; startAt = Time.time; }
		public void PlayDelayed(float delay) { playing = true; startAt = Time.time + delay; }
		public void Pause() { playing = false; }
		public void Stop() { playing = false; }
	}

	public sealed class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public float orthographicSize { get; set; } = 5f;
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		public static Camera[] allCameras
		{
			get {
				var l = new List<Camera>();
				foreach (GameObject go in FrameLoop.Objects())
					if (!go.destroyed && go.activeInHierarchy)
						foreach (Component c in go.components)
							if (c is Camera && !c.destroyed && ((Camera)c).enabled) l.Add((Camera)c);
				return l.ToArray();
			}
		}

		public static Camera main
		{
			get {
				foreach (Camera c in allCameras) if (c.tag == "MainCamera") return c;
				return null;
			}
		}

		// The camera sees the world head-on: a screen point is the line of the world's points with its x and y.
		public Ray ScreenPointToRay(Vector3 position) { return new Ray { origin = new Vector3(position.x, position.y, -1e4f), direction = Vector3.forward }; }
		/// <summary>
		/// Both conversions return the point unchanged, unlike Unity, which maps between screen and
		/// world space through the camera's projection.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
		public Vector3 WorldToScreenPoint(Vector3 position) { return position; }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		// The ray taken into the collider's own space (its object's position, rotation and scale), where its shape is met.
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			Transform t = transform;
			Quaternion q = Quaternion.Inverse(t.rotation);
			Vector3 s = t.lossyScale, o = Quaternion.Rotate(q, ray.origin - t.position), d = Quaternion.Rotate(q, ray.direction);
			float k = enabled ? Enter(new Vector3(o.x / s.x, o.y / s.y, o.z / s.z), new Vector3(d.x / s.x, d.y / s.y, d.z / s.z)) : -1f;
			if (!(k >= 0f && k <= distance)) return false;
			hitInfo = new RaycastHit { hitCollider = this, point = ray.origin + ray.direction * k, distance = k };
			return true;
		}

		// How far along the ray o + k d (in the collider's space) it enters the shape; -1 if it misses.
		internal virtual float Enter(Vector3 o, Vector3 d) { return -1f; }
		internal virtual Vector3 Center { get { return Vector3.zero; } }
		internal virtual Vector3 Size { get { return Vector3.zero; } }

		// The shape in the world, around its center, scaled as its object.
		public Bounds bounds { get { return Place(transform, Center, Size); } }

		internal static Bounds Place(Transform t, Vector3 c, Vector3 z)
		{
			Vector3 s = t.lossyScale;
			return new Bounds {
				center = t.position + Quaternion.Rotate(t.rotation, new Vector3(c.x * s.x, c.y * s.y, c.z * s.z)),
				size = new Vector3(Math.Abs(z.x * s.x), Math.Abs(z.y * s.y), Math.Abs(z.z * s.z)) };
		}
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		internal override Vector3 Center { get { return center; } }
		internal override Vector3 Size { get { return size; } }

		internal override float Enter(Vector3 o, Vector3 d)
		{
			float near = 0f, far = float.MaxValue;
			float[] m = { o.x - center.x, o.y - center.y, o.z - center.z }, v = { d.x, d.y, d.z }, h = { size.x / 2f, size.y / 2f, size.z / 2f };
			for (int i = 0; i < 3; i++) {
				if (Math.Abs(v[i]) < 1e-9f) { if (Math.Abs(m[i]) > h[i]) return -1f; continue; }
				float a = (-h[i] - m[i]) / v[i], b = (h[i] - m[i]) / v[i];
				near = Math.Max(near, Math.Min(a, b));
				far = Math.Min(far, Math.Max(a, b));
			}
			return near <= far ? near : -1f;
		}
	}

	public sealed class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		internal override Vector3 Center { get { return center; } }
		internal override Vector3 Size { get { return Vector3.one * (2f * radius); } }

		internal override float Enter(Vector3 o, Vector3 d)
		{
			Vector3 m = o - center;
			float a = Vector3.Dot(d, d);
			if (a == 0f) return -1f;
			float t = -Vector3.Dot(m, d) / a;	// the ray's point nearest the center, then back to the sphere
			Vector3 n = m + d * t;
			float e = radius * radius - Vector3.Dot(n, n);
			if (e < 0f) return -1f;
			float h = (float)Math.Sqrt(e / a);
			return t - h >= 0f ? t - h : t + h >= 0f ? 0f : -1f;
		}
	}

	// Rays meet the colliders of active objects on the mask's layers (by default all but "Ignore Raycast"), nearest first.
	public sealed class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, float.MaxValue); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) { return Raycast(ray, out hitInfo, distance, ~4); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = new RaycastHit();
			foreach (GameObject go in FrameLoop.Objects().ToArray()) {
				if (go.destroyed || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
				foreach (Component c in go.components) {
					RaycastHit h;
					if (c is Collider && !c.destroyed && ((Collider)c).Raycast(ray, out h, distance)) { hitInfo = h; distance = h.distance; }
				}
			}
			return (object)hitInfo.collider != null;
		}
	}

	public sealed class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
	}

	public class Renderer : Component
	{
		Material[] _materials;

		public bool enabled { get; set; } = true;
		// The mesh's bounds (a skinned mesh's, else its object's MeshFilter's) at the object's position and scale.
		public Bounds bounds
		{
			get {
				MeshFilter f = GetComponent<MeshFilter>();
				Mesh m = this is SkinnedMeshRenderer ? ((SkinnedMeshRenderer)this).sharedMesh : (object)f != null ? f.mesh : null;
				return (object)m == null ? new Bounds() : Collider.Place(transform, m.bounds.center, m.bounds.size);
			}
		}
		public Material material
		{
			get { return materials[0]; }
			set { materials[0] = value; }
		}
		public Material[] materials
		{
			get {
				if (_materials == null || _materials.Length == 0) _materials = new Material[] { new Material(Shader.Find("Diffuse")) };
				return _materials;
			}
			set { _materials = value; }
		}
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
	}

	public sealed class LineRenderer : Renderer
	{
		readonly Dictionary<int, Vector3> positions = new Dictionary<int, Vector3>();
		public void SetPosition(int index, Vector3 position) { positions[index] = position; }
	}

	public sealed class Shader : Object
	{
		/// <summary>
		/// Any name gives a new shader, unlike Unity, which returns null when no shader of that
		/// name is found.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public Material(Shader shader) { this.shader = shader; }

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 3000;
		public Color color { get { Color c; return colors.TryGetValue("_Color", out c) ? c : Color.white; } set { colors["_Color"] = value; } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { textures["_MainTex"] = value; } }
		public Texture GetTexture(string propertyName) { Texture t; return textures.TryGetValue(propertyName, out t) ? t : null; }
		public void SetColor(string propertyName, Color color) { colors[propertyName] = color; }
		/// <summary>
		/// The offset and scale are dropped, unlike Unity, which stores them on the material for
		/// later reads and rendering.
		/// </summary>
		public void SetTextureOffset(string propertyName, Vector2 offset) { }
		public void SetTextureScale(string propertyName, Vector2 scale) { }
		public void CopyPropertiesFromMaterial(Material mat)
		{
			foreach (var kv in mat.textures) textures[kv.Key] = kv.Value;
			foreach (var kv in mat.colors) colors[kv.Key] = kv.Value;
		}
	}

	public sealed class Mesh : Object
	{
		public Bounds bounds { get; set; }
	}

	public sealed class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
	}

	public sealed class ParticleSystem : Component
	{
		public float duration { get; internal set; }
		public bool enableEmission { get; set; } = true;
		public float startLifetime { get; set; }
		public float startRotation { get; set; }
		/// <summary>
		/// The empty body stops nothing, unlike Unity, which stops the system emitting particles.
		/// </summary>
		public void Stop() { }
	}

	// The start's or a test's hand on the OnGUI controls, for the next frame: Press clicks the button of that label,
	// Type gives the text field that shows one text another; else no button is pressed and no field changes.
	public class GUI
	{
		static readonly List<string> pressed = new List<string>();
		static readonly Dictionary<string, string> typed = new Dictionary<string, string>();

		public static void Press(string label) { pressed.Add(label); }
		public static void Type(string shown, string text) { typed[shown] = text; }
		internal static void EndFrame() { pressed.Clear(); typed.Clear(); }

		public static bool Button(Rect position, string text) { return pressed.Remove(text); }
		public static void Label(Rect position, string text) { }
		public static string TextField(Rect position, string text)
		{
			string t;
			return text != null && typed.TryGetValue(text, out t) && typed.Remove(text) ? t : text;
		}
	}

	public sealed class GUILayoutOption
	{
	}

	public class GUILayout
	{
		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		/// <summary>
		/// Always false and the text is returned unchanged, unlike Unity, which reports a click on
		/// the button or the user's edit of the field; these controls do not see GUI.Press or
		/// GUI.Type.
		/// </summary>
		public static bool Button(string text, params GUILayoutOption[] options) { return false; }
		public static string TextField(string text, params GUILayoutOption[] options) { return text; }
		public static void Space(float pixels) { }
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
	}

	public sealed class Gyroscope
	{
		public bool enabled { get; set; }
		public float updateInterval { get; set; }
		/// <summary>
		/// Always zero, unlike Unity, which gives the device's rotation rate.
		/// </summary>
		public Vector3 rotationRateUnbiased { get { return Vector3.zero; } }
	}

	public sealed class Input
	{
		static readonly Gyroscope _gyro = new Gyroscope();
		public static Gyroscope gyro { get { return _gyro; } }
		/// <summary>
		/// No input ever arrives: the mouse stays at zero and no key or button is ever pressed,
		/// unlike Unity, which reports the user's input.
		/// </summary>
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static bool GetKeyDown(KeyCode key) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
	}

	public sealed class Handheld
	{
		public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { }
		public static void StartActivityIndicator() { }
		public static void StopActivityIndicator() { }
	}

	public class AndroidJavaObject : IDisposable
	{
		internal AndroidJavaObject() { }

		static T Result<T>() { return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject() : default(T); }

		// The static calls made on any Java object (method name, then its arguments), oldest first: what the game passed.
		public static readonly List<object[]> StaticCalls = new List<object[]>();
		static void Keep(string methodName, object[] args)
		{
			var c = new object[args.Length + 1];
			c[0] = methodName;
			args.CopyTo(c, 1);
			StaticCalls.Add(c);
		}

		// The current activity's launching intent is a VIEW of the link in the setting UNITY_ANDROID_INTENT_URI (a deep
		// link), when set, until the game sets another action; other calls answer nothing.
		string kind = "";
		static string action;

		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			string link = Environment.GetEnvironmentVariable("UNITY_ANDROID_INTENT_URI");
			object r = null;
			switch (kind + "." + methodName) {
			case "activity.getIntent": r = new AndroidJavaObject { kind = "intent" }; break;
			case "intent.getAction": r = action ?? (string.IsNullOrEmpty(link) ? null : "android.intent.action.VIEW"); break;
			case "intent.setAction": action = (string)args[0]; r = this; break;
			case "intent.getData": if (!string.IsNullOrEmpty(link)) r = new AndroidJavaObject { kind = "uri" }; break;
			case "uri.toString": r = link; break;
			}
			return r != null ? (ReturnType)r : Result<ReturnType>();
		}
		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { Keep(methodName, args); return Result<ReturnType>(); }
		public void CallStatic(string methodName, params object[] args) { Keep(methodName, args); }
		public FieldType GetStatic<FieldType>(string fieldName)
		{
			return fieldName == "currentActivity" ? (FieldType)(object)new AndroidJavaObject { kind = "activity" } : Result<FieldType>();
		}
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		/// <summary>
		/// The class name is ignored, unlike Unity, which binds to that Java class.
		/// </summary>
		public AndroidJavaClass(string className) { }
	}

	public sealed class Screen
	{
		/// <summary>
		/// The size is fixed at 960 by 640, unlike Unity, which reports the current screen
		/// resolution.
		/// </summary>
		public static int width { get { return 960; } }
		public static int height { get { return 640; } }
		public static int sleepTimeout { get; set; }
	}

	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
	}

	public sealed class SystemInfo
	{
		/// <summary>
		/// The model, graphics device, graphics memory and gyroscope support are fixed values,
		/// unlike Unity, which reads them from the device.
		/// </summary>
		public static string deviceModel { get { return "PC"; } }
		public static string graphicsDeviceName { get { return "None"; } }
		public static int graphicsMemorySize { get { return 256; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static string processorType { get { return Environment.ProcessorCount + " cores"; } }
		public static bool supportsGyroscope { get { return false; } }
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
	}

	public sealed class Profiler
	{
		public static uint usedHeapSize { get { return (uint)Math.Min(GC.GetTotalMemory(false), uint.MaxValue); } }
	}
}

namespace UnityEngine.SocialPlatforms
{
	// The namespace is imported by src (nothing from it is used).
	static class Namespace
	{
	}
}
