/*
 * Shows modal system messages one at a time from a prefab and queues any that arrive while one is
 * open. SetErrorWindow either builds a window and calls ShowErrorWindow or enqueues a
 * WindowElement, and the static _onShow flag stays set until the queue is empty. ShowErrorWindow
 * sizes the panel, sets up the buttons, blocks input outside the SystemWindow layer and hides any
 * web view. Execute or Cancel runs the callback once and plays the tween backwards.
 * TweenEventReceiver then restores input, destroys the window and calls CheckNextWindow to show
 * the next queued message.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;


public class SystemWindow : MonoBehaviour
{

	//Window tweenのTweenコンポーネント
	public UITweener _tweenPanel;
    // ウィンドウを表示するためのプレートコンポーネント
    public UISprite _base;
    // エラーメッセージの為のテキストコンポーネント
    public UILabel _message;

    // OK ボタン用の表示テキストコンポーネント
    public UILabel _okMsg;
    // Cancel ボタン用の表示テキストコンポーネント
    public UILabel _cancelMsg;
    

    // OKとCancelのボタン全体を管理する位置コンポーネント
    public GameObject _nullButton;
    // システムアイテム全体を管理する位置コンポーネント
    public Transform _nullItems;

    // Okボタン
    public UIButton _btnOK;
    // Cancelボタン
    public UIButton _btnCancel;

    /// <summary>
    /// Receives true from OK and false from Cancel, and is set for each window from its
    /// WindowElement.
    /// </summary>
    private Action<bool> _callback;

    //webviewを非表示にしたかどうか
    private bool _webHide;

    //意思決定したかどうか。判定することを制限する
    private bool _decided;

    //TweenPanelが再生中かどうか
    private bool _isPlayingTween;

	/// <summary>
	/// Holds the arguments of one pending window; a null button label means that button is hidden.
	/// </summary>
	private class WindowElement
	{
		public WindowElement(Action<bool> _cb, String _msg, String _ok, String _cancel)
		{
			callback	= _cb;
            message     = _msg;
			okButton	= _ok;
			cancelButton= _cancel;
		}
		public Action<bool> callback;
		public string message;
		public string okButton;
		public string cancelButton;
	}

	//ウィンドウが表示中かどうか
	private static bool _onShow = false;

	//表示待機中のウィンドウのバッファ
	private static Queue _windowList = new Queue();

	/// <summary>
	/// True while a window is visible or any are waiting in the queue.
	/// </summary>
	public static bool isWindowExist { get{ return _onShow || _windowList.Count > 0; } }

    void Awake()
    {
        _isPlayingTween = false;
    }

    // Update is called once per frame
    void Update()
    {
        // The back key is ignored while the open or close tween plays. When Cancel is shown the
        // key cancels, and it presses OK only when Cancel is hidden.
        if( SequenceManager.IsAndroidBack() && !_isPlayingTween )
        {
            //キャンセルボタンが利用可能なときのみ
            if (_btnCancel.gameObject.activeSelf)
            {
                if (_btnCancel.isEnabled == true)
                {
                    Cancel();
                }
            }
            else if (_btnOK.gameObject.activeSelf)
			{
				if (_btnOK.isEnabled == true)
				{
					Execute();
				}
			}

        }
    }

    void OnDestroy()
    {
        // Runs each time a closed window is destroyed and frees the assets it no longer uses.
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }


    /// <summary>
    /// Counts characters above code 128 as two and all others as one, so "aあ" gives 3.
    /// </summary>
    int CountWidth(String str)
    {
        int gaiji = 0;
        foreach(char c in str.ToCharArray())
        {
            if (c > 128)
            {
                gaiji++;
            }
            gaiji++;
        }

        return gaiji;
    }

    void setWindowSize( string message, bool withButton )
    {
        int lnMax = 10;
        string[] lstLine = message.Split( '\n' );
        foreach( string line in lstLine )
        {
            int len = line.Length;
            if( lnMax < len )
            {
                lnMax = len;
            }
        }

        //暫定ウィンドウサイズ
		float winW = PanelCommonDialog.GetMaxTxtWidth(message, _message.transform.localScale.x) + 60;

        // Height grows by the label's y scale plus 5 for each line split on '\n'.
        float winH = (_message.transform.localScale.y + 5) * lstLine.Length;

        // Adds 80 by 70 of padding around the text area.
        Vector3 winS = new Vector3(winW + 80, winH + 70, 1);

        if( winW > winS.x )
        {
            winS.x = winW;
        }
        // Width is clamped to 550..850. A text width of 300 gives winW 360 and a panel width of
        // 440, which is raised to 550. A winW of 900 gives 980, which is cut to 850.
        if (winS.x < 550)
        {
            winS.x = 550;
        }
		if (winS.x > 850)
		{
			winS.x = 850;
		}

        if( withButton )
        {
            // The extra 60 leaves room for the button row below the text.
            winS.y += 60;
        }

        _base.transform.localScale = winS;

        _message.lineWidth = (int)winW + 60;

        Vector3 xy = _nullItems.localPosition;
        // The item root sits at half the panel height, and the message is placed 40 below it.
        xy.y = winS.y / 2;
        _nullItems.localPosition = xy;

        xy = _message.transform.localPosition;
        xy.y = -40;
        _message.transform.localPosition = xy;
        _message.text = message;


        if( withButton )
        {
            xy = _nullButton.transform.localPosition;
            // The button row sits 40 below the last line of the message, whose top is itself 40
            // below the item root.
            xy.y = -40 -  winH -40;
            _nullButton.transform.localPosition = xy;
        }
    }

    static public void SetErrorWindow(Action<bool> callback, string message, string okButton, string cancelButton)
    {
        // _onShow stays set while the queue drains, so a window requested from another window's
        // callback waits its turn.
        if (!_onShow)
        {
            // Each window, including those created from the queue, is made persistent across
            // scene loads.
            GameObject window = Instantiate(Resources.Load("2D/Prefab/System/SystemWindow")) as GameObject;
            window.name = "SystemWindow";
            DontDestroyOnLoad(window);
            SystemWindow _this = window.GetComponent<SystemWindow>();
            _this.ShowErrorWindow(new WindowElement(callback, message, okButton, cancelButton));
        }
        else
        {
            // Windows are queued in arrival order and shown by CheckNextWindow after the current
            // one closes.
            _windowList.Enqueue(new WindowElement(callback, message, okButton, cancelButton));
        }
    }

	public static void CheckNextWindow(SystemWindow org)
	{
        org = null;

        // When the queue is empty, _onShow is cleared so the next SetErrorWindow call builds a
        // window directly.
        if (_windowList.Count > 0)
		{
			//Window作る
			WindowElement we = (WindowElement)_windowList.Dequeue();

			GameObject window = Instantiate(Resources.Load("2D/Prefab/System/SystemWindow")) as GameObject;
			window.name = "SystemWindow";
			DontDestroyOnLoad(window);
			SystemWindow _this = window.GetComponent<SystemWindow>();
			_this.ShowErrorWindow(we);
		}
		else
		{
			_onShow = false;
		}
	}

    void ShowErrorWindow(WindowElement elem)
    {
		// Marks a window as visible; only CheckNextWindow clears this flag.
		_onShow = true;
        // 共通で設生するもの

		_callback = elem.callback;

        bool withButton = true;

        // The space for the button row is left out only when both labels are null.
        if (elem.okButton == null && elem.cancelButton == null)
        {
            withButton = false;
        }

        setWindowSize( elem.message, withButton );

        // 各ボタン別に必要なもののみ設生する
        if (elem.okButton == null)
        {
            // With only Cancel present, that button is moved to the centre; the branch below
            // centres OK in the opposite case.
            _btnOK.gameObject.SetActive(false);
            //もうCancel以外ボタンがない場合はCancelボタンがステージの真ん中に移動させてから表示
			_btnCancel.transform.localPosition = Vector3.zero;
		}
        else if (elem.cancelButton == null)
        {
			_btnCancel.gameObject.SetActive(false);
			_btnOK.transform.localPosition = Vector3.zero;
        }

        // Okボタンが必要なら設生を開始する
        if (elem.okButton != null)
        {
            _btnOK.gameObject.SetActive(true);
			_btnOK.isEnabled = true;
            _okMsg.text = elem.okButton;
        }

        // Cancelが必要なら設生する
        if (elem.cancelButton != null)
        {
            _btnCancel.gameObject.SetActive(true);
			_btnCancel.isEnabled = true;
            _cancelMsg.text = elem.cancelButton;
        }

        // Other UI stays locked through the opening tween; TweenEventReceiver keeps it locked
        // after opening and unlocks it only after closing.
        EnableInput(false);

        _webHide = false;
        GameObject webviewObj = WebViewer.FindWebViewInstance(null, true);
        if (webviewObj != null)
        {
            // _webHide records that this window hid the web view, so Execute or Cancel shows it
            // again only in that case.
            _webHide = true;
            // webviewを非表示状態にするために、隠した事を取得できるようにフラグを立てる
            webviewObj.SendMessage("SetVisibility", false, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// もし入力を無効にする状況なら、入力メソッドを操作する
    /// </summary>
    /// <param name="enable"></param>
    void EnableInput(bool enable)
    {
        if (FingerGestures.Instance != null)
        {
            FingerGestures.Instance.enabled = enable;
        }
        Camera[] _cameras = Camera.allCameras;
        if (_cameras != null)
        {
            // UI cameras on the SystemWindow layer stay enabled, so the window's own buttons still
            // work while all other UI input is blocked.
            int layer = LayerMask.NameToLayer("SystemWindow");
            DebugUtils.Log("=========Camera :" + _cameras.Length, eDebugLogLevel.Verbose);
            foreach (Camera camera in _cameras)
            {
                UICamera uICamera = camera.GetComponent<UICamera>();
                if (uICamera != null)
                {
                    if (uICamera.gameObject.layer != layer)
                    {
                        uICamera.enabled = enable;
                    }
                }
            }
        }
    }

    void Execute()
    {
        // _decided lets OK and Cancel act once per window, so a double tap or the back key cannot
        // run the callback twice.
        if (_decided) return;
        _btnOK.isEnabled = false;
        _decided = true;

        // 効果音を鳴らす
        SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
        if (_callback != null)
        {
            // The callback runs before the closing tween starts, while this window still counts as
            // shown.
            _callback(true);
        }

        // Playing the tween backwards closes the window, and TweenEventReceiver is called when it
        // ends.
        _tweenPanel.Play(false);
        _isPlayingTween = true;

        // ウィンドウが表示前に webviewが非表示になっていれば表示状態に戻す
        GameObject webviewObj = WebViewer.FindWebViewInstance( null, false );
        if ( ( webviewObj != null ) && _webHide )
        {
            webviewObj.SendMessage("SetVisibility", true, SendMessageOptions.DontRequireReceiver);
        }
    }

    void Cancel()
    {
        if (_decided) return;
        _btnCancel.isEnabled = false;
        _decided = true;

        // 効果音を鳴らす
        SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
        if (_callback != null)
        {
            // Follows the same steps as Execute but passes false.
            _callback(false);
        }

        _tweenPanel.Play(false);
        _isPlayingTween = true;

        // ウィンドウが表示前に webviewが非表示になっていれば表示状態に戻す
        GameObject webviewObj = WebViewer.FindWebViewInstance(null, false);
        if ((webviewObj != null) && _webHide)
        {
            webviewObj.SendMessage("SetVisibility", true, SendMessageOptions.DontRequireReceiver);
        }

    }

	//TweenのEventReceiverに追加する。

    //ウィンドウが非表示になった時、次のウィンドウがあれば表示する
    void TweenEventReceiver()
    {
        _isPlayingTween = false;

        // A forward finish means the opening animation ended, so the window stays up and input
        // stays blocked.
        if (_tweenPanel.direction == AnimationOrTween.Direction.Forward)
        {
            //Tweenが終わっても入力は禁止のままにする
            EnableInput(false);
            return;
        }
        else
        {
            //入力を許可する
            EnableInput(true);

			// The window is deactivated and destroyed before the next queued window is created.
			this.gameObject.SetActive(false);
			Destroy(this.gameObject);

			CheckNextWindow (this);
        }

    }
}
