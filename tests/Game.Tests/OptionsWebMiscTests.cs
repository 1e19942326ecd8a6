using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Jobs 30-38: options (transfer ID, links, account), web pages, new character, first-time help,
// local notifications, back key, load-test bot, master-data viewers; and the rules they rest on.
public class OptionsWebMiscTests
{
	static PanelOption ToOption()
	{
		Game.ToMap();
		SequenceManager.ChangeSequence("Option");
		Game.Settle("Option");
		return Game.Find<PanelOption>();
	}

	// A menu button of PanelOption: its name ends in the option's number.
	static void Menu(PanelOption po, int option) { po.SelectMenu(po._objMenus[option]); }

	static void BackToMap()
	{
		Game.Until(() => !SequenceManager.GetBlockFlag());
		Game.Find<SeqOption>().SendMessage("OnClickBack");
		Game.Settle("Map");
	}

	// Types into an input and presses return, which sends handler to the panel (as its Inspector sets it).
	static void Type(MonoBehaviour panel, UIInput input, string text, string handler)
	{
		input.eventReceiver = panel.gameObject;
		input.functionName = handler;
		input.selected = true;
		input.SendMessage("OnInput", new string('\b', input.text.Length) + text + "\n");
	}


	static PanelIssueID OpenIssueID(PanelOption po)
	{
		Menu(po, 11);
		PanelIssueID pi = null;
		Game.Until(() => (pi = Game.Find<PanelIssueID>()) != null && !(bool)Game.Get(pi, "_onLoad") && DataManager.user.account != null);
		Game.Frames(1);
		return pi;
	}

	[Fact]
	public void Job30_IssueIdShowsTheTransferIdAndSetsAPasswordValidForAWeek()
	{
		PanelOption po = ToOption();
		DataManager.user.account = null;
		PanelIssueID pi = OpenIssueID(po);
		Assert.Equal("CHR10001", pi._txtID.text);
		Assert.True(pi._btnCopyID.isEnabled);

		Type(pi, pi._firstPass, "abc123", "SetFirstPassword");
		Type(pi, pi._secondPass, "abc123", "SetSecondPassword");
		Game.Frames(1);
		Assert.True(pi._btnDecide.isEnabled);
		int now = DataManager.getServerTime();
		pi.SendMessage("Decide");
		PanelCommonDialog done = null;
		Game.Until(() => (done = Game.OpenDialog("进行交接用密码的设定")) != null);
		Assert.InRange(DataManager.user.account.pass_validtime, now + 7 * 86400 - 5, now + 7 * 86400 + 5);
		Assert.False(po.IsSettingPassword());
		done.SendMessage("OnClickOK");
		Assert.True(pi._firstPass.enabled);
		Assert.Contains(DataManager.getTimeString(DataManager.user.account.pass_validtime, false), pi._passValidTime.text);
		pi.SendMessage("CopyID");	// the clipboard is the device's: this shows only that the copy runs
		BackToMap();
	}

	[Fact]
	public void Job31_OptionLinksOpenTheirPagesAndChangeAccountGoesBackToTheTitle()
	{
		PanelOption po = ToOption();
		Menu(po, 5);
		PanelWebLinks links = Game.Find<PanelWebLinks>();
		Assert.NotNull(links);
		Assert.Equal(new[] { true, true, true, false }, System.Array.ConvertAll(links._linkButtons, b => b.activeSelf)[0..4]);
		Assert.Equal(new[] { "联系我们", "公告板", "应用商店" }, new[] { links._linkNames[0].text, links._linkNames[1].text, links._linkNames[2].text });
		links.SendMessage("OnClickLink", links._linkButtons[1]);
		PanelWebDialog web = Game.Find<PanelWebDialog>();
		WebViewObject page = Game.Find<WebViewObject>();
		Assert.Equal(DataManager.environment.bbs_link_url, page.Url);
		Assert.Equal("公告板", web._txtTitle.text);
		web.SendMessage("OnClickClose");
		Game.Frames(1);
		Assert.Null(Game.Find<PanelWebDialog>());
		Assert.Null(Game.Find<WebViewObject>());

		Menu(po, 9);
		Game.Settle("TitleTop");
	}

	[Fact]
	public void Rules_IssueIdPasswordIs6To12LettersOrDigitsTypedTwice()
	{
		PanelOption po = ToOption();
		DataManager.user.account = new UserAccount { account = "CHR10001", pass_validtime = DataManager.getServerTime() - 60 };
		PanelIssueID pi = OpenIssueID(po);
		Assert.Contains("已到期", pi._passValidTime.text);

		foreach (string bad in new[] { "abc12", "abcdefghijklm", "abc 12", "abc-12", "ａｂｃ１２３" }) {
			Type(pi, pi._firstPass, bad, "SetFirstPassword");
			Assert.False(pi._secondPass.enabled, bad);
			PanelCommonDialog d = Game.OpenDialog("6个字以上");
			Assert.NotNull(d);
			d.SendMessage("OnClickOK");
		}
		Type(pi, pi._firstPass, "Abcdefghijk9", "SetFirstPassword");
		Assert.True(pi._secondPass.enabled);
		Assert.True(po.IsSettingPassword());
		Type(pi, pi._secondPass, "Abcdefghijk8", "SetSecondPassword");
		Game.OpenDialog("密码不一致").SendMessage("OnClickOK");
		Game.Frames(1);
		Assert.False(pi._btnDecide.isEnabled);
		Type(pi, pi._secondPass, "Abcdefghijk9", "SetSecondPassword");
		Game.Frames(1);
		Assert.True(pi._btnDecide.isEnabled);

		// The fields are read again on Decide: a changed one that no longer matches starts over.
		pi._secondPass.text = "Abcdefghijk";
		pi.SendMessage("Decide");
		Game.OpenDialog("密码不一致").SendMessage("OnClickOK");
		Assert.False(pi._btnDecide.isEnabled);
		Assert.False(pi._secondPass.enabled);

		// A password the server refuses: the form starts over and the first field takes a new one.
		Type(pi, pi._firstPass, "abcdef", "SetFirstPassword");
		Type(pi, pi._secondPass, "abcdef", "SetSecondPassword");
		pi._firstPass.text = "abc";
		pi._secondPass.text = "abc";
		pi.SendMessage("Decide");
		PanelCommonDialog err = null;
		Game.Until(() => (err = Game.OpenDialog("出现错误")) != null);
		err.SendMessage("OnClickOK");
		Assert.True(pi._firstPass.enabled);
		Assert.False(pi._btnDecide.isEnabled);

		// Leaving mid-way asks first; "yes" drops the unfinished password.
		Type(pi, pi._firstPass, "abcdef", "SetFirstPassword");
		Game.Find<SeqOption>().SendMessage("OnClickBack");
		Assert.Equal("Option", Game.Scene);
		Game.OpenDialog("密码的设定尚未完成").SendMessage("OnClickOK");
		Game.Settle("Map");
	}

	// The event-window page of the map's cover event (AreaCompState's info button).
	static WebViewObject OpenCoverPage()
	{
		GameObject window = NGUITools.AddChild(Game.Find<SeqMap>().gameObject, Resources.Load("2D/Prefab/NetEvent/Panel_Travel_Window") as GameObject);
		AreaCompState state = window.GetComponent<AreaCompState>();
		state.Initialize(null);
		state.SendMessage("OnTapInfo");
		Game.Frames(2);
		foreach (WebViewObject w in Object.FindObjectsOfType(typeof(WebViewObject)))
			if (w != null && w.Url.EndsWith("/web/cover")) return w;
		return null;
	}

	static void CoverEvent(int eventEndIn)
	{
		int now = DataManager.getServerTime();
		CoverEvent c = DataManager.gameinfo.cover;
		c.area_id = 1;
		c.dist_start = c.event_start = eventEndIn == 0 ? 0 : now - 60;
		c.event_end = eventEndIn == 0 ? 0 : now + eventEndIn;
		c.dist_end = eventEndIn == 0 ? 0 : now + 3600;
	}

	static void CloseSystemWindow()
	{
		Game.Find<SystemWindow>().SendMessage("Execute");
		Game.Until(() => !SystemWindow.isWindowExist);
	}

	[Fact]
	public void Job32_CoverEventPageShowsAndItsCallbacksMoveTheGame()
	{
		Game.ToMap();
		WebViewObject page = OpenCoverPage();
		Assert.NotNull(page);
		Assert.True(page.GetVisibility());
		Assert.StartsWith("sid=" + DataManager.session.sid + ";", page.Cookie);

		// The page copies a text and asks for a dialog: the page hides under it and comes back.
		page.CallFromJS("CopyClipboard?text=ID%3A%20CHR10001&dialog=1");
		Assert.True(SystemWindow.isWindowExist);
		Assert.False(page.GetVisibility());
		CloseSystemWindow();
		Assert.True(page.GetVisibility());

		// The event is on and the player has not moved yet: /event/data, then the opening drama.
		CoverEvent(600);
		DataManager.cover.point = -1;
		page.CallFromJS("CompMapEvent");
		Game.Until(() => Game.Scene == "Event");
		CoverEvent(0);
		Assert.Equal(0, DataManager.cover.point);
		object info = Game.Get(Game.Find<SeqEvent>(), "_info");
		Assert.Equal(1, ((daDrama)Game.Get(info, "dramaData")).dramaID);
		Assert.Equal("Map", Game.Get(info, "nextSequence"));
		Assert.Equal(SeqMap.MapType.Area, SeqMap._currentMapType);
		Assert.Equal(1, SeqMap._currentAreaID);
		SequenceManager.ChangeSequence("Map");
		Game.Settle("Map");
	}

	// The world map's cover event: a player who has not joined gets /event/data and the opening
	// (/event/opening), plays it, and lands in the event's area with the event's window.
	[Fact]
	public void Job32_CoverEventFromTheWorldMapPlaysItsOpeningThenShowsItsArea()
	{
		Game.ToMap();
		object s = Game.Get(Game.Server, "_s");
		lock (s) s.GetType().GetField("coverPoint").SetValue(s, -1);
		Game.Call(r => DataManager.accessor.updateAllData(r));
		SeqMap.ClearMapStaticValues();
		SequenceManager.ChangeSequence("Map");
		Game.Settle("Map");
		PanelWorldMap world = null;
		Game.Until(() => (world = Game.Find<PanelWorldMap>()) != null && world._coverAreaIcon.activeSelf);
		Assert.Equal(-1, DataManager.cover.point);
		world.SendMessage("SelectCoverArea");
		Game.Settle("Event");
		Assert.Equal(0, DataManager.cover.point);
		Game.Send("Skip");
		Game.Settle("Map");
		AreaCompState window = null;
		Game.Until(() => (window = Game.Find<AreaCompState>()) != null);
		Assert.Equal(DataManager.gameinfo.cover.area_id, SeqMap._currentAreaID);
		Assert.Equal(DataManager.gameinfo.cover.name, window._eventName.text);

		// Too little AP in a fever (the server's): the town's quest offers the super fruit, and /item/use gives the AP back.
		System.Func<int> now = RaidDramaTests.Now;
		System.Action<string, int> set = (f, v) => RaidDramaTests.ServerSet(f, v);
		set("feverLv", 1); set("feverEnd", now() + 300); set("stmRefillTime", now() + DataManager.user.player.staminaMax * 480);
		lock (s) ((int[])Game.Get(s, "item"))[(int)ItemCode.STAMINA_02] = 1;
		Game.Call(r => DataManager.accessor.updateAllData(r));
		System.Func<string> state = () => Game.Get(Game.Find<SeqMap>(), "_state").ToString();
		Game.Until(() => state() == "AreaMap" && !Game.Find<PanelAreaMap>().IsLoadingTexture());
		PanelTown._setQuestEffect = false;	// no clear effect left from an earlier test's quest
		GameObject.Find("Landmark_" + DataManager.quest.findDigest(160001).place_id).SendMessage("Tap");
		Game.Until(() => state() == "SelectQuest" && Game.Find<PanelTown>().GetCurrentState() == PanelTown.LandmarkState.Update);
		GameObject.Find("03_QuestListItem_160001").SendMessage("Execute");
		PanelCommonDialog ap = null;
		Game.Until(() => (ap = Game.OpenDialog("使用超耐力果实")) != null);
		Assert.Contains("※进军机会中！", ap._messageText);
		ap.SendMessage("OnClickOK");
		Game.Until(() => DataManager.user.player.staminaNow == DataManager.user.player.staminaMax && DataManager.user.player.item[(int)ItemCode.STAMINA_02] == 0);

		// The event's quest won twice (as MapBattleTests.Win does): event points, a fever, then a great one (past level 3).
		set("feverEnd", 0);
		for (int i = 0; i < 2; i++) {
			Assert.Equal(DP_RESULT.OK, Game.Call(r => DataManager.accessor.questEntry(r, QuestType.Event, 160001)));
			DP_RESULT? won = null;
			DataManager.accessor.battleResult((r, e) => won = r, BattleResult.WIN);
			Game.Until(() => won != null);
			Assert.Equal(i == 0 ? FeverType.Fever : FeverType.GreatFever, DataManager.cover.feverMode);
		}
		Assert.Equal(60, DataManager.cover.point);
		Assert.All(DataManager.battle.earning.treasure, t => Assert.Equal(TreasureKind.event_point, t.type));
		// back in the town as after a battle: the reward's box, the fever's message, the window's fever
		PanelTown._setQuestEffect = true;
		SequenceManager.ChangeSequence("Map");
		ItemTreasureBox box = null;
		Game.Until(() => (box = Game.Find<ItemTreasureBox>()) != null);
		Assert.Equal("10", box._getNum.text);
		Assert.True(box._greatFever.activeSelf);
		Game.Until(() => Game.Find<PanelGetItem>() != null && Game.Get(Game.Find<PanelGetItem>(), "_state").ToString() == "TapWait");
		Game.Find<PanelGetItem>().SendMessage("Tap");
		PanelFeverEffect fever = null;
		Game.Until(() => (fever = Game.Find<PanelFeverEffect>()) != null && Game.Get(fever, "_animState").ToString() == "Loop");
		Assert.StartsWith("超绝・进军机会发动！", fever._infoMsg.text);
		fever.SendMessage("FinishEffect");
		Game.Until(() => (window = Game.Find<AreaCompState>()) != null && window._nullFeverInfo.activeSelf && window._spFever.activeSelf);

		// its time run out by the game's clock, the fever is gone from the window
		set("feverEnd", now() + 5);
		Game.Call(r => DataManager.accessor.updateAllData(r));
		Game.Until(() => !window._nullFeverInfo.activeSelf);
		Assert.False(window._feverTimeLeft.gameObject.activeInHierarchy);
		set("coverPoint", 0);	// the points as the opening left them, for the other tests
		Assert.Equal(FeverType.None, DataManager.cover.feverMode);
		SeqMap.ClearMapStaticValues();
		SequenceManager.ChangeSequence("Map");
		Game.Settle("Map");
	}

	[Fact]
	public void Rules_PageCallbacksGoWhereThePageSays()
	{
		Game.ToMap();
		// An event whose play time is over (still on show): only a notice.
		WebViewObject page = OpenCoverPage();
		CoverEvent(-60);
		page.CallFromJS("CompMapEvent");
		Assert.True(SystemWindow.isWindowExist);
		CloseSystemWindow();
		Assert.Equal("Map", Game.Scene);

		// A player who has moved already goes straight to the event's area.
		CoverEvent(600);
		DataManager.cover.point = 3;
		SeqMap._currentMapType = SeqMap.MapType.World;
		page.CallFromJS("CompMapEvent");
		CoverEvent(0);
		Assert.Equal(SeqMap.MapType.Area, SeqMap._currentMapType);
		Game.Until(() => SequenceManager.GetTransitionState() != LoadingTransition.TransitionState.Max);
		Game.Settle("Map");

		// GoPresent: the present box; the page goes with the scene it was opened in.
		page = OpenCoverPage();
		page.CallFromJS("GoPresent");
		Game.Settle("Present");
		Assert.True(page == null);
		SequenceManager.ChangeSequence("Map");
		Game.Settle("Map");
	}

	[Fact]
	public void Job35_GoingToTheBackgroundSchedulesFullApAndSoulAlerts()
	{
		Game.ToMap();
		AppInit app = Game.Find<AppInit>();
		PlayerInfo p = DataManager.user.player;
		int flag = p.optionFlag, stm = p.stmRefillTime, pwr = p.pwrRefillTime, now = DataManager.getServerTime();
		try {
			p.SetOptionFlag(OPTION_FLAGS.NOTIFY_FULL_RECOVER, true);
			p.stmRefillTime = now + 600;
			p.pwrRefillTime = now + 1200;
			var calls = AndroidJavaObject.StaticCalls;
			calls.Clear();
			app.SendMessage("OnApplicationPause", true);
			Assert.Equal(4, calls.Count);
			Assert.Equal(new object[] { "cancelLocalPushNotification", 105 }, calls[0]);
			Assert.Equal(new object[] { "cancelLocalPushNotification", 106 }, calls[1]);
			Assert.Equal(new object[] { "localPushNotification", "锁链编年史", "AP全部恢复了！\n马上继续进行任务吧！", "AP全部恢复了！\n马上继续进行任务吧！", 600000L, 105 }, calls[2]);
			Assert.Equal(new object[] { "localPushNotification", "锁链编年史", "魂力全部恢复了！\n马上去挑战魔神吧！", "魂力全部恢复了！\n马上去挑战魔神吧！", 1200000L, 106 }, calls[3]);
			calls.Clear();
			app.SendMessage("OnApplicationPause", false);
			Assert.Equal(new[] { "cancelLocalPushNotification", "cancelLocalPushNotification" }, calls.ConvertAll(c => (string)c[0]));
		} finally {
			p.optionFlag = flag; p.stmRefillTime = stm; p.pwrRefillTime = pwr;
		}
	}

	[Fact]
	public void Rules_RecoveryAlertsOnlyForWhatIsNotFullYet()
	{
		Game.ToMap();
		AppInit app = Game.Find<AppInit>();
		PlayerInfo p = DataManager.user.player;
		int flag = p.optionFlag, stm = p.stmRefillTime, pwr = p.pwrRefillTime, diff = DataManager.getServerTimeDiff();
		var calls = AndroidJavaObject.StaticCalls;
		System.Func<List<string>> pushed = () => calls.FindAll(c => (string)c[0] == "localPushNotification").ConvertAll(c => c[5] + ":" + c[4]);
		try {
			int now = DataManager.getServerTime();
			// The option off: old alerts are cancelled, none set.
			p.SetOptionFlag(OPTION_FLAGS.NOTIFY_FULL_RECOVER, false);
			p.stmRefillTime = now + 600;
			calls.Clear();
			app.SendMessage("OnApplicationPause", true);
			Assert.Equal(2, calls.Count);
			Assert.Empty(pushed());

			// AP already full; souls full only after the raid closes: no alerts.
			p.SetOptionFlag(OPTION_FLAGS.NOTIFY_FULL_RECOVER, true);
			p.stmRefillTime = now - 1;
			p.pwrRefillTime = DataManager.gameinfo.raid.close + 60;
			calls.Clear();
			app.SendMessage("OnApplicationPause", true);
			Assert.Empty(pushed());

			// Quitting sets them the same way.
			p.stmRefillTime = (now = DataManager.getServerTime()) + 90;	// read again: a second may have passed
			calls.Clear();
			app.SendMessage("OnApplicationQuit");
			Assert.Equal(new[] { "105:90000" }, pushed());

			// Refill times are the server's: a device clock an hour ahead changes nothing.
			DataManager.setServerTime(DataManager.getUnixTime() - 3600);
			now = DataManager.getServerTime();
			p.stmRefillTime = now + 600;
			p.pwrRefillTime = now + 1200;
			calls.Clear();
			app.SendMessage("OnApplicationPause", true);
			Assert.Equal(new[] { "105:600000", "106:1200000" }, pushed());
		} finally {
			DataManager.setServerTime(DataManager.getUnixTime() - diff);
			p.optionFlag = flag; p.stmRefillTime = stm; p.pwrRefillTime = pwr;
		}
	}

	[Fact]
	public void Job36_BackKeyOnTheTitleAsksToQuitAndYesQuits()
	{
		Game.ToTitle();
		AppInit app = Game.Find<AppInit>();
		SeqTitle title = Game.Find<SeqTitle>();
		app.OnAndroidKeyDown("");
		Assert.True(SequenceManager.IsAndroidBack());
		Assert.Contains("要结束游戏吗？", Game.Logged(() => Game.Frames(1)));
		Assert.False(SequenceManager.IsAndroidBack());	// one frame only

		var calls = AndroidJavaObject.StaticCalls;
		calls.Clear();
		title.SendMessage("QuitCallback", "Index1");	// "no"
		Assert.Empty(calls);
		title.SendMessage("QuitCallback", "Index0");	// "yes": the application quits (its quit handler runs)
		Assert.Equal(new object[] { "cancelLocalPushNotification", 105 }, calls[0]);
	}

	static int ServerFlags() { return (int)Game.Get(Game.Get(Game.Server, "_s"), "clientFlag"); }

	// A tool screen the start builds no scene for (bot panel, viewers), made as the start makes scene
	// objects (its Inspector fields given objects), in the option scene.
	static T Host<T>() where T : MonoBehaviour
	{
		var parent = new GameObject(typeof(T).Name + "Root");
		parent.transform.parent = Game.Find<SeqOption>().transform;
		var go = new GameObject(typeof(T).Name);
		go.SetActive(false);
		go.transform.parent = parent.transform;
		T c = go.AddComponent<T>();
		GameScenes.Wire(c);
		go.SetActive(true);
		return c;
	}

	static daDrama Drama(int id)
	{
		daDrama drama = null;
		DataManager.accessor.getCoverDrama((r, d) => drama = d, 1, 0);
		Game.Until(() => drama != null);
		drama.dramaID = id;
		return drama;
	}

	// A character met on a quest (Encount): its meeting quest opens whatever the quest list holds.
	static CardInfo Met(int cid, int drama) { return new CardInfo(cid, CardType.Chara) { is_new = true, flag = CardFlag.Encount, drama = Drama(drama) }; }

	// The reward screen with the cards a server answer brought: taps through each card and join scene
	// (the drama's lines, OK on each dialog) to the list, and back; returns the dialogs' texts.
	static List<string> Reward(params CardInfo[] cards)
	{
		var seen = new List<string>();
		if (cards.Length > 0) SeqReward.CreateNewCardList();	// none: the list the server's answer made
		foreach (CardInfo c in cards) SeqReward.AddCardList(c);
		SequenceManager.ChangeSequence("Reward");
		Game.Settle("Reward");
		SeqReward reward = Game.Find<SeqReward>();
		Game.Until(() => {
			string state = Game.Get(reward, "_state").ToString();
			if (state == "CardWait" || state == "NewComer") Player.Tap();
			if (reward._panelNewCommer.IsPlayingEvent()) Game.Find<EventPlayer>().SendMessage("Next");
			foreach (PanelCommonDialog d in Object.FindObjectsOfType(typeof(PanelCommonDialog)))
				if (d.gameObject.activeInHierarchy && !(bool)Game.Get(d, "_decided")) { seen.Add(d._titleText + d._messageText); d.SendMessage("OnClickOK"); }
			return state == "List";
		});
		Game.Find<PanelGetCardList>().SendMessage("OnTapOK");
		Game.Settle("Map");
		return seen;
	}

	[Fact]
	public void Job33_NewCharacterJoinsWithItsDramaAndTheQuestItOpens()
	{
		// a new player (the server's new game): the archer's trial won, its boss drops the lancer, not met yet
		Game.ToMap();
		Assert.Equal(DP_RESULT.OK, Game.Call(r => DataManager.accessor.proceedTutorial(r, 0)));
		Game.ToMap();
		PlayerInfo p = DataManager.user.player;
		Assert.DoesNotContain(1005, p.ownedCard);
		Assert.False(DataManager.quest.isPlayable(110002));
		QuestDigest trial = DataManager.quest.getDigestProgress(110001);
		Assert.Equal(DP_RESULT.OK, Game.Call(r => DataManager.accessor.questEntry(r, trial.type, trial.quest_id)));
		daBattleEarning won = null;
		DataManager.accessor.battleResult((r, e) => won = e, BattleResult.WIN);
		Game.Until(() => won != null);
		Assert.Contains(1005, p.ownedCard);
		Assert.Equal(1005, won.card[0].drama.dramaID);	// his meeting drama comes with the card
		List<string> joined = Reward();
		Assert.StartsWith("com_gui_Caption_Quest由于有新伙伴加入", joined[0]);	// the quest it opens
		Assert.True(DataManager.quest.isPlayable(110002));

		p.clientFlag &= ~(int)USER_FLAGS.READ_MEET_QUEST;
		List<string> seen = Reward(Met(1001, 1));
		Assert.Equal(2, seen.Count);
		Assert.Contains("「" + DataManager.map.getAreaInfo(1).name + "」", seen[0]);
		Assert.Contains(DataManager.map.getAreaInfo(1).getPlace(1).name + "[-]发生了！", seen[0]);
		Assert.StartsWith("■关于邂逅任务■", seen[1]);	// first time: what meeting quests are
		Game.Until(() => (ServerFlags() & (int)USER_FLAGS.READ_MEET_QUEST) != 0);
		Assert.Empty(Reward(new CardInfo(1002, CardType.Chara) { is_new = true }));	// no drama, no join scene
	}

	[Fact]
	public void Rules_NewCharacterShowsEachFirstTimeHelpOnce()
	{
		Game.ToMap();
		PlayerInfo p = DataManager.user.player;
		p.clientFlag = (p.clientFlag | (int)USER_FLAGS.READ_MEET_QUEST) & ~(int)USER_FLAGS.READ_MEET_EVENT;
		// The meet event (drama 40) of a character with no quest of its own tells nothing; the next
		// join in the same reward screen is no meet event: no meet-event help.
		Assert.Single(Reward(Met(7015, 40), Met(1001, 1)));
		// The meeting-quest help comes once.
		p.clientFlag &= ~(int)USER_FLAGS.READ_MEET_QUEST;
		Assert.Equal(3, Reward(Met(1001, 1), Met(1001, 1)).Count);
	}

	[Fact]
	public void Job34_FirstTimeExplanationShowsOnceAndMarksItsFlagOnTheServer()
	{
		PanelOption po = ToOption();
		PlayerInfo p = DataManager.user.player;
		p.clientFlag &= ~(int)USER_FLAGS.READ_DATA_DOWNLOAD;
		Menu(po, 8);
		PanelCommonDialog d = Game.OpenDialog("事先下载游戏数据");
		Assert.Equal("■关于一键下载■", d._titleText);
		Game.Until(() => (ServerFlags() & (int)USER_FLAGS.READ_DATA_DOWNLOAD) != 0);
		Assert.True(p.CheckClientFlag(USER_FLAGS.READ_DATA_DOWNLOAD));
		d.SendMessage("OnClickOK");
		Game.Frames(1);
		Menu(po, 3);
		Menu(po, 8);
		Assert.Null(Game.OpenDialog("事先下载游戏数据"));
		BackToMap();
	}

	[Fact]
	public void Rules_FirstDescTextsAndFlagsFollowTheirIdsAndTheServerGetsTheWholeMask()
	{
		Assert.Equal(System.Enum.GetValues(typeof(eFirstDescID)).Length, FirstDesc._itemList.Length);
		foreach (eFirstDescID id in System.Enum.GetValues(typeof(eFirstDescID)))
			Assert.Equal("READ_" + id, FirstDesc._itemList[(int)id].flag.ToString());

		Game.ToMap();
		PlayerInfo p = DataManager.user.player;
		int old = p.clientFlag;
		p.clientFlag = (int)USER_FLAGS.READ_SHOP_GUIDE;
		bool closed = false;
		FirstDesc.ShowFirstDesc(() => closed = true, eFirstDescID.LIMIT_BREAK, Game.Find<SeqMap>().gameObject, true);
		Game.Until(() => ServerFlags() == (int)(USER_FLAGS.READ_SHOP_GUIDE | USER_FLAGS.READ_LIMIT_BREAK));
		PanelCommonDialog d = Game.OpenDialog("突破了界限的角色");
		Assert.Equal(PanelCommonDialog.TitleType.TextOnly, d._titleType);
		Assert.False(closed);
		d.SendMessage("OnClickOK");
		Assert.True(closed);
		p.clientFlag = old;
		DataManager.accessor.updateUserFlag(r => closed = false, 0);
		Game.Until(() => !closed);
	}

	static void SetField(object o, string name, object v)
	{
		o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(o, v);
	}

	static object ServerState(GameServer.Server s, string field) { return Game.Get(Game.Get(s, "_s"), field); }

	// BotTest's RUN with its fields typed in (its OnGUI is the only input): host, one bot per batch.
	static BotTest RunBots(string host)
	{
		BotTest bt = Host<BotTest>();
		Game.Frames(1);
		SetField(bt, "serverIPName", host);
		SetField(bt, "connectionCount", 1);
		SetField(bt, "delayTime", 0.1f);
		bt.StartCoroutine((System.Collections.IEnumerator)typeof(BotTest).GetMethod("Run", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(bt, null));
		return bt;
	}

	[Fact]
	public void Job37_LoadTestBotLogsInAndNamesItsPlayerThroughTheTutorial()
	{
		ToOption();
		string uuid = PlayerPrefs.GetString("UUID"), sid = DataManager.session.sid;
		GameServer.Server gone = GameServer.Server.Start(0);
		gone.Dispose();
		GameServer.Server other = GameServer.Server.Start(0);	// the bots' own server
		try {
			// A host that does not answer: no bot starts.
			BotTest idle = RunBots(gone.BaseUrl);
			Game.Until(() => ((string)Game.Get(idle, "connectionLogString") ?? "").StartsWith("IP주소"));
			Assert.Empty(Object.FindObjectsOfType(typeof(BotClient)));

			BotTest bt = RunBots(other.BaseUrl);
			Game.Until(() => (string)ServerState(other, "name") == "BOT_0" && Object.FindObjectsOfType(typeof(BotClient)).Length == 0);
			Assert.Equal("BOT_0", ServerState(other, "heroName"));
			Assert.Equal(2, ServerState(other, "tutorial"));
			Assert.Equal(ServerState(other, "Sid"), DataManager.session.sid);	// logged in through the game's provider
			Assert.NotEqual(uuid, PlayerPrefs.GetString("UUID"));	// each bot is a new device
			Assert.Equal("성공", Game.Get(bt, "connectionLogString"));
			Object.Destroy(bt.gameObject);
		} finally {
			other.Dispose();
			PlayerPrefs.SetString("UUID", uuid);
			DataManager.InitUUID();
			DataManager.session.sid = sid;
		}
		BackToMap();
	}

	[Fact]
	public void Job38_MasterDataViewersShowEachCharacterAndWeapon()
	{
		ToOption();	// the scene registers the models the bundles hold
		CharaChecker cc = Host<CharaChecker>();
		Game.Frames(1);
		Assert.Equal("7015", cc._inputID.text);
		Assert.Equal("勇者　★3", cc._txtCharaData.text);
		Game.Until(() => Game.Get(cc, "_charaModel") != null);
		Assert.Same(cc._nullCharaModel, ((GameObject)Game.Get(cc, "_charaModel")).transform.parent);
		Assert.NotNull(cc._charaTex[0].mainTexture);
		Assert.Null(cc._cardTexHighRes.mainTexture);	// the large card picture is a file the server stand-in does not hold

		cc.SendMessage("SelectArrow", new GameObject("Button_L"));	// the first stays
		Assert.Equal("7015", cc._inputID.text);
		cc.SendMessage("SelectArrow", new GameObject("Button_R"));
		Assert.Equal("1001", cc._inputID.text);
		Game.Until(() => !(bool)Game.Get(cc, "_isCancelingLoad") && Game.Get(cc, "_charaModel") != null);
		Assert.Equal("弓手　★2", cc._txtCharaData.text);
		cc.SendMessage("SelectInput", "哥布林");	// enemies are not shown
		cc.SendMessage("SelectInput", "90001");
		Assert.Equal("弓手　★2", cc._txtCharaData.text);
		cc.SendMessage("SelectInput", "勇者");
		Assert.Equal("7015", cc._inputID.text);
		Game.Until(() => !(bool)Game.Get(cc, "_isCancelingLoad") && Game.Get(cc, "_charaModel") != null);
		Assert.Equal("勇者　★3", cc._txtCharaData.text);
		Object.Destroy(cc.transform.parent.gameObject);

		WeaponChecker wc = Host<WeaponChecker>();
		Game.Frames(1);
		Assert.Equal("6", wc._inputID.text);	// the weapon the evolution makes
		Assert.Equal("剑之进化石　★2 【Rank: B】", wc._weaponName.text);
		Assert.Equal(new[] { "150", "15", "15" }, new[] { wc._paraVal[0].text, wc._paraVal[1].text, wc._paraVal[2].text });
		Assert.Equal(150 * 12f, wc._paraGage[0].localScale.x);
		Assert.Equal(DataManager.skill.get(1001).name, wc._spSkill.text);
		Game.Until(() => Game.Get(wc, "_modelObj") != null);
		wc.SendMessage("SelectInput", "6");	// the one shown: nothing to load
		Assert.False((bool)Game.Get(wc, "_isCancelingLoad"));
		wc.SendMessage("SelectBack");
		Game.Settle("Option");

		SequenceManager.ChangeSequence("CharaChecker");	// the viewer's own scene, with its arrow buttons
		Game.Settle("CharaChecker");
		Game.Send("SelectArrow", "Button_R");
		Assert.Equal("1001", Game.Find<CharaChecker>()._inputID.text);
		Game.Send("SelectBack");
		Game.Settle("Option");
		BackToMap();
	}

	[Fact]
	public void Rules_OptionMenuSwitchesPanelsAndBrowserLinksStayOnTop()
	{
		PanelOption po = ToOption();
		GameObject top = po._nullPanels[12];
		Assert.Contains("OpenURL: " + DataManager.environment.official_web_url, Game.Logged(() => Menu(po, 6)));
		Assert.True(top.activeSelf && po._topTxt.activeSelf);
		Menu(po, 5);	// the link list opens over the menu
		Assert.True(po._nullPanels[5].activeSelf && top.activeSelf);
		Assert.False(po._topTxt.activeSelf);
		Assert.Equal("main_gui_sel_box_03", po._menuFrame[5].spriteName);
		Menu(po, 11);	// a full panel replaces both
		Assert.False(po._nullPanels[5].activeSelf || top.activeSelf);
		Assert.True(po._nullPanels[11].activeSelf);
		Assert.Contains("OpenURL: " + DataManager.environment.faq_url, Game.Logged(() => Menu(po, 7)));
		Assert.False(po._nullPanels[11].activeSelf);
		Assert.True(top.activeSelf && po._topTxt.activeSelf);
		Game.Frames(1);
		BackToMap();
	}

	[Fact]
	public void Rules_TextsTurnFullWidthAndKeepPunctuationOffLineStarts()
	{
		PanelOption po = ToOption();
		string name = po._inputUserName.text;
		po._useZenkaku = true;
		po.SendMessage("OnSubmitUser", "Ab 1!~");
		Assert.Equal("Ａｂ　１！～", po._inputUserName.text);
		po.SendMessage("OnSubmitUser", "");	// empty: the last name typed comes back
		Assert.Equal("Ａｂ　１！～", po._inputUserName.text);
		po.SendMessage("OnSubmitUser", "你好");
		Assert.Equal("你好", po._inputUserName.text);
		po._inputUserName.text = name;

		// A label's wrapped text, as the character profile redoes it: a line may not start with
		// a full stop or a closing bracket; these go up to the end of the line before.
		UILabel label = NGUITools.AddChild(po.gameObject).AddComponent<UILabel>();
		label.transform.localScale = new Vector3(10f, 10f, 1f);
		label.lineWidth = 30;
		label.text = "故事的主人公。」好";
		Assert.Equal("故事的\n主人公\n。」好", label.processedText);
		Assert.Equal("故事的\n主人公。」\n好", label.processedText.ReProcessText());
		label.text = "故事的主人公好";
		Assert.Equal(label.processedText, label.processedText.ReProcessText());
		BackToMap();
	}
}
