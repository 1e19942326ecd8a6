/*
 * Plays a scripted dialogue scene: it reads scene data through EventParser, loads the textures and
 * audio the scene needs, then steps through the event list of one quest, showing portraits,
 * backgrounds, effects and dialogue text. The required call order is LoadDramaData, then
 * Initialize, then wait for IsCharaTexReady (and IsBgTexReady), then StartEvent. SetEvent handles
 * the item at _currentDramaIdx as a special, character or normal command, or as a line of dialogue
 * that Update reveals one character at a time. Some commands move on at once by raising the index
 * and calling SetEvent again. Others leave their command field set until a tween receiver or
 * coroutine finishes and moves on. _spCommand, _charaCommand and _normalCommand are shared between
 * these paths. The value Max means nothing is pending, and Next ignores taps while a command is
 * pending.
 */
#define DISP_DEBUG_LOG

using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EventPlayer : MonoBehaviour {

	public GameObject	_planeBG;
	public Transform	_baseTrans;

	public GameObject	_nullEffect;

	public GameObject	_nullClearLabel;

	public GameObject	_btnLog;
	public GameObject	_nullBackLog;
	public UIDraggablePanel _dragPanel;
	public UILabel		_txtBkLog;
	public BoxCollider	_scrollCollider;
	public UIScrollBar	_scrollBar;

	public UITexture	_bgTex;
	public UITexture	_itemTex;

	/// <summary>
	/// Per-slot arrays. Awake sizes all per-slot caches from _nullCharacter, so _charaSprite must
	/// be at least as long. A slot index is the integer value of EventParser.CharaPosType. Several
	/// loops are fixed at three slots.
	/// </summary>
	public GameObject[]	_nullCharacter;
	public GameObject[]	_charaSprite;

	public GameObject	_nullNameLabel;
	public UILabel 		_charaName;
	public UILabel		_dialogTxt;

	public GameObject	_nullSelectButton;
	/// <summary>
	/// _selectBtn, _btnCollider and _buttonLabel run in parallel. SetSelectCommand writes
	/// _btnCollider[i] for every _selectBtn, and it reads _buttonLabel[0] for the width.
	/// </summary>
	public Transform[]	_selectBtn;
	public BoxCollider[] _btnCollider;
	public UILabel[]	_buttonLabel;

	public Transform	_bgTrans;
	public Transform	_dialogTrans;

	public GameObject	_nextIcon;

	public TweenColor	_effectTweener;

	public GameObject	_btnSkip;


	private EventParser	_eventParser = null;
	/// <summary>
	/// Character and item textures are looked up by name in _loadedTex, and background textures in
	/// _loadedBgTex. UnloadResources releases both through AssetBundleManager.
	/// </summary>
	private List<Texture2D>	_loadedTex = null;
	private List<Texture2D>	_loadedBgTex = null;
	private TweenColor	_itemTweener;
	private UITexture[]	_charaTex;
	private TweenColor[]	_charaTweenCol;
	private TweenPosition[] _charaTweenPos;
	private Animation[]	_charaAnim;
	/// <summary>
	/// Names of textures requested in Initialize. The list also stops the same bundle being
	/// requested twice. LoadCharaTexture waits for each name in turn.
	/// </summary>
	private List<string>	_charaList = null;
	private EventParser.QuestData _questData = null;
	/// <summary>
	/// Character ID shown in each of the three slots, or -1 when the slot is empty.
	/// </summary>
	private int[]	_eventChara;

	/// <summary>
	/// Name that LoadBGTexture polls for. It is written just before that coroutine starts.
	/// </summary>
	private string 	_bgTexName;

	private bool	_isCharaTexReady;
	private bool	_isBGTexReady;
	/// <summary>
	/// True from Awake until StartEvent, and again after EndEvent. While it is true, Update and
	/// SetEvent do nothing.
	/// </summary>
	private bool	_isEventDone;

	private string	_playerName;

	private int		_currentQuestIdx;
	/// <summary>
	/// Index of the current item in _questData._eventList. Command executors and completion
	/// callbacks raise it, and then call SetEvent.
	/// </summary>
	private int		_currentDramaIdx;

	private string	_currentDramaName;

	private string	_currentTxt;
	/// <summary>
	/// Number of characters of _currentTxt already shown. The line counts as fully shown once this
	/// reaches _currentTxt.Length.
	/// </summary>
	private int 	_currentOffset;

	/// <summary>
	/// Index of the last Select item. A SelectLoop command jumps back to it.
	/// </summary>
	private int		_selectCommandIdx;
	private string	_backLogTxt;
	/// <summary>
	/// Set while a choice is shown again after SelectLoop. While it is set, nothing new is added to
	/// the backlog.
	/// </summary>
	private bool	_isSelectLoop;
	private int		_selIdx;

	/// <summary>
	/// Seconds left before the next character appears. Update decreases it every frame.
	/// </summary>
	private float	_counter;
	private float	_curMsgWaitTime;
	/// <summary>
	/// Counts down from _tapWaitTime after each new line. A tap that finds the text already
	/// complete while this is still positive is taken up without moving on.
	/// </summary>
	private float	_tapCounter;

	/// <summary>
	/// Number of character fades still running for the current MulCharaOut command.
	/// </summary>
	private int		_mulOutNum;

	/// <summary>
	/// True when the last effect tween was a fade toward opaque (FadeIn or Flash).
	/// EffectEventReceiver uses it to tell which half of an effect has just ended.
	/// </summary>
	private bool	_isEffectIn;
	private bool	_shakeBG;


	private Texture2D	_dummyCharaTex = null;

	private UILabel[]	_debugTxt;

	/// <summary>
	/// Pending command states. A value of Max means no command of that kind is running.
	/// </summary>
	private EventParser.SP_CommandType _spCommand;
	private EventParser.Chara_CommandType _charaCommand;
	private EventParser.Normal_CommandType _normalCommand;

	/// <summary>
	/// Clip names indexed by the integer value of the character command. An empty entry gives no
	/// clip, so that animation command only moves on.
	/// </summary>
	public readonly string[] _charaAnimName = {
		string.Empty,
		string.Empty,
		string.Empty,
		string.Empty,
		string.Empty,
		string.Empty,
		"event_shake_00",
		"event_shake_side_00",
		string.Empty,
		"event_slowslide_left_00" ,
		"event_slowslide_right_00",
		"event_fastslide_left_00" ,
		"event_fastslide_right_00",
		"event_down_00",
		string.Empty,
		string.Empty,
		"event_near_00"
	};

	/// <summary>
	/// Default delay per revealed character in seconds. The three faster values are used only in
	/// Auto mode, chosen by the window type.
	/// </summary>
	static readonly public float _msgWaitTime = 0.04f;
	static readonly public float _msgWaitTimeFastest = 0.01f;
	static readonly public float _msgWaitTimeFaster = 0.02f;
	static readonly public float _msgWaitTimeFast = 0.03f;
	static readonly public float _tapWaitTime = 0.2f;
	/// <summary>
	/// Number of characters added per reveal step.
	/// </summary>
	static readonly public int	_msgAddNum = 1;	// 1ずつ増やす

	/// <summary>
	/// Applied to the dialogue label's localScale by SetWindowEffect.
	/// </summary>
	static readonly public float _fontScaleNormal = 34f;
	static readonly public float _fontScaleBig = 46f;

	static readonly public Color _effectColorRed = new Color( 0.8f, 0.17f, 0.17f, 1f ) ;

	/// <summary>
	/// Transparent white. It is the start or end colour of every show or hide fade.
	/// </summary>
	static readonly public Color _colorClear = new Color( 1f, 1f, 1f, 0f );

	

	/// <summary>
	/// Set to true only by Skip. Awake is the only place that clears it.
	/// </summary>
	public bool isSkipped{ get; private set; }

	public string dramaName { get {return _currentDramaName;} }
	

	// Use this for initialization
	void Awake() {

		// Caches the per-slot components and disables their tweens, so that nothing plays until a
		// command enables it. Every _nullCharacter needs an Animation and a TweenPosition, and
		// every _charaSprite needs a UITexture and a TweenColor.
		int num = _nullCharacter.Length;
		_charaAnim = new Animation[ num ];
		_charaTex = new UITexture[ num ];
		_charaTweenCol = new TweenColor[ num ];
		_charaTweenPos = new TweenPosition[ num ];
		_debugTxt = new UILabel[ num ];

		_itemTweener = _itemTex.GetComponent<TweenColor>();
		_itemTweener.enabled = false;

		for( int i = 0; i < num; ++i ) {
			_charaAnim[i] = _nullCharacter[i].GetComponent<Animation>();
			_charaTex[i] = _charaSprite[i].GetComponent<UITexture>();
			_charaTweenCol[i] = _charaSprite[i].GetComponent<TweenColor>();
			_charaTweenCol[i].enabled = false;
			_charaTweenPos[i] = _nullCharacter[i].GetComponent<TweenPosition>();
			_charaTweenPos[i].enabled = false;

			_debugTxt[i] = null;
		}

		_baseTrans.gameObject.SetActive( false );

		_nullEffect.SetActive( false );

		_nullClearLabel.SetActive( false );

		HideSkipButton( true );

		_nullBackLog.SetActive( true );
		_txtBkLog.text = string.Empty;
		_backLogTxt = string.Empty;

		_isSelectLoop = false;
		_selIdx = -1;

		// Half a second before the first character can appear.
		_counter = 0.5f;

		_charaName.text = string.Empty;
		_dialogTxt.text = string.Empty;

		_curMsgWaitTime = _msgWaitTime;

		_eventChara = new int[ 3 ];

		_bgTexName = string.Empty;

		_isCharaTexReady = false;
		_isBGTexReady = false;

		_isEffectIn = false;

		_shakeBG = false;

		// Starts as done, so Update stays idle until StartEvent.
		_isEventDone = true;

		_loadedTex = new List<Texture2D>();
		_loadedBgTex = new List<Texture2D>();
		_charaList = new List<string>();

		_dummyCharaTex = null;

		_questData = null;

		_mulOutNum = 0;
		
		isSkipped = false;

		ParameterManager.CreateInstance();
	}
	
	// Use this for initialization
	void Start() {
	
	}

	/// <summary>
	/// Replaces the parser. Call this before Initialize, because both Initialize overloads return
	/// false without a parser.
	/// </summary>
	public void LoadDramaData( string eventData ) {
		_eventParser = new EventParser( eventData );
	}

	public void LoadDramaData( daDrama eventData ) {
		_eventParser = new EventParser( eventData );
	}

	/// <summary>
	/// Stops all coroutines, so that no pending load, wait or shake can call SetEvent on a
	/// destroyed object. Unlike UnloadResources, this does not call ReleaseObject on the textures.
	/// </summary>
	void OnDestroy() {

		StopAllCoroutines() ;

		if( null != _loadedTex ) {
			_loadedTex.Clear();
			_loadedTex = null;
		}

		if( null != _charaList ) {
			_charaList.Clear();
			_charaList = null;
		}

		if( null != _bgTex ) {
			_bgTex.mainTexture = null;
		}

		if( null != _charaTex ) {
			for( int i = 0; i < _charaTex.Length; ++i ) {
				if( null != _charaTex[i] ) {
					_charaTex[i].mainTexture = null;
				}
			}
		}

		if( null != _charaAnim ) {
			for( int i = 0; i < _charaAnim.Length; ++i ) {
				if( null != _charaAnim[i] ) {
					_charaAnim[i].Stop();
				}
			}
		}

		_eventParser = null;
	}

	/// <summary>
	/// Resolves the quest name for an index and hands it to the name overload.
	/// </summary>
	public bool Initialize( int eventIdx ) {

		if( null == _eventParser ) {
			DebugUtils.Log( "EventParser == null", eDebugLogLevel.Verbose );
			return false;
		}

		DebugUtils.Log( "InitEvnet idx = " + eventIdx, eDebugLogLevel.Verbose );

		string eventName = _eventParser.GetQuestName( eventIdx );

		return Initialize( eventName );
	}

	/// <summary>
	/// Both ready flags are set before validation, so a failed call still reports them as ready.
	/// </summary>
	public bool Initialize( string eventName ) {

		_isCharaTexReady = true;
		_isBGTexReady = true;

		if( null == _eventParser ) {
			DebugUtils.Log(	"EventParser == null", eDebugLogLevel.Verbose );
			return false;
		}

		DebugUtils.Log( "InitEvent name = " + eventName, eDebugLogLevel.Verbose );

		_questData = _eventParser.GetQuestData( eventName );
		// A quest is rejected when its tag is "empty", when it has no events, or when its first
		// item's nickname is "empty".
		if( _questData._tag == "empty" || _questData._eventList.Count == 0 ) {
			DebugUtils.Log( "_questData == empty",	eDebugLogLevel.Verbose );
			return false;
		}

		if( _questData._eventList[ 0 ]._charaNickName == "empty" ) {
			DebugUtils.Log( "DramaData == empty",	eDebugLogLevel.Verbose );
			return false;
		}


		_currentDramaName = eventName;
		_currentQuestIdx = _eventParser.GetQuestIndex( eventName );

		// InitEvent resets _currentDramaIdx to 0, so the skip of a leading BG item further down is
		// counted from zero.
		InitEvent();

		string texName = string.Empty;
		string bundleName = string.Empty;

		_planeBG.SetActive( true );

		_bgTex.enabled = false;
		_bgTex.mainTexture = null;
		_bgTexName = string.Empty;

		for( int i = 0; i < _charaTex.Length; ++i ) {
			_charaTex[i].enabled = false;
		}

		// Only character IDs in this list get a portrait texture requested.
		ArrayList charaIDList = _eventParser.GetCharaList();
		AssetBundleManager	manager = AssetBundleManager.Get();

		texName = "Bundle/Trimmed_Whole";
		bundleName = string.Empty;

		int charaID = 0;
		int lastBgID = -1;

		// Scans the whole event list in advance, so that every asset is requested before playback
		// starts.
		foreach (EventParser.EventItem item in _questData._eventList) {

			string command = item._charaNickName;
			//----------------- BG
			if( _eventParser.IsNormalCommand( command ) == EventParser.Normal_CommandType.BG ) {

				int bgID = 0;
				bool result = int.TryParse( item._dialog, out bgID );
				if( result ) {
					PreloadBgTexture( bgID );
					lastBgID = bgID;
				}

			}
			else {
				//----------------- BGM
				if( _eventParser.IsNormalCommand( command ) == EventParser.Normal_CommandType.BGM ) {

					string bgName = item._dialog;
					// BGM is downloaded ahead of time unless the item is empty or "stop", which
					// only fade the music.
					if( bgName.Length > 0 && bgName != "stop" ) {
						manager.DownloadRequest( typeof( AudioClip ), "Bundle/BGM", bgName, AssetBundleManager.ePriority.Normal, false );
					}
				}

				 // 竜牙レリーフ
				if ( _eventParser.IsNormalCommand( command ) == EventParser.Normal_CommandType.Item || 
						_eventParser.IsNormalCommand( command ) == EventParser.Normal_CommandType.ItemBG ) {
					string[] itemData = item._dialog.Split(':') ;
					// name
					bundleName = itemData[0];
					if( bundleName.Length > 0 && !_charaList.Contains( bundleName ) ) {
						_charaList.Add( bundleName );

						// 竜牙レリーフ専用アトラス
						manager.LoadRequest( typeof( Texture2D ), "Bundle/DramaItem", bundleName, AssetBundleManager.ePriority.High, false, false ) ;
					}
				}
				//----------------- Character
				else {
					// Any other item, BGM items included, reaches this branch. It is skipped
					// unless its character ID is positive and listed by the parser.
					charaID = item._charaID;
					if( charaID <= 0 || !charaIDList.Contains(charaID) ) {
						continue;
					}

					// The ID is padded to five digits. For example, ID 123 gives
					// "cha_2d_whole_00123".
					bundleName = string.Format( "cha_2d_whole_{0:D5}", charaID );

					// Textures already in _loadedTex from an earlier quest are not requested
					// again.
					if( !IsTextureExist(bundleName) ) {

						// アルティメットロンド
						if( charaID == 80004 ) {
							// This ID is loaded from Resources at once and goes straight into
							// _loadedTex. It is never queued in _charaList.
							Texture2D tex = Resources.Load("2D/Texture/Character/"+bundleName) as Texture2D;	// prefab取得
							_loadedTex.Add( tex ) ;
							continue ;
						}

						if( !_charaList.Contains( bundleName ) ) {
							_charaList.Add( bundleName );

							manager.LoadRequest( typeof( Texture2D ), texName, bundleName, AssetBundleManager.ePriority.High, false, false ) ;
						}
					}
				}
			}
		}

		// ラーデウスBGを切り替える
		DataManager.battle.setBackgroundByDramaBG( lastBgID ) ;

		// When anything was queued, the player is not ready until LoadCharaTexture has fetched
		// every name.
		if( _charaList.Count > 0 ) {
			_isCharaTexReady = false;

			StartCoroutine( "LoadCharaTexture" );
		}

		// A leading BG item is applied now, so the background shows before StartEvent. The index
		// then moves past it, and moves even when the ID does not parse.
		EventParser.EventItem firstItem = _questData._eventList[ 0 ];
		EventParser.Normal_CommandType ncom = _eventParser.IsNormalCommand( firstItem._charaNickName );
		if( ncom == EventParser.Normal_CommandType.BG ) {

			int bgID = 0;
			bool result = int.TryParse( firstItem._dialog, out bgID );
			if( result ) {
				SetBgTexture( bgID );
			}
			_currentDramaIdx += 1;
		}

		return true;
	}

	/// <summary>
	/// Linear search by texture name through the character and item cache.
	/// </summary>
	public bool IsTextureExist( string name ) {
		foreach (Texture2D tex in _loadedTex) {
			if( tex.name == name ) return true;
		}
		return false;
	}

	public void SetClearLabel( bool set ) {
		_nullClearLabel.SetActive( set );
	}

	/// <summary>
	/// Reassigning the texture is skipped when a texture of the same name is already shown. Either
	/// way the background counts as ready.
	/// </summary>
	public void SetBgTexture( Texture2D texture ) {

		_bgTex.enabled = true;

		if( null != _bgTex.mainTexture && _bgTex.mainTexture.name == texture.name ) {
			_isBGTexReady = true;
			return;
		}

		_bgTex.mainTexture = texture;
		_bgTex.MarkAsChangedLite();
		_isBGTexReady = true;
	}

	/// <summary>
	/// Negative IDs hide the background. Otherwise the name is "EventBG_" plus the ID, so ID 5
	/// gives "EventBG_5".
	/// </summary>
	public void SetBgTexture( int bgID ) {

		DebugUtils.Log( "SetBbTexture( id = " + bgID + " )", eDebugLogLevel.Verbose );

		if( bgID < 0 ) {
			_bgTex.enabled = false;
			_isBGTexReady = true;
			return;
		}

		_bgTex.enabled = true;

		string name = "EventBG_" + bgID;

		// The name is already on screen, so no load is needed.
		if( null != _bgTex.mainTexture && _bgTex.mainTexture.name == name ) {
			_isBGTexReady = true;
			return;
		}

		// _isBGTexReady stays false while a bundle load is in flight, which makes a BG command
		// wait for LoadBGTexture.
		_bgTexName = name;
		_isBGTexReady = false;

		// These two IDs are loaded from Resources synchronously and never go through the bundle
		// cache.
		if( bgID == 26 ||
			bgID == 16 ) {

			Texture2D texture = Resources.Load( "2D/Texture/BackGround/" + _bgTexName) as Texture2D;	// prefab取得
			if( texture != null ) {
				_bgTex.mainTexture = texture;
				_bgTex.MarkAsChangedLite();
			}
			_isBGTexReady = true;
		}
		else {

			// Reuses a background fetched earlier by LoadBGTexture. Otherwise it requests the
			// bundle and polls for it.
			Texture2D reloadBG = IsBgTexExist( _bgTexName );
			if( null != reloadBG ) {
				_bgTex.mainTexture = reloadBG;
				_bgTex.MarkAsChangedLite();
				_isBGTexReady = true;
			}
			else {
				string bundleName = "Bundle/Event_BG";
				AssetBundleManager.Get().LoadRequest( typeof( Texture2D ), bundleName, name, AssetBundleManager.ePriority.High, false, false ) ;
				StartCoroutine( "LoadBGTexture" );
			}
		}
	}

	/// <summary>
	/// Returns the cached background with this name, or null.
	/// </summary>
	private Texture2D IsBgTexExist( string name ) {
		foreach (Texture2D tex in _loadedBgTex) {
			if( tex.name == name ) return tex;
		}
		return null;
	}

	/// <summary>
	/// Only queues the bundle request. It neither starts LoadBGTexture nor fills _loadedBgTex.
	/// Negative IDs and the two Resources-loaded IDs are skipped.
	/// </summary>
	public void PreloadBgTexture( int bgID ) {
		
		DebugUtils.Log( "PreloadBbTexture( id = " + bgID + " )", eDebugLogLevel.Verbose );
		
		if( bgID < 0 ) {
			return;
		}

		string name = "EventBG_" + bgID;

		if( bgID == 26 ||
			bgID == 16 ) {
			return;
		}

		string bundleName = "Bundle/Event_BG";
		AssetBundleManager.Get().LoadRequest( typeof( Texture2D ), bundleName, name, AssetBundleManager.ePriority.High, false, false ) ;
	}

	/// <summary>
	/// Starts playback of the quest prepared by Initialize. SetEvent returns at once while
	/// character textures are still loading, and no code in this class calls it again once loading
	/// finishes, so wait for IsCharaTexReady first.
	/// </summary>
	public void StartEvent() {

		if( null == _eventParser || null == _questData ) {
			DebugUtils.Log( "EventParser == null || QuestData == null",	eDebugLogLevel.Verbose );
			EndEvent();
			return;
		}

		if( _questData._tag == "empty" ) {
			DebugUtils.Log( "Quest Data is Empty!",	eDebugLogLevel.Verbose );
			EndEvent();
			return;
		}

		_baseTrans.gameObject.SetActive( true );

		_nullEffect.SetActive( true );

		HideSkipButton( false );

		_dragPanel.DisableSpring();
		_scrollBar.scrollValue = 0.0f;
		_scrollBar.alpha = 0.0f;
		_txtBkLog.text = string.Empty;
		_backLogTxt = string.Empty;

		_isSelectLoop = false;
		_selIdx = -1;

		_mulOutNum = 0;

		_nullBackLog.SetActive( false );
		_btnLog.SetActive( true );

		ClearEffects() ;

		_shakeBG = false;
		_isEffectIn = false;

		// The loop runs over _charaTex but writes _eventChara, which has three entries, so it
		// assumes no more than three slots.
		for( int i = 0; i < _charaTex.Length; ++i ) {
			_charaSprite[i].SetActive( false );

			_eventChara[i] = -1;

			if( null != _debugTxt[i] ) {
				_debugTxt[ i ].text = string.Empty;
			}
		}

		_itemTex.gameObject.SetActive( false );

		_nullSelectButton.SetActive( false );

		_nullNameLabel.SetActive( false );

		_nextIcon.SetActive( false );

		// This must be cleared before SetEvent, which returns early while the event is done.
		_isEventDone = false;

		SetEvent();
	}

	public void HideSkipButton( bool hide ) {
		_btnSkip.SetActive( !hide );
	}

	public int GetEventNum() {
		if( null == _eventParser ) return 0 ;

		return _eventParser.GetQuestNum();
	}

	public bool IsDone() {
		return _isEventDone;
	}

	/// <summary>
	/// Looks for a quest named after the current one with "I" appended. For example, "Q1" is
	/// checked as "Q1I".
	/// </summary>
	public bool HasIntermission() {
		string dramaName = _currentDramaName + "I";

		if( _eventParser.IsQuestExist( dramaName ) ) {
			return true;
		}

		return false;
	}

	public bool IsCharaTexReady() {
		return _isCharaTexReady;
	}

	public bool IsBgTexReady() {
		return _isBGTexReady;
	}

	/// <summary>
	/// Always reports ready.
	/// </summary>
	public bool IsResourceReady() {
		return true;
	}

	public void HidePanels() {
		_planeBG.SetActive( false );
		_baseTrans.gameObject.SetActive( false );

		_nullEffect.SetActive( false );
	}

	

	/// <summary>
	/// Returns null when no loaded texture has this name. Item textures are found here too.
	/// </summary>
	public Texture2D GetCharaTexture( string texName ) {

		foreach (Texture2D tex in _loadedTex) {
			if( tex.name == texName ){
				return tex;
			}
		}

		return null;
	}

	/// <summary>
	/// Appends an item to the end of the current quest's event list.
	/// </summary>
	public void AddDialog( EventParser.EventItem item ) {
		_questData.AddEvent( item );
	}

	/// <summary>
	/// Children are walked from the last one down, because DestroyImmediate removes each child at
	/// once and would shift the indices of a forward loop. The child named "EffectPlate" is kept.
	/// </summary>
	void ClearEffects() {

		// Effects
		int childCnt = _nullEffect.transform.GetChildCount() ;
		Transform child = null ;
		for( int i = childCnt - 1; i >= 0; --i ) {
			child = _nullEffect.transform.GetChild( i ) ;
			if( "EffectPlate" == child.name ) {
				continue ;
			}
			DestroyImmediate( child.gameObject ) ;
		}

		// Animation
		for( int i = 0; i < _charaAnim.Length; ++i ) {
			_charaAnim[ i ].Stop();

			// Sampling time 0 of the current clip puts each slot back in its starting pose after
			// Stop.
			_charaAnim[ i ].gameObject.SampleAnimation( _charaAnim[ i ].clip, 0.0f ) ;
		}

		_effectTweener.enabled = false ;
		_effectTweener.gameObject.SetActive( false ) ;
	}

	#region commandmethod

	// フェードイン
	public void FadeIn( Color col, float duration, int depth ) {
		DebugUtils.Log( "FadeIn", eDebugLogLevel.Verbose );

		_effectTweener.gameObject.SetActive( true );
		
		Vector3 pos = _effectTweener.transform.localPosition;
		if( depth < 0 ) {
			// 吹き出しの下
			pos.z = -7.0f;
		}
		else {
			// 吹き出しの上
			pos.z = 2f;
		}
		_effectTweener.transform.localPosition = pos;
		
		Color temp = col;
		Color temp2 = temp;
		temp2.a = 0.0f;
		_effectTweener.color = temp2;
		_effectTweener.from = temp2;
		_effectTweener.to = temp;
		_effectTweener.duration = duration;
		_effectTweener.delay = 0.0f;
		_effectTweener.steeperCurves = false;
		_effectTweener.enabled = true;
		_effectTweener.Reset();
		_effectTweener.Play( true );

		// Tells EffectEventReceiver that this tween ended as a fade-in.
		_isEffectIn = true;
	}

	// フェードアウト
	public void FadeOut( float duration ) {
		FadeOut( duration, 0.0f );
	}
	/// <summary>
	/// Reuses the tweener's current colours with the direction reversed. After FadeIn(col), it goes
	/// from opaque col to transparent col, starting after delay seconds. The z position is left as
	/// it was.
	/// </summary>
	public void FadeOut( float duration, float delay ) {
		DebugUtils.Log( "FadeOut", eDebugLogLevel.Verbose );

		_effectTweener.gameObject.SetActive( true );
		
		_effectTweener.duration = duration;
		_effectTweener.delay = delay;
		_effectTweener.steeperCurves = false;

		Color temp = _effectTweener.from;
		temp.a = 0.0f;
		Color temp2 = _effectTweener.to;
		temp2.a = 1.0f;
		_effectTweener.color = temp2;
		_effectTweener.from = temp2;
		_effectTweener.to = temp;
		_effectTweener.enabled = true;
		_effectTweener.Reset();
		_effectTweener.Play( true );

		_isEffectIn = false;
	}

	// 一瞬光る
	public void Flash( Color col, float duration ) {
		DebugUtils.Log( "Flash", eDebugLogLevel.Verbose );

		_effectTweener.gameObject.SetActive( true );
		
		Vector3 pos = _effectTweener.transform.localPosition;
		pos.z = -7f;
		_effectTweener.transform.localPosition = pos;
		
		Color temp = col;
		Color temp2 = temp;
		temp2.a = 0.0f;
		_effectTweener.color = temp2;
		_effectTweener.from = temp2;
		_effectTweener.to = temp;
		_effectTweener.duration = duration;
		_effectTweener.steeperCurves = true;
		_effectTweener.enabled = true;
		_effectTweener.Reset();
		_effectTweener.Play( true );

		_isEffectIn = true;
	}

	// キャラを表示させる
	public void TweenCharaColor( EventParser.CharaPosType posType, Color to, float duration ) {
		// Starts from the slot's current colour, so a fade continues from whatever tint the slot
		// has.
		Color from = _charaTex[ (int)posType ].color;
		TweenCharaColor( posType, from, to, duration );
	}

	/// <summary>
	/// Activates the slot sprite and texture before the tween, so a fade-in from clear can be seen.
	/// CharaEventReceiver takes the finished character colour tweens.
	/// </summary>
	public void TweenCharaColor( EventParser.CharaPosType posType, Color from, Color to, float duration ) {
		DebugUtils.Log( "TweenCharaColor: target = " + posType.ToString() + ", command = " + _charaCommand.ToString(), eDebugLogLevel.Verbose );

		int index = (int)posType;

		_charaSprite[ index ].SetActive( true );
		_charaTex[ index ].enabled = true;
		
		_charaTex[ index ].color = from;
		_charaTweenCol[ index ].color = from;
		_charaTweenCol[ index ].from = from;
		_charaTweenCol[ index ].to = to;
		_charaTweenCol[ index ].duration = duration;
		_charaTweenCol[ index ].enabled = true;
		_charaTweenCol[ index ].Reset();
		_charaTweenCol[ index ].Play( true );
	}

	public void TweenItemColor( Color from, Color to, float duration ) {
		_itemTex.gameObject.SetActive( true );
		_itemTex.enabled = true;
		
		_itemTex.color = from;
		_itemTweener.color = from;
		_itemTweener.from = from;
		_itemTweener.to = to;
		_itemTweener.duration = duration;
		_itemTweener.enabled = true;
		_itemTweener.Reset();
		_itemTweener.Play( true );
	}

	/// <summary>
	/// Moves the slot's container from local zero to (toPosX, 0, 0), so toPosX is an offset from
	/// the slot's rest position. TweenPosReceiver puts the container back at zero afterwards.
	/// </summary>
	public void TweenCharaPosition( EventParser.CharaPosType target, float toPosX, float duration ) {
		Vector3 to = Vector3.zero;
		to.x = toPosX;

		int index = (int)target;
		_charaTweenPos[ index ].from = Vector3.zero;
		_charaTweenPos[ index ].to = to;
		_charaTweenPos[ index ].duration = duration;
		
		_charaTweenPos[ index ].enabled = true;
		_charaTweenPos[ index ].Reset();
		_charaTweenPos[ index ].Play( true );
	}

	/// <summary>
	/// Releases every cached background, character and item texture by name, and empties the
	/// caches. A later Initialize then requests all textures again.
	/// </summary>
	public void UnloadResources() {

		DebugUtils.Log( "EventPlayer.UnloadResources()", eDebugLogLevel.Verbose );

		if( null != _loadedBgTex ) {
			foreach (Texture2D itemTex in _loadedBgTex) {
				AssetBundleManager.Get().ReleaseObject( itemTex.name );
			}
			_loadedBgTex.Clear();
		}

		if( null != _loadedTex ) {
			foreach (Texture2D itemTex in _loadedTex) {
				AssetBundleManager.Get().ReleaseObject( itemTex.name );
			}
			_loadedTex.Clear();
		}

		if( null != _charaList ) {
			_charaList.Clear();
		}

		_dummyCharaTex = null;
	}

	#endregion

	/// <summary>
	/// Resets the per-quest playback state. Initialize calls it before it touches the first item.
	/// </summary>
	void InitEvent() {
		_currentDramaIdx = 0;

		_selectCommandIdx = 0;

		_dialogTxt.text = string.Empty;
		_currentTxt = string.Empty;
		_currentOffset = 0;

		_curMsgWaitTime = _msgWaitTime;

		_counter = 0.5f;

		// The default name is used when there is no user or player data. An empty hero name
		// becomes "●●●●●●".
		_playerName = "玩家名称";
		if( null != DataManager.user && null != DataManager.user.player ) {
			_playerName = DataManager.user.player.heroName;
			if( null == _playerName || _playerName.Length == 0 ) {
				_playerName = "●●●●●●";
			}
		}

		_spCommand = EventParser.SP_CommandType.Max;
		_charaCommand = EventParser.Chara_CommandType.Max;
		_normalCommand = EventParser.Normal_CommandType.Max;
	}

	// Update is called once per frame
	void Update() {

		if( _isEventDone == true ) return;	// 即抜け

		// Nothing is revealed before a step starts, while textures load, or while a command has
		// emptied _currentTxt through ClearDialog.
		if( _currentDramaIdx < 0 || !_isCharaTexReady || _currentTxt.Length == 0 ) return;

		_tapCounter -= Time.deltaTime;

		//オフセットがTxt以上のとき
		if( _currentTxt.Length > 0 && _currentOffset >= _currentTxt.Length ) {

			if( _spCommand == EventParser.SP_CommandType.Auto ) {
				_currentDramaIdx += 1;
				if( _currentDramaIdx >= _questData._eventList.Count ) {
					EndEvent();
				}
				else {
					SetEvent();
				}
			}
			else {
				_nextIcon.SetActive( true );
			}

			return;
		}

		//カウンタが0以下なら文章を進める
		if( _counter <= 0.0f ) {

			string comTxt = _dialogTxt.text;
			//オフセットが0なら文章を初期化
			if( _currentOffset == 0 ) {
				comTxt = string.Empty;
			}

			// Only the first non-empty line of the remaining text is used each step. The line
			// breaks themselves are removed by the split and added again as Environment.NewLine.
			string ioTxt = _currentTxt.Substring( _currentOffset );
			char[] linech = {'\r','\n'};
			string[] lineSplit = ioTxt.Split( linech, System.StringSplitOptions.RemoveEmptyEntries );
			// The remainder holds only line breaks, so the line is marked complete.
			if( lineSplit.Length == 0 ) {
				_currentOffset = _currentTxt.Length;
				return;
			}
			string add = string.Empty;

			//２バイト文字対策
			if( lineSplit[0].Length > 0 && lineSplit[0].Substring( 0, 1 ) == "[" ) {

				if( lineSplit[0].Substring( 1, 1 ) == "-" ) {
					add = lineSplit[0].Substring( 0, 3 );
					if( lineSplit[0].Length == 3 ) {
						add += System.Environment.NewLine;
					}
				}
				else {
					add = lineSplit[0].Substring( 0, 8 );
				}

				_counter = 0.0f;
			}
			else {
				// Normally one character is added. When the line has that many characters or
				// fewer, the whole line is added plus a newline. For example, a remainder of
				// "A\nB" with NewLine "\n" adds "A\n" and moves the offset 2, onto 'B'.
				int len = _msgAddNum;
				string nline = string.Empty;
				if( lineSplit[0].Length <= len ) {
					// EUC対策
					len = lineSplit[0].Length;
					nline = System.Environment.NewLine;
				}

				add = lineSplit[0].Substring( 0, len ) + nline;
				// The delay after this character depends on its punctuation and on whether it
				// ended a line.
				_counter = GetWaitTime( add, lineSplit[0], (nline.Length > 0) );
			}

			comTxt += add;
			_currentOffset += add.Length;

			_dialogTxt.text = comTxt;
		}

		//カウンタを減らす
		_counter -= Time.deltaTime;
	}

	/// <summary>
	/// Outside Auto mode, adds pauses after Japanese punctuation. "。" waits 0.3 s at a line end and
	/// 0.2 s inside a line, and "、" waits 0.15 s. After "？", "！", "…" or "―", the wait is 0.3 s at
	/// a line end. Inside a line it is 0.2 s only when the next character is not another such mark
	/// or "）", so in a run like "！？" only the last mark pauses. Every other case, and every
	/// character in Auto mode, uses _curMsgWaitTime.
	/// </summary>
	float GetWaitTime( string addStr, string lineStr, bool nextLine ) {
		if( _spCommand != EventParser.SP_CommandType.Auto ) {
			if( addStr.Contains( "。" ) ) {
				if( nextLine ) {
					return 0.3f;
				}
				else {
					return 0.2f;
				}
			}
			else if( addStr.Contains( "、" ) ) {
				return 0.15f;
			}
			else if( addStr.Contains( "？" ) ||
					 addStr.Contains( "！" ) ||
					 addStr.Contains( "…" ) ||
					 addStr.Contains( "―" )
					) {
				if( nextLine ) {
					return 0.3f;
				}
				else {
					string chkStr = string.Empty;

					if( lineStr.Length > addStr.Length ) {
						chkStr = lineStr.Substring( addStr.Length, 1 );
					}
					if( chkStr.Length > 0	&&
						!chkStr.Contains( "？" ) &&
						!chkStr.Contains( "！" ) &&
						!chkStr.Contains( "…" ) &&
						!chkStr.Contains( "―" ) &&
						!chkStr.Contains( "）" )
					) {
						return 0.2f;
					}
				}
			}
		}

		return _curMsgWaitTime;
	}

	/// <summary>
	/// Advances on a tap. Taps are ignored while a choice is shown, in Auto mode, while a character
	/// command is pending, and while any normal command other than QuakeStart is pending. The first
	/// tap finishes the text; the next tap moves on.
	/// </summary>
	void Next() {

		if( _isEventDone ) {
			DebugUtils.Log( "isEventDone", eDebugLogLevel.Verbose );
			return;
		}

		if( _currentDramaIdx < 0 || !_isCharaTexReady ) {
			DebugUtils.Log( "CurrentDramaIdx = " + _currentDramaIdx + ", _isCharaTexReady = " + _isCharaTexReady.ToString(), eDebugLogLevel.Verbose );
			return;
		}

		// SelectやExecNormalなどの時は、スキップしないようにする
		if( _spCommand == EventParser.SP_CommandType.Select ||
			_spCommand == EventParser.SP_CommandType.Auto ) {
			return;
		}

		if( _charaCommand != EventParser.Chara_CommandType.Max ) {
			return;
		}

		if( _normalCommand != EventParser.Normal_CommandType.Max &&
		   // クエイク中もスキップできるようにする
		   _normalCommand != EventParser.Normal_CommandType.QuakeStart ) {
			return;
		}

		//全文表示されてないなら、時間にかかわらず表示
		if( _currentOffset < _currentTxt.Length ) {
			_dialogTxt.text = _currentTxt;
			_currentOffset = _currentTxt.Length ;
			_tapCounter = -1.0f;
			_nextIcon.SetActive( true );
		}
		//次の文章に移行
		else {
			// 次の文章のディレイ
			if( _tapCounter > 0.0f ) {
				_tapCounter = -1.0f;
				return;
			}

			_currentDramaIdx += 1;
			if( _currentDramaIdx >= _questData._eventList.Count ) {
				EndEvent();
			}
			else {
				SetEvent();
			}

			_nextIcon.SetActive( false );

			SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		}
	}

	/// <summary>
	/// Ends the scene at once and marks it skipped. The quest ID is read only for the log message.
	/// </summary>
	public void Skip() {
		SoundManager.GetSePlayer().PlaySE( "SE_CANCEL" );
		EndEvent();

		int questID = -1 ;
		if( null != DataManager.quest && null != DataManager.quest.lastPlayedQuest ) {
			questID = DataManager.quest.lastPlayedQuest.quest_id;
		}

		isSkipped = true;

		DebugUtils.Log( "QuestID:" + questID + " Drama [" + _currentDramaName + "] Reach the End of the Story!", eDebugLogLevel.Verbose ) ;

	}

	/// <summary>
	/// Opens the backlog. In Auto mode it does nothing, and otherwise it first completes the
	/// current line.
	/// </summary>
	void OnSelectLog() {
		if( _spCommand == EventParser.SP_CommandType.Auto ) {
			return;
		}

		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );

		if( _currentOffset < _currentTxt.Length ) {
			_dialogTxt.text = _currentTxt;
			_currentOffset = _currentTxt.Length ;
			_tapCounter = -1.0f;
			_nextIcon.SetActive( true );
		}

		_nullBackLog.SetActive( true );
		_txtBkLog.text = _backLogTxt;

		// ScrollBarとCollider位置調整
		char[] split = {'\r','\n'};
		// Lines are counted with empty entries kept, so the blank lines between entries add height
		// too.
		string[] splitTxt = _backLogTxt.Split( split, System.StringSplitOptions.None );
		int num = splitTxt.Length;
		Vector3 pos = _scrollCollider.size;

		// 42 units per line, with the centre at minus half the height, so the collider grows
		// downward from the top. For example, 20 lines give a size of 840 and a centre of -420.
		pos.y = (float)( 42 * num );
		_scrollCollider.size = pos;

		pos = _scrollCollider.center;
		pos.y = (float)(_scrollCollider.size.y * -0.5f);
		_scrollCollider.center = pos;

		_dragPanel.ResetPosition();

		// A log longer than 14 lines opens scrolled to the end, and a shorter one opens at the
		// top.
		if( num > 14 ) {
			_scrollBar.scrollValue = 1.0f;
		}
		else {
			_scrollBar.scrollValue = 0.0f;
		}
	}

	void OnSelectBack() {
		HideBackLog();
	}

	public void HideBackLog() {
		_dragPanel.DisableSpring();
		_scrollBar.scrollValue = 0.0f;
		_scrollBar.alpha = 0.0f;

		_nullBackLog.SetActive( false );
	}

	/// <summary>
	/// Setting the index to the list length makes any later SetEvent or advance call see the end.
	/// The shake coroutines are stopped by name, which works because they were started with a
	/// string. The base and background positions are returned to x = 0 and y = 0.
	/// </summary>
	void EndEvent() {

		_isEventDone = true;
		SoundManager.GetBgmPlayer().FadeOut( 0.3f );

		_currentDramaIdx = _questData._eventList.Count;

		_normalCommand = EventParser.Normal_CommandType.Max;
		_charaCommand = EventParser.Chara_CommandType.Max;
		_spCommand = EventParser.SP_CommandType.Max;

		_shakeBG = false;

		StopCoroutine( "ShakeCamera" );
		StopCoroutine( "ShakeBG" );

		Vector3 pos = _baseTrans.localPosition;
		pos.x = pos.y = 0f;
		_baseTrans.localPosition = pos;
		pos = _bgTrans.localPosition;
		pos.x = pos.y = 0f;
		_bgTrans.localPosition = pos;
		
		DebugUtils.Log( "Reach the End of the Story!", eDebugLogLevel.Verbose ) ;
	}

	/// <summary>
	/// Runs the item at _currentDramaIdx. Special commands are checked first, then character
	/// commands, then normal commands, and only an item that none of them claims is shown as
	/// dialogue. Executors that move on call SetEvent again, so several items can run within one
	/// call.
	/// </summary>
	void SetEvent() {

		if( _isEventDone ) return;

		// Waits for character textures and for a valid quest before doing anything.
		if( !_isCharaTexReady ) {
			return;
		}
		else if( _currentQuestIdx < 0 ) {
			return;
		}

		if( _currentDramaIdx >= _questData._eventList.Count ) {
			EndEvent();
			return;
		}

		DebugUtils.Log( "_currentDramaIdx = " + _currentDramaIdx, eDebugLogLevel.Verbose );

		EventParser.EventItem eventItem = _questData._eventList[_currentDramaIdx] ;

		// 入力がなくても処理するイベント
		string charaName = eventItem._charaNickName;
		bool isSkip = false;

		// SP
		EventParser.SP_CommandType spCom = _eventParser.IsSpCommand( charaName );

		EventParser.Chara_CommandType charaCom = _charaCommand;

		EventParser.Normal_CommandType norCom = _normalCommand;

		// Null is excluded here and treated as a dialogue line with its name label hidden.
		if( spCom != EventParser.SP_CommandType.Max && spCom != EventParser.SP_CommandType.Null ) {
			DebugUtils.Log( "SP_Command = " + spCom.ToString(), eDebugLogLevel.Verbose );
			ExecSpCommand( eventItem, spCom );
			isSkip = true;
		}
		else {
			charaCom = _eventParser.IsCharaCommand( eventItem._dialog );
		}

		if( charaCom != EventParser.Chara_CommandType.Max ) {
			ExecCharaCommand( eventItem, charaCom );
			isSkip = true;
		}
		else {
			norCom = _eventParser.IsNormalCommand( charaName );
		}

		if( norCom != EventParser.Normal_CommandType.Max ) {
			ExecNormalCommand( eventItem, norCom );
			isSkip = true;
		}

		if( !isSkip ) {
			// ここからは、入力が必要な処理

			bool isQuote = true;

			// キャラネーム
			if( charaName.Length > 0 ) {
				// Entries are separated by a blank line. Nothing is added while a choice is being
				// shown again.
				if( !_isSelectLoop && _backLogTxt.Length > 0 ) {
					_backLogTxt += "\n\n";
				}

				if( charaName == "null" || spCom == EventParser.SP_CommandType.Null ) {
					_nullNameLabel.SetActive( false );
					isQuote = false;
				}
				else {
					_nullNameLabel.SetActive( true );

					// This token as a speaker name stands for the player and is replaced by
					// _playerName.
					if( charaName == "※※※※※※" ) {
						charaName = _playerName;
					}
					_charaName.text = charaName;
					if( !_isSelectLoop ) {
						_backLogTxt += charaName + "\n";
					}
				}
			}

			// キャラ
			int charaID = eventItem._charaID;
			EventParser.CharaPosType posType = eventItem._charaPosType;

			// The slot's animation is reset to its first frame unless the same character is still
			// playing an animation in that slot.
			if( !_charaAnim[ (int)posType ].isPlaying || _eventChara[ (int)posType ] != charaID ) {
				_charaAnim[ (int)posType ].Stop();
				_charaAnim[ (int)posType ].gameObject.SampleAnimation( _charaAnim[ (int)posType ].clip, 0.0f ) ;
			}

			Vector3 posConv;
			// For each of the three slots, the speaker's slot gets its portrait (fading in only
			// when the character changed) and z 1 to come to the front. The same character found
			// in another slot is removed from there. Any other occupied slot turns gray and goes
			// to z 2. For example, when ID 7 speaks on the left while the right slot holds 7, the
			// right slot is cleared.
			for (int i = 0; i < 3; ++i) {
				posConv = _charaSprite[ i ].transform.localPosition;

				if( i == (int)posType && charaName != "null" ) {

					if( _eventChara[ i ] != charaID ) {
						bool setResult = SetCharaTexture( i, charaID );
						if( setResult ) {
							TweenCharaColor( posType, _colorClear, Color.white, 0.2f );
						}
					}
					else {
						_charaTex[i].color = Color.white;
					}
					posConv.z = 1;
				}
				else if( i != (int)posType && _eventChara[ i ] == charaID ) {
					_charaSprite[i].SetActive( false );
					_eventChara[ i ] = -1;

					if( null != _debugTxt[i] ) {
						_debugTxt[ i ].text = string.Empty;
					}
				}
				else if( _eventChara[ i ] >= 0 ) {
					_charaTex[i].color = Color.gray;
					posConv.z = 2;
				}

				_charaSprite[ i ].transform.localPosition = posConv;
			}

			// 会話ウィンドウ
			SetWindowEffect( (EventParser.Window_CmmandType)eventItem._windowType, _currentDramaIdx );

			string txt = eventItem._dialog ;

			// 置換文字
			txt = txt.Replace( "※※※※※※", _playerName );

			_currentTxt = txt;

			_currentOffset = 0;

			// A negative counter makes the first character appear on the next Update.
			_counter = -1.0f;

			_dialogTxt.text = string.Empty;

			_tapCounter = _tapWaitTime;

			if( !_isSelectLoop ) {
				// BackLog

				isQuote = CheckBackLogQuote( txt );

				if( isQuote ) _backLogTxt += "　「";
				else _backLogTxt += "　";

				char[] split = {'\r','\n'};
				string[] splitTxt = txt.Split( split, System.StringSplitOptions.RemoveEmptyEntries );
				for( int i = 0; i < splitTxt.Length; ++i ) {
					if( i > 0 ) {
						if( isQuote ) _backLogTxt += "\n　　";
						else _backLogTxt += "\n　";
					}
					_backLogTxt += splitTxt[i];
				}

				if( isQuote ) _backLogTxt += "」";
			}
		}
	}

	/// <summary>
	/// Returns false only when the text starts with 『 and the first 』 is its last character. For
	/// example, "『abc』" gives false and "『a』b" gives true.
	/// </summary>
	bool CheckBackLogQuote( string dialog ) {
		if( dialog.IndexOf( "『" ) == 0 ) {
			int index = dialog.IndexOf( "』" );
			if( index + 1 == dialog.Length ) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Shows the portrait for a character ID in a slot. The ID is recorded even when no texture is
	/// loaded; the texture is then disabled and the method returns false.
	/// </summary>
	bool SetCharaTexture( int index, int charaID ) {

		DebugUtils.Log( "SetCharaTexture( index = " + index + ", charaID = " + charaID + " )", eDebugLogLevel.Verbose );

		string texName = string.Format( "cha_2d_whole_{0:D5}", charaID );

		_charaTex[ index ].mainTexture = GetCharaTexture( texName );
		_eventChara[ index ] = charaID;

		// Debug
		if( _charaTex[ index ].mainTexture == null ) {
			DebugUtils.Assert( false, "CharaTexture is NULL!! name = " + texName ) ;
			_charaTex[index].enabled = false;

			return false;
		}

		_charaTex[ index ].MarkAsChangedLite();

		return true;
	}

	/// <summary>
	/// Reads "name:width:height". Width and height default to 256 unless there are exactly three
	/// parts, so "relic:128:64" gives 128×64 and "relic:128" gives 256×256. A part that fails to
	/// parse becomes 0 and fails the size check. On success the item fades in over 0.3 s and the
	/// method returns true.
	/// </summary>
	bool SetItemTexture( string itemTexInfo, Vector3 pos ) {

		DebugUtils.Log( "SetItemTexture( " + itemTexInfo + " )", eDebugLogLevel.Verbose );

		string[] itemData = itemTexInfo.Split(':') ;
		// name
		string texName = itemData[0];
		// size
		int sx = 256 ;
		int sy = 256 ;
		if( 3 == itemData.Length ) {
			int.TryParse( itemData[1], out sx ) ;
			int.TryParse( itemData[2], out sy ) ;
		}

		_itemTex.gameObject.SetActive( true );
		_itemTex.enabled = false;

		_itemTex.mainTexture = GetCharaTexture( texName );
		if( null != _itemTex.mainTexture && sx > 0 && sy > 0 ) {
			_itemTex.transform.localPosition = pos;
			_itemTex.transform.localScale = new Vector3( (float)(sx), (float)(sy), 1f );
			TweenItemColor( _colorClear, Color.white, 0.3f );
			return true;
		}

		DebugUtils.Log( "Texture not found!", eDebugLogLevel.Verbose );
		_itemTex.enabled = false;

		return false;
	}

	/// <summary>
	/// Select shows the buttons and waits for Select. SelectLoop goes back to the stored Select
	/// item and shows it again in loop mode.
	/// </summary>
	void ExecSpCommand( EventParser.EventItem eventItem, EventParser.SP_CommandType command ) {

		// 選択肢の前付近
		if( command == EventParser.SP_CommandType.Select ) {

			// 選択肢ボタンをセット
			SetSelectCommand( eventItem );
		}

		// 選択肢のループ
		else if( command == EventParser.SP_CommandType.SelectLoop ) {
			_currentDramaIdx = _selectCommandIdx;
			EventParser.EventItem loopItem = _questData._eventList[_currentDramaIdx] ;

			_isSelectLoop = true;

			// 選択肢ボタンをセット
			SetSelectCommand( loopItem );
		}

		// Null
		else if( command == EventParser.SP_CommandType.Null ) {
			_nullNameLabel.SetActive( false );
		}

		// 自動送り
		else if( command == EventParser.SP_CommandType.Auto ) {

			// The value "start" enters Auto mode and hides the log button. Any other value leaves
			// Auto mode and restores the default delay. Both go on to the next item.
			if( eventItem._dialog == "start" ) {
				_spCommand = EventParser.SP_CommandType.Auto;

				_btnLog.SetActive( false );

				_currentDramaIdx += 1;
				SetEvent();
			}
			else {
				_spCommand = EventParser.SP_CommandType.Max;

				_curMsgWaitTime = _msgWaitTime;

				_btnLog.SetActive( true );

				_currentDramaIdx += 1;
				SetEvent();
			}
		}

		// 選択肢A完了
		else if( _spCommand == EventParser.SP_CommandType.SelectA && command == EventParser.SP_CommandType.SelectB ) {

			_spCommand = EventParser.SP_CommandType.Max;
			_isSelectLoop = false;

			while( command != EventParser.SP_CommandType.SelectEnd ) {

				_currentDramaIdx += 1;

				if( _currentDramaIdx >= _questData._eventList.Count ) {
					EndEvent();
					return;
				}

				eventItem = _questData._eventList[_currentDramaIdx] ;
				command = _eventParser.IsSpCommand( eventItem._charaNickName );

				DebugUtils.Log( "Command = " + command.ToString(), eDebugLogLevel.Verbose );
			}

			_currentDramaIdx += 1;
			SetEvent();
		}

		//選択肢B完了
		else if( _spCommand == EventParser.SP_CommandType.SelectB && command == EventParser.SP_CommandType.SelectEnd ) {

			_spCommand = EventParser.SP_CommandType.Max;
			_isSelectLoop = false;

			_currentDramaIdx += 1;
			SetEvent();
		}
	}

	/// <summary>
	/// Each dialogue line becomes a button label, and lines beyond the number of labels are
	/// dropped. The width is the longest raw line length, but at least 10, times 0.7 of the first
	/// label's x scale, plus 70. For example, 12 characters and a scale of 30 give 12 × 21 + 70 =
	/// 322. Lengths are measured before the player name is put in.
	/// </summary>
	void SetSelectCommand( EventParser.EventItem item ) {

		_nullSelectButton.SetActive( true );

		char[] split = {'\r','\n'};
		string[] buttonTxt = item._dialog.Split( split, System.StringSplitOptions.RemoveEmptyEntries );
		int charaSum = 10;

		for( int i = 0; i < buttonTxt.Length; ++i ) {
			if( i >= _buttonLabel.Length ) break;

			string txt = buttonTxt[i];
			// 置換文字
			txt = txt.Replace( "※※※※※※", _playerName );

			_buttonLabel[i].text = txt;
			if( buttonTxt[i].Length > charaSum ) {
				charaSum = buttonTxt[i].Length;
			}
		}

		// 長さ調整
		Vector3 temp;

		float buttonSum =  (float)(charaSum * ( _buttonLabel[0].transform.localScale.x * 0.7f ) + 70f);

		for( int i = 0; i < _selectBtn.Length; ++i ) {
			temp = _selectBtn[i].localScale;
			temp.x = buttonSum;
			_selectBtn[i].localScale = temp;

			_btnCollider[i].size = temp;
		}

		//現在のカウンタを保持
		_selectCommandIdx = _currentDramaIdx;

		//選択モードに変更
		_spCommand = EventParser.SP_CommandType.Select;
	}

	/// <summary>
	/// Runs a portrait command on the item's slot. With goNext set it moves on at once. Otherwise
	/// the dialogue is cleared and a tween receiver moves on later.
	/// </summary>
	void ExecCharaCommand( EventParser.EventItem eventItem, EventParser.Chara_CommandType command ) {

		EventParser.CharaPosType posType = eventItem._charaPosType;
		
		_charaCommand = command;
		DebugUtils.Log( "_charaCommand = " + _charaCommand.ToString(), eDebugLogLevel.Verbose );

		bool goNext = false;

		// A slot with no texture can only take In, Hide or Show. Any other command is dropped and
		// the player moves on.
		if( _charaTex[ (int)posType ].mainTexture == null &&
			command != EventParser.Chara_CommandType.In &&
			command != EventParser.Chara_CommandType.Hide &&
			command != EventParser.Chara_CommandType.Show
		) {
			_charaCommand = EventParser.Chara_CommandType.Max;
			_currentDramaIdx += 1;
			SetEvent();
			return;
		}

		//================================= 通常
		switch( command ) {

		//キャラクターを入れる
		case EventParser.Chara_CommandType.In:
			int charaID = eventItem._charaID;
			_charaSprite[ (int)posType ].SetActive( true );

			Vector3 posConv;
			// Brings the entering slot to the front and puts every other slot behind it.
			for (int i = 0; i < 3; ++i) {
				posConv = _charaSprite[ i ].transform.localPosition;

				if( i == (int)posType ) {
					posConv.z = 1;
				}
				else {
					posConv.z = 2;
				}

				_charaSprite[ i ].transform.localPosition = posConv;
			}

			bool setResult = false;
			if( _eventChara[ (int)posType ] != charaID ) {
				setResult = SetCharaTexture( (int)posType, charaID );
			}
			else {
				setResult = (_charaTex[(int)posType].mainTexture != null ) ;
			}

			if( setResult ) {
				TweenCharaColor( posType, _colorClear, Color.white, 0.2f );
			}
			else {
				// No texture could be shown, so there is no fade to wait for.
				goNext = true;
			}

			break;

		//キャラクターを出す
		case EventParser.Chara_CommandType.Out:
			// Fades to transparent over 0.4 s. CharaEventReceiver then clears the slot and moves
			// on.
			TweenCharaColor( posType, _colorClear, 0.4f );

			break;

		//ダメージ
		case EventParser.Chara_CommandType.Damage:
			// Flashes red over 0.05 s and shakes. It moves on at once, but _charaCommand stays
			// Damage, so CharaEventReceiver tints the slot back to white when the red tween ends.
			TweenCharaColor( posType, Color.white, _effectColorRed, 0.05f );	// ライトニング
			StartCoroutine( "ShakeCharacter", posType );
			goNext = true;
			break;

		//敵消滅（同色、即フェード）
		case EventParser.Chara_CommandType.DeadEnemy:
			// Turns red at once and then fades out. DeadZako runs the same fade faster, 0.1 s
			// against 0.4 s.
			_charaTex[ (int)posType ].color = _effectColorRed;
			TweenCharaColor( posType, _colorClear, 0.4f );
			break;

		//雑魚消滅（同色、さらに即フェード)
		case EventParser.Chara_CommandType.DeadZako:
			_charaTex[ (int)posType ].color = _effectColorRed;
			TweenCharaColor( posType, _colorClear, 0.1f );
			break;

		//味方消滅（赤フェードしながらフェード、画面全体も赤フェード）
		case EventParser.Chara_CommandType.DeadFriend:
			// Fades the screen to white under the window while the character fades out.
			// CharaEventReceiver then fades the screen back with a delay.
			float duration = 1.5f;
			FadeIn( Color.white, duration, -1 );
			TweenCharaColor( posType, _colorClear, duration );
			break;

		//キャラクターを横に振る
		case EventParser.Chara_CommandType.Shake_Random:
			StartCoroutine( "ShakeCharacter", eventItem._charaPosType );
			goNext = true;
			break;

		//非表示
		case EventParser.Chara_CommandType.Hide:
			// Assigns the texture when the character differs, but keeps it hidden.
			int charaID2 = eventItem._charaID;
			if( _eventChara[ (int)posType ] != charaID2 ) {
				SetCharaTexture( (int)posType, eventItem._charaID );
			}

			_charaTex[ (int)posType ].enabled = false;
			goNext = true;
			break;

		//表示
		case EventParser.Chara_CommandType.Show:
			bool setResult2 = false;

			int charaID3 = eventItem._charaID;
			if( _eventChara[ (int)posType ] != charaID3 ) {
				setResult2 = SetCharaTexture( (int)posType, eventItem._charaID );
			}
			else {
				setResult2 = (_charaTex[(int)posType].mainTexture != null ) ;
			}

			if( setResult2 == true ) {
				_charaSprite[ (int)posType ].SetActive( true );
				_charaTex[ (int)posType ].enabled = true;
				_charaTex[ (int)posType ].color = Color.white;
			}

			goNext = true;
			break;
		 	
		//縦に振る
		//横に振る
		//左にスライド（大）
		//右にスライド（大）
		//左にスライド（中）
		//右にスライド（中）
		//下に落ちる
		//拡大しながらﾌｪｰﾄﾞｱｳﾄさせる
		case EventParser.Chara_CommandType.Shake_V:
		case EventParser.Chara_CommandType.Shake_H:
		case EventParser.Chara_CommandType.SlowSlide_L:
		case EventParser.Chara_CommandType.SlowSlide_R:
		case EventParser.Chara_CommandType.FastSlide_L:
		case EventParser.Chara_CommandType.FastSlide_R:
		case EventParser.Chara_CommandType.Fall:
		case EventParser.Chara_CommandType.Near:
			// The clip name comes from _charaAnimName by the command's value. A missing clip only
			// moves on, and the player does not wait for the animation.
			AnimationClip clip = _charaAnim[ (int)posType ].GetClip( _charaAnimName[ (int)command ] );
			if( null != clip ) {
				DebugUtils.Log( "PlayCharaAnimation: name = " + clip.name + ", posType = " + posType.ToString(), eDebugLogLevel.Verbose );
				_charaAnim[ (int)posType ].clip = clip;
				_charaAnim[ (int)posType ].Rewind();
				_charaAnim[ (int)posType ].Play();
			}

			goNext = true;
			break;

		//スライドして変更
		case EventParser.Chara_CommandType.SlideTo_L:
		case EventParser.Chara_CommandType.SlideTo_C:
		case EventParser.Chara_CommandType.SlideTo_R:

			// The target slot is the command value minus 17, so SlideTo_L, SlideTo_C and SlideTo_R
			// must sit 17 above the matching CharaPosType values. Sliding to the slot the
			// character is already in does nothing.
			EventParser.CharaPosType toType = (EventParser.CharaPosType)( (int)command - 17 );
			if( posType == toType ) {
				goNext = true;
				break;
			}

			float from = _charaSprite[ (int)posType ].transform.localPosition.x;

			float to = _charaSprite[ (int)toType ].transform.localPosition.x;

			// The tween offset is the gap between the two slots. For example, from x = -250 to x =
			// 250 the offset is 500. TweenPosReceiver then moves the character into the target
			// slot.
			TweenCharaPosition( posType, to - from, 0.3f );
			break;

		//左へ消える
		//右へ消える
		case EventParser.Chara_CommandType.OutTo_L:
		case EventParser.Chara_CommandType.OutTo_R:

			// Slides 900 units off screen in 0.4 s. TweenPosReceiver then clears the slot.
			float outPos = 900f;
			if( command == EventParser.Chara_CommandType.OutTo_L ) {
				outPos = -900f;
			}

			TweenCharaPosition( posType, outPos, 0.4f );
			break;
		default:
			DebugUtils.Log( "_charaCommand = " + _charaCommand.ToString(), eDebugLogLevel.Verbose );
			goNext = true;
			break;
		}

		if( goNext ) {

			// Damage keeps its state so that its colour tween can restore the slot.
			if(	_charaCommand != EventParser.Chara_CommandType.Damage ) {
				_charaCommand = EventParser.Chara_CommandType.Max;
			}

			_currentDramaIdx += 1;
			SetEvent();
		}
		else {
			ClearDialog();
		}
	}

	/// <summary>
	/// Runs a stage command. next stays true for commands that finish at once, and is set false for
	/// those that wait for a tween receiver or coroutine.
	/// </summary>
	void ExecNormalCommand( EventParser.EventItem eventItem, EventParser.Normal_CommandType command ) {

		_normalCommand = command;
		DebugUtils.Log( "_normalCommand = " + _normalCommand.ToString(), eDebugLogLevel.Verbose );

		bool next = true;

		switch( command ) {

		//BGM再生
		case EventParser.Normal_CommandType.BGM:
			string bgName = eventItem._dialog;
			// An empty name or "stop" fades the music out over 0.5 s.
			if( bgName.Length == 0 || bgName == "stop" ) {
				SoundManager.GetBgmPlayer().FadeOut( 0.5f );
			}
			else {
				SoundManager.GetBgmPlayer().Play( bgName );
			}


			break;

		//SE再生
		case EventParser.Normal_CommandType.SE:
			string seName = eventItem._dialog;
			if( seName.Length > 0 ) {
				SoundManager.GetSePlayer().PlaySE( seName );
			}

			break;

		//BG切り替え
		case EventParser.Normal_CommandType.BG:
			int bgID = 0;
			bool result = int.TryParse( eventItem._dialog, out bgID );
			if( result ) {
				SetBgTexture( bgID );
				// When the background is still loading, LoadBGTexture moves on later. A dialogue
				// value that does not parse hides the background and moves on.
				next = _isBGTexReady;
			}
			else {
				_bgTex.enabled = false;
			}

			break;

		//背景エフェクト（EffectBgＰａｎｅｌ）
		//フェードイン
		case EventParser.Normal_CommandType.FadeIn:
			string colName = eventItem._dialog;
			Color col;
			// "white" and "black" are named colours. Anything else, including an empty value,
			// gives red.
			if( colName == "white" ) {
				col = Color.white;
			}
			else if( colName == "black" ) {
				col = Color.black;
			}
			else {
				col = _effectColorRed;
			}

			int depth = 0;
			// A negative window type, or type 3, puts the overlay under the dialogue window.
			if( eventItem._windowType < 0 || 3 == eventItem._windowType ) {
				depth = -1;
			}
			FadeIn( col, 0.5f, depth );

			next = false;
			break;

		//フェードアウト
		case EventParser.Normal_CommandType.FadeOut:
			FadeOut( 0.5f );

			next = false;
			break;

		// 複数キャラ消す
		case EventParser.Normal_CommandType.MulCharaOut:
			bool[] isTween = new bool[ 3 ];
			_mulOutNum = 0;

			string text = eventItem._dialog;
			// An empty value or "all" fades every slot. Otherwise, names joined by ':' pick slots,
			// for example "L:R". Only visible slots are counted. If none are visible, the step
			// moves on at once.
			if( text.Length == 0 || text == "all" ) {
				for( int i = 0; i < 3; ++i ) {
					isTween[i] = true;
				}
			}
			else {
				for( int i = 0; i < 3; ++i ) {
					isTween[i] = false;
				}

				string[] name = text.Split(':');
				for( int i = 0; i < name.Length; ++i ) {
					if( name[i] == "L" ) {
						isTween[ (int)EventParser.CharaPosType.Left ] = true;
					}
					else if( name[i] == "C" ) {
						isTween[ (int)EventParser.CharaPosType.Center ] = true;
					}
					else if( name[i] == "R" ) {
						isTween[ (int)EventParser.CharaPosType.Right ] = true;
					}
				}
			}

			for( int i = 0; i < 3; ++i ) {
				if( isTween[ i ] && _charaSprite[ i ].activeSelf ) {
					++_mulOutNum;
					TweenCharaColor( (EventParser.CharaPosType)i, _colorClear, 0.4f );
				}
			}

			// Each finished fade lowers _mulOutNum in CharaEventReceiver, and the last one moves
			// on.
			next = ( _mulOutNum == 0 );
			break;

		//フラッシュ
		case EventParser.Normal_CommandType.Flash:
			string colName2 = eventItem._dialog;
			Color col2;
			if( colName2 == "white" ) {
				col2 = Color.white;
			}
			else if( colName2 == "black" ) {
				col2 = Color.black;
			}
			else {
				col2 = _effectColorRed;
			}

			// EffectEventReceiver fades the flash out over 0.5 s and then moves on.
			Flash( col2, 0.1f );


			next = false;
			break;

		//待機
		case EventParser.Normal_CommandType.Wait:
			float sec = 1f;
			if( null != eventItem._dialog && eventItem._dialog.Length > 0 ) {
				string str = eventItem._dialog;
				// Tries an invariant-culture float, then an int, then falls back to 1 second. For
				// example, "1.5" waits 1.5 s and "abc" waits 1 s. The Wait coroutine moves on.
				bool ret = float.TryParse( str, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out sec ) ;
				if( false == ret ) {
					int sec2 = 0 ;
					ret = int.TryParse( str, out sec2 ) ;
					if( ret ) {
						sec = (float)sec2;
					}
					else {
						sec = 1f;
					}
				}
			}
			StartCoroutine( "Wait", sec );

			next = false;
			break;

		//アイテム表示
		case EventParser.Normal_CommandType.Item:
			EventParser.CharaPosType charaPos = eventItem._charaPosType;
			// The item is centred on the slot's x, at z 0.5. ItemBG uses z 2.5, which puts it
			// further back.
			float xpos = _charaTex[ (int)charaPos ].transform.localPosition.x ;

			Vector3 toPos = new Vector3( xpos, 0f, 0.5f );
			bool result2 = SetItemTexture( eventItem._dialog, toPos );

			// The player waits for the item fade only when the item was shown. A missing texture
			// moves on at once.
			if( result2 ) {
				next = false;
			}

			break;

		//アイテム表示(背景扱い)
		case EventParser.Normal_CommandType.ItemBG:
			EventParser.CharaPosType charaPos2 = eventItem._charaPosType;
			float xpos2 = _charaTex[ (int)charaPos2 ].transform.localPosition.x ;

			Vector3 toPos2 = new Vector3( xpos2, 0f, 2.5f );
			bool result3 = SetItemTexture( eventItem._dialog, toPos2 );

			if( result3 ) {
				next = false;
			}

			break;

		//アイテム非表示
		case EventParser.Normal_CommandType.ItemOut:
			// Fades the item out only when one is showing. Otherwise the player moves on at once.
			if( _itemTex.enabled && _itemTex.mainTexture != null ) {
				TweenItemColor( _itemTex.color, _colorClear, 0.3f );
				next = false;
			}

			break;

		//揺らす
		case EventParser.Normal_CommandType.Quake:
			int num = 1;
			if( null != eventItem._dialog && eventItem._dialog.Length > 0 ) {
				// Tries an int first, then a float cut down to an int. For example, "2.7" gives 2
				// shakes. Each shake takes 0.15 s, and the player moves on at once.
				bool ret = int.TryParse( eventItem._dialog, out num ) ;
				if( false == ret ) {
					float num2 = 0f ;
					ret = float.TryParse( eventItem._dialog, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out num2 ) ;
					if( ret ) {
						num = (int)num2 ;
					}
					else {
						num = 1;
					}
				}
			}
			StartCoroutine( "ShakeCamera", num );

			break;

		//背景揺らし開始
		case EventParser.Normal_CommandType.QuakeStart:
			// The background shakes until QuakeEnd clears _shakeBG or EndEvent stops the
			// coroutine.
			_shakeBG = true;
			StartCoroutine( "ShakeBG" );
			break;

		//背景揺らし終了
		case EventParser.Normal_CommandType.QuakeEnd:
			_shakeBG = false;
			break;

		//一閃
		case EventParser.Normal_CommandType.Issen:
		case EventParser.Normal_CommandType.Atk:
			// Issen uses the slash effect. Atk uses the hit effect for "strike" and the magic
			// circle for anything else.
			string prefabName = "Effect/Prefab/TestEffect_slash_01" ;
			if( EventParser.Normal_CommandType.Atk == command ) {
				if( eventItem._dialog == "strike" ) {
					prefabName = "Effect/Prefab/TestEffect_hit_01" ;
				}
				else {
					prefabName = "2D/Prefab/Event/Effect_MagicCrc" ;
				}
			}

			GameObject effectObj = NGUITools.AddChild( _nullEffect, Resources.Load( prefabName ) as GameObject );	// prefab取得
			Vector3 effectPos = effectObj.transform.localPosition;
			effectPos.y = 30f;
			effectPos.z = -3f;

			EventParser.CharaPosType cpt = eventItem._charaPosType ;
			// The effect sits at x -250, 0 or 250 by slot, 30 up, at z -3, and is removed after 2
			// s.
			if( EventParser.CharaPosType.Left == cpt ) {
				effectPos.x = -250f;
			}
			else if( EventParser.CharaPosType.Right == cpt ) {
				effectPos.x = 250f;
			}
			else {
				effectPos.x = 0f;
			}
			effectObj.transform.localPosition = effectPos;
			Destroy( effectObj, 2f );
			break;

		//回想
		case EventParser.Normal_CommandType.PastScene:

			// A white fade under the window, 1 s for "start" and 0.5 s otherwise.
			// EffectEventReceiver then turns the reminiscence overlay on or off and fades back.
			if( eventItem._dialog == "start" ) {
				FadeIn( Color.white, 1f, -1 );
			}
			else {
				FadeIn( Color.white, 0.5f, -1 );
			}

			next = false;
			break;


		case EventParser.Normal_CommandType.Music:
		case EventParser.Normal_CommandType.Rain:
		case EventParser.Normal_CommandType.Snow:
		case EventParser.Normal_CommandType.DarkAura:

			// 音符
			string prefabEffectName = string.Empty;
			if( command == EventParser.Normal_CommandType.Music ) {
				prefabEffectName = "Effect_music";
			}
			// 雨
			else if( command == EventParser.Normal_CommandType.Rain ) {
				prefabEffectName = "Effect_Rain";
			}
			// 雪
			else if( command == EventParser.Normal_CommandType.Snow ) {
				prefabEffectName = "Effect_Snow";
			}
			// 黒焔
			else if( command == EventParser.Normal_CommandType.DarkAura ) {
				prefabEffectName = "Effect_DarkAura";
			}

			// "start" creates the effect, named so it can be found later. Any other value stops
			// the first particle system under it and removes it after 2 s, so the prefab needs at
			// least one ParticleSystem.
			if( eventItem._dialog == "start" ) {
				string dir = "2D/Prefab/Event/" + prefabEffectName ;
				GameObject prefabEffectObj = NGUITools.AddChild( _nullEffect, Resources.Load( dir ) as GameObject );	// prefab取得
				prefabEffectObj.name = prefabEffectName ;
			}
			else {
				// End
				Transform effectTrans = _nullEffect.transform.FindChild( prefabEffectName );
				if( null != effectTrans ) {
					ParticleSystem[] emitter = effectTrans.GetComponentsInChildren<ParticleSystem>( true ) ;
					emitter[0].Stop() ;

					Destroy( effectTrans.gameObject, 2f ) ;
				}
			}

			break;

		default:

			break;
		}

		// Commands that wait also clear the dialogue, which pauses Update until the receiver moves
		// on.
		if( next ) {

			_normalCommand = EventParser.Normal_CommandType.Max;

			_currentDramaIdx += 1;
			SetEvent();
		}
		else {
			ClearDialog();
		}
	}

	/// <summary>
	/// Emptying _currentTxt is what makes Update stop revealing text.
	/// </summary>
	void ClearDialog() {

		_nullNameLabel.SetActive( false );

		_nextIcon.SetActive( false );

		_dialogTxt.text = string.Empty;
		_currentTxt = string.Empty;
	}

	/// <summary>
	/// Handles a choice button. The button's name must end in "_" plus its index, so "Button_1"
	/// gives 1. Index 0 means SelectA and any other index means SelectB.
	/// </summary>
	void Select( GameObject obj ) {

		SoundManager.GetSePlayer().PlaySE( "SE_FIX" );

		_nullSelectButton.SetActive( false );

		ClearDialog();

		string lastName = obj.name;
		lastName = lastName.Substring( lastName.LastIndexOf( '_' ) + 1 );
		int num = int.Parse( lastName );

		// Picking the same button again while looping stays in loop mode. A different pick leaves
		// it, so the new choice goes into the backlog.
		if( _isSelectLoop && _selIdx != num ) {
			_isSelectLoop = false;
		}
		_selIdx = num;

		if( !_isSelectLoop ) {
			_backLogTxt += "\n\n";
			_backLogTxt += "select\n";
		}

		//現在位置から移動
		if( num == 0 ) {
			_spCommand = EventParser.SP_CommandType.SelectA;

			if( !_isSelectLoop ) {
				// The chosen text is written in an NGUI colour tag, so the backlog shows it
				// highlighted.
				_backLogTxt += "　[FFCC00]「" + _buttonLabel[0].text + "」[-]";
			}
		}
		else {
			_spCommand = EventParser.SP_CommandType.SelectB;

			if( !_isSelectLoop ) {
				_backLogTxt += "　[FFCC00]「" + _buttonLabel[1].text + "」[-]";
			}
		}

		//選択後、指定されているところまでスキップ
		DebugUtils.Log( "Select Command = " + _spCommand.ToString(), eDebugLogLevel.Verbose );

		EventParser.SP_CommandType spCom = EventParser.SP_CommandType.Max;
		// Skips forward to the marker for the chosen branch, stopping early at SelectEnd. The
		// scene ends when the scan comes within two items of the end of the list.
		while( spCom != _spCommand ) {
			_currentDramaIdx += 1;

			if( _currentDramaIdx >= _questData._eventList.Count - 2 ) {
				EndEvent();
				return;
			}

			EventParser.EventItem eventItem = _questData._eventList[_currentDramaIdx] ;
			string charaName = eventItem._charaNickName;

			spCom = _eventParser.IsSpCommand( charaName );
			if( spCom == EventParser.SP_CommandType.SelectEnd ) break;

		}

		_currentDramaIdx += 1;
		SetEvent();
	}

	/// <summary>
	/// Each line starts from the normal font and the default delay. Roud makes the font large and
	/// shakes the window. The three speed types apply only in Auto mode.
	/// </summary>
	void SetWindowEffect( EventParser.Window_CmmandType type, int dramaIdx ) {
		
		Transform txtTrans = _dialogTxt.gameObject.transform;
		Vector3 scale = txtTrans.localScale;
		scale.x = _fontScaleNormal;
		scale.y = _fontScaleNormal;

		_curMsgWaitTime = _msgWaitTime;

		switch( type ) {
		case EventParser.Window_CmmandType.Roud:		// 拡大
			scale.x = _fontScaleBig;
			scale.y = _fontScaleBig;
			StartCoroutine( "ShakeDialogWindow", dramaIdx );
			break;

		case EventParser.Window_CmmandType.Dialog_Fastest:
			if( _spCommand == EventParser.SP_CommandType.Auto ) {
				_curMsgWaitTime = _msgWaitTimeFastest;
			}
			break;

		case EventParser.Window_CmmandType.Dialog_Faster:
			if( _spCommand == EventParser.SP_CommandType.Auto ) {
				_curMsgWaitTime = _msgWaitTimeFaster;
			}
			break;

		case EventParser.Window_CmmandType.Dialog_Fast:
			if( _spCommand == EventParser.SP_CommandType.Auto ) {
				_curMsgWaitTime = _msgWaitTimeFast;
			}
			break;
		}

		txtTrans.localScale = scale;
	}

	/// <summary>
	/// Handles a finished character colour tween. The slot is found from the tweener's name, and
	/// any other name means slot 0.
	/// </summary>
	void CharaEventReceiver(UITweener tweener) {

		DebugUtils.Log( "CharaEventReceiver: target = " + tweener.name + ", command = " + _charaCommand.ToString(), eDebugLogLevel.Verbose );

		int index = 0;
		if( tweener.name == "CharacterCenter" ) {
			index = 1;
		}
		else if( tweener.name == "CharacterRight" ) {
			index = 2;
		}

		_charaTweenCol[index].enabled = false;

		// The slot is still visible after the tween. During Damage it tweens back to white and
		// clears the command, so this pass does not move on.
		if( _charaTex[index].color.a > 0.0f ) {

			// ダメージコマンド
			if( _charaCommand == EventParser.Chara_CommandType.Damage ) {
				TweenCharaColor( (EventParser.CharaPosType)index, Color.white, 0.1f);
				_charaCommand = EventParser.Chara_CommandType.Max;
			}
		}
		else {
			// The slot faded out, so it is emptied. After DeadFriend, the white screen fades back
			// over 0.2 s after a 0.5 s delay.
			_charaSprite[index].SetActive( false );
			_eventChara[index] = -1;

			if( null != _debugTxt[index] ) {
				_debugTxt[ index ].text = string.Empty;
			}

			if( _charaCommand == EventParser.Chara_CommandType.DeadFriend ) {
				FadeOut( 0.2f, 0.5f );
			}
		}

		// A pending character command moves on once. A MulCharaOut moves on only when its last
		// fade has finished.
		if( _charaCommand != EventParser.Chara_CommandType.Max ) {

			_charaCommand = EventParser.Chara_CommandType.Max;

			_currentDramaIdx += 1;
			SetEvent();
		}
		else if( _normalCommand == EventParser.Normal_CommandType.MulCharaOut ) {
			--_mulOutNum;
			if( _mulOutNum <= 0 ) {
				_normalCommand = EventParser.Normal_CommandType.Max;

				_currentDramaIdx += 1;
				SetEvent();
			}
		}
	}

	/// <summary>
	/// Handles a finished item tween. It hides the item when the item faded out, and moves on when
	/// a normal command such as Item, ItemBG or ItemOut is pending.
	/// </summary>
	void ItemEventReceiver( UITweener tweener ) {
		_itemTweener.enabled = false;

		if( _itemTex.color.a > 0.0f ) {

		}
		else {		
			_itemTex.gameObject.SetActive( false );
		}

		if( _normalCommand != EventParser.Normal_CommandType.Max ) {
			_normalCommand = EventParser.Normal_CommandType.Max;

			_currentDramaIdx += 1;
			SetEvent();
		}
	}

	/// <summary>
	/// Handles a finished overlay tween. After a fade-in, Flash fades back out, FadeIn moves on and
	/// leaves the overlay up, and PastScene turns the reminiscence overlay on or off before fading
	/// back.
	/// </summary>
	void EffectEventReceiver() {
		DebugUtils.Log( "EffectEventReceiver(): _isEffectIn = " + _isEffectIn.ToString() + ", command = " + _normalCommand.ToString(), eDebugLogLevel.Verbose );

		_effectTweener.enabled = false;

		if( _isEffectIn ) {
			if( _normalCommand == EventParser.Normal_CommandType.Flash ) {
				FadeOut( 0.5f );
			}
			else if( _normalCommand == EventParser.Normal_CommandType.FadeIn ) {				
				_normalCommand = EventParser.Normal_CommandType.Max;

				_currentDramaIdx += 1;
				SetEvent();
			}
			// 回想
			else if( _normalCommand == EventParser.Normal_CommandType.PastScene ) {

				// An existing overlay is removed and a missing one is created, so paired PastScene
				// commands turn it on and then off.
				Transform prefabTrans = _nullEffect.transform.FindChild( "Effect_PastScene" );
				if( ( bool )prefabTrans ) {
					DestroyImmediate( prefabTrans.gameObject );
				}
				else {
					GameObject obj = NGUITools.AddChild( _nullEffect, Resources.Load( "2D/Prefab/Event/Null_reminiscene" ) as GameObject );
					obj.name = "Effect_PastScene";
				}

				FadeOut( 0.5f, 0.5f );
			}
		}
		else {
			// After a fade-out, the overlay is hidden. Only FadeOut, Flash and PastScene move on
			// here, and any other pending command is just cleared.
			_effectTweener.gameObject.SetActive( false );

			if( _normalCommand == EventParser.Normal_CommandType.FadeOut || 
				_normalCommand == EventParser.Normal_CommandType.Flash ||
				_normalCommand == EventParser.Normal_CommandType.PastScene	) {
				_normalCommand = EventParser.Normal_CommandType.Max;
	
				_currentDramaIdx += 1;
				SetEvent();
			}
			else {
				_normalCommand = EventParser.Normal_CommandType.Max;
			}
		}
	}

	/// <summary>
	/// Handles a finished forward position tween and ignores reverse ones. The slot is found from
	/// the tweener's name, its container goes back to zero, and the source slot is emptied.
	/// </summary>
	void TweenPosReceiver( UITweener tweener ) {

		if( tweener.direction != AnimationOrTween.Direction.Forward ) {
			return;
		}

		int index = 0;
		if( tweener.name == "Null_Chara_C" ) {
			index = 1;
		}
		else if( tweener.name == "Null_Chara_R" ) {
			index = 2;
		}

		tweener.enabled = false;
		tweener.transform.localPosition = Vector3.zero;

		if( _charaCommand == EventParser.Chara_CommandType.SlideTo_L ||
			_charaCommand == EventParser.Chara_CommandType.SlideTo_C ||
			_charaCommand == EventParser.Chara_CommandType.SlideTo_R 
			) {
			// For a slide, the same character is shown at full colour in the target slot, found as
			// command minus 17, before the source slot is cleared.
			int toIndex = (int)_charaCommand - 17;

			int charaID = _eventChara[index];
			SetCharaTexture( toIndex, charaID );
			_charaSprite[ toIndex ].SetActive( true );
			_charaTex[ toIndex ].enabled = true;
			_charaTex[ toIndex ].color = Color.white;
		}

		_charaSprite[ index ].SetActive( false );
		_eventChara[index] = -1;
		DebugUtils.Log( "TweenPosReceiver", eDebugLogLevel.Verbose );

		_charaCommand = EventParser.Chara_CommandType.Max;

		_currentDramaIdx += 1;
		SetEvent();
	}

	/// <summary>
	/// Fetches every queued name in order. For each one it polls AssetBundleManager once per frame
	/// until a texture comes back, then adds it to _loadedTex.
	/// </summary>
	IEnumerator LoadCharaTexture() {

		DebugUtils.Log( "EventPlayer.LoadCharaTexture()", eDebugLogLevel.Verbose );

		AssetBundleManager texManager = AssetBundleManager.Get();
		Texture2D ret = null ;

		yield return null ;

		foreach (string texName in _charaList) {
			ret = null ;
			while( ret == null ) {
				ret = texManager.GetObject( typeof( Texture2D ), texName, null ) as Texture2D ;
				yield return null;
			}
			_loadedTex.Add( ret ) ;

			DebugUtils.Log( "Add texture: " + ret.name, eDebugLogLevel.Verbose );

			yield return null ;
		}

		// assetbundleからとった場合、ここまでくる
		_isCharaTexReady = true;

		DebugUtils.Log( "Done Loading textures", eDebugLogLevel.Verbose );

		yield return null ;
	}

	/// <summary>
	/// Polls for _bgTexName once per frame, then caches and shows the texture. When a BG command is
	/// waiting for it, the player moves on to the next item.
	/// </summary>
	IEnumerator LoadBGTexture() {

		DebugUtils.Log( "EventPlayer.LoadBGTexture()", eDebugLogLevel.Verbose );

		AssetBundleManager texManager = AssetBundleManager.Get();
		Texture2D ret = null ;

		while( ret == null ) {
			ret = texManager.GetObject( typeof( Texture2D ), _bgTexName, null ) as Texture2D ;

			yield return null ;
		}
		_loadedBgTex.Add( ret ) ;

		DebugUtils.Log( "GetTex = " + _bgTexName + ", RetTex = " + ret.name, eDebugLogLevel.Verbose );

		yield return null ;

		_bgTex.mainTexture = ret;
		_bgTex.MarkAsChangedLite();
		_isBGTexReady = true;

		// 背景切り替え用
		if( _normalCommand == EventParser.Normal_CommandType.BG ) {
			_normalCommand = EventParser.Normal_CommandType.Max;
			_currentDramaIdx += 1;
			SetEvent();
		}

		yield return null ;
	}

	/// <summary>
	/// Moves on to the next item after the given number of seconds.
	/// </summary>
	IEnumerator Wait( float sec ) {
		yield return new WaitForSeconds( sec );
		
		_normalCommand = EventParser.Normal_CommandType.Max;

		_currentDramaIdx += 1;
		SetEvent();

		yield return null;
	}

	/// <summary>
	/// Moves the background to a random x and y in [-5, 5] every 0.1 s while _shakeBG stays true,
	/// then restores the starting position.
	/// </summary>
	IEnumerator ShakeBG() {

		DebugUtils.Log( "Start Shake BG", eDebugLogLevel.Verbose );

		float randX = 0f;
		float randY = 0f;

		Vector3 orgPos = _bgTrans.localPosition;
		while( _shakeBG ) {
			randX = UnityEngine.Random.Range( -5f, 5f );
			randY = UnityEngine.Random.Range( -5f, 5f );

			Vector3 movePos = orgPos;
			movePos.x = randX;
			movePos.y = randY;
			_bgTrans.localPosition = movePos;

			yield return new WaitForSeconds( 0.1f );
		}

		_bgTrans.localPosition = orgPos;

		DebugUtils.Log( "End Shake BG", eDebugLogLevel.Verbose );

		yield return null;
	}

	/// <summary>
	/// Each of the num shakes moves the base up to 10 units for 0.1 s and then holds it at rest for
	/// 0.05 s. For example, 3 shakes take about 0.45 s.
	/// </summary>
	IEnumerator ShakeCamera( int num ) {
		DebugUtils.Log( "Start ShakeCamera", eDebugLogLevel.Verbose );

		int shakeNum = num;
		float randX = 0f;
		float randY = 0f;

		Vector3 orgPos = _baseTrans.localPosition;
		while( shakeNum > 0 ) {
			randX = UnityEngine.Random.Range( -10f, 10f );
			randY = UnityEngine.Random.Range( -10f, 10f );

			Vector3 movePos = orgPos;
			movePos.x += randX;
			movePos.y += randY;
			_baseTrans.localPosition = movePos;

			yield return new WaitForSeconds( 0.1f );

			_baseTrans.localPosition = orgPos;

			yield return new WaitForSeconds( 0.05f );
			shakeNum--;
		}

		_baseTrans.localPosition = orgPos;
		DebugUtils.Log( "End ShakeCamera", eDebugLogLevel.Verbose );

		yield return null;
	}

	/// <summary>
	/// Up to 8 shakes. It stops early once the scene has moved past dramaIdx. The y offset is drawn
	/// between 0 and -5, so the window only dips downward.
	/// </summary>
	IEnumerator ShakeDialogWindow( int dramaIdx ) {
		int num = 8;

		Vector3 orgPos = _dialogTrans.localPosition;
		float randX = 0f;
		float randY = 0f;

		while( num > 0 && dramaIdx == _currentDramaIdx ) {
			randX = UnityEngine.Random.Range( -5f, 5f );
			randY = UnityEngine.Random.Range( 0f, -5f );

			Vector3 movePos = orgPos;
			movePos.x += randX;
			movePos.y += randY;
			_dialogTrans.localPosition = movePos;

			yield return new WaitForSeconds( 0.1f );

			_dialogTrans.localPosition = orgPos;

			yield return new WaitForSeconds( 0.05f );
			num--;
		}

		_dialogTrans.localPosition = orgPos;

		yield return null;
	}

	/// <summary>
	/// Three quick shakes of 0.1 s each. The y offset is drawn between 0 and -10, and the slot ends
	/// back where it started.
	/// </summary>
	IEnumerator ShakeCharacter( EventParser.CharaPosType posType ) {
		int num = 3;

		Transform charaTrans = _charaSprite[ (int)posType ].transform;
		Vector3 orgPos = charaTrans.localPosition;
		float randX = 0f;
		float randY = 0f;

		while( num > 0 ) {
			randX = UnityEngine.Random.Range( -10f, 10f );
			randY = UnityEngine.Random.Range( 0f, -10f );

			Vector3 movePos = orgPos;
			movePos.x += randX;
			movePos.y += randY;
			charaTrans.localPosition = movePos;

			yield return new WaitForSeconds( 0.05f );

			charaTrans.localPosition = orgPos;

			yield return new WaitForSeconds( 0.05f );
			num--;
		}

		charaTrans.localPosition = orgPos;

		yield return null;
	}
}
