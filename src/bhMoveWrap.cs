/*
 * A battle behaviour that makes a fighter walk toward the nearest opponent ahead of it when no
 * opponent is near yet. CheckEntry refuses while the walk time has not been reached, a move was
 * ordered, the fighter is berserk, or an opponent is already near. Otherwise it picks a target and
 * sets the Walk state. Execute chases the target each frame and ends when the fighter dies, the
 * target is lost, or an opponent comes into reach.
 */
using UnityEngine;
using System.Collections.Generic;

//-------------------------------------------------------------------------
//hex指定なしでプレイヤーに近づき、後を追って移動する処理
//（エネミー用）
public class bhMoveWrap : baseBehavior
{
	private	CharaBehavior	_target;

	public bhMoveWrap( CharaBehavior chr ) :
		base( chr )
	{
		mode = eBehaviorMode.MoveWrap;
	}

	public override bool	CheckEntry()
	{
		if( _battleManager.GetBattleTime() < _chara._walkTime )
		{
			return false;
		}
		if( _chara._isMoveReq )
		{
			return false;
		}
		// 狂戦士状態は追わない（MoveToPlayerで最奧へ）
		if( _chara._berserk )
		{
			return false;
		}
		//敵が近くにいるなら、攻撃に任せる
		if( _chara.GetNearEnemy() != null )
		{
			return false;
		}

		//前方で一番近い敵を探す
		_target = null;
		float	len = 0.0f;
		eCharaType	enemyType = ( _chara._type == eCharaType.ENEMY ) ?
			eCharaType.PLAYER : eCharaType.ENEMY;
		// Enemies look toward +x and players toward -x. For an enemy at x 0, targets at x 3 and x
		// -2 leave only x 3 as a candidate. An equal x still counts as ahead.
		float	front = ( _chara._type == eCharaType.ENEMY ) ? 1.0f : -1.0f;
		List<CharaBehavior>	memberList =
				_battleManager.GetMemberList( enemyType, true, true, true, true );
		memberList.ForEach( delegate( CharaBehavior target )
		{
			// Only fighters ahead (toward the end line for enemies) are followed.
			if( ( target._transform.position.x - _chara._transform.position.x ) * front >= 0.0f )
			{
				// Squared distances are enough to order the candidates, so no square root is
				// taken.
				float	dist = ( _chara._transform.position - target._transform.position ).sqrMagnitude;
				if( _target == null || dist < len )
				{
					_target = target;
					len = dist;
				}
			}
		});
		// When no opponent is ahead, the behaviour does not start and _target stays null.
		if( _target != null )
		{
			_chara.SetState( eCharaState.Walk );
			return true;
		}
		return false;
	}

	public override bool	Execute()
	{
		if( _chara.IsAlive() == false )
			return true;

		//対象がいなくなったら終了
		if( ( _target == null ) || !_target._isActive || !_target.IsAlive() )
		{
			return true;
		}

		//追いかけて、攻撃範囲に入ったら終了（AttackNearへ）
		_chara.MoveTo( _target._transform.position, false );
		// This ends as soon as an opponent is near, even one other than the target.
		if( _chara.GetNearEnemy() != null )
		{
			return true;
		}
		return false;
	}
}
