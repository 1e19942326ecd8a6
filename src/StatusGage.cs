/*
 * Drives a character's floating gauge: an HP bar with a trailing damage bar, or an experience bar
 * once SetExperience switches the mode, plus a flashing gem and queued popup texts. Initialize
 * caches the child widgets and their base depths, and UpdatePosition re-derives depths from them
 * on every call, so Initialize must come first. Damage texts and status messages are built on
 * demand, kept hidden in queues and released by Update one at a time, 0.25 and 0.5 seconds apart.
 * Bar widths divide by the public _maxHPVal, so it needs a positive value before Initialize runs.
 */
using UnityEngine;
using System.Collections;

public class StatusGage : MonoBehaviour
{
	public		Transform	_objGageBase;
	public		Transform	_nullGageDamage;
	public		Transform	_nullGageHP;
	public		GameObject	_nullJem;

	public		UISprite	_sprFrame;
	public		UISprite	_sprJemFrame;
	public		UISprite	_sprJem;
	public		UISprite	_sprHP;

	public		UISprite	_sprGuest;

//	データ保持
	private		eDisplayType	_displayType;

	private		eJemDispType	_jemDispType;
	private		float			_jemCounter;
	private		float			_jemDefScale;

	private		readonly float	_defaultTxtPosZ = -10.0f;
	/// <summary>
	/// Added to the depths of player gauges so they sort above other gauges at the same height.
	/// </summary>
	private		readonly int	_depthPlayer = 10000;
	private		readonly float	_depthYScale = 200.0f;
	private		readonly int	_depthDiff = 8;

	/// <summary>
	/// Added to the widgets of every popup so popups draw above all gauge depths.
	/// </summary>
	private		readonly int	_depthMessage = 20000;

	public		int				_maxHPVal;

	/// <summary>
	/// Indexed by (int)type in Initialize, with helpers forced to the last entry, so every
	/// eCharaType value passed in needs an entry here.
	/// </summary>
	private		string[]		_frameName = new string[]{
		"btl_gui_HPguageBox_01",		//プレイヤー
		"btl_gui_HPguageBox_03",		//傭兵
		"btl_gui_HPguageBox_02",		//敵
	};

	private		string[]		_jemFrameName = new string[]{
		"btl_gui_HPguageJem_01",		//プレイヤー
		"btl_gui_HPguageJem_01",		//傭兵
		"btl_gui_HPguageJem_02",		//敵
	};

	private		string			_jemNameEnable = "btl_gui_Jem_01";
	private		string			_jemNameFlash = "btl_gui_Jem_01a";

//	動作管理
	private		Transform		_myTrans;

	private		int				_currentHP;
	private		float			_currentDamage;
	private		float			_animHPCounter;
	private		float			_gageAnimSpeed;
	private		bool			_animateGage;

	/// <summary>
	/// The integer part of a rate is a level and the fraction is the bar fill, e.g. 3.4 is level 3
	/// with the bar at 0.4.
	/// </summary>
	private		float			_currentExpRate;
	private		float			_targetExpRate;
	private		int				_currentLevel;

	/// <summary>
	/// These queues hold popups that are already created but stay inactive until Update shows them.
	/// </summary>
	private		Queue			_damageQueue;
	private		Queue			_statusQueue;
	/// <summary>
	/// -1 marks the damage text sequence as idle, so the next queued text shows on the very next
	/// frame.
	/// </summary>
	private		float			_counter;
	private		float			_counterStat;
	private		float			_txtPosZ;

	private		Vector3			_offset3DPosition;
	private		float			_gaugeScale;

	private		eCharaType		_widgetType;
	private		UIWidget[]		_widgetList;
	private		int[]			_widgetDepth;

	protected void Awake()
	{
		_displayType = eDisplayType.Life;
		_jemDispType = eJemDispType.None;
		// The gem's scale from the prefab, used by UpdateChain to restore the gem when its counter
		// is not positive.
		_jemDefScale = _sprJem.transform.localScale.x;

		_currentHP = 100;
		_currentDamage = 100;
		_animHPCounter = 0;
		_animateGage = false;
		_damageQueue = new Queue(20);
		_statusQueue = new Queue(20);
		_counter = -1;
		_counterStat = -1;
		_txtPosZ = _defaultTxtPosZ;
		// The gauge stays hidden until Initialize or UpdatePosition finds a parent indicator to
		// attach to.
		gameObject.SetActive(false);
	}
	
	protected void Start()
	{
	}

	protected void OnDestroy()
	{
	}

	protected void Update()
	{
		if(!gameObject.activeInHierarchy)
		{
			return;
		}
		switch(_displayType)
		{
		case eDisplayType.Life:
			UpdateLife();
			break;
		case eDisplayType.Experience:
			UpdateExperience();
			break;
		}
		UpdateChain();
		if(_damageQueue.Count > 0)
		{
			// When the gap has run out, the next text is shown at the gauge's position with the
			// stored z, and a 0.25 second gap starts.
			if(_counter < 0)
			{
				TxtDamage txtObj = (TxtDamage)_damageQueue.Dequeue();
				Vector3 pos = _myTrans.position;
				pos.z = _txtPosZ;
				txtObj.Show(pos);
				_counter = 0.25f;
			}
			else
			{
				_counter -= Time.deltaTime;
			}
		}
		else
		if(_counter > 0)
		{
			_counter -= Time.deltaTime;
			if(_counter <= 0)
			{
				_counter = -1;
				_txtPosZ = _defaultTxtPosZ;
			}
		}
		if(_statusQueue.Count > 0)
		{
			// This counter runs only while messages are waiting. The first message shows at once,
			// but any later message, even after a long quiet spell, waits about 0.5 seconds after
			// it is queued.
			_counterStat -= Time.deltaTime;
			if(_counterStat < 0)
			{
				StatusMessage statObj = (StatusMessage)_statusQueue.Dequeue();
				statObj.Show(_myTrans.position);
				_counterStat = 0.5f;
			}
		}
	}

	private void UpdateLife()
	{
		if(_animateGage)
		{
			// After an HP loss, a 0.2 second hold passes before AnimateHPGage starts shrinking the
			// damage bar.
			if(_animHPCounter > 0)
			{
				_animHPCounter -= Time.deltaTime;
			}
			else
			{
				AnimateHPGage();
			}
		}
	}

	private void UpdateExperience()
	{
		if(_animateGage)
		{
			// The speed is target minus base per second, so the fill takes one second, e.g. 2.5 to
			// 3.2 moves 0.7 per second.
			_currentExpRate += _gageAnimSpeed * Time.deltaTime;
			if(_currentExpRate > _targetExpRate)
			{
				_currentExpRate = _targetExpRate;
				_animateGage = false;
			}
			int		expRate = (int)_currentExpRate;
			SetExpScale(_currentExpRate - expRate);
			// Crossing several levels in one frame still shows only one LEVELUP text.
			if(expRate > _currentLevel)
			{
				_currentLevel = expRate;
				SetResultText("LEVELUP!", new Color(0.99f, 0.45f, 0.09f));
			}
		}
	}

	private void UpdateChain()
	{
		if(_jemDispType == eJemDispType.None)
		{
			return;
		}

		if(_jemCounter > 0)
		{
			if(_jemCounter <= 2.0f)
			{
				// Bit 4 of the scaled counter switches between the two sprite names. At ×200 it
				// flips every 0.08 of counter, twice as often as the ×100 branch, so the gem
				// flickers faster when the counter is at most 2.
				_sprJem.spriteName = ((int)(_jemCounter*200.0f)&16) == 0? _jemNameEnable : _jemNameFlash;
			}
			else
			{
				_sprJem.spriteName = ((int)(_jemCounter*100.0f)&16) == 0? _jemNameEnable : _jemNameFlash;
			}
		}
		else
		{
			// When the counter is not positive, the gem goes back to its default scale and the
			// steady sprite.
			_sprJem.transform.localScale = new Vector3(_jemDefScale, _jemDefScale, _jemDefScale);
			_sprJem.spriteName = _jemNameEnable;
		}
	}

	public void Initialize(int hp, Vector3 pos3d, Vector3 offset3d, float scale, eCharaType type, bool isHelper, bool isFriend)
	{
		_myTrans = gameObject.transform;
		Transform parent = InterfaceManager.Get().GetParentIndicator();
		// Without a parent indicator the gauge stays inactive, and UpdatePosition tries to attach
		// it later.
		if(parent != null)
		{
			gameObject.SetActive(true);
			SetParent(parent);
		}

		SetHPScale((float)hp);
		SetDamageScale((float)hp);
		_currentHP = hp;
		_currentDamage = hp;
		_animateGage = false;
		_animHPCounter = 0;
		_gageAnimSpeed = 0;

		Vector3 v = _objGageBase.localPosition;
		v.x = -50.0f * scale;
		v.z = 3;
		_objGageBase.localPosition = v;
		_objGageBase.localScale = new Vector3(scale, scale, 1.0f);

		_sprFrame.spriteName = _frameName[isHelper? 2 : (int)type];
		_sprJemFrame.spriteName = _jemFrameName[isHelper? 2 : (int)type];

		_widgetType = type;
		// The prefab depths are stored once so that UpdatePosition can rebuild each depth from its
		// base value instead of piling up offsets.
		_widgetList = GetComponentsInChildren<UIWidget>();
		int length = _widgetList.Length;
		_widgetDepth = new int[length];
		for(int i = 0; i < length; i++)
		{
			_widgetDepth[i] = _widgetList[i].depth;
		}

		_offset3DPosition = offset3d;
		_gaugeScale = scale;
		if(parent != null)
		{
			UpdatePosition(pos3d, 0);
		}

		// Enemies get no gem, an orange HP bar and no guest logo. Helpers show the guest logo and
		// show the gem only when isFriend is set.
		if(type == eCharaType.ENEMY)
		{
			_nullJem.SetActive(false);
			_sprHP.color = new Color(1.0f, 0.78f, 0.0f);
			_sprGuest.gameObject.SetActive(false);
		}
		else
		if(isHelper)
		{
			_nullJem.SetActive(isFriend);
			_sprGuest.gameObject.SetActive(true);
			_sprGuest.spriteName = isFriend ? "btl_gui_guest_logo_02" : "btl_gui_guest_logo_01";
		}
		else
		{
			_sprGuest.gameObject.SetActive(false);
		}

		// The gem stays hidden until SetSPJem turns it on.
		_sprJem.gameObject.SetActive(false);
	}

	public void UpdatePosition(Vector3 pos3d, int index)
	{
		if(!gameObject.activeInHierarchy)
		{
			Transform parent = InterfaceManager.Get().GetParentIndicator();
			if(parent == null)
			{
				return;
			}
			gameObject.SetActive(true);
			SetParent(parent);
		}

		pos3d += _offset3DPosition;
		// The world x is clamped to a fixed range, which is narrower for gauges scaled above 1.
		if(_gaugeScale > 1.0f)
		{
			pos3d.x = Mathf.Clamp(pos3d.x, 0.75f, 8.5f);
		}
		else
		{
			pos3d.x = Mathf.Clamp(pos3d.x, 0.35f, 8.8f);
		}

		Vector3		pos = CameraManager.Get().GetPositionWorldToGui(pos3d);
		pos.z = 0.0f;
		_myTrans.position = pos;

		// Local y is capped at 300 after the GUI position has been applied.
		if(_myTrans.localPosition.y > 300)
		{
			Vector3	v = _myTrans.localPosition;
			v.y = Mathf.Min(v.y, 300.0f);
			_myTrans.localPosition = v;
		}

		int offsetDepth = (_widgetType == eCharaType.PLAYER)? _depthPlayer : 0;
		int n = _widgetList.Length;
		for(int i = 0; i < n; i++)
		{
			// Lower gauges get a higher depth. For example, pos.y -0.5 and index 2 give
			// (int)(100+2)=102, times 8 is 816, added to the base depth, plus 10000 for a player.
			_widgetList[i].depth = _widgetDepth[i] + offsetDepth + ((int)(-pos.y*_depthYScale + index)) * _depthDiff;
		}
	}

	public void SetHPGage(int hp)
	{
		if(_displayType != eDisplayType.Life)
		{
			return;
		}

		if(_currentHP == hp)
		{
			return;
		}		

		// Values that are unchanged, below zero or above _maxHPVal are ignored, as are all values
		// in experience mode.
		if((hp < 0) || (hp > _maxHPVal))
		{
			return;
		}
		float	diff = 0.0f;
		// On a loss the HP bar jumps at once and the damage bar trails behind it. On a gain the
		// damage bar snaps to the old HP and both bars grow together. The speed diff/0.3 makes the
		// animation last about 0.3 seconds, e.g. 100 to 40 moves at 200 per second.
		if(hp < _currentHP)
		{
			SetHPScale((float)hp);
			diff = (float)(_currentHP - hp);
			// Repeated hits do not restart a hold that is still running.
			if(_animHPCounter <= 0)
			{
				_animHPCounter = 0.2f;
			}
		}
		else
		{
			_currentDamage = (float)_currentHP;
			SetDamageScale((float)_currentDamage);
			diff = (float)(hp - _currentHP);
			_animHPCounter = 0;
		}
		_gageAnimSpeed = diff / 0.3f;
		_currentHP = hp;
		_animateGage = true;
	}

	public void SetSPJem(ELEMENT_TYPE type, bool isEnable, float time)
	{
		if(isEnable == false)
		{
			if(_jemDispType != eJemDispType.None)
			{
				_jemDispType = eJemDispType.None;
				_sprJem.gameObject.SetActive(false);
			}
		}
		else
		{
			// When the gem is already shown, enabling it again only refreshes its counter.
			if(_jemDispType == eJemDispType.None)
			{
				_jemDispType = eJemDispType.Enable;
				_sprJem.gameObject.SetActive(true);
			}
			_jemCounter = time;
		}
	}

	public void SetExperience(float baseRate, float targetRate, string msg, bool maxLv)
	{
		// This switches the gauge to experience mode for good, and SetHPGage ignores all later
		// calls. At max level the bar is shown full with "MAX" and is not animated.
		_displayType = eDisplayType.Experience;

		if(maxLv)
		{
			SetExpScale(1.0f);
			SetResultText("MAX", Color.red);
		}
		else
		{
			_currentExpRate = baseRate;
			_targetExpRate = targetRate;
			_currentLevel = (int)_currentExpRate;
			SetExpScale(_currentExpRate - _currentLevel);
			_gageAnimSpeed = targetRate - baseRate;
			_animateGage = true;
			SetResultText(msg, Color.yellow);
		}
		// The HP bar's sliced sprite is recoloured yellow for the experience display.
		UISlicedSprite gage = _nullGageHP.GetComponentInChildren<UISlicedSprite>();
		gage.color = Color.yellow;
		_nullJem.SetActive(false);
	}

	public int GetCurrentHP()
	{
		return _currentHP;
	}

	public void SetResultText(string txt, Color col)
	{
		SetResultText(txt, col, 1.0f, TxtDamage.eMoveType.Normal, TxtDamage.eIconType.None);
	}

	public void SetResultText(string txt, Color col, float scale, TxtDamage.eMoveType type, TxtDamage.eIconType icon)
	{
		// Nothing is queued while the gauge base is inactive. Otherwise a text prefab is loaded,
		// added under this gauge, raised above gauge depths and queued for Update.
		if(!_objGageBase.gameObject.activeInHierarchy)
		{
			return;
		}

		GameObject txtObj = (GameObject)Resources.Load("2D/Prefab/Battle/TxtDamage");
		GameObject child = NGUITools.AddChild(_myTrans.gameObject, txtObj);
		TxtDamage txtDmg = child.GetComponent<TxtDamage>();
		txtDmg.SetDamageTxt(txt, col, scale, type, icon);

		UIWidget[] widget = child.GetComponentsInChildren<UIWidget>(true);
		int length = widget.Length;
		for(int i = 0; i < length; i++)
		{
			widget[i].depth += _depthMessage;
		}

		_damageQueue.Enqueue(txtDmg);
	}

	public void SetResultStatus(StatusMessage.eStatusType type, bool invalid = false)
	{
		// Works like SetResultText, but fills the status queue, which Update releases at 0.5
		// second spacing.
		if(!_objGageBase.gameObject.activeInHierarchy)
		{
			return;
		}

		GameObject statusObj = (GameObject)Resources.Load("2D/Prefab/Battle/StatusMessage");
		GameObject child = NGUITools.AddChild(_myTrans.gameObject, statusObj);

		StatusMessage statObj = child.GetComponent<StatusMessage>();
		statObj.SetStatus(type, invalid);

		UIWidget[] widget = child.GetComponentsInChildren<UIWidget>(true);
		int length = widget.Length;
		for(int i = 0; i < length; i++)
		{
			widget[i].depth += _depthMessage;
		}

		_statusQueue.Enqueue(statObj);
	}

	public void SetActive(bool active)
	{
		// Only the gauge base is toggled. Update keeps running, and popups stop being added while
		// the base is inactive.
		_objGageBase.gameObject.SetActive(active);
	}

//	表示Type
	private enum eDisplayType
	{
		Life,
		Experience,
	}

	private enum eJemDispType
	{
		None,
		Enable,
	}

	private void SetParent(Transform parent)
	{
		_myTrans.parent = parent;
		_myTrans.localPosition = Vector3.zero;
		_myTrans.localRotation = Quaternion.identity;
		_myTrans.localScale = Vector3.one;
	}

	private void SetHPScale(float val)
	{
		// The width is val/_maxHPVal capped at 1, e.g. 30 of 120 gives 0.25. There is no lower
		// clamp.
		float	v = ((float)1/(float)_maxHPVal) * val;
		if(v > 1)
		{
			v = 1;
		}
		Vector3 s = _nullGageHP.localScale;
		s.x = v;
		_nullGageHP.localScale = s;
	}

	private void SetDamageScale(float val)
	{
		float	v = ((float)1/(float)_maxHPVal) * val;
		if(v > 1)
		{
			v = 1;
		}
		Vector3 s = _nullGageDamage.localScale;
		s.x = v;
		_nullGageDamage.localScale = s;
	}

	private void SetExpScale(float val)
	{
		// In experience mode the HP bar serves as the experience bar, and the damage bar is
		// collapsed to zero.
		Vector3 s = _nullGageHP.localScale;
		s.x = val;
		_nullGageHP.localScale = s;
		SetDamageScale(0.0f);
	}

	private void AnimateHPGage()
	{
		float damage = 0;
		// _currentDamage moves toward _currentHP at _gageAnimSpeed per second. On a loss only the
		// damage bar shrinks, while on a gain both bars grow. When the next step would pass
		// _currentHP, the value snaps to it and the animation stops.
		if(_currentHP < _currentDamage)
		{
			damage = _currentDamage - _gageAnimSpeed*Time.deltaTime;
			if(damage < _currentHP)
			{
				_currentDamage = _currentHP;
				_animateGage = false;
			}
			else
			{
				_currentDamage = damage;
			}
			SetDamageScale((float)_currentDamage);
		}
		else
		{
			damage = _currentDamage + _gageAnimSpeed*Time.deltaTime;
			if(damage > _currentHP)
			{
				_currentDamage = _currentHP;
				_animateGage = false;
			}
			else
			{
				_currentDamage = damage;
			}
			SetHPScale((float)_currentDamage);
			SetDamageScale((float)_currentDamage);
		}
	}
}
