/*
 * Runs the slide-in main menu bar at the bottom of the screen. It moves with a SpringPosition
 * between three targets: standby (y -82), pulled in (y 33), and dismissed (100 below standby).
 * _isMenuIn and _dismissed record which target was set last. DoneSpringPosition finishes each move
 * by showing or hiding the pull tab and the item root. Each frame Update refreshes the lottery and
 * friend-request badges, but only when the value behind them has changed. Tapping a button's
 * object calls SelectMenu, which switches to the sequence named in _menuSeqName.
 */
using UnityEngine;

public class PanelMainMenu : MonoBehaviour
{
	public enum MainMenuType
	{
		Party = 0,
		Compose,
		Lottery,
		Friend,
		Shop,
		Menu,
		Max,
	}
	
	public Camera _guiCam;
	public GameObject _nullItems;
	public UIButton[] _menuButtons;
	public UISprite _pullTab;
	public GameObject _lotteryCounter;
	public UILabel _lotteryNum;
	public GameObject _friendReqCounter;
	public UILabel _friendReqNum;
	public GameObject _shopSaleIcon;
	public Collider _touchBlock;
	
	private readonly string[] _menuSeqName = {"Party", "Compose", "Lottery", "Friend", "Shop", "Option"};
	
	private SpringPosition _springPos;
	private bool _isMenuIn;
	private bool _dismissed;
	
	/// <summary>
	/// Starts at -1, like _arcanaPt, so the first Update always refreshes the friend-request badge.
	/// </summary>
	private int _reqNum;
	
	private int _arcanaPt;
	
	private static readonly Vector3 _targetIn = new Vector3 (0f, 33f, 0f);
	private static readonly Vector3 _targetOut = new Vector3 (0f, -82f, 0f);
	
	private void Awake()
	{
		// Menu Setting
		_springPos = this.gameObject.GetComponent<SpringPosition>();
		this.transform.localPosition = _targetOut;
		_springPos.target = _targetOut;
		_springPos.enabled = false;
		_isMenuIn = false;
		_dismissed = false;
		
		_reqNum = -1;
		
		// アルカナのポイントを無理やりリフレッシュするため.
		_arcanaPt = -1;
	}
	
	private void Start()
	{
		// メニューボタンをセット.
		foreach( UIButton but in _menuButtons )
		{
			// In the tutorial every menu button is disabled and its color is updated to match.
			if ( SequenceManager.IsTutorial() )
			{
				but.isEnabled = false;
				but.UpdateColor( false, true );
			}
			else
			{
				but.isEnabled = true;
			}
		}
	}
	
	private void Update()
	{
		// アルカナの有効数計算.
		int pt = DataManager.user.player.gachaPt;
		if ( _arcanaPt != pt )
		{
			// The badge shows how many draws the points pay for. With 250 points and a rate of 100
			// it shows "2". With 1200 points it gives 12, which is shown as "10+". Below one draw
			// the badge is hidden.
			int num = (int)(pt / DataManager.config.normalgacha_rate);
			if( num > 0 ){
				_lotteryCounter.SetActive( true );
				if ( num > 10 )
					_lotteryNum.text = "10+";
				else
					_lotteryNum.text = num.ToString();
			}else{
				_lotteryCounter.SetActive( false );
			}
			_arcanaPt = pt;
		}
		
		// フレンド申請通知
		int new_request_num = 0;
		// A null offeredCount counts as zero requests and hides the badge. Counts above 99 are
		// shown as "99+".
		if(DataManager.user.offeredCount != null)
		{
			new_request_num = DataManager.user.offeredCount.cnt;
		}
		if(_reqNum != new_request_num)
		{
			if(new_request_num == 0)
			{
				_friendReqCounter.SetActive( false );
			}
			else
			{
				_friendReqCounter.SetActive( true );
				if ( new_request_num > 99 )
					_friendReqNum.text = "99+";
				else
					_friendReqNum.text = new_request_num.ToString();
			}
			_reqNum = new_request_num;
		}
		
		// isActive is always false here, so the sale icon is switched off whenever it is found
		// active.
		bool isActive = false;
		if( _shopSaleIcon.activeSelf != isActive )
		{
			_shopSaleIcon.SetActive( isActive );
		}
	}
	
	public void StandBy()
	{
		DebugUtils.Log( "PanelMainMenu.StandBy(): _targetOut = " + _targetOut.ToString(), eDebugLogLevel.Verbose );
		if( _nullItems.activeSelf == false )
		{
			_nullItems.SetActive(true);
		}
		_springPos.target = _targetOut;
		_springPos.enabled = true;
		_pullTab.gameObject.SetActive(true);
		// The tab is shown in standby and hidden while the menu is pulled in. DoneSpringPosition
		// sets it again when the slide ends.
		_pullTab.enabled = true;
		_isMenuIn = false;
		_dismissed = false;
	}

	public void BringIn()
	{
		DebugUtils.Log( "PanelMainMenu.BringIn(): _targetIn = " + _targetIn.ToString(), eDebugLogLevel.Verbose );
		if( _nullItems.activeSelf == false )
		{
			_nullItems.SetActive(true);
		}
		_springPos.target = _targetIn;
		_springPos.enabled = true;
		_pullTab.gameObject.SetActive(true);
		_pullTab.enabled = false;
		_isMenuIn = true;
		_dismissed = false;
	}
	
	public void Dismiss()
	{
		DebugUtils.Log("PanelMainMenu.Dismiss()", eDebugLogLevel.Verbose);
		_pullTab.gameObject.SetActive(false);
		Vector3 target = _targetOut;
		// Dismissed sits 100 units below standby, so the tab and bar leave the screen.
		// DoneSpringPosition then deactivates _nullItems.
		target.y -= 100f;
		_springPos.target = target;
		_springPos.enabled = true;
		_isMenuIn = false;
		_dismissed = true;
	}
	
	/// <summary>
	/// Mainメニューが引きされている。
	/// </summary>
	/// <returns><c>true</c>, if menu in was ised, <c>false</c> otherwise.</returns>
	public bool IsMenuIn()
	{
		return _isMenuIn;
	}
	
	/// <summary>
	/// 引きも押し出しもされていない状態。
	/// </summary>
	/// <returns><c>true</c>, if menu standy by was ised, <c>false</c> otherwise.</returns>
	public bool IsMenuStandBy()
	{
		return !_isMenuIn && !_dismissed;
	}
	
	/// <summary>
	/// 引かれた時のメニュー位置を取得
	/// </summary>
	/// <returns>The menu position.</returns>
	public Vector3 GetMenuPos( MainMenuType type )
	{
		// Adds the pulled-in offset, so the result is where the button sits once the menu is in. A
		// button at local y 10 gives y 43.
		Vector3 ret = _menuButtons[(int)type].transform.localPosition;
		ret.y += _targetIn.y;
		return ret;
	}
	
	/// <summary>
	/// メニューのオブジェクトを取得する.
	/// </summary>
	/// <returns>The menu btn object.</returns>
	/// <param name="type">Type.</param>
	public GameObject GetMenuBtnObj( MainMenuType type )
	{
		return _menuButtons[ (int)type ].gameObject;
	}
	
	private void OnTapPullTab()
	{
		DebugUtils.Log("OnTapPullTab: _isMenuIn = " + _isMenuIn.ToString(), eDebugLogLevel.Verbose);
		
		if( _isMenuIn )
		{
			StandBy();
		}
		else
		{
			// The touch sound plays only when pulling the menu in, not when returning to standby.
			SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
			BringIn();
		}
	}

	private void SelectMenu( GameObject obj )
	{
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		string name = obj.name;
		// The menu index is the text after the last '_' in the object name, so "Button_2" selects
		// "Lottery". With no '_' the whole name is parsed, and a failed parse leaves 0, which
		// selects "Party".
		string numStr = name.Substring( name.LastIndexOf( '_' ) + 1 );
		int num = 0;
		int.TryParse( numStr, out num );
		if( num < 0 || num >= _menuSeqName.Length )
		{
			return;
		}
		
		if( SoundManager.GetBgmPlayer().GetPlayName() != "BGM_MENU" )
		{
			SoundManager.GetBgmPlayer().FadeOut( 0.5f );
		}
		
		if( _menuSeqName[ num ] == "Lottery" )
		{
			SeqLottery.SetGlobalMode();
		}
		
		// Stops this component's coroutines before the sequence changes.
		StopAllCoroutines();
		SequenceManager.ChangeSequence( _menuSeqName[ num ] );
	}
	
	private void DoneSpringPosition()
	{
		// スプリングポジションによるスライドアニメーションが再生された場合のみ呼ばれる.
		if( _dismissed )
		{
			_nullItems.SetActive( false );
		}
		else
		{
			_pullTab.enabled = !_isMenuIn;
		}
	}
	
	private void Tap()
	{
		if( _isMenuIn ){
			StandBy();
		}
	}
}
