/*
 * Drives one row of a friend list. Initialize fills the labels and job sprites from a FriendInfo,
 * requests the character icon from the asset bundle, and sets up the action buttons for the page
 * type. Update polls each frame until the requested icon arrives, then swaps it in over the blank
 * placeholder. The button handlers play a touch sound and forward the click to the owner object by
 * SendMessage, passing this row. The icon handler opens a character-info panel under the owner,
 * which OnClickExit or the Android back key closes.
 */
using UnityEngine;

public class FriendListItem : MonoBehaviour
{

	//============================================================================================
	//		Public Members
	//============================================================================================
	public UITexture	_charaIcon;
	public UILabel		_friendName;
	public UILabel		_friendRank;
	public UILabel		_lastPlayTime;
	public UILabel		_statusValue;
	public UISprite		_jobPanel;
	public UISprite		_jobIcon;
	public GameObject[]	_buttons;
	public UILabel[]	_buttonLabel;

	//============================================================================================
	//		Private Members
	//============================================================================================
    private FriendInfo _myInfo;
	/// <summary>
	/// Name of the icon texture still awaited from the asset bundle. Update keeps polling while
	/// this is non-null and sets it back to null once the texture is applied.
	/// </summary>
	private string		_iconTexName;
	/// <summary>
	/// Owner object passed to Initialize. It receives the "Accept" and "Reject" messages and
	/// becomes the parent of the character-info panel.
	/// </summary>
	private GameObject	_eventReciever;
	/// <summary>
	/// Character-info panel opened by OnClickIcon. While it is non-null, Update lets the Android
	/// back key close it.
	/// </summary>
	private GameObject	_charaInfoObj;

	/// <summary>
	/// Indexed by the character's jobtype in Initialize, so jobtype must be 0 to 4. The order
	/// matches _jobIconTable.
	/// </summary>
	private string[] _jobPanelTable = 
	{
		"main_gui_HelperJobPlate_Red" ,
		"main_gui_HelperJobPlate_Yellow" ,
		"main_gui_HelperJobPlate_Purple" ,
		"main_gui_HelperJobPlate_Green" ,
		"main_gui_HelperJobPlate_Blue"
	};
	
	private string[] _jobIconTable =
	{
		"main_gui_JobIcon00" ,
		"main_gui_JobIcon01" ,
		"main_gui_JobIcon02" ,
		"main_gui_JobIcon03" ,
		"main_gui_JobIcon04"
	};
	
	public FriendInfo friendInfo
	{
		get { return _myInfo; }
	}

	//============================================================================================
	//		Life Cycle
	//============================================================================================
	void Awake()
	{
		_charaInfoObj = null;
	}

	//.........................................................................................................
	void Update()
	{
		// LoadRequest in Initialize does not return the texture, so Update asks GetObject every
		// frame until it returns a non-null texture.
		if( _iconTexName != null)
		{
			Texture2D tex = AssetBundleManager.Get().GetObject( typeof(Texture2D), _iconTexName) as Texture2D;
			if( tex != null)
			{
				_charaIcon.enabled = false;
				_charaIcon.mainTexture = tex;
				_charaIcon.enabled = true;
				// Clearing the name stops the polling, so the texture is assigned only once.
				_iconTexName = null;
			}
		}
		// The back key closes only this row's open panel. It does so only when input is not
		// blocked and no common panel exists in the scene, under either its prefab name or its
		// runtime clone name.
		if( SequenceManager.IsAndroidBack() == true && _charaInfoObj != null && SequenceManager.GetBlockFlag() == false && GameObject.Find("Panel_Common") == null && GameObject.Find("Panel_Common(Clone)") == null)
		{
			SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
			OnClickExit();
		}
	}

	//.........................................................................................................
	//		Public Methods
	//.........................................................................................................
    public void Initialize( FriendInfo info, GameObject owner, SeqFriend.PageType type )
    {
        _myInfo = info;
        _eventReciever = owner;

		// The card ID is zero-padded to five digits; for example, card ID 42 gives
		// "cha_2d_icon_00042". Update later polls for this same name.
		_iconTexName = string.Format("cha_2d_icon_{0:D5}", info.card.ID);
		AssetBundleManager.Get().LoadRequest( typeof(Texture2D), "Bundle/Card_Icon", _iconTexName);
		// The blank placeholder stays visible until Update swaps in the loaded icon.
		_charaIcon.mainTexture = Resources.Load("2D/Texture/Common/cha_2d_icon_Blank" ) as Texture2D;

        _friendName.text = info.name;
		_friendRank.text = info.lv.ToString();
		_lastPlayTime.text = DataManager.getDiffTime( info.lasttime, false);
		// The status column shows the card's level, while the rank label holds the friend's own
		// level.
		_statusValue.text = info.card.lv.ToString();

		charaParameter chara = DataManager.chara.get( info.card.ID );
		_jobPanel.spriteName = _jobPanelTable[ chara.jobtype ];
		_jobIcon.spriteName = _jobIconTable[ chara.jobtype ];
		_jobIcon.MakePixelPerfect();

		switch( type )
		{
		// スペースを大きいほうへ
		case SeqFriend.PageType.Manage:
			// Manage rows show only button 0 and hide button 1.
			_buttons[1].SetActive( false );
			_buttons[0].SetActive( true );
			_buttonLabel[0].text = "解除";
			break;
		case SeqFriend.PageType.Notice:
			_buttons[1].SetActive( true );
			_buttons[0].SetActive( true );
			_buttonLabel[0].text = "拒绝";
			_buttonLabel[1].text = "审核";
			break;
		case SeqFriend.PageType.Search:
			_buttons[1].SetActive( true );
			_buttons[0].SetActive( true );
			_buttonLabel[0].text = "返回";
			_buttonLabel[1].text = "申请";
			// The row's UIDragPanelContents components are disabled on the search page, so
			// dragging on these rows no longer scrolls the list panel.
			UIDragPanelContents[] contents = GetComponentsInChildren<UIDragPanelContents>();
			foreach( UIDragPanelContents content in contents )
			{
				content.enabled = false;
			}
			break;  
		}

    }

	//.........................................................................................................
	//		Events
	//.........................................................................................................
	private void OnClickAccept()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		// SendMessage looks up the method by name, so the owner needs a method called "Accept".
		// Passing this row lets that method read friendInfo.
		_eventReciever.SendMessage( "Accept", this);
	}

	//.........................................................................................................
	private void OnClickReject()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		_eventReciever.SendMessage( "Reject", this);
	}

	//.........................................................................................................
	private void OnClickIcon()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		// Finds the UI camera by the scene object name "Camera".
		Camera uiCam = GameObject.Find("Camera").GetComponent<Camera>();
		// The panel is parented to the owner rather than to this row, and is set at local z -30 so
		// it sits in front of the list.
		_charaInfoObj = NGUITools.AddChild( _eventReciever, Resources.Load("2D/Prefab/Party/UI_Root_CharaInfo") as GameObject);
		_charaInfoObj.transform.localPosition = new Vector3( 0.0f, 0.0f, -30.0f);
		_charaInfoObj.name = "UI_Root_CharaInfo";

		CharaInfo panelCharaInfo = _charaInfoObj.GetComponentInChildren<CharaInfo>();
		// Passes this row's object to the panel along with the Helper side-menu type, then shows
		// the friend's card.
		panelCharaInfo.Initialize( uiCam, this.gameObject, CharaInfo.SideMenuType.Helper);
		panelCharaInfo.Show( _myInfo.card);
	}

	private void OnClickExit()
	{
		Destroy( _charaInfoObj );
		// Clearing the reference stops Update from routing the back key to this row.
		_charaInfoObj = null;
	}
}
