/*
 * Drives the options screen, a menu whose entries map to OptionType values; those values also
 * index the panel and frame arrays. Initialize resets to the top page. SelectMenu first asks for
 * confirmation when a download or password setup is in progress, then ChangeMenu hides the
 * previous panel through RemovePrevPanel, opens the chosen one and moves the highlight frame.
 * Sub-panels are loaded from Resources on first use and kept for later visits. Name edits are
 * checked locally and sent to the server, and the player data changes only after the server
 * accepts them.
 */
using System.Collections;
using UnityEngine;
using Ionic.Zip;
using System;

/// <summary>
/// OptionのPanelを制御するクラス
/// </summary>
public class PanelOption : MonoBehaviour
{
	// オプション種類列挙
	private enum OptionType {
		/// <summary>
		/// Values index _nullPanels, _menuFrame and _objMenus, and SelectMenu parses them from menu
		/// object names, so this order must match how those arrays and names are set up in the
		/// scene.
		/// </summary>
		Scenario,
		CharaList,
		ItemList,
		SoundSetting,
		NameChange,
		WebLink,
		OfficialWeb,
		CS_Service,
		Download,
		ChangeAccount,
		Title,
		IssueID,
		Top,
		Max,
	}

	// パネル
	public GameObject[]	_nullPanels;
	/// <summary>
	/// Indexed by OptionType; SetSelectBase gives the entry equal to _curType the selected sprite.
	/// </summary>
	public UISprite[] 	_menuFrame;
	public UIInput		_inputUserName;
	public UIInput		_inputHeroName;
	public UIButton		_btnChangeName;
	public UIGrid		_menuListGrid;
	public GameObject[]	_objMenus;
	/// <summary>
	/// Title text of the top page, switched separately from the top panel by Initialize,
	/// RemovePrevPanel and ChangeMenu.
	/// </summary>
	public GameObject	_topTxt;

	public GameObject	_nullLeftPages;
	/// <summary>
	/// Parent for every dialog created here and for the first-time explanation opened by
	/// SetDownload.
	/// </summary>
	public GameObject	_nullCommonDialog;
	/// <summary>
	/// When set, both names are converted with ToZenkaku before they are compared, checked or
	/// stored.
	/// </summary>
	public bool			_useZenkaku;

	private readonly string	_selFrame	 = "main_gui_sel_box_03";      // 選択中のフレーム
	private readonly string _normalFrame = "main_gui_sel_box_03a";     // 非選択中のフレーム

	// プライベート変数
	private GameObject			_parentObj;			// 親のオブジェクト
	/// <summary>
	/// Survives between Initialize calls, which is how Initialize can reopen the scenario menu that
	/// was open last time.
	/// </summary>
	private OptionType			_curType;			// 現在のクエスト種類
	private PanelWebDialog		_webDialog;			// Web表示ダイアログ
	private PanelItemList		_panelItemList;		// 所持アイテム一覧
	private PanelSoundSetting	_panelSoundSetting;	// サウンド設定
	private PanelDownload		_panelDownload;		// データダウンロード
	private PanelIssueID		_panelIssueID;		// 引継ぎ設定
	private PanelScenarioTop	_panelScenarioMenu;	// シナリオ選択画面
	private PanelWebLinks		_panelWebLink;		// WEBリンク選択画面
	/// <summary>
	/// Last accepted text of the user name field, restored when the field is submitted empty.
	/// </summary>
	private string				_tmpUserName;		// 変更中のユーザー名
	private string				_tmpHeroName;		// 変更中の主人公名
	/// <summary>
	/// Becomes true after played progress is fetched or SetScenarioReady is called; nothing here
	/// resets it, so later visits skip the fetch.
	/// </summary>
	private bool				_isScenarioReady;	// シナリオが読み込み済みか

	// Ready to go
	private void Awake() {
		// Each sub-panel starts unloaded; its Set method instantiates the prefab when the field is
		// still null.
		_parentObj 			= null;
		_panelItemList 		= null;
		_panelSoundSetting	= null;
		_panelDownload		= null;
		_panelIssueID		= null;
		_panelScenarioMenu	= null;
		_panelWebLink		= null;
		_isScenarioReady	= false;
		_curType			= OptionType.Top;

		// Hides the Title entry, and Reposition closes the gap it leaves in the grid.
		_objMenus[(int)OptionType.Title].SetActive(false);
		_menuListGrid.Reposition();
	}

	// Use this for initialization
	private void Start () {
		// Stored player names fill the fields and also seed the values that OnSubmitUser and
		// OnSubmitHero restore.
		_inputHeroName.text = DataManager.user.player.heroName;
		_inputUserName.text = DataManager.user.player.name;
		_tmpUserName = _inputUserName.text;
		_tmpHeroName = _inputHeroName.text;
	}
	
	// Update is called once per frame
	private void Update () {
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public void Initialize(GameObject parentObj) {
		DebugUtils.Log("CurrentType = " + _curType.ToString(), eDebugLogLevel.Verbose);
		_parentObj = parentObj;

		// 有効化
		gameObject.SetActive(true);

		// Remembers the menu open before the reset to the top page, so the scenario case below can
		// detect it.
		OptionType srcType = _curType;
		_curType = OptionType.Top;

		// Only the panel at index Top stays active; every other panel, including a sub-panel left
		// open earlier, is hidden.
		for ( int i = 0; i < _nullPanels.Length; i++ ) {

			if ( i == (int)_curType ) {
				_nullPanels[i].SetActive(true);
				_topTxt.SetActive(true);		// Topパネルのみ、タイトルもTopも出す。
			}
			else {
				_nullPanels[i].SetActive(false);
			}
		}

		// A scenario menu left open is reopened directly with the title text hidden.
		if ( srcType == OptionType.Scenario ) {
			_topTxt.SetActive(false);		// PanelOptionMainPage から来た場合は、タイトルは非表示にする。
			SetScenarioMenu();
			_curType = OptionType.Scenario;
		}

		SetSelectBase();
	}

	public void HideLeftPages(bool hide) {
		_nullLeftPages.SetActive(!hide);
	}

	public void SetScenarioReady() {
		_isScenarioReady = true;
	}

	public bool IsScenarioReady() {
		return _isScenarioReady;
	}

	//---------------------------------------------
	// 選択中のフレームを変更する
	private void SetSelectBase(){
		// With _curType at ItemList (2), frame 2 gets the selected sprite and the others the
		// normal one; if no index equals _curType, every frame is normal. MakePixelPerfect resizes
		// each frame to its new sprite.
		for ( int i = 0; i < _menuFrame.Length; i++ ) {
			if ( i == (int)_curType ) {
				_menuFrame[i].spriteName = _selFrame;
			}
			else {
				_menuFrame[i].spriteName = _normalFrame;
			}
			_menuFrame[i].MakePixelPerfect();
		}
	}

	//---------------------------------------------
	// 有効な名前かどうか
	private bool isValidName(string name) {
		//スペースを削除
		string buf = name.Replace(" ", string.Empty);

		//全角スペースを削除
		buf = buf.Replace("　", string.Empty);

		//使用できない文字の判定
		if( buf.Contains("&") || buf.Contains("?") || buf.Contains("@") ) {
			// Half-width and full-width spaces are stripped before any check, so they never count
			// toward the length; any &, ? or @ rejects the name.
			return false;
		}

		// 長さチェック
		if ( buf.Length <= 0 ) {
			return false;
		}

		//7文字以上の場合は名前として利用できない
		if ( buf.Length > 6 ) {
			// Example: "ab cd" becomes "abcd" (4 characters) and passes; "abcdefg" (7) fails, and
			// so does a name of only spaces, which ends up empty.
			return false;
		}

		return true;
	}

	//---------------------------------------------
	// 名前の変更要求
	public void ReqNameChange() {

		if (_useZenkaku) {
			_inputUserName.text = _inputUserName.text.ToZenkaku();
			_inputHeroName.text = _inputHeroName.text.ToZenkaku();
		}

		//既に設定している名前の場合は終了
		if ( DataManager.user.player.heroName == _inputHeroName.text && DataManager.user.player.name == _inputUserName.text ) {
			// When both names equal the stored ones, nothing is sent and no sound is played.
			return;
		}

		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		// The button stays disabled until the success path or the OK of an error dialog enables it
		// again.
		_btnChangeName.isEnabled = false;

		//入力されたデータの有効性チェック
		if ( !isValidName(_inputHeroName.text) || !isValidName(_inputUserName.text) ) {
			SetNameErrorDialog(true);
			return;
		}

		// アイコン表示を開始
		SequenceManager.ShowProgressIcon(true);

		DataManager.accessor.playerRename((result)=>  {

			// Unity's overloaded == treats a destroyed component as null, so this guard skips the
			// callback when the panel is destroyed while the request is pending; the other
			// callbacks here use the same guard.
			DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
			if(this == null) return;
			
			// アイコン消去
			SequenceManager.ShowProgressIcon(false);

			if(result == DP_RESULT.OK) {

				// Userの名前を更新
				DataManager.user.player.name = _inputUserName.text;
				DataManager.user.player.heroName = _inputHeroName.text;

				// 完了報告ダイアログを送る
				string msg = "用户名变更为『" + _inputUserName.text + "』\n";
				msg = msg + "主人公名变更为『" + _inputHeroName.text + "』！";
				SetCommonDialog(msg);

				_btnChangeName.isEnabled = true;

			} else {

				// Any failure reverts both fields to the stored names; ERR_USER_INVALID_NAME shows
				// the invalid-name message and any other result shows the generic one.
				_inputUserName.text = DataManager.user.player.name;
				_inputHeroName.text = DataManager.user.player.heroName;

				if(result == DP_RESULT.ERR_USER_INVALID_NAME) {
					// 不正な名前
					SetNameErrorDialog(true);
				} else {
					SetNameErrorDialog(false);
				}
			}

		}, _inputUserName.text, _inputHeroName.text);
	}

	//---------------------------------------------
	// シナリオセレクトメニューの表示
	private void SetScenarioMenu(){
		// シナリオセレクトがない時は読み込む
		if(_panelScenarioMenu == null) {
			// The scenario prefab is created once under the Scenario panel and reused on later
			// visits.
			GameObject obj = NGUITools.AddChild(_nullPanels[(int)OptionType.Scenario], Resources.Load("2D/Prefab/Scenario/PanelScenarioTop") as GameObject);
			_panelScenarioMenu = obj.GetComponent<PanelScenarioTop>();
		}

		// まだ、シナリオ情報を取得していない時は取得要求へ
		if(!_isScenarioReady) {
			// Either branch ends by showing the Scenario panel and initializing the menu; the
			// fetch runs only while the ready flag is false.
			SequenceManager.ShowProgressIcon(true);
			DataManager.accessor.getUserPlayedProgress((res) => {

				SequenceManager.ShowProgressIcon(false);
				
				DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
				if(this == null) return;

				_isScenarioReady = true;
				_nullPanels[(int)OptionType.Scenario].SetActive(true);
				_panelScenarioMenu.Initialize(_parentObj, _isScenarioReady);
			});
		} else {
			_nullPanels[(int)OptionType.Scenario].SetActive(true);
			_panelScenarioMenu.Initialize(_parentObj, _isScenarioReady);
		}
	}

	//---------------------------------------------
	// キャラクターリストメニューの表示
	private void SetCharaMenu() {
		// まだ、シナリオ情報を取得していない時は取得要求へ
		if(!_isScenarioReady) {

			SequenceManager.ShowProgressIcon(true);
			DataManager.accessor.getUserPlayedProgress((res) => {

				SequenceManager.ShowProgressIcon(false);

				DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
				if(this == null) return;
				
				_isScenarioReady = true;
				// SendMessage calls a SelectScenario method on the parent's components, so
				// _parentObj must already be set by Initialize.
				_parentObj.SendMessage("SelectScenario", PanelScenario.ScenarioType.Character);

			});
		} else {
			_parentObj.SendMessage("SelectScenario", PanelScenario.ScenarioType.Character);
		}
	}

	//---------------------------------------------
	// アイテムリストメニューの表示
	private void SetItemList() {
		_nullPanels[(int)OptionType.ItemList].SetActive(true);

		// アイテムリストがない時は読み込む
		if(_panelItemList == null) {
			GameObject obj = NGUITools.AddChild(_nullPanels[(int)OptionType.ItemList], Resources.Load("2D/Prefab/Option/Panel_ItemList") as GameObject);
			_panelItemList = obj.GetComponent<PanelItemList>();
		}

		// Runs on every visit, so the list is refreshed even when the prefab already exists.
		_panelItemList.InitItemList();
	}

	//---------------------------------------------
	// サウンド設定メニューの表示
	private void SetSoundSetting() {
		_nullPanels[(int)OptionType.SoundSetting].SetActive(true);
		_curType = OptionType.SoundSetting;

		// サウンド設定がない時は読み込む
		if(_panelSoundSetting == null) {
			GameObject obj = NGUITools.AddChild(_nullPanels[(int)OptionType.SoundSetting], Resources.Load("2D/Prefab/Option/PanelSoundSetting") as GameObject);
			_panelSoundSetting = obj.GetComponent<PanelSoundSetting>();
		}
	}

	//ウェブリンク
	private void SetWebLinkList() {
		_nullPanels[(int)OptionType.WebLink].SetActive(true);
		_curType = OptionType.WebLink;
		if(_panelWebLink == null) {
			GameObject obj = NGUITools.AddChild(_nullPanels[(int)OptionType.WebLink], Resources.Load("2D/Prefab/Option/Panel_WebPageList") as GameObject);
			_panelWebLink = obj.GetComponent<PanelWebLinks>();
		}
		_panelWebLink.Initialize();
	}

	//---------------------------------------------
	// データダウンロードメニューの表示
	private void SetDownload() {

		_nullPanels[(int)OptionType.Download].SetActive(true);

		// データダウンロード画面がない時は読み込む
		if(_panelDownload == null) {
			GameObject obj = NGUITools.AddChild(_nullPanels[(int)OptionType.Download], Resources.Load("2D/Prefab/Option/PanelDownload") as GameObject);
			_panelDownload = obj.GetComponent<PanelDownload>();
		}

		// The explanation appears only while the READ_DATA_DOWNLOAD client flag is unset.
		if(DataManager.user.player.CheckClientFlag(USER_FLAGS.READ_DATA_DOWNLOAD) == false) {
			FirstDesc.ShowFirstDesc(()=>{

				DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
				if(this == null) return;

			}, eFirstDescID.DATA_DOWNLOAD, _nullCommonDialog, false);
		}
	}

	//---------------------------------------------
	// 引継ぎ画面
	private void SetIssueID() {
		_nullPanels[(int)OptionType.IssueID].SetActive(true);

		// 引継ぎ画面がない時は読み込む
		if(_panelIssueID == null) {
			GameObject obj = NGUITools.AddChild(_nullPanels[(int)OptionType.IssueID], Resources.Load("2D/Prefab/Option/PanelIssueID") as GameObject);
			_panelIssueID = obj.GetComponent<PanelIssueID>();
		}

		_panelIssueID.Initialize();
	}

	//---------------------------------------------
	// 前のパネルを削除
	private void RemovePrevPanel(OptionType type) {

		// Topのみ、タイトル描画をバラバラにしているので、個別に処理する。
		if ( _curType == OptionType.Top ) {
			// From the top page, these full-screen menus hide the whole top panel, while any other
			// choice only hides its title text; ChangeAccount is listed here but not in the check
			// below.
			if (type == OptionType.ItemList || type == OptionType.SoundSetting || type == OptionType.NameChange || type == OptionType.IssueID || type == OptionType.ChangeAccount || type == OptionType.Download) {
				_nullPanels[(int)OptionType.Top].SetActive(false);
			} else {
				_topTxt.SetActive(false);
			}
			return;
		} 

		// From any other menu, its panel is hidden first; the top panel is then hidden for
		// full-screen menus, or shown without its title otherwise.
		_nullPanels[(int)_curType].SetActive(false);
		if (type == OptionType.ItemList || type == OptionType.SoundSetting || type == OptionType.NameChange || type == OptionType.IssueID || type == OptionType.Download) {
			_nullPanels[(int)OptionType.Top].SetActive(false);
		} else {
			_nullPanels[(int)OptionType.Top].SetActive(true);
			_topTxt.SetActive(false);
		}
	}

	// -----------------------------------------------
	// ダウンロード中かどうか
	public bool IsOnDownload() {
		// Short-circuit evaluation reads _panelDownload only while Download is current, and
		// SetDownload has created it by then.
		return (_curType == OptionType.Download && _panelDownload.onDownload);
	}

	// -----------------------------------------------
	// 引継ぎパスワードを設定中かどうか
	public bool IsSettingPassword() {
		return (_curType == OptionType.IssueID && _panelIssueID.IsInProgress());
	}

	// -----------------------------------------------
	// ロードリクエスト消化
	private IEnumerator WaitFrame(Action<bool> callback) {

		// フレーム待ち
		while ( AssetBundleManager.Get().GetLoadRequestNum() > 0 ) {
			// Polls once per frame until no load requests remain; if none are pending at the
			// start, the callback runs on the first step.
			yield return new WaitForEndOfFrame();
		}

		// 抜けた。
		callback(false);
	}

	// -----------------------------------------------
	// ダウンロードの終了確認
	public void CheckDownloadCancel(Action<bool> callback) {

		GameObject obj = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
		obj.name = "Panel_Common";

		PanelCommonDialog panel = obj.GetComponent<PanelCommonDialog>();

		string msg = "要中断批量下载吗？\n";
		msg += "※即使中途断开也可以从途中重新开始。\n";

		// A true result passes true on at once; false restarts the download and passes false only
		// after the load queue drains. SelectMenu stays on the current menu for true and switches
		// for false.
		panel.SetCommonDialog((res) => {

			DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
			if(this == null) return;

			SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
			panel.Dismiss(true);
			panel = null;

			// Trueだったら、終了処理へ
			if(res) {

				callback(true);
			} else {

				// 再開
				_panelDownload.Download();

				// ロードリクエストが消化したかどうかを判定するためにコルーチンを使う。
				StartCoroutine(WaitFrame(callback));
			}
		}, PanelCommonDialog.TitleType.None, string.Empty, msg, true, true);
		
		panel.SetOKButtonTxt("继续下载");
		panel.SetCancelButtonTxt("中断下载");
	}

	// -----------------------------------------------
	// 引継ぎパスワード設定確認
	public void CheckIssueIDCancel(Action<bool> callback) {

		GameObject obj = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
		obj.name = "Panel_Common";

		PanelCommonDialog panel = obj.GetComponent<PanelCommonDialog>();

		string msg = "密码的设定尚未完成，\n";
		msg += "没问题吗？";

		panel.SetCommonDialog((res) => {

			DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
			if(this == null) return;

			SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
			panel.Dismiss(true);
			panel = null;

			// Trueだったら、終了処理へ
			if(res) {
				// Confirming cancels the password setup and passes true, which lets SelectMenu
				// switch menus; false leaves the setup running.
				_panelIssueID.CancelIssue();
			}

			callback(res);
		}, PanelCommonDialog.TitleType.None, string.Empty, msg, true, true);
		
		panel.SetOKButtonTxt("是");
		panel.SetCancelButtonTxt("否");
	}

	// -----------------------------------------------
	// メニュー選択
	public void SelectMenu(GameObject obj) {
		string objName = obj.name;
		// The text after the last underscore picks the type: "Menu_8" gives 8, Download. A name
		// with no underscore is parsed whole, and a failed parse leaves idx at 0, Scenario.
		int subIdx = objName.LastIndexOf('_')+1;

		string sub = objName.Substring(subIdx);

		int idx = 0;
		Int32.TryParse(sub, out idx);

		OptionType type = (OptionType)idx;

		DebugUtils.Log("SelectMenu: select = " + type.ToString() + ", current = " + _curType.ToString(), eDebugLogLevel.Verbose);

		// Choosing the current menu does nothing, not even the touch sound.
		if ( _curType == type ) {
			return;
		}

		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		// 終了処理を要する状況かどうか
		if ( IsOnDownload() ) {
			CheckDownloadCancel((ret) => {

				DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
				if(this == null) return;
				
				if(ret) {
					// スルー
				} else {
					ChangeMenu(type);
				}
			});
		} else if(IsSettingPassword()) {
			CheckIssueIDCancel((ret) => {

				DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
				if(this == null) return;
				
				if(ret) {
					ChangeMenu(type);
				} else {
					// スルー
				}
			});
		} else {
			ChangeMenu(type);
		}
	}

	// -----------------------------------------------
	// メニュー切り替え
	private void ChangeMenu(OptionType nextMenu) {

		// 前のパネルを消す
		RemovePrevPanel(nextMenu);

		// RemovePrevPanel reads _curType, so it must run before any case below changes it.
		switch(nextMenu) {
		case OptionType.Scenario:		// シナリオセレクト
			SetScenarioMenu();
			break;
		case OptionType.CharaList:		// キャラクターリスト
			SetCharaMenu();
			break;
		case OptionType.ItemList:		// 所持アイテム
			SetItemList();
			break;
		case OptionType.SoundSetting:	// サウンド、プッシュ通知
			SetSoundSetting();
			break;
		case OptionType.NameChange:		// ゲーム内名前
			_nullPanels[(int)nextMenu].SetActive(true);
			break;
		case OptionType.WebLink:		// WEBリンク
			SetWebLinkList();
			break;
		case OptionType.OfficialWeb:	// 公式WEB
			// Browser-only entries restore the title text hidden by RemovePrevPanel and keep Top
			// selected, so selecting them again opens the browser again.
			Application.OpenURL(DataManager.environment.official_web_url);
			_topTxt.SetActive(true);
			_curType = OptionType.Top;
			break;
		case OptionType.CS_Service:		// FAQ
			Application.OpenURL(DataManager.environment.faq_url);
			_topTxt.SetActive(true);
			_curType = OptionType.Top;
			break;
		case OptionType.Download:		// ダウンロード
			SetDownload();
			break;
		case OptionType.ChangeAccount:	// アカウント変更
			Snd_Core_Plugin.Logout((res)=> {

				// Only a successful logout moves to the title sequence; _curType still becomes
				// ChangeAccount either way.
				if(res == DP_RESULT.OK) {
					SequenceManager.ChangeSequence("TitleTop");
				}
			});
			break;
		case OptionType.Title:			// タイトル
			SoundManager.GetBgmPlayer().FadeOut(0.5f);
			SequenceManager.ChangeSequence("TitleTop");
			break;
		case OptionType.IssueID:		// 引継ぎID発行
			SetIssueID();
			break;
		}

		// OfficialWebなどのブラウザを起動するだけの処理では、選択中のメニューは変更しない
		if ( nextMenu != OptionType.OfficialWeb && nextMenu != OptionType.CS_Service ) {
			_curType = nextMenu;
		}

		// WebとTop以外なら選択枠を表示
		SetSelectBase();
	}

	// ----------------------------------------------
	// ダイアログ生成
	private void SetNameErrorDialog(bool isInvalidName) {

		GameObject obj = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
		obj.name = "Panel_Common";

		PanelCommonDialog panel = obj.GetComponent<PanelCommonDialog>();

		string msg;
		if ( isInvalidName ) {
			msg = "输入的名字无法使用。\n※名字最多输入6个文字。无法使用特殊字符。";
		} else {
			msg = "发生错误。\n请再次设定。";
		}

		panel.SetCommonDialog((ret) => {

			DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
			if(this == null) return;

			SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
			panel.Dismiss(true);
			panel = null;
			// Only a field whose text still fails validation is reset to the stored name, so a
			// valid edit in the other field survives.
			if ( !isValidName(_inputHeroName.text) ) {
				_inputHeroName.text = DataManager.user.player.heroName;
			}
			if ( !isValidName(_inputUserName.text) ) {
				_inputUserName.text = DataManager.user.player.name;
			}

			_btnChangeName.isEnabled = true;
		}, PanelCommonDialog.TitleType.None, string.Empty, msg, true, false);
		panel.SetOKButtonTxt("OK");
	}
	
	// ----------------------------------------------
	// よく使う完了報告ダイアログ
	private void SetCommonDialog(string msg) {
		// Report dialog whose single OK button only dismisses it.
		GameObject obj = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
		obj.name = "Panel_Common";

		PanelCommonDialog panel = obj.GetComponent<PanelCommonDialog>();

		panel.SetCommonDialog((ret) => {

			DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
			if(this == null) return;

			SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
			panel.Dismiss(true);
			panel = null;
		}, PanelCommonDialog.TitleType.None, string.Empty, msg, true, false);
		panel.SetOKButtonTxt("OK");
	}

	// ユーザー名入力のEvent
	private void OnSubmitUser(string inputTxt) {

		// 空白なら元に戻す
		if ( string.IsNullOrEmpty(inputTxt) ) {
			// An empty submission restores the last accepted text; a non-empty one is converted if
			// _useZenkaku is set and becomes the new accepted text.
			_inputUserName.text = _tmpUserName;	
		} else {

			if(_useZenkaku) {
				inputTxt = inputTxt.ToZenkaku();
			}
			_inputUserName.text = inputTxt;
			_tmpUserName = inputTxt;	// 変更を保存
		}
	}

	// 主人公名入力のEvent
	private void OnSubmitHero(string inputTxt) {

		// 空白なら元に戻す
		if ( string.IsNullOrEmpty(inputTxt) ) {
			_inputHeroName.text = _tmpHeroName;	
		} else {

			if(_useZenkaku) {
				inputTxt = inputTxt.ToZenkaku();
			}
			_inputHeroName.text = inputTxt;
			_tmpHeroName = inputTxt;	// 変更を保存
		}
	}
}
