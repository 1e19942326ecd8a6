using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif


public class PanelCoinShop : MonoBehaviour
{	
	// ----------------------------------- enum -----------------------------------
	public enum PanelState
	{
		Open = 0,
		Close,
		CheckItem,
		CheckItem1,
		CheckItem2,
		ShopError,
		Select,
		Purchasing,
		PurchasingWait,
		EndPurchase,
		SND_Purchasing,
		SND_PurchasingWait,
		SND_EndPurchase_Success,
		SND_EndPurchase_Fail,
		Max,
	}

	// ----------------------------------- Property -----------------------------------
	public UITweener _panelTweener				= null;
	public UIDraggablePanel _panelItemList		= null;
	public UITable _listRoot					= null;
	public Collider _touchBlock					= null;

	// ----------------------------------- Member -----------------------------------
	private PanelState _state						= PanelState.Close;

	private int _selectedIdx = 0;

	private List<ShopCoinItem> _itemListNormal		= null;
	private List<ShopCoinItem> _itemListSale		= null;

	private StoneShopInfo[] _items					= null;
	public UILabel _currentCoin						= null;
	public UILabel _pleaseWait						= null;
	private float _pleaseWaitTimer					= 0f;

	private GameObject _parent						= null;
	private string _closeCallBackFunc				= null;

	private PanelCommonDialog _dialog				= null;

	private float _curBGMVolume;

	private void Awake(){
		_selectedIdx = -1;
		_itemListNormal = new List<ShopCoinItem>();
		_itemListSale = new List<ShopCoinItem>();
		_items = null;
		_curBGMVolume = SoundManager.GetBgmPlayer().GetCurrentVolume();

		Dismiss();
		_pleaseWait.gameObject.SetActive(false);
		_parent = null;
		_closeCallBackFunc = "";
		_state = PanelState.Close;
	}

	private void CreateList()
	{
		_listRoot.gameObject.SetActive(true);
		GameObject goTmp = null;
		ShopCoinItem item = null;
		int cnt = 0;
		int saleCnt = 0;
		for (int i=0;i<_items.Length;++i)	{
			//セールフラグ立ちは別スクロールリスト
			if( _items[i].sale != null && _items[i].sale.Length > 0 ){
				if( saleCnt < _itemListSale.Count ) {
					item = _itemListSale[saleCnt];
				}
				else {
					goTmp = NGUITools.AddChild(_listRoot.gameObject, Resources.Load("2D/Prefab/Shop/CoinButton2") as GameObject);
					item = goTmp.GetComponent<ShopCoinItem>();
					_itemListSale.Add(item);
				}

				item.SetSaleInfo(_items[i].sale);
				saleCnt++;
			}
			else {
				if( cnt < _itemListNormal.Count ) {
					item = _itemListNormal[cnt];
				}
				else {
					goTmp = NGUITools.AddChild(_listRoot.gameObject, Resources.Load("2D/Prefab/Shop/CoinButton") as GameObject);
					item = goTmp.GetComponent<ShopCoinItem>();
					_itemListNormal.Add(item);
				}
				cnt++;
			}

			if( !_listRoot.gameObject.activeInHierarchy ){
				item.gameObject.SetActive(true);
			}
			item.name = string.Format("ShopItem_{0:D2}", i);
			item.Initialize(i, _items[i].name, _items[i].price, gameObject, "Select");
		}

		if( cnt < _itemListNormal.Count ){
			for( int i = _itemListNormal.Count-1; i >= cnt; --i){
				ShopCoinItem item2 = _itemListNormal[i];
				_itemListNormal.Remove( item2 );
				item2.gameObject.SetActive(false);
				DestroyImmediate(item2.gameObject);
			}
		}

		if( saleCnt < _itemListSale.Count ){
			for( int i = _itemListSale.Count-1; i >= saleCnt; --i){
				ShopCoinItem item2 = _itemListSale[i];
				_itemListSale.Remove( item2 );
				item2.gameObject.SetActive(false);
				DestroyImmediate(item2.gameObject);
			}
		}

		ResetListPosition();

		_selectedIdx = -1;
	}

	private void Update () {
		if (SequenceManager.IsAndroidBack() && !SequenceManager.GetBlockFlag() && gameObject.activeSelf )
		{
			if( _state == PanelState.Select ) {
				OnTapClose();
				return;
			}
		}
		switch( _state ){
		case PanelState.CheckItem:
			_pleaseWaitTimer += Time.deltaTime;
			_pleaseWait.color = new Color(0f, 0f, 0f, 0.3f + Mathf.Abs(Mathf.Cos(2f * _pleaseWaitTimer)));
			break;
		case PanelState.CheckItem2:
			_pleaseWaitTimer += Time.deltaTime;
			_pleaseWait.color = new Color(0f, 0f, 0f, 0.3f + Mathf.Abs(Mathf.Cos(2f * _pleaseWaitTimer)));
			if( PurchaseDelegate.IsDownloadComplete() ){
				_pleaseWait.gameObject.SetActive(false);
				_pleaseWaitTimer = 0f;
				
				List<StoneShopInfo> tmpList = new List<StoneShopInfo>();
				foreach (var stoneInfo in DataManager.shop.purchase.list) {
					
					DebugUtils.Log("[Shop id] : " + stoneInfo.id, eDebugLogLevel.Verbose);
					DebugUtils.Log("[Shop price] : " + stoneInfo.price, eDebugLogLevel.Verbose);
					DebugUtils.Log("[Shop name] : " + stoneInfo.name, eDebugLogLevel.Verbose);
					DebugUtils.Log("[Shop stone] : " + stoneInfo.stone, eDebugLogLevel.Verbose);
					DebugUtils.Log("[Shop order_id] : " + stoneInfo.order_id, eDebugLogLevel.Verbose);
					DebugUtils.Log("[Shop product_type] : " + stoneInfo.product_type, eDebugLogLevel.Verbose);
					DebugUtils.Log("[Shop type_sort] : " + stoneInfo.type_sort, eDebugLogLevel.Verbose);
					DebugUtils.Log("[Shop stone] : " + stoneInfo.stone, eDebugLogLevel.Verbose);
					
					StoneShopInfo shopInfo = new StoneShopInfo();
					shopInfo.itemid = stoneInfo.id;
					shopInfo.price = stoneInfo.price.ToString("￥#,0");
					shopInfo.name = stoneInfo.name;
					shopInfo.addItemCount = stoneInfo.stone;
					shopInfo.orderId = stoneInfo.order_id;
					shopInfo.product_type = stoneInfo.product_type;
					shopInfo.type_sort = stoneInfo.type_sort;
					shopInfo.itemnum = 1;
					shopInfo.foxid = stoneInfo.fox;
					shopInfo.sale = stoneInfo.sale;
					
					tmpList.Add(shopInfo);
				}
				DebugUtils.Log("#### tmpList : " + tmpList.Count, eDebugLogLevel.Verbose);

				var sortedList = from info in tmpList orderby info.type_sort group info by info.type_sort into g select new { key = g.Key, infos = g };
				List<StoneShopInfo> resultList = new List<StoneShopInfo>();
				List<StoneShopInfo> tmpInfo = new List<StoneShopInfo>();
				foreach( var item in sortedList ){
					tmpInfo.Clear();
					tmpInfo = item.infos.ToList();
					tmpInfo.Sort((x,y)=>{return y.addItemCount - x.addItemCount;});
					resultList.AddRange(tmpInfo);
				}
				_items = resultList.ToArray();

				SequenceManager.ShowProgressIcon(false);

				if( _items != null && _items.Length > 0 ){
					// アイテム画像リソースセットアップ
					CreateList();
					_state = PanelState.Select;
				}else {
					SequenceManager.SetErrorWindow(
						(bool res) =>
						{ Dismiss(); },
						"目前无法购买精灵石。", "OK", null);
					_state = PanelState.ShopError;
				}
			}
			break;
		case PanelState.Purchasing:
			// ダウンロード待ち
			if( PurchaseDelegate.GetPurchaseStatus() == PurchaseDelegate.ePurchaseStatus.Download ){
				_state = PanelState.PurchasingWait;
				PurchaseDelegate.ExecTransactionCommit();
			}else if( PurchaseDelegate.GetPurchaseStatus() != PurchaseDelegate.ePurchaseStatus.Browsing ){
				// ブラウジング状態でなかったら購入しないで終了
				_state = PanelState.EndPurchase;
			}
			break;
		case PanelState.PurchasingWait:
			// 結果取得
			if( PurchaseDelegate.GetCommitingNum() <= 0 ){
				_state = PanelState.EndPurchase;
			}else if( PurchaseDelegate.GetPurchaseStatus() == PurchaseDelegate.ePurchaseStatus.ErrorEnd ){
				_state = PanelState.EndPurchase;
			}
			break;
		case PanelState.EndPurchase:
			_state = PanelState.Max;
			SequenceManager.ShowProgressIcon(false);

			//結果表示
			string msg = string.Empty;
			// 購入成功
			if( PurchaseDelegate.GetPurchaseStatus() == PurchaseDelegate.ePurchaseStatus.Success ){
				msg = "感谢您的购买";
				DataManager.accessor.updateAllData((DP_RESULT result) =>
				                                   {
					DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
					if (this == null)
					{
						return;
					}
					UpdateSoulStone();
					_parent.SendMessage("UpdateStoneNum", SendMessageOptions.DontRequireReceiver);
				}
				);
			}else if( PurchaseDelegate.GetPurchaseStatus() == PurchaseDelegate.ePurchaseStatus.ErrorEnd ){
				// エラー終了
				msg = "在处理购买信息时出现错误。\n请在「各项公告」中查询相关解决办法。";
			}else{
				// 購入キャンセル
				msg = "因此无法购买";
			}
			GameObject goTmp = NGUITools.AddChild(gameObject, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
			goTmp.transform.localPosition = new Vector3(0,0,-20);
			_dialog = goTmp.GetComponent<PanelCommonDialog>();
			_dialog.SetCommonDialog((resultTmp) =>
			                        {
				DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
				if (this == null)
				{
					return;
				}
				SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
				_dialog.Dismiss(true);
				_dialog = null;
				Dismiss();
			}
			, PanelCommonDialog.TitleType.None, string.Empty,
			                        msg, true, false);
			break;
		case PanelState.SND_Purchasing:
			_state = PanelState.SND_PurchasingWait;
			break;
		case PanelState.SND_PurchasingWait:
			break;
		case PanelState.SND_EndPurchase_Success:
			_state = PanelState.Max;
			SequenceManager.ShowProgressIcon(false);
			GameObject _goTmp = NGUITools.AddChild(gameObject, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
			_goTmp.transform.localPosition = new Vector3(0,0,-20);
			_dialog = _goTmp.GetComponent<PanelCommonDialog>();
			_dialog.SetCommonDialog((resultTmp) =>
			                        {
				DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
				if (this == null)
				{
					return;
				}
				SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
				_dialog.Dismiss(true);
				_dialog = null;
				Dismiss();
			}
			, PanelCommonDialog.TitleType.None, string.Empty,
			                        "感谢您的购买", true, false);
			break;
		case PanelState.SND_EndPurchase_Fail:
			_state = PanelState.Max;
			SequenceManager.ShowProgressIcon(false);
			GameObject _goTmp2 = NGUITools.AddChild(gameObject, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
			_goTmp2.transform.localPosition = new Vector3(0,0,-20);
			_dialog = _goTmp2.GetComponent<PanelCommonDialog>();
			_dialog.SetCommonDialog((resultTmp) =>
			                        {
				DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
				if (this == null)
				{
					return;
				}
				SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
				_dialog.Dismiss(true);
				_dialog = null;
				Dismiss();
			}
			, PanelCommonDialog.TitleType.None, string.Empty,
			                        "购买失败", true, false);
			break;
		}
	}
	
	public void BringIn()
	{
		_state = PanelState.Open;
		gameObject.SetActive(true);
		_panelTweener.Play(true);
		
		SoundManager.GetBgmPlayer().FadeOut(1.0f, false);

		UpdateSoulStone();
		_pleaseWait.gameObject.SetActive(true);
		_touchBlock.enabled = true;
	}

	public void UpdateSoulStone () {
		_currentCoin.text = "持有的精灵石" + DataManager.user.player.soulStone.ToString("#,0") + "个";
	}
	
	public void setCloseCallback( GameObject parent, string funcName){
		_parent = parent;
		_closeCallBackFunc = funcName;
	}

	public void Dismiss()
	{
		_state = PanelState.Close;
		SoundManager.GetBgmPlayer().FadeIn(1.0f, 0, _curBGMVolume);
		_touchBlock.enabled = false;
		_listRoot.gameObject.SetActive(false);
		_panelTweener.Play(false);
	}

	private void OnTapClose()
	{
		if( _state != PanelState.Select ){ return; }

		SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
		Dismiss();
	}

	public PanelState GetPanelState() { return _state; }
	public int GetSelectedIdx() { return _selectedIdx; }

	private void Select( GameObject obj ){
		string fullname = obj.name;
		fullname = fullname.Substring(fullname.LastIndexOf('_') + 1);
		bool isSuccess = int.TryParse(fullname, out _selectedIdx);
		if( !isSuccess ){
			_selectedIdx = -1;
		}
		DebugUtils.Log("PanelCoinShop: Selected = " + _selectedIdx, eDebugLogLevel.Verbose);
		
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		string product_type = "Market=1&OS=0";
#if UNITY_ANDROID && !UNITY_EDITOR
		product_type = "Market=1&OS=2";
#endif
		_state = PanelState.SND_Purchasing;
		Snd_Core_Plugin.Init();
		Snd_Core_Plugin.Buy(
			(res) => {
				if( res == DP_RESULT.OK ){
					DataManager.user.player.soulStone += _items[_selectedIdx].addItemCount;
					UpdateSoulStone();
					_parent.SendMessage("UpdateStoneNum", SendMessageOptions.DontRequireReceiver);
					_state = PanelState.SND_EndPurchase_Success;
				}else{
					_state = PanelState.SND_EndPurchase_Fail;
				}
			}
			, _items[_selectedIdx].orderId, _items[_selectedIdx].itemid, product_type);
		SequenceManager.ShowProgressIcon(true);
	}

	private void TweenEventReceiver(){
		switch( _state ){
		case PanelState.Open:
			_state = PanelState.CheckItem;
			SequenceManager.ShowProgressIcon(true);

			if( DataManager.shop.purchase == null ||
			    DataManager.shop.purchase.validtime < DataManager.getServerTime() ){
				DataManager.accessor.checkStoneList((DP_RESULT res) =>{
					DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
					if (this == null)
					{
						return;
					}
					PurchaseDelegate.DownloadProducts(DataManager.shop.purchase.GetItems());
					_state = PanelState.CheckItem2;
				} );
				_state = PanelState.CheckItem1;
			}else {
				PurchaseDelegate.DownloadProducts(DataManager.shop.purchase.GetItems());
				_state = PanelState.CheckItem2;
			}
			break;
		case PanelState.Close:
			gameObject.SetActive(false);
			if (_parent != null && _closeCallBackFunc != string.Empty) {
				_parent.SendMessage(_closeCallBackFunc, SendMessageOptions.DontRequireReceiver);
			}
			break;
		}
	}
	
	private void ResetListPosition()
	{
		_listRoot.Reposition();
		// ドラッグエリアも加工
		Vector3 offsetTmp = _panelItemList.transform.localPosition;
		offsetTmp *= -1f;
		_panelItemList.MoveRelative(offsetTmp);
	}

	private void OnTapPaymentRule(){
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		Application.OpenURL("http://shop.example/members/trade/index.html");
	}
}
