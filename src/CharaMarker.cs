/*
 * Gives a character a ground marker and draws attack and skill range markers around it. Awake
 * spawns the marker prefab, parents it to the character and tints it by job; Start lifts it to a
 * height set by the character's index. SetBlink turns on a pulse that Update runs each frame, and
 * SetVisible hides the marker after restoring it. DispJobRange and DispSkillRange first call
 * ClearRangeMark, then spawn new objects tagged "RangeMark". Grid-placed skill markers are kept in
 * a static reference so DispSkillRange_Update can move them until ClearRangeMark clears it.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharaMarker : MonoBehaviour {
	private const float _blinkTime = 0.5f;
	private const float _scaleTime = 0.2f;

	/// <summary>
	/// Sibling CharaBehavior found in Awake; its transform parents the marker and its _param picks
	/// the color and ranges.
	/// </summary>
	private CharaBehavior _myBehavior = null;

	private Transform _markerTransform = null;
	private Material _markerMaterial = null;
	/// <summary>
	/// Job-specific tint that every blink frame is computed from and that SetBlink(false) restores.
	/// </summary>
	private Color _baseColor;
	private Vector3 _baseScale;
	/// <summary>
	/// Seconds left in the current blink phase: values above _blinkTime are the scale-in phase,
	/// values from 0 to _blinkTime are the pulse.
	/// </summary>
	private float _blinkCounter = 0;
	private bool _blinkFlag = false;
	/// <summary>
	/// Shared by all instances, so it holds at most one skill marker at a time. It is set only by
	/// the single-marker skill branches, and ClearRangeMark resets it.
	/// </summary>
	private static Transform s_skillRangeMarker;
	void Awake () {
		_myBehavior = GetComponent<CharaBehavior>();

		Vector3 pos = transform.position;
		GameObject markerObj = Instantiate(Resources.Load ("Effect/Prefab/eff_framemarker"), pos, Quaternion.identity) as GameObject;
		_markerTransform = markerObj.transform;
		// Parented to the character so the marker follows it without any per-frame position code.
		_markerTransform.parent = _myBehavior._transform;
		_markerMaterial = markerObj.renderer.material;
		// Default tint for a job type that the switch below does not list.
		_baseColor = new Color(1, 0, 0, 1);
		_baseScale = _markerTransform.localScale;
		switch(_myBehavior._param.jobType){
		case JOB_TYPE.WARRIOR:
			_baseColor = new Color(0.902f,0.176f,0.176f,1.0f);
			break;
		case JOB_TYPE.ARCHERY:
			_baseColor = new Color(0.804f,0.725f,0.118f,1.0f);
			break;
		case JOB_TYPE.WIZARD:
			_baseColor = new Color(0.588f,0.275f,0.843f,1.0f);
			break;
		case JOB_TYPE.HEALER:
			_baseColor = new Color(0.255f,1.0f,0.255f,1.0f);
			break;
		case JOB_TYPE.SHIELD:
			_baseColor = new Color(0.0f,0.176f,1.0f,1.0f);
			break;
		}
		_markerMaterial.color = _baseColor;
	}
	
	/// <summary>
	/// Each character's marker sits 0.01 higher than the one before it, for example index 0 at
	/// y=0.01 and index 2 at y=0.03, so overlapping markers do not share one height.
	/// </summary>
	public virtual void Start () {
		_blinkCounter = 0;
		_blinkFlag = false;
		
		Vector3 pos = _markerTransform.position;
		pos.y = 0.01f * (_myBehavior._index + 1);
		_markerTransform.position = pos;
	}
	
	public void Update () {
		//ライン点滅
		if(_blinkFlag){
			// After SetBlink(true) the counter starts at 0.7. While it is above 0.5, scalerate
			// falls from 1 to 0 and the scale shrinks from 4x to 1x; at counter 0.6 the rate is
			// 0.5, giving 2.5x.
			if((_blinkCounter -= Time.deltaTime) > 0){
				if(_blinkCounter > _blinkTime){
					float scalerate = (_blinkCounter - _blinkTime) / _scaleTime;
					_markerTransform.localScale = _baseScale * (1.0f + scalerate * 3.0f);
				}else{
					// Sine over the pulse: 0 at counter 0.5, 1 at 0.25, 0 again near 0. The color
					// brightens by up to half of white and the scale dips by up to 10%.
					float colorrate = Mathf.Sin(_blinkCounter / _blinkTime * Mathf.PI);
					_markerMaterial.color = _baseColor + Color.white * colorrate * 0.5f;
					_markerTransform.localScale = _baseScale * (1.0f - colorrate * 0.1f);
					
				}
			}
			else {
				// Restarts only the pulse phase, so the scale-in plays once per SetBlink(true) and
				// the pulse repeats until blinking is turned off. Color and scale are not updated
				// on this frame.
				_blinkCounter = _blinkTime;
			}
		}
	}

	public void SetBlink(bool flag){
		_blinkFlag = flag;
		if(_blinkFlag){
			_blinkCounter = _blinkTime + 0.2f;
		}
		else {
			_blinkCounter = 0;
			_markerMaterial.color = _baseColor;
			_markerTransform.localScale = _baseScale;
		}
	}

	public void SetVisible(bool flag){
		// Stops the blink first, so a hidden marker comes back at its base color and scale.
		SetBlink(false);
		_markerTransform.gameObject.SetActive(flag);
	}

	public void DispJobRange(Vector3 pos, GameObject ResourceSquare, GameObject ResourceCircle, bool snapGrid, float time){
		//同名を消す
		ClearRangeMark();
		Vector3 wpos = Vector3.zero;
		Transform parentTransform = _myBehavior._transform;
		// With snapping, pos is turned into a grid cell and back into that cell's world position.
		// The marker is left unparented, so localPosition acts as a world position. Without
		// snapping, pos is ignored and the marker sits at the character's origin.
		if(snapGrid){
			int x = GroundManager.GetGroundX(pos.x);
			int z = GroundManager.GetGroundZ(pos.z);
			wpos = GroundManager.GetPos(x, z);
			parentTransform = null;
		}

		switch(_myBehavior._param.jobType){
		case JOB_TYPE.WARRIOR:
		case JOB_TYPE.SHIELD:
			float targetRadius = Constants.WARRIOR_RADIUS;
			GameObject rangeCircle = Instantiate (ResourceCircle) as GameObject;
			Transform transCircle = rangeCircle.transform;
			transCircle.parent = parentTransform;
			transCircle.localPosition = wpos;
			// The scale is the diameter, so the circle spans twice the radius on x and z. A y of 0
			// flattens it onto the ground.
			transCircle.localScale = new Vector3(targetRadius * 2, 0, targetRadius * 2);
			rangeCircle.renderer.material.color = new Color(0.54f,0.08f,0.08f, 0.8f);
			rangeCircle.tag = "RangeMark";
			// With a time of zero or less, the marker stays until the next ClearRangeMark.
			if(time > 0){
				rangeCircle.animation.Play ("grid_fadeout");
				Destroy (rangeCircle, time);
			}
			break;
		case JOB_TYPE.ARCHERY:
		case JOB_TYPE.WIZARD:
			GameObject rangeBox = Instantiate (ResourceSquare) as GameObject;
			Transform transBox = rangeBox.transform;
			transBox.parent = parentTransform;
			// Box 9 long and 1.5 wide, centered 3.75 toward -x, so it runs from wpos.x-8.25 to
			// wpos.x+0.75.
			transBox.localPosition = new Vector3(wpos.x - 3.75f, wpos.y, wpos.z);
			transBox.localScale = new Vector3(9.0f, 0, 1.5f);
			rangeBox.renderer.material.color = new Color(0.54f,0.08f,0.08f, 0.8f);
			rangeBox.tag = "RangeMark";
			if(time > 0){
				rangeBox.animation.Play ("grid_fadeout");
				Destroy (rangeBox, time);
			}
			break;
		case JOB_TYPE.HEALER:
			GameObject damageRange = Instantiate(ResourceCircle) as GameObject;
			if(damageRange != null){
				// The healer circle uses the healer-specific heal radius rather than a constant.
				BattleParam.sHealerParam healerParam = _myBehavior._param.getHealerParam();
				float healRadius = healerParam._healRadius;
				Transform transRange = damageRange.transform;
				transRange.parent = parentTransform;
				transRange.localPosition = wpos;
				transRange.localScale = new Vector3(healRadius * 2, 0, healRadius * 2);
				damageRange.renderer.material.color = new Color(0.0f,0.17f,0.0f, 0.8f);
				damageRange.tag = "RangeMark";
				if(time > 0){
					damageRange.animation.Play ("grid_fadeout");
					Destroy (damageRange, time);
				}
			}
			break;
		}
	}

	//スキルの予測範囲を表示
	public void DispSkillRange(GameObject ResourceSquare, GameObject ResourceCircle){
		//同名を消す
		ClearRangeMark();
		BattleParam pb = _myBehavior._param;
		Transform rangeTransform = null;
		// The active skill ID is cast straight to SKILL_TYPE. IDs with no case below draw nothing,
		// but existing markers are still cleared.
		switch((SKILL_TYPE)pb.atvSkillID){
		case SKILL_TYPE.ATTACK_NORMAL:			//単体ダメージ
		case SKILL_TYPE.ATTACK_REPEAT:
			GameObject markerR1 = Instantiate (ResourceCircle) as GameObject;
			rangeTransform = markerR1.transform;
			rangeTransform.parent = _myBehavior._transform;
			rangeTransform.localPosition = Vector3.zero;
			rangeTransform.localScale = new Vector3(pb.attackRadius * 2, 0, pb.attackRadius * 2);
			markerR1.renderer.material.color = new Color(0.54f,0.08f,0.08f, 0.5f);
			markerR1.tag = "RangeMark";
			s_skillRangeMarker = rangeTransform;
			break;
		case SKILL_TYPE.ATTACK_DASH:			//単体ダッシュダメージ
			GameObject markerR2 = Instantiate (ResourceSquare) as GameObject;
			rangeTransform = markerR2.transform;
			rangeTransform.parent = _myBehavior._transform;
			// The box length is skillparam2+1.5 and its center is half of that toward -x, so it
			// runs from the character's origin backward. For skillparam2=3 the length is 4.5,
			// centered at -2.25, covering -4.5 to 0.
			rangeTransform.localPosition = new Vector3(-(pb.skillparam2 + 1.5f) * 0.5f, 0, 0);
			rangeTransform.localScale = new Vector3((pb.skillparam2 + 1.5f), 0, 1.5f);
			markerR2.renderer.material.color = new Color(0.54f,0.08f,0.08f, 0.5f);
			markerR2.tag = "RangeMark";
			s_skillRangeMarker = rangeTransform;
			break;
		case SKILL_TYPE.ATTACK_AREA:			//範囲型ダメージ
		case SKILL_TYPE.DAMAGED_ATTACK:
			GameObject markerR3 = Instantiate (ResourceCircle) as GameObject;
			rangeTransform = markerR3.transform;
			rangeTransform.parent = _myBehavior._transform;
			rangeTransform.localPosition = Vector3.zero;
			rangeTransform.localScale = new Vector3(pb.skillparam2 * 2, 0, pb.skillparam2 * 2);
			markerR3.renderer.material.color = new Color(0.54f,0.08f,0.08f, 0.5f);
			markerR3.tag = "RangeMark";
			s_skillRangeMarker = rangeTransform;
			break;
		case SKILL_TYPE.SHOOT_NORMAL:			//貫通弾
		case SKILL_TYPE.SHOOT_BACK:
		case SKILL_TYPE.DAMAGED_SHOOT:
			GameObject markerR4 = Instantiate (ResourceSquare) as GameObject;
			rangeTransform = markerR4.transform;
			rangeTransform.parent = _myBehavior._transform;
			rangeTransform.localPosition = new Vector3(-3.75f, 0, 0);
			rangeTransform.localScale = new Vector3(9.0f, 0, 1.5f);
			markerR4.renderer.material.color = new Color(0.54f,0.08f,0.08f, 0.5f);
			markerR4.tag = "RangeMark";
			s_skillRangeMarker = rangeTransform;
			break;
		case SKILL_TYPE.HEAL_ALL:				//味方全回復
		case SKILL_TYPE.SUPPORT_ALL:
		case SKILL_TYPE.SHIELD_ALL:
		case SKILL_TYPE.LOCKED_SUPPORT:
		case SKILL_TYPE.ADDITION_ALL:
		case SKILL_TYPE.REGENERATION_ALL:
			// One circle is placed under each returned player member. s_skillRangeMarker is not
			// set here, so DispSkillRange_Update does not track these markers.
			List<CharaBehavior> targets = BattleManager.Get().GetMemberList(eCharaType.PLAYER,true,false,true,false);
			{
				Color col = new Color(0.0f,0.5f,0.0f,0.8f);
				Vector3 vec_scale = new Vector3(1.5f, 0, 1.5f);
				targets.ForEach(chr =>{
					GameObject markerS1 = Instantiate (ResourceCircle) as GameObject;
					rangeTransform = markerS1.transform;
					rangeTransform.parent = chr.gameObject.transform;
					rangeTransform.localPosition = Vector3.zero;
					rangeTransform.localScale = vec_scale;
					markerS1.renderer.material.color = col;
					markerS1.tag = "RangeMark";
				});
			}
			break;
		case SKILL_TYPE.HEAL_OWN:				//自身回復
		case SKILL_TYPE.SUPPORT_OWN:
		case SKILL_TYPE.SHIELD_OWN:
		case SKILL_TYPE.DAMAGED_SUPPORT:
		case SKILL_TYPE.ADDITION_OWN:
			GameObject markerS2 = Instantiate (ResourceCircle) as GameObject;
			rangeTransform = markerS2.transform;
			rangeTransform.parent = _myBehavior._transform;
			rangeTransform.localPosition = Vector3.zero;
			rangeTransform.localScale = new Vector3(1.5f, 0, 1.5f);
			markerS2.renderer.material.color = new Color(0.0f,0.5f,0.0f,0.8f);
			markerS2.tag = "RangeMark";
			s_skillRangeMarker = rangeTransform;
			break;
		case SKILL_TYPE.ATTACK_FRONT:			//前方攻撃
			GameObject markerS3 = Instantiate (ResourceSquare) as GameObject;
			rangeTransform = markerS3.transform;
			rangeTransform.parent = _myBehavior._transform;
			// Box skillparam2 long and skillparam3 wide, extending toward -x from the character's
			// origin, just like the dash box.
			rangeTransform.localPosition = new Vector3(-pb.skillparam2 * 0.5f, 0, 0);
			rangeTransform.localScale = new Vector3(pb.skillparam2, 0, pb.skillparam3);
			markerS3.renderer.material.color = new Color(0.54f,0.08f,0.08f,0.5f);
			markerS3.tag = "RangeMark";
			s_skillRangeMarker = rangeTransform;
			break;
		case SKILL_TYPE.ATTACK_ALL:				//味方後方全体攻撃
		case SKILL_TYPE.SHOOT_RANDOM:
			GameObject markerS4 = Instantiate (ResourceSquare) as GameObject;
			rangeTransform = markerS4.transform;
			// No parent is set, so this box sits at fixed world coordinates, not relative to the
			// character.
			rangeTransform.localPosition = new Vector3(3.75f, 0, 2.25f);
			rangeTransform.localScale = new Vector3(10.5f, 0, 4.5f);
			markerS4.renderer.material.color = new Color(0.54f,0.08f,0.08f, 0.5f);
			markerS4.tag = "RangeMark";
			s_skillRangeMarker = rangeTransform;
			break;
		case SKILL_TYPE.LOCKED_CURSE:		//ロックダウン・呪縛
			List<CharaBehavior> targetsB = BattleManager.Get().GetMemberList(eCharaType.ENEMY,true,false,true,false);
			{
				Color col = new Color(0.54f,0.08f,0.08f,0.5f);
				Vector3 vec_scale = new Vector3(1.5f, 0, 1.5f);
				targetsB.ForEach(chr =>{
					GameObject markerS1 = Instantiate (ResourceCircle) as GameObject;
					rangeTransform = markerS1.transform;
					rangeTransform.parent = chr.gameObject.transform;
					rangeTransform.localPosition = Vector3.zero;
					rangeTransform.localScale = vec_scale;
					markerS1.renderer.material.color = col;
					markerS1.tag = "RangeMark";
				});
			}
			break;
		case SKILL_TYPE.CREATE_TRAP:			//トラップ生成
		case SKILL_TYPE.CREATE_WALL:			//壁生成
			// The target is the grid cell one step toward -x from the character's cell. Its world
			// position is set directly and stored statically so it can be moved later.
			int gridX = _myBehavior.GroundX() - 1;
			int gridZ = _myBehavior.GroundZ();
			Vector3 gridPos = GroundManager.GetPos(gridX, gridZ);
			GameObject markerG1 = Instantiate (ResourceSquare) as GameObject;
			rangeTransform = markerG1.transform;
			rangeTransform.position = gridPos;
			rangeTransform.localScale = new Vector3(1.5f, 0, 1.5f);
			markerG1.renderer.material.color = new Color(0.54f,0.08f,0.08f,0.5f);
			markerG1.tag = "RangeMark";
			s_skillRangeMarker = rangeTransform;
			break;
		case SKILL_TYPE.HEAL_WEAK:
			//一番HPが低いやつ
			List<CharaBehavior> targetsG = BattleManager.Get().GetMemberList(eCharaType.PLAYER,true,false,true,false);
			CharaBehavior weakest = null;
			float minRate = 1.0f;
			targetsG.ForEach(cb =>
				{
					// The first member is always taken. A later one replaces it when its HP ratio
					// is lower, or when the ratios are equal and it lies further toward -x. For
					// example, 50/100 at x=2 followed by 30/60 at x=1 picks the second.
					bool ChangeFlag2 = (weakest == null);
					float hitRate = (float)cb._param.hp / (float)cb._param.hpMax;
					if(!ChangeFlag2 && hitRate < minRate){
						ChangeFlag2 = true;
					}
					//同値なら最も左側のキャラを対象にする
					if(!ChangeFlag2 && hitRate == minRate){
						if(cb._transform.position.x < weakest._transform.position.x){
							ChangeFlag2 = true;
						}
					}
					if(ChangeFlag2){
						weakest = cb;
						minRate = hitRate;
					}
				});
			if(weakest != null){
				Color col = new Color(0.0f,0.5f,0.0f,0.8f);
				Vector3 vec_scale = new Vector3(1.5f, 0, 1.5f);
				GameObject markerS1 = Instantiate (ResourceCircle) as GameObject;
				rangeTransform = markerS1.transform;
				rangeTransform.parent = weakest.gameObject.transform;
				rangeTransform.localPosition = Vector3.zero;
				rangeTransform.localScale = vec_scale;
				markerS1.renderer.material.color = col;
				markerS1.tag = "RangeMark";
			}
			break;
		}
	}

	/// <summary>
	/// Keeps a stored trap or wall marker on the cell left of the character while it moves. It does
	/// nothing for other skills or after ClearRangeMark.
	/// </summary>
	public void DispSkillRange_Update(){
		BattleParam pb = _myBehavior._param;
		switch((SKILL_TYPE)pb.atvSkillID){
		case SKILL_TYPE.CREATE_TRAP:			//トラップ生成
		case SKILL_TYPE.CREATE_WALL:			//壁生成
			if(s_skillRangeMarker != null){
				int gridX = _myBehavior.GroundX() - 1;
				int gridZ = _myBehavior.GroundZ();
				
				Vector3 gridPos = GroundManager.GetPos(gridX, gridZ);
				s_skillRangeMarker.position = gridPos;
			}
			break;
		}
	}

	public static void ClearRangeMark(){
		//同名を消す
		GameObject[] markerObjs = GameObject.FindGameObjectsWithTag("RangeMark");
		foreach(var obj in markerObjs){
			Destroy(obj);
		}
		s_skillRangeMarker = null;
	}
}
