/*
 * Declares the shared enums and one struct that client code uses for result codes, battle and AI
 * settings, quest, item and treasure kinds, screen and web view modes, and sets of bit flags kept
 * in a single int. None of it has behaviour: each type is a set of named integers. Every enum
 * member is given an explicit number, so the integers stay fixed when names are compared with
 * stored or exchanged values. Several enums end with a MAX or Max member placed after the last
 * real value, and a few hold power-of-two members that can be combined with bitwise OR.
 */
using UnityEngine;

//=============================================================================
public enum ABILITY_TYPE : int{
	/// <summary>
	/// Values run without gaps from 0 to 44, then jump to 100 through 103 for the last four
	/// members, so code that loops or sizes arrays by value cannot assume one contiguous range.
	/// </summary>
	NONE = 0,
	LowHP = 1,
	FullHP = 2,
	BossBattle = 3,
	WaveUp = 4,
	TargetCID = 5,
	TargetCategory = 6,
	TargetStage = 7,
	Always = 8,
	Bullet = 9,
	CriticalFlag = 10,
	ExtraFlag = 11,
	ExtraGuard = 12,
	Fire = 13,
	Ice = 14,
	Resist = 15,
	WaveHeal = 16,
	Heal = 17,
	Backup = 18,
	StrengthHealer = 19,
	StrengthJob = 20,
	StealHP = 21,
	KillUp = 22,
	Counter = 23,
	Revenge = 24,
	HighGuard = 25,
	ManaGet = 26,
	ManaLot = 27,
	ManaHunter = 28,
	ExtraChainRate = 29,
	WaveHealAll = 30,
	WaveHealOne = 31,
	FlagKiller = 32,
	HighCritical = 33,
	FlagUp = 34,
	PartyUp = 35,
	HighHP = 36,
	InFighter = 37,
	ArtsFlag = 38,
	LowStatus = 39,
	LowPush = 40,
	ResistWeakRate = 41,
	Invisible = 42,
	TargetEneset = 43,
	TargetRaidID = 44,
	Gold = 100,
	Treasure = 101,
	Experience = 102,
	WalkPoint = 103,
}
/// <summary>
/// Members are consecutive numbers 0 to 16, not powers of two, so two of them ORed together give a
/// different member rather than a mask; used as a bit position, ISAIRSTRIKE would be 1 &lt;&lt; 16
/// = 65536.
/// </summary>
public enum ATTACK_FLAG : int{
	MULTIHIT = 0,
	FIRE = 1,
	ICE = 2,
	PARALYSIS = 3,
	DOWN = 4,
	FREEZE = 5,
	POISON = 6,
	SLOW = 7,
	INVISIBLE = 8,
	MOTION = 9,
	ISMAGIC = 10,
	BONE = 11,
	BLIND = 12,
	ISBULLET = 13,
	IGNOREWALL = 14,
	ISPOISON = 15,
	ISAIRSTRIKE = 16,
}
/// <summary>
/// auto_activate is 1 and auto_nonActivate is 0, so the integer value reads directly as on or off.
/// </summary>
public enum AutoState : int{
	auto_nonActivate = 0,
	auto_activate = 1, /**< 許可 */
}
/// <summary>
/// MAX is 5, one past EXPLOSION, and equals the member count including NONE, so it can bound a loop
/// over 0 to 4.
/// </summary>
public enum BATTLE_TYPE : int{
	NONE = 0,
	SHORT_ATTACK = 1,
	LONG_ATTACK = 2,
	HEAL = 3,
	EXPLOSION = 4,/**<自爆系 */
	MAX = 5,
}
public enum BBSFlag : int{
	bbs_hide = 0, /**< 非表示 */
	bbs_show = 1, /**< 表示 */
}
public enum BBSType : int{
	url_noneParam = 0, /**< パラメータなし */
	url_withParam = 1, /**< パラメータあり */
}
/// <summary>
/// Normal is -1, so the named special attacks occupy 0 to 5 and fit an array of size Max, which is
/// 6; Normal has to be handled before any such index is used.
/// </summary>
public enum BOSS_ATK_TYPE : int{
	Normal = -1, /**< 通常 */
	wing_attack01 = 0, /**< 羽攻撃 */
	tail_attack01 = 1, /**< 尾攻撃 */
	breath_attack_depth01 = 2, /**< ブレス範囲攻撃１ */
	breath_attack_width01 = 3, /**< ブレス範囲攻撃２ */
	howling01 = 4, /**< 咆哮 */
	earthquake_attack01 = 5, /**< 地震攻撃 */
	Max = 6,
}
/// <summary>
/// Both is 3, which equals iOS | Android (1 | 2), so a target can be tested for either platform
/// with a bitwise AND, e.g. (Both &amp; Android) != 0 is true.
/// </summary>
public enum BannerTarget : int{
	iOS = 1,
	Android = 2,
	Both = 3,
}
/// <summary>
/// Some members share a value: Gacha and PremiumGacha are both 1, and Information and InfoApp are
/// both 6. They compare equal, cannot both be case labels in one switch, and Enum.ToString on such
/// a value may print either name. Max is 11, one past Present.
/// </summary>
public enum BannerType : int{
	Unknown = 0, /**< 不明な区分 */
	Gacha = 1, /**< ガチャ */
	PremiumGacha = 1, /**< ガチャ */
	CompMapEvent = 2, /**< コンプマップイベント */
	RaidBoss = 3, /**< レイドボス */
	SpecialQuest = 4, /**< 高難度クエスト */
	ChainQuest = 5, /**< チェインクエスト */
	Information = 6, /**< お知らせ */
	InfoApp = 6, /**< [廃止]Bannerに対するInformationの別名 */
	InfoExt = 7, /**< [廃止]Bannerに対する外部Linkへの別名 */
	Shop = 8, /**< 購入 */
	Compose = 9, /**< 合成所 */
	Present = 10, /**< プレゼント */
	Max = 11,
}
public enum BattleMode : int{
	Quest = 0, /**< クエスト */
	RaidBoss = 1, /**< レイドボス */
}
public enum BattleResult : int{
	LOSE = 0,
	WIN = 1,
	TIMEUP = 2,
}
public enum CardFlag : int{
	Normal = 0,
	Encount = 1,
}
public enum CardType : int{
	Chara = 0,
	WeaponEvolve = 1,
	WeaponReinforce = 2,
	CharaReinforce = 3,
}
/// <summary>
/// Codes fall into ranges by sign and size: 0 is success, -1 to -10 are data errors, values from
/// -100 downward are fatal errors grouped in blocks of hundreds per area (-2xx gacha, -3xx card,
/// -4xx battle and so on), and positive values are ERR_ codes, again grouped by hundreds (1xx user,
/// 2xx gacha, 3xx card). A test such as result &lt; 0 therefore separates the data and fatal
/// failures from the positive ERR_ codes.
/// </summary>
public enum DP_RESULT : int{
	OK = 0, /**< データに対する操作は成功した */
	ERR_UNKNOWN = -1, /**< データに対する不明なエラー */
	ERR_NOT_FOUND = -2, /**< 対象のデータが見つからない */
	ERR_TIMEOUT = -3, /**< 操作がタイムアウトした */
	ERR_ARG_MISMATCH = -4, /**< 引数が正しくない */
	ERR_DATA_MISMATCH = -5, /**< データの不整合があった */
	ERR_RESULT_MISSING = -6, /**< データの処理ができない */
	ERR_INVALID_RESPONSE = -7, /**< 不正なレスポンス結果 */
	ERR_STORAGE_SHORTAGE = -8, /**< ストレージの領域がたりない */
	ERR_WRONG_FILEHASH = -9, /**< 不正なファイルのハッシュ値 */
	ERR_NETWORK_OFFLINE = -10, /**< ネットワークに接続されていない */
	FATAL_ERROR_BASE = -100,
	FATAL_USER_NON_EXIST_USERDATA = -101, /**< ユーザデータが存在しない */
	FATAL_USER_NON_EXIST_INCENTIVE = -102, /**< ユーザインセンティブ情報が存在しない */
	FATAL_GACHA_LOT_FAILED = -201, /**< ガチャの抽選に失敗した */
	FATAL_INVALID_LIST_MAP = -202, /**< リストマップに新しいデータが存在しない */
	FATAL_INVALID_CARD_ARRAY = -203, /**< カード一覧生成前の不正な操作 */
	FATAL_INVALID_TYPE = -204, /**< サーバから不正なタイプが告げられた */
	FATAL_INVALID_GACHA_ID = -205, /**< 不正なガチャIDが指定された */
	FATAL_CARD_NOT_EXIST_MST_DATA = -301, /**< カードIDに対するマスターデータが存在しない */
	FATAL_CARD_INVALID_MST_DATA = -302, /**< カードのマスターデータの値が不正 */
	FATAL_CARD_FAILED_ADD_EXP = -303, /**< カードへの経験値の加算に失敗した */
	FATAL_CARD_ADD_EMPTY_CARD = -304, /**< 空のカードが加算された */
	FATAL_CARD_NOT_EXIST_SELL_RING_CNT = -305, /**< 消費リングの消費量が存在しない */
	FATAL_CARD_UNDEFINED_TYPE = -306, /**< 不明なカード区分 */
	FATAL_BATTLE_NON_EXIST_BATTLE = -401, /**< バトルが存在しない */
	FATAL_BATTLE_ETC = -499, /**< バトルの不明なエラー */
	FATAL_QUEST_INVALID_MST_DATA = -501, /**< クエストのマスターデータの値が不正 */
	FATAL_MONGO_NON_EXIST_COLLECTION = -601, /**< Mongoにコレクションが存在しない */
	FATAL_MEMCACHE_TIMEOUT = -701, /**< Memcachedにアクセス時にタイムアウトした */
	FATAL_MEMCACHE_ERROR = -702, /**< Memcachedにアクセス時に例外が発生した */
	FATAL_ENEMY_NON_EXIST_ID = -801, /**< 敵キャラに存在しないIDが指定された */
	FATAL_ITEM_NON_EXIST_ID = -901, /**< アイテムに存在しないIDが指定された */
	FATAL_WEAPON_NON_EXIST_ID = -1001, /**< 武器に存在しないIDが指定された */
	FATAL_WEAPON_EVOLVE_NON_EXIST_ID = -1101, /**< 武器進化に存在しないIDが指定された */
	FATAL_WEAPON_EVOLVE_ADD_EMPTY_CARD = -1102, /**< 武器進化で対象でないカードに加算された */
	FATAL_WEAPON_REINFORCE_NON_EXIST_ID = -1201, /**< 武器強化に存在しないIDが指定された */
	FATAL_WEAPON_REINFORCE_ADD_EMPTY_CARD = -1202, /**< 武器強化で対象でないカードに加算された */
	FATAL_CHARACTER_REINFORCE_NON_EXIST_ID = -1301, /**< キャラ強化に存在しないIDが指定された */
	FATAL_CHARACTER_REINFORCE_ADD_EMPTY_CARD = -1302, /**< キャラ強化で対象でないカードに加算された */
	FATAL_SHOP_NON_EXIST_ID = -1401, /**< ショップに存在しないIDが指定された */
	FATAL_COVER_NON_EXIST_ID = -1501, /**< カバーに存在しないIDが指定された */
	FATAL_RAID_NON_EXIST_ID = -1601, /**< レイドイベントに存在しないIDが指定された */
	FATAL_EPISODE_NON_EXIST_TYPE = -1701, /**< エピソードに存在しないTypeが指定された */
	FATAL_EPISODE_NON_EXIST_ID = -1702, /**< エピソードに存在しないIDが指定された */
	FATAL_PLACE_NON_EXIST_AREA = -1801, /**< プレイスに存在しないAreaが指定された */
	FATAL_PLACE_NON_EXIST_PLACE = -1802, /**< プレイスに存在しないプレイスが指定された */
	FATAL_PURCHASE_NON_EXIST_OS_TYPE = -1901, /**< 不明なOS種別 */
	FATAL_PURCHASE_INVALID_ADD_VALUE = -1902, /**< 想定と違うパワーストーン加算値 */
	FATAL_PURCHASE_INVALID_USE_VALUE = -1903, /**< 想定と違うパワーストーン消費値 */
	FATAL_API_PROCESSING = -2001, /**< ユーザが処理中 */
	FATAL_API_OLD_CNT = -2002, /**< ユーザの処理カウントが古い */
	FATAL_ATOM_NON_EXIST_CHECK_FLAG = -2101, /**< チェックフラグが存在しないプレイコード */
	/// <summary>
	/// The lowest positive codes, 1 to 7, cover session, format, maintenance, version and checksum
	/// checks; 4 is not assigned, and 99 stands apart from the hundred-based groups that follow.
	/// </summary>
	ERR_API_INVALID_SESSION = 1, /**< セッションエラー */
	ERR_API_WRONG_FORMAT = 2, /**< 送信データが不正なフォーマット */
	ERR_API_NOT_MODIFIED = 3, /**< 送信データが変更なし */
	ERR_API_MAINTENANCE = 5, /**< メンテナンス発動中 */
	ERR_API_INVALID_VERSION = 6, /**< バージョンチェックエラー */
	ERR_API_BAD_CHECKSUM = 7, /**< チェックサムチェックエラー */
	ERR_MASTER_NEEDUPDATE = 99, /**< マスターデータの更新が必要 */
	ERR_USER_OVER_FORM_MAX = 101, /**< 表数オーバ */
	ERR_USER_OVER_PARTY_COST = 102, /**< パーティIDに対するコストオーバ */
	ERR_USER_NOT_ENOUGH_STAMINA = 103, /**< スタミナが足りない */
	ERR_USER_NOT_ENOUGH_POWER = 104, /**< パワーストーンが足りない */
	ERR_USER_NON_EXIST = 105, /**< 該当ユーザが存在しない */
	ERR_USER_INVALID_NAME = 106, /**< ニックネームに不正な文字列が渡された */
	ERR_USER_BAN = 107, /**< 停止中のユーザ */
	ERR_USER_OVER_CARD_MAX_LIMIT = 108, /**< カード所持数上限 */
	ERR_USER_FULL_STAMINA = 109, /**< スタミナ満タン */
	ERR_USER_FULL_POWER = 110, /**< パワーストーン満タン */
	ERR_USER_CANNOT_REGIST_PASSWORD = 111, /**< パスワードが登録できない */
	ERR_USER_INVALID_PASSWORD = 112, /**< パスワードが存在しない */
	ERR_USER_ALREADY_TAKEOVER = 113, /**< 既に引き継ぎが完了している */
	ERR_USER_NON_EXIST_ACCOUNT = 114, /**< アカウントが存在しない */
	ERR_USER_EXPIRED_PASSWORD = 115, /**< パスワードの有効期限切れ */
	ERR_GACHA_INVALID_TYPE = 201, /**< 不正なガチャタイプ */
	ERR_GACHA_NOT_ENOUGH_GACHA_P = 202, /**< ガチャポイントが足りない */
	ERR_GACHA_INVALID_GACHA_ID = 203, /**< 不正なガチャID */
	ERR_GACHA_FINISHED = 204, /**< リミテッドガチャの終了 */
	ERR_GACHA_NOT_FOUND_PLACE = 205, /**< プレイスが見つからない */
	ERR_GACHA_NOT_FOUND_ENABLE_PLACE = 206, /**< 有効なプレイスが見つからない */
	ERR_GACHA_RETRY = 207, /**< クエスト先でガチャリトライ */
	ERR_CARD_NOT_HAVE_CARDS = 301, /**< カード壱拾が足りない */
	ERR_CARD_NOT_ENOUGH_GOLD = 302, /**< ゴールドが足りない */
	ERR_CARD_NOT_GET_LOCK = 303, /**< カードの強化でロックが取得できなかった */
	ERR_CARD_IN_PARTY = 304, /**< 強化対象のカードがパーティに編成されている */
	ERR_CARD_DISABLE_SELL = 305, /**< ロックされているカード */
	ERR_CARD_ASSIGN_MULTI_EVOLVE_CARD = 306, /**< 進化素材が複数指定された */
	ERR_CARD_ASSIGN_INVALID_EVOLVE_CARD = 307, /**< 存在しないカードが武器進化底に指定された */
	ERR_CARD_ASSIGN_BASE_NOT_CHARA = 308, /**< 進化ベースにキャラ以外が指定された */
	ERR_CARD_ASSING_BASE_DISABLE = 309, /**< 存在するが進化ベースに指定できない */
	ERR_CARD_ASSIGN_MATERIAL_DISABLE = 310, /**< 進化素材に指定できないカード */
	ERR_CARD_ASSIGN_INVALID_EVOL_TYPE = 311, /**< 不正な進化先 */
	ERR_CARD_ASSIGN_UNDER_RANK_LIMIT = 312, /**< ランクの下限値*/
	ERR_CARD_ASSIGN_BASE_IS_EMPTY = 313, /**< 進化ベースが指定されていない */
	ERR_CARD_ASSING_EVOL_DST_IS_SAME = 314, /**< 進化先が等しくないカードが進化素材に指定された */
	ERR_CARD_ASSIGN_LEADER_CARD = 315, /**< リーダーカードは進化できない */
	ERR_CARD_DUPLICATE_IN_PARTY = 316, /**< パーティカードが重複した */
	ERR_CARD_COST_OVER = 317, /**< カードコスト上限 */
	ERR_CARD_ASSIGN_NOT_USABLE_WEAPON_EVOL = 318, /**< 武器進化で不正なカード */
	ERR_FRIEND_NON_EXIST_REQUEST_UID = 401, /**< 存在しないユーザにシンクロリクエスト */
	ERR_FRIEND_OVER_REQUEST_CNT = 402, /**< 同じユーザにリクエスト中 */
	ERR_FRIEND_OFFER_OWN_ID = 403, /**< 自身のシンクロリクエストが来る */
	ERR_FRIEND_OFFER_TO_FRIEND = 404, /**< フレンドへのシンクロリクエストが来る */
	ERR_FRIEND_NOT_OFFERED = 405, /**< オファー済みユーザ */
	ERR_FRIEND_NOT_FOUND_OPEN_ID = 406, /**< 存在しないフレンドオープンID */
	ERR_QUEST_NOT_ARRIVAL = 501, /**< クエスト未達成 */
	ERR_QUEST_NON_TREASURE = 502, /**< 宝箱の出現なし */
	ERR_RAID_NON_EXIST_BOSS_ID = 601, /**< 存在しないレイドボスID */
	ERR_RAID_NOT_FINISH = 602, /**< レイドのバトル終了時のあぷろ */
	ERR_RAID_FINISHED = 603, /**< 終了したレイド */
	ERR_RAID_SMASH_ZERO_DAMAGE = 604, /**< Apiでレイドのスマッシュダメージが0 */
	ERR_RAID_INVALID_USE_VAL = 605, /**< 不正な消費値 */
	ERR_RAID_NON_EXIST_BOSS = 606, /**< レイドのバトルで渡したレイドボスない */
	ERR_RAID_EVENT_FINISHED = 607, /**< 終了したイベント中のレイド */
	ERR_RAID_TIMEOUT = 608, /**< バトル時間超過 */
	ERR_ITEM_EMPTY = 701, /**< エンプティ */
	ERR_ITEM_CANNOT_USE = 702, /**< 使用できないアイテム */
	ERR_ITEM_LACK = 703, /**< アイテム不足 */
	ERR_PRESENT_NON_EXIST = 801, /**< 存在しないプレゼント */
	ERR_SHOP_OVER_LIMIT = 901, /**< ショップの交換を繰り返しすぎ */
	ERR_SHOP_NOT_SELL = 902, /**< ショップ売り切れ */
	ERR_STONE_NOT_ENOUGH = 1001, /**< パワーストーンが足りない */
	ERR_STONE_INVALID_ADD_CNT = 1002, /**< 想定値と違うパワーストーン */
	ERR_STONE_INVALID_USE_CNT = 1003, /**< 想定値と違う消費値 */
	ERR_COVER_NOT_OPEN = 1101, /**< カバーが公開期間外 */
	ERR_COVER_FINISHED = 1102, /**< リミテッドカバー終了 */
	ERR_COVER_NOT_CLOSE = 1103, /**< クローズ後は初回ログインとして取得 */
	ERR_COVER_NOT_PLAY = 1104, /**< 遊べないカバー */
	ERR_TUTORIAL_INVALID_STEP = 1201, /**< 不正なチュートリアルステップ */
	ERR_BATTLE_ALREADY_USED_DATA = 1301, /**< バトル戦利品処理が使用済み */
	ERR_BATTLE_ENTRY_FAILURE = 1302, /**< バトル利害場ミスマッチ */
	ERR_PURCHASE_INVALID_STATUS_CODE = 1401, /**< 取引OBSERVERから不正なステータス
	 */
	ERR_PURCHASE_INVALID_PRODUCT = 1402, /**< 取引OBSERVERから不明なプロダクト */
	ERR_PURCHASE_FAILED_CONNECT_TO_STORE = 1403, /**< APIがストアに接続失敗 */
	ERR_PURCHASE_LACK = 1404, /**< 在庫不足 */
	ERR_PURCHASE_ALREADY_INSERTED = 1405, /**< 既に取引数され */
	ERR_PURCHASE_INVALID_DATA = 1406, /**< 不明な取引トレーザー */
	ERR_ATOM_USED_SERIAL = 1501, /**< シリアルナンバー使用済み */
	ERR_ATOM_USED_CODE = 1502, /**< シリアルコード使用済み */
	ERR_ATOM_NON_EXIST_SERIAL = 1503, /**< 存在しないシリアルナンバー */
	ERR_ATOM_NON_EXIST_CODE = 1504, /**< 存在しないシリアルコード */
	ERR_ATOM_NOT_FOUND_INVITE_USER = 1505, /**< プリアセア機能中に紹介者に使用中 */
	ERR_TOKEN_NOT_OPEN = 1601, /**< 公開されていないトークン */
	ERR_TOKEN_INVALID_TYPE = 1602, /**< 不正なトークンタイプ */
	ERR_TOKEN_NON_EXIST_ITEM = 1603, /**< 存在しないパッチZ */
	/// <summary>
	/// The SND_ members reuse numbers already held above: SND_ERR and ERR_UNKNOWN are -1,
	/// SND_CLOSE_LOGIN and FATAL_ERROR_BASE are -100, SND_OK and OK are 0, SND_NOT_ALLOW_ENTER and
	/// ERR_API_INVALID_SESSION are 1, SND_NOTICE and ERR_API_WRONG_FORMAT are 2. A DP_RESULT value
	/// alone cannot tell these pairs apart, so its meaning depends on which call produced it.
	/// </summary>
	SND_ERR = -1,
	SND_CLOSE_LOGIN = -100,
	SND_OK = 0,
	SND_NOT_ALLOW_ENTER = 1,
	SND_NOTICE = 2,
}
/// <summary>
/// Being a struct, it is copied field by field on assignment, and a default instance has both flags
/// false, questID and chapter 0, nextSequence null and dramaData at its type's default.
/// </summary>
public struct DramaInfo {
	public bool isTutorial;
	public int questID;
	public int chapter;
	public bool isBattleAfter;
	public string nextSequence;
	public daDrama dramaData;
}
/// <summary>
/// FIRE and ICE are 0 and 1 here and in WEAK_FLAG, but 1 and 2 in ATTACK_FLAG, so converting
/// between these enums needs an explicit mapping rather than a cast.
/// </summary>
public enum EFFECT_FLAG : int{
	FIRE = 0,
	ICE = 1,
	POISON = 2,
	SLOW = 3,
	BLIND = 4,
}
/// <summary>
/// The five colours are 0 to 4 and MAX is 5, so MAX is both the count and the first invalid value.
/// </summary>
public enum ELEMENT_TYPE : int{
	BLUE = 0,
	GREEN = 1,
	PURPLE = 2,
	RED = 3,
	YELLOW = 4,
	MAX = 5,
}
/// <summary>
/// Infinite is the only negative member (-1), Never is 0, and Normal and Long are 3 and 10, so code
/// that reads these as plain numbers must treat -1 on its own.
/// </summary>
public enum ErrorRetry : int{
	Infinite = -1,
	Never = 0,
	Normal = 3,
	Long = 10,
}
public enum FRIENDREQ_MODE : int{
	ENCOUNT = 0,
	SEARCH = 1,
	INVITE = 2,
}
public enum FRIEND_OPERATION : int{
	ACCEPT = 0,
	RELEASE = 1,
	OFFER = 2,
	REMOVE_OFFER = 3,
}
public enum FeverType : int{
	None = 0,
	Fever = 1,
	GreatFever = 2,
}
public enum GACHAMODE : int{
	NORMAL = 0,
	STONE = 1,
	PREMIUM = 2,
	TUTORIAL_1 = 3,
	TUTORIAL_2 = 4,
	TUTORIAL_3 = 5,
}
public enum GENDER_TYPE : int{
	None = 0,
	Human = 1,
	Bone = 2,
	Shadow = 3,
	Goblin = 4,
	Treant = 5,
	Boss = 6,
	Oni = 7,
	Lizard = 8,
	Dragon = 9,
	Golem = 10,
	Giant = 11,
	Beast = 12,
	Gel = 13,
}
public enum ITEMUSE_TYPE : int{
	USE_STONE = 0,
	USE_ITEM = 1,
}
/// <summary>
/// UNDEFINED is 0, so a zeroed field reads as no item; real items are 1 to 14 and Max is 15, one
/// past the last.
/// </summary>
public enum ItemCode : int{
	UNDEFINED = 0,
	STAMINA_01 = 1, /**< スタミナ回復(小) */
	GUTS_01 = 2, /**< 根性回復(小) */
	REVIVAL_01 = 3, /**< 不死鳥の羽 */
	STAMINA_02 = 4, /**< スタミナ回復(中) */
	GUTS_02 = 5, /**< 根性回復(中) */
	REVIVAL_02 = 6, /**< 小さな契約書 */
	TICKET_01 = 7, /**< 蘇生チケット */
	TICKET_02 = 8, /**< サフィチケット */
	TICKET_03 = 9, /**< ブリザチケット */
	COIN_01 = 10, /**< ゴールドコイン(大) */
	COIN_02 = 11, /**< ゴールドコイン(中) */
	COIN_03 = 12, /**< ゴールドコイン(小) */
	RING_01 = 13, /**< チャージリング */
	STATUE_01 = 14, /**< 高難度クエスト用アイテム */
	Max = 15,
}
/// <summary>
/// MAX, 5, equals the number of jobs, so it can size a per-job array indexed 0 to 4.
/// </summary>
public enum JOB_TYPE : int{
	WARRIOR = 0,
	ARCHERY = 1,
	WIZARD = 2,
	HEALER = 3,
	SHIELD = 4,
	MAX = 5,
}
/// <summary>
/// MAX, 9, counts the members including NONE, so a per-type table indexed by value needs 9 entries.
/// </summary>
public enum MOVE_TYPE : int{
	NONE = 0,
	WALK = 1,
	AROUND = 2,
	STOP = 3,
	WRAP = 4,
	AVOID = 5,
	WEAK = 6,
	GUARD = 7,
	BOSS = 8,
	MAX = 9,
}
public enum MarketInfo : int{
	market_idle = 0,
	market_talrorix = 1,
	market_max = 2,
}
/// <summary>
/// The two values are distinct bits, so one int can hold both; (flags &amp; DisableMaterial) != 0
/// tests the second.
/// </summary>
public enum MasterFlag : int{
	DisableBase = 1, /**<ベースに指定できないカード */
	DisableMaterial = 2, /**<素材に指定できないカード */
}
/// <summary>
/// Each member is a separate bit (1, 2, 4), so several options fit in one int; enabling push and
/// full-recover notifications gives 2 | 4 = 6. The enum has no Flags attribute, so ToString on a
/// combined value prints the number, here 6.
/// </summary>
public enum OPTION_FLAGS : int{
	NOTIFY_RAID_RESCUE = 1, /**< レイドボスへの救出達成の通知 */
	USE_PUSH_NOTIFY = 2, /**< プッシュ通知を利用する */
	NOTIFY_FULL_RECOVER = 4, /**< スタミナ全回復の通知 */
}
public enum QuestKind : int{
	Place = 0, /**< ポイント */
	Route = 1, /**< ルート */
}
public enum QuestKindPrm : int{
	Drama = 0, /**< 強制ドラマ */
	Free = 1, /**< 自由ドラマ */
	Battle = 2, /**< バトル */
}
public enum QuestType : int{
	None = -1,
	Chara = 0, /**< キャラクエスト */
	Campaign = 1, /**< キャンペーン */
	Main = 2, /**< メインストーリー */
	Other = 3, /**< その他クエスト */
	Free = 4, /**< フリークエスト */
	Sub = 5, /**< サブストーリー */
	Event = 6, /**< イベントクエスト */
	EventSub = 7, /**< イベントサブストーリー */
	Max = 7,
}
public enum RES_PROC : int{
	REPLACE = 0, /**< 置き換え */
	OVERRIDE = 1, /**< 上書き */
	APPEND = 2, /**< 追加 */
	REMOVE = 3, /**< 消去 */
}
/// <summary>
/// The three negative members are the error kinds and 0 to 20 the data kinds, so a value below 0
/// marks a failure.
/// </summary>
public enum RES_TYPE : int{
	TYPE_ERROR = -3,
	PROC_ERROR = -2,
	DATA_ERROR = -1,
	USER_DATA = 0, /**< ユーザーデータ */
	CARD_LIST = 1, /**< カードリスト */
	ITEM_LIST = 2, /**< 所持アイテムリスト */
	FRIEND_LIST = 3, /**< フレンドリスト */
	PLACE_LIST = 4, /**< 冒険場所リスト */
	MAIN_QUEST_LIST = 5, /**< メインストーリークエストリスト */
	CHARA_QUEST_LIST = 6, /**< キャラクエストリスト */
	OTHER_QUEST_LIST = 7, /**< その他クエストリスト */
	HELP_LIST = 8, /**< ヘルプリスト */
	FRIEND_OFFERED_LIST = 9, /**< フレンドリクエスト一覧 */
	RAID_BOSS_LIST = 10, /**< 襲来中のレイドボスリスト */
	GET_CARD_ID = 11, /**< 進化前の素材がわかるようなもの */
	TMP_DATA = 12, /**< 一時的なデータ */
	PRESENT_LIST = 13, /**< プレゼント一覧 */
	GAME_DATA = 14, /**< ゲームデータ */
	STONE_CNT = 15, /**< ガチャポイント */
	EVENT_PLACE_LIST = 16, /**< 冒険場所リスト(イベント会心) */
	EVENT_USER_DATA = 17, /**< イベント用ユーザ情報 */
	RAID_USER_DATA = 18, /**< ユーザのレイド情報 */
	USER_PARAM = 19, /**< ユーザの補助情報 */
	USER_DECK = 20, /**< ユーザの編成情報 */
}
public enum RouteStepType : int{
	None = -1,
	Chapter = 0,
	Battle = 1,
	Treasure = 2,
}
/// <summary>
/// Only SUM_OK is 0, so any non-zero value covers both a mismatch and a name that is not in the
/// list.
/// </summary>
public enum SHA1COMP : int{
	SUM_OK = 0, /**< 一致 */
	SUM_ERROR = 1, /**< 不一致 */
	NOT_INLIST = 2, /**< 予期しない */
}
/// <summary>
/// NONE is -1 and real skills run 0 to 28 without gaps, so MAX, 29, can size a per-skill table;
/// NONE has to be excluded before indexing.
/// </summary>
public enum SKILL_TYPE : int{
	NONE = -1,
	ATTACK_NORMAL = 0,
	ATTACK_REPEAT = 1,
	ATTACK_DASH = 2,
	ATTACK_AREA = 3,
	ATTACK_ALL = 4,
	SHOOT_NORMAL = 5,
	SHOOT_BACK = 6,
	SHOOT_RANDOM = 7,
	CREATE_TRAP = 8,
	CREATE_WALL = 9,
	HEAL_OWN = 10,
	HEAL_ALL = 11,
	SUPPORT_OWN = 12,
	SUPPORT_ALL = 13,
	SUPPORT_RANDOM = 14,
	SHIELD_OWN = 15,
	SHIELD_ALL = 16,
	GATHER_ENEMY = 17,
	SUMMON = 18,
	DAMAGED_ATTACK = 19,
	DAMAGED_SHOOT = 20,
	DAMAGED_SUPPORT = 21,
	ATTACK_FRONT = 22,
	LOCKED_SUPPORT = 23,
	LOCKED_CURSE = 24,
	ADDITION_OWN = 25, /**< 自身付加 */
	ADDITION_ALL = 26, /**< 味方全体付加 */
	REGENERATION_ALL = 27,
	HEAL_WEAK = 28, /**< 弱体継続ダメージ(Healの付加) */
	MAX = 29,
}
/// <summary>
/// FadeWait is the value WebViewer passes to SequenceManager.ChangeSequence when it opens the Event
/// sequence.
/// </summary>
public enum TransitionType : int{
	None = 0,
	Fade = 1, /**< シーケンス切り替え時なのでローディング表示させるためのモード */
	FadeWait = 2, /**< シーケンスが切り替わる際にTransitionLoadingが表示される */
}
/// <summary>
/// This enum and TreasureKind both name stone, card and event_point, but with different numbers
/// (stone is 1 here and 5 there), so values must not be cast from one to the other.
/// </summary>
public enum TreasureBoxType : int{
	box = 0,
	stone = 1,
	card = 2,
	event_point = 3,
}
public enum TreasureKind : int{
	card = 0,
	chara_rf = 1,
	weapon_rf = 2,
	weapon_ev = 3,
	item = 4,
	stone = 5,
	event_point = 6,
	gold = 7,
}
//宝箱のレアリティを表すenum
//Excelで取引を行う時に、
//値が変わってしまうと混乱するので、
//値を明示的に指定しておく。
public enum TreasureType : int{
	/// <summary>
	/// None is 0 and Max is 4, so the three real rarities are 1 to 3.
	/// </summary>
	None = 0,
	Normal = 1,
	Silver = 2,
	Gold = 3,
	Max = 4,
}
/// <summary>
/// Each member is a distinct power of two from 1 (2^0) to 1048576 (2^20), 21 bits in all, so every
/// flag fits in one int; marking READ_MEET_QUEST and READ_CHAIN_QUEST sets 1 | 8 = 9, and (flags
/// &amp; READ_CHAIN_QUEST) != 0 tests one. The next free bit is 2097152.
/// </summary>
public enum USER_FLAGS : int{
	READ_MEET_QUEST = 1,
	READ_CHARA_QUEST = 2,
	READ_LVUP_QUEST = 4,
	READ_CHAIN_QUEST = 8,
	READ_RAID_SYSTEM = 16, /**< レイドガイド */
	READ_LIMIT_BREAK = 32, /**< [J]合体成長ガイド */
	READ_WEAPON_EVOLVE = 64, /**< [J]武器進化ガイド */
	READ_WEAPON_REINFORCE = 128, /**< [J]武器強化ガイド */
	READ_CHAIN_COMBO = 256, /**< チェインクエストガイド */
	READ_SHOP_GUIDE = 512, /**< [J]エージェントガイド */
	READ_SCENARIO_GUIDE = 1024, /**< シナリオチュートリアル */
	READ_USER_LVUP = 2048, /**< LV.UPで武器強化や合成短縮の解放通知 */
	READ_NAKAMAP = 4096, /**< なかまっぷボタンの説明フラグ */
	READ_FORTUNE_RING = 8192, /**< なかまっぷ→キャラまっぷ */
	READ_DATA_DOWNLOAD = 16384, /**< アセットダウンロード完了通知 */
	READ_WEAPON_REIN_OVER_100 = 32768, /**< 武器強化ロールが100を超えた */
	READ_REVIEW_OFFER = 65536, /**< レビューのお願いを表示する */
	GET_REVIEW_PRESENT = 131072, /**< レビュープレゼントをした */
	READ_SUPER_GUTS = 262144, /**< スーパー根性発動したフラグ */
	READ_MEET_EVENT = 524288, /**< イベント初プレイフラグ */
	READ_REVIVAL_ITEM = 1048576, /**< サポートアイテム初回使用 */
}
public enum WEAK_FLAG : int{
	FIRE = 0,
	ICE = 1,
}
public enum WeaponKind : int{
	SWORD = 0,
	AXE = 1,
	MACE = 2,
	BOW = 3,
	EVIL = 4,
	HOLY = 5,
}
public enum WebBrowserMode : int{
	web_external = 0,
	web_internal = 1,
}
/// <summary>
/// Members start at 1 and none is 0, so default(WorldStatus1), and a zeroed field, hold 0, which
/// matches no name; the same holds for WorldStatus2.
/// </summary>
public enum WorldStatus1 : int{
	ws_status_1 = 1, /**< 良好な状態 */
	ws_status_2 = 2, /**< 普通の状態 */
	ws_status_3 = 3, /**< 悪い状態 */
	ws_status_4 = 4, /**< 緊急事態 */
}
public enum WorldStatus2 : int{
	ws_status2_1 = 1, /**< 魔王復活 */
	ws_status2_2 = 2, /**< 高難度クエスト開放 */
	ws_status2_3 = 3, /**< 討伐クエスト出現 */
	ws_status2_4 = 4, /**< 未定 */
}
/// <summary>
/// Values 0 to 22 are consecutive and MAX is 23, so a table indexed by mode needs 23 entries.
/// </summary>
public enum eBehaviorMode : int{
	Base = 0, /**< 基本（通常攻撃＆特殊同時行動） */
	Skill = 1, /**< 固有スキル (Dash, lockon,repeatあり) */
	MoveToTarget = 2, /**< 指定hexへの移動 */
	MoveToEnemy = 3, /**< hex指定なしで敵に向かっていく */
	MoveToPlayer = 4, /**< hex指定なしでプレイヤーに向かっていく */
	MoveAlone = 5, /**< プレイヤー・敵無視hex指定なしの移動 */
	MoveWrap = 6, /**< hex指定なしでプレイヤーに近づき後を移動 */
	MoveAvoid = 7, /**< 一番遠いプレイヤー/一番近い敵から逃げる */
	MoveWeak = 8, /**< 一番弱いプレイヤーに近づく */
	MoveGuard = 9, /**< 一番強いプレイヤーに近づき、時計回り移動 */
	AttackNear = 10, /**< 一番近いプレイヤーを攻撃(ゴールドに移動可能) */
	AttackLine = 11, /**< 最後に攻撃したプレイヤーへの攻撃 */
	AttackDragon = 12, /**< ドラゴン移動攻撃(特殊)(BackAttack含む) */
	SaveField = 13, /**< 資源回収 */
	Heal = 14, /**< 回復行動 */
	Explosion = 15, /**< 自爆行動 */
	SearchLine = 16, /**< 攻撃対象を探索行動 */
	Wait = 17, /**< 行動 抑圧中。進行方向につよせ中、 技動作中 */
	JumpAttack = 18, /**< 飛行中。 */
	JumpSkip = 19, /**< these part of JumpAttack state */
	exAppearRight = 20, /**< 出現演出 Right->Left */
	exResult = 21, /**<リザルト演出 Left->Right*/
	exRunAway = 22, /**<逃亡演出 */
	MAX = 23,
}
