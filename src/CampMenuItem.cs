/*
 * Drives one entry of a scenario menu list. The setup methods fill in the label, choose one of
 * three frame sprites by state, and set the drama icon and selection background. Select passes the
 * item's GameObject to the parent panel given in InitMenuItem. SetEffect spawns an effect prefab
 * as a child and applies a pending state change, either at once or when the countdown in Update
 * ends, playing a clear sound when the new state is Active. While no effect runs, Update turns the
 * collider off whenever the item's world Y leaves the band set by InitMenuItem.
 */
using UnityEngine;

/// <summary>
/// 幕間のメニューアイテム
/// </summary>
public class CampMenuItem : MonoBehaviour
{
    /// <summary>
    /// ボタンメニュー状態
    /// </summary>
    public enum MenuState
    {
        /// <summary>
        /// Each value is used directly as an index into _menuFrameName, so the enum order must
        /// match the array order.
        /// </summary>
        Active,
        Current,
        Disable,

        /// <summary>
        /// Max is the "no state" marker: both state fields start at Max, and SetMenuState ignores
        /// it.
        /// </summary>
        Max,
    }
    /// <summary>
    /// ボタンメニュー状態別のフレーム名
    /// </summary>
    public static readonly string[] _menuFrameName = 
    {
        /*[MenuState.Active]*/  "main_gui_sel_box_03",
        /*[MenuState.Current]*/ "main_gui_sel_box_03a",
        /*[MenuState.Disable]*/ "main_gui_sel_box_03b",
    };

    public UISprite _btnSprite;     // ボタンスプライト
    public UILabel _txtLabel;       // テキストラベル
    public UISprite _activeBase;    // 選択中背景スプライト
    public GameObject _nullDramaIcon;   // 演劇アイコン

    private PanelScenarioBase _parent;  // 親パネル
    private Transform _myTrans;         // 自分のTransform

    private int _myIndex;               // 自分のインデックス
    private int _questID;               // 自分のクエストID (クエスト、イベント専用)
    /// <summary>
    /// Kept in step with the selection background by SetActiveBase, the only method that writes it
    /// after Awake.
    /// </summary>
    private bool _selected;             // 選択中フラグ

    private GameObject _effectObj;      // エフェクトゲームオブジェクト
    private Animation _effectAnim;      // エフェクトアニメーション
    private bool _isEffectPlaying;      // エフェクト再生中フラグ
    private float _delay;               // 演出までの遅延時間

    private MenuState _currentState;    // 現在の状態
    /// <summary>
    /// Holds the state to apply when a delayed effect becomes visible; Max means no change is
    /// pending.
    /// </summary>
    private MenuState _changeState;     // 演出後に変更する状態

    // 描画カメラ内判定用
    private float _borderTop;   // 上限値(ワールド座標)
    /// <summary>
    /// Paired with _borderTop and set in InitMenuItem; the collider is enabled only while world Y
    /// lies between the two, bounds included.
    /// </summary>
    private float _borderBtm;   // 下限値(ワールド座標)

    void Awake()
    {
        _myTrans = base.transform;
        // The selection background starts hidden; only SetActiveBase shows it.
        _activeBase.enabled = false;

        _myIndex = 0;
        _questID = 0;
        _selected = false;

        _effectObj = null;
        _effectAnim = null;
        _isEffectPlaying = false;

        // GetMenuState returns Max until one of the Set methods supplies a real state.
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
            // Delay phase: the effect was spawned inactive, so the delay is reduced by frame time
            // until it reaches zero, then the effect is shown and the stored state applied. For
            // example, a 0.5 second delay at 60 frames per second runs out after about 30 frames.
            if (_delay > 0.0f)
            {
                _delay -= Time.deltaTime;
                if (_delay <= 0.0f)
                {
                    _effectObj.SetActive(true);
                    SetMenuState(_changeState);

                    // The clear sound plays only when the new state is Active; the stored quest ID
                    // decides between the last-episode sound and the normal one.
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
                // After the delay, the effect is destroyed as soon as its animation stops, and
                // IsEffectEnd then returns true.
                _effectObj.SetActive(false);
                NGUITools.Destroy(_effectObj);
                _effectObj = null;
                _effectAnim = null;
                _isEffectPlaying = false;
            }
        }
        // コライダー実行可否
        else if (_myTrans.position.y > _borderTop || _myTrans.position.y < _borderBtm)
        {
            // Items outside the band lose their collider so they can't take touches. This check is
            // skipped entirely while an effect is playing.
            if (base.collider.enabled)
            {
                base.collider.enabled = false;
            }
        }
        else
        {
            if (!base.collider.enabled)
            {
                base.collider.enabled = true;
            }
        }
    }

    /// <summary>
    /// 初期設定
    /// </summary>
    public void InitMenuItem( PanelScenarioBase parent,
                              float borderTop,
                              float borderBtm )
    {
        // Select calls into _parent, so this must run before the item can be touched.
        _parent = parent;
        _borderTop = borderTop;
        _borderBtm = borderBtm;
    }

    /// <summary>
    /// エピソード用メニューセット
    /// </summary>
    public void SetEpisode( int              idx,
                            EpisodeInfo      info,
                            CampMenuItem.MenuState state )
    {
        // With null info the item keeps its earlier index, label and state.
        if (info == null)
        {
            DebugUtils.Log("EpisodeInfo == null!!", eDebugLogLevel.Verbose);
            return;
        }

        _myIndex = idx;

        _txtLabel.text = info.name;

        SetMenuState(state);
        // Episode entries always clear the drama icon and the selection background, and they leave
        // _questID as it was.
        SetDramaIcon(false);
        SetActiveBase(false);
    }

    /// <summary>
    /// クエスト用メニューセット
    /// </summary>
    public void SetQuest( int              idx,
                          int              questID,
                          CampMenuItem.MenuState state )
    {
        // If no digest is found the method returns before changing anything, so the old label,
        // state and quest ID remain.
        QuestDigest digest = DataManager.quest.findDigest(questID);

        if (digest == null)
        {
            DebugUtils.Log("QuestDigest == null!! id = " + questID, eDebugLogLevel.Verbose);
            return;
        }

        _myIndex = idx;

        _txtLabel.text = digest.name;

        SetMenuState(state);

        // Only Active quests show the drama icon.
        if (state == MenuState.Active)
        {
            SetDramaIcon(true);
        }
        else
        {
            SetDramaIcon(false);
        }

        // Read later by SetEffect and Update to choose the clear sound.
        _questID = questID;
    }

    /// <summary>
    /// イベント用メニューセット
    /// </summary>
    public void SetEvent( int              idx,
                          CoverResult      result,
                          CampMenuItem.MenuState state )
    {
        _myIndex = idx;

        _txtLabel.text = result.name;

        SetMenuState(state);
        SetDramaIcon(false);

        // The event's cover_id is stored as the quest ID, so the last-episode sound check runs on
        // it too.
        _questID = result.cover_id;
    }

    /// <summary>
    /// 状態セット
    /// </summary>
    public void SetMenuState(CampMenuItem.MenuState state)
    {
        // Ignoring Max is what lets the argument-less SetEffect leave the state unchanged. Any
        // other value selects a frame; for example, Disable (2) selects the third name.
        if (state == MenuState.Max)
        {
            return;
        }

        _btnSprite.spriteName = _menuFrameName[(int)state];

        _currentState = state;
    }

    /// <summary>
    /// 選択背景ON/OFF
    /// </summary>
    public void SetActiveBase(bool show)
    {
        _activeBase.enabled = show;
        _selected = show;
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
    /// 現在のメニュー状態を返す
    /// </summary>
    public CampMenuItem.MenuState GetMenuState()
    {
        return _currentState;
    }

    /// <summary>
    /// 選択中であるかどうか
    /// </summary>
    public bool IsSelected()
    {
        return _selected;
    }

    /// <summary>
    /// QuestIDを返す
    /// </summary>
    public int GetQuestID()
    {
        return _questID;
    }

    /// <summary>
    /// 状態変更なしでエフェクトのみ
    /// </summary>
    public void SetEffect()
    {
        // A zero delay with Max: the effect plays at once, and SetMenuState ignores Max, so only
        // the effect is shown.
        SetEffect(0.0f, MenuState.Max);
    }

    /// <summary>
    /// 状態変更ありでエフェクト
    /// </summary>
    public void SetEffect( float delay, CampMenuItem.MenuState changeState )
    {
        DebugUtils.Log("SetMenuEffect: idx = " + _myIndex, eDebugLogLevel.Verbose);

        // The prefab is loaded and parented as a new child on each call.
        UnityEngine.GameObject obj = Resources.Load("2D/Prefab/Scenario/Null_box_effect_02") as GameObject;
        _effectObj = NGUITools.AddChild(base.gameObject, obj);

        Transform myTrans = _effectObj.transform;
        Vector3 pos = myTrans.localPosition;
        // Sets the effect's local z to -2 relative to the item.
        pos.z = -2;
        myTrans.localPosition = pos;

        // Update polls the Animation on the child PostEff01 to tell when the effect is over.
        Transform animTrans = myTrans.FindChild("PostEff01");
        _effectAnim = animTrans.GetComponent<Animation>();

        // With a positive delay the effect stays hidden and the state change waits for Update.
        // Otherwise the state and sound are applied now, the same way Update applies them.
        if (delay > 0.0f)
        {
            _effectObj.SetActive(false);
            _changeState = changeState;
        }
        else
        {
            SetMenuState(changeState);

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
        // Zero is stored too, so Update skips the countdown and only watches the animation.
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
    /// 選択タッチ処理
    /// </summary>
    void Select()
    {
        // The parent receives the GameObject, not this component; there is no enabled-state check
        // before it is sent.
        DebugUtils.Log("SelectCampaignMenuItem: idx = " + _myIndex, eDebugLogLevel.Verbose);
        _parent.SelectMenu(base.gameObject);
    }
}
