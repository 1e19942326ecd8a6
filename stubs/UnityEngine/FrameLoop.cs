// Stand-in for the Unity engine (not Unity API): the frame loop that the engine runs, and Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class FrameLoop
	{
		/// <summary>
		/// Every Step advances game and real time by exactly this amount, so realtimeSinceStartup
		/// counts frames instead of reading the clock as Unity does, and thirty Steps make one
		/// second.
		/// </summary>
		internal const float StepSeconds = 1f / 30f;

		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Component> awakeQueue = new List<Component>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Pending> invokes = new List<Pending>();
		static readonly List<Pending> destroys = new List<Pending>();
		static readonly List<KeyValuePair<string, AsyncOperation>> loads = new List<KeyValuePair<string, AsyncOperation>>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly List<string> sceneOrder = new List<string>();
		static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>(StringComparer.OrdinalIgnoreCase);
		static readonly Dictionary<string, GameObject> prefabCache = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
		internal static readonly List<WWW> requests = new List<WWW>();
		internal static int mainThread;
		internal static int deferAwake;
		internal static int buildingPrefab;
		static string resourcesPath;

		sealed class Pending
		{
			public Object target;
			public string name;
			public float at;
		}

		public static void RegisterScene(string name, Action build)
		{
			if (!scenes.ContainsKey(name)) sceneOrder.Add(name);
			scenes[name] = build;
		}

		public static void RegisterPrefab(string path, Func<GameObject> build)
		{
			prefabs[path] = build;
			prefabCache.Remove(path);
		}

		public static string ResourcesPath
		{
			get {
				if (resourcesPath == null) {
					for (var d = new DirectoryInfo(Directory.GetCurrentDirectory()); d != null; d = d.Parent) {
						string p = Path.Combine(d.FullName, "Resources");
						if (Directory.Exists(p)) { resourcesPath = p; break; }
					}
					if (resourcesPath == null) resourcesPath = Path.Combine(Directory.GetCurrentDirectory(), "Resources");
				}
				return resourcesPath;
			}
			set { resourcesPath = value; }
		}

		public static void Run(int frames)
		{
			for (int i = 0; i < frames; i++) Step();
		}

		public static bool RunUntil(Func<bool> done, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++) {
				if (done()) return true;
				Step();
			}
			return done();
		}

		public static void Step()
		{
			mainThread = System.Threading.Thread.CurrentThread.ManagedThreadId;
			Time.frameCount++;
			Time.unscaled += StepSeconds;
			Time.scaledDelta = StepSeconds * Time.timeScale;
			Time.now += Time.scaledDelta;

			foreach (MonoBehaviour b in behaviours.ToArray())
				if (Live(b) && !b.started) CallStart(b);

			Time.fixedAccum += Time.scaledDelta;
			while (Time.timeScale > 0f && Time.fixedAccum >= Time.fixedDeltaTime * 0.999f) {
				Time.fixedAccum -= Time.fixedDeltaTime;
				Time.inFixed = true;
				try {
					Each("FixedUpdate");
				} finally {
					Time.inFixed = false;
				}
			}

			Each("Update");
			RunInvokes();
			if (requests.Count > 0) {
				var tasks = new List<Task>();
				foreach (WWW w in requests) if (w.task != null) tasks.Add(w.task);
				// Unlike Unity, whose frame never waits on downloads, a Step here blocks for up to
				// 33 ms until the task of any pending request completes.
				if (tasks.Count > 0) Task.WaitAny(tasks.ToArray(), 33);
				requests.RemoveAll(w => w.task == null || w.task.IsCompleted);
			}
			RunCoroutines(false);
			Each("LateUpdate");
			Each("OnGUI");
			GUI.EndFrame();
			RunCoroutines(true);
			RunDestroys();
			coroutines.RemoveAll(c => c.done);
			behaviours.RemoveAll(b => b.destroyed);
			objects.RemoveAll(g => g.destroyed);

			while (loads.Count > 0) {
				var l = loads[0];
				loads.RemoveAt(0);
				LoadLevel(l.Key, l.Value);
			}
		}

		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && (object)go.transform.parentValue == null) DestroyNow(go);
			foreach (GameObject go in objects.ToArray()) DestroyNow(go);
			objects.Clear();
			behaviours.Clear();
			awakeQueue.Clear();
			coroutines.Clear();
			invokes.Clear();
			destroys.Clear();
			loads.Clear();
			requests.Clear();
			prefabCache.Clear();
			deferAwake = 0;
			buildingPrefab = 0;
			Time.Clear();
			PlayerPrefs.Clear();
			Application.Clear();
		}

		// --- objects and lifecycle ---

		internal static void AddObject(GameObject go) { objects.Add(go); }
		internal static List<GameObject> Objects() { return objects; }

		static bool Live(MonoBehaviour b)
		{
			return !b.destroyed && b.awoken && b.enabledValue && b.go.activeInHierarchy;
		}

		static void CallStart(MonoBehaviour b)
		{
			b.started = true;
			CallMessage(b, "Start");
		}

		static void Each(string message)
		{
			foreach (MonoBehaviour b in behaviours.ToArray()) {
				if (!Live(b)) continue;
				if (!b.started) {
					if (message != "Update") continue;
					CallStart(b);
					if (!Live(b)) continue;
				}
				CallMessage(b, message);
			}
		}

		internal static void ComponentAdded(Component c)
		{
			if (c is MonoBehaviour) behaviours.Add((MonoBehaviour)c);
			if (deferAwake > 0) awakeQueue.Add(c);
			else Awaken(c);
		}

		static void Awaken(Component c)
		{
			var b = c as MonoBehaviour;
			if ((object)b == null || b.awoken || b.destroyed || !b.go.activeInHierarchy) return;
			b.awoken = true;
			CallMessage(b, "Awake");
			if (!b.destroyed && b.enabledValue && b.go.activeInHierarchy) SendEnable(b);
		}

		static void SendEnable(MonoBehaviour b)
		{
			if (b.onEnabled) return;
			b.onEnabled = true;
			CallMessage(b, "OnEnable");
		}

		static void SendDisable(MonoBehaviour b)
		{
			if (!b.onEnabled) return;
			b.onEnabled = false;
			CallMessage(b, "OnDisable");
		}

		internal static void FlushAwake()
		{
			if (deferAwake > 0) return;
			while (awakeQueue.Count > 0) {
				Component[] q = awakeQueue.ToArray();
				awakeQueue.Clear();
				foreach (Component c in q) Awaken(c);
			}
		}

		internal static void ActiveChanged(GameObject go, bool before)
		{
			if (go.isAsset || go.destroyed) return;
			bool after = go.activeInHierarchy;
			if (before != after) Walk(go, after);
		}

		static void Walk(GameObject go, bool on)
		{
			foreach (Component c in go.components.ToArray()) {
				var b = c as MonoBehaviour;
				if ((object)b == null || b.destroyed) continue;
				if (on) {
					if (!b.awoken) {
						if (deferAwake > 0) awakeQueue.Add(b);
						else Awaken(b);
					} else if (b.enabledValue) {
						SendEnable(b);
					}
				} else if (b.awoken) {
					SendDisable(b);
					StopCoroutines(b, null);
				}
			}
			foreach (Transform t in go.transform.children.ToArray())
				if (!t.destroyed && t.go.activeSelfValue) Walk(t.go, on);
		}

		internal static void EnabledChanged(Behaviour c)
		{
			var b = c as MonoBehaviour;
			if ((object)b == null || !b.awoken || b.destroyed || !b.go.activeInHierarchy) return;
			if (b.enabledValue) SendEnable(b);
			else SendDisable(b);
		}

		internal static void DestroyLater(Object obj, float t)
		{
			if (Object.IsNull(obj)) return;
			destroys.Add(new Pending { target = obj, at = Time.now + t, name = t > 0f ? "t" : null });
		}

		static void RunDestroys()
		{
			foreach (Pending p in destroys.ToArray()) {
				if (p.name != null && Time.now < p.at) continue;
				destroys.Remove(p);
				DestroyNow(p.target);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (Object.IsNull(obj)) return;
			var go = obj as GameObject;
			if ((object)go != null) {
				var tree = new List<GameObject>();
				Tree(go, tree);
				foreach (GameObject g in tree)
					foreach (Component c in g.components.ToArray()) {
						var b = c as MonoBehaviour;
						if ((object)b != null && !b.destroyed) SendDisable(b);
					}
				foreach (GameObject g in tree)
					foreach (Component c in g.components.ToArray()) {
						var b = c as MonoBehaviour;
						if ((object)b != null && b.awoken && !b.destroyed) CallMessage(b, "OnDestroy");
					}
				foreach (GameObject g in tree) {
					foreach (Component c in g.components) {
						c.destroyed = true;
						if (c is MonoBehaviour) StopCoroutines((MonoBehaviour)c, null);
					}
					g.destroyed = true;
				}
				go.transform.SetParentRaw(null);
				return;
			}
			var comp = obj as Component;
			if ((object)comp != null) {
				if (comp is Transform) {
					Debug.LogError("Can't destroy Transform component of '" + comp.name + "'.");
					return;
				}
				var b = comp as MonoBehaviour;
				if ((object)b != null && b.awoken) {
					SendDisable(b);
					CallMessage(b, "OnDestroy");
					StopCoroutines(b, null);
				}
				comp.destroyed = true;
				comp.go.components.Remove(comp);
				return;
			}
			obj.destroyed = true;
		}

		static void Tree(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform t in go.transform.children.ToArray())
				if (!t.go.destroyed) Tree(t.go, list);
		}

		static bool Kept(GameObject go)
		{
			if (go.keepOnLoad) return true;
			foreach (Transform t in go.transform.children)
				if (!t.go.destroyed && Kept(t.go)) return true;
			return false;
		}

		// --- scenes and prefabs ---

		internal static void QueueLoad(string name, AsyncOperation op)
		{
			loads.Add(new KeyValuePair<string, AsyncOperation>(name, op));
		}

		static void LoadLevel(string name, AsyncOperation op)
		{
			Action build;
			if (name == null || !scenes.TryGetValue(name, out build)) {
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && (object)go.transform.parentValue == null && !Kept(go)) DestroyNow(go);
			objects.RemoveAll(g => g.destroyed);
			behaviours.RemoveAll(b => b.destroyed);
			Application.levelName = name;
			int index = sceneOrder.IndexOf(name);
			deferAwake++;
			try {
				build();
			} catch (Exception e) {
				LogException(e);
			} finally {
				deferAwake--;
			}
			FlushAwake();
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (Live(b)) CallMessage(b, "OnLevelWasLoaded", index, true);
			op.done = true;
		}

		internal static GameObject LoadPrefab(string path)
		{
			GameObject go;
			if (prefabCache.TryGetValue(path, out go) && !go.destroyed) return go;
			Func<GameObject> build;
			if (!prefabs.TryGetValue(path, out build)) return null;
			buildingPrefab++;
			try {
				go = build();
			} finally {
				buildingPrefab--;
			}
			if ((object)go != null) prefabCache[path] = go;
			return go;
		}

		// --- messages ---

		static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		internal static MethodInfo FindMethod(Type type, string name, bool hasArg)
		{
			var key = (type, name, hasArg);
			MethodInfo found;
			lock (methods) {
				if (methods.TryGetValue(key, out found)) return found;
				for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType) {
					MethodInfo other = null;
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						if (m.Name != name || m.IsGenericMethodDefinition) continue;
						int n = m.GetParameters().Length;
						if (n == (hasArg ? 1 : 0)) { found = m; break; }
						if (n <= 1 && other == null) other = m;
					}
					if (found == null) found = other;
				}
				methods[key] = found;
			}
			return found;
		}

		internal static bool CallMessage(Object target, string name) { return CallMessage(target, name, null, false); }

		internal static bool CallMessage(Object target, string name, object arg, bool hasArg)
		{
			MethodInfo m = FindMethod(target.GetType(), name, hasArg);
			if (m == null) return false;
			object[] args = m.GetParameters().Length == 1 ? new object[] { arg } : null;
			object r;
			try {
				r = m.Invoke(target, args);
			} catch (Exception e) {
				LogException(e);
				return true;
			}
			var e2 = r as IEnumerator;
			if (e2 != null && target is MonoBehaviour) StartCoroutine((MonoBehaviour)target, e2, null);
			return true;
		}

		internal static Type FindType(string name)
		{
			Type found;
			lock (types) {
				if (types.TryGetValue(name, out found)) return found;
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
					found = a.GetType(name);
					if (found != null) break;
				}
				if (found == null)
					foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
						Type[] ts;
						try { ts = a.GetTypes(); } catch (ReflectionTypeLoadException e) { ts = e.Types; }
						foreach (Type t in ts)
							if (t != null && t.Name == name) { found = t; break; }
						if (found != null) break;
					}
				types[name] = found;
			}
			return found;
		}

		// --- exceptions ---

		internal static void LogException(Exception e)
		{
			while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
			var stack = new System.Text.StringBuilder();
			foreach (string line in (e.StackTrace ?? "").Split('\n'))
				if (!line.TrimStart().StartsWith("at System.Reflection.")) stack.Append(line.TrimEnd('\r')).Append('\n');
			Debug.Write(e.GetType().Name + ": " + e.Message, stack.ToString().TrimEnd('\n'), LogType.Exception);
		}

		// --- Invoke ---

		internal static void AddInvoke(MonoBehaviour b, string name, float time)
		{
			invokes.Add(new Pending { target = b, name = name, at = Time.now + time });
		}

		static void RunInvokes()
		{
			foreach (Pending p in invokes.ToArray()) {
				if (Time.now < p.at) continue;
				invokes.Remove(p);
				if (!Object.IsNull(p.target)) CallMessage(p.target, p.name);
			}
		}

		// --- coroutines ---

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			if (routine == null) return null;
			if (owner.destroyed || !owner.go.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { routine = routine, owner = owner, methodName = name };
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		static void Advance(Coroutine co)
		{
			co.waitFor = null;
			co.frame = Time.frameCount;
			object cur;
			try {
				if (!co.routine.MoveNext()) {
					Finish(co);
					return;
				}
				cur = co.routine.Current;
			} catch (Exception e) {
				co.done = true;
				LogException(e);
				return;
			}
			if (co.done) return;
			if (cur is WaitForSeconds) {
				co.waitFor = cur;
				co.resumeAt = Time.now + ((WaitForSeconds)cur).seconds;
			} else if (cur is Coroutine) {
				var child = (Coroutine)cur;
				if (!child.done) {
					child.parent = co;
					co.waitFor = child;
				}
			} else if (cur is WaitForEndOfFrame || cur is WWW || cur is AsyncOperation) {
				co.waitFor = cur;
			}
		}

		static void Finish(Coroutine co)
		{
			co.done = true;
			Coroutine p = co.parent;
			co.parent = null;
			if (p != null && !p.done && p.waitFor == co && !p.owner.destroyed && p.owner.go.activeInHierarchy) Advance(p);
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToArray()) {
				if (co.done) continue;
				if (co.owner.destroyed || !co.owner.go.activeInHierarchy) { co.done = true; continue; }
				object w = co.waitFor;
				bool ready;
				if (endOfFrame) ready = w is WaitForEndOfFrame;
				else if (co.frame >= Time.frameCount) ready = false;
				else if (w == null) ready = true;
				else if (w is WaitForSeconds) ready = Time.now >= co.resumeAt;
				else if (w is WWW) ready = ((WWW)w).isDone;
				else if (w is AsyncOperation) ready = ((AsyncOperation)w).isDone;
				else ready = false;
				if (ready) Advance(co);
			}
		}

		internal static void StopCoroutines(MonoBehaviour owner, string name)
		{
			foreach (Coroutine co in coroutines)
				if (co.owner == (object)owner && (name == null || co.methodName == name)) co.done = true;
		}
	}

	public sealed class Time
	{
		/// <summary>
		/// Internal only, whereas Unity exposes Time.frameCount publicly.
		/// </summary>
		internal static int frameCount;
		internal static float now, unscaled, scaledDelta = FrameLoop.StepSeconds, fixedAccum;
		internal static bool inFixed;
		/// <summary>
		/// Starts at one Step (1/30 s) instead of Unity's 0.02 s. At timeScale 1 the loop in Step
		/// runs exactly one FixedUpdate per frame, and at timeScale 0.5 it runs one every other
		/// frame, since two Steps of 1/60 s each are needed to reach the threshold.
		/// </summary>
		static float _fixedDeltaTime = FrameLoop.StepSeconds;
		static float _timeScale = 1f;

		public static float deltaTime { get { return inFixed ? _fixedDeltaTime : scaledDelta; } }
		public static float fixedDeltaTime { get { return _fixedDeltaTime; } set { _fixedDeltaTime = value; } }
		public static float realtimeSinceStartup { get { return unscaled; } }
		/// <summary>
		/// Always the scaled time of the current Step, even inside FixedUpdate, where Unity returns
		/// the fixed-step time instead.
		/// </summary>
		public static float time { get { return now; } }
		public static float timeScale { get { return _timeScale; } set { _timeScale = value; } }

		internal static void Clear()
		{
			frameCount = 0;
			now = unscaled = fixedAccum = 0f;
			scaledDelta = _fixedDeltaTime = FrameLoop.StepSeconds;
			_timeScale = 1f;
			inFixed = false;
		}
	}
}
