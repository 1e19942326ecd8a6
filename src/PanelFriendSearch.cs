/*
 * Lets the player look up another player by ID and send a friend request, and shows the player's
 * own ID with copy and review actions. OnSubmit enables the search button only for usable input.
 * OnClickSearchButton queries the server and shows the result as a single list entry kept in
 * _targetItem. Pressing Accept on that entry leads through a confirmation to RequestCallback,
 * which sends the offer to the uid stored in _foundFriendInfo. Each dialog is a fresh instance of
 * the common panel prefab held in _cmnDialog, so a later dialog replaces the reference to an
 * earlier one.
 */
using UnityEngine;

public class PanelFriendSearch : MonoBehaviour
{
	public PanelFriendList _friendList;
	public UILabel _myIDText;
	public UIInput _inputID;
	public UIButton _searchButton;

	public GameObject _reviewButton;

	private bool _isPanelIn;
	private PanelCommonDialog _cmnDialog;

	private FriendListItem _targetItem;
	private UITweener _myTweener;

	/// <summary>
	/// Holds the last search result; Accept and RequestCallback read the name and uid from here
	/// rather than from the entry passed in.
	/// </summary>
	private FriendInfo _foundFriendInfo;

	/// <summary>
	/// Placeholder text of the input box, treated the same as empty input.
	/// </summary>
	private readonly string _initialText = "点击此处来输入！";

	private void Awake()
	{
		_isPanelIn = true;
		_myTweener = GetComponent<UITweener>();

		_reviewButton.SetActive(false);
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
		_friendList.BringIn();
		// Unlike the other pages, the list starts empty; a result appears only after a search.
		_friendList.ClearList();
		_myTweener.Play(true);
		_isPanelIn = true;

		int oid;
		// A numeric ID is shown with thousands separators, e.g. 1234567 as 1,234,567; any other ID
		// is shown unchanged.
		if (int.TryParse(DataManager.user.player.open_id, out oid))
		{
			_myIDText.text = oid.ToString("#,0");
		}
		else
		{
			_myIDText.text = DataManager.user.player.open_id;
		}

		_searchButton.isEnabled = false;
	}

	public void Dismiss()
	{
		if (!_isPanelIn)
		{
			return;
		}

		// Removes the search result entry before the hide tween starts.
		if (_targetItem != null)
		{
			Destroy(_targetItem.gameObject);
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

	private void OnSubmit(string input)
	{
		// The button is enabled only for non-empty input other than the placeholder.
		if (_inputID.text == _initialText || _inputID.text.Length <= 0)
		{
			_searchButton.isEnabled = false;
		}
		else
		{
			_searchButton.isEnabled = true;
		}
	}

	private void OnClickSearchButton()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		// A search for the player's own ID is answered locally with a notice and no server call.
		if (_inputID.text == DataManager.user.player.open_id)
		{
			GameObject cmnDialogObj = NGUITools.AddChild(gameObject, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
			_cmnDialog = cmnDialogObj.GetComponent<PanelCommonDialog>();
			_cmnDialog.SetCommonDialog(delegate(bool result){
				DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
				if (this == null)
				{
					return;
				}
				SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
				_cmnDialog.Dismiss(true);
			}, PanelCommonDialog.TitleType.CommonBase, "好友申请", "无法搜索自己。", true, false);
			_cmnDialog.SetOKButtonTxt("OK");

			return;
		}

		SequenceManager.ShowProgressIcon(true);

		DebugUtils.LogWarning("ID" + _inputID.text + "搜索　的使用者");
		DataManager.accessor.searchFriend(delegate(DP_RESULT res, FriendInfo info){
			SequenceManager.ShowProgressIcon(false);
			DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
			if (this == null)
			{
				return;
			}

			if (res == DP_RESULT.OK)
			{
				DebugUtils.Assert(!(info == null), "好友信息异常");
				_foundFriendInfo = info;
				// The result entry is created once, at a fixed spot 164 units up, and is
				// reinitialised by later searches.
				if(_targetItem == null)
				{
					GameObject itemPrefab = Resources.Load("2D/Prefab/Friend/FriendlListItem") as GameObject;
					GameObject itemObj = NGUITools.AddChild(_friendList.gameObject, itemPrefab);
					itemObj.transform.localPosition = new Vector3(0.0f, 164.0f, 0.0f);

					_targetItem = itemObj.GetComponent<FriendListItem>();
				}

				_targetItem.Initialize(info, gameObject, SeqFriend.PageType.Search);
			}
			else
			{
				GameObject cmnDialogObj = NGUITools.AddChild(gameObject, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
				_cmnDialog = cmnDialogObj.GetComponent<PanelCommonDialog>();
				_cmnDialog.SetCommonDialog(delegate(bool result){
					DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
					if (this == null)
					{
						return;
					}
					SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
					_cmnDialog.Dismiss(true);
				}, PanelCommonDialog.TitleType.CommonBase, "好友申请", SeqFriend.GetFriendErrMsg(res, "申请"), true, false);
				_cmnDialog.SetOKButtonTxt("OK");
			}
		}, _inputID.text);
	}

	public void Accept(FriendListItem item)
	{
		GameObject cmnDialogObj = NGUITools.AddChild(gameObject, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
		// This dialog is placed at an explicit offset instead of the default child position.
		cmnDialogObj.transform.localPosition = new Vector3(0.0f, -50.0f, -2.0f);
		_cmnDialog = cmnDialogObj.GetComponent<PanelCommonDialog>();

		if (DataManager.user.player.friendCnt == DataManager.user.player.friendMax) {
			_cmnDialog.SetCommonDialog(delegate(bool res){
				DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
				if (this == null)
				{
					return;
				}
				SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
				_cmnDialog.Dismiss(true);
			}, PanelCommonDialog.TitleType.CommonBase, "好友申请", "您的好友数已达上限，\n因此无法申请。", true, false);
			_cmnDialog.SetOKButtonTxt("OK");
		} else {
			// The confirmation routes the pressed button's text to RequestCallback by method name.
			_cmnDialog.SetCommonDialog(gameObject, "RequestCallback", PanelCommonDialog.TitleType.CommonBase, "好友申请", "将向" + _foundFriendInfo.name + "发送好友申请，确定发送吗？", true, true);
			_cmnDialog.SetOKButtonTxt("是");
			_cmnDialog.SetCancelButtonTxt("否");
		}
	}

	public void Reject(FriendListItem item)
	{
		Destroy(_targetItem.gameObject);
	}

	private void OnClickReviewButton() {
		if (!DataManager.user.player.CheckClientFlag(USER_FLAGS.GET_REVIEW_PRESENT))
		{
			// The reward is claimed only while the user flag is unset, and the flag is set only
			// after a successful claim; the store page opens at once without waiting for either
			// request.
			SequenceManager.ShowProgressIconNonBlock(true);
			DataManager.accessor.getIncentive(delegate(DP_RESULT res) {
				SequenceManager.ShowProgressIconNonBlock(false);

				if (res == DP_RESULT.OK) {
					DataManager.accessor.updateUserFlag(delegate(DP_RESULT r) {
					}, USER_FLAGS.GET_REVIEW_PRESENT);
				}
			}, "review");
		}

		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		Application.OpenURL(DataManager.environment.market_url);
	}

	private void OnClickCopyID() {
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		// Copies the raw ID, not the formatted text shown in the label.
		NativePlugin.SetClipBoard(DataManager.user.player.open_id);
	}

	public void RequestCallback(string buttonName)
	{
		if (buttonName == "是")
		{
			SoundManager.GetSePlayer().PlaySE("SE_FIX");
			SequenceManager.ShowProgressIcon(true);

			DataManager.accessor.friendCommand(delegate(DP_RESULT result){
				DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
				if (this == null)
				{
					return;
				}

				// Whatever the result, the found entry and the confirmation are removed, and a new
				// one-button dialog reports the outcome.
				SequenceManager.ShowProgressIcon(false);
				Destroy(_targetItem.gameObject);
				_cmnDialog.Dismiss(true);

				GameObject cmnDialogObj = NGUITools.AddChild(gameObject, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
				_cmnDialog = cmnDialogObj.GetComponent<PanelCommonDialog>();
				_cmnDialog.SetOKButtonTxt("OK");
				if (result == DP_RESULT.OK) {
					_cmnDialog.SetCommonDialog(delegate(bool res){
						DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
						if (this == null)
						{
							return;
						}
						SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
						_cmnDialog.Dismiss(true);
					}, PanelCommonDialog.TitleType.CommonBase, "好友申请", "好友申请已发送！", true, false);
				} else {
					_cmnDialog.SetCommonDialog(delegate(bool res){
						DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
						if (this == null)
						{
							return;
						}
						SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
						_cmnDialog.Dismiss(true);
					}, PanelCommonDialog.TitleType.CommonBase, "好友申请", SeqFriend.GetFriendErrMsg(result, "申请"), true, false);

				}
			}, FRIEND_OPERATION.OFFER, _foundFriendInfo.uid);
		} else {
			// Cancelling also discards the found entry; because a destroyed entry compares equal
			// to null, the next search creates a fresh one.
			SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
			Destroy(_targetItem.gameObject);
			_cmnDialog.Dismiss(true);
		}
	}
}
