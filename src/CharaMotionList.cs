/*
 * Defines one row of the character motion table: a motion ID, the character and bone type, and the
 * animation name used for each state, such as waiting, walking, attacking, guarding, taking
 * damage, dying and winning. ParameterManager reads the table text and converts each
 * comma-separated token according to _dataType. It then passes each group of 18 values to SetData
 * on a new instance, and it looks rows up by _motionID. Clone gives a shallow copy, which for
 * these int and string fields yields an independent record.
 */
using UnityEngine;
using System;

/// <summary>
/// キャラクターモーションデータ定義.
/// </summary>
public class CharaMotionList : ScriptableObject, ICloneable
{
    /// 種族キャラクタータイプ
    public enum CHARA_TYPE {
        /// <summary>
        /// Members take the default values from 0 upward in declaration order, so WARRIOR is 0 and
        /// MAX, placed last, equals 44, the count of members before it.
        /// </summary>
        WARRIOR,    //戦士
        ARCHER,     //弓使い
        MAGICIAN,   //魔法使い
        HEALER,     //回復職
        ENE_WARRIOR,　　    //エネミー戦士
        ENE_ARCHER,         //エネミー弓使い
        ENE_MAGICIAN,       //エネミー魔法使い
        ENE_HEALER,         //エネミーヒーラー
        ENE_BOSS_WARRIOR,   //エネミーボス戦士
        ENE_BOSS_WOLF,      //エネミーボス狼
        ENE_human,          //エネミー人間ベース
        ENE_golem,          //エネミーゴーレムベース
        HumanFighter,       //人間戦士
        HumanArcher,        //人間弓使い
        HumanWizard,        //人間魔道士
        HumanShield,        //人間盾役
        HumanSpear,         //人間槍使い
        HumanFighterHeavy,  //人間重戦士
        HumanMagicKnight,   //人間魔法剣士
        HumanHealer,        //人間回復職
        HumanArcher2,       //人間弓使い2
        HumanShield2,       //人間盾役2
        HumanSpear2,        //人間槍使い2
        HumanFighterHeavy2, //人間重戦士2
        HumanMagicKnight2,  //人間魔法剣士2
        HumanHealer2,       //人間回復職2
        HumanShield3,       //人間盾役3
        Born,               //ボーン
        Ghost,              //ゴースト
        Gobｌin,            //ゴブリン
        Vimpire,            //ヴァンパイア
        BornAx,             //ボーン(斧)
        BornBow,            //ボーン(弓)
        BornMage,           //ボーン(魔道師)
        BornShield,         //ボーン(盾)
        GoblinBow,          //ゴブリンアーチャー
        GoblinMage,     　  //ゴブリンメイジ
        GoblinShield, 　    //ゴブリンシールド
        PrinShooter, 　     //プリンシューター
        Dragon, 　          //ドラゴン
        GolemHand, 　       //ゴーレムの手
        GolemWeapon, 　     //ゴーレム(石斧)
        Dorodoro,           //エネミー（ゆるふわスライム）
        Ojiro,              //エネミー（Bossキモかわにゃんこ）
        MAX                 //最大種族数
    };

    // 以下　xtTF2Editorによる自動生成データ

    public                  int         _motionID;                      // モーションID
    /// <summary>
    /// Kept as the text from the cha_type column rather than as a CHARA_TYPE value; SetData does
    /// not convert between the two.
    /// </summary>
    public                  string      _charaType;                     // キャラ種別
    public                  string      _boneType;                      // キャラ骨格
    /// <summary>
    /// Each string field from here on holds a motion name taken verbatim from its column, so an
    /// empty cell stays an empty string.
    /// </summary>
    public                  string      _wait;                          // 待機モーション
    public                  string      _waitWarn;                      // 警戒時待機モーション
    public                  string      _walk;                          // 移動モーション
    public                  string      _walkWarn;                      // 警戒行動移動モーション
    public                  string      _atk;                           // 、１ｈｉｔ攻撃モーション
    public                  string      _atk2;                          // 、２ｈｉｔ攻撃モーション
    public                  string      _shot;                          // １ｄｒａｗ攻撃モーション
    public                  string      _shot2;                         // ２ｄｒａｗ攻撃モーション
    public                  string      _guard;                         // 防御
    public                  string      _stun;                          // ぐるぐるモーション
    public                  string      _collision;                     // 竦むモーション
    public                  string      _dmg_s;                         // ダメージ(小)
    public                  string      _dmg_l;                         // ダメージ(大)
    public                  string      _death;                         // 死亡モーション
    public                  string      _win;                           // 勝利モーション

    #region OBJPARSE
    /// <summary>
    /// ParameterManager allocates this many rows and stops parsing once that many records are
    /// built, so rows after the 44th are ignored.
    /// </summary>
    public static readonly int      _dataSize = 44;
    /// <summary>
    /// Holds exactly one entry per field, in SetData order. Its length, 18, is how many tokens
    /// ParameterManager groups into one record, so adding a column means updating this array and
    /// SetData together.
    /// </summary>
    public static readonly string[] _dataType = {
         "INT",             //motion_id
        "STRING",           //cha_type
        "STRING",           //bone_type
        "STRING",           //wait
        "STRING",           //wait_warn
        "STRING",           //walk
        "STRING",           //walk_warn
        "STRING",           //atk(一回)
        "STRING",           //atk2(二回)
        "STRING",           //shot(一回)
        "STRING",           //shot2(二回)
        "STRING",           //guard
        "STRING",           //stun
        "STRING",           //collision
        "STRING",           //damage（小）
        "STRING",           //damage（大）
        "STRING",           //death
        "STRING"            //win
    };

    object ICloneable.Clone()
    {
        return Clone();
    }

    public CharaMotionList Clone()
    {
        return (CharaMotionList)this.MemberwiseClone();
    }

    /// <summary>
    /// Index i must match entry i of _dataType: data[0] must be a boxed int and data[1] through
    /// data[17] strings, or the casts throw.
    /// </summary>
    public void SetData(object[] data)
    {
        _motionID   = (int)data[0];
        _charaType  = (string)data[1];
        _boneType   = (string)data[2];
        _wait       = (string)data[3];
        _waitWarn   = (string)data[4];
        _walk       = (string)data[5];
        _walkWarn   = (string)data[6];
        _atk        = (string)data[7];
        _atk2       = (string)data[8];
        _shot       = (string)data[9];
        _shot2      = (string)data[10];
        _guard      = (string)data[11];
        _stun       = (string)data[12];
        _collision  = (string)data[13];
        _dmg_s      = (string)data[14];
        _dmg_l      = (string)data[15];
        _death      = (string)data[16];
        _win        = (string)data[17];
    }
#endregion
}
