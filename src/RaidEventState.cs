/*
 * Shows the raid event name and the player's defeat progress, and switches to a time-out notice
 * once the server time reaches the raid's close time. Initialize sets the name and shows the
 * defeat panel only if defeat data exists. Update then rewrites the defeat texts every frame until
 * the raid closes.
 */
using UnityEngine;

public class RaidEventState : MonoBehaviour {

	public UILabel _txtRaidEventName;

	public GameObject _timeOutInfo;

	public UILabel _txtDefeatBossNum;
	public UILabel _txtItemGetInfo;

	public GameObject _beatInfo;
	
	void Start() {
		this._timeOutInfo.SetActive( false );
	}

	// Update is called once per frame
	void Update () {
		// From close time on, the notice is shown and the defeat texts stop refreshing.
		if ( DataManager.getServerTime() >= DataManager.gameinfo.raid.close )
		{
			if ( this._timeOutInfo.activeSelf == false )
			{
				this._timeOutInfo.SetActive( true );
			}
			return;
		}

	 	if ( DataManager.raid.defeatInfo != null )
		{
			this.setDefeatBonus();
		}
	}

	void setDefeatBonus()
	{
		this._txtDefeatBossNum.text = "发现击破数" + DataManager.raid.defeatInfo.smash + "个";

		// When no next goal remains, the goal text is cleared and the smash label moves to the
		// origin at z -1. Nothing moves it back later.
		if ( DataManager.raid.defeatInfo.next > 0 )
		{
			string text = DataManager.raid.defeatInfo.next + "个击破取得报酬!!";
			this._txtItemGetInfo.text = text;
		}
		else
		{
			this._txtItemGetInfo.text = string.Empty;
			this._txtDefeatBossNum.transform.localPosition = new Vector3(0f, 0f, -1f);
		}
	}

	public void Initialize( string eventName )
	{

		//撃破数・撃破を達成したボスの数を表示する
		if ( DataManager.raid.defeatInfo != null )
		{
			// Visibility is decided only here. If defeatInfo appears later, Update fills the
			// texts, but the panel stays as set.
			this._beatInfo.SetActive( true );

			this.setDefeatBonus();
		}
		else
		{
			this._beatInfo.SetActive( false );
		}

		//イベント名を設定
		this._txtRaidEventName.text = eventName;
	}

	void SelectViewInfo()
	{
		SoundManager.GetSePlayer().PlaySE( "SE_FIX" );

		// Opens the same web dialog as the boss icon, and its callback is likewise guarded against
		// this object being destroyed.
		GameObject webDialogObj = (GameObject)GameObject.Instantiate(Resources.Load("2D/Prefab/Common/Panel_Web"));
		webDialogObj.name = "Panel_Web";
		PanelWebDialog webDialog = webDialogObj.GetComponent<PanelWebDialog>();
		webDialog.SetWebViewDialog( ( sel ) =>
		{
			DebugUtils.Assert( this != null, "在Lambda演算中对象无效" );
			if ( this == null )
			{
				return;
			}

			webDialog.Dismiss( true );

		    DataManager.session.setNewsShown();
		}, "【战略头目活动信息】", DataManager.accessor.getWebURL( "web/raid" ) );
	}
}
