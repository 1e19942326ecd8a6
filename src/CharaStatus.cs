/*
 * Holds the timed status effects of one CharaBehavior (push, slow, freeze, bone, blind, poison,
 * down, regeneration), plus a shared list of support buffs and hit-count shields, and folds them
 * into the damage math. UpdateParameter does nothing outside the Battle sequence. In battle it
 * counts each timer down, fires poison and regeneration ticks, ages supports, and calls a setter
 * with time 0 when a timer expires so its side effect is undone. A hit runs in this order: the
 * attacker's CalcAttack scales the outgoing damage, then the defender's CalcAttackedPre adjusts
 * damage, flags and rates, then CalcAttackedPost applies push and the statuses named in
 * attackFlag. CalcHeal clears statuses.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharaStatus
{
	/// <summary>
	/// One buff entry. Shields have _shieldNum &gt; 0 and lose one charge per hit, while supports
	/// have _shieldNum 0 and expire when _supportTime runs out. _attackUp is a multiplier where 1
	/// means no change, _guardUp is a flat damage reduction, and _registUp and _flagUp are bit
	/// flags.
	/// </summary>
	private class SupportData
	{
		public float			_attackUp;
		public int				_guardUp;
		public int				_registUp;
		public int				_flagUp;
		public float			_supportTime;
		public int				_shieldNum;
		/// <summary>
		/// Used by SetSupport to find and refresh the entry this character gave earlier; null for
		/// shields.
		/// </summary>
		public CharaBehavior	_supportChara;
	};
	
	/// <summary>
	/// Push speed starts at _pushedPower per second and fades linearly as _pushedTime falls from
	/// _pushedTimeMax to 0.
	/// </summary>
	public float			_pushedPower;
	public float			_pushedTime;
	public float			_pushedTimeMax;
	/// <summary>
	/// While set, the push does not count down and ends only once _wallContact reads false.
	/// </summary>
	public bool				_pushedIgnoreWall;
	public bool				_wallContact;
	/// <summary>
	/// Ability walk speed times _slowRate, also written to the Walk and WalkWarn animation speeds.
	/// </summary>
	public float			_walkRate;
	public float			_slowRate;
	public float			_slowTime;
	public float			_stopTime;
	public float			_boneTime;
	public float			_blindTime;
	public float			_poisonTime;
	public float			_poisonTimeMax;
	/// <summary>
	/// Ticks left; each tick comes after _poisonTimeMax seconds and deals _poisonDamage.
	/// </summary>
	public int				_poisonNum;
	public int				_poisonDamage;
	public float			_downTime;
	/// <summary>
	/// Three-second cadence for Heal abilities; it starts at 0, so the first heal comes on the
	/// first battle update.
	/// </summary>
	public float			_alwaysTime;
	public float			_regenerationTime;
	public float			_regenerationTimeMax;
	public int				_regenerationNum;
	public int				_regenerationValue;
	public int				_regenerationFlag;
	private	List<SupportData>	_supportList;
	private	CharaBehavior		_myBehavior;
	/// <summary>
	/// Lets the buff messages in UpdateParameter show only once.
	/// </summary>
	private	bool				_firstInfo;
	
	public CharaStatus( CharaBehavior parent )
	{
		_myBehavior = parent;
		
		_pushedPower = 0.0f;
		_pushedTime = 0.0f;
		_pushedTimeMax = 0.0f;
		_pushedIgnoreWall = false;
		_wallContact = false;
		
		_walkRate = 1.0f;
		_slowRate = 1.0f;
		_slowTime = 0.0f;
		
		_stopTime = 0.0f;
		_boneTime = 0.0f;
		_blindTime = 0.0f;
		
		_poisonTime = 0.0f;
		_poisonNum = 0;
		_poisonDamage = 0;
		
		_alwaysTime = 0.0f;
		_regenerationTime = 0.0f;
		_regenerationNum = 0;
		_regenerationValue = 0;
		_regenerationFlag = 0;

		_supportList = new List<SupportData>(10);
		
		// Rate 1 and time 0 only sets _walkRate from the ability walk speed and writes it to the
		// animations, so _myBehavior must be assigned before this call.
		SetSlow( 1.0f, 0.0f, 0, true );
		
		_firstInfo = false;
	}
	
	public void	UpdateParameter()
	{
		// Timers do not advance outside the Battle sequence, so effects pause there.
		if( BattleManager.Get().GetBattleSequence() != BattleManager.eBattleSeq.Battle)
		{
			return;
		}
		
		if( 0.0f < _pushedTime )
		{
			// Example: power 6, max 1, time 0.5 gives l = 0.5 and a move of 3 × delta. Players are
			// pushed toward +x and everything else toward -x.
			float l = ( _pushedTime / _pushedTimeMax );
			float m = ( _myBehavior._type == eCharaType.PLAYER ? 1.0f : -1.0f ) * ( _pushedPower ) * l * BattleManager.GetDeltaTime();
			_myBehavior.MoveCore( new Vector3( m, 0, 0 ) );
			
			// A wall-ignoring push keeps full strength ratio and zeroes _pushedTime itself once
			// contact is lost.
			if( true == _pushedIgnoreWall )
			{
				if( false == _wallContact )
				{
					_pushedTime = _pushedPower = 0.0f;
					_pushedIgnoreWall = false;
				}
			}
			else
			{
				if( 0.0f >= ( _pushedTime -= BattleManager.GetDeltaTime() ) )
				{
					_pushedPower = 0.0f;
					_pushedIgnoreWall = false;
				}
			}
		}
		
		// Each expiring timer calls its setter with time 0 to restore walk speed, animation or
		// material.
		if( 0.0f < _slowTime )
		{
			_slowTime -= BattleManager.GetDeltaTime();
			if( _slowTime <= 0.0f )
			{
				SetSlow( 1.0f, 0.0f, 0, true );
			}
		}
		
		if( 0.0f < _stopTime )
		{
			_stopTime -= BattleManager.GetDeltaTime();
			if( _stopTime <= 0.0f )
			{
				SetStop( 0.0f, 0, true );
			}
		}
		
		if( 0.0f < _boneTime )
		{
			_boneTime -= BattleManager.GetDeltaTime();
			if( _boneTime <= 0.0f )
			{
				SetBone( 0.0f, 0, true );
			}
		}
		
		if( 0.0f < _blindTime )
		{
			_blindTime -= BattleManager.GetDeltaTime();
			if( _blindTime <= 0.0f )
			{
				SetBlind( 0.0f, 0, true );
			}
		}
		
		
		// The damage goes through AttackOther with the ISPOISON flag. That flag makes
		// CalcAttackedPre skip defence and the freeze bonus, and keeps CalcAttackedPost from
		// breaking freeze. Example: SetPoison(15, 0.05, 4.2) with hpMax 1000 and no LowStatus
		// ability deals 50 damage every 4.2 s, fifteen times.
		if( 0 < _poisonNum )
		{
			if( 0.0f >= ( _poisonTime -= BattleManager.GetDeltaTime() ) )
			{
				CharaBehavior.AttackOther( eDamageType.Force, _myBehavior, _poisonDamage, 0.0f, Constants.AddAttackFlag( 0, ATTACK_FLAG.ISPOISON ) );
				_poisonTime = _poisonTimeMax;
				_poisonNum --;
			}
		}
		
		// Walks backwards so removals do not shift entries that are still to be visited. Only
		// entries with no shield charges age.
		for( int i = _supportList.Count - 1; i >= 0; i -- )
		{
			if( 0 >= _supportList[i]._shieldNum )
			{
				if( 0.0f >= ( _supportList[i]._supportTime -= BattleManager.GetDeltaTime() ) )
				{
					_supportList.Remove( _supportList[i] );
				}
			}
		}
		
		if( 0.0f >= ( _alwaysTime -= BattleManager.GetDeltaTime() ) )
		{
			_alwaysTime += 3.0f;
			
			// Each Heal ability heals hpMax × param0; for example hpMax 1000 and param0 0.02 heal
			// 20 every 3 s.
			List<skillParameter> skillHealList = _myBehavior._param.GetAbilityList( ABILITY_TYPE.Heal );
			skillHealList.ForEach( (skillParameter skillHeal)=>
			{
				_myBehavior.Heal( (int)( _myBehavior._param.hpMax * skillHeal.param0 ), 0, false );
			});
		}
		
		if( BattleManager.Get().GetBattleSequence() == BattleManager.eBattleSeq.Battle)
		{
			skillParameter skillInvisible = _myBehavior._param.GetAbility( ABILITY_TYPE.Invisible, null );
			if( null != skillInvisible )
			{
				// Hidden only with no nearby enemies, inside the ground's X bounds and alive;
				// otherwise shown.
				if( (0 == _myBehavior._nearEnemyList.Count ) && ( true == GroundManager.isInboundX( _myBehavior._transform.position ) )
					&& ( true == _myBehavior.IsAlive() ) )
				{
					_myBehavior.SetVisible( false );
				}
				else
				{
					_myBehavior.SetVisible( true );
				}
			}
		}

		if( 0 < _regenerationNum )
		{
			// The first heal fires on the next update, because SetRegeneration zeroes the timer.
			if( 0.0f >= ( _regenerationTime -= BattleManager.GetDeltaTime() ) )
			{
				_myBehavior.Heal( _regenerationValue, _regenerationFlag, false );
				_regenerationTime = _regenerationTimeMax;
				_regenerationNum --;
			}
		}

		if( false == _firstInfo )
		{
			_firstInfo = true;
			
			// Reports buffs already active from supports, abilities or chainStoryAtk when battle
			// starts. An ability defence below 1 counts as GuardUp.
			if( ( 1.0f < GetSupportAttack() )
					|| ( 1.0f < _myBehavior._param.GetAbilityAttack( _myBehavior._type, null ) )
					|| ( 1.0f < _myBehavior._param.chainStoryAtk ) ) // 支援、アビリティによる攻撃力アップの警告
			{
				_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.AttackUp, false );
			}
			if( ( 0 < GetSupportGuard() ) || ( 1.0f > _myBehavior._param.GetAbilityDefence( _myBehavior._type, null ) ) )// 支援、アビリティによるガードアップの警告
			{
				_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.GuardUp, false );
			}
			if( ( 0 != GetSupportRegist() ) || ( 0 != GetShieldRegist() ) )// 支援による状態異常耐性の警告
			{
				_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.RegistUp, false );
			}
			if( 0 != GetSupportFlag() ) // 支援による持続攻撃の警告
			{
				_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.WeaponUp, false );
			}
		}
	}
	
	/// <summary>
	/// A resisted down sets _downTime to 0 and does not set _isDownReq. Otherwise the LowStatus
	/// ability scales the duration. Here the gauge message depends only on forceEffect.
	/// </summary>
	public void	SetDown( float time, int resistFlag, bool forceEffect = true )
	{
		if( 0 < time )
		{
			bool	IsResist	= Constants.GetAttackFlag( resistFlag, ATTACK_FLAG.DOWN );
			if( ( true == forceEffect ) )
			{
				_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.Down, IsResist );
			}
			
			if( true != IsResist )
			{
				skillParameter	skillLowStatus	= _myBehavior._param.GetAbility_Param0( ABILITY_TYPE.LowStatus, ATTACK_FLAG.DOWN, false );
				if( null != skillLowStatus )
				{
					time = time * skillLowStatus.param0;
				}
				
				_myBehavior._isDownReq = true;
			}
			else
			{
				time = 0;
			}
		}
		_downTime = time;
	}
	
	/// <summary>
	/// Pattern shared by the status setters: the resist flag is read, the gauge message and effect
	/// show if forced or if the effect is inactive, and LowStatus scales the duration. A resisted
	/// slow forces rate 1 and time 0. The walk rate is always recomputed, which is how time 0
	/// clears the slow. Example: rate 0.5 with an ability walk speed of 1.2 gives _walkRate 0.6.
	/// </summary>
	public void	SetSlow( float rate, float time, int resistFlag, bool forceEffect = true )
	{
		if( 0 < time )
		{
			bool	IsResist	= Constants.GetAttackFlag( resistFlag, ATTACK_FLAG.SLOW );
			if( ( true == forceEffect ) || ( 0 >= _slowTime ) )
			{
				if( true != IsResist )
				{
					Vector3	position = _myBehavior._transform.position + GroundManager.GetOffsetEffect();
					Transform	objSelf	= EffectManager.SetParticleSystem( "Prefab/BtEffect_HT_StatusParalysis", position, _myBehavior._bodyTransform.localScale );
					objSelf.parent = _myBehavior._transform;
				}
				_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.Slow, IsResist );
			}
			
			if( true != IsResist )
			{
				skillParameter	skillLowStatus	= _myBehavior._param.GetAbility_Param0( ABILITY_TYPE.LowStatus, ATTACK_FLAG.SLOW, false );
				if( null != skillLowStatus )
				{
					time = time * skillLowStatus.param0;
				}
			}
			else
			{
				time = 0.0f;
				rate = 1.0f;
			}
		}
		
		_slowRate = rate;
		_slowTime = time;
		_walkRate = _myBehavior._param.GetAbilityWalkSpeed( _myBehavior._type ) * _slowRate;
		_myBehavior._anim[ eCharaState.Walk.ToString() ].speed = _walkRate;
		_myBehavior._anim[ eCharaState.WalkWarn.ToString() ].speed = _walkRate;
	}
	
	/// <summary>
	/// Animation is disabled while _stopTime &gt; 0, freezing the pose.
	/// </summary>
	public void	SetStop( float time, int resistFlag, bool forceEffect = true )
	{
		if( 0 < time )
		{
			bool	IsResist	= Constants.GetAttackFlag( resistFlag, ATTACK_FLAG.FREEZE );
			if( ( true == forceEffect ) || ( 0 >= _stopTime ) )
			{
				_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.Freeze, IsResist );
			}
			
			if( true != IsResist )
			{
				skillParameter	skillLowStatus	= _myBehavior._param.GetAbility_Param0( ABILITY_TYPE.LowStatus, ATTACK_FLAG.FREEZE, false );
				if( null != skillLowStatus )
				{
					time = time * skillLowStatus.param0;
				}
			}
			else
			{
				time = 0.0f;
			}
		}
		
		_stopTime = time;
		_myBehavior._anim.enabled = ( time <= 0.0f );
	}
	
	/// <summary>
	/// Only players take bone. Others return before any change, so their _boneTime stays 0 and the
	/// bone damage changes never apply to them.
	/// </summary>
	public void	SetBone( float time, int resistFlag, bool forceEffect = true )
	{
		if( eCharaType.PLAYER != _myBehavior._type )
		{
			return;
		}
		
		if( 0 < time )
		{
			bool	IsResist	= Constants.GetAttackFlag( resistFlag, ATTACK_FLAG.BONE );
			if( ( true == forceEffect ) || ( 0 >= _boneTime ) )
			{
				_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.Bone, IsResist );
			}
			
			if( true != IsResist )
			{
				skillParameter	skillLowStatus	= _myBehavior._param.GetAbility_Param0( ABILITY_TYPE.LowStatus, ATTACK_FLAG.BONE, false );
				if( null != skillLowStatus )
				{
					time = time * skillLowStatus.param0;
				}
			}
			else
			{
				time = 0.0f;
			}
		}
		
		_boneTime = time;
		_myBehavior._charaMat.SetBone( _boneTime > 0 );
	}
	
	/// <summary>
	/// Material blend rate is 0 while blinded and 1 otherwise.
	/// </summary>
	public void	SetBlind( float time, int resistFlag, bool forceEffect = true )
	{
		if( 0 < time )
		{
			bool	IsResist	= Constants.GetAttackFlag( resistFlag, ATTACK_FLAG.BLIND );
			if( ( true == forceEffect ) || ( 0 >= _blindTime ) )
			{
				_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.Blind, IsResist );
			}
			
			if( true != IsResist )
			{
				skillParameter	skillLowStatus	= _myBehavior._param.GetAbility_Param0( ABILITY_TYPE.LowStatus, ATTACK_FLAG.BLIND, false );
				if( null != skillLowStatus )
				{
					time = time * skillLowStatus.param0;
				}
			}
			else
			{
				time = 0.0f;
			}
		}
		
		_blindTime = time;
		_myBehavior._charaMat.SetBlendRate( _blindTime > 0 ? 0.0f : 1.0f );
	}
	
	/// <summary>
	/// Needs both time and num positive. LowStatus scales the damage rate here, not the duration.
	/// Both timers get time, so the first tick comes one full interval later. The damage is hpMax ×
	/// dmgRate truncated, e.g. 100 × 0.05 = 5.
	/// </summary>
	public void	SetPoison( int num, float dmgRate, float time, int resistFlag, bool forceEffect = true )
	{
		if( ( 0 < time ) && ( 0 < num ) )
		{
			bool	IsResist	= Constants.GetAttackFlag( resistFlag, ATTACK_FLAG.POISON );
			if( ( true == forceEffect ) || ( 0 >= _poisonNum ) )
			{
				if( true != IsResist )
				{
					Vector3	position = _myBehavior._transform.position + GroundManager.GetOffsetEffect();
					Transform	objSelf	= EffectManager.SetParticleSystem( "Prefab/BtEffect_HT_StatusPoison", position, _myBehavior._bodyTransform.localScale );
					objSelf.parent = _myBehavior._transform;
				}
				_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.Poison, IsResist );
			}
			
			if( true != IsResist )
			{
				skillParameter	skillLowStatus	= _myBehavior._param.GetAbility_Param0( ABILITY_TYPE.LowStatus, ATTACK_FLAG.POISON, false );
				if( null != skillLowStatus )
				{
					dmgRate = dmgRate * skillLowStatus.param0;
				}
			}
			else
			{
				time = 0;
				num = 0;
			}
		}
		
		_poisonNum = num;
		_poisonTime = time;
		_poisonTimeMax = time;
		_poisonDamage = (int)(_myBehavior._param.hpMax*dmgRate);
	}

	/// <summary>
	/// Does nothing when supportTime is 0 or less. An entry from the same non-null supportChara is
	/// overwritten in place, and its timer and shield count reset, with no message or effect. A
	/// null or new source adds an entry and shows messages and the power-up effect. Example:
	/// attackRate 0.2 gives ×1.2, and guardRate 0.1 with this character's atk 200 takes 20 off each
	/// hit.
	/// </summary>
	public void SetSupport( CharaBehavior	supportChara,
							float			attackRate,
							float			guardRate,
							int				registFlag,
							int				additionFlag,
							float			supportTime
		)
	{
		if( 0 < supportTime )
		{
			bool		flag = true;
			SupportData	supportData = null;
			foreach( SupportData data in _supportList )
			{
				if( ( null != supportChara ) && ( data._supportChara == supportChara ) )
				{
					supportData = data;
					flag = false;
					break;
				}
			}

			if( null == supportData )
			{
				supportData = new SupportData();
			}

			supportData._attackUp = 1.0f + attackRate;
			supportData._guardUp = (int)(_myBehavior._param.atk * guardRate);
			supportData._registUp = registFlag;
			supportData._flagUp = additionFlag;
			supportData._supportTime = supportTime;
			supportData._shieldNum = 0;
			supportData._supportChara = supportChara;

			if( true == flag )
			{
				_supportList.Add( supportData );
				if( 1.0f < supportData._attackUp ) // 支援による攻撃力アップの警告
				{
					_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.AttackUp, false );
				}
				if( 0 < supportData._guardUp ) // 支援によるガードアップの警告
				{
					_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.GuardUp, false );
				}
				if( 0 < supportData._registUp ) // 支援による状態異常耐性の警告
				{
					_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.RegistUp, false );
				}
				if( 0 < supportData._flagUp ) // 支援による持続攻撃の警告
				{
					_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.WeaponUp, false );
				}

				Vector3	position = _myBehavior._transform.position + GroundManager.GetOffsetEffect();
				Transform	objSelf	= EffectManager.SetParticleSystem( "Prefab/BtEffect_SP_PowerUp", position, _myBehavior._bodyTransform.localScale );
				objSelf.parent = _myBehavior._transform;
			}
		}
	}
	
	/// <summary>
	/// Always adds a new entry. Its _supportTime stays 0, so a shieldCount of 0 or less makes it a
	/// timed support that is dropped on the next battle update.
	/// </summary>
	public void	SetShield( float guardRate, int shieldFlag, int shieldCount )
	{
		SupportData supportData = new SupportData();

		supportData._attackUp = 1.0f;
		supportData._guardUp = (int)(_myBehavior._param.atk * guardRate);
		supportData._registUp = shieldFlag;
		supportData._flagUp = 0;
		supportData._supportChara = null;
		supportData._shieldNum = shieldCount;

		_supportList.Add( supportData );
		
		if( 0 < supportData._guardUp ) // 支援によるガードアップの警告
		{
			_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.GuardUp, false );
		}
		if( 0 < supportData._registUp ) // 支援による状態異常耐性の警告
		{
			_myBehavior._statusGage.SetResultStatus( StatusMessage.eStatusType.RegistUp, false );
		}

		Vector3	position = _myBehavior._transform.position + GroundManager.GetOffsetEffect();
		Transform	objSelf	= EffectManager.SetParticleSystem( "Prefab/BtEffect_SP_BarrierShield", position, _myBehavior._bodyTransform.localScale );
		objSelf.parent = _myBehavior._transform;
	}
	
	/// <summary>
	/// Schedules num heals of val, one every time seconds; num 0 stops it.
	/// </summary>
	public void	SetRegeneration( int num, float time, int val, int flag )
	{
		_regenerationNum = num;
		_regenerationTime = 0.0f;
		_regenerationTimeMax = time;
		_regenerationValue = val;
		_regenerationFlag = flag;
	}
	
	/// <summary>
	/// Clears supports, shields and all timed statuses, restoring speed, animation and material.
	/// Push and down state are left as they are.
	/// </summary>
	public void ResetStatus()
	{
		_supportList.Clear();
		SetSlow( 1.0f, 0.0f, 0, true );
		SetStop( 0.0f, 0, true );
		SetBone( 0.0f, 0, true );
		SetBlind( 0.0f, 0, true );
		SetPoison( 0, 0.0f, 0.0f, 0, true );
		SetRegeneration( 0, 0.0f, 0, 0 );
	}
	
	/// <summary>
	/// Outgoing side. Example: damage 100 with bone and supports of 1.2 and 1.5 becomes 50, then
	/// (int)(50 × 1.8) = 90.
	/// </summary>
	public void	CalcAttack( ref eDamageType damageType, ref int damage, ref int attackFlag )
	{
		if( 0 < _boneTime )
		{
			damage = (int)( damage * 0.5f );
		}
		damage = (int)( damage * GetSupportAttack() );
		attackFlag |= GetSupportFlag();
	}
	
	/// <summary>
	/// Incoming side. The order is: bone ×1.5, then guard subtraction, then shield block and charge
	/// use, then building resistFlag, then element scaling of dmgRate, then defence scaling of
	/// dmgRate2, then the freeze bonus.
	/// </summary>
	public void CalcAttackedPre( ref int damage, ref int attackFlag, ref int resistFlag, ref float dmgRate, ref float dmgRate2, eDamageType damageType )
	{
		if( 0 < _boneTime )
		{
			damage = (int)( damage * 1.5f );
		}
		
		int	iGuard = _myBehavior._param.guardBonus;
		iGuard += GetSupportGuard();
		// Example: damage 30 against a guard of 50 leaves 1. Only a matching shield can bring
		// damage to 0.
		damage = Mathf.Max( damage - iGuard, 1 );
		
		if( 0 != ( GetShieldRegist() & attackFlag ) )
		{
			damage = 0;
		}
		
		// Every shield with charges loses one per hit, whether or not its flags matched. The
		// barrier effect plays once per shield.
		for( int i = _supportList.Count - 1; i >= 0; i -- )
		{
			if( 0 < _supportList[i]._shieldNum )
			{
				_supportList[i]._shieldNum --;
				if( 0 >= _supportList[i]._shieldNum )
				{
					_supportList.Remove( _supportList[i] );
				}
			
				Vector3	position = _myBehavior._transform.position + GroundManager.GetOffsetEffect();
				Transform	objSelf	= EffectManager.SetParticleSystem( "Prefab/BtEffect_SP_BarrierShield", position, _myBehavior._bodyTransform.localScale );
				objSelf.parent = _myBehavior._transform;
			}
		}
		
		// Overwrites the caller's resistFlag. Shield flags are left out here because they act only
		// through the block above.
		resistFlag = GetSupportRegist();
		skillParameter	skillFire	= _myBehavior._param.GetAbility( ABILITY_TYPE.Fire, null );
		skillParameter	skillIce	= _myBehavior._param.GetAbility( ABILITY_TYPE.Ice, null );

		List<skillParameter>	skillList = _myBehavior._param.GetAbilityList( ABILITY_TYPE.ExtraGuard );
		foreach( skillParameter skill in skillList )
		{
			resistFlag = resistFlag | (int)( skill.flag );
		}
		
		if( null != skillFire )
		{
			resistFlag = Constants.AddAttackFlag( resistFlag, ATTACK_FLAG.FIRE );
		}

		if( null != skillIce )
		{
			resistFlag = Constants.AddAttackFlag( resistFlag, ATTACK_FLAG.ICE );
		}

		// Defaults are half damage when resisted and double when weak; the ResistWeakRate
		// ability's param0 and param1 replace them.
		float wResist	= 0.5f;
		float wWeak		= 2.0f;
		
		skillParameter	skillResistWeakRate	= _myBehavior._param.GetAbility_Param0( ABILITY_TYPE.ResistWeakRate, null, false );
		if( null != skillResistWeakRate )
		{
			wResist	= skillResistWeakRate.param0;
		}
		
		skillParameter	skillResistWeakRate2	= _myBehavior._param.GetAbility_Param1( ABILITY_TYPE.ResistWeakRate, null, false );
		if( null != skillResistWeakRate2 )
		{
			wWeak	= skillResistWeakRate2.param1;
		}
		
		// Resistance wins over weakness for the same element. An attack with both fire and ice is
		// scaled twice.
		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.FIRE ) )
		{
			if( Constants.GetAttackFlag( resistFlag, ATTACK_FLAG.FIRE ) ) // 相手の耐性
			{
				dmgRate = dmgRate * wResist;// 耐性補正
			}
			else if( Constants.GetWeakFlag( _myBehavior._param.weakFlag, WEAK_FLAG.FIRE ) ) // 自分の弱点
			{
				dmgRate = dmgRate * wWeak;// 弱点補正
			}
		}
		
		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.ICE ) )
		{
			if( Constants.GetAttackFlag( resistFlag, ATTACK_FLAG.ICE ) ) // 相手の耐性
			{
				dmgRate = dmgRate * wResist;// 耐性補正
			}
			else if( Constants.GetWeakFlag( _myBehavior._param.weakFlag, WEAK_FLAG.ICE ) ) // 相手の弱点
			{
				dmgRate = dmgRate * wWeak;// 弱点補正
			}
		}
		
		// Critical hits and poison ticks skip defence. Physical hits use defphysics and the Resist
		// ability's param0; magic uses defmagic and param1.
		if( ( eDamageType.Critical != damageType ) && ( false == Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.ISPOISON ) ) )
		{
			if( false == Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.ISMAGIC ) )
			{
				dmgRate2 = dmgRate2 * _myBehavior._param.defphysics;
				
				skillParameter	skillResist	= _myBehavior._param.GetAbility_Param0( ABILITY_TYPE.Resist, null, true );
				if( null != skillResist )
				{
					dmgRate2 = dmgRate2 * skillResist.param0;
				}
			}
			else
			{
				dmgRate2 = dmgRate2 * _myBehavior._param.defmagic;
				
				skillParameter	skillResist	= _myBehavior._param.GetAbility_Param1( ABILITY_TYPE.Resist, null, true );
				if( null != skillResist )
				{
					dmgRate2 = dmgRate2 * skillResist.param1;
				}
			}
		}
		
		// 氷付与状態の際は被ダメじゅーまん
		if( ( 0.0f < _stopTime ) && ( false == Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.ISPOISON ) ) )
		{
			// This stacks with the element scaling: a resisted fire hit on a frozen target gives
			// 0.5 × 1.3 = 0.65.
			dmgRate = dmgRate * 1.3f;
		}
	}
	
	/// <summary>
	/// A push needs pushPower &gt; 0, an unlocked skill and no wall-ignoring push in progress. It
	/// restarts with a 1 s duration and requests the DamageL state. Statuses use fixed values: down
	/// 4 s, half speed for 60 s, freeze 10 s, bone 30 s, blind 60 s, poison 15 ticks of 5% hpMax
	/// every 4.2 s.
	/// </summary>
	public void CalcAttackedPost( int damage, float pushPower, int attackFlag, int registFlag, bool lockedSkill )
	{
		if( ( 0 < pushPower ) && ( false == lockedSkill ) && ( false == _pushedIgnoreWall ) )
		{
			_pushedPower = pushPower;
			_pushedTime = _pushedTimeMax = 1.0f;
			_myBehavior._isStateReq = eCharaState.DamageL;
			_myBehavior.SetState( eCharaState.Wait );
			_pushedIgnoreWall = Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.IGNOREWALL );

			skillParameter	skillLowPush	= _myBehavior._param.GetAbility_Param0( ABILITY_TYPE.LowPush, null, true );
			if( null != skillLowPush )
			{
				_pushedPower = _pushedPower * skillLowPush.param0;
			}
		}
		
		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.DOWN ) )
		{
			SetDown( 4.0f, registFlag, true );
		}
		
		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.SLOW ) )
		{
			SetSlow( 0.5f, 60.0f, registFlag, true );
		}
		
		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.FREEZE ) )
		{
			SetStop( 10.0f, registFlag, true );
		}
		else if( false == Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.ISPOISON ) )
		{
			SetStop( 0.0f, 0, true );
		}

		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.BONE ) )
		{
			SetBone( 30.0f, registFlag, true );
		}
		
		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.BLIND ) )
		{
			SetBlind( 60.0f, registFlag, true );
		}
		
		// Comes after the freeze step, so a killing hit re-enables animation even if it also
		// froze.
		if( _myBehavior._param.hp <= 0 )
		{
			SetStop( 0.0f, 0, true );
		}
		
		// Poison is set after the hp check, so even a killing hit can apply it.
		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.POISON ) )
		{
			SetPoison( 15, 0.05f, 4.2f, registFlag, true );
		}
	}
	
	/// <summary>
	/// Clears each status whose flag is set. Down, push and supports are left alone.
	/// </summary>
	public void CalcHeal( int attackFlag )
	{
		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.SLOW ) )
		{
			SetSlow( 1.0f, 0.0f, 0, true );
		}
		
		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.FREEZE ) )
		{
			SetStop( 0.0f, 0, true );
		}
		
		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.BONE ) )
		{
			SetBone( 0.0f, 0, true );
		}
		
		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.BLIND ) )
		{
			SetBlind( 0.0f, 0, true );
		}
		
		if( Constants.GetAttackFlag( attackFlag, ATTACK_FLAG.POISON ) )
		{
			SetPoison( 0, 0.0f, 0.0f, 0, true );
		}
	}
	
	/// <summary>
	/// Product over all entries; shields add 1, and an empty list gives 1.
	/// </summary>
	public float GetSupportAttack()
	{
		float ret = 1.0f;
		
		_supportList.ForEach( (SupportData data)=>
		{
			ret *= data._attackUp;
		});
		
		return	ret;		
	}
	
	/// <summary>
	/// Sum over all entries, shields included.
	/// </summary>
	public int GetSupportGuard()
	{
		int ret = 0;
		
		_supportList.ForEach( (SupportData data)=>
		{
			ret += data._guardUp;
		});
		
		return	ret;		
	}
	
	/// <summary>
	/// ORs only timed supports; shields are excluded.
	/// </summary>
	public int GetSupportRegist()
	{
		int ret = 0;
		
		_supportList.ForEach( (SupportData data)=>
		{
			if( 0 >= data._shieldNum )
			{
				ret |= data._registUp;
			}
		});
		
		return	ret;		
	}
	
	public int GetSupportFlag()
	{
		int ret = 0;
		
		_supportList.ForEach( (SupportData data)=>
		{
			ret |= data._flagUp;
		});
		
		return	ret;		
	}
	
	/// <summary>
	/// ORs flags only from shields with charges left; CalcAttackedPre uses this to block matching
	/// hits.
	/// </summary>
	public int GetShieldRegist()
	{
		int ret = 0;
		
		_supportList.ForEach( (SupportData data)=>
		{
			if( 0 < data._shieldNum )
			{
				ret |= data._registUp;
			}
		});
		
		return	ret;		
	}
	
	
}
