/*
 * Builds a scrolling list of newly obtained cards and passes row actions on to a parent object.
 * CreateCardList wraps each CardInfo in a MemberData, then instantiates one prefab row per card
 * under the grid, sets it up for display only, with no sale or cost info, and repositions the grid
 * once at the end. OnButtonSelect and OnTapOK reach the parent through SendMessage by method name,
 * so CreateCardList must run first to set _parentObj.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PanelGetCardList : MonoBehaviour
{
	public UIGrid _listRoot;

	public Transform _scrollBorderLeft;

	public Transform _scrollBorderRight;

	private CardResourceManager _resourceManager;

	private GameObject _parentObj;

	private List<CardListItem> _listItems;

	private void Awake()
	{
		this._resourceManager = base.gameObject.GetComponent<CardResourceManager>();
		this._listItems = new List<CardListItem>();
	}

	private void Update()
	{
	}

	public void CreateCardList(GameObject parentObj, List<CardInfo> getList)
	{
		this._parentObj = parentObj;
		// Sized to the input count, since exactly one MemberData is made per card.
		List<PartyManager.MemberData> list = new List<PartyManager.MemberData>(getList.Count);
		foreach (CardInfo current in getList)
		{
			// Chara cards get CharacterType.None and all other types get SP.
			if (current.type == CardType.Chara)
			{
				list.Add(new PartyManager.MemberData(current, PartyManager.CharacterType.None));
			}
			else
			{
				list.Add(new PartyManager.MemberData(current, PartyManager.CharacterType.SP));
			}
		}
		// Both scroll borders are read once, in world x, and handed to every row.
		float x = this._scrollBorderLeft.position.x;
		float x2 = this._scrollBorderRight.position.x;
		GameObject gameObject = null;
		CardListItem cardListItem = null;
		for (int i = 0; i < list.Count; i++)
		{
			gameObject = NGUITools.AddChild(this._listRoot.gameObject, Resources.Load("2D/Prefab/Party/CardListItem") as GameObject);
			// Zero-padded to three digits, so index 7 gives CardListItem_007.
			gameObject.name = string.Format("CardListItem_{0:D3}", i);
			cardListItem = gameObject.GetComponent<CardListItem>();
			cardListItem.Initialize(this._resourceManager, base.gameObject, list[i]);
			cardListItem.SetCardTex(true);
			cardListItem.SetNewTag(list[i]._cardInfo.is_new);
			cardListItem.SetItemForSale(false, false);
			cardListItem.SetCostInfo(false);
			// Cards flagged notOwnedCard get the present-box form of the row.
			if (list[i]._cardInfo.notOwnedCard)
			{
				cardListItem.SetItemForPresentBox();
			}
			cardListItem.SetScrollBorder(x, x2);
			this._listItems.Add(cardListItem);
		}
		// Called once after all rows exist, rather than per row.
		this._listRoot.Reposition();
	}

	private void OnCardTap()
	{
	}

	private void OnButtonSelect(CardListItem item)
	{
		this._parentObj.SendMessage("SetCharaInfoPanel", item.GetCardInfo());
	}

	private void OnTapOK()
	{
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		this._parentObj.SendMessage("ExitRewardSequence");
	}
}
