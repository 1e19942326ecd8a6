/*
 * Describes one effect record: an ID, effect names for melee, arrow, magic, breath and explosion
 * attacks, and an int special-skill flag. SetData sets the values by position and Clone copies
 * them shallowly.
 */
using UnityEngine;
using System;

/// <summary>
/// エフェクトデータ定義.
/// </summary>
public class EffectList : ScriptableObject, ICloneable
{
    // 以下xtTF2Editorによる自動生成データ
    public                  int         _id;            //ID
    public                  string      _attack;        //近接攻撃エフェクト
    public                  string      _arrow;         //弓攻撃エフェクト
    public                  string      _magic;         //魔法攻撃エフェクト
    public                  int         _special;       //スペシャルスキルフラグ
    public                  string      _breath;        //ブレスエフェクト
    public                  string      _bomb;          //爆発エフェクト
    #region OBJPARSE
    public static readonly int      _dataSize = 2;
    public static readonly string[] _dataType = {
         "INT",              //ID
        "STRING",            //近接攻撃エフェクト
        "STRING",            //弓攻撃エフェクト
        "STRING",            //魔法攻撃エフェクト
        "INT",               //スペシャルスキルフラグ
        "STRING",            //ブレスエフェクト
        "STRING"             //爆発エフェクト
    };

    object ICloneable.Clone()
    {
        return Clone();
    }

    public EffectList Clone()
    {
        return (EffectList)this.MemberwiseClone();
    }

    /// <summary>
    /// Reads seven values in _dataType order. data[0] and data[4] must be boxed ints and the rest
    /// strings, and an array with fewer than seven entries throws IndexOutOfRangeException.
    /// </summary>
    public void SetData(object[] data)
    {
        _id        = (int)data[0];
        _attack    = (string)data[1];
        _arrow     = (string)data[2];
        _magic     = (string)data[3];
        _special   = (int)data[4];
        _breath    = (string)data[5];
        _bomb      = (string)data[6];
    }
    #endregion
    
}
