/*
 * Shows one embedded web page on a GameObject named WebViewObject and turns messages sent from the
 * page into game actions. The static create methods remove any existing view, add this component
 * and a WebViewObject, register WebViewCallback as the message handler, set margins and a session
 * cookie, then load a URL or post data and make the view visible. Each message is split into a
 * scheme and a query string, forwarded to the remembered parent object by SendMessage, and then
 * matched against fixed schemes that change sequence, open links, copy text or start the cover
 * event. The static _parent field is shared by every instance and replaced by each create call.
 */
#define DISP_DEBUG_LOG

using UnityEngine;
using System;
using MiniJSON;


//=============================================================================
public class WebViewer : MonoBehaviour
{
    /// <summary>
    /// Receiver of forwarded page messages; being static it does not belong to any one view, and
    /// the latest assignment wins.
    /// </summary>
    private static GameObject _parent = null;

    /// <summary>
    /// Public, and set to true only in the GoScenario branch of WebViewCallback.
    /// </summary>
    public bool _closeReq = false;
    /// <summary>
    /// Refreshed from the view on each FinishLoad message and forced to true by a CanGoBack
    /// message; it keeps its last value in between.
    /// </summary>
    public bool _canGoBack = false;

    //==================================================
    /** <!-- CreateWebViewInstance -->
        @brief インスタンス生成.
        */
    //==================================================
    public static GameObject CreateWebViewInstance( Rect window, string url, GameObject parent )
    {
        DebugUtils.Log( "Open WebViewInstance : URL = " + url, eDebugLogLevel.Verbose );

        // Removes any earlier view found by name so only one WebViewObject is kept; passing null
        // as parent leaves _parent unchanged until it is assigned below.
        Destroy( FindWebViewInstance( null, false ) );

        var goWebView = new GameObject( "WebViewObject" );

        var viewer = goWebView.AddComponent<WebViewer>();
        var mWebView = goWebView.AddComponent<WebViewObject>();

        // Registers this new component's WebViewCallback as the handler for page messages before
        // margins, cookie or content are set.
        mWebView.Init ( viewer.WebViewCallback, AppInit.userAgent );

        DebugUtils.Log( "Check: " + (viewer != null ? "viewer" : "ERROR" ) + "/"+ (mWebView != null ? "WebView" : "ERROR" ), eDebugLogLevel.Verbose ); 

        // The third and fourth arguments are the far edges computed from the rect: a window at x
        // 10, y 20 with width 300 and height 400 passes 10, 20, 310, 420.
        mWebView.SetMargins( (int)window.x, (int)window.y, (int)(window.x + window.width), (int)(window.y + window.height) );
        // The sid cookie is set only when both a session and an accessor exist; otherwise the page
        // loads without it.
        if( (DataManager.session != null) && (DataManager.accessor != null) )
        {
            mWebView.SetCookie( "sid", DataManager.session.sid, "/", DataManager.accessor.provider.ServerDomain );
        }

        mWebView.LoadURL( url );
        mWebView.SetVisibility( true );

        _parent = parent;

        return goWebView;
    }
    //==================================================
    /** <!-- CreateTermWebViewInstance -->
        @brief 規約ビューImstance生成.
        */
    //==================================================
    public static GameObject CreateTermWebViewInstance( GameObject parent )
    {
        Destroy( FindWebViewInstance( null, false ) );

        var goWebView = new GameObject( "WebViewObject" );

        var viewer = goWebView.AddComponent<WebViewer>();
        var mWebView = goWebView.AddComponent<WebViewObject>();

        mWebView.Init ( viewer.WebViewCallback, AppInit.userAgent );

        DebugUtils.Log( "Check: " + (viewer != null ? "viewer" : "ERROR" ) + "/"+ (mWebView != null ? "WebView" : "ERROR" ), eDebugLogLevel.Verbose ); 

        // Covers the whole screen and gets its content from PostData with the parent object
        // instead of LoadURL; the other steps match CreateWebViewInstance.
        mWebView.SetMargins ( 0, 0, Screen.width, Screen.height );
        if( (DataManager.session != null) && (DataManager.accessor != null) )
        {
            mWebView.SetCookie( "sid", DataManager.session.sid, "/", DataManager.accessor.provider.ServerDomain );
        }
        mWebView.PostData( parent );
        mWebView.SetVisibility ( true );

        _parent = parent;

        return goWebView;
    }

    //==================================================
    /** <!-- DestroyWebViewInstance -->
        @brief インスタンス解放.
        */
    //==================================================
    public static void DestroyWebViewInstance()
    {
        // GameObject.Find returns only an active object with this exact name, so an inactive view
        // is left in place, and only the first match is destroyed.
        var objs = GameObject.Find ("WebViewObject");
        if (objs)
        {
            GameObject.Destroy (objs);
        }
    }

    //==================================================
    /** <!-- FindWebViewInstance -->
        @brief インスタンス検索.
        @param parent WebViewInstanceを使用するオブジェクト
        @param visibleOnly 表示中のインスタンスに限定するか否か
        */
    //==================================================
    public static GameObject FindWebViewInstance( GameObject parent, bool visibleOnly )
    {
        var objs = GameObject.Find ("WebViewObject");
        if( objs != null )
        {
            // A non-null parent replaces _parent even when the visibility test below then returns
            // null.
            if( parent != null )
            {
                _parent = parent;
            }
            // With visibleOnly set, an object lacking the WebViewObject component or currently
            // hidden counts as not found.
            if( visibleOnly )
            {
                WebViewObject objWebView = objs.GetComponent<WebViewObject>();
                if( (objWebView == null) || (objWebView.GetVisibility() == false) )
                {
                    objs = null;
                }
            }
        }
        return objs;
    }
    
    private void Update()
    {
        // While a sequence transition is in progress (any state other than Max), the view is
        // hidden; this method only ever hides it, never shows it again.
        if( SequenceManager.GetTransitionState() != LoadingTransition.TransitionState.Max )
        {
            if( GetComponent<WebViewObject>().GetVisibility() == true ) 
            {
                GetComponent<WebViewObject>().SetVisibility( false );             
            }
        }
        
    }
    //==================================================
    /** <!-- OnLevelWasLoaded -->
        @brief シーンが切り替わったら終了処理を行う.
        */
    //==================================================
    private void OnLevelWasLoaded(int level)
    {
		// When the newly loaded scene is Lottery or Reward the view is kept; any other scene
		// destroys this GameObject.
		string name = Application.loadedLevelName;
		if((name=="Lottery")||(name=="Reward")){
			return;
		}
		
        Destroy( gameObject );
    }

    //==================================================
    /** <!-- WebViewCallback -->
        @brief コールバック受付関数.
        @param msg URL(スキーム付き)
    */
    //==================================================
    private void WebViewCallback(string msg)
    {
        DebugUtils.Log( string.Format( "CallFromJS[{0}]", msg ), eDebugLogLevel.Web );

        string scheme = string.Empty;
        string param = string.Empty;

        // Splits at the first '?': "GoShop" gives scheme GoShop and an empty param,
        // "CopyClipboard?text=a&dialog=1" gives scheme CopyClipboard and param text=a&dialog=1. A
        // '?' at position 0 fails index > 0, so the whole message becomes the scheme.
        int index = msg.IndexOf( '?' );
        if( index > 0 )
        {
            scheme = msg.Substring ( 0, index );
            param = msg.Substring( msg.IndexOf ( '?' ) + 1 );
        }
        else
        {
            scheme = msg;
            param = string.Empty;
        }

        if( _parent != null )
        {
            DebugUtils.Log( "SendMessage to " + _parent.name + " Method:" + scheme + " Param:" + param, eDebugLogLevel.Web );
            // Every message, known scheme or not, first reaches the parent as a method named
            // WebView plus the scheme, such as WebViewGoShop with the query string as argument;
            // DontRequireReceiver means a parent without that method raises no error.
            _parent.SendMessage ( "WebView" + scheme, param, SendMessageOptions.DontRequireReceiver );
        }

        switch ( scheme )
        {
        case "GoPresent":
            SequenceManager.ChangeSequence ("Present");
            break;
        case "GoParty":
            SequenceManager.ChangeSequence ("Party");
            break;
        case "GoCompose":
            SequenceManager.ChangeSequence ("Compose");
            break;
        case "GoGacha":
            SeqLottery.SetGlobalMode ();
            SequenceManager.ChangeSequence ("Lottery");
            break;
        case "GoFriend":
            SequenceManager.ChangeSequence ("Friend");
            break;
        case "GoShop":
            SequenceManager.ChangeSequence ("Shop");
            break;
        case "GoMenu":
            SequenceManager.ChangeSequence ("Option");
            break;
        case "GoWeb":
            // param is the raw text after '?', passed to Application.OpenURL as it stands, without
            // unescaping.
            Application.OpenURL( param );
            break;
        case "GoScenario":
        {
			// id stays -1 only when no two-part id=value pair appears; int.TryParse writes 0 on
			// failure, so id=abc yields 0, and with repeated id pairs the last one wins.
			var id = -1;
            string[] prms = param.Split ( '&' );
            foreach( var prm in prms )
            {
	            var tmp = prm.Split ('=');
	            if ((tmp.Length == 2) && (tmp[0] == "id"))
	            {
		            int.TryParse(tmp[1], out id);
	            }
	        }
	        SeqOption.ShowSelectedQuest(QuestType.Event,id);
            _closeReq = true;
        }
	        break;
        case "GoSPQuest":
            // Sets the map statics and the two PlayerPrefs keys before changing sequence, so Map
            // starts with town 0 of area 1.
            SeqMap._currentMapType = SeqMap.MapType.Town;
            SeqMap._currentAreaID = 1;
            SeqMap._currentTownID = 0;
            PlayerPrefs.SetInt ("LastFrom1", 0);
            PlayerPrefs.SetInt ("LastTo1", -1);
            SequenceManager.ChangeSequence ("Map"); 
            break;
        case "StartLoadWithRequest":
            SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
            break;
        case "FinishLoad":
            // Reads CanGoBack from the view after each load so _canGoBack follows the page
            // history.
            _canGoBack = GetComponent<WebViewObject>().CanGoBack();
            break;
        case "CanGoBack":
            _canGoBack = true;
            break;
        case "LoadError":
            SequenceManager.SetErrorWindow
            (
                (res) => 
                {
                    // The lambda runs after the user answers, when this component may already be
                    // destroyed; Unity's overloaded == makes this == null true then, and the early
                    // return keeps GetComponent off a destroyed object. Only a true answer reloads
                    // the page.
                    DebugUtils.Assert( this != null, "在Lambda演算中对象无效" );
                    if( this == null ){ return; }

                    if( res == true )
                    {
                        GetComponent<WebViewObject>().Reload();
                    }
                },
                "[D61900]通信失败[-]\n请在信号良好的环境\n重试一下",
                "Retry",
                "放弃"
            );
            break;
        case "CopyClipboard":
            // An empty query copies nothing and shows no dialog.
            if( param.Length > 0 )
            {

                string text = string.Empty;
                bool dialog = false;

                string[] prms = param.Split ( '&' );
                foreach( var prm in prms )
                {
                    var tmp = prm.Split ('=');
                    // Only the text value is URL-unescaped, and any dialog value other than "0"
                    // turns the notice on: text=a%20b&dialog=1 puts "a b" on the clipboard and
                    // shows it. Without a text pair an empty string is copied.
                    if ((tmp.Length == 2) && (tmp[0] == "text"))
                    {
                        text = System.Uri.UnescapeDataString( tmp[1] );
                    }
                    if ((tmp.Length == 2) && (tmp[0] == "dialog"))
                    {
                        dialog = (tmp[1] != "0" ? true : false);
                    }
                }
                NativePlugin.SetClipBoard( text );
                if (dialog) {
                    SequenceManager.SetErrorWindow
                    (
                        (res) => 
                        {
                        },
                        "已复制",
                        "OK",
                        null
                    );
                }
            }
            break;
        case "CompMapEvent":
        {
            // Shows a notice and stops when server time lies after event_end and before dist_end;
            // any other time, including after dist_end, goes on to the checks below.
            if(DataManager.gameinfo.cover.event_end < DataManager.getServerTime() && DataManager.gameinfo.cover.dist_end > DataManager.getServerTime())
            {
                SequenceManager.SetErrorWindow
                (
                    (res) => 
                    {
                    },
                    "战之年代记活动已经结束",
                    "OK",
                    null
                );
                return;
            }

            // The area id is read before the asynchronous calls so both paths use the same value;
            // if the cover is not playable, nothing further happens.
            var id = DataManager.gameinfo.cover.area_id;
            if ( DataManager.cover.isPlayable )
            {
                // A negative point starts a chain: refresh cover data, then fetch the opening
                // drama, then pass it with "Map" to SeqEvent and switch to Event with FadeWait. A
                // point of 0 or more goes straight to the Map sequence.
                if ( DataManager.cover.point < 0 )
                {
                    SequenceManager.ShowProgressIcon(true);
                    DataManager.accessor.updateCoverData((DP_RESULT ret) =>
                    {
                        DataManager.accessor.getCoverOpeninng( (DP_RESULT res, daDrama dramaData) => 
                        {
                            // The progress icon is cleared before the this == null check, so it is
                            // hidden even when the viewer is already gone.
                            SequenceManager.ShowProgressIcon(false);

                            DebugUtils.Assert( this != null, "在Lambda演算中对象无效" );
                            if( this == null ){ return; }
            
                            SeqEvent.SetDramaInfo(dramaData, "Map");
                            SeqMap._currentAreaID = id;
                            SeqMap._currentMapType = SeqMap.MapType.Area;
                            SequenceManager.ChangeSequence ("Event", TransitionType.FadeWait); 
                        } );
                    } );
                }
                else
                {
                    SeqMap._currentAreaID = id;
                    SeqMap._currentMapType = SeqMap.MapType.Area;
                    SequenceManager.ChangeSequence ("Map");
                }
            }
        }
        break;
        }
    }
}
