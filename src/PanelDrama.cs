/*
 * Plays a list of drama chapters through a child EventPlayer, using a state machine that Update
 * polls each frame. PlayEventDrama fetches a single drama from the server. PlayQuestDrama uses the
 * locally stored list for a quest, or downloads, filters and saves one when nothing usable is
 * stored. InitDramaData prepares the current chapter's opening part, or its ending part (named
 * with an "E" suffix), and skips chapters with nothing to play. Update waits for resources, starts
 * the event, then moves through ending parts and later chapters with fade transitions until Done.
 * Callers poll IsDramaDone; ExitEvent unloads resources and returns to idle.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PanelDrama : MonoBehaviour
{
    /// <summary>
    /// Created anew on every PlayQuestDrama call, which uses it for lookup and saving;
    /// PlayEventDrama does not touch it.
    /// </summary>
    private dramaDataBase _dramaDB;
    /// <summary>
    /// Instantiated from a prefab as a child on the first play request and reused by every later
    /// one.
    /// </summary>
    private EventPlayer  _eventPlayer = null;


    /// <summary>
    /// Update acts only on TextureLoading and PlayingDrama; the other states wait for a callback or
    /// for outside polling.
    /// </summary>
    private enum DramaState
    {
        DramaLoading = 0,
        TextureLoading,
        PlayingDrama,
        NextDrama,
        FadeWait,
        Done,
        /// <summary>
        /// Idle marker set by Awake and ExitEvent, so IsDramaDone stays false until a drama has
        /// actually finished.
        /// </summary>
        Max,
    };

    private DramaState _dramaState;
    /// <summary>
    /// Chapters in play order, indexed by _curChapter; an entry is read for its opening and ending
    /// parts.
    /// </summary>
    private List<daDrama> _dramaData;
    private int _curChapter = 0;
    /// <summary>
    /// True while the current chapter's ending ("E") part is loaded or playing instead of its
    /// opening.
    /// </summary>
    private bool _isEnding = false;

    void Awake()
    {
        _dramaDB = null;
        _eventPlayer = null;
        _dramaState = DramaState.Max;
        _dramaData = new List<daDrama>();
        _curChapter = 0;
        _isEnding = false;
    }

    // Use this for initialization
    void Start()
    {
    }
	
    // Update is called once per frame
    void Update()
    {
        switch (_dramaState)
        {
            case DramaState.DramaLoading:
                break;

            case DramaState.TextureLoading:
                // All three readiness checks must pass; until then this case repeats every frame,
                // and only then are the loading icon and transition closed and the event started.
                if (_eventPlayer.IsCharaTexReady() && _eventPlayer.IsBgTexReady() && _eventPlayer.IsResourceReady())
                {
                    SequenceManager.ShowLoadingIcon(false);
                    SequenceManager.FinishTransition();
                    _eventPlayer.StartEvent();
                    _dramaState = DramaState.PlayingDrama;
                }
                break;

            case DramaState.PlayingDrama:
                // After an ending part, advance to the next chapter; after an opening part, play
                // this chapter's ending if it has one, otherwise advance.
                if (_eventPlayer.IsDone())
                {
                    // DramaDataを進める
                    if (_isEnding == true)
                    {
                        // ラストセリフが終わったら次のEpへ
                        _curChapter++;
                        _isEnding = false;
                    }
                    else
                    {
                        // アフターシナリオがあったら再生
                        if (_dramaData[_curChapter].ending != null)
                        {
                            _isEnding = true;

                            // Ending parts are named by index plus "E", so chapter 2's ending is
                            // "2E".
                            string chapName = _curChapter.ToString();
                            chapName += "E";

                            // FadeWait parks Update until the transition callback initializes the
                            // ending and sets TextureLoading.
                            _dramaState = DramaState.FadeWait;

                            SequenceManager.StartTransition(TransitionType.FadeWait, () => 
                            {
                                _eventPlayer.Initialize(chapName);
                                _dramaState = DramaState.TextureLoading;

                                if (!_eventPlayer.IsCharaTexReady() || !_eventPlayer.IsBgTexReady() || !_eventPlayer.IsResourceReady())
                                {
                                    SequenceManager.ShowLoadingIcon(true);
                                }
                            });
                            // Leaves the switch here so the next-chapter check below is skipped
                            // while the ending is being prepared.
                            break;
                        }
                        else
                            _curChapter++;
                    }

                    DebugUtils.Log("CurChapter = " + _curChapter + ", chapNum = " + _dramaData.Count, eDebugLogLevel.Verbose);

                    // Playback ends when the index runs past the list, or when the next entry is
                    // null or has no opening.
                    if (_curChapter >= _dramaData.Count || _dramaData[_curChapter] == null || _dramaData[_curChapter].opening == null)
                    {
                        _dramaState = DramaState.Done;
                    }
                    else
                    {
                        // FadeWaitで次の話を開幕
                        _dramaState = DramaState.FadeWait;

                        // InitDramaData runs only inside the fade callback, so the next chapter is
                        // set up behind the fade.
                        SequenceManager.StartTransition(TransitionType.FadeWait, () => 
                        {
                            InitDramaData();
                        });
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Event path: one drama for eventID and mode is requested, and the whole list is that single
    /// entry, so playback covers only chapter index 0.
    /// </summary>
    public void PlayEventDrama(int eventID, int mode)
    {
        if (_eventPlayer == null)
        {
            GameObject objPlayer = NGUITools.AddChild(gameObject, Resources.Load("2D/Prefab/Event/Null_Event") as GameObject);
            objPlayer.name = "EventPlayer";
            _eventPlayer = objPlayer.GetComponent<EventPlayer>();
        }
        
        DebugUtils.Log( "Getting DramaData id = " + eventID, eDebugLogLevel.Verbose );
        _dramaData.Clear();

        _dramaState = DramaState.DramaLoading;

        SequenceManager.ShowProgressIcon(true);

        DataManager.accessor.getCoverDrama((res, drama) => 
        {
            SequenceManager.ShowProgressIcon(false);

            DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
            
            // A destroyed Unity component compares equal to null, so the callback stops if this
            // panel was destroyed while the request was pending.
            if (this == null)
                return;
            
            this.gameObject.SetActive(true);
            
            // Done is set only when the error window's callback runs, so IsDramaDone stays false
            // while the window is open.
            if(res != DP_RESULT.OK)
            {
                DebugUtils.LogWarning( "DramaData id = " + eventID + " Download Error!! Skipping" );
                string errMes = "[D61900]网络错误[-]\n无法获取战之年代记活动的信息。\n (Err:" + (int)res +")";
                SequenceManager.SetErrorWindow((r) => 
                {
                    _dramaState = DramaState.Done;
                }, errMes,"OK",null);
                return;
            }
            
            _dramaData.Add (drama);
            
            DebugUtils.Log("Drama(" + eventID + "): chapNum = " + _dramaData.Count, eDebugLogLevel.Verbose);
            
            // Reset before InitDramaData so playback starts at the opening of index 0.
            _curChapter = 0;
            _isEnding = false;
            InitDramaData();
        },eventID,mode);
    }

    /// <summary>
    /// Quest path: stored dramas are used directly when present; otherwise they are downloaded,
    /// filtered, stored and played.
    /// </summary>
    public void PlayQuestDrama(int questID)
    {
        _dramaDB = new dramaDataBase ();

        if (_eventPlayer == null)
        {
            GameObject objPlayer = NGUITools.AddChild(gameObject, Resources.Load("2D/Prefab/Event/Null_Event") as GameObject);
            objPlayer.name = "EventPlayer";
            _eventPlayer = objPlayer.GetComponent<EventPlayer>();
        }

        _dramaData.Clear();

		List<daDrama> dramaList = _dramaDB.findDrama(questID);
		// A stored list is downloaded again when its first entry's chapter is above 0, because
		// playback must start from the first chapter.
		if (dramaList == null
                // 見つかっても第1話から揃っていなければダウンロードする
                || dramaList[0].chapter > 0)
		{
            DebugUtils.Log( "Getting DramaData id = " + questID, eDebugLogLevel.Verbose );

            _dramaState = DramaState.DramaLoading;

            SequenceManager.ShowProgressIcon(true);

            DataManager.accessor.getDramaData((res, dramaList1) => 
            {
                SequenceManager.ShowProgressIcon(false);

                DebugUtils.Assert(this!=null, "在Lambda演算中对象无效");
				
                if(this == null)
					return;

                if (res != DP_RESULT.OK)
                {
                    SequenceManager.SetErrorWindow((ret) => 
                    {
                        DebugUtils.LogWarning( "DramaData id = " + questID + " Download Error!! Skipping" );
                        _dramaState = DramaState.Done;
                    }, "发生错误，\n无法取得剧情资料","OK",null);
                    return;
                }

                // Only non-null entries whose isExecutable() returns true go into both the local
                // store and the play list; the store is saved once after the loop.
                foreach (daDrama d in dramaList1)
                {
                    if (d != null && d.isExecutable())
                    {
                        _dramaDB.add(d, false);
                        _dramaData.Add (d);
                    }
                }

                _dramaDB.Save ();
                
                DebugUtils.Log("Drama(" + questID + "): chapNum = " + _dramaData.Count, eDebugLogLevel.Verbose);

                this.gameObject.SetActive(true);
                
                _curChapter = 0;
                _isEnding = false;
                // With no usable entries the state goes straight to Done, because InitDramaData
                // indexes _dramaData[_curChapter].
                if (_dramaData.Count == 0)
                {
                    _dramaState = DramaState.Done;
                    return;
                }
                InitDramaData();
            },questID);
        }
        else
        { 
            // Assigns the list returned by findDrama itself, not a copy.
            _dramaData = dramaList;

            DebugUtils.Log("Drama(" + questID + "): chapNum = " + _dramaData.Count, eDebugLogLevel.Verbose);
            
            this.gameObject.SetActive(true);
            _curChapter = 0;
            _isEnding = false;
            InitDramaData();
        }
    }

    public bool IsDramaDone()
    {
        return _dramaState == DramaState.Done;
    }

    /// <summary>
    /// Prepares the part to play for _curChapter and moves forward, recursing, past chapters with
    /// nothing playable. Example: chapter 0 with no opening and no ending moves to index 1 and
    /// recurses; at the end of the list the state is Done. Every path ends in TextureLoading or
    /// Done.
    /// </summary>
    private void InitDramaData()
    {
        // Loaded before the skip checks, so every visited chapter is handed to the player, even
        // one that is then skipped.
        _eventPlayer.LoadDramaData(_dramaData[_curChapter]);

        string chapName = _curChapter.ToString();

        // An empty opening is treated like a null one, so the chapter starts at its ending part if
        // it has one.
        if (_dramaData[_curChapter].opening == null || _dramaData[_curChapter].opening.Length == 0)
        {
            if (_dramaData[_curChapter].ending != null && _dramaData[_curChapter].ending.Length > 0)
            {
                _isEnding = true;
                chapName += "E";
            }
            else
            {
                _curChapter++;
                if (_curChapter >= _dramaData.Count)
                {
                    _dramaState = DramaState.Done;
                    return;
                }
                InitDramaData();
                return;
            }
        }

        DebugUtils.Log("InitDramaData(): chapIdx = " + _curChapter + ", chapName = " + chapName, eDebugLogLevel.Verbose);

        // キャラクター・背景の読み込み
        bool ret = _eventPlayer.Initialize(chapName);
        // Success means the part could be set up; resources may still be loading, so Update starts
        // it only when all three checks pass.
        if (ret)
        {
            _dramaState = DramaState.TextureLoading;

            if (!_eventPlayer.IsCharaTexReady() || !_eventPlayer.IsBgTexReady() || !_eventPlayer.IsResourceReady())
            {
                SequenceManager.ShowLoadingIcon(true);
            }
        }
        else
        {
            // ラストセリフだったら次のEpへ
            if (_isEnding || _dramaData[_curChapter].ending == null || _dramaData[_curChapter].ending.Length == 0)
            {
                _isEnding = false;
                _curChapter++;
                if (_curChapter >= _dramaData.Count)
                {
                    _dramaState = DramaState.Done;
                    return;
                }
                InitDramaData();
                return;
            }

            // 通常のセリフがない場合、アフターシナリオを読み込んでみる
            chapName += "E";
            
            ret = _eventPlayer.Initialize(chapName);
            if (ret)
            {
                _isEnding = true;
                _dramaState = DramaState.TextureLoading;
                
                if (!_eventPlayer.IsCharaTexReady() || !_eventPlayer.IsBgTexReady() || !_eventPlayer.IsResourceReady())
                {
                    SequenceManager.ShowLoadingIcon(true);
                }
            }
            else
            {
                // Both parts failed, so move to the next chapter or finish.
                _curChapter++;
                if (_curChapter >= _dramaData.Count)
                {
                    _dramaState = DramaState.Done;
                    return;
                }
                InitDramaData();
            }
        }
    }

    /// <summary>
    /// Any pending network or transition callback can still change the state after this call.
    /// </summary>
    public void ExitEvent()
    {
        if (_eventPlayer != null)
            _eventPlayer.UnloadResources();
        _dramaState = DramaState.Max;
    }
}
