/*
 * Shows the terms-of-use panel in the title sequence and reports the player's choice to the
 * sequence object. Initialize stores that object and plays the opening tween. Decline, which the
 * Android back key also reaches, and Accept each play the tween in reverse, send
 * CloseAgreementMessage with false or true, and lock the buttons. ShowAgreement opens a web dialog
 * on top and locks input until the dialog closes. When the reverse tween ends, TweenEventReceiver
 * destroys the panel.
 */
using UnityEngine;
/// <summary>
/// シーケンス Title 内 規約表示パネル
/// Project:SkyMerchant
/// </summary>
public class PanelAgreement : MonoBehaviour {
	public UITweener			_tweenPanel;

	public UIButton				_btnCancel;
	public UIButton				_btnGameStart;
	public UIButton				_btnNotice;
	
	/// <summary>
	/// Receiver of CloseAgreementMessage; it is cleared just before the panel destroys itself.
	/// </summary>
	private GameObject			_seqObj;

	// ダイアログ
	private PanelWebDialog		_webDialog;
	
	// 決定した場合はtrue
	private bool				_isDecided;
	// tween
	private bool				_isPlayingTween;
	
	// Use this for initialization
	void Start () 
	{
		_webDialog = null;
		_isDecided = false;
		_isPlayingTween = false;
	}

	public void Initialize( GameObject seqObj )
	{
		_seqObj = seqObj;
		// Play(true) runs the tween forward. TweenEventReceiver treats forward as "opened" and
		// keeps the panel alive.
		_tweenPanel.Play( true );
		_isPlayingTween = true;
	}
	
	// Update is called once per frame
	void Update () 
	{
		// 閉じきっていないうちは戻るボタンを反応させない
		if( SequenceManager.IsAndroidBack()		// Andoridの戻るボタンが押されて
		    &&  false == SequenceManager.GetBlockFlag()	// ブロック中でもない
		    &&  false == _isPlayingTween )			// スワイプ中でもない
		{
			Decline();
		}
	}
	
	/// <summary>
	/// ボタンのイネーブルを設定する
	/// </summary>
	/// <param name="enable"></param>
	private void EnableInputs( bool enable )
	{
		_btnCancel.isEnabled = enable;
		_btnGameStart.isEnabled = enable;
		_btnNotice.isEnabled = enable;
	}
	
	/// <summary>
	/// 規約に同意しない場合の処理
	/// </summary>
	private void Decline()
	{
		if( _isDecided == true )
		{
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
		// Playing backward makes TweenEventReceiver destroy the panel once the tween finishes.
		_tweenPanel.Play( false );
		_isPlayingTween = true;
		// false tells the sequence that the terms were declined; Accept sends true through the
		// same message.
		_seqObj.SendMessage("CloseAgreementMessage", false);
		EnableInputs( false );
		_isDecided = true;
	}
	
	/// <summary>
	/// 規約に同意した場合の処理
	/// </summary>
	private void Accept()
	{
		if( _isDecided == true )
		{
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
		_tweenPanel.Play( false );
		_isPlayingTween = true;
		_seqObj.SendMessage("CloseAgreementMessage", true);
		EnableInputs( false );
		_isDecided = true;
	}
	
	/// <summary>
	/// 規約を表示
	/// </summary>
	private void ShowAgreement()
	{
		if( _isDecided == true )
		{
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );

		// The web dialog is a separate object loaded from Resources, not a child of this panel;
		// its callback below dismisses it.
		GameObject dialog = GameObject.Instantiate(Resources.Load("2D/Prefab/Common/Panel_Web")) as GameObject; 
 		dialog.name = "Panel_Web";
 		_webDialog = dialog.GetComponent<PanelWebDialog>();	
		EnableInputs( false );
		// Marks the panel as decided only while the dialog is open, so Accept and Decline do
		// nothing; the callback sets it back to false.
		_isDecided = true;
		_webDialog.SetWebViewDialog( ( bool sel )=>
		{
			// Guards against the panel having been destroyed before the dialog closed.
			DebugUtils.Assert( this != null, "在Lambda演算中对象无效" ); if( this == null ){ return; }
			_webDialog.Dismiss( true );
			_webDialog = null;
			EnableInputs( true );
			_isDecided = false;
		}, "使用协议", DataManager.accessor.getWebURL("web/support/article"));
	}
	
 	/// <summary>
 	///  自身の一連のアニメーションが終了した際に呼ばれる
 	/// </summary>
 	private void TweenEventReceiver()
 	{
		_isPlayingTween = false;
 		// Anything but Forward means the closing tween just ended, so the panel removes itself.
 		if( _tweenPanel.direction != AnimationOrTween.Direction.Forward )
 		{
			_seqObj = null;
			gameObject.SetActive( false );
			Destroy( gameObject );
 		}
 	}
}
