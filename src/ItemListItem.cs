/*
 * Shows one owned-item row with its name and count, and decides from the player's state whether
 * that item can be used now.
 */
using UnityEngine;

/// <summary>
/// 所持アイテム一覧(PanelItemList)の1行。タップで親へ OnTapItem を自分を引数に送る。
/// </summary>
public class ItemListItem : MonoBehaviour
{
	public UIButton		_button;
	public UILabel		_txtName;
	public UILabel		_txtNum;

	private GameObject	_parentObj;
	private int			_itemId;
	private int			_num;
	private bool		_isSoulStone;

	/// <summary>
	/// 精霊石の行。
	/// </summary>
	public void InitSoulStone(GameObject parent, int num)
	{
		_parentObj		= parent;
		// The soul stone row has no item code, and IsUseable returns false for it.
		_itemId			= (int)ItemCode.UNDEFINED;
		_num			= num;
		_isSoulStone	= true;

		_txtName.text	= "精灵石";
		_txtNum.text	= num.ToString("#,0") + "个";
		EnableButton(true);
	}

	/// <summary>
	/// アイテムの行。itemId は ItemCode、num は所持数。
	/// </summary>
	public void InitItem(GameObject parent, int itemId, int num)
	{
		_parentObj		= parent;
		_itemId			= itemId;
		_num			= num;
		_isSoulStone	= false;

		_txtName.text	= DataManager.item.GetName(itemId);
		_txtNum.text	= num.ToString("#,0") + "个";
		EnableButton(true);
	}

	public void EnableButton(bool enable)
	{
		_button.isEnabled = enable;
	}

	public int GetItemId()
	{
		return _itemId;
	}

	public bool IsSoulStone()
	{
		return _isSoulStone;
	}

	/// <summary>
	/// 今使えるか。AP・魂力は満タンでないこと、神像は効果中でないこと。
	/// </summary>
	public bool IsUseable()
	{
		if (_isSoulStone || _num <= 0) {
			return false;
		}

		PlayerInfo player = DataManager.user.player;
		// Stamina items need stamina below max, the guts item needs power below max, and the
		// statue needs its effect inactive; any other code is unusable.
		switch ((ItemCode)_itemId) {
		case ItemCode.STAMINA_01:
		case ItemCode.STAMINA_02:
			return player.staminaNow < player.staminaMax;
		case ItemCode.GUTS_01:
			return player.powerNow < player.powerMax;
		case ItemCode.STATUE_01:
			return !player.onStatueAffect;
		}
		return false;
	}

	void OnTap()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		// 二重タップ防止。親がダイアログを閉じるときに戻す
		EnableButton(false);
		// The parent must call EnableButton(true) again, or the row stays disabled.
		_parentObj.SendMessage("OnTapItem", this);
	}
}
