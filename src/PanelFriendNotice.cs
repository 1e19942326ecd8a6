/*
 * Lists incoming friend requests and lets the player accept or decline each one through a
 * confirmation dialog. Accept refuses with a notice when the friend count already equals the
 * maximum; otherwise it stores the target and routes the answer to AcceptCallback, just as Reject
 * routes to RejectCallback. Both callbacks send a friend command for the stored entry's uid. On
 * success they remove the entry from the list and from the user's offered list, and closeItem
 * clears the target and closes the dialog. Showing and hiding follow the same tween pattern as the
 * manage panel.
 */
using UnityEngine;

public class PanelFriendNotice : MonoBehaviour
{
	public PanelFriendList _friendList;
	public UILabel _message;

	private bool _isPanelIn;
	private PanelCommonDialog _cmnDialog;

	private FriendListItem _targetItem;
	private UITweener _myTweener;

	private void Awake()
	{
		// Starts as shown, so BringIn does nothing until a Dismiss has run first.
		_isPanelIn = true;
		_myTweener = GetComponent<UITweener>();
	}

	private void Update()
	{
	}

	public void BringIn()
	{
		if (_isPanelIn)
		{
			return;
		}

		gameObject.SetActive(true);
		_message.gameObject.SetActive(false);
		_friendList.BringIn();
		// Notice mode makes the list load the friend list and then the pending offers.
		_friendList.InitList(gameObject, SeqFriend.PageType.Notice);
		_myTweener.Play(true);
		_isPanelIn = true;
	}

	public void Dismiss()
	{
		if (!_isPanelIn)
		{
			return;
		}

		_myTweener.Play(false);
		_isPanelIn = false;
	}

	private void TweenEventReceiver()
	{
		if (_myTweener.direction != AnimationOrTween.Direction.Forward) {
			_friendList.Dismiss();
			gameObject.SetActive(false);
		}
	}

	public void EmptyList()
	{
		_message.gameObject.SetActive(true);
	}

	public void Accept(FriendListItem item)
	{
		GameObject cmnDialogObj = NGUITools.AddChild(gameObject, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
		_cmnDialog = cmnDialogObj.GetComponent<PanelCommonDialog>();

		// Only exact equality blocks the request, and the check is made locally before any server
		// call.
		if (DataManager.user.player.friendCnt == DataManager.user.player.friendMax) {
			_cmnDialog.SetCommonDialog(delegate(bool res){
				DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
				if (this == null)
				{
					return;
				}
				closeItem();
			}, PanelCommonDialog.TitleType.CommonBase, "好友申请", "无法添加更多好友", true, false);
			_cmnDialog.SetOKButtonTxt("OK");
		} else {
			_targetItem = item;
			_cmnDialog.SetCommonDialog(gameObject, "AcceptCallback", PanelCommonDialog.TitleType.CommonBase, "好友申请", "审核此名玩家的申请。\n确定吗？", true, true);
			_cmnDialog.SetOKButtonTxt("是");
			_cmnDialog.SetCancelButtonTxt("否");
		}
	}

	public void Reject(FriendListItem item)
	{
		_targetItem = item;

		GameObject cmnDialogObj = NGUITools.AddChild(gameObject, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
		_cmnDialog = cmnDialogObj.GetComponent<PanelCommonDialog>();
		_cmnDialog.SetCommonDialog(gameObject, "RejectCallback", PanelCommonDialog.TitleType.CommonBase, "好友申请", "拒绝此玩家的申请。\n确定吗？", true, true);
		_cmnDialog.SetOKButtonTxt("是");
		_cmnDialog.SetCancelButtonTxt("否");
	}

	public void AcceptCallback(string buttonName)
	{
		// Compares against the OK button text set in Accept, since the dialog passes back the
		// pressed button's label.
		if (buttonName == "是")
		{
			SoundManager.GetSePlayer().PlaySE("SE_FIX");
			SequenceManager.ShowProgressIcon(true);

			DataManager.accessor.friendCommand(delegate(DP_RESULT res){
				SequenceManager.ShowProgressIcon(false);
				DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
				if (this == null)
				{
					return;
				}
				if (res == DP_RESULT.OK)
				{
					_friendList.RemoveItem(_targetItem);
					// Removes the request from the cached offered list as well as from the screen.
					DataManager.user.RemoveOfferedList(_targetItem.friendInfo.uid);
					closeItem();
				} else {
					_cmnDialog.SetCommonDialog(delegate(bool res2){
						DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
						if (this == null)
						{
							return;
						}
						closeItem();
					}, PanelCommonDialog.TitleType.CommonBase, "好友申请", SeqFriend.GetFriendErrMsg(res, "审核"), true, false);
					_cmnDialog.SetOKButtonTxt("OK");
				}
			}, FRIEND_OPERATION.ACCEPT, _targetItem.friendInfo.uid);
		} else {
			SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
			closeItem();
		}
	}

	public void RejectCallback(string buttonName)
	{
		if (buttonName == "是")
		{
			SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
			SequenceManager.ShowProgressIcon(true);

			DataManager.accessor.friendCommand(delegate(DP_RESULT res){
				SequenceManager.ShowProgressIcon(false);
				DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
				if (this == null)
				{
					return;
				}
				if (res == DP_RESULT.OK)
				{
					_friendList.RemoveItem(_targetItem);
					DataManager.user.RemoveOfferedList(_targetItem.friendInfo.uid);
					closeItem();
				} else {
					// Declining reports failures through the shared error window instead of
					// reusing the confirmation dialog, so closeItem still runs to close that
					// dialog once the error is acknowledged.
					SequenceManager.SetErrorWindow(delegate(bool ok){
						DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
						if (this == null)
						{
							return;
						}
						closeItem();
					}, SeqFriend.GetFriendErrMsg(res, "拒绝审核"), "OK", null);
				}
			}, FRIEND_OPERATION.REMOVE_OFFER, _targetItem.friendInfo.uid);
		} else {
			SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
			closeItem();
		}
	}

	private void closeItem()
	{
		_targetItem = null;
		_cmnDialog.Dismiss(true);
	}
}
