/*
 * Shows the current friend list and lets the player remove a friend after a confirmation dialog.
 * BringIn fills the shared list for the Manage page and plays the tween forward; Dismiss plays it
 * backward, and TweenEventReceiver hides the panel once the direction is reverse. A removal goes
 * from Reject to the dialog, then RejectCallback sends the release command, and closeItem clears
 * the target and closes the dialog.
 */
using UnityEngine;

public class PanelFriendManage : MonoBehaviour
{
	public PanelFriendList _friendList;
	public UILabel _message;

	private PanelCommonDialog _cmnDialog;

	private FriendListItem _targetItem;

	private bool _isPanelIn;
	private UITweener _myTweener;

	private void Awake()
	{
		// Starts as shown, so BringIn is ignored until Dismiss has run; SeqFriend's first tab
		// selection dismisses every panel, which lets the following BringIn proceed.
		_isPanelIn = true;
		_myTweener = GetComponent<UITweener>();
	}

	private void Update()
	{
	}

	public void Initialize()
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
		_friendList.InitList(gameObject, SeqFriend.PageType.Manage);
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

	public void Reject(FriendListItem item)
	{
		_targetItem = item;

		GameObject cmnDialogObj = NGUITools.AddChild(gameObject, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
		_cmnDialog = cmnDialogObj.GetComponent<PanelCommonDialog>();
		_cmnDialog.SetCommonDialog(gameObject, "RejectCallback", PanelCommonDialog.TitleType.CommonBase, "解除好友", "解除这名好友。\n确定吗？", true, true);
		_cmnDialog.SetOKButtonTxt("是");
		_cmnDialog.SetCancelButtonTxt("否");
	}

	public void RejectCallback(string buttonName)
	{
		// The dialog reports the pressed button's text, which matches the OK text set in Reject.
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
					closeItem();
				} else {
					// On failure the same dialog is reused as a one-button error notice, and
					// closing it clears the target.
					_cmnDialog.SetCommonDialog(delegate(bool res2){
						DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
						if (this == null)
						{
							return;
						}
						closeItem();
					}, PanelCommonDialog.TitleType.CommonBase, "解除好友", SeqFriend.GetFriendErrMsg(res, "解除"), true, false);
					_cmnDialog.SetOKButtonTxt("OK");
				}
			}, FRIEND_OPERATION.RELEASE, _targetItem.friendInfo.uid);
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
