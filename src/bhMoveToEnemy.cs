/*
 * Walks toward the assigned enemy target until GetNearEnemy reports it with 0.6f. Entry requires a
 * living target that is not already near. Execute ends if the target is cleared or dies. It also
 * drops the target when another near enemy lies within 45 degrees of the path; it then faces along
 * the path and, for player characters, requests ColliHit.
 */
using UnityEngine;
using chUtils;

//-------------------------------------------------------------------------
//敵に攻撃しに行くの処理
public class bhMoveToEnemy : baseBehavior
{
	public bhMoveToEnemy( CharaBehavior chr ) :
		base( chr )
	{
		mode = eBehaviorMode.MoveToEnemy;
	}

	public override bool	CheckEntry()
	{
		if( _battleManager.GetBattleTime() < _chara._walkTime )
		{
			return false;
		}

		//移動指示があったら、ターゲットに移動する
		if( _chara._enemyTarget && _chara._enemyTarget.IsAlive() &&
			( _chara.GetNearEnemy( _chara._enemyTarget, 0.6f ) == null ) )
		{
			_onProcess = true;
			_chara.SetState( eCharaState.Walk );
			return true;
		}
		return false;
	}

	public override bool	Execute()
	{
		//ターゲットが消えたら
		if( _chara._enemyTarget == null)
		{
			return true;
		}
		//このキャラに近い他の敵が居るばあい、
		if( _chara.GetNearEnemy() != null ) {
			// そいつに攻撃する角度だったら、自分が今居る位置を変える
			Vector3	oldDir = _chara._enemyTarget._transform.position - _chara._transform.position;
			foreach( Pair<CharaBehavior, float>	nearCb in _chara._nearEnemyList ) {
				if( nearCb.Chara != _chara._enemyTarget ) {
					Vector3	nearDir = nearCb.Chara._transform.position - _chara._transform.position;
					float	dirDif = Vector3.Angle( oldDir, nearDir );
					if( dirDif < 45.0f ) {
						// Clearing the target stops later entries from resuming this chase.
						_chara._enemyTarget = null;
						if( _chara._type == eCharaType.PLAYER ) {
							_chara._isStateReq = eCharaState.ColliHit;
						}
						// A negative x means the target lies to the left, which selects PLAYER
						// facing, the same rule the attack behaviors use.
						_chara._charaMat.SetDirection( ( oldDir.x < 0.0f ) ?
								eCharaType.PLAYER : eCharaType.ENEMY );
						return true;
					}
				}
			}
		}

		//目標が死んでいたら待機状態へ
		if( _chara._enemyTarget.IsAlive() == false )
		{
			// A dead target ends the walk and resets the return time.
			_chara.ResetReturnTime();
			return true;
		}

		//走って移動
		_chara.MoveTo( _chara._enemyTarget._transform.position, false );
		//近い敵にたどり着いたら、終了
		if( _chara.GetNearEnemy( _chara._enemyTarget, 0.6f ) != null )
			return true;

		return false;
	}
}
