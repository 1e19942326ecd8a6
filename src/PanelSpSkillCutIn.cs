using UnityEngine;
using System.Collections;

/// <summary>
/// スキル演出処理.
/// </summary>
public class PanelSpSkillCutIn : MonoBehaviour
{
	/// <summary>
	/// カットインルートのnull.
	/// </summary>
	public GameObject _nullCutIn;

	/// <summary>
	/// チェインルートのnull.
	/// </summary>
	public GameObject _nullChain;

	/// <summary>
	/// テキストルートのnull.
	/// </summary>
	public GameObject _nullText;

	/// <summary>
	/// 表示キャラスプライト.
	/// </summary>
	public UITexture[] _charaSprites;

	/// <summary>
	/// カットインアニメーション.
	/// </summary>
	public Animation _cutInAnim;

	/// <summary>
	/// チャンスチェインアニメーション.
	/// </summary>
	public Animation _chainAnim;

	/// <summary>
	/// テキストアニメーション.
	/// </summary>
	public Animation _textAnim;

	/// <summary>
	/// 演出時間.
	/// </summary>
	public float _animationTime;

	/// <summary>
	/// チャンスチェイン回数スプライト.
	/// </summary>
	public UISprite _chainNum;

	/// <summary>
	/// テキストラベル.
	/// </summary>
	public UILabel _textLabel;

	/// <summary>
	/// カットインアニメーション.
	/// </summary>
	private AnimationState _cutInAnimState;

	/// <summary>
	/// チャンスチェインアニメーション.
	/// </summary>
	private AnimationState _chainAnimState;

	/// <summary>
	/// テキストアニメーション.
	/// </summary>
	private AnimationState _textAnimState;

	/// <summary>
	/// アニメーション開始時間.
	/// </summary>
	private float _animStartTime;

	/// <summary>
	/// カットイン中フラグ.
	/// </summary>
	private bool _isCutInPlaying;

	/// <summary>
	/// チェイン回数スプライト名.
	/// </summary>
	private string[] _chainNumName =
	{
		"btl_gui_Logo_1st_01",
		"btl_gui_Logo_2nd_01",
		"btl_gui_Logo_3rd_01",
		"btl_gui_Logo_MAX_01",
	};

	/// <summary>
	/// 開始処理.
	/// </summary>
	private void Awake()
	{
	}

	/// <summary>
	/// 開始処理.
	/// </summary>
	private void Start()
	{
		// Start looks up these states by clip name, so each Animation must contain a clip of
		// exactly that name; a missing clip leaves the state null and later time writes throw.
		_cutInAnimState = _cutInAnim["Special_1"];
		_chainAnimState = _chainAnim["SP_Chain_in_00"];
		_textAnimState = _textAnim["BattleHissatuJimaku_1"];

		_animStartTime = 0.0f;
		_isCutInPlaying = false;

		// ディレクターによって表示されてしまうので、非表示状態にしておく.
		_nullCutIn.SetActive(false);
		_nullChain.SetActive(false);
		_nullText.SetActive(false);
	}

	/// <summary>
	/// 更新処理.
	/// </summary>
	private void Update()
	{
		// UpdateAnimation only advances while the battle is paused, so the cut-in freezes if the
		// pause is lifted elsewhere.
		if (_isCutInPlaying)
		{
			// カットイン中.
			UpdateAnimation();
		}
	}

	/// <summary>
	/// 破棄時処理.
	/// </summary>
	private void OnDestroy()
	{
		StopAllCoroutines();
	}

	/// <summary>
	/// 演出セット.
	/// </summary>
	/// <param name="param">バトルパラメータ.</param>
	/// <param name="chainNum">チェイン回数.</param>
	public void SetCutIn( BattleParam param, int chainNum )
	{
		StartCoroutine( PlayCutIn( param, chainNum ) );
	}

	/// <summary>
	/// カットイン終了しているか.
	/// </summary>
	/// <returns>終了しているならtrue.</returns>
	public bool IsCutInEnd()
	{
		return !_isCutInPlaying;
	}

	/// <summary>
	/// 演出再生.
	/// </summary>
	/// <param name="param">バトルパラメータ.</param>
	/// <param name="chainNum">チェイン回数.</param>
	/// <returns>反復子.</returns>
	private IEnumerator PlayCutIn( BattleParam param, int chainNum )
	{
		DebugUtils.Log("PlayCutIn( " + param.cid + ")", eDebugLogLevel.Verbose);
		
		// The body texture may still be loading, so poll once per frame until it arrives; the
		// cut-in is not shown and the game is not paused until then, and a cid that never loads
		// waits here forever.
		Texture loadedTex = InterfaceManager.Get().GetCharaTexManager().GetBodyTexture(param.cid);
		while(loadedTex==null){
			yield return null;
			loadedTex = InterfaceManager.Get().GetCharaTexManager().GetBodyTexture(param.cid);
		}
		_charaSprites[0].mainTexture = loadedTex;


		// ディレクターによって表示させる.
		_nullCutIn.SetActive( true );

		// テキストあれば.
		if( param.skillText != null )
		{
			_nullText.SetActive( true );
			_textLabel.text = param.skillText;
		}

		// チェインのときのみ.
		if( chainNum >= 2 )
		{
			_nullChain.SetActive( true );
			// chainNum 2 maps to the first entry and 5 to the last, so a chain of 6 or more
			// indexes past the four names and throws.
			_chainNum.spriteName = _chainNumName[ chainNum - 2 ];
		}

		StartAnimation();

		// 一時停止.
		InterfaceManager.Get().GetBattleGUI().PauseGame( true );

		// Nothing is cleared on exit; the flag set in StartAnimation stays true until
		// UpdateAnimation reaches _animationTime.
		yield return null;
	}

	/// <summary>
	/// アニメーション開始.
	/// </summary>
	private void StartAnimation()
	{
		// Real time is used because the game is paused during the cut-in, which would freeze
		// scaled time.
		_animStartTime = Time.realtimeSinceStartup;

		_cutInAnim.Play();
		_chainAnim.Play();
		_textAnim.Play();

		// The time is reset after Play so each run starts from frame zero even if a clip was left
		// mid-way.
		_cutInAnimState.time = 0f;
		_chainAnimState.time = 0f;
		_textAnimState.time = 0f;

		_isCutInPlaying = true;
	}

	/// <summary>
	/// アニメーションの更新処理.
	/// </summary>
	private void UpdateAnimation()
	{
		// 一時停止中のみ.
		if( BattleManager.Get().IsPause() )
		{
			// 開始からの経過時間を算出.
			float dif = Time.realtimeSinceStartup - _animStartTime;

			// All three clips are driven manually from real time, which lets them advance while
			// the game is paused.
			_cutInAnimState.time = dif;
			_chainAnimState.time = dif;
			_textAnimState.time = dif;

			// 指定時間になったら.
			if( dif >= _animationTime )
			{
				// ポーズ解除.
				InterfaceManager.Get().GetBattleGUI().PauseGame( false );

				// カットイン再生終了.
				_isCutInPlaying = false;

				_nullCutIn.SetActive( false );
				_nullChain.SetActive( false );
				_nullText.SetActive( false );

				// カメラ.
				CameraManager.Get().ResetZoom();
			}
		}
	}
}
