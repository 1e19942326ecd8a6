/*
 * Fires a straight-line shot for a character. CheckEntry starts the shot when the line search
 * finds an opposing target and rolls for a critical. Execute waits out the shot animation, and
 * ExecActionEvent spawns a Bullet that carries the damage. The critical result passes from
 * CheckEntry to the bullet through _dmgType, and _bAttack keeps one entry from spawning two
 * bullets.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using chUtils;

public class bhAttackLine : baseBehavior
{
    private bool _bAttack = false;
    private eDamageType _dmgType;
    
    public bhAttackLine(CharaBehavior chr) : base(chr)
    {
        mode = eBehaviorMode.AttackLine;
    }
    
    public override bool CheckEntry()
    {
        if (_battleManager.GetBattleTime() < _chara._actionTime)
        {
            return false;
        }
        // A blinded character never starts a shot, even once its action time has passed.
        if (_chara._charaStatus._blindTime > 0)
        {
            return false;
        }
        
        // Players search for enemies and enemies for players along a 100-unit line. Enemies pass
        // attackAll to FindLine and players pass includeMultiCount.
        eCharaType toType = _chara._type == eCharaType.PLAYER ? eCharaType.ENEMY : eCharaType.PLAYER;
        
        bool attackAll = _chara._type == eCharaType.ENEMY;
        bool includeMultiCount = _chara._type == eCharaType.PLAYER;

        List<Pair<CharaBehavior, float>> targetList = _battleManager.FindLine(_chara, toType, 100f, attackAll, includeMultiCount);
        if (targetList.Count > 0)
        {
            // A roll below criticalRate makes the shot critical, so a rate of 0.25 gives about one
            // critical in four. The result picks both the SpShot animation and the damage type
            // stored for the bullet.
            if (UnityEngine.Random.Range(0f,1f) < _chara._param.criticalRate)
            {
                _dmgType = eDamageType.Critical;
                _chara.SetState(eCharaState.SpShot);
            }
            else
            {
                _dmgType = eDamageType.Normal;
                _chara.SetState(eCharaState.Shot);
            }
            _chara.ResetActionTime(1f);    // 再使用までのインターバル
            _chara._charaMat.SetDirection(_chara._type);
            _bAttack = false;
            _animetionTime = _chara._animState.length;
            return true;
        }
        return false;
    }

    public override bool Execute()
    {
        if (_chara.IsAlive() == false)
        {
            return true;
        }
        // A dead character ends the behaviour without firing. Otherwise the bullet is spawned only
        // when the animation time runs out.
        _animetionTime -= (BattleManager.GetDeltaTime());
        if (_animetionTime <= 0f)
        {
            ExecActionEvent();      //  ＬＩＮＥ攻撃開始

            return true;
        }
        return false;
    }
    
    public override void ExecActionEvent()
    {
        if (_bAttack == false)
        {
            // Players shoot toward negative x and enemies toward positive x.
            float dirx = _chara._type == eCharaType.PLAYER ? -1f : 1f;
            bool bArrow = true;
            string effectName = "Prefab/BtEffect_NM_Arrow_Nml";

            int atkFlag = _chara._param.attackFlag;
            BattleParam param = _chara._param;

            int effFlag = param.effectFlag;
            // Gel is checked before job type, so a Gel wizard gets the Gel effects and no ISMAGIC
            // flag. Among the Gel flags the first match wins, in the order BLIND, SLOW, POISON,
            // ICE, FIRE. BLIND keeps the default Gel effect.
            if (param.genderType == GENDER_TYPE.Gel)
            {
                bArrow = false;
                effectName = "Prefab/BtEffect_EN_AtkPoison_a";
                if (Constants.GetEffectFlag(effFlag, EFFECT_FLAG.BLIND))
                {
                    effectName = "Prefab/BtEffect_EN_AtkPoison_a";
                }
                else if (Constants.GetEffectFlag(effFlag, EFFECT_FLAG.SLOW))
                {
                    effectName = "Prefab/BtEffect_EN_AtkGreen_a";
                }
                else if(Constants.GetEffectFlag(effFlag, EFFECT_FLAG.POISON))
                {
                    effectName = "Prefab/BtEffect_EN_AtkPurple_a";
                }
                else if (Constants.GetEffectFlag(effFlag, EFFECT_FLAG.ICE))
                {
                    effectName = "Prefab/BtEffect_NM_Magic_Ice";
                }
                else if (Constants.GetEffectFlag(effFlag, EFFECT_FLAG.FIRE))
                {
                    effectName = "Prefab/BtEffect_NM_Magic_Fire";
                }
            }
            else if (param.jobType == JOB_TYPE.WIZARD)
            {
                bArrow = false;
                effectName = "Prefab/BtEffect_NM_Magic_Nml";
                // ICE is checked before FIRE here as well. Only this branch marks the attack with
                // ISMAGIC.
                if (Constants.GetEffectFlag(effFlag, EFFECT_FLAG.ICE))
                {
                    effectName = "Prefab/BtEffect_NM_Magic_Ice";
                }
                else if (Constants.GetEffectFlag(effFlag, EFFECT_FLAG.FIRE))
                {
                    effectName = "Prefab/BtEffect_NM_Magic_Fire";
                }
                atkFlag = Constants.AddAttackFlag(atkFlag, ATTACK_FLAG.ISMAGIC);
            }

            int atk = param.atk;
            // An InFighter ability scales atk by its param1, truncated: 200 × 1.2 gives 240.
            skillParameter ability1 = param.GetAbility_Param1(ABILITY_TYPE.InFighter, null, true);
            if (ability1 != null)
            {
                atk = (int)((float)atk * ability1.param1);
            }
            
            // The bullet gets its own GameObject with the effect loaded from Resources under
            // Effect/. It moves only along x at shotSpeed, with the damage type fixed back in
            // CheckEntry.
            GameObject bulletobj  = new GameObject("bullet");
            GameObject effect = GameObject.Instantiate(Resources.Load("Effect/" + effectName)) as GameObject;
            Bullet bullet = bulletobj.AddComponent<Bullet>();
            bullet.Initialize(effect, _chara, _chara._type, new Vector2(param.shotSpeed * dirx, 0f), atk, atkFlag, _dmgType);
            
            bullet.isArrow = bArrow;

            _bAttack = true;
        }
    }
}
