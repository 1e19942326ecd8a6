/*
 * Holds the battle grid geometry and the background and character tint. Static helpers map column
 * and lane indices to world positions on a 6 by 3 grid of 1.5-unit cells, and offer bounds tests
 * and random lane choice. The instance loads the stage background through RequestAssetBundle and
 * then Initialize, which needs the material Start caches. Update runs a colour mode machine:
 * Normal eases toward the target colours and switches to EndWarning when an enemy reaches the last
 * column. EndWarning pulses toward _bgWarnColor with an alert each cycle. SkillExec holds its
 * colours for a set time, and SkillDisp only eases.
 */
using UnityEngine;
using System.Collections.Generic;

#region ボックス管理クラス.
//********************************************************
/**
 * @file	GroundManager.cs.
 * @brief	ボックス管理クラス.
 * @date	2012/09/21
 */
//********************************************************
/**
 * @brief	ボックス管理クラス.
 */
public class GroundManager : MonoBehaviour
{
	#region 列挙
	public enum eBgColorMode
	{
		Normal,
		EndWarning,
		SkillDisp,
		SkillExec,
	}
	#endregion

	#region パブリックメンバ.
	/** ボックスの幅.  */
	public const float boxWidth		= 1.5f;
	/** ボックスの奥行. */
	public const float boxDepth		= 1.5f;

	/** 地面の幅.		*/
	public const int groundWidth	= 6;
	/** 地面の奥行き.	*/
	public const int groundDepth	= 3;
	/** ボックス間のマージン. */
	public const float marginDepth = 0.1f;
	/** 奥行きのオフセット指定. */
	public const float depthOffset = 0f;

	/** 前衛の列番号.	*/
	public const int frontLine = 3;
	
	/** ステージ背景.	*/
	public GameObject _bgBack;
	
	/** 曇の背景.		*/
	public GameObject _bgCloud;
	
	/** ステージグリッド.	*/
	public GameObject _bgGrid;
	
	/** ステージ終了ライン.	*/
	public GameObject _bgEndLine;

	/** 背景の基本カラー.		*/
	public Color _bgBaseColor;
	public Color _bgWarnColor;

	#endregion
	
	#region プライベートメンバ.

	/** シングルトン.	*/
	private static GroundManager	_mgr = null;
	
	/// <summary>
	/// Built in RequestAssetBundle from the stage number and read back in Initialize, so the two
	/// must run in that order.
	/// </summary>
	string _bgName;
	
	
	Material	_bgBackMaterial = null;

	
	Color		_bgColor;					// 現在の背景色.
	Color		_charaColor;				// 現在のキャラ色.
	/// <summary>
	/// Update eases the current colours toward these targets through CheckTargetColor.
	/// </summary>
	Color		_bgColorTarget;				// 背景色で最後に指定された色.
	Color		_charaColorTarget;			// キャラ色で最後に指定された色.
	eBgColorMode	_bgColorMode;			// 動的背景色モード.
	float		_bgColorCount;				// 動的背景色管理カウンタ
	CharaBehavior _skillChara;				// スキル時のキャラ.
	
	//プライベートメンバs
	BattleManager _battleManager;
	
	#endregion
	//////////////////////////////////////////////////////////
	//関数群.
	
	#region パブリックメソッド
	/**
	 * Awake.
	 */
	void Awake()
	{
		if( _mgr == null )
		{
			_mgr = this;
		}
	}
	
	/**
	 * シングルトン取得.
	 */
	public static GroundManager Get()
	{
		return _mgr;
	}
	
	/**
	 * 初期化.
	 */
	void Start()
	{
		// 背景の位置.
		_bgGrid.transform.position = new Vector3( 0f, -0.01f, 0f );
		
		_bgGrid.transform.localScale = new Vector3( 1.5f, 1f, 1.5f );
		
		_bgBackMaterial = _bgBack.renderer.material;
		
		_bgColor = _bgColorTarget = _bgBaseColor;
		_charaColor = _charaColorTarget = Color.white;
		
		_bgColorMode = eBgColorMode.Normal;
		_bgColorCount = 0f;
		
		_skillChara = null;
		
		// BattleManagerキャッシュ.
		_battleManager = BattleManager.Get();
	}
	
	public void RequestAssetBundle()
	{
		// 背景画像のリソース指定と読み込み指示.
		_bgName = string.Format( "bg_battle_back_{0:D3}", DataManager.battle.bg );

		AssetBundleManager abm = AssetBundleManager.Get();
		
		abm.LoadRequest( typeof( Texture2D ), "Bundle/Battle_BG", _bgName );
	}

	
	/**
	 * プレイヤーごとの背景を割り当て.
	 * @date 2014/03/20
	 */
	public void Initialize()
	{
		// アセットバンドル取得.
		AssetBundleManager abm = AssetBundleManager.Get();
		
		// 背景設定.
		_bgBackMaterial.mainTexture = abm.GetObject( typeof( Texture2D ), _bgName, null ) as Texture2D;
		_bgBackMaterial.color = _bgColor;
	}
	
	// 毎フレーム呼び出し.
	void Update()
	{
		// 終了前警告的な.
		bool flag = false;
		if( _battleManager.GetBattleSequence() == BattleManager.eBattleSeq.Battle )
		{
			List<CharaBehavior> _memberList = _battleManager.GetMemberList( eCharaType.ENEMY, true, false, true, false );
			foreach( CharaBehavior chr in _memberList )
			{
                // Column groundWidth - 1, that is 5, is the last column before the end line.
                if(chr.GroundX() == groundWidth - 1) {
                    flag = true;
                    break;
                }
			}
		}
		
		switch( _bgColorMode )
		{
		case eBgColorMode.Normal:
			// 通常状態.
			if( CheckTargetColor() && flag )
			{
				// Starting at 1.0 makes the first EndWarning frame exceed 1, so the alert plays
				// immediately.
				_bgColorCount = 1.0f;
				_bgColorMode = eBgColorMode.EndWarning;
			}
			break;
			
		case eBgColorMode.SkillDisp:
			CheckTargetColor();
			break;
			
		case eBgColorMode.SkillExec:
			_bgColorCount -= Time.deltaTime;
			if( _bgColorCount <= 0f )
			{
				_bgColorTarget = _bgBaseColor;
				_charaColorTarget = Color.white;
				_bgColorMode = eBgColorMode.Normal;
			}
			break;
			
		case eBgColorMode.EndWarning:
			// 終了警告.
			if( flag )
			{
                // Dividing by timeScale keeps the pulse at real-time speed during slow motion; at
                // 0.01 or below the count simply freezes.
                if(Time.timeScale > 0.01f)
                    _bgColorCount += Time.deltaTime / Time.timeScale;
				if( _bgColorCount > 1.0f )
				{
					_bgColorCount -= 1.0f;
					SoundManager.GetSePlayer().PlaySE( "SE_BATTLE_ALERT" );
				}
				// With t = 1 - |cos(πc)|, c = 0 gives the base colour and c = 0.5 the full warning
				// colour, one pulse per second.
				float t = 1f - Mathf.Abs( Mathf.Cos( Mathf.PI * _bgColorCount ) );
				ChangeBGColor( ( 1f - t ) * _bgBaseColor + t * _bgWarnColor );
			}
			else
			{
				// The targets were never changed while warning, so Normal eases the colour back to
				// them.
				_bgColorMode = eBgColorMode.Normal;
			}
			break;
		}
	}
	
	/**
	 * X, Z座標からグリッド座標へ変換.
	 */
	public static Vector3 GetPos( int x, int z )
	{
		// Column -1 is the off-grid entry point used for spawning; lanes are limited to 0 to 2.
		x = Mathf.Clamp( x, -1, 6 );
		z = Mathf.Clamp( z, 0, 2 );

		Vector3 pos = Vector3.zero;
		// Returns cell centres: column 0 gives x 0.75, column -1 gives -0.75, and lane 2 gives z
		// 3.75.
		pos.x = (float)( x + 0.5f) * boxWidth;
		pos.z = (float)( z + 0.5f) * boxDepth;

		return pos;
	}
	
	/**
	 * GroudX取得.
	 */
	public static int GetGroundX( float x )
	{
		
		// The cast truncates toward zero, so 2.9 gives 1, and any x between -1.5 and 1.5 gives
		// column 0.
		return (int)( x * ( 1 / boxWidth ) );
	}
	
	
	/**
	 * GroudZ取得.
	 */
	public static int GetGroundZ( float z )
	{
		return (int)( z * ( 1 / boxDepth ) );
	}
	
	/**
	 * GroudPos取得
	 */
	public static Vector3 GetGroundPos( Vector3 pos )
	{
		int x, z;
		
		x = (int)( pos.x * ( 1 / boxWidth ) );
		z = (int)( pos.z * ( 1 / boxDepth ) );
		
		// Snaps a world position to the centre of its cell.
		return GetPos( x, z );
	}

	/**
	 * 内側の範囲にいるかどうか.
	 */
	public static bool isInboundX( Vector3 pos )
	{
		// Unlike isInbound, both X edges count as inside here.
		if( pos.x >= 0f && pos.x <= ( boxWidth * ( groundWidth ) ) ) return true;
		return false;
	}
	public static bool isEnemyOutbound( Vector3 pos )
	{
		if( pos.x > ( boxWidth * ( groundWidth ) ) ) return true;
		return false;
	}
	
	public static bool isInboundZ( Vector3 pos )
	{
		if( pos.z > 0f && pos.z < ( boxDepth * ( groundDepth ) ) ) return true;
		return false;
	}
	
	public static bool isInbound( Vector3 pos )
	{
		if( pos.x > 0f && pos.x < ( boxWidth * ( groundWidth ) ) &&
			pos.z > 0f && pos.z < ( boxDepth * ( groundDepth ) ) )
		{
			return true;
		}
		return false;
	}
	
	public static Rect GetInboundRect()
	{
		// The depth is trimmed by 0.1, so the rectangle spans 9 by 4.4.
		return new Rect( 0f, 0f, ( boxWidth * ( groundWidth ) ), ( boxDepth * groundDepth - 0.1f ) );
	}
	
	/**
	 * ランダム列選択.
	 */
	public static int GetRandomLine()
	{
		return GetRandomLine( -1, 0 );
	}
	
	/**
	 * ランダム列選択(差分制限付き).
	 */
	public static int GetRandomLine( int currentLine, int diffMax )
	{
		// A negative current lane means any of lanes 0 to 2.
		if( currentLine < 0 ) return UnityEngine.Random.Range( 0, groundDepth );
		
		int min = Mathf.Max( currentLine - diffMax, 0 );
		int max = Mathf.Min( currentLine + diffMax, ( groundDepth - 1 ) );
		
		// The integer Range excludes max, so max is only reached by the fallback. For current 1
		// and diffMax 1, the draw is 0 or 1, and a 1 becomes 2.
		int ret = UnityEngine.Random.Range( min, max );
		if( ret == currentLine )
		{
			ret = max;
		}
		
		return ret;
	}
	
	/**
	 * 地面キャラへのオフセット取得.
	 */
	public static Vector3 GetOffsetChara()
	{
		Vector3 vRet = new Vector3( 0f, 2f, -0.7f );
		// These offsets share the extra -1.5 shift in z; the field object offset does not.
		vRet.z -= 1.5f;
		return vRet;
	}
	
	/**
	 * ボスオフセット.. 一番後ろの方で出現させたい時
	 */
	public static Vector3 GetOffsetBoss()
	{
		Vector3 vRet = new Vector3( 0f, 2f, -1.4f );
		vRet.z -= 1.5f;
		return vRet;
	}

	/**
	 * 地面エフェクトへのオフセット取得.
	 */
	public static Vector3 GetOffsetEffect()
	{
		Vector3 vRet = new Vector3( 0f, 3f, -1.0f );
		vRet.z -= 1.5f;
		return vRet;
	}
	
	/**
	 * 地面マーカーのオフセット取得.
	 */
	public static Vector3 GetOffsetMarker()
	{
		Vector3 vRet = new Vector3( 0f, 4f, -1.5f );
		vRet.z -= 1.5f;
		return vRet;
	}
	
	/**
	 * 地面フィールドオブジェクトへのオフセット取得.
	 */
	public static Vector3 GetOffsetFieldObject()
	{
		Vector3 vRet = new Vector3( 0f, 2f, -1.5f );

		return vRet;
	}
	
	public Color GetCharaColor()
	{
		return _charaColor;
	}

	public void ResetBGColor()
	{
		_bgColorTarget = _bgBaseColor;
		_charaColorTarget = Color.white;
		_bgColorMode = eBgColorMode.Normal;
	}
	
	public void SetColorMode( eBgColorMode mode, Color bgCol, Color chrCol, float time, CharaBehavior ignoreChara )
	{
		_bgColorMode = mode;
		_bgColorTarget = bgCol;
		_charaColorTarget = chrCol;
		_bgColorCount = time;
		_skillChara = ignoreChara;
		
		// SkillExec applies its colours at once; other modes leave them for Update to ease toward.
		if( _bgColorMode == eBgColorMode.SkillExec )
		{
			ChangeBGColor( bgCol );
			ChangeCharaColor( chrCol, _skillChara );
		}
	}
	
	private void ChangeBGColor( Color bgCol )
	{
		_bgColor = bgCol;
		_bgBackMaterial.color = _bgColor;
	}
	
	private void ChangeCharaColor( Color charaCol, CharaBehavior ignoreChara )
	{
		_charaColor = charaCol;
		
		// キャラクターのベースカラー変更.
		List<CharaBehavior> memberList = _battleManager.GetAllCharaList();
		// The character passed as ignoreChara stays white while all others take the tint.
		memberList.ForEach( chr=>{
			if( chr != null )
			{
				// 特定のキャラが処理を飛ばすようなので、キャラクターが消失しても大丈夫なようにnullのチェックを追加しておく.
				if( chr == ignoreChara )
				{
					chr._charaMat.SetBaseColor( Color.white );
				}
				else
				{
					chr._charaMat.SetBaseColor( _charaColor );
				}
			}
		});
	}
	
	private bool CheckTargetColor()
	{
		// Returns true only when every RGB channel of both colours is within 0.01 of its target.
		bool retFlag = true;
		float eps = 0.01f;
		
		if( Mathf.Abs( _bgColor.r - _bgColorTarget.r ) > eps ||
			Mathf.Abs( _bgColor.g - _bgColorTarget.g ) > eps ||
			Mathf.Abs( _bgColor.b - _bgColorTarget.b ) > eps )
		{
			// Moves 10 percent of the remaining gap per frame, reusing marginDepth as the rate:
			// from 0 toward 1 this gives 0.1, then 0.19, then 0.271.
			ChangeBGColor( _bgColor + ( _bgColorTarget - _bgColor ) * marginDepth );
			retFlag = false;
		}
		
		if( Mathf.Abs( _charaColor.r - _charaColorTarget.r ) > eps ||
			Mathf.Abs( _charaColor.g - _charaColorTarget.g ) > eps ||
			Mathf.Abs( _charaColor.b - _charaColorTarget.b ) > eps )
		{
			ChangeCharaColor( _charaColor + ( _charaColorTarget - _charaColor ) * marginDepth, _skillChara );
			retFlag = false;
		}
		
		return retFlag;
	}
	
	/**
	 * ステージ背景の番号を参照
	 */
	public int GetStageNo()
	{
		return DataManager.battle.bg;
	}
	
	public void DispEndLine( bool flag )
	{
		_bgEndLine.SetActive( flag );
	}

    public void DispGridLine(bool flag)
    {
        _bgGrid.SetActive(flag);
    }
	#endregion
}
#endregion
