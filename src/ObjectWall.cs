/*
 * A timed wall that does no damage. Initialize plays a spawn effect and sets the lifetime;
 * FixedUpdate attaches a child effect after 0.4 seconds of battle time and destroys the object
 * once the lifetime is used up.
 */
using UnityEngine;

public class ObjectWall : MonoBehaviour
{
	private		Transform	_myTransform;
	private		float		_lifeTime;
	private		float		_genObjTime;

	public void Initialize(float time)
	{
		_myTransform = this.transform;
		_lifeTime = time;
		_genObjTime = 0.4f;
		Vector3 pos = _myTransform.position + GroundManager.GetOffsetFieldObject();
		EffectManager.SetParticleSystem("Prefab/BtEffect_SP_EarthWall", pos, Vector3.one);
	}

	void FixedUpdate()
	{
		if(_genObjTime > 0)
		{
			_genObjTime -= BattleManager.GetDeltaTime();
			if(_genObjTime <= 0)
			{
				GameObject efc = (GameObject)Instantiate(Resources.Load("Effect/Prefab/BtEffect_SP_EarthWall_rock"));
				Transform tfm = efc.transform;
				tfm.parent = _myTransform;
				tfm.localPosition = GroundManager.GetOffsetFieldObject();
			}
		}

		_lifeTime -= BattleManager.GetDeltaTime();
		if(_lifeTime <= 0)
		{
			Destroy(gameObject);
		}
	}
}
