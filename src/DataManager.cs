/*
 * Holds the game's client-side data: one process-wide DataManager that owns a set of per-domain
 * data objects and exposes them through static properties, plus the plain data classes those
 * objects fill in. CreateInstance must run before any static accessor is read, because every
 * accessor dereferences the private singleton. It also starts the asynchronous UUID request and
 * builds the daBattle object, whose constructor reads the helper-usage file from disk. Time
 * helpers keep one offset between device and server clocks, set by setServerTime and applied by
 * getServerTime; the display helpers build on that. CardInfo, daBattle and the other classes read
 * master data back through the static accessors, so master tables must be loaded before they are
 * used.
 */
#define DISP_DEBUG_LOG

using UnityEngine;
using System.Collections.Generic;
using Ionic.Zlib;
using System;
using MiniJSON;
using Ionic.Zip;

/// <summary>
/// Unity ScriptableObject used only as a holder; the static fields below are shared by the whole
/// process and are never reset after creation.
/// </summary>
public class DataManager : ScriptableObject
{
	private static DataManager _inst = null;
	private static GameObject _accessorObj = null;
	/// <summary>
	/// Filled only by the native GetUUID callback; stays null until that callback succeeds.
	/// </summary>
	private static string UUID = null;
	/// <summary>
	/// Goes back to false at the start of each request, so callers can poll IsEnableUUID to know
	/// when UUID is usable.
	/// </summary>
	private static bool EnableUUID = false;

	private DataAccessor _accessorInst = null;
	private daSession _session = null;
	private daConfig _config = null;
	private daUser _user = null;
	private daFile _file = null;
	private daBattle _battle = null;
	private daCharacter _chara = null;
	private daWeapon _weapon = null;
	private daItem _item = null;
	private daSkill _skill = null;
	private daEpisode _episode = null;
	private daMap _map = null;
	private daQuest _quest = null;
	private daRaid _raid = null;
	private daCover _cover = null;
	private daGameInfo _gameinfo = null;
	private daShopItem _shop = null;
	private daWorldAreaInfo _worldArea = null;
	private daEnvironment _environment = null;
	private FileConfig _fileConfig = null;
	/// <summary>
	/// Device time minus server time, in seconds; getServerTime subtracts it from the device clock.
	/// </summary>
	private int _serverTimeDiff = 0;	// サーバとデバイスの時差

#region シングルトン取得プロパティ
	/// <summary>
	/// Each accessor reads _inst directly, so calling any of them before CreateInstance throws a
	/// NullReferenceException.
	/// </summary>
	public static DataAccessor accessor { get{ return _inst._accessorInst;} }
	public static daConfig config { get{ return _inst._config;} }
	public static daUser user { get{ return _inst._user;} }
	public static daFile file { get{ return _inst._file;} }
	public static daSession session { get{ return _inst._session;} }
	public static daBattle battle { get{ return _inst._battle;} }
	public static daGameInfo gameinfo { get{ return _inst._gameinfo;} }
	public static daCharacter chara { get{ return _inst._chara;} }
	public static daWeapon weapon { get{ return _inst._weapon;} }
	public static daSkill skill { get{ return _inst._skill;} }
	public static daMap map { get{ return _inst._map;} }
	public static daEpisode episode { get{ return _inst._episode;} }
	public static daQuest quest { get{ return _inst._quest;} }
	public static daItem item { get{ return _inst._item;} }
	public static daRaid raid { get{ return _inst._raid;} }
	public static daCover cover { get{ return _inst._cover;} }
	public static daShopItem shop { get{ return _inst._shop;} }
	public static FileConfig fileConfig { get{ return _inst._fileConfig;} }
	public static daWorldAreaInfo worldArea { get { return _inst._worldArea;}}
	public static daEnvironment environment { get { return _inst._environment;} }
#endregion
	
	/// <summary>
	/// ローカルのマスターのバージョンと、サーバーのバージョンが同一か
	/// </summary>
	public static bool MasterDataVersionValid {
		get {
			// Only the worldinfo key is compared. PlayerPrefs.GetInt returns 0 for a missing key,
			// so a device that never stored a version compares 0 against the server value.
			return gameinfo.version != null && gameinfo.version.worldinfo == GetLocalMasterVersion("worldinfo");
		}
	}
	
	/// <summary>
	/// マスターデータのローカルバージョンを取得する
	/// </summary>
	public static int GetLocalMasterVersion(string key) {
		// Keys are stored with an "MST" prefix, so key "worldinfo" is saved as "MSTworldinfo".
		return PlayerPrefs.GetInt("MST" + key);
	}
	
	/// <summary>
	/// マスターデータのローカルバージョンをセットする
	/// </summary>
	public static void SetLocalMasterVersion(string key, int version) {
		PlayerPrefs.SetInt("MST" + key, version);
	}

	public static void InitUUID()
	{
		EnableUUID = false;
		// The first argument is false here and true in IssueUUID; on success both the id and the
		// enabled flag are set together.
		NativePlugin.GetUUID(false, (result, ret_id) => {
			if (result) {
				UUID = ret_id;
				EnableUUID = result;
			} else {
				// A failure result carries a reason in ret_id; only "MAINTENANCE" gets its own
				// message, and every other failure shows the connection message.
				string errorMessage = (ret_id == "MAINTENANCE") ? "目前维护中" : "无法连结网际网路。\n请在信号环境良好处重试。";

				SequenceManager.SetErrorWindow(res => {
					// Retrying calls InitUUID again from the error window's callback, so the
					// request repeats until it succeeds or the window is dismissed another way.
					InitUUID();
				} , errorMessage, "重试", null);
			}		
		});
	}

	public static void IssueUUID()
	{
		EnableUUID = false;
		NativePlugin.GetUUID(true, (result, ret_id) => {
			// Unlike InitUUID, this stores ret_id even when result is false and shows no error
			// window, so UUID can hold a failure value while IsEnableUUID reports false.
			UUID = ret_id;
			EnableUUID = result;
		});
	}

	public static string GetUUID()
	{
		return UUID;
	}

	public static bool IsEnableUUID()
	{
		return EnableUUID;
	}

	public static void CreateInstance()
	{
		// Unity's bool conversion on an Object is false for both null and destroyed instances, so
		// a destroyed instance is created again.
		if(_inst) {
			DebugUtils.Log("DataManager is already created!", eDebugLogLevel.Verbose);
			return;
		}
		
		_inst = (DataManager)ScriptableObject.CreateInstance("DataManager");
		_inst._fileConfig = new FileConfig("server.ini");
		
		DebugUtils.Log("DataManager.CreateInstance()", eDebugLogLevel.Default);
		
		// Starts the UUID request before the data objects exist; the callback only touches the
		// static UUID fields, so the order is safe for them.
		InitUUID();
		
		_inst._session = new daSession();
		_inst._config = new daConfig();
		_inst._file = new daFile();
		_inst._user = new daUser();
		_inst._map = new daMap();
		_inst._quest = new daQuest();
		// daBattle's constructor loads helper.data from the documents path during creation.
		_inst._battle = new daBattle();
		_inst._chara = new daCharacter();
		_inst._weapon = new daWeapon();
		_inst._item = new daItem();
		_inst._skill = new daSkill();
		_inst._episode = new daEpisode();
		_inst._gameinfo = new daGameInfo();
		_inst._raid = new daRaid();
		_inst._cover = new daCover();
		_inst._shop = new daShopItem();
		_inst._worldArea = new daWorldAreaInfo();
		_inst._environment = new daEnvironment();
		
		_inst._serverTimeDiff = 0;

		// A separate GameObject carries the DataAccessor component, because a ScriptableObject
		// cannot host MonoBehaviour components itself.
		_accessorObj = new GameObject();
		_accessorObj.name = "DataManager Accessor";
		_inst._accessorInst = _accessorObj.AddComponent<DataAccessor>();
		DebugUtils.Assert(_inst._accessorInst != null, "DataAccessor Instanciate Failed!!");
		// Keeps the accessor alive across scene loads, matching the lifetime of the static
		// singleton.
		GameObject.DontDestroyOnLoad(_accessorObj);
	}

	/// <summary>
	/// 進捗情報のクリア.
	/// </summary>
	public static void ClearProgress() {
		// Resets only user, map, battle, quest, raid and cover progress; master data such as
		// chara, weapon, config and gameinfo is kept.
		DataManager._inst._user.ClearProgress();
		DataManager._inst._map.ClearProgress();
		DataManager._inst._battle.ClearProgress();
		DataManager._inst._quest.ClearProgress();
		DataManager._inst._raid.ClearProgress();
		DataManager._inst._cover.ClearProgress();
	}

	/// <summary>
	/// サーバー上の現在時刻を取得する
	/// </summary>
	/// <returns>The server time.</returns>
	public static int getServerTime()
	{
		// Example: device clock 1000 with a stored diff of 10 gives a server time of 990.
		return getUnixTime() - _inst._serverTimeDiff;
	}
	
	/// <summary>
	/// サーバー・デバイス時刻差の取得.
	/// </summary>
	public static int getServerTimeDiff()
	{
		return _inst._serverTimeDiff;
	}

	/// <summary>
	/// サーバー時刻からの時刻差を設定する
	/// </summary>
	public static int setServerTime(int svrTime)
	{
		// A zero server time is treated as "no server time" and gives a diff of 0, so server time
		// then follows the device clock.
		if (svrTime == 0)
		{
			svrTime = getUnixTime();
		}
		
		// Example: device 1000, server 990 stores diff 10; the assignment's value is also
		// returned.
		return _inst._serverTimeDiff = getUnixTime() - svrTime;
	}
	
	public static readonly DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	/// <summary>
	/// 現在時刻をUnixTimeで返す
	/// </summary>
	public static int getUnixTime()
	{
		// Truncates to whole seconds; the int result overflows after 2038.
		return (int)(DateTime.UtcNow - unixEpoch).TotalSeconds;
	}
	public static int getUnixTime(DateTime dt)
	{
		return (int)(dt - unixEpoch).TotalSeconds;
	}
	
	/// <summary>
	/// 現在時刻をDateTimeで返す.
	/// </summary>
	public static DateTime getDateTime(int unixTime)
	{
		// +9時間してUTCから日本時間に変換する
		return new DateTime((unixTime + 9*60*60L) * 10000000L + DataManager.unixEpoch.Ticks);
	}
	
	/// <summary>
	/// 時刻を文字列で取得する
	/// </summary>
	public static string getTimeString(int unixTime, bool showSecond)
	{
		// Fields come from getDateTime, so the text is in the +9 hour offset, not the device's
		// local zone.
		DateTime jstTime = getDateTime(unixTime);
		
		// Zero-padded, for example 2024/03/05 07:09, with ":SS" appended when showSecond is true.
		string ret = string.Format("{0:D4}/{1:D2}/{2:D2} {3:D2}:{4:D2}", jstTime.Year, jstTime.Month, jstTime.Day, jstTime.Hour, jstTime.Minute);
		if (showSecond) {
			ret += string.Format(":{0:D2}", jstTime.Second);
		}
		return ret;
	}

	/// <summary>
	/// 時刻を文字列で取得する
	/// </summary>
	public static string getDiffTime(int unixTime, bool isFuture)
	{
		// Positive means unixTime is in the past relative to server time, negative means it is in
		// the future.
		int diffSec = DataManager.getServerTime() - unixTime;
		if (diffSec < 0) {
			// For future times, subtracting 60 before the integer division rounds the minute count
			// up. Example: 90 s ahead gives -150, then 2 minutes.
			diffSec -= 60;
		}
		int diffMin = Mathf.Abs(diffSec) / 60;
		string ret;
		// Strictly greater, so exactly 1440 minutes reads as 24 hours rather than 1 day.
		if (diffMin > 60 * 24) { // 24時間以上
			ret = (diffMin / (60 * 24)) + "日"; 
		} else if (diffMin >= 60) { // 1時間以上
			ret = (diffMin / 60) + "小时"; 
		} else {
			ret = diffMin + "分"; 
		}

		// The four branches combine the direction of the difference with isFuture. Past with
		// isFuture returns a fixed phrase and future without isFuture returns another, and neither
		// uses ret.
		if (diffSec >= 0) {
			if (isFuture) {
				return "还剩一点";
			} else {
				return ret + "前";
			}
		} else {
			if (isFuture) {
				return "剩余 " + ret;
			} else {
				return "刚才";
			}
		}
	}
}

#region データクラス
/// <summary>
/// One reward entry; treasure and type classify it, and id and val identify the item and its
/// amount.
/// </summary>
public class ItemDetail
{
	public TreasureType				treasure;
	public TreasureKind				type;
	public int						id;
	public int						val;
	public bool						isClosed;
	public int						fever;
	
	/// <summary>
	/// カードか
	/// </summary>
	public bool isCardType {
		get {
			// Four TreasureKind values count as cards; every other kind returns false.
			if (type == TreasureKind.card || type == TreasureKind.chara_rf || type == TreasureKind.weapon_rf || type == TreasureKind.weapon_ev) return true;
			return false;
		}
	}
}

/*
 * 敵の情報
 * BattleManagerのEnemyObjとは違います
 */
public class EnemyInfo
{
	/// <summary>
	/// Placement and stats of one enemy within an enemy set; the fields after the optional comment
	/// are not set from the base values here.
	/// </summary>
	public int eneid;
	public int wait;
	public int px;
	public int pz;
	public int hp;
	public int attack;
	
	// オプションのパラメータ
	public int			hpCrnt;		// 現在のHP
	public int			hpMax;		// HPMAX
	public int			enemyIdx;	// 敵インデックス
	public TreasureType	treasure;	// 与える報酬品
	public int[]		mana = null;
	public int			generateIdx = 0;
	public bool			warningInfo = false;	// 警告対象？
}

/// <summary>
/// One wave of enemies in a battle's eneset array; seq orders the waves.
/// </summary>
public class EnesetList
{
	public int seq;
	public bool boss;	// ボスかどうか
	public EnemyInfo[] enemy;	// 出て来る敵
}

/// <summary>
/// A snapshot of a character's level, stats and weapon options, used as the before and after halves
/// of CharaResultInfo.
/// </summary>
public class CharaLvInfo
{
	public int	lv;
	public int	maxlv;
	public int	atk;
	public int	hp;
	public float expRate;
	public int weaponid;
	public int weaponlv;
	public int attackOpt;
	public int criticalOpt;
	public int guardOpt;
}

/// <summary>
/// Before-and-after comparison for one character card after a battle.
/// </summary>
public class CharaResultInfo
{
	public CharaLvInfo prev;
	public CharaLvInfo now;
	public int expToNext;
	public int successMode;
	public Texture charaTex;
	public int charaID;
	public long cardIdx;
	public QuestDigest newOpenedQuest;		// 今回の戦闘で開いたエピソードのクエスト情報

	/// <summary>
	/// When cardPrev is null, prev mirrors cardNow with expRate 0, so a newly obtained card shows
	/// no progress change. Both paths read maxlv_now, which needs the character master entry for
	/// the card's ID.
	/// </summary>
	public void Create(CardInfo cardPrev, CardInfo cardNow)
	{
		charaID = cardNow.ID;
		cardIdx = cardNow.idx;
		newOpenedQuest = null;
		prev = new CharaLvInfo();
		if (cardPrev == null) {
			prev.lv = cardNow.lv;
			prev.maxlv = cardNow.maxlv_now;
			prev.atk = cardNow.ATK;
			prev.hp  = cardNow.HP;
			prev.weaponid = cardNow.weaponid;
			prev.weaponlv = cardNow.weaponlv;
			prev.attackOpt = cardNow.weaponAttack;
			prev.criticalOpt = cardNow.weaponCritical;
			prev.guardOpt = cardNow.weaponGuard;
			prev.expRate = 0.0f;
		}
		else {
			prev.lv = cardPrev.lv;
			prev.maxlv = cardPrev.maxlv_now;
			prev.atk = cardPrev.ATK;
			prev.hp = cardPrev.HP;
			prev.weaponid = cardPrev.weaponid;
			prev.weaponlv = cardPrev.weaponlv;
			prev.attackOpt = cardPrev.weaponAttack;
			prev.criticalOpt = cardPrev.weaponCritical;
			prev.guardOpt = cardPrev.weaponGuard;
			// The zero check avoids dividing by zero. Example: disp_exp 30 and next_exp 120 give
			// 0.25; values above 1 are clamped.
			prev.expRate = cardPrev.next_exp == 0 ? 0f : (float)cardPrev.disp_exp / (float)cardPrev.next_exp;
			if (prev.expRate > 1f) {
				prev.expRate = 1f;
			}
		}
		now = new CharaLvInfo();
		now.lv = cardNow.lv;
		now.maxlv = cardNow.maxlv_now;
		now.atk = cardNow.ATK;
		now.hp = cardNow.HP;
		now.weaponid = cardNow.weaponid;
		now.weaponlv = cardNow.weaponlv;
		now.attackOpt = cardNow.weaponAttack;
		now.criticalOpt = cardNow.weaponCritical;
		now.guardOpt = cardNow.weaponGuard;
		now.expRate = cardNow.next_exp == 0 ? 0f : (float)cardNow.disp_exp / (float)cardNow.next_exp;
		if (now.expRate > 1f) {
			now.expRate = 1f;
		}
		// Uses exp, not disp_exp, so it can differ from what the progress bar shows.
		expToNext = cardNow.next_exp - cardNow.exp;
	}
}

public class PlayerResultInfo
{
	public int exp;
	public int lv;
	public int money;
}

// 戦闘報酬のボーナス情報
// 現在対象とするボーナスは以下
//	t = trans 	比翼強化
//	d = drop	アイテムドロップ
//	s = sold	超売却ボンバー
public class BattleResultBonus
{
	/// <summary>
	/// Each flag matches one letter listed in the comment above the class.
	/// </summary>
	public bool t;
	public bool d;
	public bool s;
}

/// <summary>
/// Battle rewards plus before and after values of player stats, for the result screen.
/// </summary>
public class daBattleEarning
{
	public int exp;				// 獲得プレイヤー経験値
	public int chara_exp;		// 獲得武将経験値
	public int gold;			// 獲得ゴールド
	public int bonus_gold;		// ボーナスにより増えたゴールド
	public BattleResultBonus bonus;
	public int prevLv;			// レベルアップ前レベル
	public int nowLv;			// レベルアップ後
	public float prevExpRate;	// レベルアップ前経験値割合(0-1.0)
	public float nowExpRate;	// レベルアップ後経験値割合(0-1.0)
	public int expToNext;		// 次のレベルまで	
	public int prevMoney;		// レベルアップ前所持金
	public int nowMoney;		// レベルアップ後所持金
	
	public int	prevCost;
	public int	nowCost;
	public int	prevFriendMax;
	public int	nowFriendMax;
	public int	prevStamina;
	public int	nowStamina;
	public int	recoverAP;

	public CharaResultInfo[] chara;	// 獲得武将情報
	public ItemDetail[] treasure;	// 獲得アイテム
	public CardInfo[] card = null;
}

/// <summary>
/// Read by daBattle.timeLimit and raidAttackUp; rule may be null.
/// </summary>
public class daBattleRule {
	public int	timelimit;		// 戦闘時間制限.
	public float	atk_up;		// 攻撃上昇倍率.
	public float	strength;	// 体力倍率.
}
/// <summary>
/// Per-battle state plus the helper-selection logic. Helper use times persist in helper.data
/// between sessions.
/// </summary>
public class daBattle
{
	public int	stamina;
	public int	id;					// 戦闘ID.
	public int	bg;					// 背景ID.
	public int	bgm;				// BGMID.
	public daDrama	drama = null;	// ドラマ.
	public EnesetList[] eneset = null;	// 戦闘用の敵.
	public FriendInfo[] helperMaster = null;
	public FriendInfo[] helper = null;
	public FriendInfo selectedHelper = null;
	/// <summary>
	/// Server time until which the helper list is valid; ClearProgress resets it to 0.
	/// </summary>
	public int	helperValidTime = 0;		// Helper list valid time.(ServerTime)
	public daBattleEarning earning;	// 戦闘結果.
	public daBattleRule	rule;			// 戦闘ルール.
	public int			partyIdx = 0;		// 現在の戦闘の編成番号.
	
	public bool autoBattle = false;
	public int  flag_auto_battle_button = 0;    // オートのセーブ値

	/// <summary>
	/// At most 15 friends and 5 non-friends are placed in one helper list.
	/// </summary>
	private int FriendUseMax = 15;
	private int OtherUseMax = 5;
	private BattleMode lastMode;		// 開始したモードを記憶.
	public List<int> treasureOwnerIndex = null;

	/// <summary>
	/// Lookup table for setBackgroundByDramaBG: the first column is matched against the drama bg ID
	/// and the second column becomes bg.
	/// </summary>
	private int[,] bgArray = { { 16,  9 },
	                           { 17,  1 },
	                           { 18,  1 },
	                           { 19,  1 },
	                           { 20,  6 },
	                           { 21,  4 },
	                           { 22,  2 },
	                           { 23,  1 },
	                           { 24, 12 },
	                           { 25,  9 },
	                           { 26,  1 },
	                           { 27,  2 },
	                           { 28,  2 },
	                           { 29,  8 },
	                           { 30,  7 },
	                           { 31,  6 },
	                           { 32,  5 },
	                           { 33, 13 },
	                           { 35, 13 },
	                           { 36, 12 },
	                           { 37,  4 },
	                           { 39,  3 },
	                         };
	/// <summary>
	/// Helper uid to the server time when that helper was last used; always non-null after Load.
	/// </summary>
	private Dictionary<int, int> _HelperUseTime = null;
	public int raidDamage{ get; set;}

	public float raidAttackUp {
		get {
			// The float equality means the boost applies only when the battle rule's atk_up
			// exactly equals the game-info raid value. The rule is read only when super soul use
			// is on.
			if(DataManager.raid.useSuperSoul && DataManager.gameinfo.raid.atk_up == rule.atk_up) {
				return rule.atk_up;
			} else {
				return 1.0f;
			}
		}
	}

	public daBattle() {
		Load();
	}
	
	/// <summary>
	/// ヘルパーの利用情報を保存する
	/// </summary>
	public void Save() {
		// Failures are only logged, so a failed write leaves any earlier file in place.
		try {
			string json = Json.Serialize(_HelperUseTime);
			// Same path that Load reads; the content is gzip-compressed JSON of the uid-to-time
			// map.
			string Path = FileLoader.GetDocumentsPath()+"/helper.data";
			byte[] bytes = GZipStream.CompressString(json);
			NativePlugin.WriteBinary(Path,bytes);
		}
		catch(Exception ex) {
			DebugUtils.LogError("daBattle.Save() Exception: "+ex.ToString());
		}
	}

	/// <summary>
	/// Always starts from an empty map, so a missing, unreadable or corrupt file leaves no helper
	/// history rather than an error.
	/// </summary>
	private void Load() {
		string path = FileLoader.GetDocumentsPath()+"/helper.data";
		_HelperUseTime = new Dictionary<int, int>();
		if( System.IO.File.Exists(path) == false) {
			return;
		}

		byte[] bytes = NativePlugin.ReadBinary (path);
		if (bytes == null) {
			DebugUtils.LogError ("daBattle.Load() file load error. "+path);
			return;
		}

		string json = null;
		try {
			json = GZipStream.UncompressString (bytes);
			if (json == null) {
				DebugUtils.LogError ("daBattle.Load() error Ionic.Zlib.GZipStream.UncompressString(). " + path);
				return;
			}
		} catch (Exception ex) {
			DebugUtils.LogError ("daBattle.Load()Exception: " + ex.ToString ());
			return;
		}

		// Helper uids are JSON object keys, which come back as strings and are parsed with
		// Int32.Parse below.
		object dataobj = Json.Deserialize(json);
		Dictionary<string, System.Object> dic = dataobj as Dictionary<string, System.Object>;
		if (dataobj == null || dic == null) {
			DebugUtils.LogError ("daBattle.Load() data is null. data:"+dataobj+"dic:"+dic);
			return;
		}

		bool error = false;
		Exception ex_tmp = null;
		// A single null or unparsable entry aborts the loop and the whole map is discarded below,
		// so partial data is never kept.
		foreach (var item in dic) {
			if (item.Key == null || item.Value == null) {
				DebugUtils.LogError ("daBattle.Load() value is null. item.Key:" + item.Key + " item.Value:" + item.Value);
				error = true;
				break;
			}
			int key = 0;
			int value = 0;
			try {
				key = Int32.Parse (item.Key);
				value = Int32.Parse (item.Value.ToString ());
			} catch (FormatException ex) {
				ex_tmp = ex;
				DebugUtils.LogError ("daBattle.Load() FormatExceptionl. item.Key:" + item.Key + " item.Value:" + item.Value.ToString ());
				error = true;
				break;
			} catch (OverflowException ex) {
				ex_tmp = ex;
				error = true;
				DebugUtils.LogError ("daBattle.Load() OverflowException. item.Key:" + item.Key + " item.Value:" + item.Value.ToString ());
				break;
			}
			_HelperUseTime.Add (key, value);
		}

		if (error) {
			DebugUtils.LogError ("daBattle.Load() load error." + path);
			if (ex_tmp != null) {
				DebugUtils.LogError ("daBattle.Load() load error Exception. \"" + ex_tmp.ToString () + "\"");
			}
			// Replaces any entries added before the bad one.
			_HelperUseTime = new Dictionary<int, int>();
		}
	}
	
	/// <summary>
	/// 進捗情報のクリア.
	/// </summary>
	public void ClearProgress() {
		drama = null;
		helper = null;
		helperMaster = null;
		eneset = null;
		helperValidTime = 0;
		// Reloads the saved map, which also restores entries removed in memory by
		// updateHelperList, since that method does not save.
		Load();
	}

	public int HelperMinimum {
		get {
			return 1;
		}
	}

	/// <summary>
	/// ヘルパーの使用時刻を記録する.
	/// </summary>
	/// <param name="uid"></param>
	public void useHelper(int uid) {
		// Stored as server time so recycle checks in updateHelperList compare against the same
		// clock.
		int now = DataManager.getServerTime();
		if (_HelperUseTime.ContainsKey (uid)) {
			_HelperUseTime [uid] = now;
		} else {
			_HelperUseTime.Add(uid,now);
		}
		
		// Clearing helper shows that the current list is stale and updateHelperList should run
		// again.
		helper = null;
		Save();
	}
	
	/// <summary>
	/// ヘルパーリストの作成
	/// </summary>
	public void updateHelperList() {
		// Builds the list in two phases: friends first, then non-friends from helperMaster, then
		// sorts. helperMaster must be non-null, since Clone is called on it.
		List<FriendInfo> tmpHelper = new List<FriendInfo>();
		int friendCount = 0;
		int userCount = 0;
		FriendInfo[] tmpFriends;
		
		//! FriendList
		tmpFriends = (FriendInfo[])DataManager.user.friendList.Clone ();
		// Cloning keeps the shuffle from reordering the user's own friend list.
		RandomExtensions.Shuffle (new System.Random (), tmpFriends);
		foreach (var iter in tmpFriends) {
			if (friendCount >= FriendUseMax) {
				break;
			}
			
			// Skips friends whose last login is more than friend_last seconds before server time.
			if (DataManager.getServerTime() - iter.lasttime > DataManager.config.friend_last) {
				continue;
			}
			
			// recycle.
			bool useFlag = false;
			bool overLastTime = false;
			if (_HelperUseTime.ContainsKey(iter.uid)) {
				useFlag = (DataManager.getServerTime () - _HelperUseTime [iter.uid]) < DataManager.config.friend_recycle;
				// A friend who logged in after being used counts as available again even within
				// the recycle window.
				overLastTime = _HelperUseTime[iter.uid] < iter.lasttime;
				if(useFlag == false || overLastTime == true) {
					// Expired or overtaken records are dropped from memory only; the file keeps
					// them until the next Save.
					_HelperUseTime.Remove(iter.uid);
				}
			}
			
			// choose
			if (friendCount < FriendUseMax) {
				if ( useFlag == false || overLastTime == true ) {
					iter.isFriend = true;
					// Inserting at friendCount keeps friends in front, which here is the same as
					// appending because only friends are in the list so far.
					tmpHelper.Insert (friendCount, iter);
					++friendCount;
				}
			}
		}
		//! FriendList END.

		tmpFriends = (FriendInfo[])DataManager.battle.helperMaster.Clone ();
		RandomExtensions.Shuffle (new System.Random (), tmpFriends);
		bool retry = true;
		// Runs at most twice: the second pass starts only when the first found nobody and has the
		// recycle check turned off.
		do  {
			foreach (var iter in tmpFriends) {
				if (userCount >= OtherUseMax) {
					break;
				}
				
				if(DataManager.user.isFriend(iter.uid) == true){
					continue;
				}
				
				if(iter.uid == DataManager.session.uid){
					continue;
				}
				
				// recycle.
				bool useFlag = false;
				// On the second pass retry is false, so useFlag stays false and every non-friend
				// other than the player is eligible.
				if (retry != false && _HelperUseTime.ContainsKey (iter.uid) != false) {
					useFlag = (DataManager.getServerTime () - _HelperUseTime [iter.uid]) < DataManager.config.helper_recycle;
					if (useFlag == false) {
						_HelperUseTime.Remove (iter.uid);
					}
				}
				
				// choose
				if (userCount < OtherUseMax && useFlag == false) {
					tmpHelper.Add(iter);
					++userCount;
				}
			}
			if (friendCount + userCount == 0) {
				if (retry == false) {
					DebugUtils.Log ("未发现任何协助者。重新搜索");
					break;
				}
				
				//! Helper not found then, Retry... recycle disable.
				foreach (var iter in tmpFriends) {
					if (_HelperUseTime.ContainsKey (iter.uid) == true) {
						if (DataManager.user.isFriend (iter.uid) != true) {
							_HelperUseTime.Remove(iter.uid);
						}
					}
				}
			}
			retry = false;
		} while (friendCount + userCount == 0 );

		//! ソート.
		tmpHelper.Sort (
			(a, b) => {
				if (a.isFriend == true && b.isFriend == false) {
					return -1;
				}
				if (a.isFriend == false && b.isFriend == true) {
					return 1;
				}
				// Friends come before others; within a group the later lasttime comes first.
				// Example: a with lasttime 100 and b with 200 returns 100, so b sorts first.
				return b.lasttime - a.lasttime;
			}
		);
		
		// ヘルパー確定.
		helper = tmpHelper.ToArray();
	}

	/// <summary>
	/// Call at the start of each battle; it resets the raid damage total and the treasure owner
	/// list for that battle.
	/// </summary>
	public void start(BattleMode mode)
	{
		lastMode = mode;
		raidDamage = 0;
		treasureOwnerIndex = new List<int>();
	}
	public int timeLimit
	{
		// Returns -1 for "no limit" when there is no rule or the limit is zero or negative.
		get { return rule != null && rule.timelimit > 0 ? rule.timelimit : -1; }
	}
	public BattleMode getBattleMode() { return lastMode; }
	public bool hasDrama
	{
		get { return drama != null && drama.isExecutable(); }
	}	
	public bool hasOpeningDrama
	{
		// Opening and ending checks both require an executable drama and a non-null charaList.
		get { return hasDrama && drama.charaList != null && drama.opening != null; }
	}	
	public bool hasEndingDrama
	{
		get { return hasDrama && drama.charaList != null && drama.ending != null; }
	}	

	/// <summary>
	/// 背景をドラマ設定のものへ変更する.
	/// </summary>
	public void setBackgroundByDramaBG(int bgID)
	{
		// A bg already set to something other than UNDEFINED_BG is kept as is, so a background
		// chosen elsewhere wins over the drama one.
		if (IsChangableBackgroundByDramaBG() == false) {
			DebugUtils.Log("背景已 "+bg+" 已为   所指定，因此跳过", eDebugLogLevel.Verbose);
			return;		// 背景が既に指定されている場合何もしない
		}
		
		var len = bgArray.GetLength(0);
		for (var index = 0; index < len; ++index) {
			// Linear search of the first column. Example: bgID 24 sets bg to 12; an ID not in the
			// table, such as 34, falls through to DEFAULT_BG.
			if (bgID == bgArray[index, 0]) {
				bg = bgArray[index, 1];
				return;
			}
		}
		bg = DEFAULT_BG;	// デフォルト背景
	}
	// 背景が変更可能かどうか.
	private bool IsChangableBackgroundByDramaBG() { return bg == UNDEFINED_BG; }
	private const int DEFAULT_BG = 10;
	private const int UNDEFINED_BG = -1;	// 背景変更可
}

/// <summary>
/// A card held or shown by the player. The ID, HP and ATK values live in MemShuffle wrappers, and
/// the obsolete raw fields are only an input path used by update.
/// </summary>
public class CardInfo
{
	[System.ObsoleteAttribute("직접 사용하면 안됩니다", false)] public int id;
	[System.ObsoleteAttribute("직접 사용하면 안됩니다", false)] public int hp;
	[System.ObsoleteAttribute("직접 사용하면 안됩니다", false)] public int atk;

	public CardFlag flag;
	public MasterFlag masterFlag;
	public CardType	type;
	public long idx;
	public int lv;
	public int limit_break;		// 現在の限界突破回数
	public int exp;
	public int disp_exp;
	public int next_exp;
	public int[] skilllv;
	public int[] skillid;
	public int weaponid;
	public int weaponlv;
	public int weaponAttack;
	public int weaponCritical;
	public int weaponGuard;
	public int sellPrice;	 // 売却価格
	public bool is_new;
	public bool locked;
	public daDrama drama;
	
	MemShuffle.ParamS_int _Atk = new MemShuffle.ParamS_int();
	MemShuffle.ParamS_int _Hp  = new MemShuffle.ParamS_int();
	MemShuffle.ParamS_int _ID  = new MemShuffle.ParamS_int();
	
	public CardInfo(){
	}
	
	/// <summary>
	/// idx -1 marks the card as not owned (see notOwnedCard). Only character cards get starting
	/// stats here; the other types only check that the master entry exists.
	/// </summary>
	public CardInfo(int cid, CardType getType){
		ID = cid;
		idx = -1;
		type = getType;
		
		switch(getType)
		{
		case CardType.Chara:
			charaParameter ch = DataManager.chara.get(cid);
			DebugUtils.Assert(ch != null, "获取卡片信息时出现错误 cid:" + cid + ", Type:" + getType.ToString () );
			
			lv = 1;
			exp = 0;
			disp_exp = 0;
			next_exp = 10000;
			HP = ch.inihp;
			ATK = ch.iniap;
			weaponid = ch.weaponid;
			weaponlv = 1;
			limit_break = 0;
			skilllv = new int[ch.skillid.Length];
			for(int i = 0; i < skilllv.Length; i++){
				// Slots with a negative skill id get level -1, the first slot starts at 1 and the
				// rest at 0. Example: skillid {5, -1, 7} gives {1, -1, 0}.
				skilllv[i] = ch.skillid[i] < 0 ? -1 : (i == 0 ? 1 : 0);
			}
			break;
		case CardType.CharaReinforce:
			charaReinParam chRein = DataManager.chara.getReinforce(cid);
			DebugUtils.Assert(chRein != null, "获取卡片信息时出现错误 cid:" + cid + ", Type:" + getType.ToString () );
			break;
		case CardType.WeaponEvolve:
			weaponEvolve weapon = DataManager.weapon.getEvolve(cid);
			DebugUtils.Assert(weapon != null, "获取卡片信息时出现错误 cid:" + cid + ", Type:" + getType.ToString () );
			break;
		case CardType.WeaponReinforce:
			weaponReinforce weaponRefo = DataManager.weapon.getReinforce(cid);
			DebugUtils.Assert(weaponRefo != null, "获取卡片信息时出现错误 cid:" + cid + ", Type:" + getType.ToString () );
			break;
		default:
			DebugUtils.LogError("无法确定卡片的类型 cid:" + cid + ", Type" + getType.ToString () );
			break;
		}
	}
	
	public int ATK
	{
		get{ return _Atk.Value; }
		set { _Atk.Value = value; }
	}
	
	public int HP
	{
		get{ return _Hp.Value; }
		set { _Hp.Value = value; }
	}
	
	public int ID
	{
		get{
			// Both get and set check the ID against all four master tables through isExist, so
			// master data must be loaded before any ID access.
			DebugUtils.Assert(isExist(_ID.Value),"为不存在的CardID");
			return _ID.Value;
		}
		set{
			DebugUtils.Assert(isExist(value),"为不存在的CardID");
			_ID.Value = value; }
	}

	/// <summary>
	/// 最大レベル数(限界突破できる回数を含まない)
	/// </summary>
	public int maxlv_limit {
		get {
			charaParameter ch = DataManager.chara.get (ID);
			DebugUtils.Assert (ch != null, "无法取得主角 cid:" + ID);
			// Uses the master's possible limit-break count, 5 levels each. Example: maxlv 50 and
			// limit_break 4 give 70.
			return ch.maxlv + ch.limit_break * 5;
		}
	}
	/// <summary>
	/// 最大レベル数（限界突破できる回数を含む）
	/// </summary>
	public int maxlv_now {
		get {
			charaParameter ch = DataManager.chara.get (ID);
			DebugUtils.Assert (ch != null, "无法取得主角 cid:" + ID);
			// Uses the card's own limit-break count instead. Example: maxlv 50 and a card
			// limit_break of 1 give 55.
			return ch.maxlv + limit_break * 5;
		}
	}
	
	public CardInfo DeepCopy()
	{
		// The skill arrays are assigned by reference, so the copy and the original share them.
		// drama, is_new and locked are not copied and keep their defaults.
		CardInfo ret = new CardInfo()
		{
			flag = this.flag,
			masterFlag = this.masterFlag,
			type = this.type,
			idx = this.idx,
			ID = this.ID,
			lv = this.lv,
			limit_break = this.limit_break,
			exp = this.exp,
			disp_exp = this.disp_exp,
			next_exp = this.next_exp,
			HP = this.HP,
			ATK = this.ATK,
			skilllv = this.skilllv,
			skillid = this.skillid,
			weaponid = this.weaponid,
			weaponlv = this.weaponlv,
			weaponAttack = this.weaponAttack,
			weaponCritical = this.weaponCritical,
			weaponGuard = this.weaponGuard,
			sellPrice = this.sellPrice
		};
		return ret;
	}
	
	/// <summary>
	/// CharaIDや、攻撃・体力を直に設定した場合、基本的には変ですが、利用可能のはずなので更新する
	/// 直に設定してない場合は、更新されない
	/// </summary>
	public void update()
	{
		// A zero raw id means nothing was set directly; raw hp and atk are then ignored too.
		if (id == 0) {
			DebugUtils.LogError("CharaID已经设定好了哦！");
			return;
		}
		int tmpID = id,tmpHP = hp,tmpATK = atk;
		// Zeroing the raw fields before the transfer means a second call returns early instead of
		// copying again.
		id = 0; hp = 0; atk = 0;
		ID = tmpID;
		ATK = tmpATK;
		HP = tmpHP;
		
	}

	/// <summary>
	/// 所持カードであるか（非所持カードは、priceなどが設定されている）
	/// </summary>
	public bool notOwnedCard
	{
		get { return idx == -1; }
	}
	
	/// <summary>
	/// レアリティインデックスを取得.
	/// </summary>
	public static int GetRarityIndex(int ratity)
	{
		// Rarity 4 or higher gives 2, rarity 3 gives 1, and anything lower gives 0.
		if(ratity > 3)
		{
			return 2;
		}
		else if(ratity > 2)
		{
			return 1;
		}
		return 0;
	}
	
	/// <summary>
	/// IDの存在チェック
	/// </summary>
	public static bool isExist(int id){
		// Checks character, character reinforce, weapon evolve and weapon reinforce tables in
		// order; one match in any table is enough.
		charaParameter ch = DataManager.chara.get(id);
		if(ch != null){ return true; }
		charaReinParam rein = DataManager.chara.getReinforce(id);
		if(rein != null){ return true; }
		weaponEvolve evo = DataManager.weapon.getEvolve(id);
		if(evo != null){ return true; }
		weaponReinforce refo = DataManager.weapon.getReinforce(id);
		if(refo != null){ return true; }
		return false;
	}

	// レアリティを取得
	public int rarity
	{
		get
		{
			
			// Looks up the master table for the card's type; returns 0 when the entry is missing
			// or the type is none of the four.
			switch(type)
			{
			case CardType.Chara:
				charaParameter ch = DataManager.chara.get(ID);
				if( ch != null)
					return ch.rarity; 
				break;
			case CardType.CharaReinforce:
				charaReinParam chRei = DataManager.chara.getReinforce(ID);
				if( chRei != null)
					return chRei.rarity; 
				break;
			case CardType.WeaponEvolve:
				weaponEvolve wpEvo = DataManager.weapon.getEvolve(ID);
				if( wpEvo != null)
					return wpEvo.rarity; 
				break;
			case CardType.WeaponReinforce:
				weaponReinforce wpRei = DataManager.weapon.getReinforce(ID);
				if( wpRei != null)
					return wpRei.rarity; 
				break;
			}
			
			return 0;
		}
	}

	// アイテム玉への変換値
	public int GetRingEquvalent()
	{
		// Indexes the config sell_ring table for the card's type by raw rarity, not
		// GetRarityIndex. Example: rarity 4 with a five-entry table returns entry 4. An empty
		// table, a rarity past the end or a missing master entry gives 0.
		switch(type)
		{
		case CardType.Chara:
			charaParameter ch = DataManager.chara.get(ID);
			if(ch != null)
			{
				int length = DataManager.config.sell_ring.chara.Length;
				if(length > 0 && rarity < length)
				{
					return DataManager.config.sell_ring.chara[rarity];
				}
			}
			break;
		case CardType.CharaReinforce:
			charaReinParam chRei = DataManager.chara.getReinforce(ID);
			if(chRei != null)
			{
				int length = DataManager.config.sell_ring.chara_rf.Length;
				if(length > 0 && rarity < length)
				{
					return DataManager.config.sell_ring.chara_rf[rarity];
				}
			}
			break;
		case CardType.WeaponEvolve:
			weaponEvolve wpEvo = DataManager.weapon.getEvolve(ID);
			if(wpEvo != null)
			{
				int length = DataManager.config.sell_ring.weapon_ev.Length;
				if(length > 0 && rarity < length)
				{
					return DataManager.config.sell_ring.weapon_ev[rarity];
				}
			}
			break;
		case CardType.WeaponReinforce:
			weaponReinforce wpRei = DataManager.weapon.getReinforce(ID);
			if(wpRei != null)
			{
				int length = DataManager.config.sell_ring.weapon_rf.Length;
				if(length > 0 && rarity < length)
				{
					return DataManager.config.sell_ring.weapon_rf[rarity];
				}
			}
			break;
		}
		
		return 0;
	}
	public string LevelPerMaxText(bool isColored)
	{
		// Only character cards have levels; every other type shows a fixed placeholder.
		if(type != CardType.Chara)
		{
			return ("--/--");
		}
		
		string lv = this.lv.ToString();
		string maxlv = maxlv_now.ToString();
		
		if(isColored)
		{
			charaParameter ch = DataManager.chara.get(ID);
			// Colors the max level with markup tags: red once the card reaches the master's
			// limit-break count, green while partly broken, and plain when unbroken or when the
			// master allows no breaks.
			if(ch.limit_break > 0)
			{
				if(limit_break >= ch.limit_break)
				{
					maxlv = "[FF0000]" + maxlv + "[-]";
				}
				else if(limit_break > 0)
				{
					maxlv = "[14F05A]" + maxlv + "[-]";
				}
				
			}
		}
		
		return (lv + "/" + maxlv);

	}

}

/// <summary>
/// Master row for a character reinforcement card, looked up by id in daCharacter.getReinforce.
/// </summary>
public class charaReinParam
{

	public int id;
	public string name;
	public int rarity;
	public int jobtype;
	public string profile;
	public int exp;

	// レアリティインデックスを取得.
	public int GetRarityIndex()
	{
		return CardInfo.GetRarityIndex(this.rarity);
	}

}

public class charaParameter {
	// CSV関数を使っているので、命名規則でメンバ名を大文字に変更してはいけません
	
	public static readonly int HERO_CID = 7015;
	
	public int cid;
	
	public string name;
	public int growth;
	public int rarity;
	public int cost;
	public int gender;
	public int jobtype;
	public int movetype;
	public int battletype;
	public int limit_break;		// 限界突破可能回数
	public int maxlv;			// 限界突破前のレベル
	public int inihp;
	public int iniap;
	public int hpflag;
	
	public int[] skillid;
	public int skill_cost;
	public string skillname;
	public string skilltext;
	public float skillparam1;
	public float skillparam2;
	public float skillparam3;
	public int skillflag;					
	
	public float autoskill;		
	public float atkspeed;
	public float movspeed;
	public float shotspeed;
	
	public int attackflag;
	public int weakflag;
	public int defbonus;
	public float defphysics;
	public float defmagic;
	public float critical;
	public float guard;
	
	public float atkrange;
	public float bodyrange;
	
	public string modelname;
	public float modelscale;
	public int motionid;
	public int effectid;
	public string spmotname;
	public int weaponid;
	public int weaponid2;
	
	public bool is_enemy;
	
	public string illustrator;
	public string voice_artist;
	public string sptext;
	public int first_quest;
	public int place;

	public bool meet_chara;

	public bool disp_quest;

	// メモ情報
	public string profile;

	public bool validate()
	{
		// Returns true whatever CheckValidate finds; any reporting is left to that call.
		CharacterFactory.CheckValidate(this);
		return true;
	}

	/// <summary>
	/// playerタイプのキャラであるかを返す
	/// </summary>
	public bool IsPlayer() {
		return !is_enemy;
	}

	/// <summary>
	/// enemyキャラであるかを返す
	/// </summary>
	public bool IsEnemy() {
		return is_enemy;
	}

	public string model_name
	{
		get {
			// Falls back to a name built from the five-digit padded cid. Example: cid 42 gives
			// "char00042_body".
			return string.IsNullOrEmpty (modelname) ? string.Format ("char{0:D5}_body", cid) : modelname;
		}
	}
	
	// レアリティインデックスを取得.
	public int GetRarityIndex()
	{
		return CardInfo.GetRarityIndex(this.rarity);
	}
}

/// <summary>
/// Holds the character master tables; clear sets both to null, after which get and getReinforce
/// throw on the null array.
/// </summary>
public class daCharacter {
	public charaParameter[] charainfo = null;
	public charaReinParam[] chararein = null;
	
	public void clear() {
		charainfo = null;
		chararein = null;
	}
	
	/// <summary>
	/// Linear search returning the first entry whose cid matches, or null when none does.
	/// </summary>
	public charaParameter get(int id) {
		foreach (charaParameter ch in charainfo) {
			if(ch.cid == id){
				return ch;
			}
		}
		return null;
	}
	
	public charaReinParam getReinforce(int id) {
		foreach (charaReinParam rein in chararein) {
			if(rein.id == id) {
				return rein;
			}
		}
		return null;
	}
}

/// <summary>
/// Per-type tables indexed by card rarity, read by CardInfo.GetRingEquvalent.
/// </summary>
public class sellRingRate
{
	public int[] chara;
	public int[] chara_rf;
	public int[] weapon_rf;
	public int[] weapon_ev;
}


#endregion
