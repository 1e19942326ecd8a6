/*
 * Runs the present-box screen: it fetches the player's presents from the server, shows them as
 * rows sorted by idx, and lets the player receive one present, a batch of all, or all non-card
 * presents. A PresentMenuState value gates input; the receive handlers act only in Selecting and
 * pass through Receive, ReceiveMsg or Adjust while a request or dialog is pending. Static counters
 * record what the last bulk receive asked for, so a later list refresh or result dialog can
 * compare them with the server's new list and report how many arrived. Card presents that yield
 * new cards switch to the Reward sequence, and leaving switches to Map.
 */
using Ionic.Zip;
using System;
using System.Collections.Generic;
using UnityEngine;

public class SeqPresent : MonoBehaviour
{
	public enum PresentMenuState
	{
		ReceiveMsg,
		UpdateList,
		Selecting,
		Receive,
		Adjust,
		WaitExit,
		Max
	}

	private SeqPresent.PresentMenuState _state;

	private List<PresentInfoItem> _presentItems;

	public NGUIGridClipping _parentList;

	public UILabel _numPresent;

	public UILabel _numCard;

	public UILabel _numStone;

	public UILabel _numGold;

	public UILabel _numArcana;

	public UITweener _tweener;

	public GameObject _nullCommonDialog;

	/// <summary>
	/// Remaining upward slide, in list units, after one row is removed; _adjustIdx is the first row
	/// that moves.
	/// </summary>
	private float _adjustLen;

	private int _adjustIdx;

	/// <summary>
	/// Static, so these survive this component being destroyed and created again by a sequence
	/// change; -1 after ClearPresentCounts means no pending result.
	/// </summary>
	private static int _lastPresentItemCount;

	private static int _lastPresentCardCount;

	private static int _lastPresentCount;

	private static int _lastPresentRecv;

	private CardResourceManager _texManager;

	private Texture2D _dummyIcon;

	private PanelCommonDialog _commonDialog;

	/// <summary>
	/// Idx values sent in the last receive request; GetReceivedPresentCount looks for them in the
	/// refreshed list.
	/// </summary>
	private static List<int> _lastReceivedList = new List<int>();

	public static void ClearPresentCounts()
	{
		// -1 fails the greater-than-zero checks in Initialize, so no result message appears.
		SeqPresent._lastPresentItemCount = -1;
		SeqPresent._lastPresentCardCount = -1;
		SeqPresent._lastPresentCount = -1;
		SeqPresent._lastPresentRecv = -1;
		if (SeqPresent._lastReceivedList != null)
		{
			SeqPresent._lastReceivedList.Clear();
		}
	}

	private void Start()
	{
		SoundManager.GetBgmPlayer().Play("BGM_MENU");

		this._texManager = base.gameObject.GetComponent<CardResourceManager>();
		this._dummyIcon = (Resources.Load("2D/Texture/Common/cha_2d_icon_Blank") as Texture2D);

		this._tweener.enabled = false;

		this._commonDialog = null;

		this._presentItems = new List<PresentInfoItem>();

		this.Initialize();
		this.UpdateInfo();
	}

	private void Update()
	{
		if (this._state == SeqPresent.PresentMenuState.Selecting)
		{
			// An empty list gets a one-button dialog whose OK returns to Map; WaitExit keeps this
			// from firing again on the next frame.
			if (this._presentItems.Count == 0)
			{
				this._state = SeqPresent.PresentMenuState.WaitExit;
				this.CreateCommonDialog();
				this._commonDialog.SetCommonDialog(delegate(bool ret)
				{
					global::DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
					// Unity's overloaded == makes a destroyed component equal null, so the
					// callback stops if the screen was torn down first.
					if (this == null)
					{
						return;
					}
					SoundManager.GetSePlayer().PlaySE("SE_FIX");
					this._commonDialog.Dismiss(true);
					this._commonDialog = null;
					this.ReturnToMap();
				}, PanelCommonDialog.TitleType.None, "没有礼物。\n返回之前的页面", "没有礼物。\n返回之前的页面", true, false);
				this._commonDialog.SetOKButtonTxt("OK");
			}
			else if (SequenceManager.IsAndroidBack() && !SequenceManager.GetBlockFlag() && SequenceManager.GetTransitionState() == LoadingTransition.TransitionState.Max && GameObject.Find("Panel_Common") == null)
			{
				// Android back leaves only when input is not blocked, no transition runs and no
				// Panel_Common dialog exists.
				SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
				this.ReturnToMap();
			}
		}
		else if (this._state == SeqPresent.PresentMenuState.Adjust)
		{
			// One cell height per 0.2 s, capped by what remains so the slide ends exactly;
			// cellHeight 100 at deltaTime 0.02 moves 10 per frame, ten frames in all.
			float num = Mathf.Min(Time.deltaTime * this._parentList.cellHeight / 0.2f, this._adjustLen);
			this._adjustLen -= num;
			int count = this._presentItems.Count;
			// Only rows from the removed row's old index onward move up, closing the gap.
			for (int i = this._adjustIdx; i < count; i++)
			{
				Vector3 localPosition = this._presentItems[i].transform.localPosition;
				localPosition.y += num;
				this._presentItems[i].transform.localPosition = localPosition;
			}
			if (this._adjustLen <= 0f)
			{
				this._state = SeqPresent.PresentMenuState.Selecting;
			}
		}
	}

	private void UpdateInfo()
	{
		// Width-3 padding, so 45 cards of 100 shows " 45/100 张"; called after each successful
		// receive to match the new player data.
		this._numCard.text = string.Format("{0,3}/{1,3} 张", DataManager.user.player.card.Length, DataManager.user.player.cardMax);
		this._numStone.text = string.Empty + DataManager.user.player.soulStone.ToString("#,0") + "个";
		this._numArcana.text = string.Format("{0,8} 张", DataManager.user.player.gachaPt.ToString("#,0"));
		this._numGold.text = DataManager.user.player.money.ToString("#,0") + " Ｇ";
	}

	public void Initialize()
	{
		// UpdateList keeps the receive handlers inactive until the fetch returns.
		this._state = SeqPresent.PresentMenuState.UpdateList;
		SequenceManager.ShowProgressIcon(true);
		// Rows are destroyed before the fetch, so CreatePresentList instantiates all of them anew.
		this.DestroyItems();
		DataManager.accessor.getPresentList(delegate(DP_RESULT result)
		{
			SequenceManager.ShowProgressIcon(false);
			global::DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
			if (this == null)
			{
				return;
			}
			// ERR_API_NOT_MODIFIED is handled like OK, and the current presentList is shown.
			if (result == DP_RESULT.OK || result == DP_RESULT.ERR_API_NOT_MODIFIED)
			{
				this._tweener.Play(true);
				if (DataManager.user.player.presentList != null && DataManager.user.player.presentList.Length > 0)
				{
					this.CreatePresentList();
				}
				this._state = SeqPresent.PresentMenuState.Selecting;
				int num = (DataManager.user.player.presentList != null) ? DataManager.user.player.presentList.Length : 0;
				// Only when an earlier receive stored counts and the list length now differs from
				// the row count taken before it.
				if (SeqPresent._lastPresentRecv > 0 && SeqPresent._lastPresentCount > 0 && SeqPresent._lastPresentCount != num)
				{
					this.ShowPresentRecvNumMessage(false);
				}
			}
			else
			{
				this.CreateCommonDialog();
				this._commonDialog.SetCommonDialog(delegate(bool res2)
				{
					global::DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
					if (this == null)
					{
						return;
					}
					SoundManager.GetSePlayer().PlaySE("SE_FIX");
					this._commonDialog.Dismiss(true);
					this._commonDialog = null;
					this.ReturnToMap();
				}, PanelCommonDialog.TitleType.None, string.Empty, "无法取得礼物清单。\n返回之前的页面。", true, false);
				this._commonDialog.SetOKButtonTxt("OK");
			}
		});
	}

	private void ShowPresentRecvNumMessage(bool exceptCards)
	{
		// Restored on OK; ReceiveMsg keeps the receive handlers inactive while the dialog is up.
		SeqPresent.PresentMenuState prevState = this._state;
		this._state = SeqPresent.PresentMenuState.ReceiveMsg;
		string text = (!exceptCards) ? "获得了礼物" : "获得了非卡片类礼物\n";
		text += "！";
		int receivedPresentCount = this.GetReceivedPresentCount();
		// Presents left over from the pre-receive total; the non-card variant starts from the
		// summed val of non-card rows instead.
		int num = SeqPresent._lastPresentCount - receivedPresentCount;
		if (exceptCards)
		{
			num = SeqPresent._lastPresentItemCount - receivedPresentCount;
		}
		// When some remain and exactly the per-request limit arrived, the limit is appended; limit
		// 20, 30 before, 20 received gives num 10.
		if (num > 0 && receivedPresentCount == DataManager.config.present_recv)
		{
			string prefix = text;
			text = string.Concat(new object[]
			{
				prefix,
				"\n\n礼物一次\n",
				DataManager.config.present_recv,
				"可取得　件。"
			});
		}
		else if (receivedPresentCount < SeqPresent._lastPresentRecv)
		{
			// For a full receive, current cards plus the card val total reaching cardMax picks the
			// holding-limit text, otherwise unknown error; the ending depends on whether any
			// arrived.
			if (!exceptCards)
			{
				bool flag = DataManager.user.player.card.Length + SeqPresent._lastPresentCardCount >= DataManager.user.player.cardMax;
				text = ((!flag) ? "发生不明错误，\n" : "已达持有数上限，\n");
				if (receivedPresentCount == 0)
				{
					text += "因此无法收取礼物。";
				}
				else
				{
					text += "仅收取到部分礼物。";
				}
			}
			else
			{
				text = "发生不明错误，\n";
				if (receivedPresentCount == 0)
				{
					text += "因此无法收取礼物。";
				}
				else
				{
					text += "仅收取到部分礼物。";
				}
			}
		}
		this.CreateCommonDialog();
		this._commonDialog.SetCommonDialog(delegate(bool ret)
		{
			global::DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
			if (this == null)
			{
				return;
			}
			SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
			this._commonDialog.Dismiss(true);
			this._commonDialog = null;
			// Cleared before the rebuild so a later Initialize does not repeat this message.
			SeqPresent.ClearPresentCounts();
			this.CreatePresentList();
			this._parentList.Initialize(false);
			this._state = prevState;
		}, PanelCommonDialog.TitleType.None, string.Empty, text, true, false);
		this._commonDialog.SetOKButtonTxt("OK");
	}

	private int GetReceivedPresentCount()
	{
		// Starts from the number requested and subtracts one per requested idx still listed; 5
		// requested with 2 still present gives 3.
		int num = SeqPresent._lastPresentRecv;
		PresentInfo[] presentList = DataManager.user.player.presentList;
		for (int i = 0; i < SeqPresent._lastReceivedList.Count; i++)
		{
			for (int j = 0; presentList != null && j < presentList.Length; j++)
			{
				if (SeqPresent._lastReceivedList[i] == presentList[j].idx)
				{
					num--;
				}
			}
		}
		return num;
	}

	private void ShowPresentRecvError(DP_RESULT result)
	{
		SeqPresent.PresentMenuState prevState = this._state;
		this._state = SeqPresent.PresentMenuState.ReceiveMsg;
		// The result code is appended as its integer; ERR_PRESENT_NON_EXIST, or cards already at
		// cardMax, swaps in the holding-limit text.
		string text = "发生错误，\n因此无法收取礼物。\n (Err:" + (int)result + ")";
		if (result == DP_RESULT.ERR_PRESENT_NON_EXIST || DataManager.user.player.card.Length >= DataManager.user.player.cardMax)
		{
			text = "已达可持有个数的上限，\n因此无法收取礼物。";
		}
		this.CreateCommonDialog();
		this._commonDialog.SetCommonDialog(delegate(bool ret)
		{
			global::DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
			if (this == null)
			{
				return;
			}
			SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
			this._commonDialog.Dismiss(true);
			this._commonDialog = null;
			SeqPresent.ClearPresentCounts();
			this.CreatePresentList();
			this._parentList.Initialize(false);
			this._state = prevState;
		}, PanelCommonDialog.TitleType.None, string.Empty, text, true, false);
		this._commonDialog.SetOKButtonTxt("OK");
	}

	private void CreatePresentList()
	{
		List<PresentInfo> list = (DataManager.user.player.presentList != null) ? new List<PresentInfo>(DataManager.user.player.presentList) : new List<PresentInfo>();
		// Descending by idx, so higher idx values come first.
		list.Sort((PresentInfo a, PresentInfo b) => b.idx - a.idx);

		for (int i = 0; i < list.Count; i++)
		{
			PresentInfoItem presentInfoItem;
			// Rows are reused by position and re-initialized; only missing ones are instantiated,
			// named with four-digit padding.
			if (i < this._presentItems.Count)
			{
				presentInfoItem = this._presentItems[i];
			}
			else
			{
				GameObject gameObject = NGUITools.AddChild(this._parentList.gameObject, Resources.Load("2D/Prefab/Present/PresentItem") as GameObject);
				gameObject.name = "PresentItem_" + string.Format("{0:D4}", i);
				presentInfoItem = gameObject.GetComponent<PresentInfoItem>();
				this._presentItems.Add(presentInfoItem);
			}
			presentInfoItem.Initialize(base.gameObject, this._texManager, this._dummyIcon);
			presentInfoItem.SetPresentItem(list[i]);
		}
		// Surplus rows are removed from the end backwards so earlier indices stay valid while the
		// list shrinks.
		for (int i = this._presentItems.Count - 1; i >= list.Count; i--)
		{
			PresentInfoItem presentInfoItem = this._presentItems[i];
			this._presentItems.Remove(presentInfoItem);
			presentInfoItem.DestroyItem();
		}
		this._parentList.Initialize(true);
		this._numPresent.text = list.Count.ToString() + " / 200件";
	}

	public void OnClickReceiveAll()
	{
		if (this._state != SeqPresent.PresentMenuState.Selecting)
		{
			return;
		}
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		this._state = SeqPresent.PresentMenuState.Receive;
		SequenceManager.ShowProgressIcon(true);
		// Idx values are collected in row order up to present_recv; with a limit of 20 and 30
		// rows, the first 20 are requested.
		SeqPresent._lastReceivedList.Clear();
		PresentInfo presentInfo;
		foreach (PresentInfoItem current in this._presentItems)
		{
			presentInfo = current.GetPresentInfo();
			SeqPresent._lastReceivedList.Add(presentInfo.idx);
			if (SeqPresent._lastReceivedList.Count >= DataManager.config.present_recv)
			{
				break;
			}
		}
		// Cleared before the request; the callback reads GetCardListNum to decide on the Reward
		// sequence.
		SeqReward.ClearNewCardList();
		DataManager.accessor.receivePresent(delegate(DP_RESULT result)
		{
			SequenceManager.ShowProgressIcon(false);
			global::DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
			if (this == null)
			{
				return;
			}
			if (result != DP_RESULT.OK)
			{
				this._state = SeqPresent.PresentMenuState.Selecting;
				this.ShowPresentRecvError(result);
			}
			else
			{
				bool flag = false;
				this.UpdateInfo();
				// Counts use the rows as they stood before any refresh, and the val totals cover
				// every row, not only the requested ones.
				SeqPresent._lastPresentRecv = SeqPresent._lastReceivedList.Count;
				SeqPresent._lastPresentCount = this._presentItems.Count;
				SeqPresent._lastPresentItemCount = 0;
				SeqPresent._lastPresentCardCount = 0;
				foreach (PresentInfoItem current in this._presentItems)
				{
					presentInfo = current.GetPresentInfo();
					if (presentInfo.data.isCardType)
					{
						if (SeqReward.GetCardListNum() > 0)
						{
							flag = true;
						}
						SeqPresent._lastPresentCardCount += presentInfo.data.val;
					}
					else
					{
						SeqPresent._lastPresentItemCount += presentInfo.data.val;
					}
				}
				// A card row plus a non-empty reward list switches to Reward; the stored counts
				// let a later Initialize show the result message.
				if (flag)
				{
					SoundManager.GetBgmPlayer().FadeOut(0.5f);
					SequenceManager.ChangeSequence("Reward");
				}
				else
				{
					this._state = SeqPresent.PresentMenuState.Selecting;
					this.ShowPresentRecvNumMessage(false);
				}
			}
			this._state = SeqPresent.PresentMenuState.Selecting;
		}, SeqPresent._lastReceivedList.ToArray());
	}

	public void OnClickReceiveExceptCards()
	{
		if (this._state != SeqPresent.PresentMenuState.Selecting)
		{
			return;
		}
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		this._state = SeqPresent.PresentMenuState.Receive;
		SeqPresent._lastReceivedList.Clear();
		// Counts are taken up front; non-card idx values are requested up to present_recv, while
		// _lastPresentItemCount sums val over every non-card row, even past that limit.
		SeqPresent._lastPresentCount = this._presentItems.Count;
		SeqPresent._lastPresentItemCount = 0;
		SeqPresent._lastPresentCardCount = 0;
		foreach (PresentInfoItem current in this._presentItems)
		{
			PresentInfo presentInfo = current.GetPresentInfo();
			if (!presentInfo.data.isCardType)
			{
				if (SeqPresent._lastReceivedList.Count < DataManager.config.present_recv)
				{
					SeqPresent._lastReceivedList.Add(presentInfo.idx);
				}
				SeqPresent._lastPresentItemCount += presentInfo.data.val;
			}
		}
		SeqPresent._lastPresentRecv = SeqPresent._lastReceivedList.Count;
		// Nothing to request means no server call: a dialog reports no non-card presents and OK
		// returns to Selecting.
		if (SeqPresent._lastReceivedList.Count == 0)
		{
			this._state = SeqPresent.PresentMenuState.ReceiveMsg;
			this.CreateCommonDialog();
			this._commonDialog.SetCommonDialog(delegate(bool ret)
			{
				global::DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
				if (this == null)
				{
					return;
				}
				SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
				this._commonDialog.Dismiss(true);
				this._commonDialog = null;
				SeqPresent.ClearPresentCounts();
				this._state = SeqPresent.PresentMenuState.Selecting;
			}, PanelCommonDialog.TitleType.None, string.Empty, "无卡片以外的礼物。", true, false);
			this._commonDialog.SetOKButtonTxt("OK");
		}
		else
		{
			SequenceManager.ShowProgressIcon(true);
			DataManager.accessor.receivePresent(delegate(DP_RESULT result)
			{
				SequenceManager.ShowProgressIcon(false);
				global::DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
				if (this == null)
				{
					return;
				}
				if (result != DP_RESULT.OK)
				{
					this._state = SeqPresent.PresentMenuState.Selecting;
					this.ShowPresentRecvError(result);
				}
				else
				{
					this.UpdateInfo();
					this._state = SeqPresent.PresentMenuState.Selecting;
					// True makes the message count against the non-card val total.
					this.ShowPresentRecvNumMessage(true);
				}
				this._state = SeqPresent.PresentMenuState.Selecting;
			}, SeqPresent._lastReceivedList.ToArray());
		}
	}

	public void OnClickReceive(PresentInfoItem item)
	{
		if (this._state != SeqPresent.PresentMenuState.Selecting)
		{
			return;
		}
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		this._state = SeqPresent.PresentMenuState.Receive;
		SequenceManager.ShowProgressIcon(true);
		SeqReward.ClearNewCardList();
		// A one-element array, so only this row is requested.
		int[] array = new int[1];
		PresentInfo presentInfo = item.GetPresentInfo();
		array[0] = presentInfo.idx;
		DataManager.accessor.receivePresent(delegate(DP_RESULT result)
		{
			SequenceManager.ShowProgressIcon(false);
			global::DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
			if (this == null)
			{
				return;
			}
			if (result != DP_RESULT.OK)
			{
				this._state = SeqPresent.PresentMenuState.Selecting;
				this.ShowPresentRecvError(result);
			}
			else
			{
				this.UpdateInfo();
				// A card present with a non-empty reward list switches to Reward; otherwise a
				// dialog names the present and OK rebuilds the list.
				if (presentInfo.data.isCardType)
				{
					if (SeqReward.GetCardListNum() > 0)
					{
						SoundManager.GetBgmPlayer().FadeOut(0.5f);
						SequenceManager.ChangeSequence("Reward");
					}
					else
					{
						this.CreateCommonDialog();
						this._commonDialog.SetCommonDialog(delegate(bool ret)
						{
							global::DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
							if (this == null)
							{
								return;
							}
							SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
							this._commonDialog.Dismiss(true);
							this._commonDialog = null;
							this._state = SeqPresent.PresentMenuState.Selecting;
							this.CreatePresentList();
						}, PanelCommonDialog.TitleType.None, string.Empty, "因出现原因不明的错误，\n无法收取『" + presentInfo.name + "』。", true, false);
					}
				}
				else
				{
					this.CreateCommonDialog();
					this._commonDialog.SetCommonDialog(delegate(bool ret)
					{
						global::DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
						if (this == null)
						{
							return;
						}
						SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
						this._commonDialog.Dismiss(true);
						this._commonDialog = null;
						// A non-card success removes just this row and starts Adjust, sliding
						// later rows up one cell height instead of rebuilding.
						int num = this._presentItems.IndexOf(item);
						if (num >= this._presentItems.Count)
						{
							this._state = SeqPresent.PresentMenuState.Selecting;
							this.CreatePresentList();
						}
						else
						{
							this._state = SeqPresent.PresentMenuState.Adjust;
							this._presentItems.Remove(item);
							item.DestroyItem();
							this._adjustIdx = num;
							this._adjustLen = this._parentList.cellHeight;
							this._parentList.Initialize(false);
							this._numPresent.text = this._presentItems.Count.ToString() + " / 200件";
						}
					}, PanelCommonDialog.TitleType.None, string.Empty, "『" + presentInfo.name + "』获得了！", true, false);
					this._commonDialog.SetOKButtonTxt("OK");
				}
			}
		}, array);
	}

	private void DestroyItems()
	{
		DebugUtils.Log("Destroy " + this._presentItems.Count + " present items.", eDebugLogLevel.Verbose);
		foreach (PresentInfoItem current in this._presentItems)
		{
			current.DestroyItem();
		}
		this._presentItems.Clear();
	}

	private void OnDestroy()
	{
		// Releases assets loaded through Resources and collects garbage once the screen goes away.
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}

	private void Back()
	{
		SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
		this.ReturnToMap();
	}

	private void ReturnToMap()
	{
		// Max leaves Update and every receive handler inactive; counts are cleared and presentCnt
		// takes the remaining row count before switching to Map.
		this._state = SeqPresent.PresentMenuState.Max;
		SeqPresent.ClearPresentCounts();
		DataManager.user.player.presentCnt = this._presentItems.Count;
		SequenceManager.ChangeSequence("Map");
	}

	private void CreateCommonDialog()
	{
		// One dialog at a time: OK handlers must null _commonDialog, or a later call reuses the
		// old one; the Panel_Common name is what Update's back check looks for.
		DebugUtils.Assert(this._commonDialog == null, "已经有某个CommonDialog对话框弹出了！！");
		if (this._commonDialog == null)
		{
			GameObject gameObject = NGUITools.AddChild(this._nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
			gameObject.name = "Panel_Common";
			this._commonDialog = gameObject.GetComponent<PanelCommonDialog>();
		}
	}
}
