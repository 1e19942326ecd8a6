/*
 * Indexes episode master data by type. createEpisodeList parses the server's episodeinfo list into
 * one id-sorted list of EpisodeList per type slot. mergeQuestInfo then fills each episode's title
 * array from quest data, so it has to run after createEpisodeList. Lookups search these slots:
 * slot 0 by character id, slot 1 for campaigns, the first list of slot 2 for the main story, and
 * getEpisodeDesc and isLastEpisode across all slots. After clear, lookups need a new
 * createEpisodeList.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MiniJSON;
using UnityEngine;

public class EpisodeDesc
{
	public string name;	// EpisodeList[i].name
	public int index;	// i in EpisodeList[i].episode[i]
	public int step;	// index in EpisodeList[i].episode[i].quest[index]
	public int id;		// id in EpisodeList[id]
}

public class EpisodeInfo
{
	public string name;
	public int[] quest;
	public string[] title;
}

public class EpisodeList
{
	public int id;
	public EpisodeInfo[] episode;
	public bool hide;
}

public class daEpisode
{
	private List<EpisodeList>[] _episodeMaster;	// [episode_list.type][List<object>]

	public daEpisode()
	{
	}

	public void clear()
	{
		if( _episodeMaster != null ) _episodeMaster.Initialize();
		_episodeMaster = null;
	}

	public EpisodeInfo[] getCharaEpisode(int charaid)
	{
		foreach(EpisodeList el in _episodeMaster[0]) {
			if(el.id == charaid) {
				// An empty episode array is reported as null, the same as an unknown character.
				return el.episode.Length > 0 ? el.episode : null;
			}
		}
		return null;
	}

	public EpisodeList[] getCampaginEpisode()
	{
		return _episodeMaster[1].ToArray();
	}

	public void getCampaginIndex(int qid, out int episodeIdx, out int questIdx)
	{
		episodeIdx = 0;
		questIdx = 0;
		EpisodeDesc desc = getEpisodeDesc(qid);
		if( desc != null ) {
			episodeIdx = desc.id;
			// desc.step is a 0-based quest position and the output is 1-based, so the third quest
			// gives 3; both outputs stay 0 when the quest is not found.
			questIdx = desc.step + 1; // idx to step
		}
	}

	public EpisodeInfo[] getMainEpisode()
	{
		return _episodeMaster[2][0].episode;
	}

	public EpisodeInfo getMainEpisodeInfo(int episodeID)
	{
		EpisodeList list = _episodeMaster[2][0];
		// Ids outside the main list return null instead of throwing.
		if( episodeID < 0 || episodeID >= list.episode.Length ) {
			return null;
		}

		return list.episode[episodeID];
	}

	public bool isLastEpisode(int questid)
	{
		foreach( var l in _episodeMaster ) {
			for( int i = 0; i < l.Count; ++i ) {
				for( int j = 0; j < l[i].episode.Length; ++j ) {
					int count = l[i].episode[j].quest.Length;
					// Only the final quest of each episode is compared, and empty quest arrays are
					// skipped.
					if( count > 0 && l[i].episode[j].quest[count - 1] == questid ) {
						return true;
					}
				}
			}
		}

		return false;
	}

	public EpisodeDesc getEpisodeDesc(int questid)
	{
		EpisodeDesc desc = null;
		foreach( var l in _episodeMaster ) {
			foreach( EpisodeList al in l ) {
				for( int i = 0; i < al.episode.Length; ++i ) {
					for( int j = 0; j < al.episode[i].quest.Length; ++j ) {
						if( al.episode[i].quest[j] == questid ) {
							desc = new EpisodeDesc();
							desc.id = al.id;
							desc.name = al.episode[i].name;
							desc.index = i;
							desc.step = j;
							// The break leaves only the quest loop, so the scan goes on; if the id
							// occurs more than once, the last match found is returned.
							break;
						}
					}
				}
			}
		}

		DebugUtils.Assert(desc != null, "获取详细任务信息时出现错误 QuestID:" + questid);
		return desc;
	}

	public void createEpisodeList(object data)
	{
		var dict = data as Dictionary<string, object>;
		List<object> ll = dict["episodeinfo"] as List<object>;

		// get max len of episode type
		int min = 0;
		foreach( object o in ll ) {
			var ep = o as Dictionary<string, object>;
			int type = (int) ep["type"];
			if( min <= type ) {
				// Ends as the largest type plus one. Types 0, 2 and 9 give 10 slots; types 0 to 3
				// give 4, which is then raised to 7 below.
				min = type + 1;
			}
		}

		// At least 7 slots, or one more than the largest type value when that is bigger.
		if( min < 7 ) {
			min = 7;
		}
		_episodeMaster = new List<EpisodeList>[min];
		for( int i = 0; i < _episodeMaster.Length; ++i ) {
			_episodeMaster[i] = new List<EpisodeList>();
		}

		foreach( object o in ll ) {
			var ep = o as Dictionary<string, object>;

			// create new EpisodeList
			EpisodeList el = new EpisodeList();

			DebugUtils.Assert( ep.ContainsKey("id"), "未指定EpisodeType" );

			int type = (int) ep["type"];

			// create
			Json.ToObject(el, ep);
			// Each entry goes into the slot named by its type field.
			if( _episodeMaster[type] != null ) 
			_episodeMaster[type].Add(el);
		}

		// sort
		for( int i = 0; i < _episodeMaster.Length; ++i ) {
			// Lists inside each slot are ordered by id in ascending order.
			_episodeMaster[i].Sort(delegate(EpisodeList a, EpisodeList b) {
				return a.id - b.id;
			});
		}
	}

	public void mergeQuestInfo(List<object> questAllList)
	{
		for( int p = 0; p < _episodeMaster.Length; ++p ) {
			// questAllList is indexed by the same type slots, so it needs an entry for every slot.
			List<object> questlist = questAllList[p] as List<object>;
			List<EpisodeList> episodeList = _episodeMaster[p];
			foreach( EpisodeList el in episodeList ) {
				foreach( EpisodeInfo eo in el.episode ) {
					eo.title = new string[eo.quest.Length];
					// Sleep(0) yields the rest of the current time slice to other threads during
					// this nested scan.
					Thread.Sleep(0);
					for( int c = 0; c < eo.quest.Length; ++c ) {
						for( int j = 0; j < questlist.Count; ++j ) {
							var qq = questlist[j] as Dictionary<string, object>;
							if( !qq.ContainsKey("quest_id") ) continue;
							int qid = (int) qq["quest_id"];
							if( eo.quest[c] == qid ) {
								if( qq.ContainsKey("name") ) {
									eo.title[c] = (string) qq["name"];
								} else {
									// A matching quest without a name gets "No Name"; quest ids
									// that match nothing keep a null title.
									eo.title[c] = "No Name";
								}
							}
						}
					}
				}
			}
		}
	}
}
