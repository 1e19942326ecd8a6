/*
 * Holds the layout of one area map read from a JSON resource: texture name, size, scale, landmark
 * positions and directed paths between landmarks. CreateAreaInfo loads the resource for an area
 * id, copies the first entry of its AreaMapInfo array into _currentInfo and records the id.
 * Repeated calls for the same id return early. Most getters return neutral defaults (empty string,
 * zero vector, one vector, zero) while nothing is loaded, and DeleteInfo clears the cache.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

public class LandmarkInfo
{
  public int    placeid;
  public float  xpos;
  public float  ypos;
}

public class PathInfo
{
  public int  fromid;
  public int  toid;
  public float  dist;
  public float  rot;
}

public class AreaMapInfo
{
  public class AreaInfo
  {
    public int      id;
    public string   maptex;
    public float    sizex;
    public float    sizey;
    public float    scalex;
    public float    scaley;
    /// <summary>
    /// MiniJSON.Json.ToObject fills these arrays from matching keys, and they remain null if the
    /// JSON lacks them.
    /// </summary>
    public LandmarkInfo[]     landmarks    = null;
    public PathInfo[]         path         = null;
  }

  /// <summary>
  /// -1 marks that no area is loaded; the getters check this together with _currentInfo.
  /// </summary>
  private int       _currentID      = -1;
  private AreaInfo  _currentInfo    = null;

  public AreaMapInfo()
  {
    _currentID      = -1;
    _currentInfo    = null;

    _currentInfo    = null;
  }

  public void CreateAreaInfo( int areaID )
  {
    // The same id is not reloaded until DeleteInfo resets _currentID to -1.
    if( _currentID == areaID )
    {
      return;
    }

    //    Create
    string infoFileName       = string.Format("Data/AreaMap/AreaMapInfo_{0:D3}", areaID );

    TextAsset jsonData        = Resources.Load( infoFileName ) as TextAsset;
    // A missing resource returns early and keeps any previously loaded area and its id.
    if( jsonData == null )
    {
      return;
    }

    string mapInfoData        = jsonData.text;
    DebugUtils.Log( mapInfoData );

    Dictionary<string,object> mapinfoJSON = Json.Deserialize( mapInfoData ) as Dictionary<string,object>;

    if( mapinfoJSON.ContainsKey("AreaMapInfo") )
    {
      List<object> areaArray = mapinfoJSON["AreaMapInfo"] as List<object>;
      // Only the first element is used, because the loop breaks after it. An empty array changes
      // nothing.
      foreach( object areaInfo in areaArray )
      {
        Dictionary<string,object> areaInfoJSON = areaInfo as Dictionary<string,object>;
        _currentInfo  = new AreaInfo();
        MiniJSON.Json.ToObject( _currentInfo, areaInfoJSON );

        _currentID    = areaID;

        break;
      }
    }

  }

  public void DeleteInfo()
  {
    _currentInfo    = null;
    _currentID      = -1;
  }

  public string GetMapTextureName()
  {
    if( _currentID < 0 || _currentInfo == null )
    {
      return string.Empty;
    }

    return _currentInfo.maptex;
  }

  public Vector3 GetMapSize()
  {
    if( _currentID < 0 || _currentInfo == null )
    {
      return Vector3.zero;
    }

    return new Vector3( _currentInfo.sizex, _currentInfo.sizey, 1.0f );
  }
  public Vector3 GetMapScale()
  {
    if( _currentID < 0 || _currentInfo == null )
    {
      return Vector3.one;
    }

    return new Vector3( _currentInfo.scalex, _currentInfo.scaley, 1.0f );
  }

  public int GetLandmarkNum()
  {
    // This reads the landmarks array directly, so an area must be loaded first.
    return _currentInfo.landmarks.Length;
  }

  public Vector3 GetLandmarkPos( int id )
  {
    if( _currentID < 0 || _currentInfo == null )
    {
      return Vector3.zero;
    }

    // The search is linear by place id. An unknown id returns the zero vector, the same result as
    // a landmark placed at the origin.
    foreach( LandmarkInfo pInfo in _currentInfo.landmarks )
    {
      if( pInfo.placeid == id )
      {
        return new Vector3( pInfo.xpos, pInfo.ypos, 0 );
      }
    }

    return Vector3.zero;
  }


  public int GetPathNum()
  {
    if( _currentID < 0 || _currentInfo == null )
    {
      return 0;
    }
    return _currentInfo.path.Length;
  }

  public Vector3 GetPathInfo( int fromID, int toID, out float dist, out float rot)
  {
    dist        = 0.0f;
    rot         = 0.0f;

    if( _currentID < 0 || _currentInfo == null )
    {
      return Vector3.zero;
    }

    foreach( PathInfo pInfo in _currentInfo.path )
    {
      // Paths are directed, so only an exact from/to match counts and the reversed pair is not
      // found. On a match it returns the start landmark's position, with distance and rotation
      // from the entry.
      if( pInfo.fromid == fromID && pInfo.toid == toID )
      {
        dist     = pInfo.dist;
        rot      = pInfo.rot;

        return GetLandmarkPos( fromID );
      }
    }

    return Vector3.zero;
  }

  public Vector3 GetPathInfo( int idx, out float dist, out float rot, out int fromID, out int toID )
  {
    dist        = 0.0f;
    rot         = 0.0f;
    fromID      = 0;
    toID        = 0;

    // An idx past the end returns the zero vector with every out value left at zero.
    if( _currentID < 0 || _currentInfo == null || idx >= _currentInfo.path.Length )
    {
      return Vector3.zero;
    }

    PathInfo pInfo = _currentInfo.path[idx];

    dist        = pInfo.dist;
    rot         = pInfo.rot;

    fromID      = pInfo.fromid;
    toID        = pInfo.toid;

    return GetLandmarkPos( pInfo.fromid );
  }

}
