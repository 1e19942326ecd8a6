/*
 * Shows a web page in a view fitted to a frame marked by two transforms, and reports the close
 * button through a callback. The view object is created per SetWebViewDialog call and destroyed on
 * re-set, Dismiss or OnDestroy, so at most one exists per dialog.
 */
using UnityEngine;
using System;

/// <summary>
/// Webページを枠内に出すダイアログ(プレハブ Panel_Web)。
/// 閉じるボタンでコールバックを呼ぶ。閉じるのは呼び出し側(Dismiss)。
/// </summary>
public class PanelWebDialog : MonoBehaviour
{
	public Camera		_uiCamera;
	public UILabel		_txtTitle;
	public Transform	_nullWebTopLeft;		// Web表示枠の左上
	public Transform	_nullWebBottomRight;	// Web表示枠の右下
	public GameObject	_reloadButton;			// 再読み込み(普段は非表示)

	private Action<bool>	_callback;
	private GameObject		_webViewObject;

	void Awake()
	{
		_callback		= null;
		_webViewObject	= null;
		_reloadButton.SetActive(false);
	}

	void OnDestroy()
	{
		DestroyWebView();
	}

	public void SetWebViewDialog(Action<bool> callback, string title, string url)
	{
		_callback		= callback;
		_txtTitle.text	= title;

		// Web表示はスクリーン座標(左上原点)
		Vector3 leftTop		= _uiCamera.WorldToScreenPoint(_nullWebTopLeft.position);
		Vector3 rightBottom	= _uiCamera.WorldToScreenPoint(_nullWebBottomRight.position);
		// Unity screen y runs up from the bottom, so y is flipped for a top-left origin; on a
		// 720-pixel-high screen, corners at (100,600) and (500,200) give Rect(100,120,400,400).
		Rect r = new Rect(leftTop.x, Screen.height - leftTop.y, rightBottom.x - leftTop.x, leftTop.y - rightBottom.y);

		DestroyWebView();
		_webViewObject = WebViewer.CreateWebViewInstance(r, url, gameObject);
	}

	public void Dismiss(bool destroy)
	{
		DestroyWebView();
		gameObject.SetActive(false);
		if (destroy) {
			Destroy(gameObject);
		}
	}

	void DestroyWebView()
	{
		if (_webViewObject != null) {
			Destroy(_webViewObject);
			_webViewObject = null;
		}
	}

	//----------------------------------------------------------
	// ボタン

	void OnClickClose()
	{
		SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
		_callback(true);
	}

	void OnClickReload()
	{
		if (_webViewObject != null) {
			_webViewObject.SendMessage("Reload", SendMessageOptions.DontRequireReceiver);
		}
	}
}
