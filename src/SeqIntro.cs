/*
 * Runs the intro and name-entry tutorial as a state machine driven by Update and by asynchronous
 * server callbacks. Start loads the drama text, passing section "2" when the step is IntroEnd and
 * "1" otherwise, then refreshes all data. Its callback either plays the intro animation and starts
 * downloading the tutorial bundles, or restarts the tutorial at the stored step. Update then waits
 * in turn for the intro animation, dialog textures, the dialog's end and an empty download queue.
 * The name is validated, confirmed in a common dialog and sent with proceedTutorialWithName, which
 * sets the state to Comment. The download error mode and idle timer set for downloading are reset
 * in OnDisable and after the name is accepted.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


/*==========================================================================*/
/*!
/* @brief     Tutorial - Intro & Chapter0-1
/*==========================================================================*/
public class SeqIntro : MonoBehaviour
{
    /*--------------------------------------------------------------------------*/
    /*!
     * @brief     引数
     */
    /*--------------------------------------------------------------------------*/
    public PanelTutorialDialog _tutorialDialog;
    public Animation _nullIntroEvent;
    public GameObject _nullCommonDialog;
    public GameObject _nullDLIcon;
    public GameObject _nullTxtInput;
    public UIButton _selectRandomName;
    public UIButton _decideName;
    public UIInput  _inputName;
    public GameObject _btnSkipTutorial;
    private bool _skipTutorial = false;


    /*==========================================================================*/
    /* データメンバ宣言                                                         */
    /*==========================================================================*/
    private readonly string[] _randomNames = {
        "阿伦", "威利斯", "艾丽儿", "卡利克", "基尔", "克里夫",
        "幸", "西利露", "史坦", "塞多尔", "戴尔", "托利斯", "响",
        "佛雷得", "三春", "百合", "勇", "雷夫", "利特", "雷温",
    };

    /// <summary>
    /// Update has cases only for Introduction, LoadingDramaData, NameEntry, Comment and
    /// GamePrologue. In every other state it only checks downloads, and server callbacks make the
    /// transitions.
    /// </summary>
    private SeqState _state = SeqState.GameDataInitWait;
    private TextAsset _dramaTxt = null;
    /// <summary>
    /// The last accepted name text; OnSubmitName falls back to it when a submission is empty.
    /// </summary>
    private string _tmpName;
    /// <summary>
    /// Index into _randomNames, chosen in Start and advanced cyclically by SelectRandom.
    /// </summary>
    private int _randomNameIdx;
    /// <summary>
    /// Per-frame guard that LateUpdate clears after every frame.
    /// </summary>
    private bool _selectRandom;
    /// <summary>
    /// True from StartDataDownload until CheckDownload sees no pending bundle requests.
    /// </summary>
    private bool _onDownload = false;
    private int _skipStep = 0;

    private enum SeqState
    {
        GameDataInitWait = 0,
        GetTutorialFiles,
        Introduction,
        LoadingDramaData,
        NameEntry,
        Comment,
        GamePrologue,
        Proceed,
        SkippingTutorial,
        Max,
    }

    private int _step=0;

    /*==========================================================================*/
    /*!
     * @brief     初期化
     */
    /*==========================================================================*/
    protected void Start()
    {
        _step = 0;

        _nullDLIcon.SetActive(false);
        _btnSkipTutorial.SetActive(false);
        _nullTxtInput.SetActive(false);

        // The int overload of Random.Range excludes its maximum, so with 20 names the index is 0
        // to 19.
        _randomNameIdx = UnityEngine.Random.Range(0, _randomNames.Length);
        _selectRandom = false;

        TutorialManager.TutorialStep step = TutorialManager.GetCurrentTutorialStep();
		string filename = "main0-Av01";
		_dramaTxt = Resources.Load("Data/Drama/" + filename) as TextAsset;

        // IntroEnd hides the intro animation at once. Other steps hide it only at UserNameEntry,
        // so earlier steps can still play it from the data callback.
        if (step == TutorialManager.TutorialStep.IntroEnd)
        {
            _tutorialDialog.LoadDramaData(_dramaTxt.text, "2");
            _tutorialDialog.HidePanel();
            _nullIntroEvent.gameObject.SetActive(false);
        }
        else
        {
            _tutorialDialog.LoadDramaData(_dramaTxt.text, "1");
            _tutorialDialog.HidePanel();
            if (step == TutorialManager.TutorialStep.UserNameEntry) {
                _nullIntroEvent.gameObject.SetActive(false);
            }
        }

        _state = SeqState.GameDataInitWait;
        SequenceManager.ShowProgressIcon(true);

        // The callbacks check this against null because a destroyed Unity object compares equal to
        // null. The step read before the request decides which path runs.
        DataManager.accessor.updateAllData(
            ( result ) => {
                DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
                if (this == null)
                {
                	return;
                }

                DebugUtils.Log("On UpdateMapInfo OK / Res:" + result, eDebugLogLevel.Verbose);

                SequenceManager.ShowProgressIcon(false);
                SequenceManager.FinishTransition();

                // This relies on enum order: steps up to UserNameEntry play the intro animation
                // and BGM and then fetch the bundle list. Later steps restart the tutorial at the
                // stored step and go straight to waiting for drama textures.
                if (step <= TutorialManager.TutorialStep.UserNameEntry)
                {
                    _nullIntroEvent.Play();
                    SoundManager.GetBgmPlayer().Play("BGM_PROLOGUE");
                    _state = SeqState.GetTutorialFiles;

                    DataManager.accessor.getTutorialBundleFiles(
                        ( res, list ) => {
                            // Introduction is set only after the file list arrives and the
                            // downloads are queued.
                            StartDataDownload(list);
                            _state = SeqState.Introduction;
                        }
                    );
                }
                else
                {
                    TutorialManager.StartTutorial(step, false);
                    _state = SeqState.LoadingDramaData;
                }
            }
        );
    }
    void StartDataDownload(List<string> files)
    {
        // Each entry is split at its last '/' and last '.'. For example "x/y/z.ext" gives path
        // "x/y" and name "z", requested from "Bundle/x/y" at low priority. An entry lacking either
        // character makes Substring throw.
        _onDownload = true;
        _nullDLIcon.SetActive(true);

        // Forced retry and idle-timer avoidance stay in effect until OnDisable or an accepted name
        // restores QueryRetry and lets the device idle again.
        AssetBundleManager.Get().SetDownloadErrorHandle(AssetBundleManager.ErrorHandleMode.TutorialForceRetry);
        NativePlugin.AvoidIdleTimer(true);

        foreach (string fname in files)
        {
            int slash = fname.LastIndexOf('/');
            int dot = fname.LastIndexOf('.');
            string path = fname.Substring(0, slash);
            string name = fname.Substring(slash + 1, dot - (slash + 1));
            AssetBundleManager.Get().DownloadRequest(daFile.getTypeByPath(path), "Bundle/" + path, name,
                                                     AssetBundleManager.ePriority.Low, false);
        }
    }

    private void OnDisable()
    {
        // Restores the download error handling and the idle timer whenever this component is
        // disabled, including in the middle of a download.
        AssetBundleManager.Get().SetDownloadErrorHandle(AssetBundleManager.ErrorHandleMode.QueryRetry);
        NativePlugin.AvoidIdleTimer(false);
    }

    /*==========================================================================*/
    /*!
     * @brief     データのダウンロード完了待ち
     */
    /*==========================================================================*/
    private void CheckDownload()
    {
        // Only hides the download icon. Completion means the manager's pending request count has
        // reached zero.
        if (_onDownload && AssetBundleManager.Get().GetLoadRequestNum() == 0)
        {
            _nullDLIcon.SetActive(false);
            _onDownload = false;
        }
    }

    /*==========================================================================*/
    /*!
     * @brief     更新処理
     */
    /*==========================================================================*/
    protected void Update()
    {
        if (_onDownload)
        {
            CheckDownload();
        }

        switch (_state)
        {
        case SeqState.Introduction:
            // When the intro animation stops, Proceed blocks re-entry while proceedTutorial runs
            // with argument 0. Its callback hides the animation, fades out the BGM, starts the
            // IntroDrama step and waits for drama textures.
            if (_nullIntroEvent.isPlaying == false)
            {
                _state = SeqState.Proceed;
                DataManager.accessor.proceedTutorial(
                    ( result ) => {
                        _nullIntroEvent.gameObject.SetActive(false);
                        SoundManager.GetBgmPlayer().FadeOut(4.0f);

                        TutorialManager.StartTutorial(TutorialManager.TutorialStep.IntroDrama, false);
                        _state = SeqState.LoadingDramaData;
                        _step++;
                    }
                , 0);
            }
            break;

        case SeqState.LoadingDramaData:
            // After StartEvent the step decides the path: IntroEnd goes to the prologue wait, and
            // any other step waits for name entry, which the drama drives through SequenceCommand.
            if (_tutorialDialog.IsTextureReady())
            {
                _tutorialDialog.StartEvent( this.gameObject );

                TutorialManager.TutorialStep step = TutorialManager.GetCurrentTutorialStep();
                if (step == TutorialManager.TutorialStep.IntroEnd)
                {
                    _state = SeqState.GamePrologue;
                }
                else
                {
                    _state = SeqState.NameEntry;
                }
            }
            break;

        case SeqState.NameEntry:
            // Every frame spent in NameEntry releases the idle timer once the queue is empty;
            // CheckDownload handles the download icon separately.
            if (AssetBundleManager.Get().GetLoadRequestNum() == 0)
            {
                NativePlugin.AvoidIdleTimer(false);
            }
            break;

        case SeqState.Comment:
            // When the drama after name entry ends, all three push options are turned on, both in
            // PlayerPrefs and in the player's option flags. updateOptionFlag then sends them
            // behind a non-blocking progress icon. The state moves on without waiting for that
            // response.
            if (_tutorialDialog.IsEnd())
            {
                _state = SeqState.GamePrologue;
                PlayerPrefs.SetInt("PushEnable", 1);
                PlayerPrefs.SetInt("PushRaid", 1);
                PlayerPrefs.SetInt("PushRecover", 1);
                DataManager.user.player.SetOptionFlag(OPTION_FLAGS.USE_PUSH_NOTIFY, true);
                DataManager.user.player.SetOptionFlag(OPTION_FLAGS.NOTIFY_RAID_RESCUE, true);
                DataManager.user.player.SetOptionFlag(OPTION_FLAGS.NOTIFY_FULL_RECOVER, true);
                SequenceManager.ShowProgressIconNonBlock(true);
                DataManager.accessor.updateOptionFlag(
                    (result) =>
                    {
                        SequenceManager.ShowProgressIconNonBlock(false);
                    }
                );
            }
            break;

        case SeqState.GamePrologue:
            // The prologue proceeds only once the drama has ended and no bundle requests are
            // pending. Proceed stops repeat requests, and the callback starts IntroEnd, advances
            // the tutorial sequence and leaves the state at Max, where Update does nothing.
            if (_tutorialDialog.IsEnd() && AssetBundleManager.Get().GetLoadRequestNum() == 0)
            {
                _state = SeqState.Proceed;
                SequenceManager.ShowProgressIcon(true);

                DataManager.accessor.proceedTutorial(
                    ( result ) =>
                    {
                        SequenceManager.FinishTransition();
                        TutorialManager.StartTutorial(TutorialManager.TutorialStep.IntroEnd, false);
                        SequenceManager.ShowProgressIcon(false);
                        TutorialManager.NextTutorialSequence(true);
                        SeqReward.ClearNewCardList();

                        _state = SeqState.Max;
                    }
                , 2);
            }
            break;
        }
    }

    /*==========================================================================*/
    /*!
     * @brief     ランダム選択フラグ解除
     */
    /*==========================================================================*/
    void LateUpdate()
    {
        // Because the flag is cleared after all Update work, any number of SelectRandom calls
        // within one frame change the name only once.
        _selectRandom = false;
    }


    /*==========================================================================*/
    /*!
     * @brief     チュートリアルスキップフラグをON
     */
    /*==========================================================================*/
    void OnClickSkipTutorial()
    {
        _skipTutorial = true;
        _btnSkipTutorial.SetActive(false);
    }

    /*==========================================================================*/
    /*!
     * @brief     ストーリーからのコマンド
     * @param[in] cmd    コマンド文字列
     */
    /*==========================================================================*/
    void SequenceCommand(string cmd)
    {
        // Unrecognized strings are ignored. "ShowNameDialog" fills the input with the current
        // random name and stores it in _tmpName as the fallback for empty submissions.
        if (cmd == "ShowCommonDialog") {
            SetPlayerNameInfo();

        }
        else if (cmd == "ShowNameDialog")
        {
            _nullTxtInput.SetActive(true);
            _inputName.text = _randomNames[_randomNameIdx];
            _tmpName = _inputName.text;
        }else if (cmd == "HidePanel")
        {
            _tutorialDialog.HidePanel();
        }
    }

    /*==========================================================================*/
    /*!
     * @brief     ランダム表示名設定ボタン
     */
    /*==========================================================================*/
    private void SelectRandom()
    {
        if (_selectRandom == true)
        {
        	return;
        }

        SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
        _selectRandom = true;
        // Wraps around: with 20 names, index 19 becomes 0.
        _randomNameIdx += 1;
        _randomNameIdx %= _randomNames.Length;
        _inputName.text = _randomNames[_randomNameIdx];
        _tmpName = _inputName.text;
    }

    /*==========================================================================*/
    /*!
     * @brief     名前決定ボタン
     */
    /*==========================================================================*/
    private void DecideInput()
    {
        SoundManager.GetSePlayer().PlaySE("SE_FIX");
        // Both buttons stay disabled until the flow ends; the error dialog and the cancel path of
        // the confirmation re-enable them.
        _selectRandomName.isEnabled = false;
        _decideName.isEnabled = false;
        _inputName.text = _inputName.text;

        if (true == isValidName(_inputName.text))
        {
            SetPlayerName(_inputName.text);

        }
        else
        {
            SetNameErrorDialog();
        }
    }

    private bool isValidName(string name)
    {
        // Half-width and full-width spaces are removed before the checks, so they count neither
        // toward the limit nor as content. Example: "ab cd" becomes "abcd", length 4, which is
        // valid. An empty result, more than six characters, or any '&', '?' or '@' fails.
        string nameRemoveHankakuSpace = name.Replace(" ", string.Empty);
        string nameRemoveHankakuZenkakuSpace = nameRemoveHankakuSpace.Replace("　", string.Empty);
        
        if((nameRemoveHankakuZenkakuSpace.Contains("&"))
        ||(nameRemoveHankakuZenkakuSpace.Contains("?"))
        ||(nameRemoveHankakuZenkakuSpace.Contains("@"))){
            return false;
        }
        
        return (nameRemoveHankakuZenkakuSpace.Length > 0 && ! (nameRemoveHankakuZenkakuSpace.Length > 6));
    }

    /*==========================================================================*/
    /*!
     * @brief     プレイヤー名を決定
     */
    /*==========================================================================*/
    private void SetPlayerName(string input)
    {
        DebugUtils.Log("PlayerName = " + input, eDebugLogLevel.Verbose);
        
        string nameRemoveHankakuSpace = input.Replace(" ", string.Empty);
        string nameRemoveHankakuZenkakuSpace = nameRemoveHankakuSpace.Replace("　", string.Empty);
        // Emptiness is judged after removing spaces, but the six-character limit here counts the
        // raw input, spaces included.
        bool isCorrectName = (nameRemoveHankakuZenkakuSpace.Length > 0 && ! (input.Length > 6));
        
        if (isCorrectName == true ){
            // Proceed while the confirmation is open means Update has no case to run.
            _state = SeqState.Proceed;

            GameObject go = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);

            PanelCommonDialog panel = go.GetComponent<PanelCommonDialog>();
            
            string message = "";
            message = "玩家名\n";
            message += "「" + input + "」로\n";
            message += "没问题吗？";
            
            panel.SetCommonDialog( ( ret ) =>
                {
                    DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
                    if ( this == null )
                    {
                    	return;
                    }
                        
                    panel.Dismiss(true);
                    panel = null;
                    
                    // Confirming sends the name with proceedTutorialWithName, passing 1 and the
                    // input twice. Cancelling plays the cancel sound, re-enables the buttons and
                    // returns to NameEntry.
                    if( ret )
                    {
                        SoundManager.GetSePlayer().PlaySE("SE_FIX");
                        _nullDLIcon.SetActive(false);
                        SequenceManager.ShowProgressIcon(true);
                        
                        DataManager.accessor.proceedTutorialWithName(
                            ( t1 ) => {
                                SequenceManager.ShowProgressIcon(false);

                                if ( t1 == DP_RESULT.OK ) {
                                    _state = SeqState.Comment;

                                    _step++;

                                    // Once the server accepts the name, leftover bundle requests
                                    // are cancelled and the error mode and idle timer are reset as
                                    // in OnDisable. The input is then hidden and the drama resumes
                                    // under Comment. Any other result shows the name error dialog.
                                    if (AssetBundleManager.Get().GetLoadRequestNum() > 0)
                                    {
                                        AssetBundleManager.Get().CancelRequestAll();
                                    }

                                    AssetBundleManager.Get().SetDownloadErrorHandle(AssetBundleManager.ErrorHandleMode.QueryRetry);
                                    NativePlugin.AvoidIdleTimer(false);

                                    _nullTxtInput.SetActive(false);
                                    _tutorialDialog.SetPlayerName();
                                    _tutorialDialog.ResumeTutorialEvent();
                                } else {
                                    SetNameErrorDialog();
                                }
                            }
                        , 1, input, input);
                    }
                    else
                    {
                        SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
                        _selectRandomName.isEnabled = true;
                        _decideName.isEnabled = true;
                        _state = SeqState.NameEntry;
                    }
                },
                PanelCommonDialog.TitleType.None,
                string.Empty,
                message,
                true,
                true);
            panel.SetOKButtonTxt("是");
            panel.SetCancelButtonTxt("否");
        }
        else {
            SetNameErrorDialog();
        }
    }

    /*==========================================================================*/
    //名前が不正であるダイアログ

    private void SetNameErrorDialog()
    {
        GameObject go = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
        
        PanelCommonDialog panel = go.GetComponent<PanelCommonDialog>();
        string message;
        message = "输入的名字无法使用，\n";
        message += "请使用不含非法字符\n";
        message += "且长度不超过6个汉字的名字";
        panel.SetCommonDialog( ( ret ) =>
            {
                DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
                if ( this == null )
                {
                	return;
                }
                
                SoundManager.GetSePlayer().PlaySE("SE_FIX");
                panel.Dismiss(true);
                panel = null;
                // Dismissing resets the input to the current random name and re-enables both
                // buttons, so entry starts over.
                _inputName.text = _randomNames[_randomNameIdx];
                _tmpName = _inputName.text;
                _selectRandomName.isEnabled = true;
                _decideName.isEnabled = true;
            },
            PanelCommonDialog.TitleType.None,
            string.Empty,
            message,
            true,
            false);
            panel.SetOKButtonTxt("OK");
    }

    //名前説明用のダイアログ

    private void SetPlayerNameInfo()
    {
        GameObject go = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
        
        PanelCommonDialog panel = go.GetComponent<PanelCommonDialog>();
        
        string message = "请输入用户名（限6个字符以内）。\n\n";
        message += "名字于教学结束后\n";
        message += "可随时在菜单中变更";
        
        panel.SetCommonDialog( ( ret ) =>
                {
                    DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
                    if ( this == null )
                    {
                    	return;
                    }
                        
                    SoundManager.GetSePlayer().PlaySE("SE_FIX");
                    panel.Dismiss(true);
                    panel = null;
                    // The drama resumes only after this info dialog is closed.
                    _tutorialDialog.ResumeTutorialEvent();
                },
                PanelCommonDialog.TitleType.TextOnly,
                "■关于名字■",
                message,
                true,
                false);
        panel.SetOKButtonTxt("OK");
    }

    /*==========================================================================*/
    /*!
     * @brief     名前入力の確定
     * @param[in] inputTxt    入力文字列
     */
    /*==========================================================================*/
    void OnSubmitName( string inputTxt )
    {
        // A null or empty submission restores the last accepted name; otherwise the submitted text
        // becomes the new fallback.
        if (string.IsNullOrEmpty(inputTxt))
        {
            _inputName.text = _tmpName;
        }
        else
        {
            inputTxt = inputTxt;
            _inputName.text = inputTxt;
            _tmpName = inputTxt;
        }
    }
}
