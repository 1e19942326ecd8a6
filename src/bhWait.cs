/*
 * Idle behavior. CheckEntry sets the Wait state and always accepts. Execute returns true to leave
 * waiting when the character is dead, still has a live enemy target, or can promote its sub
 * target. A LEFT character also leaves once its return time has passed and it is far from its
 * return point. Otherwise it faces its own side and keeps waiting.
 */
using UnityEngine;

public class bhWait : baseBehavior
{
    public bhWait(CharaBehavior chr)
        : base(chr)
    {
        mode = eBehaviorMode.Wait;
    }

    public override bool CheckEntry()
    {
        _chara.SetState(eCharaState.Wait);
        return true;
    }

    public override bool Execute()
    {
        if (!_chara.IsAlive())
        {
            return true;
        }

        // A dead attack target is dropped and the return timer restarted.
        if (_chara._attackTarget != null && !_chara._attackTarget.IsAlive())
        {
            _chara._attackTarget = null;
            _chara.ResetReturnTime();
        }

        // Target and return checks run only when no enemy is near and no move is pending.
        if (_chara.GetNearEnemy() == null && !_chara._isMoveReq)
        {
            if (_chara._enemyTarget != null && _chara._enemyTarget.IsAlive())
            {
                return true;
            }
            else if (_chara._enemyTarget == null && _chara._enemyTargetSub != null)
            {
                // With no main target, the sub target is promoted and waiting ends.
                _chara._enemyTarget = _chara._enemyTargetSub;
                return true;
            }
            else if(_battleManager.GetBattleTime() > _chara._returnTime && _chara._type == eCharaType.LEFT)
            {
                float dist = (_chara._returnTarget - _chara._transform.position).magnitude;
                // Moves back only when farther from the return point than the threshold, so small
                // offsets do not cause needless walks.
                if (dist > Constants.POSITION_DIFF_RETURN)
                {
                    _chara.RequestMoveTarget(_chara._returnTarget, false);
                    return true;
                }
            }

            _chara._charaMat.SetDirection(_chara._type);
        }

        // 回復・支援系でダメージを受けた場合
        if (_chara._type == eCharaType.LEFT
            && _chara._damagedTarget != null
            && _chara._damagedTarget.IsAlive() 
            && !_chara._isMoveReq
            && _chara._enemyTarget == null
            && _chara._enemyTargetSub == null
            && _chara.GetNearEnemy() == null)
        {
            if (_chara._param.jobType == JOB_TYPE.HEALER || _chara._param.jobType == JOB_TYPE.SHIELD)
            {
                _chara.RequestEnemyTarget(_chara._damagedTarget, false);
            }
        }

        return false;
    }
}
