/*
 * Runs a dragon's attack as a behaviour of its CharaBehavior. CheckEntry decides when an attack
 * starts and which kind, Execute counts the animation down, and ExecActionEvent deals the damage
 * once. The chosen kind is kept in _atkType. The move request the attack suspends is kept in
 * _bOnMove and restored when the animation ends, and _bAttack stops a second hit within one
 * attack. Breath attacks run as coroutines on the character: they show an effect, wait half a
 * second and then damage the players in one depth or in a narrow band along x.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using chUtils;

/// <summary>
/// ドラゴンプレイヤー/エネミー攻撃
/// </summary>
public class bhAttackDragon : baseBehavior
{
    /// <summary>
    /// Seconds used both as the action-time reset after every attack and as the period of the
    /// breath roll when nothing is near.
    /// </summary>
    const float _lotTimeMax = 1f;

    bool _bOnMove = false;
    bool _bAttack = false;
    BOSS_ATK_TYPE _atkType = BOSS_ATK_TYPE.Normal;
    /// <summary>
    /// Countdown to the next idle breath roll. It only advances while the action time has passed
    /// and no near enemy is found.
    /// </summary>
    float _lotTime = _lotTimeMax;

    public bhAttackDragon(CharaBehavior chr) : base(chr)
    {
        mode = eBehaviorMode.AttackDragon;
        _lotTime = _lotTimeMax;
    }
    
    /// <summary>
    /// Returns false until battle time reaches the character's action time. With a near enemy an
    /// attack always starts: LotAttackType picks the kind, and Normal uses the Attack state. Every
    /// other kind is passed to SetExtraState by its enum name, so renaming a BOSS_ATK_TYPE member
    /// changes that string.
    /// </summary>
    public override bool CheckEntry()
    {
        if (_battleManager.GetBattleTime() < _chara._actionTime)
        {
            return false;
        }
        if (_chara.GetNearEnemy() != null)
        {
            _atkType = LotAttackType();
            if (_atkType == BOSS_ATK_TYPE.Normal)
            {
                _chara.SetState(eCharaState.Attack);
            }
            else
            {
                _chara.SetExtraState(_atkType.ToString(), 0.3f);
            }
            _chara.ResetActionTime(_lotTimeMax);
            // The current move request is saved and cleared so the dragon holds still while
            // attacking, and Execute puts it back when the animation ends. _animetionTime is read
            // after the new state is set.
            _bOnMove = _chara._isMoveReq;
            _chara._isMoveReq = false;
            _bAttack = false;
            _animetionTime = _chara._animState.length;
            return true;
        }
        // With no near enemy, a roll happens once per second of battle time. It has a 50 percent
        // chance of a depth breath, but only when skillparam1, the breath damage multiplier, is
        // positive.
        _lotTime -= (BattleManager.GetDeltaTime());
        if (_lotTime <= 0f)
        {
            _lotTime = _lotTimeMax;
            
            float prob = UnityEngine.Random.Range(0f, 100f);
            if (prob < 50f && _chara._param.skillparam1 > 0)
            {
                _atkType = BOSS_ATK_TYPE.breath_attack_depth01;
                _chara.SetExtraState(_atkType.ToString(), 0.3f);
                _chara.ResetActionTime(_lotTimeMax);
                _bOnMove = _chara._isMoveReq;
                _chara._isMoveReq = false;
                _bAttack = false;
                _animetionTime = _chara._animState.length;
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Returns true to end the behaviour. A dead dragon ends without attacking and without getting
    /// its move request back. Otherwise the hit and the restore both happen once the animation time
    /// runs out.
    /// </summary>
    public override bool Execute()
    {
        if (_chara.IsAlive() == false)
        {
            return true;
        }
        _animetionTime -= (BattleManager.GetDeltaTime());
        if (_animetionTime <= 0f)
        {
            ExecActionEvent();
            _chara._isMoveReq = _bOnMove;
            return true;
        }
        return false;
    }

    /// <summary>
    /// 攻撃種別決定
    /// </summary>
    private BOSS_ATK_TYPE LotAttackType()
    {
        // Walks cumulative bands over a 0 to 100 roll, subtracting each band's width as it passes.
        // With both skill parameters positive, the bands are depth breath up to 6, width breath to
        // 12, wing to 18, howl to 24, quake to 30 and tail to 40, leaving Normal about 60 percent.
        // Without them the bands shift down and Normal gets about 78 percent. For example, lot 15
        // with both parameters goes 15, then 9, then 3, which falls in the wing band.
        float ProbB1 = 6f;   // ブレス
        float ProbB2 = 6f;   // 羽ばたき
        float ProbH = 6f;    //   咆哮
        float ProbJ = 6f;    //   地震
        float ProbT = 10f;   //  しっぽ
        
        float lot = UnityEngine.Random.Range(0f, 100f);
        if (_chara._param.skillparam1 > 0)
        {
            if (lot <= ProbB1)
            {
                return BOSS_ATK_TYPE.breath_attack_depth01;
            }
            lot -= ProbB1;
            if (lot <= ProbB1)
            {
                return BOSS_ATK_TYPE.breath_attack_width01;
            }
            lot -= ProbB1;
        }
        if (_chara._param.skillparam2 > 0)
        {
            if (lot <= ProbB2)
            {
                return BOSS_ATK_TYPE.wing_attack01;
            }
            lot -= ProbB2;
        }
        if (lot <= ProbH)
        {
            return BOSS_ATK_TYPE.howling01;
        }
        lot -= ProbH;
        if (lot <= ProbJ)
        {
            return BOSS_ATK_TYPE.earthquake_attack01;
        }
        lot -= ProbJ;
        if (lot <= ProbT)
        {
            return BOSS_ATK_TYPE.tail_attack01;
        }
        lot -= ProbT;
        return BOSS_ATK_TYPE.Normal;
    }
    
    /// <summary>
    /// Applies the chosen attack once per entry. CheckEntry clears _bAttack and this method sets
    /// it, so repeated calls within one attack do nothing.
    /// </summary>
    public override void ExecActionEvent()
    {
        if (_bAttack == false)
        {
            switch (_atkType)
            {
            case BOSS_ATK_TYPE.Normal:
                if (_chara._nearEnemyList.Count > 0)
                {
                    // The int Random.Range excludes its upper bound, so targetNo is always a valid
                    // index into the near-enemy list.
                    int targetNo = UnityEngine.Random.Range(0,_chara._nearEnemyList.Count);
                    _chara.Attack(eDamageType.Skill, _chara._nearEnemyList[targetNo].Chara, _chara._param.atk, 0f, _chara._param.attackFlag);
                }
                break;
            case BOSS_ATK_TYPE.tail_attack01:
                // The tail sweep hits every near enemy at full atk.
                _chara._nearEnemyList.ForEach( delegate(Pair<CharaBehavior,float> target) {
                    _chara.Attack(eDamageType.Skill, target.Chara, _chara._param.atk, 0f, _chara._param.attackFlag);
                });
                break;
            case BOSS_ATK_TYPE.wing_attack01:
                if (_chara._param.skillparam2 > 0)
                {
                    // Hits every member returned for PLAYER at atk times skillparam2, truncated,
                    // with skillparam3 as the fourth Attack argument.
                    List<CharaBehavior> targetList = _battleManager.GetMemberList(eCharaType.PLAYER,true,false,true,false);
                    targetList.ForEach( delegate(CharaBehavior target) {
                        _chara.Attack(eDamageType.Skill, target, (int)(_chara._param.atk * _chara._param.skillparam2), _chara._param.skillparam3, _chara._param.attackFlag);
                    });
                }
                break;
            case BOSS_ATK_TYPE.breath_attack_width01:
                // Breath damage arrives later from the coroutine. The width breath centres 3.5 to
                // 5 units ahead. The depth breath picks depth 0, 1 or 2, because the int range
                // excludes 3.
                _chara.StartCoroutine(BombLineV( UnityEngine.Random.Range(3.5f, 5f)));
                break;
            case BOSS_ATK_TYPE.breath_attack_depth01:
                _chara.StartCoroutine(BombLineH( UnityEngine.Random.Range(0, 3)));
                break;
            case BOSS_ATK_TYPE.howling01:
                {
                    List<CharaBehavior> targetList = _battleManager.GetMemberList(eCharaType.PLAYER,true,false,true,false);
                    targetList.ForEach( delegate(CharaBehavior target) {
                        // Howl deals a fifth of atk, truncated, using skillflag instead of
                        // attackFlag; atk 503 gives 100.
                        _chara.Attack(eDamageType.Skill, target, (int)(_chara._param.atk * 0.2f), 0f, _chara._param.skillflag);
                    });
                }
                break;
            case BOSS_ATK_TYPE.earthquake_attack01:
                {
                    List<CharaBehavior> targetList = _battleManager.GetMemberList(eCharaType.PLAYER,true,false,true,false);
                    targetList.ForEach( delegate(CharaBehavior target) {
                        _chara.Attack(eDamageType.Skill, target, _chara._param.atk, 0f, _chara._param.attackFlag);
                    });
                }
                break;
            }
            _bAttack = true;
        }
    }
    
    private enum eAttackType
    {
        Normal = 0,
        Blow,
        Tail,
        BreathH,
        BreathV,
    }

    /// <summary>
    /// ドラゴンの横ブレス
    /// </summary>
    /// <param name="depth">対象グループ</param>
    IEnumerator BombLineH(int depth)
    {
        // The effect sits at the ground position for this depth, moved 4 units ahead of the dragon
        // on x. FIRE and then ICE are checked in turn, so ICE wins when both flags are set.
        Vector3 effpos = GroundManager.GetPos(0,depth);
        effpos.x = _chara._transform.position.x + 4f;   //  x座標をドラゴンよりも前に出す
        string effName = "Prefab/BtEffect_EN_BreathDark_dd";
        if (Constants.GetEffectFlag(_chara._param.effectFlag, EFFECT_FLAG.FIRE))
        {
            effName = "Prefab/BtEffect_EN_BreathFire_dd";  //  エネミー＋炎属性
        }
        if (Constants.GetEffectFlag(_chara._param.effectFlag, EFFECT_FLAG.ICE))
        {
            effName = "Prefab/BtEffect_EN_BreathIce_dd";   //  エネミー＋氷属性
        }
        EffectManager.SetParticleSystem(effName, effpos + GroundManager.GetOffsetEffect(), Vector3.one);
        yield return new WaitForSeconds(0.5f);
        
        // Damage is atk times skillparam1, truncated, so 300 × 1.5 gives 450. The target list is
        // taken after the half-second wait, so whoever stands at that depth at that moment is hit.
        int atkVal = (int)(_chara._param.atk * _chara._param.skillparam1);
        List<CharaBehavior> targetList = _battleManager.GetMemberList(eCharaType.PLAYER,true,true,true,false);
        targetList.ForEach( delegate(CharaBehavior target) {
            //  前方の敵
            if (target.GroundZ() == depth)
            {
                _chara.Attack(eDamageType.Skill, target, atkVal, 0f, _chara._param.attackFlag);
            }
        });
    }
    
    /// <summary>
    /// ドラゴンの縦１列ブレス(列横幅で見て前後1ｍまで見る）
    /// </summary>
    /// <param name="offsetx">前方座標</param>
    IEnumerator BombLineV(float offsetx)
    {
        // The effect takes its position from ground depth 2 and is shifted offsetx ahead of the
        // dragon, with the same ICE-over-FIRE choice as BombLineH.
        Vector3 effpos = GroundManager.GetPos(0,2);
        effpos.x = _chara._transform.position.x + offsetx;   //  x座標をドラゴンよりも前に出す
        string effName = "Prefab/BtEffect_EN_BreathDark_wd";
        if (Constants.GetEffectFlag(_chara._param.effectFlag, EFFECT_FLAG.FIRE))
        {
            effName = "Prefab/BtEffect_EN_BreathFire_wd";
        }
        if (Constants.GetEffectFlag(_chara._param.effectFlag, EFFECT_FLAG.ICE))
        {
            effName = "Prefab/BtEffect_EN_BreathIce_wd";   //  エネミー＋氷属性
        }
        EffectManager.SetParticleSystem(effName, effpos + GroundManager.GetOffsetEffect(), Vector3.one);
        yield return new WaitForSeconds(0.5f);
        
        int atkVal = (int)(_chara._param.atk * _chara._param.skillparam1);
        List<CharaBehavior> targetList = _battleManager.GetMemberList(eCharaType.PLAYER,true,true,true,false);
        targetList.ForEach( delegate(CharaBehavior target) {
            //  前方の敵
            if (Mathf.Abs(target._transform.position.x - effpos.x) <= 0.75f)
            {
                _chara.Attack(eDamageType.Skill, target, atkVal, 0f, _chara._param.attackFlag);
            }
        });
    }
    
}
