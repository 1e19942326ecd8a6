/*
 * Holds the raid boss state for the logic side: the list of raid events, the raid being fought,
 * its result record and an owned-boss notice. daRaid is filled by callers through its public
 * fields and setters. It looks events up by boss id and drops escaped ones. It also answers
 * whether the list may show, whether any event exists and whether any event can still be entered
 * by server time.
 */
using System.Collections.Generic;

#region boss informaition
/// <summary>
/// レイドボス情報
/// </summary>
public class BossParam {
	public string	name;		// 名前
	public int		lv;			// LV
	public int		hp;			// HP
	public int		hpMax;		// HPマックス
	public int		boss_eneid;	// ボスの数
	public int		strength;	// 基礎攻撃
}
public class RaidAttacker {
	public int		uid;		//!< 攻撃参加者のUID
	public string	name;		//!< 攻撃参加者の名前
	public int		damage;		//!< 与えたダメージ
}
#endregion

#region raid record information
/// <summary>
/// 戦闘後リザルト表示の際に使うレイドイベントの記録情報
/// </summary>
public class RaidRecord {
	public string title;	// タイトル
	public string result;	// レイドの結果表示テキスト
	public string defeatBonus;	// ボスを倒した場合の報酬獲得理由
}
#endregion

#region 
/// <summary>
/// レイドイベント情報(通知の際にも使用する)
/// </summary>
public class RaidInfo {
	public int			boss_id;            //!< ボス敵のID
	public int			discoverer;         //!< 発見者のUID
	public string   discoverer_name;        //!< 発見者の名前
	public BossParam	boss_param;             //!< ボスの情報
	public RaidAttacker[] attacker;     //!< 戦っているキャラ
	public int validtime;				// クエスト有効期限.
	public bool own;                    //!< 所有しているかすでに討伐したか
	public bool smashed;                        //!< 討伐済みかどうか
}
#endregion

public class RaidDefeatInfo {
	public int smash;	// ボスに与えたダメージ
	public int next;	// 次ボスまでの残ダメージ
}

//------------------------------------------------------------------------------
/// <summary>
/// ロジック側での目標情報
/// </summary>
public class daRaid {
	public bool						listEnable; // リスト表示可能フラグ @ディプリケート予定対象,
	public RaidInfo[]				raidEventList;  // レイドイベントリスト
	/// <summary>
	/// Set by execRaidBoss to the same RaidInfo object that was passed in.
	/// </summary>
	public RaidInfo					execCurrent;	//!< 現在戦闘中の情報
	public RaidRecord				record;	//!< 結果
	public RaidDefeatInfo			defeatInfo; // 倒した情報
    public int                      usingSoul;	// スキルスペル
    public int                      numBoss;	// Boss討伐数
    public bool                     useSuperSoul;	// 敵弱体化効果情報
    public int                      ownedBossID;
    public int                      ownedBossLV;
    /// <summary>
    /// Set by setOwnedBoss and kept until clearNewOwnedBossEffect or ClearProgress.
    /// </summary>
    private bool _newOwnedBoss;

//------------------------------------------------------------
	public daRaid() {
	}
//------------------------------------------------------------

	public void ClearProgress() {
		this.listEnable = false;
		this.raidEventList = null;
		this.execCurrent = null;
		this.record = null;
		this.defeatInfo = null;
        this.usingSoul = 0;
		this.useSuperSoul = false;
		// No owned boss is marked by -1 for both id and level.
		this.ownedBossID = -1;
		this.ownedBossLV = -1;
		this._newOwnedBoss = false;
	}

	// レイドボスに向かっていく作業が来た時の処理．
	public void execRaidBoss(RaidInfo info, int soul, bool superSoul) {
		//今から攻撃するボス情報の設定
		this.execCurrent = info;
		//残機情報の設定
		this.usingSoul = soul;
		//レイド残機情報の設定
        this.useSuperSoul = superSoul;
    }


	/// <summary>
	/// 取得しているボス情報を設定します
	/// </summary>
	/// <param name="bossID">取得したボスID.</param>
	public void setOwnedBoss(int bossID, int bossLV) {
		// Also raises the new-owned-boss notice that hasNewOwnedBoss reads.
		this._newOwnedBoss = true;
		this.ownedBossID = bossID;
		this.ownedBossLV = bossLV;
	}

	//--------------
	// int bossID
	public RaidInfo findRaidInfo(int bossID) {
		// Ids of 0 or below never match, and a missing list also gives null.
		if (bossID <= 0) {
			return null;
		}
		if (this.raidEventList == null) {
			return null;
		}

		foreach (RaidInfo rai in this.raidEventList) {
			if (rai.boss_id == bossID) {
				return rai;
			}
		}
		
		return null;
	}

	//逃走済みのイベントの情報を削除する
	public void removeRaidInfo(int bossID) {
		if (this.raidEventList == null) {
			return;
		}
		// Builds a new array without any entry for the boss id; an unknown id leaves an equal
		// copy.
		List<RaidInfo> newRaidList = new List<RaidInfo>();
		foreach (RaidInfo rai in this.raidEventList) {
			if (rai.boss_id != bossID) {
				newRaidList.Add(rai);
			}
		}
		this.raidEventList = newRaidList.ToArray();
	}

	//--------------------------page:3/5
	// bool _isOpen
	// レイドイベントをflagの状態で公開可能にする
	public bool changeOpenFlag(bool _isOpen) {
		bool listEnableLast = this.listEnable;
		// Opening always enables the list. Closing only takes effect when the list is null or
		// empty, and then drops it. Returns whether listEnable changed; e.g. an enabled list with
		// two events and _isOpen false stays enabled and returns false.
		if (_isOpen) {
			this.listEnable = _isOpen;
		} else {
			if ((this.raidEventList == null) || (this.raidEventList.Length == 0)) {
				// レイドリストが表示可能になっていないとき　かつ　データ配列が存在しないかレングスゼロなら
				this.listEnable = false;
				this.raidEventList = null;
			}
		}
		return (listEnableLast != this.listEnable);		// 表示状態の変更があった?
	}

	//--> 以下調査対象
	public bool hasNewOwnedBoss() {
		return (this._newOwnedBoss);
	}

	public void clearNewOwnedBossEffect() {
		this._newOwnedBoss = false;
	}

	// bool active
	// レイドイベントを持っているか
	public bool active {
		// True only for a non-null list with at least one event.
		get {
			if (this.raidEventList == null) {
				return false;
			}
			if (this.raidEventList.Length <= 0) {
				return false;
			}
			return true;
		}
	}
	// bool isEntriable
	// クエストのエントリーが可能か
	// エントリーして,勢力コインを消費.自分が倒した場合は，報酬として+AP
	// 	 => 倒さなかった場合は条件を満たさないので，報酬は獲得できない.
	public bool isEntriable {
		get {
			if (this.raidEventList == null) {
				return false;
			}
			foreach (RaidInfo rai in this.raidEventList) {
				// Entriable when any event's validtime is still later than the server time;
				// expired events are skipped, not removed.
				if (rai.validtime > DataManager.getServerTime()) {
					return true;
				}
			}
			return false;
		}
	}
}
//==============================================================================
