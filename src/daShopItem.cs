/*
 * Models shop goods and stone-purchase entries. ShopItemDesc.enable decides whether a good can be
 * bought from its purchase count and from its sale window, compared with
 * DataManager.getServerTime. daShopItem looks goods up by ID or by title, and reports whether any
 * enabled good contains a given item code.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

public class ShopItemDesc
{
	public int			goods_id;								// 商品ID
	public string		title;									// 商品名
	public string		text;									// 商品説明文
	public string		img;									// 商品画像URL
	public int			start;									// 販売開始(UNIX) / で開始しない
	public int			end;									// 販売終了(UNIX) / で終了しない
	public int			limit;									// 購入数制限(0 / 制限なし)
	public int			price;									// 価値(資金)
	public int			bought;									// 過去に購入した回数

	public ItemDetail[]	item_list;								// 商品リスト
	// 購入可能かどうかを返す
	public bool enable{
        get{
            // A limit of 0 or below means no limit. Otherwise the count is inclusive: with limit 3
            // and bought 3 the good is already blocked.
            if( limit > 0 ) {
                if( bought >= limit ) {
                    //購入する制限を超えた
                    return false;
                }
            }
            
            // A negative start skips this check, so the good is on sale at once. A start of 0
            // passes at any server time that is not negative.
            if( start >= 0 ) {
                if( start > DataManager.getServerTime() ) {
                    //まだ開始していない
                    return false;
                }
            }
            
            // A negative end never expires. An end equal to the server time still passes, because
            // only end < time blocks.
            if( end >= 0 ) {
                if( end < DataManager.getServerTime() ){
                    //すでに終了している
                    return false;
                }
            }
            
            return true;
        }
	}
}

public class shopStoneInfo{
    public string id;          //ショップID
	public int      fox;				// フォックス
    public string   sale;          //サーレ
    public float    price;         //値段
    public int      product_type;  //商品分類 0 課金 1 無課金
    public int      type_sort;     //表示順(1：召喚優先、種類無し、2：アイテム優先、種類有り、3：パルパス)
    public string   name;          //名称(GooglePlayにセットしているもの?)
    public int      stone;         //ストーン(基本値)
    public string   order_id;      //注文ID
};

public class purchaseItem{
    public shopStoneInfo[] list;
    public int validtime;
    
    public string[] GetItems() {
        List<string> l = new List<string>();
        // Ids come out in list order. list must not be null, because foreach over a null array
        // throws.
        foreach (shopStoneInfo i in this.list) {
            l.Add ( i.id );
        }
        return l.ToArray();
    }
};
public class daShopItem
{
	public ShopItemDesc[] list;																	// 商品リスト
    public purchaseItem purchase;																// 購入商品
    public int          validtime;																//カウント管理時間
	
	// 商品IDから商品を引く
	public ShopItemDesc findItemByGoodsID(int goods_id){
		// The first match in array order wins, and null means no good matched.
		foreach(ShopItemDesc item in list){
			if(item.goods_id == goods_id){
				return item;
			}
		}
		return null;
	}
	
	// タイトルから商品を引く
	public ShopItemDesc findItemByTitle(string title){
		foreach(ShopItemDesc item in list){
			if(item.title == title){
				return item;
			}
		}
		return null;
	}
	
	// アイテムが購入可能かどうかを返す
	public bool isItemBuyable(ItemCode code){
		foreach(ShopItemDesc item in list){
			// Disabled goods are skipped even if they hold the item. Only detail entries of type
			// TreasureKind.item whose id equals the code's integer value count.
			if(item.enable){
				foreach(ItemDetail iteminfo in item.item_list){
					if(iteminfo.type == TreasureKind.item && iteminfo.id == (int)code){
						return true;
					}
				}
			}
		}
		return false;
	}
}
