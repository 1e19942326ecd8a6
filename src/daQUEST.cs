/*
 * Keeps the quest catalogue and the player's quest progress, and turns them into what the map and
 * battle flow show. daQuest.createQuestDigest loads the static QuestDigest entries, typed by their
 * position in the server list, and builds the meet-quest index by area and place. Progress arrives
 * as QuestCurrent entries in a pending list through clearCurrent, updateCurrent and removeCurrent.
 * updateMap then links each pending quest to its map place or route and makes the pending list the
 * current one. getDigestProgress merges a copy of a digest with its current progress, and
 * enterQuest and exitQuest use such copies to track the last played quest, route opening and
 * clears.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Threading;
using System;

#region 宝物リスト(getquest用)
//------------------------------------------------------------------------------
/// <summary>
/// 獲得宝物
/// </summary>
public class TreasureList
{
	public int	pre;	// 前ステップ数
	public TreasureType	box;	// 種類
}
#endregion

#region くえすと情報

#region QuestDigest.flag
public class QDFlagChara
{
	public int	cid;	// キャラID
	public int	lv;		// キャラレベル
}
public class QDFlagQuest
{
	public int	type;	// くえすとタイプ
	public int	qid;	// くえすとID
}
public class QDFlagTime
{
	public int start;		// クエスト開始時間
	public int end;			// クエスト終了時間
}
/// <summary>
/// くえすとに表示される条件フラグ情報
/// </summary>
public class QuestDigestFlag
{
	public	QDFlagChara[]		chara;	// キャラ情報
	public	QDFlagQuest[]		quest;	// くえすと情報
	public QDFlagTime			time;
}
#endregion

#region QuestDigest.append_skill
public class QDAppendSkill
{
	public int	cid;	// キャラID
	public int	idx;	// 入手箇所
}
#endregion

#region QuestDigest.reward_data
public class RewardBoxData
{
	public TreasureBoxType	type;  // 報酬種類
	public TreasureType		box;   // 報酬宝箱
}
#endregion

/// <summary>
/// くえすと概要情報
/// </summary>
public class QuestDigest
{
	public string				name;			//名前
	public QuestType			type;			//クエストタイプ
	public QuestKind			kind;			//クエスト種類
	public QuestKindPrm			kind_prm;		//クエスト種類毎のParam
	public QuestDigestFlag		flag;			// フラグ情報
	public QDAppendSkill		append_skill;	// 追加スキル情報
	public int					quest_id;		//クエストID
	public int					area_id;		//
	public int					place_id;		//
	public int					stamina;		//スタミナ
	public int					chapter_cnt;	//
	public int					chapter_step;	//
	public int					step;			//
	public int					difficulty;		//
	public int					from;			//from
	public int					to;				//to
	public int[]				chapter_list;	// チャプタリスト
	public string[]				relation;	// 報酬キャラ
	public int[]				relation_id;
	public RewardBoxData		reward_data;	// 報酬箱情報
	public ItemDetail			reward;			// チャプタクリア報酬
	public ItemDetail[]			eneset_treasure;// 獲得コンプリート報酬
	public TreasureList[]		route_treasure;	//ルート宝物
	public string				icon;			//アイコンファイル名
	
	/// <summary>
	/// Copies every field. reward and each eneset_treasure item get new ItemDetail objects, so
	/// their isClosed can change on the copy; flag, the other arrays and route_treasure stay shared
	/// with the original.
	/// </summary>
	public QuestDigest DeepCopy()
	{
		QuestDigest result = new QuestDigest();
		
		result.name			= this.name;
		result.type			= this.type;
		result.kind			= this.kind;
		result.kind_prm		= this.kind_prm;
		result.flag			= this.flag;
		result.append_skill	= this.append_skill;
		result.quest_id		= this.quest_id;
		result.area_id		= this.area_id;
		result.place_id		= this.place_id;
		result.stamina		= this.stamina;
		result.chapter_cnt	= this.chapter_cnt;
		result.chapter_step	= this.chapter_step;
		result.step			= this.step;
		result.difficulty	= this.difficulty;
		result.from			= this.from;
		result.to			= this.to;
		result.chapter_list	= this.chapter_list;
		result.relation		= this.relation;
		result.relation_id	= this.relation_id;
		result.reward_data	= this.reward_data;
		result.icon			= this.icon;

		if (this.reward != null) {
			result.reward = new ItemDetail();
			result.reward.treasure	= this.reward.treasure;
			result.reward.type		= this.reward.type;
			result.reward.id		= this.reward.id;
			result.reward.val		= this.reward.val;
			result.reward.isClosed	= this.reward.isClosed;
		}

		if (this.eneset_treasure != null) {
			result.eneset_treasure = new ItemDetail[this.eneset_treasure.Length];
			for (int i = 0; i < this.eneset_treasure.Length; i++) {
				result.eneset_treasure[i] = new ItemDetail();
				result.eneset_treasure[i].treasure = this.eneset_treasure[i].treasure;
				result.eneset_treasure[i].type		= this.eneset_treasure[i].type;
				result.eneset_treasure[i].id		= this.eneset_treasure[i].id;
				result.eneset_treasure[i].val		= this.eneset_treasure[i].val;
				result.eneset_treasure[i].isClosed	= this.eneset_treasure[i].isClosed;
			}
		}
		result.route_treasure = this.route_treasure;

		return result;
	}

    public int stepMax
    {
        get
        {
            // Steps are the chapters plus the route treasures, e.g. chapter_cnt 3 with 2 route
            // treasures gives 5.
            int count = chapter_cnt + (route_treasure != null ? route_treasure.Length : 0);
            return count;
        }
    }

    public int stepCurrent
    {
        get
        {
            // stepが-1に成ることがあるので、補正
            // 主にメールから１．５章に進むとき起きた。0章になったタイミングで表示側のチャプターのほうで荒れた。
            // idがおそらくチャプター数になったいた。
            return (chapter_step < 0) ? 0 : chapter_step;
        }
    }
	
	public int currentChapterIdx // 開始時の添字
	{
		get
		{
			// Past the last chapter the index stays at chapter_cnt - 1. Otherwise chapter_list
			// holds 1-based chapter numbers, e.g. chapter_list {1,2,3} with stepCurrent 1 gives
			// index 1.
			if( stepCurrent >= chapter_cnt ) {
				return chapter_cnt - 1;
			}
			return chapter_list[stepCurrent] - 1;
		}
	}

	/// <summary>
	/// 最終章に入ったかを判定する
	/// </summary>
	/// <returns><c>true</c> 最終章に入った状態である. 
	/// 再戦闘,スタミナ不足などで途中から戦闘状態から抜けた場合でも、
	/// 最終章のクエストは最終章に入った状態に該当する
	/// 　(最終章を選択し、ステージクリア画面から戦いなおすを選択し、ステージ開始に戻らずに、
	///   スタミナ回復選択,マイページ表示などを行った場合))
	/// <c>false</c> otherwise.</returns>
	public bool isLastChapter() {
		// The last chapter is the largest entry of chapter_list, e.g. 3 for {1,3,2}. With no
		// current progress entry for the quest the answer is false.
		int lastChapter = 0;
		foreach (int chapter in chapter_list) {
			if (lastChapter < chapter) {
				lastChapter = chapter;
			}
		}
		QuestCurrent currentInfo = DataManager.quest.findCurrent(quest_id);
		if (currentInfo != null) {
			int quest_current_chapter = currentInfo.current_chapter;
			// 報酬有りでクリア後の状態では不正確であるが、
			// Quest.isComplete フラグを参照すれば、最終章判定も可能であり、
			// その場合でも、相応する章を見ることでクエストの章を見ることになるので正しい挙動になる。
			return (quest_current_chapter == lastChapter);
		}
		
		return false;
	}
	
	/// <summary>
	/// このクエストがコンプリート処理を行えるか
	/// </summary>
	/// <value>
	/// <c>true</c> クエスト情報を見て、コンプリート処理を行えるかどうかをチェックする.
	/// 基本的に戦闘中&戦闘後リザルト,コンプリートボタンで行う.
	/// meno:基本的に戦闘中や、戦闘後リザルトしかないので、名前が良くないと思われる物の（ruby：isCompleted）
	/// <c>そのため、クエスト一覧などでは直接参照してはいけない。</c>
	/// </value>
	public bool isComplete {
		get {
            // With completion rewards, the quest is complete only when none of them is still
            // isClosed; getDigestProgress opens the ones already gained. Without them, complete
            // means every step is done, e.g. stepCurrent 5 of stepMax 5.
            if (eneset_treasure != null)
            {
                for (int i = 0; i < eneset_treasure.Length; i++)
                {
                    if (eneset_treasure[i].isClosed == true)
                    {
                        return false;
                    }
                }
                return true;
            }
            else
            {
                return (stepCurrent == stepMax);
            }
		}
	}
	
	/// <summary>
	/// ルートが開くクエストか
	/// 現状fromかtoのどちらかが有効な値を持っていればルートクエストと判定する
	/// 変更時は　DataManager.quest.exitQuest　とも相談
	/// </summary>
	/// <value><c>true</c> ルートが開くクエストである. <c>false</c> otherwise.</value>
	public bool isRouteQuest { 
		get {
			return (from > 0 || to > 0);
		}
	}
	
	/// <summary>
	/// 出会いクエストかどうか
	/// </summary>
	/// <value><c>true</c> 出会いクエストである. <c>false</c> 通常クエストである.</value>
	public bool isNewQuest {
		get {
			return this.chapter_step < 0;
		}
	}
	
	/// <summary>
	/// クエストが時間制限のあるクエストかどうか
	/// </summary>
	/// <value><c>true</c> クエストが時間制限のあるクエストである. <c>false</c> クエストが時間制限のないクエストである.</value>
	public bool isTimeLimited { 
		get {
			// Time-limited only when flag.time exists and start or end is positive.
			return this.flag != null && this.flag.time != null 
			    && (this.flag.time.start > 0 || this.flag.time.end > 0);
		}
	}

	/// <summary>
	/// クエストの時間が実行可能かどうか
	/// 時間制限がない場合、常にtrueを返す
	/// </summary>
	public bool isTimeExecutable
	{
		get {
			if (isTimeLimited == false) {
				return true;
			}

			// The window includes start and excludes end; e.g. start 100 and end 200 accept server
			// times 100 to 199.
			if (this.flag.time.start <= DataManager.getServerTime() &&
			    this.flag.time.end > DataManager.getServerTime()) 
			{
				return true;
			}
			return false;
		}
	}
}
#endregion

#region くえすと進行状況
/// <summary>
/// くえすと進行状況情報
/// </summary>
public class QuestCurrent
{
	public int		id;			// クエストID
	public QuestType type;		// クエストタイプ
	public int		stepNow;	// ステップ数
	public int		treasure;	// 獲得数
	public bool		isNew;      // 新規取得クエストフラグ
	public int[]	treasure_idx; // 獲得箇所
	public int		start;		// 時間制限開始時間
	public int		end;		// 時間制限終了時間

	public int current_chapter   // クエスト情報から、セーブデータから復帰した際に使う章数(0start)
	{
		get
		{
			return (stepNow < 0)? 0: stepNow;
		}
	}
}
#endregion

//------------------------------------------------------------------------------
/// <summary>
/// くえすと
/// </summary>
public class daQuest
{
	/// <summary>
	/// Static catalogue keyed by quest id, filled by createQuestDigest and emptied only by clear.
	/// </summary>
	private Dictionary<int, QuestDigest>	_questDigestList;
	/// <summary>
	/// Meet quests indexed by (area id, place id); two keys with the same pair of values find the
	/// same list.
	/// </summary>
	private Dictionary<KeyValuePair<int, int>, List<int>> _dicMeetQuestList;
	/// <summary>
	/// Progress as of the last updateMap; findCurrent, getAllQuest and isLastChapter read this
	/// list.
	/// </summary>
	private Dictionary<int, QuestCurrent>	_questCurrentList;
	/// <summary>
	/// Pending progress from the server. updateCurrent, clearCurrent and removeCurrent change it,
	/// and updateMap copies it into _questCurrentList.
	/// </summary>
	private Dictionary<int, QuestCurrent>	_questNextList;
	
	//受け取っていない新規取得キャンペーンクエストの情報
	private List<int> _newChampaignQuestList;

	//　エリアマップで表示する為のメインクエスト情報（現在のメインクエスト）
	private QuestDigest _nextMainQuest = null;
	// purpose: 最後に入ったクエスト（クエストの最終章入場かを判定する場合は、LastChapter を参照する)
	private QuestDigest _lastPlayedQuest = null;
	/// <summary>
	/// Set by exitQuest when a win finishes the last step, and reset to -1 by enterQuest and
	/// ClearProgress.
	/// </summary>
	private int			_lastClearedQuestID;	// 最後にクリアしたクエストのID;
	public	int			lastClearedQuestID{	// くえすとをクリアしと直後のみ利用可能
		get	{return _lastClearedQuestID;}
	}

	//　クリアしたクエスト
	private Dictionary<int,List<int>> _questFinished;

	/// <summary>
	/// Only the catalogue maps are built here. ClearProgress has to run before any progress method,
	/// because those collections start as null.
	/// </summary>
	public daQuest() { 
		clear();
	}
	public bool hasCampaignPresent {
		get;set;
	}

	public void ClearProgress() {
		_questCurrentList = new Dictionary<int, QuestCurrent>();
		_questNextList = new Dictionary<int, QuestCurrent>();
		_questFinished = new Dictionary<int, List<int>>();
		_newChampaignQuestList = new List<int>();
		_lastPlayedQuest = null;
		_nextMainQuest = null;
		_lastClearedQuestID = -1;
		hasCampaignPresent = false;
	}
	
	//初期化
	public void clear() {
		_questDigestList = new Dictionary<int, QuestDigest>();
		_dicMeetQuestList = new Dictionary<KeyValuePair<int, int>, List<int>>();
	}

	//新規取得クエストの情報をクリア
	public void clearNewChampaignQuestList() {
		_newChampaignQuestList.Clear();
	}

	//新規取得クエストの情報を取得
	public List<int> getNewCampaignQuestList(){
		return _newChampaignQuestList;
	}

	#region クエストタイプ取得，比較
	/// <summary>
	/// くえすととタイプを取得しする
	/// </summary>
	/// <returns><c>くえすとがない場合まはPQuestType.None</c>QuestType</returns>
	/// <param name="qid"> くえすとID</param>
	public QuestType getType(int qid)
	{
		QuestDigest digest = this.findDigest(qid);
		if (digest == null) {
			return QuestType.None;
		} else {
			return digest.type;
		}
	}


	/// <summary>
	/// 指定のくえすとが実行可能か
	/// </summary>
	/// <param name="questID">Quest id.</param>
	public bool isPlayable(int questID)
	{
		// A quest must be in the catalogue and in either the current or the pending progress; a
		// quest known only to the catalogue is not playable.
		if (isQuestExist(questID) == true) {
			if (_questCurrentList.ContainsKey(questID) == true ||
				_questNextList.ContainsKey(questID) == true) {
				return true;
			} 
		}
		return false;
	}

	/// <summary>
	/// 指定キャラに対応するスキル所得クエストを返す
	/// </summary>
	/// <returns>クエスト一覧(idx順にソートされている.)</returns>
	/// <param name="charaID">Chara ID</param>
	public QuestDigest[] findAppendSkill( int charaID )
	{
		List<QuestDigest> tmpList = new List<QuestDigest>();
		foreach( KeyValuePair<int, QuestDigest> pair in _questDigestList ) {
			if( pair.Value.append_skill != null ) {
				if( pair.Value.append_skill.cid == charaID ) {
					tmpList.Add( pair.Value );
				}
			}
		}
		
		tmpList.Sort( CompareBySkillIndex );
		
		return tmpList.ToArray();
	}
	
	/// <summary>
	/// アペンドスキルの取得順でのソートの比較用関数
	/// </summary>
	/// <returns>比較結果(-1以下:aが早、0:同じ, 1以上:bが早.)</returns>
	/// <param name="a">QuestDigest a</param>
	/// <param name="b">QuestDigest b</param>
	private static int CompareBySkillIndex( QuestDigest a, QuestDigest b )
	{
		// Subtraction gives ascending idx order; both quests come from findAppendSkill, so
		// append_skill is non-null.
		return a.append_skill.idx - b.append_skill.idx;
	}

    /// <summary>
    /// Returns the Chara and Campaign quests that are pending but not yet current, i.e. the ones
    /// the next updateMap will add.
    /// </summary>
    public List<QuestDigest> getCharaQuestDiff() {
        List<QuestDigest> re = new List<QuestDigest>();
        foreach( KeyValuePair<int, QuestCurrent> kvp in this._questNextList ) {
            if (this._questCurrentList.ContainsKey(kvp.Key) == false) {
				// 見つかっていないことを判定する
                QuestDigest digest = this.findDigest(kvp.Key);
                if (digest != null) {
                    if (digest.type == QuestType.Chara || digest.type == QuestType.Campaign) {
                        re.Add(digest);
                    }
                }
            }
        }
        return re;
    }
	#endregion
	
	#region 同期　了
	// クエスト情報の作成
	public void createQuestDigest( List<object> questAllList )
	{
		// The index of each sub-list becomes the QuestType of all its quests, so the order of the
		// server list decides the type.
		for (int i = 0; i < questAllList.Count; i++) {
			List<object> questlist = questAllList[i] as List<object>;
			QuestDigest[] questAry = MiniJSON.Json.ToObjectArray<QuestDigest[]>(questlist);
			if (questAry != null) {
				foreach (QuestDigest q in questAry) {
					// スリープを挟んでウエイト数を減らす
					Thread.Sleep(0);

					if (q != null) {
						q.type = (QuestType)i;
						// A duplicate id is logged and the first digest is kept.
						if (this._questDigestList.ContainsKey(q.quest_id)){
							DebugUtils.LogWarning("任务ID重复！" + q.quest_id);
						} else {
							this._questDigestList.Add(q.quest_id, q);
						}
						
						// 宝箱or報酬のチェック
						int total = q.chapter_list.Length;
						if (q.route_treasure != null) {
							total += q.route_treasure.Length;
						}
						// A quest with no chapters and no route treasure has stepMax 0 and is only
						// logged.
						if (total == 0) {
							DebugUtils.LogError("该任务无法获得任何的能量套件或宝物!! QuestID:" + q.quest_id);
						}
					}
				}
			}
		}



		// 出会いのキャラの設定
		createMeetQuestList();

		DebugUtils.Log("[QuestDigest] Total " + this._questDigestList.Count + " Quests", eDebugLogLevel.Default);
	}

	/// <summary>
	/// Uses findDigest, so the catalogue must already be loaded; createQuestDigest does that just
	/// before calling it. For each character with disp_quest set, only the first quest of its first
	/// episode is indexed under that quest's area and place.
	/// </summary>
	private void createMeetQuestList()
	{
		foreach(charaParameter chara in DataManager.chara.charainfo)
		{
			// 出会いが無い場合は対応しない
			if (chara.disp_quest == false) {
				continue;
			}
			// 島情報の取得
			EpisodeInfo[] epis = DataManager.episode.getCharaEpisode(chara.cid);
			if (epis == null) {
				continue;
			}
			EpisodeInfo ep = epis[0];	// 1章目の開始の設定のみが設定されている

			// スリープを挟んでウエイト数を減らす
			Thread.Sleep(0);

			if (ep == null) {
				DebugUtils.LogError("未设定故事章节，因而无法设定邂逅的角色");
				continue;;
			}

			// 出会いの設定.最終章時点でのスタートのみ配置
			if (ep.quest != null && ep.quest.Length > 0) {
				int meet_quest_id = ep.quest[0];
				QuestDigest meetQuestInfo = findDigest(meet_quest_id);

				DebugUtils.Assert(meetQuestInfo != null, "任务摘要信息取得失败 id:" + meet_quest_id);
				if (meetQuestInfo == null) {
					continue;
				}
				KeyValuePair<int,int> areaPlace = new KeyValuePair<int, int>(meetQuestInfo.area_id, meetQuestInfo.place_id);
				List<int> questList = null;
				if (this._dicMeetQuestList.ContainsKey(areaPlace)) {
					questList = this._dicMeetQuestList[areaPlace];
				} else {
					questList = new List<int>();
					this._dicMeetQuestList.Add(areaPlace, questList);
				}
				questList.Add(meet_quest_id);
			}
		}
	}

	//エリア情報からmeetするクエストのリストを取得する.
	public List<int> getMeetQuestList(int areaID, int placeID) {
		KeyValuePair<int, int> areaPlaceKey = new KeyValuePair<int, int>(areaID, placeID);
		if (_dicMeetQuestList.ContainsKey(areaPlaceKey)) {
			return _dicMeetQuestList[areaPlaceKey];
		}
		return null;
	}

	#region 
	// 現在クエストデータ(QuestCurrent)のクリア
	public void clearCurrent(RES_TYPE type) {
		// Ids are gathered first and removed after the loop, since a Dictionary cannot change
		// while it is enumerated. MAIN_QUEST_LIST clears Main and Sub, CHARA_QUEST_LIST clears
		// Chara and Campaign, and any other type clears the remaining types; entries without a
		// digest are kept.
		List<int> deleteList = new List<int>();
		foreach (KeyValuePair<int, QuestCurrent> pair in this._questNextList) {
			if (isQuestExist(pair.Key)) {
				if (type == RES_TYPE.MAIN_QUEST_LIST) {
					if (pair.Value.type == QuestType.Main || pair.Value.type == QuestType.Sub) {
						deleteList.Add(pair.Key);
                    }
				} else if (type == RES_TYPE.CHARA_QUEST_LIST) {
					if (pair.Value.type == QuestType.Chara || pair.Value.type == QuestType.Campaign) {
						deleteList.Add(pair.Key);
                    }
				} else {
					if (pair.Value.type != QuestType.Main &&
					    pair.Value.type != QuestType.Sub &&
					    pair.Value.type != QuestType.Chara &&
					    pair.Value.type != QuestType.Campaign) {
						deleteList.Add(pair.Key);
                    }
				}
			} else {
				DebugUtils.LogWarning("[ClearCurrentQuset] 该任务[ID:" + pair.Key + "]找不到摘要信息");
			}
		}
		foreach (int id in deleteList) {
			_questNextList.Remove(id);
		}
	}

	//現在クエストデータ(QuestCurrent)の更新
	public	void updateCurrent( RES_TYPE type, List<object> quests )
	{
		// A new id is added to the pending list; a known id is updated by deserializing onto the
		// existing object instead of replacing it.
		foreach (object o in quests) {
			QuestCurrent qc = new QuestCurrent();
			MiniJSON.Json.ToObject(qc, o);
			if (qc == null) {
				DebugUtils.LogWarning("[UpdateCurrentQuest] QuestCurrent信息异常");
				continue;
			}
			if (this.isQuestExist(qc.id) == false) {
				DebugUtils.LogWarning("[UpdateCurrentQuest] 该任务[ID:" + qc.id + "]找不到摘要信息");
				continue;
			}
			if (this._questNextList.ContainsKey(qc.id) == false) {
				this._questNextList.Add(qc.id, qc);
				//使用詳細を事前調査.呼ばれていない場合は、キャンペーンを受け取ったときの処理が呼び出されていない可能性がある.
				//_questNextListに合わせて、_newChampaignQuestListを使うべき.
				if (type == RES_TYPE.CHARA_QUEST_LIST && qc.type == QuestType.Campaign) {
					int areaIndex = 0;
					int chapterNum = 0;
					DataManager.episode.getCampaginIndex(qc.id, out areaIndex, out chapterNum);
					// Only a campaign that getCampaginIndex places at chapter 1 counts as newly
					// received.
					if (chapterNum == 1) {
						_newChampaignQuestList.Add(qc.id);
					}
				}
			} else {
				MiniJSON.Json.ToObject(this._questNextList[qc.id], o);
			}
		}
	}

	//現在クエストデータ(QuestCurrent)の削除
	public	void removeCurrent( RES_TYPE type, List<object> quests )
	{
		QuestCurrent[] removeList = MiniJSON.Json.ToObjectArray<QuestCurrent[]>(quests);
		foreach (QuestCurrent qc in removeList) {
			if (this.isQuestExist(qc.id)) {
				if (this._questNextList.ContainsKey(qc.id)) {
					this._questNextList.Remove(qc.id);
				}
				// 最後に入ったクエストなら進捗を一つ進める
				if (_lastPlayedQuest != null && _lastPlayedQuest.quest_id == qc.id && _questCurrentList.ContainsKey(qc.id)) {
					if (_questCurrentList[qc.id].stepNow < 0) {
						_questCurrentList[qc.id].stepNow = 0;
					}
					_questCurrentList[qc.id].stepNow++;
				}
			} else {
				DebugUtils.LogWarning("该任务[ID:" + qc.id + "]找不到摘要信息");
			}
		}
	}
	#endregion
	#endregion
	
	#region page:13/14/15
	/// <summary>
	/// 取得している任務情報(マップ上の表示に利用する情報)
	/// </summary>
	/// <value>次期再生されるイベントの情報.ない場合はnull</value>
	public QuestDigest nextMainQuest {
		get { return this._nextMainQuest; }
	}
	
	/// <summary>
	/// 最後に利用したクエストの情報
	/// </summary>
	/// <value>最後に利用したクエストの情報.ない場合はnull</value>
	public QuestDigest lastPlayedQuest {
		get { return this._lastPlayedQuest; }
	}

	/// <summary>
	/// 指定のクエスト開始直前の処理
	/// 任務の情報を直前のクエスト状態へ復帰し、任務前進演出,領地開放演出用に演出制御を起動する
	/// </summary>
	/// <param name="questID">クエストのID</param>
	public void enterQuest(int questID) {
		
		// An earlier clear result is discarded as a new quest starts; questID -1 only forgets the
		// last played quest.
		_lastClearedQuestID = -1;
		
		if (questID == -1) {
			_lastPlayedQuest	= null;
			return;
		}

		// purpose: 最後に入ったクエスト
		_lastPlayedQuest = getDigestProgress(questID);
		
		// 取得失敗
		DebugUtils.Assert(_lastPlayedQuest != null, "找不到开始任务的摘要。 qid:" + questID);
		
		// 新規なら現在進捗状態を 0章目に URL:#1589
		// サーバーは-1で返すことが有り、何処で-1になり回避すべき箇所が判断できないため、
		// -1だった時の処理をここにして置く（この時点でサーバーで-1の問題は解決済み目標はstage#307)
		if (_lastPlayedQuest.chapter_step < 0) {
			_lastPlayedQuest.chapter_step = 0;
		}

		// ルートの開放が起こるクエストか判定
		isRouteOpenQuest = false;
		// A route quest opens its route when its from place is already enabled and its to place is
		// not; e.g. from enabled and to disabled sets isRouteOpenQuest true.
		if (_lastPlayedQuest.isRouteQuest) {
			daAreaInfo area = DataManager.map.getAreaInfo(_lastPlayedQuest.area_id);
			if (area != null) {
				isRouteOpenQuest = area.getPlace(_lastPlayedQuest.from).enable && !area.getPlace(_lastPlayedQuest.to).enable;
				if (isRouteOpenQuest) {
					DebugUtils.Log("本次的任务结束，地点" + _lastPlayedQuest.to + "开放", eDebugLogLevel.Default);
				}
			}
		}
	}
	
	/// <summary>
	/// (指定したバトルからクエストから抜けたときに開始時演出の起動を行うか)
	/// </summary>
	/// <returns> BATTLE_TYPE.QUEST_STORYクエスト開始前コルーチン
	/// isRouteOpenLocation() 開始演出が必要か？
	/// </returns>
	public bool	isRouteOpenQuest { get; private set;}
	
	/// <summary>
	/// エリアマップ,ユーザページに行った時にクエストの情報を最新の状態に更新する
	/// </summary>
	public bool isQuestUpdated { get; set;}
	
	/// <summary>
	/// クエスト終了の処理.
	/// </summary>
	/// <param name="res">Res.</param>
	public void exitQuest(BattleResult res) {
		if (res == BattleResult.WIN) {
			// chapter_step of _lastPlayedQuest is the progress when the quest was entered, so
			// stepCurrent + 1 == stepMax means this win finished the last step, e.g. stepCurrent 4
			// of stepMax 5.
			if (_lastPlayedQuest != null) {
				// 次のクエストの情報に更新
				if (_lastPlayedQuest.stepCurrent + 1 == _lastPlayedQuest.stepMax) {
					// クエストクリアのクエストIDを設定
					_lastClearedQuestID = _lastPlayedQuest.quest_id;

					// クエストのクリア状態を記録
					AddFinishedQuest((int)_lastPlayedQuest.type, _lastPlayedQuest.quest_id);
				}
			}
		}
	}
	#endregion


	#region（ここまで取得が完了）取得，更新処理#page:9
	#region [取得リクエスト]


	/// <summary>
	/// マップ上の進行状況を変更する
	/// PrevProgressが進行状況が更新されているかを調べるフラグになる
	/// </summary>
	public void updateMap() {
		// Runs only after isQuestUpdated was set, and clears the flag at the end, so repeated
		// calls do nothing until new data arrives.
		if (this.isQuestUpdated == false) {
			return;
		}
		
		// 更新の前に、QuestをAreaInfoへ紐付けする。
		DataManager.map.clearQuestCurrent();
		// Map links are wiped first, so quests that left the pending list no longer show on places
		// or routes.
		_nextMainQuest = null;

		// 次期クエスト情報へ入れ替え
		foreach( KeyValuePair<int, QuestCurrent> pair in this._questNextList ) {
            if (_questCurrentList.ContainsKey(pair.Key) == false) {
				DebugUtils.Log("出现：Quest:" + pair.Key, eDebugLogLevel.Verbose);
			} else {
				QuestCurrent currentInfo = _questCurrentList[pair.Key];
				QuestCurrent nextInfo = pair.Value;
				DebugUtils.Log("进度：Quest:" + currentInfo.id +" Step: " + currentInfo.stepNow + " -> " + nextInfo.stepNow, eDebugLogLevel.Verbose);
			}
			QuestDigest digest = findDigest(pair.Key);
			if (digest != null) {
                // When several Main quests are pending, the one enumerated last is kept. Its
                // progress comes from _questCurrentList as it stands before the copy at the end of
                // this method.
                if (digest.type == QuestType.Main)
                {
                    // トップレベルのメインクエストを探す
                    _nextMainQuest = this.getDigestProgress(pair.Key);
                }

				daAreaInfo ai = DataManager.map.getAreaInfo(digest.area_id);
				// Place quests are added to the place with the digest's place_id. Route quests go
				// to the route matching from and to in that exact direction, unlike
				// daAreaInfo.getRoute. A missing place or route is skipped.
				switch (digest.kind) {
				case QuestKind.Place: {	// 場所
					daPlaceInfo place = ai.places.Find(it => it.placeId == digest.place_id);
                    if (place != null) {
						place.addQuest(digest.quest_id);
                    }
				} break;
				case QuestKind.Route: {	// ルート
					daRouteInfo route = ai.routes.Find(it => it.from == digest.from && it.to == digest.to);
					if (route != null) {
						route.setQuest(digest.quest_id);
                    }
				} break;
				default: {
					DebugUtils.Assert(false, "任务种类异常");
				} break;
				}
			} else {
				DebugUtils.LogWarning("该任务[ID:" + pair.Key + "]找不到摘要信息");
			}
		}

		// 次期クエストに入れ替え
		this._questCurrentList = new Dictionary<int, QuestCurrent>(this._questNextList);
		// The current list set above is a separate copy, so later pending changes do not reach it
		// until the next updateMap; clearing the flag ends this update.
		this.isQuestUpdated = false;
		return;
	}
	#endregion
	
	#region [取得データ]
	/// <summary>
	/// 指定のくえすとIDのくえす概要情報
	/// </summary>
	/// <param name="questId">くえすとID</param>
	public bool isQuestExist(int questId)
	{
		return _questDigestList.ContainsKey(questId);
	}
	
	/// <summary>
	/// 指定のくえすとIDのくえす概要情報
	/// </summary>
	/// <param name="questId">くえすとID</param>
	public QuestDigest findDigest(int questId)
	{
		QuestDigest questDigest	= null;

		if (_questDigestList.ContainsKey(questId)) {
			questDigest	= _questDigestList[questId];
		}
		return questDigest;
	}

	public QuestDigest getDigestProgress(int questId)
	{
        QuestDigest questDigest = null;

        if (_questDigestList.ContainsKey(questId))
        {
            // 新規進捗情報を反映させた情報
            questDigest = _questDigestList[questId].DeepCopy();

            // 進捗情報
            QuestCurrent currentInfo = findCurrent(questId);
            if (currentInfo != null)
            {
				// Progress adds the gained treasures to the step count, e.g. stepNow 2 with
				// treasure 1 gives chapter_step 3.
				questDigest.chapter_step = currentInfo.stepNow + currentInfo.treasure;
				if (currentInfo.start > 0 || currentInfo.end > 0) {
					// A new flag is built so the catalogue digest, whose flag DeepCopy shares,
					// keeps its own times; the chara and quest conditions are carried over.
					QuestDigestFlag flag = new QuestDigestFlag();
					if (questDigest.flag != null) {
						flag.chara = questDigest.flag.chara;
						flag.quest = questDigest.flag.quest;
					}
					flag.time = new QDFlagTime();
					questDigest.flag = flag;
					questDigest.flag.time.start = currentInfo.start;
					questDigest.flag.time.end= currentInfo.end;
				}

				if (questDigest.eneset_treasure != null)
				{
					for (int i = 0; i < questDigest.eneset_treasure.Length; i++) {
						// All completion rewards start closed and each index in treasure_idx
						// reopens one; e.g. three rewards with treasure_idx {0,2} leave only index
						// 1 closed. Indexes past the end are logged and skipped.
						questDigest.eneset_treasure[i].isClosed = true;
					}

					if (currentInfo.treasure_idx != null)
					{
						if (questDigest.eneset_treasure.Length < currentInfo.treasure_idx.Length) {
							DebugUtils.LogError("重复，报酬信息不一致: QuestID:" + currentInfo.id 
							                    + "EnesetTreasure:" + questDigest.eneset_treasure.Length
							                    + " :" + currentInfo.treasure_idx.Length);
						}
						int	count = currentInfo.treasure_idx.Length;
						for (int i = 0; i < count; i++) {
							int idx = currentInfo.treasure_idx[i];
							if (idx < questDigest.eneset_treasure.Length) {
								//現在獲得している宝物はコンプリートしているので、
								//完了をフラグを外す
								questDigest.eneset_treasure[idx].isClosed = false;
							} else {
								DebugUtils.LogError("重复，报酬信息超出范围 Idx:" + idx + "/Max:" + questDigest.eneset_treasure.Length);
							}
						}
					}
				}
            }
        }
		return questDigest;
	}
	
	public QuestCurrent findCurrent(int questId)
	{
		if (_questCurrentList.ContainsKey(questId)) {
			return _questCurrentList[questId];
		}
		return null;
	}

	/// <summary>
	/// 指定のくえすと種類に存在しているクエストを返す
	/// </summary>
	/// <returns>指定を満たすくえす情報リスト</returns>
	/// <param name="type">くえす種類情報</param>
	public QuestCurrent[] getAllQuest( QuestType type )
	{
		List<QuestCurrent> dataList = new List<QuestCurrent>();
		foreach (KeyValuePair<int, QuestCurrent> pair in _questCurrentList) {
			if (pair.Value.type == type) {
				int currentTime = DataManager.getServerTime();
				// Untimed entries have start and end both 0; timed ones need start <= now < end.
				if ((pair.Value.start == 0 && pair.Value.end == 0) ||
                    (pair.Value.start <= currentTime && currentTime < pair.Value.end))
                {
					dataList.Add(pair.Value);
				}
			}
		}
		return dataList.ToArray();
	}
	#endregion
	

	#region クリアしたクエスト处理
	public void CheckQuestFinished(System.Object data) {
		List<object> questFinishedList = data as List<object>;
		// The finished map is rebuilt from scratch; an entry without quest_id is stored with type
		// -1 and id -1.
		_questFinished.Clear();
		foreach (object item in questFinishedList) {
			Dictionary<string, object> info = item as Dictionary<string, object>;
			int qid = -1;
			int qtype = -1;
			if (info.ContainsKey("quest_id")) {
				qid = int.Parse(info["quest_id"].ToString());
				qtype = int.Parse(info["type"].ToString());
			}
			AddFinishedQuest(qtype, qid);
		}
	}

	private void AddFinishedQuest(int type, int qid) {
		// Finished ids are grouped by quest type; duplicates are not filtered.
		if (! _questFinished.ContainsKey(type)) {
			List<int> qids = new List<int>();
			qids.Add(qid);
			_questFinished.Add(type, qids);
		} else {
			_questFinished[type].Add(qid);
		}
	}

	public bool isCleared(int qid) {
		// Searches every type group, so a hit in any one of them counts.
		foreach(KeyValuePair<int, List<int>> pair in _questFinished) {
			if (pair.Value.Contains(qid)) {
				return true;
			}
		}
		return false;
	}
	#endregion
}
#endregion
