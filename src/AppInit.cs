/*
 * Boots the app as a per-frame state machine. Awake creates the core managers and localization.
 * DoneFadeLogo runs Initialize, which creates the remaining services and enters InitServerList.
 * Update then waits for a millisecond deadline, moves to StartGame, and loads TitleTop once
 * SetFinishLogo has been called and DataManager.IsEnableUUID is true. Full-recovery notifications
 * are cleared on start and resume and scheduled on pause and quit. A logged ReturnToTitle
 * exception opens an error window whose OK button returns the machine to StartGame.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public class AppInit : MonoBehaviour
{
	public static string userAgent = "Chronicle";
	public static string relVersion = "1.1.5";
	public static string appVersion = "1.15";
	public static string logMsg = string.Empty;
	public static string stackMsg = string.Empty;
	public static string serverErrorMsg = string.Empty;

	public GameObject				_localization;
	public SystemLanguage			defalutLanguage;		// for debug

	enum SeqState
	{
		WaitInitialize,
		InitServerList,
		WaitServerList,
		CheckAgreement,
		StartGame,
		OnGame,
	}
	SeqState	_state;
	long		_timeout;
	bool		_isLogoFinish;
	public static bool isDebugMode;
	public static bool needSoftUpdate;


	// Install, Service Join又はException発生などでリセットをかける際に通知のclear処理をいれます。（スマホ電源オフなどによる強制終了はここまでの処理は走りません）
	private void ClearRecoverNotification () {
		// Recover通知を削除
		AndroidJavaObject activity = new AndroidJavaClass ("com.meltelin.chainchronicle.cn.MainActivity").GetStatic <AndroidJavaObject> ("instance");
		// These IDs equal the RecoverNotify values that SetRecoverNotification passes as its last
		// argument, so these calls cancel what it scheduled.
		activity.CallStatic <int> ("cancelLocalPushNotification", 105);
		activity.CallStatic <int> ("cancelLocalPushNotification", 106);
		DebugUtils.Log ("Recover Local Notification ** cleared");
		DataManager.battle.autoBattle = false;
	}

	// AP/魂力回復完了通知を予約設定
	private void SetRecoverNotification (int refillTime, RecoverNotify mode) {
		string msg = (mode == RecoverNotify.AP_FULL) ? "AP全部恢复了！\n马上继续进行任务吧！" : "魂力全部恢复了！\n马上去挑战魔神吧！";
		// Recover通知を設定
		AndroidJavaObject activity = new AndroidJavaClass ("com.meltelin.chainchronicle.cn.MainActivity").GetStatic <AndroidJavaObject> ("instance");
		string title = "锁链编年史";
		string desc = msg;
		string ticker = msg;
		int now = DataManager.getServerTime ();
		// Delay in milliseconds from server time: the int difference is widened by 1000L before
		// multiplying, e.g. refill 1000 and now 940 give 60000.
		long when = (refillTime - now) * 1000L;
		activity.CallStatic <int> ("localPushNotification", title, desc, ticker, when, (int)mode);
		DebugUtils.Log ("Recover " + mode.ToString() + " Local Notification ** set -> " + DataManager.getTimeString (refillTime, true));
	}

	// バトル終了時と終了時などに
	// AP全開、なを魂力全開の場合に　ServerTimeからrefillTimeまでの時間設定。
	// 再ログイン時はいままでの通知は破棄
	private void ManageRecoverNotification () {
		if ((DataManager.user != null) && (DataManager.user.player != null)) {
			// Clearing first means each type is set at most once per call, and both stay cleared
			// when the option flag is off.
			ClearRecoverNotification ();

			int now = DataManager.getServerTime ();
			if (DataManager.user.player.CheckOptionFlag (OPTION_FLAGS.NOTIFY_FULL_RECOVER) == true) {
				int stmTime = DataManager.user.player.stmRefillTime;
				if (stmTime > now) {
					SetRecoverNotification (stmTime, RecoverNotify.AP_FULL);
				}

				if (DataManager.gameinfo.raid != null) {
					int pwrTime = DataManager.user.player.pwrRefillTime;
					// The soul notification is set only when the raid closes after the refill
					// moment.
					if ((pwrTime > now) &&
						(DataManager.gameinfo.raid.close > pwrTime))
					{
						SetRecoverNotification (pwrTime, RecoverNotify.SOUL_FULL);
					}
				}
			}
		}
	}

	enum RecoverNotify
	{
		AP_FULL     = 105,
		SOUL_FULL   = 106,
	}

	void Awake()
	{
		Application.targetFrameRate = 30;
		Time.timeScale = 1.0f;

		// Instanceを作成する前に生成しておきたいInstance
		DataManager.CreateInstance();
		DebugUtils.Log ("SystemMemory :" + NativePlugin.GetSystemMemorySize () / (1024*1024) + "MB");
		_isLogoFinish = false;
		CheckRevision();
		_state = SeqState.WaitInitialize;

		Instantiate(_localization).name = "Localization";
		Localization.instance.currentLanguage = defalutLanguage.ToString();

		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		NativePlugin.InitBreakKey();
	}

	void CheckRevision ()
	{
		var svn = Resources.Load ("Data/revision") as TextAsset;
		// Takes the first run of digits from the text, e.g. "r1234 built" gives "1234"; text
		// containing dummy leaves svnRevision as it was.
		if (svn.text.Contains ("dummy") == false) {
			var regex = new Regex ("(\\d+)");
			var match = regex.Match (svn.text);
			if (match.Success == true) {
				NativePlugin.svnRevision = match.Groups [1].Value;
			}
		}
	}

	void OnApplicationQuit ()
	{
		DebugUtils.Log ("*************  On Application Quit  *************");
		NativePlugin.AvoidIdleTimer (false);
		NativePlugin.TerminateBreakKey ();
		ManageRecoverNotification ();
	}

	void Start ()
	{
		ClearRecoverNotification ();
	}

	public static void CleanupMemory()
	{
		// The second collect reclaims objects whose finalizers ran in between; unused assets are
		// then unloaded.
		System.GC.Collect();
		System.GC.WaitForPendingFinalizers();
		System.GC.Collect();
		Resources.UnloadUnusedAssets();
	}

	void OnApplicationPause (bool pause) {
		if (pause == true) {
			// Pausing schedules notifications and resuming clears them, as Start does, so they can
			// fire only while the app is in the background.
			ManageRecoverNotification ();
			CleanupMemory ();
		} else {
			ClearRecoverNotification ();
		}
	}

	void Initialize()
	{
		// Instantiate, etc...
		ParameterManager.CreateInstance ();
		// Keeps this object across scene loads, so Update keeps driving the state machine and the
		// log callback stays registered.
		DontDestroyOnLoad(this.gameObject);

		// Made of relVersion, then " Rev/" and the revision when it is not empty, then the OS in
		// parentheses.
		userAgent = "Chronicle/" + relVersion + ( NativePlugin.GetSVNResivison() == string.Empty ? string.Empty : (" Rev/" + NativePlugin.GetSVNResivison()) ) + " (" + SystemInfo.operatingSystem + ")";

		// BGM/SEの再生はUpdateに登録されているので先に作る
		AssetBundleManager.Get();
		SoundManager.GetBgmPlayer();
		SoundManager.GetSePlayer();

		this.gameObject.AddComponent<PurchaseDelegate>();
		PurchasePlugin.Install( this.gameObject.name);
		PurchaseDelegate.SetParent( DataManager.accessor.gameObject);

		_state = SeqState.InitServerList;
	}
	
	void Update()
	{
		switch(_state)
		{
		case SeqState.InitServerList:
			// Ticks are 100-nanosecond units, so dividing by 10000 gives milliseconds;
			// WaitServerList compares against the 2-second deadline assigned next.
			_timeout = ((System.DateTime.Now.Ticks / 10000) + (30 * 1000));		// 30s
			_state = SeqState.WaitServerList;
			
			_timeout = ((System.DateTime.Now.Ticks / 10000) + (2 * 1000));		// 2s
			// APIのバージョンをセット
			DataManager.accessor.provider.APIVer = 2;
			break;
		case SeqState.WaitServerList:
			// While waiting, OnServerList and ChangeServerList can move this deadline to 60 s or
			// 0.5 s after their call.
			if (_timeout < (System.DateTime.Now.Ticks / 10000)) {
				checkAgreement();
			}
			break;
		case SeqState.StartGame:
			// Until both conditions hold, the state stays StartGame and is rechecked every frame.
			if (_isLogoFinish && DataManager.IsEnableUUID())
			{
				SequenceManager.ChangeSequence("TitleTop", TransitionType.Fade);
				_state = SeqState.OnGame;
			}
			break;
		default:
			break;
		}
	}

	void LateUpdate()
	{
		SequenceManager.SetAndroidBack(false);
	}
	
	void OnDestroy()
	{
	
	}

	void OnServerList()
	{
		_timeout = ((System.DateTime.Now.Ticks / 10000) + (60 * 1000));		// 60s
	}

	void ChangeServerList()
	{
		// 利用可能なサーバー一覧の取得後
		// 以前のタイムアウト待ちがあるので、リストは取得しているが
		// まずは一覧に変化がないか確認
		_timeout = ((System.DateTime.Now.Ticks / 10000) + (1 * 500));		// 0.5s
	}

	void OnEnable()
	{
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		// Listen logging
		Application.RegisterLogCallback(HandleLog);
	}
	
	void OnDisable()
	{
		// Remove callback when object goes out of scope
		Application.RegisterLogCallback(null);
	}
	
	void HandleLog( string logString, string stackTrace, LogType type )
	{
		// Only this exact message is handled. A pending serverErrorMsg replaces the default text
		// and is cleared once the player confirms.
		if (logString == "Exception: ReturnToTitle") {
			var popupMessage = (serverErrorMsg != string.Empty) ? serverErrorMsg : "[D61900]发生不明的系统错误[-]\n暂时中断游戏，返回主题画面。\n\n很抱歉，当问题无法解决时，\n请在「各项公告」中查询相关解决办法。";
			SequenceManager.ShowProgressIcon( false);
			SoundManager.GetBgmPlayer().Stop();
			SequenceManager.SetErrorWindow(( bool res)=>{
				if( res == true) {
					// Returns the state machine to StartGame, so Update changes to TitleTop again
					// once its conditions hold.
					checkAgreement();
					serverErrorMsg = string.Empty;
				}
			}, popupMessage, "OK");
			return;
		}
	}

	void checkAgreement()
	{
		_state = SeqState.StartGame;
	}

	public void DoneFadeLogo()
	{
		Initialize ();
	}

	public void SetFinishLogo()
	{
		_isLogoFinish = true;
	}

	public void OnAndroidKeyDown(string param)
	{
		if (SequenceManager.IsTutorial()) {
			// チュートリアル中は無効
			return;
		}
		SequenceManager.SetAndroidBack( true);
	}

	GameObject m_webViewObject;
	public virtual void OpenTermWebView(GameObject Obj){
		m_webViewObject = WebViewer.CreateTermWebViewInstance (Obj);
	}
    
    public void CloseAgreementMessage()
    {
        if (m_webViewObject != null)
        {
            Destroy(m_webViewObject);
        }
        // Resumes the boot sequence and records in PlayerPrefs that the agreement was read.
        _state = SeqState.StartGame;
		PlayerPrefs.SetInt("ReadAgreement", 1);
		PlayerPrefs.Save ();
    }
}
