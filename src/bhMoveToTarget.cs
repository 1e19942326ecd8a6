/*
 * Carries out an explicit move request to _chara._moveTarget. Entry waits for walk time and is
 * blocked by a near enemy unless an avoid request is set; it also updates the return target.
 * Execute follows changes to the move target. When an enemy is near, it ends unless avoiding, or
 * turns to face an enemy within 45° of the path. It clears the avoid flag once no enemies are
 * near. Near the goal, if an ally stands closer to it, it redirects to a free neighbouring grid
 * cell. Arrival clears both requests.
 */
using UnityEngine;
using System.Collections.Generic;
using chUtils;

//-------------------------------------------------------------------------
//敵へ移動するの処理
public class bhMoveToTarget : baseBehavior
{
	/// <summary>
	/// The last move target seen; Execute compares against it to notice a changed order.
	/// </summary>
	private Vector3		_moveTarget;

	public bhMoveToTarget( CharaBehavior chr ) :
		base( chr )
	{
		mode = eBehaviorMode.MoveToTarget;
		_moveTarget = chr._transform.position;
	}

	public override bool	CheckEntry()
	{
		if( _chara._isMoveReq == false )
		{
			return false;
		}
		if( _battleManager.GetBattleTime() < _chara._walkTime )
		{
			return false;
		}
		
		//目的地を設定
		_moveTarget = _chara._moveTarget;
		// 敵は必ず新しい帰還地点をセットして、
		// 自分陣営は帰りの経由地点が前線以下なら、新しい帰還地点をセットする
		if( _chara._type == eCharaType.ENEMY ||
			GroundManager.GetGroundX( _chara._moveTarget.x ) >= 3 )
		{
			_chara._returnTarget = _chara._moveTarget;
		}

		//敵が近くにいるなら、移動できない
		//さらに移動にも回避指示が出ていなければ、移動しない
		if( _chara._isAvoidReq == false && _chara.GetNearEnemy() != null )
		{
			return false;
		}

		_chara.SetState( eCharaState.Walk );
		return true;
	}

	public override bool	Execute()
	{
		if( _chara.IsAlive() == false )
			return true;

		//移動指示が変更された場合
		Vector3		diffPos = _moveTarget - _chara._moveTarget;
		// An sqrMagnitude above 0.01 means the target moved more than 0.1 units.
		if( diffPos.sqrMagnitude > 0.01f )
		{
			_moveTarget = _chara._moveTarget;
		}

		// 敵に攻撃される
		if( _chara.GetNearEnemy() != null )
		{
			// 回避を優先
			if( _chara._isAvoidReq == false )
			{
				// Without an avoid request, a near enemy ends the move.
				return true;
			}

			//敵に攻撃されていたら、その敵の方向へ攻撃仕返す
			Vector3	oldDir = _chara._moveTarget - _chara._transform.position;
			foreach( Pair<CharaBehavior, float>	nearCb in _chara._nearEnemyList ) {
				Vector3	nearDir = nearCb.Chara._transform.position - _chara._transform.position;
				float	dirDif = Vector3.Angle( oldDir, nearDir );
				if( dirDif < 45.0f ) {
					// 回避中止
					_chara._isAvoidReq = false;

					// 自陣営は攻撃仕返す
					if( _chara._type == eCharaType.PLAYER ) {
						_chara._isStateReq = eCharaState.ColliHit;
					}
					_chara._charaMat.SetDirection( ( oldDir.x < 0.0f ) ?
							eCharaType.PLAYER : eCharaType.ENEMY );
					return true;
				}
			}
		}

		//移動してたら止める
		if( _chara._isMoveReq == false )
		{
			// The request may be cleared elsewhere, which stops the walk here.
			return true;
		}

		//近くに敵がいなくなったら、回避処理は終わったものとする
		if( _chara._nearEnemyList.Count == 0 )
		{
			_chara._isAvoidReq = false;
		}

		//目標の座標に移動する
		Vector3	movePos = _chara._moveTarget;
		float	dirLen = _chara.MoveTo( movePos, false );

		//もし、途中で位置が近い味方がいたら、他の座標に移動する
		if( dirLen < 0.6f && _chara._param.moveType != MOVE_TYPE.BOSS )
		{
			List<CharaBehavior> memberList =
					_battleManager.GetMemberList( _chara._type, true, false, true, false );
			foreach( CharaBehavior memberCb in memberList )
			{
				if( memberCb == _chara )
					continue;
				//攻撃モーション中は避けない
				if( memberCb.GetState() == eCharaState.Attack )
					continue;

				float	dist = ( movePos - memberCb._transform.position ).sqrMagnitude;
				// Both sides are squared: the check is true when an ally is closer to the goal
				// than this character, or within POSITION_DIFF_THRES of the goal.
				if( dist < ( dirLen * dirLen ) || dist < Constants.POSITION_DIFF_THRES )
				{
					//XZどちらにそれていくかを決める
					//現在位置は調べないで移動先だけを見る。
					int		movePosX = GroundManager.GetGroundX( movePos.x );
					int		movePosZ = GroundManager.GetGroundZ( movePos.z );
					float	moveLen = 999.0f;
					int		selectPosX = movePosX;
					int		selectPosZ = movePosZ;
					int		checkStartX = movePosX - 1;
					int		checkEndX = movePosX + 1;
					int		checkStartZ = movePosZ - 1;
					int		checkEndZ = movePosZ + 1;

					// Player characters search the fixed block of columns 3–5 and lanes 0–2.
					// Others search the 3×3 cells around the goal cell, clipped to the 6×3 grid.
					if( _chara._type == eCharaType.PLAYER )
					{
						checkStartX = 3;
						checkEndX = 5;
						checkStartZ = 0;
						checkEndZ = 2;
					}

					for( int checkX = checkStartX; checkX <= checkEndX; checkX++ )
					{
						for( int checkZ = checkStartZ; checkZ <= checkEndZ; checkZ++ )
						{
							//現在立っている所は調べない
							if( checkX == movePosX && checkZ == movePosZ )
								continue;
							//レーンの範囲外も調べない
							if( ( checkX < 0 ) || ( 6 <= checkX ) )
								continue;
							if( ( checkZ < 0 ) || ( 3 <= checkZ ) )
								continue;

							Vector3	checkPos = GroundManager.GetPos( checkX, checkZ );
							float	checkLen = ( checkPos - _chara._transform.position ).sqrMagnitude;
							// The chosen cell is the one nearest the current position that has no
							// non-attacking ally within about 0.55 units (0.3 squared). If no cell
							// qualifies, the goal's own cell centre is used.
							if( checkLen < moveLen )
							{
								bool		usePos = true;
								foreach( CharaBehavior nearCb in memberList )
								{
									if( nearCb == _chara )
										continue;
									//攻撃モーション中は避けない
									if( nearCb.GetState() == eCharaState.Attack )
										continue;

									if( nearCb.GroundX() != checkX )
										continue;
									if( nearCb.GroundZ() != checkZ )
										continue;
									float	dist2 = ( checkPos - nearCb._transform.position ).sqrMagnitude;
									if( dist2 < 0.3f )
									{
										usePos = false;
									}
								}
								if( usePos )
								{
									selectPosX = checkX;
									selectPosZ = checkZ;
									moveLen = checkLen;
								}
							}
						}
					}
					_chara._moveTarget = GroundManager.GetPos( selectPosX, selectPosZ );
					// Returning false keeps the behavior running toward the new target next frame;
					// only the first crowding ally triggers this.
					return false;
				}
			}
		}
		// 到達したら終了
		if( dirLen < Constants.POSITION_DIFF_THRES )
		{
			// Arrival clears both the move and avoid requests.
			_chara._isMoveReq = false;
			_chara._isAvoidReq = false;

			// 敵は必ず新しい帰還地点をセットして、
			// 自分陣営は帰りの経由地点が前線以下なら、新しい帰還地点をセットする
			if( _chara._type == eCharaType.ENEMY ||
				GroundManager.GetGroundX( _chara._moveTarget.x ) >= 3 )
			{
				_chara._returnTarget = _chara._moveTarget;
			}
			return true;
		}
		return false;
	}
}
