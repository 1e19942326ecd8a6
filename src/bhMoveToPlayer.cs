/*
 * Returns a character to column 6 of its lane when it has fallen behind and no enemy is near,
 * setting both move and return targets there. Execute walks there and ends on arrival, on death,
 * or when an enemy comes near.
 */
using UnityEngine;

//-------------------------------------------------------------------------
//１体で歩いているときの処理
//（エネミー用）
public class bhMoveToPlayer : baseBehavior
{
	private	Vector3		_target;

	public bhMoveToPlayer( CharaBehavior chr ) :
		base( chr )
	{
		mode = eBehaviorMode.MoveToPlayer;
	}

	public override bool	CheckEntry()
	{
		if( _battleManager.GetBattleTime() < _chara._walkTime )
		{
			return false;
		}
		//敵が近くにいるなら、動かないのでスルー
		CharaBehavior	targetChar = _chara.GetNearEnemy();
		if( targetChar != null )
		{
			return false;
		}

		//下がりすぎた時は戻る
		if( _chara.GroundX() < 6 )
		{
			_target = GroundManager.GetPos( 6, _chara.GroundZ() );
			_chara._moveTarget = _target;
			_chara._returnTarget = _target;
			_chara.SetState( eCharaState.Walk );
			return true;
		}

		return false;
	}

	public override bool	Execute()
	{
		if( _chara.IsAlive() == false )
			return true;

		// 敵近くならスルー
		if( _chara.GetNearEnemy() != null )
		{
			return true;
		}
		// 最奧まで移動
		if( _chara.MoveTo( _target, false ) < Constants.POSITION_DIFF_THRES )
		{
			return true;
		}
		return false;
	}
}
