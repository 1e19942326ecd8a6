// Stand-in for the Unity engine API (not Unity itself): Application, Debug, logging and PlayerPrefs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public sealed class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		internal static string levelName = "";
		internal static LogCallback logCallback;

		/// <summary>
		/// This stub always gives true; Unity gives false in the editor outside play mode.
		/// </summary>
		public static bool isPlaying { get { return true; } }
		public static string loadedLevelName { get { return levelName; } }
		public static int targetFrameRate { get; set; }

		public static string persistentDataPath
		{
			get {
				string p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				// The folder comes from this environment variable or one under the system temp
				// path, and it is created on each read; Unity gives a per-app folder chosen by the
				// platform.
				if (string.IsNullOrEmpty(p)) p = Path.Combine(Path.GetTempPath(), "unity-persistent-data");
				Directory.CreateDirectory(p);
				return p;
			}
		}

		public static AsyncOperation LoadLevelAsync(string levelName)
		{
			var op = new AsyncOperation();
			FrameLoop.QueueLoad(levelName, op);
			return op;
		}

		/// <summary>
		/// This stub only logs the address; Unity opens it in the device's browser.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

		public static void Quit()
		{
			// This stub only sends OnApplicationQuit to awoken behaviours on active objects; Unity
			// closes the player.
			foreach (GameObject go in FrameLoop.Objects().ToArray())
				if (!go.destroyed && go.activeInHierarchy)
					foreach (Component c in go.components.ToArray())
						if (c is MonoBehaviour && ((MonoBehaviour)c).awoken && !c.destroyed) FrameLoop.CallMessage(c, "OnApplicationQuit");
		}

		public static void RegisterLogCallback(LogCallback handler) { logCallback = handler; }

		internal static void Clear()
		{
			logCallback = null;
			levelName = "";
		}
	}

	public sealed class Debug
	{
		[ThreadStatic] static bool inCallback;

		public static bool isDebugBuild { get { return true; } }
		/// <summary>
		/// This stub does nothing; Unity pauses the editor.
		/// </summary>
		public static void Break() { }
		public static void Log(object message) { Write(message == null ? "Null" : message.ToString(), "", LogType.Log); }
		public static void LogWarning(object message) { Write(message == null ? "Null" : message.ToString(), "", LogType.Warning); }
		public static void LogError(object message) { Write(message == null ? "Null" : message.ToString(), "", LogType.Error); }
		public static void LogException(Exception exception) { FrameLoop.LogException(exception); }

		internal static void Write(string condition, string stackTrace, LogType type)
		{
			Console.WriteLine(string.IsNullOrEmpty(stackTrace) ? condition : condition + "\n" + stackTrace);
			Application.LogCallback cb = Application.logCallback;
			if (cb == null || inCallback || (FrameLoop.mainThread != 0 && FrameLoop.mainThread != System.Threading.Thread.CurrentThread.ManagedThreadId)) return;
			inCallback = true;
			try {
				cb(condition, stackTrace, type);
			} catch (Exception e) {
				Console.WriteLine(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
			} finally {
				inCallback = false;
			}
		}
	}

	public sealed class StackTraceUtility
	{
		public static string ExtractStackTrace() { return Environment.StackTrace; }
	}

	public sealed class PlayerPrefs
	{
		static Dictionary<string, object> values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		static Dictionary<string, object> Values
		{
			get {
				if (values != null) return values;
				values = new Dictionary<string, object>();
				if (File.Exists(FilePath))
					foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8)) {
						string[] p = line.Split('\t');
						if (p.Length != 3) continue;
						string k = Uri.UnescapeDataString(p[1]), v = Uri.UnescapeDataString(p[2]);
						if (p[0] == "i") values[k] = int.Parse(v);
						else if (p[0] == "f") values[k] = float.Parse(v, System.Globalization.CultureInfo.InvariantCulture);
						else values[k] = v;
					}
				return values;
			}
		}

		static void Write()
		{
			var sb = new StringBuilder();
			foreach (var kv in Values) {
				string t = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
				string v = kv.Value is float ? ((float)kv.Value).ToString("R", System.Globalization.CultureInfo.InvariantCulture) : kv.Value.ToString();
				sb.Append(t).Append('\t').Append(Uri.EscapeDataString(kv.Key)).Append('\t').Append(Uri.EscapeDataString(v)).Append('\n');
			}
			File.WriteAllText(FilePath, sb.ToString(), Encoding.UTF8);
		}

		/// <summary>
		/// This stub rewrites the whole file on every set; Unity keeps changes in memory until Save
		/// or quit.
		/// </summary>
		static void Set(string key, object value) { Values[key] = value; Write(); }

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { if (Values.Remove(key)) Write(); }
		public static void Save() { Write(); }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { object v; return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
		public static float GetFloat(string key) { object v; return Values.TryGetValue(key, out v) && v is float ? (float)v : 0f; }
		public static string GetString(string key) { object v; return Values.TryGetValue(key, out v) && v is string ? (string)v : ""; }

		internal static void Clear() { values = null; }
	}
}
