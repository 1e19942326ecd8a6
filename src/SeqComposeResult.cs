/*
 * Runs the screen shown after a compose. Start reads the compose result, works out which follow-up
 * effects are due, and begins loading the card texture, the whole-body texture and the weapon
 * models. Update moves a state machine from WaitLoad through the card effect and the compose
 * result. The tap handler skips running effects, or in Wait calls GoNextEffect. GoNextEffect
 * serves the pending flags in priority order, and each Start method clears its own flag, so
 * successive steps work through them until ExitSequence switches to the "Compose" sequence.
 * _counter holds off taps for the first half second of each state.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 合成演出と合成終了後の演出をまとめて表示するクラス
/// </summary>
public class SeqComposeResult : MonoBehaviour
{
    // リザルト
    public Camera _cam2d;                           // 2Dカメラ
    public PanelComposeEffect _composeEffect;       // 合成演出を表示するパネル
    /// <summary>
    /// This and _nullWeaponUp are the parents under which the level-up panel, the weapon effect and
    /// the failure dialog are instantiated.
    /// </summary>
    public GameObject _nullCharaLvUp;               // キャラレベルアップの演出を表示するnull
    public GameObject _nullWeaponUp;                // 武器強化演出を表示するnull

    // シーケンスのタイプ
    private enum SeqState
    {
        /// <summary>
        /// The order of these states matters: Update and the tap handler treat any value at or
        /// above Done as finished, and ExitSequence sets Max.
        /// </summary>
        WaitLoad = 0,       // リソースのロード待ち
        CardEffect,         // ドキドキエフェクトを表示中
        ComposeResult,      // 合成結果を表示中
        Wait,               // ボタン入力待ち（if you need）
        CharaLvUp,          // キャラクターのレベルアップ結果を表示する
        WeaponLvUp,         // 武器が強化されたから演出を表示する
        /// <summary>
        /// Update has no case for this state, and taps fall to the default branch. Only the failure
        /// dialog's button moves on from here.
        /// </summary>
        WeaopnLvUpFailed,   // 武器強化失敗を表示する
        Done,
        Max,
    }
    
    private PanelLvUpChara _panelCharaLvUp;
    private PanelWeaponEffect _panelWeaponEffect;
    private PanelCommonDialog _commonDialog;
    
    private SeqState _state;                    // 現状態
    private bool _isCardTexReady;
    private bool _isCharaWholeReady;
    private float _counter;
    /// <summary>
    /// A tap is ignored until _counter reaches this value. For example, a tap 0.3 s after
    /// StartResult does nothing, and one at 0.6 s skips the result animation.
    /// </summary>
    private readonly float _effectWaitTime = 0.5f;     // エフェクトが開始してからタッチ判定有効になるまでの時間
    private CharaResultInfo _charaResult;
    private bool _isCharaLvUp;
    private bool _isWeaponChanged;
    private bool _isWeaponUp;
    private bool _isWeaponUpFailed;

    /// <summary>
    /// This is true while the weapon models requested in CheckLvUp are loading. GoNextEffect will
    /// not start the weapon effect until CheckBundleLoadNum clears it.
    /// </summary>
    private bool _isModelLoading;
    public static int _resourceCharaNum = 0;
    public static int[] _resourceCharaRarity = new int[10];

    /// <summary>
	/// Awake this instance.
	/// </summary>
	void Awake()
	{
        _panelCharaLvUp = null;
        _panelWeaponEffect = null;
        _charaResult = null;
	}
	
	/// <summary>
	/// Start this instance.
	/// </summary>
    void Start()
    {

        _state = SeqState.WaitLoad;
        // The -1 has no effect on timing: _counter is not advanced during WaitLoad, and it is
        // reset to 0 when loading finishes.
        _counter = -1.0f;

        _isCharaLvUp = false;
        _isWeaponChanged = false;
        _isWeaponUp = false;
        _isWeaponUpFailed = false;

        _charaResult = DataManager.user.player.composeInfo;

        // Must run after _charaResult is set, because it reads prev and now from it. It must also
        // run before the check at 912, which uses the flags it sets.
        CheckLvUp();

        //ドキドキエフェクトに渡すテクスチャのロード開始
        _isCardTexReady = false;
        LoadCardTexture();

        //情報表示パネルに渡すキャラ画像のロード開始
        _isCharaWholeReady = true;
        // The whole-body texture is loaded only when a later panel will show it. Otherwise its
        // ready flag is true at once, and WaitLoad waits only for the card texture.
        if (_isCharaLvUp || _isWeaponUp || _isWeaponChanged)
        {
            _isCharaWholeReady = false;
            LoadCharaWholeTexture();
        }
    }

    /// <summary>
	/// Update this instance.
	/// </summary>
    void Update()
    {
        if (_state >= SeqState.Done)
        {
            return;
        }

        // Freezing the counter while loading makes the tap delay count from the start of the
        // effect, not from the start of the scene.
        if (_state != SeqState.WaitLoad)
        {
            _counter += Time.deltaTime;
        }

        switch (_state)
        {
            case SeqState.WaitLoad:
                if (_isCardTexReady && _isCharaWholeReady)
                {
                    _composeEffect.StartEffect();
                    _counter = 0.0f;

                    // The transition is finished, and the card effect started, only once both
                    // textures are ready.
                    SequenceManager.FinishTransition();
                    _state = SeqState.CardEffect;
                }
                break;

            case SeqState.CardEffect:
                if (_composeEffect.IsEffectDone())
                {
                    // StartResult chooses between the ComposeResult state and going straight to
                    // GoNextEffect.
                    StartResult();
                }
                break;

            case SeqState.ComposeResult:
                if (_composeEffect.IsResultDone())
                {
                    _state = SeqState.Wait;
                    SequenceManager.ShowTouchPlease(true);
                }
                break;

            // After the level-up panel, GoNextEffect runs as soon as the panel reports done, with
            // no Wait step. Taps in this state hit the default branch.
            case SeqState.CharaLvUp:
                if (_panelCharaLvUp.IsDone())
                {
                    GoNextEffect();
                }
                break;

            // Unlike the level-up panel, the weapon effect stops in Wait and needs a tap to go on.
            case SeqState.WeaponLvUp:
                if (_panelWeaponEffect.IsEffectDone())
                {
                    _state = SeqState.Wait;
                    SequenceManager.ShowTouchPlease(true);
                }
                break;
        }
    }

    //----------------------------------------------------------------
    /// <summary>
    /// イベントハンドラの登録
    /// </summary>
    void OnEnable()
    {
        // Subscribing on enable and unsubscribing on disable keeps handlers from piling up.
        // Delegate removal matches by target and method, so the new delegate instance removes the
        // earlier one.
        FingerGestures.OnFingerTap += new FingerGestures.FingerTapEventHandler(ComposeResult_OnFingerTap);
    }

    //----------------------------------------------------------------
    /// <summary>
    /// イベントハンドラの削除
    /// </summary>
    void OnDisable()
    {
        FingerGestures.OnFingerTap -= new FingerGestures.FingerTapEventHandler(ComposeResult_OnFingerTap);
    }

    //----------------------------------------------------------------
    /// <summary>
    /// レベルアップ、武器強化判定
    /// </summary>
    void CheckLvUp()
    {
        CharaLvInfo prev = _charaResult.prev;
        CharaLvInfo now = _charaResult.now;
        _isCharaLvUp = false;
        // A level-up is flagged when either the level or the maximum level rose. For example,
        // prev.lv 10 and now.lv 12 gives true.
        if ((now.lv - prev.lv >0) || (now.maxlv - prev.maxlv) > 0)
        {
            _isCharaLvUp = true;
        }

        _isWeaponChanged = false;
        _isWeaponUp = false;
        _isWeaponUpFailed = false;
        if (prev.weaponid != now.weaponid)
        {
            _isWeaponChanged = true;
        }

        // A weapon upgrade is flagged when any one of the three option values rose.
        if (prev.attackOpt < now.attackOpt ||
            prev.criticalOpt < now.criticalOpt ||
            prev.guardOpt < now.guardOpt)
        {
            _isWeaponUp = true;
        }

        // When SeqCompose._weaponReinforce is set but no option rose, the failure dialog is
        // queued.
        if (SeqCompose._weaponReinforce && !_isWeaponUp)
        {
            _isWeaponUpFailed = true;
        }

        //--- 武器に変化があったら武器モデルロード
        if (_isWeaponChanged || _isWeaponUp)
        {
            //武器をはずしていたら変化前の武器もロード
            if (prev.weaponid != now.weaponid)
            {
                CharacterFactory.LoadWeapon(prev.weaponid, false, false);
            }
            CharacterFactory.LoadWeapon(now.weaponid, false, false);
            _isModelLoading = true;
            // The coroutine is started by name. It clears _isModelLoading once the bundle manager
            // has no load requests left.
            StartCoroutine("CheckBundleLoadNum");
        }
        else
        {
            _isModelLoading = false;
        }
    }

    //----------------------------------------------------------------
    /// <summary>
    /// 合成のカード演出に渡す画像ロード
    /// </summary>
    void LoadCardTexture()
    {
        AssetBundleManager assetManager = AssetBundleManager.Get();

        // テクスチャ
        string bundleNameTex = "Bundle/Card_OrgSize";
        // The {0:D5} format pads the ID to five digits, so ID 42 requests "cha_2d_card_00042".
        string targetNameTex = string.Format("cha_2d_card_{0:D5}", _charaResult.charaID);
        assetManager.LoadRequest(typeof(Texture2D), bundleNameTex, targetNameTex);
        // Both texture loads share the LoadTexture coroutine, which tells them apart by "card" in
        // the asset name.
        StartCoroutine("LoadTexture", targetNameTex);
    }

    //----------------------------------------------------------------
    /// <summary>
    /// 情報表示パネルに渡すキャラ画像のロード
    /// </summary>
    void LoadCharaWholeTexture()
    {
        AssetBundleManager assetManager = AssetBundleManager.Get();

        // テクスチャ
        string bundleNameTex = "Bundle/Trimmed_Whole";
        string targetNameTex = string.Format("cha_2d_whole_{0:D5}", _charaResult.charaID);
        assetManager.LoadRequest(typeof(Texture2D), bundleNameTex, targetNameTex);
        StartCoroutine("LoadTexture", targetNameTex);
    }

    //----------------------------------------------------------------
    /// <summary>
    /// 合成リザルトを開始して、次演出にいけるなら進める
    /// </summary>
    void StartResult()
    {
        DebugUtils.Log("ComposeResult.StartResult()", eDebugLogLevel.Verbose);

        // If the result display ends at once, the sequence goes straight to the next effect
        // without a Wait step.
        _composeEffect.StartResult(_charaResult.prev, _charaResult.now);

        if (_composeEffect.IsResultDone())
        {
            GoNextEffect();
        }
        else
        {
            _state = SeqState.ComposeResult;
            _counter = 0.0f;
        }
    }
    
    //----------------------------------------------------------------
    /// <summary>
    /// キャラレベルアップ演出開始
    /// </summary>
    void StartCharaLvUp()
    {
        DebugUtils.Log("ComposeResult.StartCharaLvUP()", eDebugLogLevel.Verbose);

        _composeEffect.gameObject.SetActive(false);

        // The panel is created once and kept, so StartWeaponLvUp can reuse it.
        if (null == _panelCharaLvUp)
        {
            GameObject bundleObj = Resources.Load("2D/Prefab/Common/Panel_LvUpChara") as GameObject;
            GameObject obj = NGUITools.AddChild(_nullCharaLvUp, bundleObj);
            _panelCharaLvUp = obj.GetComponent<PanelLvUpChara>();
        }
        _panelCharaLvUp.SetLevelUpInfo(_charaResult);

        _state = SeqState.CharaLvUp;
        _counter = 0.0f;
        // Clearing the flag means the next GoNextEffect moves on to the weapon or exit branches.
        _isCharaLvUp = false;
    }

    void StartWeaponLvUp()
    {
        DebugUtils.Log("ComposeResult.StartWeaponLvUp()", eDebugLogLevel.Verbose);

        _composeEffect.gameObject.SetActive(false);

        // This stays true only when StartCharaLvUp already created the level-up panel. The value
        // is passed to the weapon effect's Initialize.
        bool preLoaded = true;

        // 情報パネルの表示
        if (null == _panelCharaLvUp)
        {
            GameObject bundleObj = Resources.Load("2D/Prefab/Common/Panel_LvUpChara") as GameObject;
            GameObject obj = NGUITools.AddChild(_nullCharaLvUp, bundleObj);
            _panelCharaLvUp = obj.GetComponent<PanelLvUpChara>();
            preLoaded = false;
        }
        // The info panel is hidden and only the character texture is shown behind the weapon
        // effect.
        _panelCharaLvUp.HideInfoPanel();
        _panelCharaLvUp.SetCharaTex(_charaResult.charaTex);

        // エフェクトの表示
        if (null == _panelWeaponEffect)
        {
            GameObject bundleObj = Resources.Load("2D/Prefab/Compose/Null_WeaponUp") as GameObject;
            GameObject obj = NGUITools.AddChild(_nullWeaponUp, bundleObj);
            _panelWeaponEffect = obj.GetComponent<PanelWeaponEffect>();
        }

        _panelWeaponEffect.Initialize(_cam2d, _charaResult, preLoaded);

        _state = SeqState.WeaponLvUp;
        _counter = 0.0f;

        _isWeaponChanged = false;
        _isWeaponUp = false;
    }

    void StartWeaponFailInfo()
    {
        DebugUtils.Log("ComposeResult.StartWeaponFailInfo()", eDebugLogLevel.Verbose);

        // The weapon model is hidden only if a weapon effect was shown earlier in this sequence.
        if (null != _panelWeaponEffect)
        {
            _panelWeaponEffect.HideModel(true);
        }
        
        GameObject bundleObj = Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject;
        GameObject obj = NGUITools.AddChild(_nullWeaponUp, bundleObj);
        _commonDialog = obj.GetComponent<PanelCommonDialog>();
        _commonDialog.SetCommonDialog(
            (ret) =>
            {
                DebugUtils.Assert(this != null, "在Lambda演算中对象无效");

                // For a destroyed MonoBehaviour, Unity's overloaded == reports null, so a late
                // callback after the object is gone returns without touching the dialog.
                if (this == null) { return; }

                // The dialog is dismissed and the reference cleared before ExitSequence changes
                // the sequence.
                _commonDialog.Dismiss();
                _commonDialog = null;

                SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
                ExitSequence();
            },
            PanelCommonDialog.TitleType.Texture, "com_gui_Caption_Fail","武器强化失败",
            true, false
        );
        _commonDialog.SetOKButtonTxt("OK");
        
        _state = SeqState.WeaopnLvUpFailed;
        _counter = 0.0f;
        // Clearing the flag keeps GoNextEffect from opening a second failure dialog.
        _isWeaponUpFailed = false;
    }

    /// <summary>
    /// 演出状態を切り替える
    /// </summary>
    void GoNextEffect()
    {
        DebugUtils.Log("ComposeResult.GoNextEffect(): _isCharaLvUp = " + _isCharaLvUp.ToString() + ", _isWeaponUpFailed = " + _isWeaponUpFailed.ToString() + ", _isWeaponUp = " + _isWeaponUp.ToString() + ", _isWeaponChanged = " + _isWeaponChanged.ToString(), eDebugLogLevel.Verbose);
        SequenceManager.ShowTouchPlease(false);
        // Priority order: level-up, then weapon change or upgrade, then weapon failure, then exit.
        // For example, with a level-up and a weapon upgrade, the level-up panel plays first and
        // the weapon effect follows when the panel is done.
        if (_isCharaLvUp)
        {
            StartCharaLvUp();
        }
        else if (_isWeaponChanged || _isWeaponUp)
        {
            // While models are still loading, this returns without changing state, so a later call
            // retries, such as the next tap in Wait.
            if (!_isModelLoading)
            {
                StartWeaponLvUp();
            }
        }
        else if (_isWeaponUpFailed)
        {
            StartWeaponFailInfo();
        }
        else
        {
            ExitSequence();
        }
    }

    /// <summary>
    /// シーケンスを終了させる
    /// </summary>
    void ExitSequence()
    {
        //今演出が終わったら完了するようフラグを立てる
        DebugUtils.Log("SeqComposeResult.ExitSequence()", eDebugLogLevel.Verbose);
        // Max stops Update and the tap handler, because both check for values at or above Done.
        _state = SeqState.Max;
        if (null != _panelCharaLvUp)
        {
            _panelCharaLvUp.enabled = false;
        }

        SequenceManager.ChangeSequence("Compose");
    }
    
    /// <summary>
    /// 画面タップイベント
    /// </summary>
    private void ComposeResult_OnFingerTap(int fingerIndex, Vector2 fingerPos)
    {
        DebugUtils.Log("ComposeResult_OnFingerTap: _state = " + _state.ToString() + ", _counter = " + _counter.ToString(), eDebugLogLevel.Verbose);

        // Taps do nothing while textures load and after the sequence has ended.
        if (_state == SeqState.WaitLoad || _state >= SeqState.Done)
        {
            return;
        }

        //早送り・スキップ
        if (_counter < _effectWaitTime)
        {
            return;
        }

        switch (_state)
        {
            case SeqState.CardEffect:
                //ドキドキエフェクト中だったらカード合成演出へ
                _composeEffect.StopEffect();
                StartResult();
                break;

            case SeqState.ComposeResult:
                //カード合成演出中だったら遷移できるようにする
                _composeEffect.StopResult();
                SequenceManager.ShowTouchPlease(true);
                _state = SeqState.Wait;
                break;

            case SeqState.WeaponLvUp:
                //武器強化演出中だったら遷移できるようにする
                _panelWeaponEffect.StopResult();
                SequenceManager.ShowTouchPlease(true);
                _state = SeqState.Wait;
                break;

            case SeqState.Wait:
                // All sound effects are stopped before moving to the next effect.
                SoundManager.GetSePlayer().StopAll();
                GoNextEffect();
                break;

            default:
                break;
        }
    }

    //----------------------------------------------------------------
    /// <summary>
    /// 演出用キャラ画像ロード
    /// </summary>
    /// <param name="texName">Tex name.</param>
    IEnumerator LoadTexture(string texName)
    {
        AssetBundleManager bundleManager = AssetBundleManager.Get();
        Texture2D tex = null;

        // Polls once per frame until the bundle manager returns the texture. If it never does, the
        // ready flag stays false and WaitLoad keeps waiting.
        while (tex == null)
        {
            tex = bundleManager.GetObject(typeof(Texture2D), texName, null) as Texture2D;
            yield return null;
        }

        // The asset names are either "cha_2d_card_..." or "cha_2d_whole_...", so "card" chooses
        // the destination.
        if (texName.Contains("card"))
        {
            //ドキドキエフェクトへ
            _composeEffect.SetCardTexture(tex);
            _isCardTexReady = true;
        }
        else
        {
            //情報表示パネルへ
            _charaResult.charaTex = tex;
            _isCharaWholeReady = true;
        }
        
        yield return null;
    }

    //----------------------------------------------------------------
    /// <summary>
    /// モデルロード待ち
    /// </summary>
    IEnumerator CheckBundleLoadNum()
    {
        AssetBundleManager bundleManager = AssetBundleManager.Get();

        // Starting at 1 makes the loop query at least once. It ends only when the manager reports
        // zero pending requests of any kind, not just for the weapons.
        int num = 1;
        while (num > 0)
        {
            num = bundleManager.GetLoadRequestNum();
            yield return null;
        }

        _isModelLoading = false;
        
        yield return null;
    }
}
