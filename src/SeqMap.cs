/*
 * Runs the map scene as a state machine driven by Update. Each frame Update refreshes the status
 * bar, then polls whichever panel the current _state owns (world map, area map, town or helper
 * select) and reacts to that panel's own state: it moves between maps, starts a quest or raid,
 * plays reward effects or changes the scene through SequenceManager. Static fields
 * (_currentMapType, _currentAreaID, _currentTownID and the _showNext* flags) keep the player's
 * place across scene loads, so CreateMap can rebuild the matching panel on entry. Server calls go
 * through DataManager.accessor, and their callbacks set the next state; while a request or fade is
 * pending, _state is Max or FadeWait, so no map panel is polled. Dialogs share one
 * PanelCommonDialog slot, and CheckNotification walks the NotifyMode enum one step at a time to
 * show startup notices in a fixed order, while the AsyncReceiver coroutine refreshes temporary
 * server data on an interval.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

//================================================================================
// マップシーン
//--------------------------------------------------------------------------------
/**
 * @brief マップシーン
 */
//================================================================================

public class SeqMap : MonoBehaviour
{
	/// 現在のマップ.
	public static int _currentAreaID = -1;
	/// <summary>
	/// -1 means no town is selected. The value _raidBossTownID marks the raid pseudo town instead
	/// of a real place. Both IDs are static, so they outlive a reload of the Map sequence;
	/// ClearMapStaticValues, Exit and the master-data and cover-finished paths set them back to -1.
	/// </summary>
	public static int _currentTownID = -1;

	/// 魔神討伐の仮町ID.
	public static readonly int _raidBossTownID = 999;

	/// 魔神討伐か.
	public static bool isRaidTown
	{
		// True while the town being shown is the raid pseudo town. CreateMap, UpdateMapDispStatus
		// and InitCoverInfo use it to hide place names, the raid button and the cover info button.
		get { return (_currentTownID == _raidBossTownID); }
	}

	/// コインショップのモード
	private enum CoinShopMode
	{
		MODE_STAMINA = 0,
		MODE_SOUL,
	}
	/// <summary>
	/// Stored by CoinShop and StoneShop. Only OnCoinShopClose reads it, to decide whether closing
	/// the shop re-runs CheckAP or CheckSoul.
	/// </summary>
	private CoinShopMode _modeCoinShop;

	/// タウンの実行モード
	private enum TownExecMode
	{
		Quest = 0,
		Raid,
	}
	/// <summary>
	/// Set to Quest when a quest is picked and to Raid inside the SelectRaid fade callback. When
	/// helper selection reports Decide, the SelectHelper state reads it to call ExecRaid or
	/// ExecQuest.
	/// </summary>
	private TownExecMode _execMode;

	//================================================================================
	// 内部参照用のクラス定義、enum定義
	//--------------------------------------------------------------------------------

	/// マップシーンの状態
	public enum MapSeqState
	{
		GetMapInfo = 0,		// 情勢・受注済みクエスト情報を取得
		WorldMap,			// 世界地図の状態
		AreaMap,			// エリアマップの状態
		SelectQuest,		// クエスト選択中
		SelectHelper,		// PT&ヘルパー選択中
		TreasureOpen,		// 宝箱を開いている
		ItemGetEffect,		// アイテム入手演出中
		RaidBossEffect,		// 魔神出現演出中
		CoverFeverEffect,	// 進軍演出中
		/// <summary>
		/// Update has no case for FadeWait or InfoWait, so in those states a frame only refreshes
		/// the status bar. The fade callback or the dialog's OK callback must assign the next
		/// state, or the scene stays there.
		/// </summary>
		FadeWait,			// フェード演出中
		TownAnimWait,		// タウンの演出待ち
		InfoWait,			// ダイアログを消すのを待っている状態
		DecAP,				// AP消費演出中

		/// <summary>
		/// Max doubles as the idle state. Start sets it, and ExecQuest, scene changes and the
		/// helper Decide path set it too, so Update returns at once and polls no panel until a
		/// callback assigns a real state.
		/// </summary>
		Max,
	}

	/// マップモード
	public enum MapType
	{
		World = 0,
		Area,
		Town,

		Max,
	}

	//================================================================================
	// 内部変数
	//--------------------------------------------------------------------------------

	// カメラ
	public Camera				_camera;

	// 各パネル
	public PanelMainMenu		_mainMenu;
	public SeqMapTutorial		_mapTutorial;
	/// <summary>
	/// The panel fields are created on first use from a Resources prefab, under the matching _null*
	/// parent object, and reused after that. The world map is the only panel that is destroyed and
	/// set to null when the player leaves it.
	/// </summary>
	private PanelWorldMap		_panelWorldMap;
	public GameObject			_nullWorldMap;
	private PanelAreaMap		_panelAreaMap;
	public GameObject			_nullAreaMap;
	private PanelTown			_panelTown;
	public GameObject			_nullTown;
	private PanelHelperSelect	_panelHelperSelect;
	public GameObject			_nullHelperSelect;
	
	// 汎用演出関連
	private PanelGetItem		_panelGetItem;
	public GameObject			_nullItemGetEffect;
	/// <summary>
	/// Created by OpenTreasureBox. It is destroyed and nulled once a non-card item moves on to the
	/// item effect.
	/// </summary>
	private ItemTreasureBox		_treasureBox;

	// プレイヤー情報
	public GameObject			_nullPlayerInfo;
	public UILabel				_playerName;
	public UILabel				_playerLv;
	public UIFilledSprite		_lvGage;
	public GameObject			_nullApTime;
	public UILabel				_apTime;
	public UILabel				_apVal;
	public UILabel				_apValShadow;
	public UIFilledSprite		_apGage;
	/// <summary>
	/// The button's active and enabled state also decides whether the Android back key may trigger
	/// Exit in Update.
	/// </summary>
	public UIButton				_btnExit;
	public UISprite				_exitBtnSprite;

	// コモンダイアログ
	public GameObject			_nullCommonDialog;
	/// <summary>
	/// Shared single dialog slot. Every path that dismisses the dialog must also set this field to
	/// null, because CreateCommonDialog builds a new dialog only when the field is null, and
	/// CheckNotification does nothing while it is set.
	/// </summary>
	private PanelCommonDialog	_commonDialog;

	// クエスト情報
	private QuestDigest			_selectedQuest;
	/// <summary>
	/// Set from PanelTown.GetSelectedRaidBossInfo when soul is checked or a raid is chosen.
	/// ExecRaid only asserts that it is set; the raid request itself reads DataManager.raid.
	/// </summary>
	private RaidInfo			_selectedRaidInfo;

	// 魔神関連
	public GameObject				_nullRaidBossItem;
	private RaidBossIcon			_raidBossIcon;
	private PanelRaidBossEffect		_raidBossEffect;
	public GameObject				_nullEventEffect;
	/// <summary>
	/// Pending flag. UpdateMapDispStatus sets it when a newly owned boss appears, and the AreaMap
	/// and SelectQuest states play the effect on their next idle frame, before any notice.
	/// </summary>
	private bool					_showRaidBossEffect;

	// 進軍関連
	public GameObject		_nullAreaCompItem;
	private AreaCompState	_areaCompState;
	/// <summary>
	/// Set by UpdateMapInfo from DataManager.cover.hasFeverEffect. It is cleared when the fever
	/// effect ends, or when it turns out no fever mode is active. While it is set, ShowCoverStatus
	/// keeps the fever info hidden.
	/// </summary>
	private bool			_showCoverFeverEffect;

	// コインショップ
	private PanelCoinShop	_panelCoinShop;
	/// <summary>
	/// True once a recovery request has succeeded. RecoverAPCancel and RecoverSoulCancel then leave
	/// the panel's selection alone. CheckAP, CheckSoul and each recovery call set it back to false
	/// first.
	/// </summary>
	private bool			_shopPurchased;

	// FinteraBlocker用、マップシーンのコライダー
	public Collider _touchBlock;

	// サブレター(サイドカバー)用のGameObject
	public GameObject[] _sideCover;

	//--------------------------------------------------------------------------------

	/// 現在の状態
	private MapSeqState	_state;

	// AP消費演出用
	private float	_counter;
	/// <summary>
	/// Stamina before questEntry or raidEntry. The DecAP animation counts down from this value to
	/// the charged value.
	/// </summary>
	private int		_staminaPre;		// 演出前のスタミナ
	/// <summary>
	/// -1 (set in Awake and at the end of DecAP) means the real stamina is shown.
	/// UpdateMapDispStatus uses this value only when it is above 0.
	/// </summary>
	private int		_staminaDisp;		// 演出時のスタミナ

	/// 使用したリカバリーアイテム名
	private string _usedRecoverItem = string.Empty;

	//--------------------------------------------------------------------------------

	/// 今のマップ
	public static MapType	_currentMapType;

	/// クエストの最終状況により、地図表示後に開始メッセージを出すか
	public static bool _showNextMainInfo;
	/// <summary>
	/// The three _showNext* flags are one-shot. InformNextMain, InfoNextChain and
	/// InformNextCoverEvent each clear their own flag when run from an idle SelectQuest frame, and
	/// ClearMapStaticValues clears all three. When several are set, main is shown first, then
	/// chain, then cover.
	/// </summary>
	public static bool _showNextChainInfo;
	public static bool _showNextCoverInfo;

	/// 連鎖クエストフラグ
	private List<int> _newCampaignQuestList;

	/// 日跨ぎ後の演出チェックを入れるか
	public static bool _checkDayProceedAfter;

	//--------------------------------------------------------------------------------

	//================================================================================
	// 初期化関係
	//--------------------------------------------------------------------------------

	//******************************
	// 内部インスタンス初期化
	//------------------------------

	private void Awake()
	{
		// Panel references start as null, so each Create* method builds its prefab the first time
		// it is needed.
		_panelWorldMap = null;		// 世界地図
		_panelAreaMap = null;		// エリアマップ
		_panelTown = null;			// タウン
		_panelHelperSelect = null;	// ヘルパー選択
		_panelGetItem = null;		// アイテム入手演出
		_panelCoinShop = null;		// コインショップ
		_treasureBox = null;		// 宝箱
		
		_selectedQuest = null;		// 受注したクエスト
		_selectedRaidInfo = null;	// 魔神討伐情報

		_commonDialog = null;		// コモンダイアログ
		_raidBossIcon = null;		// 魔神アイコン
		_raidBossEffect = null;		// 魔神出現演出
		_areaCompState = null;		// 進軍状態表示
		
		// FinteraBlocker用トリガー
		_touchBlock.enabled = false;

		// Startup notices begin at the first NotifyMode step. StartMap switches this to None
		// during the tutorial.
		_notifyMode = NotifyMode.CheckEntry;

		// -1 means no stamina animation is running.
		_staminaDisp = -1;
		// AsyncReceiver sets the real refresh time when it starts. checkRefreshTmpData can set it
		// back to 0 later to pull the next refresh forward.
		_nextTmpUpdateTime = 0;
	}

	//------------------------------

	private void StartMap()
	{
		// PT読み込み
		CharacterFactory.LoadParty();

		// Runs before CreateMap, so the quest map data, the player header and the fever flag are
		// current when the panels are built.
		UpdateMapInfo();

		// メインメニュー初期化
		bool isTutorial = SequenceManager.IsTutorial();
		// On the world map CreateMap puts the main menu into StandBy. The menu is brought in only
		// on area and town maps, and never in the tutorial.
		if (  _currentMapType != MapType.World
		   && !isTutorial
		   )
		{
			_mainMenu.BringIn();
		}

		// チュートリアル
		if (isTutorial)
		{
			_mapTutorial.StartTutorial();
			// The tutorial drives its own flow, so the startup notice chain is switched off
			// completely.
			_notifyMode = NotifyMode.None;
			_btnExit.isEnabled = false;
			_btnExit.UpdateColor(false, true);	// 初回アラートのコライダー干渉防止
		}
		else
		{
			_btnExit.isEnabled = true;
		}

		// The flag is set again only by ShowCoverFeverEffect or by CheckAP reading the fever mode.
		_isFeverTime = false;

		// マップ作成
		CreateMap(_currentMapType);

		// 受信
		StartCoroutine("AsyncReceiver");
	}

	//------------------------------

	private void Start()
	{
		// Music starts before the day check, so it plays even while the server request is pending.
		PlayBGM();

		// Max keeps Update idle until CreateMap sets a real state. CreateMap is called from
		// StartMap or from the day-check callback.
		_state = MapSeqState.Max;
		_touchBlock.enabled = false;
		SetSideCover(false);

		// 日付更新後の表示チェック条件
		bool checkDayproceed = true;
		// With no deferred check pending, the day change is checked only if isDayProceed reports
		// one. Even then, if NeedCheckDayProceedAfter says a post-quest effect still has to play,
		// the check is skipped now and _checkDayProceedAfter stays true. A later Start then finds
		// the flag set, keeps checkDayproceed true and runs the check.
		if (_checkDayProceedAfter == false)
		{
			checkDayproceed = DataManager.accessor.isDayProceed();
			if (checkDayproceed == true)
			{
				// 日付更新後にチェックが必要な演出かチェック
				_checkDayProceedAfter = NeedCheckDayProceedAfter();
				if (_checkDayProceedAfter == true)
				{
					// 必要なし
					checkDayproceed = false;
				}
			}
		}

		// The flag is cleared before the request, so a deferred check runs only once.
		if (checkDayproceed == true)
		{
			// 日付の更新を確認
			_checkDayProceedAfter = false;
			SequenceManager.ShowProgressIcon(true);
			DataManager.accessor.checkDayProceed
			(	(DP_RESULT result) =>
				{
					SequenceManager.ShowProgressIcon(false);
					DebugUtils.Log("On checkDayProceed OK / Res:" + result);
					// Stale master data still builds the map so the screen is usable. Instead of
					// StartMap (party load, notices, AsyncReceiver), the master-data notice is
					// forced at once. It overrides the CheckEntry mode that CreateMap has just
					// set.
					if( result == DP_RESULT.ERR_MASTER_NEEDUPDATE ){
						SequenceManager.FinishTransition();
						UpdatePlayerInfo();
						CreateMap(_currentMapType);
						_notifyMode = NotifyMode.MasterDataUpdate;
						showUpdateMasterData(false);
					}else{
						StartMap();
					}
				}
			);
		}
		else
		{
	        StartMap();
		}
	}

	//--------------------------------

	private void OnDestroy()
	{
		DebugUtils.Log("SeqMap.OnDestroy()", eDebugLogLevel.Verbose);
		// StopCoroutine with a string stops only coroutines that were started by name, which is
		// how StartMap starts AsyncReceiver.
		StopCoroutine("AsyncReceiver");
	}

	//--------------------------------
	
	private bool NeedCheckDayProceedAfter()
	{
		// For the raid town the day check is deferred only when returning from a raid that is
		// still open and still has a selected boss.
		if(isRaidTown)
		{
			if( PanelTown.lastMode != PanelTown.LastMode.AfterRaid ||
				!DataManager.gameinfo.raid.isOpen ||
				PanelTown.GetSelectedRaidBossInfo() == null )
				return false;
			return true;
		}
		else
		{
			// チュートリアル中は、絶対にチェックしない
			if( SequenceManager.IsTutorial() || _currentAreaID < 0 )
				return false;
			
			// 進軍演出の発生条件か
			if( isCoverEventArea &&
				!DataManager.gameinfo.cover.isPlayable )
				return false;

			// Both the area and the last played quest must exist; without either of them there is
			// no effect to wait for.
			daAreaInfo area_info = DataManager.map.getAreaInfo(_currentAreaID);
			QuestDigest last_digest = DataManager.quest.lastPlayedQuest;
			if(area_info == null) return false;
			if(last_digest == null) return false;

			// Inside a town the effect to wait for is quest progress. On the area map it is a
			// newly opened route. Each case also needs its static effect flag, which ExecQuest and
			// ExecRaid set.
			if( _currentTownID >= 0 )
			{
				// マップ横移動クエストが終了したか

				// 最終クエスト情報が演出チェック後か
				if( !PanelTown._setQuestEffect )
					return false;

				// The current digest is the fresh progress for the same quest, and comparing it
				// with lastPlayedQuest shows whether that quest advanced. For example, a treasure
				// slot that was closed in the last digest but is open now returns true; without
				// gimmicks, stepCurrent 3 becoming 4 returns true.
				QuestDigest current_digest = DataManager.quest.getDigestProgress (last_digest.quest_id);

				// フィールドギミック中、新しくギミックが解放されているかをチェック
				if (last_digest.eneset_treasure != null)
				{
					for (int i = 0; i < last_digest.eneset_treasure.Length; i++)
					{
						if (last_digest.eneset_treasure[i].isClosed &&
							!current_digest.eneset_treasure[i].isClosed)
						{
							return true;
						}
					}
				}
				else
				{
					// ギミック以外のなら進んでいるかをチェック
					if (current_digest.stepCurrent > last_digest.stepCurrent)
					{
						return true;
					}
				}
			}
			else
			{
				// 新しいマップへの移動クエストが終了したか

				// 最終クエスト情報が演出チェック後か
				if( !PanelAreaMap._setRouteOpenEffect )
					return false;

				// 新しく発生したルートがあるかをチェック
				if( DataManager.quest.isRouteOpenQuest )
				{
					// A route matches when it has no events and the same area, from and to as the
					// last quest. The first match returns true.
					daRouteInfo set_quest = null;
					
					for (int i = 0; i < area_info.routes.Count; i++)
					{
						set_quest = area_info.routes[i];
						
						if( set_quest.events == 0 &&
							set_quest.areaId == last_digest.area_id &&
							set_quest.from   == last_digest.from &&
							set_quest.to     == last_digest.to )
						{
							return true;
						}
					}
				}
			}
		}
		
		// 演出チェック条件に当てはまらない場合
		return false;
	}

	//--------------------------------

	private void UpdatePlayerInfo()
	{
		// Skipped while user or player data is missing. The gauge is disp_exp divided by next_exp
		// as floats, so 30 of 120 fills 0.25.
		if( DataManager.user != null &&
			DataManager.user.player != null )
		{
			string name = DataManager.user.player.name;
			_playerName.text = name;

			//--------------------
			
			int lv = DataManager.user.player.lv;
			_playerLv.text = lv.ToString();
			float value = (float)DataManager.user.player.disp_exp / (float)DataManager.user.player.next_exp;
			_lvGage.fillAmount = value;
		}
	}
	
	//--------------------------------

	private void ShowCoverEventIsOver()
	{
		// Single-OK notice. Its callback clears _commonDialog so later dialogs can be created.
		CreateCommonDialog();

		// 一つのボタンのみ
		_commonDialog.SetCommonDialog
		(	delegate(bool result)
			{
				DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
				if( this == null ){
					return;
				}	
				SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
				_commonDialog.Dismiss(true);
				_commonDialog = null;
			},
			PanelCommonDialog.TitleType.None,
			string.Empty,
			"战之年代记活动已结束。",
			true,
			false
		);
		_commonDialog.SetOKButtonTxt("OK");
	}
	
	//--------------------------------

	private void UpdateMapInfo()
	{
		// Rebuilds quest map data and the player header, then re-reads whether a fever effect is
		// pending. The flag stays false while cover play is off.
		DataManager.quest.updateMap();
		UpdatePlayerInfo();
		
		_showCoverFeverEffect = false;
		if( DataManager.cover.isPlayable )
		{
			_showCoverFeverEffect = DataManager.cover.hasFeverEffect();
		}

		// 冒険終了画面で使うフラグ
		PanelLvUpChara._newQuestCharaList.Clear();
	}

	//================================================================================
	// using関連
	//--------------------------------------------------------------------------------

	void OnEnable()
	{
		// Subscribed in OnEnable and removed in OnDisable, so a disabled scene stops receiving
		// finger events.
		FingerGestures.OnFingerDown += this.SeqMap_OnFingerDown;
	}

	void OnDisable()
	{
		FingerGestures.OnFingerDown -= this.SeqMap_OnFingerDown;
	}

	//================================================================================
	// サウンド関係
	//--------------------------------------------------------------------------------

	private void PlayBGM()
	{
		// The world map uses the menu track. Other maps keep the field loop and only fade it in if
		// it is already playing; otherwise they start the intro followed by the loop. Moving
		// between area and town therefore does not restart the music.
		if( _currentMapType == MapType.World )
		{
			SoundManager.GetBgmPlayer().Play("BGM_MENU");
		}
		else
		{
			if( SoundManager.GetBgmPlayer().IsPlaying("BGM_FIELD_01_LOOP") )
			{
				SoundManager.GetBgmPlayer().FadeIn(0.3f);
			}
			else
			{
				SoundManager.GetBgmPlayer().PlayIntroLoop("BGM_FIELD_01_INTRO", "BGM_FIELD_01_LOOP", 1.0f);
			}
		}
	}

	//================================================================================
	// 魔神討伐処理
	//--------------------------------------------------------------------------------
	
	private void CreateRaidBossIcon()
	{
		// Idempotent: returns at once when the icon exists, so UpdateMapDispStatus can call it
		// every frame.
		if( _raidBossIcon != null )
		{
			return;
		}
		
		GameObject btn_obj = NGUITools.AddChild(_nullRaidBossItem, Resources.Load("2D/Prefab/NetEvent/Button_BossIcon") as GameObject);
		btn_obj.name = "Button_BossIcon";
		_raidBossIcon = btn_obj.GetComponent<RaidBossIcon>();
		_raidBossIcon.Initialize(gameObject);
	}
	
	//--------------------------------
	
	private void ShowRaidBossEffect()
	{
		// Needs the effect panel that CreateRaidEventItem builds. Without it the pending flag
		// stays set and the call is retried on the next idle frame.
		if( _raidBossEffect == null )
		{
			return;
		}
		
		SoundManager.GetBgmPlayer().FadeOut(0.2f, 0.3f);
		SoundManager.GetSePlayer().PlaySE("SE_EVENT_OPEN");
		
		_raidBossEffect.StartEffect();
		
		// The flag is cleared before playback. RaidBossEffect then keeps Update idle until
		// EndRaidEffect runs.
		_showRaidBossEffect = false;
		_state = MapSeqState.RaidBossEffect;
	}
	
	//--------------------------------
	
	private void EndRaidEffect()
	{
		// Its name is passed as a string to PanelRaidBossEffect.Initialize in CreateRaidEventItem,
		// so renaming the method breaks that link. It destroys the panel so a later appearance
		// builds a fresh one.
		_raidBossEffect.gameObject.SetActive(false);
		NGUITools.Destroy(_raidBossEffect.gameObject);
		_raidBossEffect = null;
		
		_showRaidBossEffect = false;
		DataManager.raid.clearNewOwnedBossEffect();
		
		CreateRaidBossIcon();
		_raidBossIcon.ShowButton(true);
		_raidBossIcon.SetInactiveMode(false);
		
		// Returns to the map state the effect interrupted; the effect only ever starts from
		// AreaMap or SelectQuest.
		if( _currentMapType == MapType.Area )
		{
			_state = MapSeqState.AreaMap;
		}
		else
		{
			_state = MapSeqState.SelectQuest;
		}
		
		SoundManager.GetBgmPlayer().FadeIn(0.2f);
	}

	//================================================================================
	// 進軍関連
	//--------------------------------------------------------------------------------
	
	private void ShowCoverFeverEffect()
	{
		SoundManager.GetBgmPlayer().FadeOut(0.2f, 0.3f);
		SoundManager.GetSePlayer().PlaySE("SE_EVENT_OPEN");
		
		// A new fever panel is instantiated every time and reports back through the method name
		// "EndFeverEffect". The CoverFeverEffect state keeps Update idle in the meantime.
		GameObject btn_obj = NGUITools.AddChild(_nullEventEffect, Resources.Load("2D/Prefab/NetEvent/Panel_Travel_Fever") as GameObject);
		PanelFeverEffect effect = btn_obj.GetComponent<PanelFeverEffect>();
		effect.Initialize
		(	DataManager.cover.fever.type,
			DataManager.cover.feverText,
			gameObject,
			"EndFeverEffect"
		);

		_state = MapSeqState.CoverFeverEffect;
		_isFeverTime = true;
	}

	//--------------------
	
	private void EndFeverEffect()
	{
		// Clears both the local flag and the fever-effect marker in DataManager.cover, then
		// returns to the interrupted map state.
		_showCoverFeverEffect = false;
		DataManager.cover.clearFeverModeEffect();
		
		if( _currentMapType == MapType.Area )
		{
			_state = MapSeqState.AreaMap;
		}
		else
		{
			_state = MapSeqState.SelectQuest;
		}
		
		SoundManager.GetBgmPlayer().FadeIn(0.2f);
	}
	
	//================================================================================
	// いつもの処理
	//--------------------------------------------------------------------------------

	// ポーズ(例外値も来る)
	private void OnApplicationPause(bool pause)
	{
		// Only the resume edge matters. Outside the tutorial the notice chain restarts from its
		// first step, and when the config allows it the temporary data refresh is pulled forward.
		if (pause == false) 
		{
			// ポーズ解除
			if (!SequenceManager.IsTutorial())
			{
				_notifyMode = NotifyMode.CheckEntry;
			}
			
			if (DataManager.config.resume_update == true) 
			{
				// 仮データの再取得を行う
				checkRefreshTmpData();
			}
		}
	}
	
	//================================================================================
	// 更新
	//--------------------------------------------------------------------------------

	private void Update()
	{
		// Max means another flow owns the scene, so neither the back key nor any panel is handled.
		if (_state == MapSeqState.Max)
		{
			return;
		}

		// Androidの戻るボタンの処理
		if ( SequenceManager.IsAndroidBack() ) 
		{
			// The back key is ignored while a web or common dialog exists. These object names
			// match the ones set in showLoginNews and CreateCommonDialog.
			bool toAndroidBack = true;

			// ダイアログの確認
			if(GameObject.Find("Panel_Web") != null || GameObject.Find("Panel_Common") != null){
				toAndroidBack = false;
			}

			// 処理する場合
			if ( toAndroidBack == true && !SequenceManager.GetBlockFlag() && SequenceManager.GetTransitionState () == LoadingTransition.TransitionState.Max )
			{
				// どのマップを表示しているか
				if(_state == MapSeqState.WorldMap)
				{
					// プレイヤー情報がタップされたかをチェック
					if( !PanelPlayerInfo.onShow )
					{
						// タイトルに戻る
						SequenceManager.ChangeSequence("TitleTop");
						return;
					}
				}			
				else if (_state == MapSeqState.AreaMap ||
				         _state == MapSeqState.SelectQuest )
				{
					// エリアマップ詳細が表示されたか
					if (_state == MapSeqState.AreaMap && _panelAreaMap != null && _panelAreaMap.IsDigestPanelIn() == true)
					{
						// On the area map, back first closes the digest panel if it is open.
						SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
						_panelAreaMap.DismissDigestPanel();
						return;
					} 
					else 
					{
						// Exitボタンがタップされたか
						if (_btnExit.gameObject.activeSelf == true && _btnExit.isEnabled == true )
						{
							// Otherwise back works like tapping Exit. A ray is cast from the
							// camera through the button's own screen position, and Exit runs only
							// if the first collider hit is Button_Exit, so a button covered by
							// another collider is not triggered.
							Vector3 worldPos = _camera.WorldToScreenPoint(_btnExit.transform.position);
							Ray touchRay = _camera.ScreenPointToRay(worldPos);
							
							RaycastHit hitInfo;
							if (Physics.Raycast(touchRay, out hitInfo))
							{
								if (hitInfo.collider != null && hitInfo.collider.name == "Button_Exit")
								{
									SoundManager.GetSePlayer().PlaySE("SE_FIX");		
									Exit();
									return;
								}
							}
						}
					}
				}
			}
		}
		
		// 状態更新
		UpdateMapDispStatus();

		// UpdateMapDispStatus has already run for this frame. Each case polls the panel the
		// current state owns, and that panel's own state enum decides what happens next.
		switch(_state)
		{
		case MapSeqState.WorldMap:			// 世界地図の状態
			if(_panelWorldMap != null){
				// Touch stays blocked while the fade runs. After that, notices are checked only
				// while the world map panel reports Max.
				if( SequenceManager.IsFinishTransition(TransitionType.FadeWait) == true ){
					_touchBlock.enabled = false;
					PanelWorldMap.WorldMapState now_state = _panelWorldMap.GetCurrentState();

					// 告知処理
					if(now_state == PanelWorldMap.WorldMapState.Max)
					{
						CheckNotification();
					}

					// マップの更新
					UpdateWorldMap(now_state);
				}else{
					// トランジション中は触れないように
					_touchBlock.enabled = true;
				}
			}
			break;

		case MapSeqState.AreaMap:			// エリアマップの状態
			if(_panelAreaMap != null){
				PanelAreaMap.AreaMapState now_state = _panelAreaMap.GetCurrentState();

				// トランジション中、テクスチャロード中、演出中は触れないように
				if( SequenceManager.IsFinishTransition(TransitionType.FadeWait) == false || 
					_panelAreaMap.IsLoadingTexture() || 
					now_state == PanelAreaMap.AreaMapState.PlayingEffects ){
					_touchBlock.enabled = true;
				}else{
					_touchBlock.enabled = false;

					// Priority on an idle area map: the raid effect, then the fever effect, then
					// notices. The first two break out of the case, so UpdateAreaMap is skipped
					// for that frame.
					if( now_state == PanelAreaMap.AreaMapState.Update ){
						
						// 魔神出現演出
						if( _showRaidBossEffect == true )
						{
							ShowRaidBossEffect();
							break;
						}
						
						// 進軍演出
						if( _showCoverFeverEffect == true )
						{
							// A pending fever flag without an active fever mode is dropped, and
							// the notices run in its place.
							if( DataManager.cover.feverMode != FeverType.None )
							{
								ShowCoverFeverEffect();
							}
							else	// 終了を通知した直後、次の起動なら起こる
							{
								_showCoverFeverEffect = false;
								DataManager.cover.clearFeverModeEffect();
								// 告知処理
								CheckNotification();
							}
							break;
						}
						
						// 告知処理
						CheckNotification();
					}

					UpdateAreaMap(now_state);
				}
			}
			break;

		case MapSeqState.SelectQuest:		// クエスト選択中
			if(_panelTown != null){
				PanelTown.LandmarkState now_state = _panelTown.GetCurrentState();

				// トランジション中、演出中は触れないように
				if( SequenceManager.IsFinishTransition(TransitionType.FadeWait) == false ||
					now_state == PanelTown.LandmarkState.PlayingEffects ){
					_touchBlock.enabled = true;
				}else{
					_touchBlock.enabled = false;

					// 終了ボタンを表示
					if( !_btnExit.gameObject.activeSelf )
						_btnExit.gameObject.SetActive(true);
					
					// 進軍状態表示
					if( isRaidTown &&
						DataManager.gameinfo.cover != null && 
						DataManager.gameinfo.cover.isPlayable )
					{
						// In the raid town with cover playable, InitCoverInfo runs on every idle
						// frame; it creates the window if it is missing and refreshes its name and
						// points.
						InitCoverInfo();
					}
					
					// Priority on an idle town: the raid effect, then the fever effect, then one
					// queued quest notice (main before chain before cover), otherwise the startup
					// notices. Only the effects and the cover notice skip UpdateTown for this
					// frame.
					if( now_state == PanelTown.LandmarkState.Update ){
						
						// 魔神出現演出
						if( _showRaidBossEffect == true )
						{
							ShowRaidBossEffect();
							break;
						}
						
						// 進軍演出
						if( _showCoverFeverEffect == true )
						{
							ShowCoverFeverEffect();
							break;
						}

						// クエスト開始報知
						if( _showNextMainInfo ){
							InformNextMain();
						}else if( _showNextChainInfo ){
							InfoNextChain();
						}else if( _showNextCoverInfo ){
							InformNextCoverEvent();
							break;
						}else{
							// 告知処理
							CheckNotification();
						}
					}

					UpdateTown(now_state);
				}
			}
			break;
			
		case MapSeqState.SelectHelper:		// PT&ヘルパー選択中
			if(_panelHelperSelect != null){
				PanelHelperSelect.eHelperSelectState eNextSeq = _panelHelperSelect.GetState();

				// Decide hands over to ExecRaid or ExecQuest and parks the state at Max. The
				// request callback later sets DecAP or shows an error.
				if(eNextSeq == PanelHelperSelect.eHelperSelectState.Decide)
				{
					// ヘルパー選択解除
					if( _execMode == TownExecMode.Raid )
					{
						DebugUtils.Assert( _selectedRaidInfo != null, "SeqMap: 虽然已选择了Raid，但RaidInfo为null" );
						PanelTown.lastMode = PanelTown.LastMode.AfterRaid;
						ExecRaid();
					}
					else
					{
						DebugUtils.Assert( _selectedQuest != null, "SeqMap: 虽然已选择了Quest，但_selectedQuest为null" );
						PanelTown.lastMode = PanelTown.LastMode.AfterQuest;
						ExecQuest();
					}
					_state = MapSeqState.Max;
				}
				else 
				{
					// Exit and Disable both leave helper selection through a fade back to the map.
					if (eNextSeq == PanelHelperSelect.eHelperSelectState.Exit || eNextSeq == PanelHelperSelect.eHelperSelectState.Disable)
					{
						// ヘルパー選択を閉じる
						CloseHelperSelect();
					}
				}

				// The side cover follows the panel state on every frame and is shown only during
				// CheckChara.
				if(eNextSeq == PanelHelperSelect.eHelperSelectState.CheckChara)
				{
					// サイドカバー表示
					SetSideCover(true);
				}else{
					// サイドカバー非表示
					SetSideCover(false);
				}
			}
			break;

		case MapSeqState.TreasureOpen:		// 宝箱を開いている
			// Touch has been blocked since OpenTreasureBox and stays blocked until the box
			// animation ends.
			if(_treasureBox.IsAnimationEnd())
			{
				_touchBlock.enabled = false;
				
				ItemDetail item_data = _treasureBox.GetTreasureItem();
				// A card reward ends the map scene and goes to Reward. Any other item gets the
				// in-map item effect, and the box is destroyed.
				if(item_data.isCardType)
				{
					// カードなら終了
					_selectedQuest = null;
					_state = MapSeqState.Max;
					SequenceManager.ChangeSequence("Reward");
				}
				else
				{
					// カード以外はアイテム演出
					CreateItemGetEffect(item_data);
					_treasureBox.gameObject.SetActive(false);
					NGUITools.Destroy(_treasureBox.gameObject);
					_treasureBox = null;
				}
			}
			break;

		case MapSeqState.ItemGetEffect:		// アイテム入手演出中
			if(_panelGetItem.IsEffectEnd())
			{
				_panelGetItem.DestroyEffect();
				_panelGetItem = null;

				// Returns to the map the reward came from, clears that panel's selection and
				// forgets the quest.
				if(_currentMapType == MapType.Area)
				{
					_panelAreaMap.ClearSelectedState();
					_state = MapSeqState.AreaMap;
				}
				else
				{
					_panelTown.ClearSelectedState();
					_state = MapSeqState.SelectQuest;
				}

				_selectedQuest = null;
			}
			break;
			
		// The effect states wait for the effect panel's callback (EndRaidEffect or EndFeverEffect)
		// to set the next state.
		case MapSeqState.RaidBossEffect:	// 魔神出現演出中
			break;
		case MapSeqState.CoverFeverEffect:	// 進軍演出中
			break;

		// Entered after a town is dismissed with animation by Exit or SelectRaidBoss. When the
		// animation stops, the raid pseudo town switches the type to Area and calls SelectRaidBoss
		// again, which then takes its Area path and opens the raid town. Otherwise Exit has
		// already set the type to Area, and the area map is rebuilt with Town as the previous
		// type.
		case MapSeqState.TownAnimWait:
			// 建物の入るアニメーション待ち
			if(_panelTown != null)
			{
				_touchBlock.enabled = true;
				PanelTown.LandmarkState now_state = _panelTown.GetCurrentState();
				
				if(now_state != PanelTown.LandmarkState.PlayingEffects)
				{
					_touchBlock.enabled = false;
					if(_currentTownID == _raidBossTownID)
					{
						// エリアを魔神討伐にして魔神討伐処理
						_currentMapType = MapType.Area;
						SelectRaidBoss();
					}
					else if(_currentMapType == MapType.Area)
					{
						// マップを作りなおす
						if( _raidBossIcon != null )
						{
							bool showIcon = DataManager.raid.listEnable;
							_raidBossIcon.SetButtonActive(showIcon);
							_raidBossIcon.SetInactiveMode(!showIcon);
						}
						CreateMap(MapType.Town);
					}
				}
			}
			break;
			
		// Worked example with _counter starting at 1.5, _staminaPre 30 and staminaNow 20. For the
		// first 0.5 s the rate clamps to 1 and 30 is shown; at _counter 0.75 the rate is 0.5 and
		// 25 is shown; from 0.5 down to 0 it shows 20. If no stamina was spent, the counter starts
		// at 0 and the scene changes on the first frame.
		case MapSeqState.DecAP:
			// AP消費の演出
			
			_counter -= Time.deltaTime;
			if (_counter > 0f)
			{
				float rate = Mathf.Clamp((_counter - 0.5f) / 0.5f, 0f, 1f);
				_staminaDisp = DataManager.user.player.staminaNow + (int)((_staminaPre - DataManager.user.player.staminaNow) * rate);
			}
			else
			{
				// Resetting to -1 hands the status bar back to the real stamina value.
				_staminaDisp = -1;

				_state = MapSeqState.Max;
				// A pending drama is played first through the Event sequence; otherwise the scene
				// goes straight to Battle.
				if (DataManager.battle.hasDrama)
				{
					// ドラマに遷移する際
					SeqEvent.SetDramaInfo(
						DataManager.battle.drama.dramaID,
						DataManager.battle.drama.chapter,
						false,
						DataManager.battle.drama);
					SequenceManager.ChangeSequence("Event",TransitionType.FadeWait);
				}
				else
				{
					SequenceManager.ChangeSequence("Battle");
				}
			}
			break;
		}
	}

	//================================================================================
	// 世界地図の状態
	//--------------------------------

	private void UpdateWorldMap(PanelWorldMap.WorldMapState state)
	{
		switch(state)
		{
		case PanelWorldMap.WorldMapState.SelectArea:	// エリアがタップされた
			
			// タウンとエリア取得処理を開始するため、即Fadeに入る
			_state = MapSeqState.FadeWait;
			// さすがにシーケンス移動GET以外のタイミングで伏せ字情報を打つのもバランス悪すぎるので、地図選択時に伏せ字情報を取るように
			checkRefreshTmpData();  // トランジション中のため自動更新しない。
			
			SequenceManager.StartTransition( TransitionType.FadeWait, 
			                                ()=>{
				_currentAreaID = _panelWorldMap.GetSelectedArea();
				_panelWorldMap.DestroyWorldMap();
				_panelWorldMap = null;
				// メインメニュー表示
				_mainMenu.BringIn();
				
				// The new type is stored first and CreateMap gets World as the previous type, so
				// the music switches from the menu track to the field track.
				_currentMapType = MapType.Area;
				CreateMap(MapType.World);
			});
			
			break;
			
		case PanelWorldMap.WorldMapState.SelectBanner:	// バナーがタップされた
			_state = MapSeqState.FadeWait;
			SequenceManager.StartTransition( TransitionType.FadeWait, 
			                                 ()=>{
				_panelWorldMap.DestroyWorldMap();
				_panelWorldMap = null;
				// メインメニュー表示
				_mainMenu.BringIn();
				// The banner opens a town with the area ID left unchanged. When that ID is below
				// 0, CreateMap's town path skips the area map and uses the Top exit sprite.
				_currentMapType = MapType.Town;
				CreateMap(MapType.World);
			});
			break;
			
		case PanelWorldMap.WorldMapState.SelectPresent:	// プレゼントボタンがタップされた
			// The tutorial is told about the tap before the scene leaves for Present.
			if( SequenceManager.IsTutorial() ){
				_mapTutorial.OnTapGUI();
			}

			_state = MapSeqState.Max;
			SequenceManager.ChangeSequence("Present");
			break;

		case PanelWorldMap.WorldMapState.CoverOpeningDrama:	// 進軍オープニングドラマ
			_state = MapSeqState.Max;
			SequenceManager.ChangeSequence("Event",TransitionType.FadeWait);
			break;
		}
	}
	
	//================================================================================
	// エリアマップの状態
	//--------------------------------

	private void UpdateAreaMap(PanelAreaMap.AreaMapState state)
	{
		switch(state)
		{
		case PanelAreaMap.AreaMapState.SelectLandmark:	// ランドマークがタップされた
			// タウンとエリア取得処理を開始する
			checkRefreshTmpData();  // トランジション中のため自動更新しない。
			if( SequenceManager.IsTutorial() ){
				_mapTutorial.OnTapGUI();
			}
			
			// The chosen landmark becomes the current town. Real towns are remembered per area in
			// PlayerPrefs under "LastFrom" plus the area ID, for example key LastFrom3 for area 3;
			// the raid pseudo town is never stored.
			_currentTownID = _panelAreaMap.GetSelectedLandmark();
			if(_currentTownID != _raidBossTownID){
				PlayerPrefs.SetInt("LastFrom" + _currentAreaID.ToString(), _currentTownID);
			}
			DebugUtils.Log("SelectedLandmarkID = " + _currentTownID, eDebugLogLevel.Verbose);
			_btnExit.gameObject.SetActive(false);
			// CreateMap with Area as the previous type builds the town over the area map and keeps
			// the field music.
			_currentMapType = MapType.Town;
			CreateMap(MapType.Area);
			break;
			
		case PanelAreaMap.AreaMapState.CardNumOver:	// 所持カードが最大を超えている
			_panelAreaMap.ClearSelectedState();
			SetCardNumOverWarning();
			break;

		// The super recovery item is offered only while cover play is on and a fever mode is
		// active. When stamina is short, CheckAP returns false and opens its own dialog.
		case PanelAreaMap.AreaMapState.CheckAP:		// AP確認
			_selectedQuest = _panelAreaMap.GetSelectedQuest();
			DebugUtils.Log("SelectedQuestID = " + _selectedQuest.quest_id, eDebugLogLevel.Verbose);
			
			// 実行可能かを判定し、不可の場合何もしない
			bool checkSuperItem = false;
			if( DataManager.gameinfo.cover != null &&
			    DataManager.gameinfo.cover.isPlayable &&
			    DataManager.cover.feverMode != FeverType.None )
			{
				checkSuperItem = true;
			}
			bool isExecable = CheckAP(_selectedQuest.stamina,  checkSuperItem);
			// With enough stamina the panel proceeds to its target. Otherwise the panel waits in
			// its item state while the CheckAP dialog settles the choice.
			if(isExecable){
				// エリアマップ状態確認を実行する
				_panelAreaMap.ExecTarget();
			}else{
				// AP回復状態に遷移する
				_panelAreaMap.SelectItem();
			}
			if( SequenceManager.IsTutorial() ){
				_mapTutorial.OnTapGUI();
			}
			break;
			
		case PanelAreaMap.AreaMapState.SelectBattleTarget:	// バトル対象がタップされた
			_selectedQuest = _panelAreaMap.GetSelectedQuest();
			DebugUtils.Log("SelectedQuestID = " + _selectedQuest.quest_id, eDebugLogLevel.Verbose);
			if(_selectedQuest == null)
			{
				break;
			}
			// The mode is set before branching, so a later Decide in helper selection runs
			// ExecQuest.
			_execMode = TownExecMode.Quest;

			// クエスト開始前のチュートリアルチェック
			bool isStartTutorial = true;
			if (SequenceManager.IsTutorial())
			{
				TutorialManager.TutorialStep tutorial_step = TutorialManager.GetCurrentTutorialStep();
				// Before TownEvent_HelperActive (16) the quest starts at once with no helper; the town
				// path below uses RouteBattle_2 (17).
				if (tutorial_step < TutorialManager.TutorialStep.TownEvent_HelperActive)
				{
					isStartTutorial = false;
				}
			}

			if( _areaCompState != null ){
				_areaCompState.gameObject.SetActive(false);
			}

			// どの演出に飛ばすかは、後でイベントを見て判断するようになるっぽい
			if (isStartTutorial == true)
			{
				// ヘルパー選択開始
				_mainMenu.Dismiss();
				// Helper selection opens inside the fade callback after the area map is dismissed.
				// The state stays FadeWait until CreateHelperSelect sets SelectHelper.
				_state = MapSeqState.FadeWait;
				
				SequenceManager.StartTransition( TransitionType.Fade, 
				() =>
				{
					SequenceManager.FinishTransition();
					_panelAreaMap.Dismiss();
					CreateHelperSelect();
				});
			}
			else
			{
				// クエスト開始
				DebugUtils.Assert( _selectedQuest != null, "SeqMap: 虽然已选择了Quest，但_selectedQuest为null" );
				PanelTown.lastMode = PanelTown.LastMode.AfterQuest;
				// Early tutorial quests start without a helper, so ExecQuest sends -1 as the
				// helper UID.
				DataManager.battle.selectedHelper = null;
				ExecQuest();
			}
			break;
			
		case PanelAreaMap.AreaMapState.TreasureGet:		// 宝箱入手演出中
			// Treasure earned on the area map runs the same chain as a quest reward: the box
			// first, then the item effect.
			ItemDetail itemData = _panelAreaMap.GetEarnedItem();
			OpenTreasureBox(itemData);
			break;
		}
	}
	
	//================================================================================
	// タウンの状態
	//--------------------------------

	private void UpdateTown(PanelTown.LandmarkState state)
	{
		switch(state)
		{
		case PanelTown.LandmarkState.CardNumOver:	// 所持カードが最大を超えている
			_panelTown.ClearSelectedState();
			SetCardNumOverWarning();
			break;

		case PanelTown.LandmarkState.CheckAP:		// AP確認
			_selectedQuest = _panelTown.GetSelectedQuestDigest();
			DebugUtils.Log("SelectedQuestID = " + _selectedQuest.quest_id, eDebugLogLevel.Verbose);

			// 実行可能かを判定し、不可の場合何もしない
			bool checkSuperItem = false;
			if( DataManager.gameinfo.cover != null &&
			    DataManager.gameinfo.cover.isPlayable &&
			    DataManager.cover.feverMode != FeverType.None )
			{
				checkSuperItem = true;
			}
			bool isExecable = CheckAP(_selectedQuest.stamina, checkSuperItem);
			if(isExecable){
				_panelTown.ExecQuest();
			}else{
				_panelTown.SelectItem();
			}
			if( SequenceManager.IsTutorial() ){
				_mapTutorial.OnTapGUI();
			}
			break;
			
		case PanelTown.LandmarkState.SelectQuest:	// クエストがタップされた
			_selectedQuest = _panelTown.GetSelectedQuestDigest();
			DebugUtils.Log("SelectedQuestID = " + _selectedQuest.quest_id, eDebugLogLevel.Verbose);
			if(_selectedQuest == null)
			{
				break;
			}
			_execMode = TownExecMode.Quest;
						
			// クエスト開始前のチュートリアルチェック
			bool isStartTutorial = true;
			if (SequenceManager.IsTutorial())
			{
				TutorialManager.TutorialStep tutorial_step = TutorialManager.GetCurrentTutorialStep();
				// Town quests use a stricter tutorial threshold than the area map: helper
				// selection is skipped until RouteBattle_2 is reached.
				if (tutorial_step < TutorialManager.TutorialStep.RouteBattle_2)
				{
					isStartTutorial = false;
				}
			}

			if( _areaCompState != null ){
				_areaCompState.gameObject.SetActive(false);
			}

			// どの演出に飛ばすかは、後でイベントを見て判断するようになるっぽい
			if (isStartTutorial == true)
			{
				// ヘルパー選択開始
				_mainMenu.Dismiss();
				_state = MapSeqState.FadeWait;
				
				SequenceManager.StartTransition( TransitionType.Fade, 
				                                 () =>
				                                 {
					SequenceManager.FinishTransition();
					if( _panelAreaMap != null ){
						_panelAreaMap.Dismiss();
					}
					// Dismiss(false) removes the town without the animated exit that Exit and
					// SelectRaidBoss use.
					_panelTown.Dismiss(false);
					CreateHelperSelect();
				});
			}
			else
			{
				// クエスト開始
				DebugUtils.Assert( _selectedQuest != null, "SeqMap: 虽然已选择了Quest，但_selectedQuest为null" );
				PanelTown.lastMode = PanelTown.LastMode.AfterQuest;
				DataManager.battle.selectedHelper = null;
				ExecQuest();
			}
			break;
			
		// Both soul checks first open their own dialog, then put the town panel into its item
		// state. A missing boss selection does nothing.
		case PanelTown.LandmarkState.CheckSoul:			// 魂力確認
		case PanelTown.LandmarkState.CheckSuperSoul:	// 気合会果確認
			_selectedRaidInfo = PanelTown.GetSelectedRaidBossInfo();
			if(_selectedRaidInfo != null)
			{
				DebugUtils.Log("SelectedRaidBossID = " + _selectedRaidInfo.boss_id, eDebugLogLevel.Verbose);

				// 実行可能かを判定し、不可の場合何もしない
				if(state == PanelTown.LandmarkState.CheckSoul)
				{
					CheckSoul();
				}
				else
				{
					CheckSuperSoul();
				}
				_panelTown.SelectItem();
			}
			break;

		case PanelTown.LandmarkState.SelectRaid:	// 魔神討伐
			_selectedRaidInfo = PanelTown.GetSelectedRaidBossInfo();
			if(_selectedRaidInfo != null)
			{
				// ヘルパー選択開始
				_mainMenu.Dismiss();
				_state = MapSeqState.FadeWait;
				
				SequenceManager.StartTransition( TransitionType.Fade, 
				                                 () =>
				                                 {
					SequenceManager.FinishTransition();
					// The raid mode is set inside the fade callback, so a later Decide in helper
					// selection runs ExecRaid.
					_execMode = TownExecMode.Raid;
					_panelTown.Dismiss(false);

					if( _panelAreaMap != null ){
						_panelAreaMap.Dismiss();
					}
					if( _areaCompState != null ){
						_areaCompState.gameObject.SetActive(false);
					}

					DebugUtils.Log("SelectedRaidBossID = " + _selectedRaidInfo.boss_id, eDebugLogLevel.Verbose);
					CreateHelperSelect();
				});
			}
			break;

		case PanelTown.LandmarkState.ExitRaid:	// 魔神討伐を抜けていく
			Exit();
			break;
			
		case PanelTown.LandmarkState.QuestClear:	// クエスト正常終了時
			QuestDigest lastDigest = DataManager.quest.lastPlayedQuest;
			// A quest without a reward (field gimmick) goes straight back to the quest list; any
			// other quest opens the treasure box.
			if (lastDigest != null && lastDigest.reward == null)
			{
				// フィールドギミックの場合、宝箱を使わないので演出状態に移行する
				_panelTown.ClearSelectedState();
				_state = MapSeqState.SelectQuest;
			}
			else
			{
				// クエスト報酬
				OpenTreasureBox(lastDigest.reward);
			}
			break;
		}
	}
	
	//================================================================================
	// 状態遷移
	//--------------------------------

	private void ExecQuest()
	{
		// Max keeps Update idle while questEntry is in flight.
		_state = MapSeqState.Max;	// 演出中

		SequenceManager.ShowProgressIcon(true);
		
		// ヘルパーデータ取得
		int helper_uid = -1;
		if(DataManager.battle.selectedHelper != null)
		{
			helper_uid = DataManager.battle.selectedHelper.uid;
		}
		
		// クエスト実行（ここで消費APを記録しておく）
		_staminaPre = DataManager.user.player.staminaNow;
		// Stamina is read just before the request, so the DecAP animation can count down from it
		// to the value the server charged.
		DataManager.accessor.questEntry(
			(DP_RESULT result) =>
			{
				SequenceManager.ShowProgressIcon(false);
				DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
				if( this == null ){
					return ;
				}	
				DebugUtils.Log("On BattleInfo / Res:" + result, eDebugLogLevel.Verbose);
				if( result == DP_RESULT.OK )
				{
					// クエスト開始
					PanelTown._setQuestEffect = true;
					// These static flags let the next map entry compare quest progress and new
					// routes in NeedCheckDayProceedAfter.
					PanelAreaMap._setRouteOpenEffect = true;

					SoundManager.GetBgmPlayer().FadeOut(0.3f);

					_state = MapSeqState.DecAP;
					_counter = 0f;
					// Only a real drop in stamina gets the 1.5 s animation. The header is shown
					// with its collider off, so it cannot be tapped while it counts down.
					if (DataManager.user.player.staminaNow < _staminaPre)
					{
						_nullPlayerInfo.SetActive(true);
						_nullPlayerInfo.collider.enabled = false;
						_counter = 1.5f;
					}

				}
				else
				{
					// クエスト開始失敗
					if( SequenceManager.IsTutorial() == true ){
						// チュートリアル中は復旧不可能なのでエラー復帰
						// エラーウィンドウの有無に関わらずException通知受諾時にタイトルに戻っている。
						throw new Exception("ReturnToTitle");
					}else{
						// エラー内容に応じたメッセージ
						string msg;
						// ERR_COVER_FINISHED resets to the world map and reloads the Map sequence
						// after OK. Every other error returns to the map through
						// CloseHelperSelect.
						if( result == DP_RESULT.ERR_COVER_FINISHED ){
							// 進軍演習チェック
							msg = "战之年代记活动已结束。\n" + 
								"返回首页。";
						}else if( result == DP_RESULT.ERR_USER_NOT_ENOUGH_STAMINA ){
							// AP不足
							msg = "任务所需的AP不足。\n" + 
								"请重新选择。";
						}else{
							// エラー
							msg = "[D61900]网络错误[-]\n" +
								"任务开展失败。\n" + 
								"请重新选择。\n (Err:" + (int)result + ")";
						}
						SequenceManager.SetErrorWindow
						(	delegate(bool res)
							{
								DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
								if( this == null ){
									return ;
								}	
								if( result == DP_RESULT.ERR_COVER_FINISHED ){
									// 進軍演習チェック
									_currentAreaID = -1;
									_currentTownID = -1;
									_currentMapType = MapType.World;
									SequenceManager.ChangeSequence("Map");
								}else{
									CloseHelperSelect();
								}
							},
							msg,
							"OK",
							null
						);
					}
				}
			},
			_selectedQuest.type,
			_selectedQuest.quest_id,
			helper_uid,
			DataManager.battle.partyIdx );
	}

	//----------

	private void ExecRaid()
	{
		// If the raid closed while helper selection was open, a notice is shown instead of sending
		// raidEntry.
		if(DataManager.gameinfo.raid.isOpen == false)
		{
			CreateCommonDialog();
			
			// 一つのボタンのみ
			_commonDialog.SetCommonDialog
			(	delegate(bool result)
				{
					DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
					if( this == null ){
						return ;
					}	
					SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
					_commonDialog.Dismiss(true);
					_commonDialog = null;

					// The icon is destroyed and lastMode is reset to FromMap, so CreateMap does
					// not take the after-raid town path.
					if(_raidBossIcon != null)
					{
						_raidBossIcon.ShowButton(false);
						NGUITools.Destroy(_raidBossIcon.gameObject);
						_raidBossIcon = null;
					}
					
					PanelTown.lastMode = PanelTown.LastMode.FromMap;
					// With a positive area ID the scene returns to the area map; otherwise it
					// leaves through Exit with the header restored.
					if(_currentAreaID > 0)
					{
						// マップへ
						_currentMapType = MapType.Area;
						CloseHelperSelect();
					}
					else
					{
						if( _panelHelperSelect != null ){
							_panelHelperSelect.DismissPartyCheck();
						}

						// トップへ
						_nullPlayerInfo.SetActive(true);
						Exit();
					}
				},
				PanelCommonDialog.TitleType.None,
				string.Empty,
				"魔神讨伐活动已结束",
				true,
				false
			);
			_commonDialog.SetOKButtonTxt("OK");
		}
		else
		{
			SequenceManager.ShowProgressIcon(true);
			
			// クエスト実行（ここで消費APを記録しておく）
			_staminaPre = DataManager.user.player.staminaNow;
			// Boss, soul amount and super-soul flag are read from DataManager.raid, and the helper
			// UID from the selected helper.
			DataManager.accessor.raidEntry(
				(DP_RESULT result) =>
				{
					SequenceManager.ShowProgressIcon(false);
					DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
					if( this == null ){
						return ;
					}	
					DebugUtils.Log("On RaidBossInfo / Res:" + result, eDebugLogLevel.Verbose);
					if( result == DP_RESULT.OK )
					{
						// クエスト開始
						PanelTown._setQuestEffect = true;
						PanelAreaMap._setRouteOpenEffect = true;

						SoundManager.GetBgmPlayer().FadeOut(0.3f);

						_state = MapSeqState.DecAP;	// 演出中
						_counter = 0f;
						// As in ExecQuest, the header animates only when stamina actually fell.
						if (DataManager.user.player.staminaNow < _staminaPre)
						{
							// AP
							_nullPlayerInfo.SetActive(true);
							_counter = 1.5f;
						}
					}
					else
					{
						// クエスト開始失敗
						string msg;
						// Both raid-finished codes share one message. Every failure goes back to
						// the map through CloseHelperSelect after OK.
						if( result == DP_RESULT.ERR_RAID_FINISHED || result == DP_RESULT.ERR_RAID_EVENT_FINISHED ){
							// 魔神全滅
							msg = "魔神已全被击败了！";
						}else if( result == DP_RESULT.ERR_RAID_TIMEOUT ){
							// 終了時刻を過ぎた
							msg = "魔神已全部撤退了！";
						}else if( result == DP_RESULT.ERR_USER_NOT_ENOUGH_POWER ){
							// BP不足
							msg = "讨伐魔神所需的魂力不足。\n" + 
								"请重新选择。";
						}else{
							// エラー
							msg = "[D61900]网络错误[-]\n" +
								"魔神讨伐已失败。\n" + 
								"请重新选择。\n (Err:" + (int)result + ")";
						}

						SequenceManager.SetErrorWindow
						(	delegate(bool res)
							{
								DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
								if( this == null ){
									return ;
								}	
								CloseHelperSelect();
							},
							msg,
							"OK",
							null
						);
					}
				},
				DataManager.raid.execCurrent.boss_id,
				DataManager.raid.usingSoul,
				DataManager.raid.useSuperSoul,
				DataManager.battle.selectedHelper.uid,
				DataManager.battle.partyIdx 
			);
		}
	}
	
	//================================================================================
	// 各パーツの更新
	//--------------------------------

	private void UpdateMapDispStatus()
	{
		// 耐力のチェック
		int stamina = (_staminaDisp > 0) ? _staminaDisp : DataManager.user.player.staminaNow;
		// A running DecAP animation (_staminaDisp above 0) replaces the real stamina in the label,
		// the shadow label and the gauge.
		int staminaMax = DataManager.user.player.staminaMax;
		float value = (float)stamina / (float)staminaMax;
		_apVal.text = stamina + "/" + staminaMax;
		_apValShadow.text = stamina + "/" + staminaMax;
		_apGage.fillAmount= value;

		// The recovery timer is hidden at full stamina.
		if (stamina == staminaMax)
		{
			_nullApTime.SetActive(false);
		}
		else
		{
			_nullApTime.SetActive(true);

			int recoverCounter = DataManager.user.player.staminaFillTime;
			// Shows the time to the next single point: total fill time modulo one recovery
			// interval, with an exact multiple shown as a full interval. With stamina_recover 300,
			// a fill time of 1000 gives 100, shown as " 1:40"; a fill time of 900 gives 0, so 300
			// is shown as " 5:00".
			int counter = recoverCounter % DataManager.config.stamina_recover;
			if (counter == 0)
			{
				counter = DataManager.config.stamina_recover;
			}
			int minutes = counter / 60;
			int seconds = counter % 60;
			_apTime.text = string.Format("{0,2}:{1:D2}", minutes, seconds);
		}

		// 世界地図では処理なし
		if (_currentMapType == MapType.World)
		{
			// The raid and cover widgets exist only on area and town maps.
			return;
		}

		//--------------------
		// 魔神討伐状態のチェック
		if( TutorialManager.IsTutorial() == false &&
			DataManager.gameinfo.raid.isOpen == true )
		{
			// アイコンを表示する条件のチェック
			bool isSoulTimeout = ( DataManager.getServerTime() >= DataManager.gameinfo.raid.close );
			
			// Three outcomes. A visible raid list, or being in the raid town, keeps a live icon
			// and may queue the appearance effect. A raid without a list but before its close time
			// keeps an inactive icon. After the close time the icon is destroyed.
			if( DataManager.raid.listEnable || isRaidTown ) 	// マップ表示可能な場合
			{
				// アイコンを作る
				CreateRaidBossIcon();
				
				// 挑戦可能化のチェック
				if( DataManager.raid.hasNewOwnedBoss() || ( DataManager.raid.active == false && _showRaidBossEffect == false ) )
				{
					// 魔神出現演出
					if( DataManager.raid.hasNewOwnedBoss() )
					{
						// A newly owned boss queues the appearance effect, which
						// CreateRaidEventItem prepares. With no active raid and nothing pending,
						// CreateRaidEventItem only shows the icon.
						_showRaidBossEffect = true;
					}
					CreateRaidEventItem();
				}
				else if( DataManager.raid.active == true )		// アイコン表示のみ
				{
					_raidBossIcon.ShowButton(true);
					_raidBossIcon.SetInactiveMode(false);
				}
				
				// 魔神マップ以外ならボタンを表示
				_raidBossIcon.SetButtonActive( !isRaidTown );
			}
			else if( !isSoulTimeout )	// 魔神消滅かつ時間切れじゃない場合
			{
				// 消す予定の魔神をタップ可能状態でのみ表示する
				CreateRaidBossIcon();
				_raidBossIcon.ShowButton(true);
				_raidBossIcon.SetInactiveMode(true);
			}
			else
			{
				if( _raidBossIcon != null )
				{
					// アイコンを削除
					_raidBossIcon.ShowButton(false);
					NGUITools.Destroy(_raidBossIcon.gameObject);
					_raidBossIcon = null;
				}
			}
			
			// 可変値
			if( _raidBossIcon != null )
			{
				// The icon's soul figures change over time and are refreshed every frame.
				_raidBossIcon.UpdateRaidSoulInfo();
			}
		}
		else
		{
			if( _raidBossIcon != null )
			{
				// アイコンを削除
				_raidBossIcon.ShowButton(false);
				NGUITools.Destroy(_raidBossIcon.gameObject);
				_raidBossIcon = null;
			}
		}
		
		//--------------------
		// 進軍状態表示
		if( _areaCompState != null &&
			_areaCompState.gameObject.activeSelf == true )
		{
			// The cover window is only updated while it is shown; once the cover event closes, it
			// is hidden.
			if( DataManager.gameinfo.cover != null && 
				DataManager.gameinfo.cover.isOpen == true )
			{
				ShowCoverStatus();
			}
			else
			{
				_areaCompState.gameObject.SetActive(false);
			}
		}
	}

	//----------

	private void InitCoverInfo()
	{
		// Creates the cover window once with fever info hidden, or reactivates the existing one.
		// The name and points are set on every call.
		if( _areaCompState == null )
		{
			GameObject obj = NGUITools.AddChild(_nullAreaCompItem, Resources.Load("2D/Prefab/NetEvent/Panel_Travel_Window") as GameObject);
			_areaCompState = obj.GetComponent<AreaCompState>();
			_areaCompState.HideFeverInfo();
		}
		else
		{
			_areaCompState.gameObject.SetActive(true);
		}
		
		// 情報のセット
		_areaCompState.Initialize
		(	DataManager.gameinfo.cover.name
		);
		_areaCompState.SetVictoryPoint(DataManager.cover.point);

		// 町にいるときは情報ボタンを消す
		if( isRaidTown )
		{
			_areaCompState.HideInfoButton(true);
		}
		else
		{
			_areaCompState.HideInfoButton(false);
		}
	}
	
	//----------
	
	private void ShowCoverStatus()
	{
		if( _areaCompState == null )
		{
			return ;
		}

		// Fever info is shown only while cover play is on, a fever mode is active and no fever
		// effect is still pending; while the effect has yet to play, it stays hidden.
		_areaCompState.SetVictoryPoint(DataManager.cover.point);

		if( DataManager.gameinfo.cover.isPlayable == true )
		{
			FeverType feverMode = DataManager.cover.feverMode;

			if( _showCoverFeverEffect == true || 
				feverMode == FeverType.None )
			{
				_areaCompState.HideFeverInfo();
			}
			else
			{
				_areaCompState.SetFeverInfo
				(	DataManager.cover.fever.type,
					DataManager.cover.timeLeft
				);
			}
		}
		else
		{
			_areaCompState.HideFeverInfo();
		}
	}

	//================================================================================
	// 非同期受信管理
	//--------------------------------
	
	private System.Collections.IEnumerator AsyncReceiver()
	{
		// 受信中フラグ
		bool isExec = true;

		// 次に受信する時間
		int interval = DataManager.gameinfo.TmpDataRefreshInterval;
		// The interval is read once, when the coroutine starts.
		_nextTmpUpdateTime = DataManager.getServerTime() + interval;

		// 画面停止に影響しないように、フレームで待って受信
		while (true)
		{
			// isExec false means a request is in flight. The loop then only yields frames until
			// the callback sets it true and schedules the next time. While idle it checks about
			// once a second.
			if (isExec == true)
			{
				yield return new WaitForSeconds(1.0f);
				
				// checkRefreshTmpData may set _nextTmpUpdateTime to 0, which makes this comparison
				// true at the next check.
				if (_nextTmpUpdateTime < DataManager.getServerTime())
				{
					// プレイヤー情報取得リクエスト
					isExec = false;
					DataManager.accessor.refreshTmpData
					(	delegate( DP_RESULT result )
					 	{
							// フラグを戻す
							isExec = true;
							// The next refresh is scheduled from the time of the response,
							// whatever its result.
							_nextTmpUpdateTime = DataManager.getServerTime() + interval;
						}
					);
				}
			}
			yield return null;
		}
	}

	//--------------------------------

	// さすがにシーケンス移動GET以外のタイミングで伏せ字情報を打つのもバランス悪すぎるので、地図選択時に伏せ字情報を取るように
	private void checkRefreshTmpData()
	{
		// Example: with an interval of 600, 600/10*3 = 180; if the next refresh is less than 180 s
		// away (under 30% of the interval left), it is made due now. Integer division drops the
		// remainder before multiplying.
		int nextTIme = (_nextTmpUpdateTime - (DataManager.gameinfo.TmpDataRefreshInterval/10 * 3));
		// Setting the time to 0 sends nothing by itself; AsyncReceiver picks it up within about a
		// second.
		if(nextTIme < DataManager.getServerTime()){
			// 再取得時刻への残り時間が3割を切ったら即時データ再取得要求を発行する
			_nextTmpUpdateTime = 0;
		}
	}

	//================================================================================
	// マップ制御
	//--------------------------------

	// マップ作成
	private void CreateMap(MapType lastMapType)
	{
		// Builds the panel for _currentMapType, the map being entered. lastMapType only tells
		// where the scene came from, which decides the town entry animation and the music switch.
		// Each branch ends by setting its map state, which restarts polling in Update.
		switch( _currentMapType ){
		case MapType.World:	// 世界地図
			// 世界地図作成
			if( _panelWorldMap == null ){
				GameObject obj = NGUITools.AddChild(_nullWorldMap, Resources.Load("2D/Prefab/Map/Panel_WorldMap") as GameObject);
				obj.name = "Panel_WorldMap";
				_panelWorldMap = obj.GetComponent<PanelWorldMap>();
			}
			_panelWorldMap.Initialize();
			
			// メインメニュー待機状態
			_mainMenu.StandBy();

			_btnExit.gameObject.SetActive(false);
			_nullRaidBossItem.SetActive(false);

			// Leaving for the world map destroys the cover window; the other maps only hide it.
			if( _areaCompState != null )
			{
				_areaCompState.gameObject.SetActive(false);
				NGUITools.Destroy(_areaCompState.gameObject);
				_areaCompState = null;
			}

			// The world branch finishes the pending transition here. The area branch does not, and
			// Update keeps touch blocked until the transition reports that it is finished.
			SequenceManager.FinishTransition();

			_state = MapSeqState.WorldMap;
			break;
		
		case MapType.Area:
			// エリアマップ作成
			if( _panelAreaMap == null ){
				GameObject obj = NGUITools.AddChild(_nullAreaMap, Resources.Load("2D/Prefab/Map/Panel_AreaMap") as GameObject);
				obj.name = "Panel_AreaMap";
				_panelAreaMap = obj.GetComponent<PanelAreaMap>();
			}
			
			_panelAreaMap.CreateAreaMap(_currentAreaID);
			_btnExit.gameObject.SetActive(true);
			// On the area map the exit button uses the Top sprite because exiting returns to the
			// world map. MakePixelPerfect resizes the button to the new sprite.
			_exitBtnSprite.spriteName = "main_gui_logo_Tophe_01";
			_exitBtnSprite.MakePixelPerfect();
			_nullRaidBossItem.SetActive(true);
			// The icon is adjusted only if it already exists. It is interactive while the raid
			// list is enabled and shown in inactive mode otherwise.
			if( _raidBossIcon != null ){
				bool showIcon = DataManager.raid.listEnable;
				_raidBossIcon.SetButtonActive(showIcon);
				_raidBossIcon.SetInactiveMode( !showIcon );
			}

			// 進軍記の場合は、上部キャラボックスを表示しない
			if( isCoverEventArea )
			{
				// 進軍状態表示
				InitCoverInfo();
				
				// Cover event areas (ID 1000 or more) show the cover window, filled by
				// InitCoverInfo, and hide the area name.
				_panelAreaMap.HideAreaName( true );
			}
			else
			{
				_panelAreaMap.HideAreaName( false );

				// 進軍状態表示
				if( _areaCompState != null )
				{
					_areaCompState.gameObject.SetActive(false);
				}
			}
			
			_state = MapSeqState.AreaMap;
			break;
			
		case MapType.Town:
			// 通常のエリアマップを表示し続けないと演出が下に回る(かといってNullで引いてくると演出が黒くなる)ため
			// エリアマップを一応開いておく
			if( _currentAreaID >= 0 ){
				if( _panelAreaMap == null ){
					GameObject obj = NGUITools.AddChild(_nullAreaMap, Resources.Load("2D/Prefab/Map/Panel_AreaMap") as GameObject);
					obj.name = "Panel_AreaMap";
					_panelAreaMap = obj.GetComponent<PanelAreaMap>();
				}
				_panelAreaMap.CreateAreaMap(_currentAreaID);
			}

			// タウンマップ作成
			if( _panelTown == null ){
				GameObject obj = NGUITools.AddChild(_nullTown, Resources.Load("2D/Prefab/Map/Panel_Town") as GameObject);
				obj.name = "Panel_Town";
				_panelTown = obj.GetComponent<PanelTown>();
			}
			
			_panelTown.Initialize(_currentAreaID, _currentTownID);
			// After a raid the town opens without animation, its quest list is dismissed and the
			// main menu is put into StandBy.
			if(PanelTown.lastMode == PanelTown.LastMode.AfterRaid)
			{
				// 魔神討伐をしたのち、クエストリストを直接開いてエリアから出る
				_panelTown.BringIn(false);
				_panelTown.DismissList();
				
				// メインメニュー待機状態
				_mainMenu.StandBy();
			}
			else
			{
				// The entry animation plays unless the previous map was already a town.
				_panelTown.BringIn(lastMapType != MapType.Town);
			}

			// マップアイコン変更
			if( _currentAreaID < 0 ){
				// Without an area (a town reached from the world map), exiting goes to the top, so
				// the Top sprite is used and the transition is finished here. With an area, the
				// Map sprite is used.
				_exitBtnSprite.spriteName = "main_gui_logo_Tophe_01";
				SequenceManager.FinishTransition();
				_exitBtnSprite.MakePixelPerfect();
			}else{
				_exitBtnSprite.spriteName = "main_gui_logo_Maphe_01";
				_exitBtnSprite.MakePixelPerfect();
			}
			
			_nullRaidBossItem.SetActive(true);
			if( _raidBossIcon != null ){
				// In the raid town the raid button stays hidden even when the list is enabled.
				// Inactive mode depends only on the list.
				bool showIcon = DataManager.raid.listEnable && ( !isRaidTown );
				_raidBossIcon.SetButtonActive( showIcon );
				_raidBossIcon.SetInactiveMode( !DataManager.raid.listEnable );
			}

			// 進軍記の場合は、上部キャラボックスを表示しない
			if( isCoverEventArea )
			{
				// 進軍状態表示
				InitCoverInfo();
				// Cover areas hide both the area name and the place name, the raid town hides only
				// the place name, and other towns show both.
				if( _panelAreaMap != null )
				{
					_panelAreaMap.HideAreaName( true );
				}
				
				_panelTown.HidePlaceName( true );
			}
			else if( isRaidTown )
			{
				_panelTown.HidePlaceName( true );
			}
			else
			{
				if( _panelAreaMap != null )
				{
					_panelAreaMap.HideAreaName( false );
				}

				_panelTown.HidePlaceName( false );
			}
			
			if( _areaCompState != null && 
				isCoverEventArea == false )
			{
				_areaCompState.gameObject.SetActive(false);
			}
			
			_state = MapSeqState.SelectQuest;
			break;
		}

		// BGM切り替え
		if(lastMapType != _currentMapType){
			// The music changes only when entering or leaving the world map; area and town share
			// the field music.
			if( lastMapType == MapType.World || 
			    _currentMapType == MapType.World ){
				PlayBGM();
			}
		}

		// 告知処理
		if( !SequenceManager.IsTutorial() )
		{
			// Outside the tutorial, every map change restarts the notice chain from its first
			// step.
			_notifyMode = NotifyMode.CheckEntry;
		}
	}
	
	//----------
	
	private void CreateRaidEventItem()
	{
		// With the effect pending, the icon is hidden and the effect panel is built once; it
		// reports back through "EndRaidEffect", and the effect itself starts later from Update
		// through ShowRaidBossEffect. Without a pending effect the icon is shown and active,
		// except in the raid town.
		if(_showRaidBossEffect)
		{
			// アイコン非表示
			if( _raidBossIcon != null )
			{
				_raidBossIcon.ShowButton(false);
			}
			
			if(_raidBossEffect == null)
			{
				// 演出出して→クエスト開始
				GameObject btnObj = NGUITools.AddChild(_nullEventEffect, Resources.Load("2D/Prefab/NetEvent/Panel_RaidBoss_start") as GameObject);
				_raidBossEffect = btnObj.GetComponent<PanelRaidBossEffect>();
				_raidBossEffect.Initialize(
					DataManager.raid.ownedBossID,
					DataManager.raid.ownedBossLV,
					gameObject,
					"EndRaidEffect"
				);
			}
		}
		else
		{
			// アイコンの基本動作
			CreateRaidBossIcon();
			_raidBossIcon.ShowButton(true);
			_raidBossIcon.SetButtonActive( !isRaidTown );
			_raidBossIcon.SetInactiveMode(false);
		}
	}
	
	//--------------------
	
	// ヘルパー選択生成
	private void CreateHelperSelect()
	{
		// The panel is built once and then reused; Initialize runs after BringIn on every opening.
		if(_panelHelperSelect == null){
			GameObject prefab = Resources.Load("2D/Prefab/Map/Panel_HelperSelect") as GameObject;
			GameObject obj = NGUITools.AddChild(_nullHelperSelect, prefab);
			obj.name = "Panel_HelperSelect";
			_panelHelperSelect = obj.GetComponent<PanelHelperSelect>();
		}
		_panelHelperSelect.BringIn();
		_panelHelperSelect.Initialize();

		// The header, exit button and raid icon parent stay hidden while selecting.
		// CloseHelperSelect restores the header, and CreateMap restores the button and icon.
		_nullPlayerInfo.SetActive(false);
		_btnExit.gameObject.SetActive(false);
		_nullRaidBossItem.SetActive(false);

		
		_state = MapSeqState.SelectHelper;
	}

	//--------------------
	
	// ヘルパー選択解除
	private void CloseHelperSelect()
	{
		// Order of steps: dismiss the panel's party check, fade, then clear the map selection and
		// rebuild the map for the current type, which sets the map state again.
		if( _panelHelperSelect != null ){
			_panelHelperSelect.DismissPartyCheck();
		}

		_state = MapSeqState.FadeWait;

		SequenceManager.StartTransition( TransitionType.Fade, 
		                                 () =>
		                                 {
			SequenceManager.FinishTransition();
			
			// 状態のクリア
			if(_currentMapType == MapType.Area)
			{
				// Uses _currentMapType, so the panel for the map being returned to must exist.
				_panelAreaMap.ClearSelectedState();
			}
			else
			{
				_panelTown.ClearSelectedState();
			}
			_selectedQuest = null;
			
			// マップ状態に戻る
			_mainMenu.StandBy();
			_nullPlayerInfo.SetActive(true);
			CreateMap(_currentMapType);
		});
	}

	//--------------------
	
	// 終了ボタンがタップされた
	private void OnTapExit()
	{
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		Exit();
	}
	
	// エリアマップから抜けていく
	private void Exit()
	{
		// Area map: fade back to the world map. Town without an area: fade back to the world map.
		// Town inside an area: the town is dismissed with animation, and TownAnimWait rebuilds the
		// area map once it stops.
		switch( _currentMapType ){
		case MapType.Area:
			_state = MapSeqState.FadeWait;
			SequenceManager.StartTransition( TransitionType.Fade, 
			                                 () =>
			                                 {
				SequenceManager.FinishTransition();
				
				// 不要品を処分
				_panelAreaMap.DestroyMapItems();
				
				// マップ状態に戻る
				_currentAreaID = -1;
				_currentTownID = -1;
				_mainMenu.StandBy();
				
				// CreateMap gets Area as the previous type, so the music switches back to the menu
				// track.
				_currentMapType = SeqMap.MapType.World;
				CreateMap(SeqMap.MapType.Area);
			});
			break;
			
		case MapType.Town:
			// The town ID is cleared before branching, so TownAnimWait never sees the raid ID on
			// this path.
			_currentTownID = -1;
			_btnExit.gameObject.SetActive(false);
			if( _currentAreaID < 0 )
			{
				_state = MapSeqState.FadeWait;
				SequenceManager.StartTransition( TransitionType.Fade, 
				                                 () =>
				                                 {
					SequenceManager.FinishTransition();
					
					// マップ状態に戻る
					if(_panelTown != null)
					{
						_panelTown.Dismiss(false);
					}

					_mainMenu.StandBy();
					
					_currentMapType = SeqMap.MapType.World;
					CreateMap(SeqMap.MapType.Area);
				});
			}
			else
			{
				// マップ状態に戻る
				_panelAreaMap.ClearSelectedState();

				if(_panelTown != null)
				{
					_panelTown.Dismiss(true);
				}

				if( _areaCompState != null ){
					_areaCompState.gameObject.SetActive(false);
				}
				
				_state = MapSeqState.TownAnimWait;
				_currentMapType = MapType.Area;
			}
			break;
		}
		// In the tutorial the exit button is locked after use. When the tutorial-end message is
		// flagged, a ticket is fetched and a login is sent; on success the tutorial advances and
		// the notice chain jumps straight to LoginBonus.
		if( SequenceManager.IsTutorial() ){
			_mapTutorial.OnTapGUI();
			_btnExit.isEnabled = false;
			_btnExit.UpdateColor(false, true);

			if( TutorialManager._showTutorialEndMsg == true ){
				// チュートリアル終了メッセージ→ログインの処理
				SequenceManager.ShowProgressIcon(true);

				// チケットを取ってから終了
				Snd_Core_Plugin.GetTicket (
					delegate(DP_RESULT ret) {
						// Any ticket failure shows an error whose OK returns to the title.
						if (ret == DP_RESULT.OK) 
						{
							// ログイン発行
							DataManager.accessor.startLogin (
								delegate(DP_RESULT res) {
									SequenceManager.ShowProgressIcon (false);
									DebugUtils.Assert (this != null, "在Lambda演算中对象无效");
									if (this == null) {
										return;
									}	

									TutorialManager.NextTutorialSequence (false);
									_notifyMode = NotifyMode.LoginBonus;
									CheckNotification ();
								}, true);
						} 
						else
						{
							SequenceManager.ShowProgressIcon (false);
							SequenceManager.SetErrorWindow
							(	delegate(bool res)
								{
									SequenceManager.ChangeSequence("TitleTop");
								},
								"[D61900]网络错误[-]\n (Err:" + (int)ret + ")",
								"OK",
								null
							);
						}
					},
					Snd_Core_Plugin.GameID,
					Snd_Core_Plugin.AreaID
				);
			}
		}
	}

	//================================================================================
	// 魔神討伐処理
	//--------------------------------

	// 魔神討伐
	private void SelectRaidBoss()
	{
		DebugUtils.Log("SelectRaidBoss", eDebugLogLevel.Verbose);
		// While the raid is closed, only a notice is shown and the icon is removed; the map stays
		// as it is.
		if(DataManager.gameinfo.raid.isOpen == false)
		{
			CreateCommonDialog();
			
			// 一つのボタンのみ
			_commonDialog.SetCommonDialog
			(	delegate(bool result)
				{
					DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
					if( this == null ){
						return ;
					}	
					SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
					_commonDialog.Dismiss(true);
					_commonDialog = null;

					if(_raidBossIcon != null)
					{
						_raidBossIcon.ShowButton(false);
						NGUITools.Destroy(_raidBossIcon.gameObject);
						_raidBossIcon = null;
					}
				},
				PanelCommonDialog.TitleType.None,
				string.Empty,
				"魔神讨伐活动已结束",
				true,
				false
			);
			_commonDialog.SetOKButtonTxt("OK");
			return;
		}
		
		switch( _currentMapType ){
		// From the area map the raid pseudo town opens directly through CreateMap, with Area as
		// the previous type.
		case MapType.Area:
			// エリアマップ⇒魔神討伐
			_currentTownID = _raidBossTownID;
			
			if(_raidBossIcon != null)
			{
				_raidBossIcon.SetButtonActive(false);
			}
			
			_btnExit.gameObject.SetActive(false);
			_currentMapType = MapType.Town;
			CreateMap(MapType.Area);
			break;
			
		case MapType.Town:
			// タウン⇒魔神討伐
			
			// 魔神討伐中でなければ選択解除して移動
			if(_currentTownID != _raidBossTownID)
			{
				// From a real town, the town is dismissed with animation; TownAnimWait then sees
				// the raid ID and calls this method again with the type set to Area. If the raid
				// town is already shown, nothing happens.
				_panelAreaMap.ClearSelectedState();
				
				// タウンから移動する
				_currentTownID = _raidBossTownID;
				_panelTown.Dismiss(true);
				_state = MapSeqState.TownAnimWait;
			}
			break;
		}

		if( _areaCompState != null ){
			_areaCompState.gameObject.SetActive(false);
		}
	}
	
	//================================================================================
	// 結果演出順
	//--------------------------------
	
	// 宝箱開封 & 一般アイテム入手演出 & カード入手演出
	private void OpenTreasureBox(ItemDetail item)
	{
		// The box is reused if it exists. Touch is blocked and the main menu is put into StandBy
		// until the TreasureOpen state sees the animation end.
		if(_treasureBox == null)
		{
			GameObject obj = NGUITools.AddChild(_nullItemGetEffect, Resources.Load("2D/Prefab/Common/Panel_TreasureBox") as GameObject);
			obj.name = "Panel_TreasureBox";
			_treasureBox = obj.GetComponent<ItemTreasureBox>();
		}
		
		_treasureBox.Initialize(item, true);
		_treasureBox.StartAnimation(0.0f, true);
		
		_state = MapSeqState.TreasureOpen;
		
		_touchBlock.enabled = true;
		
		// メインメニュー待機状態
		_mainMenu.StandBy();
		
		DebugUtils.Log("OpenTreasure: id = " + item.id + ", type = " + item.treasure, eDebugLogLevel.Verbose);
	}
	
	//--------------------
	
	// 一般アイテム入手演出生成
	private void CreateItemGetEffect(ItemDetail item)
	{
		if(_panelGetItem == null)
		{
			GameObject obj = NGUITools.AddChild(_nullItemGetEffect, Resources.Load("2D/Prefab/Map/Panel_GetItem") as GameObject);
			obj.name = "Panel_GetItem";
			_panelGetItem = obj.GetComponent<PanelGetItem>();
		}
		
		// 演出のタイトル
		string title = string.Empty;
		// The title depends on whether the item came from area treasure or a town quest reward.
		if(_currentMapType == MapType.Area)
		{
			title = "获得宝箱！";
		}
		else
		{
			title = "获得通关奖励！";
		}
		_panelGetItem.InitEffect(item, title);	// itemはコピーで分けてくれない！
		_panelGetItem.SetEffect();
		
		_state = MapSeqState.ItemGetEffect;
	}

	//================================================================================
	// AP＆残りAP判定
	//--------------------------------

	//実行可能かをチェックし、不可能な場合条件に合わせた案内を出す。
	private bool CheckAP(int useVal) { return CheckAP (useVal, true); }
	/// <summary>
	/// Returns true when useVal is 0 or less or stamina covers the cost; for example, 20 stamina
	/// and a cost of 15 leave 5. Otherwise it opens a recovery dialog and returns false, and the
	/// dialog's callback continues the flow through UseAP, the shop or RecoverAPCancel.
	/// </summary>
	private bool CheckAP(int useVal, bool useSuperItem)
	{
		if( useVal > 0 && DataManager.user.player.staminaNow - useVal < 0)
		{
			// 耐力不足なら補充を促す
			CreateCommonDialog();
			
			string title = string.Empty;
			string okBtn = string.Empty;
			string cancelBtn = string.Empty;
			ITEMUSE_TYPE recovertype = ITEMUSE_TYPE.USE_STONE;
			_usedRecoverItem = string.Empty;
			_shopPurchased = false;

			// A cost above maximum stamina cannot be met by any recovery, so only OK is offered,
			// and pressing it cancels.
			if( useVal > DataManager.user.player.staminaMax){
				title = "任务所需的最大AP不足。\n请再次选择。";
				okBtn = "OK";
			}else{
			// 購入ボタンだけ出すパターンもある・・・
				int item_superdurable = DataManager.user.player.item[4];
				int item_durable = DataManager.user.player.item[1];
				int item_coin = DataManager.user.player.soulStone;

				title = NGUIFontColorTag.red + "AP不足！[-]\n\n";
				okBtn = "使用";
				cancelBtn = "放弃";
			
				// The super item is offered only when useSuperItem is true. Declining it re-runs
				// CheckAP with false, so the next option is offered.
				if( useSuperItem == true && item_superdurable > 0 )	// 倍額消費アイテム所持
				{
					title += NGUIFontColorTag.green + "使用超耐力果实[-]后，AP可以完全恢复!\n";
					
					// 進軍状態判定
					_isFeverTime = (DataManager.cover.feverMode == FeverType.None) ? false : true;
					
					if( _isFeverTime == true )
					{
						title += "并且进军机会的时间还可延长10分钟哦！\n";
					}
					else
					{
						title += "进军机会中使用的话，\n";
						title += "进军机会的时间可以延长哦！\n";
					}

					title += "（当前持有数：" + item_superdurable + "个）\n";

					if( _isFeverTime == true )
					{
						if( DataManager.cover.feverMode == FeverType.GreatFever )
						{
							title += NGUIFontColorTag.red + "※超绝・进军机会中！[-]";
						}
						else
						{
							title += NGUIFontColorTag.red + "※进军机会中！[-]";
						}
					}
					else
					{
						title += NGUIFontColorTag.red + "※现在不是进军机会！[-]";
					}

					// _usedRecoverItem also selects the action in the callback: empty means the
					// shop, the literal set in this branch means the super item, and anything else
					// means RecoverAP.
					recovertype = ITEMUSE_TYPE.USE_ITEM;
					_usedRecoverItem = "超耐力果实";
				}
				else if( item_durable > 0 )		// 通常消費アイテム所持
				{
					title += NGUIFontColorTag.green + "使用1个耐力果实[-]，\n";
					title += "可使AP完全恢复哦！\n";
					
					title += "（当前持有数：" + item_durable + "个）";

					recovertype = ITEMUSE_TYPE.USE_ITEM;
					_usedRecoverItem = "使用1个耐力果实[-]，\n";
				}
				else if( item_coin > 0 )		// ソウルストーン所持
				{
					title += NGUIFontColorTag.green + "使用1个精灵石[-]，\n";
					title += "可使AP完全恢复哦！\n";
					
					title += "（当前持有数：" + item_coin + "个）";

					recovertype = ITEMUSE_TYPE.USE_STONE;
					_usedRecoverItem = "精灵石 ";
				}
				else if( DataManager.gameinfo.settings.purchase == true )	// 購入ボタン表示可能
				{
					// With nothing to use, _usedRecoverItem stays empty, so confirming goes to the
					// coin shop.
					title += "购买恢复道具吗？";
					okBtn = "购买";
				}
				else	// 購入不可→アイテムの補充を促す
				{
					// An empty cancel text makes the dialog single-button, and the callback then
					// treats OK as a cancel.
					okBtn = "OK";
					cancelBtn = string.Empty;
				}
			}

			_commonDialog.SetCommonDialog
			(	delegate(bool sel)
				{
					DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
					if( this == null ){
						return ;
					}	
					// OK counts as a choice only when the dialog has a cancel button;
					// single-button dialogs always take the cancel path.
					if(sel == true && cancelBtn.Length > 0)
					{
						if(_usedRecoverItem.Length == 0)
						{
							// ショップへ移動
							CoinShop(CoinShopMode.MODE_STAMINA);
						}
						else if(_usedRecoverItem == "超耐力果实")
						{
							SoundManager.GetSePlayer().PlaySE("SE_FIX");

							// AP回復とともに、進軍ボーナスの有無をチェック
							if( _isFeverTime == true &&  
							    DataManager.cover.feverMode == FeverType.None )
							{
								// 補充前に時間切れまでの時間が経った場合
								_commonDialog.Dismiss(true);
								_commonDialog = null;

								// If a fever was active when the dialog opened but has ended
								// since, the super item is refused and the selection is cancelled
								// after the error notice.
								_isFeverTime = false;

								SequenceManager.SetErrorWindow
								(	delegate(bool isOK)
									{
										DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
										if( this == null ){
											return ;
										}	
										RecoverAPCancel();
									},
									"进军机会已结束，\n" + _usedRecoverItem + "无法使用了。",
									"OK",
									null
								);
							}
							else
							{
								// 超AP回復アイテム使用
								UseItem(ItemCode.STAMINA_02);
							}
						}
						else
						{
							SoundManager.GetSePlayer().PlaySE("SE_FIX");

							// プレイヤーのAP回復
							RecoverAP(recovertype);
						}
					}
					else
					{
						if(_usedRecoverItem == "超耐力果实")
						{
							// 超AP回復アイテムかつ、倍額消費かどうかをチェックしていない場合
							SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
							// 倍額消費かどうかをチェックして、もう一度確認処理を行う
							_commonDialog.Dismiss(true);
							_commonDialog = null;
							// The dialog is closed first because CheckAP calls CreateCommonDialog,
							// which needs an empty slot.
							CheckAP(useVal, false);
						}
						else
						{
							// AP回復キャンセル処理
							RecoverAPCancel();
						}
					}
				},
				PanelCommonDialog.TitleType.None,
				string.Empty,
				title,
				true,
				cancelBtn != string.Empty
			);
			
			_commonDialog.SetOKButtonTxt(okBtn);
			_commonDialog.SetCancelButtonTxt(cancelBtn);
			return false;
		}
		
		return true;
	}
	
	//------------------------------
	// 所持カード数が所持可能カード数を上回っていないかを確認
	private void SetCardNumOverWarning()
	{
		CreateCommonDialog();

		// プレイヤー状況
		int cards = DataManager.user.player.cardMax;
		// コンフィグ状況
		int limit = DataManager.config.card_limit;

		string title = string.Empty;

		// At or above the configured card limit, expansion is impossible and only Compose is
		// offered. Below the limit the player can expand or go to Compose.
		if( cards >= limit )
		{
			// カード枚数が持てる枚数の限界以上
			title = "卡牌持有量已超过上限。\n\n";
			title += "请合成/卖出，减少卡牌";
			_commonDialog.SetCommonDialog
			(	delegate(bool ret)
				{
					DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
					if( this == null ){
						return ;
					}	
					SoundManager.GetSePlayer().PlaySE("SE_FIX");
					_commonDialog.Dismiss(true);
					_commonDialog = null;
					SequenceManager.ChangeSequence("Compose");
				},
				PanelCommonDialog.TitleType.None,
				string.Empty,
				title,
				true,
				false
			);
			
			_commonDialog.SetOKButtonTxt("合成/卖出");
		}
		else
		{
			// 枚数の限界を拡張可能
			title = "卡牌放置空间不足。\n\n";
			title += "请扩充卡牌放置空间，\n";
			title += "或合成/卖出来减少卡牌数量。";
			_commonDialog.SetCommonDialog
			(	delegate(bool sel)
				{
					DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
					if( this == null ){
						return ;
					}	
					SoundManager.GetSePlayer().PlaySE("SE_FIX");
					_commonDialog.Dismiss(true);
					_commonDialog = null;
					if( sel == true )
					{
						// 枚数限界取得処理を行う
						ExpandCardMaxNum();
					}
					else
					{
						SequenceManager.ChangeSequence("Compose");
					}
				},
				PanelCommonDialog.TitleType.None,
				string.Empty,
				title,
				true,
				true
			);
			
			_commonDialog.SetOKButtonTxt("扩充");
			_commonDialog.SetCancelButtonTxt("合成/卖出");
		}
	}
	
	//================================================================================
	// AP回復
	//--------------------------------
	
	// AP回復処理(固定ボタンでアイテムから回復する場合)
	private void RecoverAP(ITEMUSE_TYPE recovertype)
	{
		// 実行したかどうか
		_shopPurchased = false;

		SequenceManager.ShowProgressIcon(true);
		
		// Sends the recovery with the chosen type. OK runs the selected target through UseAP. A
		// full-stamina reply also proceeds, after its notice. Any other error cancels the
		// selection.
		DataManager.accessor.recoverAP(
			(DP_RESULT res) =>
			{
				SequenceManager.ShowProgressIcon(false);
				DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
				if( this == null ){
					return ;
				}	
				// 購入時はボタンが位置ごと変わるのでここでウインドウを消す
				if(_commonDialog != null)
				{
					_commonDialog.Dismiss(true);
					_commonDialog = null;
				}
				
				if(res == DP_RESULT.OK)
				{
					// AP回復処理
					UseAP();

					// 実行した
					_shopPurchased = true;

				}
				else if(res == DP_RESULT.ERR_USER_FULL_STAMINA)
				{
					// リロード直後
					SequenceManager.SetErrorWindow
					(	delegate(bool isOK)
						{
							DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
							if( this == null ){
								return ;
							}	
							UseAP();
						},
						"由于AP已全部恢复，\n" + _usedRecoverItem + "无法使用了。",
						"OK",
						null
					);
				}
				else
				{
					// 失敗
					SequenceManager.SetErrorWindow
					(	delegate(bool isOK)
						{
							DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
							if( this == null ){
								return ;
							}	
							RecoverAPCancel();
						},
						_usedRecoverItem + "无法使用，\n" + "因此无法恢复AP。\n" + "请重新选择",
						"OK",
						null
					);
				}
			},
			recovertype
		);
	}
	
	//--------------------
	
	// AP回復キャンセル処理
	private void RecoverAPCancel()
	{
		if(_commonDialog != null)
		{
			_commonDialog.Dismiss(true);
			_commonDialog = null;
		}
		SoundManager.GetSePlayer().PlaySE("SE_CANCEL");

		// 購入したときは、この状態変更処理をスキップさせる
		if( _shopPurchased == false )
		{
			// Only the panel that matches the current state is cleared. In the tutorial the
			// current collider is re-enabled so the step can be tried again.
			if(_state == MapSeqState.AreaMap)
			{
				_panelAreaMap.ClearSelectedState();
			}
			else if(_state == MapSeqState.SelectQuest)
			{
				_panelTown.ClearSelectedState();
			}
			if( SequenceManager.IsTutorial() )
			{
				_mapTutorial.EnableCurrentCollider(true);
			}
		}
	}
	
	//--------------------
	
	// アイテムを使う
	private void UseItem(ItemCode itemCode)
	{
		// 実行したかどうか
		_shopPurchased = false;

		SequenceManager.ShowProgressIcon(true);
		
		// In this class it is used for the super recovery item. On failure, OK re-runs CheckAP for
		// the selected quest, which offers the remaining options.
		DataManager.accessor.useItem(
			(DP_RESULT res) =>
			{
				SequenceManager.ShowProgressIcon(false);
				DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
				if( this == null ){
					return ;
				}	
				// 購入時はボタンが位置ごと変わるのでここでウインドウを消す
				if(_commonDialog != null)
				{
					_commonDialog.Dismiss(true);
					_commonDialog = null;
				}
				
				if( res == DP_RESULT.OK )
				{
					// AP回復処理
					UseAP();

					// 実行した
					_shopPurchased = true;
				}
				else
				{
					// 失敗
					string text = "发生错误。\n" + 
						"请重新尝试选择\n(Err:" + (int)res + ")";

					if(_usedRecoverItem.Length > 0)
					{
						// アイテム由来の場合
						text = _usedRecoverItem + "无法使用了。\n" +
							"请重新选择";
					}
					
					SequenceManager.SetErrorWindow
					(	delegate(bool isOK)
						{
							DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
							if( this == null ){
								return ;
							}	
							// 進軍演習関連をチェックしている場合
							bool checkSuperItem = false;
							if( DataManager.gameinfo.cover != null &&
							    DataManager.gameinfo.cover.isPlayable &&
							    DataManager.cover.feverMode != FeverType.None )
							{
								checkSuperItem = true;
							}
							CheckAP(_selectedQuest.stamina, checkSuperItem);
						},
						text,
						"OK",
						null
					);
				}
			},
			(int)itemCode
		);
	}
	
	//--------------------
	
	// コインショップへ移動
	private void CoinShop(CoinShopMode mode)
	{
		if(_commonDialog != null)
		{
			_commonDialog.Dismiss(true);
			_commonDialog = null;
		}
		
		if(_panelCoinShop == null)
		{
			// The shop panel is parented to the area map node and reused. Here its close callback
			// is the method name OnCoinShopClose, while StoneShop points the same panel at
			// ExpandCardMaxNum instead.
			GameObject obj = NGUITools.AddChild(_nullAreaMap, Resources.Load("2D/Prefab/Shop/Null_CoinShop") as GameObject);
			_panelCoinShop = obj.GetComponent<PanelCoinShop>();
		}
		_panelCoinShop.setCloseCallback(gameObject, "OnCoinShopClose");
		_panelCoinShop.BringIn();
		
		_modeCoinShop = mode;

		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
	}

	//--------------------

	//ショップからコールバック。コールバックが返ってこないケースがあるので（今の時点では）「ショップからの復帰前提」となる。
	private void OnCoinShopClose()
	{
		int item_coin = DataManager.user.player.soulStone;
		
		// The mode decides the follow-up. After a stamina visit, any soul stones re-run CheckAP;
		// after a soul visit they re-run CheckSoul. With no stones, the selection is cancelled.
		if(_modeCoinShop == CoinShopMode.MODE_STAMINA)
		{
			if(item_coin > 0)
			{
				bool checkSuperItem = false;
				if( DataManager.gameinfo.cover != null &&
				    DataManager.gameinfo.cover.isPlayable &&
				    DataManager.cover.feverMode != FeverType.None )
				{
					checkSuperItem = true;
				}
				CheckAP(_selectedQuest.stamina, checkSuperItem);
			}
			else
			{
				RecoverAPCancel();
			}
		}
		else
		{
			// CoinShop経由でソウルストーンを補充する場合
			if(item_coin > 0)
			{
				CheckSoul();
			}
			else
			{
				RecoverSoulCancel();
			}
		}
	}

	//--------------------

	// AP回復後、選択中の対象を実行する
	private void UseAP()
	{
		if(_commonDialog != null)
		{
			_commonDialog.Dismiss(true);
			_commonDialog = null;
		}

		// Dispatches on the current state: the area panel's target or the town panel's quest. In
		// any other state nothing runs.
		if(_state == MapSeqState.AreaMap)
		{
			_panelAreaMap.ExecTarget();
		}
		else if(_state == MapSeqState.SelectQuest)
		{
			_panelTown.ExecQuest();
		}
	}

	//---------------------
	
	// 魂力確認
	private void CheckSoul()
	{
		CreateCommonDialog();
		
		string title = NGUIFontColorTag.red + "魂力不足！[-]\n\n";
		
		// 回復するためのボタン
		string okBtn = "使用";

		string cancelBtn = "放弃";
		
		// 持ち物状況
		int item_kiai = DataManager.user.player.item[2];
		int item_coin = DataManager.user.player.soulStone;

		ITEMUSE_TYPE recovertype = ITEMUSE_TYPE.USE_STONE;
		_usedRecoverItem = string.Empty;
		_shopPurchased = false;
		
		if(item_kiai > 0){
			title += NGUIFontColorTag.green + "使用1个气合之实[-]，\n";
			title += "可使魂力全部恢复哦！\n";
			
			title += "（当前持有数：" + item_kiai + "个）";
			recovertype = ITEMUSE_TYPE.USE_ITEM;
			_usedRecoverItem = "气合之实";
		} else if (item_coin > 0 ) {
			title += NGUIFontColorTag.green + "使用1个精灵石[-]，\n";
			title += "可使魂力全愈哦！\n";
			
			title += "（当前持有数：" + item_coin + "个）";
			recovertype = ITEMUSE_TYPE.USE_STONE;
			_usedRecoverItem = "精灵石 ";
		} else if(DataManager.gameinfo.settings.purchase == true){	// 購入ボタン表示可能
			title += "购买恢复道具吗？";
			okBtn = "购买";
		}else{
			// 購入不可
			okBtn = "OK";
			cancelBtn = string.Empty;
		}
		
		_commonDialog.SetCommonDialog
		(	delegate(bool sel)
			{
				DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
				if( this == null ){
					return ;
				}	
				_commonDialog.Dismiss(true);
				_commonDialog = null;
				// As in CheckAP, OK acts only when the dialog has a cancel button.
				if (sel == true && cancelBtn.Length > 0)
				{
					if(_usedRecoverItem.Length == 0)
					{
						// ショップへ移動
						CoinShop(CoinShopMode.MODE_SOUL);
					}
					else
					{
						SoundManager.GetSePlayer().PlaySE("SE_FIX");
					
						// プレイヤーの魂力回復
						RecoverSoul(recovertype);
					}
				}
				else
				{
					SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
					// 魂力回復キャンセル処理
					RecoverSoulCancel();
				}
			},
			PanelCommonDialog.TitleType.None,
			string.Empty,
			title,
			true,
			cancelBtn != string.Empty
		);
		
		_commonDialog.SetOKButtonTxt(okBtn);
		_commonDialog.SetCancelButtonTxt(cancelBtn);
	}
	
	// 気合い会果確認
	private void CheckSuperSoul()
	{
		CreateCommonDialog();
		
		RaidInfo info = PanelTown.GetSelectedRaidBossInfo();
		int[] itemlist = DataManager.user.player.item;
		string title = string.Empty;
		
		// With at least one item in slot 5, the player may start the raid with it or go back to
		// the raid window.
		if(itemlist[5] > 0 )
		{
			title = "使用超气合之实，\n开始战斗吗？\n\n";
			title += "可在不消耗魂力，提高攻击力的状态下，\n进行全力攻击！";
			_commonDialog.SetCommonDialog
			(	delegate(bool sel)
				{
					DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
					if( this == null ){
						return ;
					}	
					_commonDialog.Dismiss(true);
					_commonDialog = null;
					if(sel == true)
					{
						// 実行
						SoundManager.GetSePlayer().PlaySE("SE_FIX");
						// Uses the boss selected when the dialog was opened, then lets the town
						// panel start the raid.
						DataManager.raid.execRaidBoss(info, 3, true);
						_panelTown.ExecRaid();
					}
					else
					{
						SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
						// 気合い会果を図鑑で持っていないかを確認するため消えてしまう魔神討伐一覧表示画面を再表示する
						_panelTown.BringBackRaidWindow();
					}
				},
				PanelCommonDialog.TitleType.None,
				string.Empty,
				title,
				true,
				true
			);
			
			_commonDialog.SetOKButtonTxt("是");
			_commonDialog.SetCancelButtonTxt("否");
		}
		else
		{
			title = NGUIFontColorTag.green + "没有气合之果[-]。";
			string okBtn = string.Empty;
			string cancelBtn = string.Empty;
			// Without the item, a buyable item gives a yes/no choice that leads to the Shop scene;
			// otherwise only OK is offered, and it brings the raid window back.
			bool isItemForSale = DataManager.shop.isItemBuyable(ItemCode.GUTS_02);

			if( isItemForSale == true )
			{
				title += "\n要购买吗？";
				okBtn = "是";
				cancelBtn = "否";
			}
			else
			{
				okBtn = "OK";
			}

			_commonDialog.SetCommonDialog
			(	delegate(bool sel)
				{
					DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
					if( this == null ){
						return ;
					}	
					_commonDialog.Dismiss(true);
					_commonDialog = null;
					
					// 実行した
					_shopPurchased = false;
					// ショップ促進
					if(sel == true)
					{
						if( isItemForSale == true )
						{
							// ショップに行く
							SoundManager.GetSePlayer().PlaySE("SE_FIX");
							SequenceManager.ChangeSequence("Shop");
						}
						else
						{
							// ボタンが一つしか出ない場合
							SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
							_panelTown.BringBackRaidWindow();
						}
					}
					else
					{
						SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
						_panelTown.BringBackRaidWindow();
					}
				},
				PanelCommonDialog.TitleType.None,
				string.Empty,
				title,
				true,
				isItemForSale
			);
			
			_commonDialog.SetOKButtonTxt(okBtn);
			_commonDialog.SetCancelButtonTxt(cancelBtn);
		}
	}

	//--------------------
	
	// 新しくでたやつの霊力を回復させる
	private void RecoverSoul(ITEMUSE_TYPE recovertype)
	{
		// 実行したかどうか
		_shopPurchased = false;

		SequenceManager.ShowProgressIcon(true);
		
		// Same pattern as RecoverAP: OK or a full-soul reply continues through UseSoul, and any
		// other error cancels.
		DataManager.accessor.recoverBP(
			(DP_RESULT res) =>
			{
				SequenceManager.ShowProgressIcon(false);
				DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
				if( this == null ){
					return ;
				}	
				if(res == DP_RESULT.OK)
				{
					// BP回復処理
					UseSoul();

					// 実行した
					_shopPurchased = true;
				}
				else if(res == DP_RESULT.ERR_USER_FULL_POWER)
				{
					// リロード直後
					SequenceManager.SetErrorWindow
					(	delegate(bool isOK)
						{
							DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
							if( this == null ){
								return ;
							}	
							UseSoul();
						},
						"由于魂力已完全恢复，\n" + _usedRecoverItem + "无法使用了。",
						"OK",
						null
					);
				}
				else
				{
					// 失敗
					SequenceManager.SetErrorWindow
					(	delegate(bool isOK)
						{
							DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
							if( this == null ){
								return ;
							}	
							RecoverSoulCancel();
						},
						_usedRecoverItem + "无法使用，\n" + "因此无法恢复魂力。\n" + "请重新选择",
						"OK",
						null
					);
				}
			},
			recovertype
		);
	}
	
	//--------------------
	
	// BP回復処理
	private void UseSoul()
	{
		if(_commonDialog != null)
		{
			_commonDialog.Dismiss(true);
			_commonDialog = null;
		}
		// Lets the town panel continue the raid once soul is restored.
		_panelTown.ExecRaid();
	}
	
	//--------------------
	
	// BP回復キャンセル処理
	private void RecoverSoulCancel()
	{
		if(_commonDialog != null)
		{
			_commonDialog.Dismiss(true);
			_commonDialog = null;
		}

		// 購入したときは、この状態変更処理をスキップさせる
		if( _shopPurchased == false )
		{	
			// Keeps the selection when a recovery has already succeeded.
			_panelTown.ClearSelectedState();
		}
	}

	//================================================================================
	// 所持枚数の更新
	//--------------------------------
	
	//所持限界枚数の拡張を行う
	private void ExpandCardMaxNum()
	{
		// Called from the card warning and, by name, as StoneShop's close callback, so the prompt
		// appears again after the player visits the shop.
		CreateCommonDialog();

		// 現在所持している精霊石を取得
		int currentSoulStone = DataManager.user.player.soulStone;

		//精霊石が無い場合は購入を促す
		if( currentSoulStone <= 0 )
		{
			if( DataManager.gameinfo.settings.purchase == true )
			{
				_commonDialog.SetCommonDialog
				(	delegate(bool ret)
					{
						DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
						if( this == null ){
							return ;
						}	
						_commonDialog.Dismiss(true);
						_commonDialog = null;
						if( ret == true )
						{
							SoundManager.GetSePlayer().PlaySE("SE_FIX");
					
							//精霊石ショップへ遷移する
							StoneShop();
						}
						else
						{
							SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
						}
					},
					PanelCommonDialog.TitleType.None,
					string.Empty,
					"精灵石不足。\n要购买精灵石吗？",
					true,
					true
				);
			
				_commonDialog.SetOKButtonTxt("是");
				_commonDialog.SetCancelButtonTxt("否");
			}
			else
			{
				ErrorStoneShortage();
			}
		}
		// 拡張の確認を行う
		else
		{
			// 現在カードBOXの数
			int currentBoxNum = DataManager.user.player.cardMax;
			// 今から広げるカードBOX数
			int newBoxNum = currentBoxNum + 5;
			
			// The preview adds 5 to the current size, for example 100 → 105. The success dialog
			// then shows the size read after the server call.
			string message_stone = NGUIFontColorTag.green + "使用1个精灵石[-]，\n" +
					"扩充卡片放置空间\n" +
					currentBoxNum + "张　→　" + NGUIFontColorTag.red + newBoxNum + "张[-]\n" +
					"（所持有的精灵石 " + currentSoulStone + "个）\n" +
					"\n确认吗？";
			
			_commonDialog.SetCommonDialog
			(
				delegate( bool sel ) 
				{
					DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
					if( this == null ){
						return ;
					}	
					_commonDialog.Dismiss(true);
					_commonDialog = null;
					if( sel == true )
					{
						SoundManager.GetSePlayer().PlaySE("SE_FIX");

						// 拡張要求を発行する
						SequenceManager.ShowProgressIcon(true);
						
						DataManager.accessor.extendCardBox(
							(DP_RESULT res) =>
							{
								SequenceManager.ShowProgressIcon(false);
								DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
								if( this == null ){
									return ;
								}	
								// Success opens a new dialog; the slot was cleared before the
								// request, so CreateCommonDialog can build it.
								if( res == DP_RESULT.OK )
								{
									// 確認のダイアログ
									CreateCommonDialog();
									_commonDialog.SetCommonDialog
									(	delegate(bool r)
										{
											DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
											if( this == null ){
												return ;
											}	
											_commonDialog.Dismiss(true);
											_commonDialog = null;
										},
										PanelCommonDialog.TitleType.None,
										string.Empty,
										"将卡片放置空间扩充至" + DataManager.user.player.cardMax + "张了！",
										true,
										false
									);
					
									_commonDialog.SetOKButtonTxt("OK");
								}
								else
								{
									// 上限値チェック（カードのダイアログ）

									if( res == DP_RESULT.ERR_USER_OVER_CARD_MAX_LIMIT ){
										// message_stone is reused for the over-limit text because
										// the preview is no longer needed.
										message_stone = "卡牌持有量已超过上限。\n\n";
										message_stone += "请合成/卖出，减少卡牌";
										CreateCommonDialog();
										_commonDialog.SetCommonDialog
										(	delegate(bool ret)
											{
												DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
												if( this == null ){
													return ;
												}	
												_commonDialog.Dismiss(true);
												_commonDialog = null;
												SequenceManager.ChangeSequence("Compose");
											},
											PanelCommonDialog.TitleType.None,
											string.Empty,
											message_stone,
											true,
											false
										);
										
										_commonDialog.SetOKButtonTxt("合成/卖出");
									}else{

										// コイン系のダイアログ
										ErrorStoneShortage();
									}
								}
							}
						);
					}
					else
					{
						SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
					}
				},
				PanelCommonDialog.TitleType.None,
				string.Empty,
				message_stone,
				true,
				true
			);
			
			_commonDialog.SetOKButtonTxt("扩充");
			_commonDialog.SetCancelButtonTxt("放弃");
		}
	}
	
	//------------------------------	
	// スタンプショップに制御を渡す
	private void StoneShop()
	{
		if(_panelCoinShop == null)
		{
			GameObject obj = NGUITools.AddChild(_nullAreaMap, Resources.Load("2D/Prefab/Shop/Null_CoinShop") as GameObject);
			_panelCoinShop = obj.GetComponent<PanelCoinShop>();
		}
		// After the shop closes, the card expansion prompt is shown again.
		_panelCoinShop.setCloseCallback(gameObject, "ExpandCardMaxNum");
		_panelCoinShop.BringIn();

		// MODE_SOUL is stored, but this panel's close callback goes to ExpandCardMaxNum, not to
		// OnCoinShopClose.
		_modeCoinShop = CoinShopMode.MODE_SOUL;
	}

	//--------------------------------
	// 精霊石が足りない旨を表示する
	private void ErrorStoneShortage()
	{
		CreateCommonDialog();
		
		string title = "精灵石不足。";
		
		// The shop hint is added only when purchasing is enabled.
		if( DataManager.gameinfo.settings.purchase == true )
		{
			title += "\n精灵石可以在商店中购买。";
		}
		
		// OKボタンのみ
		_commonDialog.SetCommonDialog
		(	delegate( bool res )
			{
				DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
				if( this == null ){
					return ;
				}	
				SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
				_commonDialog.Dismiss(true);
				_commonDialog = null;
			},
			PanelCommonDialog.TitleType.None,
			string.Empty,
			title,
			true,
			false
		);
		
		_commonDialog.SetOKButtonTxt("OK");
	}

	//================================================================================
	// ダイアログ類リソースロード
	//--------------------------------
	
	// コモンダイアログ作成
	private void CreateCommonDialog()
	{
		// One dialog at a time: if a dialog already exists it is kept, and the caller's text and
		// callback replace its own. The object name Panel_Common is what Update searches for
		// before handling the Android back key.
		DebugUtils.Assert( _commonDialog == null, "已经有某个CommonDialog对话框弹出了！！");
		if( _commonDialog == null )
		{
			GameObject obj = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
			obj.name = "Panel_Common";
			_commonDialog = obj.GetComponent<PanelCommonDialog>();
		}
	}

	//================================================================================
	// サイドカバー(サブレター)の表示
	//--------------------------------

	private void SetSideCover(bool set)
	{
		// Only element 0 is compared, and elements 0 and 1 are switched together, so the array
		// needs at least two entries.
		if (_sideCover[0].activeSelf != set)
		{
			_sideCover[0].SetActive(set);
			_sideCover[1].SetActive(set);
		}
	}

	//================================================================================
	// タップ判定
	//--------------------------------

	//FGによるタップ
	private void SeqMap_OnFingerDown (int fingerIndex, Vector2 fingerPos) 
	{
		// メインメニューのタップ判定
		if (!_mainMenu.IsMenuIn() || _touchBlock.enabled)
		{
			// A tap while the main menu is open closes it, unless input is blocked, the tutorial
			// is running or the ray hits a collider tagged MapButton.
			return;
		}

		//チュートリアル中はタップを抑制する
		if(SequenceManager.IsTutorial() == true)
		{
			return;
		}

		Ray touchRay = _camera.ScreenPointToRay(fingerPos);
		RaycastHit hitInfo;
		if (Physics.Raycast(touchRay, out hitInfo))
		{
			// メインメニューのショートカットは除外
			if(hitInfo.collider.tag == "MapButton")
				return;
		}
		
		// 表示中のメインメニューを消す
		_mainMenu.StandBy();
	}



	//================================================================================
	// 静的メンバ
	//--------------------
	public static void ClearMapStaticValues()
	{
		// Resets the static map position and pending-notice flags to the world map with no area or
		// town, and clears the related statics on PanelPlayerInfo, PanelAreaMap and PanelTown.
		_currentMapType = MapType.World;
		_currentAreaID = -1;
		_currentTownID = -1;
		_showNextMainInfo = false;
		_showNextChainInfo = false;
		_showNextCoverInfo = false;
		_checkDayProceedAfter = false;

		PanelPlayerInfo.onShow = false;		// この値がfalseだとホームボタンが表示されない
		PanelAreaMap._setRouteOpenEffect = false;

		PanelTown.ClearStaticValues();
	}

	//================================================================================
	// 外部制御
	//--------------------

	//AreaからQuestList表示に遷移したい
	public void BringQuestListIn()
	{
		// 画面遷移する前に、クエストリストの状態を戻しておく
		_panelTown.ResetQuestList();
		// Needs the town panel; the quest list is reset before it is brought in.
		_panelTown.BringInList();
	}

	//やっぱFFになるパターンがあったかｒｙ
	public void BringMainMenuIn()
	{
		_mainMenu.BringIn();
	}	
	
	//================================================================================
	// GET
	//--------------------

	public MapSeqState GetMapSeqState()
	{
		return _state;
	}

	//--------------------

	public PanelWorldMap.WorldMapState GetWorldMapState()
	{
		if( _panelWorldMap == null )
		{
			return PanelWorldMap.WorldMapState.Max;
		}
		return _panelWorldMap.GetCurrentState();
	}

	//--------------------

	public PanelAreaMap.AreaMapState GetAreaMapState()
	{
		if( _panelAreaMap == null )
		{
			return PanelAreaMap.AreaMapState.Max;
		}
		PanelAreaMap.AreaMapState result = _panelAreaMap.GetCurrentState();
		// A texture load is reported as PlayingEffects, so callers treat the map as busy, just as
		// Update blocks touch then.
		if( _panelAreaMap.IsLoadingTexture() == true )
		{
			result = PanelAreaMap.AreaMapState.PlayingEffects;
		}
		return result;
	}

	//--------------------

	public PanelTown.LandmarkState GetTownState()
	{
		if( _panelTown == null )
		{
			return PanelTown.LandmarkState.Max;
		}
		PanelTown.LandmarkState result = _panelTown.GetCurrentState();
		// A background load is reported as PlayingEffects, matching GetAreaMapState.
		if( _panelTown.IsLoadingBG() == true )
		{
			result = PanelTown.LandmarkState.PlayingEffects;
		}
		return result;
	}

	//--------------------

	// ターゲットアイコンを取得
	public GameObject GetCurrentTargetIcon()
	{
		if( _panelAreaMap != null )
		{
			return _panelAreaMap.GetActiveTargetIcon();
		}
		return null;
	}

	//--------------------

	// ランドマークアイコンを取得
	public GameObject GetLandmarkIcon(int placeID)
	{
		if( _panelAreaMap != null )
		{
			LandmarkIcon icon = _panelAreaMap.GetLandmarkIcon(placeID);
			if( icon != null )
			{
				return icon.gameObject;
			}
		}
		return null;
	}
	
	//--------------------

	// メイン任務アイコンを取得
	public GameObject GetMainQuestItem()
	{
		if( _panelTown != null )
		{
			return _panelTown.GetMainQuestItem();
		}
		return null;
	}

	//--------------------

	// 左下の項目ボタン取得
	public GameObject GetBarButton()
	{
		if( _panelTown != null )
		{
			return _panelTown.GetBarButton();
		}
		return null;
	}

	//--------------------

	// 終了ボタン取得
	public GameObject GetExitButton()
	{
		return _btnExit.gameObject;
	}

	//--------------------

	// メインメニューのボタン座標取得
	public Vector3 GetMenuBtnPos(PanelMainMenu.MainMenuType type)
	{
		return _mainMenu.GetMenuPos(type);
	}

	//--------------------

	// メインメニューのボタンオブジェクト取得
	public GameObject GetMenuBtnObj(PanelMainMenu.MainMenuType type)
	{
		return _mainMenu.GetMenuBtnObj(type);
	}

	//--------------------

	// プレゼントボタン取得
	public GameObject GetPresentIcon()
	{
		if( _panelWorldMap != null )
		{
			return _panelWorldMap.GetPresentIcon();
		}
		return null;
	}


	//================================================================================
	//================================================================================
	// アップデート関係
	//================================================================================

	//================================================================================
	// 活動表示タイミング変数郡
	//--------------------

	public static bool isCoverEventArea
	{
		get{
			// Area IDs of 1000 or more are cover event areas; -1 (no area) is not.
			return (_currentAreaID >= 1000);
		}
	}

	//================================================================================
	// 更新
	//--------------------------------

	// 仮データの次回再取得時刻
	private int _nextTmpUpdateTime;
	/// <summary>
	/// Set by ShowCoverFeverEffect and recomputed by CheckAP from the fever mode. The CheckAP
	/// callback compares it with the current mode to spot a fever that ended while the dialog was
	/// open.
	/// </summary>
	private bool _isFeverTime;

	//================================================================================
	// 告知処理
	//--------------------

	public enum NotifyMode{
		/// <summary>
		/// Steps run in declaration order because NextNotifyMode increments the value. Each
		/// checking step either moves straight to the next check or calls a show method that
		/// advances to its *Show value, which CheckNotification ignores; the dialog's callback then
		/// advances once more. For example, LoginBonus → showLoginBonus sets LoginBonusShow → OK
		/// sets HelpBonus.
		/// </summary>
		CheckEntry,					// 入場チェック

		TutorialMsg = CheckEntry,	// チュートリアル終了報知
		TutorialMsgShow,
		
		PurchaseCheck,				// 消費漏れアイテムチェック
		PurchaseCheckShow,
		/// <summary>
		/// The purchase wait uses two values: waitPurchaseCheck moves from Show to Show2 when it
		/// replaces the waiting dialog, and that dialog's OK reaches ApplicationUpdate.
		/// </summary>
		PurchaseCheckShow2,
		
		ApplicationUpdate,			// アップデートチェック
		ApplicationUpdateShow,
		
		MasterDataUpdate,			// マスターデータチェック
		MasterDataUpdateShow,
		
		APRecover,					// APの回復量
		APRecoverShow,
		
		LoginNews,					// ログイン告知
		LoginNewsShow,
		
		LoginBonus,					// ログインボーナス
		LoginBonusShow,
		
		HelpBonus,					// ヘルプボーナス
		HelpBonusShow,
		
		ATOMReward,					// ATOM_REST報酬
		ATOMRewardShow,
		
		MainStoryCapCheck,			// メインストーリー規制
		MainStoryCapCheckShow,
		
		CampaignClearPresent,		// 連続クエスト終了報酬
		CampaignClearPresentShow,
		
		NewCampaignInfo,			// 開くことのできるクエスト告知
		/// <summary>
		/// The loop value is revisited once per queued quest. Each showNewCampaignShow ends at
		/// NewCampaginInfoShow, and its OK sets the loop value directly.
		/// </summary>
		NewCampaignInfoLoop,
		NewCampaginInfoShow,
		
		FirstCampaginInfo,			//　初めの連鎖クエストの時だけ、もっとみてね側に実績へ飛ぶようにする。
		FirstCampaginInfoShow,
		
		ReviewRequestInfo,			// レビューの依頼
		ReviewRequestInfoShow,

		/// <summary>
		/// None ends the chain; CheckNotification's default case does nothing for it.
		/// </summary>
		None,
	}

	private NotifyMode _notifyMode;

	private PanelCommonDialog dialog;	// ダイアログクラス
	/// <summary>
	/// Kept apart from _commonDialog, so an open web notice does not count as an open dialog for
	/// CheckNotification.
	/// </summary>
	private PanelWebDialog _webDialog;	// Webビュー告知のダイアログ

	// 告知が表示されていなければ、次の処理のための告知関数を呼び出す
	// ダイアログが表示中は何もしない
	private void CheckNotification()
	{
		// ダイアログが表示されていないか
		if(_commonDialog != null)
		{
			// While a dialog is open nothing new is shown. The one exception is the purchase wait,
			// which is polled on each call until commits finish or retries fail.
			if(_notifyMode == NotifyMode.PurchaseCheckShow)
			{
				waitPurchaseCheck();
			}
			return;
		}

		if(_notifyMode == NotifyMode.CheckEntry)
		{
			DebugUtils.Log("*** CheckNotification ***");
		}

		// コモンダイアログを生成できる状態
		switch( _notifyMode )
		{
		case NotifyMode.CheckEntry:
			// The tutorial-end message is shown once, because its flag is cleared first; otherwise
			// the chain moves on.
			if( TutorialManager._showTutorialEndMsg == true )
			{
				TutorialManager._showTutorialEndMsg = false;
				showTutorialEndMsg();
			}
			else
			{
				// Steps that find nothing to show only change _notifyMode and return, so the chain
				// advances one step per call, that is one step per idle frame.
				_notifyMode = NotifyMode.PurchaseCheck;
			}
			break;

		case NotifyMode.PurchaseCheck:
			if( PurchasePlugin.GetPurchaseItemNum() > 0)
			{
				showPurchaseCheck();
			}
			else
			{
				_notifyMode = NotifyMode.ApplicationUpdate;
			}
			break;

		case NotifyMode.ApplicationUpdate:
			if(AppInit.needSoftUpdate == true)
			{
				showNeedAppUpdate();
			}
			else
			{
				_notifyMode = NotifyMode.MasterDataUpdate;
			}
			break;

		case NotifyMode.MasterDataUpdate:
			if(DataManager.MasterDataVersionValid == false)
			{
				// Called with true, but showUpdateMasterData turns cancellation off.
				showUpdateMasterData(true);
				// キャンセルできるダイアログなので。
			}
			else
			{
				_notifyMode = NotifyMode.APRecover;
			}
			break;

		case NotifyMode.APRecover:
			if(DataManager.battle.earning != null && DataManager.battle.earning.recoverAP > 0)
			{
				showRecoverAPSkill();
			}
			else
			{
				_notifyMode = NotifyMode.LoginNews;
			}
			break;

		case NotifyMode.LoginNews:
			if(DataManager.session.news != null)
			{
				showLoginNews();
			}
			else
			{
				_notifyMode = NotifyMode.LoginBonus;
			}
			break;

		case NotifyMode.LoginBonus:
			if(DataManager.session.login_bonus != null)
			{
				showLoginBonus();
			}
			else
			{
				_notifyMode = NotifyMode.HelpBonus;
			}
			break;

		case NotifyMode.HelpBonus:
			if(DataManager.session.help_bonus != null)
			{
				showHelpBonus();
			}
			else
			{
				_notifyMode = NotifyMode.ATOMReward;
			}
			break;

		case NotifyMode.ATOMReward:
			if(ATOMUtil.CheckScheme())
			{
				checkATOMReward();
			}
			else
			{
				_notifyMode = NotifyMode.MainStoryCapCheck;
			}
			break;

		case NotifyMode.MainStoryCapCheck:
			if(isCappedQuestOpened())
			{
				showCappedQuestOpened();
			}
			else
			{
				_notifyMode = NotifyMode.CampaignClearPresent;
			}
			break;

		case NotifyMode.CampaignClearPresent:
			if(DataManager.quest.hasCampaignPresent == true)
			{
				// The present flag is cleared before the dialog is shown, so the notice appears
				// once.
				DataManager.quest.hasCampaignPresent = false;
				showCampaignClearPresent();
			}
			else
			{
				_notifyMode = NotifyMode.NewCampaignInfo;
			}
			break;

		case NotifyMode.NewCampaignInfo:
			// A copy of the new campaign list is taken so entries can be removed as each one is
			// shown; an empty list skips to the review step. In the tutorial NextNotifyMode
			// returns None, which ends the chain.
			_newCampaignQuestList = new List<int>(DataManager.quest.getNewCampaignQuestList());
			if(_newCampaignQuestList == null || _newCampaignQuestList.Count == 0)
			{
				_notifyMode = NotifyMode.ReviewRequestInfo;
			}
			else
			{
				_notifyMode = NextNotifyMode();
			}
			break;

		case NotifyMode.NewCampaignInfoLoop:
			if(_newCampaignQuestList.Count == 0)
			{
				// Once the queue is empty the source list is cleared. Players without the
				// READ_CHAIN_QUEST client flag then get the first-campaign notice.
				DataManager.quest.clearNewChampaignQuestList();
				if(DataManager.user.player.CheckClientFlag (USER_FLAGS.READ_CHAIN_QUEST) == false )
				{
					_notifyMode = NotifyMode.FirstCampaginInfo;
				}
				else
				{
					_notifyMode = NotifyMode.ReviewRequestInfo;
				}
			}
			else
			{
				showNewCampaignShow();
			}
			break;

		case NotifyMode.FirstCampaginInfo:
			showFirstCampaignInfo();
			break;

		case NotifyMode.ReviewRequestInfo:
			// When the last cleared quest is the final episode of a main quest with episode index
			// 0, only the READ_REVIEW_OFFER flag update is sent and the method returns with the
			// mode unchanged; otherwise the chain ends at None.
			if(DataManager.gameinfo.settings.review == true &&
			   DataManager.user.player.CheckClientFlag(USER_FLAGS.READ_REVIEW_OFFER | USER_FLAGS.GET_REVIEW_PRESENT) == false )
			{
				int lastClearedQuestID = DataManager.quest.lastClearedQuestID;
				if(DataManager.episode.isLastEpisode(lastClearedQuestID))
				{
					QuestDigest digest = DataManager.quest.findDigest(lastClearedQuestID);
					EpisodeDesc desc = DataManager.episode.getEpisodeDesc(lastClearedQuestID);
					if(digest.type == QuestType.Main && desc.index == 0)
					{
						DataManager.accessor.updateUserFlag( 
														    (DP_RESULT result) =>
															{
															},
															USER_FLAGS.READ_REVIEW_OFFER
															);
						return;	
					}
				}
			}
			_notifyMode = NotifyMode.None;
			break;

		default:
			break;
		}
	}

	//--------------------

	//告知モードを進める
	private NotifyMode NextNotifyMode()
	{
		// チュートリアル中は、出現しない
		if(SequenceManager.IsTutorial() == true)
		{
			// In the tutorial every advance lands on None, which stops the chain.
			return NotifyMode.None;
		}

		// Prefix increment moves to the next declared value and stores it, for example LoginNews →
		// LoginNewsShow.
		return ++_notifyMode;
	}

	//--------------------
	// 次(今までクリアしてきた)メインを表示

	private void InformNextMain()
	{
		// The one-shot flag is cleared first so the notice is not retried. Every path ends in
		// SelectQuest, either directly or through InfoWait and the dialog's OK.
		_showNextMainInfo = false;
		
		// チュートリアル中は実行しない
		if( SequenceManager.IsTutorial() ){
			_state = MapSeqState.SelectQuest;
			return;
		}
		
		// 今回クリアしたクエスト
		QuestDigest lastDigest = DataManager.quest.lastPlayedQuest;
		// 新しく出現したメインクエスト
		QuestDigest nextDigest = DataManager.quest.nextMainQuest;
		// 開始メッセージを出さないパターンは先に終わる
		
		if(lastDigest == null || lastDigest.type != QuestType.Main)
		{
			_state = MapSeqState.SelectQuest;
			return;
		}
		
		// 開放日時と開放条件に、開始不可能なエリアが先に進んだ場合の対応
		int time = 0;
		int rank = 0;
		// Open time and rank come from the next quest's area; without a next quest or area, both
		// stay 0.
		daAreaInfo info = (nextDigest != null) ? DataManager.map.getAreaInfo(nextDigest.area_id) : null;
		if(info != null){
			time = info.open;
			rank = info.rank;
		}
		
		string text = string.Empty;
		// Choice of text. Same area: a notice only when the last quest was not a route quest and
		// the next one is at another place or is a route quest. Different area: an area closed now
		// (open time negative or later than server time) gives the coming-soon text, a rank above
		// the player's level (for example rank 30 at level 25) gives the rank text, and otherwise
		// the other-area text.
		if(nextDigest == null){
			if (time < 0 || time > DataManager.getServerTime()) {
				//メインストーリーを最後から読み直す以外することがなくて、新しいメインストーリーは近日公開・日付が決まっている
				text = "目前可进行的主要任务到此为止。\n" + 
					"下一章预定于近期发布。\n" + 
					"发布日期决定后，将会立刻在公告画面处更新。\n" + 
					"敬请期待！";
			}else{
				_state = MapSeqState.SelectQuest;
				return;
			}
		}else if(lastDigest.area_id == nextDigest.area_id){
			// 同じエリアの場合は、次のクエストの場所をチェック
			if( lastDigest.isRouteQuest == false && (
				lastDigest.place_id != nextDigest.place_id ||
				nextDigest.isRouteQuest == true ) )
			{
				// タウンが変わっただけならそのままクエストリストを。
				text = "在别的场所，发生了下一个任务事件！\n" +
					"走出街道，前往下一个任务吧。";
			}
			else
			{
				// ずっと変わらない場合、行き止まりの場合
				_state = MapSeqState.SelectQuest;
			}
		}else if (time < 0 || time > DataManager.getServerTime()) {
			// クローズ中で、開放される予定
			text = "目前可进行的主要任务到此为止。\n" + 
				"下一章预定于近期发布。\n" + 
				"发布日期决定后，将会立刻在公告画面处更新。\n" + 
				"敬请期待！";
		}else if(rank > DataManager.user.player.lv){
			// 開放されているが開始できないエリア
			text = "下一章为玩家排名" + NGUIFontColorTag.green + rank + 
				"可在[-]上进行。\n\n" +
				"在自由任务或活动任务中提高等级后，\n" + 
				"向下一段故事前进吧！";
		}else{
			// 別のエリアで発生した
			text = "在别的区域，发生了下一个任务事件！\n" +
				"通过主页画面，前往下一个区域吧！";
		}
		
		// InfoWait stops the town from being polled on later frames until OK sets SelectQuest
		// again.
		if(text.Length > 0){

			_state = MapSeqState.InfoWait;
			
			CreateCommonDialog();
			
			// 一つのボタンのみ
			_commonDialog.SetCommonDialog
			(	delegate(bool ret)
				{
					DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
					if( this == null ){
						return ;
					}	
					SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
					_commonDialog.Dismiss(true);
					_commonDialog = null;
					_state = MapSeqState.SelectQuest;
				},
				PanelCommonDialog.TitleType.None,
				string.Empty,
				text,
				true,
				false
			);
			
			_commonDialog.SetOKButtonTxt("OK");
		}else{
			_state = MapSeqState.SelectQuest;
		}
	}
	
	//--------------------

	// 連鎖クエストの結果を確認
	private void InfoNextChain()
	{
		// Same one-shot pattern as InformNextMain, but only for the campaign quest that was just
		// played.
		_showNextChainInfo = false;

		// チュートリアル中は実行しない
		if( SequenceManager.IsTutorial() ){
			_state = MapSeqState.SelectQuest;
			return;
		}

		// クエスト内から連鎖を判定するので、クエスト終了直後のみ表示する
		QuestDigest lastDigest = DataManager.quest.lastPlayedQuest;

		if(lastDigest == null || lastDigest.type != QuestType.Campaign)
		{
			_state = MapSeqState.SelectQuest;
			return;
		}

		// マスターから次章を探す
		int nextQuestID = -1;
		EpisodeList[] episodeList = DataManager.episode.getCampaginEpisode();
		// Searches every campaign episode's quest list for the last quest; the next entry is the
		// next chapter, and a last entry means no notice. Only a positive ID stops the outer
		// loops; for example, list [11, 12, 13] with last quest 12 gives 13.
		for(int i=0; i<episodeList.Length; ++i)
		{
			EpisodeInfo[] info_list = episodeList[i].episode;
			for(int j=0; j<info_list.Length; ++j)
			{
				int[] part_list = info_list[j].quest;
				for(int k=0; k<part_list.Length; ++k)
				{
					// クエスト内から次の章の特定
					if(part_list[k] == lastDigest.quest_id )
					{
						if(k + 1 >= part_list.Length)
						{
							// 章末なので何もしない
							_state = MapSeqState.SelectQuest;
							return;
						}
						else
						{
							// 次の章
							nextQuestID = part_list[k+1];
						}
						break;
					}
				}
				
				if(nextQuestID > 0)
				{
					// 終わり～
					break;
				}
			}

			if(nextQuestID > 0)
			{
				// 終わり～
				break;
			}
		}
		
		// クエスト情報から場所を判定する
		QuestDigest nextDigest = null;
		if(nextQuestID > 0){
			nextDigest = DataManager.quest.findDigest(nextQuestID);
		}
		if(nextDigest == null)
		{
			_state = MapSeqState.SelectQuest;
			return;
		}
		
		// タウン取得
		daAreaInfo area_info = DataManager.map.getAreaInfo(nextDigest.area_id);
		// Area and place are looked up for the text, which uses the same same-area rule as
		// InformNextMain, or names the other area and place.
		daPlaceInfo place_info = area_info.getPlace(nextDigest.place_id);
		
		// 告知文
		string text = string.Empty;
		
		// 告知を加工
		if(lastDigest.area_id == nextDigest.area_id){
			// 同じエリアの場合は、次のクエストの場所をチェック
			if( lastDigest.isRouteQuest == false && (
				lastDigest.place_id != nextDigest.place_id ||
				nextDigest.isRouteQuest == true ) )
			{
				// タウンが変わっただけ
				string place_name = NGUIFontColorTag.red + place_info.name + "[-]";
				text = "下一个连锁故事，在\n";
				text += place_name + "发生了！";
			}
			else
			{
				// ずっと変わらない場合は何も言わない
				_state = MapSeqState.SelectQuest;
			}
		}else{
			// 別のエリアの場合
			string place_name = NGUIFontColorTag.blue + "「" + area_info.name + "」[-]" + 
				"的" + NGUIFontColorTag.red + place_info.name + "[-]";
			text = "下一个连锁故事，在\n";
			text += place_name + "因此\n";
			text += "发生了！";
		}
		
		if(text.Length > 0){
			_state = MapSeqState.InfoWait;
			CreateCommonDialog();
			
			// 一つのボタンのみ
			_commonDialog.SetCommonDialog
			(	delegate(bool ret)
				{
					DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
					if( this == null ){
						return ;
					}	
					SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
					_commonDialog.Dismiss(true);
					_commonDialog = null;
					_state = MapSeqState.SelectQuest;
				},
				PanelCommonDialog.TitleType.None,
				string.Empty,
				text,
				true,
				false
			);
			
			_commonDialog.SetOKButtonTxt("OK");
		}else{
			// 次が無い場合はクエストリスト
			_state = MapSeqState.SelectQuest;
		}
	}
	
	//--------------------

	// 現在開催中のイベントクエストの、同じエリアでの進軍クエストを告知する
	private void InformNextCoverEvent()
	{
		// 告知を行わない
		_showNextCoverInfo = false;

		// サーバーの返答待ちなので後で消す
		_state = MapSeqState.InfoWait;
		
		// 今回クリアしたクエスト、進軍物では無いならば無視する
		QuestDigest lastDigest = DataManager.quest.lastPlayedQuest;
		// Only a plain event quest with no enemy-set treasure can trigger this notice.
		if(lastDigest == null || 
		   lastDigest.type != QuestType.Event ||
		   lastDigest.eneset_treasure != null )
		{
			_state = MapSeqState.SelectQuest;
			return;
		}
		
		// 同じ場所に次の進軍クエストがあるかを判定する
		QuestCurrent[] quests = DataManager.quest.getAllQuest(QuestType.Event);
		QuestDigest nextDigest = null;
		bool other_place = false;
		if(quests != null)
		{
			// The first event quest that is neither gimmick-based nor a route decides the outcome:
			// at the same place there is no notice, at another place the notice is shown.
			for(int index=0; index < quests.Length; ++index)
			{
				nextDigest = DataManager.quest.findDigest(quests[index].id);
				if(nextDigest != null && 
				   nextDigest.eneset_treasure == null && 
				   nextDigest.kind != QuestKind.Route )
				{
					if(lastDigest.place_id == nextDigest.place_id)
					{
						_state = MapSeqState.SelectQuest;
						return;
					}
					else
					{
						other_place = true;
						break;
					}
				}
			}
		}
		
		if(!other_place)
		{
			_state = MapSeqState.SelectQuest;
			return;
		}
		
		// 表示する告知
		string text = "任务在别的场所发生了！\n" + 
			"走出街道，前往下一个任务吧。";
		
		_state = MapSeqState.InfoWait;
		
		CreateCommonDialog();
		
		// 一つのボタンのみ
		_commonDialog.SetCommonDialog
		(	delegate(bool ret)
			{
				DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
				if( this == null ){
					return ;
				}	
				SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
				_commonDialog.Dismiss(true);
				_commonDialog = null;
				_state = MapSeqState.SelectQuest;
			},
			PanelCommonDialog.TitleType.None,
			string.Empty,
			text,
			true,
			false
		);
		
		_commonDialog.SetOKButtonTxt("OK");
	}

	//================================================================================
	// ダイアログ系メッセージ表示
	//--------------------

	// チュートリアル
	private void showTutorialEndMsg()
	{
		string text = "教学到此结束。\n" + 
					  "辛苦了！\n\n" + 
					  "后续任务可在主页面右边的\n" + 
					  "世界地图上接受";
		
		CreateCommonDialog();
		_commonDialog.SetCommonDialog(
			delegate(bool ret) {
				DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
				if( this == null ){
					return ;
				}	
				SoundManager.GetSePlayer().PlaySE("SE_FIX");
				_commonDialog.Dismiss(true);
				_commonDialog = null;

				_notifyMode = NextNotifyMode();
			},
			PanelCommonDialog.TitleType.None,
			string.Empty,
			text,
			true,
			false
			);				
		
		_commonDialog.SetOKButtonTxt("OK");
		// The mode advances once when the dialog opens and again on OK, as in every show method.
		_notifyMode = NextNotifyMode();
	}

	//--------------------

	// 未完了の決済チェック
	private void showPurchaseCheck(){
		// Pending transactions are committed first. The waiting dialog has no buttons and an empty
		// callback, and it stays until waitPurchaseCheck replaces it.
		PurchaseDelegate.ExecTransactionCommit();
		CreateCommonDialog();		
		_commonDialog.SetCommonDialog(
			delegate(bool sel) {
				return;
			}
		,	PanelCommonDialog.TitleType.None,
			string.Empty,
			"正在处理未完成的付款。\n请稍候。",
			false,
			false
		);

		// あえて、出たらすぐに移動。チュートリアル終了が押されたか、購入が確認されたらよきにというふう。
		_notifyMode = NextNotifyMode();
	}

	private void waitPurchaseCheck()
	{
		// Polled from CheckNotification while the waiting dialog is open. When no commits remain,
		// or retries have failed, the waiting dialog is swapped for a result dialog; the mode
		// moves to PurchaseCheckShow2 now and to ApplicationUpdate on OK.
		if (PurchaseDelegate.GetCommitingNum() <= 0){
			_notifyMode = NextNotifyMode();
			_commonDialog.Dismiss(true);
			_commonDialog = null;		
			// 現時点ではバグでもサーバーが処理するので、正常に動いていればこれでOK
			CreateCommonDialog();		
			_commonDialog.SetCommonDialog(
				delegate(bool sel) {
					DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
					if( this == null ){
						return ;
					}	
					_commonDialog.Dismiss(true);
					_commonDialog = null;
					_notifyMode = NextNotifyMode();
					SoundManager.GetSePlayer().PlaySE("SE_FIX");
				}
				,	PanelCommonDialog.TitleType.None,
				string.Empty,
				"已完成购买。",
				true,
				false
				);				
			
			_commonDialog.SetOKButtonTxt("OK");
		}
		else if(PurchaseDelegate.GetPurchaseStatus() == PurchaseDelegate.ePurchaseStatus.RetryFailed)
		{
			_notifyMode = NextNotifyMode();
			_commonDialog.Dismiss(true);
			_commonDialog = null;
			CreateCommonDialog();		
			_commonDialog.SetCommonDialog(
				delegate(bool sel) {
				DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
				if( this == null ){
					return ;
				}	
					_commonDialog.Dismiss(true);
					_commonDialog = null;
					_notifyMode = NextNotifyMode();
					SoundManager.GetSePlayer().PlaySE("SE_FIX");
				}
				,	PanelCommonDialog.TitleType.None,
				string.Empty,
				"在处理购买信息时出现错误。\n请在「各项公告」中查询相关解决办法。",
				true,
				false
				);				
			
			_commonDialog.SetOKButtonTxt("OK");
		}
	}
	
	// アップデートチェック
	private void showNeedAppUpdate()
	{
		CreateCommonDialog();
		
		// 一つのボタンのみ
		string msg = "应用程序正在更新。\n" + 
			DataManager.environment.market_name + "请更新至最新的版本。";
		
		// A non-empty server error message replaces the default update text.
		if (AppInit.serverErrorMsg != string.Empty) {
			// メンテナンス等メッセージ表示
			msg = AppInit.serverErrorMsg;
		}
		
		_commonDialog.SetCommonDialog
		(	delegate(bool sel)
			{
				DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
				if( this == null ){
					return ;
				}	
				SoundManager.GetSePlayer().PlaySE("SE_FIX");
				// The callback opens the store URL but does not dismiss the dialog, so it stays
				// open and the notice chain waits behind it.
				Application.OpenURL(DataManager.environment.market_url);
			},
			PanelCommonDialog.TitleType.Texture,
			"com_gui_Caption_Caution",
			msg,
			true,
			false
		);
		
		_commonDialog.SetOKButtonTxt("更新");
		_notifyMode = NextNotifyMode();
	}

	// マスターデータ更新
	private void showUpdateMasterData(bool cancelEnable)
	{
		CreateCommonDialog();
		string msg = "游戏资料有更新\n" +
			"为进行更新，请先结束游戏\n" +
			"\n" +
			"请在主题画面重新启动游戏";
		// The parameter is overridden, so the dialog always has a single button; OK resets the map
		// statics and returns to the title.
		cancelEnable = false;
		
		_commonDialog.SetCommonDialog(
		delegate(bool sel)
			{
			DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
			if( this == null ){
				return ;
			}	
				_commonDialog.Dismiss(true);
				_commonDialog = null;
				if (sel) {
					SoundManager.GetSePlayer().PlaySE("SE_FIX");
					_currentAreaID = -1;
					_currentTownID = -1;
					_currentMapType = MapType.World;
					SequenceManager.ChangeSequence("TitleTop");
				}else{
					_notifyMode = NextNotifyMode();
				}
			},
			PanelCommonDialog.TitleType.Texture,
			"com_gui_Caption_Caution",
			msg,
			true,
			cancelEnable
		);
		
		_commonDialog.SetOKButtonTxt("OK");
		_notifyMode = NextNotifyMode();
	}
	
	//--------------------------------
	
	// AP回復
	private void showRecoverAPSkill()
	{
		CreateCommonDialog();
		
		// 一つのボタンのみ
		_commonDialog.SetCommonDialog
		(	delegate(bool sel)
			{
				DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
				if( this == null ){
					return ;
				}	
				SoundManager.GetSePlayer().PlaySE("SE_FIX");
				_commonDialog.Dismiss(true);
				_commonDialog = null;
				// Zeroing recoverAP stops the APRecover step from firing again.
				DataManager.battle.earning.recoverAP = 0;
				_notifyMode = NextNotifyMode();
			},
			PanelCommonDialog.TitleType.None,
			string.Empty,
			"能力效果使AP恢复了 " + DataManager.battle.earning.recoverAP + "点。",
			true,
			false
		);

		_commonDialog.SetOKButtonTxt("OK");
		_notifyMode = NextNotifyMode();
	}
	
	//--------------------
	
	// ログイン告知表示
	private void showLoginNews()
	{
		// ウインドウ生成
		GameObject obj = Instantiate(Resources.Load("2D/Prefab/Common/Panel_Web")) as GameObject;
		// Instantiated without a parent and named Panel_Web, the name Update looks for; an older
		// web notice is dismissed first.
		obj.name = "Panel_Web";

		if( _webDialog != null )
		{
			_webDialog.Dismiss(true);
		}

		_webDialog = obj.GetComponent<PanelWebDialog>();
		_webDialog.SetWebViewDialog
		(	delegate(bool sel)
			{
				DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
				if( this == null ){
					return ;
				}	
				_webDialog.Dismiss(true);
				_webDialog = null;
				_notifyMode = NextNotifyMode();
			},
			"公告",
			DataManager.accessor.getWebURL("web/info")
		);
		// The news is marked as shown as soon as it opens, before the player closes it.
		DataManager.session.setNewsShown();
		_notifyMode = NextNotifyMode();

	}
	
	//--------------------
	
	// ログインボーナス表示
	private void showLoginBonus()
	{
		CreateCommonDialog();
		PanelCommonDialog.BannerItem info;
		info = new PanelCommonDialog.BannerItem();
		info._pos = PanelCommonDialog.BannerPosition.Bottom;
		info._size = new Vector2( 540, 128 );
		
		// バナーの設定
		if(DataManager.session.day_to_bonus == null){
			info._path = string.Empty;
			info._fileName = string.Empty;
			info._text = string.Empty;
		}else{
			info._path = "Bundle/Banner";
			info._fileName = "banner_LoginBonus01";
			info._text = DataManager.session.day_to_bonus;
		}
		
		// ログインボーナスを表示・フラグ更新
		_commonDialog.SetCommonDialogWithBanner
		(	delegate(bool sel)
			{
				DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
				if( this == null ){
					return ;
				}	
				SoundManager.GetSePlayer().PlaySE("SE_FIX");
				_commonDialog.Dismiss(true);
				_commonDialog = null;
				// The login bonus is marked as shown only after OK.
				DataManager.session.setLoginBonusShown();
				_notifyMode = NextNotifyMode();
			},
			PanelCommonDialog.TitleType.Texture,
			"com_gui_Caption_Login",
			DataManager.session.login_bonus,
			info,
			true, false
		);
		
		_commonDialog.SetOKButtonTxt("OK");
		
		_notifyMode = NextNotifyMode();
	}
	
	//--------------------
	
	// ヘルプボーナス表示
	private void showHelpBonus()
	{
		CreateCommonDialog();
		
		// ヘルプボーナスを表示・フラグ更新
		_commonDialog.SetCommonDialog
		(	delegate(bool sel)
			{
				DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
				if( this == null ){
					return ;
				}	
				SoundManager.GetSePlayer().PlaySE("SE_FIX");
				_commonDialog.Dismiss(true);
				_commonDialog = null;
				// The help bonus is marked as shown only after OK.
				DataManager.session.setHelpBonusShown();
				
				_notifyMode = NextNotifyMode();
			},
			PanelCommonDialog.TitleType.Texture,
			"com_gui_Caption_Friend",
			DataManager.session.help_bonus,
			true, false
		);
		
		_commonDialog.SetOKButtonTxt("OK");

		_notifyMode = NextNotifyMode();
	}

	// ATOM
	private void checkATOMReward()
	{
		// コモンダイアログ生成
		CreateCommonDialog();
		// 処理本体
		ATOMUtil.CheckReward(_commonDialog, delegate(bool res){ 
			_notifyMode = NextNotifyMode();
		});
		// Advances once now and once more when ATOMUtil reports back, like the dialog steps.
		_notifyMode = NextNotifyMode();
	}
	
	//--------------------

	private bool isCappedQuestOpened()
	{
		// Tracks the next main quest's area in the PlayerPrefs key CappedArea. For area 7: seen
		// capped with nothing stored, it stores 7 and returns false; still capped with 7 stored,
		// it returns false; uncapped with 7 stored, it resets the key to -1 and returns true,
		// once.
		QuestDigest nextQuest = DataManager.quest.nextMainQuest;
		if( nextQuest == null )
		{
			return false;
		}

		daAreaInfo area = DataManager.map.getAreaInfo(nextQuest.area_id);
		if( area == null )
		{
			return false;
		}

		// 前回確認しておいたキャップエリアID
		int buf_cap_areaId = -1;

		// 前回確認したエリア開放の有無を取得
		if( PlayerPrefs.HasKey("CappedArea") )
		{
			buf_cap_areaId = PlayerPrefs.GetInt("CappedArea");
		}

		if(area.isCapped){
			if(buf_cap_areaId != area.areaId)
			{
				PlayerPrefs.SetInt("CappedArea", area.areaId);
				return false;
			}
		}
		//最後にアクセスしたエリアがキャップ中かつそのままのときだけダイアログ出す（なんかエリアに戻ってノーツが出てないので出してＯＫにしようと思う現象防止）
		else if (0 <= buf_cap_areaId && buf_cap_areaId == area.areaId) 
		{
			PlayerPrefs.SetInt("CappedArea", -1);
			return true;
		}
		return false;
	}
	// レビューの依頼を出す
	private void showReviewRequestInfo()
	{
		CreateCommonDialog();
		
		// 一つのボタンのみ
		_commonDialog.SetCommonDialog
		(	delegate(bool sel)
			{
				DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
				if( this == null ){
					return ;
				}	
				SoundManager.GetSePlayer().PlaySE("SE_FIX");
				_commonDialog.Dismiss(true);
				_commonDialog = null;
				// OK opens the store. The incentive is requested only if GET_REVIEW_PRESENT is not
				// set yet, and that flag is set after a successful request.
				if(sel == true)
				{
					Application.OpenURL(DataManager.environment.market_url);
					if(!DataManager.user.player.CheckClientFlag(USER_FLAGS.GET_REVIEW_PRESENT))
					{
						//まだ送ってなかったら
						// プレイヤー情報通知
						SequenceManager.ShowProgressIconNonBlock(true);
						DataManager.accessor.getIncentive(
							(DP_RESULT res)=>
						{
							SequenceManager.ShowProgressIconNonBlock(false);
							if(res == DP_RESULT.OK){
												//送った
							DataManager.accessor.updateUserFlag(
								(DP_RESULT r)=>{
									
								},
							USER_FLAGS.GET_REVIEW_PRESENT
								);
							}
						}, "review");
					}
				}
				_notifyMode = NextNotifyMode();
			},
			PanelCommonDialog.TitleType.None,
			string.Empty,
			"感谢您加入本游戏作品！\n" + 
			"请您务必协助进行评分！\n" + 
			"\n" + 
			"参加填写者，目前还可" + NGUIFontColorTag.red + "获得精灵石[-]作为礼物哦！",
			true,
			true
		);
		
		_commonDialog.SetOKButtonTxt("填写！");
		_commonDialog.SetCancelButtonTxt("不填写");

		_notifyMode = NextNotifyMode();
	}

	//--------------------

	// 新しい連鎖クエストの告知
	private void showNewCampaignShow()
	{
		CreateCommonDialog();

		// エリアIDを取得
		int questID = _newCampaignQuestList[0];
		_newCampaignQuestList.RemoveAt(0);

		QuestDigest digest = DataManager.quest.findDigest(questID);
		daAreaInfo areaInfo = (digest != null) ?
			DataManager.map.getAreaInfo(digest.area_id) : null;
		daPlaceInfo placeInfo = (areaInfo != null) ?
			areaInfo.getPlace(digest.place_id) : null;

		if( digest == null ||
			areaInfo == null ||
			placeInfo == null )
		{
			DebugUtils.LogError("无法获得活动任务的信息 qid:" + questID);
			_notifyMode = NotifyMode.NewCampaignInfoLoop;
			return ;
		}

		string place_name = NGUIFontColorTag.blue + "「" + areaInfo.name + "」[-]" + 
			"的" + NGUIFontColorTag.red + placeInfo.name + "[-]";

		string text = "通过邂逅新的伙伴，\n" +
			 place_name + "因此\n" +
			"发生了连锁故事！";
		
		// 一つのボタンのみ
		_commonDialog.SetCommonDialog
		(	delegate(bool sel)
			{
				DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
				if( this == null ){
					return ;
				}	
				SoundManager.GetSePlayer().PlaySE("SE_FIX");
				_commonDialog.Dismiss(true);
				_commonDialog = null;
				_notifyMode = NotifyMode.NewCampaignInfoLoop;
			},
			PanelCommonDialog.TitleType.Texture,
			"com_gui_Caption_Quest",
			text,
			true,
			false
		);
		
		_commonDialog.SetOKButtonTxt("OK");

		_notifyMode = NextNotifyMode();
	}
	
	//--------------------

	// 連鎖クエストのクリア報酬を告知
	private void showCampaignClearPresent()
	{
		CreateCommonDialog();

		string text = "连锁故事有通关奖励。\n";
		text += "奖励可从礼物箱中\n";
		text += "收取。";

		// 一つのボタンのみ
		_commonDialog.SetCommonDialog
		(	delegate(bool sel)
			{
				DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
				if( this == null ){
					return ;
				}	
				SoundManager.GetSePlayer().PlaySE("SE_FIX");
				_commonDialog.Dismiss(true);
				_commonDialog = null;
				_notifyMode = NextNotifyMode();
			},
			PanelCommonDialog.TitleType.None,
			string.Empty,
			text,
			true,
			false
		);

		_commonDialog.SetOKButtonTxt("OK");
		_notifyMode = NextNotifyMode();
	}
	
	//--------------------

	// 「もっとみてね」連鎖クエストだけからきた場合、読んだってことを送ってあげて実績埋めの仲間入り。
	private void showFirstCampaignInfo()
	{
		CreateCommonDialog();
		SequenceManager.ShowProgressIcon(true);
		// The READ_CHAIN_QUEST flag update is sent alongside the dialog. The dialog's title and
		// message come from FirstDesc._itemList entry 3.
		DataManager.accessor.updateUserFlag(
			(DP_RESULT res)=>
			{
				SequenceManager.ShowProgressIcon(false);
				DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
				if( this == null ){
					return ;
				}	
			},
			USER_FLAGS.READ_CHAIN_QUEST
		);
		_commonDialog.SetCommonDialog
		(
			delegate(bool ret){
				DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
				if( this == null ){
					return ;
				}	
				SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
				_commonDialog.Dismiss(true);
				_commonDialog = null;
				_notifyMode = NextNotifyMode();
			},
			PanelCommonDialog.TitleType.TextOnly,
			FirstDesc._itemList[3].title,
			FirstDesc._itemList[3].message,
			true,
			false
		);
		
		_commonDialog.SetOKButtonTxt("OK");
		_notifyMode = NextNotifyMode();
	}
	
	//--------------------

	// メインストーリーキャップが外れたことを告知
	private void showCappedQuestOpened()
	{
		CreateCommonDialog();
		// 一つのボタンのみ
		_commonDialog.SetCommonDialog
		(	delegate(bool sel)
			{
				DebugUtils.Assert( this != null, "在Lambda演算中对象无效");
				if( this == null ){
					return ;
				}	
				SoundManager.GetSePlayer().PlaySE("SE_FIX");
				_commonDialog.Dismiss(true);
				_commonDialog = null;

				// On the world map the area icons are rebuilt so the opened area appears.
				if(_state == MapSeqState.WorldMap && _panelWorldMap != null)
				{
					_panelWorldMap.InitAreaIcons();
				}
				
				_notifyMode = NextNotifyMode();
			},
			PanelCommonDialog.TitleType.Texture,
			"com_gui_Caption_Quest",
			"新区域已开放！\n前往下一段故事吧！",
			true,
			false
		);
		
		_commonDialog.SetOKButtonTxt("OK");
		_notifyMode = NextNotifyMode();	// 告知を切り替える
	}
}
