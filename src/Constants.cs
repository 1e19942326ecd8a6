//
// Constants.cs
// 戦闘用パラメータ操作
//

using UnityEngine;
using System.Text;

/// <summary>
/// Holds battle tuning values, the behavior-mode table for each kind of character, the battle BGM
/// tables, and small helpers for bit-flag ints and job colors; every member is static.
/// </summary>
public class Constants
{
  public const int			MAX_CHARACTER_NUM		= 8;
  public const int			MAX_CHARACTER_COST		= 8;
	
  public const int			MAX_FIELD_CHARA_NUM		= 4;
  public const int			MAX_SUB_CHARA_NUM		= 2;
	
  public const int			MAX_MANA_FOR_SKILL		= 7;
  public const int			MAX_SKILL_CHAIN			= 5;
  public const float		SKILL_CHAIN_TIME		= 15.0f;	// スキルチェインの発動可能時間
  public const float		COLLISION_SCALEPOINT	= 0.8f;		// 物集衝突判定の予測範囲を計算する時、押し出し力を適用する円の大きさ(defreneceRange)
															// （1.0:歩行/2.0:走る）
  public const float		COLLISION_SCALELIMIT	= 0.5f;		// 物集衝突判定の予測範囲を計算する時(defreneceRange)
															// 押し出し力が０の時に0.5f値にて減速する
  public const float		COLLISION_MAX			= 1.3f;		// ぶつかり重なる限界値(距離に対しての)
  /// <summary>
  /// Unlike most values here, this is a mutable static starting at MIN_WARRIOR_RADIUS (1.8). Using
  /// a const declared further down is legal, because consts are resolved at compile time.
  /// </summary>
  public static float 		WARRIOR_RADIUS 			= MIN_WARRIOR_RADIUS;	//  戦士たちの範囲半径
  public const float		BATTLE_SPEED_FAST		= 2.0f;		// バトルスピード倍率(早送り)
  public const float		FIND_NEAR_THRES			= 1.4f;		// 「攻撃可能範囲内」判定用閾値
  public const float		FIND_LINE				= 100.0f;	// 「攻撃可能範囲内」判定における線判定の長さ
  public const float		CRITICAL_RATE			= 1.5f;		// 弱点属性
  public const float		HEALER_RATE				= 0.4f;		// ヒーラー影響率(40%)
  public const float		MAX_WARRIOR_RADIUS		= 10.8f;	// ウォーリア影響出来範囲最大値
  public const float		MIN_WARRIOR_RADIUS		= 1.8f;	// ウォーリア影響出来範囲最小値
  /// <summary>
  /// This value and POSITION_DIFF_RETURN are mutable statics rather than consts, so other code can
  /// change them at run time.
  /// </summary>
  public static float		POSITION_DIFF_THRES 	= 0.02f;	// ウォーリアの移動中の引き寄せられる時の臨限値
  public static float		POSITION_DIFF_RETURN 	= 0.5f;		// ウォーリアの移動中の引き寄せられる時の引き寄せ基準値

  public const float		HEALER_RATE2			= 0.3f;		// ヒーラーボム解除影響率(30%)
  public const float		HEALER_RADIUS			= 3.5f;		// ヒーラーボム解除影響半径(3.5メートル)
  public const float		HEALER_TIME				= 4.0f;		// ヒーラーボム解除バグ防止
  public const float		LONGER_RATE				= 0.5f;		// 遠距離攻撃影響率(50%)
  public const float		BERSERK_TIME			= 30.0f;	// Berserk影響持続時間
  public const float		GUARD_RATE				= 0.4f;		// ガード影響率(40%)
  public const float		NEAR_ATTACK_RATE		= 0.6f;		// ニア攻撃影響率(60%)
  public const float		NEAR_BODY_RATE			= 0.5f;		// ニア攻撃によるボディ攻撃影響率(50%)
  public const float		FREEZE_STOP_TIME		= 10.0f;	// Freeze影響停止持続時間
  public const float		FREEZE_DMG_RATE			= 1.3f;		// Freeze影響被ダメージ増加率(30%)
  public const float		POISON_DMG_RATE			= 0.05f;	// 毒影響率(5%)
  public const int			POISON_DMG_NUM			= 15;		// 毒影響間隔数
  public const float		POISON_DMG_TIME			= 4.2f;		// 毒影響間隔時間
  public const float		SLOW_ATK_RATE			= 0.5f;		// Slow影響攻撃力減少率(50%)
  public const float		SLOW_ATK_TIME			= 60.0f;	// Slow影響攻撃力減少持続時間
  public const float		BONE_TIME				= 30.0f;	// 腕骨折影響持続時間
  public const float		BONE_ATK_RATE			= 0.5f;		// 右手骨折影響攻撃力減少率(50%)
  public const float		BONE_DMG_RATE			= 1.5f;		// 左手骨折影響被ダメージ増加率(50%)
  public const float		BLIND_TIME				= 60.0f;	// Blind影響持続時間
  public const float		BLIND_MISS_RATE			= 0.6f;		// Blind影響miss発生率(60%)
  public const float		SKILL_ATK_MAX			= 2.0f;		// 攻撃１スキル使用時(攻撃力100％アップ)
  public const float		SKILL_WLK_MAX			= 2.0f;		// 移動２スキル使用時(移動速度200％アップ)
  public const float		SKILL_DEF_MIN			= 0.5f;
  public const float		LIFE_WARNING			= 0.2f;		// 警告状態のHP
  public const float		DOWN_TIME				= 4.0f;		// ダウン状態時間
  public const float		WEAK_RATE 				= 2.0f;		// 弱点被弾時攻撃力アップ率(2.0f == 200%)
  public const float		RETURN_TIME				= 1.0f;	// マーカーなどから戻る時間
  public const float		WALL_COL_RADIUS			= 0.3f;	// 石などの障害物コリジョンの半径を
  public const float		MOTION_FADE_TIME		= 0.5f;	// モーション切り替え時間
  public const int			ABILITY_TYPE_FLAG_MAX	= 45;	// ATTACK_FLAG+WEAK_FLAGの数

  /// <summary>
  /// CheckValidate accepts a character only when some entry here matches its side, move type and
  /// battle type. Each entry lists the behavior modes for its combination. The boss entry at the
  /// end has no Skill mode and uses AttackDragon in place of AttackNear.
  /// </summary>
  public static readonly sBehaviorMode[] _BehaviorModeArray = new sBehaviorMode[]{
    new sBehaviorMode{
      // The first three entries set only the battle type, so their side and move type keep the
      // default enum value 0 of those enums.
      _battleType = BATTLE_TYPE.SHORT_ATTACK,
      _modeArray = new eBehaviorMode[]{ eBehaviorMode.Skill, eBehaviorMode.MoveToTarget, eBehaviorMode.MoveToEnemy, eBehaviorMode.AttackNear, eBehaviorMode.SaveField, eBehaviorMode.Wait },
    },
    new sBehaviorMode{
      _battleType = BATTLE_TYPE.LONG_ATTACK,
      _modeArray = new eBehaviorMode[]{ eBehaviorMode.Skill, eBehaviorMode.MoveToTarget, eBehaviorMode.MoveToEnemy, eBehaviorMode.AttackNear, eBehaviorMode.AttackLine, eBehaviorMode.Wait },
    },
    new sBehaviorMode{
      _battleType = BATTLE_TYPE.HEAL,
      _modeArray = new eBehaviorMode[]{ eBehaviorMode.Skill, eBehaviorMode.MoveToTarget, eBehaviorMode.MoveToEnemy, eBehaviorMode.AttackNear, eBehaviorMode.Heal, eBehaviorMode.Wait },
    },
    new sBehaviorMode{
      _charaType = eCharaType.ENEMY, _moveType = MOVE_TYPE.WALK, _battleType = BATTLE_TYPE.SHORT_ATTACK,
      _modeArray = new eBehaviorMode[]{ eBehaviorMode.Skill, eBehaviorMode.MoveToTarget, eBehaviorMode.MoveToEnemy, eBehaviorMode.AttackNear, eBehaviorMode.MoveToPlayer, eBehaviorMode.Wait },
    },
    new sBehaviorMode{
      _charaType = eCharaType.ENEMY, _moveType = MOVE_TYPE.STOP, _battleType = BATTLE_TYPE.SHORT_ATTACK,
      _modeArray = new eBehaviorMode[]{ eBehaviorMode.Skill, eBehaviorMode.MoveToTarget, eBehaviorMode.MoveToEnemy, eBehaviorMode.AttackNear, eBehaviorMode.MoveAlone, eBehaviorMode.Wait },
    },
    new sBehaviorMode{
      _charaType = eCharaType.ENEMY, _moveType = MOVE_TYPE.WRAP, _battleType = BATTLE_TYPE.SHORT_ATTACK,
      _modeArray = new eBehaviorMode[]{ eBehaviorMode.Skill, eBehaviorMode.MoveToTarget, eBehaviorMode.MoveToEnemy, eBehaviorMode.AttackNear, eBehaviorMode.MoveWrap, eBehaviorMode.MoveToPlayer, eBehaviorMode.Wait },
    },
    new sBehaviorMode{
      _charaType = eCharaType.ENEMY, _moveType = MOVE_TYPE.AVOID, _battleType = BATTLE_TYPE.SHORT_ATTACK,
      _modeArray = new eBehaviorMode[]{ eBehaviorMode.Skill, eBehaviorMode.MoveToTarget, eBehaviorMode.MoveToEnemy, eBehaviorMode.AttackNear, eBehaviorMode.MoveAvoid, eBehaviorMode.Wait },
    },
    new sBehaviorMode{
      _charaType = eCharaType.ENEMY, _moveType = MOVE_TYPE.GUARD, _battleType = BATTLE_TYPE.SHORT_ATTACK,
      _modeArray = new eBehaviorMode[]{ eBehaviorMode.Skill, eBehaviorMode.MoveToTarget, eBehaviorMode.MoveToEnemy, eBehaviorMode.AttackNear, eBehaviorMode.MoveGuard, eBehaviorMode.Wait },
    },
    new sBehaviorMode{
      _charaType = eCharaType.ENEMY, _moveType = MOVE_TYPE.STOP, _battleType = BATTLE_TYPE.LONG_ATTACK,
      _modeArray = new eBehaviorMode[]{ eBehaviorMode.Skill, eBehaviorMode.MoveToTarget, eBehaviorMode.MoveToEnemy, eBehaviorMode.AttackNear, eBehaviorMode.AttackLine, eBehaviorMode.Wait },
    },
    new sBehaviorMode{
      _charaType = eCharaType.ENEMY, _moveType = MOVE_TYPE.STOP, _battleType = BATTLE_TYPE.HEAL,
      _modeArray = new eBehaviorMode[]{ eBehaviorMode.Skill, eBehaviorMode.MoveToTarget, eBehaviorMode.MoveToEnemy, eBehaviorMode.AttackNear, eBehaviorMode.Heal, eBehaviorMode.MoveAlone, eBehaviorMode.Wait },
    },
    new sBehaviorMode{
      _charaType = eCharaType.ENEMY, _moveType = MOVE_TYPE.AROUND, _battleType = BATTLE_TYPE.LONG_ATTACK,
      _modeArray = new eBehaviorMode[]{ eBehaviorMode.Skill, eBehaviorMode.MoveToTarget, eBehaviorMode.MoveToEnemy, eBehaviorMode.AttackNear, eBehaviorMode.SearchLine, eBehaviorMode.AttackLine, eBehaviorMode.Wait },
    },
    new sBehaviorMode{
      _charaType = eCharaType.ENEMY, _moveType = MOVE_TYPE.WEAK, _battleType = BATTLE_TYPE.LONG_ATTACK,
      _modeArray = new eBehaviorMode[]{ eBehaviorMode.Skill, eBehaviorMode.MoveToTarget, eBehaviorMode.MoveToEnemy, eBehaviorMode.AttackNear, eBehaviorMode.MoveWeak, eBehaviorMode.AttackLine, eBehaviorMode.Wait },
    },
    new sBehaviorMode{
      _charaType = eCharaType.ENEMY, _moveType = MOVE_TYPE.WALK, _battleType = BATTLE_TYPE.EXPLOSION,
      _modeArray = new eBehaviorMode[]{ eBehaviorMode.Skill, eBehaviorMode.MoveToTarget, eBehaviorMode.MoveToEnemy, eBehaviorMode.Explosion, eBehaviorMode.MoveToPlayer, eBehaviorMode.Wait },
    },
    new sBehaviorMode{
      _charaType = eCharaType.ENEMY, _moveType = MOVE_TYPE.BOSS, _battleType = BATTLE_TYPE.SHORT_ATTACK,
      _modeArray = new eBehaviorMode[]{ eBehaviorMode.MoveToTarget, eBehaviorMode.AttackDragon, eBehaviorMode.MoveToPlayer, eBehaviorMode.Wait },
    },
  };

  // バトルのBGM情報。
  public static readonly sBattleBGM _battleBGMDefault = new sBattleBGM{
    _mainLoop = "BGM_BATTLE_01_LOOP",
  };
  
  /// <summary>
  /// The first entry carries an id of -1 and all four track names. The second sets only its main
  /// loop, so its id and its boss and raid track fields keep their default values.
  /// </summary>
  public static readonly sBattleBGM[] _battleBGMList = new sBattleBGM[]{
    new sBattleBGM{ _bgmID = -1, _mainLoop = "BGM_BATTLE_01_LOOP", _bossIntro = "BGM_BOSS_01_INTRO", _bossLoop = "BGM_BOSS_01_LOOP", _raidLoop = "BGM_BOSS_02" },
    new sBattleBGM{ _mainLoop = "BGM_BOSS_03" },
  };
  /// <summary>
  /// Holds five multipliers, as many as MAX_SKILL_CHAIN, rising from 1.0 to 1.5; it is a mutable
  /// static array, so its contents can be changed at run time.
  /// </summary>
  public static float[] SKILLCHAIN_TABLE = new float[]{ 1.0f, 1.1f, 1.2f, 1.3f, 1.5f };

  /// <summary>
  /// Sets the bit whose position is the flag's numeric value: flag 3 gives mask 8, so a val of 1
  /// becomes 9. In C#, an int shift uses only the low five bits of the count, so a value of 32
  /// lands on bit 0 again.
  /// </summary>
  public static int AddAttackFlag( int val, ATTACK_FLAG flag )
  {
    int	mask = 1 << (int)flag;
    return	(val|mask);
  }
  /// <summary>
  /// Tests the same bit that AddAttackFlag sets; GetWeakFlag and GetEffectFlag below do the same
  /// test for their own enums, and neither has a matching setter here.
  /// </summary>
  public static bool GetAttackFlag( int val, ATTACK_FLAG flag )
  {
    int	mask = 1 << (int)flag;
    return	((val&mask) != 0);
  }
  public static bool GetWeakFlag( int val, WEAK_FLAG flag )
  {
    int	mask = 1 << (int)flag;
    return	((val&mask) != 0);
  }
  public static bool GetEffectFlag( int val, EFFECT_FLAG flag )
  {
    int	mask = 1 << (int)flag;
    return	((val&mask) != 0);
  }
 
  /// <summary>
  /// Any job not named in the switch, including JOB_TYPE.MAX or an out-of-range cast, keeps the
  /// BLUE default, the same color SHIELD gets explicitly.
  /// </summary>
  public static ELEMENT_TYPE GetJobMana( JOB_TYPE jobType )
  {
    ELEMENT_TYPE	type = ELEMENT_TYPE.BLUE;
    switch( jobType )
    {
      case JOB_TYPE.WARRIOR:	type = ELEMENT_TYPE.RED;	break;
      case JOB_TYPE.ARCHERY:	type = ELEMENT_TYPE.YELLOW;	break;
      case JOB_TYPE.WIZARD:		type = ELEMENT_TYPE.PURPLE;	break;
      case JOB_TYPE.HEALER:		type = ELEMENT_TYPE.GREEN;	break;
      case JOB_TYPE.SHIELD:		type = ELEMENT_TYPE.BLUE;	break;
    }
    return type;
  }
  
  /// <summary>
  /// Lists the names of set bits from lowest to highest, each followed by a space: 5 gives the
  /// names of bits 0 and 2 with a trailing space, and 0 gives an empty string. A bit with no
  /// ATTACK_FLAG member prints as its number, as Enum.ToString does.
  /// </summary>
  public static string getAttackFlagString( int attack_flag )
  {
    StringBuilder sb = new StringBuilder();
    // Walks at least 32 bits even when the value is 0. The shift is done unsigned, so a
    // negative input also reaches 0 once i reaches 32.
    for( int i=0; attack_flag!=0 || i<32; attack_flag = (int)((uint)attack_flag >> 1),++i )
    {
      // Only the lowest bit is tested on each pass; the loop header then shifts the next bit down
      // while i tracks its original position.
      if( (attack_flag & 0x01) != 0 ) 
      {
        sb.Append( ((ATTACK_FLAG)i).ToString() );
        sb.Append( " " );
      }
    }
    return sb.ToString();
  }
  
  public static string getJobTypeFlagString( int job_flag )
  {
    StringBuilder sb = new StringBuilder();
    // Covers at least JOB_TYPE.MAX bits and then continues while any higher bit remains, so a
    // negative value runs on through bit 31; the output format matches getAttackFlagString.
    for( int i=0; job_flag!=0 || i<(int)JOB_TYPE.MAX; job_flag = (int)((uint)job_flag >> 1),++i )
    {
      if( (job_flag & 0x01) != 0 ) 
      {
        sb.Append( ((JOB_TYPE)i).ToString() );
        sb.Append( " " );
      }
    }
    return sb.ToString();
  }
  
  public static string getWeakFlagString( int weak_flag )
  {
    StringBuilder sb = new StringBuilder();
    // Same walk as getAttackFlagString, covering at least 32 bits and naming each set bit as a
    // WEAK_FLAG value.
    for( int i=0; weak_flag!=0 || i<32; weak_flag = (int)((uint)weak_flag >> 1),++i )
    {
      if( (weak_flag & 0x01) != 0 ) 
      {
        sb.Append( ((WEAK_FLAG)i).ToString() );
        sb.Append( " " );
      }
    }
    return sb.ToString();
  }
};
