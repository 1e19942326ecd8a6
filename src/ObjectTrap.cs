/*
 * A timed damage trap that hits whoever stands on its grid cell. Initialize stores the damage and
 * lifetime and plays a spawn effect. FixedUpdate runs on battle time: after 0.4 seconds it
 * attaches a second effect as a child, hits each listed character on the trap's cell once per
 * second, and destroys the object when the lifetime runs out. The cell is taken once in Awake from
 * the spawn position, so moving the object later does not move the damage area.
 */
using UnityEngine;

public class ObjectTrap : MonoBehaviour
{
	private		Transform	_myTransform;
	private		float		_lifeTime;
	private		float		_genObjTime;
	private		float		_counter;
	private		int			_damage;
	private		int			_gridx;
	private		int			_gridz;

	private void Awake()
	{
		_lifeTime = 1.0f;
		// The counter starts at one second, so the first hit lands one second after spawn rather
		// than at once.
		_counter = 1.0f;
		Vector3 pos = this.transform.position;
		_gridx = GroundManager.GetGroundX(pos.x);
		_gridz = GroundManager.GetGroundZ(pos.z);
	}

	public void Initialize(int dmg, float time)
	{
		_myTransform = this.transform;
		_damage = dmg;
		_lifeTime = time;
		_genObjTime = 0.4f;
		Vector3 pos = _myTransform.position + GroundManager.GetOffsetFieldObject();
		EffectManager.SetParticleSystem("Prefab/BtEffect_SP_FireWall", pos, Vector3.one);
	}

	void FixedUpdate()
	{		
		float dt = BattleManager.GetDeltaTime();
		if(_genObjTime > 0)
		{
			_genObjTime -= dt;
			if(_genObjTime <= 0)
			{
				GameObject efc = (GameObject)Instantiate(Resources.Load("Effect/Prefab/BtEffect_SP_FireWall_fire"));
				Transform tfm = efc.transform;
				tfm.parent = _myTransform;
				tfm.localPosition = GroundManager.GetOffsetFieldObject();
			}
		}
		_counter -= dt;
		if(_counter <= 0)
		{
			// Adding one instead of resetting keeps any overshoot, e.g. -0.02 becomes 0.98, so the
			// hits stay one second apart.
			_counter++;
		
			System.Collections.Generic.List<CharaBehavior>		chrs = BattleManager.Get().GetMemberList(eCharaType.ALL, true, false, true, false);
			chrs.ForEach(
				delegate(CharaBehavior chr)
				{
					if((_gridx == chr.GroundX()) && (_gridz == chr.GroundZ()))
					{
						CharaBehavior.AttackOther(eDamageType.Skill, chr, _damage, 0.0f, 1);
					}
				}
			);
		}

		_lifeTime -= dt;
		if(_lifeTime <= 0)
		{
			Destroy(gameObject);
		}
	}
}
