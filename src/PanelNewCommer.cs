/*
 * Introduces a newly obtained character and then plays that character's drama event. InitPanel
 * loads the card's drama into an EventPlayer and requests the voice clip. BringPanelIn decides how
 * the full-body texture is obtained and sets the state to LoadCharaTex. From there Update advances
 * _state frame by frame: portrait and new-comer animation, an optional meet-quest animation, a
 * fade, the drama once background and resources are ready, and finally a quest-info dialog with
 * first-time explanations. Transition and dialog callbacks move _state along, and the owner polls
 * IsDone and IsPlayingEvent.
 */
#define DISP_DEBUG_LOG

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelNewCommer : MonoBehaviour
{
    public UITexture _charaTex = null;         //角色的图

    public Animation _animNewComer = null;     //新加入
    public Animation _animMeetQuest = null;    //初遇任务

    private FileLoader _fileLoader = null;
    private EventPlayer _eventPlayer = null;
    /// <summary>
    /// Set by InitPanel and read by BringPanelIn and CheckCharaQuest, so InitPanel has to succeed
    /// before the panel is brought in.
    /// </summary>
    private CardInfo _cardInfo = null;

    string _charaTexName = string.Empty;
    /// <summary>
    /// True when the event player already holds the character texture. In that case Update's
    /// LoadCharaTex case waits on the event player instead of on the coroutine started by
    /// LoadCharaTex.
    /// </summary>
    bool _setCharaTexture = false;

    string _voiceName = string.Empty;
    /// <summary>
    /// Filled by CheckCharaQuest. When it stays empty, the quest-info dialog is skipped and the
    /// sequence ends right after the drama.
    /// </summary>
    string _infoMsg = string.Empty;

    /// <summary>
    /// CheckCharaQuest returns Meet for a card flagged Encount, None when episode or quest data is
    /// missing, and Normal otherwise. Update treats None the same as Normal.
    /// </summary>
    enum CharaQuestType
    {
        Normal,
        Meet,
        None,
        Max
    }

    CharaQuestType _charaQuestType = CharaQuestType.Max;

    /// <summary>
    /// Update acts on LoadCharaTex, NewComerEffect, MeetQuestEffect, Start_Drama and Drama_Playing.
    /// FadeWait is left through the transition callback, and QuestInfo waits on the dialog
    /// callbacks. Max is the idle value set by Awake and InitPanel.
    /// </summary>
    enum SeqState
    {
        WaitLoad,
        LoadCharaTex,
        NewComerEffect,
        MeetQuestEffect,
        Effect_Done,

        FadeWait,

        Start_Drama,
        Drama_Playing,
        QuestInfo,
        Drama_Done,
        Max
    }

    SeqState _state = SeqState.Max;
    /// <summary>
    /// Seconds spent in the current effect state; Update resets it when it enters an effect state,
    /// and OnTapScreen compares it with _effectWaitTime.
    /// </summary>
    float _counter = 0;
    readonly float _effectWaitTime = 0.5f;

    /// <summary>
    /// Set by CheckCharaQuest when the matching client flag is still unset, then read by the
    /// quest-info dialog callback to choose a first-time explanation.
    /// </summary>
    bool _firstTimeMeetQuest = false;
    bool _firstTimeCharaQuest = false;
    /// <summary>
    /// True when the loaded drama has ID 40. It stops the chara-quest explanation from being
    /// flagged and can trigger the meet-event explanation instead.
    /// </summary>
    bool _isMeetEvent = false;

    void Awake()
    {
        _eventPlayer = null;
        _cardInfo = null;

        _charaTexName = string.Empty;
        _setCharaTexture = false;

        _firstTimeMeetQuest = false;
        _firstTimeCharaQuest = false;
        _isMeetEvent = false;

        _infoMsg = string.Empty;

        // Hides the portrait and both animations, so the panel shows nothing until SetNewComer
        // runs.
        Dismiss();

        _state = SeqState.Max;
        _counter = 0;
    }

    /// <summary>
    /// A missing voice counts as ready, so the sequence does not wait for it. A file that exists
    /// but is not loaded gets a new load request and returns false. Any other state counts as ready
    /// only when it is OnList.
    /// </summary>
    bool isVoiceReady()
    {
        var status = AssetBundleManager.Get().GetStatus(typeof(AudioClip), _voiceName, "Bundle/Voice");
        if (status == AssetBundleManager.BundleState.NotFound)
        {
            DebugUtils.LogWarning("VoiceFile: " + _voiceName + " 未被找到。跳过");
            return true;
        }
        else if (status == AssetBundleManager.BundleState.FileExists)
        {
            DebugUtils.LogError("VoiceFile: " + _voiceName + "档案存在但并未被读取。");
            AssetBundleManager.Get().LoadRequest(typeof(AudioClip), "Bundle/Voice", _voiceName);
        }

        return status == AssetBundleManager.BundleState.OnList;
    }

    void Update()
    {
        switch (_state)
        {
            case SeqState.LoadCharaTex:
                // This handles only the case where the event player already owns the texture;
                // otherwise the SetCharaTexture coroutine moves the state on.
                if (_setCharaTexture)
                {
                    if (_eventPlayer.IsCharaTexReady() && isVoiceReady())
                    {
                        SetNewComer(_eventPlayer.GetCharaTexture(_charaTexName));
                        _state = SeqState.NewComerEffect;
                        _counter = 0;
                    }
                }

                break;

            case SeqState.NewComerEffect:
                _counter += Time.deltaTime;
                // The animation stops either at its end or when OnTapScreen calls Stop, so a tap
                // after the wait time skips straight to the next step.
                if (_animNewComer.isPlaying == false)
                {
                    // CheckCharaQuest also fills _infoMsg and the first-time flags that are used
                    // after the drama, so it must run before Drama_Playing ends.
                    CharaQuestType questType = CheckCharaQuest();
                    if (questType == CharaQuestType.Meet)
                    {
                        //初遇任务动画
                        _animMeetQuest.gameObject.SetActive(true);
                        _animNewComer.gameObject.SetActive(false);
                        _state = SeqState.MeetQuestEffect;
                        _counter = 0;
                    }
                    else
                    {
                        _state = SeqState.FadeWait;
                        // The background is recomputed here, just before the fade, from the
                        // sequence that preceded this one.
                        SetBG();

                        //未初遇任务
                        SequenceManager.StartTransition(TransitionType.FadeWait, () =>
                        {
                            _state = SeqState.Start_Drama;
                        });
                    }
                }

                break;

            case SeqState.MeetQuestEffect:
                _counter += Time.deltaTime;
                if (_animMeetQuest.isPlaying == false)
                {
                    _state = SeqState.FadeWait;
                    _counter = 0;
                    SetBG();

                    SequenceManager.StartTransition(TransitionType.FadeWait, () =>
                    {
                        _state = SeqState.Start_Drama;

                        // If the drama's background or resources are still loading when the
                        // callback runs, the loading icon is shown; Start_Drama hides it again.
                        if (_eventPlayer.IsBgTexReady() == false || _eventPlayer.IsResourceReady() == false)
                        {
                            SequenceManager.ShowLoadingIcon(true);
                        }
                    });
                }
                break;

            case SeqState.Start_Drama:
                // The transition is finished and the panel hidden only once both are ready, and
                // the event starts in the same frame.
                if (_eventPlayer.IsBgTexReady() && _eventPlayer.IsResourceReady())
                {
                    SequenceManager.ShowLoadingIcon(false);
                    SequenceManager.FinishTransition();
                    Dismiss();

                    _eventPlayer.StartEvent();
                    _state = SeqState.Drama_Playing;
                }
                break;

            case SeqState.Drama_Playing:
                if (_eventPlayer.IsDone())
                {
                    _state = SeqState.QuestInfo;
                    _eventPlayer.HideSkipButton(true);

                    // The message is empty when CheckCharaQuest returned None or found the quest
                    // not playable, so the sequence then ends without a dialog.
                    if (_infoMsg.Length > 0)
                    {
                        SetQuestInfo();
                    }
                    else
                    {
                        _state = SeqState.Drama_Done;
                    }
                }
                break;
        }
    }

    void OnDestroy()
    {
        if (_charaTex != null)
        {
            _charaTex.mainTexture = null;
        }
    }

    /// <summary>
    /// Picks a background ID from the previous sequence and passes it to the event player; the
    /// default is 16. Example: from Battle outside the tutorial, with a route quest as the last
    /// played quest, the ID goes 25 then 26. From Map with a rewarded last quest, or from any other
    /// sequence, it stays 16.
    /// </summary>
    void SetBG()
    {
        string prevSeqName = SequenceManager.GetLastSequenceName();
        int bgName = 16;

        if (prevSeqName == "Map")
        {
            QuestDigest digest = DataManager.quest.lastPlayedQuest;
            // In the Map case, a missing last quest or one without a reward switches the ID to 26.
            if (digest == null || digest.reward == null)
            {
                bgName = 26;
            }
        }
        else if (prevSeqName == "Battle")
        {
            bgName = 25;
            if (SequenceManager.IsTutorial() && (TutorialManager.GetCurrentTutorialStep() == TutorialManager.TutorialStep.SelectRouteQuest))
            {
                bgName = 26;
            }

            QuestDigest digest = DataManager.quest.lastPlayedQuest;
            // A missing last quest or a route quest overrides both earlier Battle choices with 26.
            if (digest == null ||
                digest.isRouteQuest)
                bgName = 26;
        }

        _eventPlayer.SetBgTexture(bgName);
    }

    /// <summary>
    /// Clears the flags and message first, so values from an earlier call do not carry over. Only
    /// the first quest of the character's first episode is examined. For an Encount card the meet
    /// message is built and Meet returned even when the quest is not playable. For other cards the
    /// message is built only when isPlayable is true, but Normal is returned either way.
    /// </summary>
    CharaQuestType CheckCharaQuest()
    {
        _firstTimeMeetQuest = false;
        _firstTimeCharaQuest = false;

        _infoMsg = string.Empty;

        EpisodeInfo[] einfo = DataManager.episode.getCharaEpisode(_cardInfo.ID);
        if (einfo == null)
        {
            DebugUtils.Log("Character id = " + _cardInfo + ", EpisodeInfo == null!");
            return CharaQuestType.None;
        }

        EpisodeInfo info = einfo[0];
        if (info == null)
        {
            DebugUtils.Log("Character id = " + _cardInfo + ", episode 0 == null!");
            return CharaQuestType.None;
        }

        // get questID
        int questID = info.quest[0];
        // get questName
        var questDigest = DataManager.quest.findDigest(questID);
        if (questDigest == null)
        {
            DebugUtils.Log("Character id = " + _cardInfo + ", questID = " + questID + ", QuestDigest == null!");
            return CharaQuestType.None;
        }

        int areaID = questDigest.area_id;
        int placeID = questDigest.place_id;

        daAreaInfo ainfo = DataManager.map.getAreaInfo(areaID);
        daPlaceInfo pinfo = ainfo.getPlace(placeID);

        // The area name is shown in blue with corner brackets and the place name in red; "[-]"
        // closes each NGUI color tag.
        string areaName = NGUIFontColorTag.blue + "「" + ainfo.name + "」" + "[-]" + "的" + NGUIFontColorTag.red + pinfo.name + "[-]";

        if (_cardInfo.flag == CardFlag.Encount)
        {
            _infoMsg = "在阿尔克纳的指引下，\n";
            _infoMsg += "与新同伴邂逅的任务在\n";
            _infoMsg += areaName + "发生了！\n\n";

            _infoMsg += NGUIFontColorTag.red + "注意！" + "[-]" + "\n";
            _infoMsg += "在完成此任务前，\n";
            _infoMsg += "无法在战斗中使用此角色";

            // Stays true only until the client flag for reading the meet-quest explanation is set.
            _firstTimeMeetQuest = !DataManager.user.player.CheckClientFlag(USER_FLAGS.READ_MEET_QUEST);
            return CharaQuestType.Meet;
        }
        else if (DataManager.quest.isPlayable(questDigest.quest_id))
        {
            _infoMsg = "由于有新伙伴加入\n";
            _infoMsg += areaName + "因此\n";
            _infoMsg += "出现了新的任务！";

            if (_isMeetEvent == false)
                _firstTimeCharaQuest = !DataManager.user.player.CheckClientFlag(USER_FLAGS.READ_CHARA_QUEST);
        }

        return CharaQuestType.Normal;
    }

    /// <summary>
    /// Adds a common dialog holding _infoMsg as a sibling of this panel. The sequence stays in
    /// QuestInfo until the dialog, and any first-time explanation after it, is closed.
    /// </summary>
    void SetQuestInfo()
    {
        GameObject prefab = Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject;
        GameObject panelCommon = NGUITools.AddChild(this.transform.parent.gameObject, prefab);
        panelCommon.name = "Panel_Common";

        {
            Vector3 pos = panelCommon.transform.localPosition;
            pos.z = -5;
            panelCommon.transform.localPosition = pos;
        }
        var dialog = panelCommon.GetComponent<PanelCommonDialog>();
        dialog.SetCommonDialog((bool ret) =>
      {
          DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
          // Unity's overloaded == makes a destroyed component compare equal to null, so the
          // callback returns without touching the panel if it was destroyed while the dialog was
          // open.
          if (this == null)
          {
              return;
          }

          SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
          dialog.Dismiss(true);

          // At most one explanation is shown, in this priority order: meet quest, then meet event
          // (only while its read flag is unset), then chara quest. If none applies, the sequence
          // ends at once.
          if (_firstTimeMeetQuest == true)
          {
              SetFirstTimeInfo(eFirstDescID.MEET_QUEST);
          }
          else if (_isMeetEvent == true && DataManager.user.player.CheckClientFlag(USER_FLAGS.READ_MEET_EVENT) == false)
          {
              SetFirstTimeInfo(eFirstDescID.MEET_EVENT);
          }
          else
          {
              if (_firstTimeCharaQuest == true)
              {
                  SetFirstTimeInfo(eFirstDescID.CHARA_QUEST);
              }
              else
              {
                  _state = SeqState.Drama_Done;
              }
          }
      }, PanelCommonDialog.TitleType.Texture, "com_gui_Caption_Quest", _infoMsg, true, false);

        dialog.SetOKButtonTxt("OK");
        dialog.EnableFadeBG(false);
    }


    /// <summary>
    /// The sequence is marked done only when the explanation's close callback runs, with the same
    /// destroyed-object guard as the dialog callback.
    /// </summary>
    private void SetFirstTimeInfo(eFirstDescID id)
    {
        FirstDesc.ShowFirstDesc(() =>
        {
            DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
            if (this == null)
            {
                return;
            }
            _state = SeqState.Drama_Done;
        }, id, this.transform.parent.gameObject, false);
    }

    /// <summary>
    /// Polls the asset bundle manager once per frame until the requested texture can be fetched,
    /// then shows it and enters NewComerEffect.
    /// </summary>
    IEnumerator SetCharaTexture()
    {
        AssetBundleManager texManager = AssetBundleManager.Get();
        Texture2D tex = null;

        while (tex == null)
        {
            tex = texManager.GetObject(typeof(Texture2D), _charaTexName, null) as Texture2D;
            yield return null;
        }

        SetNewComer(tex);

        _state = SeqState.NewComerEffect;

        yield return null;
    }

    void SetNewComer(Texture2D tex)
    {
        _charaTex.enabled = false;
        _charaTex.mainTexture = tex;

        _charaTex.enabled = true;

        // Clears the flag that made Update's LoadCharaTex case wait on the event player.
        _setCharaTexture = false;

        _animNewComer.gameObject.SetActive(true);

        {
            //SE & 音声再生
            SoundManager.GetSePlayer().PlaySE("SE_NEW_COMER");
            SoundManager.GetSePlayer().PlayVoice(_voiceName, Vector3.zero, 1.0f);
        }

        // The running SequenceManager transition is finished as the portrait and new-comer
        // animation appear.
        SequenceManager.FinishTransition();
    }

    void LoadCharaTex()
    {
        DebugUtils.Log("LoadCharaTex: texName = " + _charaTexName);

        AssetBundleManager abManager = AssetBundleManager.Get();

        string directory = "Bundle/Trimmed_Whole";
        {
            // Requests the texture from the Trimmed_Whole bundle category; the SetCharaTexture
            // coroutine then waits for it to arrive.
            abManager.LoadRequest(typeof(Texture2D), directory, _charaTexName);
        }

        StartCoroutine("SetCharaTexture");
    }

    /// <summary>
    /// Returns false and changes nothing when the card has no drama. Otherwise it prepares the
    /// drama, voice and background ahead of BringPanelIn and leaves _state at Max, so Update stays
    /// idle.
    /// </summary>
    public bool InitPanel(CardInfo newCard)
    {
        DebugUtils.Log("PanelNewCommer.SetCharacter( " + newCard.ID + " )");

        daDrama drama = newCard.drama;
        if (drama == null)
        {
            return false;
        }

        _cardInfo = newCard;

        // The ID is zero-padded to five digits; for example, ID 123 gives "VOICE_00123_1".
        // Requesting it early lets isVoiceReady find it on the list later.
        _voiceName = string.Format("VOICE_{0:D5}_1", _cardInfo.ID);
        {
            AssetBundleManager.Get().LoadRequest(typeof(AudioClip), "Bundle/Voice", _voiceName);
        }

        // The event player is created once under the parent object and reused for later cards.
        if (_eventPlayer == null)
        {
            GameObject prefab = Resources.Load("2D/Prefab/Event/Null_Event") as GameObject;
            GameObject prefabGo = NGUITools.AddChild(this.transform.parent.gameObject, prefab);
            _eventPlayer = prefabGo.GetComponent<EventPlayer>();
        }

        _eventPlayer.LoadDramaData(drama);
        _eventPlayer.Initialize(0);

        _eventPlayer.HideSkipButton(true);
        _eventPlayer.HideBackLog();

        SetBG();

        // Drama ID 40 marks the meet event.
        _isMeetEvent = (drama.dramaID == 40);

        _state = SeqState.Max;
        return true;
    }

    public void BringPanelIn()
    {
        // The ID is zero-padded to five digits; for example, ID 123 gives "cha_2d_whole_00123".
        _charaTexName = string.Format("cha_2d_whole_{0:D5}", _cardInfo.ID);

        DebugUtils.Log("PanelNewComer.BringIn(): chara = " + _cardInfo.ID);
        _state = SeqState.LoadCharaTex;

        // If the event player already has this texture, Update waits on it; otherwise it is loaded
        // through the asset bundle manager.
        if (_eventPlayer.IsTextureExist(_charaTexName) == true)
        {
            _setCharaTexture = true;
        }
        else
        {
            _setCharaTexture = false;
            LoadCharaTex();
        }
    }

    /// <summary>
    /// Called from Awake and again when the drama starts.
    /// </summary>
    public void Dismiss()
    {
        _charaTex.enabled = false;

        _animNewComer.gameObject.SetActive(false);

        _animMeetQuest.gameObject.SetActive(false);
    }

    // Panel movements are over
    public bool IsDone()
    {
        return _state == SeqState.Drama_Done;
    }

    public bool IsPlayingEvent()
    {
        return _state == SeqState.Drama_Playing;
    }

    public void HideEvent()
    {
        if (_eventPlayer != null)
        {
            _eventPlayer.HidePanels();
        }
    }

    public void OnTapScreen()
    {
        // Taps during the first 0.5 s of an effect are ignored. For example, a tap at 0.3 s does
        // nothing, while a tap at 0.6 s stops the animation and Update moves on in the next frame.
        if (_counter < _effectWaitTime)
        {
            return;
        }

        switch (_state)
        {
            case SeqState.NewComerEffect:
                _animNewComer.Stop();
                break;

            case SeqState.MeetQuestEffect:
                _animMeetQuest.Stop();
                break;
        }
    }
}
