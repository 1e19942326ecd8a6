/*
 * When no enemy is near, sends a character to column 6 of its lane. This happens if it is berserk,
 * or if no member in its side's list has a move type other than STOP. Execute walks there and ends
 * on arrival or when an enemy comes near.
 */
using UnityEngine;
using System.Collections.Generic;

//-------------------------------------------------------------------------
//１体で歩いているときの処理
public class bhMoveAlone : baseBehavior
{
	public bhMoveAlone( CharaBehavior chr ) :
		base( chr )
	{
		mode = eBehaviorMode.MoveAlone;
	}

	public override bool	CheckEntry()
	{
		if( _battleManager.GetBattleTime() < _chara._walkTime )
		{
			return false;
		}

		CharaBehavior	targetChar = _chara.GetNearEnemy();
		//敵が近くにいなければ端まで空いている。
		if( targetChar == null )
		{
			//自分のグループメンバーが他にいるか調べる
			bool		alone = true;
			List<CharaBehavior>	memberList =
					_battleManager.GetMemberList( _chara._type, true, false, true, false );
			memberList.ForEach( delegate( CharaBehavior cb )
			{
				if( cb._param.moveType != MOVE_TYPE.STOP )
				{
					alone = false;
				}
			});

			// 最奧に位置する
			if( alone || _chara._berserk )
			{
				_chara._moveTarget = GroundManager.GetPos( 6, _chara.GroundZ() );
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

		// 移動目標に到達するまで移動して終了
		if( _chara.MoveTo( _chara._moveTarget, false ) < Constants.POSITION_DIFF_THRES )
		{
			// On arrival the move target is pinned to the current position.
			_chara._moveTarget = _chara._transform.position;
			return true;
		}

		// 移動中に敵が近くに移動したら終了
		if( _chara.GetNearEnemy() != null )
		{
			return true;
		}
		return false;
	}
}
