/*
 * Builds and maintains a scrolling list of friend entries inside a clipping grid for whichever
 * panel owns it. InitList fetches the data from the server: for the notice page it loads the
 * friend list first and then the offered list. CreateList instantiates one entry per record.
 * RemoveItem deletes a single entry and starts a per-frame slide in Update that closes the gap it
 * leaves. The owner learns of an empty result through a SendMessage call to its EmptyList method.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PanelFriendList : MonoBehaviour
{
	public NGUIGridClipping _listGrid;

	private GameObject _ownerObject;
	private List<FriendListItem> _listItems = new List<FriendListItem>();

	private bool _adjustListFlag = false;
	private float _adjustLen = 0;
	private int _adjustIdx = 0;

	private void Awake()
	{
		_adjustListFlag = false;
	}

	private void Update()
	{
		if (_adjustListFlag) {
			// Moves one cell height per 0.2 s, clamped to the distance that remains; with
			// cellHeight 100 and a 0.016 s frame that is 8 units, so the slide takes about 13
			// frames.
			float deltaPos = Mathf.Min(Time.deltaTime * _listGrid.cellHeight / 0.2f, _adjustLen);
			_adjustLen -= deltaPos;

			int cnt = _listItems.Count;
			for (int i=_adjustIdx; i<cnt; i++) {
				Vector3 pos = _listItems[i].transform.localPosition;
				pos.y += deltaPos;
				_listItems[i].transform.localPosition = pos;
			}

			if (_adjustLen <= 0) {
				_adjustListFlag = false;
			}
		}
	}

	public void InitList(GameObject owner, SeqFriend.PageType type)
	{
		_ownerObject = owner;
		ClearList();

		SequenceManager.ShowProgressIcon(true);

		if (type == SeqFriend.PageType.Notice) {
			// ERR_API_NOT_MODIFIED counts as success here, and the offered list is requested only
			// after the friend list has loaded.
			DataManager.accessor.getFriendList(delegate(DP_RESULT res){
				SequenceManager.ShowProgressIcon(false);
				DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
				// Unity makes a destroyed component compare equal to null, so the callback stops
				// if the panel went away while the request was pending.
				if (this == null)
				{
					return;
				}
				if (res == DP_RESULT.OK || res == DP_RESULT.ERR_API_NOT_MODIFIED) {
					SequenceManager.ShowProgressIcon(true);

					DataManager.accessor.getFriendOfferedList(delegate(DP_RESULT res2){
						SequenceManager.ShowProgressIcon(false);
						DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
						if (this == null)
						{
							return;
						}
						if (res2 == DP_RESULT.OK || res2 == DP_RESULT.ERR_API_NOT_MODIFIED) {
							CreateList(type, DataManager.user.offeredList);
						}
						// The pending-offer count is refreshed from the offered list even when the
						// second request failed.
						DataManager.user.offereds = DataManager.user.offeredList.Length;
					});
				} else {
					_listGrid.Initialize(true);
					_ownerObject.SendMessage("EmptyList");
				}
			});
		} else {
			DataManager.accessor.getFriendList(delegate(DP_RESULT res){
				SequenceManager.ShowProgressIcon(false);
				DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
				if (this == null)
				{
					return;
				}
				if (res == DP_RESULT.OK || res == DP_RESULT.ERR_API_NOT_MODIFIED) {
					CreateList(type, DataManager.user.friendList);
				} else {
					_listGrid.Initialize(true);
					_ownerObject.SendMessage("EmptyList");
				}
			});
		}
	}

	public void CreateList(SeqFriend.PageType type, FriendInfo[] list)
	{
		// リストデータの数だけクリップグリッドに放り込み
		GameObject itemPrefab = Resources.Load("2D/Prefab/Friend/FriendlListItem") as GameObject;
		for (int i=0; i<list.Length; ++i)
		{
			GameObject itemObj = NGUITools.AddChild(_listGrid.gameObject, itemPrefab);
			// Zero-padded index, e.g. entry 7 becomes FriendListItem_007.
			itemObj.name = string.Format("FriendListItem_{0:D3}", i);

			FriendListItem item = itemObj.GetComponent<FriendListItem>();
			_listItems.Add(item);

			item.Initialize(list[i], _ownerObject, type);
		}

		// Listアタッチ
		if (_listGrid != null) {
			_listGrid.Initialize(true);
		}

		if (_listItems.Count <= 0) {
			_ownerObject.SendMessage("EmptyList");
		}
	}

	public void RemoveItem(FriendListItem item)
	{
		if (_adjustListFlag) {
			//リストを固定
			_listGrid.Initialize(false);
		}

		// The index is taken before removal so that afterwards it points to the first entry that
		// must slide up; if it equals the new count, the last entry was removed and nothing
		// slides.
		int idx = _listItems.IndexOf(item);
		_listItems.Remove(item);
		DestroyImmediate(item.gameObject);

		_listGrid.Initialize(false);

		if (idx < _listItems.Count) {
			_adjustListFlag = true;
			_adjustLen = _listGrid.cellHeight;
			_adjustIdx = idx;
		}

		if (_listItems.Count <= 0) {
			_ownerObject.SendMessage("EmptyList");
		}
	}

	public void ClearList()
	{
		foreach (FriendListItem item in _listItems) {
			DestroyImmediate(item.gameObject);
		}
		_listItems.Clear();
		_listGrid.Reset();
	}

	public void BringIn()
	{
		gameObject.SetActive(true);
	}

	public void Dismiss()
	{
		gameObject.SetActive(false);
	}
}
