/*
 * Shows one party in a scrolling list of six card slots: four main members and two sub members.
 * Each slot has an empty-box placeholder whose button message targets that slot's card item.
 * InitPartyList supplies the PartyManager and sequence object. CreatePartyList then creates card
 * items from a prefab on first use and reuses them later. Taps and detail requests are forwarded
 * to the sequence object by SendMessage, but only while _updatePanel is set. The tween runs
 * backward to show the panel and forward to hide it, and TweenReceiverPartyList finishes each
 * direction.
 */
using UnityEngine;

/// <summary>
/// パーティ編成リストパネル
/// </summary>
public class PanelPartyList : MonoBehaviour
{
	public CardResourceManager		_resourceManager;
	public UITable					_uiTable = null;
	public UITweener				_tweenParty = null;
	/// <summary>
	/// Slots 0–3 take the main members and 4–5 the sub members; _emptyBox uses the same indices.
	/// </summary>
	public GameObject[]				_nullPartyItem = null;		// 生成先
	public GameObject[]				_emptyBox = null;			// 空ボックスリンク
	public UIDraggablePanel			_dragPanel = null;
	public UIButton					_btnSetMainParty = null;
	public GameObject				_mainBtnAnim = null;
	public UISprite					_btnSprite = null;

	private GameObject					_seqObj = null;
	private PartyManager				_partyManager = null;
	/// <summary>
	/// Both lists are null until InitPartyList runs. After that they grow on first use and keep
	/// their items across CreatePartyList calls.
	/// </summary>
	private System.Collections.Generic.List<CardListItem>	_listItemsMain = null;
	private System.Collections.Generic.List<CardListItem>	_listItemsSub = null;
	private int							_curPartyIdx = 0;
	private bool						_updatePanel = false;

	private readonly string				_spriteSetMain = "main_gui_ButtonParty_01";
	private readonly string				_spriteMainParty = "main_gui_ButtonParty_02";

	void Awake()
	{
		_partyManager = null;
		_updatePanel = false;
		_mainBtnAnim.SetActive( false );
	}
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {		
	}

	/// <summary>
	/// Dispパーティ編成一組目(メイン)入替リストの初期化
	/// </summary>
	public void InitPartyList( GameObject sequenceObj , PartyManager partyManager )
	{
		_partyManager = partyManager;
		_seqObj = sequenceObj;
		_listItemsMain = new System.Collections.Generic.List<CardListItem>();
		_listItemsSub = new System.Collections.Generic.List<CardListItem>();
	}

	/// <summary>
	/// 選択されたDispパーティ編成リストの生成 初期化含む
	/// </summary>
	/// <param name="partyIdx">Party index.</param>
	public void CreatePartyList( int partyIdx )
	{
		DebugUtils.Log( "CreatePartyList()" , eDebugLogLevel.Verbose );

		_resourceManager.UnloadResouces( 0 , true );
		_tweenParty.gameObject.SetActive( true );
		_curPartyIdx = partyIdx;

		System.Collections.Generic.List<PartyManager.MemberData> memberList = _partyManager.GetPartyMember( partyIdx );
		System.Collections.Generic.List<PartyManager.MemberData> subList = _partyManager.GetSubMember( partyIdx );
		int memberNum = 0;
		int subNum = 0;
		if ( memberList != null )
		{
			memberNum = memberList.Count;
		}
		if ( subList != null )
		{
			subNum = subList.Count;
		}
		DebugUtils.Log( "main = " + memberNum + ", sub = " + subNum , eDebugLogLevel.Verbose );

		GameObject goTmp = null;
		CardListItem cardItem = null;
		PartyManager.MemberData memData = null;
		UIButtonMessage btnMessage = null;
		// Character tags are only shown when the party being displayed is the main party.
		bool bSetCharaTag = _partyManager.MainPartyIdx == partyIdx;
		for( int i=0 ; i < 4 ; i++ )
		{
			// メインパーティ
			if ( i < memberNum )
			{
				memData = memberList[i];
				_emptyBox[i].SetActive( false );
			}else{
				// A missing member becomes a MemberData with no card, so the slot shows as empty
				// and its placeholder box is turned on.
				memData = new PartyManager.MemberData( null , PartyManager.CharacterType.Party );
				_emptyBox[i].SetActive( true );
			}
			// The first call creates the item under the slot's parent object. Later calls only
			// swap in the new member data.
			if ( i >= _listItemsMain.Count )
			{
				goTmp = NGUITools.AddChild( _nullPartyItem[i] , UnityEngine.Resources.Load("2D/Prefab/Party/CardListItem") as GameObject );
				goTmp.name = "CardListItem_Main_" + i;
				cardItem = goTmp.GetComponent<CardListItem>();
				_listItemsMain.Add( cardItem );
				cardItem.Initialize( _resourceManager , this.gameObject , memData );
			}else{
				cardItem = _listItemsMain[i];
				cardItem.SetCardInfo( memData );
			}
			
			cardItem.SetPartyTag( PartyManager.CharacterType.Party, i , bSetCharaTag );
			cardItem.SetLockState( true );
			
			// 空ボックスリンク
			btnMessage = _emptyBox[i].GetComponent<UIButtonMessage>();
			// A tap on the placeholder is routed to this slot's card item.
			btnMessage.target = cardItem.gameObject;

			cardItem.SetItemForSale( false , false );
			cardItem.SetCostInfo( false );
			cardItem.EnableCollider( true );
			cardItem.SetScrollBorder( 0 , 0 );
		}

		// サブパーティ
		int idx = 4;
		for(  int i=0 ; i < 2 ; i++ )
		{
			if ( i < subNum )
			{
				memData = subList[i];
				_emptyBox[idx].SetActive( false );
			}else{
				memData = new PartyManager.MemberData( null , PartyManager.CharacterType.Sub );
				_emptyBox[idx].SetActive( true );
			}
			if ( i >= _listItemsSub.Count )
			{
				goTmp = NGUITools.AddChild( _nullPartyItem[idx] , UnityEngine.Resources.Load("2D/Prefab/Party/CardListItem") as GameObject );
				goTmp.name = "CardListItem_Sub_" + i;
				cardItem = goTmp.GetComponent<CardListItem>();
				_listItemsSub.Add( cardItem );
				cardItem.Initialize( _resourceManager , this.gameObject , memData );
			}else{
				cardItem = _listItemsSub[i];
				cardItem.SetCardInfo( memData );
			}
			
			// The sub tag gets the overall slot index (4 or 5), not i.
			cardItem.SetPartyTag( PartyManager.CharacterType.Sub , idx , bSetCharaTag );
			cardItem.SetLockState( true );
			
			// 空ボックスリンク
			btnMessage = _emptyBox[idx].GetComponent<UIButtonMessage>();
			btnMessage.target = cardItem.gameObject;

			idx++;
			cardItem.SetItemForSale( false , false );
			cardItem.SetCostInfo( false );
			cardItem.EnableCollider( true );
			cardItem.SetScrollBorder( 0 , 0 );
		}

		_mainBtnAnim.SetActive( false );
		_dragPanel.DisableSpring(); // UIDraggablePanelの後にUITableを呼び出すこと

		// リストスクロールの座標をリセットする(見た目上正しくスクロールする為)
		_uiTable.Reposition();
		this.ResetListPositon();

		this.SetAllCardTex( true );
	}

	/// <summary>
	/// リストスクロールの座標をリセットする(見た目上正しくスクロールする為)
	/// </summary>
	private void ResetListPositon()
	{
		_dragPanel.DisableSpring();
		Vector3 vPos = _dragPanel.transform.localPosition;
		// Negating the local position and moving by it returns the panel to its origin. For
		// example, (0,-120,0) moves by (0,120,0) to (0,0,0).
		vPos *= -1.0f;
		_dragPanel.MoveRelative( vPos );
	}

	/// <summary>
	/// Dispパーティ編成画面を表示する
	/// </summary>
	public void BringIn()
	{
		if ( _tweenParty.gameObject.activeSelf == false )
		{
			_tweenParty.gameObject.SetActive( true );
		}
		// The collider stays enabled while the tween animates. TweenReceiverPartyList turns it off
		// when the tween ends.
		_tweenParty.collider.enabled = true;
		// Playing backward shows the panel, the opposite of Dismiss.
		_tweenParty.Play( false );
		this.SetMainPartyTagState();

		_updatePanel = true;
	}

	/// <summary>
	/// Dispパーティ編成画面を非表示にする
	/// </summary>
	public void Dismiss()
	{
		_tweenParty.collider.enabled = true;
		_tweenParty.Play( true );
		_mainBtnAnim.SetActive( false );
		_updatePanel = false;
	}

	/// <summary>
	/// Hide the specified hide.
	/// </summary>
	/// <param name='hide'>
	/// Hide.
	/// </param>
	public void Hide( bool hide )
	{
		_tweenParty.gameObject.SetActive( ! hide );
		_updatePanel = ! hide;
		if ( ! hide )
		{
			this.SetAllCardTex(true);
		}
	}

	/// <summary>
	/// 一組目メインパーティキャラをリーダーキャラに設定(Visual)
	/// </summary>
	public void SetLeaderTag()
	{
		// Marks the item holding party index 0 as the leader, stopping at the first match.
		for( int i=0 ; i < _listItemsMain.Count ; i++ )
		{
			if ( _listItemsMain[i].GetPartyIdx() == 0 )
			{
				_listItemsMain[i].SetPartyTag( PartyManager.CharacterType.Party , 0 , true );
				break;
			}
		}
	}

	/// <summary>
	/// サブパーティリンクのGameObject
	/// </summary>
	public GameObject GetSubCardItem( int idx )
	{
		if ( idx < 0 || idx >= _listItemsSub.Count )
		{
			return null;
		}

		// Sub index 0 maps to box 4 and index 1 to box 5. The placeholder is returned, not the
		// card item.
		int emptyIdx = 4 + idx;	// 空ボックスリンクのIndex
		return _emptyBox[emptyIdx].gameObject;
	}

	public UIDraggablePanel GetDragPanel()
	{
		return _dragPanel;
	}

	/// <summary>
	/// スクロール可能の切り替え
	/// </summary>
	/// <param name='disable'>
	/// Disable.
	/// </param>
	public void DisableScrollList( bool disable )
	{
		_dragPanel.enabled = ! disable;
	}

	public void OnCardTap( CardListItem listItem )
	{
		// Taps are ignored while the panel is dismissed or hidden.
		if ( _updatePanel == false )
		{
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		
		if ( listItem.GetCardInfo() == null )
		{
			DebugUtils.Log( "CardInfo of SelectedItem == null , type = " + listItem.GetCharaType() , eDebugLogLevel.Verbose );
		}else{
			DebugUtils.Log( "SelectedItem id = " + listItem.GetCardInfo().ID , eDebugLogLevel.Verbose );
		}
		// The target is stored before the message is sent, so the receiver can read it from the
		// PartyManager.
		_partyManager.SetChangeTarget( listItem );
		_seqObj.SendMessage( "ChangePartyMember" );
	}


	/// <summary>
	/// ボタン選択時処理(選。詳細ボタン選択)
	/// </summary>
	/// <param name='listItem'>
	/// List item.
	/// </param>
	public void OnButtonSelect( CardListItem listItem )
	{
		if ( _updatePanel == false )
		{
			return;
		}
		
		// 詳細表示
		CardInfo cardInfo = listItem.GetCardInfo();
		if ( cardInfo != null )
		{
			_seqObj.SendMessage( "ShowCardInfo" , cardInfo );

		}
	}

	/// <summary>
	/// メインボタンの表示と画像と光り状態の変更
	/// </summary>
	public void SetMainPartyTagState()
	{
		int mainPartyIdx = _partyManager.MainPartyIdx;
		// There are three states. If the shown party is the main party, the button is visible but
		// disabled with the main sprite. If another party has members, the button is enabled with
		// the set-main sprite and the glow animation. If another party is empty, the button is
		// hidden.
		if ( mainPartyIdx == _curPartyIdx )
		{
			// 現在表示中がメイン
			_btnSetMainParty.gameObject.SetActive( true );
			_btnSetMainParty.isEnabled = false;
			_btnSprite.spriteName = _spriteMainParty;
		}else{
			int memNum = _partyManager.GetPartyMemberNum( _curPartyIdx );
			if ( memNum > 0 )
			{
				_btnSetMainParty.gameObject.SetActive( true );
				_btnSetMainParty.isEnabled = true;
				_btnSprite.spriteName = _spriteSetMain;
				_mainBtnAnim.SetActive( true );
			}else{
				_btnSetMainParty.gameObject.SetActive( false );
			}
		}
	}

	/// <summary>
	/// メインに設定するボタンが押された
	/// </summary>
	private void SelectSetMain()
	{
		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		_btnSetMainParty.isEnabled = false;
		_btnSprite.spriteName = _spriteMainParty;
		_mainBtnAnim.SetActive( false );
		// After the main party switches to this one, its first member gets the leader tag.
		_partyManager.ResetMainPartyList( _curPartyIdx );
		this.SetLeaderTag();
	}
	
	/// <summary>
	/// 全パーティのカードテクスチャを設定
	/// @param [in] set = true:ON(カード表示) false:OFF(カード非表示)
	/// </summary>
	private void SetAllCardTex( bool set )
	{
		// Null checks cover calls made before InitPartyList has created the lists.
		if ( _listItemsMain != null )
		{
			foreach( CardListItem item in _listItemsMain )
			{
				item.SetCardTex( set );
				item.SetLockState( true );
			}
		}
		if ( _listItemsSub != null )
		{
			foreach( CardListItem item in _listItemsSub )
			{
				item.SetCardTex( set );
				item.SetLockState( true );
			}
		}
	}

	/// <summary>
	/// Animation End.
	/// </summary>
	private void TweenReceiverPartyList()
	{
		_tweenParty.collider.enabled = false;
		// A forward end means the dismiss has finished, so the panel is deactivated. A reverse end
		// means the panel is now shown, so card textures are turned back on.
		if ( _tweenParty.direction == AnimationOrTween.Direction.Forward )
		{
			_tweenParty.gameObject.SetActive( false );
		}else{
			SetAllCardTex(true);
		}
	}
}
