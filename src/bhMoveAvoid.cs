/*
 * Brings a character back to column 6 when it has dropped behind and no enemy is near, changing
 * lanes around enemies in the way. Each frame, Execute finds the closest enemy ahead in each of
 * three lanes. If the target lane is blocked, it retargets to an adjacent lane that is empty or
 * whose nearest enemy is more than 0.2 further. When both sides qualify, a coin flip picks. It
 * ends within POSITION_DIFF_THRES of the target.
 */
using UnityEngine;
using System.Collections.Generic;

//-------------------------------------------------------------------------
//前の敵を避けるように移動する
public class bhMoveAvoid : baseBehavior
{
	private	Vector3		_target;

	public bhMoveAvoid( CharaBehavior chr ) :
		base( chr )
	{
		mode = eBehaviorMode.MoveAvoid;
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
			//下がりすぎた時は戻る
			if( _chara.GroundX() < 6 )
			{
				_target = GroundManager.GetPos( 6, _chara.GroundZ() );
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

		//敵リストを取得
		eCharaType	enemyType = ( _chara._type == eCharaType.ENEMY ) ?
			eCharaType.PLAYER : eCharaType.ENEMY;
		List<CharaBehavior>	enemyList = _battleManager.GetMemberList( enemyType, true, true, true, true );

		//目標座標の、Z方向の立ち位置を取得
		int		targetGroundZ = GroundManager.GetGroundZ( _target.z );

		//最寄りの3レーンの敵を探す
		CharaBehavior[]	frontChara = new CharaBehavior[ 3 ];
		float[]	frontLen = new float[ 3 ];
		for( int i = 0; i < 3; i++ )
		{
			frontChara[ i ] = null;
			frontLen[ i ] = 0.0f;
		}
		enemyList.ForEach( delegate( CharaBehavior enemy )
		{
			float	len = enemy._transform.position.x - _chara._transform.position.x;
			// GroundZ indexes the three-element arrays, so it must lie in 0–2.
			int		z = enemy.GroundZ();
			if( len > 0.0f )
			{
				if( ( frontChara[ z ] == null ) || ( frontLen[ z ] > len ) )
				{
					frontChara[ z ] = enemy;
					frontLen[ z ] = len;
				}
			}
		});

		//対象のレーンの敵がいたら、移動
		if( frontChara[ targetGroundZ ] != null )
		{
			//基本は空いているレーンに向かう
			int		moveZ = -1;

			int		selZ;
			selZ = targetGroundZ - 1;
			if( selZ >= 0 )
			{
				if( ( frontChara[ selZ ] == null ) ||
					( frontLen[ selZ ] - 0.2f > frontLen[ targetGroundZ ] ) )
				{
					moveZ = selZ;
				}
			}
			selZ = targetGroundZ + 1;
			if( selZ < 3 )
			{
				if( ( frontChara[ selZ ] == null ) ||
					( frontLen[ selZ ] - 0.2f > frontLen[ targetGroundZ ] ) )
				{
					if( ( moveZ == -1 ) || ( Random.Range( 0, 2 ) == 0 ) )
					{
						moveZ = selZ;
					}
				}
			}

			//空いているレーンがあったら、そのレーンに合流する
			if( moveZ != -1 )
			{
				_target = GroundManager.GetPos( 6, moveZ );
			}
		}
		// Two MoveTo calls run each frame: first toward the target lane at the current x, then
		// toward the target itself. Only the second distance decides whether the behavior ends.
		_chara.MoveTo( new Vector3( _chara._transform.position.x, 0.0f, _target.z ), false );

		//移動して、最寄りの位置まで来たら終了
		if( _chara.MoveTo( _target, false ) < Constants.POSITION_DIFF_THRES )
		{
			return true;
		}
		return false;
	}
}
