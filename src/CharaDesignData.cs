/*
 * Holds one character design record, made of an ID, a model file name and a sprite ID. It is
 * filled from a parsed row whose boxed values arrive in _dataType order, and it can be copied.
 */
using UnityEngine;
using System;

public class CharaDesignData : ScriptableObject, ICloneable
{
    public                  int             _cid;   // ID
    public                  string          _modelFile;		// 使用するモデルファイル
    public                  int             _spriteID;          // スプライトID

#region OBJPARSE
    public static readonly int      _dataSize = 60;
    public static readonly string[] _dataType = {
        "INT",                      //id
        "STRING",                   //cha_resource
        "INT"                       //cha_sprite
    };

    object ICloneable.Clone()
    {
        return Clone();
    }

    public CharaDesignData Clone()
    {
        return (CharaDesignData)this.MemberwiseClone();
    }

    /// <summary>
    /// The casts are positional unboxing casts, so data[0] and data[2] must hold boxed ints and
    /// data[1] a string or null; any other type throws InvalidCastException.
    /// </summary>
    public void SetData(object[] data)
    {
        _cid        = (int)data[0];
        _modelFile  = (string)data[1];
        _spriteID   = (int)data[2];
    }
#endregion
}
