// Test helper: runs the game as the start does (server stand-in in-process, scenes and prefabs of start/,
// the engine's frame loop) and plays the player's part through the handlers that buttons send.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;
using Step = TutorialManager.TutorialStep;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Game
{
	static GameServer.Server server;

	public static GameServer.Server Server { get { Boot(); return server; } }

	public static string Scene { get { return Application.loadedLevelName; } }

	// Boot once per test run: AppInit, the logo, and the title up to the world list.
	public static void Boot([CallerFilePath] string here = "")
	{
		if (server != null) return;
		FrameLoop.ResourcesPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "../../Resources"));
		server = GameHost.Start();
		// the tests' player gets a roomy card box (the start's new player has a small one, for a run to fill)
		((System.Text.Json.Nodes.JsonObject)Get(Get(server, "_s"), "Game"))["player"]["cardMax"] = 40;
		GameScenes.RegisterAll();
		Application.LoadLevelAsync(GameScenes.Boot);
		Until(() => Scene == "TitleTop" && Mode(Find<SeqTitle>()) == "OBRATOR_World_Select_Wait");
	}

	// Runs frames until done() holds; fails the test after the given seconds of real time (some of the
	// game's waits, such as AppInit's, count the clock's time, not frames).
	public static void Until(Func<bool> done, int seconds = 60)
	{
		var clock = System.Diagnostics.Stopwatch.StartNew();
		while (!FrameLoop.RunUntil(() => { Track(); return done(); }, 30)) {
			Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out in scene " + Scene);
			System.Threading.Thread.Sleep(10);
		}
	}

	public static void Frames(int n) { FrameLoop.RunUntil(() => { Track(); return false; }, n); }

	// The scenes loaded so far, in order.
	public static readonly List<string> Scenes = new List<string>();

	static void Track()
	{
		if (Scene != "" && (Scenes.Count == 0 || Scenes[Scenes.Count - 1] != Scene)) Scenes.Add(Scene);
	}

	// A handler name that a button would send, to every active object that has it.
	public static List<string> Send(string handler, string arg = null)
	{
		List<string> to = Player.Send(handler, arg);
		Assert.NotEmpty(to);
		return to;
	}

	// Waits for the scene's change to end (the transition idle again).
	public static void Settle(string scene)
	{
		Until(() => Scene == scene && SequenceManager.GetTransitionState() == LoadingTransition.TransitionState.Max);
	}

	// The title's world chosen and waiting for the player's touch.
	public static void ToTitle()
	{
		Boot();
		if (Scene != "TitleTop") { SequenceManager.ChangeSequence("TitleTop"); Settle("TitleTop"); }
		Until(() => Mode(Find<SeqTitle>()) == "OBRATOR_World_Select_Wait" || Mode(Find<SeqTitle>()) == "WaitEntry");
		if (Mode(Find<SeqTitle>()) != "WaitEntry") { Send("onWorldSelect"); Until(() => Mode(Find<SeqTitle>()) == "WaitEntry"); }
	}

	// A returning player on the map: log-in from the title; a player still in the tutorial has it finished
	// by the game's own debug call, and logs in again.
	public static void ToMap()
	{
		Boot();
		if (Scene == "Map" && DataManager.user.player.tutorial > (int)Step.DirectToPresent) return;
		for (int i = 0; i < 2; i++) {
			ToTitle();
			Send("OnTouchScreen");
			Until(() => Scene != "TitleTop" && SequenceManager.GetTransitionState() == LoadingTransition.TransitionState.Max);
			if (DataManager.user.player.tutorial > (int)Step.DirectToPresent) break;
			Until(() => Get(Find<SeqIntro>(), "_state").ToString() == "NameEntry");
			bool skipped = false;
			DataManager.accessor.debugTutorialSkip(r => skipped = true, (int)Step.Max);
			Until(() => skipped);
		}
		Settle("Map");
	}

	// Calls one of DataAccessor's requests and waits for its answer.
	public static DP_RESULT Call(Action<Action<DP_RESULT>> api)
	{
		DP_RESULT? r = null;
		api(x => r = x);
		Until(() => r != null);
		return r.Value;
	}

	// The common dialog that is up with the given words in its message, or null.
	public static PanelCommonDialog OpenDialog(string words)
	{
		foreach (PanelCommonDialog d in UnityEngine.Object.FindObjectsOfType(typeof(PanelCommonDialog)))
			if (d.gameObject.activeInHierarchy && d._messageText.Contains(words)) return d;
		return null;
	}

	// What the game writes to its log while act runs.
	public static string Logged(Action act)
	{
		var log = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(log);
		try { act(); } finally { Console.SetOut(console); }
		return log.ToString();
	}

	public static T Find<T>() where T : UnityEngine.Object
	{
		UnityEngine.Object[] all = UnityEngine.Object.FindObjectsOfType(typeof(T));
		return all.Length == 0 ? null : (T)all[0];
	}

	// A private field or property of the game's objects, by name.
	public static object Get(object o, string name)
	{
		for (Type t = o.GetType(); t != null; t = t.BaseType) {
			FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			if (f != null) return f.GetValue(o);
			PropertyInfo p = t.GetProperty(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			if (p != null) return p.GetValue(o);
		}
		throw new MissingMemberException(o.GetType().Name, name);
	}

	public static string Mode(object seq) { return seq == null ? null : Get(seq, "_mode").ToString(); }
}
