/*
 * Drives the party-setup scene, moving between the front party list, the back owned-card list, a
 * character detail panel, drama playback and a wait state used while leaving. _state holds the
 * current view. _lastState remembers which list to restore when the detail panel closes, and
 * _tmpState saves the view while an exit is pending. A PartyManager shared with both panels
 * carries change flags, and the card list is rebuilt only when those flags, the party index or the
 * list type call for it. Many handlers are private and not called within the class, for example
 * SelectParty, whose name is handed to the DrumRoll. ExitSeqParty checks the party, sends
 * formation changes to the server when there are any, and then changes sequence.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// パーティ設定シーン管理
/// </summary>
public class SeqParty : MonoBehaviour
{
	public Camera _camera;
	
	public PanelPartyList _panelPartyList;
	public PanelCardList _panelCardList;
	public SeqPartyTutorial _partyTutorial;
	
	public GameObject _nullCharaInfo;
	
	public GameObject _nullEventPlayer;
	
	public UIButton _btnSwitch;
	public UISprite _txtSwitch;				// リスト切替ボタンのテキスト
	public UIButton _btnMap;
	public GameObject[] _sideCover;			// 裏面左右カバー
	
	public GameObject _nullPartySelDrum;	// パーティ選択ドラムロール
	public GameObject _fadeBG;				// ドラムロール表示時の背景暗転
	
	public UIButton _btnSelectParty;

	public UILabel[] _curPartyType;

	private PartyManager _partyManager;
	private CharaInfo _charaInfo;
	private PanelDrama _dramaPanel;
	
	// 画面表示状態
	private enum DispState {
		CardList_Party = 0,
		CardList_Other,
		CharaInfo,
		PlayingEvent,
		Wait,
		Max
	}
	
	private DispState _state;
	/// <summary>
	/// The list view to return to when OnClickExit closes the detail panel.
	/// </summary>
	private DispState _lastState;
	/// <summary>
	/// The view saved by ExitSeqParty, restored when an error dialog is dismissed.
	/// </summary>
	private DispState _tmpState;
	
	/// <summary>
	/// Stays false until the first CreateCardList, which forces the card list to be built on the
	/// first switch to the back.
	/// </summary>
	private bool _isCardListInitialized;	// ドロワーリストは初期化されたか
	private int _maxPartyCost;
	
	private readonly string _labelOther = "main_gui_icon_logo_18";	// 「所持カード」表示
	private readonly string _labelBack  = "main_gui_icon_logo_13";	// 「戻る」表示
	
	private DrumRoll _partySelectRoll;
	private int _curPartyIdx;
	/// <summary>
	/// The party the card list was last built for. When it differs from _curPartyIdx, the card list
	/// is rebuilt.
	/// </summary>
	private int _curOtherPartyIdx;
	
	/// <summary>
	/// Awake
	/// </summary>
	void Awake()
	{
		_charaInfo = null;
		_dramaPanel = null;
		_partySelectRoll = null;
	}
	
	/// <summary>
	/// Start
	/// </summary>
	void Start()
	{
		SoundManager.GetBgmPlayer().Play("BGM_MENU");	// BGM鳴らす
		
	    _partyManager = new PartyManager();
		// Editing starts on the main party.
		_curPartyIdx = _partyManager.MainPartyIdx;	// 現在のパーティ番号
		_curOtherPartyIdx = _curPartyIdx;
		
		_panelPartyList.InitPartyList(this.gameObject, _partyManager);
		_panelPartyList.CreatePartyList(_curPartyIdx);
		
		_panelCardList.InitCardList(this.gameObject, _partyManager, PartyManager.ListType.Party_Other);
		// Only the list's handlers are set up here. Building the card list waits until the first
		// switch to the back.
		_isCardListInitialized = false;

	    _panelPartyList.BringIn();
	    _panelCardList.Dismiss();
		
		// パーティコスト情報を設定
		_maxPartyCost = DataManager.user.player.costMax;
		// _maxPartyCost must be set before this, because SetPartyCostInfo passes it to the panel.
		SetPartyCostInfo();
		
		// カード所持枚数情報を設定
		_panelCardList.SetCardNumInfo();
		
		// ドロワーを戻すボタンは「所持カード」表示
		_txtSwitch.spriteName = _labelOther;
		_txtSwitch.MakePixelPerfect();
		
		// 初期状態：パーティリスト
		_state = DispState.CardList_Party;
		_lastState = _state;
		
		// チュートリアル用処理
		if(SequenceManager.IsTutorial())
		{
			_partyTutorial.StartTutorial();
			
			// The tutorial disables switching, map and party selection. Update's back-key path
			// checks _btnMap.isEnabled, so the back key cannot leave the scene during the
			// tutorial.
			_btnSwitch.isEnabled = false;
			_btnSwitch.UpdateColor(false, true);
			
			_btnMap.isEnabled = false;
			_btnMap.UpdateColor(false, true);
			
			_btnSelectParty.isEnabled = false;
		}
		
		// Both labels show the same party name, taken from PartyManager._noStr at the current
		// index.
		_curPartyType[0].text = "Party\n" + PartyManager._noStr[_curPartyIdx];
		_curPartyType[1].text = "Party\n" + PartyManager._noStr[_curPartyIdx];
			
		
		SetSideCover(true);
	}

	
	/// <summary>
	/// Update
	/// </summary>
	void Update()
	{
		// During PlayingEvent, Update only waits for the drama to finish. Otherwise it handles the
		// Android back key in priority order: close the sort panel, then close the party drum,
		// then exit to the map. The back key is handled only when input is not blocked and no
		// transition is running.
		if(_state == DispState.PlayingEvent)
		{
			// ドラマ終了検出
			if(_dramaPanel != null)
			{
				if(_dramaPanel.IsDramaDone())
				{
					// The state changes at once so the next frames do not start a second
					// transition while this one runs.
					_state = DispState.CharaInfo;
					SequenceManager.StartTransition(TransitionType.Fade,
						delegate
					{
						// オーバーレイBGMを停止してメインBGMを再開させる
						SoundManager.GetBgmPlayer().Play("BGM_MENU");
						
						_dramaPanel.ExitEvent();
						_dramaPanel.gameObject.SetActive(false);
		
						SetSideCover(true);
						
						_charaInfo.Hide(false);
					});
				}
			}
		}
		// Androidの「戻る」ボタンを検出
		else if(SequenceManager.IsAndroidBack() == true
				&& SequenceManager.GetBlockFlag() == false
				&& SequenceManager.GetTransitionState() == LoadingTransition.TransitionState.Max)
		{
			if(_panelCardList.IsSortListIn() == true)
			{
				_panelCardList.DismissSortPanel();
				return;
			}
			
			// The drum container's collider doubles as the "drum is open" flag: BringPartySelDrum
			// enables it and DismissPartySelDrum disables it.
			if(_nullPartySelDrum.collider.enabled == true)
			{
				DismissPartySelDrum();
				return;
			}
			
			if(_btnMap.isEnabled == true)
			{
				SoundManager.GetSePlayer().PlaySE("SE_FIX");
				ExitSeqParty("Map");
				return;
			}
		}
	}

	
	/// <summary>
	/// OnDestroy
	/// </summary>
	void OnDestroy()
	{
		DebugUtils.Log("CardSelector.OnDestroy()");
		
		// リソースの強制開放
		if(_charaInfo != null)
		{
			// The detail panel is released before asking Unity to unload unused assets.
			_charaInfo.Destroy();
			_charaInfo = null;
		}
		
		Resources.UnloadUnusedAssets();		// 使っていないアセットをアンロードする
		System.GC.Collect();				// ガベージコレクタを稼動させる(メモリ解放)
	}
	
	
	/// <summary>
	/// カード詳細情報をPanelCardListから見れてので表示する
	/// </summary>
	/// <param name="card">カード情報パラメータ</param>
	public void ShowCardInfo(CardInfo card)
	{
		// The detail panel is obtained once. An existing UI_Root_CharaInfo child is reused,
		// otherwise the prefab is instantiated. If no CharaInfo component is found, the method
		// returns with the state unchanged.
		if(_charaInfo == null)
		{
			// 一度だけCharaInfoPrefabを生成
			Transform root = _nullCharaInfo.transform.FindChild("UI_Root_CharaInfo");
			GameObject rootObj = null;
			if(root == null)
			{
				rootObj = NGUITools.AddChild(_nullCharaInfo, Resources.Load("2D/Prefab/Party/UI_Root_CharaInfo") as GameObject);
				rootObj.name = "UI_Root_CharaInfo";
			}
			else
			{
				rootObj = root.gameObject;
			}
			
			CharaInfo[] comp = rootObj.GetComponentsInChildren<CharaInfo>(true);
			if(comp != null && comp.Length > 0)
			{
				_charaInfo = comp[0];
				_charaInfo.Initialize(_camera, this.gameObject, CharaInfo.SideMenuType.Party);
			}
			else
			{
				return;
			}
		}
		
		// 他のリストやドラムロールを表示しているときは、もう下に戻しておく
		if(_state == DispState.CardList_Party)
		{
			// Lowers the visible list and closes the party drum so the detail panel stands alone.
			_panelPartyList.Hide(true);
			
			if(_partySelectRoll != null)
			{
				DismissPartySelDrum();
			}
			_nullPartySelDrum.collider.enabled = false;
		}
		else if(_state == DispState.CardList_Other)
		{
			_panelCardList.Hide(true);
		}
		
		// カード詳細を表示
		_charaInfo.Show(card);
		
		// The switch button stays hidden while details are shown. OnClickExit shows it again.
		_btnSwitch.gameObject.SetActive(false);

		// 状態更新
		_lastState = _state;
		_state = DispState.CharaInfo;
	}
	
	/// <summary>
	/// 裏面で編成メンバーを変更した
	/// </summary>
	public void ChangePartyMember()
	{
		// コスト表示は、裏面のデータで実行しているため更新不要
		
		// 所持カードリストを更新が必要かチェック
		bool memberChanged = _partyManager.IsOtherMemberChanged();
		// Rebuilds when the list was never built, back members changed, the party differs, or the
		// list holds another type. For example, a Party_Other list for the same party is rebuilt
		// as Party_Select.
		if(_isCardListInitialized == false || memberChanged == true
			|| _curPartyIdx != _curOtherPartyIdx || _panelCardList.GetCurrentListType() != PartyManager.ListType.Party_Select)
		{
			_panelCardList.CreateCardList(PartyManager.ListType.Party_Select, _curPartyIdx);
			_curOtherPartyIdx = _curPartyIdx;
			
			_isCardListInitialized = true;
			
			_partyManager.ClearChangedFlgOther();
		}
		
		_panelPartyList.Dismiss();
		_panelCardList.BringIn();
		
		if(_partySelectRoll != null)
		{
			DismissPartySelDrum();
		}
		_nullPartySelDrum.collider.enabled = false;
		
		_btnSelectParty.isEnabled = false;
		
		// 状態更新
		_lastState = _state;
		_state = DispState.CardList_Other;
		
		// チュートリアルのタッチ待ち解除
		if(SequenceManager.IsTutorial())
		{
			_partyTutorial.OnTapGUI();
		}
		
		// ドロワーを戻すボタンは「戻る」表示
		_txtSwitch.spriteName = _labelBack;
		// The "back" sprite gets a fixed 60 by 37 scale, while the other label uses
		// MakePixelPerfect.
		_txtSwitch.cachedTransform.localScale = new Vector3(60, 37, 1);
	}
	
	
	/// <summary>
	/// コスト表示情報を更新
	/// </summary>
	void SetPartyCostInfo()
	{
		int total = _partyManager.GetTotalPartyCost(_curPartyIdx);
		
		// The total is for the current party, not necessarily the main party.
		_panelCardList.SetConstInfo(total, _maxPartyCost);
	}
	
	/// <summary>
	/// パーティ一覧と裏面リストの切り替えボタン押下時処理
	/// </summary>
	private void Switch()
	{
		SwitchList(true);
	}
	/// <summary>
	/// playSE false allows a silent switch. Only the two list states switch. In any other state,
	/// only the change target is cleared.
	/// </summary>
	private void SwitchList(bool playSE)
	{
		_partyManager.SetChangeTarget(null);
		
		switch(_state)
		{
			case DispState.CardList_Party:
			
				// 他缶バッジSE鳴らす
				if(playSE)
				{
					SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
				}
				
				bool memberChanged = _partyManager.IsOtherMemberChanged();
				if(_isCardListInitialized == false || memberChanged == true
					|| _curPartyIdx != _curOtherPartyIdx || _panelCardList.GetCurrentListType() != PartyManager.ListType.Party_Other)
				{
					_panelCardList.CreateCardList(PartyManager.ListType.Party_Other, _curPartyIdx);
					_curOtherPartyIdx = _curPartyIdx;
					
					_isCardListInitialized = true;
					
					_partyManager.ClearChangedFlgOther();
				}
				
				_panelPartyList.Dismiss();
				_panelCardList.BringIn();
				
				if(_partySelectRoll != null)
				{
					DismissPartySelDrum();
				}
				_nullPartySelDrum.collider.enabled = false;
				
				_btnSelectParty.isEnabled = false;
				
				// 状態更新
				_lastState = _state;
				_state = DispState.CardList_Other;
				
				// ドロワーを戻すボタンは「戻る」表示
				_txtSwitch.spriteName = _labelBack;
				_txtSwitch.cachedTransform.localScale = new Vector3(60, 37, 1);
				
				break;
				
			case DispState.CardList_Other:

				// 戻るSE鳴らす				
				if(playSE)
				{
					SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
				}
				
				// パーティリスト再生成
				if(_partyManager.IsPartyMemberChanged() == true)
				{
					// The party list is rebuilt only when members changed on the back, and the
					// flag is then cleared.
					_panelPartyList.CreatePartyList(_curPartyIdx);
					_partyManager.ClearChangedFlgParty();
				}
				
				// パーティコストは裏面で設定していても問題ないため、表面に戻った時点で更新する
				SetPartyCostInfo();
				
				_panelCardList.Dismiss();
				_panelPartyList.BringIn();
				
				// 状態更新
				_lastState = _state;
				_state = DispState.CardList_Party;
				
				// チュートリアルのタッチ待ち解除
				if(SequenceManager.IsTutorial())
				{
					_partyTutorial.OnTapGUI();
				}
				else
				{
					// During the tutorial, the party-select button stays disabled.
					_btnSelectParty.isEnabled = true;
				}
				
				// ドロワーを戻すボタンは「所持カード」表示
				_txtSwitch.spriteName = _labelOther;
				_txtSwitch.MakePixelPerfect();
				
				break;
		}
	}

	
	/// <summary>
	/// 両脇の隠れ部分を非表示/表示するメソッド
	/// </summary>
	/// <param name="set">If set to <c>true</c>.</param>
	private void SetSideCover(bool set)
	{
		for(var i = 0; i < _sideCover.Length; i++)
		{
			_sideCover[i].SetActive(set);
		}
	}
		
	/// <summary>
	/// CharaInfoの「戻る」ボタンが押されたとき
	/// </summary>
	private void OnClickExit()
	{
		DebugUtils.Log("BACK: _state = " + _state.ToString());
		
		// Clicks are ignored unless the detail panel is showing.
		if(_state != DispState.CharaInfo)
		{
			return;
		}
		
		// 表示していたリストを戻す
		if(_lastState == DispState.CardList_Party)
		{
			_panelPartyList.Hide(false);
		}
		else if(_lastState == DispState.CardList_Other)
		{
			_panelCardList.Hide(false);
		}
		
		_btnSwitch.gameObject.SetActive(true);

		// 状態更新
		_state = _lastState;
		// _lastState becomes CharaInfo, so the detail panel is what was last left.
		_lastState = DispState.CharaInfo;
	}
	
	/// <summary>
	/// [MapSelect]へ行く
	/// </summary>
	private void OnClickMap()
	{
		// 表面CharaInfoているときの戻るSEは鳴らさない
		if(_state != DispState.CharaInfo)
		{
			SoundManager.GetSePlayer().PlaySE("SE_FIX");
		}
		ExitSeqParty("Map");
	}

	/// <summary>
	/// [確率マルチ合成シーケンス]へ行く
	/// </summary>
	private void OnClickCompose()
	{
		// Leaves for the compose sequence through the same check-and-send path as the map exit.
		ExitSeqParty("Compose");
	}
	
	/// <summary>
	/// Goでメインパーティの設定だけ更新してマップへ戻る
	/// </summary>
	private void OnClickGo()
	{
		ExitSeqParty("Map");
	}
	
	
	//////////////////////////////////////////////////////////////////
	/// 【v0.3追加】
	/// プレゼントイベント再生処理
	///
	/// 【使用箇所】
	/// CharaInfo.cs
	//////////////////////////////////////////////////////////////////
	
	/// <summary>
	/// 指定したIDのプレゼントドラマ再生（トランジション込み）
	/// （スキップあり）
	/// </summary>
	private void PlayQuestDrama(int questID)
	{
		DebugUtils.Log("PlayQuestDrama( ID = " + questID + " )");
		
		// The menu BGM fades out over 0.3 seconds. After the drama, Update restarts BGM_MENU.
		SoundManager.GetBgmPlayer().FadeOut(0.3f);
		
		SequenceManager.StartTransition(TransitionType.FadeWait,
			delegate
		{
			_charaInfo.Hide(true);	// 強制非表示
			
			SetSideCover(false);
			
			// The drama viewer is instantiated once, inactive, and reused on later plays.
			if(_dramaPanel == null)
			{
				GameObject obj = NGUITools.AddChild(_nullEventPlayer, Resources.Load("2D/Prefab/Scenario/PanelDramaViewer") as GameObject);
				_dramaPanel = obj.GetComponent<PanelDrama>();
				_dramaPanel.gameObject.SetActive(false);
			}
			
			_dramaPanel.PlayQuestDrama(questID);
			
			// Entering PlayingEvent makes Update poll IsDramaDone.
			_state = DispState.PlayingEvent;
		});
	}
	
	/// <summary>
	/// パーティ選択ドラムロール表示
	/// </summary>
	private void BringPartySelDrum()
	{
		// The button is disabled on the back list and during the tutorial, so the drum cannot open
		// then.
		if(_btnSelectParty.isEnabled == false)
		{
			return;
		}
		
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		
		int mainPartyIdx = _partyManager.MainPartyIdx;
		
		if(_partySelectRoll == null)
		{
			// 一度だけ作成
			GameObject rollObj = NGUITools.AddChild(_nullPartySelDrum, Resources.Load("2D/Prefab/Common/Panel_DrumRoll") as GameObject);
			rollObj.name = "Panel_DrumRoll";
			rollObj.collider.enabled = false;
			_partySelectRoll = rollObj.GetComponent<DrumRoll>();
		
			//パーティ情報を作成
			List<string> items = new List<string>(PartyManager._maxPartySetNum);
			string itemOne = string.Empty;
			for(int i = 0; i < PartyManager._maxPartySetNum; i++)
			{
				// The main party's label is wrapped in stars. For example, with main party 1,
				// entry 1 reads "★ Party " plus _noStr[1] plus " ★".
				if(i == mainPartyIdx)
				{
					itemOne = "★　Party " + PartyManager._noStr[i] + "　★";
				}
				else
				{
					itemOne = "Party " + PartyManager._noStr[i];
				}
					
				items.Add(itemOne);
			}
			
			// ドラムロールパネル初期化
			_partySelectRoll.Initialize(items, _curPartyIdx, this.gameObject, "SelectParty");
		}
		else
		{
			// When the drum is reused, only the texts are refreshed, since the main party may have
			// changed.
			string itemOne = string.Empty;
			for(int i = 0; i< PartyManager._maxPartySetNum; i++)
			{
				if(i == mainPartyIdx)
				{
					itemOne = "★　Party " + PartyManager._noStr[i] + "　★";
				}
				else
				{
					itemOne = "Party " + PartyManager._noStr[i];
				}
				
				_partySelectRoll.SetItemText(i, itemOne);
			}
		}
		
		// 表示
		_partySelectRoll.BringIn(_curPartyIdx);
		
		_fadeBG.SetActive(true);
		_nullPartySelDrum.collider.enabled = true;
	}
	
	/// <summary>
	/// 選択パーティ編成メンバー取得処理
	/// </summary>
	/// <param name="selectedItem">ドラムロールで選択された物</param>
	private void SelectParty(DrumRollItem selectedItem)
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		
		int selectedIdx = selectedItem.GetIndex();
		// Picking the party already shown just closes the drum.
		if(selectedIdx == _curPartyIdx)
		{
			DismissPartySelDrum();
			return;
		}
		
		// 出撃が空で次にいくと怒られるので、
		// エラー情報を表示する
		if(_partyManager.GetSubMemberNum(_curPartyIdx) > 0 && _partyManager.GetPartyMemberNum(_curPartyIdx) == 0)
		{
			SequenceManager.SetErrorWindow(
				delegate(bool ret){
					DebugUtils.Assert(this != null, "在Lambda演算中对象无效");	// リザルトを受け取る前の破棄チェック
					if(this == null)
					{
						return;
					}
				}
				, "出击队伍尚未设定。\n无法仅设定替补队伍。"
				, "OK"
				, null
			);
			DismissPartySelDrum();
			return;
		}
		else
		{
			_curPartyIdx = selectedIdx;
			_curPartyType[0].text = "Party\n" + PartyManager._noStr[_curPartyIdx];
			_curPartyType[1].text = "Party\n" + PartyManager._noStr[_curPartyIdx];
			
			DismissPartySelDrum();
			_panelPartyList.CreatePartyList(_curPartyIdx);
			// The change flag is cleared because the rebuilt list now reflects the data.
			_partyManager.ClearChangedFlgParty();
			
			SetPartyCostInfo();
			
			// Refreshes the main-party tag on the rebuilt list.
			_panelPartyList.SetMainPartyTagState();
		}
	}
	
	/// <summary>
	/// パーティ選択ドラムロールを非表示
	/// </summary>
	private void DismissPartySelDrum()
	{
		if(_partySelectRoll != null)
		{
			_partySelectRoll.Dismiss(false);
		}
		
		_fadeBG.SetActive(false);
		_nullPartySelDrum.collider.enabled = false;
	}
	
	
	//////////////////////////////////////////////////////////////////
	// シーケンス遷移 ////////////////////////////////////////////////
	/// <summary>
	/// 指定したシーケンスへ遷移する。
	/// </summary>
	private void ExitSeqParty(string nextSeqName)
	{
		// Wait marks the exit as pending. The previous view is saved so the error dialogs can
		// restore it.
		_tmpState = _state;
		_state = DispState.Wait;
	
		// 出撃が空で次にいくと怒られるので、
		// エラー情報を表示する
		if(_partyManager.GetSubMemberNum(_curPartyIdx) > 0 && _partyManager.GetPartyMemberNum(_curPartyIdx) == 0)
		{
			SequenceManager.SetErrorWindow(
				delegate(bool ret){
					DebugUtils.Assert(this != null, "在Lambda演算中对象无效");	// リザルトを受け取る前の破棄チェック
					if(this == null)
					{
						return;
					}
					
					_state = _tmpState;
					if(_state == DispState.CharaInfo && _charaInfo != null)
					{
						_charaInfo.ResetStaticData();
					}
				}
				, "出击队伍尚未设定。\n无法仅设定替补队伍。"
				, "OK"
				, null
			);
			return;
		}
		
		// The server is only called when the formation or lock state changed. Otherwise the
		// sequence changes immediately.
		bool bFormation = _partyManager.IsFormationChanged();
		bool bLocked = _partyManager.IsLockMemberChanged();
		// 編成変更が行われていないときは、即次シーケンス遷移
		if(bFormation == false && bLocked == false)
		{
			SequenceManager.ChangeSequence(nextSeqName);
			_state = DispState.Max;
			return;
		}
		
		// 次に行く時に、ローカルにデフォルトで出撃するパーティ番号を保存しておく処理
		SequenceManager.ShowProgressIcon(true);
		// Stores the main party index locally under "BattlePartyIdx" before the server call.
		PlayerPrefs.SetInt("BattlePartyIdx", _partyManager.MainPartyIdx);
		
		// パーティ編成送信処理（セッション発行済み＋編成変更時）
		int mainPartyIdx = _partyManager.MainPartyIdx;
		
		DataManager.accessor.setParties(
			delegate(DP_RESULT res){
				SequenceManager.ShowProgressIcon(false);
				// Unity's overloaded null check catches this component being destroyed before the
				// result arrives.
				DebugUtils.Assert(this != null, "在Lambda演算中对象无效");	// リザルトを受け取る前の破棄チェック
				if(this == null)
				{
					return;
				}
				
				if(res == DP_RESULT.OK)
				{
					// Object保存処理
					DataManager.user.player.UpdatePartyInfo(
						_partyManager.GetMainMemberArray(mainPartyIdx), _partyManager.GetSubMemberArray(mainPartyIdx));
					
					// On success, the player's party info is updated for the main party, and then
					// the sequence changes.
					_state = DispState.Max;
					SequenceManager.ChangeSequence(nextSeqName);
				}
				else
				{
					// チュートリアル中にエラーは許されない
					// チュートリアルへ戻し、タイトルへ帰還させる
					if(SequenceManager.IsTutorial())
					{
						// During the tutorial, any server error throws instead of showing a
						// dialog.
						throw new System.Exception("ReturnToTitle");
					}
					
					// The error text includes the numeric result code.
					string errStr = "[D61900]网络错误[-]\n队伍的设定失败。\n请再次设定。\n (Err:" + (int)res + ")";
					if(res == DP_RESULT.ERR_CARD_NOT_HAVE_CARDS)
					{
						errStr = "队伍的设定失败。\n\n成员不可为空。\n请再次设定。";
					}
					
					// 次シーケンスへ進ませない
					SequenceManager.SetErrorWindow(
						delegate(bool r){
							DebugUtils.Assert(this != null, "在Lambda演算中对象无效");	// リザルトを受け取る前の破棄チェック
							if(this == null)
							{
								return;
							}
							
							_state = _tmpState;
							if(_state == DispState.CharaInfo && _charaInfo != null)
							{
								_charaInfo.ResetStaticData();
							}
						}
						, errStr
						, "OK"
						, null
					);
				}
			},
			_partyManager.MainPartyIdx,	// メインパーティ
			_partyManager.setForm,		// 正式に編成変更したパーティメンバー
			_partyManager.setLocked,	// テンポラリからロックしたメンバー
			_partyManager.setUnlocked	// ロック解除したメンバー
		);
	}
}
