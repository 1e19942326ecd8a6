/*
 * Static coordinator for scene changes and overlay indicators. It uses one LoadingTransition
 * object that the static constructor creates and keeps across scene loads. ChangeSequence records
 * scene names and shows a transition, and that transition's callback only clears _onLoadNextLevel.
 * The async load actually starts the next time IsFinishTransition is polled. While a change is
 * pending or an async load is still running, further ChangeSequence calls are ignored.
 */
using UnityEngine;
///****************************************************
/// <summary>
/// Sequenceを管理するクラス.
/// </summary>
///****************************************************
public static class SequenceManager {

	/// <summary> 遷移クラス(シーケンス同士の色々に使用) </summary>
	private static LoadingTransition _loadingTransition = null;
	/// <summary> シーン遷移時に使用される非同期ロードクラス </summary>
	private static AsyncOperation _asyncOpp = null;
	/// <summary> エフェクトトランジションのフラグ用変数 </summary>
	private static bool _transitionFlag;

	/// <summary> 前のSequence名 </summary>
	private static string _lastSeqName = string.Empty;
	/// <summary> 次のSequence名 </summary>
	private static string _nextSeqName = string.Empty;

	/// <summary> 通信表示を担うonNonBlockフラグ </summary>
	private static bool _onNonBlock = false;
	/// <summary> 通信表示を担うonBlockフラグ </summary>
	private static bool _onBlock = false;

	private static bool _androidBackFlag = false;

	/// <summary>
	/// True means no load is waiting. False means a transition has finished and LoadNextLevelCore
	/// will run on the next IsFinishTransition call.
	/// </summary>
	private static bool _onLoadNextLevel = true;

	private static System.Action _pendingAction;

	/// <summary> 
	/// SequenceManagerのconstructor <br />
	/// staticで作られているクラスなのでシステム起動時(スプラッシュの初期化に相当するか)に起動している
	/// Return値等は設定していない
	/// </summary>
	static SequenceManager()
	{
		// シーンで使っているシーケンス名保存
		_lastSeqName	= string.Empty;
		// シーンで使っている次のシーケンス名保存
		_nextSeqName	= string.Empty;

		_asyncOpp		= null;

		_lastSeqName	= string.Empty;
		_nextSeqName	= string.Empty;
		_onBlock		= false;
		_onNonBlock		= false;

		
		// Created once when the class is first used. DontDestroyOnLoad keeps it alive through
		// every later LoadLevelAsync.
		GameObject resource  = Object.Instantiate(Resources.Load("2D/Prefab/Common/LoadingTransition")) as GameObject;
		resource.name = "LoadingTransition";
		Object.DontDestroyOnLoad(resource);
		

		_loadingTransition = resource.GetComponent<LoadingTransition>();

		
		// ジャイロ: サポートあり.
		if ( SystemInfo.supportsGyroscope ) {
			// Gyro input is enabled only on devices that report support for it.
			Input.gyro.enabled			= true;
			Input.gyro.updateInterval	= 0.03f;
		}
	}

	/// ***********************************************
	/// <summary>
	/// シーンを切り替える <br />
	/// ChangeSequence(string seqName)の亜種
	/// </summary>
	/// <param name="seqName"> Sequence名 </param>
	/// ***********************************************
	public static void ChangeSequence( string seqName ) {
		ChangeSequence( seqName, TransitionType.Fade );
	}
	/// ***********************************************
	/// <summary>
	/// シーンを切り替える
	/// </summary>
	/// <param name="seqName"> Sequence名 </param>
	/// ***********************************************
	public static void ChangeSequence( string seqName, TransitionType type ) {
		DebugUtils.Log("ChangeSequence( " + seqName + " )", eDebugLogLevel.Default);

		// 指定が無ければ何もしないで終了
		if (seqName.Length == 0){
			// An empty name is ignored.
			DebugUtils.Log("SequenceManager.ChanageSequence(seqName == null)", eDebugLogLevel.Verbose);
			return;
		}
		// 読み込み中は何もせずに終了 //ロード中にシーケンス変更を呼び込んだら、ここに残ってしまわないだろうか
		if (_nextSeqName.Length > 0){
			DebugUtils.Log("Now Loading: " + _nextSeqName, eDebugLogLevel.Verbose);
			return;
		}
		// アンロード中は何もしない
		if (_asyncOpp != null && _asyncOpp.isDone == false){
			DebugUtils.Log("_asyncOpp == null || _asyncOpp not done", eDebugLogLevel.Verbose);
			return;
		}
		
		// シーケンス名取得
		string currentLevelName = Application.loadedLevelName;

		// シーケンス名覚えておく
		if ( seqName == "ComposeResult" || currentLevelName == "ComposeResult" ) {
		} else {
			// Runs only when neither the target nor the current scene is ComposeResult. Going from
			// ComposeResult to Map therefore keeps the scene seen before ComposeResult as the last
			// sequence.
			_lastSeqName = currentLevelName;
		}
		_nextSeqName = seqName;	// _lastSeqNameを退避後保存となるように順番に注意!!

		DebugUtils.Log("LastSeq: " + _lastSeqName + ", CurrentSeq: " + _nextSeqName, eDebugLogLevel.Verbose );

		// Map always uses FadeWait, so IsFinishTransition waits for FinishTransition instead of
		// the async load.
		if ( seqName == "Map" ) {
			type = TransitionType.FadeWait;
		}
		
		if (TutorialManager.IsTutorial())
		{
			TutorialManager.UpdateTutorialStep();
		}

		// 演出が無い場合はすぐ遷移
		if ( type == TransitionType.None ) {
			// With no transition the load starts at once, without the loading icon.
			LoadNextLevelCore();
			return;
		}

		_loadingTransition.ShowLoading( true );

		// Cleared here so that FadeWait checks wait for a fresh FinishTransition call.
		_transitionFlag = false;
		_loadingTransition.ShowTransition( type, delegate {
			LoadNextLevel();
		} );

		return;
	}


	/// <summary>
	/// Defers the load. IsFinishTransition sees the false flag and calls LoadNextLevelCore.
	/// </summary>
	static void LoadNextLevel() {
		_onLoadNextLevel = false;
	}


	/// <summary>
	/// タイプを指定して、ちゃんとフェード処理を開始する
	/// </summary>
	public static void StartTransition( TransitionType type, System.Action act ) {
		// With no transition the action runs immediately and synchronously.
		if (type == TransitionType.None) {
			act();
			return;
		}

		_transitionFlag = false;
		_loadingTransition.ShowTransition( type, act );
	}

	public static void FinishTransition() {
		_transitionFlag = true;
	}


	/// <summary>
	/// 本当の次のシーケンスロード
	/// </summary>
	public static void LoadNextLevelCore() {
		// Clearing _nextSeqName allows new ChangeSequence calls, but they are still refused until
		// _asyncOpp is done.
		DebugUtils.Log("LoadNextLevel: " + _nextSeqName, eDebugLogLevel.Verbose);

		//-----------------------------------------------------------------------
		// 次のSequenceへ移行する
		_asyncOpp		= Application.LoadLevelAsync( _nextSeqName );
		_nextSeqName	= string.Empty;

		AppInit.logMsg = string.Empty;	// 初回ロード時..?

		_onLoadNextLevel = true;
	}

	/// <summary>
	/// シーケンス遷移が完了しているか確認する
	/// 現在の演出の状態をチェックし、遷移中は「fフレーム遷移」無し「非同期処理待ち」で分岐させる
	/// </summary>
	public static bool IsFinishTransition( TransitionType type ) {
		// Returns false while a system window exists, and starts any deferred load. FadeWait
		// reports the FinishTransition flag, and other types report the async load state, or true
		// if no load was ever started.
		bool answer = true;

		if (SystemWindow.isWindowExist)
			return false;

		if (_onLoadNextLevel == false)
		{
			LoadNextLevelCore();
		}

		if (type == TransitionType.FadeWait) {
			answer = _transitionFlag;
		} else {
			if ( _asyncOpp != null ) {
				answer = _asyncOpp.isDone;
			}
		}
		
		return answer;
	}


	/// <summary>
	/// 現在の遷移ステートを返す
	/// chronoスクリプトでロード周りを回している都合上、ロードクラスをコールバック一時抜けできない。
	/// その為外部コールバック毎にstateを管理して、ロード中は抜ける様にしなければならない
	/// </summary>
	public static LoadingTransition.TransitionState GetTransitionState() {
		return _loadingTransition.GetTransitionState();
	}


	/// <summary>
	///	前回のシーケンス名を返す
	/// </summary>
	public static string GetLastSequenceName() {
		return _lastSeqName;
	}

	/// <summary>
	///チュートリアル中かどうか
	/// </summary>
	public static bool IsTutorial() {
		return TutorialManager.IsTutorial();
	}

	/// <summary>
	///現在がチュートリアルシーケンスなのかを判断する
	/// </summary>
	[System.Obsolete("SequenceManager.IgnoreTutorial() is obsolete. Use TutorialManager.IsTutorialSequence()")]
	public static bool IgnoreTutorial() {
		return TutorialManager._tutorialQuestID<=0;
	}

	/// <summary>
	///	現在のチュートリアル編を取得(戦闘前と後でチュートリアルシーケンスを区切っている)
	/// </summary>
	[System.Obsolete("SequenceManager.GetCurrentTutorialDrama() is obsolete. Use TutorialManager.GetCurrentPartName() and TutorialManager.GetCurrentChapterNo()")]
	public static int GetCurrentTutorialDrama() {
		return 1;
	}

	/// <summary>
	///	現在のチュートリアル番号を返す
	/// </summary>
	[System.Obsolete("SequenceManager.GetCurrentTutorialStep() is obsolete. Use TutorialManager.GetCurrentTutorialStep()")]
	public static int GetCurrentTutorialStep() {
		return 1;
	}


	/// <summary>
	///ローディングアイコン表示/非表示
	/// </summary>
	public static void ShowLoadingIcon( bool show ) {
		_loadingTransition.ShowLoading( show );
	}


	/// <summary>
	/// プログレスアイコン表示/非表示
	/// </summary>
	public static void ShowProgressIcon( bool show ) {
		// Hiding the blocking icon falls back to the non-blocking state. For example, if the
		// non-blocking flag is on and the blocking icon is shown and then hidden, the connecting
		// icon stays visible in non-blocking mode.
		_onBlock = show;	// 表示制御はHideが優先される
		if (show == false) {
			_loadingTransition.ShowConnecting( _onNonBlock, false );
		} else {
			_loadingTransition.ShowConnecting( show, true );
		}

		NativePlugin.AvoidIdleTimer(show);
	}

	/// <summary>
	/// プログレスアイコン表示/非表示
	/// </summary>
	public static void ShowProgressIconNonBlock( bool show ) {
		_onNonBlock = show;

		// 表示制御はHideが優先される
		if ( _onBlock == false ) {
			// While the blocking icon is shown, a non-blocking change is only recorded and takes
			// effect when the blocking icon is hidden.
			_loadingTransition.ShowConnecting( show, false );
		}
	}

	/// <summary>
	/// OS側コネクトマークのプログレス表示/非表示
	/// </summary>
	public static void ShowOSProgressIcon( bool show ) {
		// OS側の表示してくれるコネクトマークの開始と終了
		if( show )
		{
			// Indicatorのスタイルを指定、開始
			Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Small);
			Handheld.StartActivityIndicator();
		}
		else
		{
			// 停止
			Handheld.StopActivityIndicator();
		}
	}

	/// <summary>
	/// プログレス表示中かどうか
	/// </summary>
	public static bool GetBlockFlag() {

		// Any open system window counts as blocking.
		if (SystemWindow.isWindowExist)
			return true;

		return _onBlock;
	}

	/// <summary>
	/// つけてください的演出表示/非表示
	/// </summary>
	public static void ShowTouchPlease( bool show ) {
		_loadingTransition.ShowTouchPlease( show );
	}

	/// <summary>
	/// 共通ウインドウ用.
	/// </summary>
	public static void SetErrorWindow( System.Action<bool> callback, string message, string okMsg, string cancelMsg = null ) {
		SystemWindow.SetErrorWindow( callback, message, okMsg, cancelMsg );
	}


	/// <summary>
	/// デバッグラベルを消す
	/// </summary>
	public static void HideDebugLabels( bool hide ) {
		_loadingTransition.HideDebugLabels( hide );
	}


	/// <summary>
	/// Only stores and returns the flag. Nothing here reads it.
	/// </summary>
	public static bool IsAndroidBack() {
		return _androidBackFlag;
	}

	public static void SetAndroidBack( bool flag ) {
		_androidBackFlag = flag;
	}


}
