using System.Xml.Serialization;

/// <summary>
/// One stone shop entry; price and sale stay strings, so any number parsing happens elsewhere.
/// </summary>
public class StoneShopInfo {
    public string     name;          //ショップ名
    public string     price;         //値段
    public string     itemid;        //アイテムID
    public int        itemnum;       //個数
    public int        foxid;         //フォックスID
    public string     sale;          //サーレ
    public int        addItemCount;  //繰り返しセット商品カウント
    public string		orderId;       //注文Id
    public int        product_type;  //商品分類 0 課金 1 無課金
    public int        type_sort;     //表示順(1：召喚優先、種類無し、2：アイテム優先、種類有り、3：パルパス)
}

public class daStoneShopItem{
    public StoneShopInfo[] itemlist;
};
