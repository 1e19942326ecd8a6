/*
 * Runs a horizontally scrolling card picker used for party building, card composition and selling.
 * CreateCardList fetches a sorted, filtered list from the stored PartyManager and binds it to a
 * pool of at most 13 CardListItem objects. When there are more cards than that, Update recycles
 * pool items through ReplaceTexture as the panel is dragged, so only a sliding window of cards is
 * bound at any time. ResetCardstate sets each item's selectable state for the current list type,
 * and OnCardTap turns taps into PartyManager changes plus SendMessage calls to the sequence
 * object. BringSortList builds the filter and sort drum rolls on first use; a choice is written
 * back to PartyManager's static filter and sort state, and then the list is rebuilt.
 */
#define DISP_DEBUG_LOG

using UnityEngine;
using System.Collections.Generic;

public class PanelCardList : MonoBehaviour {
	public Transform _uiRoot;
	public CardResourceManager _resourceManager;
	public GameObject _listPanel;
	public UIGrid _listRootChara;
	public UITweener _tweenChara;
	public UITweener _tweenSortButton;
	public GameObject _btnSort;
	public UILabel _txtFilterType;
	public UILabel _txtSortType;
	public GameObject _nullSortSelect;
	public GameObject _nullCostInfo;
	public Transform _nullCardNum;
	public UILabel _txtCost;
	public UILabel _txtCardNum;
	public UILabel _noCardInfo;
	public GameObject _nullScrollBar;
	public Transform _transScrollBar;
	public UISprite _listTag;
	public Transform _scrollBorderLeft;
	public Transform _scrollBorderRight;

	private UIPanel _clippedPanel;
	private UIDraggablePanel _charaPanel;
	private Transform _panelTrans;
	private List<PartyManager.MemberData> _cardList;
	private PartyManager.ListType _listType;
	private GameObject _seqObj;
	private PartyManager _partyManager;
	private GameObject _tweenEventReceiver;
	private string _reciverFuncName;

	private List<CardListItem> _listItems;
	private DrumRoll _filterSelectRoll;
	private DrumRoll _sortSelectRoll;
	private DrumRoll _sortVoiceActorRoll;
	private DrumRoll _sortGraphicDesignerRoll;
	private DrumRoll _sortAbilityTypeRoll;
	private GameObject _fadeBG;

	/// <summary>
	/// Pool size. When there are more cards than this, items are rebound by ReplaceTexture instead
	/// of one object being created per card. (13 - 1) / 2 = 6 is the pool index used as the scroll
	/// anchor.
	/// </summary>
	private static readonly int _itemNum = 13;
	private int _totalCardNum;
	private int _curSelectNum;
	private int _totalCost;
	private int _maxCost;
	private PartyManager.FilterType _filterType;

	/// <summary>
	/// Indexes into _cardList of the first and last cards bound to pool items. CreateCardList sets
	/// them to 0..12, and Update shifts both together, so the bound window keeps the same width.
	/// </summary>
	private int _leftMostIdx;
	private int _rightMostIdx;
	/// <summary>
	/// Index into _listItems (the pool), not into _cardList. The pool is treated as a ring, and
	/// this is the item whose x position Update tests against the borders. It stays -1 until a list
	/// has been built.
	/// </summary>
	private int _anchorIdx;
	/// <summary>
	/// Paging thresholds set by InitCardList as ±300 times the UI root's x scale. For example, a
	/// scale of 0.0025 gives -0.75 and +0.75.
	/// </summary>
	private float _borderLeft;
	private float _borderRight;

	/// <summary>
	/// Gates both paging in Update and the tap handlers. BringIn and Hide(false) set it, while
	/// Dismiss and Hide(true) clear it.
	/// </summary>
	private bool _updatePanel;
	/// <summary>
	/// Set to true by a finished forward tween or by Hide(false), and to false by a finished
	/// reverse tween or by Hide(true). BringIn alone does not set it.
	/// </summary>
	private bool _isPanelIn;

	/// <summary>
	/// The panel's clip rectangle as authored, captured once so SetClippingType can always start
	/// from it instead of from an earlier modified clip.
	/// </summary>
	private Vector4 _defaultClippingRange;

	private bool _updateScrollBar;
	/// <summary>
	/// Track length the scroll thumb moves along. _scrollStep is this length divided by the card
	/// count, i.e. the track share of one card.
	/// </summary>
	private readonly float _scrollBarSize = 760.0f;
	private float _scrollStep;
	/// <summary>
	/// Panel x position at which the last card is fully scrolled in. UpdateScrollBar treats
	/// positions at or beyond it as end overscroll.
	/// </summary>
	private float _scrollPosMax;

	// パーティ個別
	private int _curPartyIdx;

	//------------------------------------------------------------------
	// public

	void   Awake()
	{
		DebugUtils.Log( "PanelCardList.Awake()", eDebugLogLevel.Verbose );
		_cardList = new List<PartyManager.MemberData>();
		_leftMostIdx   = 0;
		_rightMostIdx  = 0;
		// -1 marks that no list has been built yet. CreateCardList sets it to 0 or 6 before Update
		// can read it.
		_anchorIdx     = -1;
		_totalCost	   = 0;
		_maxCost	   = 0;
		_txtCost.text  = string.Empty;
		
		_clippedPanel   = _listPanel.GetComponent<UIPanel>();
		// Read before any SetClippingType call, so the stored value is the unmodified clip.
		_defaultClippingRange 	= _clippedPanel.clipRange;
		_charaPanel	 	= _listPanel.GetComponent<UIDraggablePanel>();
		_panelTrans 	= _listPanel.transform;
		_listItems      = new List<CardListItem>();

		_updatePanel    = false;
		_isPanelIn      = false;
	
		// The drum rolls and fade background are created lazily by BringSortList. Dismiss and Hide
		// therefore null-check them, but DismissSortPanel does not.
		_filterSelectRoll 		= null;
		_sortSelectRoll 		= null;
		_sortVoiceActorRoll 	= null;
		_sortGraphicDesignerRoll 		= null;
		_sortAbilityTypeRoll 	= null;
		_fadeBG 		= null;

		_tweenEventReceiver = null;
		_reciverFuncName 	= string.Empty;
		
		_updateScrollBar = false;
		_nullScrollBar.SetActive(false);

		// Max serves as a sentinel for "no list type yet". InitCardList and CreateCardList replace
		// it, and the filter lookup in CreateCardList skips it.
		_listType = PartyManager.ListType.Max;

		_curPartyIdx = 0;
	}

	// Use this for initialization
	void   Start()
	{
	}

	// Update is called once per frame
	void   Update()
	{
		// Nothing pages or tracks the scrollbar while the panel is dismissed or hidden.
		if( _updatePanel == false ) { return; }

		// With 13 or fewer cards every card has its own pool item, so no recycling is needed.
		if( _totalCardNum > _itemNum )
		{
			// The anchor item's live x position shows which way, and how far, the pool has been
			// dragged relative to the borders.
			float   _leftItemLocalPosX = _listItems[_anchorIdx].GetCurrentPosX();

			if( _rightMostIdx < _totalCardNum-1 &&
				_leftItemLocalPosX < _borderLeft )
			{
				// The window indices are moved before ReplaceTexture runs because it binds the
				// card at the new _rightMostIdx (or _leftMostIdx). At most one item is recycled
				// per frame, and the anchor advances each time, so a fast drag is caught up over
				// several frames.
				_leftMostIdx++;
				_rightMostIdx++;
				ReplaceTexture( 1 );
			}
			else if( _leftMostIdx > 0 &&
				_leftItemLocalPosX > _borderRight )
			{
				// Mirror of the rightward case: the rightmost pool item is moved in front of the
				// leftmost item and bound to the card at the new _leftMostIdx.
				_leftMostIdx--;
				_rightMostIdx--;
				ReplaceTexture( -1 );
			}
		}

		// True only when the last CreateCardList found more than 3 cards.
		if( _updateScrollBar == true )
		{
			UpdateScrollBar();
		}
	}

	/// <summary>
	/// カードリストの初期化
	/// </summary>
	/// <param name="sequenceObj"> シーケンス クラスの GameObject.</param>
	/// <param name="partyManager"> パーティー管理クラス.</param>
	/// <param name="type"> リストタイプ.</param>
	public void   InitCardList( GameObject sequenceObj, PartyManager partyManager, PartyManager.ListType type )
	{
		_listType = type;
		SetListDispItems( type );
		_seqObj   = sequenceObj;
		_partyManager = partyManager;
		_totalCardNum = 0;
		_curSelectNum = 0;
		// Paging borders scale with the UI root, so the same ±300 layout distance applies at any
		// root scale.
		_borderLeft   = -300.0f * _uiRoot.localScale.x;
		_borderRight  =  300.0f * _uiRoot.localScale.x;
		// Stays false until BringIn or Hide(false), so taps and paging are ignored during setup.
		_updatePanel  = false;
	}

	/// <summary>
	/// スクロールパネルの表示範囲の調整
	/// </summary>
	/// <param name="type"> クリッピング設定タイプ </param>
	public void SetClippingType( PartyManager.ListType type )
	{
		// The clip is changed while the panel is disabled and re-enabled afterwards.
		_clippedPanel.enabled = false;

		Vector4 clip = _defaultClippingRange;

		// Only the Selling list gets a different vertical centre (y) and height (w). Every other
		// type uses the default clip unchanged.
		if( type == PartyManager.ListType.Selling )
		{
			clip.y = 49.0f;
			clip.w = 542.0f;
		}

		_clippedPanel.clipRange = clip;
		// Returns the list to its origin so the new clip starts at the first card.
		_listPanel.transform.localPosition = Vector3.zero;

		_clippedPanel.enabled = true;
	}

	/// <summary>
	/// コスト情報をセット
	/// </summary>
	/// <param name="totalCost"> 現在の使用済みコスト数 </param>
	/// <param name="costMax"> 使用可能な最大コスト数 </param>
	public void   SetConstInfo( int totalCost, int costMax )
	{
		// Stored for ResetCardstate, which predicts the cost after a swap and compares it to
		// _maxCost.
		_totalCost = totalCost;
		_maxCost = costMax;
		_txtCost.text = totalCost.ToString() + "/" + costMax.ToString();
	}

	/// <summary>
	/// カード数情報（所持数/所持上限）をセット
	/// </summary>
	public void SetCardNumInfo()
	{
		// Shows owned cards over the card cap, e.g. "45/100".
		int num     = DataManager.user.player.card.Length;
		int numMax  = DataManager.user.player.cardMax;
		_txtCardNum.text = num + "/" + numMax;
	}

	//------------------------------------------------------------------
	/// <summary>
	/// カードリストパネルを表示.
	/// </summary>
	public void   BringIn( )
	{
		DebugUtils.Log( "PanelCardList.BringIn()", eDebugLogLevel.Verbose );

		_tweenChara.gameObject.SetActive( true );

		// The collider stays enabled while the tween plays. TweenReceiverCardList disables it when
		// the tween finishes.
		_tweenChara.collider.enabled = true;
		_tweenChara.Play( true );

		// Re-enables every pooled item and recomputes its selectable state, since party or
		// selection data may have changed while the panel was away.
		SetCardTex();

		_btnSort.SetActive( true );
		_btnSort.collider.enabled = true;
		_tweenSortButton.Play( true );

		// Without the cost block, the card-count label is raised to y 195. TweenReceiverCardList
		// puts it back to 285 after a reverse tween.
		if( _nullCostInfo.activeSelf == false )
		{
			Vector3 pos = _nullCardNum.localPosition;
			pos.y = 195f;
			_nullCardNum.localPosition = pos;
		}

		// Enables paging and tap handling right away, without waiting for the tween to finish.
		_updatePanel = true;
	}

	//------------------------------------------------------------------
	/// <summary>
	/// カードリストパネルを非表示.
	/// </summary>
	public void   Dismiss( )
	{
		DebugUtils.Log( "PanelCardList.Dismiss()", eDebugLogLevel.Verbose );

		// Enabled here (not disabled) so TweenReceiverCardList finishes the reverse tween, then
		// disables it and deactivates the panel.
		_tweenChara.collider.enabled = true;
		_tweenChara.Play( false );

		_btnSort.collider.enabled = false;
		_tweenSortButton.Play( false );

		// Each roll exists only after the first BringSortList, hence the null checks.
		if( _filterSelectRoll != null ) { _filterSelectRoll.Dismiss( false ); }
		if( _sortSelectRoll != null ) { _sortSelectRoll.Dismiss( false ); }
		if( _sortVoiceActorRoll != null ) { _sortVoiceActorRoll.Dismiss( false ); }
		if( _sortGraphicDesignerRoll != null ) { _sortGraphicDesignerRoll.Dismiss( false ); }
		if( _sortAbilityTypeRoll != null ) { _sortAbilityTypeRoll.Dismiss( false ); }
		if( _fadeBG != null ) { _fadeBG.SetActive( false ); }
		_nullSortSelect.collider.enabled = false;

		// Input and paging stop immediately, while the slide-out tween is still playing.
		_updatePanel = false;
	}

	/// <summary>
	/// Shows or hides the panel at once without tweening, and updates _isPanelIn directly instead
	/// of waiting for a tween callback.
	/// </summary>
	public void Hide(bool hide)
	{
		// Activating or deactivating the tween's object is the whole show/hide; no animation
		// plays.
		_tweenChara.gameObject.SetActive(!hide);

		if(hide == true)
		{
			if( _filterSelectRoll != null ) { _filterSelectRoll.Dismiss( false ); }
			if( _sortSelectRoll != null ) { _sortSelectRoll.Dismiss( false ); }
			if( _sortVoiceActorRoll != null ) { _sortVoiceActorRoll.Dismiss( false ); }
			if( _sortGraphicDesignerRoll != null ) { _sortGraphicDesignerRoll.Dismiss( false ); }
			if( _sortAbilityTypeRoll != null ) { _sortAbilityTypeRoll.Dismiss( false ); }
			if( _fadeBG != null ) { _fadeBG.SetActive( false ); }
			_nullSortSelect.collider.enabled = false;

			_updatePanel = false;
		}
		else
		{
			// On reveal the sort button is turned back on and its tween played forward, as in
			// BringIn.
			_btnSort.SetActive(true);
			_btnSort.collider.enabled = true;
			_tweenSortButton.Play( true );

			_updatePanel = true;

			SetCardTex();
		}

		// Set here because no tween callback will fire for an instant show or hide.
		_isPanelIn = !hide;
	}

	/// <summary>
	/// Reflects the last finished tween or Hide call, not whether BringIn has just been called.
	/// </summary>
	public bool IsPanelIn()
	{
		return _isPanelIn;
	}

	/// <summary>
	/// The method named funcName is sent to obj by SendMessage whenever the panel tween finishes. A
	/// missing receiver method is tolerated.
	/// </summary>
	public void SetTweenEventReceiver(GameObject obj, string funcName)
	{
		_tweenEventReceiver = obj;
		_reciverFuncName = funcName;
	}

	/// <summary>
	/// Returns Max until InitCardList or CreateCardList has been called.
	/// </summary>
	public PartyManager.ListType GetCurrentListType()
	{
		return _listType;
	}

	/// <summary>
	/// リスト一覧を作成
	/// </summary>
	/// <param name="type"> リスト生成タイプ </param>
	/// <param name="partyIdx"> パーティインデックス </param>
	public void	CreateCardList( PartyManager.ListType type, int partyIdx )
	{
		DebugUtils.Log( "CreateCardList: type = " + type.ToString(), eDebugLogLevel.Verbose );

		// Activated here so the pooled items can be reused and rebuilt even if the panel was
		// hidden.
		_tweenChara.gameObject.SetActive( true );

		// The layout and clipping are only redone when the type actually changes. Rebuilding the
		// same type (after a sort, for example) keeps the current layout.
		if( type != _listType )
		{
			SetListDispItems( type );
			SetClippingType( type );
		}
		_listType = type;
		_curPartyIdx = partyIdx;
		_curSelectNum = 0;

		// Resource and Selling lists continue counting selections already recorded in
		// PartyManager, so reopening the list keeps the count in step with selections still
		// marked. Other types start at 0.
		if( _listType == PartyManager.ListType.Compose_Resource )
		{
			_curSelectNum = _partyManager.GetComposeResourceNum();
		}
		else if( _listType == PartyManager.ListType.Selling )
		{
			_curSelectNum = _partyManager.GetSellingCardNum();
		}

		// The window is reset to the first 13 cards. The anchor becomes 6 later if paging will be
		// needed.
		_leftMostIdx  = 0;
		_rightMostIdx = _itemNum - 1;
		_anchorIdx    = 0;

		// カードリストを選択済みのソートタイプから取得する
		int   sortType = 0;
		// Tutorials and the Max sentinel always use the "None" filter and sort index 0 instead of
		// the per-type values stored on PartyManager.
		PartyManager.FilterType  tmpfilterType = PartyManager.FilterType.None;
		if( !SequenceManager.IsTutorial() && _listType != PartyManager.ListType.Max ) {
			tmpfilterType = PartyManager._cardFilterType[(int)_listType];
		}

		// PartyManager's active sort category is derived from the filter before the list is
		// fetched.
		PartyManager.setSortListType( tmpfilterType );

		if( SequenceManager.IsTutorial() == false && _listType != PartyManager.ListType.Max )
		{
			sortType = PartyManager.getCardSortIndex( _listType );
		}

		// The list type picks the PartyManager query. Every type not named here, Selling included,
		// gets all cards.
		if( _listType == PartyManager.ListType.Party_Select ) {
			_cardList = _partyManager.GetPartySelectMember( partyIdx, (PartyManager.SortType)sortType, tmpfilterType );
		}
		else if( _listType == PartyManager.ListType.Party_Other ) {
			_cardList = _partyManager.GetOtherMember( partyIdx, (PartyManager.SortType)sortType, tmpfilterType );
		}
		else if( _listType == PartyManager.ListType.Compose_Base ) {
			_cardList = _partyManager.GetComposeBaseList( (PartyManager.SortType)sortType, tmpfilterType );
		}
		else if( _listType == PartyManager.ListType.Compose_Resource ) {
			_cardList = _partyManager.GetComposeCharaList( (PartyManager.SortType)sortType, tmpfilterType );
		}
		else {
			_cardList  = _partyManager.GetAllCards( (PartyManager.SortType)sortType, tmpfilterType );
		}

		_txtFilterType.text = PartyManager._filterTypeTxt[(int)tmpfilterType];
		// A sort index beyond the label array falls back to label 0. For example, index 14 with a
		// 14-entry array shows label 0.
		int str_idx = sortType >= PartyManager.sortTextArray.Length ?
						0 : sortType;

		_txtSortType.text   = PartyManager.sortTextArray[str_idx];

		// A null or empty result is treated as zero cards, and every pooled item is destroyed.
		if( _cardList == null || _cardList.Count == 0 )
		{
			// カード数が0の場合は空リストで処理を続行。余分なカードオブジェクトを削除する
			DebugUtils.Log( "There is no card in the card list! type = " + _listType.ToString(), eDebugLogLevel.Verbose );
			_totalCardNum = 0;
			DestoryAllCardList();
		}
		else
		{
			_totalCardNum = _cardList.Count;
		}
		// Called on every rebuild, including the empty-list path below.
		_resourceManager.UnloadResouces( 0, true );

		// カードがない場合は処理を行わない
		if( _totalCardNum == 0 )
		{
			// With no cards, the empty-list label is shown, the scrollbar hidden and the panel
			// moved back to its origin before returning.
			_noCardInfo.gameObject.SetActive( true );

			_nullScrollBar.SetActive( false );
			_updateScrollBar = false;
			ResetListPositon();
			return;
		}
		_noCardInfo.gameObject.SetActive( false );

		GameObject   newObject = null;
		CardListItem listItem  = null;

		// Number of pool items existing before this rebuild. Items below this index are reused and
		// those at or above it are new.
		int   itemListNum      = _listItems.Count;
		// The world-space x of the two border markers, passed to every item through
		// SetScrollBorder.
		float borderLeft       = _scrollBorderLeft.position.x;
		float borderRight      = _scrollBorderRight.position.x;

		// リストの追加
		int   calcLength = _itemNum;
		// Only min(13, card count) items are bound. For example, 5 cards bind items 0..4, and 40
		// cards bind items 0..12 (cards 0..12).
		if( _itemNum > _totalCardNum )
		{
			calcLength = _totalCardNum;
		}

		// Whether the party being edited is the main party. The item uses it when drawing party
		// tags.
		bool mainflag = (_partyManager.MainPartyIdx == _curPartyIdx);
		for( int idx = 0; idx < calcLength; ++idx )
		{
			// リストが足りなければ生成
			if( idx >= itemListNum )
			{
				// The pool is grown one item at a time from the prefab as a child of the grid.
				// Initialize binds the item to this component, which receives its callbacks.
				newObject = NGUITools.AddChild( _listRootChara.gameObject,
												Resources.Load("2D/Prefab/Party/CardListItem") as GameObject );
				newObject.name = string.Format("CardListItem_{0:D3}", idx);

				listItem = newObject.GetComponent<CardListItem>();
				listItem.Initialize( _resourceManager,
									 this.gameObject,
									 _cardList[idx] );

				_listItems.Add( listItem );
			}
			else
			{
				// 使い回し
				listItem = _listItems[idx];
				// A reused item is renamed with its card index (e.g. CardListItem_007), and the
				// new card data is bound to it.
				listItem.gameObject.name = string.Format("CardListItem_{0:D3}", idx);
				listItem.SetCardInfo( _cardList[idx] );
			}

			// Both party lists tag Party and Sub members with their slot from PartyManager. Any
			// other type is tagged with slot -1.
			if( (type == PartyManager.ListType.Party_Select) ||
				(type == PartyManager.ListType.Party_Other) )
			{
				if( _cardList[idx]._type == PartyManager.CharacterType.Party )
				{
					listItem.SetPartyTag( PartyManager.CharacterType.Party,
										  _partyManager.GetMainPartyIdx(partyIdx, _cardList[idx]._cardInfo.idx),
										  mainflag );
				}
				else if( _cardList[idx]._type == PartyManager.CharacterType.Sub )
				{
					listItem.SetPartyTag( PartyManager.CharacterType.Sub,
										  _partyManager.GetSubPartyIdx(partyIdx, _cardList[idx]._cardInfo.idx),
										  mainflag );
				}
				else
				{
					listItem.SetPartyTag( _cardList[idx]._type, -1, mainflag );
				}
			}
			else
			{
				// 編成画面でMainキャラの場合のみ枠を添付しておく
				if( _cardList[idx]._type == PartyManager.CharacterType.Party )
				{
					// Outside the party lists, only a Party member in slot 0 of the current party
					// gets a tag.
					int  mainIdx = _partyManager.GetMainPartyIdx(_curPartyIdx, _cardList[idx]._cardInfo.idx);
					if( mainIdx == 0 )
					{
						listItem.SetPartyTag( PartyManager.CharacterType.Party, 0, mainflag );
					}
				}
			}

			// Every item in the Party_Other list is locked. Items in all other lists are unlocked.
			listItem.SetLockState( type == PartyManager.ListType.Party_Other );

			if( type == PartyManager.ListType.Selling )
			{
				bool sellflag = true;
				// A card is for sale only with a nonzero price, when not locked and when it is in
				// no party deck. Otherwise it is shown in sale mode but flagged unsellable.
				if( _cardList[idx]._cardInfo.sellPrice == 0 ||
					_cardList[idx]._cardInfo.locked    == true || 
					_partyManager.ExistInAnyPartyDeck( _cardList[idx]._cardInfo.idx ) == true )
				{
					sellflag = false;
				}
				listItem.SetItemForSale( true, sellflag );
			}
			else
			{
				listItem.SetItemForSale( false, false );
			}

			// Cost display is turned on only for the Party_Select list.
			if( type == PartyManager.ListType.Party_Select )
			{
				listItem.SetCostInfo( true );
			}
			else
			{
				listItem.SetCostInfo( false );
			}

			// Border positions are passed on to each item for its own use.
			listItem.SetScrollBorder( borderLeft, borderRight );
		}

		// Surplus pool items are destroyed when the new list is shorter than the pool. Walking
		// down from the end keeps lower indexes valid while removing. Items just created in this
		// call are never touched, since they sit at or above the old count but below the card
		// count.
		for(int idx = itemListNum-1; idx >= _totalCardNum; idx--)
		{
			// 使わなくなった分は非アクティブにしておく
			_listItems[idx].gameObject.SetActive(false);
			NGUITools.Destroy(_listItems[idx].gameObject);
			// Removal is by reference, which removes exactly the item destroyed above.
			_listItems.Remove( _listItems[idx] );
		}

		// パネルのポジション調整はCardListItemの表示側サイズに依存しているので、必ず呼ぶこと
		_charaPanel.DisableSpring();
		// The grid is relaid out with the spring motion stopped, so items sit at their grid slots
		// before the anchor and scroll values are computed.
		_listRootChara.Reposition();
		if( _totalCardNum > _itemNum )
		{
			// The anchor becomes the middle pool item (6) only when paging is possible; otherwise
			// it stays 0 and Update never reads it.
			_anchorIdx = (_itemNum - 1) / 2;
			DebugUtils.Log( "anchorItem = " + _listItems[_anchorIdx].name, eDebugLogLevel.Verbose );
		}

		// The panel goes back to its origin, so the first card is showing after any rebuild.
		ResetListPositon();

		// With 3 or fewer cards, the scrollbar is hidden and not updated.
		if( _totalCardNum > 3 )
		{
			_updateScrollBar = true;

			// Example: 20 cards give a step of 760 / 20 = 38 and a thumb width of 38 × 3.8 =
			// 144.4, i.e. 3.8 cards' share of the track.
			_scrollStep = ( _scrollBarSize / (float)_totalCardNum );
			Vector3   scroll = _transScrollBar.localScale;
			scroll.x = _scrollStep * 3.8f;
			_transScrollBar.localScale = scroll;

			// This offset scrolls the last card in while 3.8 cells stay in view. With a cellWidth
			// of 200 and 20 cards it is -(4000 - 760) = -3240.
			_scrollPosMax = -(_listRootChara.cellWidth * (float)(_totalCardNum) - _listRootChara.cellWidth * 3.8f);


			DebugUtils.Log( "ScrollStep = " + _scrollStep.ToString() + ", barSize = " + _transScrollBar.localScale.x +
							", scrollMax = " + _scrollPosMax.ToString(), eDebugLogLevel.Verbose );

			// The scrollbar sits at y -226 for the shorter Selling clip and at y -320 for all
			// other lists.
			Vector3   scrollPos = _nullScrollBar.transform.localPosition;
			if( _listType == PartyManager.ListType.Selling )
			{
				scrollPos.y = -226f;
			}
			else
			{
				scrollPos.y = -320f;
			}
			_nullScrollBar.transform.localPosition = scrollPos;
		}
		else
		{
			_updateScrollBar = false;
		}
		_nullScrollBar.SetActive( _updateScrollBar );
	}

	private void ResetListPositon()
	{
		_charaPanel.DisableSpring();

		// Moving by the negated local position puts the draggable panel back at its origin, with
		// spring motion stopped first.
		Vector3	backToCenter = _charaPanel.transform.localPosition;
		backToCenter *= -1f;
		_charaPanel.MoveRelative( backToCenter );
	}

	//------------------------------------------------------------------
	/// <summary>
	/// 【操作】	指定カードをリスト中央にスライドさせる.
	/// </summary>
	/// <param name='index'>
	/// Index.
	/// </param>
	public void  SetFocus( int index )
	{
		// Cards 0 to 2 are treated as already in view, so the panel is not moved for them.
		if(index < 3) { return; }

		// The move is relative to the current panel position. For index 5 with a cellWidth of 200
		// it is -(200 × 3) - 40 = -640.
		float backToStart = -(_listRootChara.cellWidth * (index-2));
		backToStart -= 40f;
		_charaPanel.MoveRelative( new Vector3(backToStart, 0f, 0f) );
	}

	//------------------------------------------------------------------
	/// <summary>
	/// 【アクセッサ】	指定カード取得.
	/// </summary>
	/// <param name='index'>
	/// Index.
	/// </param>
	public GameObject	GetCardItem( int index )
	{
		// The index is a pool index, not a card index. Out of range gives null, as does any index
		// at all after a list with zero cards.
		if(index < 0 || index >= _listItems.Count) { return null; }
		return _listItems[index].gameObject;
	}
	
	//------------------------------------------------------------------
	/// <summary>
	/// 【アクセッサ】	スクロールリストの動作制御.
	/// </summary>
	/// <param name='disable'>
	/// スクロール制御一時休止.
	/// </param>
	public void	DisableScrollList( bool disable )
	{
		// Turns dragging of the list off or on by disabling the draggable panel component.
		_charaPanel.enabled = (disable == false);
	}

	/// <summary>
	/// カード表示項目のセット
	/// </summary>
	/// <param name="type"> </param>
	private void SetListDispItems( PartyManager.ListType type )
	{
		DebugUtils.Log( "SetListDispItems(): listType = " + type.ToString(), eDebugLogLevel.Verbose );

		// The party lists show the cost block and place the card-count label at y 105. Every other
		// type hides the cost block and uses y 285.
		switch( type )
		{
		case PartyManager.ListType.Party_Other:
			_nullCostInfo.SetActive( true );
			_listTag.spriteName = "main_gui_logoV_hikae_01";
			{
				Vector3   pos = _nullCardNum.localPosition;
				pos.y = 105f;
				_nullCardNum.localPosition = pos;
			}
			break;

		case PartyManager.ListType.Party_Select:
			_nullCostInfo.SetActive( true );
			_listTag.spriteName = "main_gui_logo_V_sentaku_02";
			{
				Vector3   pos = _nullCardNum.localPosition;
				pos.y = 105f;
				_nullCardNum.localPosition = pos;
			}
			break;

		default:
			_nullCostInfo.SetActive( false );
			_listTag.spriteName = "main_gui_logo_V_sentaku_02";
			{
				Vector3   pos = _nullCardNum.localPosition;
				pos.y = 285f;
				_nullCardNum.localPosition = pos;
			}
			break;
		}

		// Resizes the tag sprite to its native pixel size after the sprite swap.
		_listTag.MakePixelPerfect();
	}
	
	/// <summary>
	/// カードの選択状態をリセット
	/// </summary>
	/// <param name="idx"> カードリストのインデックス </param>
	private void ResetCardstate( int idx )
	{
		// Decides, for one pool item, which selection state it shows and whether it can be chosen
		// in the current list. SetCardTex calls it for every item, and ReplaceTexture calls it for
		// each recycled item.
		switch( _listType )
		{
		case PartyManager.ListType.Party_Select:
		// disableFlag becomes true only when the card ends in the None state, and it is passed to
		// SetSelectArrow. costChangeOver marks that a state has already been chosen, so the cost
		// checks below are skipped.
		bool disableFlag = false;
		
		bool costChangeOver = false;
		CardInfo cardInfo = _listItems[idx].GetCardInfo();

		// The item the user is currently replacing in the party, if any. Its cost is subtracted
		// from the total for the cost prediction below.
		CardListItem	tmpListItem = _partyManager.GetChangeTarget();
		CardInfo  changeCardInfo = null;
		int   changeCost = 0;
		if( tmpListItem != null )
		{
			changeCardInfo = tmpListItem.GetCardInfo();
			changeCost = tmpListItem.GetCost();
		}

		if( changeCardInfo != null )
		{
			// 同じキャラの場合
			if( changeCardInfo.idx == cardInfo.idx )
			{
				// Tapping the card being replaced offers removal, except for slot 0 of the main
				// party, which gets a message saying removal is impossible.
				if( tmpListItem.GetPartyIdx() == 0 &&
					_partyManager.MainPartyIdx == _curPartyIdx )
				{
					_listItems[idx].SetSelectState( CardSelectState.SelectState.Selecting, "队长\n无法移除", false );
				}
				else
				{
					_listItems[idx].SetSelectState( CardSelectState.SelectState.Selecting, "从队伍中\n移除" );
				}
				costChangeOver = true;
			}
			else
			{
				// 違うキャラで同じになってしまう場合
				if( changeCardInfo.ID != cardInfo.ID &&
					_listItems[idx].GetCharaType() == PartyManager.CharacterType.None &&
					_partyManager.IsExistInParty( _curPartyIdx, cardInfo.ID ) == true )
				{
					// A different card for a character already in the party is blocked when this
					// card is not itself a party member (type None).
					_listItems[idx].SetSelectState( CardSelectState.SelectState.SameCharacter );
					costChangeOver = true;
				}
			}
		}
		else
		{
			// With no replace target, any card whose character ID is already in the current party
			// is marked SameCharacter.
			if( _partyManager.IsExistInParty( _curPartyIdx, cardInfo.ID ) == true )
			{
				_listItems[idx].SetSelectState( CardSelectState.SelectState.SameCharacter );
				costChangeOver = true;
			}
		}

		if( costChangeOver == false )
		{
			// 選択済み
			if( _listItems[idx].GetCharaType() != PartyManager.CharacterType.None )
			{
				// Cards already in the party stay selectable, so they can be swapped.
				_listItems[idx].SetSelectState( CardSelectState.SelectState.None );
				disableFlag = true;
			}
			// 未契約キャラ
			else if( cardInfo.flag == CardFlag.Encount )
			{
				_listItems[idx].SetSelectState( CardSelectState.SelectState.NeedEncount );
			}
			// フィギュア以外
			else if( cardInfo.type != CardType.Chara )
			{
				_listItems[idx].SetSelectState( CardSelectState.SelectState.InvalidCard );
			}
			else
			{
				// 予測コストを算出
				int   dummyCost = _totalCost - changeCost + _listItems[idx].GetCost();

				if( dummyCost > _maxCost )
				{
					// コスト超過
					_listItems[idx].SetSelectState( CardSelectState.SelectState.CostOver );
				}
				else
				{
					_listItems[idx].SetSelectState( CardSelectState.SelectState.None );
					disableFlag = true;
				}
			}
		}

		// Arrow: Leader when replacing slot 0 of the main party, Switch when both the replace
		// target and this card are Party or Sub members of the current party, otherwise none.
		CardListItem.SwitchArrowType  switchType = CardListItem.SwitchArrowType.None;
		if( changeCardInfo != null )
		{
			// リーダー交換
			if( ( _curPartyIdx == _partyManager.MainPartyIdx ) &&
				( _partyManager.GetMainPartyIdx(_curPartyIdx, changeCardInfo.idx) == 0 ) )
			{
				switchType = CardListItem.SwitchArrowType.Leader;
			}
			// メインキャラ / サブキャラ交換
			else if( _partyManager.GetCharaType( _curPartyIdx, changeCardInfo.idx ) == PartyManager.CharacterType.Party ||
				_partyManager.GetCharaType( _curPartyIdx, changeCardInfo.idx ) == PartyManager.CharacterType.Sub )
			{
				if( _partyManager.GetCharaType( _curPartyIdx, cardInfo.idx ) == PartyManager.CharacterType.Party ||
					_partyManager.GetCharaType( _curPartyIdx, cardInfo.idx ) == PartyManager.CharacterType.Sub )
				{
					switchType = CardListItem.SwitchArrowType.Switch;
				}
			}
		}
		_listItems[idx].SetSelectArrow( disableFlag, switchType );
		break;
		case PartyManager.ListType.Party_Other:
			// Party_Other cards are only for viewing: no selection state, no arrow, always locked.
			_listItems[idx].SetSelectState( CardSelectState.SelectState.None );
			_listItems[idx].SetSelectArrow( false, CardListItem.SwitchArrowType.None );
			_listItems[idx].SetLockState( true );
			break;
		case PartyManager.ListType.Compose_Base:
			{
				PartyManager.ComposeType composeType = _listItems[idx].GetComposeType();
				
				CardInfo  target = _listItems[idx].GetCardInfo();
				// A card is invalid as a base when its master data forbids it or it is not a
				// character card. The current base shows the removal prompt.
				if( target.masterFlag == MasterFlag.DisableBase )
				{
					_listItems[idx].SetSelectState( CardSelectState.SelectState.InvalidCard );
				}
				else if( _listItems[idx].GetCardInfo().type != CardType.Chara )
				{
					_listItems[idx].SetSelectState( CardSelectState.SelectState.InvalidCard );
				}
				else if( composeType == PartyManager.ComposeType.Base )
				{
					_listItems[idx].SetSelectState( CardSelectState.SelectState.Selecting, "从基础栏中\n移除" );
				}
				else
				{
					_listItems[idx].SetSelectState( CardSelectState.SelectState.None );
				}
			}
			break;
		
		case PartyManager.ListType.Compose_Resource:
			{
				PartyManager.ComposeType composeType = _listItems[idx].GetComposeType();
				
				CardInfo  target = _listItems[idx].GetCardInfo();
				// Party deck membership is checked first, so a deck member shows the deck message
				// even if it is also locked or forbidden as material.
				if( _partyManager.ExistInAnyPartyDeck( _listItems[idx].GetCardInfo().idx ) )
				{
					string str = "队伍\n成员\n无法选择";
					_listItems[idx].SetSelectState( CardSelectState.SelectState.InvalidCard, str );
				}
				else if( target.masterFlag == MasterFlag.DisableMaterial || target.locked == true )
				{
					// 素材不可
					string str = string.Empty;
					// The hero card gets its own message, a locked card the locked message. A card
					// that is only forbidden by master data gets an empty message.
					if( _listItems[idx].GetCardInfo().ID == charaParameter.HERO_CID )
					{
						str = "无法选择\n主人公";
					}
					else if( target.locked == true )
					{
						str = "此卡片被\n锁定\n";
					}
					_listItems[idx].SetSelectState( CardSelectState.SelectState.InvalidCard, str );
				}
				else if( composeType == PartyManager.ComposeType.Resource )
				{
					_listItems[idx].SetSelectState( CardSelectState.SelectState.Selecting, "从素材栏中\n移除" );
				}
				else if( target.type == CardType.WeaponEvolve )
				{
					// A weapon-evolution card is selectable only if it can evolve the chosen base
					// card's weapon.
					bool ret = IsUsableWeaponCard( target );
					if( ret == false )
					{
						_listItems[idx].SetSelectState( CardSelectState.SelectState.DifferentWeapon );
					}
					else
					{
						_listItems[idx].SetSelectState( CardSelectState.SelectState.None );
					}
				}
				else
				{
					_listItems[idx].SetSelectState( CardSelectState.SelectState.None );
				}
			}
			break;
			
		case PartyManager.ListType.Selling:
			{
				PartyManager.ComposeType composeType = _listItems[idx].GetComposeType();
				
				CardInfo  target = _listItems[idx].GetCardInfo();
				if( _partyManager.ExistInAnyPartyDeck( _listItems[idx].GetCardInfo().idx ) )
				{
					string str = "队伍\n成员\n无法出售";
					_listItems[idx].SetSelectState( CardSelectState.SelectState.InvalidCard, str );
				}
				else if( target.sellPrice == 0 || target.locked == true )
				{
					// 出品不可
					string str = string.Empty;
					if( _listItems[idx].GetCardInfo().ID == charaParameter.HERO_CID )
					{
						str = "主人公\n无法出售";
					}
					else if( target.locked == true )
					{
						str = "此卡片被\n锁定\n";
					}
					else
					{
						str = "此卡片\n无法出售";
					}
					_listItems[idx].SetSelectState( CardSelectState.SelectState.InvalidCard, str );
				}
				else if( composeType == PartyManager.ComposeType.Sell )
				{
					_listItems[idx].SetSelectState( CardSelectState.SelectState.Selecting, "从选择中\n移除" );
				}
				else
				{
					_listItems[idx].SetSelectState( CardSelectState.SelectState.None );
				}
			}
			break;
		}
	}

	// 現在のループ中のパーティの武器進化素材になれるか
	private bool IsUsableWeaponCard( CardInfo card )
	{
		// ベースキャラ
		CardInfo   baseCard = DataManager.user.player.GetCardInfoByIndex( SeqCompose._baseCharaIdx );

		// 素材キャラ
		weaponEvolve  tmpMat = DataManager.weapon.getEvolve( card.ID );
		// The material is rejected if the base card's weapon is already the evolution target.
		if( baseCard.weaponid == tmpMat.evol_dst )
		{
			// もう進化済み
			return false;
		}

		// 使用可能リストにベースキャラチェック
		if( tmpMat.usable != null )
		{
			// A null usable list means any base card may use the material. Otherwise the base
			// card's ID must appear in it.
			bool check = false;
			for( int idx=0; idx<tmpMat.usable.Length; idx++ )
			{
				if( tmpMat.usable[idx] == baseCard.ID )
				{
					check = true;
					break;
				}
			}
			if( check == false )
			{
				return false;
			}
		}

		// 種別チェック
		weaponParameter tmpDst = DataManager.weapon.get( baseCard.weaponid );
		weaponParameter tmpSrc = DataManager.weapon.get( tmpMat.evol_dst );
		// The material is accepted only when the base's current weapon and the evolved weapon
		// share a type and the current weapon's rank reaches the material's rank_limit.
		if( tmpDst.type == tmpSrc.type && tmpDst.rank >= tmpMat.rank_limit )
		{
			// 素材としてＯＫ
			return true;
		}
		return false;
	}

	/// <summary>
	/// Opens the detail view by sending ShowCardInfo with the item's card to the sequence object.
	/// It is ignored while the panel is inactive or when the item has no card.
	/// </summary>
	public void OnButtonSelect( CardListItem listItem )
	{
		if( _updatePanel == false ) { return; }		// パネルが動いていない時は動くな

		CardInfo cardInfo = listItem.GetCardInfo();

		if( cardInfo == null ) { return; }

		// Called before the detail view opens.
		_resourceManager.UnloadResouces( 0, true );
		_seqObj.SendMessage( "ShowCardInfo", cardInfo );
	}

	/// <summary>
	/// カードリストからカードが選択されたときのコールバック関数
	/// </summary>
	/// <param name="listItem"> カードリストのインスタンス </param>
	public void OnCardTap( CardListItem listItem )
	{
		if( _updatePanel == false ) { return; }		// パネルが動いていない時は動くな

		switch( _listType )
		{
		case PartyManager.ListType.Party_Select:		// パーティ編成
			{
				// Only Selecting (remove) and None (add or swap) act in this list. Other states,
				// such as CostOver or SameCharacter, ignore the tap.
				CardSelectState.SelectState selectState = listItem.GetSelectState();
				bool result = false;
				if( selectState == CardSelectState.SelectState.Selecting )
				{
					// リーダー以外は削除可能
					if( (_curPartyIdx != _partyManager.MainPartyIdx) ||
						(listItem.GetPartyIdx() != 0) )
					{
						// Removal is refused for slot 0 of the main party, so the main party
						// always keeps a leader.
						result = _partyManager.RemoveFromParty( _curPartyIdx );
					}
				}
				else if( selectState == CardSelectState.SelectState.None )
				{
					// Adding or swapping goes through PartyManager, which decides success.
					result = _partyManager.ChangeTypeParty( _curPartyIdx, listItem );
				}
	
				// Only a successful change plays the confirm sound and tells the sequence object
				// to switch lists with false.
				if( result == true )
				{
					_seqObj.SendMessage( "SwitchList", false );
					SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
				}
			}
			break;

		case PartyManager.ListType.Compose_Base:	// カード合成：進化元
			{
				CardSelectState.SelectState selectState = listItem.GetSelectState();
				// Invalid cards are ignored. Selecting clears the base, and any other state makes
				// this card the new base.
				if( selectState == CardSelectState.SelectState.InvalidCard )
				{
					// カードを選択できない
					break;
				}
				else if( selectState == CardSelectState.SelectState.Selecting )
				{
					SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
					CardInfo  targetCard = listItem.GetCardInfo();
					DebugUtils.Log( "DeSelectComposeBase: idx = " + targetCard.idx, eDebugLogLevel.Verbose );
					_partyManager.ChangeTypeCompose( targetCard, PartyManager.ComposeType.None );

					// 合成リストに戻る
					_seqObj.SendMessage( "DeSelectBaseItem" );
				}
				else
				{
					// Marks this card as the compose base and passes it to the sequence object
					// through SetBaseCharacter.
					SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
					CardInfo  targetCard = listItem.GetCardInfo();
					DebugUtils.Log( "SelectComposeBase: idx = " + targetCard.idx, eDebugLogLevel.Verbose );
					_partyManager.ChangeTypeCompose( targetCard, PartyManager.ComposeType.Base );

					// 合成リストに戻る
					_seqObj.SendMessage( "SetBaseCharacter", targetCard );
				}
			}
			break;
			
		case PartyManager.ListType.Compose_Resource:	// カード合成：素材
			{
				CardSelectState.SelectState selectState = listItem.GetSelectState();
				if( selectState == CardSelectState.SelectState.InvalidCard )
				{
					// カードを選択できない
					break;
				}
				else if( selectState == CardSelectState.SelectState.Selecting )
				{
					// Deselection updates the item, the count and PartyManager together, so
					// _curSelectNum keeps matching the cards marked Resource.
					listItem.SetSelectState( CardSelectState.SelectState.None );
					_curSelectNum--;
					
					_partyManager.ChangeTypeCompose( listItem.GetCardInfo(), PartyManager.ComposeType.None );
					SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
				}
				else if( (_curSelectNum < SeqCompose._maxComposeResourceNum) &&
					(selectState == CardSelectState.SelectState.None) )
				{
					// New material is accepted only while the count is below the compose limit. At
					// the limit, further None taps are ignored.
					listItem.SetSelectState( CardSelectState.SelectState.Selecting, "从素材栏中\n移除" );
					_curSelectNum++;
					
					_partyManager.ChangeTypeCompose( listItem.GetCardInfo(), PartyManager.ComposeType.Resource );
					SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
				}
			}
			break;
			
		case PartyManager.ListType.Selling:		// カード売却
			{
				CardSelectState.SelectState selectState = listItem.GetSelectState();
				
				if( selectState == CardSelectState.SelectState.InvalidCard )
				{
					// カードを選択できない
					break;
				}
				
				// Two separate checks, not else-if. Both compare the state captured before the
				// tap, so a card just deselected here is not selected again by the second check.
				// Selling has no upper limit on selections.
				if( selectState == CardSelectState.SelectState.Selecting )
				{
					listItem.SetSelectState( CardSelectState.SelectState.None );
					_curSelectNum--;
					
					_partyManager.ChangeTypeCompose( listItem.GetCardInfo(), PartyManager.ComposeType.None );
					_seqObj.SendMessage( "DeSelectSellingCard", listItem );
					SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
				}
				
				// Each selection is also reported to the sequence object through
				// SelectSellingCard, as deselection is through DeSelectSellingCard.
				if( selectState == CardSelectState.SelectState.None )
				{
					listItem.SetSelectState( CardSelectState.SelectState.Selecting, "从选择中\n移除" ); 
					_curSelectNum++;
					
					_partyManager.ChangeTypeCompose( listItem.GetCardInfo(), PartyManager.ComposeType.Sell );
					_seqObj.SendMessage( "SelectSellingCard", listItem );
					SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
				}
			}
			break;
		}
	}

	public int GetSelectedCardNum()
	{
		return _curSelectNum;
	}

	//------------------------------------------------------------------
	/// <summary>
	/// 【アクセッサ】	カードの絵を再描画する.
	/// </summary>
	public void	 SetCardTex()
	{
		// Covers only bound pool items, so at most 13 cards are refreshed, not the whole card
		// list.
		for(int idx = 0; idx < _listItems.Count; ++idx)
		{
			_listItems[idx].EnableItem();
			ResetCardstate( idx );	
		}
	}
	
	public bool IsSortListIn()
	{
		// The sort panel counts as open while its backing collider is enabled. BringSortList
		// enables it, and DismissSortPanel, Dismiss, Hide and TweenReceiverSortBtn disable it.
		return (_nullSortSelect.collider.enabled);
	}

	//------------------------------------------------------------------
	/// <summary>
	/// カードリストからカードを削除
	/// </summary>
	private void	DestoryAllCardList()
	{
		foreach(CardListItem item in _listItems)
		{
			// Each item is deactivated before it is destroyed, so it disappears at once.
			item.gameObject.SetActive(false);
			NGUITools.Destroy(item.gameObject);
		}
		_listItems.Clear();
	}
	
	/// <summary>
	/// Opens the filter and sort drum rolls. The first call builds them from a prefab, and later
	/// calls only bring them back in at the stored filter and sort positions.
	/// </summary>
	private void	BringSortList()
	{
		// The sort button's collider works as the "button usable" flag. Dismiss disables it, so
		// the panel cannot open while the list is leaving.
		if(_btnSort.collider.enabled == false) { return; }

		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );

		// Whether the sort-select roll exists stands for whether all five rolls and the fade
		// background exist, since they are created together.
		if( _sortSelectRoll == null )
		{
			GameObject	newObject = NGUITools.AddChild( _nullSortSelect,
														Resources.Load("2D/Prefab/Party/Panel_DrumRoll_double") as GameObject );
			newObject.name = "Panel_DrumRoll_double";

			// The five drum roots and FadeBG are looked up by child name in the prefab. A missing
			// child throws here.
			Transform	trans = newObject.transform.FindChild( "DrumRoot01" );
			_filterSelectRoll		= trans.GetComponent<DrumRoll>();
			trans = newObject.transform.FindChild( "DrumRoot02" );
			_sortSelectRoll			= trans.GetComponent<DrumRoll>();
			trans = newObject.transform.FindChild( "DrumRoot03" );
			_sortVoiceActorRoll		= trans.GetComponent<DrumRoll>();
			trans = newObject.transform.FindChild( "DrumRoot04" );
			_sortGraphicDesignerRoll		= trans.GetComponent<DrumRoll>();
			trans = newObject.transform.FindChild( "DrumRoot05" );
			_sortAbilityTypeRoll	= trans.GetComponent<DrumRoll>();
			_fadeBG					= newObject.transform.FindChild( "FadeBG" ).gameObject;
			
			// ドラムロールから検索条件を選択するように
			List<string> arrayFilterType 	= new List<string>( 12 );
			List<string> arraySort 			= new List<string>( 14 );

			string    targetPrefab = "2D/Prefab/Party/DrumRollItem_Short";

			// The filter drum lists the first 12 filter labels. Its drum-item index is cast
			// straight back to FilterType in the handlers, so item order must match the enum.
			for( int filter = 0; filter < 12; filter++ )
			{
				arrayFilterType.Add( PartyManager._filterTypeTxt[filter] );
			}

			// フィルター Update 後にソートのコールバックを返した時点では
			// Setting が呼ばれていないため、赤いラインが生成されずに誤った結果を返す
			PartyManager.FilterType  tmpfilter = PartyManager._cardFilterType[(int)_listType];
			// Starts at the filter stored for this list type. A chosen item is reported by
			// SendMessage to SelectFilter on this object.
			_filterSelectRoll.Initialize( arrayFilterType, (int)tmpfilter, this.gameObject,
			                              "SelectFilter", targetPrefab );

            // Fires while the filter drum is being turned, not on confirm. When the filter maps to
            // a different sort category, the old category's sort drum is hidden and the new one
            // shown, so the visible sort drum always matches the filter under the cursor.
            _filterSelectRoll.changeIndexCallback = (DrumRoll roll, DrumRollItem now_item) =>
            {
                // 今回はキャラ一覧のソートポイントのみ調査
                int index = now_item.GetIndex();

                PartyManager.eSortListType next_sort = PartyManager.getSortListType((PartyManager.FilterType)index);
                PartyManager.eSortListType prev_sort = PartyManager.sortListType;

                // When the category is unchanged, the visible sort drum stays as it is.
                if (prev_sort != next_sort)
                {
                    PartyManager.setSortListType((PartyManager.FilterType)index);

                    // 先に今存在しているドラムロールを消して...
                    switch (prev_sort)
                    {
                        default:
                        // Unknown categories are handled as normal sort.
                        case PartyManager.eSortListType.kNormal: _sortSelectRoll.Dismiss(false); break;
                        case PartyManager.eSortListType.kVoiceActor: _sortVoiceActorRoll.Dismiss(false); break;
                        case PartyManager.eSortListType.kGraphicDesigner: _sortGraphicDesignerRoll.Dismiss(false); break;
                        case PartyManager.eSortListType.kAbilityType: _sortAbilityTypeRoll.Dismiss(false); break;
                    }

                    // 新規ドラムロールの出現
                    switch (next_sort)
                    {
                        // Each category's drum is brought in at the sort index PartyManager stores
                        // for this list type.
                        default:
                        case PartyManager.eSortListType.kNormal:
                            {
                                // ドラムロールの取得.
                                int idx = PartyManager.getCardSortIndex(_listType);
                                _sortSelectRoll.BringIn(idx);
                                break;
                            }
                        case PartyManager.eSortListType.kVoiceActor:
                            {
                                // ドラムロールの取得.
                                int idx = PartyManager.getCardSortIndex(_listType);
                                _sortVoiceActorRoll.BringIn(idx);
                                break;
                            }
                        case PartyManager.eSortListType.kGraphicDesigner:
                            {
                                // ドラムロールの取得.
                                int idx = PartyManager.getCardSortIndex(_listType);
                                _sortGraphicDesignerRoll.BringIn(idx);
                                break;
                            }
                        case PartyManager.eSortListType.kAbilityType:
                            {
                                // ドラムロールの取得.
                                int idx = PartyManager.getCardSortIndex(_listType);
                                _sortAbilityTypeRoll.BringIn(idx);
                                break;
                            }
                    }

                }
            };

			// The normal sort drum lists 14 sort labels, and its index is stored as the sort
			// index.
			for( int sort = 0; sort < 14; sort++ )
			{
				arraySort.Add( PartyManager._sortTypeTxt[sort] );
			}
            // Each sort drum starts at the index stored for its own category and list type. All of
            // them report a pick to SelectSort.
            int normalSortIdx = PartyManager.getCardSortIndex( PartyManager.eSortListType.kNormal, _listType );
            _sortSelectRoll.Initialize( arraySort, normalSortIdx, this.gameObject,
			                            "SelectSort", targetPrefab );

			// 声优的枚举体名称
			string[] arrayVoiceActor = PartyManager.sortVoiceActorList;
			// The category word lists are copied into new lists before being passed to the drum.
			System.Collections.Generic.List<string> arrayVoiceActorType = new List<string>( 
				(int)(arrayVoiceActor.Length ));
			
			for( int loopsort = 0; loopsort < arrayVoiceActor.Length; loopsort++ )
			{
				arrayVoiceActorType.Add( arrayVoiceActor[loopsort] );
			}
			
			int voiceActorSortIdx = PartyManager.getCardSortIndex( PartyManager.eSortListType.kVoiceActor, _listType );
			_sortVoiceActorRoll.Initialize( arrayVoiceActorType, voiceActorSortIdx, this.gameObject,
			                       "SelectSort", targetPrefab );
			
			
			string[] arrayGraphicDesigner = PartyManager.sortGraphicDesignerList;
			System.Collections.Generic.List<string> arrayGraphicDesignerType = new List<string>( 
				(int)(arrayGraphicDesigner.Length ));
			
			for( int loopsort = 0; loopsort < arrayGraphicDesigner.Length; loopsort++ )
			{
				arrayGraphicDesignerType.Add( arrayGraphicDesigner[loopsort] );
			}
			
			int graphicDesignerSortIdx = PartyManager.getCardSortIndex( PartyManager.eSortListType.kGraphicDesigner, _listType );
			_sortGraphicDesignerRoll.Initialize( arrayGraphicDesignerType, graphicDesignerSortIdx, this.gameObject,
			                       "SelectSort", targetPrefab );
			
			string[] arrayAbilityType = PartyManager.sortAbilityTypeList;
			// The ability-type drum is only initialised when its word list exists, though it is
			// still shown or hidden below.
			if( arrayAbilityType != null )
			{
				System.Collections.Generic.List<string> arrayAbilityTypeType = new List<string>( 
					(int)(arrayAbilityType.Length ));
				
				for( int loopsort = 0; loopsort < arrayAbilityType.Length; loopsort++ )
				{
					arrayAbilityTypeType.Add( arrayAbilityType[loopsort] );
				}
				
				int abilityTypeSortIdx = PartyManager.getCardSortIndex( PartyManager.eSortListType.kAbilityType, _listType );
				_sortAbilityTypeRoll.Initialize( arrayAbilityTypeType, abilityTypeSortIdx, this.gameObject,
				                                       "SelectSort", targetPrefab );
			}
			
			
            // Only the sort drum for the current filter's category is left active. The other three
            // are deactivated.
            PartyManager.eSortListType current_sort = PartyManager.getSortListType( tmpfilter );
			PartyManager.setSortListType( tmpfilter );
            switch (current_sort)
            {
                default:
                case PartyManager.eSortListType.kNormal:
                    {
                        _sortSelectRoll.gameObject.SetActive(true);
                        _sortVoiceActorRoll.gameObject.SetActive(false);
                        _sortGraphicDesignerRoll.gameObject.SetActive(false);
                        _sortAbilityTypeRoll.gameObject.SetActive(false);
                        break;
                    }
                case PartyManager.eSortListType.kVoiceActor:
                    {
                        _sortSelectRoll.gameObject.SetActive(false);
                        _sortVoiceActorRoll.gameObject.SetActive(true);
                        _sortGraphicDesignerRoll.gameObject.SetActive(false);
                        _sortAbilityTypeRoll.gameObject.SetActive(false);
                        break;
                    }
                case PartyManager.eSortListType.kGraphicDesigner:
                    {
                        _sortSelectRoll.gameObject.SetActive(false);
                        _sortVoiceActorRoll.gameObject.SetActive(false);
                        _sortGraphicDesignerRoll.gameObject.SetActive(true);
                        _sortAbilityTypeRoll.gameObject.SetActive(false);
                        break;
                    }
                case PartyManager.eSortListType.kAbilityType:
                    {
                        _sortSelectRoll.gameObject.SetActive(false);
                        _sortVoiceActorRoll.gameObject.SetActive(false);
                        _sortGraphicDesignerRoll.gameObject.SetActive(false);
                        _sortAbilityTypeRoll.gameObject.SetActive(true);
                        break;
                    }
            }

		}
		else
		{
			// ドラムロールを出現させる
			PartyManager.FilterType  filter = PartyManager._cardFilterType[(int)_listType];
			// Reopening starts the filter drum at the stored filter and resyncs PartyManager's
			// sort category to it before choosing which sort drum to show.
			_filterSelectRoll.BringIn( (int)filter );
			PartyManager.setSortListType(filter);

            // Same choice as on first build, but the chosen drum is also brought in at its stored
            // index.
            PartyManager.eSortListType current_sort = PartyManager.getSortListType(filter);
            switch (current_sort)
            {
                default:
                case PartyManager.eSortListType.kNormal:
                    {
                        _sortSelectRoll.gameObject.SetActive(true);

                        _sortVoiceActorRoll.gameObject.SetActive(false);
                        _sortGraphicDesignerRoll.gameObject.SetActive(false);
                        _sortAbilityTypeRoll.gameObject.SetActive(false);

                        int idx = PartyManager.getCardSortIndex(_listType);
                        _sortSelectRoll.BringIn(idx);
                        break;
                    }
                case PartyManager.eSortListType.kVoiceActor:
                    {
                        _sortSelectRoll.gameObject.SetActive(false);

                        _sortVoiceActorRoll.gameObject.SetActive(true);

                        _sortGraphicDesignerRoll.gameObject.SetActive(false);
                        _sortAbilityTypeRoll.gameObject.SetActive(false);

                        int idx = PartyManager.getCardSortIndex(_listType);
                        _sortVoiceActorRoll.BringIn(idx);
                        break;
                    }
                case PartyManager.eSortListType.kGraphicDesigner:
                    {
                        _sortSelectRoll.gameObject.SetActive(false);

                        _sortVoiceActorRoll.gameObject.SetActive(false);

                        _sortGraphicDesignerRoll.gameObject.SetActive(true);
                        _sortAbilityTypeRoll.gameObject.SetActive(false);

                        int idx = PartyManager.getCardSortIndex(_listType);
                        _sortGraphicDesignerRoll.BringIn(idx);

                        break;
                    }
                case PartyManager.eSortListType.kAbilityType:
                    {
                        _sortSelectRoll.gameObject.SetActive(false);
                        _sortVoiceActorRoll.gameObject.SetActive(false);
                        _sortGraphicDesignerRoll.gameObject.SetActive(false);

                        _sortAbilityTypeRoll.gameObject.SetActive(true);

                        int idx = PartyManager.getCardSortIndex(_listType);
                        _sortAbilityTypeRoll.BringIn(idx);

                        break;
                    }
            }

		}
		// The fade background and collider mark the panel as open, and IsSortListIn reads that
		// collider.
		_fadeBG.SetActive( true );
		_nullSortSelect.collider.enabled = true;
	}
	
	/// <summary>
	/// Handles a confirmed filter pick. Sort and filter are committed together, so the sort is read
	/// from whichever sort drum matches the current category.
	/// </summary>
	private void	SelectFilter( DrumRollItem selectedItem )
	{
		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		int					selectNumber	= selectedItem.GetIndex();
		PartyManager.FilterType		nowFilter 		= PartyManager._cardFilterType[(int)_listType];
		PartyManager.FilterType		tmpfilter 		= (PartyManager.FilterType)selectNumber;
		int					nowSort			= PartyManager.getCardSortIndex(_listType);
		
		int tmpsort;

        // The category was last set by the filter drum's change callback or by BringSortList, so
        // this is the drum the user sees.
        PartyManager.eSortListType current_sort = PartyManager.sortListType;
        DrumRoll target_roll = null;
        switch (current_sort)
        {
            default:
            case PartyManager.eSortListType.kNormal: target_roll = _sortSelectRoll; break;
            case PartyManager.eSortListType.kVoiceActor: target_roll = _sortVoiceActorRoll; break;
            case PartyManager.eSortListType.kGraphicDesigner: target_roll = _sortGraphicDesignerRoll; break;
            case PartyManager.eSortListType.kAbilityType: target_roll = _sortAbilityTypeRoll; break;
        }

        // The sort is taken from where that drum has snapped, even if the user never touched it.
        tmpsort = target_roll.GetSnappedItem().GetIndex();

		
			
		DebugUtils.Log( "SelectFilter: filter = " + tmpfilter.ToString() + ", sort = " + tmpsort.ToString(), eDebugLogLevel.Verbose );
		// 選択したフィルターが前回使用したものと違ったら、ページ更新する
		if( nowFilter != tmpfilter || nowSort != tmpsort )
		{
			// A change to either value is written back to the static per-type filter and sort
			// store, and then the list is rebuilt from it.
			PartyManager.setSortListType( tmpfilter );
			
			// The rebuild reads these statics, so they must be written before CreateCardList.
			PartyManager._cardFilterType[(int)_listType] = tmpfilter;
            PartyManager.setCardSortIndex(_listType, tmpsort );
			CreateCardList( _listType, _curPartyIdx );
			SetCardTex();
			
			string str = selectedItem.GetText();
			_txtFilterType.text = str;
			
			// The sort label uses the same out-of-range fallback to label 0 as CreateCardList.
			str = PartyManager.sortTextArray[tmpsort >= PartyManager.sortTextArray.Length ? 0 : tmpsort];
			_txtSortType.text = str;
		}
		
		// The panel closes whether or not anything changed.
		DismissSortPanel();
	}
	
	/// <summary>
	/// Handles a confirmed sort pick, mirroring SelectFilter: here the sort comes from the picked
	/// item and the filter from the filter drum's snapped item.
	/// </summary>
	private void	SelectSort( DrumRollItem selectedItem )
	{
		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		int					selectNumber	= selectedItem.GetIndex();
		int					nowSort			= PartyManager.getCardSortIndex(_listType);
		int		sort			= selectNumber;
		PartyManager.FilterType		nowFilter		= PartyManager._cardFilterType[(int)_listType];
		// The snapped filter index is cast straight to FilterType, relying on the drum's item
		// order matching the enum.
		PartyManager.FilterType		filter			= (PartyManager.FilterType)_filterSelectRoll.GetSnappedItem().GetIndex();

		DebugUtils.Log( "SelectSort: sort = " + sort.ToString() + ", filter = " + filter.ToString(), eDebugLogLevel.Verbose );
		
		// 選択したソートがもとと違ったら更新
		if( nowSort != sort || nowFilter != filter )
		{
			// Same commit-then-rebuild order as in SelectFilter.
			PartyManager.setSortListType( filter );
			
			PartyManager._cardFilterType[(int)_listType] = filter;
			PartyManager.setCardSortIndex(_listType, sort );
			CreateCardList( _listType, _curPartyIdx );
			SetCardTex();
			
			string str = PartyManager._filterTypeTxt[(int)filter];
			_txtFilterType.text = str;
			str = selectedItem.GetText();
			_txtSortType.text = str;
		}
		
		// The panel closes whether or not anything changed.
		DismissSortPanel();
	}

	/// <summary>
	/// Closes the sort panel. It expects BringSortList to have built the rolls and fade background
	/// already, since none of them are null-checked here.
	/// </summary>
	public void  DismissSortPanel()
	{
		_filterSelectRoll.Dismiss( false );
		_sortSelectRoll.Dismiss( false );
		_sortVoiceActorRoll.Dismiss( false );
		_sortGraphicDesignerRoll.Dismiss( false );
		_sortAbilityTypeRoll.Dismiss( false );
		_fadeBG.SetActive( false );
		_nullSortSelect.collider.enabled = false;
	}
	
	//------------------------------------------------------------------
	/// <summary>
	/// カードテクスチャのページングを行う
	/// </summary>
	/// <param name='direction'>
	/// Direction.
	/// </param>
	private void	ReplaceTexture( int direction )
	{
		// Called before each recycle.
		_resourceManager.UnloadResouces( 30, false );
		
		int	targetCardIdx    = 0;	// キャラリスト用
		int targetListIdx    = 0;	// カードリスト用
		// Distance from the anchor to either end of the pool ring. With 13 items this is 6, so the
		// ring runs from anchor - 6 to anchor + 6.
		int defaultAnchorIdx = (_itemNum - 1) / 2;

		CardListItem  listItem = null;

		if( direction > 0 )
		{
			// Rightward: the ring's leftmost item (anchor - 6, modulo 13) is placed one cell after
			// the rightmost (anchor + 6). Example from the start with anchor 6: item 0 moves after
			// item 12, gets card 13, and the anchor becomes 7.
			targetCardIdx = (_itemNum + (_anchorIdx - defaultAnchorIdx)) % _itemNum;
			targetListIdx = _rightMostIdx;
			
			listItem = _listItems[targetCardIdx];
			// Adding 13 before the modulo in the other index keeps the value non-negative. This
			// one needs no such padding, as both terms are positive.
			int     dstIdx = (_anchorIdx + defaultAnchorIdx) % _itemNum;
			float   localPosX = _listItems[dstIdx].GetLocalPositionX();
			localPosX += _listRootChara.cellWidth;
			listItem.SetLocalPositionX( localPosX );

			// The anchor moves one step along the ring, so the middle of the 13 bound cards is
			// still the item Update checks.
			_anchorIdx = (_anchorIdx + 1) % _itemNum;	// 1つ先にずらす
		}
		else
		{
			// Leftward: the ring's rightmost item (anchor + 6) is placed one cell before the
			// leftmost (anchor - 6) and gets the card at _leftMostIdx. With anchor 7 this moves
			// item 0 back in front of item 1.
			targetCardIdx = (_anchorIdx + defaultAnchorIdx) % _itemNum;
			targetListIdx = _leftMostIdx;
			
			listItem = _listItems[targetCardIdx];
			int     dstIdx = (_itemNum + (_anchorIdx - defaultAnchorIdx)) % _itemNum;
			float   localPosX = _listItems[dstIdx].GetLocalPositionX();
			localPosX -= _listRootChara.cellWidth;
			listItem.SetLocalPositionX( localPosX );

			// Adding 13 keeps the result non-negative when the anchor is 0. For example, (13 + (0
			// - 1)) % 13 = 12.
			_anchorIdx = (_itemNum + (_anchorIdx - 1)) % _itemNum;	// 1つ前にずらしておく
		}
		DebugUtils.Log( "ReplaceTexture( " + direction + " ) target = " + targetCardIdx + 
						", anchorItem = " + _listItems[_anchorIdx].name, eDebugLogLevel.Verbose );
		
		// The recycled item is renamed with its card index so its name matches the card it now
		// shows.
		listItem.gameObject.name = string.Format("CardListItem_{0:D3}", targetListIdx);
		listItem.SetCardInfo( _cardList[targetListIdx] );
		// The party tag logic matches CreateCardList, so a recycled item is tagged like a freshly
		// built one.
		if( _listType == PartyManager.ListType.Party_Other ||
		    _listType == PartyManager.ListType.Party_Select )
		{
			bool mainflag = (_partyManager.MainPartyIdx == _curPartyIdx);
			if( _cardList[targetListIdx]._type == PartyManager.CharacterType.Party )
			{
				listItem.SetPartyTag( PartyManager.CharacterType.Party,
				                      _partyManager.GetMainPartyIdx(_curPartyIdx, _cardList[targetListIdx]._cardInfo.idx),
				                      mainflag );
			}
			else if( _cardList[targetListIdx]._type == PartyManager.CharacterType.Sub )
			{
				listItem.SetPartyTag( PartyManager.CharacterType.Sub,
				                      _partyManager.GetSubPartyIdx(_curPartyIdx, _cardList[targetListIdx]._cardInfo.idx),
				                      mainflag );
			}
			else
			{
				listItem.SetPartyTag( _cardList[targetListIdx]._type, -1, mainflag );
			}
		}
		else
		{
			// 編成画面でメインキャラの場合のみ枠を添付しておく
			if( _cardList[targetListIdx]._type == PartyManager.CharacterType.Party )
			{
				int		mainIdx = _partyManager.GetMainPartyIdx( _curPartyIdx, _cardList[targetListIdx]._cardInfo.idx );
				if( mainIdx == 0 )
				{
					listItem.SetPartyTag( PartyManager.CharacterType.Party, 0, true );
				}
			}
		}
		
		listItem.SetLockState( _listType == PartyManager.ListType.Party_Other );
		
		// Selling items are re-flagged from the newly bound card's price, lock and deck
		// membership.
		if( _listType == PartyManager.ListType.Selling )
		{
			bool sellflag = true;
			if( listItem.GetSellPrice() == 0 ||
				listItem.GetCardInfo().locked    == true || 
				_partyManager.ExistInAnyPartyDeck( listItem.GetCardInfo().idx ) == true )
			{
				sellflag = false;
			}
			listItem.SetSellPrice( sellflag );
		}

		// The texture is refreshed and the state recomputed, since both depend on the new card.
		listItem.SetCardTex( true );
		ResetCardstate( targetCardIdx );
	}

	//------------------------------------------------------------------
	private void  UpdateScrollBar()
	{
		// The thumb position and width are derived from the panel's current x each frame. Negative
		// x means the list has been dragged toward later cards.
		float		panelPosX  = _panelTrans.localPosition.x;
		Vector3		barPos     = _transScrollBar.localPosition;
		Vector3		barScale   = _transScrollBar.localScale;
		
		// At or near the start (x ≥ -10), the thumb is pinned to the left end and shrinks as the
		// panel is pulled past the start. With a step of 38 and x = 380: (1 - 380/760) × 144.4 =
		// 72.2.
		if( panelPosX >= -10f )
		{
			barPos.x = 0f;

			// The ratio of overscroll to the track length drives the shrink. The width never drops
			// below 16 so the thumb stays visible.
			float	response = 1.0f - ( panelPosX / _scrollBarSize );
			response *= ( _scrollStep * 3.8f );
			if( response < 16f )
			{
				response = 16f;
			}
			
			barScale.x = response;
			
			_transScrollBar.localScale = barScale;
		}
		else if( panelPosX <= _scrollPosMax )
		{
			// Past the end, the thumb shrinks by the overscroll distance in the same way and is
			// pinned so its right edge meets the track end (x = 760 - width).
			float		response = 1.0f - Mathf.Abs( panelPosX - _scrollPosMax ) / _scrollBarSize;
			response *= ( _scrollStep * 3.8f );
			if( response < 16f )
			{
				response = 16f;
			}
			barScale.x = response;
			
			_transScrollBar.localScale = barScale;

			// Right-aligns the shrunken thumb, so it never runs past the track.
			barPos.x = (_scrollBarSize - barScale.x);
		}
		else
		{
			// Mid-list, the thumb moves one step per card scrolled. With cellWidth 200, step 38
			// and x = -1000, that is 5 cards, so the thumb sits at 190.
			barPos.x = -panelPosX / _listRootChara.cellWidth * _scrollStep;

			// Mid-list, the thumb keeps its full width of 3.8 card shares, with the same 16-unit
			// minimum.
			float		response = _scrollStep * 3.8f;
			if( response < 16f )
			{
				response = 16f;
			}
			barScale.x = response;
			
			_transScrollBar.localScale = barScale;
		}
		_transScrollBar.localPosition = barPos;
	}

	// パネルが動き終わったらパネル情報を送信
	private void TweenReceiverCardList()
	{
		// The outside receiver is told of every finished panel tween, in either direction.
		if( _tweenEventReceiver != null )
		{
			_tweenEventReceiver.SendMessage( _reciverFuncName, SendMessageOptions.DontRequireReceiver );
		}

		// Disabled at the end of either direction. BringIn and Dismiss re-enable it when the next
		// tween starts.
		_tweenChara.collider.enabled = false;

		// A forward finish marks the panel as in. A reverse finish deactivates it and marks it
		// out.
		if( _tweenChara.direction == AnimationOrTween.Direction.Forward )
		{
			_isPanelIn = true;
		}
		else
		{
			// Deactivated only after the reverse tween has played, so the slide-out stays visible.
			_tweenChara.gameObject.SetActive( false );
			_isPanelIn = false;

			// Without the cost block, the card-count label returns from BringIn's y 195 to the
			// layout default of 285.
			if( _nullCostInfo.activeSelf == false )
			{
				Vector3 pos = _nullCardNum.localPosition;
				pos.y = 285f;
				_nullCardNum.localPosition = pos;
			}
		}
	}

	// ソートボタンが動き終わったら動作無効
	private void TweenReceiverSortBtn()
	{
		// After the reverse tween the sort button is hidden and the sort panel's collider turned
		// off. A forward finish changes nothing.
		if( _tweenSortButton.direction != AnimationOrTween.Direction.Forward )
		{
			_btnSort.SetActive( false );
			_nullSortSelect.collider.enabled = false;
		}
	}
}
