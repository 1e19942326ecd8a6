/*
 * Runs the event drama sequence. Before this scene loads, a caller stores the quest, chapter,
 * drama data and optional next sequence through the static SetDramaInfo. Start copies the tutorial
 * flag and begins Update's state machine, which loads the drama, may show the title card, waits
 * for resources, plays the drama, and asks ExitEvent for the next step. After a battle on the last
 * chapter of a character quest, it stays here for the clear effect. If that effect unlocked a
 * skill, it opens the character info panel, and OnClickExit returns from it to the map.
 */
#define DISP_DEBUG_LOG
using UnityEngine;
using System;

public class SeqEvent : MonoBehaviour
{
	//================================================================================
	//		Public Members
	//================================================================================
	public Camera 			_uiCam = null;
	public EventPlayer		_eventPlayer = null;
	public GameObject		_nullTitle = null;
	public GameObject		_nullCharaClear = null;
	public GameObject		_nullCharaInfo = null;
	public GameObject[]		_edgeCoverLR;		// for エッヂに猶予を持たせる　エピソードをみたあとに上記キャラ情報を開いたときに画面エッヂに表示する黒塗のブラシを表示する
	
	//================================================================================
	//		Private Members
	//================================================================================
	private dramaDataBase					_dramaDB;
	private enum SeqState
	{
		InitDrama,
		Title,
		WaitForLoading,
		PlayingDrama,
		ClearEffect,
		CharaInfo,
		Done,
		FadeWait,
		Max,
	}
	private SeqState						_state;
	private QuestDigest						_questDigest;
	private int								_questID;
	private int								_chapterIdx;
	private bool							_isBattleAfter;
	private bool								_isTutorialEvent;

	private PanelEventTitle					_panelTitle = null;
	private PanelCharaQuestClear			_panelCharaClear = null;

	/// <summary>
	/// Static so it can be filled before this component exists. Start and the InitDrama state read
	/// it.
	/// </summary>
	private static DramaInfo _info;

	public static void SetDramaInfo( int questID, int chapter, bool isBattleAfter, daDrama dramaData, string nextSeqName = null)
	{
		_info.questID = questID;
		_info.chapter = chapter;
		_info.isBattleAfter = isBattleAfter;
		_info.dramaData = dramaData;
		_info.isTutorial = SequenceManager.IsTutorial();
		_info.nextSequence = nextSeqName;
	}

	public static void SetDramaInfo( daDrama dramaData, string nextSeqName)
	{
		// Drama not tied to a quest uses quest ID -1, chapter 0, and no battle-after flag.
		_info.questID = -1;
		_info.chapter = 0;
		_info.isBattleAfter = false;
		_info.dramaData = dramaData;
		_info.isTutorial = SequenceManager.IsTutorial();
		_info.nextSequence = nextSeqName;
	}

	//..................................................................................
	void Awake()
	{
		// These defaults are replaced from _info in the InitDrama state.
		_questID = 210003;
		_chapterIdx = 1;
		_panelTitle = null;
		_panelCharaClear = null;
		_dramaDB = new dramaDataBase();
	}

	//..................................................................................
	void Start()
	{
		SoundManager.GetBgmPlayer().Stop();
		_isTutorialEvent = _info.isTutorial;
		_state = SeqState.InitDrama;
		DebugUtils.Assert( _info.dramaData != null, "剧情数据未定义");
	}
	
	//..................................................................................
	void Update()
	{
		switch( _state)
		{
			case SeqState.InitDrama:
				_chapterIdx = _info.chapter;
				_questID = _info.questID;
				_questDigest = DataManager.quest.getDigestProgress( _questID);
				_eventPlayer.LoadDramaData( _info.dramaData);
				_isBattleAfter = _info.isBattleAfter;
				_dramaDB.add( _info.dramaData, true);
				// On failure, ExitEvent runs with no transition and the state becomes its return
				// value.
				bool initOk = InitEvent();
				if( ! initOk)
				{
					_state = ExitEvent(TransitionType.None);
				}
				else
				{
					_state = SeqState.WaitForLoading;
					if( _questDigest != null)
					{
						// The title card appears only at chapter index 0. In a tutorial it also
						// requires a step later than TutorialQuest_2, and outside a tutorial it
						// appears only before a battle. In every other case the state goes
						// straight to WaitForLoading.
						if( _questDigest.currentChapterIdx == 0)
						{
							if( _isTutorialEvent)
							{
								if( TutorialManager.GetCurrentTutorialStep() > TutorialManager.TutorialStep.TutorialQuest_2)
								{
									SetTitle();
									_state = SeqState.Title;
								}
							}
							else if( ! _isBattleAfter)
							{
								SetTitle();
								_state = SeqState.Title;
							}
						}
					}
				}
				break;

			case SeqState.Title:
				bool titleDone = _panelTitle.IsTitleDone();
				if( titleDone)
				{
					_state = SeqState.FadeWait;
					// The callback runs during the fade wait. It destroys the title panel, moves
					// on to WaitForLoading, and shows the loading icon if any resource is still
					// not ready.
					SequenceManager.StartTransition( TransitionType.FadeWait, 
													() => 
													{
													NGUITools.Destroy( _panelTitle.gameObject);
													_panelTitle = null;
													_state = SeqState.WaitForLoading;
													if( ! ( _eventPlayer.IsCharaTexReady() && _eventPlayer.IsBgTexReady() && _eventPlayer.IsResourceReady()))
													{
														SequenceManager.ShowLoadingIcon(true);
													}
													});
				}
				break;
				
			case SeqState.WaitForLoading:
				// Playback starts only when character textures, background textures and other
				// resources all report ready.
				if( _eventPlayer.IsCharaTexReady() && _eventPlayer.IsBgTexReady() && _eventPlayer.IsResourceReady())
				{
					SequenceManager.ShowLoadingIcon(false);
					SequenceManager.FinishTransition();
					_eventPlayer.StartEvent();
					_state = SeqState.PlayingDrama;
				}
				break;
				
			case SeqState.PlayingDrama:
          // The Android back key skips the drama only when input is unblocked and no transition is
          // running (transition state Max).
          if (SequenceManager.IsAndroidBack() == true && SequenceManager.GetBlockFlag() == false && SequenceManager.GetTransitionState() == LoadingTransition.TransitionState.Max)
          {
            SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
            _eventPlayer.Skip();
          }
				if( _eventPlayer.IsDone())
				{
					_state = ExitEvent();
					// The skip flag is reported as 0 or 1.
					DataManager.accessor.reportScenarioPlay( _questID, _eventPlayer.dramaName, Convert.ToInt32( _eventPlayer.isSkipped));
					// Resources are kept when ExitEvent returns ClearEffect, because the clear
					// effect follows. They are unloaded later in the ClearEffect state or in
					// OnClickExit.
					if( _state == SeqState.Done)
					{
						_eventPlayer.UnloadResources();
					}
				}
				break;

			case SeqState.ClearEffect:
				if( _panelCharaClear.IsEffectDone())
				{
					if( _panelCharaClear.IsAppendSkillOpen()) 
					{
						// キャラ情報を表示
						int charaID = _panelCharaClear.GetCharaID();
						CardInfo foundInfo = null;
						// Searches the player's owned cards for the cleared character. If no card
						// matches, the state is not CharaInfo and the map branch below runs.
						foreach( CardInfo info in DataManager.user.player.card)
						{
							if( info.ID == charaID)
							{
								foundInfo = info;
								break;
							}
						}
						if( foundInfo != null)
						{
							SetCharaInfo( foundInfo);
							_state = SeqState.CharaInfo;
						}
					}
					// Covers both a clear with no skill unlock and a missing card: unload the
					// resources and return to the map.
					if( _state != SeqState.CharaInfo)
					{
						_eventPlayer.UnloadResources();
						_state = SeqState.Done;
						SequenceManager.ChangeSequence( "Map");
					}
				}
				break;
		}
	}

	void OnDestroy()
	{
		// Frees unused assets and forces a garbage collection when this sequence is destroyed.
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}
	//..................................................................................
	private bool InitEvent()
	{
		// The drama name is the chapter index, plus "E" for an ending drama after a battle. For
		// example, chapter 2 gives "2" or "2E".
		string     dramasName = _chapterIdx.ToString();
		bool    isLastEpiEnding = false;
		if( _isBattleAfter && DataManager.battle.hasEndingDrama)
		{
			dramasName += "E";
			if( _questDigest != null)
			{
				if( _questDigest.isLastChapter())
				{
					isLastEpiEnding = true;
				}
			}
		}

		bool		initOk = _eventPlayer.Initialize( dramasName);
		if( ! initOk) return false;

		// The clear label flag is true only for the ending drama of a quest's last chapter.
		_eventPlayer.SetClearLabel( isLastEpiEnding);

		return true;
	}
	//..................................................................................
	private SeqState ExitEvent()
	{
		return ExitEvent( TransitionType.Fade);
	}

	//..................................................................................
	private SeqState ExitEvent( TransitionType transType)
	{
		DebugUtils.Log("ExitEvent()", eDebugLogLevel.Verbose);
		SeqState nextSeq = SeqState.Done;

		DebugUtils.Log("IsTutorialSequence = " + TutorialManager.IsTutorialSequence().ToString(), eDebugLogLevel.Verbose);
		// Checked in priority order: the tutorial sequence, then an explicit next sequence, then
		// the last chapter after a battle, then any other after-battle drama, and otherwise the
		// battle using transType.
		if(_isTutorialEvent && TutorialManager.IsTutorialSequence())
		{
			TutorialManager.NextTutorialSequence(true);
			return nextSeq;
		}
		if( _info.nextSequence != null)
		{
			SequenceManager.ChangeSequence( _info.nextSequence);
			return nextSeq;
		}

		if( _isBattleAfter && _questDigest != null && _questDigest.isLastChapter())
		{
			QuestType type = _questDigest.type;
			DebugUtils.Log("LastEpisode: placeID = " + _questID + ", type = " + type, eDebugLogLevel.Verbose); 
			// Main and Campaign clear effects are played by the Option sequence. Chara clears stay
			// in this scene as ClearEffect, and other types return to the map.
			if( type == QuestType.Main || type == QuestType.Campaign)
			{
				SeqOption.SetQuestClearEffect( type, _questID);
				SequenceManager.ChangeSequence( "Option");
			}
			else if( type == QuestType.Chara)
			{
				// Returning ClearEffect instead of Done tells the PlayingDrama state to keep the
				// event resources loaded.
				nextSeq = SeqState.ClearEffect;
				SetCharaQuestClearEffect( _questDigest);
			}
			else
			{
				SequenceManager.ChangeSequence("Map");
			}
		}
		else if( _isBattleAfter)
		{
			SequenceManager.ChangeSequence("Map");
		}
		else
		{
			SequenceManager.ChangeSequence("Battle", transType);
		}

		return nextSeq;
	}
	//..................................................................................
	private void SetTitle()
	{
		DebugUtils.Assert( _questDigest != null, "无法取得QuestDigest");
		// The title panel is created on first use and reused after that.
		if( _panelTitle == null)
		{
			GameObject titleSetObj = NGUITools.AddChild( _nullTitle, Resources.Load("2D/Prefab/Event/Panel_EventTitle") as GameObject); 
			_panelTitle = titleSetObj.GetComponent<PanelEventTitle>();
		}
		SequenceManager.FinishTransition();
		_eventPlayer.HideSkipButton( true);
		_eventPlayer.HideBackLog();
		_panelTitle.SetTitle( _questDigest);
	}
	//..................................................................................
	private void SetCharaQuestClearEffect( QuestDigest digest)
	{
		GameObject clearEffObj = NGUITools.AddChild( _nullCharaClear, Resources.Load("2D/Prefab/Event/Panel_CharaClearEffect") as GameObject); 
		_panelCharaClear = clearEffObj.GetComponent<PanelCharaQuestClear>();
		
		EpisodeDesc desc = DataManager.episode.getEpisodeDesc( digest.quest_id);
		string texName = string.Format("cha_2d_whole_{0:D5}", desc.id);
		// The character texture is fetched from the event player before the transition callback
		// deactivates it.
		Texture2D charaTex = _eventPlayer.GetCharaTexture( texName);
		
		SequenceManager.StartTransition(TransitionType.FadeWait,
				() =>
				{
					_eventPlayer.gameObject.SetActive(false);
					// The clear effect is set up inside the transition callback, after the event
					// player is hidden.
					_panelCharaClear.SetClearEffect( desc.id, charaTex, digest);
				});
	}
	//..................................................................................
	private void SetCharaInfo( CardInfo tgtInfo)
	{
		for(int i = 0; i < _edgeCoverLR.Length; i++)
		{
			_edgeCoverLR[i].SetActive(true);
		}
		GameObject infoObj = NGUITools.AddChild( _nullCharaInfo, Resources.Load("2D/Prefab/Party/UI_Root_CharaInfo") as GameObject); 
		CharaInfo panelCharaInfo = infoObj.GetComponentInChildren<CharaInfo>();
		// Passes this sequence's object with the Ability side-menu type. The panel is shown inside
		// the fade callback, after the clear-effect anchor is hidden.
		panelCharaInfo.Initialize( _uiCam, gameObject, CharaInfo.SideMenuType.Ability);
		SequenceManager.StartTransition(TransitionType.Fade,
				() =>
				{
					_nullCharaClear.SetActive(false);
					panelCharaInfo.Show( tgtInfo);
				});
	}
	//..................................................................................
	private void OnClickExit()
	{
		// Releases the event resources that were kept for the clear effect, then ends the sequence
		// and returns to the map.
		_eventPlayer.UnloadResources();
		_state = SeqState.Done;
		SequenceManager.ChangeSequence( "Map");
	}
}
