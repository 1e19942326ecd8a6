/*
 * A battle behaviour that sends a fighter back to chase opponents that have slipped past it toward
 * its own side. It runs only when no move or live attack order is pending and no opponent is near.
 * It targets the opponent furthest past, walks after it, and ends when an order arrives, an
 * opponent comes into reach, or the target is lost. In the last case it starts the
 * return-to-position timer.
 */
using UnityEngine;
using System.Collections.Generic;

//-------------------------------------------------------------------------
//陣地を守る処理：自分の後ろ（終了ライン側）へ抜けた敵を追いかける
//（プレイヤー近接用、指示が無い時だけ）
public class bhSaveField : baseBehavior
{
	private	CharaBehavior	_target;

	public bhSaveField( CharaBehavior chr ) :
		base( chr )
	{
		mode = eBehaviorMode.SaveField;
	}

	public override bool	CheckEntry()
	{
		if( _battleManager.GetBattleTime() < _chara._walkTime )
		{
			return false;
		}
		//移動指示・攻撃指示があればそちらに任せる（倒した指示対象は残っているので除く）
		if( _chara._isMoveReq || ( ( _chara._enemyTarget != null ) && _chara._enemyTarget.IsAlive() ) )
		{
			return false;
		}
		//敵が近くにいるなら、攻撃に任せる
		if( _chara.GetNearEnemy() != null )
		{
			return false;
		}

		//自分より後ろに抜けた敵のうち、終了ラインに一番近い敵を探す
		_target = null;
		eCharaType	enemyType = ( _chara._type == eCharaType.ENEMY ) ?
			eCharaType.PLAYER : eCharaType.ENEMY;
		// Enemies walk toward +x (the end line), so "behind" a player is the +x side.
		float	back = ( _chara._type == eCharaType.PLAYER ) ? 1.0f : -1.0f;
		float	pass = 0.0f;
		List<CharaBehavior>	memberList =
				_battleManager.GetMemberList( enemyType, true, true, true, true );
		memberList.ForEach( delegate( CharaBehavior target )
		{
			float	dx = ( target._transform.position.x - _chara._transform.position.x ) * back;
			// The largest dx wins, so the opponent furthest past the fighter is chased first. In
			// the example the enemy at x 8 wins.
			if( dx > 0.0f && ( _target == null || dx > pass ) )
			{
				_target = target;
				pass = dx;
			}
		});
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

		//指示が出たら終了
		if( _chara._isMoveReq || ( ( _chara._enemyTarget != null ) && _chara._enemyTarget.IsAlive() ) )
		{
			return true;
		}

		//対象がいなくなったら、しばらくして元の位置に戻る
		if( ( _target == null ) || !_target._isActive || !_target.IsAlive() )
		{
			// Only the target-lost exit restarts the return timer. The order and reach exits leave
			// it unchanged.
			_chara.ResetReturnTime();
			return true;
		}

		//追いかけて、攻撃範囲に入ったら終了（AttackNearへ）
		_chara.MoveTo( _target._transform.position, false );
		if( _chara.GetNearEnemy() != null )
		{
			return true;
		}
		return false;
	}
}
