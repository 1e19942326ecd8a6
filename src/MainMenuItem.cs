/*
 * Drives one entry of a menu list using the same three-state frame scheme, with touchability tied
 * to state: SetMenuState turns off the button offset and makes Select return early for Disable
 * items, and for Current items when called as a quest. SetEpisode and SetQuest fill in the label,
 * state and drama icon; quests get a numbered heading. SetEffect spawns an effect prefab and
 * applies a state change either at once or when the countdown in Update ends, playing a clear
 * sound when the new state is Active.
 */
using UnityEngine;

/// <summary>
/// メニューアイテム
/// </summary>
public class MainMenuItem : MonoBehaviour
{
    /// <summary>
    /// ボタンメニュー状態
    /// </summary>
    public enum MenuState
    {
        /// <summary>
        /// Each value indexes _menuFrameName, so the enum order must match the array order.
        /// </summary>
        Active,     
        Current,    
        Disable,    

        /// <summary>
        /// Max means "no state": both state fields start at Max, and SetMenuState ignores it.
        /// </summary>
        Max,        
    }
    /// <summary>
    /// ボタンメニュー状態別のフレーム名
    /// </summary>
    public static readonly string[] _menuFrameName = 
    {
        /*[MenuState.Active]*/  "main_gui_sel_box_01a",
        /*[MenuState.Current]*/ "main_gui_sel_box_01c",
        /*[MenuState.Disable]*/ "main_gui_sel_box_01b",
    };


    public UISprite     _btnSprite;             // ボタンスプライトの親客体
    public UILabel      _txtLabel;              // ラベル
    public GameObject   _nullDramaIcon;         // 演劇アイコン

    private UIButtonOffset  _btnOffset;         // ボタン拡縮設定
    private PanelScenarioBase _parent;          // 親パネル

    private int             _myIndex;           // 自分のインデックス
    private int             _questID;           // 自分のクエストのID ( クエスト、イベント専用 )
    /// <summary>
    /// Set to false by SetMenuState for Disable, and for Current when isQuest is true; Select does
    /// nothing while it is false.
    /// </summary>
    private bool            _isActive;          // クリック・タッチを有効にするかどうか

    private GameObject      _effectObj;         // エフェクトゲームオブジェクト
    private Animation       _effectAnim;        // エフェクトの種類
    private bool            _isEffectPlaying;   // エフェクト演出中フラグ
    private float           _delay;             // エフェクト演出開始までの遅延時間
    
    private MenuState       _currentState;      // 現在の状態
    private MenuState       _changeState;       // 演出後に変更する状態

    void Awake()
    {
        _btnOffset = base.gameObject.GetComponent<UIButtonOffset>();

        _myIndex = 0;
        _questID = 0;
        // Items start out touchable until a state is set.
        _isActive = true;

        _effectObj = null;
        _isEffectPlaying = false;

        _currentState = MenuState.Max;
        _changeState = MenuState.Max;
    }

    void Start()
    {
    }

    void Update()
    {
        // エフェクト演出の管理
        if (_isEffectPlaying)
        {
            // The countdown uses frame time. When it runs out, the state is applied with isQuest
            // true, so a delayed change to Current leaves the item untouchable.
            if (_delay > 0.0f)
            {
                _delay -= Time.deltaTime;
                if (_delay <= 0.0f)
                {
                    _effectObj.SetActive(true);
                    SetMenuState(_changeState, true);

                    if (_changeState == MenuState.Active)
                    {
                        if (DataManager.episode.isLastEpisode(_questID))
                        {
                            SoundManager.GetSePlayer().PlaySE("SE_QUEST_CLEAR_LAST");
                        }
                        else
                        {
                            SoundManager.GetSePlayer().PlaySE("SE_QUEST_CLEAR");
                        }
                    }

                    // Clears the pending change so it is applied only once.
                    _changeState = MenuState.Max;
                }
            }
            else if (!_effectAnim.isPlaying)
            {
                // Once the delay has passed and the animation has stopped, the effect is removed
                // and IsEffectEnd returns true.
                _effectObj.SetActive(false);
                Destroy(_effectObj);
                _effectObj = null;
                _effectAnim = null;
                _isEffectPlaying = false;
            }
        }
    }

    /// <summary>
    /// 初期設定
    /// </summary>
    public void InitMenuItem( PanelScenarioBase parent )
    {
        // Select calls into _parent, so this must run before the item can be touched.
        _parent = parent;
    }

    /// <summary>
    /// エピソード用メニューセット
    /// </summary>
    public void SetEpisode( int              idx,
                            EpisodeInfo      info,
                            MainMenuItem.MenuState state )
    {
        if (info == null)
        {
            // With null info the item keeps its earlier index, label, state and quest ID.
            DebugUtils.Log("EpisodeInfo == null!!", eDebugLogLevel.Verbose);
            return;
        }

        _myIndex = idx;

        _txtLabel.text = info.name;

        // isQuest is false here, so an episode in Current stays touchable.
        SetMenuState(state, false);
        SetDramaIcon(false);
        // -1 marks an episode entry. IsDramaPlayable needs a positive ID, so episodes never count
        // as playable.
        _questID = -1;
    }


    /// <summary>
    /// クエスト用メニューセット
    /// </summary>
    public void SetQuest(int              idx,
                         int              questID,
                         MainMenuItem.MenuState state )
    {
        QuestDigest digest = DataManager.quest.findDigest(questID);

        if (digest == null)
        {
            DebugUtils.Log("QuestDigest == null!! id = " + questID, eDebugLogLevel.Verbose);
            return;
        }

        _myIndex = idx;

        if (state == MenuState.Disable)
        {
            // The heading uses a 1-based number: idx 0 gives 第1话. Disabled quests show only the
            // number, and other states add the quest name on a second line.
            _txtLabel.text = "第" + (idx + 1) + "话";
        }
        else
        {
            _txtLabel.text = "第" + (idx + 1) + "话\n" + digest.name;
        }

        // As a quest, a Current entry becomes untouchable.
        SetMenuState(state, true);

        if (state == MenuState.Active)
        {
            SetDramaIcon(true);
        }
        else
        {
            SetDramaIcon(false);
        }

        // Stored last; it is used by the clear-sound check and by IsDramaPlayable.
        _questID = questID;
    }

    /// <summary>
    /// 状態セット
    /// </summary>
    public void SetMenuState(MainMenuItem.MenuState state, bool isQuest)
    {
        if (state == MenuState.Max)
        {
            return;
        }

        // Current blocks touches only when isQuest is true; Disable always blocks them.
        if ( (state == MenuState.Disable) ||
             (state == MenuState.Current && isQuest) )
        {
            this._btnOffset.enabled = false;
            _isActive = false;
        }
        else
        {
            this._btnOffset.enabled = true;
            _isActive = true;
        }

        // The state doubles as the array index; for example, Current (1) selects
        // main_gui_sel_box_01c.
        _btnSprite.spriteName = _menuFrameName[(int)state];

        _currentState = state;
    }

    /// <summary>
    /// テキストセット
    /// </summary>
    public void SetTitle(string title)
    {
        _txtLabel.text = title;
    }

    /// <summary>
    /// 演劇アイコンセット
    /// </summary>
    public void SetDramaIcon(bool show)
    {
        _nullDramaIcon.SetActive(show);
    }

    /// <summary>
    /// 現在のインデックス番号を返す
    /// </summary>
    public int GetIndex()
    {
        return _myIndex;
    }

    /// <summary>
    /// QuestIDを返す
    /// </summary>
    public int GetQuestID()
    {
        return _questID;
    }

    /// <summary>
    /// 現在の状態を返す
    /// </summary>
    public MenuState GetCurrentMenuState()
    {
        return _currentState;
    }

    /// <summary>
    /// 状態変更なしでエフェクトのみ
    /// </summary>
    public void SetEffect()
    {
        // With Max, SetMenuState does nothing, so only the effect plays.
        SetEffect(0.0f, MenuState.Max);
    }

    /// <summary>
    /// 状態変更ありでエフェクト
    /// </summary>
    public void SetEffect( float delay, MainMenuItem.MenuState changeState )
    {
        DebugUtils.Log("SetMenuEffect: idx = " + _myIndex, eDebugLogLevel.Verbose);

        // Loads a new effect prefab each call and adds it as a child of this item.
        UnityEngine.GameObject obj = Resources.Load("2D/Prefab/Scenario/Null_box_effect_01") as GameObject;
        _effectObj = NGUITools.AddChild(base.gameObject, obj);

        Transform myTrans = _effectObj.transform;
        Vector3 pos = myTrans.localPosition;
        pos.z = -2;
        myTrans.localPosition = pos;

        // Update polls the Animation on the child PostEff01 to tell when the effect is over.
        Transform animTrans = myTrans.FindChild("PostEff01");
        _effectAnim = animTrans.GetComponent<Animation>();

        // A positive delay hides the effect and defers the state change to Update. Otherwise the
        // state and sound are applied now.
        if (delay > 0.0f)
        {
            _effectObj.SetActive(false);
            _changeState = changeState;   
        }
        else
        {
            // This always passes isQuest true, so a change to Current through an effect blocks
            // touches even on an episode item.
            SetMenuState(changeState, true);

            if (changeState == MenuState.Active)
            {
                if (DataManager.episode.isLastEpisode(_questID))
                {
                    SoundManager.GetSePlayer().PlaySE("SE_QUEST_CLEAR_LAST");
                }
                else
                {
                    SoundManager.GetSePlayer().PlaySE("SE_QUEST_CLEAR");
                }
            }

            _changeState = MenuState.Max;
        }

        _isEffectPlaying = true;
        // Zero is stored too, so Update goes straight to watching the animation.
        _delay = delay;
    }

    /// <summary>
    /// エフェクト再生が終了しているかどうか
    /// </summary>
    public bool IsEffectEnd()
    {
        return !_isEffectPlaying;
    }

    /// <summary>
    /// 直近のdramaのクエストかどうか
    /// </summary>
    public bool IsDramaPlayable()
    {
        // True only when a positive quest ID is stored and the drama icon is active; SetQuest
        // shows the icon only for Active quests.
        return (_questID > 0 && _nullDramaIcon.activeSelf);
    }

    /// <summary>
    /// 選択タッチ処理
    /// </summary>
    void Select()
    {
        // Disable items, and Current quest items, ignore touches.
        if (!_isActive)
        {
            return;
        }

        DebugUtils.Log("SelectMainMenuItem: idx = " + _myIndex, eDebugLogLevel.Verbose);
        _parent.SelectMenu(base.gameObject);
    }
}
