/*
 * Runs a melee attack for one character. Once the battle clock reaches the character's action
 * time, CheckEntry picks a target in this order: the enemy target checked with 0.6f, then the
 * current attack target, then any near enemy. It then chooses the damage type and animation state,
 * faces the target, pauses movement and starts the animation timer. Execute counts that timer
 * down; when it runs out, it calls ExecActionEvent to deal the damage and restores the saved move
 * request. The fields carry the chosen target and damage type from CheckEntry to ExecActionEvent.
 */
using UnityEngine;
using chUtils;

//-------------------------------------------------------------------------
//通常攻撃の処理
public class bhAttackNear : baseBehavior
{
	/// <summary>
	/// Holds the move request saved at entry; Execute restores it when the attack ends.
	/// </summary>
	private bool			_bOnMove;
	/// <summary>
	/// Makes ExecActionEvent deal damage only once per entry; CheckEntry resets it to false.
	/// </summary>
	private bool			_bAttack;
	private CharaBehavior	_targetChara;
	private eDamageType		_dmgType;

	public bhAttackNear( CharaBehavior chr ) :
		base( chr )
	{
		mode = eBehaviorMode.AttackNear;
	}

	public override bool	CheckEntry()
	{
		if( _battleManager.GetBattleTime() < _chara._actionTime )
		{
			return false;
		}

		//敵ターゲットに近くにいれば、攻撃
		CharaBehavior	targetChar = null;
		if( _chara._enemyTarget != null )
		{
			targetChar = _chara.GetNearEnemy( _chara._enemyTarget, 0.6f );
		}

		//今のターゲットに対して攻撃
		if( _chara._attackTarget != null && targetChar == null )
		{
			targetChar = _chara.GetNearEnemy( _chara._attackTarget );
		}

		if( targetChar == null )
		{
			targetChar = _chara.GetNearEnemy();
		}
		if( targetChar != null )
		{
			// カウンター要求があったら、カウンター攻撃(広域)
			if( _chara._isCounterReq )
			{
				// カウンター攻撃
				_dmgType = eDamageType.Normal;
				_chara.SetState( eCharaState.SpAttack );
			}
			// クリティカル判定
			else if( Random.Range( 0.0f, 1.0f ) < _chara._param.criticalRate )
			{
				// クリティカル攻撃
				_dmgType = eDamageType.Critical;
				// Reached only without a counter request, when Random.Range(0,1) falls below
				// criticalRate. With a rate of 0.25, about one entry in four is critical; counters
				// always use Normal damage.
				_chara.SetState( eCharaState.SpAttack );
			}
			else
			{
				// 通常攻撃
				_dmgType = eDamageType.Normal;
				_chara.SetState( eCharaState.Attack );
			}

			_chara.ResetActionTime( 1.0f );

			//敵の方を見る
			float	dirAxis;
			dirAxis = targetChar._transform.position.x - _chara._transform.position.x;
			// The 0.01 dead zone keeps the current facing when both characters stand at almost the
			// same x. A negative difference means the target is to the left, which selects the
			// PLAYER direction.
			if( Mathf.Abs( dirAxis ) > 0.01f )
			{
				_chara._charaMat.SetDirection(
						( dirAxis < 0.0f ) ? eCharaType.PLAYER : eCharaType.ENEMY );
			}

			//移動中なら、攻撃中だけ移動を止める
			_bOnMove = _chara._isMoveReq;
			_chara._isMoveReq = false;

			_bAttack = false;
			_targetChara = targetChar;

			_chara._attackTarget = targetChar;

			// Execute counts this down, so the damage lands when the attack animation ends.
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
			ExecActionEvent();
			_chara._isMoveReq = _bOnMove;
			return true;
		}
		return false;
	}

	public override void	ExecActionEvent()
	{
		if( _bAttack == false )
		{
			BattleParam		param = _chara._param;
			int				atkVal = param.atk;
			// Archers and wizards hit with a fraction of atk: param0 of the InFighter ability if
			// they have it, otherwise 0.5. For example, atk 100 without the ability gives 50; the
			// int cast truncates.
			if ((param.jobType == JOB_TYPE.ARCHERY) || (param.jobType == JOB_TYPE.WIZARD))
			{
				float abilityParam = 0.5f;
				skillParameter	skillParam = param.GetAbility_Param0(ABILITY_TYPE.InFighter);
				if (skillParam != null)
				{
					abilityParam = skillParam.param0;
				}
				atkVal = (int)((float)atkVal * abilityParam);
			}
			// With an empty near list no damage is dealt, but _bAttack is still set below.
			if( _chara._nearEnemyList.Count > 0 )
			{
				// With MULTIHIT every entry in the near list takes the same atkVal.
				if( Constants.GetAttackFlag( param.attackFlag, ATTACK_FLAG.MULTIHIT ) )
				{
					_chara._nearEnemyList.ForEach( delegate( Pair<CharaBehavior, float> target )
					{
						_chara.Attack( _dmgType, target.Chara, atkVal, 0.0f, param.attackFlag );
					});
				}
				else
				{
					// １ターンに１体しか攻撃を受けないのでターゲットを再選出
					CharaBehavior	targetChar = _chara.GetNearEnemy( _targetChara );
					if( targetChar )
					{
						_chara.Attack( _dmgType, targetChar, atkVal, 0.0f, param.attackFlag );
					}
					else
					{
						_chara.ResetReturnTime();
					}
				}
			}
			_bAttack = true;
		}
	}
}
