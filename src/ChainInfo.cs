/*
 * Shows a floating chain-count label. SetInfo places it and picks the number sprite for a chain of
 * 2 to 8. Each unpaused frame, Update then raises it, fades both sprites and destroys the object
 * once the timer runs out. Update does nothing until SetInfo has set the counter and cached the
 * transform.
 */
using UnityEngine;

public class ChainInfo : MonoBehaviour
{

	// プライベート変数
	Transform		_myTrans = null;		//トランスフォーム
	float			_posY;					// Y座標.

	public float	_dispTime;				// 全体の時間.
	float			_counter;				// タイマー.
	
	/// <summary>
	/// Indexed directly by chain count; SetInfo rejects counts below 2, so the first two entries
	/// are never used.
	/// </summary>
	private readonly string[]	_numTex = {
		string.Empty,
		string.Empty,
		"btl_gui_num1_2",
		"btl_gui_num1_3",
		"btl_gui_num1_4",
		"btl_gui_num1_5",
		"btl_gui_num1_6",
		"btl_gui_num1_7",
		"btl_gui_num1_8",
	};
	
	// パブリック変数
	public UISprite _numSprite;				// 通常時の素材.
	public UISprite _logoSprite;			// 強化素材.

	/**
	 * Aweke.
	 */
	void Awake()
	{
		_posY = 0f;
		_counter = 0f;
	}
	
	/**
	 * Star.
	 */
	void Start()
	{
	}
	
	/**
	 * 毎フレーム呼び出し.
	 */
	void Update()
	{
		// ポーズ中
		if( BattleManager.Get().IsPause() )
		{
			return;
		}
		
		// 時間管理
		if( _counter > 0f )
		{
			// 徐々に浮き上がるように移動.
			_posY += Time.deltaTime * 5f;
			// _posY grows every frame and the whole of it is added again, so the rise speeds up
			// over the display time.
			_myTrans.localPosition += new Vector3( 0f, _posY, 0f );

			// フェードアウト.
			Color col = _logoSprite.color;
			col.a = ( _counter+ 0.2f ) / _dispTime;
			_logoSprite.color = col;
			_numSprite.color = col;
			
			// 時間管理.
			_counter -= Time.deltaTime;
			if( _counter <= 0f )
			{
				Destroy( this.gameObject );
				return;
			}
		}
	}
	
	/**
	 * 情報を登録.
	 * @date 2012/11/14
	 */
	public void SetInfo( Vector3 pos, int chainNum )
	{
		// 範囲チェック.
		if( chainNum < 2 || chainNum > 8 )
		{
			DebugUtils.Assert( false, "ChainInfo.SetInfo => chainNum = " + chainNum );
			return;
		}

		
		_myTrans = transform;
		_myTrans.localPosition = pos;
		_numSprite.spriteName = _numTex[ chainNum ];

		_posY = 0f;
		_counter = _dispTime;
	}
}
