/*
 * Shows an area event's status: the event name, the victory points, a fever indicator with the
 * time left, and an info button that opens a web dialog. Initialize resets the labels and the
 * cached state. SetVictoryPoint and SetFeverInfo update parts of the display. HideFeverInfo resets
 * the fever animation and turns the indicator off. The _isInfoOpen flag stops a second web dialog
 * from opening while one is already shown.
 */
using UnityEngine;

public class AreaCompState : MonoBehaviour {
	public GameObject _btnInfo;
	public UILabel _eventName;
	public UILabel _winPoint;
	public GameObject _nullFeverInfo;
	public GameObject _normalFever;
	public GameObject _spFever;
	public UILabel _feverTimeLeft;

	int _point;
	string _time;
	bool _isInfoOpen;

	void Awake()
	{
		// The fever group starts hidden, so it only appears after SetFeverInfo is called with a
		// type other than None.
		_nullFeverInfo.SetActive( false );
	}

	void Update()
	{
	}

	public void Initialize( string eventName )
	{
		DebugUtils.Log( "AreaCompState.Initialize( " + eventName + " )", eDebugLogLevel.Verbose );
		// The fallback name is used when eventName is null or has length 0.
		string evName = "战之年代记活动";
		if( eventName != null && eventName.Length > 0 ) {
			evName = eventName;
		}

		_eventName.text = evName;
		_winPoint.text = "0pt";

		_point = 0;
		_time = string.Empty;

		_isInfoOpen = false;
	}

	public void SetVictoryPoint( int point )
	{
		// The label is rewritten only when the value changes. After Initialize, passing 0 leaves
		// the "0pt" text as it is.
		if( _point != point ) {
			_winPoint.text = point.ToString() + "pt";

			_point = point;
		}
	}

	public void HideInfoButton( bool hide )
	{
		_btnInfo.SetActive( !hide );
	}

	public void SetFeverInfo( FeverType type, string timeLeft )
	{
		// The attached animation is started only if it is not already running, so a repeated call
		// does not restart it.
		if( !this.animation.isPlaying ) {
			this.animation.Play();
		}

		// None hides the whole group. GreatFever shows only the special object, and any other type
		// shows only the normal one.
		if( type == FeverType.None ) {
			_nullFeverInfo.SetActive( false );
		} else {
			_nullFeverInfo.SetActive( true );
			if( type == FeverType.GreatFever ) {
				_normalFever.SetActive( false );
				_spFever.SetActive( true );
			} else {
				_normalFever.SetActive( true );
				_spFever.SetActive( false );
			}
		}

		if( _time != timeLeft ) {
			_feverTimeLeft.text = "剩余" + timeLeft;
		}
	}

	public void HideFeverInfo()
	{
		// 初回起動時等々、アニメーションクリップを経由してＯＦＦ処理が起こせない場合があるのでＯＦＦの場合は直接処理を行う
		if( _nullFeverInfo.activeSelf ) {
			// Stopping the animation and then sampling its clip at time 0 puts every animated
			// property back to its first-frame state before the group is turned off.
			this.animation.Stop();
			gameObject.SampleAnimation( this.animation.clip, 0.0f );
			_nullFeverInfo.SetActive( false );
		}
	}

	bool IsFeverInfoActive ()
	{
		return _nullFeverInfo.activeSelf;
	}

	void OnTapInfo()
	{
		// Taps are ignored while a dialog is open. The close callback clears this flag again.
		if( _isInfoOpen ) {
			return;
		}

		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );

		_isInfoOpen = true;

		GameObject webobj = (GameObject)Instantiate( Resources.Load( "2D/Prefab/Common/Panel_Web" ) );
		webobj.name = "Panel_Web";
		PanelWebDialog webDialog = webobj.GetComponent<PanelWebDialog>();
		string titleText = "【战之年代记活动信息！】";
		webDialog.SetWebViewDialog(
			(bool sel)=>{
				DebugUtils.Assert(this!=null, "在Lambda演算中对象无效");
				// If this component has been destroyed before the dialog closes, the callback
				// returns without touching any fields.
				if(this==null){return;}	

				webDialog.Dismiss( true );
				webDialog = null;
				_isInfoOpen = false;
				DataManager.session.setNewsShown();
			}
			, titleText, DataManager.accessor.getWebURL( "web/cover" )
		);
	}
}
