/*
 * Runs the lottery (gacha) screen as a state machine driven by _currentState in Update. Start
 * picks one of three paths: the tutorial drama, a one-time story (PanelLotteryEvent) for the
 * current bar, or the lottery directly. In lottery mode an embedded web view shows the draw page.
 * Messages named WebView* take query-style parameter strings. They lead to a confirm dialog
 * (CheckWebRequest), then the server call (ExecWebRequest), then a fade (Execute), and finally the
 * "Reward" sequence. The static _execMode and _barID are set through SetGlobalMode or
 * SetAreaPlaceMode before the scene starts. They are read in Start, InitBgTexture and
 * DisplayWebView, and WebViewChangeBG changes them.
 */
#define DISP_DEBUG_LOG

using UnityEngine;
using System.Collections.Generic;

using System;

public class SeqLottery : MonoBehaviour
{
	/// <summary>
	/// Update acts only in PreEvent, ModeSelect, Effect and Tutorial. The other states are waiting
	/// states that the input handlers check before acting. Max makes Update do nothing after the
	/// tutorial hands off.
	/// </summary>
	enum SeqState
	{
		None = 0,
		PreEvent,
		ModeSelect,
		StoneStore,
		GachaCheck,
		Effect,
		Tutorial,
		TutorialLot,
		FirstDesc,
		End,
		Max,
	}

	public GameObject		_panelLottery;
	public PanelLotteryEvent _panelEvent;
	public GameObject		_nullTutorial;
	public GameObject		_shopButton;
	public GameObject		_reloadButton;
	public UIButton			_backBtn;
	public Camera			_uiCamera;
    public Transform		_nullWebTopLeft;
	public Transform		_nullWebBottomRight;
	public UILabel[]		_cardNumTxt;
	public UILabel[]		_arcanaPt;
	public UILabel[]		_soulStone;
	public TweenPosition _fortuneTeller;
	public FadeObject       _fader;
	public UITexture _townBgTex;

	private string				_lotteryURL;
	private bool				_firstOpenWebView;
	/// <summary>
	/// Set by WebViewOpenRingExchange. It is acted on from Update in ModeSelect, so the description
	/// dialog opens on the main update loop and not inside the web view callback.
	/// </summary>
	private bool				_reqDescRingExchange;

	enum ExecMode
	{
		Global = 0,
		AreaPlace,
	}

	/// <summary>
	/// These are static so the mode and bar ID set before the scene loads carry over into this
	/// instance.
	/// </summary>
	private static ExecMode		_execMode;
	private static int			_barID = 0;
	private int					_numSoulStone;
	private int					_numArcanaPoint;
	private PanelCoinShop		_coinShop;
	private PanelTutorialDialog	_panelTutorial;
	private GameObject			_panelTutorialGacha;
	private bool				_waitLoad;

	private TweenColor _townBgTweener;
	private int _curBgId;
	private int _lastBgId;
	/// <summary>
	/// These are the tint colours for the town background tween. The dark one is used when
	/// switching from one town background straight to another.
	/// </summary>
	readonly Color _bgColNormal = new Color( 0.73f, 0.65f, 0.52f, 1.0f );
	readonly Color _bgColDark = new Color( 0.25f, 0.2f, 0.14f, 1.0f );

	SeqState _currentState;

	/// <summary>
	/// This reference is non-null only while the web view is visible. DisplayWebView(false) hides
	/// the view and drops the reference without destroying it. DestroyWebView destroys it.
	/// </summary>
	GameObject _webViewObject;

	// グローバルモードに設定する(ガチャは引くがイベント、BGは表示されない)
	public static void SetGlobalMode() 
	{
		_execMode = ExecMode.Global;
		_barID = 0;
	}
	// エリア名とプレース名を指定してイベント、BGを表示する(ガチャもキャラ台詞の都合上引くことになる)
	public static void SetAreaPlaceMode( int areaID, int placeID )
	{
		_execMode = ExecMode.AreaPlace;

		// Example: area 3 gives bar 5. In area 1, place 1 gives 1 and place 2 or higher gives 2.
		// Any other area, 2 or below, gives 3 for place 1 or lower and 4 otherwise.
		if( areaID > 2) {
			_barID = areaID + 2;
		} else if( areaID == 1 ) {	// アキバ
			_barID = ((placeID - 1) > 0) ? 2 : 1;	// 1北 2南
		} else {					// アサクサ
			_barID =  ((placeID - 1) > 0) ? 4 : 3;	// 3浅草1 4浅草2
		}
	}

    void Awake()
	{
		if( !DataManager.gameinfo.settings.purchase ) {
			// 非課金版では無効
			_shopButton.SetActive( false );
		}

		_firstOpenWebView = true;
		_reqDescRingExchange = false;
	}

	void Start()
	{
		SoundManager.GetBgmPlayer().Play( "BGM_MENU" );

		_waitLoad = false;
		if( SequenceManager.IsTutorial() ) {
			InitTutorial();
			_shopButton.SetActive( false );	// チュートリアル中は購入無効
			_reloadButton.SetActive( false );
			_backBtn.isEnabled = false;
			_backBtn.UpdateColor( false, true );
			// チュートリアルの時はフラグリセット		
			for( int i = 0; i < 8; ++i ) {
				if( i == 1 ) {
					// 一番目の秋葉原はチュートリアルでイベントが始まるので、この場合に限り立たせる。
					PlayerPrefs.SetInt( "FirstTimeGachaFlg_1", 1 ); 
				} else {
					PlayerPrefs.SetInt( "FirstTimeGachaFlg_" + i, 0 );	// チュートリアルでイベント発生中は常に初回抽選ならばイベント扱い。
				}
			}
		} else {
			// スタート時点で直で選択カードへ。ストーリー演出は必要な場合は今後挙動を入れる。
			_panelTutorial = null;

			//アキバは初めて呼ばれた場合のみイベント
			int isFirstTime = 1;
			// Arriving from anywhere other than the Map sequence keeps the value 1, which leads
			// straight to the lottery. A flag that was never saved reads as 0, so the story plays
			// once per bar and the flag is then set to 1.
			if( SequenceManager.GetLastSequenceName() == "Map" ) {
				isFirstTime = PlayerPrefs.GetInt( "FirstTimeGachaFlg_" + _barID );
			}
			if( isFirstTime == 0 ) {
				PlayerPrefs.SetInt( "FirstTimeGachaFlg_" + _barID, 1);
				InitEvent();
			} else {
				InitLottery();
			}
		}

		_coinShop = null;
		// This has to run after Start's branch. It reads the static mode and bar ID to decide
		// whether the town background is shown.
		InitBgTexture();
	}

	// Update is called once per frame


	void Update()
	{
		switch( _currentState ) {
		case SeqState.PreEvent:
			if( _panelEvent.IsEventEnd() ) {
	            InitLottery();
				// The fortune teller tween was set in InitEvent to slide from x 0 back to its
				// saved position.
				_fortuneTeller.Play( true );
			}
			break;
		case SeqState.ModeSelect:
			// webViewViewが生成され、シーケンスの切替が完了していればwebview表示
			if( _webViewObject == null && SequenceManager.GetTransitionState() == LoadingTransition.TransitionState.Max ) {
				DisplayWebView( true );
			}

			//Androidバックキー対応
            if( SequenceManager.IsAndroidBack() == true ) {
                if( SequenceManager.GetBlockFlag() == false ) {
                    // 戻る
                    Back();
                }
            } else if( _reqDescRingExchange ) {
				OpenDescRingExchange();
			}
            break;
		case SeqState.Effect:
			// The fader is started in Execute. The Reward sequence starts only after the fade to
			// black has finished.
			if( _fader.gameObject.activeSelf && _fader.isDone() ) {
				if( SequenceManager.IsTutorial() ) {
					TutorialManager.NextChapter();
				}
                SoundManager.GetBgmPlayer().FadeOut( 0.5f );
				SequenceManager.ChangeSequence( "Reward", TransitionType.None );
				_currentState = SeqState.End;
			}
			break;
		case SeqState.Tutorial:
			// _waitLoad is set by InitTutorial. The drama starts only once the tutorial panel's
			// texture is ready.
			if( _waitLoad ) {
				if( _panelTutorial.IsTextureReady() ) {
					_waitLoad = false;
					_panelTutorial.StartEvent( this.gameObject );
				}
			} else {
				if( _panelTutorial.IsEnd() ) {
					TutorialManager.TutorialStep tutStep = TutorialManager.GetCurrentTutorialStep();
					if( tutStep == TutorialManager.TutorialStep.FortuneTellerComment ) {

						// チュートリアル占い師台詞終了
						// シーケンス終了はアドベンチャーシーケンスの方で行うので抜ける
						_currentState = SeqState.Max;
						TutorialManager.NextTutorialSequence( true );	// ただし、シーケンスを進める

					} else {
						// チュートリアルチャプター終了
						// 次のチャプターへ進める
						TutorialManager.NextChapter();
						_panelTutorial.HidePanel( true );
					}
				}
			}
			break;
		}
	}

	void OnDestroy()
	{
		// Resources下にあるアセットのアンロードを行う
		Resources.UnloadUnusedAssets();
		System.GC.Collect();		// ガチャ画面を複数回開くとメモリ使用量が増え続ける問題の対応として追加
	}
	
	/// <summary>
	/// WebView表示の切替
	/// </summary>
	void DisplayWebView( bool enable )
	{
		if( enable ) {
			// 表示
			_webViewObject = WebViewer.FindWebViewInstance( this.gameObject, false );
			// An existing web view instance is found again and shown, not rebuilt. This works
			// because the created view survives scene loads.
			if( _webViewObject != null ) {
				_webViewObject.SendMessage( "SetVisibility", true, SendMessageOptions.DontRequireReceiver );

				// 初回はReload
				if(_firstOpenWebView)OnClickReload();
					
			} else {

				Vector3 leftTop = _uiCamera.WorldToScreenPoint( _nullWebTopLeft.position );
				Vector3 rightBottom = _uiCamera.WorldToScreenPoint( _nullWebBottomRight.position );

				_lotteryURL = string.Empty;
				if( SequenceManager.IsTutorial() ) {
					_lotteryURL = DataManager.accessor.provider.ServerHost + "/web/gacha/tutorial"; // ※一応チュートリアル用のガチャURL作っときます。普通のホスト名後ろで値を変えるだけになりましたが。
				} else {
					_lotteryURL = DataManager.accessor.provider.ServerHost + "/web/gacha";
					// as-is処理でURL引数でエリアIDとプレースIDを入れていただけだったので、to-beでセットする際に毎回このフェーズのURL引数設定が必要なため残している
					if( _execMode == ExecMode.AreaPlace ) {
						// In area mode the current area and town IDs are added to the URL as query
						// parameters.
						_lotteryURL = _lotteryURL + "?area=" + SeqMap._currentAreaID + "&place=" + SeqMap._currentTownID;
					}
				}

				// Screen coordinates here have y rising from the bottom, so the top edge is
				// Screen.height minus the top anchor's y. Example: screen height 960, top y 800
				// and bottom y 200 give a rect at y 160 with height 600.
				Rect r = new Rect( leftTop.x, Screen.height - leftTop.y, rightBottom.x - leftTop.x, leftTop.y - rightBottom.y );
				_webViewObject = WebViewer.CreateWebViewInstance( r, _lotteryURL, this.gameObject );
				// DontDestroyOnLoad keeps the view across scene changes. That is why Back destroys
				// it explicitly.
				DontDestroyOnLoad(_webViewObject);
			}
			_firstOpenWebView = false;
		} else if( _webViewObject != null) {
			// 非表示
			_webViewObject.SendMessage( "SetVisibility", false, SendMessageOptions.DontRequireReceiver );
			// Only the reference is dropped here. The object stays alive, so it can be found and
			// shown again.
			_webViewObject = null;
		}
	}

	void DestroyWebView()
	{
		GameObject.Destroy( _webViewObject );
		_webViewObject = null;
	}

	/// <summary>
	/// ガチャ是非表示へ設定
	/// </summary>
	void InitLottery()
	{
		// ガチャ画面表示
		_panelLottery.SetActive( true );

		_panelEvent.gameObject.SetActive( false );

		if( !SequenceManager.IsTutorial() ) {
			// Outside the tutorial the view is hidden here. Update shows it again in ModeSelect
			// once the scene transition has finished.
			DisplayWebView( false );
			_currentState = SeqState.ModeSelect;
		} else {
			if( _panelTutorialGacha == null ) {
				_panelTutorialGacha = NGUITools.AddChild( _panelLottery, Resources.Load( "2D/Prefab/Lottery/Null_tut_gacha" ) as GameObject );
				UIButtonMessage btnMessage = _panelTutorialGacha.GetComponentInChildren<UIButtonMessage>();
				btnMessage.target = this.gameObject;
				btnMessage.functionName = "OnClickTutorialGacha";
			} else {
				_panelTutorialGacha.SetActive( true );
			}

			// The drama panel is hidden at this point, so its touch block is turned off to let the
			// lottery button be tapped.
			_panelTutorial.EnableTouchBlock( false );		// 非表示に設定したのでタッチブロックを解除する
			_currentState = SeqState.TutorialLot;
		}

		// The labels are refreshed from player data, which also updates the cached soul stone
		// count that OnShopClose compares.
		UpdateInfo();
    }

	void InitStoneStore()
	{
		_panelLottery.SetActive(true);
		_panelEvent.gameObject.SetActive( false );

		DisplayWebView (false);

		// The coin shop is created the first time it is needed and reused after that. Closing it
		// calls OnShopClose.
		if( _coinShop == null ) {
			GameObject obj = NGUITools.AddChild(_panelLottery, Resources.Load("2D/Prefab/Shop/Null_CoinShop") as GameObject);
			_coinShop = obj.GetComponent<PanelCoinShop>();
		}
		_coinShop.setCloseCallback(this.gameObject, "OnShopClose");
		_coinShop.BringIn();

		_currentState = SeqState.StoneStore;
	}

	void InitEvent()
	{
		_panelLottery.SetActive(false);
		_panelEvent.gameObject.SetActive( true );

		// 座標を保持しておく
		Vector3 pos = _fortuneTeller.transform.localPosition;

		// 最初はが見えない位置にワープ 
		Vector3 posBuf = pos;
		// The fortune teller starts at x 0, and its tween is set to return it to its saved
		// position when the story ends.
		posBuf.x = 0.0f;

		_fortuneTeller.from = posBuf;
		_fortuneTeller.to = pos;
		_fortuneTeller.transform.localPosition = posBuf;

		// 表示
		_panelEvent.StartEvent( _barID );

		_currentState = SeqState.PreEvent;
	}
	
	void InitTutorial()
	{
		int dramaChapter = TutorialManager.GetCurrentChapterNo();
		DebugUtils.Log( "InitTutorial() dramaChapter = " + dramaChapter, eDebugLogLevel.Verbose );

		// Panel_Tutorial

		GameObject tutorial = NGUITools.AddChild( _nullTutorial, Resources.Load( "2D/Prefab/Tutorial/Panel_Tutorial" ) as GameObject );
		_panelTutorial = tutorial.GetComponent<PanelTutorialDialog>();
		_panelTutorial.EnableTouchBlock( true );

		_panelLottery.SetActive(false);
		_panelEvent.gameObject.SetActive( false );

		_fortuneTeller.gameObject.SetActive( false );

		// Drama
		TextAsset txtAsset = Resources.Load( "Data/Drama/main0-Cv01" ) as TextAsset;
		_panelTutorial.LoadDramaData( txtAsset.text, dramaChapter.ToString() );

		// Update waits for the texture to load before starting the drama.
		_waitLoad = true;

		_currentState = SeqState.Tutorial;
	}

	/// <summary>
	/// 所持カード数、ポイント、魂石の表示更新
	/// </summary>
	void UpdateInfo()
	{
		foreach( UILabel label in _cardNumTxt ) {
			// The format pads each number to width 3. Example: 12 cards with a maximum of 100 show
			// as " 12/100".
			label.text = string.Format( "{0,3}/{1,3}张", DataManager.user.player.card.Length, DataManager.user.player.cardMax );
		}

		_numArcanaPoint = DataManager.user.player.gachaPt;
		foreach( UILabel label in _arcanaPt ) {
			// "#,0" adds thousands separators. Example: 12345 becomes "12,345".
			label.text = _numArcanaPoint.ToString( "#,0" );
		}

		_numSoulStone = DataManager.user.player.soulStone;
		foreach( UILabel label in _soulStone ) {
			label.text = _numSoulStone.ToString( "#,0" ) + " 个";
		}
	}

	/// <summary>
	/// 背景テクスチャの初期化
	/// </summary>
	void InitBgTexture()
	{
		_townBgTweener = _townBgTex.gameObject.GetComponent<TweenColor>();

		// Global mode uses background 0, which hides the town texture. Area mode uses the bar ID.
		if( _execMode == ExecMode.Global ) {
			_curBgId = 0;
		} else {
			_curBgId = _barID;
		}
		_lastBgId = _curBgId;

		if( _curBgId == 0 ) {
			_townBgTex.gameObject.SetActive( false );
		} else {
			_townBgTex.gameObject.SetActive( true );
			_townBgTex.alpha = 1.0f;
		}
	}

	/// <summary>
	/// ボタンに良いアイコン(指)のみを表示
	/// </summary>
	void SetPointerIcon( string keyword )
	{
		_panelTutorial.HidePanel();

		// ガチャ時はButton_Normalを狙うことが確定している
		Vector2 offset2 = new Vector2( -277.0f, -18.0f );

		// The pointer is placed at a fixed offset, and the lottery screen is then shown under it.
		_panelTutorial.SetPointer( offset2 );

		InitLottery();
	}

	////////////////////////////////////////////////////
	// NGUI callback

	void OnClickTutorialGacha()
	{
		// チュートリアル用の確認ダイアログ
		string str = System.Uri.EscapeUriString( "要抽取普通卡片吗？" );
		this.WebViewGacha( "tutorial=1&text=" + str);
	}

	void Back()
	{
		// The End state is set first so the state-gated handlers ignore input while the scene
		// changes.
		_currentState = SeqState.End;

		SoundManager.GetSePlayer().PlaySE("SE_FIX");

		DestroyWebView();
		string nextSeqName = "Map";
		SequenceManager.ChangeSequence( nextSeqName );
	}

	void OnClickReload()
	{
		if( _webViewObject != null ) {
			_webViewObject.SendMessage( "Reload", SendMessageOptions.DontRequireReceiver );
		}
	}

	void Shop()
	{
		if( _currentState != SeqState.ModeSelect ) {
			return;
		}

		InitStoneStore();

		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
	}

	void OnShopClose()
	{
		int oldNumSoulStone = _numSoulStone;

		// InitLottery calls UpdateInfo, which refreshes _numSoulStone. If the count has changed,
		// the next web view show reloads the page.
		InitLottery();

		if( oldNumSoulStone != _numSoulStone ) {
			_firstOpenWebView = true;
		}
	}

	/// <summary>
	/// 抽選数と魔道貨使用数確認を取得する
	/// </summary>
	void CheckWebRequest( string param, string text, bool isGacha )
	{
		// Requests are accepted only in ModeSelect or TutorialLot. GachaCheck then blocks more
		// requests until the dialog is answered.
		if( _currentState != SeqState.ModeSelect && _currentState != SeqState.TutorialLot ) {
			return;
		}

		DisplayWebView( false );

		if( SequenceManager.IsTutorial() && _panelTutorial != null )
		{
			_panelTutorial.HidePanel();
		}

		_currentState = SeqState.GachaCheck;

		GameObject obj = NGUITools.AddChild( _panelLottery, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
		PanelCommonDialog dialog = obj.GetComponent<PanelCommonDialog>();
		PanelCommonDialog.TitleType	titleType = PanelCommonDialog.TitleType.CommonBase;
		string str = "确认卡片";
		// An exchange (token) request shows no title and uses yes/no button labels instead of the
		// draw labels.
		if( !isGacha ) {
			titleType = PanelCommonDialog.TitleType.None;
			str = string.Empty;
		}
		dialog.SetCommonDialog(
			(bool result) =>
			{
				DebugUtils.Assert(this!=null, "在Lambda演算中对象无效");
				if(this==null){return;}

				dialog.Dismiss( true );
				if( result == true )
				{
					SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
					ExecWebRequest( param, isGacha );
				}
				else
				{
					SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
					// Cancelling goes back to the lottery screen, which shows the web view again.
					InitLottery();
				}
			}
			, titleType, str, text, true, (!SequenceManager.IsTutorial()) );		// チュートリアル中はキャンセルをしない
		if( isGacha == true )
		{
			dialog.SetOKButtonTxt( "抽卡！" );

			if( SequenceManager.IsTutorial() == false )
			{
				dialog.SetCancelButtonTxt( "放弃" );
			}
		}
		else
		{
			dialog.SetOKButtonTxt( "是" );
			dialog.SetCancelButtonTxt( "否" );
		}
	}

	void ExecWebRequest( string param, bool isGacha )
	{
		DisplayWebView( false );

		// 前回データのクリア(クリアを忘れると上書きではなく追加していくので、サーバーからのnotfoundが取れなくなる)
		SeqReward.ClearNewCardList();

		if( SequenceManager.IsTutorial() && _panelTutorial != null )
		{
			_panelTutorial.HidePanel();
		}

		_currentState = SeqState.GachaCheck;

		SequenceManager.ShowProgressIcon( true );

		// The server call runs asynchronously. The last argument picks "gacha" for a draw or
		// "token" for an exchange.
		DataManager.accessor.execGacha(
			(DP_RESULT res)=>{
				SequenceManager.ShowProgressIcon(false);

				DebugUtils.Assert(this!=null, "在Lambda演算中对象无效");
				if(this==null){return;}

				if( res == DP_RESULT.OK ) {
					DebugUtils.LogWarning ( "GachaGetCard:" + SeqReward.GetCardListNum () );
					// An OK result with new cards moves on to the reward fade. An OK result with
					// no cards is expected only for an exchange, which shows a confirmation
					// instead.
					if( SeqReward.GetCardListNum () > 0 ) {	// 抽選を行ったときは当然" != 0"である。よって、しなかった場合ハンドルする必要が出てくる
						Execute( isGacha );

					} else {	// 交換のときでカードを1枚も持っていない場合にハンドルする。システム側も回ってきたときのハンドルはしにくい(名前指定で選択するような方式をとっている)ためガチャ側でハンドルする
						if( !isGacha ) {
							GameObject obj = NGUITools.AddChild( _panelLottery, Resources.Load( "2D/Prefab/Common/Panel_Common" ) as GameObject );
							PanelCommonDialog dialog = obj.GetComponent<PanelCommonDialog>();
							dialog.SetCommonDialog(
								(bool ret) =>
								{
									DebugUtils.Assert(this!=null, "在Lambda演算中对象无效");
									if(this==null){return;}

									dialog.Dismiss( true );
									// The state returns to ModeSelect with the reload flag set, so
									// Update shows the refreshed web page again.
									_currentState = SeqState.ModeSelect;
									_firstOpenWebView = true;
									UpdateInfo();
								}
								, PanelCommonDialog.TitleType.None, string.Empty, "已与道具交换", true, false );
						} else {
							DebugUtils.LogError("在抽取中并未获得任何卡片。");
						}
					}

				} else {
					
					// チュートリアル用
					if (SequenceManager.IsTutorial ()) {	//チュートリアルのみおかしなことになっている(通信失敗時、その場で再度抽選を行ってもいいがなぜか1回帰ることになっている)

						// 通信失敗時はタイトルへ戻す
						throw new Exception ("ReturnToTitle");
					}

					// 通信異常発生エラー表示
					string str = "[D61900]通讯失败[-]\n" + 
						"请点击重新读取键，\n" + 
						"进行画面的更新\n" + 
						"(Err:" + (int)res + ")";

					SequenceManager.SetErrorWindow(
						(bool result)=>{
							DebugUtils.Assert(this!=null, "在Lambda演算中对象无效");
							if(this==null){return;}

							// After the error window closes, the lottery screen and web view are
							// shown again.
							InitLottery();
						}, str, "OK", null );
				}
			}, param, ( isGacha == true ) ? "gacha" : "token" );
	}

    /// <summary>
    /// ガチャ、クロコインの実行
    /// </summary>
    void Execute(bool isGacha)
	{
		_fader.gameObject.SetActive( true );
		// This fades from transparent black to opaque black over 0.3 seconds. The Effect branch in
		// Update waits for it to finish.
		_fader.FadeStart( 0.3f, new Color( 0.0f, 0.0f, 0.0f, 0.0f ), Color.black, false );
		_currentState = SeqState.Effect;

		// The Reward sequence reads this flag to tell a draw from an exchange.
		SeqReward._isLottery = isGacha;
	}

	void WebViewGacha( string param )
	{
		if( _currentState != SeqState.ModeSelect && _currentState != SeqState.TutorialLot ) {
			return;
		}

		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );

		// Only an exact "text=value" part is taken out and unescaped, and the rest are joined back
		// together. Example: "tutorial=1&text=abc" gives the parameter string "tutorial=1" and the
		// text "abc". A part with more than one "=" is kept as is.
		string[] prms = param.Split(new char[]{'&'});
		List<string> prmsWithoutText = new List<string>();
		string text = string.Empty;

		foreach( string prm in prms ) {
			var ss = prm.Split(new char[]{'='});
			if( ss.Length == 2 && ss[0] == "text" ) {
				text = Uri.UnescapeDataString(ss[1]);
			} else {
				prmsWithoutText.Add(prm);
			}
		}

		CheckWebRequest( string.Join("&", prmsWithoutText.ToArray()), text, true );
	}

	void WebViewToken( string param )
	{
		if( _currentState != SeqState.ModeSelect && _currentState != SeqState.TutorialLot ) {
			return;
		}

		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );

		string[] prms = param.Split(new char[]{'&'});
		List<string> prmsWithoutText = new List<string>();
		string text = string.Empty;

		foreach( string prm in prms ) {
			var ss = prm.Split(new char[]{'='});
			if( ss.Length == 2 && ss[0] == "text" ) {
				text = Uri.UnescapeDataString(ss[1]);
			} else {
				prmsWithoutText.Add(prm);
			}
		}

		// This is the same parsing as WebViewGacha, but the request is sent as an exchange.
		CheckWebRequest(string.Join("&", prmsWithoutText.ToArray()), text, false );
	}

	void WebViewOpenRingExchange( string param )
	{
		// The request is queued only while the player has not yet read the fortune ring
		// description. Update opens it later.
		if (!DataManager.user.player.CheckClientFlag (USER_FLAGS.READ_FORTUNE_RING)) {
			_reqDescRingExchange = true;
		}
	}

	void OpenDescRingExchange()
	{
		if( _currentState != SeqState.ModeSelect && _currentState != SeqState.TutorialLot ) {
			return;
		}

		DisplayWebView( false );

		// FirstDesc blocks the other handlers until the description's callback calls InitLottery.
		_currentState = SeqState.FirstDesc;

		_reqDescRingExchange = false;
		FirstDesc.ShowFirstDesc (()=>{
			DebugUtils.Assert(this!=null, "在Lambda演算中对象无效");
			if(this==null){return;}

			// 既読フラグ設定後に再表示
			InitLottery();
		}, eFirstDescID.FORTUNE_RING, _panelLottery, false);
	}

	void TweenBgEnd()
	{
		// Only the end of a forward tween is handled. The reverse tween started here ends in the
		// Reverse direction and returns early.
		if( _townBgTweener.direction != AnimationOrTween.Direction.Forward ) {
			return;
		}

		// At the end of a forward tween: bar 0 hides the texture, a switch between two town
		// backgrounds plays the tint back from dark, and otherwise the texture is set fully
		// opaque. Then the fortune teller slides back.
		if( _curBgId == 0 ) {
			// OFF
			_townBgTex.gameObject.SetActive( false );
		} else if( _lastBgId > 0 && _curBgId != _lastBgId ) {
			// 別エリアへ
			_townBgTweener.Play( false );
		} else {
			_townBgTex.alpha = 1.0f;
		}

		_fortuneTeller.Play( false );

		_lastBgId = _curBgId;
	}

	void WebViewChangeBG( string param )
	{
		DebugUtils.Log( "WebViewChangeBG( " + param + " )", eDebugLogLevel.Verbose );

		// "bgId=3"
		string bgIdStr = param.Substring( param.LastIndexOf('=') + 1 );
		int bgId = 0;
		Int32.TryParse(bgIdStr, out bgId);	// 大きすぎるとダメ、エラーにならないよhttp://msdn.microsoft.com/ja-jp/library/f02979c7.aspx
		DebugUtils.Log( "bgId = " + bgId.ToString(), eDebugLogLevel.Verbose );

		// 抽選終身、アレンジ用
		_barID = bgId;

		if( _curBgId == bgId ) {
			return;
		}

		Color from = _bgColNormal;
		Color to = _bgColNormal;

		float dispTime = 0.5f;
		// Three cases: off to on fades alpha from 0 to 1 over 0.5 seconds, one town to another
		// tints from normal to dark over 0.3 seconds, and on to off fades alpha from 1 to 0 over
		// 0.5 seconds.
		if( bgId > 0 ) {
			// ON
			if( _curBgId == 0 ) {
				_townBgTex.gameObject.SetActive( true );
				_townBgTex.alpha = 0.0f;
				from.a = 0.0f;
				to.a = 1.0f;
			} else {
				to = _bgColDark;
				dispTime = 0.3f;
			}
		} else {
			// OFF
			from.a = 1.0f;
			to.a = 0.0f;
		}

		if( dispTime > 0.0f ) {
			_townBgTweener.from = from;
			_townBgTweener.to = to;
			_townBgTweener.duration = dispTime;
			// If the tween was already running forward it is reset, so the replay starts from the
			// new start colour.
			if( _townBgTweener.direction == AnimationOrTween.Direction.Forward ) {
				_townBgTweener.Reset();
			}
			_townBgTweener.Play( true );
		}

		// 座標を保持しておく
		Vector3 posOld = _fortuneTeller.transform.localPosition;
		Vector3 posDummy = posOld;
		// The fortune teller slides from x 320 to x 850. TweenBgEnd then plays this tween in
		// reverse to bring it back.
		posDummy.x = 320.0f;
		_fortuneTeller.from = posDummy;
		posDummy.x = 850.0f;
		_fortuneTeller.to = posDummy;
		if( _fortuneTeller.direction == AnimationOrTween.Direction.Forward ) {
			_fortuneTeller.Reset();
		}
		_fortuneTeller.Play( true );

        //グローバルガチャなら背景ＯＦＦなのでＢＧは駅リゾルトから取得
        if (bgId == 0)
        {
            // The mode follows the background: bar 0 means global, and any other value means area
            // mode for later URL building.
            _execMode =  ExecMode.Global;
        }
        else
        {
            _execMode = ExecMode.AreaPlace;
        }

		_curBgId = bgId;
	}
}
