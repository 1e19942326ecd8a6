/*
 * A floating text for damage or results. SetDamageTxt sets the text, colour, scale, motion type
 * and an optional icon while the text is hidden. Show places it 30 units below the given position
 * at z -1 and starts a countdown of _dispTime. Update, skipped while the battle is paused, moves
 * the text according to its type, fades it as the countdown runs and destroys it when the
 * countdown reaches zero.
 */
using UnityEngine;

public class TxtDamage : MonoBehaviour
{
//	インスペクタからセットするデータ
	public		UILabel		_damageTxt;
	public		UISprite	_iconSprite;

//	生存カウンター
	public		float		_dispTime;

//	データ保持
	private		Transform		_myTrans;
	private		Vector3			_textPos;
	private		float			_textY;
	private		float			_counter;
	private		float			_scale;
	private		eMoveType		_moveType;

	public enum eIconType
	{
		None,
		Fire,
		Ice,
	}

	public enum eMoveType
	{
		Normal,
		Weak,
		Protect,
	}

	protected void Awake()
	{
		_myTrans = gameObject.transform;
		_textPos = _myTrans.localPosition;
		_textY = 0;
		_counter = 0;
		_scale = 1.0f;
		_moveType = eMoveType.Normal;
		gameObject.SetActive(false);
	}
	
	protected void Update()
	{
		if(BattleManager.Get().IsPause())
		{
			return;
		}
		if(_counter > 0)
		{
			switch(_moveType)
			{
			case eMoveType.Normal:
				{
					// The rise speed itself grows each frame, so Normal text accelerates upward,
					// faster for larger scales.
					_textY += Time.deltaTime*5.0f*_scale;
					_textPos.y += _textY;
					_myTrans.localPosition = _textPos;
				}
				break;
			case eMoveType.Weak:
				{
					// Weak text grows 10 per second up to 2, times _scale, and jitters within 5
					// units of its base position.
					float	v = _scale*Mathf.Min((_myTrans.localScale.x + (10.0f*Time.deltaTime)), 2.0f);
					_myTrans.localScale = new Vector3(v, v, v);
					float	d = 5.0f;
					_myTrans.localPosition = new Vector3(_textPos.x + Random.Range(-d, d), _textPos.y + Random.Range(-d, d), _textPos.z);
				}
				break;
			case eMoveType.Protect:
				{
					// Protect text shrinks 10 per second down to 0.75, times _scale, and jitters
					// within 2 units.
					float	v = _scale*Mathf.Max((_myTrans.localScale.x - (10.0f*Time.deltaTime)), 0.75f);
					_myTrans.localScale = new Vector3(v, v, v);
					float	d = 2.0f;
					_myTrans.localPosition = new Vector3(_textPos.x + Random.Range(-d, d), _textPos.y + Random.Range(-d, d), _textPos.z);
				}
				break;
			}
			Color col = _damageTxt.color;
			// Alpha runs from (dispTime+0.2)/dispTime down to about 0.2/dispTime, e.g. 1.2 down to
			// 0.2 for a one-second display.
			col.a = (_counter + 0.2f) / _dispTime;
			_damageTxt.color = col;
			_counter -= Time.deltaTime;
			if(_counter <= 0)
			{
				Destroy(gameObject);
				return;
			}
		}
	}

	public void SetDamageTxt(string val, Color col, float scale, eMoveType type, eIconType icon)
	{
		_damageTxt.text = val;
		_damageTxt.color = col;
		_scale = scale;
		_moveType = type;
		// With no icon the icon sprite keeps its prefab state.
		switch(icon)
		{
		case eIconType.Fire:
			_iconSprite.spriteName = "btl_gui_StatusMark01";
			_iconSprite.gameObject.SetActive(true);
			break;
		case eIconType.Ice:
			_iconSprite.spriteName = "btl_gui_StatusMark02";
			_iconSprite.gameObject.SetActive(true);
			break;
		}
	}

	public void Show(Vector3 pos)
	{
		_textPos = pos;
		_textPos.y -= 30;
		_textPos.z = -1;
		_myTrans.localPosition = _textPos;
		_myTrans.localScale = new Vector3(_scale, _scale, _scale);
		_textY = 0;
		_counter = _dispTime;
		gameObject.SetActive(true);
		if(_moveType == eMoveType.Protect)
		{
			_textY = 2.0f;
		}
	}
}
