/* SlotDrumItem.cs
 *   スロットドラムのアイテム1つ分クラス
 */

using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// スロットアイテムクラス.
/// </summary>
public class SlotDrumItem : MonoBehaviour
{
	/// <summary>
	/// スロットの数.
	/// </summary>
	private const int _itemNum = 6;

	/// <summary>
	/// 回転速度.
	/// </summary>
	private const float NORMAL_SPEED = 450.0f;
	/// <summary>
	/// ブレーキ時回転速度.
	/// </summary>
	private const float SLOW_SPEED = 300.0f;

	/// <summary>
	/// 上下揺れの間隔.
	/// </summary>
	private const float DIFF_Y = 30.0f;

	/// <summary>
	/// ドラムの動作状態.
	/// </summary>
	private	enum eDrumState
	{
		/// <summary>
		/// :停止.
		/// </summary>
		Stop,
		/// <summary>
		/// :回転中.
		/// </summary>
		Rotate,
		/// <summary>
		/// :回転停止中.
		/// </summary>
		StopTo,
		/// <summary>
		/// :決定演出.
		/// </summary>
		Decide
	} ;
	/// <summary>
	/// トランスフォーム.
	/// </summary>
	private Transform			_myTransform = null;
	/// <summary>
	/// ドラム状態.
	/// </summary>
	private eDrumState			_state = eDrumState.Stop;
	/// <summary>
	/// スプライト参照.
	/// </summary>
	private UISprite			_sprite = null;
	/// <summary>
	/// 現在値.
	/// </summary>
	private ELEMENT_TYPE		_value = ELEMENT_TYPE.MAX;
	/// <summary>
	/// 目標値.
	/// </summary>
	private ELEMENT_TYPE		_target = ELEMENT_TYPE.MAX;

	/// <summary>
	/// ドラムのスプライト名測定配列.
	/// </summary>
	private string[] _drumItemName =
	{
		"btl_gui_jem_blue_03",
		"btl_gui_jem_green_03",
		"btl_gui_jem_purple_03",
		"btl_gui_jem_red_03",
		"btl_gui_jem_yellow_03",
		"btl_gui_jem_s_empty"
	};

	/// <summary>
	/// 基本位置.
	/// </summary>
	private Vector3			_basePosition = Vector3.zero;
	/// <summary>
	/// 基本スケール.
	/// </summary>
	private Vector3			_baseScale = Vector3.one;

	/// <summary>
	/// 停止指定.
	/// </summary>
	private bool			_ReqStop = false;
	/// <summary>
	/// 即時停止指定.
	/// </summary>
	private bool			_StopFast = false;
	/// <summary>
	/// 揺れ演出のカウンタ.
	/// </summary>
	private float			_counter;

	/// <summary>
	/// フラグのリスト.
	/// </summary>
	private List<ELEMENT_TYPE> _flagList;

	//-------------------------------------------------------------------------
	// UnityCallBacks
	//-------------------------------------------------------------------------

 	/// <summary>
	/// 初期化.
	/// </summary>
	void Awake()
	{
		// 各コンポーネントの取得.
		_myTransform	= transform;
		// The drum object must carry a UISprite, since every value change writes its sprite name.
		_sprite			= this.GetComponent<UISprite>();

		// パラメータの初期化.
		_state			= eDrumState.Stop;

		// 表示値の初期化.
		_value		= ELEMENT_TYPE.MAX;

		// 目標値の初期化.
		_target		= ELEMENT_TYPE.MAX;
		_basePosition	= _myTransform.localPosition;
		_baseScale		= _myTransform.localScale;

		_ReqStop		= false;
		_StopFast		= false;

		// 見た目の初期化.
		_sprite.spriteName	= _drumItemName[(int)_value];
	}

	/// <summary>
	/// 初期化.
	/// </summary>
	/// <param name="flag">フラグ群リスト.</param>
	/// <param name="initVal">初期値.</param>
	public void Initialize(List<ELEMENT_TYPE> flag, ELEMENT_TYPE initVal)
	{
		_flagList	= flag;
		_value	= initVal;
		// 見た目の初期化.
		_sprite.spriteName	= _drumItemName[(int)_value];
		Vector3 v = _myTransform.localPosition;
		// Each drum starts at a random height within ±30 of its base so the reels look out of
		// phase.
		v.y = _basePosition.y + UnityEngine.Random.Range(-DIFF_Y, DIFF_Y);
		_myTransform.localPosition = v;
	}

	/// <summary>
	/// 更新処理.
	/// </summary>
	void Update()
	{
		// 状態ごとの動作.
		switch(_state){
		case  eDrumState.Stop:
			// 何もしない.
			break;
		case  eDrumState.Rotate:
			{
				// ドラムを下に動かす.
				Vector3 pos = _myTransform.localPosition;
				pos.y -= NORMAL_SPEED * Time.deltaTime;

				if( pos.y <= _basePosition.y - DIFF_Y )
				{
					// 位置を基本位置分高くして現在値を変更.
					pos.y = Mathf.Max(_basePosition.y + DIFF_Y, pos.y + (DIFF_Y * 2.0f));

					// 1ループしたので次の値に移動.
					NextValue();

					// 停止リクエストされてかつターゲットと当たっていたら停止に移行.
					if( _ReqStop && _value == _target ){
						// Stopping only on a loop boundary where the value equals the target keeps
						// the shown face and the awarded value identical.
						_state = eDrumState.StopTo;
					}
				}

				_myTransform.localPosition = pos;
			}
			break;
		case eDrumState.StopTo:
			// 基本位置にゆっくり戻す.
			{
				Vector3 pos = _myTransform.localPosition;
				// Slow stops glide at 300 per second; forced stops keep full speed.
				pos.y -= ( _StopFast ? NORMAL_SPEED : SLOW_SPEED ) * Time.deltaTime;

				// 到着したら停止状態に移行.
				if( pos.y <= _basePosition.y )
				{
					pos.y = _basePosition.y;
					_counter = 0.2f;
					_state = eDrumState.Decide;
					ExecStopEffect();
				}

				_myTransform.localPosition = pos;
			}
			break;
		case eDrumState.Decide:
			if( ( _counter -= Time.deltaTime ) > 0.0f )
			{
				// 決定演出を表示.
				float size = Mathf.Sin( _counter / 0.2f * 3.1415927f );
				_myTransform.localScale = _baseScale * ( 1.0f + size * 0.3f );
			}
			else
			{
				// 演出終了.
				_myTransform.localScale = _baseScale;
				_state = eDrumState.Stop;
			}
			break;
		}
	}

	//-------------------------------------------------------------------------
	// General
	//-------------------------------------------------------------------------
	/// <summary>
	/// 値を次に移動.
	/// </summary>
	private void NextValue()
	{
		// 即時反映起動時.
		if( _StopFast )
		{
			_value = _target;
		}
		else
		{
			// IndexOf returns −1 for a value not in the list, which wraps to the first entry.
			int pre = _flagList.IndexOf(_value);

			++pre;
			if(pre >= _flagList.Count){
				pre = 0;
			}
			_value = _flagList[pre];
		}

		// 見た目.
		_sprite.spriteName = _drumItemName[ (int)_value ];
	}

	/// <summary>
	/// 停止時の演出を行う.
	/// </summary>
	private void ExecStopEffect()
	{
		// 画面を揺らす.
		CameraManager.Get().SetShake( 0.2f, 0.5f );

		// 当たりのとき.
		if( _value != ELEMENT_TYPE.MAX )
		{
			// 衝撃波エフェクト表示.
			GameObject effectobj = NGUITools.AddChild( gameObject, Resources.Load( "2D/Prefab/Battle/GUI_Effect_02_slot" ) as GameObject );
			Transform effecttransform = effectobj.transform;
			effecttransform.localPosition = new Vector3( 0, 0, -500.0f );
			// Detached from the drum so the effect keeps its place and outlives drum movement.
			effecttransform.parent = null;
			ParticleSystem pc = effectobj.GetComponent<ParticleSystem>();

			// エフェクトの削除.
			Destroy( effectobj, ( pc.duration + pc.startLifetime ));

			SoundManager.GetSePlayer().PlaySE("SE_SLOT_HIT");
		}
		else
		{
			SoundManager.GetSePlayer().PlaySE("SE_SLOT_NONE");
		}
	}

	//-------------------------------------------------------------------------
	// API
	//-------------------------------------------------------------------------
	/// <summary>
	/// 回転指示.
	/// </summary>
	public void ReqRotate()
	{
		_state = eDrumState.Rotate;
	}

	/// <summary>
	/// 目標値を設定.
	/// </summary>
	/// <param name="target">目標値.</param>
	public void SetTarget( ELEMENT_TYPE target )
	{
		_target = target;
	}

	/// <summary>
	/// 停止.
	/// </summary>
	/// <param name="fast">即時目標地点へ停止させるときはtrue.</param>
	public void ReqStop( bool fast )
	{
		_ReqStop = true;
		_StopFast = fast;
	}

	/// <summary>
	/// 強制停止.
	/// </summary>
	public void ForceStop()
	{
		if( _state == eDrumState.Rotate || _state == eDrumState.StopTo )
		{
			// A drum showing the empty face while a hit is pending is advanced, which with
			// _StopFast set jumps to the target.
			if( _value == ELEMENT_TYPE.MAX && _target != ELEMENT_TYPE.MAX )
			{
				NextValue();
			}

			Vector3 pos = _myTransform.localPosition;
			pos.y = _basePosition.y;
			_myTransform.localPosition = pos;

			_counter = 0.2f;
			_state = eDrumState.Decide;
			ExecStopEffect();

			// Setting this last makes IsStop true during the Decide pulse, letting the slot move
			// on without waiting.
			_StopFast = true;
		}
	}

	/// <summary>
	/// 停止状態かどうか.
	/// </summary>
	/// <returns>停止状態ならtrue.</returns>
	public bool IsStop()
	{
		bool ret = false;

		// 回転を閉じて待機状態.
		if( _state == eDrumState.Stop ){
			ret = true;
		}
		// 即時停止時は決定演出中でも停止扱い.
		if( _state == eDrumState.Decide && _StopFast ){
			// A forced stop counts as stopped during its Decide pulse, so the panel does not wait
			// for the 0.2 s pulse.
			ret = true;
		}

		return ret;
	}

	/// <summary>
	/// 値を取得する.
	/// </summary>
	/// <returns>現在の値.</returns>
	public ELEMENT_TYPE GetValue()
	{
		return _value;
	}

	/// <summary>
	/// 目標値を取得する.
	/// </summary>
	/// <returns>目標値.</returns>
	public ELEMENT_TYPE GetTarget()
	{
		return _target;
	}
}
