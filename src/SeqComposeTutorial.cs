/*
 * Runs a compose tutorial as a per-frame state machine over a tutorial dialog panel and a card
 * list panel. StartTutorial creates the dialog if needed, loads the drama text for the current
 * chapter, blocks touch input, disables card list scrolling and enters WaitLoad. Update then
 * starts the event once textures are ready and chooses the compose steps for chapter 9 or the
 * result comment otherwise. While the drama is paused, the hold command recorded by
 * HoldTutorialDrama tells Update or OnTapGUI which panel change or tap resumes it.
 * DisableInputExcept moves one collider forward in z and OnTapGUI puts back its saved depth, so
 * both share _activeCollider and _colliderDepth.
 */
using UnityEngine;


/*==========================================================================*/
/*!
/* @brief     Tutorial - Compose(Drama9)
/*==========================================================================*/
public class SeqComposeTutorial : MonoBehaviour
{
    /*--------------------------------------------------------------------------*/
    /*!
     * @brief     引数
     */
    /*--------------------------------------------------------------------------*/
    public PanelCardList _panelCardList;
    /// <summary>
    /// Colliders that DisableInputExcept can move forward; each one's original z center is written
    /// back on the next tap.
    /// </summary>
    public BoxCollider _colliderBaseFrame;
    public BoxCollider _colliderResFrame;
    public BoxCollider _colliderDecideResBtn;
    public BoxCollider _colliderExecBtn;

    /*==========================================================================*/
    /* データメンバ宣言                                                         */
    /*==========================================================================*/
    private PanelTutorialDialog _panelTutorial = null;
    /// <summary>
    /// _isHolding and _holdCommand are set together by HoldTutorialDrama and cleared together once
    /// the awaited condition is met; Update and OnTapGUI compare _holdCommand against fixed strings
    /// such as "CardListIn" or "UserInput".
    /// </summary>
    private bool _isHolding = false;
    private string _holdCommand;
    /// <summary>
    /// The collider currently moved to z -20, and the z its center had before that move.
    /// </summary>
    private BoxCollider _activeCollider = null;
    private float _colliderDepth = 0;
    /// <summary>
    /// False for the first pass through card selection, so the first close of the card list returns
    /// to Tutorial_Compose and the second one moves on to ExecCompose.
    /// </summary>
    private bool _isBaseDecided = false;

    /// <summary>
    /// None and Max come after DramaEnd in the enum, so the early return in Update skips them until
    /// StartTutorial sets WaitLoad.
    /// </summary>
    private TutorialSeqState _state = TutorialSeqState.None;
    public enum TutorialSeqState : int
    {
        WaitLoad=0,             // ドラマデータロード待ち状態
        Tutorial_Compose,       // ドラマによる錬成フレーム選択時
        Tutorial_CardSelect,    // ドラマによるカード選択時
        ExecCompose,            // 錬成実行時
        ResultComment,          // 錬成結果チュートリアル
        DramaEnd,               // ドラマ終了時
        None,
        Max,
    }

    /*--------------------------------------------------------------------------*/
    /*!
     * @brief     ポインタ表示位置指定用コマンド一覧表
     */
    /*--------------------------------------------------------------------------*/
    private enum PointCommand : int
    {
        /// <summary>
        /// Keyword strings are parsed into these names; Error stands for any string Enum.Parse
        /// rejects, and no switch case handles it.
        /// </summary>
        Error = -1,
        BaseFrame = 0,
        ResourceFrame,
        BaseCard,
        ResourceCard,
        DecideResourceBtn,
        ExecButton,
        Max,
    }

    /*--------------------------------------------------------------------------*/
    /*!
     * @brief     ストーリーシーケンスからのコマンド一覧表
     */
    /*--------------------------------------------------------------------------*/
    private enum TutorialCommand : int
    {
        /// <summary>
        /// Same parsing scheme as PointCommand; Error covers rejected strings and triggers nothing.
        /// </summary>
        Error = -1,
        HidePanel = 0,
        ShowResourceCard,
        Max,
    }

    /*==========================================================================*/
    /*!
     * @brief     初期化
     */
    /*==========================================================================*/
    protected void Awake()
    {
        _panelTutorial = null;
        _isHolding = false;
        _holdCommand = string.Empty;

        _activeCollider = null;
        _colliderDepth = 0;

        _state = TutorialSeqState.None;
        _isBaseDecided = false;
    }

    /*==========================================================================*/
    /*!
     * @brief     更新処理
     */
    /*==========================================================================*/
    protected void Update()
    {
        // DramaEnd, None and Max all stop per-frame work, which also keeps Update from using
        // _panelTutorial before StartTutorial has created it.
        if (_state >= TutorialSeqState.DramaEnd)
        {
            return;
        }

        switch (_state)
        {
        case TutorialSeqState.WaitLoad:
            // Polls every frame until the dialog's textures are ready; chapter 9 runs the compose
            // walkthrough, and any other chapter goes straight to ResultComment, which only waits
            // for the dialog to end.
            if (_panelTutorial.IsTextureReady())
            {
                _panelTutorial.StartEvent( this.gameObject );
                int drama = TutorialManager.GetCurrentChapterNo();
                if (drama == 9)
                {
                    _state = TutorialSeqState.Tutorial_Compose;
                }
                else
                {
                    _state = TutorialSeqState.ResultComment;
                }
            }
            break;

        case TutorialSeqState.Tutorial_Compose:
            // Both conditions must hold: the drama has paused on "CardListIn" and the card list
            // reports it is in. Only then is the hold cleared, the state moved to card selection
            // and the drama resumed; otherwise the state stays put.
            if (_isHolding == true && _holdCommand == "CardListIn")
            {
                if (_panelCardList.IsPanelIn())
                {
                    _isHolding = false;
                    _holdCommand = string.Empty;
                    _state = TutorialSeqState.Tutorial_CardSelect;

                    _panelTutorial.ResumeTutorialEvent();
                }
            }
            break;

        case TutorialSeqState.Tutorial_CardSelect:
            // Mirrors the case above for the list closing. Example: on the first close
            // _isBaseDecided is false, so it becomes true and the state returns to
            // Tutorial_Compose for a second selection pass; on the second close the state goes to
            // ExecCompose.
            if (_isHolding == true && _holdCommand == "CardListOut")
            {
                if (_panelCardList.IsPanelIn() == false)
                {
                    _isHolding = false;
                    _holdCommand = string.Empty;
                    if ( _isBaseDecided )
                    {
                        _state = TutorialSeqState.ExecCompose;
                    }
                    else
                    {
                        _isBaseDecided = true;
                        _state = TutorialSeqState.Tutorial_Compose;
                    }

                    _panelTutorial.ResumeTutorialEvent();
                }
            }
            break;

        case TutorialSeqState.ResultComment:
            // DramaEnd is set before the chapter advances and the sequence changes to Map, so
            // later frames return early.
            if (_panelTutorial.IsEnd())
            {
                _state = TutorialSeqState.DramaEnd;
                TutorialManager.NextChapter();
                SequenceManager.ChangeSequence("Map");
            }
            break;
        }

        // ---DEBUG---
        if (Input.GetKeyDown(KeyCode.D))
        {
            int drama = TutorialManager.GetCurrentChapterNo();
            DebugUtils.Log("_holdCommand = " + _holdCommand + ", DramaChapterNo = "
                        + drama + "TutStep = " + TutorialManager.GetCurrentTutorialStep(), eDebugLogLevel.Verbose);
        }
    }

    /*==========================================================================*/
    /*!
     * @brief     チュートリアルドラマ開始
     */
    /*==========================================================================*/
    public void StartTutorial()
    {
        DebugUtils.Log("StartComposeTutorial()", eDebugLogLevel.Verbose);
        // The dialog prefab is created only once, as a child of this object; later calls reuse it.
        if (_panelTutorial == null)
        {
            GameObject obj2 = null;
            obj2 = NGUITools.AddChild(this.gameObject, Resources.Load("2D/Prefab/Tutorial/Panel_Tutorial") as GameObject);
            _panelTutorial = obj2.GetComponent<PanelTutorialDialog>();
        }

        //>> ストーリー読み込み
		string filename = "main0-Dv01";
		TextAsset textScn = Resources.Load("Data/Drama/" + filename) as TextAsset;
        int chapter = TutorialManager.GetCurrentChapterNo();
        _panelTutorial.LoadDramaData(textScn.text, chapter.ToString());

        // Input stays blocked from here on; DisableInputExcept later moves the center of a single
        // collider to z -20.
        _panelTutorial.EnableTouchBlock(true);
        _panelCardList.DisableScrollList(true);

        // WaitLoad is set last, so Update starts polling texture readiness only after the drama
        // data has been loaded.
        _state = TutorialSeqState.WaitLoad;
    }

    /*==========================================================================*/
    /*!
     * @brief     ストーリーシーケンスからコマンドを受け取る
     */
    /*==========================================================================*/
    void SequenceCommand(object param)
    {
        // The parameter is cast to string, so any other type throws InvalidCastException. A null
        // or unknown name becomes Error, because ArgumentNullException derives from
        // ArgumentException, and does nothing; numeric strings also parse, for example "0" to
        // HidePanel.
        string cmd = (string)param;

        DebugUtils.Log("===============================SequenceCommand:" + cmd, eDebugLogLevel.Verbose);

        TutorialCommand key;
        try { key = (TutorialCommand)System.Enum.Parse(typeof(TutorialCommand), cmd); }
        catch (System.ArgumentException) { key = TutorialCommand.Error; }
        switch (key)
        {
        case TutorialCommand.HidePanel:
            _panelTutorial.HidePanel();
            break;

        case TutorialCommand.ShowResourceCard:
            // Index 4 is the same card item that DisableInputExcept uses for ResourceCard.
            _panelCardList.SetFocus(4);
            break;
        }
    }

    /*==========================================================================*/
    /*!
     * @brief     ユーザアクションに関するイベント
     */
    /*==========================================================================*/
    public void OnTapGUI()
    {
        // Taps that come before StartTutorial has created the dialog are ignored.
        if (_panelTutorial == null)
        {
            return;
        }

        DebugUtils.Log("SeqComposeTutorial.OnTapGUI()", eDebugLogLevel.Verbose);

        _panelTutorial.HidePanel();

        // Writes back the z saved by DisableInputExcept. _activeCollider is not cleared, so a
        // second tap writes the same saved value again.
        if (_activeCollider != null)
        {
            Vector3 pos = _activeCollider.center;
            pos.z = _colliderDepth;
            _activeCollider.center = pos;
        }

        if (_isHolding == true)
        {
            // A tap releases only two holds: "SelectResource" during card selection and
            // "UserInput" during ExecCompose; any other held command stays held.
            if (_state == TutorialSeqState.Tutorial_CardSelect && _holdCommand == "SelectResource")
            {
                _isHolding = false;
                _holdCommand = string.Empty;
                _panelTutorial.ResumeTutorialEvent();
            }
            else if (_state == TutorialSeqState.ExecCompose && _holdCommand == "UserInput")
            {
                _isHolding = false;
                _holdCommand = string.Empty;
                _panelTutorial.ResumeTutorialEvent();

                // If resuming reached the end of the drama, the chapter advances here, but unlike
                // ResultComment the sequence is not changed.
                if (_panelTutorial.IsEnd())
                {
                    _state = TutorialSeqState.DramaEnd;
                    TutorialManager.NextChapter();
                }
            }
        }
    }

    /*==========================================================================*/
    /*!
     * @brief     ポインタ表示位置指定
     * @param[in] keyword        コマンド文字列
     * @retval    none
     */
    /*==========================================================================*/
    private void SetPointerIcon(string keyword)
    {
        DebugUtils.Log("SetPointerIcon: " + keyword, eDebugLogLevel.Verbose);

        // An unknown keyword leaves pos at zero with reverse false, so the pointer is still set,
        // at the origin. Example: "BaseFrame" gives (-380, 100) with reverse true.
        Vector2 pos = Vector2.zero;
        bool reverse = false;

        PointCommand key;
        try { key = (PointCommand)System.Enum.Parse(typeof(PointCommand), keyword); }
        catch (System.ArgumentException) { key = PointCommand.Error; }
        switch (key)
        {
        case PointCommand.BaseFrame:
            pos.x = -380;
            pos.y = 100;
            reverse = true;
            break;

        case PointCommand.ResourceFrame:
            pos.x = 120;
            pos.y = 100;
            break;

        case PointCommand.BaseCard:
            pos.x = -290;
            pos.y = 50;
            break;

        case PointCommand.ResourceCard:
            pos.x = 40;
            pos.y = 50;
            break;

        case PointCommand.DecideResourceBtn:
            pos.x = 380;
            pos.y = -40;
            break;

        case PointCommand.ExecButton:
            pos.x = 125;
            pos.y = -240;
            break;
        }

        _panelTutorial.SetPointer(pos, reverse, false, false);
    }

    /*==========================================================================*/
    /*!
     * @brief     ユーザインプットイベント設定
     * @param[in] keyword        コマンド文字列
     * @retval    none
     */
    /*==========================================================================*/
    private void DisableInputExcept(string keyword)
    {
        PointCommand key;
        try { key = (PointCommand)System.Enum.Parse(typeof(PointCommand), keyword); }
        catch (System.ArgumentException) { key = PointCommand.Error; }

        // Reset first, so an unmatched keyword or a missing card item leaves no collider selected
        // and OnTapGUI then restores nothing.
        _activeCollider = null;
        _colliderDepth = 0;

        GameObject tgtObj = null;
        switch (key)
        {
        case PointCommand.BaseFrame:
            _activeCollider = _colliderBaseFrame;
            break;

        case PointCommand.ResourceFrame:
            _activeCollider = _colliderResFrame;
            break;

        case PointCommand.BaseCard:
            // Card keywords take list item 0 or 4 and use its BoxCollider; if the item is missing,
            // the selection stays empty.
            tgtObj = _panelCardList.GetCardItem(0);
            if (tgtObj == null)
            {
            	break;
            }

            _activeCollider = tgtObj.GetComponent<BoxCollider>();
            break;

        case PointCommand.ResourceCard:
            tgtObj = _panelCardList.GetCardItem(4);
            if (tgtObj == null)
            {
            	break;
            }

            _activeCollider = tgtObj.GetComponent<BoxCollider>();
            break;

        case PointCommand.DecideResourceBtn:
            _activeCollider = _colliderDecideResBtn;
            break;

        case PointCommand.ExecButton:
            _activeCollider = _colliderExecBtn;
            break;
        }

        // Saves the original z and then moves the center to -20. Example: a center z of 0 becomes
        // -20 here and goes back to 0 in OnTapGUI.
        if (_activeCollider != null)
        {
            Vector3 pos = _activeCollider.center;
            _colliderDepth = pos.z;
            pos.z = -20.0f;
            _activeCollider.center = pos;
        }
    }

    /*==========================================================================*/
    /*!
     * @brief     チュートリアルドラマ一時中止
     * @param[in] cmd    レスポンス待ち対象コマンド
     * @retval    none
     */
    /*==========================================================================*/
    private void HoldTutorialDrama(string cmd)
    {
        DebugUtils.Log("HoldTutorialDrama( " + cmd + " )", eDebugLogLevel.Verbose);
        // Records the response that Update or OnTapGUI must see before the drama resumes; a new
        // call replaces any earlier hold.
        _isHolding = true;
        _holdCommand = cmd;
        DebugUtils.Log("_state = " + _state.ToString(), eDebugLogLevel.Verbose);
    }
}
