/*
 * Times the developer logo on app start and tells AppInit when it has faded in and when the logo
 * stage is over. Awake hides the logo and Start shows it and starts the fade-in. Update counts
 * down 0.8 s, pins the logo at full white, calls DoneFadeLogo, then counts down 1.0 s more and
 * calls SetFinishLogo, about 1.8 s in all. The private DoneFadeLogo does the same first step early
 * if it is called while the tween runs forward.
 */
using UnityEngine;

public class PanelDorbetorLogo : MonoBehaviour 
{
	/// <summary>
	/// アプリ初期化管理
	/// </summary>
	public AppInit 		    _appInit		;
	public TweenAlpha		_tweenLogo		;
	
	/// <summary>
	/// Seconds left in the current wait. A negative value stops Update from doing anything.
	/// </summary>
	private float			_counter		;
	private bool			_isLogoDone		; 		// trueでロゴ表示完了を意味する
	// Use this for initialization
	void Awake () 
	{
		_tweenLogo.gameObject.SetActive(false);
		_counter = 0.0f;
		_isLogoDone = false;
	}
	
	void Start()
	{
		_tweenLogo.gameObject.SetActive(true);
		_tweenLogo.Play( true );
		this._isLogoDone = false;
		this._counter = 0.8f;
	}

	
	// Update is called once per frame
	void Update () 
	{
		// Once the second wait has passed zero, the next frame returns here, so SetFinishLogo
		// usually fires only once.
		if( _counter < 0.0f )
		{
			return;
		}
		_counter -= Time.deltaTime;
		if( this._isLogoDone == true )
		{
			if( _counter <= 0.0f )
			{
				_appInit.SetFinishLogo();
			}
		}
		else
		{
			if( _counter <= 0.0f )
			{
				// Stops the tween and forces full opacity, so a fade cut short by the timer still
				// ends fully visible.
				this._tweenLogo.enabled = false;
				
				UITexture logoTex = this._tweenLogo.gameObject.GetComponent<UITexture>();
				if(logoTex != null)
				{
					logoTex.color		 = Color.white;
				}
				
				this._appInit.DoneFadeLogo();	// タイトルシーケンスで　着信・地図アップロード画像を表示に行くよう命令する
				this._isLogoDone 		= true;
				this._counter			= 1.0f;
			}
		}
	}
	
	#region フェードアウト処理
	
	/// <summary>
	/// フェードアウト完了
	/// </summary>
	private void DoneFadeLogo()
	{
		// _isLogoDone keeps this path and the timer path in Update from both advancing the logo.
		if( this._isLogoDone == false )
		{
			if( _tweenLogo.direction == AnimationOrTween.Direction.Forward )
			{
				
				this._appInit.DoneFadeLogo();	// タイトルシーケンスで　着信・地図アップロード画像を表示に行くよう命令する
				this._isLogoDone 		= true;
				this._counter			= 1.0f;
			}
		}
	}
	#endregion
}
