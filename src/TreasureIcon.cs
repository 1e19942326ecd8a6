/*
 * A treasure icon that pops in and then flies to a target. SetIcon must run first: it caches the
 * transform and start position, picks a sprite by type with raid taking priority, plays the intro
 * animation and spawns a detached particle burst that removes itself later. MoveTo starts the
 * flight, which Update advances only after any wait from SetWaitTime has passed and the intro
 * animation has ended. IsMove reports whether a flight is still in progress.
 */
using UnityEngine;

public class TreasureIcon : MonoBehaviour
{
//	インスペクタからセットするデータ
	public		UISprite	_iconSprite;
	public		Animation	_animation;

//	データ保持
	private		Transform		_myTrans;
	private		Vector3			_startPos;
	private		Vector3			_currentPos;
	private		Vector3			_targetPos;
	private		Vector3			_moveSpeed;
	private		float			_moveTime;
	private		float			_moveTimeMax;
	private		Vector3			_moveRandom;

	private		bool			_moveIcon;
	private		float			_moveWaitTime;

	public void SetIcon(Vector3 position, TreasureType type, bool isRaid)
	{
		_myTrans = gameObject.transform;
		_myTrans.position = position;
		_currentPos = _myTrans.localPosition;
		switch(type)
		{
		case TreasureType.Gold:
			_iconSprite.spriteName = "btl_gui_tresure_info_03";
			break;
		case TreasureType.Silver:
			_iconSprite.spriteName = "btl_gui_tresure_info_02";
			break;
		default:
			_iconSprite.spriteName = "btl_gui_tresure_info_01";
			break;
		}
		if(isRaid)
		{
			_iconSprite.spriteName = "btl_gui_tresure_info_04";
		}
		_moveWaitTime = 0.0f;
		_animation.Play();

		GameObject insObj = (GameObject)Resources.Load("2D/Prefab/Battle/GUI_Effect_01");
		GameObject child = NGUITools.AddChild(gameObject, insObj);
		Transform effTf = child.transform;
		effTf.localPosition = new Vector3(0, 0, -500.0f);
		// The burst is placed at z -500 relative to the icon and then detached. It is destroyed
		// after its duration plus startLifetime so that the last particles can finish.
		effTf.parent = null;
		ParticleSystem eff = child.GetComponent<ParticleSystem>();
		Destroy(child, eff.duration+eff.startLifetime);
	}

	protected void Start()
	{
	}

	protected void Update()
	{
		if(_moveIcon)
		{
			if(_moveWaitTime > 0)
			{
				_moveWaitTime -= Time.deltaTime;
			}
			else
			if(!_animation.isPlaying)
			{
				UpdateMoveAnimation();
			}
		}
	}

	public void SetWaitTime(float waittime)
	{
		_moveWaitTime = waittime;
	}

	public void MoveTo(Vector3 targetPos2d)
	{
		//移動しない場合の描画ズレを回避
		Vector3 move = _currentPos - targetPos2d;
		float l = move.magnitude;

		// Close targets get no flight and no sound, and IsMove stays false.
		if(l < 1.0f)
		{
			_myTrans.localPosition = targetPos2d;
			return;
		}

		_targetPos = targetPos2d;
		_startPos = _currentPos;
		// Crossing with -z gives a vector in the xy plane, perpendicular to the path and a tenth
		// of its length, which bends the flight sideways.
		_moveRandom = Vector3.Cross(_targetPos - _startPos, new Vector3(0, 0, -1)) * 0.1f;
		_moveTime = _moveTimeMax = 0.75f;
		_moveSpeed.x = Screen.width * ((_targetPos.x - _currentPos.x)/((float)Screen.width / 2.0f));
		_moveSpeed.y = Screen.height * ((_targetPos.y - _currentPos.y)/((float)Screen.height / 2.0f));

		_moveIcon = true;
		SoundManager.GetSePlayer().PlaySE("SE_BATTLE_ITEM");
	}

	private void UpdatePosition()
	{
		float spdx = _moveSpeed.x * Time.deltaTime;
		float spdy = _moveSpeed.y * Time.deltaTime;
		_currentPos.x += spdx;
		_currentPos.y += spdy;

		Vector3 v = _targetPos - _currentPos;
		float	l = v.magnitude;

		Vector2 vv = new Vector2(spdx, spdy);
		float	ll = vv.magnitude;
		if(l < ll)
		{
			_currentPos = _targetPos;
			_moveIcon = false;
		}

		Vector3 pos = _currentPos;
		pos.z = -2;
		_myTrans.localPosition = pos;
	}

//	instead of UpdatePosition
	private void UpdateMoveAnimation()
	{
		_moveTime -= Time.deltaTime;

		// Squaring the time fraction eases the flight in, e.g. halfway through the time gives a
		// rate of 0.25.
		float		moveTimeRate = 1.0f - _moveTime / _moveTimeMax;
		moveTimeRate *= moveTimeRate;

		// sin peaks at rate 0.5, so the icon is largest (three times its size) and furthest off
		// the straight line mid-flight. cos falls from 1 to 0, moving the blend from the start
		// point to the target.
		float		sin = Mathf.Sin(Mathf.PI * moveTimeRate);
		float		cos = Mathf.Cos(Mathf.PI * 0.5f * moveTimeRate);

		Vector3	localScale = Vector3.one * (1.0f + 2.0f * sin);

		_currentPos = cos * _startPos + (1.0f - cos) * _targetPos + sin * _moveRandom;

		// On arrival the icon snaps to the target, its scale resets, the flight ends and the
		// camera shakes.
		if (moveTimeRate >= 1) 
		{
			_currentPos = _targetPos;
			localScale = Vector3.one;
			_moveIcon = false;

			CameraManager.Get().SetShake(0.2f, 0.5f);
		}

		_myTrans.localPosition = _currentPos;
		_myTrans.localScale = localScale;
	}

	public bool IsMove()
	{
		return _moveIcon;
	}
}
