//
//	daRouteInfo 
//	daPlaceInfo
//

using System;
using System.Collections.Generic;
using UnityEngine;

// データ：ルート情報
public class daRouteInfo
{
	/// <summary>
	/// A route joins the places from and to inside area areaId; both places are looked up through
	/// the area map each time they are needed.
	/// </summary>
	public int areaId;
	public int from;
	public int to;
	public int battleBg;
	public QuestType questType;

	/// <summary>
	/// A value of -1 means no quest is set (see clearQuestCurrent); events, steps and stepNow all
	/// report 0 then.
	/// </summary>
	private int _currentQuest;
	private int _steps;
	private int _stepNow;
	private RouteStepType[] _stepType;

	public daRouteInfo()
	{
	}

	public void clearQuestCurrent()
	{
		_currentQuest = -1;
		questType = QuestType.None;
	}

	// pos, dist, rot = getPathInfo();
	public void getPathInfo( out Vector3 _from, out Vector3 _to, out float _dist, out float _rot )
	{
		daAreaInfo amap = DataManager.map.getAreaInfo(areaId);
		daPlaceInfo place_1 = amap.getPlace(from);
		daPlaceInfo place_2 = amap.getPlace(to);
		_dist = 0;
		_rot = 0;
		_from = Vector3.zero;
		_to = Vector3.zero;

		// If either place is missing, all outputs stay zero.
		if( place_1 != null && place_2 != null ) {
			_from = place_1.getPos();
			_to = place_2.getPos();
			_dist = (_to - _from).magnitude;
			float x = _to.x - _from.x;
			float y = _to.y - _from.y;
			_rot = Mathf.Atan(y / x) * Mathf.Rad2Deg;
			// Atan covers only -90 to 90 degrees, so 180 is added when the target lies to the
			// left. From (0,0) to (-1,1), Atan gives -45 and the result is 135.
			if( _to.x < _from.x ) _rot += 180;
		}
	}

	public int events
	{
		get {
			return _currentQuest >= 0 ? 1 : 0;
		}
	}

	public int notifications
	{
		get {
			// Only campaign and chara quests count as notifications.
			return (_currentQuest >= 0 && 
				(questType == QuestType.Campaign || questType == QuestType.Chara)) ? 1 : 0;
		}
	}

	public bool enable
	{
		get {
			daAreaInfo amap = DataManager.map.getAreaInfo(areaId);
			daPlaceInfo place_1 = amap.getPlace(from);
			daPlaceInfo place_2 = amap.getPlace(to);
			if( place_1 == null || place_2 == null ) {
				return false;
			}

			// A route is usable only when both end places exist and are enabled.
			if( place_1.enable && place_2.enable ) {
				return true;
			}
			return false;
		}
	}

	public int steps
	{
		get { return _currentQuest >= 0 ? _steps : 0; }
	}

	public int stepNow
	{
		// The current step is read from the quest's own progress, not from _stepNow.
		get { return _currentQuest >= 0 ? getQuest().stepCurrent : 0; }
	}

	public RouteStepType getStepType(int idx)
	{
		if( _stepType == null ) return RouteStepType.None;
		DebugUtils.Assert(0 <= idx && idx < _stepType.Length, "Index out of range");
		return _stepType[idx];
	}

	// MapControllerからだけ呼ばれる, init()で呼ぶ
	public void applyQuestInfo(int nextQuestID)
	{
		_currentQuest = nextQuestID;
		QuestDigest qd = DataManager.quest.getDigestProgress(_currentQuest);

		// Layout: one step per chapter entry, with a treasure step inserted right after chapter c
		// when the next treasure's pre equals c. For example, chapter_list {0,1,0} with one
		// treasure at pre 1 gives Battle, Chapter, Treasure, Battle.
		_steps = 0;
		if( qd != null ) {
			// ***** [1st /2nd step] *****
			_steps += qd.chapter_list.Length; // chapter0+chapterN(0/1)
			if( qd.route_treasure != null ) {
				_steps += qd.route_treasure.Length; // treasure boxの分
			}
			DebugUtils.Assert( _steps > 0, "这条路线上没有任何任务/宝物哦 ID:" + qd.quest_id );

			int c = 0, tre = 0;
			_stepType = new RouteStepType[ _steps ];
			for( int i = 0; i < _steps; ++i ) {
				// A chapter value of 0 is a battle; any other value is a story chapter.
				_stepType[i] = qd.chapter_list[c] == 0 ? RouteStepType.Battle : RouteStepType.Chapter;
				if( qd.route_treasure != null && qd.route_treasure.Length > tre && 
					c == qd.route_treasure[tre].pre )
				{
					// Advancing i here uses up one extra slot, so the loop still ends after _steps
					// entries.
					_stepType[++i] = RouteStepType.Treasure;
					tre++;
				}
				c++;
			}
		}
	}

	public QuestDigest getQuest()
	{
		return DataManager.quest.getDigestProgress(_currentQuest);
	}

	public void setQuest(int questID)
	{
		QuestDigest q = DataManager.quest.findDigest(questID);
		// Unknown quest ids are ignored.
		if( q != null ) {
			if( _currentQuest >= 0 ) {
				DebugUtils.LogWarning("相同路线上已设定多项任务 (" + _currentQuest + ", " + questID + ")");
				QuestDigest c = DataManager.quest.findDigest(_currentQuest);

				// Campaignが二つある場合は小さい方に入れる
				if( c.type == q.type ) {
					questID = c.quest_id < q.quest_id ? c.quest_id : q.quest_id;
					DebugUtils.LogWarning("QuestID的年纪" + questID + "已设定");
					if( _currentQuest == questID ) return;
				} else if( q.type == QuestType.Main ) {
					questID = c.type == QuestType.Main ? c.quest_id : q.quest_id;
					DebugUtils.LogWarning("Main任务的" + questID + "已设定");
					if( _currentQuest == questID ) return;
				}
			}
			applyQuestInfo(questID);
		}
	}

	// just debug use
	public void debugInfo()
	{
		DebugUtils.Log("Route:" + from + "->" + to + (enable ? "[Enable]" : string.Empty) + " Events:" + events, eDebugLogLevel.Default);
	}
}

// データ：背景描画情報の構造体
public class daPlaceBGInfo
{
	public int id;
	public int x;
	public int y;
	public int ofs_x;
	public int ofs_y;
}

// データ：個別スポット情報
public class daPlaceInfo
{
	public int areaId;
	public int placeId;
	public string name;
	public bool enable;
	public int icon;
	public float x;
	public float y;
	public int gacha;
	public int bg;			// bgId
	public int battleBg;	// placeに依存
	
	/// <summary>
	/// Quest ids the map controller places on this spot; they are emptied by clearQuestCurrent and
	/// refilled by addQuest.
	/// </summary>
	List<int> _current;		// QuestID list

	public daPlaceInfo()
	{
		_current = new List<int>();
	}

	public int events
	{
		get {
			return _current == null ? 0 : _current.Count;
		}
	}

	public int notifications
	{
		get {
			if( _current == null ) return 0;
			int no = 0;

			foreach( int qid in _current ) {
				QuestDigest q = DataManager.quest.findDigest(qid);
				// Only Campaign and Chara quests count, the same rule as
				// daRouteInfo.notifications.
				if( q.type == QuestType.Campaign || q.type == QuestType.Chara ) {
					no++;
				}
			}
			return no;
		}
	}

	public daPlaceBGInfo getBGInfo()
	{
		return DataManager.map.getBgInfo(bg);
	}

	public Vector3 getPos()
	{
		// z is fixed at 1.
		return new Vector3(x, y, 1);
	}

	// just use MapController
	public QuestDigest[] getQuests()
	{
		List<int> lq = new List<int>();
		foreach( int qid in _current ) {
			QuestDigest q = DataManager.quest.getDigestProgress(qid);
			// Assigned quests are kept only while they are time-executable.
			if( q.isTimeExecutable ) lq.Add(qid);
		}

		// meetup
		List<int> mtq = DataManager.quest.getMeetQuestList(areaId, placeId);
		if( mtq != null ) {
			foreach( int qid in mtq ) {
				if( !lq.Contains(qid) ) {
					EpisodeDesc ep = DataManager.episode.getEpisodeDesc(qid);
					// A meetup quest is added once, and only when the player does not own the card
					// whose id matches the quest's episode id.
					if( !DataManager.user.player.IsOwnedCard(ep.id) ) {
						lq.Add(qid);
					}
				}
			}
		}

		int count = lq.Count;
		if( count > 0 ) {
			QuestDigest[] q = new QuestDigest[count];
			for( int i = 0; i < count; ++i ) {
				q[i] = DataManager.quest.getDigestProgress(lq[i]);
			}
			return q;
		}
		// Returns null rather than an empty array when there is nothing to show.
		return null;
	}

	public void clearQuestCurrent()
	{
		_current.Clear();
	}

	// just call form MapControllerp
	public void addQuest(int questID)
	{
		_current.Add(questID);
	}

	// just debug use
	public void debugInfo()
	{
		DebugUtils.Log(
			"ID:" + areaId + "-" + placeId + " " +
			"Name:" + name + (enable ? "[Enable]" : string.Empty) + " "+
			"Icon:" + icon + " / " +
			"BG:" + bg + " / " +
			"Gacha:" + gacha + " " +
			"Events:" + events, eDebugLogLevel.Default);

		foreach( int qid in _current ) {
			QuestDigest q = DataManager.quest.getDigestProgress(qid);
			DebugUtils.Log(" Quest: " + q.quest_id + " Step:" + q.stepCurrent + " / " + q.stepMax, eDebugLogLevel.Default);
		}
	}
}
