// Stand-in for the game's server (not the real game): the one player's state in memory, the master data
// beside it (Data/*.json, embedded) and the data nodes the client's DataAccessor.processServerData reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	// RES_TYPE / RES_PROC values of the client's HttpPacketData.cs
	static class Res
	{
		public const int USER_DATA = 0, CARD_LIST = 1, ITEM_LIST = 2, FRIEND_LIST = 3, PLACE_LIST = 4,
			MAIN_QUEST_LIST = 5, CHARA_QUEST_LIST = 6, OTHER_QUEST_LIST = 7, HELP_LIST = 8, FRIEND_OFFERED_LIST = 9,
			RAID_BOSS_LIST = 10, GET_CARD_ID = 11, TMP_DATA = 12, PRESENT_LIST = 13, GAME_DATA = 14, STONE_CNT = 15,
			EVENT_USER_DATA = 17, RAID_USER_DATA = 18, USER_PARAM = 19, USER_DECK = 20;
		public const int REPLACE = 0, OVERRIDE = 1, APPEND = 2, REMOVE = 3;
	}

	sealed class Card
	{
		public long idx;
		public int id, lv = 1, exp, dexp, limit_break;
		public bool locked, is_new;
	}

	sealed class QuestCur
	{
		public int id, type, stepNow, treasure;
		public bool isNew;
	}

	sealed class Present
	{
		public int idx;
		public JsonObject info;	// title, text, name, data (ItemDetail)
	}

	sealed class State
	{
		// ---- master data (Data/*.json) ----
		public static JsonObject Data(string name)
		{
			using Stream s = typeof(State).Assembly.GetManifestResourceStream("GameServer.Data." + name + ".json");
			return (JsonObject)JsonNode.Parse(s);
		}

		public readonly JsonObject Const = Data("const"), Game = Data("game");
		readonly Dictionary<int, JsonObject> _chara = new Dictionary<int, JsonObject>();
		readonly Dictionary<int, JsonObject> _quest = new Dictionary<int, JsonObject>();
		readonly Dictionary<int, int> _questType = new Dictionary<int, int>();

		public State()
		{
			foreach (JsonNode c in Data("charainfo")["charainfo"].AsArray()) _chara[(int)c["cid"]] = (JsonObject)c;
			JsonArray lists = Data("questdigest")["questdigest"].AsArray();
			for (int t = 0; t < lists.Count; t++) {
				foreach (JsonNode q in lists[t].AsArray()) { _quest[(int)q["quest_id"]] = (JsonObject)q; _questType[(int)q["quest_id"]] = t; }
			}
			Reset();
		}

		public JsonObject Chara(int cid) { return _chara.TryGetValue(cid, out JsonObject c) ? c : null; }
		public JsonObject Quest(int qid) { return _quest.TryGetValue(qid, out JsonObject q) ? q : null; }
		public int QuestType(int qid) { return _questType.TryGetValue(qid, out int t) ? t : -1; }
		public IEnumerable<int> QuestsOf(int cid)
		{
			return _quest.Values.Where(q => q["relation_id"].AsArray().Any(x => (int)x == cid)).Select(q => (int)q["quest_id"]);
		}
		public JsonObject Battle(int qid) { return Game["battles"][qid.ToString()] as JsonObject; }
		public JsonObject Other(int uid) { return Game["others"].AsArray().FirstOrDefault(o => (int)o["uid"] == uid) as JsonObject; }
		public int ConstInt(string key) { return (int)Const[key]; }

		// the clock runs from GAME_SERVER_CLOCK (a UTC time such as 14:59:00 or 2026-12-14T14:59:00Z) when that is set
		static readonly long Shift = string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_SERVER_CLOCK")) ? 0
			: DateTimeOffset.Parse(Environment.GetEnvironmentVariable("GAME_SERVER_CLOCK"), System.Globalization.CultureInfo.InvariantCulture,
				System.Globalization.DateTimeStyles.AssumeUniversal).ToUnixTimeSeconds() - DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		public static int Now { get { return (int)(DateTimeOffset.UtcNow.ToUnixTimeSeconds() + Shift); } }

		// ---- the player ----
		public bool Exists;
		public string Sid = "";
		public int uid, lv, exp, dexp, staminaMax, stmRefillTime, powerMax, pwrRefillTime, costMax, cardMax, friendMax;
		public int tutorial, soulStone, clientFlag, optionFlag, nowFormIdx, presentSeq, passValid;
		public string open_id, name, heroName, account, password;
		public long cardIdx;
		public int[] item = new int[15];
		public List<Card> cards = new List<Card>();
		public long[][] forms;	// 5 parties: 4 main + 2 sub
		public List<int> friends, offered, sent, ownedCard, finished;
		public List<Present> presents;
		public SortedDictionary<int, QuestCur> quests;
		public SortedSet<int> places;
		public HashSet<string> usedCodes;
		public Dictionary<int, int> bought;
		public int raidHp, raidSmash, coverPoint;	// coverPoint -1: the cover event not joined yet
		public int feverLv, feverEnd;	// the cover event's fever: its level, running until feverEnd
		public Dictionary<int, int> raidAttackers;
		public int entryQid, entryFid, entryPt, entryStep;	// last /quest/entry (0 = none), the tutorial step it played (-1 = none)
		public JsonObject entryBattle;
		public bool entryRaid;
		public int bonusDay, bonusDays;	// the game day of the last log-in bonus, the days in a row it was given
		public Dictionary<int, int> lent;	// friend uid: when it last borrowed the player's leader
		Dictionary<int, string> _sentQuests = new Dictionary<int, string>();	// the quests the client holds, as last sent

		public void Reset()
		{
			JsonObject p = (JsonObject)Game["player"];
			int now = Now;
			Exists = false;
			uid = (int)p["uid"]; open_id = (string)p["open_id"]; name = (string)p["name"]; heroName = name;
			lv = 1; exp = 0; dexp = 0; tutorial = 0; clientFlag = 0; optionFlag = 0; nowFormIdx = 0;
			staminaMax = (int)p["staminaMax"]; powerMax = (int)p["powerMax"]; costMax = (int)p["costMax"];
			cardMax = (int)p["cardMax"]; friendMax = (int)p["friendMax"]; soulStone = (int)p["soulStone"];
			stmRefillTime = now; pwrRefillTime = now;
			item = p["item"].AsArray().Select(x => (int)x).ToArray();
			cards = new List<Card>();
			foreach (JsonNode c in p["card"].AsArray()) {
				cards.Add(new Card { idx = (long)c["idx"], id = (int)c["id"], lv = (int)c["lv"] });
			}
			cardIdx = cards.Max(c => c.idx);
			forms = new long[5][];
			for (int i = 0; i < 5; i++) forms[i] = new long[] { -1, -1, -1, -1, -1, -1 };
			long[] m = p["mainForm"].AsArray().Select(x => (long)x).ToArray(), s = p["subForm"].AsArray().Select(x => (long)x).ToArray();
			Array.Copy(m, forms[0], 4); Array.Copy(s, 0, forms[0], 4, 2);
			friends = p["friends"].AsArray().Select(x => (int)x).ToList();
			offered = p["offered"].AsArray().Select(x => (int)x).ToList();
			sent = new List<int>();
			ownedCard = cards.Select(c => c.id).Distinct().ToList();
			finished = new List<int>();
			presents = new List<Present>();
			presentSeq = 0;
			foreach (JsonNode pr in p["presents"].AsArray()) AddPresent((JsonObject)pr.DeepClone());
			quests = new SortedDictionary<int, QuestCur>();
			AddQuest(210001);
			AddQuest(110001);
			AddQuest((int)Game["cover"]["quest"]);
			places = new SortedSet<int> { 1 };
			account = (string)p["account"]; password = (string)p["password"]; passValid = now + 7 * 86400;
			usedCodes = new HashSet<string>();
			bought = new Dictionary<int, int>();
			JsonNode boss = Game["raid"]["boss"];
			raidHp = (int)boss["hp"]; raidSmash = 0;
			raidAttackers = new Dictionary<int, int>();
			coverPoint = -1;
			feverLv = 0; feverEnd = 0;
			entryQid = 0;
			bonusDay = -1; bonusDays = 0;
			lent = new Dictionary<int, int>();
		}

		public void AddQuest(int qid)
		{
			if (Quest(qid) == null || quests.ContainsKey(qid) || finished.Contains(qid)) return;
			quests[qid] = new QuestCur { id = qid, type = QuestType(qid), isNew = true };
		}

		// a cleared quest leaves the current list and opens the next ones (Data/game.json battles)
		public void FinishQuest(int qid)
		{
			if (!quests.Remove(qid)) return;
			finished.Add(qid);
			JsonObject b = Battle(qid);
			if (b == null) return;
			foreach (JsonNode n in b["next"].AsArray()) AddQuest((int)n);
			if (b["open_place"] != null) places.Add((int)b["open_place"]);
		}

		// ---- the tutorial (Data/game.json tutorial): the quest, drama and battle of each step that plays one ----
		public JsonObject TutorialStep(int step) { return Game["tutorial"]["steps"][step.ToString()] as JsonObject; }

		// the tutorial reaches a step: the quest it plays opens; past the reserve's step the reserve is filled; its end opens the main story
		public void SetTutorial(int step)
		{
			tutorial = step;
			if (TutorialStep(step)?["quest"] is JsonNode q) AddQuest((int)q);
			if (step > 14 && forms[0][4] < 0 && FreeCard() is Card c) forms[0][4] = c.idx;
			if (step <= 20) return;
			foreach (JsonNode t in Game["tutorial"]["steps"].AsObject().Select(kv => kv.Value)) quests.Remove((int)t["quest"]);	// none left after a played tutorial
			foreach (JsonNode n in Game["tutorial"]["main"].AsArray()) AddQuest((int)n);
		}

		// the card the tutorial points at in a card list: the first (lowest idx) in no party
		public Card FreeCard() { return cards.Where(c => !InParty(c.idx)).OrderBy(c => c.idx).FirstOrDefault(); }

		public void AddPresent(JsonObject info)
		{
			presents.Add(new Present { idx = ++presentSeq, info = info });
		}

		// ---- stamina (AP) and power (souls): kept as the time they are full again ----
		static int CountNow(int refill, int max, int rec)
		{
			int t = refill - Now;
			if (t <= 0) return max;
			return max - (t + rec - 1) / rec;
		}
		public int StaminaNow { get { return CountNow(stmRefillTime, staminaMax, ConstInt("stamina_recover")); } }
		public int PowerNow { get { return CountNow(pwrRefillTime, powerMax, ConstInt("power_recover")); } }
		public void UseStamina(int n) { stmRefillTime = Math.Max(stmRefillTime, Now) + n * ConstInt("stamina_recover"); }
		public void UsePower(int n) { pwrRefillTime = Math.Max(pwrRefillTime, Now) + n * ConstInt("power_recover"); }

		// ---- levels: a level needs lv*100 exp (player) or lv*50 exp (card) ----
		public void AddExp(int n)
		{
			exp += n; dexp += n;
			while (dexp >= lv * 100) {
				dexp -= lv * 100; lv++;
				staminaMax++; costMax++;
				stmRefillTime = Now;
			}
		}

		public int MaxLv(Card c) { return (int)Chara(c.id)["maxlv"] + c.limit_break * 5; }

		public void AddCardExp(Card c, int n)
		{
			c.exp += n; c.dexp += n;
			while (c.dexp >= c.lv * 50 && c.lv < MaxLv(c)) { c.dexp -= c.lv * 50; c.lv++; }
		}

		// the materials fused into the base: a material of the same character breaks its limit, each one is a level
		public void Fuse(Card b, IEnumerable<Card> mats)
		{
			foreach (Card m in mats.ToList()) {
				if (m.id == b.id && b.limit_break < (int)Chara(b.id)["limit_break"]) b.limit_break++;
				if (b.lv < MaxLv(b)) { b.lv++; b.dexp = 0; }
				cards.Remove(m);
			}
		}

		public Card GetCard(long idx) { return cards.FirstOrDefault(c => c.idx == idx); }

		public Card NewCard(int cid)
		{
			Card c = new Card { idx = ++cardIdx, id = cid, is_new = !ownedCard.Contains(cid) };
			cards.Add(c);
			if (c.is_new) { ownedCard.Add(cid); foreach (int q in QuestsOf(cid).ToList()) AddQuest(q); }	// a character's first join opens its quests
			return c;
		}

		public bool InParty(long idx) { return forms.Any(f => f.Contains(idx)); }

		public int PartyCost(long[] f)
		{
			return f.Where(i => i > 0).Select(GetCard).Where(c => c != null).Sum(c => (int)Chara(c.id)["cost"]);
		}

		// ---- JSON of the client's classes ----
		public static JsonArray Arr<X>(IEnumerable<X> xs) { return new JsonArray(xs.Select(x => JsonValue.Create(x)).ToArray<JsonNode>()); }

		// a float as the client's float fields expect it ("1.0", not "1")
		public static JsonNode F(double d) { return JsonNode.Parse(d.ToString("0.0##", System.Globalization.CultureInfo.InvariantCulture)); }

		public static JsonObject Node(int type, int proc, JsonNode data)
		{
			return new JsonObject { ["type"] = type, ["proc"] = proc, ["data"] = data };
		}

		// CardInfo: the raw id/hp/atk are moved into the card by CardInfo.update()
		public JsonObject CardJson(Card c)
		{
			JsonObject ch = Chara(c.id);
			int hp = (int)ch["inihp"], atk = (int)ch["iniap"];
			int[] skillid = ch["skillid"].AsArray().Select(x => (int)x).ToArray();
			return new JsonObject {
				["id"] = c.id, ["hp"] = hp + hp * (c.lv - 1) / 20, ["atk"] = atk + atk * (c.lv - 1) / 20,
				["flag"] = 0, ["masterFlag"] = 0, ["type"] = 0, ["idx"] = c.idx, ["lv"] = c.lv, ["limit_break"] = c.limit_break,
				["exp"] = c.exp, ["disp_exp"] = c.dexp, ["next_exp"] = c.lv * 50,
				["skilllv"] = Arr(skillid.Select((s, i) => s < 0 ? -1 : 1)), ["skillid"] = Arr(skillid),
				["weaponid"] = (int)ch["weaponid"], ["weaponlv"] = 1, ["weaponAttack"] = 0, ["weaponCritical"] = 0, ["weaponGuard"] = 0,
				["sellPrice"] = SellPrice(c), ["is_new"] = c.is_new, ["locked"] = c.locked,
			};
		}

		public int SellPrice(Card c) { return 100 * (int)Chara(c.id)["rarity"] * c.lv; }

		public JsonArray CardsJson(IEnumerable<Card> cs) { return new JsonArray(cs.Select(c => (JsonNode)CardJson(c)).ToArray()); }

		// cards just given (to the reward screen): a character met for the first time brings its meeting drama (Data/game.json meet)
		public JsonArray GotJson(IEnumerable<Card> got)
		{
			JsonArray a = CardsJson(got);
			foreach (JsonNode c in a) if ((bool)c["is_new"] && Game["meet"][c["id"].ToString()] is JsonNode d) c["drama"] = d.DeepClone();
			return a;
		}

		public IEnumerable<JsonNode> GotNodes(List<Card> got)
		{
			if (got.Count == 0) return new JsonNode[0];
			return new JsonNode[] { Node(Res.CARD_LIST, Res.APPEND, GotJson(got)), Node(Res.GET_CARD_ID, Res.APPEND, Arr(got.Select(c => c.id))) };
		}

		public JsonObject UserJson()
		{
			return new JsonObject {
				["name"] = name, ["heroName"] = heroName, ["open_id"] = open_id, ["lv"] = lv, ["exp"] = exp,
				["disp_exp"] = dexp, ["next_exp"] = lv * 100, ["friendCnt"] = friends.Count, ["friendMax"] = friendMax,
				["staminaMax"] = staminaMax, ["stmRefillTime"] = stmRefillTime, ["powerMax"] = powerMax,
				["pwrRefillTime"] = pwrRefillTime, ["costMax"] = costMax, ["cardMax"] = cardMax, ["tutorial"] = tutorial,
				["mainForm"] = Arr(forms[0].Take(4)), ["subForm"] = Arr(forms[0].Skip(4)), ["nowFormIdx"] = nowFormIdx,
				["cardIdx"] = cardIdx, ["item"] = Arr(item), ["soulStone"] = soulStone, ["ownedCard"] = Arr(ownedCard),
				["campaign"] = 0, ["presentCnt"] = presents.Count, ["clientFlag"] = clientFlag, ["optionFlag"] = optionFlag,
				["exp_up"] = new JsonObject { ["validtime"] = 0, ["rate"] = F(1.0) },
			};
		}

		public JsonObject DeckJson()
		{
			JsonObject d = new JsonObject { ["nowFormIdx"] = nowFormIdx };
			for (int i = 0; i < 5; i++) {
				d["mainForm" + i] = Arr(forms[i].Take(4));
				d["subForm" + i] = Arr(forms[i].Skip(4));
			}
			return d;
		}

		public JsonArray ItemsJson()
		{
			return new JsonArray(Enumerable.Range(1, 14).Select(i => (JsonNode)new JsonObject { ["item_id"] = i, ["cnt"] = item[i] }).ToArray());
		}

		// FriendInfo of one of the other (made-up) players
		public JsonObject FriendJson(int fuid)
		{
			JsonObject o = Other(fuid);
			JsonObject c = (JsonObject)o["card"];
			JsonObject card = CardJson(new Card { idx = 900000 + fuid, id = (int)c["id"], lv = (int)c["lv"] });
			return new JsonObject {
				["uid"] = fuid, ["lv"] = (int)o["lv"], ["lasttime"] = Now - 600, ["name"] = (string)o["name"], ["card"] = card,
				["friendNum"] = 5, ["friendMax"] = 20, ["isFriend"] = friends.Contains(fuid),
			};
		}

		public JsonObject FriendListJson(IEnumerable<int> uids)
		{
			return new JsonObject { ["list"] = new JsonArray(uids.Select(u => (JsonNode)FriendJson(u)).ToArray()), ["validtime"] = Now + 3600 };
		}

		public JsonObject UserParamJson()
		{
			return new JsonObject { ["friend_offered"] = new JsonObject { ["cnt"] = offered.Count, ["validtime"] = Now + 3600 } };
		}

		public JsonObject PresentJson(Present p)
		{
			JsonObject o = (JsonObject)p.info.DeepClone();
			o["idx"] = p.idx;
			return o;
		}

		public JsonArray QuestListJson(Func<int, bool> ofType)
		{
			return new JsonArray(quests.Values.Where(q => ofType(q.type)).Select(q => (JsonNode)new JsonObject {
				["id"] = q.id, ["type"] = q.type, ["stepNow"] = q.stepNow, ["treasure"] = q.treasure, ["isNew"] = q.isNew,
				["treasure_idx"] = new JsonArray(), ["start"] = 0, ["end"] = 0,
			}).ToArray());
		}

		// MAIN (Main, Sub), CHARA (Chara, Campaign), OTHER (the rest) quest lists and the open places: whole (REPLACE) when all,
		// else what changed since last sent (new or changed ones OVERRIDE, gone ones REMOVE), as the client keeps its lists
		public JsonNode[] QuestNodes(bool all = false)
		{
			JsonObject cq = Quest((int)Game["cover"]["quest"]);
			List<JsonNode> nodes = new List<JsonNode> { Node(Res.PLACE_LIST, Res.REPLACE, new JsonArray(new JsonObject { ["area_id"] = 1, ["place_id"] = Arr(places) },
				new JsonObject { ["area_id"] = (int)cq["area_id"], ["place_id"] = Arr(new[] { (int)cq["place_id"] }) })) };
			Dictionary<int, string> sent = new Dictionary<int, string>();
			foreach ((int list, Func<int, bool> of) in new (int, Func<int, bool>)[] { (Res.MAIN_QUEST_LIST, t => t == 2 || t == 5),
				(Res.CHARA_QUEST_LIST, t => t == 0 || t == 1), (Res.OTHER_QUEST_LIST, t => t != 0 && t != 1 && t != 2 && t != 5) }) {
				JsonArray now = QuestListJson(of);
				foreach (JsonNode q in now) sent[(int)q["id"]] = q.ToJsonString();
				if (all) { nodes.Add(Node(list, Res.REPLACE, now)); continue; }
				JsonNode[] changed = now.Where(q => !_sentQuests.TryGetValue((int)q["id"], out string s) || s != q.ToJsonString()).Select(q => q.DeepClone()).ToArray();
				int[] gone = _sentQuests.Keys.Where(id => of(QuestType(id)) && !quests.ContainsKey(id)).ToArray();
				if (changed.Length > 0) nodes.Add(Node(list, Res.OVERRIDE, new JsonArray(changed)));
				if (gone.Length > 0) nodes.Add(Node(list, Res.REMOVE, new JsonArray(gone.Select(id => (JsonNode)new JsonObject { ["id"] = id }).ToArray())));
			}
			_sentQuests = sent;
			return nodes.ToArray();
		}

		public JsonArray FinishedJson()
		{
			return new JsonArray(finished.Select(q => (JsonNode)new JsonObject { ["quest_id"] = q, ["type"] = QuestType(q) }).ToArray());
		}

		public JsonObject RaidJson()
		{
			JsonObject r = (JsonObject)Game["raid"], b = (JsonObject)r["boss"];
			return new JsonObject {
				["boss_id"] = (int)b["boss_id"], ["discoverer"] = uid, ["discoverer_name"] = name,
				["boss_param"] = new JsonObject { ["name"] = "", ["lv"] = (int)b["lv"], ["hp"] = raidHp, ["hpMax"] = (int)b["hp"],
					["boss_eneid"] = (int)b["boss_eneid"], ["strength"] = (int)b["strength"] },
				["attacker"] = new JsonArray(raidAttackers.Select(a => (JsonNode)new JsonObject {
					["uid"] = a.Key, ["name"] = a.Key == uid ? name : (string)Other(a.Key)["name"], ["damage"] = a.Value }).ToArray()),
				["validtime"] = Now + 86400, ["own"] = true, ["smashed"] = raidHp <= 0,
			};
		}

		public JsonObject GameDataJson()
		{
			int now = Now;
			JsonObject r = (JsonObject)Game["raid"], c = (JsonObject)Game["cover"];
			return new JsonObject {
				["global"] = new JsonObject { ["tmp_interval"] = 60, ["purchase"] = true, ["review"] = false, ["compose_up"] = false, ["raid_item"] = 5 },
				["raid"] = new JsonObject { ["raid_id"] = (int)r["raid_id"], ["bg"] = (int)r["bg"], ["event_start"] = now - 86400,
					["event_end"] = now + 7 * 86400, ["close"] = now + 7 * 86400, ["name"] = (string)r["name"], ["banner"] = (string)r["banner"],
					["full_time"] = 72000, ["part_time"] = 86400, ["atk_up"] = F((double)r["atk_up"]) },
				["cover"] = new JsonObject { ["cover_id"] = (int)c["cover_id"], ["area_id"] = (int)c["area_id"], ["dist_start"] = now - 86400,
					["dist_end"] = now + 8 * 86400, ["event_start"] = now - 86400, ["event_end"] = now + 7 * 86400, ["name"] = (string)c["name"] },
			};
		}

		// the player's cover event: no point until its opening was seen
		public JsonObject CoverJson()
		{
			JsonObject o = new JsonObject { ["cover_id"] = (int)Game["cover"]["cover_id"] };
			if (coverPoint >= 0) o["point"] = coverPoint;
			o["fever"] = feverEnd > Now ? new JsonObject { ["type"] = feverLv > 3 ? 2 : 1, ["val"] = feverLv, ["validtime"] = feverEnd } : null;
			return o;
		}

		// a won cover quest's event points (items of the answer): each fever.point of them raise the fever (a new one from 0 when
		// none runs) and make it run fever.time from now; past level 3 it is a great fever, as the client's boxes read it.
		// The boxes carry the level; the answer's message, or null when the points were too few.
		public string CoverWin(IEnumerable<JsonNode> items)
		{
			JsonObject f = (JsonObject)Game["cover"]["fever"];
			List<JsonNode> pts = items.Where(d => d != null && (int)d["type"] == 6).ToList();
			int up = pts.Sum(d => (int)d["val"]) / (int)f["point"];
			if (up == 0) return null;
			feverLv = (feverEnd > Now ? feverLv : 0) + up;
			feverEnd = Now + (int)f["time"];
			foreach (JsonNode d in pts) d["fever"] = feverLv;
			return (feverLv > 3 ? "超绝・进军机会发动！" : "进军机会发动！") + "\n" + (int)f["time"] / 60 + "分钟内有效！";
		}

		public JsonObject TmpJson()
		{
			return new JsonObject { ["present_cnt"] = presents.Count, ["raid_flag"] = raidHp > 0, ["raid_cnt"] = raidHp > 0 ? 1 : 0 };
		}

		// everything the client holds about the player (/user/all_data and the like; the quests whole unless allQuests is false)
		public JsonArray AllNodes(bool allQuests = true)
		{
			JsonArray b = new JsonArray {
				Node(Res.USER_DATA, Res.REPLACE, UserJson()),
				Node(Res.CARD_LIST, Res.REPLACE, CardsJson(cards)),
				Node(Res.ITEM_LIST, Res.REPLACE, ItemsJson()),
				Node(Res.STONE_CNT, Res.REPLACE, soulStone),
				Node(Res.USER_DECK, Res.REPLACE, DeckJson()),
				Node(Res.GET_CARD_ID, Res.REPLACE, Arr(ownedCard)),
				Node(Res.FRIEND_LIST, Res.REPLACE, FriendListJson(friends)),
				Node(Res.FRIEND_OFFERED_LIST, Res.REPLACE, FriendListJson(offered)),
				Node(Res.USER_PARAM, Res.REPLACE, UserParamJson()),
			};
			foreach (JsonNode n in QuestNodes(allQuests)) b.Add(n);
			b.Add(Node(Res.PRESENT_LIST, Res.REPLACE, new JsonArray(presents.Select(p => (JsonNode)PresentJson(p)).ToArray())));
			b.Add(Node(Res.GAME_DATA, Res.REPLACE, GameDataJson()));
			b.Add(Node(Res.RAID_BOSS_LIST, Res.REPLACE, new JsonArray(RaidJson())));
			b.Add(Node(Res.RAID_USER_DATA, Res.REPLACE, new JsonObject { ["smash"] = raidSmash, ["next"] = Math.Max(raidHp, 0) }));
			b.Add(Node(Res.TMP_DATA, Res.REPLACE, TmpJson()));
			b.Add(Node(Res.EVENT_USER_DATA, Res.REPLACE, CoverJson()));
			return b;
		}

		// the player's state after a change of items, stones or status
		public JsonNode[] StatusNodes()
		{
			return new JsonNode[] { Node(Res.USER_DATA, Res.OVERRIDE, UserJson()), Node(Res.ITEM_LIST, Res.REPLACE, ItemsJson()), Node(Res.STONE_CNT, Res.REPLACE, soulStone) };
		}

		// what a reward other than a card gives, by name (Data/itemlist.json): 金币×1000
		public static string GiftName(JsonNode d)
		{
			int kind = (int)d["type"], id = kind == 7 ? 10 : (int)d["id"];
			string name = kind == 5 ? "精灵石" : (string)Data("itemlist")["itemlist"].AsArray().First(i => (int)i["item_id"] == id)["name"];
			return name + "×" + (int)d["val"];
		}

		// a present or reward (ItemDetail: type is TreasureKind, id, val); cards go to newCards
		public void Give(JsonNode d, List<Card> newCards)
		{
			int kind = (int)d["type"], id = (int)d["id"], val = (int)d["val"];
			switch (kind) {
			case 0: for (int i = 0; i < Math.Max(val, 1); i++) newCards.Add(NewCard(id)); break;	// card
			case 4: if (id > 0 && id < 15) item[id] += val; break;	// item
			case 5: soulStone += val; break;	// stone
			case 6: coverPoint = Math.Max(coverPoint, 0) + val; break;	// event points
			case 7: item[10] += val; break;	// gold
			}
		}
	}
}
