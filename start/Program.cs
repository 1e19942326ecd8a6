// The start: stands in for the engine's part of running the game: the first scene, the frame loop, and the player's typed lines (README.md).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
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
				if (!Do(line.Trim())) break;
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
	// "@Name" first in it sending it to that one object.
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
		else if (p[0] == "skip_tutorial") DataManager.accessor.debugTutorialSkip(r => Console.WriteLine("[start] skip_tutorial: " + r), 21);
		else if (p[0] == "title") SequenceManager.ChangeSequence("TitleTop");
		else {
			string arg = p.Length > 1 ? p[1] : null, only = Name(ref arg);
			List<string> to = Player.Send(p[0], arg, only);
			Console.WriteLine(to.Count == 0 ? "[start] nothing in the scene handles " + p[0] : "[start] " + p[0] + " sent to " + string.Join(", ", to));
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
			long ahead = frames * 1000 / 30 - clock.ElapsedMilliseconds;
			if (ahead > 0) Thread.Sleep((int)ahead);
			else if (ahead < -1000) frames = clock.ElapsedMilliseconds * 30 / 1000;
		}
	}
}
