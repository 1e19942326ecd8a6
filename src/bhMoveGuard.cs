/*
 * When no enemy is near, a non-berserk character charges the closest opposing unit (by squared
 * distance) standing below column 3. A berserk one instead walks back to column 6 of its lane if
 * it is behind it, setting both move and return targets. Execute ends the charge within 1.4 of the
 * target, or when the target is missing or has moved to column 3 or beyond. The berserk return
 * ends on arrival and clears the move request.
 */
using UnityEngine;
using System.Collections.Generic;

//-------------------------------------------------------------------------
//敵に張り付く保護モードの処理
//ほかのモードと違い、ビヘイビアーが終わると警護用キャラの帰還時は戻る
//（立ち往生しているときにも戻る）
public class bhMoveGuard : baseBehavior
{
	private	CharaBehavior	_target;

	public bhMoveGuard( CharaBehavior chr ) :
		base( chr )
	{
		mode = eBehaviorMode.MoveGuard;
	}

	public override bool	CheckEntry()
	{
		if( _battleManager.GetBattleTime() < _chara._walkTime )
		{
			return false;
		}

		//敵が近くにいなければ、警護対象を補足しに行く
		if( _chara.GetNearEnemy() == null )
		{
			//狂戦士状態でなければ、前線の敵を探す
			if( _chara._berserk == false )
			{
				_target = null;
				// len is only read after _target has been set, so its starting value of 0 has no
				// effect.
				float	len = 0.0f;
				eCharaType	enemyType = ( _chara._type == eCharaType.ENEMY ) ?
					eCharaType.PLAYER : eCharaType.ENEMY;
				List<CharaBehavior>	memberList =
						_battleManager.GetMemberList( enemyType, true, true, true, true );
				memberList.ForEach( delegate( CharaBehavior target )
				{
					if( target.GroundX() < 3 )
					{
						float	dist = ( _chara._transform.position - target._transform.position ).sqrMagnitude;
						if( _target == null || dist < len )
						{
							_target = target;
							len = dist;
						}
					}
				});
				if( _target != null )
				{
					_chara.SetState( eCharaState.Walk );
					return true;
				}
			}
			// 最奧に戻る場合
			else if( _chara.GroundX() < 6 )
			{
				// 移動先をセット
				Vector3	target = GroundManager.GetPos( 6, _chara.GroundZ() );
				_chara._moveTarget = target;
				_chara._returnTarget = target;
				_chara.SetState( eCharaState.Walk );
				return true;
			}
		}
		return false;
	}

	public override bool	Execute()
	{
		if( _chara.IsAlive() == false )
			return true;

		//--------------------------
		//とりあえず、敵の方に特攻
		if( _chara._berserk == false )
		{
			// The target is re-checked each frame, because it may leave the front columns during
			// the charge.
			if( ( _target == null ) || ( _target.GroundX() >= 3 ) )
			{
				return true;
			}
			if( _chara.MoveTo( _target._transform.position, false ) < 1.4f )
			{
				return true;
			}
		}
		else
		{
			//移動して、最寄りの位置まで来たら終了
			if( _chara.MoveTo( _chara._moveTarget, false ) < Constants.POSITION_DIFF_THRES )
			{
				// On arrival the move and return targets are pinned to the current position.
				_chara._moveTarget = _chara._transform.position;
				_chara._returnTarget = _chara._transform.position;
				_chara._isMoveReq = false;
				return true;
			}
		}
		return false;
	}
}
