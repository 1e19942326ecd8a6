/*
 * Drives the in-battle HUD: the wave banner, the boss warning, treasure icons, the result panels,
 * and the pause, speed and auto-battle buttons. Start caches the manager singletons that Update,
 * PauseGame and DisableGUI use, so public calls into this class are expected after Start. Update
 * sends the Android back key into the pause flow and runs a small Pilica state machine (Wait, then
 * Helping, then Wait again, with Max as idle) that SetPilicaHelp starts and that DisableGUI or
 * leaving the boss battle stops. Pausing opens a dialog whose callback either resumes or swaps to
 * a give-up dialog, and giving up or showing a result calls DisableGUI to freeze the buttons and
 * reset speed and sprites.
 */
using UnityEngine;
using System.Collections;

public class PanelBattleGUI : MonoBehaviour 
{
	/// <summary>
	/// Only Standby and PauseMenu are ever assigned in this class, and OnPauseButton opens the
	/// pause dialog only from Standby.
	/// </summary>
	private enum eMode
	{
		Standby,
		PauseMenu,
		SideMenu,
	}


	public Camera		_guiCam;

	public GameObject	_battleGuiRoot;
	public GameObject	_nullTreasure;
	/// <summary>
	/// Treasure icons fly to one of these slots, picked by the posNo given to ProduceTreasureBox.
	/// </summary>
	public Transform[]	_treasurePos;

	public UILabel		_txtWaveInfo;
	public GameObject	_nullBossWarning;

	public Collider		_pauseButton;
	public Collider		_fastButton;
	public Collider		_autoButton;
	public Collider		_changeCharaterButton;
	public UIButton		_rangeButton;
	public UIButton		_skillButton;

	public UISprite		_fastSpriteBase;
	public UISprite		_fastSpriteLabel;
	public UISprite		_autoSpriteBase;
	public UISprite		_autoSpriteLabel;

	public GameObject	_parentResult;
	public GameObject	_panelResultWin;
	public GameObject	_panelResultLose;

	public GameObject	_nullAnchor;


	/// <summary>
	/// Input flags captured when pausing, so that resuming restores touch and SP-button input to
	/// what they were rather than turning them fully on.
	/// </summary>
	private bool		_preTouchFlag	= false;
	private bool		_preSPButtonFlag= false;

	// Treasure
	private TreasureIcon	_lastTreasureIcon = null;

	// Menu 制御
	private eMode		_mode = eMode.Standby;
	/// <summary>
	/// Last wave number shown; it starts at 0, so SetWaveNum(0, max) records the value but shows
	/// nothing.
	/// </summary>
	private int			_nNowWave;

	private PanelCommonDialog	_pauseDialog	= null;
	private PanelCommonDialog	_giveUpDialog	= null;

	// PhilicaHelp
	private PanelPilicaHelp		_pilicaHelp	= null;
	/// <summary>
	/// Max serves as the idle state: Update's switch has no case for it, so nothing runs until
	/// SetPilicaHelp sets Wait.
	/// </summary>
	private enum PilicaHelpState
	{
		Wait,
		Helping,
		Max
	}
	private PilicaHelpState		_pilicaState;
	/// <summary>
	/// Seconds left in Wait before the helper appears; it is reloaded from one of the two wait
	/// times below.
	/// </summary>
	private float				_pilicaCounter;
	/// <summary>
	/// Seconds until the message is shown; a value of 0 or below means no message is pending.
	/// </summary>
	private float				_pilicaMsgCounter;
	/// <summary>
	/// Normal delay before each help; _superPilicaWaitTime is the shorter delay used when
	/// DataManager.raid.useSuperSoul is set or usingSoul is 3.
	/// </summary>
	private readonly float		_pilicaWaitTime = 22.0f;
	private readonly float		_superPilicaWaitTime = 13.0f;


	private BattleManager	_battleManager	= null;
	private EnemyManager	_enemyManager	= null;
	private InterfaceManager	_interfaceManager= null;
	private SePlayer		_sePlayer		= null;


	//-------------------------------------------------------------
	// 初期化
	//-------------------------------------------------------------
	void Awake()
	{
		// The managers are not fetched until Start, so Awake only resets local display and Pilica
		// state.
		_txtWaveInfo.text = string.Empty;

		_mode			= eMode.Standby;

		// Pilica Help
		_pilicaHelp		= null;
		_pilicaCounter	= 0;
		_pilicaMsgCounter= 0;
		_pilicaState	= PilicaHelpState.Max;

		_nullBossWarning.SetActive( false );
	}

	//----------------------------------------------------------
	// 初期起動時の制御
	//----------------------------------------------------------
	void Start()
	{
		// In the tutorial the change-character button is hidden here, and PauseGame skips it in
		// the tutorial, so it stays hidden for the whole battle.
		if( SequenceManager.IsTutorial() ){
			_changeCharaterButton.gameObject.SetActive( false );
		}

		// Auto Battle の有無を制御
		if( DataManager.battle.flag_auto_battle_button == 1 ){
			DataManager.battle.autoBattle = true;
			_autoButton.gameObject.SetActive( true );
			_autoButton.enabled = true;
		}else{
			DataManager.battle.autoBattle = false;
			_autoButton.gameObject.SetActive( false );
			_autoButton.enabled = false;
		}

		_battleManager	= BattleManager.Get();
		_enemyManager	= EnemyManager.Get();
		_interfaceManager=InterfaceManager.Get();
		_sePlayer		= SoundManager.GetSePlayer();

		// Brings WARRIOR_RADIUS and the auto sprites in line with the autoBattle value just set.
		setAutoBattle();
	}

	/// <summary>
	/// Applies DataManager.battle.autoBattle to the shared Constants.WARRIOR_RADIUS (10.8 when on,
	/// 1.8 when off) and to the auto button sprites; OnAutoPlayButton sets the same pairs when
	/// toggling, so both places must be changed together.
	/// </summary>
	public void setAutoBattle()
	{
		if( DataManager.battle.autoBattle ){
			Constants.WARRIOR_RADIUS = 10.8f;
			_autoSpriteBase.spriteName  = "main_gui_button_base_10a";
			_autoSpriteLabel.spriteName = "btl_gui_logo_Auto_B_02";
		}else{
			Constants.WARRIOR_RADIUS = 1.8f;
			_autoSpriteBase.spriteName  = "main_gui_button_base_10";
			_autoSpriteLabel.spriteName = "btl_gui_logo_Auto_B_01";
		}
	}

	//----------------------------------------------------------
	// 情報更新
	//----------------------------------------------------------
	void Update()
	{
		// The back key opens the pause menu only while the sequence is not blocking and no pause
		// dialog exists; OnPauseButton then applies its own battle-state checks.
		if( SequenceManager.IsAndroidBack() ){
			if( !SequenceManager.GetBlockFlag() ){
				if( _pauseDialog == null ){
					OnPauseButton();
				}
			}
		}

		switch( _pilicaState ){
		case PilicaHelpState.Wait:

			// Leaving boss mode or the Battle sequence cancels the pending help and returns to
			// idle.
			if( !_enemyManager.IsBossMode() ||
				_battleManager.GetBattleSequence() != BattleManager.eBattleSeq.Battle )
			{
				// キャンセル
				_pilicaHelp.HidePilica();
				_pilicaState = PilicaHelpState.Max;
				break;
			}
			// The message timer runs alongside the help timer and fires once as it crosses zero.
			// Example: with the normal 22 s wait and showPilicaMsg set, the counter starts at 20,
			// so the message appears 2 s before the helper does.
			if( _pilicaMsgCounter > 0 )
			{
				_pilicaMsgCounter -= Time.deltaTime;
				if( _pilicaMsgCounter <= 0 ){
					_pilicaHelp.SetPilicaMsg( "把法珠拿去吧！");
				}
			}

			_pilicaCounter -= Time.deltaTime;
			if( _pilicaCounter <= 0 ){
				 // 出現
				_pilicaHelp.SetHelpPilica();

				_pilicaState = PilicaHelpState.Helping;
            }
			break;

		case PilicaHelpState.Helping:
			
			if( !_enemyManager.IsBossMode() ||
				_battleManager.GetBattleSequence() != BattleManager.eBattleSeq.Battle )
			{
				// キャンセル
				_pilicaHelp.SetPilicaOut();
				_pilicaState = PilicaHelpState.Max;
				break;
			}
			// After each help the full delay is reloaded, and the raid soul flags are read again
			// so the delay can change between helps; the message timer is not reset, so the
			// message appears only in the first wait.
			if( _pilicaHelp.IsPilicaHelpEnd() ){
				if( DataManager.raid.useSuperSoul ||
					DataManager.raid.usingSoul == 3 )
				{
					_pilicaCounter = _superPilicaWaitTime;
            	}else{
            		_pilicaCounter = _pilicaWaitTime;
            	}
				_pilicaState = PilicaHelpState.Wait;
			}
			break;
		}
	}

	void OnDestroy()
	{
	}


	/// <summary>
	/// Hides the whole HUD root without changing button or Pilica state.
	/// </summary>
	public void SetHide()
	{
		_battleGuiRoot.SetActive( false );
	}

	// Wave 表示
	public void SetWaveNum( int num, int max )
	{
		// Only a change of wave number restarts the banner; repeating the same number does
		// nothing.
		if( _nNowWave != num ){
			_nNowWave = num;
			if( _nNowWave > 0 ){
				_txtWaveInfo.text = "WAVE " + num + "/" + max;
				StartCoroutine("AnimWaveInfo");
			}
		}
	}
	public void SetBossWarning()
	{
		StartCoroutine("AnimateBossWarning");
	}

	// PilicaHelpのセット
	public void SetPilicaHelp( bool showPilicaMsg )
	{
		// The helper panel is instantiated once under _nullAnchor and reused by later calls.
		if( _pilicaHelp == null ){
			GameObject		childObj = NGUITools.AddChild(_nullAnchor, Resources.Load("2D/Prefab/Battle/Panel_PilicaHelp") as GameObject);
			_pilicaHelp = childObj.GetComponent<PanelPilicaHelp>();
		}
		// Each call restarts the countdown from Wait, including a call made while a help is
		// showing.
		_pilicaState = PilicaHelpState.Wait;

		if( DataManager.raid.useSuperSoul ||
			DataManager.raid.usingSoul == 3 )
		{
			_pilicaCounter = _superPilicaWaitTime;
        }else{
			_pilicaCounter = _pilicaWaitTime;
		}

		if( showPilicaMsg ){
			// Schedules the message 2 s before the helper. Example: with the 13 s super wait, the
			// message comes after 11 s.
			_pilicaMsgCounter = _pilicaCounter - 2.0f;
		}else{
			_pilicaMsgCounter = 0.0f;
		}
	}

	// 勝利リザルトの表示
	public PanelResultWin SetPanelResultWin( daBattleEarning earning, bool timeup )
	{
		// Each call instantiates a new panel; DisableGUI runs after SetResult so the battle
		// buttons cannot be used behind the result.
		GameObject		childObj = NGUITools.AddChild( _parentResult, _panelResultWin );

		PanelResultWin	panel = childObj.GetComponent<PanelResultWin>();

		panel.SetResult( earning, timeup );
		DisableGUI();

		return panel;
	}
	// 敗北リザルトの表示
	public PanelResultLose SetPanelResultLose( bool overLine, int numRevival, int numStone,
												bool bRaidBoss, float addTime )
	{
		GameObject		childObj = NGUITools.AddChild( _parentResult, _panelResultLose );

		PanelResultLose	panel = childObj.GetComponent<PanelResultLose>();

		panel.SetResult( overLine, numRevival, numStone, bRaidBoss, addTime );

		DisableGUI();

		return panel;
	}
	//--------------------------------------------------------------
	// GUIの都合で、 EndExecute では消えるものがあるのでここで消す
	//--------------------------------------------------------------
	public void BatleDisableGUI()
	{
		DisableGUI();
	}

	// ポーズ処理
	public void PauseGame( bool pause )
	{
		// The change-character button is hidden while paused and shown again on resume, except in
		// the tutorial.
		if( !SequenceManager.IsTutorial() ){
			_changeCharaterButton.gameObject.SetActive( !pause );
		}
			
		_battleManager.PauseGame( pause );

		if( pause ){
			// The flags must be read before EnableInput turns input off, or false would be stored.
			// On resume the middle input is always enabled, and resuming without an earlier pause
			// restores the initial false values.
			_preTouchFlag    = _interfaceManager.IsEnableInputTouch();
			_preSPButtonFlag = _interfaceManager.IsEnableInputSPButton();

			_interfaceManager.EnableInput( !pause, !pause, !pause );
		}else{
			_interfaceManager.EnableInput( _preTouchFlag, !pause, _preSPButtonFlag );
		}
	}


	// Field上に宝箱を産み出す
	public void ProduceTreasureBox( int posNo, Vector3 pos3d, TreasureType type, bool isRaid )
	{
		// The enemy's world position becomes the icon's GUI start point, flattened to z 0.
		Vector3			pos = CameraManager.Get().GetPositionWorldToGui( pos3d );
		pos.z = 0;

		GameObject		childObj = NGUITools.AddChild(_nullTreasure, Resources.Load("2D/Prefab/Battle/TreasureIcon") as GameObject);
		_lastTreasureIcon = childObj.GetComponent<TreasureIcon>();

		_lastTreasureIcon.SetIcon( pos, type, isRaid );
		_lastTreasureIcon.MoveTo( _treasurePos[ posNo ].localPosition );

		// レイドのみ倒した時の報酬
		if( isRaid ){
			GameObject		killBonusObj = NGUITools.AddChild(childObj, Resources.Load("2D/Prefab/Battle/Panel_DefeatBonus") as GameObject);
			Vector3			tmpPos = killBonusObj.transform.localPosition;
			tmpPos.y += 100;
			killBonusObj.transform.localPosition = tmpPos;

			_lastTreasureIcon.SetWaitTime( 2.0f );
		}
	}

	// 宝箱の移動が終了したかを返す
	public bool IsEndTreasureEffect()
	{
		// Only the most recently created icon is checked; with no icon yet, the effect counts as
		// ended.
		if( _lastTreasureIcon != null && _lastTreasureIcon.IsMove() ){
			return false;
		}
		return true;
	}

	// GUIを切り替えるときには buttonを無効にしてやる
	void DisableGUI()
	{
		_pauseButton.enabled	= false;
		_fastButton.enabled		= false;
		_autoButton.enabled		= false;
		_rangeButton.isEnabled 	= false;
		_skillButton.isEnabled 	= false;

		_battleManager.PauseGame( false );
		_battleManager.SetBattleSpeed( 1.0f );

		_fastSpriteBase.spriteName = "main_gui_button_base_10";
		_fastSpriteLabel.spriteName= "btl_gui_logo_FF_01";
		_autoSpriteBase.spriteName = "main_gui_button_base_10";
		_autoSpriteLabel.spriteName= "btl_gui_logo_Auto_B_01";

		if( _pilicaHelp != null ){
			_pilicaHelp.HidePilica();
			_pilicaState = PilicaHelpState.Max;
		}
	}

	//------------------------------------------------------------
	// WaveInfo の制御
	//------------------------------------------------------------
	IEnumerator AnimWaveInfo()
	{
		// The original colour is saved first; 8 cycles of 0.1 s red and 0.1 s original give a 1.6
		// s blink.
		Color col = _txtWaveInfo.color;
		for( int i = 0; i < 8; ++i )
		{
			_txtWaveInfo.color = Color.red;
			yield return new WaitForSeconds( 0.1f );
			_txtWaveInfo.color = col;
			yield return new WaitForSeconds( 0.1f );
		}
		yield return 0;
	}
	//------------------------------------------------------------
	// Boss 警告の制御
	//------------------------------------------------------------
	IEnumerator AnimateBossWarning()
	{
		// The warning is shown for 1.5 s, then hidden.
		_nullBossWarning.SetActive( true );
		yield return new WaitForSeconds( 1.5f );
		_nullBossWarning.SetActive( false );

		yield return null;
	}


	/// <summary>
	/// Opens the pause menu only during the Battle sequence, when the battle is not already paused
	/// and the pause button is still enabled (DisableGUI turns it off).
	/// </summary>
	public void OnPauseButton()
	{
		if( _battleManager.GetBattleSequence() != BattleManager.eBattleSeq.Battle ){
			return;
		}
		if( _battleManager.IsPause() ){
			return;
		}
		if( !_pauseButton.enabled ){
			return;
		}

		if( _mode == eMode.Standby )
		{
			_mode = eMode.PauseMenu;
			PauseGame( true );

			// ポーズメニュー生成
			CreatePauseDialog();

			_sePlayer.PlaySE( "SE_TOUCH" );
		}
	}

	/// <summary>
	/// Toggles between 1x and 2x; any speed other than 1x, whatever set it, is treated as fast and
	/// reset to 1x.
	/// </summary>
	void OnFastPlayButton()
	{
		if( !_fastButton.enabled ){
			return;
		}

		if( _battleManager.GetBattleSpeed() != 1.0f ){
			_battleManager.SetBattleSpeed( 1.0f );

			_sePlayer.PlaySE( "SE_CANCEL" );
			_fastSpriteBase.spriteName = "main_gui_button_base_10";
			_fastSpriteLabel.spriteName= "btl_gui_logo_FF_01";
		}else{
			_battleManager.SetBattleSpeed( 2.0f );

			_sePlayer.PlaySE( "SE_TOUCH" );
			_fastSpriteBase.spriteName = "main_gui_button_base_10a";
			_fastSpriteLabel.spriteName= "btl_gui_logo_FF_02";
		}
	}

	/// <summary>
	/// Toggles autoBattle; the radius and sprite pairs must match those in setAutoBattle.
	/// </summary>
	void OnAutoPlayButton()
	{
		if( !_autoButton.enabled ){
			return;
		}

		if( DataManager.battle.autoBattle ){
			// AutoBattle＝ NO にする
			DataManager.battle.autoBattle = false;
			Constants.WARRIOR_RADIUS = 1.8f;

			_sePlayer.PlaySE( "SE_CANCEL" );
			_autoSpriteBase.spriteName = "main_gui_button_base_10";
			_autoSpriteLabel.spriteName= "btl_gui_logo_Auto_B_01";

		}else{
			// AutoBattle＝ YES にする
			DataManager.battle.autoBattle = true;
			Constants.WARRIOR_RADIUS = 10.8f;

			_sePlayer.PlaySE( "SE_TOUCH" );
			_autoSpriteBase.spriteName = "main_gui_button_base_10a";
			_autoSpriteLabel.spriteName= "btl_gui_logo_Auto_B_02";
		}
	}

	//-----------------------------------------------------------
	// Pause メニュー生成
	//-----------------------------------------------------------
	void CreatePauseDialog()
	{
		// The dialog is created once and reused while _pauseDialog is set; PauseCallback clears it
		// on resume, so the next pause creates a new one. The -600 z places it in front of the
		// HUD.
		if( _pauseDialog == null ){
			GameObject		childObj = NGUITools.AddChild(_battleGuiRoot, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
			childObj.transform.localPosition = new Vector3( 0, 0, -600 );
			_pauseDialog = childObj.GetComponent<PanelCommonDialog>();
		}

		// Outside the tutorial, the last argument changes and a cancel button labelled for giving
		// up is added.
		if( SequenceManager.IsTutorial() ){
			_pauseDialog.SetCommonDialog(	gameObject, "PauseCallback", 
												PanelCommonDialog.TitleType.Texture,
												"com_gui_Caption_Pause", string.Empty, true, false );
			_pauseDialog.SetOKButtonTxt("继续");
		}else{
			_pauseDialog.SetCommonDialog(	gameObject, "PauseCallback", 
												PanelCommonDialog.TitleType.Texture,
												"com_gui_Caption_Pause", string.Empty, true, true );
			_pauseDialog.SetOKButtonTxt("继续");
			_pauseDialog.SetCancelButtonTxt("放弃", false);
		}
	}

	void PauseCallback( string buttonName )
	{
		// Matched against the cancel button text set in CreatePauseDialog, so the two strings must
		// stay the same; any other name, OK included, resumes. The give-up branch keeps
		// _pauseDialog, leaves the battle paused and leaves _mode at PauseMenu.
		if( buttonName == "放弃" ){
			_pauseDialog.Dismiss();
			CreateGiveUpDialog();
			_sePlayer.PlaySE( "SE_TOUCH" );
		}else{
			// 続ける
			// Dialog 終了
			_pauseDialog.Dismiss( true );
			_pauseDialog = null;
			_mode = eMode.Standby;
			PauseGame( false );
			_sePlayer.PlaySE( "SE_CANCEL" );
		}
	}

	//-----------------------------------------------------------
	// GiveUp メニュー生成
	//-----------------------------------------------------------
	void CreateGiveUpDialog()
	{
		// Created once and reused by later give-up prompts.
		if( _giveUpDialog == null ){
			GameObject		childObj = NGUITools.AddChild(_battleGuiRoot, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
			childObj.transform.localPosition = new Vector3( 0, 0, -600 );
			_giveUpDialog = childObj.GetComponent<PanelCommonDialog>();
		}
		string titleText;
		string messageText;
		titleText   = "确定要放弃战斗吗？"; 
		messageText = "获得的宝箱、金币和经验值\n会因此丧失。\n\n确定吗？";

		_giveUpDialog.SetCommonDialog( gameObject, "GiveUpCallback", PanelCommonDialog.TitleType.TextOnly, 
												titleText, messageText, true, true );
		_giveUpDialog.SetOKButtonTxt("是");
		_giveUpDialog.SetCancelButtonTxt("否");
	}

	void GiveUpCallback( string buttnName )
	{
		// Matched against the OK text set in CreateGiveUpDialog. DisableGUI runs first, so the
		// buttons are off and the battle is unpaused before RequestGiveUp.
		if( buttnName == "是" ){
			// 戦闘を強制終了して、「敗北」に移行
			DisableGUI();
			_giveUpDialog.Dismiss( true );
			_battleManager.RequestGiveUp();
			_sePlayer.PlaySE( "SE_TOUCH" );
		}else{
			// Dialog 終了
			_giveUpDialog.Dismiss( true );
			// Declining returns to the kept pause dialog; the game stays paused.
			_giveUpDialog = null;
			CreatePauseDialog();
			_sePlayer.PlaySE( "SE_CANCEL" );
		}
	}
}
