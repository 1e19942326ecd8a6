/*
 * Fills one shop list row from a ShopItemDesc and keeps its sale countdown current. SeqShop
 * creates the row and polls UpdateTimeLeft every frame. A tap sends the description back to the
 * parent through OnSelectItem.
 */
using UnityEngine;

public class ShopListItem : MonoBehaviour 
{
	public UISprite 		_itemSprite		;
	public UILabel			_itemTitle		;
	public UILabel			_itemText		;
	public UILabel			_itemPeriod		;
	public UILabel			_itemRemain		;
	public UILabel			_itemPrice		;
	private GameObject 		_parentObject	;
	private ShopItemDesc	_itemDesc		;
	
	public void Initialize( int idx, ShopItemDesc desc, GameObject parent )
	{
		// D3 pads the index, so index 7 becomes "ShopListItem_007".
		gameObject.name		= string.Format( "ShopListItem_{0:D3}", idx );
		_itemSprite.spriteName = desc.img;
		_itemSprite.MakePixelPerfect();
		_itemTitle.text		= desc.title;
		_itemText.text		= desc.text;
		// A negative end means no sale period, shown as dashes.
		if( desc.end >= 0 )
		{
			_itemPeriod.text = DataManager.getDiffTime( desc.end, true ); 
		}
		else
		{
			_itemPeriod.text = "----";
		}
		// A negative limit means unlimited; limit 0 shows a remaining count of 0 − bought.
		if( desc.limit >= 0 )
		{
			_itemRemain.text = "剩余" + (desc.limit - desc.bought).ToString() + "个";
		}
		else
		{
			_itemRemain.text = "----";
		}
		// A price of zero or below shows dashes instead of a price.
		if( desc.price > 0 )
		{
			_itemPrice.text = "精灵石" + desc.price + "个";
		}
		else
		{
			_itemPrice.text = "----";
		}
		_parentObject = parent;
		_itemDesc = desc;
	}

	public bool UpdateTimeLeft()
	{
		if( _itemDesc.end >= 0 )
		{
			_itemPeriod.text = DataManager.getDiffTime( _itemDesc.end, true ); 
			// Returns false once the end time is reached. For example, end equal to the server
			// time gives 0, which is not > 0, so SeqShop rebuilds the list. Items without an end
			// always return true.
			return _itemDesc.end - DataManager.getServerTime() > 0;
		}
		return true;
	}
	
	public void OnClickItem()
	{
		// Sends the description object itself, so SeqShop's later changes to bought apply to it.
		_parentObject.SendMessage( "OnSelectItem" , _itemDesc );
	}

}
