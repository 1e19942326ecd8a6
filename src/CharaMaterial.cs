/*
 * Drives a character's visual feedback on its skinned mesh: material tint and additive color,
 * facing rotation, a local-position shake, an additive blink and renderer flicker. The public
 * setters only arm state (flags, timers, targets), and Update consumes it each frame in a fixed
 * order: the material mode first (status-derived ParamUp or Stop, or a one-second Heal pulse set
 * from outside), then the damage tint, turning, shake, blink and flicker. A later step in that
 * order overwrites the _AddColor written by an earlier one in the same frame. Awake caches the
 * renderer, the original mesh and texture for SetBone, and a bounds-based radius that is shrunk
 * for large models.
 */
using UnityEngine;

public class CharaMaterial : MonoBehaviour {

	/// <summary>
	/// CheckMatMode picks None, ParamUp or Stop each frame; only SetHeal enters Heal, and Update
	/// leaves it after one second.
	/// </summary>
	enum eMatMode
	{
		None,
		ParamUp,
		Stop,		// 停止中
		Heal,		// 回復
	}

	/// <summary>
	/// OneShot fades out over a given time and then restores the rest position; AllTime keeps
	/// oscillating until SetShake picks another mode.
	/// </summary>
	public enum eShakeMode
	{
		None,
		OneShot,
		AllTime,
	}

	private Transform		_myTransform = null;				// キャッシュ
	private SkinnedMeshRenderer _renderer = null;				// メッシュ
	private Mesh			_orgMesh = null;					// 調整前メッシュ
	private Texture			_orgTexture = null;					// 調整前メッシュのテクスチャ

	/// <summary>
	/// Half the height of the renderer's world-space bounds, taken once in Awake.
	/// </summary>
	private float			_orgBoundRadius;					// 当たり判定の半径
	/// <summary>
	/// The adjusted radius that GetBoundsRadius returns; it equals the original unless Awake
	/// shrinks it.
	/// </summary>
	private float			_newBoundRadius;					// 当たり判定の半径


	private CharaBehavior	_myBehavior = null;				// ビヘイビア
	
	private Color			_baseColor;
	/// <summary>
	/// A multiplier that SetBlendColor applies to every color unless ignoreRate is set, alpha
	/// included.
	/// </summary>
	private float			_blendRate;

	eMatMode				_matMode = eMatMode.None;
	/// <summary>
	/// Elapsed time in the current mode; it wraps every 0.7 s in ParamUp and counts up to 1 s in
	/// Heal.
	/// </summary>
	float					_modeCount;

	float					_dmgCount;
	/// <summary>
	/// SetDamage starts _dmgCount at 0.4 against this max of 0.3, so the tint stays full for the
	/// first 0.1 s.
	/// </summary>
	float					_dmgCountMax;
	bool					_dmgPoison;

	bool					_isVisible;
	/// <summary>
	/// Set to 1 s by SetVisible; while it runs and _isBlink2 is off, the renderer flickers.
	/// </summary>
	float					_visibleTimer;

	bool					_isBlink;
	bool					_isBone;
	float					_blinkTimer;

	bool					_isBlink2;
	float					_blink2Timer;

	/// <summary>
	/// 0 faces the enemy side and 1 the player side; Update eases this value toward
	/// _DirectionTarget.
	/// </summary>
	float					_DirectionCurrent;
	float					_DirectionTarget;

	eShakeMode				_ShakeMode;
	float					_ShakeCount;
	float					_ShakeCountMax;
	float					_ShakeScale;
	/// <summary>
	/// The rest position that the shake offsets are added to, captured in Awake before any shake.
	/// </summary>
	Vector3					_ShakeDefPos;
	
	// Use this for initialization
	void Awake() 
	{
		_myTransform	= transform;
		_renderer	    = gameObject.GetComponentInChildren<SkinnedMeshRenderer>();

		// Cached before SetBone can swap the mesh, so that SetBone(false) can restore it.
		_orgMesh = _renderer.sharedMesh;
		_orgTexture = _renderer.material.mainTexture;
		_orgBoundRadius = _renderer.bounds.size.y * 0.5f;
		_newBoundRadius = _orgBoundRadius;

		// 大きいキャラの調整
		if (_orgBoundRadius > 0.8f)
		{
			// Worked example: a radius of 1.3 gives calcRate 1/1.5 = 0.667 and a new radius of
			// 0.867; 2.0 gives 1/2.2 = 0.45, clamped to 0.5, so 1.0; 3.0 gives 0.5 × 3 = 1.5,
			// capped at 1.3.
			float calcRate = Mathf.Max(1 / (1 + (_orgBoundRadius - 0.8f)), 0.5f);
			_newBoundRadius = Mathf.Min(_orgBoundRadius * calcRate, 1.3f);
		}

	
		_baseColor = Color.white;
		_blendRate = 1;
		_matMode = eMatMode.None;
		_isVisible = true;
		_visibleTimer = 0;
		_isBlink = false;
		_isBone = false;
		_isBlink2 = false;

		_ShakeMode = eShakeMode.None;
		_ShakeDefPos = _myTransform.localPosition;

		// Without a parent CharaBehavior, _myBehavior stays null, so CheckMatMode always returns
		// None and SetBone shows no flash.
		if(_myTransform.parent != null){
			_myBehavior = _myTransform.parent.GetComponent<CharaBehavior>();
		}
	}

	void Start(){
		// Runs after Awake, so the renderer is cached; the ground's color becomes the base tint
		// only when a GroundManager is available.
		if( GroundManager.Get() ){
			SetBaseColor( GroundManager.Get().GetCharaColor() );
		}
	}

	public void InitDirection( eCharaType type )
	{
		// Current and target are set alike, so Update's turn block does not run and the transform
		// is not rotated here.
		_DirectionTarget = (type == eCharaType.PLAYER) ? 1 : 0;
		_DirectionCurrent = _DirectionTarget;
	}
	
	// Update is called once per frame
	void Update(){
		// While Heal is active the status check is skipped; on any mode change, the add color is
		// cleared, the base color is restored and the counter restarts.
		if( _matMode != eMatMode.Heal ){
			eMatMode matMode = CheckMatMode();
			if( _matMode != matMode ){
				_matMode = matMode;
				SetAddColor(Color.black);
				SetBlendColor(_baseColor);
				_modeCount = 0;
			}
		}
		switch( _matMode ){
			case eMatMode.ParamUp:// ステータスアップ
				float ParamUpCount = 0.7f;
				_modeCount += Time.deltaTime;
				if (_modeCount > ParamUpCount){
					_modeCount -= ParamUpCount;
				}
				// A sine over a 0.7 s period: zero at the start, peaking at 0.35 s at half of the
				// gold color, back to zero at 0.7 s.
				SetAddColor(new Color(0.8f, 0.7f, 0.0f, 1.0f) * 0.5f * Mathf.Sin(Mathf.PI*_modeCount/ParamUpCount));
				break;
			case eMatMode.Stop:// ストップ
				SetAddColor(Color.white * 0.5f);
				break;
			case eMatMode.Heal: // 回復
				_modeCount += Time.deltaTime;
				// sin(π·t) for t in 0–1 s peaks at 0.5 s; after that, the mode returns to None and
				// the next frame's check may pick another mode.
				if (_modeCount < 1.0f){
					float colPer = Mathf.Sin(Mathf.PI * _modeCount);
					SetAddColor(colPer * Color.green * 0.5f);
				} else {
					_matMode = eMatMode.None;
					SetAddColor(Color.black);
				}
				break; 
		}

		// ダメージ
		if (_dmgCount > 0){
			_dmgCount -= Time.deltaTime;
			if (_dmgCount > 0){
				// Worked example: with 0.35 s left, dmgPer is 1 (full red); with 0.15 s left it is
				// 0.5, half tint and half base. ignoreRate keeps _blendRate on the base part only.
				float dmgPer = Mathf.Min(1.0f, _dmgCount/_dmgCountMax);
				if (_dmgPoison){
					SetBlendColor(new Color(1.0f, 0.0f, 1.0f, 1.0f) * dmgPer + _baseColor * (1.0f - dmgPer) * _blendRate, true);
				} else {
					SetBlendColor(Color.red * dmgPer + _baseColor * (1.0f - dmgPer) * _blendRate, true);
				}
			} else {
				// The countdown has just crossed zero; it stays at or below zero, so the base
				// color is restored only once.
				SetBlendColor(_baseColor);
			}
		}

		// 向き補間
		if (Mathf.Abs(_DirectionCurrent-_DirectionTarget) > 0.1f ){
			_DirectionCurrent += (_DirectionTarget-_DirectionCurrent) * 0.1f;
			if (Mathf.Abs(_DirectionCurrent-_DirectionTarget) <= 0.1f ){
				_DirectionCurrent = _DirectionTarget;
			}
			// The rotation is rebuilt from identity each time so that the Rotate calls don't add
			// up: a 45° tilt about X, then a yaw of 135° at 0 or 225° at 1.
			_myTransform.rotation = Quaternion.identity;
			_myTransform.Rotate(new Vector3(45,0,0));
			_myTransform.Rotate(new Vector3(0,135+90*_DirectionCurrent,0));	// ｚを手前にするために0°を調整
		}

		// シェイク
		switch( _ShakeMode ){
		case eShakeMode.OneShot:
			_ShakeCount -= Time.deltaTime;
			if( _ShakeCount > 0 )
			{
				Vector3 setPos = _ShakeDefPos;
				// timeRate falls linearly from 1 to 0. The Y offset adds two sines (5000 and 13000
				// degrees per second, via Deg2Rad), the second at 2% of the width 0.1 × scale.
				float timeRate = _ShakeCount/_ShakeCountMax;
				float width = 0.1f * _ShakeScale;
				float freqFast = 5000;
				float freqSlow = 13000;
				float rateSlow = 0.02f;
				setPos.y += width * timeRate * Mathf.Sin(freqFast * Mathf.Deg2Rad * _ShakeCount);
				setPos.y += width * timeRate * rateSlow * Mathf.Sin(freqSlow * Mathf.Deg2Rad * _ShakeCount);
				_myTransform.localPosition = setPos;
			}else{
				_myTransform.localPosition = _ShakeDefPos;
				_ShakeMode = eShakeMode.None;
			}
			break;
		case eShakeMode.AllTime:
			// Counts up with no fade and moves along X instead of Y; _ShakeCount keeps whatever
			// value it had before.
			_ShakeCount += Time.deltaTime;
			{
				Vector3 setPos = _ShakeDefPos;
				float width = 0.1f * _ShakeScale;
				float freqFast = 5000;
				float freqSlow = 13000;
				float rateSlow = 0.02f;
				setPos.x += width * Mathf.Sin(freqFast * Mathf.Deg2Rad * _ShakeCount);
				setPos.x += width * rateSlow * Mathf.Sin(freqSlow * Mathf.Deg2Rad * _ShakeCount);
				_myTransform.localPosition = setPos;
			}
			break;
		}

		// 点滅
		if (_isBlink){
			// Adds up to 0.3 white over a 0.5 s sine period; because it runs after the mode
			// colors, it overrides them while enabled.
			float BlinkCount = 0.5f;
			_blinkTimer += Time.deltaTime;
			if (_blinkTimer > BlinkCount){
				_blinkTimer -= BlinkCount; 
			}
			float percent = Mathf.Sin(_blinkTimer/BlinkCount * Mathf.PI);
			SetAddColor(Color.white * 0.3f * percent);
		}

		// 点滅2
		if (_isBlink2){
			// Toggles the renderer every 0.15 s for as long as _isBlink2 stays set.
			float rate = 0.15f;
			_blink2Timer += Time.deltaTime;
			if (_blink2Timer > rate){
				_blink2Timer -= rate;
				_renderer.enabled = !_renderer.enabled;
			}
		} else {
			// After SetVisible, the renderer flickers every 0.15 s for 1 s and then settles on
			// _isVisible; this shares _blink2Timer with Blink2.
			if (_visibleTimer > 0){
				float rate = 0.15f;
				_visibleTimer -= Time.deltaTime;
				_blink2Timer += Time.deltaTime;
				if (_visibleTimer <= 0){
					_renderer.enabled = _isVisible;
				} else if (_blink2Timer > rate){
					_blink2Timer -= rate;
					_renderer.enabled = !_renderer.enabled;
				}
			}
		}
	}

	eMatMode CheckMatMode(){
		eMatMode mode = eMatMode.None;
		// None unless a behavior is attached and the battle sequence is Battle; Stop takes
		// priority over ParamUp.
		if( _myBehavior != null && BattleManager.Get().GetBattleSequence() == BattleManager.eBattleSeq.Battle ){
			CharaStatus status = _myBehavior._charaStatus;
			if (status._stopTime > 0){
				mode = eMatMode.Stop;
			} else {
				// ParamUp when any value leaves its neutral level: attack multipliers above 1,
				// defence below 1, guard above 0, or a nonzero regist or flag.
				if (	status.GetSupportAttack() > 1
					||	status.GetSupportGuard() > 0
					||	status.GetSupportRegist() != 0
					||	status.GetShieldRegist() != 0
					||	status.GetSupportFlag() != 0
					||	_myBehavior._param.GetAbilityAttack(_myBehavior._type, null) > 1
					||	_myBehavior._param.GetAbilityDefence(_myBehavior._type, null) < 1
					||	_myBehavior._param.chainStoryAtk > 1
					){
					mode = eMatMode.ParamUp;
				}
			}
		}
		return mode;
	}

	bool CheckSkillEnable(){
		// True only for a player-type character when the mana gauge has enough of its job's
		// element for its skill cost.
		if( _myBehavior != null && _myBehavior._type == eCharaType.PLAYER){
			ELEMENT_TYPE elem =  Constants.GetJobMana(_myBehavior._param.jobType);
			if( InterfaceManager.Get().GetManaGagePanel().IsExistEnoughMana(elem, _myBehavior._param.skillCost) ){
				return true;
			}
		}
		return false;
	}

	public void SetBaseColor(Color col)
	{
		_baseColor = col;
		SetBlendColor(col);
	}
	public void SetBlendColor(Color col)
	{
		SetBlendColor(col, false);
	}
	public void SetBlendColor(Color col, bool ignoreRate)
	{
		// Writes every material instance on the renderer.
		foreach(Material mat in _renderer.materials)
		{
			mat.color = col * (ignoreRate ? 1 : _blendRate);
		}
	}
	public void SetAddColor(Color col )
	{
		foreach(Material mat in _renderer.materials)
		{
			// Writes the shader property _AddColor; the code clears it by passing Color.black.
			mat.SetColor("_AddColor", col);
		}
	}
	public void SetDamage( bool isPoison ){
		_dmgCountMax = 0.3f;
		_dmgCount = 0.4f;
		_dmgPoison = isPoison;
	}

	/// <summary>
	/// For AllTime, time is ignored and the shake counter is not reset; None only stops the
	/// updates.
	/// </summary>
	public void SetShake( eShakeMode mode, float time, float scale )
	{
		_ShakeMode = mode;
		switch (mode)
		{
		case eShakeMode.OneShot:
			_ShakeCount = _ShakeCountMax = time;
			_ShakeScale = scale;
			break;
		case eShakeMode.AllTime:
			_ShakeScale = scale;
			break;
		}
	}
	public eShakeMode GetShakeMode()
	{
		return _ShakeMode;
	}

	public void SetHeal(){
		// Calling this again restarts the one-second pulse.
		_matMode = eMatMode.Heal;
		_modeCount = 0;
	}

	public void SetVisible(bool flag){
		// Acts only on a change: the renderer switches at once, and then Update flickers it for
		// one second.
		if( _isVisible != flag ){
			_renderer.enabled = flag;
			_isVisible = flag;
			_visibleTimer = 1;
		}
	}

	public void SetDirection( eCharaType type )
	{
		_DirectionTarget = (type == eCharaType.PLAYER) ? 1 : 0;
	}

	public eCharaType GetDirection()
	{
		// Reads the target rather than the eased value, so the answer flips as soon as
		// SetDirection is called.
		return (_DirectionTarget > 0.5f) ? eCharaType.PLAYER : eCharaType.ENEMY;
	}

	public void SetBlink( bool enable ){
		_isBlink = enable;
		if( _isBlink ){
			_blinkTimer = 0;
		} else {
			// Clears the blink's add color; ParamUp, Stop or Heal set theirs again on the next
			// frame.
			SetAddColor(Color.black);
		}
	}

	public void SetBlink2( bool enable){
		_isBlink2 = enable;
		if (_isBlink2){
			_blink2Timer = 0;
		} else {
			// Returns the renderer to the visibility that SetVisible last chose.
			_renderer.enabled = _isVisible;
		}
	}
		
	/// <summary>
	/// _isBone makes repeated calls with the same value do nothing.
	/// </summary>
	public void SetBone(bool enable){
		if (enable){
			if (!_isBone){
				_isBone = true;
				// A skeleton model is instantiated only to copy its mesh and texture, and then
				// destroyed.
				GameObject boneObj = Instantiate(Resources.Load("Character/Model/char_skeleton_body")) as GameObject;
				SkinnedMeshRenderer boneRenderer = boneObj.GetComponentInChildren<SkinnedMeshRenderer>();
				_renderer.sharedMesh = boneRenderer.sharedMesh;
				_renderer.material.mainTexture = boneRenderer.material.mainTexture;
				Destroy(boneObj);
				if( _myBehavior != null ){
					Vector3 pos = _myBehavior._transform.position + GroundManager.GetOffsetEffect();
					Vector3 scale = _myBehavior._bodyTransform.localScale;
					EffectManager.SetParticleSystem("Prefab/BtEffect_PostFlash", pos, scale);
				}
			}
		} else {
			if (_isBone){
				_isBone = false;
				_renderer.sharedMesh = _orgMesh;
				_renderer.material.mainTexture = _orgTexture;
				if( _myBehavior != null ){
					Vector3 pos = _myBehavior._transform.position + GroundManager.GetOffsetEffect();
					Vector3 scale = _myBehavior._bodyTransform.localScale;
					EffectManager.SetParticleSystem("Prefab/BtEffect_PostFlash", pos, scale);
				}
			}
		}
	}

	public void SetBlendRate( float rate ){
		_blendRate = rate;
		// Applies the new rate to the base color at once.
		SetBlendColor(_baseColor);
	}

	/**
	 * 当たり判定の半径を返す
	 */
	public float GetBoundsRadius(){
		return _newBoundRadius;
	}
	public float GetOrgBoundsRadius(){
		return _orgBoundRadius;
	}

}
