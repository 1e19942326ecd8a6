using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;
using Step = TutorialManager.TutorialStep;

public class TitleTutorialTests
{
	// ---- helpers ----

	// A new game from the title, up to the tutorial's name field.
	static SeqIntro NewGameToNameEntry()
	{
		Game.ToTitle();
		Game.Send("OnClickNewGame");
		Game.Until(() => Game.Scene == "Intro" && Game.Find<SeqIntro>() != null && State(Game.Find<SeqIntro>()) == "NameEntry");
		SeqIntro intro = Game.Find<SeqIntro>();
		Ok();	// the note about names
		Game.Until(() => ((GameObject)Game.Get(intro, "_nullTxtInput")).activeSelf);
		return intro;
	}

	static string State(SeqIntro intro) { return Game.Get(intro, "_state").ToString(); }

	// The common dialog once it is up with its OK button.
	static PanelCommonDialog Dialog()
	{
		Func<PanelCommonDialog> d = () => Game.Find<PanelCommonDialog>();
		Game.Until(() => d() != null && d().gameObject.activeInHierarchy && d()._withOK && d()._messageText != "");
		return d();
	}

	static string Ok()
	{
		string text = Dialog()._messageText;
		Game.Send("OnClickOK");
		Game.Frames(2);
		return text;
	}

	// The server's player finishes the tutorial (the game's debug call), so that ToMap can log in again.
	static void FinishTutorial()
	{
		bool done = false;
		DataManager.accessor.debugTutorialSkip(r => done = true, (int)Step.Max);
		Game.Until(() => done);
	}

	// After the name, the game goes on by itself to the tutorial quest: wait for it, so that nothing is under way.
	static void ToTutorialQuest()
	{
		Game.Until(() => Game.Scene == "Battle" || Game.Scene == "Event");
		Game.Settle(Game.Scene);
	}

	static void Set(object o, string field, object value)
	{
		o.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(o, value);
	}

	// Waits for the server's answer to a tutorial call.
	static void Wait(Action<Action<DP_RESULT>> call)
	{
		bool done = false;
		call(r => done = true);
		Game.Until(() => done);
	}

	// ---- jobs ----

	[Fact]
	public void Job02_TitleGetsNoticeSignsInChecksUpdateListsWorldsAndChoosesOne()
	{
		Game.Boot();
		SequenceManager.ChangeSequence("TitleTop");
		Game.Settle("TitleTop");
		SeqTitle title = Game.Find<SeqTitle>();
		Game.Until(() => Game.Mode(title) == "OBRATOR_World_Select_Wait");
		Assert.True((bool)Game.Get(title, "_checkUpdateDone"));
		Assert.Equal(2, DataManager.worldArea._worldInfo.Length);
		worldInfo w = DataManager.worldArea._worldInfo[1];
		Assert.Equal(Game.Server.BaseUrl + "/2", w.server_addr);
		Assert.Equal(((worldInfo)Game.Get(title, "_curInfo")).name, ((GameObject)Game.Get(title, "_curSelectedItem")).GetComponent<selectedWorldItem>()._nameLabel.text);

		Game.Send("onChangeWorld");
		List<GameObject> items = (List<GameObject>)Game.Get(title, "_curWorldList");
		Assert.Equal(2, items.Count);
		Game.Send("onChangedWorld", items[1].name);
		Assert.Same(w, Game.Get(title, "_curInfo"));

		DataManager.accessor.provider.ServerHost = "http://127.0.0.1:1";
		File.WriteAllText(FileLoader.GetDocumentsPath() + "/old.data", "x");
		Game.Send("onWorldSelect");
		Game.Until(() => Game.Mode(title) == "WaitEntry");
		Assert.Equal(w.server_addr, DataManager.accessor.provider.ServerHost);
		Assert.Equal("2", PlayerPrefs.GetString("Prev_AreaID"));
		Assert.False(File.Exists(FileLoader.GetDocumentsPath() + "/old.data"));

		// the next title offers the world chosen last
		SequenceManager.ChangeSequence("TitleTop");
		Game.Settle("TitleTop");
		Game.Until(() => Game.Mode(Game.Find<SeqTitle>()) == "OBRATOR_World_Select_Wait");
		Assert.Equal("2", ((worldInfo)Game.Get(Game.Find<SeqTitle>(), "_curInfo")).area_code);
	}

	[Fact]
	public void Job04_NewGameIssuesANewUuidClearsLocalDataAndStartsTheTutorial()
	{
		Game.ToTitle();
		string uuid = PlayerPrefs.GetString("UUID");
		File.WriteAllText(FileLoader.GetDocumentsPath() + "/old.dat", "x");
		try {
			NewGameToNameEntry();
			Assert.NotEqual(uuid, PlayerPrefs.GetString("UUID"));
			Assert.False(File.Exists(FileLoader.GetDocumentsPath() + "/old.dat"));
			Assert.Equal((int)Step.UserNameEntry, DataManager.user.player.tutorial);
			Assert.Equal(Step.IntroDrama, TutorialManager.GetCurrentTutorialStep());
			Assert.NotNull(DataManager.chara.charainfo);
		} finally { FinishTutorial(); }
	}

	[Fact]
	public void Job05_TakeoverRefusesAWrongPasswordThenContinuesWithTheAccount()
	{
		Game.ToMap();
		Wait(cb => DataManager.accessor.getTransAccount(cb));	// the account's password, as job 30 sets it
		Wait(cb => DataManager.accessor.setTransPassword(cb, "pass1234"));
		Game.ToTitle();
		PlayerPrefs.SetInt("PushRaid", 1);
		Game.Send("OnClickTransfer");
		try {
			Game.Until(() => Game.Find<PanelTransAccount>() != null);
			PanelTransAccount panel = Game.Find<PanelTransAccount>();
			Game.Send("SetID", DataManager.user.account.account);
			Game.Send("SetPassword", "pass12");
			Assert.True(panel._btnGameStart.isEnabled);
			Game.Send("StartGame");
			Assert.Contains("ID或密码错误", Ok());
			Assert.False(panel._btnGameStart.isEnabled);
			Assert.True(panel._btnCancel.isEnabled);

			Game.Send("SetPassword", "pass1234");
			Game.Send("StartGame");
			Assert.Contains("已继承", Ok());
			Game.Settle("Map");
			Assert.Equal(DataManager.user.player.CheckOptionFlag(OPTION_FLAGS.NOTIFY_RAID_RESCUE) ? 1 : 0, PlayerPrefs.GetInt("PushRaid"));
		} finally {
			if (Game.Find<PanelTransAccount>() != null) { SequenceManager.ChangeSequence("TitleTop"); Game.Settle("TitleTop"); }
		}
	}

	[Fact]
	public void Job06_DeepLinkPaysItsRewardOnceAtLogIn()
	{
		Game.ToMap();
		string link = "com.dorbetor.chronicle.atom://?code=" + Guid.NewGuid().ToString("N");
		Environment.SetEnvironmentVariable("UNITY_ANDROID_INTENT_URI", link);	// the intent that launched the game, read once
		for (int i = 0; i < 2; i++) {
			if (i == 1) PlayerPrefs.SetString("AtomScheme", link);	// the same link again
			Game.ToTitle();
			SeqTitle title = Game.Find<SeqTitle>();
			Game.Send("OnTouchScreen");
			Game.Until(() => Game.Mode(title) == "CheckRewardWait");
			int presents = DataManager.user.player.presentCnt;
			Assert.Equal(i == 0 ? "获得了活动奖励。\n请在礼物箱中确认" : "奖励情报未能正确取得。\n请再试一次", Ok());
			Assert.Equal(presents + (i == 0 ? 1 : 0), DataManager.user.player.presentCnt);
			Assert.False(PlayerPrefs.HasKey("AtomScheme"));
			Game.Settle("Map");
		}
	}

	[Fact]
	public void Job07_NameEntrySendsTheTypedNameToTheServer()
	{
		try {
			SeqIntro intro = NewGameToNameEntry();
			Game.Send("OnSubmitName", "艾伦");
			Game.Send("DecideInput");
			Assert.Contains("「艾伦」", Ok());
			Game.Until(() => State(intro) != "Proceed");
			Assert.Equal("艾伦", DataManager.user.player.name);
			Assert.Equal("艾伦", DataManager.user.player.heroName);
			Assert.Equal((int)Step.IntroEnd, DataManager.user.player.tutorial);
			ToTutorialQuest();
		} finally { FinishTutorial(); }
	}

	[Fact]
	public void Job08_TutorialStepsEnterTheTutorialQuestAndStartTheMapsGuide()
	{
		Game.ToMap();
		try {
			// the prologue's end (as SeqIntro does it) leads to the tutorial quest, entered on the server: its drama first
			Wait(cb => DataManager.accessor.debugTutorialSkip(cb, (int)Step.IntroEnd));
			Wait(cb => DataManager.accessor.proceedTutorial(cb, (int)Step.IntroEnd));
			TutorialManager.StartTutorial(Step.IntroEnd, false);
			TutorialManager.NextTutorialSequence(true);
			Game.Settle("Event");
			Assert.Equal(Step.TutorialQuest_1, TutorialManager.GetCurrentTutorialStep());
			Assert.NotEmpty(DataManager.battle.eneset);
			Assert.False(DataManager.battle.hasEndingDrama);	// the tutorial goes on from the battle

			// a step on the map starts the map's guide at its part and chapter
			Wait(cb => DataManager.accessor.debugTutorialSkip(cb, (int)Step.TownEvent_IntroToMainQuest));
			Game.ToTitle();
			Game.Send("OnTouchScreen");
			Game.Settle("Map");
			SeqMapTutorial guide = Game.Find<SeqMapTutorial>();
			Game.Until(() => guide.GetTutorialState() == SeqMapTutorial.TutorialSeqState.partC);
			Assert.Equal(Step.TownEvent_IntroToMainQuest, TutorialManager.GetCurrentTutorialStep());
			Assert.Equal(2, TutorialManager.GetCurrentChapterNo());

			// the guide's dialog goes on past a row that fades its characters out
			PanelTutorialDialog dialog = Game.Find<PanelTutorialDialog>();
			dialog.LoadDramaData(new daDrama { dramaID = 900, chapter = 0, charaList = new[] { "勇者,7015,0" }, opening = new[] { "勇者,7015,你好,L,0", "MulCharaOut,0,L,C,0", "勇者,7015,再见,L,0" } });
			Game.Until(() => dialog.IsTextureReady());
			dialog.StartEvent();
			Game.Frames(30);
			Player.Tap();
			Game.Until(() => dialog._dialogTxt.text.StartsWith("再见"));
		} finally { FinishTutorial(); }
	}

	[Fact]
	public void Job09_MapReLogsInOnANewDayShowsTheNewsAndRefreshes()
	{
		Game.ToMap();
		ServerProvider p = DataManager.accessor.provider;
		string sid = DataManager.session.sid;
		// a new day on the server too (its last bonus long ago), and every friend may borrow the leader again
		object s = Game.Get(Game.Server, "_s");
		int points;
		lock (s) { s.GetType().GetField("bonusDay").SetValue(s, -1); ((IDictionary)Game.Get(s, "lent")).Clear(); points = ((int[])Game.Get(s, "item"))[11]; }
		for (int day = 0; day < 2; day++) {	// the first log-in of the day has its bonuses, the second none
			Set(p, "_lastLoginTime", DataManager.getServerTime() - 86400);
			Assert.True(p.isNeedReLogin());
			SequenceManager.ChangeSequence("Map");
			Game.Settle("Map");
			Game.Until(() => Game.Find<PanelWebDialog>() != null);	// the log-in's news
			Assert.NotEqual(sid, DataManager.session.sid);
			Assert.False(p.isNeedReLogin());
			Assert.Null(DataManager.session.news);
			Game.Send("OnClickClose");
			Game.Until(() => Game.Find<PanelWebDialog>() == null);
			if (day == 0) {
				Game.Until(() => Game.OpenDialog("到手！") != null);	// the log-in bonus, the next day's below
				PanelCommonDialog bonus = Game.OpenDialog("到手！");
				Assert.Contains("金币×1000", bonus._messageText);
				Assert.StartsWith("再连续登录1天［友情点数×50］", bonus._banner._text);
				bonus.SendMessage("OnClickOK");
				Game.Until(() => Game.OpenDialog("借用了你的队长") != null);	// the helper bonus: its friend points credited
				string help = Game.OpenDialog("借用了你的队长")._messageText;
				Assert.Equal(points + int.Parse(help.Substring(help.IndexOf('×') + 1).TrimEnd('。')), DataManager.user.player.item[11]);
				Game.OpenDialog("借用了你的队长").SendMessage("OnClickOK");
			}
			Game.Frames(30);
			Assert.Null(Game.OpenDialog(""));	// nothing more after the news
			sid = DataManager.session.sid;
		}

		SeqMap map = Game.Find<SeqMap>();
		Set(map, "_nextTmpUpdateTime", 0);
		Game.Until(() => (int)Game.Get(map, "_nextTmpUpdateTime") != 0);
		Assert.True((int)Game.Get(map, "_nextTmpUpdateTime") > DataManager.getServerTime());

		// on resume, a refresh less than 30% of the interval away is made due at once; one further off waits
		int interval = DataManager.gameinfo.TmpDataRefreshInterval, now = DataManager.getServerTime();
		Set(map, "_nextTmpUpdateTime", now + interval / 2);
		map.SendMessage("OnApplicationPause", false);
		Assert.Equal(now + interval / 2, (int)Game.Get(map, "_nextTmpUpdateTime"));
		Set(map, "_nextTmpUpdateTime", now + interval / 5);
		map.SendMessage("OnApplicationPause", false);
		Assert.Equal(0, (int)Game.Get(map, "_nextTmpUpdateTime"));
	}

	// ---- rules ----

	[Fact]
	public void TutorialStepsHaveTheirScenesPartsAndAdvanceByTheServer()
	{
		Step[] steps = Enumerable.Range(-1, 23).Select(i => (Step)i).ToArray();	// None to Max
		string[] scenes = { "Intro", "Intro", "Intro", "Intro", "Event", "Event", "Map", "Map", "Map", "Map", "Map", "Map", "Map",
			"Lottery", "Map", "Map", "Map", "Map", "Map", "Map", "Map", "Map", "Map" };
		Assert.Equal(scenes, steps.Select(TutorialManager.GetTutorialSeqName));
		Assert.Equal("AAABBCCCCCCCCDDDDDDDD", string.Concat(steps.Skip(1).Take(21).Select(TutorialManager.GetPartName)));

		Game.ToMap();
		Game.ToTitle();
		PlayerInfo player = DataManager.user.player;
		int kept = player.tutorial;
		var inTutorial = new[] { -1, 0, 20, 21 }.Select(t => { player.tutorial = t; return TutorialManager.IsTutorial(); }).ToArray();
		player.tutorial = kept;
		Assert.Equal(new[] { false, true, true, false }, inTutorial);
		try {
			// the step sent is the one done; the server's answer gives the next, and its drama chapter
			Wait(cb => DataManager.accessor.debugTutorialSkip(cb, (int)Step.TownEvent_DirectToBar));
			TutorialManager.UpdateTutorialStep();
			int cards = DataManager.user.player.card.Length;
			Assert.Equal("Lottery", TutorialManager.NextTutorialSequence(false));
			Game.Until(() => TutorialManager.GetCurrentTutorialStep() == Step.FortuneTellerComment);
			Assert.Equal((int)Step.FortuneTellerComment, DataManager.user.player.tutorial);
			Assert.Equal(8, TutorialManager.GetCurrentChapterNo());
			Assert.Equal(cards + 1, DataManager.user.player.card.Length);	// the fortune teller's draw

			// choosing the route quest is no stop of its own: it goes on to the route battle
			Wait(cb => DataManager.accessor.debugTutorialSkip(cb, (int)Step.SelectRouteQuest));
			TutorialManager.StartTutorial(Step.SelectRouteQuest, false);
			Game.Until(() => TutorialManager.GetCurrentTutorialStep() == Step.RouteBattle_1);
			Assert.Equal(1, TutorialManager.GetCurrentChapterNo());
			Assert.Equal(-1, TutorialManager._tutorialQuestID);
			DataManager.quest.updateMap();
			Assert.True(DataManager.quest.findDigest(DataManager.quest.findCurrent(210011).id).isRouteQuest);	// the route the guide points at
		} finally { FinishTutorial(); }
	}

	[Fact]
	public void NameEntryTakesOneToSixCharactersWithoutReservedMarks()
	{
		try {
			SeqIntro intro = NewGameToNameEntry();
			UIInput input = intro._inputName;
			string first = input.text;
			Game.Send("SelectRandom");
			string second = input.text;
			Game.Send("SelectRandom");
			Assert.NotEqual(first, second);
			Assert.Equal(second, input.text);	// one press a frame
			Game.Frames(1);
			Game.Send("SelectRandom");
			string third = input.text;
			Assert.NotEqual(second, third);
			Game.Send("OnSubmitName", "");
			Assert.Equal(third, input.text);

			foreach (string bad in new[] { "一二三四五六七", "a&b", "x?", "@", " 　 ", "a b c d" }) {
				Game.Send("OnSubmitName", bad);
				Game.Send("DecideInput");
				Assert.False(intro._decideName.isEnabled);
				Assert.Contains("无法使用", Ok());
				Assert.Equal(third, input.text);
				Assert.True(intro._decideName.isEnabled && intro._selectRandomName.isEnabled);
			}
			Game.Send("OnSubmitName", "一二三四五六");
			Game.Send("DecideInput");
			Assert.True(Dialog()._withCancel);
			Game.Send("OnClickCancel");
			Game.Frames(2);
			Assert.Equal("NameEntry", State(intro));
			Assert.True(intro._decideName.isEnabled);

			Game.Send("OnSubmitName", "幸");
			Game.Send("DecideInput");
			Ok();
			Game.Until(() => State(intro) != "Proceed");
			Assert.Equal("幸", DataManager.user.player.name);
			ToTutorialQuest();
		} finally { FinishTutorial(); }
	}

	[Fact]
	public void ReLoginIsNeededOnceTheServersDayHasTurnedAtMidnightJst()
	{
		Game.ToMap();
		ServerProvider p = DataManager.accessor.provider;
		int diff = DataManager.getServerTimeDiff();
		int midnight = (DataManager.getServerTime() + 9 * 3600) / 86400 * 86400 - 9 * 3600;	// 00:00 JST
		try {
			DataManager.setServerTime(midnight + 60);
			var need = new[] { midnight - 60, midnight + 10, midnight - 86400 * 3, midnight + 3600 }
				.Select(t => { Set(p, "_lastLoginTime", t); return p.isNeedReLogin(); }).ToArray();
			Assert.Equal(new[] { true, false, true, false }, need);

			// with the server's day turning offset_sec later (here 04:00 JST), both times are read on its days
			DataManager.session.offset_sec = 4 * 3600;
			DataManager.setServerTime(midnight + 5 * 3600);
			need = new[] { midnight + 3 * 3600, midnight + 4 * 3600 + 60, midnight - 3600 }
				.Select(t => { Set(p, "_lastLoginTime", t); return p.isNeedReLogin(); }).ToArray();
			Assert.Equal(new[] { true, false, true }, need);
			DataManager.setServerTime(midnight + 3 * 3600);
			Set(p, "_lastLoginTime", midnight - 3600);
			Assert.False(p.isNeedReLogin());
		} finally { DataManager.setServerTime(DataManager.getUnixTime() - diff); DataManager.session.offset_sec = 0; }

		// the time of a log-in is the server's, whatever the clock said before it
		DataManager.setServerTime(DataManager.getUnixTime() - 2 * 86400);
		bool done = false;
		DataManager.accessor.startLogin(r => done = true, true);
		Game.Until(() => done);
		Assert.False(p.isNeedReLogin());
	}

	// A server of canned answers for the error paths: each request takes the next answer, a JSON text (sent as the
	// game's server sends it, AES-encrypted) or "HTTP <status>"; {"res":0} when none is left.
	sealed class Canned : IDisposable
	{
		readonly HttpListener http = new HttpListener();
		readonly Queue<string> answers;
		public readonly string Url;
		public readonly List<string> Cookies = new List<string>();

		public Canned(params string[] answers)
		{
			this.answers = new Queue<string>(answers);
			var t = new TcpListener(IPAddress.Loopback, 0);
			t.Start();
			Url = "http://127.0.0.1:" + ((IPEndPoint)t.LocalEndpoint).Port;
			t.Stop();
			http.Prefixes.Add(Url + "/");
			http.Start();
			new Thread(() => {
				while (true) {
					HttpListenerContext c;
					try { c = http.GetContext(); } catch (Exception) { return; }
					string a;
					lock (this.answers) { Cookies.Add(c.Request.Headers["Cookie"]); a = this.answers.Count > 0 ? this.answers.Dequeue() : "{\"res\":0}"; }
					if (a.StartsWith("HTTP ")) c.Response.StatusCode = int.Parse(a.Substring(5));
					else { byte[] b = Encoding.UTF8.GetBytes(rijndael.AES_encrypt(a)); c.Response.OutputStream.Write(b, 0, b.Length); }
					c.Response.Close();
				}
			}) { IsBackground = true }.Start();
		}

		public void Dispose() { http.Close(); }
	}

	static Canned last;
	static Action<Canned> EachFrame;

	// WebClient.WaitAPIResponse as ServerProvider.callAPI runs it, against canned answers; each error window gets its
	// first button ("重试", or "放弃" when `giveUp` and the window offers it). Returns the windows' texts.
	static List<string> Call(ErrorRetry mode, out int res, out string thrown, bool giveUp, params string[] answers)
	{
		var windows = new List<string>();
		res = int.MinValue;
		thrown = null;
		using (var srv = last = new Canned(answers))
		using (WebClient wc = WebClient.Post(srv.Url, "/x", null, mode, true)) {
			IEnumerator e = wc.WaitAPIResponse(true, true);
			for (int f = 0; ; f++) {
				Assert.True(f < 3000, "no end");
				SystemWindow w = Game.Find<SystemWindow>();
				if (w != null && !(bool)Game.Get(w, "_decided")) {
					bool choice = w._btnCancel.gameObject.activeSelf;
					windows.Add(w._message.text + (choice ? " [重试|放弃]" : " [重试]"));
					w.SendMessage(giveUp && choice ? "Cancel" : "Execute");
				}
				try { if (!e.MoveNext()) break; } catch (Exception x) { thrown = x.Message; break; }
				Game.Frames(1);
				Thread.Sleep(1);
				if (EachFrame != null) EachFrame(srv);
			}
			if (thrown == null) res = (int)((Dictionary<string, object>)wc.jsonData)["res"];
		}
		Game.Until(() => !SystemWindow.isWindowExist);
		return windows;
	}

	[Fact]
	public void WebClientRetriesTransportAndResponseErrorsAsItsRetryModeSays()
	{
		Game.ToTitle();
		int res;
		string thrown;
		// never: no window, the error goes back to the caller
		Assert.Empty(Call(ErrorRetry.Never, out res, out thrown, false, "{\"res\":-5}"));
		Assert.Equal(-5, res);
		// normal (3): two forced retries, then a choice; giving up returns the error
		List<string> w = Call(ErrorRetry.Normal, out res, out thrown, true, "{\"res\":-5}", "{\"res\":-5}", "{\"res\":-5}");
		Assert.Equal(3, w.Count);
		Assert.EndsWith("(Err:-5) [重试]", w[0]);
		Assert.EndsWith("(Err:-5) [重试|放弃]", w[2]);
		Assert.Equal(-5, res);
		// a retry that gets an answer ends well; each kind of bad answer is reported by its code
		w = Call(ErrorRetry.Infinite, out res, out thrown, false, "HTTP 500", "not json", "{\"ok\":1}", "{\"res\":0,\"v\":1}");
		Assert.Equal(new[] { "(Err:-2)", "(Err:-7)", "(Err:-6)" }, w.Select(t => t.Substring(t.IndexOf("(Err:"), 8)));
		Assert.Equal(0, res);
		Assert.Null(thrown);
		// positive codes are the caller's to handle: no window
		Assert.Empty(Call(ErrorRetry.Normal, out res, out thrown, false, "{\"res\":106}"));
		Assert.Equal(106, res);
	}

	[Fact]
	public void WebClientSendsFatalAndServerErrorsBackToTheTitle()
	{
		Game.ToTitle();
		string sid = DataManager.session.sid;
		int res;
		string thrown;
		try {
			// maintenance: the server's text becomes the title's message
			Assert.Empty(Call(ErrorRetry.Infinite, out res, out thrown, false, "{\"res\":5,\"text\":\"维护中\"}"));
			Assert.Equal("ReturnToTitle", thrown);
			Assert.Equal("维护中", AppInit.serverErrorMsg);
			AppInit.serverErrorMsg = "";
			// a session taken over elsewhere
			Call(ErrorRetry.Infinite, out res, out thrown, false, "{\"res\":1}");
			Assert.Equal("ReturnToTitle", thrown);
			Assert.Equal("该账号在其他机器登陆", AppInit.serverErrorMsg);
			AppInit.serverErrorMsg = "";
			// a server fault below -100
			Call(ErrorRetry.Infinite, out res, out thrown, false, "{\"res\":-201}");
			Assert.Equal("ReturnToTitle", thrown);
			Assert.EndsWith("(Err:-201)", AppInit.serverErrorMsg);
			AppInit.serverErrorMsg = "";
			// "still processing" is waited for twice, the third time is fatal
			List<string> w = Call(ErrorRetry.Infinite, out res, out thrown, false, "{\"res\":-2001}", "{\"res\":-2001}", "{\"res\":-2001}");
			Assert.Equal(2, w.Count);
			Assert.Equal("ReturnToTitle", thrown);
			AppInit.serverErrorMsg = "";

			// refused for its session while a log-in runs: sent again once the new session is there
			ServerProvider.onLogin = true;
			EachFrame = srv => { if (srv.Cookies.Count == 1) { ServerProvider.onLogin = false; DataManager.session.sid = "new"; } };
			Assert.Empty(Call(ErrorRetry.Infinite, out res, out thrown, false, "{\"res\":1}", "{\"res\":0}"));
			Assert.Equal(0, res);
			Assert.Equal(new[] { "sid=" + sid, "sid=new" }, last.Cookies);
		} finally { DataManager.session.sid = sid; ServerProvider.onLogin = false; EachFrame = null; AppInit.serverErrorMsg = ""; }
	}

	[Fact]
	public void MasterDownloadGoesInItsOrderAndStartsAgainAfterAnError()
	{
		Game.ToMap();
		Game.ToTitle();
		ServerProvider p = DataManager.accessor.provider;
		string host = p.ServerHost;
		var seen = new List<SettingFiles.State>();
		SettingFiles files = new SettingFiles(false);
		using (var srv = new Canned("{\"res\":5,\"text\":\"维护中\"}")) {
			p.ServerHost = srv.Url;	// the first request, /data/const, meets maintenance
			try { seen.Add(files.Update()); } finally { p.ServerHost = host; }
			Game.Until(() => {
				SettingFiles.State st = files.Update();
				if (seen.Last() != st) seen.Add(st);
				return SystemWindow.isWindowExist || st == SettingFiles.State.Done;
			}, 20);
		}
		Assert.Equal(new[] { "GetFileList", "GetCharaInfo", "GetWeaponList", "GetSkillList", "GetItemList", "GetPlaceInfo",
			"GetEpisodeData", "GetQuestData", "CheckError", "ShowError" }, seen.Select(x => x.ToString()));
		SystemWindow w = Game.Find<SystemWindow>();
		Assert.Equal("维护中", w._message.text);
		Assert.Equal("重试", w._okMsg.text);
		w.SendMessage("Execute");
		Assert.Equal("GetConfig", SettingFiles.SequenceText);
		Game.Until(() => files.Update() == SettingFiles.State.Done, 20);
		AppInit.serverErrorMsg = "";
		Game.Until(() => !SystemWindow.isWindowExist);

		// a master answered with an error, though written to the cache with its version, is fetched again the next time
		var got = new List<DP_RESULT>();
		File.Delete(FileLoader.GetDocumentsPath() + "/charainfo.data");
		using (var srv = new Canned("{\"res\":5,\"text\":\"维护中\"}")) {
			p.ServerHost = srv.Url;
			try { DataManager.accessor.getMasterCharaInfo((r, t) => got.Add(r)); Game.Until(() => got.Count == 1); } finally { p.ServerHost = host; }
		}
		DataManager.accessor.getMasterCharaInfo((r, t) => { if (t != null) t.Join(); got.Add(r); });
		Game.Until(() => got.Count == 2);
		Assert.Equal(new[] { DP_RESULT.ERR_API_MAINTENANCE, DP_RESULT.OK }, got);
	}
}
