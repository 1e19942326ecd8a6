// Stand-in for the game's server and the platform's service-info/world-list server (not the real game, no
// drop rates, no balancing): an HttpListener on 127.0.0.1 answering each path the client calls.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Web;

namespace GameServer
{
	sealed class Request
	{
		public string Path;
		public NameValueCollection Query, Form;
		public string Q(string k) { return Query[k]; }
		public int Int(string k, int def = 0) { return int.TryParse(Query[k], out int v) ? v : def; }
		public long[] Longs(NameValueCollection c, string k) { return (c.GetValues(k) ?? new string[0]).Select(long.Parse).ToArray(); }
	}

	public sealed class Server : IDisposable
	{
		readonly HttpListener _listener;
		readonly State _s = new State();
		readonly Dictionary<string, Func<Request, JsonObject>> _api;

		public int Port { get; }
		public string BaseUrl { get { return "http://127.0.0.1:" + Port; } }

		Server(HttpListener listener, int port)
		{
			_listener = listener;
			Port = port;
			_api = Handlers();
			new Thread(Loop) { IsBackground = true, Name = "GameServer" }.Start();
		}

		public static Server Start(int port)
		{
			for (int tries = 0; ; tries++) {
				int p = port;
				if (p == 0) {
					TcpListener t = new TcpListener(IPAddress.Loopback, 0);
					t.Start();
					p = ((IPEndPoint)t.LocalEndpoint).Port;
					t.Stop();
				}
				HttpListener l = new HttpListener();
				l.Prefixes.Add("http://127.0.0.1:" + p + "/");
				try {
					l.Start();
					return new Server(l, p);
				} catch (HttpListenerException) when (port == 0 && tries < 10) {
					l.Close();
				}
			}
		}

		public void Dispose()
		{
			try { _listener.Close(); } catch (ObjectDisposedException) { }
		}

		void Loop()
		{
			while (_listener.IsListening) {
				HttpListenerContext ctx;
				try { ctx = _listener.GetContext(); } catch (Exception) { return; }
				ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
			}
		}

		// ---- HTTP ----
		void Serve(HttpListenerContext ctx)
		{
			HttpListenerResponse res = ctx.Response;
			try {
				string path = ctx.Request.Url.AbsolutePath;
				foreach (JsonNode w in _s.Game["worlds"].AsArray()) {	// each world's server_addr is this stand-in with its path
					string wp = (string)w["path"];
					if (wp.Length > 0 && path.StartsWith(wp + "/")) path = path.Substring(wp.Length);
				}
				string body;
				using (StreamReader r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
				Request req = new Request { Path = path, Query = HttpUtility.ParseQueryString(ctx.Request.Url.Query), Form = HttpUtility.ParseQueryString(body) };
				// the game appends its own cnt (WebClient.addTimeCount) after a web page's (Gacha?cnt=10): the last one is the game's
				string[] cnt = req.Query.GetValues("cnt");
				if (cnt != null && req.Query["timestamp"] != null) { req.Query.Remove("cnt"); if (cnt.Length > 1) req.Query["cnt"] = cnt[0]; }
				if (req.Form["enc_body"] != null) req.Form = HttpUtility.ParseQueryString(Decrypt(req.Form["enc_body"]));

				if (path.StartsWith("/merchant/")) {
					Send(res, Platform(path).ToJsonString(), "application/json", true);
				} else if (path.StartsWith("/cdn/")) {
					Cdn(res, path.Substring(5));
				} else if (path.StartsWith("/web/") || path == "/") {
					Send(res, WebPage(path, req), "text/html; charset=utf-8", true);
				} else {
					JsonObject answer;
					lock (_s) {
						answer = path.StartsWith("/data/") ? MasterData(path.Substring(6))
							: path.StartsWith("/atom") ? Atom(req)
							: _api.TryGetValue(path, out Func<Request, JsonObject> h) ? h(req) : null;
					}
					if (answer == null) { res.StatusCode = 404; res.Close(); return; }
					Send(res, Encrypt(answer.ToJsonString()), "text/plain", true);
				}
			} catch (Exception e) {
				Console.Error.WriteLine("GameServer: " + ctx.Request.Url + ": " + e);
				try { res.StatusCode = 500; res.Close(); } catch (Exception) { }
			}
		}

		static void Send(HttpListenerResponse res, string text, string type, bool gzip)
		{
			byte[] b = Encoding.UTF8.GetBytes(text);
			if (gzip) {
				b = Ionic.Zlib.GZipStream.CompressBuffer(b);
				res.AddHeader("Content-Encoding", "gzip");
			}
			res.ContentType = type;
			res.ContentLength64 = b.Length;
			res.OutputStream.Write(b, 0, b.Length);
			res.Close();
		}

		// ---- the same AES as the client's rijndael: AES-256-CBC, PKCS7, Base64 text ----
		static Aes NewAes()
		{
			string key = Environment.GetEnvironmentVariable("GAME_AES_KEY"), iv = Environment.GetEnvironmentVariable("GAME_AES_IV");
			if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(iv)) throw new InvalidOperationException("GAME_AES_KEY and GAME_AES_IV are not set");
			Aes a = Aes.Create();
			a.Key = Encoding.UTF8.GetBytes(key);
			a.IV = Encoding.UTF8.GetBytes(iv);
			return a;
		}

		static string Encrypt(string text)
		{
			using Aes a = NewAes();
			return Convert.ToBase64String(a.EncryptCbc(Encoding.UTF8.GetBytes(text), a.IV, PaddingMode.PKCS7));
		}

		static string Decrypt(string b64)
		{
			using Aes a = NewAes();
			return Encoding.UTF8.GetString(a.DecryptCbc(Convert.FromBase64String(b64), a.IV, PaddingMode.PKCS7));
		}

		// ---- the platform's service info and world list (answered by path) ----
		JsonObject Platform(string path)
		{
			if (path == "/merchant/queryServiceInfo") return new JsonObject { ["return_code"] = 0, ["return_message"] = "", ["data"] = new JsonObject() };
			JsonArray worlds = new JsonArray(_s.Game["worlds"].AsArray().Select((w, i) => (JsonNode)new JsonObject { ["name"] = (string)w["name"],
				["server_addr"] = BaseUrl + (string)w["path"], ["status1"] = 1, ["status2"] = 1, ["default_addr"] = i == 0 ? "1" : "0",
				["server_order"] = (i + 1).ToString(), ["white_ips"] = "", ["area_code"] = (string)w["area_code"] }).ToArray());
			return new JsonObject { ["return_code"] = 0, ["return_message"] = "", ["data"] = new JsonObject { ["areaInfo"] = worlds } };
		}

		// ---- CDN: file list, sum file, tutfiles.json (plain JSON) and empty bundle files ----
		const string EmptySha1 = "da39a3ee5e6b4b0d3255bfef95601890afd80709";

		string FileList()
		{
			JsonObject files = new JsonObject();
			foreach (KeyValuePair<string, JsonNode> d in _s.Game["files"].AsObject()) {
				JsonObject dir = new JsonObject();
				foreach (JsonNode f in d.Value.AsArray()) dir[(string)f + ".unity3d"] = EmptySha1;
				files[d.Key] = dir;
			}
			return new JsonObject { ["res"] = 0, ["files"] = files }.ToJsonString();
		}

		void Cdn(HttpListenerResponse res, string path)
		{
			if (path == "files.json") { Send(res, FileList(), "application/json", true); return; }
			if (path == "sum.json") {
				string sha1 = Convert.ToHexString(SHA1.HashData(Encoding.ASCII.GetBytes(FileList()))).ToLowerInvariant();
				Send(res, new JsonObject { ["res"] = 0, ["files"] = sha1 }.ToJsonString(), "application/json", true);
				return;
			}
			if (path == "Bdl_And/tutfiles.json") {
				JsonObject files = new JsonObject();
				foreach (KeyValuePair<string, JsonNode> d in _s.Game["tutfiles"].AsObject()) {
					files[d.Key] = new JsonArray(d.Value.AsArray().Select(f => (JsonNode)((string)f + ".unity3d")).ToArray());
				}
				Send(res, new JsonObject { ["res"] = 0, ["files"] = files }.ToJsonString(), "application/json", true);
				return;
			}
			// Bdl_And/<dir>/<file>; a dir may be nested (Motion/Human_r)
			int slash = path.LastIndexOf('/');
			if (path.StartsWith("Bdl_And/") && slash > 8 && _s.Game["files"][path.Substring(8, slash - 8)] is JsonArray list
				&& list.Any(f => (string)f + ".unity3d" == path.Substring(slash + 1))) {
				Send(res, "", "application/octet-stream", false);
				return;
			}
			res.StatusCode = 404;
			res.Close();
		}

		string WebPage(string path, Request req)
		{
			string links = "";
			if (path.StartsWith("/web/gacha")) {
				string tut = path.EndsWith("/tutorial") ? "&tutorial=1" : "";
				links = "<a href=\"Gacha?type=0&cnt=1" + tut + "&text=" + Uri.EscapeDataString("友情点数抽卡") + "\">gacha</a>\n"
					+ "<a href=\"Gacha?type=1&cnt=1" + tut + "&text=" + Uri.EscapeDataString("精灵石抽卡") + "\">stone gacha</a>\n"
					+ "<a href=\"Token?item=1&cnt=1&text=" + Uri.EscapeDataString("用充能戒指交换耐力果实") + "\">token</a>\n";
			}
			return "<html><body><p>" + HttpUtility.HtmlEncode(path) + "</p>\n" + links + "</body></html>\n";
		}

		// ---- game API answers ----
		static JsonObject Ok(params JsonNode[] body)
		{
			JsonObject o = new JsonObject { ["res"] = 0 };
			if (body.Length > 0) o["body"] = new JsonArray(body);
			return o;
		}

		static JsonObject Err(int code) { return new JsonObject { ["res"] = code }; }

		static JsonNode[] Cat(params IEnumerable<JsonNode>[] parts) { return parts.SelectMany(p => p).ToArray(); }

		JsonObject MasterData(string name)
		{
			JsonObject o;
			if (name == "banner") return new JsonObject { ["res"] = 0, ["result"] = new JsonArray() };
			if (name == "questinfo") {
				JsonArray list = new JsonArray();
				foreach (JsonNode l in State.Data("questdigest")["questdigest"].AsArray()) {
					foreach (JsonNode q in l.AsArray()) {
						int qid = (int)q["quest_id"];
						list.Add(new JsonObject { ["name"] = (string)q["name"], ["type"] = _s.QuestType(qid), ["quest_id"] = qid, ["place_id"] = (int)q["place_id"] });
					}
				}
				o = new JsonObject { ["questinfo"] = list };
			} else if (new[] { "const", "charainfo", "weaponlist", "skilllist", "itemlist", "worldinfo", "episodeinfo", "questdigest" }.Contains(name)) {
				o = State.Data(name);
			} else {
				return null;
			}
			JsonObject r = new JsonObject { ["res"] = 0 };
			foreach (KeyValuePair<string, JsonNode> kv in o.ToList()) { o.Remove(kv.Key); r[kv.Key] = kv.Value; }
			return r;
		}

		static JsonObject Versions()
		{
			return new JsonObject { ["bundleinfo"] = 0, ["charainfo"] = 1, ["weaponlist"] = 1, ["skilllist"] = 1, ["worldinfo"] = 1,
				["episodeinfo"] = 1, ["questdigest"] = 1, ["itemlist"] = 1, ["servertime"] = State.Now };
		}

		JsonObject Login(Request r)
		{
			if (!_s.Exists) { _s.Reset(); _s.Exists = true; }
			_s.Sid = Guid.NewGuid().ToString("N");
			string cdn = BaseUrl + "/cdn/";
			JsonObject o = new JsonObject {
				["res"] = 0,
				["login"] = new JsonObject { ["sid"] = _s.Sid, ["uid"] = _s.uid, ["svrtime"] = State.Now, ["news"] = "欢迎来到本地服务器。", ["offset_sec"] = 0 },
				["ctroot"] = cdn, ["cdn_files_json"] = cdn + "files.json", ["cdn_sum_json"] = cdn + "sum.json",
				["mVer"] = Versions(),
				["environment"] = new JsonObject { ["official_web_url"] = BaseUrl + "/web/official", ["faq_url"] = BaseUrl + "/web/faq",
					["cs_url"] = BaseUrl + "/web/cs", ["bbs_link_url"] = BaseUrl + "/web/bbs", ["event_sdk_url"] = BaseUrl + "/web/event",
					["world_list_url"] = BaseUrl + "/merchant/queryAreaInfo", ["review_world_list_url"] = BaseUrl + "/merchant/queryAreaInfo",
					["service_state"] = "0", ["market_name"] = "应用商店", ["market_url"] = BaseUrl + "/web/market",
					["mode_browser"] = 1, ["flag_bbs_button"] = 0, ["type_bbs_link_url"] = 0 },
				["body"] = new JsonArray(State.Node(Res.GAME_DATA, Res.REPLACE, _s.GameDataJson())),
			};
			Bonuses(o);
			return o;
		}

		// a log-in from the tutorial's last step on (its end logs in to show them): the first of a game day (from 15:00 UTC, as the
		// client counts days) gives that day's bonus (Data/game.json login_bonus, one a day in a row, the first again after a day
		// missed); each friend borrows the leader as a helper once each helper_recycle, each use paying the friends' friend points
		// (battle_arcana). Neither is sent when none.
		void Bonuses(JsonObject o)
		{
			if (_s.tutorial < 20) return;
			Card leader = _s.GetCard(_s.forms[0][0]);
			int now = State.Now, day = (now + 9 * 3600) / 86400;
			JsonObject login = (JsonObject)o["login"];
			if (day != _s.bonusDay) {
				JsonArray list = _s.Game["login_bonus"].AsArray();
				_s.bonusDays = day == _s.bonusDay + 1 ? _s.bonusDays + 1 : 1;
				_s.bonusDay = day;
				int i = (_s.bonusDays - 1) % list.Count;
				_s.Give(list[i], new List<Card>());
				login["login_bonus"] = "连续登录第" + _s.bonusDays + "天\n[ffff00]" + State.GiftName(list[i]) + " 到手！[-]\n再连续登录1天［"
					+ State.GiftName(list[(i + 1) % list.Count]) + "］到手、（本轮还剩" + (list.Count - 1 - i) + "天）";
			}
			List<string> by = new List<string>();
			foreach (int f in _s.friends) {
				if (leader == null || (_s.lent.TryGetValue(f, out int t) && now - t < _s.ConstInt("helper_recycle"))) continue;
				_s.lent[f] = now;
				by.Add((string)_s.Other(f)["name"]);
			}
			if (by.Count > 0) {
				int pts = by.Count * (int)_s.Const["battle_arcana"][1];
				_s.item[11] += pts;
				login["help_bonus"] = string.Join("、", by) + " 借用了你的队长" + (string)_s.Chara(leader.id)["name"] + "。\n获得友情点数×" + pts + "。";
			}
			if (login["login_bonus"] != null || by.Count > 0) o["body"].AsArray().Add(State.Node(Res.USER_DATA, Res.REPLACE, _s.UserJson()));
		}

		JsonObject AllData(Request r, bool allQuests = true)
		{
			JsonObject o = Ok();
			o["body"] = _s.AllNodes(allQuests);
			o["finished_quest"] = _s.FinishedJson();
			return o;
		}

		static bool ValidName(string n) { return !string.IsNullOrWhiteSpace(n) && n.Length <= 6; }

		JsonObject Tutorial(Request r)
		{
			int tid = r.Int("tid", -1);
			List<Card> got = new List<Card>(), used = new List<Card>();
			Card b = _s.GetCard(_s.forms[0][0]);
			if (tid == 0 && _s.tutorial != 0) { _s.Reset(); _s.Exists = true; }	// a new game starts a new player
			if (tid == 1 || r.Q("name") != null) {
				if (!ValidName(r.Q("name")) || (r.Q("hero") != null && !ValidName(r.Q("hero")))) return Err(106);
				_s.name = r.Q("name");
				_s.heroName = r.Q("hero") ?? _s.name;
			}
			// what the step done gives: the fortune teller's draw (11), the leader fused with the card the guide points at (19)
			if (tid == 11 && _s.tutorial == 11) got.Add(_s.NewCard((int)_s.Game["tutorial"]["card"]));
			if (tid == 19 && _s.tutorial == 19 && b != null && _s.FreeCard() is Card m) {
				used.Add(m);
				_s.Fuse(b, used);
				_s.AddPresent((JsonObject)_s.Game["tutorial"]["present"].DeepClone());
			}
			if (tid >= _s.tutorial && _s.tutorial <= 20) _s.SetTutorial(Math.Min(tid + 1, 21));
			if (tid == 0) return AllData(r);
			JsonObject o = Ok(Cat(new JsonNode[] { State.Node(Res.USER_DATA, Res.OVERRIDE, _s.UserJson()), State.Node(Res.USER_DECK, Res.REPLACE, _s.DeckJson()) }, _s.GotNodes(got), _s.QuestNodes()));
			if (used.Count > 0) {
				o["body"].AsArray().Add(State.Node(Res.CARD_LIST, Res.REMOVE, Idxs(used)));
				o["body"].AsArray().Add(State.Node(Res.CARD_LIST, Res.OVERRIDE, _s.CardsJson(new[] { b })));
				o["body"].AsArray().Add(State.Node(Res.TMP_DATA, Res.REPLACE, _s.TmpJson()));
				o["success"] = 0;
			}
			return o;
		}

		// battleInfo of a quest (eneset and chara are JSON text, as the client parses them again)
		JsonObject BattleInfo(int id, JsonArray waves, int bg, int bgm, int timelimit, int stamina, double atkUp, int pt)
		{
			long[] party = _s.forms[Math.Clamp(pt, 0, 4)];
			JsonArray chara = new JsonArray(State.Node(Res.CARD_LIST, Res.OVERRIDE, _s.CardsJson(party.Where(i => i > 0).Select(_s.GetCard).Where(c => c != null))));
			return new JsonObject {
				["eneset"] = waves.ToJsonString(), ["chara"] = chara.ToJsonString(), ["timestamp"] = State.Now,
				["stamina"] = stamina, ["id"] = id, ["bg"] = bg, ["bgm"] = bgm,
				["rule"] = new JsonObject { ["timelimit"] = timelimit, ["atk_up"] = State.F(atkUp), ["strength"] = State.F(1.0) },
			};
		}

		JsonObject QuestBattle(int qid, int stamina, int pt, bool withDrama, string battle = null)
		{
			JsonObject b = (JsonObject)_s.Game["battles"][battle ?? qid.ToString()];
			JsonArray waves = (JsonArray)b["waves"].DeepClone();
			int idx = 0;	// an enemy's box (TreasureType) shows when it falls; what is in it stays here until the win
			foreach (JsonNode e in waves.SelectMany(w => w["enemy"].AsArray())) { e["mana"] = new JsonArray(); e["treasure"] = (int?)e["treasure"] ?? 0; e["enemyIdx"] = idx++; e.AsObject().Remove("drop"); }
			JsonObject o = Ok(State.Node(Res.USER_DATA, Res.OVERRIDE, _s.UserJson()));
			o["battleInfo"] = BattleInfo(qid, waves, (int)b["bg"], (int)b["bgm"], (int)b["timelimit"], stamina, 1.0, pt);
			o["stmRefillTime"] = _s.stmRefillTime;
			if (withDrama && b["drama"] is JsonObject d && _s.quests[qid].stepNow == 0) {
				JsonObject drama = (JsonObject)d.DeepClone();
				drama["dramaID"] = qid;
				drama["chapter"] = 0;
				o["drama"] = drama;
			}
			_s.entryQid = qid; _s.entryFid = 0; _s.entryPt = pt; _s.entryRaid = false; _s.entryStep = -1; _s.entryBattle = b;
			return o;
		}

		JsonObject QuestEntry(Request r)
		{
			int qid = r.Int("qid");
			JsonObject q = _s.Quest(qid);
			if (q == null || !_s.quests.ContainsKey(qid)) return Err(501);
			int cost = (int)q["stamina"];
			if (_s.StaminaNow < cost) return Err(103);
			_s.UseStamina(cost);
			_s.quests[qid].isNew = false;
			JsonObject o = QuestBattle(qid, cost, r.Int("pt"), true);
			_s.entryFid = r.Int("fid", -1);
			if (r.Q("oc") != null) o["body"].AsArray().Add(State.Node(Res.USER_PARAM, Res.REPLACE, _s.UserParamJson()));
			return o;
		}

		// a tutorial battle: the quest, battle and opening drama of the step (Data/game.json tutorial steps)
		JsonObject TutorialEntry(Request r)
		{
			int step = r.Int("tid", -1);
			JsonObject t = _s.TutorialStep(step);
			if (t == null) return Err(501);
			int qid = (int)t["quest"];
			_s.quests.TryGetValue(qid, out QuestCur cur);
			JsonObject o = QuestBattle(qid, 0, r.Int("pt"), false, (string)t["battle"]);
			if (t["drama"] is JsonObject d) {	// no ending: the tutorial goes on from the battle
				JsonObject drama = (JsonObject)d.DeepClone();
				drama["dramaID"] = qid;
				drama["chapter"] = cur?.stepNow ?? 0;	// from 0, as the client keeps /quest/drama's chapters
				o["drama"] = drama;
			}
			_s.entryStep = step;
			return o;
		}

		JsonObject Earns(int exp, int charaExp, int gold)
		{
			return new JsonObject { ["exp"] = exp, ["chara_exp"] = charaExp, ["gold"] = gold, ["bonus_gold"] = 0,
				["bonus"] = new JsonObject { ["t"] = false, ["d"] = false, ["s"] = false }, ["treasure"] = new JsonArray(), ["card"] = new JsonArray() };
		}

		// gains of a won battle: player exp, gold, party card exp, friend points for the helper
		List<Card> Win(int exp, int charaExp, int gold)
		{
			_s.AddExp(exp);
			_s.item[10] += gold;
			if (_s.entryFid > 0) _s.item[11] += ((JsonArray)_s.Const["battle_arcana"])[_s.friends.Contains(_s.entryFid) ? 1 : 0].GetValue<int>();
			List<Card> party = _s.forms[Math.Clamp(_s.entryPt, 0, 4)].Where(i => i > 0).Select(_s.GetCard).Where(c => c != null).ToList();
			foreach (Card c in party) _s.AddCardExp(c, charaExp);
			return party;
		}

		JsonObject QuestResult(Request r)
		{
			int qid = r.Int("qid");
			if (_s.entryQid == 0 || _s.entryRaid) return Err(1302);
			JsonObject q = _s.Quest(qid) ?? _s.Quest(_s.entryQid);
			qid = (int)q["quest_id"];
			_s.entryQid = 0;
			int stamina = (int)q["stamina"];
			JsonObject o;
			List<Card> party = new List<Card>(), got = new List<Card>();
			if (r.Int("res") == 1) {
				int exp = 10 + 5 * stamina, gold = 100 + 50 * stamina, charaExp = 20 + 10 * stamina;
				party = Win(exp, charaExp, gold);
				o = Ok();
				o["earns"] = Earns(exp, charaExp, gold);
				// a win beats every enemy: each box dropped is earned (Data/game.json battles: treasure, drop)
				foreach (JsonNode e in _s.entryBattle["waves"].AsArray().SelectMany(w => w["enemy"].AsArray()).Where(e => e["drop"] != null)) {
					JsonObject d = (JsonObject)e["drop"].DeepClone();
					d["treasure"] = (int)e["treasure"];
					_s.Give(d, got);
					o["earns"]["treasure"].AsArray().Add(d);
				}
				o["earns"]["card"] = _s.GotJson(got);
				if (_s.quests.TryGetValue(qid, out QuestCur cur)) {
					cur.stepNow++;
					if (cur.stepNow >= (int)q["chapter_cnt"] && cur.treasure >= ((q["route_treasure"] as JsonArray)?.Count ?? 0)) {	// a route's boxes are steps too
						if (qid == (int)_s.Game["cover"]["quest"]) cur.stepNow = 0;	// the cover event's quest stays, to be won again
						else _s.FinishQuest(qid);
						JsonNode reward = _s.Battle(qid)?["reward"] ?? new JsonObject { ["treasure"] = 1, ["type"] = 7, ["id"] = 0, ["val"] = 500 };
						_s.Give(reward, got);
						o["quest_reward"] = reward.DeepClone();
						if (_s.QuestType(qid) == 1) {	// a campaign's clear present
							_s.AddPresent(new JsonObject { ["title"] = "连锁故事通关奖励", ["text"] = "精灵石x3", ["name"] = "运营",
								["data"] = new JsonObject { ["treasure"] = 2, ["type"] = 5, ["id"] = 0, ["val"] = 3 } });
							o["campaign_present"] = 1;
						}
					}
				}
				if (_s.entryStep == _s.tutorial) _s.SetTutorial(_s.tutorial + 1);	// a tutorial battle won moves the tutorial on
			} else {
				o = Ok();
				o["earns"] = Earns(0, 0, 0);
			}
			o["body"] = new JsonArray(Cat(_s.StatusNodes(), new JsonNode[] { State.Node(Res.CARD_LIST, Res.OVERRIDE, _s.CardsJson(party)) }, _s.GotNodes(got), _s.QuestNodes()));
			if (r.Int("res") == 1 && qid == (int)_s.Game["cover"]["quest"]) {	// its event points, and the fever they start
				if (_s.CoverWin(o["earns"]["treasure"].AsArray().Append(o["quest_reward"])) is string fever) o["fever"] = fever;
				o["body"].AsArray().Add(State.Node(Res.EVENT_USER_DATA, Res.REPLACE, _s.CoverJson()));
			}
			return o;
		}

		JsonObject QuestTreasure(Request r)
		{
			int qid = r.Int("qid");
			JsonObject q = _s.Quest(qid);
			if (q == null || !_s.quests.TryGetValue(qid, out QuestCur cur) || !(q["route_treasure"] is JsonArray rt) || cur.treasure >= rt.Count) return Err(502);
			cur.treasure++;
			_s.item[10] += 300;
			if (cur.stepNow >= (int)q["chapter_cnt"] && cur.treasure >= rt.Count) _s.FinishQuest(qid);
			JsonObject o = Ok(Cat(_s.StatusNodes(), _s.QuestNodes()));
			o["treasure"] = new JsonObject { ["treasure"] = 1, ["type"] = 7, ["id"] = 0, ["val"] = 300 };
			return o;
		}

		JsonObject QuestDrama(Request r)
		{
			int qid = r.Int("qid");
			JsonArray list = new JsonArray();
			// a tutorial quest's dramas are its steps' (as the tutorial played them), another's its battle's; chapters from 1
			JsonNode[] ds = _s.Game["tutorial"]["steps"].AsObject().Where(kv => (int)kv.Value["quest"] == qid).Select(kv => kv.Value["drama"]).Where(d => d != null).ToArray();
			if (ds.Length == 0 && _s.Battle(qid)?["drama"] is JsonObject b) ds = new JsonNode[] { b };
			if (_s.finished.Contains(qid) || (_s.quests.TryGetValue(qid, out QuestCur c) && (c.stepNow > 0 || !c.isNew))) {	// once entered (the book lists a route quest then)
				foreach (JsonNode d in ds) list.Add(new JsonObject { ["chapter"] = list.Count + 1, ["drama"] = d.DeepClone() });
			}
			JsonObject o = Ok();
			o["drama_list"] = list;
			return o;
		}

		// the cover event's opening or ending drama (the first /event/opening joins the event)
		JsonObject Drama(int id, string part)
		{
			JsonObject c = (JsonObject)_s.Game["cover"];
			if (id != (int)c["cover_id"]) return Err(1101);
			JsonObject o = Ok(State.Node(Res.EVENT_USER_DATA, Res.REPLACE, _s.CoverJson()));
			o["drama"] = new JsonObject { ["dramaID"] = id, ["chapter"] = 0, ["charaList"] = c["drama"]["charaList"].DeepClone(), [part] = c["drama"][part].DeepClone() };
			return o;
		}

		// ---- raid ----
		JsonObject RaidNodes(JsonObject o)
		{
			JsonArray b = o["body"] as JsonArray ?? new JsonArray();
			b.Add(State.Node(Res.RAID_BOSS_LIST, Res.REPLACE, new JsonArray(_s.RaidJson())));
			b.Add(State.Node(Res.RAID_USER_DATA, Res.REPLACE, new JsonObject { ["smash"] = _s.raidSmash, ["next"] = Math.Max(_s.raidHp, 0) }));
			b.Add(State.Node(Res.TMP_DATA, Res.REPLACE, _s.TmpJson()));
			o["body"] = b;
			return o;
		}

		bool RaidBoss(Request r) { return r.Int("bid") == (int)_s.Game["raid"]["boss"]["boss_id"]; }

		JsonObject RaidEntry(Request r)
		{
			if (!RaidBoss(r)) return Err(606);
			if (_s.raidHp <= 0) return Err(603);
			int use = Math.Max(1, r.Int("use", 1));
			if (r.Q("item") == "1") {	// the super fruit (item 5): ATK up, no souls spent
				if (_s.item[5] < 1) return Err(703);
				_s.item[5]--;
			} else {
				if (_s.PowerNow < use) return Err(104);
				_s.UsePower(use);
			}
			JsonObject boss = (JsonObject)_s.Game["raid"]["boss"];
			JsonArray waves = new JsonArray(new JsonObject { ["seq"] = 0, ["boss"] = true, ["enemy"] = new JsonArray(new JsonObject {
				["eneid"] = (int)boss["boss_eneid"], ["wait"] = 0, ["px"] = 4, ["pz"] = 1, ["hp"] = 100, ["attack"] = 100,
				["hpCrnt"] = _s.raidHp, ["hpMax"] = (int)boss["hp"], ["mana"] = new JsonArray(), ["treasure"] = 0 }) });
			JsonObject o = Ok(State.Node(Res.USER_DATA, Res.OVERRIDE, _s.UserJson()));
			double atkUp = r.Q("item") == "1" ? (double)_s.Game["raid"]["atk_up"] : 1.0;
			o["battleInfo"] = BattleInfo((int)boss["boss_id"], waves, (int)_s.Game["raid"]["bg"], 3, 180, 0, atkUp, r.Int("pt"));
			_s.entryQid = -1; _s.entryRaid = true; _s.entryFid = r.Int("fid", -1); _s.entryPt = r.Int("pt");
			return o;
		}

		JsonObject RaidResult(Request r)
		{
			if (!_s.entryRaid || !RaidBoss(r)) return Err(606);
			_s.entryRaid = false; _s.entryQid = 0;
			int damage = Math.Max(0, r.Int("damage"));
			_s.raidHp = Math.Max(0, _s.raidHp - damage);
			_s.raidSmash += damage;
			_s.raidAttackers[_s.uid] = (_s.raidAttackers.TryGetValue(_s.uid, out int d) ? d : 0) + damage;
			JsonObject o = Ok();
			List<Card> party = new List<Card>();
			if (r.Int("res") == 1 || _s.raidHp == 0) {
				party = Win(50, 50, 1000);
				o["earns"] = Earns(50, 50, 1000);
			} else {
				o["earns"] = Earns(0, 0, 0);
			}
			o["body"] = new JsonArray(Cat(_s.StatusNodes(), new JsonNode[] { State.Node(Res.CARD_LIST, Res.OVERRIDE, _s.CardsJson(party)) }));
			return RaidNodes(o);
		}

		JsonObject RaidRecord(Request r)
		{
			if (!RaidBoss(r)) return Err(606);
			JsonObject o = RaidNodes(Ok());
			o["title"] = "讨伐报酬";
			o["result"] = "造成的伤害: " + _s.raidSmash + "\n剩余HP: " + _s.raidHp;
			if (_s.raidHp <= 0 && _s.raidAttackers.ContainsKey(_s.uid)) o["text"] = "击败了古龙！";	// a defeat bonus only for those who fought
			return o;
		}

		// ---- recovery and items ----
		// pays with a stone (type 0) or the given item (type 1)
		int Pay(int type, int itemId)
		{
			if (type == 0) { if (_s.soulStone < 1) return 1001; _s.soulStone--; }
			else { if (_s.item[itemId] < 1) return 703; _s.item[itemId]--; }
			return 0;
		}

		JsonObject RecoverAP(int type, int itemId)
		{
			if (_s.StaminaNow >= _s.staminaMax) return Err(109);
			int e = Pay(type, itemId);
			if (e != 0) return Err(e);
			_s.stmRefillTime = State.Now;
			return Ok(_s.StatusNodes());
		}

		JsonObject RecoverBP(int type, int itemId)
		{
			if (_s.PowerNow >= _s.powerMax) return Err(110);
			int e = Pay(type, itemId);
			if (e != 0) return Err(e);
			_s.pwrRefillTime = State.Now;
			return Ok(_s.StatusNodes());
		}

		JsonObject UseItem(Request r)
		{
			int id = r.Int("item");
			switch (id) {
			case 1: case 4: return RecoverAP(1, id);
			case 2: case 5: return RecoverBP(1, id);
			default: return Err(id > 0 && id < 15 && _s.item[id] < 1 ? 703 : 702);
			}
		}

		// ---- cards ----
		JsonObject Gacha(Request r)
		{
			int cnt = Math.Clamp(r.Int("cnt", 1), 1, 10);
			if (_s.cards.Count + cnt > _s.cardMax) return Err(108);
			if (r.Int("type") == 1) {
				if (_s.soulStone < 5 * cnt) return Err(1001);
				_s.soulStone -= 5 * cnt;
			} else {
				int cost = _s.ConstInt("normalgacha_rate") * cnt;
				if (_s.item[11] < cost) return Err(202);
				_s.item[11] -= cost;
			}
			int[] pool = _s.Game["gacha"].AsArray().Select(x => (int)x).ToArray();
			List<Card> got = new List<Card>();
			for (int i = 0; i < cnt; i++) got.Add(_s.NewCard(pool[(int)(_s.cardIdx % pool.Length)]));	// in turn, not by chance
			return Ok(Cat(_s.GotNodes(got), _s.StatusNodes(), _s.QuestNodes()));
		}

		JsonObject Token(Request r)
		{
			int id = r.Int("item", 1), cnt = Math.Max(1, r.Int("cnt", 1));
			if (id < 1 || id > 14) return Err(1603);
			if (_s.item[13] < cnt) return Err(703);
			_s.item[13] -= cnt;
			_s.item[id] += cnt;
			return Ok(_s.StatusNodes());
		}

		// the cards given by idx: null when one is missing, in a party or locked (code in err)
		List<Card> Pick(long[] idxs, out int err)
		{
			err = 0;
			List<Card> list = new List<Card>();
			foreach (long i in idxs.Distinct()) {
				Card c = _s.GetCard(i);
				if (c == null) { err = 301; return null; }
				if (_s.InParty(i)) { err = 304; return null; }
				if (c.locked) { err = 305; return null; }
				list.Add(c);
			}
			return list;
		}

		JsonArray Idxs(IEnumerable<Card> cs) { return new JsonArray(cs.Select(c => (JsonNode)new JsonObject { ["idx"] = c.idx }).ToArray()); }

		JsonObject Compose(Request r)
		{
			Card b = _s.GetCard(r.Int("ba"));
			long[] mt = r.Longs(r.Query, "mt");
			if (b == null || mt.Length == 0 || mt.Contains(b.idx)) return Err(301);
			List<Card> mats = Pick(mt, out int err);
			if (mats == null) return Err(err);
			int cost = b.lv * 100 * mats.Count;
			if (_s.item[10] < cost) return Err(302);
			_s.item[10] -= cost;
			_s.Fuse(b, mats);
			JsonObject o = Ok(Cat(new JsonNode[] { State.Node(Res.CARD_LIST, Res.REMOVE, Idxs(mats)), State.Node(Res.CARD_LIST, Res.OVERRIDE, _s.CardsJson(new[] { b })) }, _s.StatusNodes()));
			o["success"] = 0;
			return o;
		}

		JsonObject Sell(Request r)
		{
			List<Card> cs = Pick(r.Longs(r.Query, "c"), out int err);
			if (cs == null) return Err(err);
			JsonArray rings = _s.Const["sell_ring"]["chara"].AsArray();
			foreach (Card c in cs) {
				int rarity = (int)_s.Chara(c.id)["rarity"];
				_s.item[10] += _s.SellPrice(c);
				_s.item[13] += rarity < rings.Count ? (int)rings[rarity] : 0;
				_s.cards.Remove(c);
			}
			return Ok(Cat(new JsonNode[] { State.Node(Res.CARD_LIST, Res.REMOVE, Idxs(cs)) }, _s.StatusNodes()));
		}

		JsonObject Extend(Request r)
		{
			if (_s.soulStone < 1) return Err(1001);
			if (_s.cardMax + 5 > _s.ConstInt("card_limit")) return Err(108);
			_s.soulStone--;
			_s.cardMax += 5;
			return Ok(_s.StatusNodes());
		}

		JsonObject Parties(Request r)
		{
			long[][] forms = _s.forms.Select(f => (long[])f.Clone()).ToArray();
			for (int i = 0; i < 5; i++) {
				long[] m = r.Longs(r.Form, "m" + i), s = r.Longs(r.Form, "s" + i);
				if (m.Length == 0 && s.Length == 0) continue;
				if (m.Length > 4 || s.Length > 2) return Err(101);
				long[] f = { -1, -1, -1, -1, -1, -1 };
				if (!(m.Length == 1 && m[0] == -1)) {
					Array.Copy(m, f, m.Length);
					Array.Copy(s, 0, f, 4, s.Length);
				}
				long[] used = f.Where(x => x > 0).ToArray();
				if (used.Any(x => _s.GetCard(x) == null)) return Err(301);
				if (used.Distinct().Count() != used.Length) return Err(316);
				if (_s.PartyCost(f) > _s.costMax) return Err(102);
				forms[i] = f;
			}
			_s.forms = forms;
			_s.nowFormIdx = Math.Clamp(r.Int("pt"), 0, 4);
			List<Card> changed = new List<Card>();
			foreach (long i in r.Longs(r.Form, "lk")) { Card c = _s.GetCard(i); if (c != null) { c.locked = true; changed.Add(c); } }
			foreach (long i in r.Longs(r.Form, "ul")) { Card c = _s.GetCard(i); if (c != null) { c.locked = false; changed.Add(c); } }
			return Ok(State.Node(Res.USER_DATA, Res.OVERRIDE, _s.UserJson()), State.Node(Res.USER_DECK, Res.REPLACE, _s.DeckJson()), State.Node(Res.CARD_LIST, Res.OVERRIDE, _s.CardsJson(changed)));
		}

		// ---- shop and stones ----
		JsonObject ShopList(Request r)
		{
			JsonArray list = (JsonArray)_s.Game["shop"].DeepClone();
			foreach (JsonNode g in list) g["bought"] = _s.bought.TryGetValue((int)g["goods_id"], out int n) ? n : 0;
			JsonObject o = Ok();
			o["list"] = list;
			o["validtime"] = State.Now + 3600;
			return o;
		}

		JsonObject ShopBuy(Request r)
		{
			int id = r.Int("g"), cnt = Math.Max(1, r.Int("c", 1));
			JsonNode g = _s.Game["shop"].AsArray().FirstOrDefault(x => (int)x["goods_id"] == id);
			if (g == null) return Err(902);
			int limit = (int)g["limit"], had = _s.bought.TryGetValue(id, out int n) ? n : 0;
			if (limit > 0 && had + cnt > limit) return Err(901);
			if (_s.soulStone < (int)g["price"] * cnt) return Err(1001);
			_s.soulStone -= (int)g["price"] * cnt;
			_s.bought[id] = had + cnt;
			List<Card> got = new List<Card>();
			for (int i = 0; i < cnt; i++) foreach (JsonNode d in g["item_list"].AsArray()) _s.Give(d, got);
			return Ok(_s.StatusNodes());
		}

		JsonObject StoneList(Request r)
		{
			JsonObject o = Ok();
			o["purchase"] = new JsonObject { ["list"] = _s.Game["stones"].DeepClone(), ["validtime"] = State.Now + 3600 };
			return o;
		}

		// a store receipt: JSON with productId and orderId (only a test's own purchase makes one)
		JsonObject Purchase(Request r)
		{
			JsonNode receipt;
			try { receipt = JsonNode.Parse(r.Form["data"] ?? r.Form["receipt"] ?? ""); } catch (Exception) { return Err(1406); }
			string product = (string)receipt?["productId"], order = (string)receipt?["orderId"] ?? r.Form["tid"];
			JsonNode p = _s.Game["stones"].AsArray().FirstOrDefault(x => (string)x["id"] == product);
			if (p == null || order == null) return Err(1406);
			if (!_s.usedCodes.Add("order:" + order)) return Err(1405);
			_s.soulStone += (int)p["stone"];
			return Ok(State.Node(Res.STONE_CNT, Res.REPLACE, _s.soulStone));
		}

		// ---- friends ----
		JsonObject Friend(string op, Request r)
		{
			int fid = r.Int("fid");
			if (fid == _s.uid) return Err(403);
			if (_s.Other(fid) == null) return Err(401);
			JsonObject one = _s.FriendListJson(new[] { fid });
			switch (op) {
			case "accept":
				if (!_s.offered.Remove(fid)) return Err(405);
				if (!_s.friends.Contains(fid)) _s.friends.Add(fid);
				return Ok(State.Node(Res.FRIEND_LIST, Res.APPEND, _s.FriendListJson(new[] { fid })), State.Node(Res.FRIEND_OFFERED_LIST, Res.REPLACE, _s.FriendListJson(_s.offered)),
					State.Node(Res.USER_PARAM, Res.REPLACE, _s.UserParamJson()), State.Node(Res.USER_DATA, Res.OVERRIDE, _s.UserJson()));
			case "release":
				if (!_s.friends.Remove(fid)) return Err(401);
				return Ok(State.Node(Res.FRIEND_LIST, Res.REMOVE, one), State.Node(Res.USER_DATA, Res.OVERRIDE, _s.UserJson()));
			case "offer":
				if (_s.friends.Contains(fid)) return Err(404);
				if (_s.sent.Contains(fid)) return Err(402);
				_s.sent.Add(fid);
				return Ok();
			default:	// remove_offer: the client sends it to turn down a request it received
				if (!_s.offered.Remove(fid) && !_s.sent.Remove(fid)) return Err(405);
				return Ok();
			}
		}

		JsonObject FriendSearch(Request r)
		{
			JsonNode o = _s.Game["others"].AsArray().FirstOrDefault(x => (string)x["open_id"] == r.Q("oid"));
			if (o == null) return Err(406);
			JsonObject a = Ok();
			a["friend"] = _s.FriendJson((int)o["uid"]);
			return a;
		}

		// ---- presents ----
		JsonObject PresentRecv(Request r)
		{
			List<Present> ps = new List<Present>();
			foreach (long i in r.Longs(r.Query, "p").Distinct()) {
				Present p = _s.presents.FirstOrDefault(x => x.idx == i);
				if (p == null) return Err(801);
				ps.Add(p);
			}
			int newCards = ps.Where(p => (int)p.info["data"]["type"] == 0).Sum(p => Math.Max(1, (int)p.info["data"]["val"]));
			if (_s.cards.Count + newCards > _s.cardMax) return Err(108);
			List<Card> got = new List<Card>();
			foreach (Present p in ps) { _s.Give(p.info["data"], got); _s.presents.Remove(p); }
			List<JsonNode> body = new List<JsonNode>(_s.GotNodes(got));
			body.AddRange(_s.QuestNodes());
			body.Add(State.Node(Res.PRESENT_LIST, Res.REMOVE, new JsonArray(ps.Select(p => (JsonNode)new JsonObject { ["idx"] = p.idx }).ToArray())));
			body.AddRange(_s.StatusNodes());
			return Ok(body.ToArray());
		}

		// a deep-link reward: each link (path and query without cnt/timestamp) pays once
		JsonObject Atom(Request r)
		{
			string code = r.Path + "?" + string.Join("&", r.Query.AllKeys.Where(k => k != "cnt" && k != "timestamp").Select(k => k + "=" + r.Query[k]));
			if (!_s.usedCodes.Add("atom:" + code)) return Err(1502);
			_s.AddPresent(new JsonObject { ["title"] = "活动奖励", ["text"] = "精灵石x5", ["name"] = "运营",
				["data"] = new JsonObject { ["treasure"] = 2, ["type"] = 5, ["id"] = 0, ["val"] = 5 } });
			JsonObject o = Ok(State.Node(Res.TMP_DATA, Res.REPLACE, _s.TmpJson()));
			o["msg"] = "获得了活动奖励。\n请在礼物箱中确认";
			return o;
		}

		// ---- account ----
		JsonObject Rename(Request r)
		{
			if (r.Q("name") != null) { if (!ValidName(r.Q("name"))) return Err(106); _s.name = r.Q("name"); }
			if (r.Q("hero") != null) { if (!ValidName(r.Q("hero"))) return Err(106); _s.heroName = r.Q("hero"); }
			return Ok(State.Node(Res.USER_DATA, Res.OVERRIDE, _s.UserJson()));
		}

		JsonObject Takeover(Request r)
		{
			if (r.Form["account"] != _s.account) return Err(114);
			if (r.Form["pass"] != _s.password) return Err(112);
			if (_s.passValid < State.Now) return Err(115);
			return Ok();
		}

		JsonObject Book(Request r)
		{
			JsonObject o = Ok();
			o["finished_quest"] = _s.FinishedJson();
			JsonObject cover = (JsonObject)_s.Game["cover"];	// the cover events the player joined
			o["cover_list"] = _s.coverPoint < 0 ? new JsonArray() : new JsonArray(new JsonObject { ["cover_id"] = (int)cover["cover_id"],
				["name"] = (string)cover["name"], ["text"] = (string)cover["text"], ["rank"] = 1 });
			// per owned card: its quests (the id once cleared, else -1) and skills
			o["card_list"] = new JsonArray(_s.ownedCard.Select(cid => (JsonNode)new JsonObject {
				["cid"] = cid,
				["quest"] = State.Arr(_s.QuestsOf(cid).Select(q => _s.finished.Contains(q) ? q : -1)),
				["skillid"] = _s.Chara(cid)["skillid"].DeepClone() }).ToArray());
			return o;
		}

		static JsonObject With(JsonObject o, string k, JsonNode v) { o[k] = v; return o; }

		Dictionary<string, Func<Request, JsonObject>> Handlers()
		{
			return new Dictionary<string, Func<Request, JsonObject>> {
				["/session/login"] = Login,
				["/user/all_data"] = r => AllData(r),
				["/user/part_data"] = r => AllData(r, false),	// the map's refresh on a new day: the client keeps its quest lists
				["/user/half_data"] = r => Ok(_s.QuestNodes(true)),
				["/tutorial"] = Tutorial,
				["/tutorial/entry"] = TutorialEntry,
				["/quest/entry"] = QuestEntry,
				["/quest/ready"] = r => Ok(),
				["/quest/result"] = QuestResult,
				["/quest/treasure"] = QuestTreasure,
				["/quest/skip"] = r => Ok(),
				["/quest/drama"] = QuestDrama,
				["/raid/list"] = r => RaidNodes(Ok()),
				["/raid/entry"] = RaidEntry,
				["/raid/result"] = RaidResult,
				["/raid/call"] = r => RaidBoss(r) ? RaidNodes(Ok()) : Err(606),
				["/raid/record"] = RaidRecord,
				["/user/help"] = r => Ok(State.Node(Res.HELP_LIST, Res.REPLACE, _s.FriendListJson(_s.Game["others"].AsArray().Select(o => (int)o["uid"])))),
				["/user/set_flag"] = r => { _s.clientFlag = r.Int("flag", _s.clientFlag); return Ok(State.Node(Res.USER_DATA, Res.OVERRIDE, _s.UserJson())); },
				["/user/set_option"] = r => { _s.optionFlag = r.Int("flag", _s.optionFlag); return Ok(State.Node(Res.USER_DATA, Res.OVERRIDE, _s.UserJson())); },
				["/user/rename"] = Rename,
				["/user/recover_ap"] = r => RecoverAP(r.Int("type"), 1),
				["/user/recover_bp"] = r => RecoverBP(r.Int("type"), 2),
				["/user/continue"] = r => { int e = Pay(r.Int("type"), 3); return e != 0 ? Err(e) : Ok(_s.StatusNodes()); },
				["/item/use"] = UseItem,
				["/gacha"] = Gacha,
				["/token"] = Token,
				["/card/compose"] = Compose,
				["/card/sell"] = Sell,
				["/card/extend"] = Extend,
				["/user/parties"] = Parties,
				["/shop/list"] = ShopList,
				["/shop/buy"] = ShopBuy,
				["/shop/purchase"] = StoneList,
				["/purchase/android"] = Purchase,
				["/purchase/ios"] = Purchase,
				["/friend/accept"] = r => Friend("accept", r),
				["/friend/release"] = r => Friend("release", r),
				["/friend/offer"] = r => Friend("offer", r),
				["/friend/remove_offer"] = r => Friend("remove_offer", r),
				["/friend/list"] = r => Ok(State.Node(Res.FRIEND_LIST, Res.REPLACE, _s.FriendListJson(_s.friends))),
				["/friend/offered"] = r => Ok(State.Node(Res.FRIEND_OFFERED_LIST, Res.REPLACE, _s.FriendListJson(_s.offered)), State.Node(Res.USER_PARAM, Res.REPLACE, _s.UserParamJson())),
				["/friend/offered_cnt"] = r => Ok(State.Node(Res.USER_PARAM, Res.REPLACE, _s.UserParamJson())),
				["/friend/search"] = FriendSearch,
				["/present/list"] = r => Ok(State.Node(Res.PRESENT_LIST, Res.REPLACE, new JsonArray(_s.presents.Select(p => (JsonNode)_s.PresentJson(p)).ToArray()))),
				["/present/recv"] = PresentRecv,
				["/tmp"] = r => Ok(State.Node(Res.TMP_DATA, Res.REPLACE, _s.TmpJson()), State.Node(Res.USER_PARAM, Res.REPLACE, _s.UserParamJson())),
				["/event/data"] = r => Ok(State.Node(Res.EVENT_USER_DATA, Res.REPLACE, _s.CoverJson())),
				["/event/opening"] = r => { _s.coverPoint = Math.Max(_s.coverPoint, 0); return Drama((int)_s.Game["cover"]["cover_id"], "opening"); },
				["/event/opening_drama"] = r => Drama(r.Int("id"), "opening"),
				["/event/ending_drama"] = r => Drama(r.Int("id"), "ending"),
				["/user/book"] = Book,
				["/user/get_account"] = r => With(With(Ok(), "account", _s.account), "pass_validtime", _s.passValid),
				["/user/set_password"] = r => {
					string p = r.Form["pass"];
					if (p == null || p.Length < 4) return Err(111);
					_s.password = p; _s.passValid = State.Now + 7 * 86400;
					return With(Ok(), "pass_validtime", _s.passValid);
				},
				["/user/takeover"] = Takeover,
				["/user/incentive"] = r => { _s.clientFlag |= 131072; return Ok(State.Node(Res.USER_DATA, Res.OVERRIDE, _s.UserJson())); },
				["/dev/debug_user/add_stone"] = r => { _s.soulStone += r.Int("add_cnt"); return Ok(State.Node(Res.STONE_CNT, Res.REPLACE, _s.soulStone)); },
				["/dev/debug_user/skip_tutorial"] = r => {
					int step = Math.Clamp(r.Int("step", 21), 0, 21);
					// the tutorial's quests as played up to the step: those wholly before it cleared, the next one open (the map's places stay)
					int open = 0;
					foreach (var g in _s.Game["tutorial"]["steps"].AsObject().GroupBy(kv => (int)kv.Value["quest"])) {
						_s.finished.Remove(g.Key);
						if (g.All(kv => int.Parse(kv.Key) < step)) { _s.quests.Remove(g.Key); _s.finished.Add(g.Key); }
						else if (open++ == 0) _s.AddQuest(g.Key);
						else _s.quests.Remove(g.Key);
					}
					_s.SetTutorial(step);
					return Ok(Cat(new JsonNode[] { State.Node(Res.USER_DATA, Res.OVERRIDE, _s.UserJson()) }, _s.QuestNodes()));
				},
			};
		}
	}
}
