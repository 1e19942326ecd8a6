using UnityEngine;

/// <summary>
/// ウェーブ表示制御クラス.
/// </summary>
public class PanelWaveInfo : MonoBehaviour
{
	/// <summary>
	/// 1桁目のWAVE数.
	/// </summary>
	public UISprite _digit1Num;
	/// <summary>
	/// 2桁目のWAVE数.
	/// </summary>
	public UISprite[] _digit2Num;
	/// <summary>
	/// 1桁目のWAVE最大数.
	/// </summary>
	public UISprite _digit1Max;
	/// <summary>
	/// 2桁目のWAVE最大数.
	/// </summary>
	public UISprite[] _digit2Max;

	/// <summary>
	/// アニメーションコンポーネント.
	/// </summary>
	private Animation _myAnim;
	/// <summary>
	/// 削除フラグ.
	/// </summary>
	private bool _deleteFlag;

	/// <summary>
	/// スプライト名.
	/// </summary>
	private string _numberSpriteName = "btl_gui_waveNum_";

	//=========================================================================
	// Unity callbacks
	//=========================================================================
	/// <summary>
	/// 初期化処理.
	/// </summary>
	void Awake()
	{
		// Requires an Animation component holding both the in and out clips.
		_myAnim = this.animation;
		_deleteFlag = false;
	}

	//==============================================================================================
	/// <summary>
	/// 初期化処理.
	/// </summary>
	/// <param name="waveNow">現在のWAVE.</param>
	/// <param name="waveMax">WAVE総計.</param>
	//==============================================================================================
	public void Initialize( int waveNow, int waveMax )
	{
		// 現在のWAVE数の設定.
		if( waveNow >= 10 )
		{
			// 1桁目であることを隠す.
			_digit1Num.gameObject.SetActive( false );

			// Index 0 shows the ones digit and index 1 the tens; example: wave 12 shows 2 and 1.
			// Values above 99 give a tens name past 9.
			_digit2Num[0].spriteName = _numberSpriteName + ( waveNow % 10 ).ToString();
			_digit2Num[1].spriteName = _numberSpriteName + ( waveNow / 10 ).ToString();
		}
		else
		{
			_digit1Num.spriteName = _numberSpriteName + waveNow.ToString();

			// 2桁目であることを隠す.
			_digit2Num[0].gameObject.SetActive( false );
			_digit2Num[1].gameObject.SetActive( false );
		}

		// WAVE最大数の設定.
		if( waveMax >= 10 )
		{
			// 1桁目であることを隠す.
			_digit1Max.gameObject.SetActive( false );

			_digit2Max[0].spriteName = _numberSpriteName + ( waveMax % 10 ).ToString();
			_digit2Max[1].spriteName = _numberSpriteName + ( waveMax / 10 ).ToString();
		}
		else
		{
			_digit1Max.spriteName = _numberSpriteName + waveMax.ToString();

			// 2桁目であることを隠す.
			_digit2Max[0].gameObject.SetActive( false );
			_digit2Max[1].gameObject.SetActive( false );
		}

		_myAnim.Play( "WaveInfo_In_00" );		// 出現
	}

	/// <summary>
	/// 更新処理.
	/// </summary>
	void Update()
	{
		// 削除予約時.
		if( _deleteFlag && !_myAnim.isPlaying )	Destroy( gameObject );
	}

	//==============================================================================================
	/// <summary>
	/// 削除予約時の処理.
	/// </summary>
	//==============================================================================================
	public void Dismiss()
	{
		_myAnim.Play( "WaveInfo_Out_00" );		// 投げ飛ばし消滅
		_deleteFlag = true;
	}
}
