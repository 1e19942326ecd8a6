/*
 * Runs a healer's area heal. CheckEntry waits for the action time, then looks among its own side
 * for a member below full hp inside the heal radius. If it finds one, it enters Shot, sets the
 * next action time and starts the animation timer. Execute waits for the animation to end, heals
 * every member below max hp within the radius, and plays a sound.
 */
using UnityEngine;
using System.Collections.Generic;

//-------------------------------------------------------------------------
//回復兵の処理
public class bhHeal : baseBehavior
{
	private	BattleParam.sHealerParam	_healerParam;

	public bhHeal( CharaBehavior chr ) :
		base( chr )
	{
		mode = eBehaviorMode.Heal;
		// The healer parameters are read once, at construction.
		_healerParam = _chara._param.getHealerParam();
	}

	public override bool	CheckEntry()
	{
		if( _battleManager.GetBattleTime() < _chara._actionTime )
		{
			return false;
		}
		//味方のキャラリストを取得
		float	hpRate = 1.0f;
		// Both branches yield the character's own type, so the list holds its allies.
		eCharaType	enemyType = ( _chara._type == eCharaType.PLAYER ) ?
			eCharaType.PLAYER : eCharaType.ENEMY;
		List<CharaBehavior>	memberList =
			_battleManager.GetMemberList( enemyType, true, false, true, false );

		// 回復付与範囲内で瀕死が居るか、調べる
		float radius2 = _healerParam._healRadius * _healerParam._healRadius;
		Vector3 chara_pos = _chara._transform.position;
		foreach( CharaBehavior target in memberList ) {
			float	hp2 = ( float )target._param.hp / ( float )target._param.hpMax;
			if( hpRate > hp2 ) {
				if( ( target._transform.position - chara_pos ).sqrMagnitude <= radius2 ) {
					hpRate = hp2;
					// The loop stops at the first wounded member in range, because only its
					// existence matters; hpRate is therefore not the lowest ratio.
					break;
				}
			}
		}

		//味方のHPが100%以外なら、回復
		if( hpRate < 1.0f )
		{
			_chara.SetState( eCharaState.Shot );

			// 残り濃さ保存
			_chara.SetActionTime( 4.0f * _healerParam._healSpeed );

			// The heal lands when this countdown ends. The next entry waits for the action time
			// set above, 4 × _healSpeed (0.5 gives 2.0).
			_animetionTime = _chara._animState.length;
			return true;
		}
		return false;
	}

	public override bool	Execute()
	{
		if( _chara.IsAlive() == false )
			return true;

		_animetionTime -= BattleManager.GetDeltaTime();
		if( _animetionTime <= 0.0f )
		{
			// 回復値を算出
			int		healVal =
				(int)(
					( ( float )_chara._param.atk * 0.4f * _healerParam._healRate ) +
					( ( float )_chara._param.weaponAtk * 0.3f )
				);
			// 回復フラグは、回復Lv/回復範囲v/回復速度(shot.cs)/回復量(behavior)
			eCharaType	buffType = ( _chara._type == eCharaType.PLAYER ) ?
				eCharaType.PLAYER : eCharaType.ENEMY;
			// The heal amount above is atk×0.4×healRate plus weaponAtk×0.3. For example, atk 100,
			// healRate 1 and weaponAtk 50 give 40 + 15 = 55, truncated to int. The list and
			// positions are read again here, so only members in range now are healed.
			List<CharaBehavior>	memberList =
				_battleManager.GetMemberList( buffType, true, false, true, false );
			float heal_radius2 = _healerParam._healRadius * _healerParam._healRadius;
			Vector3 chara_pos = _chara._transform.position;
			memberList.ForEach( delegate( CharaBehavior target ) {
				// Members at full hp are skipped.
				if( target._param.hp < target._param.hpMax ) {
					if( ( target._transform.position - chara_pos ).sqrMagnitude <= heal_radius2 ) {
						target.Heal( healVal, _healerParam._healFlag, false );
					}
				}
			});

			// ＳＥ
			_sePlayer.PlaySE( "SE_MAGIC_CURE_02", _chara._transform.position );

			return true;
		}
		return false;
	}
}
