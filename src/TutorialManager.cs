/*
 * Tracks tutorial progress as a TutorialStep cast from DataManager.user.player.tutorial and uses
 * it to choose the scene, drama chapter and map position. StartTutorial resets the static state
 * for a step and can switch scene. NextTutorialSequence asks the server either to enter a quest or
 * to proceed the tutorial, then in the callback re-reads the step from player data and switches
 * scene. _tutorialStep, _tutorialDramaChapter and _tutorialQuestID are static state shared with
 * the query methods. A failed quest entry throws an exception with the message ReturnToTitle from
 * the callback.
 */
using UnityEngine;
using System;

//-------------------------------------------------------------
//      チュートリアル管理クラス
//-------------------------------------------------------------
static public class TutorialManager
{
	static private Action<DP_RESULT>	nameAction;
	static private Action<DP_RESULT>	checkRewardAction;

	//-------------------------------------------------------------
	//      チュートリアル ステップ
	//-------------------------------------------------------------
	public enum TutorialStep
	{
		/// <summary>
		/// Members after None count up from 0, so IntroDrama is 0 and DirectToPresent is 20. Steps
		/// are cast to and from player.tutorial, advanced by adding 1 and used as indexes into
		/// _tutorialSeqName, so this order must stay aligned with both.
		/// </summary>
		None = -1,
		IntroDrama	,
		UserNameEntry,
		IntroEnd,

		TutorialQuest_1,
		TutorialQuest_2,

		SelectRouteQuest,
		RouteBattle_1,

		TownEvent_IntroToMainQuest,
		MainQuest_1_1,
		TownEvent_ChapterInfo,
		MainQuest_1_2,
		TownEvent_DirectToBar,
		FortuneTellerComment,
		MainQuest_2_1,
		TownEvnet_PartyInfo,
		MainQuest_2_2,
		TownEvent_HelperActive,
		RouteBattle_2,
		RouteBattle_3,

		IntroduceCompose,
		DirectToPresent,
		/// <summary>
		/// Max has no scene name: _tutorialSeqName holds 21 entries, one for each step from 0 to
		/// 20, and GetTutorialSeqName returns Map for Max and above.
		/// </summary>
		Max,
	}

	//-------------------------------------------------------------
	//      チュートリアル 次のsequenceに変更
	//-------------------------------------------------------------
	static private readonly string[]	_tutorialSeqName = new string[]{
		"Intro"		,	//	"IntroDrama",
		"Intro"		,	//	"UserNameEntry",
		"Intro"		,	//	"IntroEnd",

		"Event"		,	//	"TutorialQuest_1",
		"Event"		,	//	"TutorialQuest_2",

		"Map"		,	//	"SelectRouteQuest",
		"Map"		,	//	"RouteBattle_1",

		"Map"		,	//	"TownEvent_IntroToMainQuest",
		"Map"		,	//	"MainQuest_1_1",
		"Map"		,	//	"TownEvent_ChapterInfo",
		"Map"		,	//	"MainQuest_1_2",
		"Map"		,	//	"TownEvent_DirectToBar",
		"Lottery"	,	//	"FortuneTellerComment",
		"Map"		,	//	"MainQuest_2_1",
		"Map"		,	//	"TownEvnet_PartyInfo",
		"Map"		,	//	"MainQuest_2_2",
		"Map"		,	//	"TownEvent_HelperActive",
		"Map"		,	//	"RouteBattle_2",
		"Map"		,	//	"RouteBattle_3",
		"Map"		,	//	"IntroduceCompose",
		"Map"		,	//	"DirectToPresent",
	};

	//-------------------------------------------------------------
	//      チュートリアル変数
	//-------------------------------------------------------------
	static private int	_tutorialDramaChapter = 1;
	/// <summary>
	/// Quest requested by questEntry for the two intro quest steps. StartTutorial sets it to 210001
	/// for steps before SelectRouteQuest and to -1 otherwise.
	/// </summary>
	public static int	_tutorialQuestID = 210001;
	/// <summary>
	/// Max means no step has been loaded until StartTutorial or UpdateTutorialStep sets one;
	/// IsTutorialBattle treats it as outside the tutorial.
	/// </summary>
	static private TutorialStep _tutorialStep = TutorialStep.Max;
	public static bool _showTutorialEndMsg = false;

	//-------------------------------------------------------------
	//      チュートリアルを開始
	//-------------------------------------------------------------
	static public string StartTutorial( bool changeSequence)
	{
		return StartTutorial( (TutorialStep)DataManager.user.player.tutorial, changeSequence);
	}

	static public string StartTutorial( TutorialStep step, bool changeSequence)
	{
		DebugUtils.Log( "StartTutorial: step = " + step.ToString(), eDebugLogLevel.Verbose);
		_showTutorialEndMsg = false;

		//	フロートクスは1回目の接続で作成してはならないので「-1」をいれる
		SeqCompose._baseCharaIdx = -1;

		_tutorialStep = step;
		_tutorialDramaChapter = GetDramaChapter( step);
		// GetDramaChapter returns -1 for steps without a chapter, such as IntroDrama or
		// TutorialQuest_1, so the chapter falls back to 1.
		if (_tutorialDramaChapter <= 0) { _tutorialDramaChapter = 1; }

		string retSeqName = "Map";

		switch (step)
		{
		case TutorialStep.IntroDrama:
		case TutorialStep.UserNameEntry:
		case TutorialStep.IntroEnd:
			//	３区の１話目へ：ここからきた場合は区画の１つ目に戻る
			_tutorialQuestID = 210001;
			SeqMap._currentMapType = SeqMap.MapType.Area;
			SeqMap._currentAreaID = 1;
			SeqMap._currentTownID = -1;
			// Sets PlayerPrefs FirstTimeGachaFlg_0 to _7 to 0, except _1, which is set to 1.
			for (int i = 0; i < 8; ++i)
			{
				if (i == 1) {
					PlayerPrefs.SetInt( "FirstTimeGachaFlg_1", 1);
					continue;
				}
				PlayerPrefs.SetInt( "FirstTimeGachaFlg_" + i, 0);
			}
			break;

		case TutorialStep.TutorialQuest_1:
		case TutorialStep.TutorialQuest_2:
			//	３区の１話目へ：各話へアクセス、ここからは区画に戻らず続ける
			_tutorialQuestID = 210001;
			SeqMap._currentMapType = SeqMap.MapType.Area;
			SeqMap._currentAreaID = 1;
			SeqMap._currentTownID = -1;
			break;

		case TutorialStep.SelectRouteQuest:
		case TutorialStep.RouteBattle_1:
		case TutorialStep.TownEvent_IntroToMainQuest:
		case TutorialStep.RouteBattle_2:
		case TutorialStep.RouteBattle_3:
		case TutorialStep.IntroduceCompose:
		case TutorialStep.DirectToPresent:
			//	３区の２話目へ：各話へアクセス、ここからは区画に戻らず続ける
			_tutorialQuestID = -1;
			SeqMap._currentMapType = SeqMap.MapType.Area;
			SeqMap._currentAreaID = 1;
			SeqMap._currentTownID = -1;
			// SelectRouteQuest advances at once. NextTutorialSequence(false) asks the server to
			// proceed, or handles RouteBattle_1 locally when the Event scene is loaded. Its
			// sequence name is returned without the scene change below.
			if (step == TutorialStep.SelectRouteQuest) { return NextTutorialSequence( false); }
			break;

		case TutorialStep.FortuneTellerComment:
			_tutorialQuestID = -1;
			SeqMap._currentMapType = SeqMap.MapType.Town;
			SeqMap._currentAreaID = 1;
			SeqMap._currentTownID = 1;
			break;

		default:
			//	其の他：街中へ
			_tutorialQuestID = -1;
			SeqMap._currentMapType = SeqMap.MapType.Town;
			SeqMap._currentAreaID = 1;
			SeqMap._currentTownID = 1;
			break;
		}

		//	シーケンスチェンジ
		if (changeSequence) {
			// The two quest steps enter quest _tutorialQuestID and choose the scene in the
			// callback, so retSeqName stays Map for them.
			if (_tutorialStep == TutorialStep.TutorialQuest_1 ||
				_tutorialStep == TutorialStep.TutorialQuest_2)
			{
				DataManager.battle.selectedHelper = null;
				SequenceManager.ShowProgressIcon( true);
				DataManager.accessor.questEntry( (DP_RESULT result) => {
					DebugUtils.Log("On BattleInfo / Res:"+result, eDebugLogLevel.Verbose);
					SequenceManager.ShowProgressIcon( false);
					if( result != DP_RESULT.OK ) {
						// Thrown inside the callback; AppInit's log handler reacts to the logged
						// text "Exception: ReturnToTitle" by showing an error window.
						throw new Exception( "ReturnToTitle");
					}
					PanelTown._setQuestEffect = true;
					PanelAreaMap._setRouteOpenEffect = true;
					// The server reply decides the step, so it is re-read from player data rather
					// than advanced locally.
					_tutorialStep = (TutorialStep)DataManager.user.player.tutorial;
					// A quest with a drama plays the Event scene first with FadeWait; otherwise
					// Battle loads directly.
					if (DataManager.battle.hasDrama) {
						SeqEvent.SetDramaInfo(
								DataManager.battle.drama.dramaID,
								DataManager.battle.drama.chapter,
								false,
								DataManager.battle.drama,
								null);
						SequenceManager.ChangeSequence( "Event", TransitionType.FadeWait);
					} else {
						SequenceManager.ChangeSequence( "Battle");
					}
				}, 
				QuestType.Main, _tutorialQuestID);
			} else {
				retSeqName = GetTutorialSeqName( _tutorialStep);
				SequenceManager.ChangeSequence( retSeqName);
			}
		}

		return retSeqName;
	}

	//-------------------------------------------------------------
	//      チュートリアル中か判定
	//-------------------------------------------------------------
	static public bool IsTutorial()
	{
		if (DataManager.user == null || DataManager.user.player == null)
		{
			return false;
		}

		int tutorial = DataManager.user.player.tutorial;
		// Steps 0 to 20 count as tutorial, that is IntroDrama through DirectToPresent; Max (21)
		// and None (-1) do not. DirectToPresent must stay the last step before Max.
		if (tutorial < 0 ||
			tutorial > (int)TutorialStep.DirectToPresent)
		{
			return false;
		}

		return true;
	}

	//-------------------------------------------------------------
	//      チュートリアルバトルか判定
	//-------------------------------------------------------------
	static public bool IsTutorialBattle()
	{
		// Outside a tutorial step this is false. For RouteBattle_1, MainQuest_1_1, MainQuest_1_2
		// and RouteBattle_3 it is also false while Battle is loaded. Every other step returns true
		// in any scene, e.g. RouteBattle_2 in Battle gives true.
		if (_tutorialStep == TutorialStep.None || _tutorialStep == TutorialStep.Max) {
			return false;
		}

		if (_tutorialStep == TutorialStep.RouteBattle_1 ||
			_tutorialStep == TutorialStep.MainQuest_1_1 ||
			_tutorialStep == TutorialStep.MainQuest_1_2 ||
			_tutorialStep == TutorialStep.RouteBattle_3)
		{
			string	currentSeqName = Application.loadedLevelName;
			if (currentSeqName == "Battle") { return false; }
		}
		return true;
	}

	//-------------------------------------------------------------
	//      チュートリアル 次のsequenceに変更
	//-------------------------------------------------------------
	static public string NextTutorialSequence( bool changeSequence)
	{
		int iNext = (int)_tutorialStep;
		// The next step and its scene name are computed from the current step before any server
		// call. For example, TownEvent_DirectToBar (11) gives FortuneTellerComment (12) and
		// Lottery; from Max the value 22 maps to Map.
		TutorialStep	nextStep = (TutorialStep)(iNext + 1);
		string	nextSeq = GetTutorialSeqName( nextStep);
		DebugUtils.Log( "NextTutorialSequence( + " + changeSequence.ToString() + " ): nextStep = " + nextStep.ToString(), eDebugLogLevel.Verbose);

		// Entering either intro quest: the callback picks the scene, so the nextSeq returned below
		// is only the table name for nextStep.
		if (nextStep == TutorialStep.TutorialQuest_1 ||
			nextStep == TutorialStep.TutorialQuest_2)
		{
			DataManager.battle.selectedHelper = null;
			SequenceManager.ShowProgressIcon( true);
			DataManager.accessor.questEntry( (DP_RESULT result) => {
				DebugUtils.Log("On BattleInfo / Res:"+result, eDebugLogLevel.Verbose);
				SequenceManager.ShowProgressIcon( false);
				if( result != DP_RESULT.OK ) {
					throw new Exception( "ReturnToTitle");
				}
				PanelTown._setQuestEffect = true;
				PanelAreaMap._setRouteOpenEffect = true;
				_tutorialStep = (TutorialStep)DataManager.user.player.tutorial;
				int newChapter = GetDramaChapter( _tutorialStep);
				// A step without a chapter keeps the previous chapter number here, unlike
				// StartTutorial, which resets it to 1.
				if (newChapter > 0) {
					_tutorialDramaChapter = newChapter;
				}
				if (DataManager.battle.hasDrama) {
					SeqEvent.SetDramaInfo(
							DataManager.battle.drama.dramaID,
							DataManager.battle.drama.chapter,
							false,
							DataManager.battle.drama,
							null);
					SequenceManager.ChangeSequence( "Event", TransitionType.FadeWait);
				} else {
					SequenceManager.ChangeSequence( "Battle");
				}
			},
			QuestType.Main, _tutorialQuestID);
		}
		else if (nextStep == TutorialStep.RouteBattle_1 && Application.loadedLevelName == "Event")
		{
			_tutorialStep = (TutorialStep)DataManager.user.player.tutorial;
			nextSeq = GetTutorialSeqName( _tutorialStep);
			int newChapter = GetDramaChapter( _tutorialStep);
			if (newChapter > 0) {
				_tutorialDramaChapter = newChapter;
			}
			if (changeSequence) {
				string currentSeq = Application.loadedLevelName;
				// Switches only when the target differs from the loaded scene, so staying in Map
				// reloads nothing.
				if (currentSeq != nextSeq) {
					SequenceManager.ChangeSequence( nextSeq);
				}
			}
			return nextSeq;
		}
		else
		{
			//	チュートリアル次のステップへ
			SequenceManager.ShowProgressIcon( true);
			// Sends the current step as an int. The callback re-reads the step from player data
			// whatever the result and switches to the nextSeq computed before the call.
			DataManager.accessor.proceedTutorial( (DP_RESULT ret) => {
				SequenceManager.ShowProgressIcon( false);
				_tutorialStep = (TutorialStep)DataManager.user.player.tutorial;
				int newChapter = GetDramaChapter( _tutorialStep);
				if (newChapter > 0) {
					_tutorialDramaChapter = newChapter;
				}
				if (changeSequence) {
					string currentSeq = Application.loadedLevelName;
					if (currentSeq != nextSeq) {
						SequenceManager.ChangeSequence( nextSeq);
					}
				}
			}, (int)_tutorialStep);
		}

		// Returned before the server replies, so callers get the expected scene name while the
		// switch happens later in the callback.
		return nextSeq;
	}

	//-------------------------------------------------------------
	//      チュートリアルステータス更新
	//-------------------------------------------------------------
	static public void UpdateTutorialStep()
	{
		// Call after player data changes so the cached step matches the server value.
		_tutorialStep = (TutorialStep)DataManager.user.player.tutorial;
	}

	//-------------------------------------------------------------
	//      現在のチュートリアル STEP 取得
	//-------------------------------------------------------------
	static public TutorialStep GetCurrentTutorialStep() {
		return _tutorialStep;
	}

	//-------------------------------------------------------------
	//      次にいけるチュートリアル STEP のSequence名取得
	//-------------------------------------------------------------
	static public string GetNextTutorialSequence() {
		// Same lookup as NextTutorialSequence, without a server call or scene change.
		int	iStep = (int)_tutorialStep + 1;
		return GetTutorialSeqName( (TutorialStep)iStep);
	}

	//-------------------------------------------------------------
	//      チュートリアル STEP のSequence名取得
	//-------------------------------------------------------------
	static public string GetTutorialSeqName( TutorialStep step)
	{
		// Max and above map to Map, None maps to Intro, and steps 0 to 20 read the table.
		if ((int)step >= (int)TutorialStep.Max) {
			DebugUtils.Log( "Invalid Tutorial Step!!! step = " + step, eDebugLogLevel.Verbose);
			return "Map";
		}
		if (step == TutorialStep.None) { return "Intro"; }
		return _tutorialSeqName[ (int)step];
	}

	//-------------------------------------------------------------
	//      チュートリアルシーンか判定
	//-------------------------------------------------------------
	static public bool IsTutorialSequence()
	{
		if (!IsTutorial()) {
			return false;
		}

		var	curSeq = Application.loadedLevelName;
		// lastSeq is only logged; the result depends on the step and the loaded scene.
		var	lastSeq = SequenceManager.GetLastSequenceName();
		var	current = GetCurrentTutorialStep();
		DebugUtils.Log( "IsTutorialSequence: current = " + current.ToString() + ", curSeq = " + curSeq + ", lastSeq = " + lastSeq, eDebugLogLevel.Verbose);

		// True only for these pairs: the intro quests in Battle, SelectRouteQuest in Reward,
		// FortuneTellerComment in Lottery and TownEvent_HelperActive in Map.
		// TownEvent_IntroToMainQuest, TownEvent_ChapterInfo and DirectToPresent are true in any
		// scene, and unlisted steps fall through to false.
		switch(current)
		{
		case TutorialStep.TutorialQuest_1:
		case TutorialStep.TutorialQuest_2:
			if (curSeq == "Battle") { return true; }
			break;
		case TutorialStep.SelectRouteQuest:
			if (curSeq == "Reward") { return true; }
			break;
		case TutorialStep.FortuneTellerComment:
			if (curSeq == "Lottery") { return true; }
			break;
		case TutorialStep.TownEvent_HelperActive:
			if (curSeq == "Map") { return true; }
			break;
		case TutorialStep.RouteBattle_1:
		case TutorialStep.MainQuest_1_1:
		case TutorialStep.MainQuest_1_2:
		case TutorialStep.TownEvent_DirectToBar:
		case TutorialStep.MainQuest_2_1:
		case TutorialStep.TownEvnet_PartyInfo:
		case TutorialStep.MainQuest_2_2:
		case TutorialStep.RouteBattle_2:
		case TutorialStep.RouteBattle_3:
		case TutorialStep.IntroduceCompose:
			return false;

		case TutorialStep.TownEvent_IntroToMainQuest:
		case TutorialStep.TownEvent_ChapterInfo:
		case TutorialStep.DirectToPresent:
			return true;
		}

		return false;
	}

	//-------------------------------------------------------------
	//      チュートリアル区間名称取得
	//-------------------------------------------------------------
	static public string GetPartName( TutorialStep step)
	{
		// Ranges by step value: up to 2 is A, 3 to 4 is B, 5 to 12 is C, the rest is D; None (-1)
		// falls into A and Max into D.
		if ((int)step <= (int)TutorialStep.IntroEnd) return "A";
		if ((int)step <= (int)TutorialStep.TutorialQuest_2) return "B";
		if ((int)step <= (int)TutorialStep.FortuneTellerComment) return "C";
		return "D";
	}

	//-------------------------------------------------------------
	//      現状チュートリアル区間名称取得
	//-------------------------------------------------------------
	static public string GetCurrentPartName()
	{
		TutorialStep	current = GetCurrentTutorialStep();
		return GetPartName( current);
	}

	//-------------------------------------------------------------
	//      実績章番号の取得
	//-------------------------------------------------------------
	static public int GetCurrentChapterNo()
	{
		return _tutorialDramaChapter;
	}

	//-------------------------------------------------------------
	//      実績年表の次の章へ
	//-------------------------------------------------------------
	static public void NextChapter()
	{
		// A later chapter value read from a server step in NextTutorialSequence overwrites this
		// increment.
		_tutorialDramaChapter += 1;
	}

	//-------------------------------------------------------------
	//      チュートリアルの終了（特に処理なし）
	//-------------------------------------------------------------
	static public void FinishTutorial()
	{
		return;
	}

	//-------------------------------------------------------------
	//      チュートリアルデータを消去する
	//-------------------------------------------------------------
	static public void ClearTutorialData()
	{
		// Restores the values the fields start with.
		_tutorialDramaChapter = 1;
		_tutorialQuestID = 210001;
		_tutorialStep = TutorialStep.Max;
		_showTutorialEndMsg = false;
	}

	// *************************************************************
	// Private 
	// *************************************************************

	//-------------------------------------------------------------
	//      STEP からドラマ章番号取得
	//-------------------------------------------------------------
	static private int GetDramaChapter( TutorialStep step)
	{
		// Chapter numbers do not follow step order, e.g. MainQuest_2_1 is 1 and DirectToPresent
		// 11. Unlisted steps give -1, which callers treat as no chapter.
		switch(step)
		{
		case TutorialStep.UserNameEntry:
		case TutorialStep.SelectRouteQuest:
		case TutorialStep.RouteBattle_1:
		case TutorialStep.MainQuest_2_1:
			return 1;
		case TutorialStep.IntroEnd:
		case TutorialStep.TownEvent_IntroToMainQuest:
		case TutorialStep.TownEvnet_PartyInfo:
			return 2;
		case TutorialStep.MainQuest_1_1:
			return 3;
		case TutorialStep.TownEvent_ChapterInfo:
		case TutorialStep.MainQuest_2_2:
			return 4;
		case TutorialStep.MainQuest_1_2:
		case TutorialStep.TownEvent_HelperActive:
			return 5;
		case TutorialStep.TownEvent_DirectToBar:
		case TutorialStep.RouteBattle_2:
			return 6;
		case TutorialStep.RouteBattle_3:
			return 7;
		case TutorialStep.FortuneTellerComment:
		case TutorialStep.IntroduceCompose:
			return 8;
		case TutorialStep.DirectToPresent:
			return 11;
		}

		return -1;
	}
}	//	class TutorialManager
