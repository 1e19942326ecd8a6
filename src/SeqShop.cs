/*
 * Runs the shop screen: it fetches the item list from the server, builds one row per enabled item
 * and drives buying through dialogs. Start requests the list. On success it builds rows and shows
 * the first-visit guide if needed; on failure a dialog sends the player back to Map. Tapping a row
 * calls OnSelectItem, which opens a quantity drum roll. OnDecideNum checks stones, asks for
 * confirmation, calls purchaseShopItem and then rebuilds the list. OnSelectArcanaSlot and OnExpand
 * buy card-slot expansions the same way. _state decides what the Android back key does, and each
 * frame every row's countdown is refreshed.
 */
using UnityEngine;
using System.Collections.Generic;

public class SeqShop : MonoBehaviour {

	public UILabel 		_stoneNum		;
	public UITable 		_listTable   	;
	public GameObject   _UITop			;
	public UITweener 	_tweener		;
	public GameObject 	_PurchaseStone	;
	public GameObject   _nullSaleInfo   ;
	public GameObject 	_PurchaseExpand	;

	private PanelCoinShop					_coinShop               ;
	private ShopItemDesc					_currentItem			;
	private DrumRoll						_drumRoll 				;
	private PanelCommonDialog		_cmnDialog			;
	/// <summary>
	/// Row objects made by InitializeShopItem. They are destroyed and rebuilt every time that
	/// method runs.
	/// </summary>
	private List<GameObject>	_itemObjList 		= new List<GameObject>();	
	private eState							_state					;
	/// <summary>
	/// Slots added per expansion; used both for the dialog text and for hiding the expand entry
	/// near the cap.
	/// </summary>
	private readonly int					_expandNum 				= 5;
	/// <summary>
	/// Init until the list arrives or the guide closes, Select when idle, StoneShop while the coin
	/// panel is open, BuyCheck during drum-roll or dialog flows, and Exit once the Map change has
	/// started.
	/// </summary>
	private enum eState
	{
		Init		,
		Select		,
		StoneShop	,
		BuyCheck	,
		Exit		,
	}

	// 使用 this 初始化
	void Start () 
	{
		SoundManager.GetBgmPlayer().Play( "BGM_MENU" );
		_listTable.Reposition();
		SequenceManager.ShowProgressIcon( true );
		_state = eState.Init;
		_cmnDialog = null;
		// Both OK and ERR_API_NOT_MODIFIED count as success. The progress icon is hidden before
		// the destroyed-object check so it is cleared either way.
		DataManager.accessor.checkShopItem( ( DP_RESULT res )=>
		{
			SequenceManager.ShowProgressIcon( false );
			DebugUtils.Assert( this != null, "在Lambda演算中对象无效" ); if( this == null ){ return; }
			if( res == DP_RESULT.OK
			||  res == DP_RESULT.ERR_API_NOT_MODIFIED )
			{
				DebugUtils.Log( "ShopList OK", eDebugLogLevel.Verbose );
				InitializeShopItem();
				_tweener.Play( true );
				
				if( DataManager.user.player.CheckClientFlag( USER_FLAGS.READ_SHOP_GUIDE ) == true )
				{
					_state = eState.Select;
				}
				else
				{
					// The guide sets _state to Select when it closes, so until then the state
					// stays Init and the back key is ignored.
					SetFirstShopInfo();
				}
			}
			else
			{
				System.Action<bool> buttonCallback = delegate( bool r )
				{
					SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
					DebugUtils.Assert( this != null, "在Lambda演算中对象无效" ); if( this == null ){ return; }
					_cmnDialog.Dismiss( true );
					_state = eState.Select;
					// The only way out of this dialog is back to Map.
					OnClickMap();
				};
				GameObject dialog = NGUITools.AddChild( _UITop, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
				_cmnDialog = dialog.GetComponent<PanelCommonDialog>();
				_cmnDialog.SetCommonDialog( buttonCallback, PanelCommonDialog.TitleType.None, string.Empty, "无法取得商店的信息。\n返回之前的画面", true, false );
				_cmnDialog.SetOKButtonTxt( "OK" );
			}
		} );
		// Runs right away with current local data, without waiting for the list request.
		UpdateStoneNum();
	}

	// Update is called once per frame
	void Update () 
	{
		if( true == SequenceManager.IsAndroidBack()			// Andoridの戻るボタンが押されて
		&&  false == SequenceManager.GetBlockFlag()			// ブロック中でもなく
		&&  SequenceManager.GetTransitionState() == LoadingTransition.TransitionState.Max )		// 遷移中でもない
		{
			// In Select, back leaves for Map. In BuyCheck with only the drum roll open, back acts
			// as a cancel through OnDecideNum(null). Every other state ignores it.
			if ( _state == eState.Select ) 
			{
				OnClickMap();
				return;
			}
			else if (_state == eState.BuyCheck && _cmnDialog == null && _drumRoll != null) 
			{
				OnDecideNum(null);
				return;
			}
		}
		// Any row whose sale end has passed makes the whole list rebuild. Rebuilding rereads
		// DataManager.shop.list, so rows for items that are no longer enabled disappear.
		bool initFlag = false;
		foreach( GameObject obj in _itemObjList )
		{
			ShopListItem item = obj.GetComponent<ShopListItem>();
			if( item.UpdateTimeLeft() == false )
			{
				initFlag = true;
			}
		}
		if( initFlag == true )
		{
			InitializeShopItem();
		}
	}

	private void InitializeShopItem()
	{
		foreach( GameObject instObj in _itemObjList )
		{
			// Immediate destruction keeps old rows out of the Reposition at the end of this
			// method.
			DestroyImmediate( instObj );
		}
		_itemObjList.Clear();
		// Hides the stone-purchase entry when purchasing is off or there is no purchase data;
		// nothing in this class shows it again.
		if( DataManager.gameinfo.settings.purchase == false 
		|| DataManager.shop.purchase == null )
		{
			_PurchaseStone.SetActive(false);
		}
		else
		{
			bool nullSaleInfoFlag = false;
			_nullSaleInfo.SetActive(nullSaleInfoFlag);
		}
		
		//扩充
		if( DataManager.config.card_limit < (DataManager.user.player.cardMax + _expandNum)) 
		{
			_PurchaseExpand.SetActive(false);
		}
		
		int listIndex = 0;
		foreach( ShopItemDesc desc in DataManager.shop.list )
		{
			// Disabled entries get no row, and listIndex counts only shown rows, so row names stay
			// consecutive.
			if( desc.enable == false )
			{
				continue;
			}
			GameObject obj = NGUITools.AddChild( _listTable.gameObject, Resources.Load( "2D/Prefab/Shop/ShopListItem" ) as GameObject );
			ShopListItem item = obj.GetComponent<ShopListItem>();
			// Passing this object lets the row send OnSelectItem back here when tapped.
			item.Initialize( listIndex, desc, this.gameObject );
			_itemObjList.Add( obj );
			++listIndex;
		}
		_listTable.Reposition();
	}

	private void OnSelectCoinShop() 
	{

		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		// The coin shop panel is created on first use and reused afterwards.
		if( _coinShop == null )
		{
			GameObject obj = NGUITools.AddChild( _UITop,  Resources.Load( "2D/Prefab/Shop/Null_CoinShop" ) as GameObject );
			_coinShop = obj.GetComponent<PanelCoinShop>();
		}
		_coinShop.setCloseCallback( this.gameObject, "OnCloseCoinShop" );
		_coinShop.BringIn();
		_state = eState.StoneShop;
	}
	private void OnCloseCoinShop()
	{
		// Called by name from the coin shop's close callback; it refreshes the list and stone
		// count and returns to Select.
		InitializeShopItem();
		UpdateStoneNum();
		_state = eState.Select;
	}

	private void UpdateStoneNum()
	{
		// "#,0" adds group separators, for example 12345 becomes "x 12,345".
		_stoneNum.text = "x " + DataManager.user.player.soulStone.ToString("#,0");
	}

	private void OnSelectArcanaSlot()
	{
		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		_state = eState.BuyCheck;
		// Only checks for at least one stone; the server result in OnExpand decides the real
		// outcome. With cardMax 40 the text shows 40 → 45.
		if (DataManager.user.player.soulStone > 0) 
		{
			int before = DataManager.user.player.cardMax;
			int after  = before + _expandNum;
			string content = NGUIFontColorTag.green + "使用1个精灵石[-]，\n扩充卡片放置空间\n" + before + "张　→　" + NGUIFontColorTag.red + after + "张[-]" + "\n\n确认吗？";
			GameObject dialog = NGUITools.AddChild( _UITop, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
			_cmnDialog = dialog.GetComponent<PanelCommonDialog>();
			_cmnDialog.SetCommonDialog( gameObject, "OnExpand", PanelCommonDialog.TitleType.None, string.Empty, content, true, true );
			_cmnDialog.SetOKButtonTxt("扩充");
			_cmnDialog.SetCancelButtonTxt("放弃");
		}
		else
		{
			ErrorStoneShortage();
		}
	}

	//切れた時に処理
	private void ErrorStoneShortage()
	{
		// Shared by the expansion and purchase paths; closing it always returns to Select.
		System.Action<bool> RETURN_BUTTON = delegate( bool res )
		{
			SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
			DebugUtils.Assert( this != null, "在Lambda演算中对象无效" ); if( this == null ){ return; }
			_cmnDialog.Dismiss( true );
			_cmnDialog = null;
			_state = eState.Select;
		};
		
			GameObject dialog = NGUITools.AddChild( _UITop, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
			_cmnDialog = dialog.GetComponent<PanelCommonDialog>();
			_cmnDialog.SetCommonDialog( RETURN_BUTTON, PanelCommonDialog.TitleType.Texture, "com_gui_Caption_Caution", "精灵石不足", true, false );
			_cmnDialog.SetOKButtonTxt("OK");
	}
	
	private void OnExpand( string buttonName )
	{
		_cmnDialog.Dismiss(true);
		_cmnDialog = null;
		// Compares against the cancel label set in OnSelectArcanaSlot, so the two strings must
		// stay identical.
		if(buttonName == "放弃")
		{
			SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
			_state = eState.Select;
		} 
		else
		{
			SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
			SequenceManager.ShowProgressIcon( true );
			DataManager.accessor.extendCardBox( ( DP_RESULT res )=>
			{
				SequenceManager.ShowProgressIcon( false );
				DebugUtils.Assert( this != null, "在Lambda演算中对象无效" ); if( this == null ){ return; }
				// On success the stone count and list are refreshed first, so the expand entry may
				// be hidden, and the dialog then shows the new cardMax.
				if( res == DP_RESULT.OK )
				{
					UpdateStoneNum();
					InitializeShopItem();
					GameObject successDialog = NGUITools.AddChild( _UITop, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
					_cmnDialog = successDialog.GetComponent<PanelCommonDialog>();
					_cmnDialog.SetCommonDialog( ( bool r )=>
					{
						DebugUtils.Assert( this != null, "在Lambda演算中对象无效" ); if( this == null ){ return; }
						SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
						_cmnDialog.Dismiss( true );
						_cmnDialog = null;
						_state = eState.Select;
					}, PanelCommonDialog.TitleType.None, string.Empty, "将卡片放置空间扩充至" + DataManager.user.player.cardMax + "张了！", true, false );
					_cmnDialog.SetOKButtonTxt("OK");
				}
				else if( res == DP_RESULT.ERR_USER_OVER_CARD_MAX_LIMIT )
				{
					string msg ="";
						msg = "卡片放置空间已达最大值。";

					GameObject dialog = NGUITools.AddChild( _UITop, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
					_cmnDialog = dialog.GetComponent<PanelCommonDialog>();
					_cmnDialog.SetCommonDialog( ( bool ret )=>
                            {
								DebugUtils.Assert( this != null, "在Lambda演算中对象无效" ); if( this == null ){ return; }
	                                SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
									_cmnDialog.Dismiss( true );
									_cmnDialog = null;
	                                _state = eState.Select;
                            }, PanelCommonDialog.TitleType.None, string.Empty,msg, true, false );

					_cmnDialog.SetOKButtonTxt("OK");
				}
				else if( res == DP_RESULT.ERR_PURCHASE_LACK )
				{
					ErrorStoneShortage();
				}
				else
				{
					GameObject dialog = NGUITools.AddChild( _UITop, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
					_cmnDialog = dialog.GetComponent<PanelCommonDialog>();
					_cmnDialog.SetCommonDialog( ( bool r )=>
                            {
	                                SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
								DebugUtils.Assert( this != null, "在Lambda演算中对象无效" ); if( this == null ){ return; }
									_cmnDialog.Dismiss( true );
									_cmnDialog = null;
	                                _state = eState.Select;
                            }, PanelCommonDialog.TitleType.None, string.Empty, "发生错误，\n无法扩充", true, false );
					_cmnDialog.SetOKButtonTxt("OK");
				}
			} );
		}
	}
	
	private void OnSelectItem( ShopItemDesc item )
	{
		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		List<string> list = new List<string>();
		list.Add( "不购买" );
		// Without a limit the drum offers 1–10. With limit 3 and bought 1 it offers 1–2. With
		// bought ≥ limit it offers only the entry at index 0.
		int maxNum = 10;
		if( item.limit > 0 )
		{
			maxNum = item.limit - item.bought;
		}
		// Entry 0 means no purchase, so a drum index equals the quantity chosen.
		for( int i = 1; i <= maxNum; ++i )
		{
			list.Add( "购买　" + i.ToString() + "个" );
		}
		
		GameObject obj = NGUITools.AddChild( _UITop.gameObject, Resources.Load( "2D/Prefab/Common/Panel_DrumRoll" ) as GameObject );
		obj.transform.localPosition = new Vector3( -70, 0, 0 );
		_drumRoll = obj.GetComponent<DrumRoll>();
		_drumRoll.Initialize( list, 0, gameObject, "OnDecideNum" );
		_drumRoll.BringIn();
		_currentItem = item;
		_state = eState.BuyCheck;
	}
	
	void OnDecideNum( DrumRollItem selectElem )
	{
		_drumRoll.Dismiss( true );
		_drumRoll = null;

		// A null selection (back key) and index 0 are both treated as a cancel.
		if( selectElem != null && selectElem.GetIndex() > 0 )
		{
			SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
			int numPurchase = selectElem.GetIndex();
			// Local cost check: price 30 × 3 = 90 against 80 stones opens the shortage dialog
			// without calling the server.
			if( (numPurchase * _currentItem.price) > DataManager.user.player.soulStone )
			{
				ErrorStoneShortage();
			}
			else
			{
				string content = "消耗" + (numPurchase * _currentItem.price).ToString() + "个精灵石\n[009900]购买" + numPurchase.ToString() + "个" + _currentItem.title + "[-]，\n要继续吗？";
				string okButton = "购买";
				string cnButton = "放弃";
				GameObject dialog = NGUITools.AddChild( _UITop.gameObject, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
				// This dialog is kept in a local, not _cmnDialog, and the lambdas capture it to
				// dismiss it.
				PanelCommonDialog cmnDialog = dialog.GetComponent<PanelCommonDialog>();
				cmnDialog.SetCommonDialog( ( bool result )=>
				{
					DebugUtils.Assert( this != null, "在Lambda演算中对象无效" ); if( this == null ){ return; }
					cmnDialog.Dismiss( true );
					if( result == true )
					{
						SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
						SequenceManager.ShowProgressIcon( true );
						DataManager.accessor.purchaseShopItem( (DP_RESULT res)=>
						{
							DebugUtils.Assert( this != null, "在Lambda演算中对象无效" ); if( this == null ){ return; }
							if( res == DP_RESULT.OK )
							{
								DebugUtils.Log( "ShopPurchase OK", eDebugLogLevel.Verbose );
								GameObject dialog2 = NGUITools.AddChild( _UITop.gameObject, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
								PanelCommonDialog cmnDialog2 = dialog2.GetComponent<PanelCommonDialog>();
								cmnDialog2.SetCommonDialog( ( bool result2 )=>
								{
									DebugUtils.Assert( this != null, "在Lambda演算中对象无效" ); if( this == null ){ return; }
									// Raises the local bought count only when the success dialog
									// closes, so the rebuilt rows show the new remaining count.
									_currentItem.bought += numPurchase;
									InitializeShopItem();
									SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
									cmnDialog2.Dismiss( true );
									_state = eState.Select;
								}, PanelCommonDialog.TitleType.CommonBase, "确认", "已购入", true, false );
							}else
							{
								GameObject dialog2 = NGUITools.AddChild( _UITop.gameObject, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject ); 
								PanelCommonDialog cmnDialog2 = dialog2.GetComponent<PanelCommonDialog>();
								string msg = string.Empty;
								switch( res )
								{
								case DP_RESULT.ERR_SHOP_NOT_SELL: msg = "目前未销售，\n";   break;
								case DP_RESULT.ERR_SHOP_OVER_LIMIT: msg = "已达销售数的上限，\n";  break;
								default: msg = "出现错误，\n";	break;
								}
								msg += "因此无法购买";

				                cmnDialog2.SetCommonDialog( ( bool result2 )=>
				                                                        {
									DebugUtils.Assert( this != null, "在Lambda演算中对象无效" ); if( this == null ){ return; }
					                                                            SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
					                                                            cmnDialog2.Dismiss( true );
					                                                            _state = eState.Select;
				                                                        }, PanelCommonDialog.TitleType.CommonBase, "确认", msg, true, false );
							}
							// Runs after either result dialog is created, so the stone count and
							// rows refresh while the dialog is still showing.
							SequenceManager.ShowProgressIcon( false );
							UpdateStoneNum();
							InitializeShopItem();
						}, _currentItem.goods_id, numPurchase );
					}
					else
					{
						SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
						_state = eState.Select;
					}
					
				}, PanelCommonDialog.TitleType.None, string.Empty, content, true, true );
				cmnDialog.SetOKButtonTxt( okButton );
				cmnDialog.SetCancelButtonTxt( cnButton );
			}
		}
		else
		{
			SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
			_state = eState.Select;
		}
	}

	private void OnClickMap()
	{
		// The Exit check stops repeated taps or back presses from changing sequence twice.
		if( _state == eState.Exit )
		{
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
		SequenceManager.ChangeSequence( "Map" );
		_state = eState.Exit;
	}
	
	private void SetFirstShopInfo()
	{
		FirstDesc.ShowFirstDesc(()=>{
			DebugUtils.Assert( this != null, "在Lambda演算中对象无效" ); if( this == null ){ return; }
		            	_state = eState.Select;
		}, eFirstDescID.SHOP_GUIDE, _UITop, true);
	}
}
