/*
 * Shows splash logos one after another and then tells AppInit that the splash stage is over. Start
 * swaps in textures that match the screen size and activates logo 0. Each OnChangeStatus call acts
 * on _splashStatus: in Show it schedules CheckLogo after _delay, and CheckLogo either fades the
 * current logo out or ends the sequence on the last one. In Next it hides the current logo and
 * shows the next. OnSkipSplash jumps straight to the end, and the Skip state makes later CheckLogo
 * calls do nothing.
 */
using UnityEngine;

public class PanelSplashLogo : MonoBehaviour
{
	#region メンバ変数
	
	/// <summary>
	/// Appinit
	/// </summary>
	public AppInit _appInit;
	
	/// <summary>
	/// 表示待機秒数
	/// </summary>
	public float _delay;
	
	/// <summary>
	/// スプラッシュロゴ
	/// </summary>
	public GameObject[] _splashLogos;
	
	/// <summary>
	/// 解像度チェック用
	/// </summary>
	public UITexture[] _resolutionCheck;
	
	/// <summary>
	/// index
	/// </summary>
	private int _index;
	
	/// <summary>
	/// 描画状況
	/// </summary>
	private SplashStatus _splashStatus;
	
	#endregion メンバ変数
	
	#region メンバ定数
	
	/// <summary>
	/// 描画状況
	/// </summary>
	public enum SplashStatus
	{
		Fadein = 0,	//!< 表示中(FadeIn用)
		Show,		//!< 表示中
		Fadeout,	//!< 非表示中
		Next,		//!< 次のLogo準備中
		Skip,		//!< 強制終了
		
	}
	#endregion メンバ定数
	
	#region ロード
	
	/// <summary>
	/// Textures must be assigned before the first logo becomes visible.
	/// </summary>
	void Start ()
	{
		ResolutionSetting();
		ShowLogo();
	}
	
	void Update ()
	{
	
	}
	
	#endregion ロード
	
	#region 解像度処理設定メソッド

	/// <summary>
	/// 解像度に合わせて表示する画像リソースを差し替える
	/// </summary>
	public void ResolutionSetting()
	{
		string path = string.Empty;
		string resolution = string.Empty;
		
		// The Android path is used whatever the platform.
		path = "2D/Splash/Android/ad_";
		// Screens 720 px tall or more get the larger images, for example a 1080-high screen loads
		// the _1280x720 set.
		if(Screen.height >= 720)
		{
			resolution = "_1280x720";
		}
		else
		{
			resolution = "_800x480";
		}
		
		foreach( UITexture _texture in _resolutionCheck)
		{
			// The resource name is built from the texture object's own name: for a texture named
			// foo on a 720-high screen it loads "2D/Splash/Android/ad_foo_1280x720".
			_texture.mainTexture = Resources.Load( path + _texture.name + resolution ) as Texture;
		}
	}
	
	#endregion 解像度処理設定メソッド
	
	#region フェードインアウト処理メソッド

	/// <summary>
	/// フェード管理
	/// </summary>
	public void OnChangeStatus()
	{
		switch( _splashStatus )
		{
		// 表示中(フェードイン)
		case SplashStatus.Fadein:
			ShowLogo();
			break;
		// 待機中
		case SplashStatus.Show:
			// Invoke looks the method up by its name string, so renaming CheckLogo breaks this
			// call.
			this.Invoke( "CheckLogo" , _delay );
			break;
		// 表示中(フェードアウト)
		case SplashStatus.Fadeout:
			CheckLogo();
			break;
		// 次のロゴの準備中
		case SplashStatus.Next:
			// NextLogo advances _index and ShowLogo activates the new index, so the order of these
			// two calls matters.
			NextLogo();
			ShowLogo();
			break;
		}
	}
	
	/// <summary>
	/// ロゴ表示
	/// </summary>
	public void ShowLogo()
	{
		// splash画像のみ操作
		_splashLogos[ _index ].SetActive( true );
		_splashStatus = SplashStatus.Show;
	}

	/// <summary>
	/// 次のロゴ準備
	/// </summary>
	public void NextLogo()
	{
		_splashLogos[ _index ].SetActive( false );
		_splashStatus = SplashStatus.Fadein;
		// Only CheckLogo's bound check keeps _index within _splashLogos.
		_index ++;
	}
	
	/// <summary>
	/// フェードアウト処理
	/// </summary>
	public void CheckLogo()
	{
		// 強制終了時は処理しない
		if( _splashStatus == SplashStatus.Skip ) 
		{
			return;
		}
		// 次が無ければ終わり
		if( _index + 1 >= _splashLogos.Length)
		{
			this.DoneLogo();
		}
		else
		{
			_splashStatus = SplashStatus.Next;
			// Fading out sets the state to Next, so the following OnChangeStatus call moves to the
			// next logo.
			_splashLogos[ _index ].GetComponent< TweenAlpha >().Play( false );
		}
	}
	
	/// <summary>
	/// フェードアウト完了時処理
	/// </summary>
	public void DoneLogo()
	{
		_appInit.DoneFadeLogo();
		// Waits 1 s after DoneFadeLogo before calling FinishLogo by name.
		this.Invoke( "FinishLogo" , 1 );
	}
	
	public void FinishLogo()
	{
		_appInit.SetFinishLogo();
	}
	
	#endregion フェードインアウト処理メソッド
	
	#region スキップ
	
	/// <summary>
	/// splashをスキップ
	/// </summary>
	public void OnSkipSplash()
	{
		if( _splashStatus == SplashStatus.Skip )
		{
			return;
		}
		DebugUtils.Log( "OnSkipSplash" , eDebugLogLevel.Verbose );
		// Setting Skip first makes any pending CheckLogo return without acting.
		_splashStatus = SplashStatus.Skip;
		_appInit.DoneFadeLogo();
		_appInit.SetFinishLogo();
	}
	
	#endregion スキップ
}
