/*
 * Draws one route between two map landmarks as a base line plus a fill gauge that covers the part
 * not yet opened. As the route opens, the gauge can animate shrinking. Initialize stretches each
 * child to the route length and starts the route fully closed. SetOpenPathRatio turns an open
 * ratio into a gauge fill, either at once or by letting Update drain it at a fixed speed.
 * GetPositionOnPath uses the same margin mapping, so for ratios between 0 and 1 it matches the
 * edge that GetCurrentEdgePos reads from the gauge.
 */
using UnityEngine;

public class MapPath : MonoBehaviour
{
  public UIFilledSprite       _pathGage;
  public UISprite             _pathBase;

  private daRouteInfo         _routeInfo;

  private Vector3             _fromPos;
  private Vector3             _toPos;
  private float               _dist;

  /// <summary>
  /// _openRatio is the last requested open ratio. _curRatio is the target fill amount that Update
  /// drains toward.
  /// </summary>
  private float               _openRatio;
  private float               _curRatio;
  private bool                _isAnimating;

  private readonly Color      _openColor      = new Color( 0.9f, 0.8f, 0.0f, 1.0f );

  /// <summary>
  /// _margin is the length reserved at each end of the route, and _animSpeed is in length units per
  /// second.
  /// </summary>
  private readonly float      _margin         = 50.0f;
  private readonly float      _animSpeed      = 175.0f;


  // Use this for initialization
  void Awake ()
  {
    _openRatio      = 0.0f;
    _curRatio       = -1.0f;
    _isAnimating    = false;
  }

  void Start()
  {
  }

  public bool isMatch( int from, int to )
  {
    return from == _routeInfo.from && to == _routeInfo.to;
  }

  // Update is called once per frame
  void Update ()
  {
    if( _isAnimating == true )
    {
      // The fill is converted to remaining length, this frame's travel is subtracted, and the
      // result is turned back into a ratio. With dist 500, fill 0.8 and deltaTime 0.02, 400 drops
      // to 396.5, giving 0.793.
      float curDist     = _pathGage.fillAmount * _dist;
      curDist          -= _animSpeed * Time.deltaTime;

      float curRatio    = curDist / _dist;
      // When the next step would pass the target, the fill snaps to the target. A target of 0
      // means the route is fully open, so the base takes the open colour.
      if( curRatio <= _curRatio )
      {
        _pathGage.fillAmount = _curRatio;
        _isAnimating  = false;

        // エッジの表示
        if( _curRatio <= 0.0f )
        {
          _pathBase.color      = _openColor;
        }

      }
      else
      {
        _pathGage.fillAmount = curRatio;
      }
    }
  }


  public void Initialize( daRouteInfo route, Vector3 fromPos, Vector3 toPos, float dist )
  {
    // 経路の長さを設定する
    {
      Transform npcTrans;
      Vector3    npcScale;

      int max = transform.childCount;
      for( int idx = 0; idx < max; ++idx )
      {
        npcTrans = transform.GetChild( idx );

        npcScale         = npcTrans.localScale;
        // Each child's x scale is set to the route length.
        npcScale.x       = dist;
        npcTrans.localScale = npcScale;
      }
    }

    _routeInfo    = route;

    _fromPos      = fromPos;
    _toPos        = toPos;
    _dist         = dist;


    // 初期は閉じておく
    _pathGage.fillAmount        = 1.0f;
    _curRatio                   = 1.0f;
    _isAnimating                = false;
  }


  public void       SetOpenPathRatio( float ratio )
  {
    SetOpenPathRatio( ratio, true );
  }
  public void       SetOpenPathRatio( float ratio, bool animate )
  {
    _openRatio                  = ratio;

    // 比較用
    // 位置はマージン入れてるので、マージン分を除いて出す
    // maxlen = totalLen - margin*2  *  ratio + margin

    float tmpRatio              = ratio;

    // Interior ratios are mapped inside the margins. With dist 500, ratio 0.25 gives (500 - 100) *
    // 0.25 = 100, then (100 + 50) / 500 = 0.3, so the fill is 0.7. Ratios 0 and 1 are not mapped
    // and give fills of 1 and 0.
    if( ratio > 0.0f && ratio < 1.0f )
    {
      // 指定位置のDistanceを求める
      float curDist             = ( _dist - _margin * 2.0f ) * ratio;

      // Distanceからratioを求める
      tmpRatio                  = ( curDist + _margin ) / _dist;
    }
    tmpRatio                    = 1.0f - tmpRatio;

    if( animate == true )
    {
      float diffValue       = _pathGage.fillAmount - tmpRatio;
      // Only shrinking is animated. A target fill at or above the current fill is applied
      // immediately.
      if( diffValue <= 0.0f )
      {
        _pathGage.fillAmount = tmpRatio;
      }
      else
      {
        _isAnimating              = true;
      }
    }
    else
    {
      _pathGage.fillAmount      = tmpRatio;
    }
    _curRatio                   = tmpRatio;

    // The base is white when partly open or opening and hidden at ratio 0. A fully open route with
    // no animation also hides the gauge. When animating to fully open, the gauge stays active and
    // Update applies the open colour once the fill reaches 0.
    if( ratio < 1.0f || _isAnimating == true )
    {
      // Closed or Opening

      if( ratio > 0.0f )
      {
        _pathBase.gameObject.SetActive( true );       // 本線側
        _pathBase.color         = Color.white;
      }
      else
      {
        _pathBase.gameObject.SetActive( false );      // 本線側
      }
    }
    else
    {
      // Opened
      _pathBase.gameObject.SetActive( true );       // 本線側
      _pathBase.color           = _openColor;

      _pathGage.gameObject.SetActive( false );      // 閉じてる経路
    }
  }

  public float      GetOpenPathRatio()
  {
    return _openRatio;
  }

  public Vector3    GetPositionOnPath( float ratio )
  {
    if( ratio <= 0.0f )
    {
      return _fromPos;
    }
    else
    if( ratio >= 1.0f )
    {
      return _toPos;
    }


    // 指定位置のDistanceを求める
    float curDist       = ( _dist - _margin*2.0f ) * ratio;

    // Distanceからratioを求める
    float tmpRatio      = ( curDist + _margin ) / _dist;

    Vector3   curPos    = _toPos - _fromPos;
    curPos             *= tmpRatio;

    curPos             += _fromPos;


    curPos.z            = 0.0f;

    return curPos;
  }


  public Vector3    GetCurrentEdgePos()
  {
    // The gauge fill already includes the margin mapping, so the edge ratio is read directly
    // without remapping.
    float curRatio      = 1.0f - _pathGage.fillAmount;
    if( curRatio <= 0.0f )
    {
      return _fromPos;
    }
    else
    if( curRatio >= 1.0f )
    {
      return _toPos;
    }


    Vector3   curPos    = _toPos - _fromPos;
    curPos             *= curRatio;

    curPos             += _fromPos;

    curPos.z            = 0.0f;

    return curPos;
  }


  public void       SetOpenEffect()
  {
    SoundManager.GetSePlayer().PlaySE( "SE_ROUTE_OPEN" );

    GameObject prefObj  = Resources.Load( "2D/Prefab/Map/MapPath_effect" ) as GameObject;
    GameObject addObj   = NGUITools.AddChild( this.gameObject, prefObj );

    Transform baseTrans     = addObj.transform.Find("Null_Base/Base");
    Vector3   baseScale     = baseTrans.localScale;
    baseScale.x             = _dist;
    baseTrans.localScale    = baseScale;

    // 表示して、エフェクトが終わったら削除
    GameObject.Destroy( addObj, addObj.animation.clip.length );
  }

  public bool       IsAnimating()
  {
    return _isAnimating;
  }

  public daRouteInfo  GetRouteInfo()
  {
    return _routeInfo;
  }

  public int        GetFromID()
  {
    return _routeInfo.from;
  }
  public int        GetToID()
  {
    return _routeInfo.to;
  }

  public Vector3    GetFromPos()
  {
    return _fromPos;
  }
  public Vector3    GetToPos()
  {
    return _toPos;
  }

  public float      GetDistance()
  {
    return _dist;
  }

}
