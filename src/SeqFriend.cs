/*
 * Runs the friend screen: three tabbed panels for the friend list, incoming requests and search,
 * plus a request-count badge and a friend-count label that are refreshed every frame, and a way
 * back to the map. SelectTab is the single switch point: it dismisses the page being left and
 * brings in the chosen one. Start picks the first page, either from a page requested beforehand
 * through SetStartPage or from the user's data.
 */
using UnityEngine;

public class SeqFriend : MonoBehaviour
{
	public PanelFriendManage _panelManage;
	public PanelFriendNotice _panelNotice;
	public PanelFriendSearch _panelSearch;

	public UIButton[] _tabButton;
	public UILabel _tabTxtManage;

	public GameObject _friendReqCounter;
	public UILabel _friendReqNum;



	/// <summary>
	/// PageType.Default here means no page has been shown yet, so the first SelectTab dismisses all
	/// three panels.
	/// </summary>
	private PageType _currentPage;
	private int _friendMax;
	private int _friendNum;

	private int _reqNum;
	private bool _backFlag;

	public GameObject _bbsButton;


	public enum PageType : int {
		Manage = 0,
		Notice,
		Search,
		Default
	}



	private void Awake()
	{
		_currentPage = PageType.Default;
		// -1 differs from any non-negative count, so the first Update always sets the badge.
		_reqNum = -1;
		_backFlag = false;

		if (DataManager.environment.flag_bbs_button == 1)
		{
			_bbsButton.SetActive(true);
		}
	}

	/// <summary>
	/// Static so it can be set before this screen loads; Start reads it once and then resets it.
	/// </summary>
	static private PageType _reqStartPage = PageType.Default;

	static public void SetStartPage(PageType type)
	{
		_reqStartPage = type;
	}

	private void Start()
	{
		SoundManager.GetBgmPlayer().Play("BGM_MENU");

		_panelManage.Initialize();

		PageType type;
		// Priority: the requested page, then Notice when requests are pending, then Search if the
		// user has no friends, otherwise Manage.
		if (_reqStartPage != PageType.Default) {
			type = _reqStartPage;
		} else if(DataManager.user.offeredCount.cnt > 0) {
			type = PageType.Notice;
		} else {
			type = (DataManager.user.player.friendCnt == 0) ? PageType.Search : PageType.Manage;
		}
		SelectTab(type);

		_reqStartPage = PageType.Default;
	}

	private void Update()
	{
		_tabTxtManage.text = "好友\n" + DataManager.user.player.friendCnt + "/" + DataManager.user.player.friendMax;

		int cnt = DataManager.user.offereds;
		// The badge is touched only when the count changes, and it is hidden at zero.
		if (_reqNum != cnt) {
			if (cnt == 0) {
				_friendReqCounter.SetActive(false);
			} else {
				_friendReqCounter.SetActive(true);
				_friendReqNum.text = cnt.ToString();
			}
			_reqNum = cnt;
		}

		// The Android back key leaves for the map only when input is not blocked and no common
		// dialog or character info screen is open.
		if (SequenceManager.IsAndroidBack()
			&& !SequenceManager.GetBlockFlag()
			&& GameObject.Find("Panel_Common") == null
			&& GameObject.Find("Panel_Common(Clone)") == null
			&& GameObject.Find("UI_Root_CharaInfo") == null
		) {
			OnClickMap();
		}
	}

	private void OnClickMap()
	{
		// Prevents the map change from starting twice.
		if (_backFlag)
		{
			return;
		}

		SoundManager.GetSePlayer().PlaySE("SE_FIX");

		SequenceManager.ChangeSequence("Map");
		_backFlag = true;
	}

	private void OnClickBBS()
	{
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		Application.OpenURL("http://bbs.example/forum.php?mod=forumdisplay&fid=41");
	}

	private void OnClickFriendManage()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		SelectTab(PageType.Manage);
	}

	private void OnClickFriendNotice()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		SelectTab(PageType.Notice);
	}

	private void OnClickFriendSearch()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		SelectTab(PageType.Search);
	}

	public static string GetFriendErrMsg(DP_RESULT res, string opt)
	{
		if (opt == null) opt = "操作";

		string msg = string.Empty;

		switch (res)
		{
		// Known error codes get fixed texts; any other code falls through to a text that includes
		// opt (defaulted when null) and the numeric code.
		case DP_RESULT.ERR_FRIEND_OVER_REQUEST_CNT:
			msg = "对方的好友人数已达上限，\n因此无法审核好友申请。";
			break;
		case DP_RESULT.ERR_FRIEND_OFFER_TO_FRIEND:
			msg = "已经成为好友了。";
			break;
		case DP_RESULT.ERR_FRIEND_NON_EXIST_REQUEST_UID:
		case DP_RESULT.ERR_FRIEND_NOT_FOUND_OPEN_ID:
			msg = "找不到该名玩家。";
			break;
		default:
			msg = "好友的" + opt + "失败了。\n (Err:" + (int)res + ")";
			break;
		}
		return msg;
	}

	private void SelectTab(PageType type)
	{
		if (_currentPage != type)
		{
			switch (_currentPage)
			{
			case PageType.Manage:
				_panelManage.Dismiss();
				break;
			case PageType.Notice:
				_panelNotice.Dismiss();
				break;
			case PageType.Search:
				_panelSearch.Dismiss();
				break;
			default:
				_panelManage.Dismiss();
				_panelNotice.Dismiss();
				_panelSearch.Dismiss();
				break;
			}

			switch (type)
			{
			case PageType.Manage:
				_panelManage.BringIn();
				break;
			case PageType.Notice:
				_panelNotice.BringIn();
				break;
			case PageType.Search:
				_panelSearch.BringIn();
				break;
			}
		}

		int max = _tabButton.Length;
		for (int i=0; i<max; i++)
		{
			// Tab buttons are indexed by PageType value, so Manage is button 0; the current tab's
			// button is disabled and the rest are enabled.
			if (i == (int)type)
			{
				_tabButton[i].isEnabled = false;
			}
			else
			{
				_tabButton[i].isEnabled = true;
			}
		}

		_currentPage = type;
	}

	private void SetFirstChatInfo()
	{

	}
}
