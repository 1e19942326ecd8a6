// The start: stands in for the engine's part of running the game: the first scene, the frame loop, and the player's typed lines (README.md).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Threading;
using UnityEngine;

public static class Program
{
	const int FramesAtEnd = 150;
	static readonly Stopwatch clock = Stopwatch.StartNew();
	static long frames;
	static string scene = "";

	public static int Main(string[] args)
	{
		using GameServer.Server server = GameHost.Start();
		Console.WriteLine("[start] server stand-in " + server.BaseUrl + ", data in " + Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH"));
		GameScenes.RegisterAll();
		Application.LoadLevelAsync(GameScenes.Boot);

		var lines = new BlockingCollection<string>();
		new Thread(() => {
			string l;
			while ((l = Console.ReadLine()) != null) lines.Add(l);
			lines.CompleteAdding();
		}) { IsBackground = true }.Start();

		while (true) {
			string line;
			if (lines.TryTake(out line)) {
				try { if (!Do(line.Trim())) break; } catch (Exception e) { UnityEngine.Debug.LogException(e); }	// logged as the engine logs a handler's
			} else if (lines.IsCompleted) {
				Run(FramesAtEnd);
				break;
			} else {
				Run(1);
			}
		}
		Application.Quit();
		return 0;
	}

	// One typed line: "wait N" (seconds of frames), "tap", "quit", or a handler name with an optional argument,
	// "@Name" first in it sending it to that one object; "drag FROM TO" (points "X,Y" or "@Name"), "type @Box text"
	// (an input box typed into and submitted), "look [@Name]" (the labels' texts), "scene Name", "gui Label" (an OnGUI
	// button pressed once) and "gui Shown=Text" (the OnGUI text field showing Shown given Text).
	// Two lines set up a returning player: "skip_tutorial" (the game's own debug call, which finishes the tutorial
	// on the server) and "title" (the scene change the game's "back to title" makes).
	static bool Do(string line)
	{
		if (line.Length == 0 || line.StartsWith("#")) return true;
		Console.WriteLine("> " + line);
		string[] p = line.Split(new[] { ' ' }, 2);
		if (p[0] == "quit") return false;
		if (p[0] == "wait") Run((int)(float.Parse(p[1], CultureInfo.InvariantCulture) * 30));
		else if (p[0] == "tap") Player.Tap();
		else if (p[0] == "drag") {
			string rest = p[1];
			Vector2? from = Point(ref rest), to = Point(ref rest);
			Console.WriteLine(from == null || to == null ? "[start] nothing to drag in " + p[1] : "[start] drag " + Player.Drag(from.Value, to.Value));
		}
		else if (p[0] == "skip_tutorial") DataManager.accessor.debugTutorialSkip(r => Console.WriteLine("[start] skip_tutorial: " + r), (int)TutorialManager.TutorialStep.Max);
		else if (p[0] == "title") SequenceManager.ChangeSequence("TitleTop");
		else if (p[0] == "look") { string rest = p.Length > 1 ? p[1] : null; foreach (string t in Player.Look(Name(ref rest))) Console.WriteLine("[start] " + t); }
		else if (p[0] == "scene") SequenceManager.ChangeSequence(p[1]);
		else if (p[0] == "gui") { int e = p[1].IndexOf('='); if (e < 0) GUI.Press(p[1]); else GUI.Type(p[1].Substring(0, e), p[1].Substring(e + 1)); }
		else if (p[0] == "type") { string text = p[1], box = Name(ref text); Console.WriteLine(Player.Type(box, text ?? "") ? "[start] typed into " + box : "[start] no input box " + box); }
		else {
			string arg = p.Length > 1 ? p[1] : null, only = Name(ref arg);
			List<string> to = Player.Send(p[0], arg, only);
			Console.WriteLine(to == null ? "[start] " + p[0] + " not sent: nothing named " + arg + " can be reached"
				: to.Count == 0 ? "[start] nothing in the scene handles " + p[0] : "[start] " + p[0] + " sent to " + string.Join(", ", to));
		}
		return true;
	}

	// The "@Name" (or "@\"Name with spaces\"") that rest starts with, taken off it; else null.
	static string Name(ref string rest)
	{
		if (rest == null || !rest.StartsWith("@")) return null;
		int e = rest.StartsWith("@\"") ? rest.IndexOf('"', 2) + 1 : rest.IndexOf(' ');
		if (e <= 0) e = rest.Length;
		string name = rest.Substring(1, e - 1).Trim('"');
		rest = rest.Substring(e).Trim();
		if (rest.Length == 0) rest = null;
		return name;
	}

	// A screen point that rest starts with, taken off it: "X,Y", or "@Name", where that object is seen (null if none is).
	static Vector2? Point(ref string rest)
	{
		string name = Name(ref rest);
		if (name != null) return Player.Seen(name);
		string[] a = rest.Split(new[] { ' ' }, 2), xy = a[0].Split(',');
		rest = a.Length > 1 ? a[1] : null;
		return new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
	}

	// Each new line the tutorial's guide (PanelTutorialDialog) or a drama (EventPlayer) shows, as "[guide] ..." or "[drama] ...".
	static readonly Type[] talkers = { typeof(PanelTutorialDialog), typeof(EventPlayer) };
	static readonly string[] said = { "", "" };
	static void Talk()
	{
		for (int i = 0; i < talkers.Length; i++)
			foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(talkers[i])) {
				string line = (string)talkers[i].GetField("_currentTxt", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
				if (string.IsNullOrEmpty(line) || line == said[i]) continue;
				said[i] = line;
				Console.WriteLine((i == 0 ? "[guide] " : "[drama] ") + line.Replace("\n", " ").Replace(Environment.NewLine, " "));
			}
	}

	// Frames at the engine's 30 per second of real time, so the server and the game's own clocks keep pace.
	static void Run(int n)
	{
		for (int i = 0; i < n; i++) {
			FrameLoop.Step();
			frames++;
			if (Application.loadedLevelName != scene) {
				scene = Application.loadedLevelName;
				Console.WriteLine("[start] scene " + scene);
			}
			Talk();
			long ahead = frames * 1000 / 30 - clock.ElapsedMilliseconds;
			if (ahead > 0) Thread.Sleep((int)ahead);
			else if (ahead < -1000) frames = clock.ElapsedMilliseconds * 30 / 1000;
		}
	}
}
