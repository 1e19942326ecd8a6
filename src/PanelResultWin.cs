/*
 * Runs the win result as a small state machine. SetResult starts a coroutine that shows the win
 * plate, waits two seconds, then opens a common dialog with the earnings. Closing that dialog
 * either finishes or moves on to a friend request for the battle helper, and every path ends in
 * Finish, which sets the Done state that IsDone reports. One PanelCommonDialog instance is created
 * once and reused for both dialogs.
 */
using UnityEngine;
using System.Collections;

//-------------------------------------------------------------------------
// 勝利リザルト
// Shows the win plate, then the earnings; then offers a friend request to a helper who is not yet
// a friend. In the tutorial the request is offered only once the tutorial has enabled it
// (BattleManager.SetStartReqFriend), and its end lets the tutorial go on (IsWaitReqFriend).
public class PanelResultWin : MonoBehaviour {

	public GameObject _nullWinPlate;		// 勝利演出
	public GameObject _nullResultPanel;		// ダイアログの親

	private ResultState _state;
	private PanelCommonDialog _commonDialog;

	private daBattleEarning _earning;
	private bool _timeup;
	private bool _startReqFriend;

	void Awake()
	{
		_nullWinPlate.SetActive(false);
		_nullResultPanel.SetActive(false);
		_state = ResultState.None;
		_commonDialog = null;
		_earning = null;
		_timeup = false;
		_startReqFriend = false;
	}

	// 結果設定
	public void SetResult(daBattleEarning earning, bool timeup)
	{
		_earning = earning;
		_timeup = timeup;
		_state = ResultState.Animate;
		StartCoroutine("AnimatePanel");
	}

	// 終了したか
	public bool IsDone()
	{
		return (_state == ResultState.Done);
	}

	// フレンド申請を有効にする（チュートリアル）
	public void SetStartReqFriend()
	{
		_startReqFriend = true;
	}

	IEnumerator AnimatePanel()
	{
		_nullWinPlate.SetActive(true);
		yield return new WaitForSeconds(2.0f);

		_nullResultPanel.SetActive(true);
		InitResultDialog();
	}

	// 獲得内容
	void InitResultDialog()
	{
		CreateDialog();

		string title = (_timeup ? "时间到！" : "胜利！");
		string body = "获得经验值：" + _earning.exp + "\n"
			+ "获得金币：" + _earning.gold;
		if (_earning.bonus_gold > 0)
		{
			body += "（奖励 +" + _earning.bonus_gold + "）";
		}
		if (_earning.nowLv > _earning.prevLv)
		{
			body += "\n" + NGUIFontColorTag.red + "等级提升！[-] Lv" + _earning.prevLv + " → Lv" + _earning.nowLv;
		}
		if (_earning.treasure != null && _earning.treasure.Length > 0)
		{
			body += "\n获得宝箱：" + _earning.treasure.Length + "个";
		}

		_commonDialog.SetOKButtonTxt("OK");
		_commonDialog.SetCommonDialog((bool res) => {
			// A destroyed Unity object compares equal to null, so the callback does nothing if the
			// result panel is gone by the time the dialog answers.
			if (this == null)
			{
				return;
			}
			_commonDialog.Dismiss();
			SoundManager.GetSePlayer().PlaySE("SE_FIX");

			if (SequenceManager.IsTutorial() && !_startReqFriend)
			{
				Finish();
			}
			else
			{
				// InitReqFriend re-shows the same dialog from inside its own callback, so
				// PanelCommonDialog sees a new showing and keeps it open instead of hiding it
				// afterwards.
				InitReqFriend();
			}
		}, PanelCommonDialog.TitleType.TextOnly, title, body, true, false);
		_state = ResultState.ShowResult;
	}

	// フレンド申請
	void InitReqFriend()
	{
		FriendInfo helper = DataManager.battle.selectedHelper;
		if (helper == null || helper.isFriend)
		{
			Finish();
			return;
		}

		CreateDialog();
		string body = "要向" + helper.name + "发送好友申请吗？";
		_commonDialog.SetCommonDialog((bool res) => {
			if (this == null)
			{
				return;
			}
			_commonDialog.Dismiss();
			if (res)
			{
				SoundManager.GetSePlayer().PlaySE("SE_FIX");
				SequenceManager.ShowProgressIcon(true);
				// The request result is not examined; success and failure both finish.
				DataManager.accessor.friendOfferAfterBattle((DP_RESULT result) => {
					SequenceManager.ShowProgressIcon(false);
					if (this == null)
					{
						return;
					}
					Finish();
				}, helper.uid);
			}
			else
			{
				SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
				Finish();
			}
		}, PanelCommonDialog.TitleType.TextOnly, "好友申请", body, true, true);
		// Captions are set after SetCommonDialog, since Show does not reset them; this also
		// replaces the OK caption left over from the earnings dialog.
		_commonDialog.SetOKButtonTxt("是");
		_commonDialog.SetCancelButtonTxt("否");
		_state = ResultState.ReqFriend;
	}

	void Finish()
	{
		// Lets a tutorial waiting for the friend request go on; false outside the tutorial.
		BattleManager.Get().IsWaitReqFriend();
		_state = ResultState.Done;
	}

	void CreateDialog()
	{
		if (_commonDialog == null)
		{
			// Created as a child of the result panel, so it is destroyed along with that panel.
			GameObject commonObj = NGUITools.AddChild(_nullResultPanel, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
			_commonDialog = commonObj.GetComponent<PanelCommonDialog>();
		}
	}

	private enum ResultState
	{
		None = 0,
		Animate,
		ShowResult,
		ReqFriend,
		Done,
	}
}
