/*
 * A battle behaviour for shooters that moves a fighter to another lane when no target can be shot
 * in its current one. CheckEntry skips if the walk time has not been reached, a move is ordered,
 * an opponent is near, or FindLine already reports a target in this lane. Otherwise it chooses the
 * best lane among opponents on the shooting side and sets a destination at the current x on that
 * lane. Execute walks there and, on arrival, stores the spot as the fighter's move and return
 * targets.
 */
using UnityEngine;
using System.Collections.Generic;
using chUtils;

//-------------------------------------------------------------------------
//射撃対象のいるレーンを探して移動する処理
//（同じレーンに対象がいればAttackLineに任せる）
public class bhSearchLine : baseBehavior
{
	private	Vector3		_target;

	public bhSearchLine( CharaBehavior chr ) :
		base( chr )
	{
		mode = eBehaviorMode.SearchLine;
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
		//敵が近くにいるなら、動かない
		if( _chara.GetNearEnemy() != null )
		{
			return false;
		}

		// The same search as bhAttackLine: enemies shoot toward +x, players toward -x.
		eCharaType	toType = ( _chara._type == eCharaType.PLAYER ) ? eCharaType.ENEMY : eCharaType.PLAYER;
		bool		checkRight = ( _chara._type == eCharaType.ENEMY );
		// Enemies consider opponents at dx of 0 or more, and players consider those at dx of 0 or
		// less.
		bool		checkLeft = ( _chara._type == eCharaType.PLAYER );

		//今のレーンで狙えるなら探さない
		List<Pair<CharaBehavior, float>>	lineList = _battleManager.FindLine( _chara, toType, 100f, checkRight, checkLeft );
		if( lineList.Count > 0 )
		{
			return false;
		}

		//狙える対象のいる、一番近いレーンを探す
		int		myZ = _chara.GroundZ();
		// -1 marks that no lane has been found yet, and the check below relies on lanes being 0 or
		// higher.
		int		lineZ = -1;
		float	len = 0.0f;
		List<CharaBehavior>	memberList = _battleManager.GetMemberList( toType, true, true, true, true );
		memberList.ForEach( delegate( CharaBehavior target )
		{
			float	dx = target._transform.position.x - _chara._transform.position.x;
			if( ( !checkRight && dx > 0.0f ) || ( !checkLeft && dx < 0.0f ) )
			{
				return;
			}
			int		z = target.GroundZ();
			if( z == myZ )
			{
				return;
			}
			// Nearest lane first, then the nearest target on it.
			float	dist = Mathf.Abs( z - myZ ) * 100.0f + Mathf.Abs( dx );
			if( lineZ < 0 || dist < len )
			{
				lineZ = z;
				len = dist;
			}
		});

		if( lineZ >= 0 )
		{
			// Only z changes. The fighter keeps its x and moves straight across to the chosen
			// lane.
			_target = new Vector3( _chara._transform.position.x, 0.0f, GroundManager.GetPos( 0, lineZ ).z );
			_chara.SetState( eCharaState.Walk );
			return true;
		}
		return false;
	}

	public override bool	Execute()
	{
		if( _chara.IsAlive() == false )
			return true;

		//敵が近づいたら終了
		if( _chara.GetNearEnemy() != null )
		{
			return true;
		}

		//レーンを移動して、着いたら終了
		if( _chara.MoveTo( _target, false ) < Constants.POSITION_DIFF_THRES )
		{
			_chara._moveTarget = _chara._transform.position;
			_chara._returnTarget = _chara._transform.position;
			return true;
		}
		return false;
	}
}
