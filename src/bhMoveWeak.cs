/*
 * A non-berserk character with no move request that is not attacking looks for the living, active,
 * visible opponent with the lowest hp. If that opponent is in another lane, it walks sideways
 * within its current column to that lane. A berserk character instead goes back to column 6 of its
 * lane when no enemy is near. Execute walks to the move target; on arrival it pins move and return
 * targets to the current position.
 */
using UnityEngine;
using System.Collections.Generic;

//-------------------------------------------------------------------------
//弱い敵を倒しに行く処理
//（エネミー用）
public class bhMoveWeak : baseBehavior
{
	public bhMoveWeak( CharaBehavior chr )
	: base( chr )
	{
		mode = eBehaviorMode.MoveWeak;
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
		// 攻撃中なら何もしない。
		if( _chara.GetState() == eCharaState.Attack )
		{
			return false;
		}

		// 通常のキャラは一番体力の少ない敵を捜す
		if( _chara._berserk == false )
		{
			CharaBehavior	weakChara = null;
			int				weakLife = 0;
			List<CharaBehavior>	allList = _battleManager.GetAllCharaList();
			eCharaType			findType = ( _chara._type == eCharaType.ENEMY ) ?
										eCharaType.PLAYER : eCharaType.ENEMY;
			allList.ForEach( delegate( CharaBehavior chr )
			{
				if( ( chr._type == findType ) && chr._isActive && chr._isVisible && chr.IsAlive() )
				{
					// The strict comparison keeps the first one found on ties.
					if( ( weakChara == null ) || ( weakLife > chr._param.hp ) )
					{
						weakChara = chr;
						weakLife = chr._param.hp;
					}
				}
			});

			//見つかったら移動リクエスト
			if( weakChara && ( weakChara.GroundZ() != _chara.GroundZ() ) )
			{
				// The column stays the same; only the lane changes to match the weakest opponent.
				_chara._moveTarget = GroundManager.GetPos( _chara.GroundX(), weakChara.GroundZ() );
				_chara.SetState( eCharaState.Walk );
				return true;
			}
		}
		// ボスキャラは 近くに敵がおらず敵末端ではないなら、下がる。
		else
		{
			//敵が近くにいるなら、動かないのでスルー
			CharaBehavior	targetChar = _chara.GetNearEnemy();
			if( targetChar != null )
			{
				return false;
			}

			//下がりすぎた時は戻る
			if( _chara.GroundX() < 6 )
			{
				Vector3 target = GroundManager.GetPos( 6, _chara.GroundZ() );
				_chara._moveTarget = target;
				_chara._returnTarget = target;
				_chara.SetState( eCharaState.Walk );
				return true;
			}
		}
		return false;
	}

	public override bool Execute()
	{
		if( _chara.IsAlive() == false )
			return true;

		//指定のレーンに移動
		if( _chara.MoveTo( _chara._moveTarget, false ) < Constants.POSITION_DIFF_THRES )
		{
			_chara._moveTarget = _chara._transform.position;
			_chara._returnTarget = _chara._transform.position;
			return true;
		}
		return false;
	}
}
