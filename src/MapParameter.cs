/*
 * Holds one map point record: ID, name, icon type, a position pair, an active flag, an enemy table
 * string and a description. SetData fills it from boxed values in _dataType order and Clone makes
 * a shallow copy.
 */
using UnityEngine;
using System;

public class MapParameter : ScriptableObject, ICloneable
{
    #region OBJPARSE
    public static readonly int      _dataSize = 8;
    public static readonly string[] _dataType = {
         "INT",      // id
        "STRING",    // name
        "INT",      // icoType
        "INT",       // nullPos
        "FLOAT",     // posX
        "FLOAT",     // posY
        "INT",       // activeFlg
        "STRING",    // 敵テーブル
        "STRING"     // description
    };

    object ICloneable.Clone()
    {
        return Clone();
    }

    public MapParameter Clone()
    {
        return (MapParameter)this.MemberwiseClone();
    }

    /// <summary>
    /// Reads the nine entries data[0] to data[8], matching the nine _dataType entries. posX and
    /// posY must arrive as boxed floats, not doubles or ints, or the unboxing cast throws.
    /// </summary>
    public void SetData(object[] data )
    {
        _id         = (int)data[0];
        _name       = (string)data[1];
        _iconType   = (int)data[2];
        _nullPos    = (int)data[3];
        _posX       = (float)data[4];
        _posY       = (float)data[5];
        _activeFlg  = (int)data[6];
        _enemyTbl   = (string)data[7];
        _detail     = (string)data[8];
    }
    #endregion


    public int      _id;
    public string   _name;
    public int      _iconType;
    public int      _nullPos;
    public float    _posX;
    public float    _posY;
    public int      _activeFlg;
    public string   _enemyTbl;
    public string   _detail;
}
