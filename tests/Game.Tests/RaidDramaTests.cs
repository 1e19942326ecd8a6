using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using Xunit;

// Jobs 15-19: raid boss, recovery and items, card box, drama playback, scenario library.
public class RaidDramaTests
{
	// ---- helpers ----

	static string State(SeqMap map) { return Game.Get(map, "_state").ToString(); }

	// The map reloaded at the world map, as the game does after going back to the title.
	static SeqMap WorldMap()
	{
		Game.ToMap();
		SeqMap.ClearMapStaticValues();
		SequenceManager.ChangeSequence("Map");
		Game.Settle("Map");
		SeqMap map = Game.Find<SeqMap>();
		Game.Until(() => State(map) == "WorldMap");
		return map;
	}

	// Area 1, then the raid boss icon: the raid town with its list from /raid/list (ready for a choice
	// unless the player's boss has ended meanwhile).
	static SeqMap RaidTown(Action meanwhile = null)
	{
		SeqMap map = WorldMap();
		Game.Call(r => DataManager.accessor.refreshTmpData(r));	// the map's refresh: a raid is on, its list can open
		bool ended = meanwhile != null;
		if (ended) meanwhile();
		Game.Send("SelectArea", "_areaButtons0");
		Game.Until(() => State(map) == "AreaMap" && !Game.Find<PanelAreaMap>().IsLoadingTexture() && Game.Get(map, "_raidBossIcon") != null);
		((RaidBossIcon)Game.Get(map, "_raidBossIcon")).SendMessage("Select");
		Game.Until(() => State(map) == "SelectQuest" && RaidItem() != null
			&& Game.Find<PanelTown>().GetCurrentState() == (ended ? PanelTown.LandmarkState.RaidResult : PanelTown.LandmarkState.Update));
		return map;
	}

	static RaidListItem RaidItem() { return Game.Find<RaidListItem>(); }

	// The server stand-in's player state (the test plays "another device" or resets the boss).
	internal static void ServerSet(string field, object value)
	{
		object s = Game.Get(Game.Server, "_s");
		lock (s) s.GetType().GetField(field).SetValue(s, value);
	}

	internal static int Now() { return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }

	static object ServerGet(string field) { return Game.Get(Game.Get(Game.Server, "_s"), field); }

	static void ServerItemAtLeast(int id, int n)
	{
		object s = Game.Get(Game.Server, "_s");
		lock (s) { int[] items = (int[])Game.Get(s, "item"); items[id] = Math.Max(items[id], n); }
	}

	static void FreshBoss(int hp)
	{
		ServerSet("raidHp", hp);
		object s = Game.Get(Game.Server, "_s");
		lock (s) ((IDictionary)Game.Get(s, "raidAttackers")).Clear();
	}

	// The open common dialog whose text holds the given words.
	static PanelCommonDialog Dialog(string words)
	{
		PanelCommonDialog d = null;
		Game.Until(() => (d = Game.OpenDialog(words)) != null);
		return d;
	}

	static void Answer(PanelCommonDialog d, bool ok)
	{
		d.SendMessage(ok ? "OnClickOK" : "OnClickCancel");
		Game.Frames(5);
	}

	static SystemWindow ErrorWindow()
	{
		SystemWindow w = null;
		Game.Until(() => (w = Game.Find<SystemWindow>()) != null && w._message.text.Length > 0);
		return w;
	}

	static void CloseErrorWindow(SystemWindow w)
	{
		w.SendMessage("Execute");
		Game.Until(() => !SystemWindow.isWindowExist);
	}

	// The raid list's boss, its soul window and a soul button.
	static void AttackWith(string soulButton)
	{
		RaidItem().SendMessage("Execute");
		PanelRaidBossWindow w = null;
		Game.Until(() => (w = Game.Find<PanelRaidBossWindow>()) != null);
		w.SendMessage(soulButton);
		Game.Frames(5);
	}

	// Helper list, first helper, the party check's decide: SeqMap.ExecRaid / ExecQuest.
	static void DecideHelperAndParty()
	{
		PanelHelperSelect hs = null;
		GameObject helper = null;
		Game.Until(() => (hs = Game.Find<PanelHelperSelect>()) != null && hs.GetState() == PanelHelperSelect.eHelperSelectState.SelectHelper
			&& (helper = GameObject.Find("HelperInfoItem 00")) != null);
		helper.SendMessage("OnClickPanel");
		PanelPartyCheck pc = null;
		Game.Until(() => (pc = Game.Find<PanelPartyCheck>()) != null);
		Game.Frames(15);
		pc.SendMessage("OnClickDecide");
	}

	// In the raid battle: a while of fighting, then the party falls and the player gives up (/raid/result).
	static void GiveUpTheBattle()
	{
		BattleManager battle = null;
		Game.Until(() => (battle = Game.Find<BattleManager>()) != null && battle.GetBattleSequence() == BattleManager.eBattleSeq.Battle
			&& battle.GetMemberCount(eCharaType.ENEMY, false, false, false, false) > 0);
		Game.Frames(150);
		foreach (CharaBehavior p in ((System.Collections.Generic.List<CharaBehavior>)Game.Get(battle, "_aChara")).Where(c => c._type == eCharaType.PLAYER && c.IsAlive()).ToList())
			CharaBehavior.AttackOther(eDamageType.Force, p, 99999, 0, 0);
		Answer(Dialog("HP全恢复的状态复活"), false);
		Answer(Dialog("会因此丧失"), true);
		Answer(Dialog("合成卡片，来加强队伍吧！"), true);	// "已放弃战斗"
		Game.Until(() => Game.Scene == "Map");
	}

	// Plays a drama from the given opening lines in the Event scene (as a cover opening or web page does).
	static EventPlayer PlayDrama(params string[] opening)
	{
		Game.ToMap();
		SeqEvent.SetDramaInfo(new daDrama { dramaID = 900, chapter = 0, charaList = new[] { "勇者,7015,0", "神官,1003,1" }, opening = opening }, "Map");
		SequenceManager.ChangeSequence("Event");
		Game.Settle("Event");
		Game.Until(() => Game.Get(Game.Find<SeqEvent>(), "_state").ToString() == "PlayingDrama");
		return Game.Find<EventPlayer>();
	}

	// A tap that shows the whole line, then one that moves on.
	static void NextLine(EventPlayer ep)
	{
		if ((int)Game.Get(ep, "_currentOffset") < ((string)Game.Get(ep, "_currentTxt")).Length) Game.Send("Next");
		Game.Frames(8);
		Game.Send("Next");
	}

	static void Choose(EventPlayer ep, int button) { ep.SendMessage("Select", ep._buttonLabel[button].gameObject); }

	static int Line(EventPlayer ep) { return (int)Game.Get(ep, "_currentDramaIdx"); }

	// ---- jobs ----

	// The raid town lists the boss (/raid/list); one soul, a helper and the party start the raid battle
	// (/raid/entry); its damage is reported (/raid/result); back in town the first attack on one's own
	// boss calls friends for help (/raid/call).
	[Fact]
	public void Job15_RaidListAttackAndRescueCall()
	{
		Game.Boot();
		FreshBoss(50000);
		ServerSet("pwrRefillTime", Now());	// souls full
		RaidTown();
		Game.Call(r => DataManager.accessor.updateAllData(r));
		RaidListItem item = RaidItem();
		Assert.Equal("古龙", item._bossName.text);
		Assert.Equal("50000/50000", item._txtHP.text.Replace(" ", ""));
		int power = DataManager.user.player.powerNow;

		AttackWith("OnClickSoul1");
		DecideHelperAndParty();
		Game.Until(() => Game.Scene == "Battle");
		Assert.Equal(BattleMode.RaidBoss, DataManager.battle.getBattleMode());
		Assert.Equal(1f, DataManager.battle.raidAttackUp);
		Assert.Equal(power - 1, DataManager.user.player.powerNow);

		// a while of fighting, the party falls, the player gives up: /raid/result with the damage dealt
		GiveUpTheBattle();
		int damage = DataManager.battle.raidDamage;
		Assert.True(damage > 0);
		Assert.Equal(50000 - damage, (int)ServerGet("raidHp"));

		// back in the raid town, the first attack on the player's own boss asks friends for help
		PanelRaidBossWindow w = null;
		Game.Until(() => (w = Game.Find<PanelRaidBossWindow>()) != null && w._nullRescue.activeSelf);
		Assert.Contains(w._friendNames, l => l.gameObject.activeSelf && l.text.StartsWith("阿尔文"));
		Assert.Contains(((IDictionary)ServerGet("raidAttackers")).Keys.Cast<int>(), uid => uid == DataManager.session.uid);
		w.SendMessage("OnClickCallFriend");
		Answer(Dialog("向好友发出了求救请求！"), true);
		WorldMap();
	}

	// Three souls asked with one left: SeqMap offers a fruit, /user/recover_bp refills, the raid goes on.
	[Fact]
	public void Job16_SoulsRunOutAndAFruitRefillsThemForTheAttack()
	{
		Game.Boot();
		FreshBoss(50000);
		SeqMap map = RaidTown();
		ServerItemAtLeast((int)ItemCode.GUTS_01, 1);
		ServerSet("pwrRefillTime", Now() + 4 * 600);	// one soul left
		Game.Call(r => DataManager.accessor.updateAllData(r));
		Assert.Equal(1, DataManager.user.player.powerNow);
		int fruits = DataManager.user.player.item[(int)ItemCode.GUTS_01];

		AttackWith("OnClickSoul3");
		PanelCommonDialog d = Dialog("魂力不足");
		Assert.Contains("使用1个气合之实", d._messageText);
		Answer(d, true);	// /user/recover_bp?type=1
		Game.Until(() => State(map) == "SelectHelper");
		Assert.Equal(DataManager.user.player.powerMax, DataManager.user.player.powerNow);
		Assert.Equal(fruits - 1, DataManager.user.player.item[(int)ItemCode.GUTS_01]);
		Assert.Equal(fruits - 1, ((int[])ServerGet("item"))[(int)ItemCode.GUTS_01]);
		WorldMap();
	}

	// The super fruit instead of souls: SeqMap.CheckSuperSoul asks, the raid starts with ATK up and the
	// fruit spent, the souls kept.
	[Fact]
	public void Job16_SuperFruitAttacksWithoutSouls()
	{
		Game.Boot();
		FreshBoss(50000);
		ServerItemAtLeast((int)ItemCode.GUTS_02, 1);
		RaidTown();
		Game.Call(r => DataManager.accessor.updateAllData(r));
		int power = DataManager.user.player.powerNow, fruits = DataManager.user.player.item[(int)ItemCode.GUTS_02];
		AttackWith("OnClickSuperSoul");
		Answer(Dialog("使用超气合之实，\n开始战斗吗？"), true);
		DecideHelperAndParty();	// /raid/entry?...&item=1
		Game.Until(() => Game.Scene == "Battle");
		Assert.Equal(1.5f, DataManager.battle.raidAttackUp);
		Assert.Equal(power, DataManager.user.player.powerNow);
		Assert.Equal(fruits - 1, DataManager.user.player.item[(int)ItemCode.GUTS_02]);
		GiveUpTheBattle();
		WorldMap();
	}

	// The shop's card box button: a stone for five more places (/card/extend).
	[Fact]
	public void Job17_ShopExtendsTheCardBoxForAStone()
	{
		Game.ToMap();
		SequenceManager.ChangeSequence("Shop");
		Game.Settle("Shop");
		int max = DataManager.user.player.cardMax, stones = DataManager.user.player.soulStone;
		Game.Send("OnSelectArcanaSlot");
		Answer(Dialog(max + "张　→　"), true);	// OnExpand("扩充"): /card/extend
		Answer(Dialog("将卡片放置空间扩充至" + (max + 5) + "张了！"), true);
		Assert.Equal(max + 5, DataManager.user.player.cardMax);
		Assert.Equal(stones - 1, DataManager.user.player.soulStone);
		SequenceManager.ChangeSequence("Map");
		Game.Settle("Map");
	}

	// More cards than places: a quest is refused until the box is extended from the map (SeqMap.ExpandCardMaxNum).
	[Fact]
	public void Job17_FullCardBoxStopsAQuestUntilExtended()
	{
		Game.Boot();
		int places = (int)ServerGet("cardMax");
		ServerSet("cardMax", 5);
		try {
			SeqMap map = WorldMap();
			Game.Call(r => DataManager.accessor.updateAllData(r));
			Assert.True(DataManager.user.player.card.Length > 5);
			int stones = DataManager.user.player.soulStone;
			int place = DataManager.map.getAreaInfo(1).places.Where(p => p.enable).SelectMany(p => p.getQuests() ?? new QuestDigest[0])
				.First(q => q.place_id > 0).place_id;	// a town that has quests
			Game.Send("SelectArea", "_areaButtons0");
			Game.Until(() => State(map) == "AreaMap" && !Game.Find<PanelAreaMap>().IsLoadingTexture());
			GameObject.Find("Landmark_" + place).SendMessage("Tap");
			QuestListItem quest = null;
			Game.Until(() => State(map) == "SelectQuest" && Game.Find<PanelTown>().GetCurrentState() == PanelTown.LandmarkState.Update
				&& (quest = Game.Find<QuestListItem>()) != null);
			quest.SendMessage("Execute");
			Answer(Dialog("卡牌放置空间不足。"), true);	// 扩充
			Answer(Dialog("5张　→　"), true);
			Answer(Dialog("将卡片放置空间扩充至10张了！"), true);
			Assert.Equal(10, DataManager.user.player.cardMax);
			Assert.Equal(stones - 1, DataManager.user.player.soulStone);
			Assert.Equal(PanelTown.LandmarkState.Update, Game.Find<PanelTown>().GetCurrentState());	// the quest was not started
		} finally {
			ServerSet("cardMax", places);
			Game.Call(r => DataManager.accessor.updateAllData(r));
		}
		WorldMap();
	}

	// A drama opening on the exit of two slots no one stands in, then a choice: the lines type out, a tap shows the rest, the second button jumps to
	// branch B, the back log holds what was said and chosen, and skip ends it.
	[Fact]
	public void Job18_DramaPlaysChoosesLogsAndSkips()
	{
		EventPlayer ep = PlayDrama("MulCharaOut,0,L:R,C,0", "勇者,7015,第一句<br>第二行,L,0", "select,0,去<br>不去,C,0", "selectA,0,,C,0", "神官,1003,好的<c>走吧。,R,0",
			"selectB,0,,C,0", "神官,1003,那就算了。,R,0", "selectEnd,0,,C,0", "勇者,7015,结束。,L,0");
		Game.Frames(2);
		Assert.True(ep._dialogTxt.text.Length > 0 && ep._dialogTxt.text.Length < 7);	// still typing
		Game.Send("Next");
		Assert.Equal("第一句" + Environment.NewLine + "第二行", ep._dialogTxt.text);
		Assert.Equal("勇者", ep._charaName.text);
		NextLine(ep);
		Assert.True(ep._nullSelectButton.activeSelf);
		Assert.Equal(new[] { "去", "不去" }, new[] { ep._buttonLabel[0].text, ep._buttonLabel[1].text });
		NextLine(ep);	// a tap does not pass a choice
		Assert.Equal(2, Line(ep));
		Choose(ep, 1);
		Game.Send("Next");
		Assert.Equal("那就算了。", ep._dialogTxt.text);
		Assert.Equal("神官", ep._charaName.text);

		Game.Send("OnSelectLog");
		Assert.True(ep._nullBackLog.activeSelf);
		Assert.Equal("勇者\n　「第一句\n　　第二行」\n\nselect\n　[FFCC00]「不去」[-]\n\n神官\n　「那就算了。」", ep._txtBkLog.text);
		Game.Send("OnSelectBack");
		Assert.False(ep._nullBackLog.activeSelf);

		Game.Send("Skip");	// reported by /quest/skip, then the drama's next scene
		Assert.True(ep.isSkipped);
		Assert.True(ep.IsDone());
		Game.Settle("Map");
	}

	// A choice that loops until the right answer, narration, the hero's name, auto lines.
	[Fact]
	public void Job18_DramaChoiceLoopNarrationHeroNameAndAutoLines()
	{
		EventPlayer ep = PlayDrama("null,0,『旁白』,C,0", "※※※※※※,7015,我是※※※※※※。,L,0", "select,0,对<br>错,C,0", "selectA,0,,C,0",
			"神官,1003,答对了。,R,0", "selectB,0,,C,0", "神官,1003,再想想。,R,0", "selectLoop,0,,C,0", "selectEnd,0,,C,0",
			"auto,0,start,C,0", "勇者,7015,自动。,L,0", "auto,0,end,C,0", "勇者,7015,最后。,L,0");
		Assert.False(ep._nullNameLabel.activeSelf);
		NextLine(ep);
		string hero = DataManager.user.player.heroName;
		Assert.Equal(hero, ep._charaName.text);
		Game.Send("Next");
		Assert.Equal("我是" + hero + "。", ep._dialogTxt.text);
		NextLine(ep);
		Choose(ep, 1);
		NextLine(ep);	// 再想想。, then the loop back to the choice
		Assert.Equal(2, Line(ep));
		Assert.True(ep._nullSelectButton.activeSelf);
		Choose(ep, 1);	// the same answer again is not logged twice
		NextLine(ep);
		Choose(ep, 0);
		Game.Send("Next");
		Assert.Equal("答对了。", ep._dialogTxt.text);
		NextLine(ep);	// branch B is passed over; the auto lines move on without taps
		Game.Until(() => Line(ep) == 12);
		Game.Send("Next");
		Assert.Equal("最后。", ep._dialogTxt.text);
		Game.Send("OnSelectLog");
		Assert.Equal("　『旁白』\n\n" + hero + "\n　「我是" + hero + "。」\n\nselect\n　[FFCC00]「错」[-]\n\n神官\n　「再想想。」"
			+ "\n\nselect\n　[FFCC00]「对」[-]\n\n神官\n　「答对了。」\n\n勇者\n　「自动。」\n\n勇者\n　「最后。」", ep._txtBkLog.text);
		NextLine(ep);
		Assert.True(ep.IsDone());
		Assert.False(ep.isSkipped);
		Game.Settle("Map");
	}

	// Option, scenario, main story, episode 1, its cleared first quest: /user/book, /quest/drama,
	// its two chapters (the tutorial's) play in the book and the list comes back; the chapters are kept locally.
	// Each quest the book lists as cleared (the skipped tutorial's too) is cleared on the server and has its drama.
	// The chronicle lists the cover event the player joined and replays its ending.
	[Fact]
	public void Job19_ScenarioLibraryReplaysAClearedQuest()
	{
		Game.ToMap();
		Game.Call(r => DataManager.accessor.getCoverOpeninng((x, d) => r(x)));	// the event joined (its opening seen)
		SequenceManager.ChangeSequence("Option");
		Game.Settle("Option");
		Game.Find<PanelOption>().SelectMenu(Game.Find<PanelOption>()._objMenus[0]);
		Game.Until(() => Game.Find<PanelScenarioTop>() != null && Game.Find<PanelOption>().IsScenarioReady());
		Assert.True(Game.Find<PanelScenarioTop>()._topMenu[2].isEnabled);	// the chronicle
		Game.Send("MainStory");
		Game.Until(() => GameObject.Find("MainMenuItem_000") != null);
		GameObject.Find("MainMenuItem_000").SendMessage("Select");	// episode 1
		MainMenuItem first = null;
		Game.Until(() => (first = GameObject.Find("MainMenuItem_000")?.GetComponent<MainMenuItem>()) != null && first.GetQuestID() == 210001);
		Assert.True(first.IsDramaPlayable());
		foreach (MainMenuItem item in UnityEngine.Object.FindObjectsOfType(typeof(MainMenuItem)).Cast<MainMenuItem>().Where(i => i.gameObject.activeInHierarchy)) {
			Assert.True(item.IsDramaPlayable() && DataManager.quest.isCleared(item.GetQuestID()));
			System.Collections.Generic.List<daDrama> chapters = null;
			Game.Call(r => DataManager.accessor.getDramaData((x, l) => { chapters = l; r(x); }, item.GetQuestID()));
			Assert.NotEmpty(chapters);
		}
		// a quest with no drama to show (/quest/drama answers an empty list): the book comes back
		Game.Find<PanelScenario>().PlayQuestDrama(110001);
		Game.Until(() => !((GameObject)Game.Get(Game.Find<PanelScenario>(), "_nullScenariosPanels")).activeSelf);
		Game.Until(() => ((GameObject)Game.Get(Game.Find<PanelScenario>(), "_nullScenariosPanels")).activeSelf && Game.Find<PanelDrama>() == null);
		System.IO.File.Delete(FileLoader.GetDocumentsPath() + "/drama.data");	// no chapter kept from another test's tutorial: the book asks the server
		first.SendMessage("Select");
		PanelDrama drama = null;
		EventPlayer ep = null;
		Game.Until(() => (drama = Game.Find<PanelDrama>()) != null && (ep = Game.Find<EventPlayer>()) != null && ep._dialogTxt.text.Length > 0);
		Game.Send("Next");
		Assert.Equal("前面有魔物！", ep._dialogTxt.text);
		NextLine(ep);
		NextLine(ep);	// the first chapter ends, the second "1" follows
		Game.Until(() => ep._dialogTxt.text.Length > 0 && ep.dramaName == "1");
		Game.Send("Skip");
		Game.Until(() => ((GameObject)Game.Get(Game.Find<PanelScenario>(), "_nullScenariosPanels")).activeSelf);
		Assert.False(drama.gameObject.activeSelf);
		Assert.NotNull(new dramaDataBase().findDrama(210001));

		// the chronicle: the joined event listed (/user/book cover_list), its ending replayed (/event/ending_drama)
		Game.Find<PanelScenario>().ChangeScenario(PanelScenario.ScenarioType.Chronicle);
		CampMenuItem ev = null;
		Game.Until(() => (ev = GameObject.Find("EventMenuItem_000")?.GetComponent<CampMenuItem>()) != null && ev.gameObject.activeInHierarchy);
		Assert.Null(GameObject.Find("EventMenuItem_001"));
		ev.SendMessage("Select");
		Game.Until(() => Game.Get(Game.Find<PanelChronicle>(), "_result") != null);
		Game.Send("PlayEndingDrama");
		Game.Until(() => !ep.IsDone() && ep._dialogTxt.text.Length > 0 && ep.dramaName == "0E");
		Game.Send("Next");
		Assert.Equal("古龙退回了山里。", ep._dialogTxt.text);
		Game.Send("Skip");
		Game.Until(() => ((GameObject)Game.Get(Game.Find<PanelScenario>(), "_nullScenariosPanels")).activeSelf);
		SequenceManager.ChangeSequence("Map");
		Game.Settle("Map");
	}

	// ---- rules ----

	// EventParser: the drama text file form (tutorials, lottery) and the server's form.
	[Fact]
	public void Drama_ParserReadsCommandsTagsCharactersAndDropsBadLines()
	{
		EventParser p = new EventParser(string.Join("\r\n",
			"<DramaID=12>", "<CharacterData>", "比利卡,80004,0", "比利卡,80004,0", "坏,abc,0", "两段,1", "",
			"<QuestData=1>",
			"比利卡,80004,你好<br>世界<Br>!<c>好<d>s,C,2", "null,0,旁白,L,0", "hold,0,AppearEnemy,C,0",
			"坏,80004,四段,C", "坏,x,文字,C,0", "坏,80004,文字,C,z", "陌生人,99,文字,R,0", "位置,0,文字,l,0",
			"<QuestData=1E>", "比利卡,80004,结束,R,1", "<QuestData=2>", "select,0,甲<br>乙,C,0", "<END>", "比利卡,80004,不读,C,0"));
		Assert.Equal(12, p.GetDramaID());
		Assert.Equal(new object[] { 80004 }, p.GetCharaList().ToArray());
		Assert.Equal(3, p.GetQuestNum());
		EventParser.QuestData q = p.GetQuestData("1");
		Assert.Equal(new[] { "比利卡", "null", "hold", "位置" }, q._eventList.Select(e => e._charaNickName));
		EventParser.EventItem first = q._eventList[0];
		string nl = Environment.NewLine;
		Assert.Equal("你好" + nl + "世界" + nl + "!，好's", first._dialog);
		Assert.Equal(EventParser.CharaPosType.Center, first._charaPosType);
		Assert.Equal(2, first._windowType);
		Assert.Equal(80004, first._charaID);
		Assert.Equal(EventParser.CharaPosType.Left, q._eventList[1]._charaPosType);
		Assert.Equal(EventParser.CharaPosType.Max, q._eventList[3]._charaPosType);	// "l" is no position
		Assert.Equal("2", p.GetQuestName(1));	// an ending names the next scene
		Assert.Equal("1", p.GetQuestName(0));
		Assert.Equal(2, p.GetQuestIndex("2"));
		Assert.Equal("甲" + nl + "乙", p.GetQuestData(2)._eventList.Single()._dialog);	// nothing after <END>
		Assert.Equal("empty", p.GetQuestData("3")._tag);
		Assert.Equal("empty", p.GetQuestData(5)._tag);

		// commands: character commands in any case, the others exactly as written
		Assert.Equal(EventParser.Chara_CommandType.In, p.IsCharaCommand("IN"));
		Assert.Equal(EventParser.Chara_CommandType.SlideTo_C, p.IsCharaCommand("Slide_To_C"));
		Assert.Equal(EventParser.Normal_CommandType.FadeIn, p.IsNormalCommand("fadeIn"));
		Assert.Equal(EventParser.Normal_CommandType.Max, p.IsNormalCommand("fadein"));
		Assert.Equal(EventParser.Normal_CommandType.DarkAura, p.IsNormalCommand("dark_aura"));
		Assert.Equal(EventParser.SP_CommandType.SelectEnd, p.IsSpCommand("selectEnd"));
		Assert.Equal(EventParser.SP_CommandType.Max, p.IsSpCommand("Select"));
		Assert.Equal(EventParser.Tutorial_CommandType.HoldDrama, p.IsTutorialCommand("hold"));
		Assert.Equal(EventParser.Tutorial_CommandType.DisableInputExcept, p.IsTutorialCommand("disableInputExcept"));

		// the server's form: chapter N opening, "NE" ending, characters without duplicates
		EventParser d = new EventParser(new daDrama { dramaID = 7, chapter = 2, charaList = new[] { "勇者,7015,0", "勇者,7015,0", "坏行" },
			opening = new[] { "勇者,7015,一<c>二,L,0" }, ending = new[] { "勇者,7015,完<br>了,R,3" } });
		Assert.Equal(7, d.GetDramaID());
		Assert.Equal(2, d.GetChapterID());
		Assert.Equal(new object[] { 7015 }, d.GetCharaList().ToArray());
		Assert.Equal("一，二", d.GetQuestData("2")._eventList.Single()._dialog);
		EventParser.EventItem end = d.GetQuestData("2E")._eventList.Single();
		Assert.Equal("完" + nl + "了", end._dialog);
		Assert.Equal(3, end._windowType);
		Assert.Equal(0, new EventParser(new daDrama { charaList = new string[0], opening = new[] { "勇者,7015,一,L,0" } }).GetQuestNum());
	}

	// The player's boss smashed: entering the raid town says so; the player who fought it collects the
	// reward (/raid/record, the defeat bonus), one who did not only reads the log; either way it leaves
	// the list and the town.
	[Fact]
	public void Job15_SmashedBossGivesRewardOrLog()
	{
		Game.Boot();
		foreach (bool fought in new[] { true, false }) {
			FreshBoss(50000);
			SeqMap map = RaidTown(() => {
				FreshBoss(0);
				object s = Game.Get(Game.Server, "_s");
				if (fought) lock (s) ((IDictionary)Game.Get(s, "raidAttackers"))[DataManager.session.uid] = 50000;
			});
			Assert.Equal(fought ? "收取报酬" : "确认历史记录", RaidItem()._txtEndInfo.text);
			Assert.Equal("0/50000", RaidItem()._txtHP.text.Replace(" ", ""));
			Answer(Dialog("您所发现的魔神任务已结束"), true);
			PanelRaidBossWindow w = null;
			Game.Until(() => (w = Game.Find<PanelRaidBossWindow>()) != null && w._txtTitle.text == "讨伐报酬");
			Assert.False(w._nullSoulButtons.activeSelf);
			Assert.Equal("0/50000", w._txtBossHP.text);
			Assert.StartsWith("造成的伤害: ", w._txtMessage.text);
			Assert.Equal(fought, w._txtMessage.text.EndsWith("\n击败了古龙！"));
			w.SendMessage("OnClickClose");
			if (fought) Answer(Dialog("击败了古龙！"), true);
			Game.Until(() => State(map) == "AreaMap");
			Assert.Null(DataManager.raid.findRaidInfo(1));
		}
		FreshBoss(50000);
		WorldMap();
	}

	// The server refuses what the client's stale data allowed: souls spent elsewhere (104), the boss
	// defeated meanwhile (603: its record follows), souls already refilled (110: the attack goes on).
	[Fact]
	public void Job15_16_RaidEntryAndSoulRefillRefusals()
	{
		Game.Boot();
		FreshBoss(50000);
		SeqMap map = RaidTown();
		ServerSet("pwrRefillTime", Now());
		Game.Call(r => DataManager.accessor.updateAllData(r));
		foreach (DP_RESULT code in new[] { DP_RESULT.ERR_USER_NOT_ENOUGH_POWER, DP_RESULT.ERR_RAID_FINISHED }) {
			if (code == DP_RESULT.ERR_USER_NOT_ENOUGH_POWER) ServerSet("pwrRefillTime", Now() + 5 * 600);
			else { ServerSet("pwrRefillTime", Now()); ServerSet("raidHp", 0); }
			AttackWith("OnClickSoul1");
			DecideHelperAndParty();
			SystemWindow e = ErrorWindow();
			Assert.Equal(code == DP_RESULT.ERR_USER_NOT_ENOUGH_POWER ? "讨伐魔神所需的魂力不足。\n请重新选择。" : "魔神已全被击败了！", e._message.text);
			Assert.Equal(5, DataManager.user.player.powerNow);	// nothing spent
			CloseErrorWindow(e);	// back to the raid town: to the list, or to the smashed boss's record
			if (code == DP_RESULT.ERR_USER_NOT_ENOUGH_POWER) {
				Game.Until(() => State(map) == "SelectQuest" && Game.Find<PanelTown>().GetCurrentState() == PanelTown.LandmarkState.Update && RaidItem() != null);
			} else {
				Answer(Dialog("您所发现的魔神任务已结束"), true);
				PanelRaidBossWindow w = null;
				Game.Until(() => (w = Game.Find<PanelRaidBossWindow>()) != null && w._txtTitle.text == "讨伐报酬");
				w.SendMessage("OnClickClose");
				Game.Until(() => State(map) == "AreaMap");
			}
		}
		FreshBoss(50000);
		map = RaidTown();
		ServerSet("pwrRefillTime", Now() + 4 * 600);
		Game.Call(r => DataManager.accessor.updateAllData(r));
		ServerSet("pwrRefillTime", Now());
		int fruits = DataManager.user.player.item[(int)ItemCode.GUTS_01], stones = DataManager.user.player.soulStone;
		AttackWith("OnClickSoul3");
		Answer(Dialog("魂力不足"), true);
		SystemWindow full = ErrorWindow();
		Assert.StartsWith("由于魂力已完全恢复，", full._message.text);
		CloseErrorWindow(full);
		Game.Until(() => State(map) == "SelectHelper");
		Assert.Equal(fruits + stones, ((int[])ServerGet("item"))[(int)ItemCode.GUTS_01] + (int)ServerGet("soulStone"));	// nothing paid
		WorldMap();
	}

	// The item list of the options: a fruit refills AP (/user/recover_ap), the super fruit goes by
	// /item/use, and a refill the server finds needless (109) is refused with its own message.
	[Fact]
	public void Job16_ItemListRefillsApAndTellsWhenItIsFull()
	{
		Game.ToMap();
		ServerItemAtLeast((int)ItemCode.STAMINA_01, 2);
		ServerItemAtLeast((int)ItemCode.STAMINA_02, 1);
		ServerSet("stmRefillTime", Now() + 10 * 480);
		Game.Call(r => DataManager.accessor.updateAllData(r));
		SequenceManager.ChangeSequence("Option");
		Game.Settle("Option");
		Game.Find<PanelOption>().SelectMenu(Game.Find<PanelOption>()._objMenus[2]);
		Func<int, ItemListItem> row = id => UnityEngine.Object.FindObjectsOfType(typeof(ItemListItem)).Cast<ItemListItem>()
			.FirstOrDefault(i => !i.IsSoulStone() && i.GetItemId() == id);
		Game.Until(() => row(1) != null);
		int max = DataManager.user.player.staminaMax;
		Assert.Equal(max - 10, DataManager.user.player.staminaNow);

		int fruits = DataManager.user.player.item[(int)ItemCode.STAMINA_01], supers = DataManager.user.player.item[(int)ItemCode.STAMINA_02];
		row(1).SendMessage("OnTap");
		Answer(Dialog("（现在的AP " + (max - 10) + "/" + max + "）"), true);
		Game.Until(() => DataManager.user.player.item[(int)ItemCode.STAMINA_01] == fruits - 1);
		Assert.Equal(max, DataManager.user.player.staminaNow);
		Assert.Equal((fruits - 1) + "个", row(1)._txtNum.text);

		ServerSet("stmRefillTime", Now() + 5 * 480);
		ServerSet("feverLv", 1);
		ServerSet("feverEnd", Now() + 600);	// the cover event's fever on: the super fruit's dialog says so
		Game.Call(r => DataManager.accessor.updateAllData(r));
		row(4).SendMessage("OnTap");
		PanelCommonDialog sd = Dialog("超耐力果实要使用");
		Assert.Contains("进军机会中！", sd._messageText);
		Assert.DoesNotContain("未发生", sd._messageText);
		Answer(sd, true);	// /item/use?item=4
		Game.Until(() => DataManager.user.player.item[(int)ItemCode.STAMINA_02] == supers - 1);
		Assert.Equal(max, DataManager.user.player.staminaNow);

		ServerSet("feverEnd", 0);
		ServerSet("stmRefillTime", Now() + 5 * 480);
		Game.Call(r => DataManager.accessor.updateAllData(r));
		ServerSet("stmRefillTime", Now());	// refilled elsewhere meanwhile
		row(1).SendMessage("OnTap");
		Answer(Dialog("耐力果实要使用"), true);
		SystemWindow e = ErrorWindow();
		Assert.Equal("AP已达MAX，\n无法使用道具。", e._message.text);
		CloseErrorWindow(e);
		Assert.Equal(fruits - 1, ((int[])ServerGet("item"))[(int)ItemCode.STAMINA_01]);
		SequenceManager.ChangeSequence("Map");
		Game.Settle("Map");
	}
}
