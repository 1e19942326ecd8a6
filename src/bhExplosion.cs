/*
 * Handles a self-destructing unit. CheckEntry starts when any enemy is near: it puts the character
 * in Wait and takes the fuse length from attackSpeed, or 2 seconds if that is negative. Each
 * frame, Execute raises the shake and red tint until the fuse runs out. It then clears them, dims
 * the character, shakes the camera, and damages and marks each near enemy with fire. Finally it
 * starts a trailing fire coroutine, plays a sound and sets its own hp to 0. Interrupted and
 * Terminate clear a shake still running.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using chUtils;

//-------------------------------------------------------------------------
//爆破兵の処理
public class bhExplosion : baseBehavior
{
	/// <summary>
	/// Elapsed fuse time, advanced by the battle delta each frame.
	/// </summary>
	private	float		_shakeTime;
	private	float		_shakeTimeMax;

	public bhExplosion( CharaBehavior chr ) : base( chr )
	{
		mode = eBehaviorMode.Explosion;
	}

	public override bool	CheckEntry()
	{
		//エネミーが近くにいれば、爆発
		CharaBehavior	chara = _chara.GetNearEnemy();
		if( chara )
		{
			_chara.SetState( eCharaState.Wait );

			_shakeTime = 0.0f;
			_shakeTimeMax = _chara._param.attackSpeed;
			if( _shakeTimeMax < 0.0f )
				_shakeTimeMax = 2.0f;

			return true;
		}
		return false;
	}

	public override bool	Execute()
	{
		if( _chara.IsAlive() == false )
			return true;

		//爆発
		_shakeTime += BattleManager.GetDeltaTime();
		if( _shakeTime < _shakeTimeMax )
		{
			// 振動
			CharaMaterial	material = _chara._charaMat;
			// The ratio rises from 0 to 0.5 over the fuse; 1 second into a 2 second fuse gives
			// 0.25.
			float			fWaterPercentage = ( 0.5f * _shakeTime) / _shakeTimeMax;

			material.SetShake( CharaMaterial.eShakeMode.AllTime, 0.0f, fWaterPercentage );
			material.SetAddColor( Color.red * fWaterPercentage );
		}
		else
		{
			// 振動を停止
			CharaMaterial	material = _chara._charaMat;

			material.SetShake( CharaMaterial.eShakeMode.None, 0.0f, 0.0f );
			material.SetAddColor( Color.black );
			// After the blast the base color is dimmed to 30% white.
			material.SetBaseColor( Color.white * 0.3f );

			// 画面を揺らす
			CameraManager.Get().SetShake( 1.0f, 1.0f );

			// 範囲エフェクト＆ダメージ
			_chara._nearEnemyList.ForEach( delegate( Pair<CharaBehavior, float> enemy )
			{
				EffectManager.SetParticleSystem( "Prefab/BtEffect_HT_Normal_Fire",
					enemy.Chara._transform.position + GroundManager.GetOffsetEffect(), Vector3.one );
				// Each near enemy takes Skill damage equal to the raw atk, with attack flag 0.
				_chara.Attack( eDamageType.Skill, enemy.Chara, _chara._param.atk, 0.0f, 0 );
			});
			// The coroutine runs on the character's component, so its effects continue for 0.2
			// seconds after Execute has returned.
			_chara.StartCoroutine( ExecBomb() );

			// ＳＥ
			_sePlayer.PlaySE( "SE_EXPLOSION", _chara._transform.position );

			// 自滅
			_chara._param.hp = 0;

			return true;
		}
		return false;
	}

	public override bool		Interrupted()
	{
		// 嫌いなので振るえるの止める
		CharaMaterial	material = _chara._charaMat;
		// Only the AllTime shake set during the fuse is cleared; any other shake mode is left
		// untouched.
		if( material.GetShakeMode() == CharaMaterial.eShakeMode.AllTime )
		{
			material.SetShake( CharaMaterial.eShakeMode.None, 0.0f, 0.0f );
			material.SetAddColor( Color.black );
		}
		return true;
	}

	public override int			Terminate()
	{
		// 嫌いなので振るえるの止める
		CharaMaterial	material = _chara._charaMat;
		if( material.GetShakeMode() == CharaMaterial.eShakeMode.AllTime )
		{
			material.SetShake( CharaMaterial.eShakeMode.None, 0.0f, 0.0f );
			material.SetAddColor( Color.black );
		}
		return 0;
	}

	/// <summary>
	/// Spawns three fire effects 0.1 seconds apart. The first sits at the character's position plus
	/// the ground effect offset; each later one is 0.7 higher and shifted up to 0.3 sideways from
	/// the one before.
	/// </summary>
	IEnumerator		ExecBomb()
	{
		Vector3	effpos = _chara._transform.position + GroundManager.GetOffsetEffect();
		EffectManager.SetParticleSystem( "Prefab/BtEffect_HT_Normal_Fire", effpos, Vector3.one );
		yield return new WaitForSeconds( 0.1f );
		effpos.x += Random.Range( -0.3f, 0.3f );
		effpos.y += 0.7f;
		EffectManager.SetParticleSystem( "Prefab/BtEffect_HT_Normal_Fire", effpos, Vector3.one );
		yield return new WaitForSeconds( 0.1f );
		effpos.x += Random.Range( -0.3f, 0.3f );
		effpos.y += 0.7f;
		EffectManager.SetParticleSystem( "Prefab/BtEffect_HT_Normal_Fire", effpos, Vector3.one );
	}
}
