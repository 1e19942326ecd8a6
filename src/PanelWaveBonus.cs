/* PanelWaveBonus.cs
 *   WAVE間ボーナスパネル掌握クラス
 */

using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// WAVE終了時ボーナスマナ制御クラス.
/// </summary>
public class PanelWaveBonus : MonoBehaviour
{
	/// <summary>
	/// スロット数.
	/// </summary>
	private const int _slotNum = 3;

	/// <summary>
	/// スロットドラム配列.
	/// </summary>
	public GameObject[]		_drumObject;
	/// <summary>
	/// スロットドラム制御構造体配列.
	/// </summary>
	private SlotDrumItem[]	_drum = new SlotDrumItem[ _slotNum ];

	/// <summary>
	/// ステータス状態.
	/// </summary>
	private eSlotState		_state;

	/// <summary>
	/// カウンター.
	/// </summary>
	private float			_counter;

	/// <summary>
	/// ドラムの制御ステップ.
	/// </summary>
	private int				_step;

	/// <summary>
	/// フラグリスト.
	/// </summary>
	private List<ELEMENT_TYPE> _flagList = new List<ELEMENT_TYPE>();

	/// <summary>
	/// ドラムの止める動作指定.
	/// </summary>
	private bool			_forceStop;

	/// <summary>
	/// 回転中の音効果.
	/// </summary>
	private AudioSource _spinAudio;

	/// <summary>
	/// スロット状態.
	/// </summary>
	private enum eSlotState
	{
		/// <summary>
		///  :出現.
		/// </summary>
		Appear,

		/// <summary>
		///  :回転中.
		/// </summary>
		Rotate,

		/// <summary>
		///  :回転停止開始.
		/// </summary>
		WaitStop,

		/// <summary>
		///  :決定演出.
		/// </summary>
		Decide,

		/// <summary>
		///  :終了.
		/// </summary>
		Finish
	};

	/// <summary>
	/// 初期化.
	/// </summary>
	void Awake()
	{
		// マナリストの初期化.
		_flagList = BattleManager.Get().GetActiveManaList( false );
		// ハズレ追加.
		_flagList.Add( ELEMENT_TYPE.MAX );


		// ドラム初期化.
		for( int i = 0; i < _slotNum; ++i )
		{
			// Random.Range with int bounds excludes the upper bound, so any entry can be the start
			// face, including the MAX (miss) entry appended above.
			int initFlag = UnityEngine.Random.Range( 0, _flagList.Count );
			// The drums are added as components at runtime, so _drumObject needs at least _slotNum
			// (3) entries. All drums share the one _flagList instance and therefore cycle through
			// the same order.
			_drum[i] = _drumObject[i].AddComponent<SlotDrumItem>();
			_drum[i].Initialize( _flagList, _flagList[initFlag] );
		}

		// Starting false lets scheduled stops slow down normally until the player taps stop.
		_forceStop = false;
	}

	/// <summary>
	/// 破棄時処理.
	/// </summary>
	void OnDisable()
	{
		// Disabling the panel while the drums still spin must also silence the looping spin sound,
		// so the same teardown as in the WaitStop case is repeated here.
		if( _spinAudio != null )
		{
			_spinAudio.Stop();
			DestroyImmediate( _spinAudio.gameObject );
			_spinAudio = null;
		}
	}

	/// <summary>
	/// 更新処理.
	/// </summary>
	void Update()
	{
		// _state starts at Appear, the enum's default value. Appear lasts a single frame. After
		// Finish no case matches, so Update does nothing further.
		switch( _state )
		{
			// 出現中.
		case eSlotState.Appear:
			// The drums spin for 2 seconds before the first stop request, unless OnClickStop cuts
			// this short.
			_counter = 2.0f;

			// 全体回転.
			_state = eSlotState.Rotate;
			for( int i = 0; i < _slotNum; ++i )
			{
				_drum[i].ReqRotate();
			}
			// 目標を決定.
			LotSlot();

			/* 音駆動 */
			SoundManager.GetSePlayer().PlaySE("SE_SLOT_SPIN", 1.0f, true);
			// The looping spin source is kept so it can be stopped and its GameObject destroyed
			// when the last drum stops or the panel is disabled.
			_spinAudio = SoundManager.GetSePlayer().GetSESource( "SE_SLOT_SPIN" );

			break;

			// 回転中.
		case eSlotState.Rotate:
			if( ( _counter -= Time.deltaTime ) <= 0.0f )
			{
				// 停止開始.
				_step = 0;
				// Stops run left to right. Only drum 0 is asked here; WaitStop asks each next drum
				// once the previous one reports IsStop.
				_drum[0].ReqStop( _forceStop );
				_state = eSlotState.WaitStop;
			}
			break;

			// 停止待ち.
		case eSlotState.WaitStop:
			// IsStop is also true during a drum's decide pulse after a fast stop, so a tapped stop
			// moves on without waiting for the pulse.
			if( _drum[_step].IsStop() )
			{
				// 順に止めていく.
				if( ( ++_step ) < _slotNum )
					_drum[_step].ReqStop( _forceStop );
				else
				{
					// 終了に移行.
					_state = eSlotState.Decide;
					// This leaves 0.5 s for the last drum's decide effect before Finish.
					_counter = 0.5f;

					if( _spinAudio != null )
					{
						_spinAudio.Stop();
						DestroyImmediate( _spinAudio.gameObject );
						_spinAudio = null;
					}
				}
			}
			break;

			// 決定演出待ち.
		case eSlotState.Decide:
			if( ( _counter -= Time.deltaTime ) <= 0.0f )
			{
				_state = eSlotState.Finish;
			}
			break;
		}
	}

	//==============================================================================================
	/// <summary>
	/// スロットの目標を抽選する.
	/// </summary>
	//==============================================================================================
	private void LotSlot()
	{
		bool[] isHit = new bool[_slotNum];

		// 各結果の出現割合.
		float prob_1 = 0.55f;	// 1つあたり
		float prob_2 = 0.4f;	// 2つあたり
		float prob_3 = 0.05f;	// 全部あたり

		// The ability manager may overwrite the default rates through the ref parameters.
		PlayerManager.Get().GetAbilityManaLotRate( ref prob_1, ref prob_2, ref prob_3 );

		// The float Range includes both ends. With the defaults, p = 0.7 exceeds 0.55 but not
		// 0.95, so two drums hit. Any p above prob_1 + prob_2 means all three hit.
		float p = UnityEngine.Random.Range( 0.0f, 1.0f );

		// 該当する結果にしたがって目標値をセットする.
		if( p <= prob_1 )
		{
			// 1回だけ当たり.

			// どこだけ当たるか決める.
			int hitDrum = UnityEngine.Random.Range( 0, 3 );
			for( int i = 0; i < _slotNum; ++i )
				isHit[i] = ( i == hitDrum ) ? true : false;
		}
		else if( p <= prob_1 + prob_2 )
		{
			// 2回当たり.

			// どこだけ外れるか決める.
			int missDrum = UnityEngine.Random.Range( 0, 3 );
			for( int i = 0; i < _slotNum; ++i )
				isHit[i] = ( i == missDrum ) ? false : true;
		}
		else
		{
			// 3回当たり.

			// 全て当たりにしておく.
			for( int i = 0; i < _slotNum; ++i )
				isHit[i] = true;
		}

		// ターゲット設定.
		for( int i = 0; i < _slotNum; ++i )
		{
			// A drum left unhit keeps its target of MAX (set in SlotDrumItem.Awake), so it stops
			// on the miss face. With only the MAX entry in the list, no hit can be set at all.
			if( isHit[i] && _flagList.Count > 1 )
			{
				// The exclusive upper bound Count - 1 leaves out the last index, which is the MAX
				// entry. For example, with [A, B, MAX], Range(0, 2) gives only A or B.
				int ans = UnityEngine.Random.Range( 0, ( _flagList.Count - 1 ) );
				_drum[i].SetTarget( _flagList[ans] );
			}
		}
	}
	//--- General ---------------------------------------------------------------------------------
	//==============================================================================================
	/// <summary>
	/// 演出終了かどうかを返す.
	/// </summary>
	/// <returns>スロットの演出が終了したらtrue, 継続ならfalse.</returns>
	//==============================================================================================
	public bool IsFinish()
	{
		// The slot also counts as finished once the battle sequence leaves Battle, so callers stop
		// waiting on it then.
		return _state == eSlotState.Finish || BattleManager.Get().GetBattleSequence() != BattleManager.eBattleSeq.Battle;
	}
	//==============================================================================================
	/// <summary>
	/// ボーナスマナを召喚する.
	/// </summary>
	//==============================================================================================
	public void GenerateBonus()
	{
		// 左から横一列分を外向きに生成.
		for( int i = 2; i >= 0; --i )
		{
			ELEMENT_TYPE result = _drum[i].GetValue();
			// Only real elements (below MAX) produce mana, each at its own drum's world position.
			if( result < ELEMENT_TYPE.MAX ) InterfaceManager.Get().GetManaGagePanel().ProduceManaFromGUI( result, _drum[i].transform.position );
		}
	}
	//==============================================================================================
	/// <summary>
	/// タッチイベント.
	/// </summary>
	//==============================================================================================
	private void OnClickStop()
	{
		// Taps outside spinning or stopping are ignored, so a second tap after the drums stop does
		// nothing.
		if( _state == eSlotState.Rotate || _state == eSlotState.WaitStop )
		{
			if( !_drum[0].IsStop() )
				SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

			// 即時停止に移行.
			_drum[0].ForceStop();
			// ターゲットが当たって止まっているとき.
			if( _drum[0].GetValue() != _drum[0].GetTarget() && _drum[0].GetTarget() == ELEMENT_TYPE.MAX )
			{
				// If the forced stop left drum 0 on a value other than its MAX target, drum 0
				// gained an extra hit. The first later drum with a hit target is turned to a miss
				// to offset it.
				for( int i = 1; i < _slotNum; ++i )
				{
					if( _drum[i].GetTarget() != ELEMENT_TYPE.MAX )
					{
						_drum[i].SetTarget( ELEMENT_TYPE.MAX );
						break;
					}
				}
			}

			// From now on every ReqStop is fast, so NextValue jumps straight to each target. A
			// zero counter and WaitStop skip any remaining spin time.
			_forceStop = true;
			_counter = 0.0f;

			// 強制的に停止状態に移行.
			_state = eSlotState.WaitStop;
		}
	}
}
