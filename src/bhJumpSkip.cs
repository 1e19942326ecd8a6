/*
 * Dodge jump: once walk time has passed and the character is not already jumping, it jumps when a
 * bullet is flagged near and closer than 3. Execute finishes at once, so the jump proceeds after
 * the behavior ends.
 */
using UnityEngine;

//-------------------------------------------------------------------------
//歩いているときの処理
//（エネミー用）
public class bhJumpSkip : baseBehavior
{
	public bhJumpSkip( CharaBehavior chr ) :
		base( chr )
	{
		mode = eBehaviorMode.JumpSkip;
	}

	public override bool	CheckEntry()
	{
		if( _battleManager.GetBattleTime() < _chara._walkTime )
		{
			return false;
		}
		// エンカウンター中はジャンプしない
		if( _chara.isJump() ) {
			return false;
		}

		// 近くに弾があればジャンプで回避する
		if( _chara._bNearBullet && _chara._fNearBulletLen < 3.0f )
		{
			_chara.setJump( 1.1f, 1.5f );
			return true;
		}
		return false;
	}

	public override bool	Execute()
	{
		return true;
	}
}
