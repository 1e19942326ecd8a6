/*
 * Delivers a melee attack during a jump, with the same target choice and damage as a plain near
 * attack. CheckEntry also refuses while already jumping, and within a randomly re-rolled 1.5 to
 * 4.5 second cooldown since the last finish. After at least one jump, a 10% roll can also refuse,
 * which restarts the cooldown. On entry it starts a jump that usually lands 1.2 units toward its
 * facing. Execute resolves damage when the animation ends, the jump ends, or the character dies.
 * finishTask records the time and counts the jumps.
 */
using UnityEngine;
using chUtils;

//-------------------------------------------------------------------------
//通常攻撃の処理
public class bhJumpAttack : baseBehavior
{
	private bool			_bOnMove;
	private bool			_bAttack;
	private CharaBehavior	_targetChara;
	private eDamageType		_dmgType;
	/// <summary>
	/// Count of finished jumps, incremented in finishTask; only its being nonzero is checked.
	/// </summary>
	private	int				_nJumpNum;
	/// <summary>
	/// The Time.time of the last finish or skipped entry; it starts at 0.
	/// </summary>
	private	float			_fLastAttack_time;

	public bhJumpAttack( CharaBehavior chr ) :
		base( chr )
	{
		mode = eBehaviorMode.JumpAttack;
	}

	public override bool	CheckEntry()
	{
		if( _battleManager.GetBattleTime() < _chara._actionTime )
		{
			return false;
		}
		// エンカウンター中はジャンプ攻撃しない
		if( _chara.isJump() ) {
			return false;
		}
		// 一定時間たったら攻撃する(ジャンプトラップの永久ジャンプ防止)
		if( Time.time - _fLastAttack_time < 1.5f + Random.value * 3 ) {
			// The threshold is re-rolled on each call, between 1.5 and 4.5 seconds of Time.time,
			// not battle time.
			return false;
		}
		// 連続ジャンプを阻止
		if( Random.value < 0.1f && _nJumpNum != 0 ) {
			// Recording the time here means a skipped entry also starts a new cooldown.
			_fLastAttack_time = Time.time;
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

			// ジャンプをセットする位置を算出
			Vector3		targetPos = _chara._transform.position;
			// In 70% of entries the landing point is offset: +1.2 when facing ENEMY, −1.2
			// otherwise, and reversed in 10% of those. Facing ENEMY at x 2 usually lands at 3.2
			// and occasionally at 0.8.
			if( Random.value < 0.7f ) {
				eCharaType		dir = _chara._charaMat.GetDirection();
				float			offset = 0;
				if( dir == eCharaType.ENEMY ) {
					offset = 1.2f;
				} else {
					offset = -1.2f;
				}
				// たまに変な移動
				if( Random.value < 0.1f ) {
					offset *= -1;
				}
				targetPos.x += offset;
			}

			// targetPos is passed by ref, so setJump may change it.
			_chara.setJump( _chara._animState.length, 1.5f, ref targetPos );

			_animetionTime = _chara._animState.length;
			return true;
		}
		return false;
	}

	public override bool	Execute()
	{
		_animetionTime -= BattleManager.GetDeltaTime();
		// There is no early return on death, so damage is still resolved if the character dies or
		// lands before the animation ends.
		if( _animetionTime <= 0.0f || _chara.isJump() == false || _chara.IsAlive() == false )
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
			if( _chara._nearEnemyList.Count > 0 )
			{
				float yOffset = _chara._bodyTransform.position.y;
				if( Constants.GetAttackFlag( param.attackFlag, ATTACK_FLAG.MULTIHIT ) )
				{
					_chara._nearEnemyList.ForEach( delegate( Pair<CharaBehavior, float> target )
					{
						_chara.Attack( _dmgType, target.Chara, atkVal, 0.0f, param.attackFlag  );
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

	//-------------------------------------------------------------------------
	//終了要求
	public override int Terminate()
	{
		// Ending this way does not call finishTask, so neither the cooldown time nor the jump
		// count changes here.
		_onProcess = false;
		return 0;
	}
	//中断要求
	public override bool Interrupted()
	{
		_onProcess = false;
		return true;
	}

	//-------------------------------------------------------------------------
	//ビヘイビア（タスク）を終了を報告する
	public override void	finishTask()
	{
		// Starts the cooldown that CheckEntry checks and counts this jump.
		_fLastAttack_time = Time.time;
		_nJumpNum++;
	}
}
