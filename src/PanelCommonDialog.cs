/*
 * A reusable modal dialog: each SetCommonDialog call shows the panel, fills title, message and
 * buttons, and stores one result route (a bool callback or a SendMessage target), clearing the
 * other. A button press or the Android back key goes through Decide. Decide accepts only the first
 * decision per showing, delivers the result, and then hides the panel unless the receiver
 * dismissed it or opened a new dialog in the meantime. Update picks up a banner texture requested
 * from the asset bundle manager once it has loaded.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;

/// <summary>
/// 共通ダイアログ(プレハブ 2D/Prefab/Common/Panel_Common)。
/// SetCommonDialog でタイトル・本文・ボタンを設定して表示する。ボタンの UIButtonMessage が
/// OnClickOK / OnClickCancel を送り、結果は callback(true/false) か、
/// target の funcName へ押されたボタンの文言で届く。その中で Dismiss も再設定もされなければ
/// ダイアログは非表示になる。文言はフィールドに保持し、割り当てられたラベルにも表示する。
/// </summary>
public class PanelCommonDialog : MonoBehaviour
{
	public enum TitleType
	{
		None,			// タイトルなし
		Texture,		// 共通アトラスのスプライト名
		SimpleTexture,	// Resources のテクスチャパス
		TextOnly,		// 文字のみ
		String,			// 文字(タイトル枠つき)
		CommonBase,		// 文字(共通ベースつき)
	}

	public enum BannerPosition
	{
		Bottom,
	}

	/// <summary>
	/// 本文の下に出すバナー(アセットバンドルのテクスチャ+文言)
	/// </summary>
	public class BannerItem
	{
		public string _path;			// バンドルパス(空ならテクスチャなし)
		public string _fileName;		// アセット名
		public string _text;			// バナーの文言
		public BannerPosition _pos;
		public Vector2 _size;
	}

	// プレハブで割り当てる表示物(無いものは使わない)
	public UILabel		_titleLabel;
	public UISprite		_titleSprite;
	public UITexture	_titleTexture;
	public UILabel		_messageLabel;
	public GameObject	_btnOK;
	public GameObject	_btnCancel;
	public UILabel		_okLabel;
	public UILabel		_cancelLabel;
	public GameObject	_fadeBG;
	public UITweener	_tweenPanel;
	public UITexture	_bannerTexture;
	public UILabel		_bannerLabel;

	// 表示中の内容
	public TitleType	_titleType = TitleType.None;
	public string		_titleText = string.Empty;
	public string		_messageText = string.Empty;
	public string		_okText = "OK";
	public string		_cancelText = "取消";
	public bool			_withOK = false;
	public bool			_withCancel = false;
	public BannerItem	_banner = null;

	private Action<bool>	_callback = null;
	private GameObject		_target = null;
	private string			_funcName = null;
	/// <summary>
	/// When false, the back key presses OK instead if OK is shown, even while a cancel button is
	/// visible.
	/// </summary>
	private bool			_cancelByBackKey = true;	// バックキーでキャンセルを押すか
	private bool			_decided = false;			// 1回の表示で1度だけ決定する
	private bool			_shown = false;
	/// <summary>
	/// Counts Show calls so Decide can tell whether the result receiver re-used the dialog.
	/// </summary>
	private int				_showCount = 0;				// 表示(再設定)した回数

	/// <summary>
	/// Matches NGUI color tags such as [FF0000] or the closing [-], so GetMaxTxtWidth leaves them
	/// out of the width.
	/// </summary>
	static readonly Regex _colorTag = new Regex( @"\[([0-9A-Fa-f]{6}|-)\]" );

	public void SetCommonDialog( Action<bool> callback, TitleType titleType, string title, string message, bool okButton )
	{
		SetCommonDialog( callback, titleType, title, message, okButton, false );
	}

	public void SetCommonDialog( Action<bool> callback, TitleType titleType, string title, string message, bool okButton, bool cancelButton )
	{
		_callback = callback;
		_target = null;
		_funcName = null;
		Show( titleType, title, message, okButton, cancelButton );
	}

	/// <summary>
	/// 結果を target.SendMessage(funcName, 押されたボタンの文言) で返す版
	/// </summary>
	public void SetCommonDialog( GameObject target, string funcName, TitleType titleType, string title, string message, bool okButton, bool cancelButton )
	{
		_callback = null;
		_target = target;
		_funcName = funcName;
		Show( titleType, title, message, okButton, cancelButton );
	}

	public void SetCommonDialogWithBanner( Action<bool> callback, TitleType titleType, string title, string message, BannerItem banner, bool okButton, bool cancelButton )
	{
		SetCommonDialog( callback, titleType, title, message, okButton, cancelButton );

		// Show has just cleared _banner, so the banner has to be assigned after SetCommonDialog;
		// Update then fetches its texture when _path is not empty.
		_banner = banner;
		if( _bannerLabel != null ) {
			_bannerLabel.text = banner._text;
		}
		if( _bannerTexture != null ) {
			_bannerTexture.transform.localScale = new Vector3( banner._size.x, banner._size.y, 1.0f );
		}
		if( !string.IsNullOrEmpty( banner._path ) ) {
			AssetBundleManager.Get().LoadRequest( typeof(Texture2D), banner._path, banner._fileName );
		}
	}

	public void SetOKButtonTxt( string text )
	{
		_okText = text;
		if( _okLabel != null ) {
			_okLabel.text = text;
		}
	}

	public void SetCancelButtonTxt( string text )
	{
		SetCancelButtonTxt( text, true );
	}

	/// <summary>
	/// backKey が false ならバックキーでこのボタンを押さない(OK 側になる)
	/// </summary>
	public void SetCancelButtonTxt( string text, bool backKey )
	{
		_cancelText = text;
		_cancelByBackKey = backKey;
		if( _cancelLabel != null ) {
			_cancelLabel.text = text;
		}
	}

	/// <summary>
	/// 閉じる。destroy なら破棄、そうでなければ非表示にして再利用できるようにする
	/// </summary>
	public void Dismiss()
	{
		Dismiss( false );
	}

	public void Dismiss( bool destroy )
	{
		// Marking the showing as decided stops a later button press or back key from sending a
		// result for a closed dialog.
		_decided = true;
		_shown = false;
		if( destroy ) {
			Destroy( gameObject );
		} else {
			gameObject.SetActive( false );
		}
	}

	public void EnableFadeBG( bool enable )
	{
		if( _fadeBG != null ) {
			_fadeBG.SetActive( enable );
		}
	}

	public void EnableTweener( bool enable )
	{
		if( _tweenPanel != null ) {
			_tweenPanel.enabled = enable;
		}
	}

	/// <summary>
	/// 最も長い行の幅(全角1文字 = scale、半角 = scale/2、カラータグは数えない)
	/// </summary>
	public static int GetMaxTxtWidth( string text, float scale )
	{
		float max = 0.0f;
		// Example at scale 20: "[FF0000]Aあ[-]" loses its tags, leaving 'A' (10) plus 'あ' (20), so
		// the width is 30; any character above code 128 counts as full width.
		foreach( string line in _colorTag.Replace( text, string.Empty ).Split( '\n' ) ) {
			float width = 0.0f;
			foreach( char c in line ) {
				width += (c > 128) ? scale : scale * 0.5f;
			}
			if( width > max ) {
				max = width;
			}
		}
		return (int)max;
	}

	// OK ボタン(UIButtonMessage)
	void OnClickOK()
	{
		Decide( true );
	}

	// Cancel ボタン(UIButtonMessage)
	void OnClickCancel()
	{
		Decide( false );
	}

	void Show( TitleType titleType, string title, string message, bool okButton, bool cancelButton )
	{
		gameObject.SetActive( true );
		_decided = false;
		_shown = true;
		_showCount++;
		_banner = null;

		_titleType = titleType;
		_titleText = title;
		_messageText = message;
		_withOK = okButton;
		_withCancel = cancelButton;

		if( _titleLabel != null ) {
			// The three text title types share the label; for every other type it is emptied and
			// hidden.
			bool text = (titleType == TitleType.TextOnly || titleType == TitleType.String || titleType == TitleType.CommonBase);
			_titleLabel.text = text ? title : string.Empty;
			_titleLabel.gameObject.SetActive( text );
		}
		if( _titleSprite != null ) {
			_titleSprite.gameObject.SetActive( titleType == TitleType.Texture );
			if( titleType == TitleType.Texture ) {
				_titleSprite.spriteName = title;
			}
		}
		if( _titleTexture != null ) {
			_titleTexture.gameObject.SetActive( titleType == TitleType.SimpleTexture );
			if( titleType == TitleType.SimpleTexture ) {
				_titleTexture.mainTexture = Resources.Load( title ) as Texture2D;
			}
		}
		if( _messageLabel != null ) {
			_messageLabel.text = message;
		}
		if( _btnOK != null ) {
			_btnOK.SetActive( okButton );
		}
		if( _btnCancel != null ) {
			_btnCancel.SetActive( cancelButton );
		}
		if( _bannerTexture != null ) {
			_bannerTexture.mainTexture = null;
		}
		if( _bannerLabel != null ) {
			_bannerLabel.text = string.Empty;
		}
		if( _tweenPanel != null && _tweenPanel.enabled ) {
			_tweenPanel.Play( true );
		}
	}

	void Decide( bool ok )
	{
		// Ignores a second press, or a back key in the same frame as a click, once the first
		// decision is taken.
		if( _decided ) {
			return;
		}
		_decided = true;

		// Snapshot taken before the result is delivered. If the receiver calls SetCommonDialog
		// again, Show bumps _showCount and the new dialog stays open. If it calls Dismiss, _shown
		// turns false. Only when neither happens is the dialog dismissed here.
		int showCount = _showCount;
		if( _callback != null ) {
			_callback( ok );
		} else if( _target != null ) {
			// The target receives the button's current caption, not a bool, so it must compare
			// against whatever SetOKButtonTxt or SetCancelButtonTxt last set.
			_target.SendMessage( _funcName, ok ? _okText : _cancelText, SendMessageOptions.DontRequireReceiver );
		}

		// 呼び出し側が閉じも再設定もしなかったら閉じる
		if( _shown && showCount == _showCount ) {
			Dismiss( false );
		}
	}

	void Update()
	{
		// バナーのテクスチャ読み込み待ち
		if( _banner != null && _bannerTexture != null && _bannerTexture.mainTexture == null && !string.IsNullOrEmpty( _banner._path ) ) {
			// Polled every frame; mainTexture stays null until the manager returns the loaded
			// texture, so the check keeps retrying.
			_bannerTexture.mainTexture = AssetBundleManager.Get().GetObject( typeof(Texture2D), _banner._fileName, _banner._path ) as Texture2D;
		}

		// Android のバックキー: キャンセルがあればキャンセル、なければ OK
		if( SequenceManager.IsAndroidBack() && !_decided ) {
			if( _withCancel && _cancelByBackKey ) {
				// The back-key flag is cleared before the click so the same press is not handled
				// again; if neither button is shown, the flag is left as it is.
				SequenceManager.SetAndroidBack( false );
				OnClickCancel();
			} else if( _withOK ) {
				SequenceManager.SetAndroidBack( false );
				OnClickOK();
			}
		}
	}
}
