/*
 * Derives filter bits that classify skills. Each skillParameter keeps a BitArray with one bit per
 * eSkillFilterType value, and analyzeSkillFilterType fills it from the ability type, the param
 * rates and the flag mask. getAttackFlagBitArray turns flag bits into kFLAG_* positions. A
 * separate static path, getSkillFilterTypeFrom_SKILL_TYPE, builds a fresh array from a SKILL_TYPE,
 * an attack-flag mask and a mana cost, without using any ability data. daSkill holds the loaded
 * list, runs the analysis on every entry through initSkillParameter, and finds skills by ID.
 * SkillFilterTypeName supplies a display label for each bit.
 */
using System.Collections;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// One skill's data. ability, param0 to param4 and flag are the inputs analyzeSkillFilterType reads
/// to set the bits of _skillTypeFlag.
/// </summary>
public class skillParameter{

    /// <summary>
    /// daSkill.get compares this value against the requested id.
    /// </summary>
    public int skillid;		// スキルID<br />

    public string name;
    public string text;

    /// <summary>
    /// Selects the branch of analyzeSkillFilterType, and so decides which of param0 to param4 and
    /// flag are read at all.
    /// </summary>
    public ABILITY_TYPE ability;	// SKILL_DATA_TABLE::skill_arg[1].ssa_wAbilityId<br />
    /// <summary>
    /// What param0 means depends on ability. In most stat branches it is not read. TargetCategory
    /// reads it as a race code. StealHP reads it as an amount that must be positive.
    /// </summary>
    public float param0;	// SKILL_DATA_TABLE::skill_arg[1].ssa_fInvocationValue0<br />
    public float param1;	// 同 ssa_fInvocationValue1<br />
    public float param2;	// 同 ssa_fInvocationValue2<br />
    public float param3;	// 同 ssa_fInvocationValue3<br />
    public float param4;	// 同 ssa_fInvocationValue4<br />
    public int iParam0;		// 本当は param0 と同じ - OS2.0リリースのバグを回避するために追加<br />

    /// <summary>
    /// setSkillFilter_AttackFlag reads this as a bit mask in which bit n stands for ATTACK_FLAG
    /// value n. Separately, any nonzero flag combined with kHeal adds kTroubleHeal at the end of
    /// analyzeSkillFilterType.
    /// </summary>
    public ATTACK_FLAG flag;
    /// <summary>
    /// Display labels indexed by eSkillFilterType. There are 61 entries, one for each value before
    /// kMax, in the same order, so casting a filter value to int picks its label. Adding a filter
    /// value needs a label inserted at the same position, or every later label shifts.
    /// </summary>
    static public readonly string[] SkillFilterTypeName = new string[]{
        "攻击变化能力",
        "移动变化能力",
        "防御变化能力",
        "HP变化能力",
        "恢复能力",
        "异常状态恢复能力",
        "HP吸收能力",
        "法珠能力",
        "驱散变化能力",
        "金钱能力",
        "宝箱能力",
        "经验值能力",
        "AP能力",
        "必杀技强化能力",
        "后方支援能力",
        "人型适应能力",
        "骸骨型适应能力",
        "暗影型适应能力",
        "哥布林型适应能力",
        "树人型适应能力",
        "Boss型适应能力",
        "鬼型适应能力",
        "蜥蜴型适应能力",
        "龙型适应能力",
        "魔像型适应能力",
        "巨人型适应能力",
        "兽人型适应能力",
        "胶状型适应能力",
        "复数攻击能力",
        "炎能力",
        "冰能力",
        "麻痺能力",
        "眩晕能力",
        "冻结能力",
        "毒能力",
        "缓速能力",
        "透明能力",
        "执行中硬直",
        "魔法能力",
        "变身能力",
        "闇黑能力",
        "必杀 单体攻击",
        "必杀 复数攻击",
        "必杀 突刺攻击",
        "必杀 全体攻击",
        "必杀 工作",
        "必杀 能力辅助",
        "必杀 挑拨",
        "必杀 召唤",
        "必杀 歌・舞",
        "必杀 持续恢复",
        "必杀 自爆",
        "法珠1 攻击型",
        "法珠1 恢复型",
        "法珠1 其他",
        "法珠2 攻击型",
        "法珠2 恢复型",
        "法珠2 其他",
        "法珠3 攻击型",
        "法珠3 恢复型",
        "法珠3 其他",
    };
    /// <summary>
    /// Each value is a bit position in the filter BitArrays. kMax equals the number of real values
    /// (61) and sizes every array here, so it has to stay last. The values group into stat changes,
    /// race adaptations (kGENDER_*), attack flags (kFLAG_*), skill shapes (kSKILL_*) and mana cost
    /// by category (kSLILL_Mana*).
    /// </summary>
    public enum eSkillFilterType
    {
        kAttack,
        kMove,
        kDefence,
        kHP,
        kHeal,
        kTroubleHeal,
        kStealHP,
        kMana,
        kLowPush,
        kGold,
        kTreasure,
        kExperience,
        kAP,
        kExtraChain,
        kBackup,
        kGENDER_Human,
        kGENDER_Bone,
        kGENDER_Shadow,
        kGENDER_Goblin,
        kGENDER_Treant,
        kGENDER_Boss,
        kGENDER_Oni,
        kGENDER_Lizard,
        kGENDER_Dragon,
        kGENDER_Golem,
        kGENDER_Giant,
        kGENDER_Beast,
        kGENDER_Gel,
        kFLAG_MULTIHIT,
        kFLAG_FIRE,
        kFLAG_ICE,
        kFLAG_PARALYSIS,
        kFLAG_DOWN,
        kFLAG_FREEZE,
        kFLAG_POISON,
        kFLAG_SLOW,
        kFLAG_INVISIBLE,
        kFLAG_MOTION,
        kFLAG_ISMAGIC,
        kFLAG_BONE,
        kFLAG_BLIND,
        kSKILL_OneAttack,
        kSKILL_MultiAttack,
        kSKILL_Dash,
        kSKILL_AllAttack,
        kSKILL_Trap,
        kSKILL_Support,
        kSKILL_Gather,
        kSKILL_Summon,
        kSKILL_Sing,
        kSKILL_RegenerationHeal,
        kSKILL_Damage,
        kSLILL_Mana1_Attack,
        kSLILL_Mana1_Heal,
        kSLILL_Mana1_Support,
        kSLILL_Mana2_Attack,
        kSLILL_Mana2_Heal,
        kSLILL_Mana2_Support,
        kSLILL_Mana3_Attack,
        kSLILL_Mana3_Heal,
        kSLILL_Mana3_Support,
        kMax,
    }

    

    /// <summary>
    /// Starts with kMax bits, all false. Only analyzeSkillFilterType, through the two private
    /// setters, turns bits on, and no method here turns any off.
    /// </summary>
    private System.Collections.BitArray _skillTypeFlag = new System.Collections.BitArray((int)eSkillFilterType.kMax);
    public System.Collections.BitArray skillTypeFlag
    {
        // Returns the field's own BitArray, not a copy, so a caller that calls Set or Or on it
        // changes this skill's filter state.
        get { return _skillTypeFlag; }
        private set { }
    }
    /// <summary>
    /// Turns an ATTACK_FLAG bit mask into filter bits. Bit i of f is tested, and if it is set,
    /// (ATTACK_FLAG)i selects a kFLAG_* position. The returned array has kMax bits, and only bits
    /// in the kFLAG_* range can be set.
    /// </summary>
    public static System.Collections.BitArray  getAttackFlagBitArray( int f )
    {
        BitArray b = new BitArray((int)eSkillFilterType.kMax); 

        // At least 32 bits are scanned; the shift is unsigned, so a negative f also reaches 0.
        for( int k = (int)f, i = 0; (k != 0 )||( i < 32 ) ; k = (int)((uint)k >> 1), i++ ){
            // k holds f shifted right i times, so its low bit is bit i of the original value.
            // Because the unsigned shift empties k after 32 steps, the loop runs exactly 32 times.
            // Example: f = 6 is true only at i = 1 and i = 2.
            if( ( k & 1 ) != 0 ){
                // A bit position whose ATTACK_FLAG value has no case below adds nothing.
                switch( (ATTACK_FLAG)i ){
                case ATTACK_FLAG.MULTIHIT:     b.Set((int)eSkillFilterType.kFLAG_MULTIHIT,   true);      break;
                case ATTACK_FLAG.FIRE:         b.Set((int)eSkillFilterType.kFLAG_FIRE,       true);      break;
                case ATTACK_FLAG.ICE:          b.Set((int)eSkillFilterType.kFLAG_ICE,        true);      break;
                case ATTACK_FLAG.PARALYSIS:    b.Set((int)eSkillFilterType.kFLAG_PARALYSIS,  true);      break;
                case ATTACK_FLAG.DOWN:         b.Set((int)eSkillFilterType.kFLAG_DOWN,       true);      break;
                case ATTACK_FLAG.FREEZE:       b.Set((int)eSkillFilterType.kFLAG_FREEZE,     true);      break;
                case ATTACK_FLAG.POISON:       b.Set((int)eSkillFilterType.kFLAG_POISON,     true);      break;
                case ATTACK_FLAG.SLOW:         b.Set((int)eSkillFilterType.kFLAG_SLOW,       true);      break;
                case ATTACK_FLAG.INVISIBLE:    b.Set((int)eSkillFilterType.kFLAG_INVISIBLE,  true);      break;
                case ATTACK_FLAG.MOTION:       b.Set((int)eSkillFilterType.kFLAG_MOTION,     true);      break;
                case ATTACK_FLAG.ISMAGIC:      b.Set((int)eSkillFilterType.kFLAG_ISMAGIC,    true);      break;
                case ATTACK_FLAG.BONE:         b.Set((int)eSkillFilterType.kFLAG_BONE,       true);      break;
                case ATTACK_FLAG.BLIND:        b.Set((int)eSkillFilterType.kFLAG_BLIND,      true);      break;
                }
            }
        }
        return b;
    }
    /// <summary>
    /// Builds a new filter array from a skill type, an attack-flag mask and a mana cost. It reads
    /// and writes no instance state, so each call returns an independent BitArray.
    /// </summary>
    public static System.Collections.BitArray  getSkillFilterTypeFrom_SKILL_TYPE(SKILL_TYPE s, int skill_attack_flag, int skill_cost )
    {
        BitArray b= new BitArray((int)eSkillFilterType.kMax); 

        // The switch puts each type into at most one of attack, heal or support. _Damaged marks
        // the types that later get a single-target or multi-target bit, chosen from the
        // attack-flag mask.
        bool _isAttackSkill = false, _isHealSkill = false, _isSupportSkill = false, _Damaged = false;

        // NONE and any SKILL_TYPE without a case leave all four locals false and set no bit, so
        // the whole result stays false.
        switch( s ){
        case SKILL_TYPE.NONE:				break;

        case SKILL_TYPE.ATTACK_NORMAL:		_isAttackSkill = true;              _Damaged = true;        break;		// 通常攻撃
        case SKILL_TYPE.ATTACK_REPEAT:	    _isAttackSkill = true;              _Damaged = true;        break;		// 複数回攻撃
        // The dash type sets its own shape bit and is also _Damaged, so it gets kSKILL_OneAttack
        // or kSKILL_MultiAttack as well.
        case SKILL_TYPE.ATTACK_DASH:		_isAttackSkill = true;              _Damaged = true;        b.Set( (int)eSkillFilterType.kSKILL_Dash,           true ); break;		// 突進攻撃
        // Area, random, front and all-target attacks set their shape bit directly and are not
        // _Damaged, so the mask cannot add a second target bit to them.
        case SKILL_TYPE.ATTACK_AREA:		_isAttackSkill = true;                                      b.Set( (int)eSkillFilterType.kSKILL_MultiAttack,    true ); break;		// 範囲攻撃
        case SKILL_TYPE.ATTACK_ALL:			_isAttackSkill = true;                                      b.Set( (int)eSkillFilterType.kSKILL_AllAttack,      true ); break;		// 全体攻撃
	
        case SKILL_TYPE.SHOOT_NORMAL:		_isAttackSkill = true;              _Damaged = true;        break;		// 通常射撃
        case SKILL_TYPE.SHOOT_BACK:			_isAttackSkill = true;              _Damaged = true;        break;		// 後方射撃
        case SKILL_TYPE.SHOOT_RANDOM:		_isAttackSkill = true;                                      b.Set( (int)eSkillFilterType.kSKILL_MultiAttack,    true ); break;		// 乱射

        case SKILL_TYPE.CREATE_TRAP:														_isSupportSkill = true; b.Set( (int)eSkillFilterType.kSKILL_Trap,            true ); break;		// 罠設置
        case SKILL_TYPE.CREATE_WALL:														_isSupportSkill = true; b.Set( (int)eSkillFilterType.kSKILL_Trap,            true ); break;		// 壁設置

        case SKILL_TYPE.HEAL_OWN:         _isHealSkill = true;                                      b.Set( (int)eSkillFilterType.kHeal,true ); break;		// 自己回復
        case SKILL_TYPE.HEAL_ALL:         _isHealSkill = true;                                      b.Set( (int)eSkillFilterType.kHeal,true ); break;		// 単体回復
	
        case SKILL_TYPE.SUPPORT_OWN:														_isSupportSkill = true; b.Set( (int)eSkillFilterType.kSKILL_Support,         true ); break;		// 自己支援
        case SKILL_TYPE.SUPPORT_ALL:														_isSupportSkill = true; b.Set( (int)eSkillFilterType.kSKILL_Support,         true ); break;		// 単体支援
        case SKILL_TYPE.SUPPORT_RANDOM:														_isSupportSkill = true; b.Set( (int)eSkillFilterType.kSKILL_Support,         true ); break;		// 乱数支援
        case SKILL_TYPE.SHIELD_OWN:														_isSupportSkill = true; b.Set( (int)eSkillFilterType.kSKILL_Support,         true ); break;		// 自己防壁
        case SKILL_TYPE.SHIELD_ALL:	    												_isSupportSkill = true; b.Set( (int)eSkillFilterType.kSKILL_Support,         true ); break;		// 単体防壁
	
        case SKILL_TYPE.GATHER_ENEMY:													_isSupportSkill = true; b.Set( (int)eSkillFilterType.kSKILL_Gather,          true ); break;		// 敵を集める
        case SKILL_TYPE.SUMMON:															_isSupportSkill = true; b.Set( (int)eSkillFilterType.kSKILL_Summon,          true ); break;		// 召喚

        case SKILL_TYPE.DAMAGED_ATTACK:		_isAttackSkill = true;              _Damaged = true;          b.Set( (int)eSkillFilterType.kSKILL_Damage,          true ); break;		// 被ダメージ時発動し攻撃(通常攻撃)
        case SKILL_TYPE.DAMAGED_SHOOT:		_isAttackSkill = true;              _Damaged = true;          b.Set( (int)eSkillFilterType.kSKILL_Damage,          true ); break;		// 被ダメージ時発動し攻撃(通常射撃)
        // DAMAGED_SUPPORT is a support type but also sets _Damaged, so it still receives
        // kSKILL_OneAttack or kSKILL_MultiAttack below.
        case SKILL_TYPE.DAMAGED_SUPPORT:																_isSupportSkill = true; _Damaged = true; b.Set( (int)eSkillFilterType.kSKILL_Damage,          true ); break;		// 被ダメージ時発動し支援

        case SKILL_TYPE.ATTACK_FRONT:		_isAttackSkill = true;                                        b.Set( (int)eSkillFilterType.kSKILL_MultiAttack,     true ); break;		// 前方攻撃

        // The two sung types each set two shape bits, kSKILL_Sing and kSKILL_Support.
        case SKILL_TYPE.LOCKED_SUPPORT:		_isSupportSkill = true;             b.Set( (int)eSkillFilterType.kSKILL_Sing,            true ); b.Set( (int)eSkillFilterType.kSKILL_Support,            true ); break;		// 歌(支援)
        case SKILL_TYPE.LOCKED_CURSE:		_isSupportSkill = true;             b.Set( (int)eSkillFilterType.kSKILL_Sing,            true ); b.Set( (int)eSkillFilterType.kSKILL_Support,            true ); break;		// 歌(呪い)
		
        case SKILL_TYPE.ADDITION_OWN:														_isSupportSkill = true; b.Set( (int)eSkillFilterType.kSKILL_Support,         true );	break;		// 全壁自己適用
        case SKILL_TYPE.ADDITION_ALL:														_isSupportSkill = true; b.Set( (int)eSkillFilterType.kSKILL_Support,         true );	break;		// 全壁全体適用

        // REGENERATION_ALL counts as healing, so it carries kHeal as well as
        // kSKILL_RegenerationHeal.
        case SKILL_TYPE.REGENERATION_ALL:		_isHealSkill = true;    b.Set( (int)eSkillFilterType.kHeal,            true ); b.Set( (int)eSkillFilterType.kSKILL_RegenerationHeal,  true ); break;		// 持続回復
	                
        case SKILL_TYPE.HEAL_WEAK:		_isHealSkill = true;            b.Set( (int)eSkillFilterType.kHeal,  true ); break;		// 自分のHPを全回復&状態異常回復
        }
        // Only _Damaged types reach this split. Example: ATTACK_NORMAL with a mask whose MULTIHIT
        // bit is set gets kSKILL_MultiAttack, and with mask 0 it gets kSKILL_OneAttack.
        if( _Damaged ){
            BitArray k2 = getAttackFlagBitArray( skill_attack_flag );
            if( k2.Get((int)eSkillFilterType.kFLAG_MULTIHIT) )  b.Set( (int)eSkillFilterType.kSKILL_MultiAttack,   true );
            else                                                b.Set( (int)eSkillFilterType.kSKILL_OneAttack,      true ); 
        }
        // Any nonzero mask on a type that set kHeal adds kTroubleHeal, whether or not the mask's
        // bits have kFLAG_* cases.
        if( b.Get((int)eSkillFilterType.kHeal) && skill_attack_flag != 0 ) b.Set( (int)eSkillFilterType.kTroubleHeal, true );
        // The switch sets at most one category, so only one of these chains applies. A cost
        // outside 1 to 3, such as 0 or 4, adds no mana bit. Trace: ATTACK_DASH with mask 0 and
        // cost 2 gives kSKILL_Dash, kSKILL_OneAttack and kSLILL_Mana2_Attack. HEAL_OWN with a
        // nonzero mask and cost 1 gives kHeal, kTroubleHeal and kSLILL_Mana1_Heal.
        if( _isAttackSkill ){
            if( skill_cost == 1 )       b.Set( (int)eSkillFilterType.kSLILL_Mana1_Attack,   true );
            else if( skill_cost == 2 )  b.Set( (int)eSkillFilterType.kSLILL_Mana2_Attack,   true );
            else if( skill_cost == 3 )  b.Set( (int)eSkillFilterType.kSLILL_Mana3_Attack,   true );
        }
        else if( _isHealSkill ){
            if( skill_cost == 1 )       b.Set( (int)eSkillFilterType.kSLILL_Mana1_Heal,     true );
            else if( skill_cost == 2 )  b.Set( (int)eSkillFilterType.kSLILL_Mana2_Heal,     true );
            else if( skill_cost == 3 )  b.Set( (int)eSkillFilterType.kSLILL_Mana3_Heal,     true );
        }
        else if( _isSupportSkill ){
            if( skill_cost == 1 )       b.Set( (int)eSkillFilterType.kSLILL_Mana1_Support,  true );
            else if( skill_cost == 2 )  b.Set( (int)eSkillFilterType.kSLILL_Mana2_Support,  true );
            else if( skill_cost == 3 )  b.Set( (int)eSkillFilterType.kSLILL_Mana3_Support,  true );
        }
        
        return b;
    }
    
	/// <summary>
	/// Turns on one bit of this skill's own array, while the static helpers build separate arrays.
	/// </summary>
	private void setSkillFilterType( skillParameter.eSkillFilterType t )
    {
        _skillTypeFlag.Set( (int)t, true );
    }
    private void setSkillFilter_AttackFlag( ATTACK_FLAG f)
    {
        // Or merges the kFLAG_* bits for flag into the current state and keeps every bit already
        // set. Both arrays have kMax bits, which Or requires.
        BitArray b = getAttackFlagBitArray( (int)f );
        _skillTypeFlag.Or( b );
    }
    /// <summary>
    /// Fills this skill's filter bits from ability, param0 to param4 and flag, and
    /// daSkill.initSkillParameter calls it for every loaded skill. It only adds bits, so if the
    /// fields change and it runs again, bits from the earlier run stay set.
    /// </summary>
    public void analyzeSkillFilterType()
	{
		// Most branches test a rate with "less than 1.0 or greater than 1.0", so any rate other
		// than exactly 1.0 marks that stat as changed. A NaN fails both tests and adds nothing,
		// which a not-equal test would not do. Example: param1 = 1.2f sets kAttack, and param1 =
		// 1.0f does not.
		switch(ability)
		{
		    case ABILITY_TYPE.NONE:						// なし
				break;
		    // param0 is not read in this branch. param1, param2 and param3 decide kAttack, kMove
		    // and kDefence.
		    case ABILITY_TYPE.LowHP:						// HP低下で能力変化<br />
//				param0;	// HP比率の値<br />
//				param1;	// 攻撃能力変化率<br />
//				param2;	// 移動能力変化率<br />
//				param3;	// 防御能力変化率<br />
				if( param1 < 1.0f || param1 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kAttack);
				if( param2 < 1.0f || param2 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kMove);
				if( param3 < 1.0f || param3 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kDefence);
				break;
		    case ABILITY_TYPE.FullHP:						// HP満状態で能力変化<br />
//				param0;	// HP比率の値<br />
//				param1;	// 攻撃能力変化率<br />
//				param2;	// 移動能力変化率<br />
//				param3;	// 防御能力変化率<br />
				if( param1 < 1.0f || param1 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kAttack);
				if( param2 < 1.0f || param2 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kMove);
				if( param3 < 1.0f || param3 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kDefence);
				break;
		    // kGENDER_Boss is set with no condition, so a boss ability appears under the Boss race
		    // filter even when every rate is 1.0.
		    case ABILITY_TYPE.BossBattle:					// 対ボスで能力変化
				if( param1 < 1.0f || param1 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kAttack);
				if( param2 < 1.0f || param2 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kMove);
				if( param3 < 1.0f || param3 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kDefence);
                setSkillFilterType(skillParameter.eSkillFilterType.kGENDER_Boss);
				break;
		    // Only this branch compares its rates with 0 instead of 1. Any positive value sets the
		    // bit, so a rate of 1.0 counts as a change here, and param0 and param4 are ignored.
		    case ABILITY_TYPE.WaveUp:						// 全ユニット能力変化<br />
//				param0;	// canActionRateの値<br />
//				param1;	// 攻撃能力変化率<br />
//				param2;	// 移動能力変化率<br />
//				param3;	// 防御能力変化率<br />
//				param4;	// HP能力変化率<br />
				if( param1 > 0.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kAttack);
				if( param2 > 0.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kMove);
				if( param3 > 0.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kDefence);
				break;
		    // Only param1 and param3 are tested, so this ability never yields kMove, and param4
		    // never yields kHP.
		    case ABILITY_TYPE.TargetCID:					// 特定のユニットで能力変化
//				param0;	// メディアID<br />
//				param1;	// 攻撃能力変化率<br />
//				param2;	// 移動能力変化率<br />
//				param3;	// 防御能力変化率<br />
//				param4;	// HP能力変化率<br />
				if( param1 < 1.0f || param1 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kAttack);
				if( param3 < 1.0f || param3 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kDefence);
				break;
		    case ABILITY_TYPE.TargetCategory:		// 種族タイプでに能力変化
//				param0;	// ダンジョン内ユニットのチェック対象種族タイプ - GENDER_TYPE::(GENDER_NONE <= x <= GENDER_TYPE_MAX)<br />
//				param1;	// 攻撃能力変化率<br />
//				param2;	// 移動能力変化率<br />
//				param3;	// 防御能力変化率<br />
//				param4;	// HP能力変化率<br />
				if( param1 < 1.0f || param1 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kAttack);
				if( param3 < 1.0f || param3 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kDefence);
                // param0 is truncated toward zero before the cast, so 5.9f reads as race 5. A
                // value with no case below adds no race bit, but the kAttack and kDefence tests
                // above still apply.
                switch( (GENDER_TYPE)((int)param0) ){
                case    GENDER_TYPE.Human:  setSkillFilterType(skillParameter.eSkillFilterType.kGENDER_Human);	break;
                case    GENDER_TYPE.Bone:   setSkillFilterType(skillParameter.eSkillFilterType.kGENDER_Bone);	break;
                case    GENDER_TYPE.Shadow: setSkillFilterType(skillParameter.eSkillFilterType.kGENDER_Shadow);	break;
                case    GENDER_TYPE.Goblin: setSkillFilterType(skillParameter.eSkillFilterType.kGENDER_Goblin);	break;
                case    GENDER_TYPE.Treant: setSkillFilterType(skillParameter.eSkillFilterType.kGENDER_Treant);	break;
                case    GENDER_TYPE.Boss:   setSkillFilterType(skillParameter.eSkillFilterType.kGENDER_Boss);	break;
                case    GENDER_TYPE.Oni:    setSkillFilterType(skillParameter.eSkillFilterType.kGENDER_Oni);	break;
                case    GENDER_TYPE.Lizard: setSkillFilterType(skillParameter.eSkillFilterType.kGENDER_Lizard);	break;
                case    GENDER_TYPE.Dragon: setSkillFilterType(skillParameter.eSkillFilterType.kGENDER_Dragon);	break;
                case    GENDER_TYPE.Golem:  setSkillFilterType(skillParameter.eSkillFilterType.kGENDER_Golem);	break;
                case    GENDER_TYPE.Giant:  setSkillFilterType(skillParameter.eSkillFilterType.kGENDER_Giant);	break;
                case    GENDER_TYPE.Beast:  setSkillFilterType(skillParameter.eSkillFilterType.kGENDER_Beast);	break;
                case    GENDER_TYPE.Gel:    setSkillFilterType(skillParameter.eSkillFilterType.kGENDER_Gel);	break;
                }
				break;
		    // This branch also reads param4 for kHP, as do Always, TargetEneset and TargetRaidID,
		    // and no other branch does.
		    case ABILITY_TYPE.TargetStage:		// ステージで能力変化
//				param0;	// ステージ番号<br />
//				param1;	// 攻撃能力変化率<br />
//				param2;	// 移動能力変化率<br />
//				param3;	// 防御能力変化率<br />
//				param4;	// HP能力変化率<br />
				if( param1 < 1.0f || param1 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kAttack);
				if( param2 < 1.0f || param2 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kMove);
				if( param3 < 1.0f || param3 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kDefence);
				if( param4 < 1.0f || param4 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kHP);
				break;
		    case ABILITY_TYPE.Always:						// 常時能力変化<br />
//				param1;	// 攻撃能力変化率<br />
//				param2;	// 移動能力変化率<br />
//				param3;	// 防御能力変化率<br />
//				param4;	// HP能力変化率<br />
				if( param1 < 1.0f || param1 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kAttack);
				if( param2 < 1.0f || param2 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kMove);
				if( param3 < 1.0f || param3 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kDefence);
				if( param4 < 1.0f || param4 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kHP);
				break;
		    // These flag-driven branches copy kFLAG_* bits from flag and read no param value. A
		    // flag of 0 adds nothing.
		    case ABILITY_TYPE.Bullet:						// 遠距離攻撃で能力変化
//				param0;	// 特殊出血属性のチェックフラグ ATTACK_FLAG::ハ……<br />
                setSkillFilter_AttackFlag(flag);
				break;
		    case ABILITY_TYPE.CriticalFlag:					// 特殊出血属性持ち攻撃の増加 param0に授けるスキルが持つ属性のフラグ ATTACK_FLAGを指示
                setSkillFilter_AttackFlag(flag);
				break;
		    case ABILITY_TYPE.ExtraFlag:					// 特殊出血属性持ち攻撃の半減 param0に授けるスキルが持つ属性のフラグ ATTACK_FLAGを指示
                setSkillFilter_AttackFlag(flag);
                break;
		    case ABILITY_TYPE.ExtraGuard:					// 特殊出血属性持ち攻撃の無効化 param0に授けるスキルが持つ属性のフラグ ATTACK_FLAGを指示
                setSkillFilter_AttackFlag(flag);
				break;
		    case ABILITY_TYPE.Fire:							// 炎系の攻撃に追加 ダメージ param0=追加ダメージ (original:param1=基本追加ダメージ param2=追加ダメージ上限値)
                // Fire and Ice set their single element bit directly, whatever flag holds.
                setSkillFilterType(skillParameter.eSkillFilterType.kFLAG_FIRE);
				break;
		    case ABILITY_TYPE.Ice:							// 冷系の攻撃に追加 ダメージ param0=追加ダメージ (original:param1=基本追加ダメージ param2=追加ダメージ上限値)
                setSkillFilterType(skillParameter.eSkillFilterType.kFLAG_ICE);
				break;
		    case ABILITY_TYPE.Resist:							// 被ダメージ時に属性攻撃の被ダメージ 半減
                // Resist, HighGuard and ResistWeakRate all count as defence for filtering, with no
                // parameter test.
                setSkillFilterType(skillParameter.eSkillFilterType.kDefence);
				break;
		    case ABILITY_TYPE.WaveHeal:						// 全員の HP 回復 増加
//				param0;	// HP回復値の増加
//				param1;	// 減少率 0.5f; 非dungeon中時は適用されない
                setSkillFilterType(skillParameter.eSkillFilterType.kHeal);
				break;
		    case ABILITY_TYPE.Heal:							// 自分の HP 回復 増加
//				param0;	// HP回復値の増加
//				param1;	// 減少率 0.5f; 非dungeon中時は適用されない
                setSkillFilterType(skillParameter.eSkillFilterType.kHeal);
				break;
		    case ABILITY_TYPE.Backup:						// バックアップ継続<br />
				if( param1 < 1.0f || param1 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kAttack);
				if( param2 < 1.0f || param2 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kMove);
				if( param3 < 1.0f || param3 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kDefence);
                // kBackup is set with no condition, and the rate tests only add stat bits on top
                // of it.
                setSkillFilterType(skillParameter.eSkillFilterType.kBackup);
				break;
		    case ABILITY_TYPE.StrengthHealer:				// 治癒効果<br />
//				param0;	// 回復量の増加率 0.5f
//				param1;	// ATTACK_FLAG::状態変化判定フラグ発動確率の増加率 0.5f
//				param2;	// ATTACK_FLAG::状態変化判定フラグ攻撃の被ダメージ減少率 0.5f
//				param3;	// ATTACK_FLAG::状態変化判定フラグ状態異常の効果時間減少率 0.5f
//				param4;	// クリティカル発動確率の増加率( %100 )
//				flag;	// 状態変化判定フラグ ATTACK_FLAG::ハ……

				setSkillFilterType(skillParameter.eSkillFilterType.kHeal);
                // Because kHeal is set here and flag's bits are merged in, any nonzero flag in
                // this branch also produces kTroubleHeal after the switch.
                setSkillFilter_AttackFlag(flag);
				break;
		    case ABILITY_TYPE.StrengthJob:		// 状態変化ステータス 増加
//				param0;	// 状態変化ステータス
//				param1;	// 攻撃能力変化率
//				param2;	// 移動能力変化率
//				param3;	// 防御能力変化率

				if( param1 < 1.0f || param1 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kAttack);
				if( param2 < 1.0f || param2 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kMove);
				if( param3 < 1.0f || param3 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kDefence);
				break;
		    case ABILITY_TYPE.StealHP:		// 与ダメージ ※時にHP回復 増加
//				param0;	// 回復量
                if( param0 > 0.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kStealHP);
				break;
		    case ABILITY_TYPE.KillUp:		// 倒した数※下方修正 増加したら加算

				if( param1 < 1.0f || param1 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kAttack);
				if( param2 < 1.0f || param2 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kMove);
				if( param3 < 1.0f || param3 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kDefence);
				break;
		    case ABILITY_TYPE.Counter:		// 攻撃時にダメージを受けたらダメージ
                // Counter and InFighter set kAttack with no rate test. HighCritical does the same
                // and also copies flag.
                setSkillFilterType(skillParameter.eSkillFilterType.kAttack);
				break;
		    case ABILITY_TYPE.Revenge:		// 攻撃時にダメージを受けたらダメージ
                // Like FlagKiller, this branch skips param2, so it never yields kMove.
                if( param1 < 1.0f || param1 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kAttack);
				if( param3 < 1.0f || param3 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kDefence);
                setSkillFilter_AttackFlag(flag);
				break;
		    case ABILITY_TYPE.HighGuard:	// 隣接時に防御&被ダメ減 param0=防御の増加値 param1=被ダメ減少値
                setSkillFilterType(skillParameter.eSkillFilterType.kDefence);
				break;
		    case ABILITY_TYPE.ManaGet:		// 倒した時にMPゲット ※下方修正 param0:取得値
                // The three mana branches share kMana and read none of their parameters.
                setSkillFilterType(skillParameter.eSkillFilterType.kMana);
				break;
		    case ABILITY_TYPE.ManaLot:		// 倒した時&ステップ終了時に取得数増加 param0:取得値
                setSkillFilterType(skillParameter.eSkillFilterType.kMana);
				break;
		    case ABILITY_TYPE.ManaHunter:	// 倒した時&ステップ終了時に取得数増加 param0:取得率0.01f param1:最低取得値
                setSkillFilterType(skillParameter.eSkillFilterType.kMana);
				break;
		    case ABILITY_TYPE.ExtraChainRate:		// 余りの倍率を高く
                // Set with no condition, so every skill with this ability appears under the
                // kExtraChain filter.
                setSkillFilterType(skillParameter.eSkillFilterType.kExtraChain);
				break;
		    case ABILITY_TYPE.WaveHealAll:	// 全回復
                setSkillFilterType(skillParameter.eSkillFilterType.kHeal);
				break;
		    case ABILITY_TYPE.WaveHealOne:	// 特定対象に確定回復
                setSkillFilterType(skillParameter.eSkillFilterType.kHeal);
				break;
		    case ABILITY_TYPE.FlagKiller:	// 特効

//				param0;	// 攻撃時の被ダメージ増加率
//				param1;	// 攻撃能力変化率
//				param2;	// 移動能力変化率
//				param3;	// 防御能力変化率
//				param4;	// 被ダメージ増加率
//				flag;	// フラグ

				if( param1 < 1.0f || param1 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kAttack);
				if( param3 < 1.0f || param3 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kDefence);
                setSkillFilter_AttackFlag(flag);
				break;
		    case ABILITY_TYPE.HighCritical:	// 急所発動率アップ
                setSkillFilterType(skillParameter.eSkillFilterType.kAttack);
                setSkillFilter_AttackFlag(flag);
				break;
		    case ABILITY_TYPE.FlagUp:		// 全体上昇スキル＋特効
				//  param0, param1, param2, param3, param4, flagはFLAG_FILTERSkillに渡される
				//	FLAG_FILTERSkillに設定してある通り
				//	param0 全体攻撃上昇率
				//	param1 全体移動上昇率
				//	param2 全体防御上昇率
				//	param3 全体HP能力上昇率
				//	param4 被ダメ
				//	flag 属性フラグ 
				//  参考：PartyUpSkill ... param0に攻撃上昇率、param1に移動上昇率、param2に防御上昇率、param3にHP能力上昇率
				if( param1 < 1.0f || param1 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kAttack);
				// Rates and flag combine here: param1 to param3 add stat bits, and flag adds its
				// kFLAG_* bits.
				if( param2 < 1.0f || param2 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kMove);
				if( param3 < 1.0f || param3 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kDefence);
                setSkillFilter_AttackFlag(flag);
				break;
		    case ABILITY_TYPE.PartyUp:		// 全体上昇スキル
//				param0;	// 攻撃能力変化率
//				param1;	// 移動能力変化率
//				param2;	// 防御能力変化率
//				param3;	// HP能力変化率
//				
				if( param1 < 1.0f || param1 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kAttack);
				// param1, param2 and param3 are the values tested, so param0 and param4 never add
				// a bit in this branch.
				if( param2 < 1.0f || param2 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kMove);
				if( param3 < 1.0f || param3 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kDefence);
				break;
		    case ABILITY_TYPE.HighHP:		// HPがN%以上時に能力変化
//				param0;	// 基礎ステータスのHP
//				param1;	// 攻撃能力変化率
//				param2;	// 移動能力変化率
//				param3;	// 防御能力変化率
				if( param1 < 1.0f || param1 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kAttack);
				if( param2 < 1.0f || param2 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kMove);
				if( param3 < 1.0f || param3 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kDefence);
				break;
		    case ABILITY_TYPE.InFighter:			// 撃攻性能力
                setSkillFilterType(skillParameter.eSkillFilterType.kAttack);
				break;
		    case ABILITY_TYPE.ArtsFlag:			// フラグ効果
                setSkillFilter_AttackFlag(flag);
				break;
		    case ABILITY_TYPE.LowStatus:			// 状態異常効果
                setSkillFilter_AttackFlag(flag);
				break;
		    case ABILITY_TYPE.LowPush:			// 低下状態異常の回復
                // Set with no condition. This is the only place kLowPush is set.
                setSkillFilterType(skillParameter.eSkillFilterType.kLowPush);
				break;
		    case ABILITY_TYPE.ResistWeakRate:			// 低下時の効果耐性(特定状態異常への耐性)
                setSkillFilterType(skillParameter.eSkillFilterType.kDefence);
				break;
		    case ABILITY_TYPE.Invisible:			// 見つけ難くなる(透明）
                // Sets the same kFLAG_INVISIBLE bit that getAttackFlagBitArray sets for
                // ATTACK_FLAG.INVISIBLE, so both paths meet in one filter.
                setSkillFilterType(skillParameter.eSkillFilterType.kFLAG_INVISIBLE);
				break;
		    case ABILITY_TYPE.TargetEneset:			// 特定ラインナップに現在の戦闘が含まれている場合
//				param0;	// 攻撃能力変化率<br />
//				param1;	// 移動能力変化率<br />
//				param2;	// 防御能力変化率<br />
//				param3;	// HP能力変化率<br />
//				param4;	// 被ダメージ変化率<br />

				if( param1 < 1.0f || param1 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kAttack);
				if( param2 < 1.0f || param2 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kMove);
				if( param3 < 1.0f || param3 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kDefence);
				if( param4 < 1.0f || param4 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kHP);
				break;
		    case ABILITY_TYPE.TargetRaidID:			// 現在のラインナップに特定モンスターが含まれている場合
				if( param1 < 1.0f || param1 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kAttack);
				if( param2 < 1.0f || param2 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kMove);
				if( param3 < 1.0f || param3 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kDefence);
				if( param4 < 1.0f || param4 > 1.0f ) setSkillFilterType(skillParameter.eSkillFilterType.kHP);
				break;
		    case ABILITY_TYPE.Gold:			// お金増加
                // Each reward ability maps to one bit with no parameter test: Gold to kGold,
                // Treasure to kTreasure, Experience to kExperience and WalkPoint to kAP.
                setSkillFilterType(skillParameter.eSkillFilterType.kGold);
				break;
		    case ABILITY_TYPE.Treasure:		// お宝増加
                setSkillFilterType(skillParameter.eSkillFilterType.kTreasure);
				break;
		    case ABILITY_TYPE.Experience:		// 経験値増加
                setSkillFilterType(skillParameter.eSkillFilterType.kExperience);
				break;
		    case ABILITY_TYPE.WalkPoint:		// 移動ポイント回復
                setSkillFilterType(skillParameter.eSkillFilterType.kAP);
				break;
		    // Any ABILITY_TYPE value without a case adds no bit, the same as NONE.
		    default:
				break;
		} // switch(ability)
        // This runs after the switch so it sees kHeal set by any branch, and also any kHeal left
        // by an earlier call. Example: Heal with flag 0 gives only kHeal, and with a nonzero flag
        // it adds kTroubleHeal.
        if( _skillTypeFlag.Get((int)eSkillFilterType.kHeal) && flag != 0 ){
            setSkillFilterType(skillParameter.eSkillFilterType.kTroubleHeal);
        }

    }

	
}

/// <summary>
/// Holds the loaded skill list. initSkillParameter has to run after skilllist is filled and before
/// any skill's filter bits are read.
/// </summary>
public class daSkill
{
	public skillParameter[] skilllist;		// スキルリスト
	public daSkill(){}
	/// <summary>
	/// After clear, get returns null for every id, while initSkillParameter would throw, because
	/// foreach over a null array throws.
	/// </summary>
	public void clear(){ skilllist = null; }
	public void initSkillParameter()
	{
		// Each entry is analyzed in place, so every skillParameter in the list ends up with its
		// own filter bits.
		foreach(skillParameter data in skilllist) data.analyzeSkillFilterType();
	}
	/// <summary>
	/// Searches in array order and returns the first skill whose skillid equals id, so a duplicate
	/// id hides later entries. A null list or no match gives null.
	/// </summary>
	public skillParameter get( int id ){
		if( skilllist == null ) return null;
		foreach(skillParameter skillData in skilllist){
            if( skillData.skillid == id ) return skillData;
		}
		return null;
	}
}
