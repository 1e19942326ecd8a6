/*
 * Models the player's profile, card collection and party formations, plus the small records kept
 * beside them (friends, presents, account, statue bonus, card progress). Cards are known two ways:
 * ID is the character kind, while idx is a per-instance number, which AddCardDebug draws from the
 * cardIdx counter. Formation slots store idx values, with -1 marking an empty slot. Stamina and
 * power are worked out from a refill time compared with DataManager's server time. PartyDeck
 * copies its deck arrays into DataManager.user.player.forms, and daUser groups the player with
 * friend lists and their counts.
 */
#define DISP_DEBUG_LOG

using UnityEngine;
using System.Collections.Generic;

public class PlayerInfo
{
	public string name;
	public string heroName;
	public string open_id;
	public int lv;
	public int exp;
	public int disp_exp;

	public int next_exp;	// 次のLVまでに必要な経験値
	public int friendCnt; // 現在のフレンド数
	public int friendMax;	// 最大フレンド数
	public int staminaMax;	// 最大スタミナ
	public int stmRefillTime;	// スタミナ回復時間
	public int powerMax;	// 最大パワー
	public int pwrRefillTime;	// パワー回復時間
	public int costMax;		// 最大召喚Cost
	public int cardMax;		// 最大カード枚数
	public int tutorial;		// チュートリアルフラグ

	public CardInfo[] card;	// カードデータ

	public long[] mainForm;	// メインフォーメーション
	public long[] subForm;	// サブフォーメーション
	public PartyForm[] forms;	// 選択可能パーティ

	public int nowFormIdx;

	public long cardIdx;	// ユニークなカードid
	public int[] item;	// 所持アイテム
	public int soulStone; // 所持ソウルストーン
	public int[] ownedCard;	// 個数制限でゲット可能なカードIDリスト
	public int campaign;		// キャンペーン

	public int    presentCnt;	// プレゼントカウント
	public int clientFlag;
	public int optionFlag;
	public CharaResultInfo composeInfo; // 素材結果
	public StatueExpUp exp_up;
	public PresentInfo[] presentList;

	CardProgress[] _cardProgress; // オーナーが所持しているカードの図鑑情報

	public PartyDeck deck;

	/// <summary>
	/// Every formation slot starts at -1. Each of the PartyManager._maxPartySetNum party sets gets
	/// its own 4 main and 2 sub slots. item is sized 15 so that slots 10 and 11 can be read. card
	/// stays null until a card is added.
	/// </summary>
	public PlayerInfo() {
		name = null;
		lv = 0;
		exp = 0;
		disp_exp = 0;
		next_exp = 10000;
		friendMax = 0;
		staminaMax = 0;
		powerMax = 0;
		costMax = 0;
		cardMax = 0;
		mainForm = new long[4] { -1, -1, -1, -1 };
		subForm = new long[2] { -1, -1 };
		forms = new PartyForm[PartyManager._maxPartySetNum];
		for(int i=0; i<forms.Length; ++i) {
			forms[i] = new PartyForm();
			forms[i].mainForm = new long[4] { -1, -1, -1, -1 };
			forms[i].subForm = new long[2] { -1, -1 };
		}
		item = new int[15];
		ownedCard = null;
	}

	// 経験値ボーナスの残り時間
	public int StatueAffectTime {
		// exp_up must be non-null here; onStatueAffect is the null-safe check.
		get {
			return exp_up.validtime;
		}
	}
	
	// 経験値ボーナスの率
	public float StatueAffectRate {
		get {
			return exp_up.rate;
		}
	}
	// 現在経験値ボーナス中かどうか
	public bool onStatueAffect {
		get {
			// The bonus is active only while validtime is later than the current server time; a
			// null exp_up means no bonus.
			return ( exp_up != null && exp_up.validtime > DataManager.getServerTime());
		}
	}
	
	// 現在のフォーメーション
	public PartyForm GetCurrentForm {
		// nowFormIdx must lie within forms, which holds PartyFormMax entries.
		get {return forms[nowFormIdx];}
	}
	public int PartyFormMax {
		get {return PartyManager._maxPartySetNum;}
	}
	
	public bool CheckClientFlag(USER_FLAGS flag)
	{
		// Any shared bit is enough here, while CheckOptionFlag needs every bit of flag set: with
		// flag 0b0110 and value 0b0100, this returns true but the option check returns false.
		return ((clientFlag & (int)flag) != 0);	
	}

	public bool CheckOptionFlag(OPTION_FLAGS flag)
	{
		return ((optionFlag & (int)flag) == (int)flag);
	}

	/// <summary>
	/// Setting ORs the bits in; clearing removes only flag's bits and leaves the other options as
	/// they were.
	/// </summary>
	public void SetOptionFlag(OPTION_FLAGS flag, bool sw) {
		if(sw) {
			optionFlag |= (int)flag;
		} else {
			optionFlag &= ~(int)flag;
		}
	}

	/// <summary>
	/// The card, formation, item and owned-ID arrays get fresh copies, and each card and PartyForm
	/// is copied through its own DeepCopy, so edits to the copy don't reach the source.
	/// presentList, composeInfo, exp_up and _cardProgress are assigned by reference and stay
	/// shared, and deck is not carried over. card must not be null, but ownedCard may be.
	/// </summary>
	public PlayerInfo DeepCopy()
	{
		PlayerInfo info = new PlayerInfo();
		info.name = name;
		info.heroName = heroName;
		info.open_id = open_id;
		info.lv = lv;
		info.exp = exp;
		info.disp_exp = disp_exp;
		info.next_exp = next_exp;
		info.friendCnt = friendCnt;
		info.friendMax = friendMax;
		info.staminaMax = staminaMax;
		info.stmRefillTime = stmRefillTime;
		info.powerMax = powerMax;
		info.pwrRefillTime = pwrRefillTime;
		info.costMax = costMax;
		info.cardMax = cardMax;
		info.tutorial = tutorial;
		
		info.card = new CardInfo[card.Length];
		for(int i=0; i<card.Length; ++i) {
			info.card[i] = card[i].DeepCopy();
		}

		info.mainForm = new long[mainForm.Length];
		for(int i=0; i<mainForm.Length; ++i) {
			info.mainForm[i] = mainForm[i];
		}
		info.subForm = new long[subForm.Length];
		for(int i=0; i<subForm.Length; ++i) {
			info.subForm[i] = subForm[i];
		}
		int len = forms.Length;
		info.forms = new PartyForm[len];
		for(int i=0; i<len; ++i) {
			info.forms[i] = forms[i].DeepCopy();
		}

		info.nowFormIdx = nowFormIdx;
		info.cardIdx = cardIdx;

		info.item = new int[item.Length];
		for(int i=0; i<item.Length; ++i) {
			info.item[i] = item[i];
		}

		info.soulStone = soulStone;
		if(ownedCard != null) {
			info.ownedCard = new int[ownedCard.Length];
			for(int i=0; i<ownedCard.Length; ++i) {
				info.ownedCard[i] = ownedCard[i];
			}
		} else {
			info.ownedCard = null;
		}
		info.campaign = campaign;

		info.presentCnt = presentCnt;
		info.clientFlag = clientFlag;
		info.optionFlag = optionFlag;

		info.presentList = presentList;
		info.composeInfo = composeInfo;
		info.exp_up = exp_up;
		info._cardProgress = _cardProgress;
		return info;
	}

	public int money {
		// Reads fixed item slots (10 here, 11 for gachaPt); a null item array reads as 0.
		get { return (item==null) ? 0 : item[10]; }
	}
	public int gachaPt {
		get { return (item==null) ? 0 : item[11]; }
	}
	public int staminaFillTime {	// スタミナ回復までの残り時間[s]
		// Seconds until full; zero or negative means the refill time has passed.
		get { return stmRefillTime - DataManager.getServerTime(); }
	}
	public int staminaNow {	// 現在のスタミナ
		// Each point takes stamina_recover seconds, so the missing amount is the remaining time
		// divided by that period, rounded up. With staminaMax 15, a 300-second period and 700
		// seconds left: 700 / 300 = 2 with remainder 100, one more is subtracted, and the result
		// is 12. Once the time has run out, the full maximum is returned.
		get {
			// 回復時間から現在のスタミナを算定
			int now_stamina = staminaMax;
			int ret = now_stamina;
			int time = staminaFillTime;
			if(time>0) {
				// 消費したスタミナ数
				ret = now_stamina - time / DataManager.config.stamina_recover;
				if((time % DataManager.config.stamina_recover) != 0) {
					--ret;
				}
			}
			return ret;
		}
	}
	public int powerFillTime {	// パワー回復までの残り時間[s]
		get { return pwrRefillTime - DataManager.getServerTime(); }
	}
	public int powerNow {	// 現在のパワー
		// Uses the same round-up rule with power_recover: with powerMax 10, a 60-second period and
		// exactly 120 seconds left, the remainder is 0 and the result is 8.
		get {
			// 回復時間から現在のパワーを算定
			int now_power = powerMax;
			int ret = now_power;
			int time = powerFillTime;
			if(time>0) {
				// 消費したパワー数
				ret = now_power - time / DataManager.config.power_recover;
				if((time % DataManager.config.power_recover) != 0) {
					--ret;
				}
			}
			return ret;
		}
	}

	// パーティ情報を更新する
	public void UpdatePartyInfo(long[] main, long[] sub) {
		// Stores the caller's arrays themselves, so later changes the caller makes to them show up
		// in this player.
		mainForm = main;
		subForm = sub;
	}	

	// 初期プレイヤー情報の作成
	public void CreateDefault()
	{
		// Sets only these fields; formations, items and cards keep what the constructor gave them.
		name = "预设编辑";
		lv = 1;
		exp = 0;
		friendMax = 1;
		staminaMax = 15;
		costMax = 10;
		cardMax = 20;
	}	

	// カードはオーナーに所有されているか
	public bool IsOwnedCard(int cid)
	{
		// Negative IDs are rejected before the scan; a null ownedCard list means no card is owned.
		if(cid < 0) {
			return false;
		}
		
		if( ownedCard != null ) {
			foreach ( int idx in ownedCard ) {
				if ( idx == cid ) return true;
			}
		}
		
		return false;
	}

	// カードはオーナーが持っているか
	public bool HasCard(int cid)
	{
		// Looks for any held instance with a matching character ID; unlike IsOwnedCard, this scans
		// card rather than ownedCard.
		if(cid < 0) {
			return false;
		}
		
		if (card != null) {
			foreach ( CardInfo info in card ) {
				if ( info.ID == cid ) return true;
			}
		}
		
		return false;
	}	

	/// <summary>
	/// Places a new card in the formation only when no slot already holds a card with the same
	/// character ID. It uses the first empty main slot, else the first empty sub slot, else changes
	/// nothing. Each slot's idx is resolved through GetCardIDByIndex, which gives -1 for any idx
	/// that no card has.
	/// </summary>
	void CheckFormationDebug(int cid, long idx) {
		DebugUtils.Assert (idx != 0, "指定了无效的CardIndex:"+idx);

		int space0 = -1;
		int space1 = -1;
		
		for (int i = 0; i < mainForm.Length; ++i) {
			if (space0 < 0 && mainForm [i] == -1) {
				space0 = i;
			}
		
			if (cid == GetCardIDByIndex (mainForm [i])) {
				return;
			}
		}

		for (int i = 0; i < subForm.Length; ++i) {
			if (space1 < 0 && subForm [i] == -1) {
				space1 = i;
			}

			if (cid == GetCardIDByIndex (subForm [i])) {
				return;
			}
		}

		// 前衛に空きがあるならそこにいれとく
		if (space0 >= 0) {
			mainForm [space0] = idx;
			return;
		}
		// 後衛にいれとく
		if (space1 >= 0) {
			subForm [space1] = idx;
			return;
		}
	}

	// カードを捕まえる
	public int AddCardDebug(int cid) {
		// The array grows by one, and cardIdx is incremented before use so the new card takes the
		// next instance number; the return value is the new card count.
		int len = 0;
		if (card == null) {
			card = new CardInfo[1];
		} else {
			len = card.Length;
			System.Array.Resize (ref card, len+1);
		}

		++cardIdx;
		card [len] = new CardInfo (cid, CardType.Chara);
		card [len].idx = cardIdx;

		CheckFormationDebug (cid, cardIdx);

		return card.Length;
	}

	// 指定したカード情報のカードを追加する
	public int AddCard(CardInfo info) {
		// info is stored as given, including its own idx, yet cardIdx is still advanced by one.
		int len = 0;
		if (card == null) {
			card = new CardInfo[1];
		} else {
			len = card.Length;
			System.Array.Resize (ref card, len + 1);
		}

		card[len] = info;

		++cardIdx;

		return card.Length;
	}

	// カードのインスタンスIDからカード情報を取得する
	public CardInfo GetCardInfoByIndex (long index) {
		// 0 is treated as an invalid instance number in these lookups. The scan is linear and
		// returns null when nothing matches; card must not be null.
		DebugUtils.Assert (index != 0, "指定了无效的CardIndex:"+index);

		foreach (CardInfo info in card) {
			if (info.idx == index) {
				return info;
			}
		}

		return null;
	}

	// カード情報をセットする
	public bool SetCardInfo(CardInfo info) {
		// Replaces the entry whose idx equals info.idx; when none matches, it returns false and
		// adds nothing.
		long idx = info.idx;

		for (int i = 0; i < card.Length; ++i) {
			if (card[i].idx == idx) {
				card[i] = info;
				return true;
			}
		}

		return false;
	}

	// インデックスからカード情報を取得する
	public CardInfo GetCardInfoDebug(int index) {
		// Only the upper bound is checked, so index must not be negative.
		if (index >= card.Length) {
			return null;
		}

		return card [index];
	}

	// カードのインスタンスIDからキャラクターIDを取得する
	public int GetCardIDByIndex(long idx) {
		DebugUtils.Assert (idx != 0, "指定了无效的CardIndex:"+idx);
		// -1 signals that no held card has this instance number; GetParty relies on that to drop
		// stale slots.
		foreach (CardInfo info in card) {
			if (info.idx == idx) {
				return info.ID;
			}
		}

		return -1;
	}

	// カードを何枚持っているか
	public int NumCard(int cid)
	{
		// Counts instances, so each duplicate of a character adds one.
		int num = 0;
		foreach (CardInfo info in card) {
			if(info.ID == cid) {
				++num;
			}
		}
		return num;
	}

	// 最初に捕まえたカードであることを確認する
	public bool isFirstCard (int idx) {
		// True when idx is the earliest entry, in card order, among cards sharing its character
		// ID. With idx 4 (ID 7) before idx 9 (ID 7), idx 4 gives true and idx 9 gives false.
		int id = GetCardIDByIndex(idx);

		long fi = -1;

		foreach (CardInfo info in card) {
			if (info.ID == id && fi == -1) {
				fi = info.idx;
			}
		}

		return (fi == idx);
	}

	// カードを削除する
	public bool RemoveCard(long idx) {
		// Copies every card whose idx differs into a new array and trims it, so every entry with
		// that idx goes. The result tells whether any entry was found.
		DebugUtils.Assert (idx != 0, "指定了无效的CardIndex:"+idx);
		bool hit = false;
		int newsize = 0;
		int oldsize = card.Length;
		CardInfo[] newcard = new CardInfo[card.Length];
		for (int i = 0; i < oldsize; ++i) {
			if (idx == card[i].idx) {
				hit = true;
				// 消したカードの削除を確認する
				DebugUtils.Log("CardIndex:"+idx+" 已删除", eDebugLogLevel.Default);
			} else {
				newcard[newsize++] = card[i];
			}
		}
		System.Array.Resize (ref newcard, newsize);

		card = newcard;

		DebugUtils.Assert (newsize == card.Length, "卡片删除错误：卡片张数逻辑错误");
		DebugUtils.Assert (newsize == oldsize - 1, "卡片删除错误：卡片张数逻辑错误");

		return hit;
	}

	// カードを削除する
	public int RemoveCards(long[] cards) {
		// A card is dropped if its idx appears anywhere in cards, and the return value is how many
		// were removed. With cards = {3, 8} where only 3 is held, 1 is returned.
		int newsize = 0;
		int oldsize = card.Length;
		CardInfo[] newcard = new CardInfo[card.Length];

		for (int i = 0; i < oldsize; ++i) {
			bool hit = false;
			foreach (long idx in cards) {
				DebugUtils.Assert (idx != 0, "指定了无效的CardIndex:"+idx);
				if (card [i].idx == idx) {
					DebugUtils.Log("CardIndex:"+idx+" 已删除", eDebugLogLevel.Default);
					hit = true;
					break;
				}
			}
			if (!hit) {
				newcard [newsize++] = card [i];
			}
		}
		System.Array.Resize (ref newcard, newsize);

		card = newcard;

		DebugUtils.Assert (newsize == card.Length, "卡片删除错误：卡片张数逻辑错误");
		DebugUtils.Assert (oldsize-newsize == cards.Length, "卡片删除错误：欲删除张数与删除张数不一致");

		return oldsize-newsize;
	}

	// パーティ番号を指定してパーティ編成を取得
	public PartyForm GetPartyForm(int partyIdx) {
		// An out-of-range index gives null. If party 0 is both current and requested, and the deck
		// has no usable first main slot, the global player's party 0 is first refilled from this
		// player's mainForm and subForm, so those arrays act as the fallback.
		if (partyIdx < 0 || partyIdx >= forms.Length) {
			return null;
		}

		if(nowFormIdx == 0 && partyIdx == 0) {
			if(deck == null || deck.mainForm0 == null || deck.mainForm0[0] == -1) {
				for(int i=0; i<DataManager.user.player.mainForm.Length; ++i) {
					DataManager.user.player.forms[0].mainForm[i] = mainForm[i];
				}
				for(int i=0; i<DataManager.user.player.subForm.Length; ++i) {
					DataManager.user.player.forms[0].subForm[i] = subForm[i];
				}
			}
		}
		return forms[partyIdx];
	}

	// フォーメーションのカードIndexを取得
	public long[] GetParty(int partyIdx) {
		// Flattens main slots, then sub slots, into one array of instance numbers, skipping -1 and
		// any idx the global player doesn't hold, then trims it. For example, main {5, -1, 7, -1}
		// and sub {-1, 9} with 7 not held give {5, 9}.
		PartyForm form = GetPartyForm(partyIdx);
		if (form == null) {
			return null;
		}
		long[] mainForm = form.mainForm;
		long[] subForm = form.subForm;
		long[] party = new long[mainForm.Length+subForm.Length];
		int cnt = 0;
		foreach (long idx in mainForm) {
			DebugUtils.Assert (idx != 0, "指定了无效的CardIndex:"+idx);
			if (idx == -1) {
				continue;
			}
			if(DataManager.user.player.GetCardIDByIndex(idx) >= 0) {
				party [cnt++] = idx;
			}
		}
		foreach (long idx in subForm) {
			DebugUtils.Assert (idx != 0, "指定了无效的CardIndex:"+idx);
			if (idx == -1) {
				continue;
			}
			if(DataManager.user.player.GetCardIDByIndex(idx) >= 0) {
				party [cnt++] = idx;
			}
		}

		System.Array.Resize (ref party, cnt);

		return party;
	}

	public void CheckCardProgress(object data) {
		// Replaces the whole progress table with the parsed data. GetTotalOwnedCard reports its
		// entry count and GetCardProgress scans it by cid; both treat a null table as empty.
		_cardProgress = MiniJSON.Json.ToObjectArray<CardProgress[]> (data);
	}

	public int GetTotalOwnedCard() {
		if(_cardProgress == null) {
			return 0;
		}
		return _cardProgress.Length;
	}

	public CardProgress GetCardProgress(int cid) {
		if(_cardProgress == null) {
			return null;
		}
		foreach(CardProgress info in _cardProgress) {
			if(info.cid == cid) {
				return info;
			}
		}
		return null;
	}
};

// 祠が与える経験値ボーナス情報
public class StatueExpUp {
	public int validtime;	// 残り時間[秒]
	public float rate;	// 割合[%]
};

public class CardProgress {
	public int cid;
	public int[] quest;			// 未クリアならnull/未クリアなら-1
	public int[] skillid;		// くわしくは詳細データで見てください
}


public class FriendInfo
{
	public int uid;		// プレイヤーID
	public int	lv;		// Lv
	public int	lasttime;	// 最終ログイン時刻
	public string name;		// 名前
	public CardInfo card;		// LEADERカード
	// フレンドリストのみのデータです
	public int friendNum;	// フレンド数
	public int friendMax;	// フレンド最大
	// フレンド申請リストのみのデータです
	public bool isFriend;	// あなたのフレンドか
}

// プレゼント情報 
public class PresentInfo
{
	public int idx;			// プレゼントフラグ(1 << 0 から割り当て)
	public string title;		// タイトル
	public string text;		// 本文
	public ItemDetail data;		// プレゼントデータ
	public string name;		// 送り主
}

// 送り主所有のお気に入り数
public class FriendOfferedCount
{
	public int cnt;			// お気に入り数
	public int validtime;	// このデータの有効期限(unixtime)
}

// 明示的なアカウント
public class UserAccount
{
	public string account;	// 明示的なアカウント
	public int pass_validtime;	// このデータの有効期限
}

public class PartyForm {
	public long[] mainForm;
	public long[] subForm;
	public bool isEnable {
		get {
			// A form counts as used only when its first main slot holds a card; the other slots
			// are not checked.
			return mainForm[0] != -1;
		}	
	}

	public PartyForm() {}

	/// <summary>
	/// Copies exactly four main and two sub entries into new arrays, so the source arrays need at
	/// least that many, and any extra entries are dropped.
	/// </summary>
	public PartyForm DeepCopy() {
		PartyForm info = new PartyForm ();
		info = new PartyForm ();
		info.mainForm = new long[4] { -1, -1, -1, -1 };
		for(int i=0; i<info.mainForm.Length; ++i) {
			info.mainForm[i] = mainForm[i];
		}
		info.subForm = new long[2] { -1, -1 };
		for(int i=0; i<info.subForm.Length; ++i) {
			info.subForm[i] = subForm[i];
		}
		return info;
	}
}

public class PartyDeck {
	public int nowFormIdx;

	public long[] mainForm0;
	public long[] subForm0;

	public long[] mainForm1;
	public long[] subForm1;

	public long[] mainForm2;
	public long[] subForm2;

	public long[] mainForm3;
	public long[] subForm3;

	public long[] mainForm4;
	public long[] subForm4;

	public PartyDeck() {}

	/// <summary>
	/// Applies the five deck pairs to forms 0–4 in order, then takes over the deck's current index;
	/// DataManager.user.player.forms must have at least five entries.
	/// </summary>
	public void update(bool isReplace) {
		overwriteDeck(0, mainForm0, subForm0, isReplace);
		overwriteDeck(1, mainForm1, subForm1, isReplace);
		overwriteDeck(2, mainForm2, subForm2, isReplace);
		overwriteDeck(3, mainForm3, subForm3, isReplace);
		overwriteDeck(4, mainForm4, subForm4, isReplace);

		DataManager.user.player.nowFormIdx = nowFormIdx;
	}

	public void remove(int idx) {
		// Resets the chosen form to all-empty slots with fresh arrays.
		DataManager.user.player.forms[idx].mainForm = new long[4] { -1, -1, -1, -1 };
		DataManager.user.player.forms[idx].subForm = new long[2] { -1, -1 };
	}

	/// <summary>
	/// Without isReplace, a null main leaves the form untouched. Otherwise the form is cleared
	/// first and filled only when main has four entries, the cleared form's length. When not
	/// replacing, a main whose first slot is -1 leaves the form cleared, and sub is copied only
	/// when its length matches the player's subForm.
	/// </summary>
	void overwriteDeck(int idx, long[] main, long[] sub, bool isReplace) {
		if(main == null && !isReplace) {
			return;
		}
		DataManager.user.player.forms[idx].mainForm = new long[4] { -1, -1, -1, -1 };
		DataManager.user.player.forms[idx].subForm = new long[2] { -1, -1 };

		if(main == null || DataManager.user.player.forms[idx].mainForm.Length != main.Length) {
			return;
		}

		if(!isReplace && main[0] == -1) {
			return;
		}

		for(int i=0; i<DataManager.user.player.mainForm.Length; ++i) {
			DataManager.user.player.forms[idx].mainForm[i] = main[i];
		}
		if(sub != null && DataManager.user.player.subForm.Length == sub.Length) {
			for(int i=0; i<DataManager.user.player.subForm.Length; ++i) {
				DataManager.user.player.forms[idx].subForm[i] = sub[i];
			}
		}
	}
}

public class daUser
{
	public PlayerInfo	player;
	public UserAccount	account;
	public FriendInfo[] friendList;
	public FriendInfo[] offeredList;
	public FriendOfferedCount	offeredCount;
		
	public int FriendListExpire;	// フレンドリストのキャッシュ時間
	public int OfferedListExpire;	// お気に入りリストのキャッシュ時間

	/// <summary>
	/// Drops every reference and sets both expiry times to -1.
	/// </summary>
	public void ClearProgress() {
		player = null;
		account = null;
		friendList = null;
		offeredList = null;
		offeredCount = null;
		FriendListExpire = -1;
		OfferedListExpire = -1;
	}

	public bool isFriend( int uid )
	{
		if (friendList == null) {
			return false;
		}
		
		foreach ( FriendInfo friend in friendList )
		{
			if ( friend.uid == uid ) return true;
		}
		
		return false;
	}
	
	public int friends
	{
		get { return (friendList== null) ? 0 : friendList.Length; }
	}
	public int offereds
	{
		get { return (offeredCount==null) ? 0 : offeredCount.cnt; }
		set { 
			// Creates the count record on first write, so a value can be set before any count
			// exists.
			if (offeredCount==null) offeredCount=new FriendOfferedCount();
			offeredCount.cnt = value;
		}
	}

	// いけにえリストから消す
	public void RemoveOfferedList(int uid) {
		// Rebuilds offeredList without any entry for uid, then writes the new length into
		// DataManager.user's offeredCount rather than this object's. Both offeredList and that
		// count must be non-null.
		List<FriendInfo> newlist = new List<FriendInfo>();
		foreach(FriendInfo info in offeredList) {
			if(info.uid != uid) {
				newlist.Add(info);
			}
		}
		offeredList = newlist.ToArray();
		DataManager.user.offeredCount.cnt = offeredList.Length;
	}

	public void CreateNewUser() {
		// Starts with empty, non-null friend arrays so friends and isFriend work at once; account
		// and offeredCount are left as they were.
		player = new PlayerInfo();
		player.CreateDefault();
		friendList = new FriendInfo[0];
		offeredList = new FriendInfo[0];
	}
}
