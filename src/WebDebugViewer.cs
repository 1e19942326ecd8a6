/*
 * Tries web content two ways: an embedded web view placed between two anchor transforms, toggled
 * by OnClickLot, and a web dialog prefab opened by OnClickFull. The two input fields supply the
 * URLs. Each opener first calls DestroyWebView, which tears down whichever one is open, so at most
 * one exists at a time.
 */
using UnityEngine;

public class WebDebugViewer : MonoBehaviour
{
    public Camera       _uiCamera; 
    public Transform    _nullWebTopLeft;
    public Transform    _nullWebBottomRight;
    public UIInput      _inputLotWeb;
    public UIInput      _inputFullWeb;

    private     GameObject      _webViewObject;
    private     PanelWebDialog     _webDialog;


    void Awake()
    {

    }
        // Use this for initialization
    void Start()
    {
        _inputLotWeb.text = "http://203.0.113.10/web_test/test/gacha.html";
        _inputFullWeb.text = "http://203.0.113.10/web_test/test/full.html";

    }
    
    // Update is called once per frame
    void Update()
    {

    }

    void OnClickBack()
    {
        SequenceManager.ChangeSequence( "TitleTop" );
    }

    void OnClickReload()
    {
        if (_webViewObject != null) {
            // DontRequireReceiver keeps SendMessage from logging an error when nothing on the web
            // view handles Reload.
            _webViewObject.SendMessage( "Reload", SendMessageOptions.DontRequireReceiver );
        }
    }

    void OnClickLot()
    {
        // A second press closes the open view instead of recreating it.
        if (_webViewObject != null) {
            DestroyWebView();
            return;
        }

        // At this point _webViewObject is already null, so this call only dismisses an open
        // dialog.
        DestroyWebView();

        // WorldToScreenPoint measures y from the bottom of the screen, so the rect's top is
        // Screen.height minus the top-left y. On a 960-pixel-high screen, a top-left of (100, 800)
        // and a bottom-right of (540, 200) give x 100, y 160, width 440 and height 600.
        Vector3     webTopLeftPos = _uiCamera.WorldToScreenPoint( _nullWebTopLeft.position );
        Vector3     webBottomRightPos = _uiCamera.WorldToScreenPoint( _nullWebBottomRight.position );

        // ウェブビューウィンドウのサイズと座標を決めて、WebView生成
        _webViewObject = WebViewer.CreateWebViewInstance(new Rect(webTopLeftPos.x, Screen.height - webTopLeftPos.y, 
                                                         webBottomRightPos.x - webTopLeftPos.x, 
                                                         webTopLeftPos.y - webBottomRightPos.y),
                                                         _inputLotWeb.text,
                                                         gameObject );
    }

    void OnClickFull()
    {
        DestroyWebView();

        GameObject  webDialogObj = Instantiate( Resources.Load( "2D/Prefab/Common/Panel_Web" ) ) as GameObject;
        _webDialog = webDialogObj.GetComponent<PanelWebDialog>();
        _webDialog.SetWebViewDialog( (bool sel) => {
            DebugUtils.Assert( this != null, "在Lambda演算中对象无效" );
            // Unity's overloaded == reports a destroyed component as null, so the callback returns
            // if this viewer is gone before the dialog closes.
            if (this == null) {
                return;
            }

            _webDialog.Dismiss( true );
            _webDialog = null;
            
        }, _inputFullWeb.text, _inputFullWeb.text );

        _webDialog._reloadButton.gameObject.SetActive( true );
    }

    void DestroyWebView()
    {
        // 現在見てるウェブを破棄
        if (_webViewObject != null) {
            Destroy( _webViewObject );
            _webViewObject = null;
        }

        if (_webDialog != null) {
            _webDialog.Dismiss( true );
            _webDialog = null;
        }
    }
}
