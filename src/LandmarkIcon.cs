/*
 * Shows one place on the area map: an icon sprite chosen by type, a name label whose backing plate
 * widens with text length, a quest count badge, an optional bar and a "next" marker. Initialize
 * reads a daPlaceInfo and sets these pieces. It then positions the badge, bar and marker anchors
 * from the icon's size and applies an open or info-only tint. A tap plays a sound and sends
 * SelectTown with this icon to the parent. The next marker is created on demand under a supplied
 * root, and it is destroyed by SetNextIcon(false) or DestroyIcon.
 */
using UnityEngine;


public class LandmarkIcon : MonoBehaviour
{
  public enum OpenState
  {
    Open = 0,
    InfoOnly,
    Closed,

    Max
  }

  public UISprite   _sprite;
  public UISprite   _labelBase;
  public UILabel    _labelName;
  public UILabel    _questNum;

  public GameObject _nullEventEffect;
  public Transform  _nullIcon;
  public Transform  _nullCounter;
  public Transform  _nullNext;
  public Transform  _nullBar;

  //  プログラム関連

  private GameObject    _parentObj  = null;

  private UIDragObject  _dragObj    = null;

  private daPlaceInfo   _placeInfo  = null;

  private OpenState     _curState;

  private GameObject    _nextIcon   = null;

  /// <summary>
  /// Dark grey used for the icon sprite in the InfoOnly state.
  /// </summary>
  private readonly Color _disabledColor = new Color(0.353f, 0.353f, 0.353f);

  // Use this for initialization
  void Awake ()
  {
    _dragObj    = _sprite.gameObject.GetComponent<UIDragObject>();
    
    _nextIcon   = null;

    _nullEventEffect.SetActive( false );

    _labelName.transform.position = new Vector3( _labelName.transform.position.x, _labelName.transform.position.y, _labelName.transform.position.z );
  }

  void Start()
  {
  }
  
  // Update is called once per frame
  void Update ()
  {
  }


  public void Initialize( GameObject parent, daPlaceInfo info, Transform dragTarget )
  {
    DebugUtils.Log ("Init Landmark id = " + info.placeId + ", name = " + info.name );

    _parentObj  = parent;

    _placeInfo  = info;

    // During the tutorial the icon cannot drag the map. Otherwise dragging the sprite moves
    // dragTarget.
    if( SequenceManager.IsTutorial() )
    {
      _dragObj.enabled  = false;
    }
    else
    {
      _dragObj.enabled  = true;
      _dragObj.target   = dragTarget;
    }
    
    SetLabel( info.name );

    SetLandmarkType( info.icon );

    SetQuestNum( info.notifications );
    // The bar's visibility is set before AdjustPosition, because AdjustPosition only moves the bar
    // while it is active.
    if( info.gacha > 0 )
    {
      _nullBar.gameObject.SetActive(true);
    }
    else
    {
      _nullBar.gameObject.SetActive(false);
    }

    AdjustPosition();

    {
      // Only info.enable selects Open; this method never chooses Closed.
      LandmarkIcon.OpenState state  = LandmarkIcon.OpenState.InfoOnly;

      if( info.enable == true )
      {
        state  = LandmarkIcon.OpenState.Open;
      }

      SetState( state );
    }

  }

  public void DestroyIcon()
  {
    if( _nextIcon != null )
    {
      _nextIcon.SetActive(false);
      NGUITools.Destroy( _nextIcon );
      _nextIcon = null;
    }

    _parentObj        = null;
    _placeInfo        = null;
  }


  public void SetLandmarkType( int type )
  {
    // Type 0 hides the icon. Any other type builds a two-digit sprite name, so 3 gives
    // "map_icon_03", and resizes the sprite to its pixel size.
    if( type == 0 )
    {
      _sprite.enabled = false;
    }
    else
    {
      _sprite.enabled = true;
      _sprite.spriteName = string.Format( "map_icon_{0:D2}", type );
      _sprite.MakePixelPerfect();
    }
  }

  public void SetLabel( string txt )
  {
    _labelName.text = txt;

    // The plate starts 130 wide and grows by the label's x scale for each character beyond four.
    // Six characters with scale 20 give 130 + 20 * 2 = 170.
    float   baseWidth = 130.0f;
    if( txt.Length > 4 )
    {
      baseWidth += _labelName.transform.localScale.x * (txt.Length - 4);
    }

    Vector3   tmpScale  = _labelBase.transform.localScale;
    tmpScale.x = baseWidth;

    _labelBase.transform.localScale = tmpScale;
  }

  public void SetQuestNum( int num )
  {
    if( num == 0 )
    {
      // The badge is the label's parent object, and it is hidden when the count is zero.
      _questNum.transform.parent.gameObject.SetActive(false);
    }
    else
    {
      _questNum.transform.parent.gameObject.SetActive(true);
      _questNum.text  = num.ToString();
    }
  }


  public void SetEventEffect()
  {
    _nullEventEffect.SetActive( true );
  }


  public void SetState( LandmarkIcon.OpenState state )
  {
    // Closed and Max change no colours, but they are still stored as the current state below.
    switch( state )
    {
    case LandmarkIcon.OpenState.Open:
      _sprite.color         = Color.white;
      _labelBase.color      = Color.white;
      break;

    case LandmarkIcon.OpenState.InfoOnly:
      _sprite.color         = _disabledColor;
      _labelBase.color      = Color.gray;
      break;
    }

    _curState               = state;
  }

  public void SetNextIcon( bool set, GameObject _rootObj )
  {
    if( set == true )
    {
      // The marker is created once from the prefab and named by area and place id; later calls
      // only reactivate it. Either way it moves to _nullNext's world position, so AdjustPosition
      // must already have placed that anchor.
      if( _nextIcon == null )
      {
				_nextIcon = NGUITools.AddChild( _rootObj, Resources.Load( "2D/Prefab/Map/Null_NextIcon" ) as GameObject );
				_nextIcon.name = "NextIcon_" + _placeInfo.areaId + "_" + _placeInfo.placeId;
      }
      else
      {
        _nextIcon.SetActive(true);
      }

      _nextIcon.transform.position = _nullNext.position;
    }
    else
    {
      if( _nextIcon != null )
      {
        _nextIcon.SetActive(false);
        NGUITools.Destroy( _nextIcon );
        _nextIcon = null;
      }
    }
  }



  public LandmarkIcon.OpenState GetState()
  {
    return _curState;
  }

  public int GetID()
  {
    return _placeInfo.placeId;
  }

  public daPlaceInfo GetPlaceInfo()
  {
    return _placeInfo;
  }

  public bool IsNextMainPlace()
  {
    return ( ( _nextIcon != null ) && ( _nextIcon.gameObject.activeSelf == true ) );
  }


  private void AdjustPosition()
  {
    Vector3 tmpLocalPos;
    // Offsets are half the icon's scaled size. A sprite of 80 by 60 under an anchor scale of 1
    // gives xOffset 40 and yOffset 30. That puts the icon anchor at y 10, the counter at (30, 40),
    // the bar at (-30, 40) and the next anchor at y 30.
    Vector3 tmpScale    = _nullIcon.localScale;

    float yScale        = _sprite.transform.localScale.y * tmpScale.y;
    float xScale        = _sprite.transform.localScale.x * tmpScale.x;

    float yOffset       = yScale / 2.0f;
    float xOffset       = xScale / 2.0f;

    // Null_IconBase := 0.0f
    tmpLocalPos = _nullIcon.localPosition;
    tmpLocalPos.y = yOffset - 20.0f;
    _nullIcon.localPosition = tmpLocalPos;

    // Null_NumBase
    tmpLocalPos = _nullCounter.localPosition;
    tmpLocalPos.x = xOffset - 10.0f;
    tmpLocalPos.y = yOffset + 10;
    _nullCounter.localPosition    = tmpLocalPos;

    // Null_gachaBase
    if( _nullBar.gameObject.activeSelf == true )
    {
      tmpLocalPos = _nullBar.localPosition;
      tmpLocalPos.x = -xOffset + 10.0f;
      tmpLocalPos.y = yOffset + 10;
      _nullBar.localPosition        = tmpLocalPos;
    }

    // Null_NextMainBase
    tmpLocalPos = _nullNext.localPosition;
    // The next anchor is placed from the counter's new y, so the counter must be positioned first.
    tmpLocalPos.y = _nullCounter.localPosition.y - 10.0f;
    _nullNext.localPosition       = tmpLocalPos;
  }


  // -------------- //
  //    イベント    //
  // -------------- //

  private void Tap()
  {
    SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );

    DebugUtils.Log("LandmarkIcon.Tap(): id = " + _placeInfo.placeId + ", state = " + _curState.ToString() );

    // DontRequireReceiver means no error is logged if the parent has no SelectTown method.
    _parentObj.SendMessage( "SelectTown", this, SendMessageOptions.DontRequireReceiver );
  }

}
