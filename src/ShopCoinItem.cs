/*
 * Sets up one tappable coin-shop row: it shows name and price and points the row's UIButtonMessage
 * at the given target and method name.
 */
using UnityEngine;

public class ShopCoinItem : MonoBehaviour 
{
	public UILabel		_itemName	;
	public UILabel		_itemPrice	;
	public UILabel		_saleInfo   ;

	public void Initialize( int idx, string itemName, string price, GameObject target, string funcName)
	{
		gameObject.name 	= "ShopItem_" + idx;	
		_itemName.text		= itemName;
		_itemPrice.text 	= price;
		
		// Tapping the row sends funcName to target as a message, so the name must match a method
		// on that object.
		UIButtonMessage btn		= gameObject.GetComponent<UIButtonMessage>();
		btn.target 				= target;
		btn.functionName 		= funcName;
	}
	
	public void SetSaleInfo( string info )
	{
		_saleInfo.text 	= info;
	}
}
