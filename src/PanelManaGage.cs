/*
 * Holds the row of collected mana icons. Awake turns the placeholder transforms into slot
 * positions and a spawn point beyond the row. AddMana appends icons to _manaList, up to one per
 * slot, and Update hands the first slot whose flag is clear to SortIcons, which moves each icon
 * from there on to the slot matching its list index. ExecSpSkill removes highlighted icons and
 * RefreshManaList drops icons whose element is no longer active; both clear slot flags so Update
 * packs the row again. SetActiveEffect and ClearActiveEffect mark which icons an SP skill would
 * use, driven by PanelCharaInfo.
 */
using UnityEngine;
using System.Collections.Generic;

// マナアイコン群manager

public class PanelManaGage : MonoBehaviour
{
	public Camera		_guiCam;
	public Transform[]	_nullManaPos;
	public GameObject	_nullManaIcon;

	public GameObject[]	_chainEffects;

	private List<ManaIcon>	_manaList   = null;

	private Vector3[]		_manaPos;
	/// <summary>
	/// Set by SortIcons once an icon is sent to slot i; cleared when a slot empties so Update sorts
	/// again from there.
	/// </summary>
	private bool[]			_isFilled;	// アニメ: true / 完了: false

	private Vector3			_defaultPos;
	
	
	private ManaIcon	_dragTarget = null;


	//---------------
	// 初期化
	//---------------
	void Awake()
	{
		Vector3		tmp;
		tmp = _nullManaPos[ 0 ].position;
		Vector3		pos;
		pos = _nullManaPos[ 1 ].position;

		// マナ補充の初期位置は、10個目のマナ位置からXのみ入射角同様の位置
		float	manaDefaultPosX = tmp.x - ( (tmp.x - pos.x) * 10);

		// マナ位置リストの初期化
		int		num = _nullManaPos.Length;

		_manaList = new List<ManaIcon>( num );

		_manaPos = new Vector3[ num ];
		_isFilled= new bool[ num ];

		for( int i = 0; i < num; ++i ){
			_manaPos[ i ] = _nullManaPos[ i ].localPosition;
			_isFilled[ i ] = false;		// すべて nullで初期化
		}
			
		// 通常マナ補充出現位置は Y/Z は0番目の位置と同じ
		_defaultPos = new Vector3(	manaDefaultPosX,
											tmp.y,
											tmp.z );

		// 発動エフェクト（デフォルトは見えないように）
		for( int i = 0; i < _chainEffects.Length; ++i ){
			_chainEffects[ i ].SetActive( false );
		}
	}

	//-----------------
	// 情報更新
	//-----------------
	void Update()
	{
		// At most one SortIcons call per frame, starting at the first unsorted slot that has an
		// icon; SortIcons handles every slot after it.
		int	listNum = _manaList.Count;

		// 各マナが詰まりシートマナ等で移動しているかどうかを判定し、
		// 移動中であれば次の位置に詰まるのを待つ
		// 即詰まりはそのまま何もせず＝一瞬で次の位置へ行く
		for( int i = 0; i < _isFilled.Length; ++i ){

			// 移動のためのバックブランク
			if( i < listNum ){
				if( !_isFilled[ i ] ){

					// 動く、順番が来たら、動かす
					SortIcons( i );

					// 次の位置が来たらブレイクアウト
					break;
				}
			}
		}
	}


	//-------------------------------------------------------------
	// 現在のマナ数を返す（0 〜 GetMaxManaNum()）
	//-------------------------------------------------------------
	public int		GetCurrentManaNum()
	{
		return _manaList.Count;
	}

	//-------------------------------------------------------------
	// マナ保有最大数を返す
	//-------------------------------------------------------------
	public int		GetMaxManaNum()
	{
		// Capacity equals the number of slot placeholders.
		return _isFilled.Length;
	}

	//-------------------------------------------------------------
	// Fieldの座標（3D）を入力とするマナ産生
	//-------------------------------------------------------------
	public bool		ProduceManaFromField( ELEMENT_TYPE type, Vector3 pos3d )
	{
		Vector3	pos2d = CameraManager.Get().GetPositionWorldToGui( pos3d );


		return ProduceManaFromGUI( type, pos2d );
	}

	//-------------------------------------------------------------
	// GUIの座標（2D）を入力とするマナ産生
	// アニメーションが不要の場合は、すぐに産生
	//-------------------------------------------------------------
	public bool		ProduceManaFromGUI( ELEMENT_TYPE type, Vector3 guiPos )
	{
		// ProducePosはZ座標は0番目の位置と同じにしておく
		guiPos.z = _defaultPos.z;

		DebugUtils.Log("Mana Produce at " + guiPos.ToString(), eDebugLogLevel.Verbose);

		// Mana from the field animates from where it appeared; ProduceMana spawns at the default
		// point without animation.
		return AddMana( type, guiPos, true );
	}

	//-------------------------------------------------------------
	// 通常取得マナ用マナ産生
	//-------------------------------------------------------------
	public bool		ProduceMana( ELEMENT_TYPE type )
	{
		return AddMana( type, _defaultPos, false );
	}


	//-------------------------------------------------------------
	// マナ産生
	//-------------------------------------------------------------
	private bool	AddMana( ELEMENT_TYPE type, Vector3 pos2d, bool animate )
	{
		int		maxManaNum = _isFilled.Length;



		// Mana が満タンであれば、マナを追加しない
		if( _manaList.Count == maxManaNum ){
			return false;
		}

		// キャラ追加などして、Manaが EXのままになっている場合があるので、
		// ここでManaを更新する
		List<ELEMENT_TYPE>	testList = BattleManager.Get().GetActiveManaList( true );

		// この時点で２種類以下しか manaリストに無い場合は、
		// 追加しないで産まれた場所で消す。
		if( !testList.Contains( type ) ){
			return false;
		}

		GameObject	childObj = NGUITools.AddChild(_nullManaIcon, Resources.Load("2D/Prefab/Battle/jem_b_1") as GameObject);
		
		ManaIcon	icon = childObj.GetComponent<ManaIcon>();

		icon.Initialize( type, pos2d, animate, _nullManaIcon );

		_manaList.Add( icon );

		return true;
	}

	//-------------------------------------------------------------
	// SPスキルを発動し続ける
	//-------------------------------------------------------------
	public void		ExecSpSkill()
	{
		// Repeatedly scans from the start for the first active icon, destroys it and clears the
		// flag at its old index, until a scan finds none. Example: in A, B*, C, D* the first pass
		// removes B at index 1 and the second removes D, now at index 2.
		ManaIcon	icon = null;
		bool		nextCheck = false;

		while( !nextCheck )
		{
			nextCheck = true;		// 一度何も見つからなかったらFalseのまま
			for( int i = 0; i < _manaList.Count; ++i )
			{
				icon = _manaList[ i ];
				if( icon.IsActive() ){

					_manaList.Remove( icon );
					icon.DestroyIcon();
					_isFilled[ i ] = false;
				
					nextCheck = false;		// 次があるので false
					break;
				}
			}
		}
	}

	public void ClearActiveEffect()
	{
		_manaList.ForEach( (icon) => {
			icon.SetActiveEffect( false );
		});
	}
	/// <summary>
	/// Highlights the first manaNum icons of manaType in list order and turns all others off.
	/// Example: needing 2 red from red, blue, red, red lights indexes 0 and 2. ExecSpSkill later
	/// consumes exactly these icons.
	/// </summary>
	public void SetActiveEffect( ELEMENT_TYPE manaType, int manaNum )
	{
		int num = manaNum;
		_manaList.ForEach( ( mana ) => {
			if( num > 0 && mana.GetElementType() == manaType ){
				mana.SetActiveEffect( true );
				num--;
			}else{
				mana.SetActiveEffect( false );
			}
		});
	}
	//-------------------------------------------------------------
	// 現在のManaで指定キャラを派手消しできるか確認
	//-------------------------------------------------------------
	public bool		IsExistEnoughMana( CharaBehavior chara )
	{
		return IsExistEnoughMana( Constants.GetJobMana( chara._param.jobType ), chara._param.skillCost );
	}

	//-------------------------------------------------------------
	// 現在のManaで指定の色、個数が派手消しできるか確認
	//-------------------------------------------------------------
	public bool		IsExistEnoughMana( ELEMENT_TYPE manaType, int manaNum )
	{
		// Counts icons of the element; a manaNum of 0 or less is always satisfied.
		int	haveNum = 0;

		_manaList.ForEach( ( mana ) => {
			if( mana.GetElementType() == manaType ){
				haveNum++;
			}
		});

		return ( manaNum <= haveNum );
	}


	//-------------------------------------------------------------
	// 座標移動。 lastIndex「以降」のアイコンは数をチェックして入れ替える
	//-------------------------------------------------------------
	private void		SortIcons( int lastIndex )
	{
		int num = _manaList.Count;

		ManaIcon	icon;
		// Only animated moves add 0.3 s, so three animated icons start at 0, 0.3 and 0.6 s.
		float		delayTime = 0;
		
		// 足りない分は空きにする
		for( int i = lastIndex; i < _isFilled.Length; ++i ){
			if( i < num ){
				icon = _manaList[ i ];
				icon.MoveTo( _manaPos[ i ], i, delayTime );
				_isFilled[ i ] = true;
				if( icon.IsMoveAnim() ){
					delayTime += 0.3f;
			}
			}else{
				_isFilled[ i ] = false;
			}
		}

		// After a re-pack the SP highlights are reapplied to the icons' new order, but only while
		// the panel is in and enough mana remains; otherwise the existing highlights stay.
		PanelCharaInfo	info = InterfaceManager.Get().GetCharaInfo();
		if( info.IsPanelIn() ){
			ELEMENT_TYPE	mana = info.GetSpSkillMana();
			int				manaNum = info.GetSpSkillManaNum();
			if( IsExistEnoughMana( mana, manaNum ) ){
				SetActiveEffect( mana, manaNum );
			}
		}
	}
	
	//----------------------------------------------
	// 得られる Mana が持ってる Manaより少ない場合は、
	// 持っている Mana を消す
	//----------------------------------------------
	public void RefreshManaList()
	{
		//----------------------------
		// Mana List リフレッシュ
		//----------------------------
		List<ELEMENT_TYPE>	activeManaList = BattleManager.Get().GetActiveManaList( true );
		
		// Walks backwards so removing an entry does not skip the next one; each cleared flag makes
		// Update re-pack the row.
		for( int i = _manaList.Count - 1; i >= 0; --i ){
			//-------------------------------------
			// もし「マナタイプを持ちすぎてたら」処分
			//-------------------------------------
			if( !activeManaList.Contains( _manaList[ i ].GetElementType() ) ){
				_manaList[ i ].DestroyIcon();
				_manaList.Remove( _manaList[ i ] );
				_isFilled[ i ] = false;
			}
		}
	}

}
