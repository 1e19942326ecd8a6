/*
 * Spawns particle effects, sounds and camera actions for a character, tied to the CharaBehavior
 * passed to Initialize, which must run first. Initialize also finds the two weapon transforms on a
 * "human" skeleton and an extra bone on a "dragon" skeleton, and the Attach handlers parent
 * effects to those. Each handler returns at once when no behavior is set. The NoAttr, Fire and Ice
 * variants check the behavior's effect flag and then hand off to the base handler. Effect names
 * may carry a ":skill" suffix, which ConvertSkillName strips and checks against the character's
 * active skill.
 */
using UnityEngine;


public class CharaMotionEvent : MonoBehaviour {
	public	GameObject	_objParent = null;
	public	string		_boneName;

	private	CharaBehavior	_myBehavior;
	
	/// <summary>
	/// These are found by Initialize and stay null for other skeletons; attaching to a null parent
	/// leaves the effect at the scene root.
	/// </summary>
	private	Transform		_transformExtra	= null;
	private	Transform		_transformWeapon = null;
	private	Transform		_transformWeapon2 = null;

	public void Initialize( CharaBehavior behavior, string bone )
	{
		_myBehavior = behavior;
		_boneName = bone;
		if( _boneName == "human" ){
			Transform l_Weapon = transform.FindChild("human:root/human:spine/human:l_arm/human:l_weapon_pos");
			Transform r_Weapon = transform.FindChild("human:root/human:spine/human:r_arm/human:r_weapon_pos");
			// The player uses the right hand as the primary weapon and the enemy the left, with
			// the other hand as the secondary.
			if (_myBehavior._type == eCharaType.PLAYER){
				_transformWeapon = r_Weapon;
				_transformWeapon2 = l_Weapon;
			} else {
				_transformWeapon = l_Weapon;
				_transformWeapon2 = r_Weapon;
			}
		}
		if (_boneName == "dragon")
		{
			_transformExtra = transform.FindChild("dragon:root/dragon:spine/dragon:neck_a/dragon:neck_b/dragon:joe");
		}
	}
	
	void Start() 
	{
	}

	void Update()
	{
	
	}

	void SetEffectAttack()
	{
		if( _myBehavior == null ){
			return;
		}

		JOB_TYPE job = _myBehavior._param.jobType;
		switch( job ){
		case JOB_TYPE.WARRIOR:
		case JOB_TYPE.SHIELD:
			break;
		case JOB_TYPE.ARCHERY:
			break;
		case JOB_TYPE.WIZARD:
			break;
		case JOB_TYPE.HEALER:
			break;
		}
	}

	void SetEffectSkill()
	{
		if( _myBehavior == null ){
			return;
		}

		JOB_TYPE job = _myBehavior._param.jobType;
		switch( job ){
		case JOB_TYPE.WARRIOR:
			break;
		case JOB_TYPE.ARCHERY:
			break;
		case JOB_TYPE.WIZARD:
			break;
		case JOB_TYPE.HEALER:
			break;
		}
	}

	void SetEffectDamage()
	{
		if( _myBehavior == null ){
			return;
		}
	}

	/**
	 * スキル名確認 存在しない場合はfalse
	 */
	private bool ConvertSkillName( ref string effectName ){

		// Worked example: "Name:Skill" becomes "Name", and the method returns false when the
		// behavior's atvSkillID differs from SKILL_TYPE.Skill. A name with no colon, or a colon at
		// index 0, returns true unchanged.
		int splitPos = effectName.IndexOf(":");
		if( splitPos <= 0 ){
			return true;
		}

		string skillName = effectName.Substring(splitPos+1);
		effectName = effectName.Substring(0, splitPos);

		// Enum.Parse throws when the suffix is not a SKILL_TYPE member name.
		if( splitPos > 0 && _myBehavior._param.atvSkillID != (int)System.Enum.Parse( typeof(SKILL_TYPE), skillName) ){
			return false;
		}

		return true;
	}


	void ExecActionEvent()
	{
		if( _myBehavior == null ){
			return;
		}

		// Hands the event to the behavior's own ExecActionEvent.
		_myBehavior.ExecActionEvent();
	}
	void ExecEffect(string effectName)
	{
		if( _myBehavior == null ){
			return;
		}

		if( ! ConvertSkillName(ref effectName) ){
			return;
		}

		// Placed at the character's position plus the ground's effect offset and scaled like its
		// body; the last argument is true when the material's target direction is player-side.
		Vector3 pos = _myBehavior._transform.position + GroundManager.GetOffsetEffect();
		Vector3 scale = _myBehavior._bodyTransform.localScale;
		EffectManager.SetParticleSystem("Prefab/"+effectName, pos, scale, _myBehavior._charaMat.GetDirection() == eCharaType.PLAYER);
	}
	void ExecEffectNoAttr(string effectName)
	{
		if( _myBehavior == null ){
			return;
		}

		// The NoAttr variants run only when no effect flag is set.
		if( _myBehavior._param.effectFlag != 0 ){
			return;
		}

		ExecEffect(effectName);

	}
	void ExecEffectFire(string effectName)
	{
		if( _myBehavior == null ){
			return;
		}

		// The Fire variants run only when the FIRE bit is set, as Constants.GetEffectFlag reads
		// it; the Ice variants check ICE the same way.
		if ( ! Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.FIRE ) ){
			return;
		}

		ExecEffect(effectName);
	}
	void ExecEffectIce(string effectName)
	{
		if( _myBehavior == null ){
			return;
		}

		if ( ! Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.ICE ) ){
			return;
		}
		
		ExecEffect(effectName);
	}
	

	void AttachEffectWeapon(string effectName)
	{
		if( _myBehavior == null ){
			return;
		}

		if( ! ConvertSkillName(ref effectName) ){
			return;
		}

		// The effect is spawned at the origin and then parented to the weapon with a zero local
		// position and rotation, so it follows the bone.
		Transform tr = EffectManager.SetParticleSystem("Prefab/"+effectName, Vector3.zero, Vector3.one);
		tr.parent = _transformWeapon;
		tr.localPosition = Vector3.zero;
		tr.localRotation = Quaternion.identity;
	}
	void AttachEffectWeaponNoAttr(string effectName)
	{
		if( _myBehavior == null ){
			return;
		}

		if( _myBehavior._param.effectFlag != 0 ){
			return;
		}

		AttachEffectWeapon(effectName);
	}
	void AttachEffectWeaponFire(string effectName)
	{
		if( _myBehavior == null ){
			return;
		}

		if ( ! Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.FIRE ) ){
			return;
		}

		AttachEffectWeapon(effectName);
	}
	void AttachEffectWeaponIce(string effectName)
	{
		if( _myBehavior == null ){
			return;
		}

		if ( ! Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.ICE ) ){
			return;
		}

		AttachEffectWeapon(effectName);
	}
	// 武器２
	void AttachEffectWeapon2(string effectName)
	{
		if( _myBehavior == null ){
			return;
		}

		if( ! ConvertSkillName(ref effectName) ){
			return;
		}

		Transform tr = EffectManager.SetParticleSystem("Prefab/"+effectName, Vector3.zero, Vector3.one);
		// The same as AttachEffectWeapon, but on the secondary weapon transform.
		tr.parent = _transformWeapon2;
		tr.localPosition = Vector3.zero;
		tr.localRotation = Quaternion.identity;
	}
	void AttachEffectWeapon2NoAttr(string effectName)
	{
		if( _myBehavior == null ){
			return;
		}

		if( _myBehavior._param.effectFlag != 0 ){
			return;
		}

		AttachEffectWeapon2(effectName);
	}
	void AttachEffectWeapon2Fire(string effectName)
	{
		if( _myBehavior == null ){
			return;
		}

		if ( ! Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.FIRE ) ){
			return;
		}

		AttachEffectWeapon2(effectName);
	}
	void AttachEffectWeapon2Ice(string effectName)
	{
		if( _myBehavior == null ){
			return;
		}

		if ( ! Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.ICE ) ){
			return;
		}

		AttachEffectWeapon2(effectName);
	}

	void AttachEffectExtra(string effectName)
	{
		if( _myBehavior == null ){
			return;
		}

		if( ! ConvertSkillName(ref effectName) ){
			return;
		}

		Transform tr = EffectManager.SetParticleSystem("Prefab/"+effectName, Vector3.zero, Vector3.one);
		// Unlike the weapon handlers, the effect keeps its spawned rotation, reused as its local
		// rotation under the bone.
		Quaternion localRotation = tr.localRotation;
		tr.parent = _transformExtra;
		tr.localPosition = Vector3.zero;
		tr.localRotation = localRotation;
	}
	void AttachEffectExtraNoAttr(string effectName)
	{
		if( _myBehavior == null ){
			return;
		}

		if( _myBehavior._param.effectFlag != 0 ){
			return;
		}

		AttachEffectExtra(effectName);
	}
	void AttachEffectExtraFire(string effectName)
	{
		if( _myBehavior == null ){
			return;
		}

		if ( ! Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.FIRE ) ){
			return;
		}

		AttachEffectExtra(effectName);
	}
	void AttachEffectExtraIce(string effectName)
	{
		if( _myBehavior == null ){
			return;
		}

		if ( ! Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.ICE ) ){
			return;
		}

		AttachEffectExtra(effectName);
	}

	void AttachEffectCenter(string effectName)
	{
		if( _myBehavior == null ){
			return;
		}

		if( ! ConvertSkillName(ref effectName) ){
			return;
		}
		// A fixed world position that does not depend on where the character stands.
		Vector3 pos = new Vector3( 4.5f, 0.0f, 2.25f);
		EffectManager.SetParticleSystem("Prefab/"+effectName, pos, Vector3.one, _myBehavior._charaMat.GetDirection() == eCharaType.PLAYER );
	}
	void AttachEffectCenterNoAttr(string effectName)
	{
		if( _myBehavior == null ){
			return;
		}

		if( _myBehavior._param.effectFlag != 0 ){
			return;
		}

		AttachEffectCenter(effectName);
	}
	void AttachEffectCenterFire(string effectName)
	{
		if( _myBehavior == null ){
			return;
		}

		if ( ! Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.FIRE ) ){
			return;
		}
		
		AttachEffectCenter(effectName);
	}
	void AttachEffectCenterIce(string effectName)
	{
		if( _myBehavior == null ){
			return;
		}

		if ( ! Constants.GetEffectFlag( _myBehavior._param.effectFlag, EFFECT_FLAG.ICE ) ){
			return;
		}

		AttachEffectCenter(effectName);
	}
	
	void ExecShakeCamera(string param)
	{
		if( _myBehavior == null ){
			return;
		}

		// The parameter is ignored; the shake always uses 1.0 and 1.0.
		CameraManager.Get().SetShake(1.0f, 1.0f);
	}

	void ExecSound(string soundName)
	{
		if( _myBehavior == null ){
			return;
		}

		// The sound plays at the character's current position.
		SoundManager.GetSePlayer().PlaySE(soundName, _myBehavior._transform.position, 1.0f, false);
	}

	void ExecResetZoom( string param )
	{
		if( _myBehavior == null ){
			return;
		}
		
		// The parameter is ignored.
		CameraManager.Get().ResetZoom();
	}
}
