/*
 * Runs the title screen as a per-frame state machine: Update switches on _mode, and each state
 * either moves on at once or starts an asynchronous request whose callback later writes the next
 * state, while the matching *_Wait state does nothing. The flow goes from the network and upgrade
 * check, through service info, core login and the world list, to a world picker. It then waits for
 * a tap, a new game or an account transfer, logs in, downloads setting data, may reload user data
 * and check a reward, and finally changes to a tutorial, event, battle or map sequence. Upgrade
 * progress arrives through glupgrade callbacks registered in Start, which drive the progress bar
 * and can push the machine forward.
 */
#define DISP_DEBUG_LOG

using UnityEngine;
using Ionic.Zip;

using System;
using System.Collections.Generic;
using System.Linq;

public class SeqTitle : MonoBehaviour
{
	public GameObject				_nullTouchScreen;
	public GameObject				_nullDebugButtons;
	public GameObject				_btnWebTest;
	public GameObject				_worldSelect;
	public GameObject				_worldView1;
	public GameObject				_worldView2;
	public GameObject				_worldGrid;

	/// <summary>
	/// Set once the upgrade check finds nothing more to do (InitUpgrade code 0 or MD5 check code
	/// 1); until then, pausing stops the upgrade and resuming restarts the check.
	/// </summary>
	private bool					_checkUpdateDone	= false;

	/// <summary>
	/// Error dialog shared by the network and upgrade checks; while it is non-null, a repeated
	/// failure refills the same panel instead of adding a second one.
	/// </summary>
	private PanelCommonDialog		_commonDialog		= null;
	private GameObject				_curSelectedItem	= null;
	/// <summary>
	/// One list item per entry of DataManager.worldArea._worldInfo, created the first time the list
	/// view opens; each object's name is set to its index so onChangedWorld can parse the index
	/// back.
	/// </summary>
	private List<GameObject>		_curWorldList		= null;
	private WorldViewState			_worldVeiwState		= WorldViewState.view_selected;

	public GameObject				_progressBar;
	public UISlider					_progressSlider;
	public UILabel					_waitMessage;
	public UILabel					_progressMessagel;
	public UILabel					_txtVersion;
	public UILabel					_txtUUID;

	public GameObject				_BG0;
	public GameObject				_nullDialog;

	private int						logInMode			= 0;

	private GameObject				m_webViewObject		= null;

	/// <summary>
	/// Written by Update and also by async callbacks and UI handlers, which is how outside events
	/// move the flow on; states with no case in Update, such as OnTransAccount, idle until
	/// something else sets _mode.
	/// </summary>
	private TitleSeq				_mode;
	/// <summary>
	/// True when an existing account continues (screen tap or finished transfer). It decides the
	/// flag passed to SettingFiles and whether all user data is reloaded after the download.
	/// </summary>
	private	bool					_isContinue;
	/// <summary>
	/// Makes RemoveDialog and an accepted agreement go to CheckTransAccount instead of
	/// LoginRequest.
	/// </summary>
	private bool					_checkTransAccount;
	/// <summary>
	/// Set after a finished transfer; after the user data reload it clears device prefs and
	/// rewrites the push prefs from the server's option flags.
	/// </summary>
	private	bool					_isTransAccount;
	/// <summary>
	/// Captured from ATOMUtil.CheckScheme when login starts; when false, CheckReward goes straight
	/// to StartGame.
	/// </summary>
	private bool					_isATOMRewardExist;
	/// <summary>
	/// Max means there is no tutorial to resume; any lower value selects where StartGame sends the
	/// player.
	/// </summary>
	private TutorialManager.TutorialStep _tutorialStep;
	private	SettingFiles			_settings;
	/// <summary>
	/// Lets OnTouchScreen act once per StartEntry pass, so a double tap can't restart the flow.
	/// </summary>
	private bool					_enableNextSequence;

	private	PanelTransAccount		_panelTransAcnt;
	private PanelAgreement			_panelAgreement;
	private PanelCommonDialog		_panelPurchaseInfo;
	/// <summary>
	/// Starts as an empty worldInfo until CheckDefaultServer or a pick from the list assigns a real
	/// entry.
	/// </summary>
	private worldInfo				_curInfo			= new worldInfo();

	private readonly int NeedStorageSize = 200;

	private enum TitleSeq
	{
		CheckStorage,		// ストレージチェック
		CheckStorageWait,	// ストレージチェック待ち
		StartEntry,			// ダイアログ準備からのタイトル起動
		WaitEntry,			// ユーザー操作待ち
		RemoveDialog,		// モーダルダイアログ解除
		CheckAgreement,		// 利用規約の確認
		CheckTransAccount,	// アカウント移行の確認
		OnTransAccount,		// アカウント移行操作中
		LoginRequest,		// 认证中
		WaitResponse,		// 认证完了待ち
		QueryRetry,			// 认证失败
		WaitUserData,
		LoginOK,			// 登录成功
		DataDownload,		// 数据下载
		DataDownloadWait,	// 数据下载完成
		DataDownloadOK,		// 数据下载成功
		CheckReward,		// 检查更新报酬
		CheckRewardWait,	// 完成核查更新
		StartGame,			// 游戏开始
		Terminate,			// 断开
		// OBRATOR
		OBRATOR_AD,
		OBRATOR_AD_Wait,
		OBRATOR_CheckUpgrade,
		OBRATOR_CheckUpgrade_Wait,
		OBRATOR_NoticeInfo,
		OBRATOR_NoticeInfo_Wait,
		OBRATOR_Core_Login,
		OBRATOR_Core_Login_Wait,
		OBRATOR_World_Req,
		OBRATOR_World_Req_Wait,
		OBRATOR_World_Select,
		OBRATOR_World_Select_Wait,
	}

	/// <summary>
	/// Chooses which of the two world panels UpdateWorldSelect shows: the single selected world or
	/// the full list.
	/// </summary>
	public enum WorldViewState
	{
		view_selected	= 0,
		view_list		= 1,
	}

	// Use this for initialization
	void Start()
	{
		// The touch layer stays hidden, so the title can't be tapped until the world select
		// reaches StartEntry.
		_nullTouchScreen.SetActive(false);
		_nullDebugButtons.SetActive(false);
		_waitMessage.gameObject.SetActive(false);

		// The first Update passes through CheckStorage and OBRATOR_AD to reach
		// OBRATOR_CheckUpgrade.
		_mode = TitleSeq.CheckStorage;

		_waitMessage.text = string.Empty;
		_waitMessage.gameObject.SetActive(false);

		_txtVersion.text = "ver " + AppInit.relVersion;

		Snd_Core_Plugin.Init();
		// The upgrade callbacks must be in place before the first Update starts the upgrade check,
		// since the check's progress reaches this object only through them.
		glupgrade.getCallback()._onDownloadStart	= onDownloadStart;
		glupgrade.getCallback()._onDownloadChange	= onDownloadChange;
		glupgrade.getCallback()._onDownloadFinish	= onDownloadFinish;
		glupgrade.getCallback()._onDownloadCancel	= onDownloadCancel;
		glupgrade.getCallback()._onMD5CheckStart	= onMD5CheckStart;
		glupgrade.getCallback()._onMD5CheckFinish	= onMD5CheckFinish;
		glupgrade.getCallback()._onError			= onError;

		SoundManager.SetSavedVolume();
		SoundManager.GetBgmPlayer().Play("BGM_TITLE");

		_tutorialStep = TutorialManager.TutorialStep.Max;
		_isContinue = false;
		_checkTransAccount = false;
		_isTransAccount = false;
		_enableNextSequence = false;
		_panelTransAcnt = null;
	}

	/// <summary>
	/// Resets static data kept by other sequences so values from an earlier session are not carried
	/// into the next one; StartGame calls it after requesting the sequence change. Map statics are
	/// kept while a tutorial is running.
	/// </summary>
	private void InitStaticVariables()
	{
		if (!SequenceManager.IsTutorial())
		{
			SeqMap.ClearMapStaticValues();
		}

		SeqReward.ClearNewCardList();
		SeqPresent.ClearPresentCounts();
		SeqOption.ClearStaticValues();
		SeqCompose.ClearComposeData();

		PartyManager.InitSortType();

		if (DataManager.user != null && DataManager.user.player != null && DataManager.user.player.name != null)
		{
		}
	}

	/// <summary>
	/// Acts only while the upgrade check has not finished. On pause it stops the upgrade and drops
	/// any error dialog; on resume it returns to OBRATOR_CheckUpgrade, so an interrupted check or
	/// download starts over rather than resuming.
	/// </summary>
	private void OnApplicationPause( bool pause )
	{
		if(!_checkUpdateDone) {
			if(pause) {
				Snd_Core_Plugin.StopUpgrade();

				// エラーダイアログを消す
				if(_commonDialog != null) {
					_commonDialog.Dismiss(true);
				}
				// Cleared even when it was already null, so the next failure builds a new dialog.
				_commonDialog = null;
			}
			else {
				_mode					= TitleSeq.OBRATOR_CheckUpgrade;
				_waitMessage.text		= string.Empty;
				_waitMessage.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// One-time migration keyed on the absence of PushRecover: it turns the full-recover
	/// notification on locally and on the server, ignoring the server result, and deletes every
	/// *.dat file in the documents folder. Once the key exists, later launches skip the whole
	/// block. A file that fails to delete is logged and the loop continues with the rest.
	/// </summary>
	private void CheckVersionUpSettings()
	{
		//バージョンアップ処理があった場合にぶっこむ用
		if (!PlayerPrefs.HasKey("PushRecover"))
		{
			//アクションポイント回復の端末通知
			PlayerPrefs.SetInt("PushRecover", 1);
			DataManager.user.player.SetOptionFlag(OPTION_FLAGS.NOTIFY_FULL_RECOVER, true);
			DataManager.accessor.updateOptionFlag(
				(res) =>
				{
					//ぶっちゃけ結果なんてどうでもいいや
					return;
				}
			);

			//端末に残ってるアセットデータを色々消す
			string[] filelist = System.IO.Directory.GetFiles(FileLoader.GetDocumentsPath(), "*.dat");
			foreach(var file in filelist)
			{
				try
				{
					System.IO.File.Delete(file);
				}
				catch(System.Exception e)
				{
					DebugUtils.LogError("FileDelete Failed:" + file + "(" + e.ToString() + ")");
				}
			}
		}
	}

	void Update()
	{
		// Only the WaitResponse state uses msg and totalsec.
		string msg		= string.Empty;
		long totalsec	= 0;

		switch(_mode)
		{
		case TitleSeq.CheckStorage:
			_mode = TitleSeq.OBRATOR_AD;
			break;

		// Runs each time the entry screen appears, including after a failed login, a declined
		// agreement or a cancelled transfer, so every earlier choice is reset before taps are
		// enabled.
		case TitleSeq.StartEntry:
			_nullTouchScreen.SetActive(true);
			_waitMessage.gameObject.SetActive(false);

			_isContinue = false;
			_checkTransAccount = false;
			_isTransAccount = false;
			_enableNextSequence = true;

			_mode = TitleSeq.WaitEntry;
			break;

		// Stays here until OnTouchScreen, OnClickNewGame or OnClickTransfer sets _mode; the
		// Android back key opens a quit prompt whose answer reaches QuitCallback by method name on
		// this object.
		case TitleSeq.WaitEntry:
			if(SequenceManager.IsAndroidBack() && !SequenceManager.GetBlockFlag())
			{
				NativePlugin.ShowAlert2("确认", "要结束游戏吗？", "是", "否", gameObject.name, "QuitCallback");
			}
			break;

		case TitleSeq.RemoveDialog:
			_nullTouchScreen.SetActive(false);
			_nullDebugButtons.SetActive(false);

			_mode = _checkTransAccount ? TitleSeq.CheckTransAccount : TitleSeq.LoginRequest;
			break;

		// An existing panel is reused; Initialize receives this object, and CloseTransAccountPanel
		// handles the panel's close and sets the next state.
		case TitleSeq.CheckTransAccount:
			_enableNextSequence = false;
			if(_panelTransAcnt == null) {
				GameObject transAcntMain = NGUITools.AddChild(_nullDialog, Resources.Load("2D/Prefab/Common/Panel_TransAccount") as GameObject);
				_panelTransAcnt = transAcntMain.GetComponent<PanelTransAccount>();
			}
			_panelTransAcnt.Initialize(gameObject);

			_mode = TitleSeq.OnTransAccount;
			break;

		// ログイン要求は、最初の１回だけ
		case TitleSeq.LoginRequest:
			// Read here, before the login request, and used later by the CheckReward state.
			_isATOMRewardExist = ATOMUtil.CheckScheme();
			_waitMessage.gameObject.SetActive(true);

			SequenceManager.ShowProgressIcon(true);

			// OnLoginResult sets LoginOK on success or QueryRetry on failure.
			DataManager.accessor.startLogin(OnLoginResult, false);
			_mode = TitleSeq.WaitResponse;
			break;

		case TitleSeq.WaitResponse:
			// テキスト点滅順序表示
			msg			= "正在登录";
			// A tick is 100 ns, so Ticks / 1,000,000 steps every 0.1 s and % 3 cycles 0, 1, 2.
			// With totalsec 1 the loop adds two dots and one space; padding with spaces keeps the
			// label the same length in every phase.
			totalsec	= (long)((System.DateTime.Now.Ticks / 1000000) % 3);
			for(int i = 0 ; i < 3 ; ++i) {
				if(i <= totalsec) {
					msg += ".";
				}
				else {
					msg += " ";
				}
			}
			_waitMessage.text													= msg;
			// X is pinned to -100 because onMD5CheckFinish moves the same label to -200.
			_waitMessage.gameObject.transform.localPosition						= new Vector3(-100, _waitMessage.gameObject.transform.localPosition.y, _waitMessage.gameObject.transform.localPosition.z);
			break;

		// The login error window's button later sets StartEntry.
		case TitleSeq.QueryRetry:
			break;

		case TitleSeq.LoginOK:
			_mode = TitleSeq.DataDownload;
			break;

		case TitleSeq.DataDownload:
			_waitMessage.gameObject.SetActive(false);
			_progressBar.SetActive(true);
			_progressSlider.sliderValue = 0.0f;
			_progressMessagel.text = Localization.instance.Get("nowLoad");

			_mode = TitleSeq.DataDownloadWait;
			// SettingFiles receives true for a new game and false for a continue; the
			// DataDownloadWait state pumps its Update every frame until it reports Done.
			_settings = new SettingFiles(!_isContinue);

			// Dataダウンロード中はスリープさせない
			NativePlugin.AvoidIdleTimer(true);
			break;

		case TitleSeq.DataDownloadWait:
			// For example, 3 of 12 steps shows a slider value of 0.25.
			_progressSlider.sliderValue = (float)_settings.stepNow / (float)_settings.stepMax;
			if(_settings.Update() == SettingFiles.State.Done) {
				_mode = TitleSeq.DataDownloadOK;
				_progressBar.SetActive(false);
			}
			break;

		case TitleSeq.DataDownloadOK:
			DataManager.ClearProgress();
			NativePlugin.AvoidIdleTimer(false);

			if (_isContinue)
			{
				// WaitUserData has no case in Update, so the machine idles until the updateAllData
				// callback sets CheckReward.
				_mode = TitleSeq.WaitUserData;
				DataManager.accessor.updateAllData(
					(DP_RESULT result) => {
						DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
						if (this == null) return;

						//バージョンアップ時に何かしら処理を挟む時に使用中
						//現在はアクションPOINT回復通知
						CheckVersionUpSettings();

						if (_isTransAccount)
						{
							// Removes prefs tied to the previous device state, then copies the
							// transferred account's notification flags into local push prefs.
							ClearPlayerPref();
							PlayerPrefs.SetInt("PushEnable", DataManager.user.player.CheckOptionFlag(OPTION_FLAGS.USE_PUSH_NOTIFY) ? 1 : 0);
							PlayerPrefs.SetInt("PushRaid", DataManager.user.player.CheckOptionFlag(OPTION_FLAGS.NOTIFY_RAID_RESCUE) ? 1 : 0);
							PlayerPrefs.SetInt("PushRecover", DataManager.user.player.CheckOptionFlag(OPTION_FLAGS.NOTIFY_FULL_RECOVER) ? 1 : 0);
						}

						if (SequenceManager.IsTutorial())
						{
							// チュートリアルならば、再開箇所を探す
							_tutorialStep = (TutorialManager.TutorialStep)DataManager.user.player.tutorial;

							DebugUtils.Log("TutorialStep = " + _tutorialStep.ToString(), eDebugLogLevel.Default);
							TutorialManager.StartTutorial(false);
						}
						_mode = TitleSeq.CheckReward;
					}
				);
			}
			else
			{
				_mode = TitleSeq.CheckReward;
			}
			break;

		case TitleSeq.CheckReward:
			// With a reward scheme, the dialog panel is built and the machine waits in
			// CheckRewardWait; the callback moves to StartGame whatever its result.
			if(_isATOMRewardExist == false) {
				_mode = TitleSeq.StartGame;
			}
			else {
				GameObject				commonMain		= NGUITools.AddChild(_nullDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);

				_mode = TitleSeq.CheckRewardWait;
				ATOMUtil.CheckReward(commonMain.GetComponent<PanelCommonDialog>(),
					(bool res) => {
						_mode = TitleSeq.StartGame;
					}
				);
			}

			break;

		case TitleSeq.StartGame:
				SoundManager.GetBgmPlayer().FadeOut(0.5f);
				SequenceManager.ShowProgressIcon(false);


				// Tutorial quests 1 and 2 enter the quest directly; other tutorial steps go to
				// their named sequence, and anything at or past Max goes to Map.
				if(_tutorialStep < TutorialManager.TutorialStep.Max)
				{
					if(_tutorialStep == TutorialManager.TutorialStep.TutorialQuest_1 ||
						_tutorialStep == TutorialManager.TutorialStep.TutorialQuest_2)
					{
						// チュートリアルクエストから始める場合は、特別处理
						StartTutorialQuest();
					}
					else
					{
						// チュートリアルならば、チュートリアルルーチンに飛ばす
						string seqName = TutorialManager.GetTutorialSeqName(_tutorialStep);

						DebugUtils.Log("TutorialSequence = " + seqName, eDebugLogLevel.Default);
						TransitionType fadeType = TransitionType.Fade;
						
						// 1個目の物語は待ち時間を入れる
						if(_tutorialStep == TutorialManager.TutorialStep.IntroDrama)
						{
							// IntroDrama is the step a brand-new game starts from, so per-area
							// prefs and volume are reset before it plays.
							ClearPlayerPref();
							fadeType = TransitionType.FadeWait; 
						}
						else if(_tutorialStep == TutorialManager.TutorialStep.UserNameEntry ||
							_tutorialStep == TutorialManager.TutorialStep.IntroEnd)
						{
							fadeType = TransitionType.FadeWait;
						}
						SequenceManager.ChangeSequence(seqName, fadeType);
					}
				}
				else
				{
					SequenceManager.ChangeSequence("Map", TransitionType.FadeWait);
				}

			// Terminate has no case, so Update does nothing after the change has been requested.
			_mode = TitleSeq.Terminate;

			InitStaticVariables();
			break;

		case TitleSeq.OBRATOR_AD:
			/**
			 * 改正 : アドバイアスを消して、チェックアップ
			 */
			_mode = TitleSeq.OBRATOR_CheckUpgrade;
			break;

		case TitleSeq.OBRATOR_AD_Wait:
			break;

		// Network check first, then InitUpgrade. Code 0 means no upgrade and moves to NoticeInfo;
		// codes 1 and 2 start the upgrade, whose progress then comes through the glupgrade
		// callbacks; codes 3 to 7 show the retry dialog. Any other code leaves the machine in
		// OBRATOR_CheckUpgrade_Wait.
		case TitleSeq.OBRATOR_CheckUpgrade:
			_mode = TitleSeq.OBRATOR_CheckUpgrade_Wait;

			Snd_Core_Plugin.CheckNetworkStatus(
				(ret) => {
					DebugUtils.Log("CheckNetworkStatus ret : " + ret, eDebugLogLevel.Default);

					// When the network check returns false, a dialog is shown and pressing OK
					// retries the network check.
					if(ret) {
						Snd_Core_Plugin.InitUpgrade(
							(ret2)=> {
								DebugUtils.Log("InitUpgrade  ret : " + ret2, eDebugLogLevel.Default);

								switch(ret2) {
								case 0:
									_checkUpdateDone = true;
									_mode = TitleSeq.OBRATOR_NoticeInfo;
									break;

								case 1:	// MD5 Different.
								case 2:	// Upgrade
									Snd_Core_Plugin.StartUpgrade();
									break;

								case 3:	// msgがメッセージ
								case 4:	// 基盤の中にアセットフォルダ無し
								case 5:	// manifest MD新
								case 6:	// server request failed.
								case 7:	// server request returned an empty response.
									if(_commonDialog == null)
									{
										GameObject commonMain	= NGUITools.AddChild(_nullDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
										commonMain.name			= "Panel_Common";
										_commonDialog			= commonMain.GetComponent<PanelCommonDialog>();
									}
									_commonDialog.SetCommonDialog(
										(ret3) => {
											DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
											if (this == null) return;
											SoundManager.GetSePlayer().PlaySE("SE_FIX");
											_commonDialog.Dismiss(true);
											_commonDialog = null;
											// Only a true answer retries the check; otherwise the
											// dialog closes and the state stays at
											// OBRATOR_CheckUpgrade_Wait.
											if(ret3) {
												_mode = TitleSeq.OBRATOR_CheckUpgrade;
											}
										},
										PanelCommonDialog.TitleType.None,
										string.Empty,
										"[D61900]通信失败[-]\n请在信号良好的地方\n重新尝试",
										true,
										false
									);
									_commonDialog.SetOKButtonTxt("确定");
									break;
								}
							}
						);
					}
					else {
						// With no network the same retry dialog appears, and its OK answer also
						// returns to OBRATOR_CheckUpgrade.
						if(_commonDialog == null)
						{
							GameObject commonMain	= NGUITools.AddChild(_nullDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
							commonMain.name			= "Panel_Common";
							_commonDialog			= commonMain.GetComponent<PanelCommonDialog>();
						}
						_commonDialog.SetCommonDialog(
							(ret3) => {
								DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
								if (this == null) return;
								SoundManager.GetSePlayer().PlaySE("SE_FIX");
								_commonDialog.Dismiss(true);
								_commonDialog = null;
								if(ret3) {
									_mode = TitleSeq.OBRATOR_CheckUpgrade;
								}
							},
							PanelCommonDialog.TitleType.None,
							string.Empty,
							"[D61900]通信失败[-]\n请在信号良好的地方\n重新尝试",
							true,
							false
						);
						_commonDialog.SetOKButtonTxt("确定");
					}
				}
			);
			break;

		case TitleSeq.OBRATOR_CheckUpgrade_Wait:
			break;

		case TitleSeq.OBRATOR_NoticeInfo:
			_waitMessage.text		= string.Empty;
			_waitMessage.gameObject.SetActive(false);

			_mode = TitleSeq.OBRATOR_NoticeInfo_Wait;

			DataManager.accessor.getServiceInfo(
				(DP_RESULT ret) => {
					// An ERR_API_WRONG_FORMAT reply also moves on to core login; any other failure
					// sets OBRATOR_NoticeInfo again, which reissues the request on the next frame
					// with no delay.
					_mode = (ret == DP_RESULT.OK || ret == DP_RESULT.ERR_API_WRONG_FORMAT) ? TitleSeq.OBRATOR_Core_Login : TitleSeq.OBRATOR_NoticeInfo;
				}
			);
			break;

		case TitleSeq.OBRATOR_NoticeInfo_Wait:
			break;


		case TitleSeq.OBRATOR_Core_Login:
			_mode = TitleSeq.OBRATOR_Core_Login_Wait;

			bool isWebTestFlag = false;

			Snd_Core_Plugin.Login(
				(ret) => {
					DebugUtils.Log("##### Login : " + ret, eDebugLogLevel.Default);

					// OK moves on to the world request and FATAL_ERROR_BASE retries the login; any
					// other result leaves the machine in OBRATOR_Core_Login_Wait.
					switch(ret) {
						case DP_RESULT.OK:
							_mode = TitleSeq.OBRATOR_World_Req;
							break;

						case DP_RESULT.FATAL_ERROR_BASE:
							_mode = TitleSeq.OBRATOR_Core_Login;
							break;
					}
				}
			);
			break;

		case TitleSeq.OBRATOR_Core_Login_Wait:
			break;


		case TitleSeq.OBRATOR_World_Req:
			_mode = TitleSeq.OBRATOR_World_Req_Wait;

			DataManager.accessor.getWorldAreaInfo(
				(DP_RESULT ret) => {
					// A failed request sets OBRATOR_World_Req again, reissuing it on the next
					// frame.
					_mode = (ret == DP_RESULT.OK) ? TitleSeq.OBRATOR_World_Select : TitleSeq.OBRATOR_World_Req;
				}
			);
			break;

		case TitleSeq.OBRATOR_World_Req_Wait:
			break;


		case TitleSeq.OBRATOR_World_Select:
			// The default world must be chosen before the view is filled, since the views show
			// _curInfo; the machine then waits until onWorldSelect sets StartEntry.
			_worldSelect.SetActive(true);
			CheckDefaultServer();
			UpdateWorldSelect();

			_mode = TitleSeq.OBRATOR_World_Select_Wait;

			break;

		case TitleSeq.OBRATOR_World_Select_Wait:
			break;


		default:
			break;
		}
	}

	/// <summary>
	/// Accepting records ReadAgreement and continues exactly as RemoveDialog would; declining shows
	/// a notice whose button returns to the entry screen.
	/// </summary>
	public void CloseAgreementMessage(bool accept)
	{
		if(accept)
		{
			_mode = _checkTransAccount ? TitleSeq.CheckTransAccount : TitleSeq.LoginRequest;
			PlayerPrefs.SetInt("ReadAgreement", 1);
			PlayerPrefs.Save();
		}
		else {
			GameObject						commonMain		= NGUITools.AddChild(_nullDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
			PanelCommonDialog _checkDialog = commonMain.GetComponent<PanelCommonDialog>();

			string message = "在开始玩《锁链编年史》前，\n必须同意使用协议\n有必要";

			_checkDialog.SetCommonDialog(
				(bool res) => {
					DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
					if (this == null) return;
					SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
					_checkDialog.Dismiss(true);
					_mode = TitleSeq.StartEntry;
				},
				PanelCommonDialog.TitleType.None,
				string.Empty,
				message,
				true,
				false
			);
			_checkDialog.SetOKButtonTxt("返回");
		}
	}

	/// <summary>
	/// Enters the tutorial quest directly. The helper is cleared, then a quest entry request for
	/// TutorialManager._tutorialQuestID is sent. A non-OK result throws with the message
	/// "ReturnToTitle". Otherwise the town and area map effect flags are set and the sequence
	/// changes to Event when the battle has a drama, or to Battle when it has none.
	/// </summary>
	private void StartTutorialQuest()
	{
		DataManager.battle.selectedHelper = null;

		SequenceManager.ShowProgressIcon(true);

		DataManager.accessor.questEntry(
			(DP_RESULT result) => {
				SequenceManager.ShowProgressIcon(false);

				DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
				if (this == null) return;

				DebugUtils.Log("On BattleInfo / Res:" + result, eDebugLogLevel.Default);
				if (result != DP_RESULT.OK)
				{
					throw new System.Exception("ReturnToTitle");
				}

				PanelTown._setQuestEffect = true;
				PanelAreaMap._setRouteOpenEffect = true;

				// ドラマ再生か、再生なしでバトル開始
				if (DataManager.battle.hasDrama)
				{
					var drama = DataManager.battle.drama;
					SeqEvent.SetDramaInfo(drama.dramaID, drama.chapter, false, DataManager.battle.drama);
					SequenceManager.ChangeSequence("Event", TransitionType.FadeWait);
				}
				else
				{
					SequenceManager.ChangeSequence("Battle");
				}
			},
			QuestType.Main, TutorialManager._tutorialQuestID, -1, 0
		);
	}
	/// <summary>
	/// Unloads assets that are no longer referenced and forces a collection, releasing what the
	/// title screen loaded.
	/// </summary>
	void OnDestroy()
	{
		DebugUtils.Log("PanelTitle.OnDestroy()", eDebugLogLevel.Verbose);

		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}

	/// <summary>
	/// Success needs both an OK result and no pending soft update. On failure the message carries
	/// the numeric code, for example "(Err: 5)"; a server error uses AppInit.serverErrorMsg instead
	/// and clears it. The window's button returns to StartEntry, and for an invalid version it
	/// first opens the market URL.
	/// </summary>
	public void OnLoginResult(DP_RESULT result)
	{
		if (result == DP_RESULT.OK && AppInit.needSoftUpdate == false)
		{
			DebugUtils.Log("On Login OK / Res:" + result, eDebugLogLevel.Verbose);
			DataManager.session.news = string.Empty;
			_mode = TitleSeq.LoginOK;
		}
		else
		{
			// ログイン失敗！
			SequenceManager.ShowProgressIcon(false);
			string message = "[D61900]登录错误[-]\n登录时出现未知错误\n";
			message += "(Err: " + (int)result + ")";

			bool needUpdate = false;
			if (AppInit.needSoftUpdate)
			{
				// Forcing the result here, before the isServerError check, routes a pending soft
				// update to the update-button path.
				result = DP_RESULT.ERR_API_INVALID_VERSION;
			}

			if (WebClient.isServerError(result))
			{
				message = AppInit.serverErrorMsg;
				AppInit.serverErrorMsg = string.Empty;

				if (result == DP_RESULT.ERR_API_INVALID_VERSION)
				{
					needUpdate = true;
				}
			}

			SequenceManager.SetErrorWindow(
				(bool res) =>
				{
					DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
					if (this == null) return;
					SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
					if (needUpdate)
					{
						Application.OpenURL(DataManager.environment.market_url);
					}
					_mode = TitleSeq.StartEntry;
				},
				message,
				needUpdate ? "更新" : "OK",
				null
			);
			// Set right after the window is shown; the window's callback later replaces it with
			// StartEntry.
			_mode = TitleSeq.QueryRetry;
		}
	}

	/// <summary>
	/// Deletes per-area route keys built from each area id, for example area 3 gives LastFrom3,
	/// LastTo3 and LastRatio3, plus CappedArea and CardSortNormal_0 to CardSortNormal_4, then
	/// resets the volume. DataManager.map must already hold the area list.
	/// </summary>
	private void ClearPlayerPref()
	{
		daAreaInfo[] areas = DataManager.map.getAreas();
		foreach (daAreaInfo area in areas)
		{
			// ルート矢印保存キーを消し、クエスト側で保存するようにする
			string key = "LastFrom" + area.areaId.ToString();
			if (PlayerPrefs.HasKey(key))
			{
				PlayerPrefs.DeleteKey(key);
			}
			key = "LastTo" + area.areaId.ToString();
			if (PlayerPrefs.HasKey(key))
			{
				PlayerPrefs.DeleteKey(key);
			}
			key = "LastRatio" + area.areaId.ToString();
			if (PlayerPrefs.HasKey(key))
			{
				PlayerPrefs.DeleteKey(key);
			}
		}
		if (PlayerPrefs.HasKey("CappedArea"))
		{
			PlayerPrefs.DeleteKey("CappedArea");
		}

		for (int i = 0; i < 5; ++i)
		{
			string key = "CardSortNormal_" + i;
			if (PlayerPrefs.HasKey(key))
			{
				PlayerPrefs.DeleteKey(key);
			}
		}
		// 音量調整をデフォルトに戻す
		SoundManager.SetDefaultVolume();
	}

	/// <summary>
	/// Starts a fresh account: the agreement becomes unread, local bundle and binary data are
	/// wiped, and the stored UUID key is removed before DataManager.IssueUUID and
	/// NativePlugin.GetUUID run. _isContinue stays false, so SettingFiles gets true and no user
	/// data reload happens. IntroDrama makes StartGame clear prefs and play the intro.
	/// </summary>
	private void OnClickNewGame()
	{
		//新生開始
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		// 利用規約を未読にする
		PlayerPrefs.DeleteKey("ReadAgreement");

		//開始前にバンドルデータ消しちゃう
		OnClickBundleClear();

		//開始前にUUIDを新規に発行してやんよ
		if (PlayerPrefs.HasKey("UUID"))
		{
			PlayerPrefs.DeleteKey("UUID");
		}

		DataManager.IssueUUID();
		NativePlugin.GetUUID(
			false,
			(ret, uuid) =>
			{
				// The UUID label is filled asynchronously whenever the native call answers.
				_txtUUID.text = "UUID: " + uuid;
			}
		);

		_mode = TitleSeq.RemoveDialog;

		//チュートリアル
		TutorialManager.StartTutorial(TutorialManager.TutorialStep.IntroDrama, false);
		_tutorialStep = TutorialManager.TutorialStep.IntroDrama;
	}

	/// <summary>
	/// Deletes the Bundle folder recursively, then every *.dat and *.bin file in the documents
	/// folder.
	/// </summary>
	private void OnClickBundleClear()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		//Bundleディレクトリごと消しちゃう
		if(System.IO.Directory.Exists(FileLoader.GetDocumentsPath() + "/Bundle")) {
			System.IO.Directory.Delete(FileLoader.GetDocumentsPath() + "/Bundle", true);
			DebugUtils.LogWarning("附加资料全部删除");
		}

		//現状はNotificationとUUIDを消したいから、Documentフォルダのバイナリ系は全部消す
		string[] filelist;
		filelist = System.IO.Directory.GetFiles(FileLoader.GetDocumentsPath(), "*.dat");
		string[] assetlist;
		assetlist = System.IO.Directory.GetFiles(FileLoader.GetDocumentsPath(), "*.bin");

		foreach(string file in filelist) {
			System.IO.File.Delete(file);
		}
		foreach(string asset in assetlist) {
			System.IO.File.Delete(asset);
		}
	}

	/// <summary>
	/// RemoveDialog reads _checkTransAccount and therefore opens the transfer panel instead of
	/// logging in.
	/// </summary>
	private void OnClickTransfer()
	{
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		// アカウント移行パネル呼び出しのためのSEQ移行
		_checkTransAccount = true;
		_mode = TitleSeq.RemoveDialog;
	}

	//	PanelTransAccountのClose時に呼ばれる
	private void CloseTransAccountPanel(bool startGame)
	{
		// A finished transfer logs in as a continuing, transferred account; any other close
		// returns to the entry screen.
		if(startGame)
		{
			//ロード開始
			_mode = TitleSeq.LoginRequest;
			_isContinue = true;
			_isTransAccount = true;
		}
		else 
		{
			//何か問題あり、タイトルへ戻る
			_mode = TitleSeq.StartEntry;
		}

		// Dropping the reference makes the next transfer attempt create a new panel.
		_panelTransAcnt = null;
	}

	/// <summary>
	/// Continues an existing account; the flag check ignores taps outside WaitEntry and any second
	/// tap.
	/// </summary>
	private void OnTouchScreen()
	{
		if(!_enableNextSequence)
		{
			return;
		}

		_enableNextSequence = false;

		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		_mode = TitleSeq.RemoveDialog;
		_isContinue = true;
	}

	private void QuitCallback(string param)
	{
		// Only "Index0" quits; any other answer leaves the title waiting.
		if(param == "Index0")
		{
			Application.Quit();
		}
	}

	/// <summary>
	/// Reuses the world stored under Prev_AreaID when it is still in the list; if several entries
	/// match, the loop keeps the last one. With no stored key, or no match, the default world is
	/// chosen.
	/// </summary>
	private void CheckDefaultServer()
	{
		if( PlayerPrefs.HasKey( "Prev_AreaID" ) )
		{
			IEnumerable<worldInfo> world = DataManager.worldArea._worldInfo.Cast<worldInfo>().Where(info => info.area_code.Equals(PlayerPrefs.GetString("Prev_AreaID")));
			if( world.Count() > 0 )
			{
				foreach( worldInfo prevSelectedWorld in world )
				{
					_curInfo = prevSelectedWorld; // 마지막에 선택한 서버
				}
			}
			else
			{
				ChooseDefaultWorld();
			}

		}
		else
		{
			// 연결된 서버 중 default 서버 지정
			ChooseDefaultWorld();
		}
	}

	/// <summary>
	/// Picks the first entry whose default_addr is "1", else the first entry; an empty world list
	/// makes the fallback index throw.
	/// </summary>
	private void ChooseDefaultWorld()
	{
		foreach( worldInfo info in DataManager.worldArea._worldInfo )
		{
			if( info.default_addr.Equals("1") )
			{
				_curInfo = info;
				return;
			}
		}

		// 일치하는 서버가 없을 경우 list[0]
		_curInfo = DataManager.worldArea._worldInfo[0];
	}

	private void UpdateWorldSelect()
	{
		switch( _worldVeiwState )
		{
		case WorldViewState.view_selected:
			_worldView1.SetActive( true );
			_worldView2.SetActive( false );
			SetSelectedWorld();
			break;
		case WorldViewState.view_list:
			_worldView1.SetActive( false );
			_worldView2.SetActive( true );
			SetWorldList();
			break;
		}
	}

	private void SetSelectedWorld()
	{
		if( _curSelectedItem == null )
		{
			_curSelectedItem = NGUITools.AddChild( _worldView1, ( GameObject )Resources.Load( "2D/Prefab/Talrorix/SelectedWorldItem" ) );
			_curSelectedItem.name = "selectedWorld";
		}

		selectedWorldItem selItem	= _curSelectedItem.GetComponent<selectedWorldItem>();
		selItem.WorldName			= _curInfo.name;
		// The status text is the localized string keyed by the WorldStatus1 member name for
		// status1.
		selItem.WorldStatus			= Localization.instance.Get( System.Enum.GetName( typeof( WorldStatus1 ), _curInfo.status1 ) );
	}

	private void SetWorldList()
	{
		// Items are created once, one per world entry; later calls only refill their names,
		// buttons and texts.
		if( _curWorldList == null )
		{
			_curWorldList = new List<GameObject>();
			for( int i = 0; i < DataManager.worldArea._worldInfo.Length; i++ )
			{
				GameObject		worldItem	= NGUITools.AddChild( _worldGrid, ( GameObject )Resources.Load( "2D/Prefab/Talrorix/WorldListItem" ) );
				_curWorldList.Add( worldItem );
			}
		}

		for( int i = 0; i < DataManager.worldArea._worldInfo.Length; i++ )
		{
			worldInfo					info			= DataManager.worldArea._worldInfo[i];
			_curWorldList[i].name						= i.ToString();
			UIButtonMessage				button			= _curWorldList[i].GetComponent<UIButtonMessage>();
			// Points each item's button at this object so its message reaches this class.
			button.target								= gameObject;
			WorldListItem				worldItem		= _curWorldList[i].GetComponent<WorldListItem>();
			worldItem.WorldName							= info.name;
			worldItem.WorldStatus						= Localization.instance.Get( System.Enum.GetName( typeof( WorldStatus1 ), info.status1 ) );
			worldItem.WorldMenu							= Localization.instance.Get( System.Enum.GetName( typeof( WorldStatus2 ), info.status2 ) );
		}
		// Repositions the table after filling so the items are laid out in order.
		_worldGrid.GetComponent<UITable>().Reposition();
	}

	/// <summary>
	/// Applies the chosen world: area code to the plugin, and its server address to both the plain
	/// and the SSL host. It removes cached *.data files, returns to the entry screen and remembers
	/// the area code for the next launch.
	/// </summary>
	public void onWorldSelect()
	{
		_worldSelect.SetActive(false);
		Snd_Core_Plugin.AreaID								= _curInfo.area_code;
		Snd_Core_Plugin.SetGameArea( _curInfo.area_code );
		DataManager.accessor.provider.ServerHost			= _curInfo.server_addr;
		DataManager.accessor.provider.SSLServerHost			= _curInfo.server_addr;

		// Wrong AreaID 오류를 방지하기 위해, 컨텐츠 서버 번호가 다를 경우 Documents/ *.data 파일을 제거
		string[] files = System.IO.Directory.GetFiles(FileLoader.GetDocumentsPath(), "*.data");
		foreach (var file in files)
		{
			DebugUtils.Log("##### File Deleted : " + file, eDebugLogLevel.Default);
			System.IO.File.Delete(file);
		}

		_mode = TitleSeq.StartEntry;
		PlayerPrefs.SetString( "Prev_AreaID", _curInfo.area_code );
	}

	public void onChangeWorld()
	{
		_worldVeiwState = WorldViewState.view_list;
		UpdateWorldSelect();
	}

	public void onChangedWorld(GameObject sender)
	{
		_worldVeiwState		= WorldViewState.view_selected;
		// The list index comes from the item name set in SetWorldList; while
		// Snd_Core_Plugin.InReview is true, the first world is always used.
		int index			= Snd_Core_Plugin.InReview ? 0 : int.Parse( sender.name );
		_curInfo			= DataManager.worldArea._worldInfo[ index ];
		UpdateWorldSelect();
	}

	/// <summary>
	/// Only the exact string "true" sets the review flag; the upgrade check then restarts from the
	/// beginning.
	/// </summary>
	public void ServerInReview( string res )
	{
		DebugUtils.Log("##### ServerInReview() Native -> : " + res, eDebugLogLevel.Default);
		Snd_Core_Plugin.InReview		= res.Equals( "true" ) ? true : false;
		_mode							= TitleSeq.OBRATOR_CheckUpgrade;
	}

	public void onDownloadStart( string json )
	{
		DebugUtils.Log("##### onDownloadStart : " + json, eDebugLogLevel.Default);
		var json2				= MiniJSON.Json.Deserialize( json ) as Dictionary<string, System.Object>;

		// Resets the bar to zero before showing it, so a restarted download doesn't start from the
		// old value.
		_progressSlider.sliderValue	= 0.0f;
		_progressBar.SetActive(true);
		_progressMessagel.text = Localization.instance.Get("sndupdate");
	}

	/// <summary>
	/// Expects a "data" object with progress and total plus a "msg" field; for example, progress
	/// 512 of total 2048 gives 0.25.
	/// </summary>
	public void onDownloadChange( string json )
	{
		DebugUtils.Log("##### onDownloadChange : " + json, eDebugLogLevel.Default);
		var json2				= MiniJSON.Json.Deserialize( json ) as Dictionary<string, System.Object>;
		var data				= json2[ "data" ] as Dictionary<string, System.Object>;
		string msg				= json2[ "msg" ].ToString();

		float progress			= float.Parse( data[ "progress" ].ToString() );
		float total				= float.Parse( data[ "total" ].ToString() );

		_progressSlider.sliderValue	= progress / total;
	}

	/// <summary>
	/// Hides the bar and shows the plugin's message in the wait label.
	/// </summary>
	public void onDownloadFinish( string json )
	{
		DebugUtils.Log("##### onDownloadFinish : " + json, eDebugLogLevel.Default);
		var json2				= MiniJSON.Json.Deserialize( json ) as Dictionary<string, System.Object>;

		_progressBar.SetActive(false);

		_waitMessage.gameObject.SetActive(true);
		_waitMessage.text		= json2[ "msg" ].ToString();
	}

	/// <summary>
	/// Same display as a finished download; the state is left unchanged.
	/// </summary>
	public void onDownloadCancel( string json )
	{
		DebugUtils.Log("##### onDownloadCancel : " + json, eDebugLogLevel.Default);
		var json2				= MiniJSON.Json.Deserialize( json ) as Dictionary<string, System.Object>;

		_progressBar.SetActive(false);

		_waitMessage.gameObject.SetActive(true);
		_waitMessage.text		= json2[ "msg" ].ToString();
	}

	public void onMD5CheckStart( string json )
	{
		DebugUtils.Log("##### onMD5CheckStart : " + json, eDebugLogLevel.Default);
	}

	/// <summary>
	/// Code 1 marks the check done and moves to NoticeInfo; any other code stops and restarts the
	/// upgrade, which begins again with onDownloadStart.
	/// </summary>
	public void onMD5CheckFinish( string json )
	{
		DebugUtils.Log("##### onMD5CheckFinish : " + json, eDebugLogLevel.Default);
		var json2				= MiniJSON.Json.Deserialize( json ) as Dictionary<string, System.Object>;

		_waitMessage.gameObject.SetActive(true);
		_waitMessage.text		= json2[ "msg" ].ToString();
		_waitMessage.gameObject.transform.localPosition	= new Vector3( -200, _waitMessage.gameObject.transform.localPosition.y, _waitMessage.gameObject.transform.localPosition.z );

		if( int.Parse( json2[ "code" ].ToString() ) == 1 ) {
			// Next Step
			_mode = TitleSeq.OBRATOR_NoticeInfo;
			_checkUpdateDone = true;
		}
		else {
			// Call onDownloadStart .......
			Snd_Core_Plugin.StopUpgrade();
			Snd_Core_Plugin.StartUpgrade();
		}
	}

	/// <summary>
	/// Shows the plugin's msg inside an error window; its button only plays a sound and leaves
	/// _mode unchanged.
	/// </summary>
	public void onError( string json )
	{
		DebugUtils.Log("##### onError : " + json, eDebugLogLevel.Default);
		var json2				= MiniJSON.Json.Deserialize( json ) as Dictionary<string, System.Object>;

		string message			= "发生" + json2[ "msg" ].ToString() + "错误";

		SequenceManager.SetErrorWindow(
			(bool res) => {
				SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
			},
			message,
			"OK",
			null
		);
	}
}
