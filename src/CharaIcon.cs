/*
 * Moves a map character sprite to a given local position, mirrors it to face the way it moved, and
 * switches its sprite animation on or off. Stopping also resets the sprite to a default still
 * frame. Awake caches the transform and the sprite and animation components of _charaIcon, and
 * every other method uses them, so none can run before Awake.
 */
using UnityEngine;

public class CharaIcon : MonoBehaviour
{
  private enum PositionType
  {
    Landmark = 0,
    Path,

    Max
  }

  public GameObject   _charaIcon;

  private Transform   _myTrans;

  private UISprite    _charaSprite;

  private UISpriteAnimation   _charaAnim;

  private readonly string _defaultCharaTexName  = "default_map_chara";



  // Use this for initialization
  void Awake ()
  {
    _myTrans    = this.transform;

    _charaSprite = _charaIcon.GetComponent<UISprite>();
    _charaAnim = _charaIcon.GetComponent<UISpriteAnimation>();
  }

  void Start()
  {
    StopCharacter();
  }
  
  // Update is called once per frame
  void Update ()
  {
  }


  public void SetCharacter( Vector3 pos )
  {
    SetCharacter( pos, false );
  }
  public void SetCharacter( Vector3 pos, bool animate )
  {
    // Direction is judged against the old position, before it is overwritten below. Equal x counts
    // as leftward, so moving from x=10 to x=10 passes -1.
    if( pos.x > _myTrans.localPosition.x )
    {
      SetCharaDirection( 1 );
    }
    else
    {
      SetCharaDirection( -1 );
    }

    _myTrans.localPosition    = pos;

    if( animate )
    {
      if( _charaAnim.enabled == false )
      {
        _charaAnim.enabled = true;
      }
    }
    else
    {
      if( _charaAnim.enabled == true )
      {
        StopCharacter();
      }
    }
  }

  public void SetCharaDirection( int direction )
  {
    Vector3 scale   = _myTrans.localScale;

    // A positive direction gives scale.x = -1, which mirrors the sprite. Zero or a negative
    // direction restores 1.
    if( direction > 0 )
    {
      scale.x = -1.0f;
    }
    else
    {
      scale.x = 1.0f;
    }

    _myTrans.localScale   = scale;
  }

  public void AnimateCharacter()
  {
    _charaAnim.enabled = true;
  }

  public void StopCharacter()
  {
    _charaAnim.enabled = false;

    // Turning the animation off does not by itself change the frame, so the default sprite is set
    // here.
    _charaSprite.spriteName = _defaultCharaTexName;
  }


  public Vector3 GetLocalPosition()
  {
    return _myTrans.localPosition;
  }

}
