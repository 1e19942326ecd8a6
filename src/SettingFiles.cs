/*
 * Runs the start-up download of server configuration and master data as a state machine advanced
 * by repeated calls to Update. Each request state fires one asynchronous call through
 * DataManager.accessor and moves on at once. Its callback stores a result and worker thread in a
 * shared slot and increments stepNow. CheckError then sends the first failure to an error window
 * whose retry re-runs Init; otherwise character data is validated and, for a new game, queued
 * bundles are awaited.
 */
using System.Threading;
using UnityEngine;

//-------------------------------------------------------------------------------
/// <summary>
/// データの取得・設定が必要なクラス
/// </summary>
//-------------------------------------------------------------------------------
public class SettingFiles
{
    /// <summary>
    /// Request states sit two apart, each followed by a Wait state. SkipToNextRequest adds 2, so
    /// Update visits only the request states, and GetQuestData (18) leads to CheckError (20).
    /// </summary>
    public enum State
    {
        Start				= 0,
        GetTutorialBundle	= 1,
        GetConfig			= 2,		// サーバのコンフィグ取得			
        GetConfigWait		= 3,
        GetFileList			= 4,		// マスターファイル一覧取得			
        GetFileListWait		= 5,		
        GetCharaInfo		= 6,		// マスターキャラ情報取得			
        GetCharaInfoWait	= 7,
        GetWeaponList		= 8,		// マスター武器リスト取得			
        GetWeaponListWait	= 9,
        GetSkillList		= 10,		// マスタースキルリスト取得			
        GetSkillListWait	= 11,
        GetItemList			= 12,		// マスターアイテムリスト取得			
        GetItemListWait		= 13,
        GetPlaceInfo		= 14,		// マスター配置情報取得
        GetPlaceInfoWait	= 15,
        GetEpisodeData		= 16,
        GetEpisodeDataWait	= 17,
        GetQuestData		= 18,
        GetQuestDataWait	= 19,
        CheckError,
        CheckCharaInfo,
        WaitFileDownload,
        ShowError,
        Done
        
    };

    /// <summary>
    /// Answers CheckError waits for: one per request and one per slot of worker and result.
    /// </summary>
    public int	stepMax		= 9;
    public int  stepNow     = 0;

	private int		RetryCountMax = 3;
    /// <summary>
    /// Static, so every instance and SequenceText share one step.
    /// </summary>
    static private State _state = State.Start;

	//リトライ回数
	private int		_cntRetry = 0;
    private bool _isNewGame = false;
    
    public SettingFiles(bool isNewGame)
    {
        Init(isNewGame);
    }

    private void Init(bool isNewGame)
    {
        _isNewGame = isNewGame;        
        _state = _isNewGame ? State.GetTutorialBundle : State.GetConfig;

        RetryCountMax = 3;
        _cntRetry = 0;
        stepNow = 0;

        worker = new Thread[9];
        // Every slot starts as ERR_UNKNOWN, so a missing answer cannot pass CheckError. Init is
        // also the retry entry point from the error windows and restarts the whole sequence.
        result = new DP_RESULT[9];

        for(int i = 0; i < worker.Length; i++)
        {
            worker[i] = null;
            result[i] = DP_RESULT.ERR_UNKNOWN;
        }
    }    
    
    
    public static string SequenceText
    {
        get { return _state.ToString(); }
    }

	/// <summary>
	/// Shows an error window and parks the machine in ShowError, which Update leaves unchanged
	/// until a window button acts. Server errors other than an invalid version or maintenance fall
	/// through to the generic retry window.
	/// </summary>
	private void retryCheckCallBack( DP_RESULT res )
	{        
        if (WebClient.isServerError(res))
        {
            if (res == DP_RESULT.ERR_API_INVALID_VERSION)
            {
                // An outdated client gets no retry; the button opens the store page instead of
                // re-running Init.
                SequenceManager.SetErrorWindow(r => Application.OpenURL(DataManager.environment.market_url), AppInit.serverErrorMsg, DataManager.environment.market_name);
                _state = State.ShowError;
                return;
            }
            if (res == DP_RESULT.ERR_API_MAINTENANCE)
            {
                SequenceManager.SetErrorWindow(r => Init(_isNewGame), AppInit.serverErrorMsg, "重试");
                _state = State.ShowError;
                return;
            }
        }

        SequenceManager.SetErrorWindow(r => Init(_isNewGame), "【数据获取错误】\n数据无法更新。\n请稍后重试", "重试");
        _state = State.ShowError;        
	}

    private void OnRequestAnswered() { }
    /// <summary>
    /// GetSkillList (10) becomes GetItemList (12), skipping GetSkillListWait.
    /// </summary>
    private void SkipToNextRequest() { _state += 2; }

    /// <summary>
    /// Slot order differs from state order: the character request uses slot 1, though it is sent
    /// after the file list, which uses slot 2.
    /// </summary>
    Thread[] worker;
    DP_RESULT[] result;


    /// <summary>
    /// 更新
    /// </summary>
    public State Update()
	{        
        switch (_state)
        {
            case State.GetTutorialBundle:
                // These downloads are only queued here; WaitFileDownload waits for the queue to
                // drain.
                AssetBundleManager.Get().DownloadRequest(typeof(Texture2D), "Bundle/Trimmed_Whole", "cha_2d_whole_80006", AssetBundleManager.ePriority.Normal);
                AssetBundleManager.Get().DownloadRequest(typeof(Texture2D), "Bundle/Trimmed_Whole", "cha_2d_whole_07015", AssetBundleManager.ePriority.Normal);
                AssetBundleManager.Get().DownloadRequest(typeof(AudioClip), "Bundle/BGM", "BGM_PROLOGUE", AssetBundleManager.ePriority.Normal);
                _state =  State.GetConfig;
                break;

            case State.GetConfig:                
                DataManager.accessor.getConstConfig(
                    (res, wk) =>
                    {
                        // Every callback counts one answer, whatever its result.
                        stepNow++;
                        result[0] = res;
                        worker[0] = wk;
                        OnRequestAnswered();
                    });
                SkipToNextRequest();
                break;
            case State.GetCharaInfo:
                DataManager.accessor.getMasterCharaInfo(
                    (res, wk) =>
                    {
                        stepNow++;
                        result[1] = res;
                        worker[1] = wk;
                        OnRequestAnswered();
                    });
                SkipToNextRequest();
                break;
            case State.GetFileList:
                DataManager.accessor.getMasterFileList2(
                    (res, wk) =>
                    {
                        stepNow++;
                        result[2] = res;
                        worker[2] = wk;
                        OnRequestAnswered();
                    });
                SkipToNextRequest();
                break;
            case State.GetWeaponList:
                DataManager.accessor.getMasterWeaponList(
                    (res, wk) =>
                    {
                        stepNow++;
                        result[3] = res;
                        worker[3] = wk;
                        OnRequestAnswered();
                    });
                SkipToNextRequest();
                break;
            //--------------------------------------
		    case State.GetSkillList:
                DataManager.accessor.getMasterSkillList(
                    (res, wk) =>
                    {
                        stepNow++;
                        result[4] = res;
                        worker[4] = wk;
                        OnRequestAnswered();
                    });
			    SkipToNextRequest();
			    break;
            case State.GetItemList:
                DataManager.accessor.getMasterItemList(
                    (res, wk) =>
                    {
                        stepNow++;
                        result[5] = res;
                        worker[5] = wk;
                        OnRequestAnswered();
                    });
                SkipToNextRequest();
                break;
            case State.GetPlaceInfo:
                DataManager.accessor.getMasterPlaceInfo(
                    (res, wk) =>
                    {
                        stepNow++;
                        result[6] = res;
                        worker[6] = wk;
                        OnRequestAnswered();
                    });
                SkipToNextRequest();
			    break;
            case State.GetEpisodeData:
                DataManager.accessor.getMasterEpisodeData(
                    (res, wk) =>
                    {
                        stepNow++;
                        result[7] = res;
                        worker[7] = wk;
                        OnRequestAnswered();
                    });
                SkipToNextRequest();
                break;
            case State.GetQuestData:
                // Quest data is requested only after the character info and episode data answers
                // have arrived with finished workers. Until then, Update returns GetQuestData.
                if (worker[1] == null || worker[1].IsAlive) break;  // キャラ情報
                if (worker[7] == null || worker[7].IsAlive) break;  // エピソードデータ
                DataManager.accessor.getMasterQuestData(
                    (res, wk) =>
                    {
                        stepNow++;
                        result[8] = res;
                        worker[8] = wk;
                        OnRequestAnswered();
                    });
                SkipToNextRequest();
                break;

            // Waits until all nine requests have answered (a failed one leaves no worker) and their
            // workers have stopped. Only the first failed slot, in index order, is reported and
            // decides which error window is shown.
            case State.CheckError:                
                if (stepNow < stepMax) return _state;
                for (int i = 0; i < worker.Length; i++)
                {
                    if (worker[i] != null && worker[i].IsAlive) return _state;

                    // A file list not modified since the last fetch counts as got.
                    if (result[i] != DP_RESULT.OK && result[i] != DP_RESULT.ERR_API_NOT_MODIFIED)
                    {
                        DebugUtils.LogWarning("Error "+ i + ":" + result[i].ToString() );

                        retryCheckCallBack( result[i] );
                        return _state;
                    }
                }

                // Nine answers leave stepNow at 9; this step makes it 10 and CheckCharaInfo makes
                // it 11.
                stepNow++;
                _state = State.CheckCharaInfo;
                break;

            case State.CheckCharaInfo:
                {
                    stepNow++;

                    if (DataManager.skill != null)
                    {
                        DataManager.skill.initSkillParameter();
                    }

                    foreach (charaParameter chp in DataManager.chara.charainfo)
                    {
                        chp.validate();
                    }

                    _state = _isNewGame ? State.WaitFileDownload : State.Done;
                }
                break;

            case State.WaitFileDownload:
                {
                    // Moves to Done only when no asset load requests remain, including the
                    // tutorial ones.
                    if (AssetBundleManager.Get().GetLoadRequestNum() == 0)
                    {                        
                        _state = State.Done;
                    }
                }
                break;
        }

		return _state;
	}

    

}
