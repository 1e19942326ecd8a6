using System.Linq;
using UnityEngine;
using Xunit;

// Jobs 10-14 (map navigation, route treasure, quest start, battle, reward) and the battle's rules.
public class MapBattleTests
{
	static string MapState() { return Game.Get(Game.Find<SeqMap>(), "_state").ToString(); }

	// The Map scene freshly built at the world map.
	static void ToWorld()
	{
		Game.ToMap();
		if (SeqMap._currentMapType != SeqMap.MapType.World) {
			SeqMap old = Game.Find<SeqMap>();
			SeqMap.ClearMapStaticValues();
			SequenceManager.ChangeSequence("Map");
			Game.Until(() => Game.Find<SeqMap>() != null && Game.Find<SeqMap>() != old);
			Game.Settle("Map");
		}
		Game.Until(() => MapState() == "WorldMap");
	}

	// World map -> area 1 (its first button) -> town (the landmark's tap).
	static PanelTown ToTown(int place)
	{
		ToWorld();
		Game.Send("SelectArea", "_areaButtons0");
		Game.Until(() => MapState() == "AreaMap" && !Game.Find<PanelAreaMap>().IsLoadingTexture());
		GameObject.Find("Landmark_" + place).SendMessage("Tap");
		Game.Until(() => MapState() == "SelectQuest" && Game.Find<PanelTown>().GetCurrentState() == PanelTown.LandmarkState.Update);
		return Game.Find<PanelTown>();
	}

	static QuestListItem[] QuestItems()
	{
		return Object.FindObjectsOfType(typeof(QuestListItem)).Cast<QuestListItem>().ToArray();
	}

	static int QuestId(QuestListItem q) { return ((QuestDigest)Game.Get(q, "_questDigest")).quest_id; }

	[Fact]
	public void Job10_WorldAreaAndTownNavigationGoesInAndBackOut()
	{
		ToWorld();
		int place = OpenQuests().First().place_id;	// a town that has quests
		PanelTown town = ToTown(place);
		Assert.Equal(1, SeqMap._currentAreaID);
		Assert.Equal(place, SeqMap._currentTownID);
		Assert.Equal(SeqMap.MapType.Town, SeqMap._currentMapType);
		PanelAreaMap area = Game.Find<PanelAreaMap>();
		Assert.Equal("起始平原", area._areaName.text);
		Assert.Equal(new[] { 1, 2, 3 }, new[] { 1, 2, 3 }.Where(p => area.GetLandmarkIcon(p) != null));
		Assert.Equal(LandmarkIcon.OpenState.Open, area.GetLandmarkIcon(place).GetState());
		Assert.Equal(DataManager.map.getAreaInfo(1).getPlace(place).name, town._placeName.text);
		// the town lists exactly the current quests of its place
		int[] here = DataManager.map.getAreaInfo(1).getPlace(place).getQuests().Select(q => q.quest_id).OrderBy(i => i).ToArray();
		Assert.Equal(here, QuestItems().Select(QuestId).OrderBy(i => i).ToArray());

		Game.Send("OnTapExit");
		Game.Until(() => MapState() == "AreaMap");
		Assert.Equal(-1, SeqMap._currentTownID);
		Assert.Equal(place, PlayerPrefs.GetInt("LastFrom1"));
		BackKey();	// through the exit button
		Game.Until(() => MapState() == "WorldMap");
		Assert.Equal(-1, SeqMap._currentAreaID);
		Assert.Equal(SeqMap.MapType.World, SeqMap._currentMapType);
	}

	// A quest played and won through the game's own calls, without the battle scene.
	static void Win(QuestDigest q)
	{
		DP_RESULT? entry = null, result = null;
		DataManager.accessor.questEntry(r => entry = r, q.type, q.quest_id);
		Game.Until(() => entry != null);
		Assert.Equal(DP_RESULT.OK, entry);
		DataManager.accessor.battleResult((r, e) => result = r, BattleResult.WIN);
		Game.Until(() => result != null);
		Assert.Equal(DP_RESULT.OK, result);
		DataManager.quest.updateMap();
	}

	// The back key once nothing blocks it (the log-in's news and bonus dialogs, if still open, take it first).
	static void BackKey()
	{
		if (Game.Find<PanelWebDialog>() != null) Game.Find<PanelWebDialog>().SendMessage("OnClickClose");
		Game.Until(() => {
			if (DialogUp()) Press(true);
			return Game.Find<PanelWebDialog>() == null && !DialogUp() && !SequenceManager.GetBlockFlag() && SequenceManager.GetTransitionState() == LoadingTransition.TransitionState.Max;
		});
		Game.Find<AppInit>().OnAndroidKeyDown("");
	}

	[Fact]
	public void Job11_RouteTreasureIsFetchedAndOpensTheNextPlace()
	{
		ToWorld();
		// the main story up to the route quest 210003, its battle won, its box still on the route
		for (int i = 0; i < 3 && (DataManager.quest.findCurrent(210003) == null || DataManager.quest.findCurrent(210003).stepNow == 0); i++)
			Win(DataManager.quest.getDigestProgress(DataManager.quest.findCurrent(210003) == null ? 210002 : 210003));
		Assert.Equal(1, DataManager.quest.getDigestProgress(210003).stepCurrent);
		ToWorld();
		int money = DataManager.user.player.money;
		Game.Send("SelectArea", "_areaButtons0");
		Game.Until(() => MapState() == "AreaMap" && !Game.Find<PanelAreaMap>().IsLoadingTexture());
		PanelAreaMap area = Game.Find<PanelAreaMap>();
		Assert.Equal(LandmarkIcon.OpenState.InfoOnly, area.GetLandmarkIcon(2).GetState());
		TargetIcon box = GameObject.Find("TargetIcon_1_2_1").GetComponent<TargetIcon>();
		Assert.Equal(RouteStepType.Treasure, box.GetTargetType());
		Assert.Equal(TargetIcon.TargetState.Active, box.GetState());
		box.SendMessage("OnTap");
		// the box opens, its item is shown until the player taps
		Game.Until(() => MapState() == "ItemGetEffect" && Game.Get(Game.Find<PanelGetItem>(), "_state").ToString() == "TapWait");
		Game.Find<PanelGetItem>().SendMessage("Tap");

		// /quest/treasure: the box's gold, the route's last step done, the next place open
		Game.Until(() => MapState() == "AreaMap" && area.GetCurrentState() == PanelAreaMap.AreaMapState.Update);
		Assert.Equal(TreasureKind.gold, DataManager.map.lastRouteTreasure.type);
		Assert.Equal(money + 300, DataManager.user.player.money);
		Assert.Null(DataManager.quest.findCurrent(210003));
		Assert.Equal(LandmarkIcon.OpenState.Open, area.GetLandmarkIcon(2).GetState());
		Assert.True(DataManager.quest.getNewCampaignQuestList().Count(id => id == 100001) <= 1);	// the campaign 210002 opened is new once
		ToWorld();
	}

	[Fact]
	public void Job12_QuestHelperAndPartyChosenStartTheQuest()
	{
		ToWorld();
		Parties(1, DataManager.user.player.forms[0].mainForm[0]);	// party II gets a leader: the party check has two pages
		ToTown(OpenQuests().First().place_id);
		// the cheapest quest of the town
		QuestListItem item = QuestItems().OrderBy(q => ((QuestDigest)Game.Get(q, "_questDigest")).stamina).First();
		QuestDigest quest = (QuestDigest)Game.Get(item, "_questDigest");
		EnsureAP(quest.stamina);
		int stamina = DataManager.user.player.staminaNow;
		item.SendMessage("Execute");
		Game.Until(() => MapState() == "SelectHelper" && GameObject.Find("HelperInfoItem 00") != null);

		// /user/help: friends first, then the others
		PanelHelperSelect select = Game.Find<PanelHelperSelect>();
		HelperInfoItem[] helpers = Object.FindObjectsOfType(typeof(HelperInfoItem)).Cast<HelperInfoItem>().OrderBy(h => h.name).ToArray();
		Assert.Equal(DataManager.battle.helper.Length, helpers.Length);
		Assert.Equal(helpers.Select(h => !h.GetHelperInfo().isFriend), helpers.Select(h => !h.GetHelperInfo().isFriend).OrderBy(b => b));
		FriendInfo helper = helpers[0].GetHelperInfo();
		helpers[0].SendMessage("OnClickIcon");	// the helper's character info, Back returns to the helpers
		Game.Until(() => select.GetState() == PanelHelperSelect.eHelperSelectState.CheckChara);
		BackKey();
		Game.Until(() => select.GetState() == PanelHelperSelect.eHelperSelectState.SelectHelper);
		helpers[0].SendMessage("OnClickPanel");
		Assert.Equal(PanelHelperSelect.eHelperSelectState.CheckParty, select.GetState());
		PanelPartyCheck party = Game.Find<PanelPartyCheck>();
		// a leftward swipe that begins on the first page's info panel turns to party II
		Vector2 info = Player.Seen("PartySelItem_0/InfoPanel").Value;
		Player.Drag(info, new Vector2(info.x - 100f, info.y));
		int form = (int)Game.Get(party, "_curPartyIdx");
		Assert.Equal(1, form);
		party.SendMessage("OnClickDecide");

		// /quest/entry: the AP paid, the helper and party kept, the battle's waves held
		Game.Until(() => Game.Scene != "Map");
		Assert.Equal(stamina - quest.stamina, DataManager.user.player.staminaNow);
		Assert.Equal(helper.uid, DataManager.battle.selectedHelper.uid);
		Assert.Equal(form, DataManager.battle.partyIdx);
		Assert.NotEmpty(DataManager.battle.eneset);
		Assert.Equal(quest.quest_id, DataManager.quest.lastPlayedQuest.quest_id);
		Assert.Equal(DataManager.battle.hasDrama ? "Event" : "Battle", Game.Scene);
		ToWorld();
		Parties(1, -1);
		PlayerPrefs.SetInt("BattlePartyIdx", 0);
	}

	// The parties saved with party i's leader set to card idx (-1: none).
	static void Parties(int i, long idx)
	{
		PartyForm[] forms = DataManager.user.player.forms.Select(f => f.DeepCopy()).ToArray();
		forms[i].mainForm[0] = idx;
		Call(r => DataManager.accessor.setParties(r, DataManager.user.player.nowFormIdx, forms, null, null));
	}

	// The open places' current quests, cheapest first.
	static QuestDigest[] OpenQuests()
	{
		return DataManager.map.getAreaInfo(1).places.Where(p => p.enable).SelectMany(p => p.getQuests() ?? new QuestDigest[0]).OrderBy(q => q.stamina).ThenBy(q => q.quest_id).ToArray();
	}

	static void Call(System.Action<System.Action<DP_RESULT>> call)
	{
		Assert.Equal(DP_RESULT.OK, Game.Call(call));
	}

	// AP refilled (as SeqMap.RecoverAP does, a fruit before stones) when short of a quest's cost.
	static void EnsureAP(int cost)
	{
		if (DataManager.user.player.staminaNow < cost)
			Call(r => DataManager.accessor.recoverAP(r, DataManager.user.player.item[(int)ItemCode.STAMINA_01] > 0 ? ITEMUSE_TYPE.USE_ITEM : ITEMUSE_TYPE.USE_STONE));
	}

	static BattleManager Battle() { return Game.Find<BattleManager>(); }

	static System.Collections.Generic.List<CharaBehavior> Charas(eCharaType type)
	{
		return ((System.Collections.Generic.List<CharaBehavior>)Game.Get(Battle(), "_aChara")).Where(c => c._type == type && c._isActive && c.IsAlive()).ToList();
	}

	// The cheapest open quest entered as SeqMap.ExecQuest does, then the Battle scene up to its first enemies.
	static QuestDigest StartBattle()
	{
		ToWorld();
		QuestDigest q = OpenQuests().First();
		EnsureAP(q.stamina);
		DataManager.battle.selectedHelper = null;
		Call(r => DataManager.accessor.questEntry(r, q.type, q.quest_id));
		SequenceManager.ChangeSequence("Battle");
		Game.Until(() => Game.Scene == "Battle" && Battle() != null && Battle().GetBattleSequence() == BattleManager.eBattleSeq.Battle && Charas(eCharaType.ENEMY).Count > 0);
		return q;
	}

	// The OK (or, with ok false, the cancel) button of the dialog that is up.
	static void Press(bool ok)
	{
		Game.OpenDialog("").SendMessage(ok ? "OnClickOK" : "OnClickCancel");
	}

	static bool DialogUp()
	{
		return Game.OpenDialog("") != null;
	}

	[Fact]
	public void Job13_BattleIsLostContinuedThenWonAndReported()
	{
		QuestDigest quest = StartBattle();
		BattleManager battle = Battle();
		// the battle's own control: a player dragged onto an enemy is sent at it
		CharaBehavior player = Charas(eCharaType.PLAYER)[0], enemy = Charas(eCharaType.ENEMY)[0];
		Camera cam = CameraManager.Get().GetCamera();
		System.Func<CharaBehavior, Vector3> body = c => cam.WorldToScreenPoint(c._bodyTransform.collider.bounds.center);
		FingerGestures.Drag(body(player), body(enemy));
		Assert.Same(enemy, Game.Get(player, "_enemyTarget"));
		// one dragged onto the ground (seen below the field, a cell's point at height z - 4.5) walks to that cell; beside the field, to none
		Vector3 cell = GroundManager.GetPos(GroundManager.GetGroundX(player._transform.position.x), player._transform.position.z < 1.5f ? 2 : 0);
		FingerGestures.Drag(body(player), cam.WorldToScreenPoint(cell + new Vector3(0f, cell.z - 4.5f, 0f)));
		Assert.Equal(cell, player._moveTarget);
		Game.Until(() => Mathf.Abs(player._transform.position.x - cell.x) + Mathf.Abs(player._transform.position.z - cell.z) < 0.01f, 10);
		FingerGestures.Drag(body(player), new Vector2(10f, -2f));
		Assert.Equal(cell, player._moveTarget);
		foreach (CharaBehavior p in Charas(eCharaType.PLAYER)) FingerGestures.Drag(body(p), body(p));	// a fighter dragged onto itself shows its range there
		int revival = DataManager.user.player.item[(int)ItemCode.REVIVAL_01], stones = DataManager.user.player.soulStone;

		// the party wiped out (as a trap's hit does): the lose panel offers the continue, a revival item before stones
		Game.Until(() => {	// the reserve that steps in falls too
			foreach (CharaBehavior p in Charas(eCharaType.PLAYER)) CharaBehavior.AttackOther(eDamageType.Force, p, 99999, 0, 0);
			return battle.GetBattleSequence() == BattleManager.eBattleSeq.ResultLose && DialogUp();
		});
		Press(true);
		Game.Until(() => battle.GetBattleSequence() == BattleManager.eBattleSeq.Battle);
		Assert.Equal(1, battle.GetContinueCount());
		Assert.Equal(revival > 0 ? revival - 1 : revival, DataManager.user.player.item[(int)ItemCode.REVIVAL_01]);
		Assert.Equal(revival > 0 ? stones : stones - 1, DataManager.user.player.soulStone);
		Assert.All(Charas(eCharaType.PLAYER), p => Assert.Equal(p._param.hpMax, p._param.hp));
		// the hero (a mana hunter) fells an enemy: a mana gem drops where it fell
		var mana = (System.Collections.Generic.List<ManaIcon>)Game.Get(InterfaceManager.Get().GetManaGagePanel(), "_manaList");
		Game.Until(() => Charas(eCharaType.PLAYER).Any(c => c._param.cid == 7015) && Charas(eCharaType.ENEMY).Count > 0);
		int gems = mana.Count;
		Charas(eCharaType.PLAYER).First(c => c._param.cid == 7015).Attack(eDamageType.Normal, Charas(eCharaType.ENEMY).First(), 99999, 0f, 0);
		Assert.Equal(gems + 1, mana.Count);

		// the waves fought to the end: /quest/result, the result panel, then the next scene
		int exp = DataManager.user.player.exp, money = DataManager.user.player.money;
		Game.Until(() => battle.GetBattleSequence() == BattleManager.eBattleSeq.ResultWin && DialogUp(), 120);
		Assert.True(EnemyManager.Get().IsEnemyEmpty());
		Assert.Empty(Charas(eCharaType.ENEMY));
		daBattleEarning earning = DataManager.battle.earning;
		Assert.Equal(exp + earning.exp, DataManager.user.player.exp);
		Assert.True(DataManager.user.player.money >= money + earning.gold);
		// each enemy's box that fell is earned; a card among them is shown on the Reward scene
		Assert.NotEmpty(earning.treasure);
		Assert.Equal(battle.GetTreasureNum(), earning.treasure.Length);
		Press(true);
		Game.Until(() => Game.Scene != "Battle");
		Assert.Equal(earning.card.Length > 0 ? "Reward" : DataManager.battle.hasEndingDrama ? "Event" : "Map", Game.Scene);
		Assert.Equal(quest.quest_id, DataManager.quest.lastPlayedQuest.quest_id);
		ToWorld();
	}

	[Fact]
	public void Job14_RewardScreenShowsEachCardThenTheListAndGoesBack()
	{
		ToWorld();
		// the cards a server answer appended, as DataAccessor collects them
		CardInfo card = DataManager.user.player.card[1];
		SeqReward.CreateNewCardList();
		SeqReward.AddCardList(card);
		SequenceManager.ChangeSequence("Reward");
		Game.Until(() => Game.Scene == "Reward" && Game.Find<SeqReward>() != null);
		SeqReward reward = Game.Find<SeqReward>();
		RewardedCard shown = reward._rewardedCard;
		Game.Until(() => Game.Get(reward, "_state").ToString() == "CardWait");
		Assert.Equal(card.ID, shown.GetCharaID());
		Assert.NotNull(shown.GetCardTexture());
		Player.Tap();
		Game.Until(() => Game.Get(reward, "_state").ToString() == "List");
		Assert.True(Game.Find<PanelGetCardList>().gameObject.activeSelf);
		Game.Find<PanelGetCardList>().SendMessage("OnTapOK");
		Game.Until(() => Game.Scene == "Map");
		Assert.Equal(0, SeqReward.GetCardListNum());
		Game.Settle("Map");
	}

	static CardInfo Card(int id) { return DataManager.user.player.card.First(c => c.ID == id); }

	[Fact]
	public void Rules_BattleParamAbilitiesAndScaling()
	{
		Game.ToMap();
		// the hero's skills: 1001 always x1.1, 1002 x1.3 at 30 % HP or less
		var own = new BattleParam();
		own.CreatePlayer(Card(7015), false, false);
		Assert.Equal(1.1f, own.GetAbilityAttack(eCharaType.ENEMY, null), 4);
		own.hp = own.hpMax * 3 / 10;
		Assert.Equal(1.1f * 1.3f, own.GetAbilityAttack(eCharaType.ENEMY, null), 4);
		// a helper brings his abilities only as a friend
		var stranger = new BattleParam();
		stranger.CreatePlayer(Card(7015), true, false);
		Assert.False(stranger.haveAbility(ABILITY_TYPE.Always));
		Assert.Equal(1f, stranger.GetAbilityAttack(eCharaType.ENEMY, null), 4);
		var friend = new BattleParam();
		friend.CreatePlayer(Card(7015), true, true);
		Assert.Equal(1.1f, friend.GetAbilityAttack(eCharaType.ENEMY, null), 4);
		// of two abilities of one type, GetAbility gives the first and GetAbilityLast (the wave bonus's) the last
		int[] skills = Card(7015).skillid;
		Card(7015).skillid = new[] { 1001, 1004 };	// both always hold
		var twice = new BattleParam();
		twice.CreatePlayer(Card(7015), false, false);
		Card(7015).skillid = skills;
		Assert.Equal(1001, twice.GetAbility(ABILITY_TYPE.Always, null).skillid);
		Assert.Equal(1004, twice.GetAbilityLast(ABILITY_TYPE.Always).skillid);

		// attack is a tenth of the card's, half again for a character of the quest played (not for a stranger)
		QuestDigest last = DataManager.quest.lastPlayedQuest;
		DataManager.quest.enterQuest(110001);	// relation_id 1001
		var archer = new BattleParam();
		archer.CreatePlayer(Card(1001), false, false);
		var lent = new BattleParam();
		lent.CreatePlayer(Card(1001), true, false);
		DataManager.quest.enterQuest(last == null ? -1 : last.quest_id);
		Assert.Equal((int)(Card(1001).ATK * 1.5f * 0.1f), archer.atk);
		Assert.Equal((int)(Card(1001).ATK * 0.1f), lent.atk);
		Assert.Equal(Card(1001).HP, archer.hpMax);
		// walk speed x1.2 while unhurt (skill 1003)
		Assert.Equal(1.2f, archer.GetAbilityWalkSpeed(eCharaType.ENEMY), 4);
		archer.hp--;
		Assert.Equal(1f, archer.GetAbilityWalkSpeed(eCharaType.ENEMY), 4);
		// kill bonuses: attack and move capped at 2, defence floored at 0.5
		archer.AddSkillBonus(0.7f, 0.2f, 0.3f);
		archer.AddSkillBonus(0.7f, 0.2f, 0.3f);
		Assert.Equal(2f, archer.skillAtkRate, 4);
		Assert.Equal(1.4f, archer.skillMovRate, 4);
		Assert.Equal(0.5f, archer.skillDefRate, 4);

		// an enemy: the master values scaled by the wave's percentages and the battle's strength
		float strength = DataManager.battle.rule != null ? DataManager.battle.rule.strength : 1f;
		var goblin = new BattleParam();
		goblin.CreateEnemy(new EnemyInfo { eneid = 90001, attack = 150, hp = 200 });
		Assert.Equal((int)((int)((int)(400 * 0.1f) * 1.5f) * strength), goblin.atk);
		Assert.Equal((int)((int)(600 * 2f) * strength), goblin.hpMax);
		Assert.Equal(goblin.hpMax, goblin.hp);
		Assert.False(goblin.isRaidBoss);
		var boss = new BattleParam();
		boss.CreateEnemy(new EnemyInfo { eneid = 90001, attack = 100, hp = 100, hpCrnt = 123, hpMax = 5000 });
		Assert.True(boss.isRaidBoss);
		Assert.Equal(123, boss.hp);
		Assert.Equal(5000, boss.hpMax);
		// a character without a skill list (the list's check after the active skill allows it) is still made
		charaParameter data = DataManager.chara.get(90001);
		int[] ids = data.skillid;
		data.skillid = null;
		var plain = new BattleParam();
		try { plain.CreateEnemy(new EnemyInfo { eneid = 90001, attack = 100, hp = 100 }); } finally { data.skillid = ids; }
		Assert.Equal(0, plain.atvSkillID);
		Assert.False(plain.haveAbility(ABILITY_TYPE.Always));
	}

	[Fact]
	public void Rules_DamageHealingAndStatusAsTheBattleComputesThem()
	{
		StartBattle();
		CharaBehavior p = Charas(eCharaType.PLAYER).First(), e = Charas(eCharaType.ENEMY).First();
		e._param.guardRate = 0f;	// no chance guard
		e._param.defphysics = 0.8f;
		e._param.defmagic = 0.5f;
		e._param.weakFlag = 0;
		p._param.weaponFlag = 0;
		// one hit of the given damage, flags and element rate (type 1: critical), checked against the rules' chain
		System.Action<int, int, float, int> hit = (damage, flag, rate, type) => {
			e._param.hp = e._param.hpMax;
			float atk = p._param.GetAbilityAttack(p._type, e), def = e._param.GetAbilityDefence(e._type, p);
			int a = Mathf.FloorToInt(damage * (type == 1 ? 1.5f : 1f));
			a = Mathf.FloorToInt(a * atk);
			if (p._charaStatus._boneTime > 0) a = (int)(a * 0.5f);
			a = (int)(a * p._charaStatus.GetSupportAttack()) + p._param.weaponAtk;
			int c = Mathf.Max(Mathf.FloorToInt(a * def) - e._param.guardBonus, 1);
			float rate2 = type == 1 ? 1f : Constants.GetAttackFlag(flag, ATTACK_FLAG.ISMAGIC) ? e._param.defmagic : e._param.defphysics;
			p.Attack(type == 1 ? eDamageType.Critical : eDamageType.Normal, e, damage, 0f, flag);
			Assert.Equal(Mathf.FloorToInt(c * rate * rate2), e._param.hpMax - e._param.hp);
		};
		int F(ATTACK_FLAG f) { return Constants.AddAttackFlag(0, f); }

		hit(100, 0, 1f, 0);	// physical: physical defence
		hit(100, F(ATTACK_FLAG.ISMAGIC), 1f, 0);	// magic: magic defence
		hit(100, 0, 1f, 1);	// critical: x1.5, no defence
		hit(100, F(ATTACK_FLAG.FIRE), 1f, 0);
		e._param.weakFlag = 1 << (int)WEAK_FLAG.FIRE | 1 << (int)WEAK_FLAG.ICE;
		hit(100, F(ATTACK_FLAG.FIRE), 2f, 0);	// weak to the element: x2
		hit(100, F(ATTACK_FLAG.FIRE) | F(ATTACK_FLAG.ICE), 2f, 0);	// fire and ice together: one of them counts
		e._param.weakFlag = 0;
		hit(100, F(ATTACK_FLAG.FREEZE), 1f, 0);
		Assert.Equal(10f, e._charaStatus._stopTime, 3);
		hit(100, 0, 1.3f, 0);	// frozen: x1.3, and the next plain hit thaws
		Assert.Equal(0f, e._charaStatus._stopTime);
		e._charaStatus.SetBone(30f, 0);	// bone is for players only
		Assert.Equal(0f, e._charaStatus._boneTime);
		p._charaStatus.SetBone(30f, 0);
		hit(100, 0, 1f, 0);	// a boned attacker hits at half
		p._charaStatus.SetBone(0f, 0);

		// poison: 15 ticks of 5 % HP every 4.2 s, cured by a heal with the poison flag; healing stops at full HP
		hit(100, F(ATTACK_FLAG.POISON), 1f, 0);
		Assert.Equal(15, e._charaStatus._poisonNum);
		Assert.Equal((int)(e._param.hpMax * 0.05f), e._charaStatus._poisonDamage);
		Assert.Equal(4.2f, e._charaStatus._poisonTimeMax, 3);
		e._param.hp = e._param.hpMax - 10;
		e.Heal(50, F(ATTACK_FLAG.POISON), false);
		Assert.Equal(e._param.hpMax, e._param.hp);
		Assert.Equal(0, e._charaStatus._poisonNum);
		// slow: half speed for 60 s, unless a support makes the target resist it (which also ends it)
		hit(100, F(ATTACK_FLAG.SLOW), 1f, 0);
		Assert.Equal(e._param.GetAbilityWalkSpeed(e._type) * 0.5f, e._charaStatus._walkRate, 4);
		Assert.Equal(60f, e._charaStatus._slowTime, 3);
		e._charaStatus.SetSupport(null, 0f, 0f, F(ATTACK_FLAG.SLOW), 0, 30f);
		hit(100, F(ATTACK_FLAG.SLOW), 1f, 0);
		Assert.Equal(0f, e._charaStatus._slowTime);
		Assert.Equal(1f, e._charaStatus._slowRate);

		// a character-type ability: the mage's (skill 1005) x1.3 against goblins only
		var mage = new BattleParam();
		mage.CreatePlayer(Card(1002), false, false);
		e._param.genderType = GENDER_TYPE.Goblin;
		Assert.Equal(1.3f, mage.GetAbilityAttack(eCharaType.ENEMY, e), 4);
		e._param.genderType = GENDER_TYPE.Bone;
		Assert.Equal(1f, mage.GetAbilityAttack(eCharaType.ENEMY, e), 4);
		ToWorld();
	}
}
