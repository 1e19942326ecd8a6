/*
 * Holds one quest record: an ID, a name, and integer values for place, maximum step count,
 * required stamina, difficulty, dungeon type and a required character. It is filled from boxed
 * values in _dataType order and copied shallowly by Clone.
 */
using UnityEngine;
using System;

/// <summary>
/// クエストデータ定義.
/// </summary>
public class QuestList : ScriptableObject, ICloneable
{
     // 以下xtTF2Editorによる自動生成データ
    public                  int         _id;                            // マップID
    public                  string      _name;                         // マップ名
    public                  int         _place;                     // 場所
    public                  int         _stepMax;                       // 最大ステップ数
    public                  int         _stamina;                       // 必要行動力
    public                  int         _difficulty;                    // 難易度
    public                  int         _type;                          // ダンジョンタイプ
    public                  int         _reqChara;                      //　必要クリアキャラ
    
    #region OBJPARSE
    public static readonly int      _dataSize = 27;
    /// <summary>
    /// Eight entries in SetData order: entry 1 is the name string and every other entry is an int.
    /// </summary>
    public static readonly string[] _dataType = {
         "INT",
        "STRING",
        "INT",
        "INT",
        "INT",
        "INT",
        "INT",
        "INT"
    };

    object ICloneable.Clone()
    {
        return Clone();
    }

    public QuestList Clone()
    {
        return (QuestList)this.MemberwiseClone();
    }

    /// <summary>
    /// data[1] must be a string or null and the other seven must be boxed ints, otherwise the
    /// unboxing cast throws InvalidCastException.
    /// </summary>
    public void SetData(object[] data)
    {
        _id         = (int)data[0];
        _name       = (string)data[1];
        _place      = (int)data[2];
        _stepMax    = (int)data[3];
        _stamina    = (int)data[4];
        _difficulty = (int)data[5];
        _type       = (int)data[6];
        _reqChara   = (int)data[7];
    }
    #endregion
}
