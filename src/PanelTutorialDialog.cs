/*
 * Runs a scripted tutorial dialogue panel. EventParser turns the script into rows for one chapter,
 * and Initialize queues the portrait and item textures those rows need; LoadCharaTexture collects
 * them. StartEvent then walks the rows by _curDialogIdx. SetEvent sends command rows to the Exec*
 * methods and stores plain dialogue, which Update types out in timed chunks; taps go through Next
 * to finish the text or advance. While any of the four command fields is not Max, Next and
 * CheckNextLine stand still until a tween callback, a coroutine or ResumeTutorialEvent clears it.
 * SetEvent does nothing until textures are ready, so callers should wait for IsTextureReady before
 * StartEvent and then poll IsEnd.
 */
#define DISP_DEBUG_LOG
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// チュートリアルのダイアログ.
/// </summary>
public class PanelTutorialDialog : MonoBehaviour
{
	//
	//	インスペクタで弄るオブジェクト
	//
	public GameObject _nullNameLabel = null;
	public GameObject _nullInfoTitle = null;	//!< 情報タイトル枠
	public Transform _dialogTrans;
	public Transform _pointerTrans;				//!< 手のひらアイコンの親
	public TweenPosition _pointerParameter;		//!< 手のひらアイコン移動パラメータ
	/// <summary>
	/// Active only while the current row's window type is TutorialPilica (SetWindowEffect).
	/// </summary>
	public GameObject _spritePilica;
	/// <summary>
	/// Indexes are used as CharaPosType values; MulCharaOut maps "L", "C" and "R" to 0, 1 and 2,
	/// and CharaEventReceiver maps the tweener names "Chara_C" to 1 and "Chara_R" to 2. Several
	/// loops assume at least three entries.
	/// </summary>
	public UITexture[] _charaSprite;			//!< 右、中、左の３つ
	public UITexture _itemTex;					//!< アイテム表示用テクスチャ
	public UILabel _charaName;					//!< 現在のダイアログに対応するキャラの名前
	public UILabel _dialogTxt;					//!< ダイアログ
	public GameObject _nextIcon;				//!< 次へアイコン
	public UILabel _txtInfo;					//!< ダイアログ
	public UISprite _fadeBG;
	public Collider _touchBlock;				//!< タッチブロック

	//
	//	プロパティ
	//
	private EventParser _eventParser = null;					//!< 台詞データ解析クラス
	/// <summary>
	/// Its _eventList is walked by _curDialogIdx; a _tag of "empty" means the chapter had no data.
	/// </summary>
	private EventParser.QuestData _questData = null;			//!< 指定したチャプターのデータ
	private GameObject _sequenceObject = null;					//!< チュートリアルのシーケンス移譲用オブジェクト
	/// <summary>
	/// Filled by LoadCharaTexture, or directly for Resources-loaded portraits, and searched by
	/// Texture2D.name.
	/// </summary>
	private List<Texture2D> _charaTexList;						//!< ロード済みのキャラテクスチャ
	/// <summary>
	/// Names requested from asset bundles, portraits and items together; Contains checks keep each
	/// request unique.
	/// </summary>
	private List<string> _charaList;							//!< ロードするキャラテクスチャリスト
	private bool _isCharaTexReady;								//!< キャラのテクスチャがロード済みか？
	private bool _isEventPlaying;								//!< イベント再生中か
	private bool _isEventDone;									//!< イベント最後まで再生したか
	private TweenColor _itemTweener;							//!< アイテム演出用のコンポーネント
	private TweenColor[] _charaTweener;							//!< キャラ演出用のコンポーネント
	/// <summary>
	/// Character ID shown in each slot, or -1 when the slot is free.
	/// </summary>
	private int[] _eventChara;									//!< どのキャラが表示中か
	private int _curDialogIdx;									//!< 現在のダイアログ
	private string _currentTxt = string.Empty;					//!< 現在のセリフ
	private int _currentOffset = 0;								//!< 現在のセリフの表示位置
	/// <summary>
	/// Absolute realtimeSinceStartup at which Update may print the next chunk; 0 or a past time
	/// means print on the next frame.
	/// </summary>
	private float _counter;										//!< セリフウェイト時間カウンタ
	private int _mulOutNum;										//!< 複数アウトフラグの数
	/// <summary>
	/// Until this realtime, a tap after the line has finished typing is swallowed once (see Next).
	/// </summary>
	private float _tapCounter;									//!< タップウェイト時間カウンタ
	/// <summary>
	/// Start time of the title animation when Time.timeScale is 0, used to sample the clip by hand.
	/// </summary>
	private float _animationCounter;							//!< アニメーション時間カウンタ
	private string _playerName;									//!< プレイヤー名
	
	/// <summary>
	/// Max means no pending command of that kind; any other value holds back tap and auto advance.
	/// </summary>
	private EventParser.SP_CommandType _spCommand;
	private EventParser.Chara_CommandType _charaCommand;
	private EventParser.Normal_CommandType _normalCommand;
	private EventParser.Tutorial_CommandType _tutorialCommand;

	//----------------------------------------------------------------
	//	メソッド
	//----------------------------------------------------------------
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	void Awake()
	{
		_eventParser = null;
		_questData = null;
		_sequenceObject = null;
		_charaName.text = string.Empty;
		_dialogTxt.text = string.Empty;

		// One entry per portrait slot; HidePanel fills it with -1 before any row runs.
		_eventChara = new int[_charaSprite.Length];
		_isCharaTexReady = false;
		_isEventPlaying = false;
		_isEventDone = false;
		_curDialogIdx = 0;
		_currentTxt = string.Empty;
		_currentOffset = 0;
		// Set to the current realtime, so the first chunk check passes immediately.
		_counter = Time.realtimeSinceStartup;
		_animationCounter = 0;

		_charaTweener = new TweenColor[_charaSprite.Length];
		for( int i=0; i<_charaSprite.Length; ++i )
		{
			// Every portrait UITexture must carry a TweenColor; the tweener stays disabled until
			// TweenCharaColor arms it.
			_charaTweener[i] = _charaSprite[i].GetComponent<TweenColor>();
			_charaTweener[i].enabled = false;
		}
		_itemTweener = _itemTex.GetComponent<TweenColor>();
		_itemTweener.enabled = false;
		_playerName = string.Empty;

		_fadeBG.enabled = false;
		_touchBlock.enabled = false;

		_charaTexList = new List<Texture2D>();
		_charaList = new List<string>();

		ParameterManager.CreateInstance();

		// The panel starts inactive; Initialize activates it again when drama data is loaded.
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Raises the enable event.
	/// </summary>
	void OnEnable()
	{
		// Taps are handled only while the panel is active, because the handler is removed in
		// OnDisable.
		FingerGestures.OnFingerTap += TutorialDialog_OnFingerTap;
	}

	/// <summary>
	/// Raises the disable event.
	/// </summary>
	void OnDisable()
	{
		FingerGestures.OnFingerTap -= TutorialDialog_OnFingerTap;
	}

	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	void OnDestroy()
	{
		StopAllCoroutines();
	}
	
	/// <summary>
	/// 読み込んだテキストデータをパース、指定したイベントを準備状態にする
	/// </summary>
	/// <param name="eventData">Event data.</param>
	/// <param name="chapterName">Chapter name.</param>
	public void LoadDramaData( string eventData, string chapterName )
	{
		// Parse the raw script text, then prepare the named chapter.
		_eventParser = new EventParser( eventData );

		Initialize( chapterName );
	}
	
	public void LoadDramaData( daDrama eventData )
	{
		_eventParser = new EventParser( eventData );

		// The chapter number becomes the string key that GetQuestData looks up.
		string chapter = eventData.chapter.ToString();
		Initialize( chapter );
	}

	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="chapter">Chapter.</param>
	void Initialize( string chapter )
	{
		// Activated first so the StartCoroutine call below can run on this object.
		gameObject.SetActive( true );

		_questData = _eventParser.GetQuestData ( chapter );
		
		// An empty chapter is marked as done: IsEnd reports true and StartEvent returns without
		// playing anything.
		if( _questData._tag == "empty" )
		{
			DebugUtils.Log( "Quest Data is Empty!", eDebugLogLevel.Verbose );

			_isEventDone = true;
			
			return;
		}

		AssetBundleManager abManager = AssetBundleManager.Get();
		// Bundle that holds the whole-body portrait textures.
		string charaDataName = "Bundle/Trimmed_Whole";
		string charaTexName = string.Empty;
		
		//	キャラのテクスチャ解析 & テクスチャロード
		//	★１チャプター内の前提ですが、一人ずつのロードにしてみた
		_charaTexList.Clear();
		// Both lists start empty, so only this chapter's textures can be found by GetTexture.
		_charaList.Clear();
		
		EventParser.Normal_CommandType normalCommand;

		// Only character IDs in this list get a whole-body portrait requested.
		ArrayList charaList = _eventParser.GetCharaList();
		
		foreach( EventParser.EventItem item in _questData._eventList )
		{
			normalCommand = _eventParser.IsNormalCommand( item._charaNickName );
			
			if( normalCommand == EventParser.Normal_CommandType.Item
				|| normalCommand == EventParser.Normal_CommandType.ItemBG )
			{
				//	アイテム画像取得
				string[] texParams = item._dialog.Split( ':' );
				// Item rows carry "name:width:height" in their dialog text; only the name is
				// needed here, e.g. "gem:128:96" gives "gem".
				charaTexName = texParams[0];
				
				if( charaTexName.Length>0 && !_charaList.Contains( charaTexName ) )
				{
					// The name goes into the wait list so LoadCharaTexture collects the asset
					// after requesting it.
					_charaList.Add ( charaTexName ); // リストに保存
					
					//	ダイアログ画像
					abManager.LoadRequest( typeof( Texture2D ), "Bundle/DramaItem", charaTexName );
				}
			}
			else if( item._charaID>0 && item._windowType!=2 && charaList.Contains( item._charaID ) ) // ウィンドウタイプが状態異常の場合は取得しない
			{
				// Portrait names are the ID padded to five digits, e.g. ID 12 gives
				// "cha_2d_whole_00012".
				charaTexName = string.Format( "cha_2d_whole_{0:D5}", item._charaID );
				
				// Skip IDs whose texture is already collected, such as repeated rows for the same
				// Resources-loaded ID.
				if( !IsTextureExist( charaTexName ) )
				{
					// This ID is loaded synchronously from Resources and added straight to the
					// loaded list, never to the wait list.
					if( item._charaID==80004 )
					{
						Texture2D tex = Resources.Load("2D/Texture/Character/" + charaTexName) as Texture2D;
						_charaTexList.Add( tex ); // リストに保存
					}
					else if( !_charaList.Contains( charaTexName ) )
					{
						_charaList.Add ( charaTexName ); // リストに保存
						
						//	キャラの全身画像
						abManager.LoadRequest( typeof(Texture2D), charaDataName, charaTexName );
					}
				}
			}
		}
		
		//	キャラ設定
		if( _charaList.Count>0 )
		{
			//	歯抜けになるので一応
			_isCharaTexReady = false;
			
			//	キャラテクスチャロード開始
			StartCoroutine( "LoadCharaTexture" );
		}
		else
		{
			// Nothing to wait for, including chapters whose only portraits came from Resources.
			_isCharaTexReady = true;
		}

		// Also resets every portrait slot to -1 so the first row loads its textures fresh.
		HidePanel( false );
		
		_isEventPlaying = false;
	}
	
	/// <summary>
	/// Linear search by texture name; GetTexture below uses the same match and returns the first
	/// hit or null.
	/// </summary>
	private bool IsTextureExist( string name )
	{
		foreach( Texture2D texture in _charaTexList )
		{
			if( texture.name == name )
			{
				return true;
			}
		}
		
		return false;
	}
	
	private Texture2D GetTexture( string name )
	{
		foreach( Texture2D texture in _charaTexList )
		{
			if( texture.name == name )
			{
				return texture;
			}
		}
		
		return null;
	}

	/// <summary>
	/// キャラクターテクスチャリソースロード
	/// </summary>
	/// <returns>The character texture.</returns>
	private IEnumerator LoadCharaTexture()
	{
		//	AssetBundleからキャラのTextureをとってくる
		AssetBundleManager texManager = AssetBundleManager.Get();
		
		// Names are collected in request order. Each name is polled once per frame until the asset
		// manager returns it; if it never arrives, the loop keeps waiting and IsTextureReady stays
		// false.
		Texture2D tex = null;
		
		foreach( string texName in _charaList )
		{
			tex = null;
			
			while( tex==null )
			{
				tex = texManager.GetObject( typeof(Texture2D), texName, null ) as Texture2D;
				
				yield return null;
			}
			
			//	ダブって取れる時があるので、念のため
			DebugUtils.Assert( tex.name==texName, "Texture not found!! name = " + texName );
			
			//	ちょっと待つ、ロード中は止める
			yield return null;
			
			// Added only after the extra frame, so GetTexture cannot see it any earlier.
			_charaTexList.Add( tex );
			
			yield return null;
		}
		
		// Set only once every queued name has been collected.
		_isCharaTexReady = true;
		
		yield return null;
	}
	
	/// <summary>
	/// テクスチャがロード済みかどうか.
	/// </summary>
	/// <returns><c>true</c>, if texture ready was ised, <c>false</c> otherwise.</returns>
	public bool IsTextureReady()
	{
		return _isCharaTexReady;
	}
	
	/// <summary>
	/// セリフ再生
	/// </summary>
	public void StartEvent()
	{
		// Starts without a sequence object, so ExecSeqCommand, SetPointer, HoldDrama and
		// DisableInputExcept rows send nothing.
		StartEvent( null );
	}
	
	/// <summary>
	/// セリフ再生
	/// </summary>
	/// <param name="seqObj">Seq object.</param>
	public void StartEvent( GameObject seqObj )
	{
		//	シーケンス移譲用オブジェクト
		_sequenceObject = seqObj;
		
		// Nothing plays if no data was loaded or the chapter was empty.
		if( _eventParser == null || _questData._tag == "empty" )
		{
			//	何も設定しない
			return;
		}
		
		// Clearing all four command fields ensures no stale command blocks the first row.
		_spCommand = EventParser.SP_CommandType.Max;
		_charaCommand = EventParser.Chara_CommandType.Max;
		_normalCommand = EventParser.Normal_CommandType.Max;
		_tutorialCommand = EventParser.Tutorial_CommandType.Max;
	
		// SetEvent overwrites _counter for a dialogue row, so this 0.5 s delay applies only while
		// the first row is a waiting command.
		HidePanel();
		
		//	アウト演出のため、一定時間待ってから演出開始
		_counter = Time.realtimeSinceStartup + 0.5f;
		
		_dialogTxt.text = string.Empty;
			
		if( DataManager.user!=null && DataManager.user.player!=null )
		{
			// The name replaces the "※※※※※※" placeholder in names and lines; it stays empty when
			// no user data is present.
			_playerName = DataManager.user.player.heroName;
		}

		_isEventDone = false;	//	最後まで行ったかのフラグをリセット
		_isEventPlaying = true;	//	イベント中フラグをON
		_currentTxt = string.Empty;
		_currentOffset = 0;
		
		//	1行目から開始
		_curDialogIdx = 0;

		//	台詞再生開始
		SetEvent();
	}
	
	/// <summary>
	/// 台詞が最後まで行った時にtrue.
	/// </summary>
	/// <returns><c>true</c>, if end was ised, <c>false</c> otherwise.</returns>
	public bool IsEnd()
	{
		//	台詞を終了するシーケンスの場合は、表示を残す為に終了したら真を返す
		//	ドラマ消去はシーケンス側で呼ぶ必要がある
		if( _curDialogIdx == _questData._eventList.Count-1
			&& _tutorialCommand == EventParser.Tutorial_CommandType.HoldDrama )
		{
			// When the last row holds the drama, the sequence is told the event is over while the
			// panel stays visible; the sequence must hide it itself.
			return true;
		}
			
		// Otherwise true only after SkipEvent, an empty chapter, or a tap or advance past the last
		// row.
		return _isEventDone;
	}
	
	/// <summary>
	/// 非表示にする。インターフェースでこれを使う
	/// </summary>
	public void HidePanel()
	{
		// Clears every visual element and marks all portrait slots free, without deactivating the
		// panel itself.
		HidePanel( false );
	}
	
	/// <summary>
	/// 非表示にする
	/// </summary>
	/// <param name="hide">If set to <c>true</c> hide.</param>
	public void HidePanel( bool hide )
	{
		_nullInfoTitle.SetActive( false );
		_nullNameLabel.SetActive( false );
		_nextIcon.SetActive( false );
		
		_dialogTrans.gameObject.SetActive( false );
			
		_pointerTrans.gameObject.SetActive( false );		
		
		for( int i=0; i<_charaSprite.Length; ++i )
		{
			_charaSprite[i].gameObject.SetActive( false );
			// -1 makes the next row naming a character in this slot reload its texture and fade it
			// in.
			_eventChara[i] = -1;
		}
		
		_itemTex.gameObject.SetActive( false );
		
		// Also turns off the darkening background set by EnableFadeBG.
		_fadeBG.enabled = false;
	}
	
	/// <summary>
	/// 現在読み込んでいる　クエストデータにイベントを追加
	/// </summary>
	/// <param name="item">Item.</param>
	public void AddDialog( EventParser.EventItem item )
	{
		// Appends a row to the loaded chapter, so LoadDramaData must have produced non-empty data
		// first.
		_questData.AddEvent( item );
	}
	
	/// <summary>
	/// シーケンス移譲用GameObjectを設定
	/// </summary>
	/// <param name="seqObj">Seq object.</param>
	public void SetSequenceObject( GameObject seqObj )
	{
		_sequenceObject = seqObj;
	}
	
	/// <summary>
	/// プレイヤー名を再設定
	/// </summary>
	public void SetPlayerName()
	{
		if( DataManager.user!=null && DataManager.user.player!=null )
		{
			_playerName = DataManager.user.player.heroName;
		}
	}
	
	/// <summary>
	/// ポインター設置（左右上下反転なし、LocalPosition）
	/// </summary>
	/// <param name="pointTarget">Point target.</param>
	public void SetPointer( Vector2 pointTarget )
	{
		// Sets the local x and y with no flip.
		SetPointer( pointTarget, false, false, false );
	}
	
	/// <summary>
	/// ポインター設置、対象左右上下反転、グローバル座標指定
	/// </summary>
	/// <param name="pointTarget">Point target.</param>
	/// <param name="flipX">If set to <c>true</c> flip x.</param>
	/// <param name="flipY">If set to <c>true</c> flip y.</param>
	/// <param name="globalPosition">If set to <c>true</c> global position.</param>
	public void SetPointer( Vector2 pointTarget,
						bool flipX, bool flipY, bool globalPosition )
	{
		DebugUtils.Log( "SetPointer: " + pointTarget.ToString(), eDebugLogLevel.Verbose );
		
		// Shown before it is moved, so IsPointerActive reports true straight away.
		_pointerTrans.gameObject.SetActive( true );
		
		// Only x and y are replaced; the transform's z is kept in both world and local space.
		if( globalPosition )
		{
			Vector3 pos = _pointerTrans.position;
			pos.x = pointTarget.x;
			pos.y = pointTarget.y;
			_pointerTrans.position = pos;
		}
		else
		{
			Vector3 pos = _pointerTrans.localPosition;
			pos.x = pointTarget.x;
			pos.y = pointTarget.y;
			_pointerTrans.localPosition = pos;
		}
		
		// The scale always starts from one before flipping, e.g. flipX alone gives (-1, 1, 1).
		Vector3 scale = _pointerTrans.localScale;
		scale = Vector3.one;
		if( flipX )
		{
			scale.x *= -1f;
		}
		if( flipY )
		{
			scale.y *= -1f;
		}
		
		_pointerTrans.localScale = scale;
	}
	
	/// <summary>
	/// ポインター移動パラメータ取得
	/// </summary>
	/// <returns>The pointer parameter.</returns>
	public TweenPosition GetPointerParameter()
	{
		// Returns the inspector tween itself, so callers can change its settings directly.
		return _pointerParameter;
	}
	
	/// <summary>
	/// ポインターをクリアする
	/// </summary>
	public void HidePointer()
	{
		_pointerTrans.gameObject.SetActive( false );
	}
	
	/// <summary>
	/// ポインターが表示中かどうか.
	/// </summary>
	/// <returns><c>true</c>, if pointer active was ised, <c>false</c> otherwise.</returns>
	public bool IsPointerActive()
	{
		return _pointerTrans.gameObject.activeSelf;
	}
	
	/// <summary>
	/// ポインターのトランスフォームを取得
	/// </summary>
	/// <returns>The pointer local position.</returns>
	public Vector3 GetPointerLocalPosition()
	{
		return _pointerTrans.localPosition;
	}
	
	/// <summary>
	/// Touchをブロックするかしないかを設定する
	/// </summary>
	/// <param name="enable">If set to <c>true</c> enable.</param>
	public void EnableTouchBlock( bool enable )
	{
		// With no position given, the blocker moves to local (0, 0) while its z is kept.
		EnableTouchBlock( enable, Vector2.zero );
	}
	
	/// <summary>
	/// Touchをブロックするかしないかを設定する
	/// </summary>
	/// <param name="enable">If set to <c>true</c> enable.</param>
	/// <param name="pos">Position.</param>
	public void EnableTouchBlock( bool enable, Vector2 pos )
	{
		// Toggles only the Collider; x and y are moved even when disabling.
		_touchBlock.enabled = enable;
		
		Vector3 tempPos = _touchBlock.transform.localPosition;
		tempPos.x = pos.x;
		tempPos.y = pos.y;
		_touchBlock.transform.localPosition = tempPos;
	}

	/// <summary>
	/// ドラマ部分を暗く表示する
	/// </summary>
	/// <param name="enable">If set to <c>true</c> enable.</param>
	public void EnableFadeBG( bool enable )
	{
		_fadeBG.enabled = enable;
	}
	
	/// <summary>
	/// チュートリアルイベントを保留する
	/// </summary>
	public void HoldTutorialEvent()
	{
		// A held drama blocks Next and CheckNextLine until ResumeTutorialEvent, and makes IsEnd
		// true on the last row.
		_tutorialCommand = EventParser.Tutorial_CommandType.HoldDrama;
	}
	
	/// <summary>
	/// イベント再開
	/// </summary>
	public void ResumeTutorialEvent()
	{
		// Does nothing unless a hold is pending; otherwise it moves past the current row and runs
		// the next one.
		if( _tutorialCommand == EventParser.Tutorial_CommandType.HoldDrama )
		{
			_tutorialCommand = EventParser.Tutorial_CommandType.Max;
			
			_curDialogIdx++;
			
			//	台詞再生開始
			SetEvent();
		}
	}
	
	/// <summary>
	/// 全てのイベント再生をスキップする
	/// </summary>
	public void SkipEvent()
	{
		// Moving the index past the end and marking done makes Update return early and IsEnd true.
		_curDialogIdx = _questData._eventList.Count;
		
		_isEventDone = true;
	}
	
	//----------------------------------------------------------------
	//	イベント主幹部分
	//----------------------------------------------------------------

	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update() 
	{	
		// Nothing runs after the end, including title animation checks.
		if( _isEventDone )
		{
			return;
		}
		
		// A title row waits here until its animation ends, then advances by itself.
		if( _tutorialCommand==EventParser.Tutorial_CommandType.SetTutorialTitle )
		{
			//	アニメーションが終わっていたら終了
			bool ret = false;
			// With time running, the Animation component plays normally; while paused (timeScale
			// 0), the clip is sampled by real time, e.g. started at 10.0 s and now 10.4 s samples
			// 0.4 s.
			if( Time.timeScale>0 )
			{
				ret = !_nullInfoTitle.animation.isPlaying;
			}
			else
			{
				float time = Time.realtimeSinceStartup - _animationCounter;
				
				_nullInfoTitle.SampleAnimation( _nullInfoTitle.animation.clip, time );
				if( time >= _nullInfoTitle.animation.clip.length )
				{
					ret = true;
				}
			}
			
			if( ret )
			{
				// The title is hidden and cleared before SetEvent, so the next row is not blocked
				// by SetTutorialTitle.
				_nullInfoTitle.SetActive( false );
				
				_tutorialCommand = EventParser.Tutorial_CommandType.Max;
				
				_curDialogIdx++;
				
				//	台詞再生開始
				SetEvent();
			
				return;
			}
		}
		
		//	文が終わっていないかつ、準備ができている時だけ処理開始
		if( _curDialogIdx < 0 || !_isCharaTexReady || _currentTxt.Length == 0 )
		{
			// Command rows leave _currentTxt empty through ClearDialog, so Update stays idle while
			// a command is pending.
			return;
		}
		
		//	表示位置が最後に達していたら次の行へ
		if( _currentOffset >= _currentTxt.Length )
		{
			// Runs every frame once the line is fully shown, so CheckNextLine keeps re-testing
			// until the next row can start.
			CheckNextLine();
			
			return;
		}

		//	1文字ずつ表示
		if( _counter <= Time.realtimeSinceStartup )
		{
			// Each chunk is appended to what the label already shows.
			string message = _dialogTxt.text;
				
			//	カウンターリセットを先にする
			if( _currentOffset==0 )
			{
				// At the start of a line, whatever the label held is discarded.
				message = string.Empty;
			}
			
			// Split with RemoveEmptyEntries drops leading line breaks, so words[0] is the next
			// printable run; text that is nothing but line breaks would leave words empty, which ends the line.
			string tempM = _currentTxt.Substring( _currentOffset );
			
			char[] separator = new char[] { '\r', '\n' };
			
			string[] words = tempM.Split(
									separator,
									System.StringSplitOptions.RemoveEmptyEntries );
			if( words.Length == 0 )
			{
				_currentOffset = _currentTxt.Length;
				return;
			}
			
			string temp = string.Empty;
			
			// An NGUI-style tag is copied whole so it never shows half-typed: "[-]" takes 3
			// characters and any other run starting with "[" takes 8, e.g. "[ff0000]".
			if( words[0].Length>0 && words[0].Substring(0,1) == "[" )
			{
				if( words[0].Substring(1,1) == "-" )
				{
					temp = words[0].Substring( 0, 3 );
					
					// A "[-]" alone on its line gets back the line break that Split removed.
					if( words[0].Length == 3 )
					{
						temp += System.Environment.NewLine;
					}
				}
				else
				{
					temp = words[0].Substring( 0, 8 );
				}
				
				// Tags cost no wait; the next chunk prints on the next frame.
				_counter = 0;
			}
			else
			{
				// Chunk size comes from EventPlayer; e.g. with 2, "Hello" prints "He", "ll", then
				// "o" plus a line break.
				int len = EventPlayer._msgAddNum;
				string newLine = string.Empty;
				
				if( words[0].Length <= len )
				{
					len = words[0].Length;
					// The final piece of a line gets Environment.NewLine in place of the break
					// that Split dropped, and the offset advances by that length too.
					newLine = System.Environment.NewLine;
				}
				
				temp = words[0].Substring( 0, len ) + newLine;
				
				// Each plain chunk waits the shared message wait time before the next one.
				_counter = Time.realtimeSinceStartup + EventPlayer._msgWaitTime;
			}
			
			//	文字を追加
			message += temp;
			
			// The offset grows by the printed length, tags and added line breaks included.
			_dialogTxt.text = message;
			
			//	表示位置を更新
			_currentOffset += temp.Length;
		}
	}
	
	/// <summary>
	/// 次の行をチェック
	/// </summary>
	void CheckNextLine()
	{
		//	最終行がNullに設定されている場合は、無限ループに陥るのを回避
		if( _isEventDone )
		{
			// Stops repeated calls once the drama has ended.
			return;
		}
		
		//	キャラコマンドやノーマルコマンドがない、かつチュートリアルコマンドが待機タイプでない、かつ演出完了している
		if( _charaCommand == EventParser.Chara_CommandType.Max
			&& (_normalCommand == EventParser.Normal_CommandType.Max
				|| _normalCommand == EventParser.Normal_CommandType.QuakeStart)
			&& _tutorialCommand == EventParser.Tutorial_CommandType.Max )
		{
			// Looks one row ahead to decide whether the player or the script moves on.
			int nextIdx = _curDialogIdx + 1;
			
			//	役目を終えた場合は待機状態にする
			if( nextIdx >= _questData._eventList.Count )
			{
				// At the last row, only the next icon is shown; a tap then reaches the end in
				// Next.
				_nextIcon.SetActive( true );
				
				return;
			}

			EventParser.EventItem item = _questData._eventList[nextIdx];

			EventParser.Tutorial_CommandType command = _eventParser.IsTutorialCommand( item._charaNickName );
			
			if( command != EventParser.Tutorial_CommandType.Max )
			{
				// Only WaitOnTap rows keep the icon lit, because they still need a tap after the
				// command runs.
				if( command == EventParser.Tutorial_CommandType.WaitOnTap )
				{
					_nextIcon.SetActive( true );
				}
				else
				{
					_nextIcon.SetActive( false );
				}
				
				// Next(false) runs with the text complete, so it starts the command row without a
				// tap. If the tap wait from SetEvent has not passed, that first call only resets
				// _tapCounter; Update calls CheckNextLine again on the next frame, and then the
				// advance goes through.
				DebugUtils.Log( "Next Tutorial Command = " + command.ToString(), eDebugLogLevel.Verbose );
				
				//	すぐに次の行のチュートリアルコマンドが動作するようにする
				Next( false );
			}
			else
			{
				_nextIcon.SetActive( true );
			}
		}
	}
	
	/// <summary>
	/// 次のダイアログに飛ぶ
	/// </summary>
	/// <param name="playSE">If set to <c>true</c> play S.</param>
	void Next( bool playSE )
	{
		DebugUtils.Log( "Next()", eDebugLogLevel.Verbose );
		
		//	最終行がNullに設定されている場合は、無限ループに陥るのを回避
		if( _isEventDone )
		{
			// Stops a tap after the end from advancing again.
			return;
		}
		
		// Any pending character command, normal command other than QuakeStart, or tutorial command
		// swallows the tap.
		if( _charaCommand != EventParser.Chara_CommandType.Max )
		{
			DebugUtils.Log( "_charaCommand = " + _charaCommand.ToString(), eDebugLogLevel.Verbose );
			
			return;
		}
		
		if( _normalCommand != EventParser.Normal_CommandType.Max
			&& _normalCommand != EventParser.Normal_CommandType.QuakeStart )
		{
			DebugUtils.Log( "_normalCommand = " + _normalCommand.ToString(), eDebugLogLevel.Verbose );
			
			return;
		}
		
		if( _tutorialCommand != EventParser.Tutorial_CommandType.Max )
		{
			DebugUtils.Log( "_tutorialCommand = " + _tutorialCommand.ToString(), eDebugLogLevel.Verbose );
			
			return;
		}
		
		//	セリフがまだ表示途中の場合は全て表示する
		if( _currentOffset < _currentTxt.Length )
		{
			//	全て表示する
			_dialogTxt.text = _currentTxt;
			
			// The whole line is shown at once, which also ends Update's typing.
			_currentOffset = _currentTxt.Length;
			
			// Setting the tap wait to now lets the very next tap advance.
			_tapCounter = Time.realtimeSinceStartup;
			
			// May start a following tutorial command row at once.
			CheckNextLine();
		}
		else
		{
			//	セリフを表示中にタップしたケースの対策
			if( _tapCounter > Time.realtimeSinceStartup )
			{
				// The text finished typing before the tap wait from SetEvent ran out, so this tap
				// is dropped and the wait cleared; the following tap advances.
				_tapCounter = Time.realtimeSinceStartup;
				
				return;
			}
			
			//	次のダイアログに移動
			_curDialogIdx++;
			
			// Player taps pass true; the automatic advance from CheckNextLine passes false and
			// stays silent.
			if( playSE )
			{
				//	タップ音再生※音を出したくない場合もあるらしい
				SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
			}

			// Moving past the last row ends the drama; IsEnd then returns true.
			if( _curDialogIdx >= _questData._eventList.Count )
			{
				//	最終ページの場合は終了フラグを立てて終わり
				DebugUtils.Log("Reach the End of the Story!", eDebugLogLevel.Verbose);
				
				_isEventDone = true;
			}
			else
			{
				//	台詞再生開始
				SetEvent ();
			}
			
			//	チュートリアルの待機タイプでない場合次へアイコンを消す
			if( _tutorialCommand != EventParser.Tutorial_CommandType.WaitOnTap )	
			{
				// If SetEvent just ran a WaitOnTap row, the icon stays lit for it.
				_nextIcon.SetActive( false );
			}
		}
	}
	
	/// <summary>
	/// 台詞のUIを設定
	/// </summary>
	void SetEvent()
	{
		// Does nothing until textures are ready, which is why StartEvent must wait for
		// IsTextureReady.
		if( _isEventDone || !_isCharaTexReady )
		{
			return;
		}
		
		// Reached through command chains that advance past the last row.
		if( _curDialogIdx >= _questData._eventList.Count )
		{
			//	最終ページの場合は終了フラグを立てて終わり
			DebugUtils.Log("Reach the End of the Story!", eDebugLogLevel.Verbose);
			
			_isEventDone = true;
			
			return;
		}
		
		DebugUtils.Log( "_curDialogIdx = " + _curDialogIdx, eDebugLogLevel.Verbose );

		//	該当ダイアログのイベントを取得
		EventParser.EventItem item = _questData._eventList[_curDialogIdx];
		
		// The nickname column carries tutorial and normal commands; the dialog column carries SP
		// and character commands.
		string nickName = item._charaNickName;

		DebugUtils.Log( "SetEvent() = " + nickName + ", " + item._dialog, eDebugLogLevel.Verbose );
		
		// Stays false only for plain dialogue rows, which are the only rows shown as text.
		bool eventExec = false;

		//	終了コマンドチェック
		EventParser.Tutorial_CommandType ntCommand = _eventParser.IsTutorialCommand ( nickName );
			
		//	スペシャルコマンドチェック
		EventParser.SP_CommandType tempSpCommand = _spCommand;

		//	キャラコマンドチェック（怒りなど）
		EventParser.Chara_CommandType tempCharaCommand = _charaCommand;

		//	通常コマンドチェック( BGMのキャラ指定)
		EventParser.Normal_CommandType tempNormalCommand = _normalCommand;
		
		// Each temp starts from its stored command field, and the next parser check runs only on
		// the else path of the test before it.
		if( ntCommand != EventParser.Tutorial_CommandType.Max )
		{
			ExecTutorialCommand( item, ntCommand );
			
			eventExec = true;
		}
		else
		{
			//	ここでKO等の特殊コマンドが入ったら処理し、Maxに
			tempSpCommand = _eventParser.IsSpCommand( item._dialog );
		}
		
		// An SP Null row is not run as a command; it stays a dialogue row whose name label is
		// hidden below.
		if( tempSpCommand != EventParser.SP_CommandType.Max
			&& tempSpCommand != EventParser.SP_CommandType.Null )
		{
			DebugUtils.Log( "SP_Command = " + tempSpCommand.ToString(), eDebugLogLevel.Verbose );
			
			ExecSpCommand( item, tempSpCommand );
			
			eventExec = true;
		}
		else
		{
			//	ここで怒りなどの特殊コマンドが入ったら処理し、Maxに
			tempCharaCommand = _eventParser.IsCharaCommand( item._dialog );
		}
		
		if( tempCharaCommand != EventParser.Chara_CommandType.Max )
		{
			ExecCharaCommand( item, tempCharaCommand );
			
			eventExec = true;
		}
		else
		{
			//	ニックネームの部分にBGMやワープが入ったら処理し、Maxに
			tempNormalCommand = _eventParser.IsNormalCommand ( nickName );
		}
			
		if( tempNormalCommand != EventParser.Normal_CommandType.Max )
		{
			ExecNormalCommand( item, tempNormalCommand );
			
			eventExec = true;
		}
		
		// Only plain dialogue reaches here; command rows have already run or waited.
		if( !eventExec )
		{
			if( !_dialogTrans.gameObject.activeSelf )
			{
				_dialogTrans.gameObject.SetActive( true );
			}
			
			
			// An empty nickname leaves the previous name label as it was.
			if( nickName.Length > 0 )
			{
				if( nickName=="null" || tempSpCommand==EventParser.SP_CommandType.Null )
				{
					_nullNameLabel.SetActive( false );
				}
				else
				{
					_nullNameLabel.SetActive( true );
	
					// This placeholder stands for the player's name.
					if( nickName == "※※※※※※" )
					{
						nickName = _playerName;
					}
					
					//	名前欄設定（ 「※を主人公名に変換する」 ）
					_charaName.text = nickName;
				}

			}
		
			int charaID = item._charaID;

			EventParser.CharaPosType posType = item._charaPosType;

			// Fixed at three portrait slots, matching the MulCharaOut mapping.
			for( int i=0; i<3; i++ )
			{
				// For window type 2 rows with this speaker name, the portraits are left untouched.
				if( item._windowType==2 && nickName=="比利卡" )
				{
					continue;
				}
				
				Vector3 nowPos = _charaSprite[i].transform.localPosition;

				//	位置が同じかつ実体がある場合は表示
				if( i==(int)posType && charaID>0 )
				{
					// A new character in the speaker's slot is loaded and faded in from clear over
					// 0.3 s; the same character is simply brightened.
					if( _eventChara[i] != charaID )
					{
						bool ret = SetCharaTexture( i, charaID );
						if( ret )
						{
							TweenCharaColor( posType, EventPlayer._colorClear, Color.white, 0.3f );
						}
					}
					else
					{
						_charaSprite[i].color = Color.white;
					}
				
					// The speaker gets z -0.5 while dimmed portraits get 0, so their depths
					// differ.
					nowPos.z = -0.5f;
					
				}
				//	位置が違い、キャラが一致している場合は非表示にする
				else if( i!=(int)posType && _eventChara[i] == charaID )
				{
					// The same character moved to another slot: the old slot is hidden and freed.
					_charaSprite[i].gameObject.SetActive( false );
					_eventChara[i] = -1;
				}
				//	立ち絵に設定がはいっていた場合はグレーアウト演出をする(状態異常も)
				else if( _eventChara[i] >= 0 )
				{
					// Any other occupied slot is grayed out behind the speaker.
					_charaSprite[i].color = Color.gray;
					
					nowPos.z = 0;
				}
				
				_charaSprite[i].transform.localPosition = nowPos;
			}

			//	ウィンドウ演出設定
			SetWindowEffect( (EventParser.Window_CmmandType)item._windowType, _curDialogIdx );

			// Every "※※※※※※" in the line becomes the player name before typing.
			string msg = item._dialog;
			
			//	セリフの中の※を主人公に置き換え
			msg = msg.Replace( "※※※※※※", _playerName );
			
			//	セリフ初期化
			_currentTxt = msg;
			// Typing starts from the first character; the counter one second in the past makes it
			// print on the next Update.
			_currentOffset = 0;
			
			//	最初からウェイト時間を経過させる
			_counter = Time.realtimeSinceStartup - 1.0f;
			
			//	タップウェイト時間
			_tapCounter = Time.realtimeSinceStartup + EventPlayer._tapWaitTime;
		}
	}

	/// <summary>
	/// キャラのテクスチャをセット
	/// </summary>
	/// <returns><c>true</c>, if character texture was set, <c>false</c> otherwise.</returns>
	/// <param name="index">Index.</param>
	/// <param name="charaID">Chara I.</param>
	private bool SetCharaTexture( int index, int charaID )
	{
		DebugUtils.Log( "SetCharaTexture( index = " + index + ", charaID = " + charaID + " )", eDebugLogLevel.Verbose );
		
		// The object is active but its UITexture stays disabled, so nothing draws until
		// TweenCharaColor or Show enables it.
		_charaSprite[index].gameObject.SetActive( true );		//	透過を解除
		_charaSprite[index].enabled = false;
		
		string fileName = string.Format( "cha_2d_whole_{0:D5}", charaID );
		_charaSprite[index].mainTexture = GetTexture( fileName );

		// The slot is recorded even when the texture is missing, so it is not reloaded for the
		// same ID.
		_eventChara[index] = charaID;

		if( _charaSprite[index].mainTexture != null )
		{
			return true;
		}

		// Returning false makes callers skip the fade-in.
		DebugUtils.Assert( false, "CharaTexture is NULL!! name = " + fileName );
		
		return false;
	}

	/// <summary>
	/// アイテムのテクスチャをセット
	/// </summary>
	/// <returns><c>true</c>, if item texture was set, <c>false</c> otherwise.</returns>
	/// <param name="itemTexInfo">Item tex info.</param>
	/// <param name="pos">Position.</param>
	private bool SetItemTexture( string itemTexInfo, Vector3 pos )
	{
		DebugUtils.Log(  "SetItemTexture( " + itemTexInfo + " )", eDebugLogLevel.Verbose );
		
		// The dialog text is "name:width:height", e.g. "gem:128:96" gives a local scale of (128,
		// 96, 1).
		string[] texParams = itemTexInfo.Split( ':' );
		
		string texName = texParams[0];
		int texWidth = 0;
		int texHeight = 0;
		int.TryParse( texParams[1], out texWidth );
		int.TryParse( texParams[2], out texHeight );
		
		_itemTex.gameObject.SetActive( true );		//	透過を解除
		_itemTex.enabled = false;
		
		_itemTex.mainTexture = GetTexture( texName );

		// An unparsable or zero size counts as a failure, and the calling row then advances at
		// once.
		if( _itemTex.mainTexture!=null && texWidth>0 && texHeight>0 )
		{
			_itemTex.transform.localPosition = pos;
			_itemTex.transform.localScale = new Vector3( texWidth, texHeight, 1 );
			
			// The row waits for this 0.2 s fade-in; ItemEventReceiver advances when it ends.
			TweenItemColor( EventPlayer._colorClear, Color.white, 0.2f );
			
			return true;
		}
		
		DebugUtils.Log( "Texture not found!", eDebugLogLevel.Verbose );
		
		return false;
	}
	
	//----------------------------------------------------------------
	//	各種コマンドの処理部分
	//----------------------------------------------------------------

	/// <summary>
	/// ニックネームとテキストが特殊コマンドである場合に呼び出し
	/// 役割を終えたらCommandTypeをMaxにする事を宣言しなくてはならない
	/// </summary>
	/// <param name="eventItem">Event item.</param>
	/// <param name="command">Command.</param>
	private void ExecSpCommand( EventParser.EventItem eventItem,
								EventParser.SP_CommandType command )
	{
		// Only the Null command has an effect here.
		if( command == EventParser.SP_CommandType.Null )
		{
			_nullNameLabel.SetActive( false );
		}	
	}
	
	/// <summary>
	/// 立ち絵エフェクトが特殊コマンドである場合に呼び出し
	/// 役割を終えたらCommandTypeをMaxにする事を宣言しなくてはならない
	/// </summary>
	/// <param name="eventItem">Event item.</param>
	/// <param name="command">Command.</param>
	private void ExecCharaCommand( EventParser.EventItem eventItem,
									EventParser.Chara_CommandType command )
	{
		//	デフォルトの立ち絵の位置
		EventParser.CharaPosType charaPos = eventItem._charaPosType;
		
		// Stored first so taps are blocked until the effect finishes or the row is skipped.
		_charaCommand = command;

		DebugUtils.Log( "_charaCommand = " + _charaCommand.ToString(), eDebugLogLevel.Verbose );
		
		//	デフォルトは演出の終了を待つ
		bool next = false;
		
		// The position enum value is the portrait slot index.
		int texPosId = (int)charaPos;
		
		//	テクスチャが読み込まれていない場合は一つ飛ばす
		if( _charaSprite[texPosId].mainTexture==null
			&& command!=EventParser.Chara_CommandType.In
			&& command!=EventParser.Chara_CommandType.Hide
			&& command!=EventParser.Chara_CommandType.Show )
		{
			// Every command other than In, Hide and Show needs a portrait already in the slot;
			// with none, the row is skipped.
			_charaCommand = EventParser.Chara_CommandType.Max;
			
			_curDialogIdx++;
			
			SetEvent();
			
			return;
		}

		switch( command )
		{
		// Fades the character in from clear over 0.3 s; the row advances in CharaEventReceiver
		// when the fade ends.
		case EventParser.Chara_CommandType.In:	//	キャラをIN
			int charaID = eventItem._charaID;
			bool texCheck = false;
		
			if( _eventChara[texPosId] != charaID )
			{
				//	対象のキャラクターテクスチャを設定
				texCheck = SetCharaTexture( texPosId, charaID );
			}
			else
			{
				texCheck = (_charaSprite[texPosId].mainTexture!=null);				
			}
			
			if( texCheck )
			{
				//	演出開始
				TweenCharaColor( charaPos, EventPlayer._colorClear, Color.white, 0.3f );
			}
			else
			{
				// With no texture there is no tween and so no callback, so the row advances now.
				next = true;
			}
			
			break;
		case EventParser.Chara_CommandType.Out:	//	キャラをOUT
			// Fades from the current color to clear; CharaEventReceiver then hides the slot and
			// advances.
			TweenCharaColor( charaPos, EventPlayer._colorClear, 0.5f );
			
			break;
		case EventParser.Chara_CommandType.Damage:	//	赤点滅＋シェイク
			// A 0.05 s white-to-red flash plus shake. The row advances now, but the command stays
			// set so taps wait until CharaEventReceiver fades back to white.
			TweenCharaColor( charaPos, Color.white, EventPlayer._effectColorRed, 0.05f );				
			
			StartCoroutine( "ShakeCharacter", eventItem._charaPosType );
	
			next = true;
			
			break;
		case EventParser.Chara_CommandType.DeadEnemy:	//	強敵撃破
			// Starts from red and fades to clear over 0.5 s, or over 0.1 s for DeadZako below.
			_charaSprite[texPosId].color = EventPlayer._effectColorRed;
			TweenCharaColor( charaPos, EventPlayer._colorClear, 0.5f );				
			
			break;
		case EventParser.Chara_CommandType.DeadZako:	//	雑魚を撃破
			_charaSprite[texPosId].color = EventPlayer._effectColorRed;
			TweenCharaColor( charaPos, EventPlayer._colorClear, 0.1f );
			
			break;
		case EventParser.Chara_CommandType.Shake_Random:	//	キャラを揺らす
			// Shakes without a tween, so the row advances at once.
			StartCoroutine( "ShakeCharacter", eventItem._charaPosType );	
			
			next = true;
			
			break;
		case EventParser.Chara_CommandType.Hide:	//	キャラを非表示状態にする
			int hideChaId = eventItem._charaID;
			//	対象のキャラクターテクスチャを設定
			if( _eventChara[texPosId] != hideChaId )
			{
				// The slot is recorded for this ID but hidden, so a later Show can reveal it
				// without reloading.
				SetCharaTexture( texPosId, eventItem._charaID );
			}
			
			//	非表示にして次の行へ
			_charaSprite[texPosId].gameObject.SetActive( false );
			
			next = true;
			
			break;
		case EventParser.Chara_CommandType.Show:	//	非表示状態のキャラを表示する
			
			bool isTexSet = false;

			int showID = eventItem._charaID;
			//	対象のキャラクターテクスチャを設定
			if( _eventChara[texPosId] != showID )
			{
				// Shows at full white with no fade and advances at once, whether or not a texture
				// was found.
				isTexSet = SetCharaTexture( texPosId, eventItem._charaID );
			}
			else
			{
				isTexSet = (_charaSprite[texPosId].mainTexture!=null);
			}

			if( isTexSet )
			{
				//	表示して次の行へ
				_charaSprite[texPosId].gameObject.SetActive( true );
				
				_charaSprite[texPosId].enabled = true;	//	透過を解除
				
				_charaSprite[texPosId].color = Color.white;
			}
			
			next = true;
			
			break;

		default:
			DebugUtils.Log( "_charaCommand = " + _charaCommand.ToString(), eDebugLogLevel.Verbose );
			
			// Unhandled character commands advance immediately.
			next = true;
			
			break;
		}
		
		//	制御を次の行に渡す
		if( next )
		{
			//	赤黒交互演出だけは最後まで処理が終わるまでコマンドを残す
			if( _charaCommand!=EventParser.Chara_CommandType.Damage )
			{
				_charaCommand = EventParser.Chara_CommandType.Max;
			}
				
			// The next row starts straight away; the command was cleared unless it is Damage.
			_curDialogIdx++;
			
			SetEvent();
		}
		else
		{
			// Waiting rows clear the text, so Update idles until the tween callback advances.
			ClearDialog();
		}
	}
	
	/// <summary>
	/// テキストを消去する
	/// </summary>
	private void ClearDialog()
	{
		// An empty _currentTxt also stops Update from typing.
		_nullNameLabel.SetActive( false );
		_nextIcon.SetActive( false );

		_dialogTxt.text = string.Empty;
		_currentTxt = string.Empty;
	}
	
	/// <summary>
	/// ニックネームが通常コマンドである場合に呼び出し
	/// 役割を終えたらCommandTypeをMaxにする事を宣言しなくてはならない
	/// </summary>
	/// <param name="eventItem">Event item.</param>
	/// <param name="command">Command.</param>
	private void ExecNormalCommand( EventParser.EventItem eventItem,
								EventParser.Normal_CommandType command )
	{
		// Stored so taps and the look-ahead wait while a timed effect runs; QuakeStart is the one
		// value they let through.
		_normalCommand = command;

		DebugUtils.Log( "_normalCommand = " + _normalCommand.ToString(), eDebugLogLevel.Verbose );
		
		//	デフォルトは処理が終わったら行数を増やす
		bool next = true;
		
		switch( command )
		{
		case EventParser.Normal_CommandType.BGM:	//	BGM設定
			string bgmName = eventItem._dialog;
			
			//	stopの場合
			if( bgmName.Length==0 || bgmName=="stop" )
			{
				// An empty name or "stop" fades the BGM out over 0.5 s instead of playing a track.
				SoundManager.GetBgmPlayer().FadeOut( 0.5f );
			}
			else
			{
				SoundManager.GetBgmPlayer().Play( bgmName );
			}

			break;
		case EventParser.Normal_CommandType.SE:		//	SE強制設定
			string seName = eventItem._dialog;
			if( seName.Length> 0 )
			{
				SoundManager.GetSePlayer().PlaySE( seName );
			}

			break;
		// The wait text is parsed as an invariant float, then as an int, falling back to 1; e.g.
		// "1.5" waits 1.5 s and "abc" waits 1 s.
		case EventParser.Normal_CommandType.Wait:	//	ウェイト再生設定（秒数はダイアログ欄に記入、指定がなければ１秒待機）
			float sec = 1;
			if( eventItem._dialog!=null && eventItem._dialog.Length > 0 )
			{
				string sectxt = eventItem._dialog;
				bool ret = float.TryParse ( sectxt, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out sec );
				if( !ret )
				{
					int temp = 0;
					ret = int.TryParse( sectxt, out temp );
					if( ret )
					{
						sec = temp;
					}
					else
					{
						sec = 1;
					}
				}
			}
			
			//	演出処理開始のため次へは渡さない
			StartCoroutine( "Wait", sec );
			
			next = false;

			break;
		// "" or "all" fades out all three slots; otherwise colon-separated letters pick slots,
		// e.g. "L:R" picks slots 0 and 2.
		case EventParser.Normal_CommandType.MulCharaOut: //	複数キャラOUT指定
			bool[] outs = new bool[3];
			_mulOutNum = 0;
			
			string outflg = eventItem._dialog;
			if( outflg.Length == 0 || outflg == "all" )
			{
				for( int i=0; i<3; ++i )
				{
					outs[i] = true;
				}
			}
			else
			{
				for( int i=0; i<3; ++i )
				{
					outs[i] = false;
				}
				
				string[] temp = outflg.Split( ':' );
				
				for( int i=0; i<temp.Length; ++i )
				{
					if( temp[i] == "L" )
					{
						outs[0] = true;
					}
					else if( temp[i] == "C" )
					{
						outs[1] = true;
					}
					else if( temp[i] == "R" )
					{
						outs[2] = true;
					}
				}
			}
			
			for( int i=0; i<3; ++i )
			{
				// Only active slots fade and are counted; CharaEventReceiver counts them down and
				// advances on the last.
				if( outs[i] && _charaSprite[i].gameObject.activeSelf )
				{
					_mulOutNum++;
					
					TweenCharaColor( (EventParser.CharaPosType)i, EventPlayer._colorClear, 0.4f );
				}
			}
			
			// If no chosen slot was showing, there is nothing to wait for, so the row advances
			// now.
			next = ( _mulOutNum == 0 );
			
			break;
			
		case EventParser.Normal_CommandType.Item:	//	アイテム設定
			{
				EventParser.CharaPosType charaPos = eventItem._charaPosType;
				
				// The item is centered on the x of the row's portrait slot; Item uses z -0.7 and
				// ItemBG below uses z 0.5.
				float posX = _charaSprite[(int)charaPos].transform.localPosition.x;
				Vector3 localPos = new Vector3( posX, 0, -0.7f );
				
				bool ret = SetItemTexture( eventItem._dialog, localPos );
			
				if( ret )
				{
					// A successful fade-in makes the row wait for ItemEventReceiver.
					next = false;
				}
			}

			break;
		case EventParser.Normal_CommandType.ItemBG:	//	アイテム設定（BG）
			{
				EventParser.CharaPosType charaPos = eventItem._charaPosType;
				
				float posX = _charaSprite[(int)charaPos].transform.localPosition.x;
				Vector3 localPos = new Vector3( posX, 0, 0.5f );
			
				bool ret = SetItemTexture( eventItem._dialog, localPos );
			
				if( ret )
				{
					next = false;
				}
			}

			break;
		case EventParser.Normal_CommandType.ItemOut:	//	アイテムを削除する
			//	再生中だけアウト演出
			if( _itemTex.enabled && _itemTex.mainTexture!=null )
			{
				TweenItemColor( _itemTex.color, EventPlayer._colorClear, 0.2f );
				
				next = false;
			}

			break;
		case EventParser.Normal_CommandType.Quake:	//	クエイク（回数はダイアログ記入でデフォルトは１回）
			{
				// The count is parsed as an int, then as an invariant float cut to an int, falling
				// back to 1; e.g. "2.7" gives 2 and "0" gives 0 shakes.
				int quakeNum = 1;
				
				if( eventItem._dialog!=null && eventItem._dialog.Length > 0 )
				{
					int.TryParse( eventItem._dialog, out quakeNum );
					
					if( quakeNum==0 )
					{
						float temp = 0f;
						
						bool ret = float.TryParse ( eventItem._dialog, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out temp );
						if( ret )
						{
							quakeNum = (int)temp;
						}
						else
						{
							quakeNum = 1;
						}
					}
				}
			
				// next stays true, so the row advances while the shake plays; ShakeCamera clears
				// the command when done.
				StartCoroutine ( "ShakeCamera", quakeNum );
			}

			break;
		}

		// Commands that finish at once clear their field and go straight on to the next row.
		if( next )
		{
			_normalCommand = EventParser.Normal_CommandType.Max;
		
			_curDialogIdx++;
			
			SetEvent();
		}
		else
		{
			ClearDialog();
		}
	}
	
	private void ExecTutorialCommand( EventParser.EventItem eventItem,
										EventParser.Tutorial_CommandType command )
	{
		// Stored so Next and CheckNextLine stay blocked until the field is cleared.
		_tutorialCommand = command;
		
		DebugUtils.Log( "ExecTutorialCommand: Command = " + _tutorialCommand.ToString(), eDebugLogLevel.Verbose );
		
		//	デフォルトは処理が終わったら行数を増やす
		bool next = true;
		
		switch( command )
		{
		case EventParser.Tutorial_CommandType.SetWindowPosition:
			string preset = eventItem._dialog;
			// The dialog text is parsed as an invariant float and becomes the window's local y,
			// e.g. "-120" gives y -120.
			_dialogTrans.localPosition = new Vector3( _dialogTrans.localPosition.x, float.Parse (preset, System.Globalization.CultureInfo.InvariantCulture), _dialogTrans.localPosition.z );
			break;
		case EventParser.Tutorial_CommandType.ExecSeqCommand:
			
			if( _sequenceObject!=null )
			{
				// DontRequireReceiver means no error if the sequence object has no matching
				// method.
				_sequenceObject.SendMessage ( "SequenceCommand",
											eventItem._dialog,
											SendMessageOptions.DontRequireReceiver );
			}
			
			break;
		case EventParser.Tutorial_CommandType.SetTutorialTitle:
			// The title replaces the whole panel; Update advances once its animation ends.
			HidePanel();
			
			_txtInfo.text = eventItem._dialog;
					
			_nullInfoTitle.SetActive( true );
			
			if( Time.timeScale > 0 )
			{
				_nullInfoTitle.animation.Play();
			}
			else
			{
				_nullInfoTitle.SampleAnimation( _nullInfoTitle.animation.clip, 0.0f );
				_animationCounter = Time.realtimeSinceStartup;
			}
			
			//	演出処理開始のため次へは渡さない
			next = false;
			
			break;
		case EventParser.Tutorial_CommandType.SetPointer:
			if( _sequenceObject!=null )
			{
				_sequenceObject.SendMessage ( "SetPointerIcon",
											eventItem._dialog,
											SendMessageOptions.DontRequireReceiver );
			}
			
			break;
		case EventParser.Tutorial_CommandType.HoldDrama:
			//	演出処理開始のため次へは渡さない
			if( _sequenceObject!=null )
			{
				// Held until ResumeTutorialEvent is called; the text stays on screen.
				_sequenceObject.SendMessage ( "HoldTutorialDrama",
											eventItem._dialog,
											SendMessageOptions.DontRequireReceiver );
			}
			
			next = false;
			
			break;
		case EventParser.Tutorial_CommandType.WaitOnTap:
			// The tap handler clears this command, then lets Next advance.
			_nextIcon.SetActive( true );
			
			//	演出処理開始のため次へは渡さない
			next = false;
			
			break;
		case EventParser.Tutorial_CommandType.DisableInputExcept:
			if( _sequenceObject!=null )
			{
				_sequenceObject.SendMessage ( "DisableInputExcept",
											eventItem._dialog,
											SendMessageOptions.DontRequireReceiver );
			}
			
			break;
		case EventParser.Tutorial_CommandType.EnableTouchBlock:
			string strInfo1 = eventItem._dialog;
			
			// Only the exact text "true" enables it; anything else disables it and moves it to
			// local (0, 0).
			if( strInfo1=="true" )
			{
				EnableTouchBlock( true );
			}
			else
			{
				EnableTouchBlock( false );
			}
			
			break;
		case EventParser.Tutorial_CommandType.EnableFadeBG:
			string strInfo2 = eventItem._dialog;
			
			if( strInfo2=="true" )
			{
				EnableFadeBG( true );
			}
			else
			{
				EnableFadeBG( false );
			}
			
			break;
		}

		if( next )
		{
			// Cleared before SetEvent so the next row is not blocked by this command.
			_tutorialCommand = EventParser.Tutorial_CommandType.Max;
			
			_curDialogIdx++;
			
			SetEvent();
		}
		else
		{
			//	HoldDrama/WaitOnTapチュートリアルコマンドの場合はメッセージを消さない
			if( command != EventParser.Tutorial_CommandType.HoldDrama
					&& command != EventParser.Tutorial_CommandType.WaitOnTap )
			{
				// Other waiting commands, such as the title, clear the text.
				ClearDialog();
			}
		}
	}
	
	/// <summary>
	/// ウィンドウエフェクトの設定
	/// </summary>
	/// <param name="type">Type.</param>
	/// <param name="dramaIdx">Drama index.</param>
	private void SetWindowEffect( EventParser.Window_CmmandType type, int dramaIdx )
	{
		// The font scale is reset to normal on every row, so only a Roud row enlarges it.
		Vector3 temp = _dialogTxt.gameObject.transform.localScale;
		temp.x = EventPlayer._fontScaleNormal;
		temp.y = EventPlayer._fontScaleNormal;
		bool pilica = false;
		
		switch( type )
		{
		// Big text plus eight window shakes, which stop early once the row index changes.
		case EventParser.Window_CmmandType.Roud:	//	文字大きく表示＋硬い岩表示
			temp.x = EventPlayer._fontScaleBig;
			temp.y = EventPlayer._fontScaleBig;
			
			//	ウィンドウを揺らす
			StartCoroutine ( "ShakeDialogWindow", dramaIdx );
			
			break;
		case EventParser.Window_CmmandType.TutorialPilica: // チュートリアル時のピリカ専用
			pilica = true;
			break;
		}
		
		_dialogTxt.gameObject.transform.localScale = temp;
		// The sprite is turned off for every other window type.
		_spritePilica.SetActive( pilica );
	}

	//----------------------------------------------------------------
	//	イベントレシーバ
	//----------------------------------------------------------------
	
	/// <summary>
	/// キャラデータイベントハンドラ
	/// </summary>
	/// <param name="tweener">Tweener.</param>
	private void CharaEventReceiver( UITweener tweener )
	{
		// The tweener's GameObject name picks the slot.
		DebugUtils.Log( "CharaEventReceiver: target = " + tweener.name +
						", command = " + _charaCommand.ToString(), eDebugLogLevel.Verbose );

		// Names other than "Chara_C" and "Chara_R" map to slot 0.
		int index = 0;
		//	左から３パターン
		if( tweener.name == "Chara_C" ) { index = 1; }
		else if( tweener.name == "Chara_R" ) { index = 2; }

		//	色つけ込み（アウト）が終わったらTweenerを非表示
		_charaTweener[index].enabled = false;
		
		//	完全に透過していたら非表示
		if( _charaSprite[index].color.a > 0 )
		{
			//	立ち絵ダメージコマンドだった場合、立ち下がり演出
			if( _charaCommand == EventParser.Chara_CommandType.Damage )
			{
				// The end of Damage's red flash starts a 0.1 s fade back to white and clears the
				// command, so that second tween's end does not advance again.
				TweenCharaColor( (EventParser.CharaPosType)index, Color.white, 0.1f );	
				
				_charaCommand = EventParser.Chara_CommandType.Max;
			}
		}
		else
		{
			// A fully transparent portrait, after Out or a Dead effect, is hidden and its slot
			// freed.
			_charaSprite[index].gameObject.SetActive( false );
			_eventChara[index] = -1;
		}

		// Any character command still pending when its tween ends (In, Out, the Dead ones) advances
		// the row here; MulCharaOut advances it when the last of its slots has faded.
		if( _charaCommand != EventParser.Chara_CommandType.Max )
		{
			_charaCommand = EventParser.Chara_CommandType.Max;

			_curDialogIdx++;
			
			SetEvent();
		}
		else if( _normalCommand == EventParser.Normal_CommandType.MulCharaOut )
		{
			// Each MulCharaOut fade counts down; e.g. with two slots fading, the second callback
			// advances.
			if( --_mulOutNum <= 0 )
			{
				_normalCommand = EventParser.Normal_CommandType.Max;

				_curDialogIdx++;
				
				SetEvent();
			}
		}
	}

	/// <summary>
	/// アイテムデータイベントハンドラ
	/// </summary>
	/// <param name="tweener">Tweener.</param>
	private void ItemEventReceiver( UITweener tweener )
	{
		// Called when an item tween ends.
		DebugUtils.Log( "ItemEventReceiver()", eDebugLogLevel.Verbose );

		//	色つけ込み（アウト）が終わったらTweenerを非表示
		_itemTweener.enabled = false;
		
		//	完全に透過していたら非表示
		if( _itemTex.color.a > 0 )
		{
		}
		else
		{
			// Hidden only after a fade to clear; after a fade-in the item stays visible.
			_itemTex.gameObject.SetActive( false );
		}

		if( _normalCommand != EventParser.Normal_CommandType.Max )
		{
			// Ends a pending Item, ItemBG or ItemOut row and runs the next one.
			_normalCommand = EventParser.Normal_CommandType.Max;
			
			_curDialogIdx++;
			
			SetEvent();
		}
	}

	//----------------------------------------------------------------
	//	補助メソッド
	//----------------------------------------------------------------
	
	public void TweenCharaColor( EventParser.CharaPosType posType, 
								Color to, float duration )
	{
		// Starts from the slot's current color.
		Color from = _charaSprite[(int)posType].color;
		
		TweenCharaColor( posType, from, to, duration );
	}

	public void TweenCharaColor( EventParser.CharaPosType posType,
								Color from, Color to, float duration )
	{
		DebugUtils.Log( "TweenCharaColor: target = " + posType.ToString() +
						", command = " + _charaCommand.ToString(), eDebugLogLevel.Verbose );

		int index = (int)posType;
		
		// Without a texture no tween starts and no finish callback follows.
		if( _charaSprite[index].mainTexture == null )
		{
			return;
		}

		_charaSprite[index].gameObject.SetActive( true );
	
		_charaSprite[index].enabled = true;	//	透過を解除
		
		_charaSprite[index].color = from;
		
		_charaTweener[index].color = from;
		_charaTweener[index].from = from;
		_charaTweener[index].to = to;
		_charaTweener[index].duration = duration;
		_charaTweener[index].enabled = true;		
		// The tweener is reset and played forward, so an earlier tween on this slot restarts from
		// the new values.
		_charaTweener[index].Reset();
		_charaTweener[index].Play( true );
	}
	
	public void TweenItemColor( Color from, Color to, float duration )
	{
		// Unlike the portrait version, no texture check is made.
		_itemTex.gameObject.SetActive( true );
		_itemTex.enabled = true;	//	透過を解除
		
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
	/// 指定した秒数待機する
	/// </summary>
	/// <returns>The wait.</returns>
	/// <param name="sec">Sec.</param>
	IEnumerator Wait( float sec )
	{
		//	現在の時間を設定
		float nowTime = Time.realtimeSinceStartup;
		
		//	指定した数字分ループ
		while( Time.realtimeSinceStartup <= nowTime+sec )
		{
			// Counts real time, so the wait also ends while Time.timeScale is 0; e.g. 1.5 s
			// started at 10.0 s advances on the first frame after 11.5 s.
			yield return null;
		}

		_normalCommand = EventParser.Normal_CommandType.Max;
		
		_curDialogIdx++;
		
		SetEvent();
		
		yield return null;
	}

	/// <summary>
	/// カメラを揺らす
	/// </summary>
	/// <returns>The camera.</returns>
	/// <param name="num">Number.</param>
	IEnumerator ShakeCamera( int num )
	{
		DebugUtils.Log( "Start ShakeCamera", eDebugLogLevel.Verbose );
		// Shakes this panel's own transform.
		Transform myTrans = transform;
		int shakeNum = num;
		float randX = 0;
		float randY = 0;
		
		//	元の座標
		Vector3 orgPos = myTrans.localPosition;
		
		// Each round offsets by up to ±10 for 0.1 s and then rests 0.05 s, so 3 rounds take about
		// 0.45 s.
		while( shakeNum > 0 )
		{
			//	ランダムで横と縦の移動距離を決める
			randX = Random.Range( -10.0f, 10.0f );
			randY = Random.Range( -10.0f, 10.0f );
			
			Vector3 movePos = orgPos;
			movePos.x += randX;
			movePos.y += randY;
			
			myTrans.localPosition = movePos;
	
			//	現在の時間を設定
			float nowTime = Time.realtimeSinceStartup;
		
			//	指定した数字分ループ
			while( Time.realtimeSinceStartup <= nowTime+0.1f )
			{
				yield return null;
			}

			myTrans.localPosition = orgPos;

			//	現在の時間を設定
			nowTime = Time.realtimeSinceStartup;
		
			//	指定した数字分ループ
			while( Time.realtimeSinceStartup <= nowTime+0.05f )
			{
				yield return null;
			}
			
			shakeNum--;
		}
		
		// Clears the Quake command once shaking ends; the row has already advanced.
		_normalCommand = EventParser.Normal_CommandType.Max;
		
		DebugUtils.Log( "End ShakeCamera", eDebugLogLevel.Verbose );

		yield return null;
	}

	/// <summary>
	/// ダイアログウィンドウを揺らす
	/// </summary>
	/// <returns>The dialog window.</returns>
	/// <param name="dramaIdx">Drama index.</param>
	IEnumerator ShakeDialogWindow( int dramaIdx )
	{
		// Eight rounds of about 0.15 s each, stopping early once a new row starts.
		int shakeNum = 8;
		Vector3 orgPos = _dialogTrans.localPosition;
		float randX = 0;
		float randY = 0;
		
		while( shakeNum > 0 && dramaIdx == _curDialogIdx )
		{
			randX = Random.Range( -3f, 3f );
			randY = Random.Range( -5f, 5f );
			
			Vector3 movePos = orgPos;
			movePos.x += randX;
			movePos.y += randY;
			
			_dialogTrans.localPosition = movePos;
	
			//	現在の時間を設定
			float nowTime = Time.realtimeSinceStartup;
		
			//	指定した数字分ループ
			while( Time.realtimeSinceStartup <= nowTime+0.1f )
			{
				yield return null;
			}

			_dialogTrans.localPosition = orgPos;

			//	現在の時間を設定
			nowTime = Time.realtimeSinceStartup;
		
			//	指定した数字分ループ
			while( Time.realtimeSinceStartup <= nowTime+0.05f )
			{
				yield return null;
			}
			
			shakeNum--;
		}
		
		// The start position is restored even after an early stop.
		_dialogTrans.localPosition = orgPos;
		
		yield return null;
	}

	/// <summary>
	/// キャラクターを揺らす
	/// </summary>
	/// <returns>The character.</returns>
	IEnumerator ShakeCharacter( EventParser.CharaPosType posType )
	{
		// Three rounds of 0.05 s moved and 0.05 s back.
		int shakeNum = 3;
		
		Transform charaTrans = _charaSprite[(int)posType].gameObject.transform;

		Vector3 orgPos = charaTrans.localPosition;
		float randX = 0;
		float randY = 0;
		
		while( shakeNum > 0 )
		{
			randX = Random.Range( -3f, 3f );
			randY = Random.Range( -3f, -5f );
			
			Vector3 movePos = orgPos;
			movePos.x += randX;
			movePos.y += randY;
			
			charaTrans.localPosition = movePos;

			//	現在の時間を設定
			float nowTime = Time.realtimeSinceStartup;
		
			//	指定した数字分ループ
			while( Time.realtimeSinceStartup <= nowTime+0.05f )
			{
				yield return null;
			}

			// Restored after each round so the portrait ends where it started.
			charaTrans.localPosition = orgPos;

			//	現在の時間を設定
			nowTime = Time.realtimeSinceStartup;
		
			//	指定した数字分ループ
			while( Time.realtimeSinceStartup <= nowTime+0.05f )
			{
				yield return null;
			}
			
			shakeNum--;
		}
		
		yield return null;
	}
	
	/// <summary>
	/// タップされた際のイベント
	/// </summary>
	/// <param name="fingerIndex">Finger index.</param>
	/// <param name="fingerPos">Finger position.</param>
	private void TutorialDialog_OnFingerTap( int fingerIndex, Vector2 fingerPos )
	{
		DebugUtils.Log( "TutorialDialog_OnFingerTap", eDebugLogLevel.Verbose );
		
		//	演奏しているかと演奏が終了しているかチェック
		if( !_isEventPlaying || _isEventDone )
		{
			// Taps before StartEvent or after the end are ignored.
			return;
		}
		
		// チュートリアルの待機コマンドがかかっていた場合、コマンドを解除して次の行へ移る
		if( _tutorialCommand == EventParser.Tutorial_CommandType.WaitOnTap )
		{
			// A WaitOnTap row is released here, otherwise Next would reject the tap.
			_tutorialCommand = EventParser.Tutorial_CommandType.Max;
			_nextIcon.SetActive( false );
		}
		
		// Player taps play the touch sound when they advance.
		Next( true );
	}
}
