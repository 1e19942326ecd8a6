/*
 * Runs one battle scene as a state machine. FixedUpdate dispatches on _battleSeq, and each Update
 * step moves it forward: Init, then asset Loading, a ready countdown and an opening wait, then
 * Battle, then win, lose or time-up handling, the server report and the scene change. Awake resets
 * per-battle state and picks the background and the raid time limit. Start fetches the other
 * managers, which the update steps use without null checks. Characters register in the shared
 * _aChara list, and every Find and GetMember query filters that same list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using chUtils;

public partial class BattleManager : MonoBehaviour
{
    #region クラス宣言

    // バトルシーケンス
    public enum eBattleSeq
    {
        DebugSelect,            // デバッグキャラ選択メニュー
        DebugSelectWait,        // デバッグサーバー受信待ち

        Init,           // 初期セットアップ
        Loading,        // 現在参加者テクスチャー/ショット等リソース待ち
        BattleReadyWait,
        BattleReady, // バトル開始前
        BattleWait, // バトル開始演出
        Battle,         // バトル本編
        WinWait,        // 勝利演出待ち
        ResultWin,      // リザルト待ち勝利
        ResultLose,     // リザルト待ち敗北
        ResultTimeUp,   // リザルト待ち制限時間切れ
        ReportWait,     // 結果報告待ち
        NextScene,      // 次シーン
    };



    // 現在シーケンス
    private eBattleSeq _battleSeq;

    //ポーズフラグ
    private bool _isGamePaused;

    // 先頭のバトルスピード
    private float _gameSpeed;

    // 全てのキャラ
    private List<CharaBehavior> _aChara;

    // 戦闘中の背景音
    private sBattleBGM _bgmTable;

    // トレジャーを設置したか
    private int _treasureNum;

    // ボスのライン(boss前進禁止ライン)。値がない時は-1
    private float _bossLine;

    // 戦闘時間
    private float _battleTime;

    // 制限時間(リミット値が設定されていない場合はnegaでくる)
    private float _limitTime;
    /// <summary>
    /// Read in Awake from the config value raid_cont_add_time. On a raid continue it is added to
    /// _limitTime, and UpdateTime also uses it to animate the timer counting up.
    /// </summary>
    private float _fContinueAddLimitTime;// コンティニュー時に加算する制限時間

    // タイムカウントアップ演出用
    private float _fTimeCountupTimer;
    /// <summary>
    /// Holds the starting value of _fTimeCountupTimer so UpdateTime can work out the fraction that
    /// remains. Both fields sit at -1 while no count-up is running.
    /// </summary>
    private float _fTimeCountupTimerMAX;

    /// <summary>
    /// A countdown in seconds shared by two phases. BattleReady uses the 3 s set in UpdateInit, and
    /// ResultTimeUp uses the 3 s set when time runs out. Both subtract the fixed step.
    /// </summary>
    private float _counter;

    // 結果プレハブ
    private PanelResultWin _resultWin;
    // 敗北プレハブ
    private PanelResultLose _resultLose;
    // 共通ダイアログ
    private PanelCommonDialog _cmnDialog;

    // チュートリアル
    private BattleTutorial _tutorial;

    // リトライ数
    private int _nNumTry;

    #endregion

    #region クラス参照

    /// <summary>
    /// The first BattleManager to run Awake is stored here and returned by Get. Later instances
    /// leave it unchanged.
    /// </summary>
    private static BattleManager _instance = null;

    /// <summary>
    /// These are assigned in Start and stay null until then. The update steps dereference them
    /// without checks.
    /// </summary>
    private EnemyManager _enemyManager;
    private PlayerManager _playerManager;
    private InterfaceManager _interfaceManager;
    private GroundManager _groundManager;

    // _DataManager_battleを表示非表示で差し替えるとバグるので一応後で見えなくしとく
    // ダサくても…
    private daBattle _DataManager_battle;

    #endregion

    #region 初期化関係
    /// <summary>
    /// Runs before Start, so it reads only DataManager and static services, never the manager
    /// references.
    /// </summary>
    private void Awake()
    {
        // Seeds Unity's random generator from the system tick count, so random sequences differ
        // from run to run.
        UnityEngine.Random.seed = System.Environment.TickCount;

        if (_instance == null)
        {
            _instance = this;
        }

        // Every battle begins at Init, which FixedUpdate turns into the asset requests.
        _battleSeq = eBattleSeq.Init;
        _aChara = new List<CharaBehavior>(20);

        _isGamePaused = false;
        _gameSpeed = 1.0f;

        _treasureNum = 0;

        // -1 means there is no boss line. UpdateBattle resets and recomputes it on every step.
        _bossLine = -1;

        _battleTime = 0.0f;

        // Non-raid battles keep 0 here. IsTimeUp only reads it in raid mode, so a value of 0 never
        // ends a normal battle.
        _limitTime = 0.0f;
        // -1 means no count-up animation is running. UpdateTime only acts while this timer is
        // above zero.
        _fTimeCountupTimer = -1;
        _fTimeCountupTimerMAX = -1;
        _nNumTry = 0;

        _fContinueAddLimitTime = DataManager.config.raid_cont_add_time;

        // Must be cached before CheckBackground below, because that method reads this field.
        _DataManager_battle = DataManager.battle;

        CheckBackground();

        ParameterManager.CreateInstance();

        // チュートリアル
        if (SequenceManager.IsTutorial() && TutorialManager.IsTutorialBattle()) {
            // The tutorial component is also consulted by UpdateLoading (IsLoading) and by
            // IsWaitReqFriend.
            _tutorial = gameObject.AddComponent<BattleTutorial>();
        }

        if (_DataManager_battle.getBattleMode() == BattleMode.RaidBoss)
        {
            // Only raid battles have a time limit. Other modes leave _limitTime at 0.
            _limitTime = _DataManager_battle.timeLimit;
        }
    }

    private void Start()
    {
        SequenceManager.FinishTransition();

        // 各マネージャの参照を取得
        _enemyManager = EnemyManager.Get();
        // Later steps such as UpdateInit call these managers directly, so they must exist by the
        // first FixedUpdate.
        _playerManager = PlayerManager.Get();
        _interfaceManager = InterfaceManager.Get();
        _groundManager = GroundManager.Get();
    }

    /// <summary>プレイしたクエストに応じたバトル背景を設定する</summary>
    private void CheckBackground()
    {
        // A background that is already set (anything other than -1) is kept. Only -1 triggers the
        // lookup from the last played quest.
        if (_DataManager_battle.bg != -1)
            return;

        // This fallback stays in place when there is no last quest, no digest, no route or no
        // place.
        int nBattleBG = 10;

        QuestDigest quest = DataManager.quest.lastPlayedQuest;
        if (quest != null)
        {
            // Looks the quest up again by id to get the area, route and place fields.
            QuestDigest digest = DataManager.quest.findDigest(quest.quest_id);
            if (digest != null)
            {
                daAreaInfo area = DataManager.map.getAreaInfo(digest.area_id);
                // Route quests take their background from the from/to route entry; other quests
                // take it from the place entry.
                if (digest.isRouteQuest)
                {
                    daRouteInfo rote = area.getRoute(digest.from, digest.to);
                    if (rote != null)
                    {
                        nBattleBG = rote.battleBg;
                    }
                }
                else
                {
                    daPlaceInfo place = area.getPlace(digest.place_id);
                    if (place != null)
                    {
                        nBattleBG = place.battleBg;
                    }
                }
            }
        }

        // Writing the result back means later reads of DataManager.battle.bg see it, and a second
        // call returns early.
        _DataManager_battle.bg = nBattleBG;
    }

    /// <summary>
    /// After the scene is torn down, this unloads assets that nothing references and forces a
    /// garbage collection.
    /// </summary>
    void OnDestroy()
    {
        // リソース解放
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }

    #endregion

    #region 更新

    /// <summary>
    /// Runs once per physics step. While PauseGame holds Time.timeScale at 0, Unity calls
    /// FixedUpdate no more, so the whole sequence and its timers freeze.
    /// </summary>
    void FixedUpdate()
    {
        switch (_battleSeq)
        {
            case eBattleSeq.Init: UpdateInit(); break;
            case eBattleSeq.Loading: UpdateLoading(); break;
            case eBattleSeq.BattleReady: UpdateBattleReady(); break;
            case eBattleSeq.BattleWait: UpdateBattleWait(); break;
            case eBattleSeq.Battle: UpdateBattle(); break;
            case eBattleSeq.WinWait: UpdateWinWait(); break;
            case eBattleSeq.ResultWin: UpdateResultWin(); break;
            case eBattleSeq.ResultLose: UpdateResultLose(); break;
            case eBattleSeq.ResultTimeUp: UpdateResultTimeUp(); break;
            // ReportWait does nothing here. Only the battleResult callbacks move the sequence on
            // from it.
            case eBattleSeq.ReportWait: break; // 特になし
        }
    }

    #endregion

    #region 前後シーンへの制御

    /// <summary>
    /// 次シーンへ
    /// <param name="isWin">バトルの勝利可否</param>
    /// </summary>
    private void NextScene(bool isWin)
    {
        // Defaults to Map. A loss always ends here, and so does a win with no reward, no drama and
        // no tutorial step.
        string sequence = "Map";
        if (isWin)
        {
            // カード・チケット・コインが1つ以上あったら、報酬画面へ
            bool includeReward = false;

            // カード
            if (_DataManager_battle.earning.card != null && 0 < _DataManager_battle.earning.card.Length)
                includeReward = true;

            // ドロップチケット
            else if (_DataManager_battle.earning.treasure != null)
            {
                // Only reached when no cards were earned. A single card-type treasure item is
                // enough to send the player to the Reward screen.
                foreach (ItemDetail item in _DataManager_battle.earning.treasure)
                {
                    if (item.isCardType)
                    {
                        includeReward = true;
                        break;
                    }
                }
            }

            if (includeReward){
                // Rewards take priority over an ending drama and over the tutorial.
                sequence = "Reward";
            }

            // カードとコインとチケットが無く、ストーリー演出があるか
            else if (_DataManager_battle.hasEndingDrama)
            {
                sequence = "Event";
                // The drama info must be set before ChangeSequence switches to Event below.
                SeqEvent.SetDramaInfo(_DataManager_battle.drama.dramaID, _DataManager_battle.drama.chapter, true, _DataManager_battle.drama);
            }
            else if (SequenceManager.IsTutorial() && TutorialManager.IsTutorialSequence()) {
                TutorialManager.NextTutorialSequence(true);
                // The tutorial advances the sequence itself. The empty name makes the length check
                // below skip ChangeSequence.
                sequence = string.Empty;
            }
        }

        // バトルBGMフェードアウト
        SoundManager.GetBgmPlayer().FadeOut(0.3f);

        // 次シーンへ
        if (sequence.Length > 0)
        {
            SequenceManager.ChangeSequence(sequence);
        }

        // NextScene has no case in FixedUpdate, so the manager stays idle from here on.
        _battleSeq = eBattleSeq.NextScene;
    }

    /// <summary>初期化</summary>
    private void UpdateInit()
    {
        // プレイヤーのアセット要求
        _playerManager.RequestAssetBundle();

        // 敵のアセット要求
        _enemyManager.RequestAssetBundle();

        // キャラテクスチャ読み込み
        _interfaceManager.GetCharaTexManager().LoadBattleCharaTexture();

        // Init lasts one step. It queues the player, enemy, texture and ground assets and then the
        // BGM clips. Loading waits on the asset manager's pending request count.
        _groundManager.RequestAssetBundle();

        SequenceManager.ShowProgressIcon(true);

        // Loadingの見栄え対応
        _interfaceManager.ShowTips();
        _interfaceManager.EnableInput(false, false, false);
        // The 3 s ready countdown, consumed by UpdateBattleReady after loading finishes.
        _counter = 3.0f;

        // The BGM requests below still run in this same step, so Loading's first check already
        // counts them.
        _battleSeq = eBattleSeq.Loading;

        // BGMセットアップ
        _bgmTable = Constants._battleBGMDefault;
        // The last table entry whose id matches wins. With no match, the default table stays.
        foreach (sBattleBGM Wk in Constants._battleBGMList)
        {
            if (Wk._bgmID == _DataManager_battle.bgm)
            {
                _bgmTable = Wk;
            }
        }
        // Only clips that UpdateBGM can play are requested: the raid pair in raid mode, otherwise
        // the main pair, plus the boss pair when a boss will appear.
        if (_DataManager_battle.getBattleMode() == BattleMode.RaidBoss)
        {
            if (_bgmTable._raidIntro != null)
            {
                // Null clip names are skipped, and UpdateBGM then falls back to playing only the
                // loop.
                AssetBundleManager.Get().LoadRequest(typeof(AudioClip), "Bundle/BGM", _bgmTable._raidIntro, AssetBundleManager.ePriority.Normal);
            }
            if (_bgmTable._raidLoop != null)
            {
                AssetBundleManager.Get().LoadRequest(typeof(AudioClip), "Bundle/BGM", _bgmTable._raidLoop, AssetBundleManager.ePriority.Normal);
            }
        }
        else
        {
            if (_bgmTable._mainIntro != null)
            {
                AssetBundleManager.Get().LoadRequest(typeof(AudioClip), "Bundle/BGM", _bgmTable._mainIntro, AssetBundleManager.ePriority.Normal);
            }
            if (_bgmTable._mainLoop != null)
            {
                AssetBundleManager.Get().LoadRequest(typeof(AudioClip), "Bundle/BGM", _bgmTable._mainLoop, AssetBundleManager.ePriority.Normal);
            }

            if (_enemyManager.IsAppearBoss())
            {
                if (_bgmTable._bossIntro != null)
                {
                    AssetBundleManager.Get().LoadRequest(typeof(AudioClip), "Bundle/BGM", _bgmTable._bossIntro, AssetBundleManager.ePriority.Normal);
                }
                if (_bgmTable._bossLoop != null)
                {
                    AssetBundleManager.Get().LoadRequest(typeof(AudioClip), "Bundle/BGM", _bgmTable._bossLoop, AssetBundleManager.ePriority.Normal);
                }
            }
        }
    }

    /// <summary>
    /// Counts the steps spent in Loading, so that memory cleanup runs periodically while waiting.
    /// </summary>
    private int _loadingFrameCount;
    private void UpdateLoading()
    {
        // ロード待ち
        if (AssetBundleManager.Get().GetLoadRequestNum() <= 0 &&
            (_tutorial == null || !_tutorial.IsLoading())) {
            // Loading ends once no asset requests are pending and any tutorial has finished its
            // own loading.
            _battleSeq = eBattleSeq.BattleReadyWait;
            _battleSeq = eBattleSeq.BattleReady;
        }
        // Cleanup runs on every 15th step (the 15th, 30th and so on), whether or not loading has
        // finished.
        if ((++_loadingFrameCount % 15) == 0){
            AppInit.CleanupMemory();
        }
    }

    /// <summary>バトル準備</summary>
    private void UpdateBattleReady()
    {
        // Counts down the 3 s from UpdateInit. For example, with a 0.02 s fixed step this lasts
        // about 150 steps.
        _counter -= GetDeltaTime();
        if (_counter <= 0.0f)
        {
            // The progress icon and tips are hidden here. The ground and BGM then start in the
            // same step that leaves BattleReady.
            _battleSeq = eBattleSeq.BattleWait;
            SequenceManager.ShowProgressIcon(false);
            _interfaceManager.HideTips();
            _groundManager.Initialize();
            UpdateBGM();

            AppInit.CleanupMemory();
        }
    }

    /// <summary>ゲーム開始待ち</summary>
    private void UpdateBattleWait()
    {
        // Waits until the tips panel reports itself hidden. The party, the enemies and input are
        // then started together in one step.
        if (_interfaceManager.IsHideTips())
        {
            _battleSeq = eBattleSeq.Battle;
            _playerManager.GenerateParty(false); // プレイヤー生成
            _enemyManager.StartGenerate();	// ザコ・ボス一度つくり始めたら通知
            _interfaceManager.EnableInput(true, true, true);
        }
    }

    /// <summary>戦闘</summary>
    private void UpdateBattle()
    {
        // The clock is updated first, so IsTimeUp below sees this step's remaining time.
        UpdateTime();

        UpdateBGM();

        // Reset on every step so the value reads -1 when no boss is alive. If two bosses live, the
        // later one in the list sets it.
        _bossLine = -1.0f;
        bool overLine = false;

        // A win needs EnemyManager.IsEnemyEmpty and no living enemies left in the list, active or
        // not. A loss counts active players whether alive or not. Dead players are deactivated in
        // deleteCharaBehavior, so the count reaches 0 once no bench member is left to swap in.
        bool winner = _enemyManager.IsEnemyEmpty() && (GetMemberCount(eCharaType.ENEMY, false, false, true, false) <= 0);
        bool loser = (GetMemberCount(eCharaType.PLAYER, true, false, false, false) <= 0);
        bool isTimeUp = IsTimeUp();

        _aChara.ForEach(chr =>
        {
            // 敵かつ生きているか
            if (chr._type == eCharaType.ENEMY &&
                chr._state != eCharaState.Dead)
            {
                // ライン更新
                if (chr._param.moveType == MOVE_TYPE.BOSS)
                {
                    // The line sits 1.5 units beyond the boss. For example, a boss at x = 4 gives
                    // a line at 5.5.
                    _bossLine = chr._transform.position.x + 1.5f;
                }

                // アウト判定
                if (GroundManager.isEnemyOutbound(chr._transform.position))
                {
                    // A single living enemy past the ground bound is enough to lose.
                    overLine = true;
                }
            }
        });

        // Losing is tested before winning, so a step where both hold counts as a loss. Time-up is
        // tested last.
        if (loser || overLine)
        {
            _interfaceManager.EnableInput(false, false, false);
            _battleSeq = eBattleSeq.ResultLose;
            AppInit.CleanupMemory();

            // 所持アイテム数を取得
            // 数を取得
            int itemCnt = DataManager.user.player.item[3];
            // ソウルストーンの所持数を取得(コンテニュー用)
            int itemCntSoulStone = DataManager.user.player.soulStone;
            // レイドかどうか
            bool isRaid = (_DataManager_battle.getBattleMode() == BattleMode.RaidBoss);

            // Item slot 3, the soul stone count, the raid flag and the continue bonus seconds are
            // passed to the lose panel. UpdateResultLose then polls that panel.
            _resultLose = _interfaceManager.GetBattleGUI().SetPanelResultLose(overLine, itemCnt, itemCntSoulStone, isRaid, _fContinueAddLimitTime);
        }
        else if (winner)
        {
            _interfaceManager.EnableInput(false, false, false);
            // WinWait waits for the remaining enemies and the treasure effect before reporting.
            _battleSeq = eBattleSeq.WinWait;

            AppInit.CleanupMemory();

            // ボス攻略時に演出追加
            if (_enemyManager.IsBossMode())
            {
                // 画面揺れ追加
                CameraManager.Get().SetShake(1.0f, 0.4f);

                // エフェクト中はスロー解除
                SetBattleSpeed(1.0f);

                // フェードオブジェクトが階層の一番外側じゃないと描画が
                // おかしくなるので他の子供階層に追加する
                GameObject fade = GameObject.Instantiate(Resources.Load("2D/Prefab/FadeObject")) as GameObject;
                FadeObject fadeObject = fade.GetComponent<FadeObject>();
                fadeObject.SetParent(_interfaceManager._panelBattleGUI._parentResult, -10.0f);


                // Fades from opaque white to transparent white over 1 s, under the result parent.
                fadeObject.FadeStart(1.0f, Color.white, new Color(1.0f, 1.0f, 1.0f, 0.0f),true);

                // SE
                SoundManager.GetSePlayer().PlaySE("SE_BATTLE_FINISH");
            }
        }
        else if (isTimeUp)
        {
            // ボス前進禁止ラインを残して戦闘終了
            _interfaceManager.EnableInput(false, false, false);

            // メンバーの逃げアクションを発行
            _enemyManager.ExecRunAway();

            // タイムカウンタ
            _counter = 3.0f;

            // The time-up notice is created under the result parent, and UpdateResultTimeUp
            // dismisses it after the 3 s countdown.
            GameObject CmnDlg = NGUITools.AddChild(
                _interfaceManager._panelBattleGUI._parentResult, (GameObject)Resources.Load("2D/Prefab/Common/Panel_Common"));
            CmnDlg.transform.localPosition = new Vector3(0, 0, -600);

            _cmnDialog = CmnDlg.GetComponent<PanelCommonDialog>();
            Action<bool> timeUpCmnFunc = delegate(bool result)
            {
                // 制限時間切れからのリザルトへ
            };

            _cmnDialog.SetCommonDialog(
                timeUpCmnFunc
                , PanelCommonDialog.TitleType.CommonBase, "TimeUp", "时间到", false);

            // The enemies are already running away, and ResultTimeUp counts down _counter before
            // reporting.
            _battleSeq = eBattleSeq.ResultTimeUp;
        }

        // Any step that leaves Battle clears enemy warnings and runs memory cleanup once.
        if (_battleSeq != eBattleSeq.Battle)
        {
            _enemyManager.EnemyWarningDelete();

            AppInit.CleanupMemory();
        }
    }

    /// <summary>敵が全滅し、勝利演出待ち</summary>
    private void UpdateWinWait()
    {
        // Unlike the win test, this counts active enemies whether alive or not. It therefore waits
        // until every enemy left in the list has been removed or deactivated.
        bool enemyZero =
            GetMemberCount(eCharaType.ENEMY, true, false, false, false) <= 0;

        var battleGui = _interfaceManager.GetBattleGUI();

        bool isEndTreasureEffect = battleGui.IsEndTreasureEffect();

        if (enemyZero && isEndTreasureEffect)
        {
            // Switching to ReportWait right away stops this branch from sending the report a
            // second time while the reply is pending.
            SequenceManager.ShowProgressIcon(true);
            // なんちゃってIEnumerator
            _battleSeq = eBattleSeq.ReportWait;

            // Clears the new-card list before the result request goes out.
            SeqReward.ClearNewCardList();


            // The callback arrives later. Failure shows an error dialog that leads to Map; success
            // shows the win panel and moves to ResultWin.
            DataManager.accessor.battleResult(delegate(DP_RESULT result ,daBattleEarning earning)
                {
                    SequenceManager.ShowProgressIcon(false);

                    DebugUtils.Assert((this != null), "在Lambda演算中对象无效");
                    // Mono付近の挙動が怪しいので、クエストを抜けた後に
                    // ガードをしながら安全を図る
                    if (this == null) {
                        return;
                    }

                    if (result != DP_RESULT.OK)
                    {
                        DebugUtils.LogWarning("BattleResult提交失败:" + result.ToString());
                        // Whatever the error code, the dialog's OK button calls NextScene(false).
                        ShowBattleErrorDialog(result);

                        // ここにはカードもあるかも知れないのでGUIだけは停止しとく。
                        battleGui.BatleDisableGUI();
                    }
                    else
                    {
                        // 報告成功

                        // 結果画面を出す
                        _resultWin = battleGui.SetPanelResultWin(earning, false);

                        SoundManager.GetBgmPlayer().PlayIntroLoop("BGM_WIN_INTRO", "BGM_WIN_LOOP", 1.0f);

                        // UpdateResultWin polls the panel created above and calls NextScene(true)
                        // once it is done.
                        _battleSeq = eBattleSeq.ResultWin;

                        // 生き残っているメンバーにリザルトの演出させる
                        _playerManager.ExecResult();

                        battleGui.SetHide();

                        _groundManager.DispGridLine(false);
                        _groundManager.DispEndLine(false);
                    }
                }
                , /*type*/BattleResult.WIN
                , /*totalLossTime*/string.Format("{0:f2}", _enemyManager.GetLossTimeAverage())
                , /*noDeath*/_playerManager.GetDeadNum() == 0
                , /*isSkillclear*/_playerManager.skillFinish
            );
        }
    }

    /// <summary>勝利リザルト待機</summary>
    private void UpdateResultWin()
    {
        // 勝利時間が終わったか
        if (_resultWin.IsDone())
        {
            // A win or a time-up ends here, and NextScene then picks Reward, Event, a tutorial
            // step or Map.
            NextScene(true);
        }
    }

    /// <summary>敗北リザルト待機</summary>
    private void UpdateResultLose()
    {
        // コンティニュー判定
        if (_resultLose.IsContinue())
        {
            // The panel is destroyed and its reference cleared before the return to Battle. The
            // next loss then creates a fresh panel.
            Destroy(_resultLose.gameObject);
            _resultLose = null;
            _battleSeq = eBattleSeq.Battle;
            IncContinueCount();

            // コンティニューの具体的な処理
            _playerManager.ContinueParty();
            _enemyManager.ContinueEnemy();
            _interfaceManager.EnableInput(true, true, true);

            // レイド時は制限時間を増やす

            if ((_DataManager_battle.getBattleMode() == BattleMode.RaidBoss) &&
                0.0f < _fContinueAddLimitTime)
            {
                // Starts the count-up animation. For example, with 30 bonus seconds the displayed
                // time first shows close to the old limit, then climbs by the full 30 s over 0.7 s
                // while the real limit already includes them.
                _fTimeCountupTimer = 0.7f;
                _fTimeCountupTimerMAX = _fTimeCountupTimer;
                _limitTime += _fContinueAddLimitTime;
            }
        }
        else if (_resultLose.IsGiveUp())
        {
            // RequestGiveUp switches to ReportWait, so this is not called again on the next step.
            RequestGiveUp();
        }
    }

    /// <summary>タイムアップ時のリザルト待ち</summary>
    private void UpdateResultTimeUp()
    {
        // Counts down the 3 s set when time ran out, while the time-up notice stays on screen.
        _counter -= GetDeltaTime();
        if (_counter <= 0.0f)
        {
            // テキスト表示が終わったら見えなくする
            _cmnDialog.Dismiss(true);

            // As with a win, ReportWait stops the report from being sent twice.
            _battleSeq = eBattleSeq.ReportWait;

            SequenceManager.ShowProgressIcon(true);


            DataManager.accessor.battleResult(delegate(DP_RESULT result, daBattleEarning earning)
                {
                    SequenceManager.ShowProgressIcon(false);

                    DebugUtils.Assert((this != null), "在Lambda演算中对象无效");
                    // Mono付近の挙動が怪しいので、クエストを抜けた後に
                    // ガードをしながら安全を図る
                    if (this == null) {
                        return;
                    }

                    if (result != DP_RESULT.OK)
                    {
                        DebugUtils.LogWarning("BattleResult提交失败:" + result.ToString());
                        ShowBattleErrorDialog(result);

                        // ここにはカードもあるかも知れないのでGUIだけは停止しとく。
                        _interfaceManager.GetBattleGUI().BatleDisableGUI();
                    }
                    else
                    {
                        // A time-up is shown on the win panel with the time-up flag. It then moves
                        // to ResultWin, so NextScene(true) follows.
                        _resultWin = _interfaceManager.GetBattleGUI().SetPanelResultWin(earning
                                                                                        , /*isTimeUp*/true);

                        _battleSeq = eBattleSeq.ResultWin;

                        _interfaceManager.GetBattleGUI().SetHide();

                        _groundManager.DispGridLine(false);
                        _groundManager.DispEndLine(false);

                        // 生き残っているメンバーにリザルトの演出させる
                        _playerManager.ExecResult();
                    }
                }
                , /*type*/BattleResult.TIMEUP
                );
        }
    }

    #endregion

    #region その他
    /// <summary>
    /// Battle time grows by the fixed step in every mode. Only raid mode counts the limit down and
    /// sends it to the HUD.
    /// </summary>
    private void UpdateTime()
    {
        float deltaTime = GetDeltaTime();
        _battleTime += deltaTime;

        // レイドボスであれば制限時間を減らす
        if (_DataManager_battle.getBattleMode() == BattleMode.RaidBoss)
        {
            // 演出用に戦闘前の時間を渡す為とって置く
            float limitTimeTmp = _limitTime;

            // 時間減らす
            // 当該WAVE攻略Bonus中は、時間を減らさない
            if (!_enemyManager.IsWaveBonus())
            {
                // While the enemy manager reports a wave bonus, the limit does not shrink.
                _limitTime -= deltaTime;
            }

            // タイムカウントアップ演出時に表示用に引く秒数を算出
            float fTimeCountupAddSecTmp = 0;
            // While the count-up runs, part of the continue bonus is taken off the displayed time,
            // and that part shrinks to zero as the timer runs out.
            if (0.0f < _fTimeCountupTimer)
            {
                _fTimeCountupTimer -= deltaTime;
                if (0.0f < _fTimeCountupTimer)
                {
                    // Example: a timer of 0.35 out of 0.7 gives 0.5, so with 30 bonus seconds the
                    // display reads 15 s below the real limit.
                    float fTimerPer = _fTimeCountupTimer / _fTimeCountupTimerMAX;
                    fTimeCountupAddSecTmp = _fContinueAddLimitTime * fTimerPer;
                }
                else
                {
                    // Resetting both to -1 stops this branch until the next continue.
                    _fTimeCountupTimer = -1.0f;
                    _fTimeCountupTimerMAX = -1.0f;
                }
            }

            // 演出用に減らした秒数を減らす
            float calcedLimitTime = _limitTime - fTimeCountupAddSecTmp;

            // インターフェースに時間を渡す
            _interfaceManager.SetTimeCounter(calcedLimitTime, limitTimeTmp);
        }
    }

    /// <summary>WaveごとのBGM変更を行う</summary>
    private void UpdateBGM()
    {
        // Picks the raid pair in raid mode, otherwise the boss or the main pair. Because it only
        // restarts music when the playing name differs from the loop name, it can be called on
        // every step.
        BgmPlayer bgm = SoundManager.GetBgmPlayer();

        string intro = null;
        string loop = null;

        if (_DataManager_battle.getBattleMode() == BattleMode.RaidBoss)
        {
            intro = _bgmTable._raidIntro;
            loop = _bgmTable._raidLoop;
        }
        else if (_enemyManager.IsBossMode())
        {
            intro = _bgmTable._bossIntro;
            loop = _bgmTable._bossLoop;
        }
        else
        {
            intro = _bgmTable._mainIntro;
            loop = _bgmTable._mainLoop;
        }

        // With no loop clip configured, the current music is left playing.
        if(loop == null){
            return;
        }

        // BGM名チェック
        if (bgm.GetPlayName() != loop)
        {
            if (intro != null)
            {
                bgm.PlayIntroLoop(intro, loop, 1.0f);
            }
            else
            {
                bgm.Play(loop);
            }
        }
    }

    /// <summary>キャラを追加する</summary>
    public void addCharaBehavior(CharaBehavior chr, bool bActive)
    {
        // The character is added to the list before OnAdd and SetActive run, so list queries
        // already include it during those calls.
        _aChara.Add(chr);
        chr.OnAdd();
        chr.SetActive(bActive);
    }

    /// <summary>キャラを削除する</summary>
    public void deleteCharaBehavior(CharaBehavior chr, bool forceDelete = false)
    {
        // Enemies, and any character deleted with forceDelete, leave the list and are destroyed.
        // Players stay in the list, deactivated, so queries with onlyActive false still see them.
        chr.OnDelete();
        if (forceDelete ||
            chr._type == eCharaType.ENEMY)
        {
            _aChara.Remove(chr);
            GameObject.Destroy(chr.gameObject);
        }
        else if (chr._type == eCharaType.PLAYER)
        {
            //味方が死んだら、待機状態の味方を入れ替わらせる
            chr.SetActive(false);
            // The first alive but inactive player in list order fills the slot. It appears at
            // ground cell (6,0) and walks to (5,1). If no such player exists, nothing replaces the
            // deleted one.
            List<CharaBehavior> subMemList = GetMemberList(eCharaType.PLAYER, /*onlyActive*/false, /*vesible*/false, /*onlyAlive*/true, /*onlyInground*/false);

            foreach (var subChr in subMemList)
            {
                if (subChr._isActive == false)
                {
                    subChr.SetActive(true);
                    subChr.SetState(eCharaState.Walk);
                    subChr._transform.position = GroundManager.GetPos(6, 0);


                    subChr._isMoveReq = true;
                    subChr._moveTarget = GroundManager.GetPos(5, 1);

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Read by other components to tell which phase the battle is in.
    /// </summary>
    public eBattleSeq GetBattleSequence()
    {
        return _battleSeq;
    }

    /// <summary>共通ダイアログ:バトルキャンセル</summary>
    private void ShowBattleCancelDialog()
    {
        // Shown after a give-up report succeeds. Its callback calls NextScene(false), which goes
        // to Map.
        GameObject CmnDlg = NGUITools.AddChild(
            _interfaceManager._panelBattleGUI._parentResult, (GameObject)Resources.Load("2D/Prefab/Common/Panel_Common"));
        CmnDlg.transform.localPosition = new Vector3(0, 0, -600);

        _cmnDialog = CmnDlg.GetComponent<PanelCommonDialog>();
        Action<bool> timeUpCmnFunc = delegate(bool resultTmp)
        {
            DebugUtils.Assert((this != null), "在Lambda演算中对象无效");
            // Mono付近の挙動が怪しいので、クエストを抜けた後に
            // ガードをしながら安全を図る
            if (this == null) {
                return;
            }

            NextScene(false);
            SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
        };

        _cmnDialog.SetCommonDialog(
            timeUpCmnFunc
            , PanelCommonDialog.TitleType.TextOnly, "已放弃战斗", NGUIFontColorTag.red + "合成卡片，来加强队伍吧！[-]\n合成素材可在自由任务中收集。", /*over0200*/true);
    }

    /// <summary>
    /// The error code is appended as an integer. Every code except ERR_BATTLE_ALREADY_USED_DATA
    /// gets an extra line of text.
    /// </summary>
    private void ShowBattleErrorDialog(DP_RESULT result)
    {
        int iResult = (int)result;
        string str = "战斗结果无法正确反映。\n";
        if (result != DP_RESULT.ERR_BATTLE_ALREADY_USED_DATA)
        {
            str += "\n此战斗已经结束。\n";
        }

        SequenceManager.SetErrorWindow(
            delegate(bool res)
            {
                DebugUtils.Assert((this != null), "在Lambda演算中对象无效");
                // Mono付近の挙動が怪しいので、クエストを抜けた後に
                // ガードをしながら安全を図る
                if (this == null) {
                    return;
                }

                NextScene(false);
                SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
            }
            ,
            "[D61900]网络错误[-]" + "\n" +
            str +
            "(Err:" + iResult + ")",
            "OK"
            );
    }

    /// <summary>リタイヤ処理</summary>
    public void RequestGiveUp()
    {
        // Public, and also called from UpdateResultLose. ReportWait is set first so FixedUpdate
        // does nothing while the LOSE report is pending. Either reply ends in a dialog that leads
        // to Map.
        _battleSeq = eBattleSeq.ReportWait;
        // なんちゃってIEnumerator
        SoundManager.GetBgmPlayer().FadeOut(0.3f);
        SequenceManager.ShowProgressIcon(true);

        DataManager.accessor.battleResult(delegate(DP_RESULT result, daBattleEarning earning)
            {
                SequenceManager.ShowProgressIcon(false);

                DebugUtils.Assert((this != null), "在Lambda演算中对象无效");
                // Mono付近の挙動が怪しいので、クエストを抜けた後に
                // ガードをしながら安全を図る
                if (this == null)
                {
                    return;
                }

                if (result != DP_RESULT.OK)
                {
                    DebugUtils.LogWarning("BattleResult提交失败:" + result.ToString());
                    ShowBattleErrorDialog(result);
                }
                else
                {
                    ShowBattleCancelDialog();
                }
            }
            , /*type*/BattleResult.LOSE
        );
    }

    /// <summary>見つける（名前で）</summary>
    public CharaBehavior FindCharaByName(string name)
    {
        // Returns the first match in list order, or null. Inactive and dead characters are
        // included.
        foreach (var chr in _aChara)
        {
            if(chr.name == name){
                return chr;
            }
        }
        return null;
    }

    /// <summary>見つける（ゲーム内IDで）</summary>
    public CharaBehavior FindChara(int charaID)
    {
        foreach (var chr in _aChara)
        {
            // Same first-match rule as the name lookup, but compares the parameter cid.
            if (chr._param.cid == charaID)
            {
                return chr;
            }
        }
        return null;
    }
    
    /// <summary>見つける（索引で）</summary>
    public CharaBehavior FindEnemy(int idx)
    {
        // Only enemies are checked, so a player with the same _index is never returned.
        foreach (var chr in _aChara)
        {
            if (chr._type == eCharaType.ENEMY)
            {
                if (chr._index == idx)
                {
                    return chr;
                }
            }
        }
        return null;
    }

    /// <summary>ヘルパーを見つける</summary>
    public CharaBehavior FindHelper()
    {
        // Returns the first helper of any side, friend or not.
        foreach (var chr in _aChara)
        {
            if (chr._param.isHelper)
            {
                return chr;
            }
        }
        
        return null;
    }

    /// <summary>近接キャラを見つける　射程内のキャラリストを帰す</summary>
    public List<Pair<CharaBehavior, float>> FindNear(CharaBehavior src, eCharaType charaType, float fLength)
    {
        // The range test adds the target's bodyRadius. For example, with fLength 2 and radius 0.5,
        // a target 2.4 away is included. Distance is measured in full 3D, and the result is
        // ordered by CompareFindList.
        List<Pair<CharaBehavior, float>> result = new List<Pair<CharaBehavior, float>>(3);

        _aChara.ForEach(chr =>
        {
            if (chr == src)
            {
                return;
            }
            if (chr._type != charaType)
            {
                return;
            }
            if (!chr._isActive)
            {
                return;
            }
            if (!chr.IsAlive())
            {
                return;
            }

            Vector3 dif = (chr._transform.position - src._transform.position);
            float distance = dif.magnitude;
            // 射程と自分のボディ半分も含める
            if (distance < fLength + chr._param.bodyRadius)
            {
                result.Add(new Pair<CharaBehavior, float>(chr, distance));
            }
        });

        // ソート
        result.Sort(new CompareFindList());

        return result;
    }

    /// <summary>射程内の同列のキャラリストを帰す</summary>
    public List<Pair<CharaBehavior, float>> FindLine(CharaBehavior src, eCharaType charaType, float fLength, bool checkRight, bool checkLeft)
    {
        // Targets must share the source's GroundZ lane unless they are bosses, and must lie inside
        // the x bounds. A target at the same x passes both direction flags, since dif.x is then
        // neither above nor below 0.
        List<Pair<CharaBehavior, float>> result = new List<Pair<CharaBehavior, float>>(5);

        _aChara.ForEach(chr =>
        {
            if (chr == src)
            {
                return;
            }
            if (chr._type != charaType)
            {
                return;
            }
            if (!chr._isActive)
            {
                return;
            }
            if (!chr.IsAlive())
            {
                return;
            }
            if (chr.GroundZ() != src.GroundZ() && chr._param.moveType != MOVE_TYPE.BOSS)
            {
                return;
            }
            if (!GroundManager.isInboundX(chr._transform.position))
            {
                return;
            }

            Vector3 dif = (chr._transform.position - src._transform.position);
            if(!checkRight && dif.x > 0){
                return;
            }
            if (!checkLeft && dif.x < 0)
            {
                return;
            }

            float distance = dif.magnitude;
    
                // 射程
                if (distance < fLength)
                {
                    result.Add(new Pair<CharaBehavior, float>(chr, distance));
                }
        });

        // ソート
        result.Sort(new CompareFindList());

        return result;
    }

    /// <summary>縦列ベースで射程内の同列のキャラリストを帰す</summary>
    public List<Pair<CharaBehavior, float>> FindLineX(CharaBehavior src, eCharaType charaType, float fLength)
    {
        // Like FindLine but keyed on the GroundX column. Bosses get no exemption, and there are no
        // direction flags.
        List<Pair<CharaBehavior, float>> result = new List<Pair<CharaBehavior, float>>(5);

        _aChara.ForEach(chr =>
        {
            if (chr == src)
            {
                return;
            }
            if (chr._type != charaType)
            {
                return;
            }
            if (!chr._isActive)
            {
                return;
            }
            if (!chr.IsAlive())
            {
                return;
            }
            if (chr.GroundX() != src.GroundX())
            {
                return;
            }
            if (!GroundManager.isInboundX(chr._transform.position))
            {
                return;
            }

            Vector3 dif = (chr._transform.position - src._transform.position);
            float distance = dif.magnitude;
            // 射程
            if (distance < fLength)
            {
                result.Add(new Pair<CharaBehavior, float>(chr, distance));
            }
        });

        // ソート
        result.Sort(new CompareFindList());

        return result;
    }

    /// <summary>魔法ターゲットを帰してくる。後ろにいるキャラを優先し、誰もいなかったらカラ。</summary>
    public List<Pair<CharaBehavior, float>> FindMagicTarget(CharaBehavior src, eCharaType charaType)
    {
        // There is no range limit. For enemy targets (dir 1), targets with a larger x count as
        // behind. For player targets, those with a smaller x do. Example: a source at x = 2 with
        // enemies at 5 and 1 returns only the one at 5. Same-x targets count as front, and the
        // list can be empty.
        List<Pair<CharaBehavior, float>> resultF = new List<Pair<CharaBehavior, float>>(5);
        List<Pair<CharaBehavior, float>> resultB = new List<Pair<CharaBehavior, float>>(5);

        int dir = (charaType == eCharaType.ENEMY) ? 1 : -1;

        _aChara.ForEach(chr =>
        {
            if (chr == src)
            {
                return;
            }
            if (chr._type != charaType)
            {
                return;
            }
            if (!chr._isActive)
            {
                return;
            }
            if (!chr.IsAlive())
            {
                return;
            }
            if (chr.GroundZ() != src.GroundZ())
            {
                return;
            }
            if (!GroundManager.isInboundX(chr._transform.position))
            {
                return;
            }

            Vector3 dif = (chr._transform.position - src._transform.position);
            float distance = dif.magnitude;


            //後ろ
            if ((src._transform.position.x - chr._transform.position.x) * dir < 0)
            {
                resultB.Add(new Pair<CharaBehavior, float>(chr, distance));
            }
            else
            {
                resultF.Add(new Pair<CharaBehavior, float>(chr, distance));
            }
        });

        // 後ろに当たりがいたら
        if (resultB.Count > 0)
        {
            // ソート
            resultB.Sort(new CompareFindList());

            return resultB;
        }

        // ソート
        resultF.Sort(new CompareFindList());



        return resultF;
    }

    /// <summary>存在情報リストを帰す</summary>
    public List<CharaBehavior> GetMemberList(eCharaType type, bool onlyActive, bool onlyVisible, bool onlyAlive, bool onlyInGround)
    {
        // ALL matches every type, and the list keeps _aChara order. GetMemberCount applies the
        // same filters, so its count matches this list's size for equal arguments.
        List<CharaBehavior> hitlist = new List<CharaBehavior>(10);

        _aChara.ForEach(chr =>
        {
            if (type != eCharaType.ALL && chr._type != type)
            {
                return;
            }
            if (onlyActive && !chr._isActive)
            {
                return;
            }
            if (onlyAlive && !chr.IsAlive())
            {
                return;
            }
            if (onlyInGround && !GroundManager.isInbound(chr._transform.position))
            {
                return;
            }
            hitlist.Add(chr);
        });

        return hitlist;
    }

    /// <summary>存在情報リストの数を帰す</summary>
    public int GetMemberCount(eCharaType type, bool onlyActive, bool onlyVisible, bool onlyAlive, bool onlyInGround)
    {
        int ret = 0;
        // An empty list returns 0 without iterating.
        if (_aChara.Count == 0)
        {
            return ret;
        }

        _aChara.ForEach(chr =>
        {
            if (type != eCharaType.ALL && chr._type != type)
            {
                return;
            }
            if (onlyActive && !chr._isActive)
            {
                return;
            }
            if (onlyAlive && !chr.IsAlive())
            {
                return;
            }
            if (onlyInGround && !GroundManager.isInbound(chr._transform.position))
            {
                return;
            }
            ret++;
        });

        return ret;
    }

    /// <summary>活躍している属性リストを帰す</summary>
    public List<ELEMENT_TYPE> GetActiveManaList(bool containSub = false)
    {
        // Each element appears once, in first-seen order. Bench players are included only when
        // containSub is true, and helpers that are not friends are skipped.
        List<ELEMENT_TYPE> hitlist = new List<ELEMENT_TYPE>(10);

        _aChara.ForEach(chr =>
        {
            // プレイヤー以外は除外
            if (chr._type != eCharaType.PLAYER)
            {
                return;
            }

            // アクティブ以外は除外(つまり後列のやつは別に参照される)
            if (!chr._isActive && !containSub)
            {
                return;
            }

            // 死んでても除外
            if (!chr.IsAlive())
            {
                return;
            }

            // 敵ヘルパー除外
            if (chr._param.isHelper && !chr._param.isFriend)
            {
                return;
            }

            ELEMENT_TYPE mana = Constants.GetJobMana(chr._param.jobType);
            if (!hitlist.Contains(mana))
            {
                hitlist.Add(mana);
            }
        });

        return hitlist;
    }

    /// <summary>キャラのリストを返す</summary>
    public List<CharaBehavior> GetAllCharaList()
    {
        // Returns the live list itself, so any change a caller makes alters what every query sees.
        return _aChara;
    }

    /// <summary>宝発生させる</summary>
    public void ProduceTreasureBox(Vector3 pos, TreasureType type, int index, bool isRaid)
    {
        // At most four chests are placed. _treasureNum doubles as the GUI slot index, 0 to 3.
        if (_treasureNum >= 4)
        {
            return;
        }

        _interfaceManager.GetBattleGUI().ProduceTreasureBox(_treasureNum, pos, type, isRaid);
        _treasureNum++;
        if (_DataManager_battle.treasureOwnerIndex != null)
        {
            // The owner index is only recorded when the battle data already holds a list for it.
            _DataManager_battle.treasureOwnerIndex.Add(index);
        }
    }

    // 宝の獲得数を返す
    public int GetTreasureNum() { return _treasureNum; }

    /// <summary>ボスラインを探して帰す。無ければマイナス値</summary>
    public float GetBossLine()
    {
        return _bossLine;
    }

    public void SetStartReqFriend()
    {
        // Does nothing until a win or time-up panel exists.
        if(_resultWin != null)
        {
            _resultWin.SetStartReqFriend();
        }
    }

    public bool IsWaitReqFriend()
    {
        // Outside a tutorial battle this always returns false.
        if(_tutorial != null)
        {
            return _tutorial.IsWaitReqFriend();
        }
        return false;
    }

    #endregion
}
