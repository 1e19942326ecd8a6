/*
 * Shows the defeat plate and, two seconds later, a continue dialog; the player's answers step a
 * ContinueState machine that the caller polls through IsGiveUp and IsContinue. Reviving spends a
 * revival item if any are held, otherwise a stone, through the asynchronous battleContinue
 * request. A shortage leads to a shop prompt or, when purchasing is disabled, to a forced give-up.
 * _commonDialog holds the continue choice and _checkDialog is shared by the quit confirmation and
 * the shop prompt. Both are created on first use and reconfigured on each later use. Dialog
 * callbacks are routed by method name and receive the pressed button's label.
 */
using UnityEngine;
using System.Collections;

public class PanelResultLose : MonoBehaviour {

    public GameObject _nullLosePlate;
    public GameObject _nullContinuePanel;

    /// <summary>
    /// Stays Max until the continue dialog appears; BattleGiveUp and BattleContinue are the results
    /// the caller waits for.
    /// </summary>
    private ContinueState _state;
    private PanelCommonDialog _commonDialog;
    private PanelCommonDialog _checkDialog;
    private PanelCoinShop _panelCoinShop;
    
    private bool _overLine;
    private int _numStone;
    private int _numRevival;
    /// <summary>
    /// Chosen by InitContinueSelect and sent with the continue request.
    /// </summary>
    private ITEMUSE_TYPE _continueMode;

    private bool _bRaidBoss;
    private float _fAddRaidBossTime;

    /// <summary>
    /// 初期化
    /// </summary>
    void Awake()
    {
        _nullLosePlate.SetActive(false);
        _nullContinuePanel.SetActive(false);
        _numStone = 0;
        _numRevival = 0;
        _continueMode = ITEMUSE_TYPE.USE_STONE;
        _state = ContinueState.Max;
        _commonDialog = null;
        _checkDialog = null;
        _bRaidBoss = false;
        _fAddRaidBossTime = 0f;
    }

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    // 結果設定
    public void SetResult(bool overLine, int numRevival, int numStone, bool bRaidBoss, float addTime)
    {
        // The coroutine runs only up to its first wait here, so the fields assigned below are set
        // well before InitContinueSelect reads them two seconds later.
        StartCoroutine("AnimatePanel");
        _overLine = overLine;
        _numRevival = numRevival;
        _numStone = numStone;
        _bRaidBoss = bRaidBoss;
        _fAddRaidBossTime = addTime;
    }

    // 続行／中断
    private void ContinueGame(string buttnName)
    {
        // These two settings are applied on every button press, whichever branch follows.
        DataManager.battle.autoBattle = false;
        Constants.WARRIOR_RADIUS = 1.8f;
        // Matches the revive label set by InitContinueSelect outside the tutorial.
        if (buttnName == "复活！")
        {
            // With stones selected and none held, it goes straight to the shop prompt without a
            // request; item mode always sends the request.
            if (_continueMode == ITEMUSE_TYPE.USE_STONE && _numStone == 0)
            {
                _commonDialog.Dismiss();
                InitShopSelect();
            }
            else
            {
                int quest_id = -1;

                // レイドボス
                int boss_id = -1;

                // Only one of the two ids is filled: the quest id for a normal battle, the boss id
                // for a raid. The other stays -1.
                if (!_bRaidBoss && DataManager.quest != null && DataManager.quest.lastPlayedQuest != null)
                {
                    quest_id = DataManager.quest.lastPlayedQuest.quest_id;
                }

                if (_bRaidBoss && DataManager.raid != null)
                {
                    boss_id = DataManager.raid.execCurrent.boss_id;
                }

                //アイテム使用に統一
                SequenceManager.ShowProgressIcon(true);
                DataManager.accessor.battleContinue( (DP_RESULT result) => {
                    DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
                    // The callback may arrive after this component is destroyed, so it returns
                    // early in that case.
                    if (this == null)
                    {
                        return;
                    }

                    switch (result) {
                        case DP_RESULT.OK: {
                            _commonDialog.Dismiss();
                            _state = ContinueState.BattleContinue;
                            break;
                        }

                        // Here _commonDialog is left open and the shop prompt is shown over it.
                        case DP_RESULT.ERR_ITEM_LACK:
                        case DP_RESULT.ERR_STONE_NOT_ENOUGH: {
                            InitShopSelect();
                            break;
                        }
                        // Any other result ends the battle as a give-up.
                        default:
                            _commonDialog.Dismiss();
                            _state = ContinueState.BattleGiveUp;
                            break;
                    }
                    SequenceManager.ShowProgressIcon(false);
                },
                quest_id,
                boss_id,
                _continueMode
                );
            }
            // Plays right away, before the server result arrives.
            SoundManager.GetSePlayer().PlaySE("SE_FIX");
        }
        else if (buttnName == "OK")
        {
            // This is the tutorial dialog's single button, so the battle continues without
            // spending anything.
            _commonDialog.Dismiss();
            _state = ContinueState.BattleContinue;

            SoundManager.GetSePlayer().PlaySE("SE_FIX");
        }
        else
        {
            // Any other label, i.e. the give-up button, asks for confirmation first.
            _commonDialog.Dismiss();
            InitQuitConfirm();

            SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
        }

    }

    private void QuitGame(string buttnName)
    {
        // Matches the yes label set by InitQuitConfirm; any other answer returns to the continue
        // dialog.
        if (buttnName == "是")
        {
            _checkDialog.Dismiss();
            _state = ContinueState.BattleGiveUp;

            SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
        }
        else
        {
            _checkDialog.Dismiss();
            InitContinueSelect();

            SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
        }

    }

    private void OnCoinShopClose()
    {
        // Re-reads the stone count after the shop closes, so the redisplayed dialog shows the new
        // count.
        _numStone = DataManager.user.player.soulStone;
        InitContinueSelect();
    }

    private void CoinShop(string buttnName)
    {
        // Matches the yes label set by InitShopSelect.
        if (buttnName == "是")
        {
            _checkDialog.Dismiss();
            // The shop is created once and reused on later shortages.
            if (_panelCoinShop == null)
            {
                GameObject shopObj = NGUITools.AddChild(_nullContinuePanel, Resources.Load("2D/Prefab/Shop/Null_CoinShop") as GameObject);
                _panelCoinShop = shopObj.GetComponent<PanelCoinShop>();
            }

            // The shop reports closing by calling OnCoinShopClose on this object.
            _panelCoinShop.setCloseCallback(gameObject, "OnCoinShopClose");
            _panelCoinShop.BringIn();

            SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
        }
        else
        {
            _checkDialog.Dismiss();
            InitContinueSelect();

            SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
        }

    }

    public bool IsGiveUp()
    {
        return (_state == ContinueState.BattleGiveUp);
    }

    public bool IsContinue()
    {
        return (_state == ContinueState.BattleContinue);
    }


    void InitContinueSelect()
    {
        // The tutorial variant shows only an OK button with no cost text. Otherwise the dialog
        // offers revive or give up.
        if (_commonDialog == null)
        {
            GameObject commonObj = NGUITools.AddChild(_nullContinuePanel, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
            _commonDialog = commonObj.GetComponent<PanelCommonDialog>();
        }

        // The title depends on _overLine, which SetResult supplies.
        string title = (_overLine ? "被突破了......" : "我方全灭了......");

        string body = string.Empty;

        if (SequenceManager.IsTutorial())
        {
            _commonDialog.SetCommonDialog(gameObject, "ContinueGame", PanelCommonDialog.TitleType.TextOnly, title, "再玩一次", true, false);
            _commonDialog.SetOKButtonTxt("OK");
            _state = ContinueState.SelectContinue;
        }
        else
        {
            // Revival items take precedence; stones are offered only when no item is held, and
            // that choice also fixes _continueMode.
            if (_numRevival > 0)
            {
                body = NGUIFontColorTag.green + "使用1个复活果实[-]，即可以HP全恢复的状态复活！\n"
                    + AddContinueBonus()
                    + "（当前持有数：" + _numRevival + "个）";
                _continueMode = ITEMUSE_TYPE.USE_ITEM;
            }
            else
            {
                body = NGUIFontColorTag.green + "使用1个精灵石[-]，即可以HP全恢复的状态复活！\n"
                    + AddContinueBonus()
                    + "（当前持有数：" + _numStone + "个）";
                _continueMode = ITEMUSE_TYPE.USE_STONE;
            }

            _commonDialog.SetCommonDialog(gameObject, "ContinueGame", PanelCommonDialog.TitleType.TextOnly, title, body, true, true);
            _commonDialog.SetOKButtonTxt("复活！");
            _commonDialog.SetCancelButtonTxt("放弃");
            _state = ContinueState.SelectContinue;
        }
    }
    /// <summary>
    /// 復活時ボーナス説明
    /// </summary>
    string AddContinueBonus()
    {
        var ret = "而且，复活时还能获得" + NGUIFontColorTag.red + "大量的法珠[-]！！\n";

        // The raid line is added only for a raid with positive extra time. {0:0.##} prints at most
        // two decimals, e.g. 30.5 gives 30.5 and 30 gives 30.
        if (_bRaidBoss && _fAddRaidBossTime > 0f)
        {
            ret += string.Format("魔神讨伐的时间限制" + NGUIFontColorTag.red + "也将增加{0:0.##}秒[-]哦！\n", _fAddRaidBossTime);
        }

        return ret;
    }

    /// <summary>
    /// はい/いいえで終了確認
    /// </summary>
    void InitQuitConfirm()
    {
        // _checkDialog is shared with InitShopSelect; each call overwrites its texts and callback.
        if (_checkDialog == null)
        {
            GameObject commonObj = NGUITools.AddChild(_nullContinuePanel, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
            _checkDialog = commonObj.GetComponent<PanelCommonDialog>();
        }

        string title = "确定要放弃战斗吗？";
        string body = "获得的宝箱、金币和经验值\n会因此丧失。\n\n确定吗？";
        _checkDialog.SetCommonDialog(gameObject, "QuitGame", PanelCommonDialog.TitleType.TextOnly, title, body, true, true);
        _checkDialog.SetOKButtonTxt("是");
        _checkDialog.SetCancelButtonTxt("否");
        _state = ContinueState.ConfirmQuit;
    }

    /// <summary>
    /// 精灵石を購入するか
    /// </summary>
    void InitShopSelect()
    {
        if (_checkDialog == null)
        {
            GameObject commonObj = NGUITools.AddChild(_nullContinuePanel, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
            _checkDialog = commonObj.GetComponent<PanelCommonDialog>();
        }
        string title = "精灵石不足";

        // With purchasing enabled the player may open the shop. Otherwise the only button ends the
        // battle as a give-up.
        if( DataManager.gameinfo.settings.purchase)
        {
            string body = "要购买精灵石吗？";
            _checkDialog.SetCommonDialog(gameObject, "CoinShop", PanelCommonDialog.TitleType.TextOnly, title, body, true, true);
            _checkDialog.SetOKButtonTxt("是");
            _checkDialog.SetCancelButtonTxt("否");
            _state = ContinueState.SelectShop;
        }
        else
        {
            string body = "无法复活了";
            _checkDialog.SetOKButtonTxt("OK");
            _checkDialog.SetCommonDialog((bool res) => {
                DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
                if (this == null)
                {
                    return;
                }
                _checkDialog.Dismiss();
                _state = ContinueState.BattleGiveUp;
            },PanelCommonDialog.TitleType.TextOnly, title, body, true, false);
        }
    }

    IEnumerator AnimatePanel()
    {
        // ネガアニメーション開始
        _nullLosePlate.SetActive(true);
        // アニメーション終了後　コンティニュー入力画面出現
        yield return new WaitForSeconds(2.0f);

        _nullContinuePanel.SetActive(true);
        InitContinueSelect();
        yield return null;

    }

    // コンティニューへの道すじ
    private enum ContinueState
    {
        None = 0,
        SelectContinue,
        ConfirmQuit,
        SelectShop,
        /// <summary>
        /// IsGiveUp and IsContinue read these two states; nothing in this class moves out of them.
        /// </summary>
        BattleGiveUp,
        BattleContinue,
        Max
    }

}
