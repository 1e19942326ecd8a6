/*
 * Runs a screen with two modes: composing, where resource cards are fed into a chosen base card
 * for gold, and selling, where chosen cards are sold for gold and rings. The selection itself
 * lives in a PartyManager. ResetResourceList mirrors its compose resources into on-screen items,
 * and UpdateComposePanelState derives the gold cost, the notices and the compose button from those
 * items. _curPanel and _type together record which view is up, and they gate the Back key, Switch,
 * Info and exit handling. Compose and sell each go through a confirmation dialog and then a server
 * call, with DisableAllButtons holding input off until the callback restores it or changes
 * sequence.
 */
#define DISP_DEBUG_LOG

using UnityEngine;

using System.Collections;
using System.Collections.Generic;


public class SeqCompose : MonoBehaviour
{
	/// <summary>
	/// Cap on resource cards; when the selection in resource mode reaches exactly this value,
	/// Update turns the count text red and loops the warning animation.
	/// </summary>
	public static readonly int _maxComposeResourceNum = 10;
	/// <summary>
	/// Index of the chosen base card, or -1 for none; being static it outlives this component, so
	/// Start rebuilds the base card from it when it is 0 or more.
	/// </summary>
	public static long _baseCharaIdx = -1;
	
	public Camera _camera;
	public CardResourceManager _texManager;
	public GameObject _nullCommonDialog;
	public GameObject _nullCharaInfo;
	public GameObject _nullCardList;
	public PanelCardList _panelCardList;
	public SeqComposeTutorial _composeTutorial;
	
	public GameObject _rootPanelCompose;
	public GameObject _rootPanelSell;
	public ComposeBase _compBase;
	public UIDraggablePanel _panelResources;
	public UIGrid _nulResourceCard;
	
	public GameObject _spInfo;
	public UILabel _txtReqGoldVal;
	public UILabel _txtCurGoldVal;
	
	public UIButton _btnSwitch;
	public UISprite _switchLabel;
	public UIButton _btnMap;
	
	public UILabel _txtSellGoldVal;	// 合計売値用のラベル
	public UILabel _txtCurGoldVal_Sell;
	
	public UILabel _txtSellRingVal;	// 幸運リング
	public UILabel _txtCurRingVal;
	public UIButton _btnExecSell;
	
	public GameObject _nullSelNumInfo;
	public UILabel _txtSelectNum;
	public UIButton _btnDecideResource;
	public UILabel _txtSelectResource;
	public UIButton _btnSelResouce;
	public UIButton _btnExecCompose;
	
	/// <summary>
	/// Set when a compose or sale changed party membership; ExitSeqCompose then sends the parties
	/// to the server before switching sequence.
	/// </summary>
	private bool _isPartyMemberChanged;
	
	private PartyManager _partyManager;
	private CharaInfo _charaInfo;
	
	
	/// <summary>
	/// On-screen resource items in the same order as PartyManager's compose resources;
	/// ResetResourceList reuses, adds and destroys entries to keep both the same length.
	/// </summary>
	private List<ItemComposeResource> _resouceListItems;
	
	/// <summary>
	/// Which view has input: Compose is the main panel, CardList the card list, CardInfo the detail
	/// view, SendRequest from confirmation until the request returns, Error while the error window
	/// is up; Max is set on exit so no handler branch matches any more.
	/// </summary>
	private enum PanelState
	{
		Compose = 0,
		CardList,
		CardInfo,
		SendRequest,
		Error,
		
		Max
	}
	
	/// <summary>
	/// What the card list is being used for; Max means no list purpose, i.e. the main compose
	/// panel, and ShowCardInfo and OnClickExit use it to pick which panel to hide and restore.
	/// </summary>
	private enum ComposeType
	{
		Base = 0,
		Resource,
		Sell,
		Max
	}
	
	private PanelState _curPanel;
	private ComposeType _type;
	
	
	/// <summary>
	/// Static; UpdateComposePanelState resets it to false and then sets it when any reinforce
	/// resource with data is counted, and ClearComposeData clears it.
	/// </summary>
	public static bool _weaponReinforce = false;
	/// <summary>
	/// Gold needed for the current resources, recomputed by UpdateComposePanelState; _curGoldVal
	/// holds the player's money as last read by UpdateCurrentGoldVal.
	/// </summary>
	private int _reqGoldVal = 0;
	private int _curGoldVal = 0;
	
	// 売り払い用
	private int _curSellingVal = 0;
	/// <summary>
	/// Running totals of the selected cards' sell price and ring equivalence; both are zeroed when
	/// the sell panel opens and after a successful sale.
	/// </summary>
	private int _curRingEquivalence = 0;
	
	/// <summary>
	/// Set by RemoveResourceCard so that the next Update recomputes the compose panel once.
	/// </summary>
	private bool _updateComposeInfo = false;
	
	/// <summary>
	/// Sprite names for the switch button: _labelSell while the compose panel shows, _labelBack
	/// while a card list is up; Switch picks its sound effect by which one is showing.
	/// </summary>
	private readonly string _labelSell = "main_gui_icon_logo_16";
	private readonly string _labelBack = "main_gui_icon_logo_13";
	
	
	private void Awake()
	{
		
	}
	
	/// <summary>
	/// Order matters here: the card list must be initialised before DismissSellPanel and
	/// SetBaseCharacter touch it, and the base card is restored before BringComposePanel computes
	/// costs.
	/// </summary>
	private void Start()
	{
		SoundManager.GetBgmPlayer().Play("BGM_MENU");
		
		_partyManager = new PartyManager();
		_resouceListItems = new List<ItemComposeResource>();
		
		_charaInfo = null;
		_isPartyMemberChanged = false;
		
		_panelCardList.InitCardList(this.gameObject, _partyManager, PartyManager.ListType.Compose_Resource);
		_panelCardList.SetTweenEventReceiver( this.gameObject, "DoneTweenCharaList");
		_panelCardList.Dismiss();
		
		// Hides the sell UI and clears PartyManager compose state so the screen opens in compose
		// mode.
		DismissSellPanel();
		
		// Restores the base from the static index; if the player no longer owns that card, nothing
		// is restored, but the index itself is left unchanged.
		if(_baseCharaIdx >= 0)
		{
			CardInfo card = DataManager.user.player.GetCardInfoByIndex(_baseCharaIdx);
			if(card != null)
			{
				// Marks the card as the base in PartyManager before the base view shows it.
				_partyManager.ChangeTypeCompose(card, PartyManager.ComposeType.Base);
				SetBaseCharacter(card);
			}
		}
		  
		BringComposePanel();
		
		// チュートリアル開始
		if(SequenceManager.IsTutorial())
		{
			_composeTutorial.StartTutorial();
			
			// During the tutorial the switch and map buttons are locked, so the player can neither
			// change mode nor leave.
			_btnSwitch.isEnabled = false;
			_btnSwitch.UpdateColor(false, true);
			_btnMap.isEnabled = false;
			_btnMap.UpdateColor(false, true);
		}
	}
	
	private void Update()
	{
		// Back is handled only when no block flag is set and no transition is running.
		if(SequenceManager.IsAndroidBack() && !SequenceManager.GetBlockFlag() && 
			SequenceManager.GetTransitionState() == LoadingTransition.TransitionState.Max)
		{
			// BASE解説中はBackキーは無効
			if(_compBase.IsShowingFirstDesc())
			{
				// 何もしない
			}
			// パーティ編成の上でキャラリストがスライドインしているときはそれを出して終わる
			else if(_panelCardList.IsSortListIn())
			{
				_panelCardList.DismissSortPanel();
				return;
			}
			// パーティ編成のいずれかの場所で
			else if(_btnMap.isEnabled)
			{
				// Back leaves for the map only while the map button is enabled, so it is ignored
				// while DisableAllButtons holds it off and during the tutorial.
				SoundManager.GetSePlayer().PlaySE("SE_FIX");
				ExitSeqCompose("Map", TransitionType.FadeWait, false);
				return;
			}
		}
		
		// Deferred refresh requested by RemoveResourceCard, done once and then cleared.
		if(_updateComposeInfo)
		{
			UpdateComposePanelState();
			_updateComposeInfo = false;
		}
		
		// キャラ選択リスト上で、選択中のキャラ数表示
		if(_curPanel == PanelState.CardList)
		{
			// Resource mode shows the count against 10, e.g. 3 selected gives "3/10张"; other modes
			// show only the count.
			int selectNum = _panelCardList.GetSelectedCardNum();
			string numText = string.Empty;
			if(_type == ComposeType.Resource)
			{
				numText = selectNum.ToString() + "/10张\n";
			}
			else
			{
				numText = selectNum.ToString() + "张\n";
			}
			
			switch(_curPanel)
			{
			case PanelState.CardList:
				numText += "选择中";
				break;
			}
			
			_txtSelectNum.text = numText;
			
			
			bool isUpdateBtn = false;
			if(selectNum > 0)
			{
				isUpdateBtn = true;
				
				// チュートリアル中、選択が行われたら次へ
				if(SequenceManager.IsTutorial() && !_btnDecideResource.isEnabled)
				{
					// The decide button is enabled just below, so while it is shown this fires
					// once, on the frame the first card gets selected.
					_composeTutorial.OnTapGUI();
				}
			}
			
			// The decide button is active only in resource mode (set by BringCardListIn); it and
			// the switch button are enabled opposite to each other.
			if(_btnDecideResource.gameObject.activeSelf)
			{
				_btnDecideResource.isEnabled = isUpdateBtn;		
				
				_btnSwitch.isEnabled = !isUpdateBtn;	// 素材選択中はSEND BACKを無効化。逆もしかりで、SEND BACK選択中は素材決定を無効化
			}
			
			// At exactly the cap the warning animation is replayed whenever it stops and the text
			// turns red; below the cap the animation is stopped and rewound to frame 0.
			if(_type == ComposeType.Resource && selectNum == _maxComposeResourceNum)
			{
				if(_nullSelNumInfo.activeSelf && !_nullSelNumInfo.animation.isPlaying)
				{
					_nullSelNumInfo.animation.Play();
				}
				_txtSelectNum.color = Color.red;
			}
			else
			{
				if(_nullSelNumInfo.activeSelf && _nullSelNumInfo.animation.isPlaying)
				{
					_nullSelNumInfo.animation.Stop();
					_nullSelNumInfo.SampleAnimation(_nullSelNumInfo.animation.clip, 0.0f);
				}
				_txtSelectNum.color = Color.white;
			}
		}
	}
	
	/// <summary>
	/// Frees the detail view this screen created and stops the warning animation; the resource
	/// items are only dropped from the list here.
	/// </summary>
	private void OnDestroy()
	{
		if(_resouceListItems != null)
		{
			_resouceListItems.Clear();
		}
			
		if(_charaInfo != null)
		{
			_charaInfo.Destroy();
			_charaInfo = null;
		}
		
		if(_nullSelNumInfo != null)
		{
			_nullSelNumInfo.animation.Stop();
		}
	}
	
	
	/// <summary>
	/// A null card clears the base and all resources. Choosing a different card while a base is set
	/// first returns the old base to no compose role and drops all resources; choosing the same
	/// card again keeps them. Either way the view state returns to the compose panel, and the list
	/// slides out if it was in.
	/// </summary>
	public void SetBaseCharacter(CardInfo card)
	{
		DebugUtils.Log("Current: idx = " + _baseCharaIdx, eDebugLogLevel.Verbose);
		if(card == null)
		{
			_partyManager.ResetResourceList();
			ResetResourceList();
			_compBase.DisableItem();
			_baseCharaIdx = -1;
		}
		else
		{
			if(_baseCharaIdx >= 0 && _baseCharaIdx != card.idx)
			{
				CardInfo selectedCard = DataManager.user.player.GetCardInfoByIndex(_baseCharaIdx);
				_partyManager.ChangeTypeCompose(selectedCard, PartyManager.ComposeType.None);
				_partyManager.ResetResourceList();
				ResetResourceList();
			}
			
			DebugUtils.Log("SetBaseCharacter: idx = " + card.idx + ", id = " + card.ID, eDebugLogLevel.Verbose);
			
			// The card's role and slot in the main party are passed to the base view along with
			// the card.
			PartyManager.CharacterType type = _partyManager.GetCharaType(_partyManager.MainPartyIdx, card.idx);
			int index = _partyManager.GetMainPartyIdx(_partyManager.MainPartyIdx, card.idx);
			_compBase.SetCardInfo(card, type, index);
			_baseCharaIdx = card.idx;
		}
		
		// Resets the view state to the main compose panel.
		_curPanel = PanelState.Compose;
		_type = ComposeType.Max;
		
		// チュートリアル中、次へ
		if(SequenceManager.IsTutorial())
		{
			_composeTutorial.OnTapGUI();
		}
		
		// キャラリストが上がっていたら下げる
		if(_panelCardList.IsPanelIn())
		{
			// The list is dismissed inside a fade; its tween end calls DoneTweenCharaList, which
			// brings the compose panel back because _curPanel is no longer CardList.
			SequenceManager.StartTransition(TransitionType.FadeWait, delegate() {
				_panelCardList.Dismiss();
			});
		}
	}
	
	/// <summary>
	/// Does the same clearing as SetBaseCharacter(null), but does not advance the tutorial and does
	/// not change the old base's compose role in PartyManager.
	/// </summary>
	public void DeSelectBaseItem()
	{
		_partyManager.ResetResourceList();
		ResetResourceList();
		_compBase.DisableItem();
		_baseCharaIdx = -1;
		
		_curPanel = PanelState.Compose;
		_type = ComposeType.Max;
		
		// キャラリストが上がっていたら下げる
		if(_panelCardList.IsPanelIn())
		{
			SequenceManager.StartTransition(TransitionType.FadeWait, delegate() {
				_panelCardList.Dismiss();
			});
		}
	}
	
	
	/// <summary>
	/// Adds the card's price and rings to the running totals; e.g. cards worth 300 and 1200 show
	/// "+1,500G". The sell button turns on once the gold total is positive.
	/// </summary>
	public void SelectSellingCard(CardListItem item)
	{
		_curSellingVal += item.GetSellPrice();
		_curRingEquivalence += item.GetRingEquivarence();
		
		_txtSellGoldVal.text = "+" + _curSellingVal.ToString("#,0") + "G";
		
		_txtSellRingVal.text = "+" + _curRingEquivalence.ToString("#,0") + "个";
		
		if(_curSellingVal > 0)
		{
			_btnExecSell.isEnabled = true;
		}
	}
	
	/// <summary>
	/// Subtracts the same amounts, so select and deselect must come in pairs for each card; the
	/// sell button turns off when the gold total drops to zero or below.
	/// </summary>
	public void DeSelectSellingCard(CardListItem item)
	{
		_curSellingVal -= item.GetSellPrice();
		
		_curRingEquivalence -= item.GetRingEquivarence();
		
		_txtSellGoldVal.text = "+" + _curSellingVal.ToString("#,0") + "G";
		
		_txtSellRingVal.text = "+" + _curRingEquivalence.ToString("#,0") + "个";
		
		if(_curSellingVal <= 0)
		{
			_btnExecSell.isEnabled = false;
		}
	}
	
	/// <summary>
	/// The card index is not used; any resource card tap reopens the resource selection list.
	/// </summary>
	public void SelectResourceCard(long cardIdx)
	{
		SelectResource();
	}
	
	
	/// <summary>
	/// Shows the compose panel with the switch set to sell mode, refreshes the icons and layout of
	/// existing resource items, and recomputes gold and buttons at once, which makes any pending
	/// deferred refresh unnecessary.
	/// </summary>
	public void BringComposePanel()
	{
		_rootPanelCompose.SetActive(true);
		_btnSwitch.gameObject.SetActive(true);
		_btnSwitch.isEnabled = true;
		_switchLabel.spriteName = _labelSell;	// labelSell
		_switchLabel.MakePixelPerfect();
		
		if(_resouceListItems.Count > 0)
		{
			foreach(ItemComposeResource item in _resouceListItems)
			{
				item.SetCharaIcon();
			}
			// The grid is repositioned after the icons change so the items lay out again, then the
			// scroll panel returns to its start.
			_nulResourceCard.Reposition();
			_panelResources.ResetPosition();
		}
		
		UpdateComposePanelState();
		_updateComposeInfo = false;
	}
	
	public void DismissComposePanel()
	{
		_rootPanelCompose.SetActive(false);
	}
	
	
	/// <summary>
	/// Entering sell mode drops all compose state, including the base, the resources and the static
	/// base index, so returning to compose starts empty. The sell button starts disabled until a
	/// card with a positive price is chosen.
	/// </summary>
	public void BringSellPanel()
	{
		DebugUtils.Log("BringSellPanel()", eDebugLogLevel.Verbose);
		
		_rootPanelSell.SetActive(true);
		
		_partyManager.ResetComposeState();
		ResetResourceList();
		_compBase.DisableItem();
		_baseCharaIdx = -1;
		
		_panelCardList.CreateCardList(PartyManager.ListType.Selling, _partyManager.MainPartyIdx);
		_panelCardList.BringIn();
		
		_nullSelNumInfo.SetActive(true);
		// Sampling frame 0 puts the warning animation at its first frame without playing it.
		_nullSelNumInfo.SampleAnimation(_nullSelNumInfo.animation.clip, 0.0f);
		
		_curSellingVal = 0;
		_curRingEquivalence = 0;
		
		_txtSellGoldVal.text = "+0G";
		_txtSellRingVal.text = "+0个";
		UpdateCurrentGoldVal();
		
		_btnExecSell.gameObject.SetActive(true);
		_btnExecSell.isEnabled = false;
		
		_curPanel = PanelState.CardList;
		_type = ComposeType.Sell;
	}
	
	/// <summary>
	/// Also clears PartyManager compose state, which discards any sell selection. The switch button
	/// is hidden, and it reappears through BringComposePanel or DoneTweenCharaList.
	/// </summary>
	public void DismissSellPanel()
	{
		DebugUtils.Log("DismissSellPanel()", eDebugLogLevel.Verbose);
		
		_partyManager.ResetComposeState();
		_btnExecSell.gameObject.SetActive(false);
		_rootPanelSell.SetActive(false);
		_nullSelNumInfo.animation.Stop();
		_nullSelNumInfo.SampleAnimation(_nullSelNumInfo.animation.clip, 0.0f);
		_nullSelNumInfo.SetActive(false);
		
		_btnSwitch.gameObject.SetActive(false);
		
		_panelCardList.Dismiss();
		
		_curPanel = PanelState.Compose;
		_type = ComposeType.Max;
	}
	
	
	/// <summary>
	/// Resets the two static values that persist on the class; nothing in this class calls it.
	/// </summary>
	public static void ClearComposeData()
	{
		_baseCharaIdx = -1;
		_weaponReinforce = false;
	}
	
	
	/// <summary>
	/// Walks the resource items once to total the gold cost and gather flags, then sets the labels,
	/// compose button and notices, and finally forces the view state back to the compose panel.
	/// Character cards and non-weapon cards count toward the level-based cost, each evolve card
	/// adds its own cost, and reinforce cards add both a cost and a success rate.
	/// </summary>
	private void UpdateComposePanelState()
	{
		bool isComposeUp = DataManager.gameinfo.settings.compose_up;
		// _spInfo is shown when the game settings' compose_up flag is on.
		_spInfo.SetActive(isComposeUp);
		
		weaponParameter evoParam = null;
		
		// bestEvo keeps the highest single reinforce rate and reinRate the sum of all rates; the
		// success rate is later computed from the best rate plus the rest.
		float bestEvo = -1.0f;
		float reinRate = 0.0f;
		_reqGoldVal = 0;
		
		CardInfo baseCard = null;
		// A missing card is only logged, and baseCard stays null.
		if(_baseCharaIdx >= 0)
		{
			baseCard = DataManager.user.player.GetCardInfoByIndex(_baseCharaIdx);
			if(baseCard == null)
			{
				DebugUtils.Log("baseCardInfo == null!! idx = " + _baseCharaIdx, eDebugLogLevel.Verbose);
			}
		}
		
		int charaNum = 0;
		int weaponEvoNum = 0;
		bool isLimitBreak = false;
		_weaponReinforce = false;
		IEnumerator enumerator = _resouceListItems.GetEnumerator();
		while(enumerator.MoveNext())
		{
			ItemComposeResource item = (ItemComposeResource)enumerator.Current;
			CardInfo card = item.GetCardInfo();
			if(card != null)
			{
				if(card.type == CardType.Chara)
				{
					charaParameter baseCharaParam = DataManager.chara.get(baseCard.ID);
					// Limit break is flagged when a resource is the same character as the base and
					// the base is below its character's limit-break cap, e.g. a cap of 3 with the
					// base at 1.
					if(baseCard.ID == card.ID && baseCharaParam.limit_break > 0 &&
						baseCharaParam.limit_break > baseCard.limit_break)
					{
						isLimitBreak = true;
					}
					
					charaNum++;
				}
				else if(card.type == CardType.WeaponEvolve)
				{
					// Every evolve card adds its cost, but evoParam ends up as the target of the
					// last evolve card in the list.
					weaponEvolve evolution = DataManager.weapon.getEvolve(card.ID);
					
					evoParam = DataManager.weapon.get(evolution.evol_dst);
					_reqGoldVal += GetWeaponEvoReqGold(baseCard.rarity, evoParam);
				}
				else if(card.type == CardType.WeaponReinforce)
				{
					weaponReinforce reinforce = DataManager.weapon.getReinforce(card.ID);
					if(reinforce != null)
					{
						weaponParameter wepPara = DataManager.weapon.get(baseCard.weaponid);
						
						// A reinforce card whose type differs from the base weapon's type counts
						// at half rate, e.g. 0.4 becomes 0.2.
						float rate = reinforce.success_rate;
						if(reinforce.type != wepPara.type)
						{
							rate /= 2.0f;
						}
						reinRate += rate;
						
						if(bestEvo < rate)
						{
							bestEvo = rate;
						}
						
						DebugUtils.Log("WeaponRein.success_rate = " + rate, eDebugLogLevel.Verbose);
						
						_weaponReinforce = true;
						
						// Only reinforce cards with data are counted here; evolve cards add at
						// most one to the count, through evoParam below.
						weaponEvoNum++;
					}
				}
				else
				{
					charaNum++;
				}
			}
		}
		
		// Counts character-type cards and reinforce cards with data, plus one if any evolve card
		// was found; this count picks the button and notice branch below.
		int resourceNum = weaponEvoNum + charaNum;
		if(evoParam != null)
		{
			resourceNum++;
		}
		if(baseCard != null)
		{
			// Total = evolve costs + reinforce cost + base level × 100 × character count; e.g. a
			// level 20 base with 3 character resources adds 6,000.
			_reqGoldVal += GetWeaponReinReqGold(baseCard, weaponEvoNum, evoParam);
			
			_reqGoldVal += baseCard.lv * 100 * charaNum;
		}
		
		_txtReqGoldVal.text = _reqGoldVal.ToString("#,0") + "G";
		
		UpdateCurrentGoldVal();
		
		DebugUtils.Log("baseCardIdx = " + _baseCharaIdx + ", resouceNum = " + resourceNum, eDebugLogLevel.Verbose);
		
		bool isComposeExecutable = false;
		// Compose needs a nonzero cost, enough gold and a base, and it stays blocked while a
		// request is pending; SetComposeButtonState applies the same rule.
		if(_reqGoldVal > 0 &&
			_curGoldVal >= _reqGoldVal && _baseCharaIdx >= 0
			)
		{
			isComposeExecutable = (_curPanel != PanelState.SendRequest);
		}
		
		if(isComposeExecutable)
		{
			_btnExecCompose.isEnabled = true;
			_btnExecCompose.animation.Play();
		}
		else
		{
			_btnExecCompose.isEnabled = false;
			_btnExecCompose.animation.Stop();
			_btnExecCompose.gameObject.SampleAnimation(_btnExecCompose.animation.clip, 0.0f);
		}
		
		// With no resources, the select button is enabled only when a base exists, and both
		// notices are cleared.
		if(resourceNum == 0)
		{
			// 素材選択ボタンの操作有効無効切替
			if(baseCard != null)
			{
				if(_btnSelResouce.gameObject.activeSelf)
				{
					_btnSelResouce.isEnabled = true;
					_txtSelectResource.text = "选择素材";
				}
			}
			else
			{
				if(_btnSelResouce.gameObject.activeSelf)
				{
					_btnSelResouce.isEnabled = false;
					_txtSelectResource.text = "请先选择基础卡片\n";
				}
			}
			
			_compBase.SetLimitBreakNotice(false);
			_compBase.SetWeponUpNotice(false, false, 0.0f);
		}
		else if(baseCard != null)
		{
			_compBase.SetLimitBreakNotice(isLimitBreak);
			
			float successRate = 0.0f;
			if(_weaponReinforce)
			{
				// Subtracting the best rate passes the best and the rest separately;
				// GetWeaponSuccessRate adds them back, so the full sum is what gets scaled.
				reinRate -= bestEvo;
				successRate = GetWeaponSuccessRate(bestEvo, reinRate, baseCard, evoParam);
			}
			
			bool isWeaponEvo = (evoParam != null);
			_compBase.SetWeponUpNotice(isWeaponEvo, _weaponReinforce, successRate);
		}
		else
		{
			_compBase.SetLimitBreakNotice(false);
			_compBase.SetWeponUpNotice(false, false, 0.0f);
		}
		
		// Leaves the list view: hides the count warning and decide button, refreshes the card
		// count info, and returns the view state to the compose panel.
		_nullSelNumInfo.animation.Stop();
		_nullSelNumInfo.SampleAnimation(_nullSelNumInfo.animation.clip, 0.0f);
		_nullSelNumInfo.SetActive(false);
		_btnDecideResource.gameObject.SetActive(false);
		
		_panelCardList.SetCardNumInfo();
		
		_curPanel = PanelState.Compose;
		_type = ComposeType.Max;
	}
	
	/// <summary>
	/// Cost = base rarity × (target rank − 1) × 5000; e.g. rarity 3 going to rank 4 costs 3 × 3 ×
	/// 5000 = 45,000, and a target of rank 1 costs nothing.
	/// </summary>
	private int GetWeaponEvoReqGold(int baseRarity, weaponParameter evoPara)
	{
		int reqGold = baseRarity * (evoPara.rank - 1) * 5000;
		DebugUtils.Log("WeaponEvo Cost = " + reqGold + ", charaRarity = " + baseRarity + ", evoRank = " + evoPara.rank, eDebugLogLevel.Verbose);
		return reqGold;
	}
	
	/// <summary>
	/// Cost = base rarity × (stat sum × 50 + 100) × reinforce count, where the stat sum adds the
	/// weapon's attack, critical and guard, each first clamped to 0 and the evolve target's max
	/// when a target is given. E.g. rarity 2, stats 5+3+2 = 10, two cards: 2 × 600 × 2 = 2,400; no
	/// reinforce cards cost 0.
	/// </summary>
	private int GetWeaponReinReqGold(CardInfo baseCard, int reinNum, weaponParameter evoPara)
	{
		int attackSum = 0;
		if(evoPara != null)
		{
			attackSum += Mathf.Clamp(baseCard.weaponAttack, 0, evoPara.attackMax);
			attackSum += Mathf.Clamp(baseCard.weaponCritical, 0, evoPara.criticalMax);
			attackSum += Mathf.Clamp(baseCard.weaponGuard, 0, evoPara.guardMax);
		}
		else
		{
			attackSum = baseCard.weaponAttack + baseCard.weaponCritical + baseCard.weaponGuard;
		}
		
		
		int reqGold = baseCard.rarity * (attackSum * 50 + 100) * reinNum;
		return reqGold;
	}
	
	/// <summary>
	/// Uses the same stat sum as the cost to pick a difficulty factor: below 10 gives 1.0, below 20
	/// gives 0.8, below 30 gives 0.6, below 40 gives 0.3, below 50 gives 0.2, and otherwise 0.1.
	/// E.g. a best rate of 0.5 and rest of 0.3 with a sum of 25 give 0.8 × 0.6 = 0.48.
	/// </summary>
	private float GetWeaponSuccessRate(float maxRate, float totalRate, CardInfo baseCard, weaponParameter evoPara)
	{
		DebugUtils.Log("GetWeaponSuccessRate: maxRate = " + maxRate + ", totalRate = " + totalRate, eDebugLogLevel.Verbose);
		
		int attackSum = 0;
		if(evoPara != null)
		{
			attackSum += Mathf.Clamp(baseCard.weaponAttack, 0, evoPara.attackMax);
			attackSum += Mathf.Clamp(baseCard.weaponCritical, 0, evoPara.criticalMax);
			attackSum += Mathf.Clamp(baseCard.weaponGuard, 0, evoPara.guardMax);
		}
		else
		{
			attackSum = baseCard.weaponAttack + baseCard.weaponCritical + baseCard.weaponGuard;
		}
		
		float diffRate = 0.0f;
		if(attackSum < 10)
		{
			diffRate = 1.0f;
		}
		else if(attackSum < 20)
		{
			diffRate = 0.8f;
		}
		else if(attackSum < 30)
		{
			diffRate = 0.6f;
		}
		else if(attackSum < 40)
		{
			diffRate = 0.3f;
		}
		else if(attackSum < 50)
		{
			diffRate = 0.2f;
		}
		else
		{
			diffRate = 0.1f;
		}
		
		DebugUtils.Log("Success Difficulty = " + diffRate.ToString(), eDebugLogLevel.Verbose);
		
		return (maxRate + totalRate) * diffRate;
	}
	
	
	/// <summary>
	/// Rebuilds the list for base selection and slides it in; the list type read first is only
	/// logged.
	/// </summary>
	private void SelectBase()
	{
		DebugUtils.Log("ComposeManager.SelectBase()", eDebugLogLevel.Verbose);
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		
		PartyManager.ListType type = _panelCardList.GetCurrentListType();
		DebugUtils.Log("CardListType = " + type.ToString(), eDebugLogLevel.Verbose);
		
		// とりあえず毎回リストの再作成を行う
		_panelCardList.CreateCardList(PartyManager.ListType.Compose_Base, _partyManager.MainPartyIdx);
		
		_type = ComposeType.Base;

		// チュートリアル中、次へ
		if(SequenceManager.IsTutorial() )
		{
			_composeTutorial.OnTapGUI();
		}
		
		BringCardListIn();
	}
	
	/// <summary>
	/// Rebuilds the list for resource selection and slides it in after scrolling the resource strip
	/// back to its start.
	/// </summary>
	private void SelectResource()
	{
		DebugUtils.Log("ComposeManager.SelectResource()", eDebugLogLevel.Verbose);
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		
		_panelResources.ResetPosition();
		
		PartyManager.ListType type = _panelCardList.GetCurrentListType();
		DebugUtils.Log("CardListType = " + type.ToString(), eDebugLogLevel.Verbose);
		
		// とりあえず毎回リストの再作成を行う
		_panelCardList.CreateCardList(PartyManager.ListType.Compose_Resource, _partyManager.MainPartyIdx);
		
		_type = ComposeType.Resource;

		// チュートリアル中、次へ
		if(SequenceManager.IsTutorial() )
		{
			_composeTutorial.OnTapGUI();
		}
		
		BringCardListIn();
	}
	
	/// <summary>
	/// Sets the CardList state at once, then under a fade shows the decide button for resources and
	/// the count panel for resources or sell, hides the compose panel and brings in the list. The
	/// list's tween end reaches DoneTweenCharaList, which turns the switch into a back button.
	/// </summary>
	private void BringCardListIn()
	{
		_curPanel = PanelState.CardList;
		_btnSwitch.gameObject.SetActive(false);
		
		SequenceManager.StartTransition(TransitionType.Fade, delegate() {
			DebugUtils.Log("BringCardListIn() _type = " + _type.ToString(), eDebugLogLevel.Verbose);
			
			// 素材選択ボタンはリソース選択時のみON表示
			if(_type == ComposeType.Resource)
			{
				_btnDecideResource.gameObject.SetActive(true);
			}
			
			if(_type == ComposeType.Resource || _type == ComposeType.Sell)
			{
				_nullSelNumInfo.SetActive(true);
				_nullSelNumInfo.SampleAnimation(_nullSelNumInfo.animation.clip, 0.0f);
			}
			
			DismissComposePanel();
			_panelCardList.BringIn();
		});
	}
	
	
	/// <summary>
	/// Builds the material index array and the result-screen data from the resource items, then
	/// opens a dialog. Level max, more than one evolve card or an already maxed weapon gives an
	/// OK-only warning whose OK just restores the buttons; otherwise a confirmation whose OK sends
	/// the compose request.
	/// </summary>
	private void Execute()
	{
		DebugUtils.Log("SeqCompose.Execute()", eDebugLogLevel.Verbose);
		
		int resourceNum = _resouceListItems.Count;
		if(resourceNum == 0 || _baseCharaIdx < 0)
		{
			return;
		}
		
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		
		// The buttons stay disabled until the dialog or request callback re-enables them.
		DisableAllButtons(true);
		
		
		
		bool isLvMax = false;
		
		CardInfo baseCard = _compBase.GetCardInfo();
		charaParameter baseCharaParam = DataManager.chara.get(baseCard.ID);
		// True when the base is at its current max level; a same-character limit-break resource
		// clears it, so later character resources no longer flag level max.
		bool isBaseMaxLevelWhenComposing = (baseCard.lv == baseCard.maxlv_now);
		
		weaponParameter currentParam = null;
		
		bool isRareOrOver = false;
		bool isResWeapon = false;
		
		int weaponEvoNum = 0;
		int weaponReinNum = 0;
		bool isWeaponMax = false;
		bool isLowerLevEvo = false;
		
		weaponParameter evoParam = null;
		
		long[] materials = new long[resourceNum];
		// The count and each item's rarity are stored in SeqComposeResult's static fields before
		// the ComposeResult sequence is entered.
		SeqComposeResult._resourceCharaNum = resourceNum;
		int resIdx = 0;
		IEnumerator enumerator = _resouceListItems.GetEnumerator();
		while(enumerator.MoveNext())
		{
			ItemComposeResource item = (ItemComposeResource)enumerator.Current;
			
			// リソースに武器進化or強化が含まれていたらON
			if(item.GetCardType() == CardType.WeaponEvolve || item.GetCardType() == CardType.WeaponReinforce)
			{
				isResWeapon = true;
				
				if(item.GetCardType() == CardType.WeaponEvolve)
				{
					weaponEvoNum++;
					
					// Only the first evolve card sets evoParam; isLowerLevEvo flags a target rank
					// below the current weapon's rank.
					if(evoParam == null)
					{
						weaponEvolve evolution = DataManager.weapon.getEvolve(item.GetCardID());
					
						evoParam = DataManager.weapon.get(evolution.evol_dst);
						currentParam = DataManager.weapon.get(baseCard.weaponid);
						if(currentParam.rank > evoParam.rank)
						{
							isLowerLevEvo = true;
						}
					}
				}
				else
				{
					weaponReinNum++;
				}
			}
			else if(item.GetCardInfo().ID == baseCard.ID && baseCharaParam.limit_break > 0 &&
				baseCharaParam.limit_break > baseCard.limit_break)
			{
				// Item order matters: earlier items may already have set isLvMax, which is cleared
				// here, and items after this one see the base as not at max.
				isBaseMaxLevelWhenComposing = false;
				isLvMax = false;
			}
			else if(isBaseMaxLevelWhenComposing)
			{
				isLvMax = true;
			}
			
			// リソースID一覧を作成
			materials[resIdx] = item.GetCardInfo().idx;
			
			// レアリティ
			int rarity = item.GetRarity();
			SeqComposeResult._resourceCharaRarity[resIdx] = rarity;
			// Any rarity above 2 adds the rare-card warning to the dialog.
			if(rarity > 2)
			{
				isRareOrOver = true;
			}
			
			resIdx++;
		}
		
		
		// The max check uses the first evolve card's target when there is one, otherwise the
		// current weapon; all three stats at or above their caps blocks reinforcing.
		if(weaponReinNum > 0)
		{
			if(evoParam == null || weaponEvoNum == 0)
			{
				evoParam = DataManager.weapon.get(baseCard.weaponid);
			}
			
			if(baseCard.weaponAttack >= evoParam.attackMax &&
				baseCard.weaponGuard >= evoParam.guardMax &&
				baseCard.weaponCritical >= evoParam.criticalMax)
			{
				isWeaponMax = true;
			}
		}
		
		string message = string.Empty;
		bool isCancellable = true;
		string okText = "是";
		
		PanelCommonDialog.TitleType titleType = PanelCommonDialog.TitleType.None;
		string titleTexKey = string.Empty;
		// The warnings are checked in this order, so only the first one that applies is shown.
		if(isLvMax)
		{
			message = "已达到最高等级，因此无法合成。";
			if(isResWeapon)
			{
				message += "\n\n";
			    message += NGUIFontColorTag.red +  "在进行武器强化／武器进化之前，\n";
				message += "请先从素材栏中将角色卡片移除。[-]";
			}
			okText = "OK";
			isCancellable = false;
			
			titleType = PanelCommonDialog.TitleType.Texture;
			titleTexKey = "com_gui_Caption_Caution";
		}
		else if(weaponEvoNum > 1)
		{
			message = NGUIFontColorTag.red + "能使复数武器进化的卡片，\n";
			message += "不得选择。[-]\n\n";
			message += "进行武器进化时，\n";
			message += "请只选择1张。";
			okText = "OK";
			isCancellable = false;
			titleType = PanelCommonDialog.TitleType.Texture;
			titleTexKey = "com_gui_Caption_Caution";
		}
		else if(isWeaponMax)
		{
			message = "武器参数已为最高，\n";
			message += "因此无法强化！";
			okText = "OK";
			isCancellable = false;
			titleType = PanelCommonDialog.TitleType.Texture;
			titleTexKey = "com_gui_Caption_Caution";
		}
		else
		{
			message = "进行合成。\n";
			
			message += "消耗金币：" + NGUIFontColorTag.red + _reqGoldVal.ToString("#,0") + "G[-]\n\n";
			
			if(isRareOrOver)
			{
				message += NGUIFontColorTag.red + "素材中包含稀有级以上的卡片！[-]\n\n";
				
				titleType = PanelCommonDialog.TitleType.Texture;
				titleTexKey = "com_gui_Caption_Caution";
			}
			
			if(isLowerLevEvo)
			{
				message += NGUIFontColorTag.red + "进化后的武器，\n会低于目前的等级！[-]\n\n";
				
				titleType = PanelCommonDialog.TitleType.Texture;
				titleTexKey = "com_gui_Caption_Caution";
			}
			
			message += "没问题吗？";
		}
		
		// During the tutorial the dialog cannot be cancelled.
		if(SequenceManager.IsTutorial() )
		{
			_composeTutorial.OnTapGUI();
			isCancellable = false;  // チュートリアル中のときはキャンセル不可にする
		}
		
		// SendRequest keeps the compose button from being re-enabled while the dialog is open.
		_curPanel = PanelState.SendRequest;

		GameObject param = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
		param.name = "Panel_Common";
		
		PanelCommonDialog dialog = param.GetComponent<PanelCommonDialog>();
		// The callback may run after this component is destroyed; Unity's == null is true for
		// destroyed objects, so it returns early then.
		dialog.SetCommonDialog(delegate(bool ret) {
			DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
			if(this == null)
			{
				return;
			}
			
			dialog.Dismiss(true);
			dialog = null;
			
			if(ret)
			{
				SoundManager.GetSePlayer().PlaySE("SE_FIX");
				// Warning dialogs end here without sending anything.
				if(isLvMax || weaponEvoNum > 1 || isWeaponMax)
				{
					_curPanel = PanelState.Compose;
					DisableAllButtons(false);
				}
				else
				{
					ExecCompose(materials);
				}
			}
			else
			{
				SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
				_curPanel = PanelState.Compose;
				DisableAllButtons(false);
			}
		}, titleType, titleTexKey, message, true, isCancellable);
		
		dialog.SetOKButtonTxt(okText);
		
		if(isCancellable)
		{
			dialog.SetCancelButtonTxt("否");
		}
	}
	
	/// <summary>
	/// Sends the base index and materials. On success it removes the used resources from
	/// PartyManager, records any party change and leaves for ComposeResult. On failure, in the
	/// tutorial it throws an exception with the message "ReturnToTitle"; otherwise an error window
	/// returns to the compose state when it is closed.
	/// </summary>
	private void ExecCompose(long[] materials)
	{
		//合成ボタンを押した時点でチュートリアルは終了する
		if( SequenceManager.IsTutorial() )
		{
			_composeTutorial.OnTapGUI();
		}
		
		DebugUtils.Log("BaseIdx = " + _baseCharaIdx, eDebugLogLevel.Verbose);
		
		// 通信アイコン表示開始
		SequenceManager.ShowProgressIcon(true);
		
		DataManager.accessor.execCompose(
			delegate(DP_RESULT result){
				// 通信アイコン表示終了
				SequenceManager.ShowProgressIcon(false);
				
				if(result == DP_RESULT.OK)
				{
					_partyManager.RemoveComposedCards(PartyManager.ComposeType.Resource);
					if(_partyManager.IsPartyMemberChanged())
					{
						_isPartyMemberChanged = true;
						_partyManager.ClearChangedFlgParty();
					}
					
					ExitSeqCompose("ComposeResult", TransitionType.FadeWait, true);
				}
				else
				{
					// 実行に失敗した場合
					// チュートリアル中は察してもらう
					if( SequenceManager.IsTutorial() )
					{
						throw new System.Exception("ReturnToTitle");
					}
					
					SequenceManager.SetErrorWindow(delegate(bool res) {
						DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
						if(this == null)
						{
							return;
						}
						
						_curPanel = PanelState.Compose;
						DisableAllButtons(false);
					}, "因发生错误，故无法合成。\n (Err:" + (int)result + ")", "OK");
					// Error holds the state until the error window is closed.
					_curPanel = PanelState.Error;
				}
			},
			_baseCharaIdx,
			materials
		);
	}
	
	/// <summary>
	/// Does nothing without selected sell cards; otherwise builds the index list, flags any rarity
	/// above 2, and asks for confirmation showing the gold total and, when positive, the ring
	/// total. Cancel returns to the card list.
	/// </summary>
	private void Sell()
	{
		PartyManager.MemberData[] cards = _partyManager.GetSellingCards();
		if(cards == null || cards.Length == 0)
		{
			return;
		}
		
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		
		DisableAllButtons(true);
		
		bool isRareOrOver = false;
		long[] soldList = new long[cards.Length];
		for(int i = 0; i < soldList.Length; i++)
		{
			soldList[i] = cards[i]._cardInfo.idx;
			
			if(cards[i].GetRarity() > 2)
			{
				isRareOrOver = true;
			}
		}
		
		string msg = string.Empty;
		
		PanelCommonDialog.TitleType titleType = PanelCommonDialog.TitleType.None;
		string titleTexKey = string.Empty;
		msg += "交易额：" + NGUIFontColorTag.green + _curSellingVal.ToString("#,0") + "G[-]\n";
		if(_curRingEquivalence > 0)
		{
			msg += "获得幸运戒指：" + NGUIFontColorTag.green + _curRingEquivalence.ToString("#,0") + "个[-]\n";
		}
		msg += "\n";
		
		if(isRareOrOver)
		{
			msg += NGUIFontColorTag.red + "包含有稀有级以上的卡片！[-]\n\n";
			
			titleType = PanelCommonDialog.TitleType.Texture;
			titleTexKey = "com_gui_Caption_Caution";
		}
		
		msg += "没问题吗？";
		
		GameObject param = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
		PanelCommonDialog dialog = param.GetComponent<PanelCommonDialog>();
		dialog.SetCommonDialog(delegate(bool ret) {
			DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
			if(this == null)
			{
				return;
			}
			
			dialog.Dismiss(true);
			dialog = null;
			
			if(ret)
			{
				SoundManager.GetSePlayer().PlaySE("SE_FIX");
				
				ExecSell(soldList);
			}
			else
			{
				SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
				
				_curPanel = PanelState.CardList;
				
				DisableAllButtons(false);
			}
		}, titleType, titleTexKey, msg, true, true);
		
		dialog.SetOKButtonTxt("是");
		dialog.SetCancelButtonTxt("否");
	}
	
	/// <summary>
	/// On success the totals are zeroed, gold is reread, sold cards are removed and the sell list
	/// is rebuilt, and a ring dialog is shown if rings were gained; the buttons come back when that
	/// dialog closes, or at once. A negative result throws; other failures show an error window.
	/// </summary>
	private void ExecSell(long[] soldList)
	{
		// 通信アイコン表示開始
		SequenceManager.ShowProgressIcon(true);
		
		_curPanel = PanelState.SendRequest;
		DataManager.accessor.sellCard(
			delegate(DP_RESULT result){
				// 通信アイコン表示終了
				SequenceManager.ShowProgressIcon(false);
				DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
				if(this == null)
				{
					return;
				}
				
				if(result == DP_RESULT.OK)
				{
					_curSellingVal = 0;
					// The ring total is copied before the reset so the dialog can still show it.
					int gotRingNum = _curRingEquivalence;
					_curRingEquivalence = 0;
					
					_txtSellGoldVal.text = "+0G";
					_txtSellRingVal.text = "+0个";
					UpdateCurrentGoldVal();
					
					_partyManager.RemoveComposedCards(PartyManager.ComposeType.Sell);
					if(_partyManager.IsPartyMemberChanged())
					{
						_isPartyMemberChanged = true;
						_partyManager.ClearChangedFlgParty();
					}
					
					
					// The sell list is rebuilt so sold cards vanish, then textures and count info
					// are refreshed.
					_panelCardList.CreateCardList(PartyManager.ListType.Selling, _partyManager.MainPartyIdx);
					_panelCardList.SetCardTex();
					_panelCardList.SetCardNumInfo();
					
					if(gotRingNum > 0)
					{
						GameObject param = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
						PanelCommonDialog dialog = param.GetComponent<PanelCommonDialog>();
						dialog.SetCommonDialog(delegate(bool ret) {
							DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
							if(this == null)
							{
								return;
							}
							
							SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
							
							dialog.Dismiss(true);
							dialog = null;
							
							DisableAllButtons(false);
							_curPanel = PanelState.CardList;
						},PanelCommonDialog.TitleType.SimpleTexture, "2D/Texture/Common/banner_GetFortuneRing", "获得幸运戒指共\n" + NGUIFontColorTag.green + gotRingNum.ToString("#,0") + "个[-]！", true, false);
					}
					else
					{
						DisableAllButtons(false);
						_curPanel = PanelState.CardList;
					}
				}
				else
				{
					// 実行に失敗した場合
					// エラーが検知された場合はタイトルに戻る
					if(result < 0)
					{
						throw new System.Exception("ReturnToTitle");
					}
					
					SequenceManager.SetErrorWindow(delegate(bool res) {
						DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
						if(this == null)
						{
							return;
						}
						
						DisableAllButtons(false);
						_curPanel = PanelState.CardList;
					}, "【エラー】\n无法卖出！", "OK");
					_curPanel = PanelState.Error;
				}
			},
			soldList
		);
	}
	
	/// <summary>
	/// Disabling turns off switch, map, compose (rewinding its animation) and sell. Enabling turns
	/// on switch and map, but it recomputes compose and sell from the current state rather than
	/// forcing them on.
	/// </summary>
	private void DisableAllButtons(bool disable)
	{
		_btnSwitch.isEnabled = !disable;
		_btnMap.isEnabled = !disable;
		
		if(disable)
		{
			_btnExecCompose.isEnabled = false;
			_btnExecCompose.animation.Stop();
			_btnExecCompose.gameObject.SampleAnimation(_btnExecCompose.animation.clip, 0.0f);
			
			_btnExecSell.isEnabled = false;
		}
		else
		{
			SetComposeButtonState();
			SetSellButtonState();
		}
	}
	
	private void SetComposeButtonState()
	{
		bool isExecutable = false;
		
		// Same rule as in UpdateComposePanelState.
		if(_reqGoldVal > 0 && _curGoldVal >= _reqGoldVal && _baseCharaIdx >= 0)
		{
			isExecutable = (_curPanel != PanelState.SendRequest);
		}
		
		if(isExecutable)
		{
			_btnExecCompose.isEnabled = true;
			_btnExecCompose.animation.Play();
		}
		else
		{
			_btnExecCompose.isEnabled = false;
			_btnExecCompose.animation.Stop();
			_btnExecCompose.gameObject.SampleAnimation(_btnExecCompose.animation.clip, 0.0f);
		}
	}
	
	private void SetSellButtonState()
	{
		// Here sell is enabled by the selection count, while SelectSellingCard and
		// DeSelectSellingCard go by the gold total.
		int num = _panelCardList.GetSelectedCardNum();
		if(num > 0)
		{
			_btnExecSell.isEnabled = true;
		}
		else
		{
			_btnExecSell.isEnabled = false;
		}
	}
	
	/// <summary>
	/// Rereads money from player data into both gold labels; the ring count shown comes from entry
	/// 13 of the player's item array.
	/// </summary>
	private void UpdateCurrentGoldVal()
	{
		_curGoldVal = DataManager.user.player.money;
		_txtCurGoldVal.text = _curGoldVal.ToString("#,0") + "G";
		
		_txtCurGoldVal_Sell.text = _curGoldVal.ToString("#,0") + "G";
		
		int gotRingNum = DataManager.user.player.item[13];
		_txtCurRingVal.text = gotRingNum.ToString("#,0") + "个";
	}
	
	
	/// <summary>
	/// Creates the detail view once and keeps it in _charaInfo for reuse; if the prefab has no
	/// CharaInfo, nothing is shown. Hides the panel that matches _type, and OnClickExit restores
	/// that same panel.
	/// </summary>
	public void ShowCardInfo(CardInfo card)
	{
		if(_charaInfo == null)
		{
			GameObject param = NGUITools.AddChild(_nullCharaInfo, Resources.Load("2D/Prefab/Party/UI_Root_CharaInfo") as GameObject);
			param.name = "UI_Root_CharaInfo";
			
			// Passing true also finds a CharaInfo on inactive children.
			CharaInfo[] info = param.GetComponentsInChildren<CharaInfo>(true);
			if(info != null && info.Length > 0)
			{
				_charaInfo = info[0];
				_charaInfo.Initialize(_camera, this.gameObject, CharaInfo.SideMenuType.Compose);
			}
			else
			{
				_charaInfo = null;
				return;
			}
		}
		
		// SEND BACK, SEND CARD, COMPOSEのどの状態かを判定し一時的に見えなくする
		if(_type == ComposeType.Max)
		{
			DismissComposePanel();
		}
		else if(_type == ComposeType.Sell)
		{
			_rootPanelSell.SetActive(false);
		}
		else
		{
			_nullCardList.SetActive(false);
		}
		
		_charaInfo.Show(card);
		
		_curPanel = PanelState.CardInfo;
	}
	
	
	// 合成/売却画面の切り替え
	private void Switch()
	{
		DebugUtils.Log("Switch(): _curPanel = " + _curPanel.ToString() + ", _type = " + _type.ToString(), eDebugLogLevel.Verbose);
		
		// From the compose panel it fades into sell mode; from a card list it either rebuilds the
		// resource items or leaves sell mode, then returns to compose. In any other state it only
		// hides the switch button.
		if(_switchLabel.spriteName == _labelBack)
		{
			SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
		}
		else
		{
			SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		}
		
		_btnSwitch.gameObject.SetActive(false);
		switch(_curPanel)
		{
		case PanelState.Compose:
			SequenceManager.StartTransition(TransitionType.FadeWait, delegate() {
				DismissComposePanel();
				BringSellPanel();
			});
			break;
			
		case PanelState.CardList:
			if(_type == ComposeType.Resource)
			{
				// Rebuilds the resource items from PartyManager's current compose resources.
				ResetResourceList();
			}
			else if(_type == ComposeType.Sell)
			{
				DismissSellPanel();
			}
			
			_curPanel = PanelState.Compose;
			_type = ComposeType.Max;
			_nullSelNumInfo.animation.Stop();
			_nullSelNumInfo.SampleAnimation(_nullSelNumInfo.animation.clip, 0.0f);
			_nullSelNumInfo.SetActive(false);
			_btnDecideResource.gameObject.SetActive(false);
			_btnSwitch.gameObject.SetActive(false);
			
			SequenceManager.StartTransition(TransitionType.FadeWait, delegate() {
				_panelCardList.Dismiss();
			});
			break;
		}
	}
	
	
	/// <summary>
	/// Sets state Max so no panel handler reacts, disables the buttons, and first saves the party
	/// formation if a compose or sale changed it. The sequence change, and the optional BGM fade,
	/// happen after that save returns, whatever its result.
	/// </summary>
	private void ExitSeqCompose(string nextSeqName, TransitionType transType, bool stopBGM)
	{
		_curPanel = PanelState.Max;
		
		DisableAllButtons(true);
		
		if(_isPartyMemberChanged)
		{
			SequenceManager.ShowProgressIcon(true);
			
			DataManager.accessor.setParties(
				delegate(DP_RESULT result)
				{
					SequenceManager.ShowProgressIcon(false);
					DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
					if(this == null)
					{
						return;
					}
					
					if(stopBGM)
					{
						SoundManager.GetBgmPlayer().FadeOut(0.5f);
					}
					
					SequenceManager.ChangeSequence(nextSeqName, transType);
				},
				_partyManager.MainPartyIdx,
				_partyManager.setForm,
				null,
				null
			);
		}
		else
		{
			if(stopBGM)
			{
				SoundManager.GetBgmPlayer().FadeOut(0.5f);
			}
			
			SequenceManager.ChangeSequence(nextSeqName, transType);
		}
	}
	
	
	/// <summary>
	/// Acts only from the detail view, restoring the panel ShowCardInfo hid according to _type.
	/// </summary>
	private void OnClickExit()
	{
		if(_curPanel != PanelState.CardInfo)
		{
			return;
		}
		
		if(_type == ComposeType.Max)
		{
			BringComposePanel();
			_curPanel = PanelState.Compose;
		}
		else if(_type == ComposeType.Sell)
		{
			_rootPanelSell.SetActive(true);
			_curPanel = PanelState.CardList;
		}
		else
		{
			_nullCardList.SetActive(true);
			_curPanel = PanelState.CardList;
		}
	}
	
	/// <summary>
	/// No sound is played when leaving from the detail view.
	/// </summary>
	private void OnClickMap()
	{
		if(_curPanel != PanelState.CardInfo)
		{
			SoundManager.GetSePlayer().PlaySE("SE_FIX");
		}
			
		ExitSeqCompose("Map", TransitionType.FadeWait, false);
	}
	
	private void OnClickGo()
	{
		ExitSeqCompose("Map", TransitionType.FadeWait, false);
	}
	
	/// <summary>
	/// Confirms the list choices: rebuilds the resource items, resets the view state and dismisses
	/// the list under a fade. DoneTweenCharaList then brings back the compose panel, which
	/// recomputes the cost.
	/// </summary>
	private void DecideResources()
	{
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		
		ResetResourceList();
		
		_curPanel = PanelState.Compose;
		_type = ComposeType.Max;
		_nullSelNumInfo.animation.Stop();
		_nullSelNumInfo.SampleAnimation(_nullSelNumInfo.animation.clip, 0.0f);
		_nullSelNumInfo.SetActive(false);
		_btnDecideResource.gameObject.SetActive(false);
		_btnSwitch.gameObject.SetActive(false);
		
		if( SequenceManager.IsTutorial() )
		{
			_composeTutorial.OnTapGUI();
		}
		
		SequenceManager.StartTransition(TransitionType.FadeWait, delegate() {
			_panelCardList.Dismiss();
		});
	}
	
	/// <summary>
	/// Makes _resouceListItems match PartyManager's resources: existing items are reused in order,
	/// extra ones are created from the prefab, and surplus ones are destroyed from the end backward
	/// so RemoveAt keeps the indexes valid. E.g. with 5 old items and 3 resources, items 0 to 2 are
	/// updated and items 4 then 3 are removed.
	/// </summary>
	private void ResetResourceList()
	{
		_texManager.UnloadResouces(0);
		
		PartyManager.MemberData[] resources = _partyManager.GetComposeResources();
		int resourceNum = 0;
		if(resources != null)
		{
			resourceNum = resources.Length;
		}
		
		DebugUtils.Log("DecideResources: itemNum = " + resourceNum, eDebugLogLevel.Verbose);
		
		// 素材リストを作成
		int oldItemCount = _resouceListItems.Count;
		ItemComposeResource listItem = null;
		for(int i = 0; i < resourceNum; i++)
		{
			if(i >= oldItemCount)
			{
				GameObject param = NGUITools.AddChild(_nulResourceCard.gameObject, Resources.Load("2D/Prefab/Compose/ResourceListItem") as GameObject);
				// Names use a zero-padded index, e.g. ResourceListItem_007.
				param.name = string.Format("ResourceListItem_{0:D3}", i);
				
				listItem = param.GetComponent<ItemComposeResource>();
				listItem.Initialize(_texManager, this, resources[i]);
				_resouceListItems.Add(listItem);
			}
			else
			{
				listItem = _resouceListItems[i];
				listItem.SetResourceInfo(resources[i]);
			}
		}
		
		// 前回リストに含まれていたけど、今回の素材選択には含まれてないものを切り離す
		for(int i = oldItemCount - 1; i >= resourceNum; i--)
		{
			_resouceListItems[i].gameObject.SetActive(false);
			NGUITools.Destroy(_resouceListItems[i].gameObject);
			_resouceListItems.RemoveAt(i);
		}
	}
	
	/// <summary>
	/// Clears the card's compose role and rebuilds the items at once, but leaves the gold and
	/// button refresh to the next Update through _updateComposeInfo.
	/// </summary>
	public void RemoveResourceCard(long cardIndex)
	{
		CardInfo card = DataManager.user.player.GetCardInfoByIndex(cardIndex);
		
		_partyManager.ChangeTypeCompose(card, PartyManager.ComposeType.None);
		
		ResetResourceList();
		
		if(_resouceListItems.Count > 0)
		{
			foreach(ItemComposeResource item in _resouceListItems)
			{
				item.SetCharaIcon();
			}
			_nulResourceCard.Reposition();
			_panelResources.ResetPosition();
		}
		
		_updateComposeInfo = true;
	}
	
	/// <summary>
	/// Shows the base card's detail under a fade; the base index is read when the fade callback
	/// runs.
	/// </summary>
	private void Info()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		
		SequenceManager.StartTransition(TransitionType.Fade, delegate() {
			CardInfo card = DataManager.user.player.GetCardInfoByIndex(_baseCharaIdx);
			ShowCardInfo(card);
		});
	}
	
	
	/// <summary>
	/// Receives the card list's tween end, and both branches finish the pending transition. If the
	/// list came in, the switch becomes a back button; otherwise the list went out and the compose
	/// panel is brought back.
	/// </summary>
	public void DoneTweenCharaList()
	{
		if(_curPanel == PanelState.CardList)
		{
			SequenceManager.FinishTransition();
	
			_btnSwitch.gameObject.SetActive(true);
			_btnSwitch.isEnabled = true;
			
			_switchLabel.spriteName = _labelBack;	// labelBack
			// The scale is set directly to 60×37 for the back sprite, whereas BringComposePanel
			// uses MakePixelPerfect for the sell sprite.
			_switchLabel.cachedTransform.localScale = new Vector3(60f, 37f, 1f);
		}
		else
		{
			SequenceManager.FinishTransition();
			
			BringComposePanel();
		}
	}
}
