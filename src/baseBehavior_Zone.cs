/*
 * Special behaviors a character can be switched into. Each is a baseBehavior whose Execute returns
 * true when finished, and only exAppearRight ever does. exAppearRight slides the character in from
 * the right onto the spot it stood on. exResult shows a win or wait pose while easing toward a
 * settable position. exRunAway turns the character away and walks it off.
 */
using UnityEngine;

/// <summary>
/// 右から出現するモード
/// </summary>
public class exAppearRight : baseBehavior
{
    private Vector3 _startPosition;
    private Vector3 _targetPosition;
    private float _appearTime;
    private float _appearTimeMax;

    public exAppearRight(CharaBehavior chr)
        : base(chr)
    {
        mode = eBehaviorMode.exAppearRight;

        _targetPosition = _chara._transform.position;
        // Deeper characters start closer and arrive sooner: at z=3 the start is 1.7 units right of
        // the target and the slide takes 1.0 second.
        _startPosition = new Vector3(_targetPosition.x + 2.0f - 0.1f*_targetPosition.z, _targetPosition.y, _targetPosition.z);
        _appearTimeMax = _appearTime = 1.3f - 0.1f*_targetPosition.z;
        _chara._transform.position = _startPosition;

        _chara.SetState(eCharaState.Walk);
    }

    public override bool Execute()
    {
        _appearTime -= BattleManager.GetDeltaTime();
        float rate = Mathf.Max(_appearTime / _appearTimeMax, 0.0f);
        // Linear blend, with rate running from 1 at the start point to 0 at the target.
        Vector3 pos = _startPosition * rate + _targetPosition * (1.0f - rate);
        _chara._transform.position = pos;
        // Finished once the clamped rate reaches 0, which leaves the character exactly on its
        // target.
        return (rate <= 0.0f);
    }
}

/// <summary>
/// 結果表示モード
/// </summary>
public class exResult : baseBehavior
{
    private Vector3 _startPosition;
    private Vector3 _targetPosition;

    public exResult(CharaBehavior chr)
        : base(chr)
    {
        mode = eBehaviorMode.exResult;

        _startPosition = _chara._transform.position;
        _targetPosition = _startPosition;

        // When the battle ended on time-up the character waits; otherwise it plays the win pose.
        if (_battleManager.IsTimeUp())
        {
            _chara.SetState(eCharaState.Wait);
        }
        else
        {
            _chara.SetState(eCharaState.Win);
        }

        _chara._charaMat.SetDirection(_chara._type);
    }

    public void SetTargetPosition(Vector3 pos)
    {
        _targetPosition = pos;
    }

    public override bool Execute()
    {
        Vector3 pos = _chara._transform.position;
        // Covers 30% of the remaining gap each call, so the character settles on a new target set
        // through SetTargetPosition without overshooting.
        pos += (_targetPosition - pos) * 0.3f;
        _chara._transform.position = pos;
        return false;
    }
}

/// <summary>
/// ゾーン外に逃げるモード
/// </summary>
public class exRunAway : baseBehavior
{
    private Vector3 _startPosition;
    private Vector3 _targetPosition;

    public exRunAway(CharaBehavior chr)
        : base(chr)
    {
        mode = eBehaviorMode.exRunAway;

        _chara.SetState(eCharaState.Walk);
        // Faces opposite to the character's own side, away from the direction it normally fights.
        _chara._charaMat.SetDirection(_chara._type == eCharaType.LEFT ? eCharaType.RIGHT : eCharaType.LEFT);

        // 逃げ移動中は素早いので
        _chara._charaStatus.SetSlow(3.0f, 0.0f, 0, true);
        _chara._charaStatus.SetStop(0.0f, 0, true);
    }

    public override bool Execute()
    {
        // LEFT characters move toward +x and others toward -x along local x, at 5 units per second
        // of battle time.
        float temp = _chara._type == eCharaType.LEFT ? 1.0f : -1.0f;
         _chara._transform.Translate(new Vector3(5.0f * BattleManager.GetDeltaTime() * temp, 0, 0));
        return false;
    }
}
