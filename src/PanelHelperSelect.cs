/*
 * Lets the player choose a helper before a battle. It loads the friend list and the helper list
 * from the server, builds one list item per helper, sorts them, and lets the player check a
 * helper's party or open its character card. _state is a state machine driven by Update, by the
 * server callbacks and by the click handlers, and each handler acts only in the state it expects.
 * Callers read the result through GetState: Decide means a helper and party were chosen, and Exit
 * or Disable means the player backed out. The sort choice is stored in PlayerPrefs only when a
 * helper is confirmed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PanelHelperSelect : MonoBehaviour {
	public enum eHelperSelectState
	{
		Disable = 0,
		QueryList,
		CheckError,
		UpdateFriendList,
		UpdateHelperList,
		SelectHelper,
		CheckParty,
		CheckChara,
		Decide,
		Exit,
		FadeWait,
	}
	public enum eSortType
	{
		Time = 0,
		Level,
		Job,
		Hp,
		Attack,

		Max
	}
	public enum eInfoType
	{
		Level = 0,
		Hp,
		Attack,

		Max
	}
	/// <summary>
	/// Rank of each job type, used by CompareJob in ascending order. Types 0,1,2,3,4 get ranks
	/// 0,2,3,4,1, so the list order is type 0, 4, 1, 2, 3.
	/// </summary>
	static readonly int[] _jobSort = new int[] { 0, 2, 3, 4, 1 };

	private eHelperSelectState _state = eHelperSelectState.Disable;
	private eSortType _sortType = eSortType.Time;

	public GameObject _rootObject;
	public UIDraggablePanel _listPanel;
	public NGUIGridClipping _helperListRoot;
	public UITweener _tweener;

	public UIButton _btnExit;
	public UILabel _txtSortType;
	
	private string _networkError = "[D61900]网络错误[-]\n协助者的信息无法取得。\n\n请在信号良好处重试，\n或者『返回』重选任务。";
	/// <summary>
	/// Indexed by (int)_sortType. It holds one label per eSortType value below Max, in enum order.
	/// </summary>
	private readonly string[] _sortTxt = { "游戏时间排序", "按等级排序", "按职业排序", "按HP排序", "按攻击力排序" };
	private List<HelperInfoItem> _helperItems;
	private GameObject _charaInfoObj;
	private PanelPartyCheck _panelParty;
	/// <summary>
	/// Set by Initialize and by the helper-list callback. Update then builds the list on its next
	/// frame and clears the flag.
	/// </summary>
	private bool _reqCreateList;

	private void Awake()
	{
		_helperItems = new List<HelperInfoItem>();
		_state = eHelperSelectState.Disable;
		_reqCreateList = false;
		_charaInfoObj = null;
		_rootObject.SetActive( false );
	}
	
	// Use this for initialization
	void Start ()
	{

	}
	
	// Update is called once per frame
	void Update ()
	{
		// QueryFriendList changes the state at once, so the query is sent only once per entry into
		// QueryList. The error window's retry sets QueryList again to resend it.
		if ( _state == eHelperSelectState.QueryList )
			QueryFriendList();
		
		if( _reqCreateList )
		{
			CreateHelperList();
			_reqCreateList = false;
		}
		
		// The Android back key repeats the on-screen back action for the current state, and only
		// when that action is available: an enabled exit button, an active party panel exit
		// button, or an open character card.
		if( SequenceManager.IsAndroidBack() && SequenceManager.GetBlockFlag() == false )
		{
			if( _state == eHelperSelectState.SelectHelper )
			{
				if( _rootObject.activeSelf && _btnExit.isEnabled )
					OnClickHelperSelectExit();
			}
			else if( _state == eHelperSelectState.CheckParty )
			{
				if( _panelParty != null && _panelParty.IsExitBtnActive() )
					OnClickPartyCancel();
			}
			else if( _state == eHelperSelectState.CheckChara )
			{
				if( _charaInfoObj != null )
				{
					SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
					OnClickExit();
				}
			}
		}
	}
	
	public void Initialize()
	{
		DestroyItems();
		
		_helperListRoot.Initialize(true);
		
		// When the key has never been saved, PlayerPrefs.GetInt returns 0, which is
		// eSortType.Time.
		int num = PlayerPrefs.GetInt("HelperSortType");
		_sortType = (eSortType)num;
		
		int time = DataManager.getServerTime();
		// Cached helpers are used only if both the helper list and the friend list exist and
		// neither has expired against server time. Otherwise both are fetched again.
		if( DataManager.battle.helper == null || DataManager.battle.helperValidTime < time
		    || DataManager.user.friendList == null || DataManager.user.FriendListExpire < time )
		{
			// 召喚対象が見つからないか・時間切れ ＋ フレンドリストが存在しないか・時間切れ.
			_state = eHelperSelectState.QueryList;
		}
		else
		{
			_state = eHelperSelectState.SelectHelper;
			_reqCreateList = true;
		}
	}
	
	public void QueryFriendList()
	{
		SequenceManager.ShowProgressIcon( true );
		_state = eHelperSelectState.UpdateFriendList;
		DataManager.accessor.getFriendList(
			delegate( DP_RESULT result )
			{
				SequenceManager.ShowProgressIcon( false );
			DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
			if(this == null) return;
				DebugUtils.Log( "GetFriendList Result : " + result.ToString(), eDebugLogLevel.Verbose );
				// ERR_API_NOT_MODIFIED counts as success and moves on to the helper query, the
				// second step of the chain.
				if ( result == DP_RESULT.OK || result == DP_RESULT.ERR_API_NOT_MODIFIED )
				{
					QueryHelperList();
				}
				else
				{
					_state = eHelperSelectState.CheckError;
					string btnlabel = "返回";
					// In the tutorial the second button label is empty and the field's message is
					// replaced. The replacement stays in _networkError for any later error on this
					// instance.
					if ( SequenceManager.IsTutorial() )
					{
						_networkError = "[D61900]网络错误[-]\n协助者的信息无法取得。\n\n请在信号良好处重试。";
						btnlabel = string.Empty;
					}
					SequenceManager.SetErrorWindow( 
					delegate( bool res )
					{
						// true (retry) returns to QueryList, so Update sends the request again.
						// Any other answer exits and slides the panel out.
						_state = res ? eHelperSelectState.QueryList : eHelperSelectState.Exit;
						if ( _state == eHelperSelectState.Exit )
							Dismiss();
					}
					, _networkError, "重试", btnlabel );
				}
			} );
	}
	
	public void QueryHelperList()
	{
		SequenceManager.ShowProgressIcon( true );
		_state = eHelperSelectState.UpdateHelperList;
		DataManager.accessor.getHelperList(
			delegate( DP_RESULT result )
			{
				SequenceManager.ShowProgressIcon( false );
			DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
			if(this == null) return;
				DebugUtils.Log( "GetHelperList Result : " + result.ToString(), eDebugLogLevel.Verbose );
				if ( result == DP_RESULT.OK || result == DP_RESULT.ERR_API_NOT_MODIFIED )
				{
					// A successful reply with no helpers is treated like a failure and falls
					// through to the error window below.
					if( DataManager.battle.helper != null
					   && DataManager.battle.helper.Length > 0 )
					{
						_reqCreateList = true;
						_state = eHelperSelectState.SelectHelper;
					
						return;
					}
				}
				
				_state = eHelperSelectState.CheckError;
				string btnlabel = "返回";
				if ( SequenceManager.IsTutorial() )
				{
					_networkError = "[D61900]网络错误[-]\n协助者的信息无法取得。\n\n请在信号良好处重试。";
					btnlabel = string.Empty;
				}
				SequenceManager.SetErrorWindow( 
					delegate( bool res )
					{
						_state = res ? eHelperSelectState.QueryList : eHelperSelectState.Exit;
						if ( _state == eHelperSelectState.Exit )
							Dismiss();
					}
					, _networkError, "重试", btnlabel );
			} );
	}
	
	private void CheckTutorial()
	{
		if ( SequenceManager.IsTutorial() )
		{
			_btnExit.isEnabled = false;
		}
		else
		{
			_btnExit.isEnabled = true;
		}
	}
	
	private void CreateHelperList()
	{
		HelperInfoItem item = null;
		// Time, Level and Job sorting show level on each item. Hp and Attack sorting show that
		// stat.
		eInfoType infoType = eInfoType.Level;
		if ( _sortType == eSortType.Attack )
			infoType = eInfoType.Attack;
		else if ( _sortType == eSortType.Hp )
			infoType = eInfoType.Hp;

		_txtSortType.text = _sortTxt[(int)_sortType];
		GameObject obj = null;
		// Items are appended to _helperItems in server order. Display order comes only from the
		// names set in SortHelperList.
		for ( int i = 0; i < DataManager.battle.helper.Length; ++i )
		{
			obj = NGUITools.AddChild( _helperListRoot.gameObject, Resources.Load( "2D/Prefab/Map/HelperInfoItem" ) as GameObject );
			item = obj.GetComponent<HelperInfoItem>();
			_helperItems.Add( item );
			item.InitHelperItem( this.gameObject, DataManager.battle.helper[ i ], false );
			item.SetHelperStatus( infoType );
		}
		
		SortHelperList();
		CheckTutorial();
	}
	
	public void DestroyItems()
	{
		DebugUtils.Log( "Destroy " + _helperItems.Count + " helper items.", eDebugLogLevel.Verbose );
		// DestroyItem is asked of each item, then the list is emptied so the items are not touched
		// again.
		foreach( HelperInfoItem item in _helperItems )
		{
			item.DestroyItem();
		}
		_helperItems.Clear();
	}
	
	public eHelperSelectState GetState()
	{
		return _state;
	}
	
	public void BringIn()
	{
		CheckTutorial();
		_rootObject.SetActive( true );
		_tweener.Play(true);
	}
	
	public void Dismiss()
	{
		_btnExit.isEnabled = false;
		_tweener.Play(false);
		if( _panelParty != null )
		{
			_panelParty.Dismiss();
			_panelParty = null;
		}
	}
	
	public void DismissPartyCheck()
	{
		if(_panelParty == null) return;
		_panelParty.Dismiss();
		_panelParty = null;
	}
	
	private void SortHelperList()
	{
		// Friends and other helpers are sorted separately, and friends always come before all
		// others.
		List<HelperInfoItem> list1 = new List<HelperInfoItem>();		// フレンド.
		List<HelperInfoItem> list2 = new List<HelperInfoItem>();		// 協力者.
		for( int i = 0; i < _helperItems.Count; ++i )
		{
			if( _helperItems[i].GetHelperInfo().isFriend == true )
			{
				list1.Add( _helperItems[i] );
			}
			else
			{
				list2.Add( _helperItems[i] );
			}
		}
		
		switch( _sortType )
		{
		case eSortType.Time:
			list1.Sort( CompareLoginTime );
			list2.Sort( CompareLoginTime );
			break;
		case eSortType.Level:
			list1.Sort( CompareLv );
			list2.Sort( CompareLv );
			break;
		case eSortType.Job:
			list1.Sort( CompareJob );
			list2.Sort( CompareJob );
			break;
		case eSortType.Hp:
			list1.Sort( CompareHP );
			list2.Sort( CompareHP );
			break;
		case eSortType.Attack:
			list1.Sort( CompareAtk );
			list2.Sort( CompareAtk );
			break;
		}
		
		// One counter runs across both lists. For 2 friends and 3 others, the friends become
		// "HelperInfoItem 00" and "01", and the others "02" to "04". _helperListRoot.Initialize is
		// called after the renaming, so it sees the new names.
		int idx = 0;
		for( int i = 0; i < list1.Count; ++i )
		{
			list1[i].gameObject.name = string.Format( "HelperInfoItem {0:D2}", idx );
			idx++;
		}
		
		for( int i = 0; i < list2.Count; ++i )
		{
			list2[i].gameObject.name = string.Format( "HelperInfoItem {0:D2}", idx );
			idx++;
		}
		
		_helperListRoot.Initialize(true);
	}
	
	private void TweenEventReceiver()
	{
		// Acts only when a tween that was played in reverse (sliding out) finishes. From
		// SelectHelper or Exit it resets to Disable. A slide-out started by OnClickHelper leaves
		// the state at CheckParty.
		if ( _tweener.direction != AnimationOrTween.Direction.Forward )
		{
			_rootObject.SetActive( false );
			if( _state == eHelperSelectState.SelectHelper || _state == eHelperSelectState.Exit )
				_state = eHelperSelectState.Disable;
		}
	}
	
	private void OnClickHelper( FriendInfo helper )
	{
		if ( _state != eHelperSelectState.SelectHelper ) return;

		// The list slides out and a party-check panel is created as a child. Its decide or cancel
		// result comes back through OnClickPartyDecide or OnClickPartyCancel.
		_btnExit.isEnabled = false;
		_state = eHelperSelectState.CheckParty;
		_tweener.Play(false);
		DataManager.battle.selectedHelper = helper;
		GameObject gobj = NGUITools.AddChild( this.gameObject, Resources.Load( "2D/Prefab/Map/Panel_PartyCheck" ) as GameObject );
		_panelParty = gobj.GetComponent<PanelPartyCheck>();
		_panelParty.Initialize( this.gameObject, helper );
		_panelParty.BringIn();
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
	}
	
	private void OnClickIcon( FriendInfo helper )
	{
		if ( _state != eHelperSelectState.SelectHelper ) return;
		
		// The state is FadeWait during the fade, so other helper clicks are ignored. Once the fade
		// completes, the list is hidden, the character card for this helper is shown, and the
		// state becomes CheckChara.
		SequenceManager.StartTransition( TransitionType.Fade, delegate() {
			SequenceManager.FinishTransition();
			_rootObject.SetActive( false );
			Camera cam = GameObject.Find( "Camera" ).GetComponent<Camera>();
			_charaInfoObj = NGUITools.AddChild( this.gameObject, Resources.Load("2D/Prefab/Party/UI_Root_CharaInfo") as GameObject );
			CharaInfo charaInfo = _charaInfoObj.GetComponentInChildren<CharaInfo>();
			charaInfo.Initialize( cam, this.gameObject, CharaInfo.SideMenuType.Helper );
			charaInfo.Show( helper.card );
			_state = eHelperSelectState.CheckChara;
		});
		_state = eHelperSelectState.FadeWait;
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
	}
	
	private void OnClickPartyDecide( int selectedPartyIdx )
	{
		if ( _state != eHelperSelectState.CheckParty ) return;
		_state = eHelperSelectState.Decide;
		DataManager.battle.partyIdx = selectedPartyIdx;
		// Uses the helper stored by OnClickHelper. The sort type is saved here, so a sort changed
		// and then cancelled is not remembered.
		DataManager.battle.useHelper( DataManager.battle.selectedHelper.uid );

		PlayerPrefs.SetInt("HelperSortType", (int)_sortType);
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
	}
	
	private void OnClickPartyCancel()
	{
		if ( _state != eHelperSelectState.CheckParty ) return;
		_panelParty.Dismiss();
		_panelParty = null;
		BringIn();
		_state = eHelperSelectState.SelectHelper;
		SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
	}
	
	private void OnClickDisp()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		// Steps to the next sort type and wraps: Attack (4) + 1 reaches Max (5), so it returns to
		// Time (0).
		_sortType = ((int)_sortType + 1) < (int)eSortType.Max ? _sortType + 1 : 0;
		
		eInfoType infoType = eInfoType.Level;
		if ( _sortType == eSortType.Attack )
			infoType = eInfoType.Attack;
		else if ( _sortType == eSortType.Hp )
			infoType = eInfoType.Hp;
		
		_txtSortType.text = _sortTxt[(int)_sortType];
		foreach( HelperInfoItem item in _helperItems )
		{
			item.SetHelperStatus( infoType );
		}
		SortHelperList();
	}
	
	private void OnClickHelperSelectExit()
	{
		if ( _state != eHelperSelectState.SelectHelper ) return;
		_btnExit.isEnabled = false;
		
		// Any character card left open is destroyed before the panel slides out.
		if( _charaInfoObj != null )
		{
			_charaInfoObj.SetActive( false );
			UnityEngine.Object.Destroy( _charaInfoObj );
			_charaInfoObj = null;
		}
		
		Dismiss();
		_state = eHelperSelectState.Exit;
		SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
	}
	
	private void OnClickExit()
	{
		if ( _state != eHelperSelectState.CheckChara ) return;
		if( _charaInfoObj != null )
		{
			_charaInfoObj.SetActive( false );
			UnityEngine.Object.Destroy( _charaInfoObj );
			_charaInfoObj = null;
		}
		// Restores the list that OnClickIcon hid.
		_rootObject.SetActive( true );
		_state = eHelperSelectState.SelectHelper;
	}
	
	/// <summary>
	/// Sorts by lasttime, larger first. With lasttime 200 for a and 100 for b, it returns -100, so
	/// a comes first.
	/// </summary>
	private static int CompareLoginTime( HelperInfoItem a, HelperInfoItem b )
	{
		FriendInfo fa = a.GetHelperInfo();
		FriendInfo fb = b.GetHelperInfo();
		return -1 * ( fa.lasttime - fb.lasttime );
	}
	
	/// <summary>
	/// Sorts by level, higher first. Equal levels fall back to CompareLoginTime. CompareHP and
	/// CompareAtk below follow the same rule for HP and ATK.
	/// </summary>
	private static int CompareLv( HelperInfoItem a, HelperInfoItem b )
	{
		CardInfo caa = a.GetHelperInfo().card;
		CardInfo cab = b.GetHelperInfo().card;
		if ( caa.lv == cab.lv )
			return CompareLoginTime(a, b);
		return -1 * ( caa.lv - cab.lv );
	}
	
	private static int CompareJob( HelperInfoItem a, HelperInfoItem b )
	{
		// Looks up the job type from the character data by card ID, then orders by _jobSort rank,
		// with ties decided by login time.
		charaParameter cha = DataManager.chara.get( a.GetHelperInfo().card.ID );
		charaParameter chb = DataManager.chara.get( b.GetHelperInfo().card.ID );
		if ( cha.jobtype == chb.jobtype )
			return CompareLoginTime(a, b);
		return _jobSort[cha.jobtype] - _jobSort[chb.jobtype];
	}
	
	private static int CompareHP( HelperInfoItem a, HelperInfoItem b )
	{
		CardInfo caa = a.GetHelperInfo().card;
		CardInfo cab = b.GetHelperInfo().card;
		if ( caa.HP == cab.HP )
			return CompareLoginTime(a, b);
		return -1 * ( caa.HP - cab.HP );
	}
	
	private static int CompareAtk( HelperInfoItem a, HelperInfoItem b )
	{
		CardInfo caa = a.GetHelperInfo().card;
		CardInfo cab = b.GetHelperInfo().card;
		if ( caa.ATK == cab.ATK )
			return CompareLoginTime(a, b);
		return -1 * ( caa.ATK - cab.ATK );
	}
}
