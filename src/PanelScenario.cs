/*
 * Drives the story screen. It creates one scenario panel per ScenarioType from a prefab when first
 * needed, and switches between panels behind a page flip. It also plays the quest-clear and
 * complete cut-ins and hands control to a drama viewer. Public entry points set a starting
 * _effectState, and Update moves that state forward each frame by polling PanelBook, the active
 * panel and the effect animations. InitScenario or SetQuestClearEffect must run first, because
 * they supply the SeqOption and PanelBook that later calls use. Leaving the screen resets every
 * created panel and switches the sequence to Map.
 */
using UnityEngine;

/// <summary>
/// ストーリー画面演出制御
/// </summary>
public class PanelScenario : MonoBehaviour {


	/// <summary>
	/// Steps of the per-frame state machine in Update. Done and Max both count as idle for
	/// IsEffectPlaying, and Update takes no case for either of them, so both leave the object
	/// inert.
	/// </summary>
	enum EffectState {
		PageFadeIn	= 0,	// ページめくり エフェクト(フェードイン開始)
		FlipPage	,		// ページめくり エフェクト

		PageFadeOut	,		// ページめくり エフェクト(フェードアウト開始)

		Menu_Current,		// 現在クエストを選んでいるメニュー
		Effect_Clear,		// クリア表示(ストーリーのみ)

		Menu_Next,			// 次クエストを選んでいるメニュー
		Effect_Complete,	// コンプリート表示(ストーリーのみ)

		PlayingDrama,		// ドラマキック モード.(ストーリ用導入ドラマ、イベントドラマ、SS、コンプ)

		Done,
		Max,
	}

	/// <summary>
	/// 表示するシナリオのタイプ.
	/// </summary>
	public enum ScenarioType {
		/// <summary>
		/// Values index both _scenarioPanels and _prefabName, so the order of this enum must match
		/// _prefabName. Max is the array length and also marks "no type selected yet".
		/// </summary>
		MainStory,
		Chronicle,
		Campaign,
		Character,
		Max
	}


	// BaseUIObj
	public GameObject _nullScenariosPanels  = null;
	/// <summary>
	/// Parent objects assigned in the inspector. Created panels, the drama viewer, the character
	/// info and the cut-ins are added as children of these.
	/// </summary>
	public GameObject _nullEventPlayer      = null;
	public GameObject _nullCharaInfoPanel   = null;
	public GameObject _nullClearEffect      = null;
	public GameObject _nullLeftCategory     = null;

	public UISprite		_categoryType		= null;	// メインストーリー / 陽炎の記憶 / キャラ編セリフ
	public UILabel		_titleTxt			= null;	// チャプター名

	// オブジェクト生成を遅らせたい系
	Camera				_uiCamera			= null;
	SeqOption			_seqOption			= null;

	/// <summary>
	/// Never created here. It is only assigned by InitScenario or SetQuestClearEffect, and every
	/// page-flip call depends on it.
	/// </summary>
	PanelBook			_panelBook			= null;	// Seqオブジェクトから取ってくる感じ

	/// <summary>
	/// One slot per ScenarioType, filled when the type is first shown. Switching types dismisses a
	/// panel rather than destroying it, so later visits reuse the instance.
	/// </summary>
	PanelScenarioBase[]	_scenarioPanels		= null;
	ScenarioType		_type;				// 後で親から参照するのも含めて、ココで処理しましょ
	/// <summary>
	/// Type shown before the last ChangeScenario. While it is Max, the FlipPage step has no old
	/// panel to dismiss.
	/// </summary>
	ScenarioType		_lastType;			// 変更前のシナリオTYPE

	PanelDrama			_dramaPanel			= null;
	CharaInfo			_panelCharaInfo		= null;

	GameObject			_clearEffect		= null;
	Animation			_clearEffectAnim	= null;
	GameObject			_compEffect			= null;
	Animation			_compEffectAnim		= null;


	EffectState			_effectState;

	/// <summary>
	/// Prefab names under 2D/Prefab/Scenario/, indexed by (int)ScenarioType.
	/// </summary>
	readonly string[] _prefabName = {
		"PanelMainStory",
		"PanelChronicle",
		"PanelCampaign",
		"PanelCharacter"
	};


	/// <summary>
	/// Records whether SetCategory left the category block visible, so that HideLeftPages(false)
	/// restores it only in that case.
	/// </summary>
	bool	_showCategory	= false;
	/// <summary>
	/// Seconds to hold after the complete animation stops. SetCompleteEffect sets it to 1.0.
	/// </summary>
	float	_counter		= 0;


	// Use this for initialization
	void Awake () {
		// 最初は表示を切っておく
		gameObject.SetActive( false );
		// The object starts inactive, so Update does not run until InitScenario or
		// SetQuestClearEffect activates it.
		_nullClearEffect.SetActive( false );

		// 以下初期化
		_uiCamera			= null;
		_seqOption			= null;

		_panelBook			= null;
		_scenarioPanels		= new PanelScenarioBase[(int)ScenarioType.Max];
		for ( int i = 0; i < _scenarioPanels.Length; i++ ) {
			_scenarioPanels[i] = null;
		}
		_type = _lastType	= ScenarioType.Max;

		_dramaPanel			= null;
		_panelCharaInfo		= null;

		_clearEffect		= null;
		_clearEffectAnim	= null;
		_compEffect			= null;
		_compEffectAnim		= null;

		_showCategory		= false;
		_counter			= 0;
	}
	// Update is called once per frame
	void Update () {
		// Each case polls a condition and moves to the next state only once that condition holds.
		// Until then it repeats on the next frame.
		switch ( _effectState ) {
			case EffectState.FlipPage:
			{
				PanelPageEffect.PageSide side =_panelBook.GetCurrentPageFlipSide();
				// Panel content is swapped only after both the fade-in on the flipping side and
				// the flip itself have finished.
				if ( _panelBook.IsFadeDone( side ) && _panelBook.IsFlipDone() ) {
					DebugUtils.Log( "_lastType = " + _lastType.ToString() + ", _type = " + _type.ToString(), eDebugLogLevel.Verbose );
					// Same type: only the page content is refreshed. New type: the old panel is
					// dismissed and SetScenarioPanel brings in the new one.
					if ( _lastType == _type ) {
						// TYPEが変更していない場合は、ページの更新のみ
						_scenarioPanels[(int)_type].SetScenarioPage();
					}
					else {
						// 前回までのパネルは終了処理
						if ( _lastType != ScenarioType.Max ) {
							_scenarioPanels[(int)_lastType].Dismiss();
						}
						// 次のシナリオTYPEへ
						SetScenarioPanel();
					}
			
					// ページフェードアウト開始
					_panelBook.StartPageFadeOut( 0.3f, 0.0f, 0.0f );
					_effectState = EffectState.PageFadeOut;
				}
			}
			break;
			case EffectState.PageFadeOut:
			{
				PanelPageEffect.PageSide side = _panelBook.GetCurrentPageFlipSide();
				if ( _panelBook.IsFadeDone( side ) ) {
					// Re-enables the back button that ChangeScenario disabled for the whole flip.
					_seqOption.EnableBackButton( true );
					_effectState = EffectState.Done;
				}
			}
			break;


			case EffectState.Menu_Current:
			{
				// Waits for the panel's current-episode effect started by StartClearEffect, then
				// reveals the clear cut-in.
				if ( _scenarioPanels[(int)_type].IsEffectDone() ) {
					DebugUtils.Log( "SetClearEffect", eDebugLogLevel.Verbose );
					_clearEffect.SetActive( true );

					_effectState = EffectState.Effect_Clear;
				}

			}
			break;

			case EffectState.Effect_Clear:		// クリア演出中(カットイン)
			{
				// _clearEffectAnim is only set by SetQuestClearEffect. Without it this state never
				// advances.
				if ( _clearEffectAnim != null ) {
					if ( !_clearEffectAnim.isPlaying ) {
						_clearEffect.SetActive( false );

						// True means the panel has a next-quest effect to play (Menu_Next). False
						// means all quests are done, so the page turns white and the complete
						// cut-in starts.
						bool nextEffect = _scenarioPanels[(int)_type].SetNextEffect();

						if ( nextEffect ) {	// 次のクエスト演出を開始
							_effectState = EffectState.Menu_Next;
						}
						else {	// コンプリート演出に移行
							// ページを表示モードに
							SetPageType( true );
							SetCompleteEffect();
							_effectState = EffectState.Effect_Complete;
						}
					}
				}
			}
			break;

			case EffectState.Menu_Next:		// 次演出
			{
				if ( _scenarioPanels[(int)_type].IsEffectDone() ) {			// クリア演出(noエフェクト)
					_effectState = EffectState.Done;
					ExitSequence();
				}
			}
			break;

			case EffectState.Effect_Complete:	// コンプリート演出中(カットイン)
			{
				if ( _compEffectAnim != null ) {
					if ( !_compEffectAnim.isPlaying ) {
						// The inner break leaves the switch, so each frame subtracts deltaTime
						// until the 1.0 s hold runs out. At 60 fps that is about 60 frames before
						// cleanup and the move to Map.
						if ( _counter > 0 ) {
							_counter -= Time.deltaTime;
							break;
						}
						_compEffect.SetActive( false );

						// 終了処理
						_effectState = EffectState.Done;
						ExitSequence();
					}
				}
			}
			break;

			case EffectState.PlayingDrama:			// 導入ドラマ
			{
				// PanelDramaから制御
				// 終了処理をココでやる
				if ( _dramaPanel != null ) {
					if ( _dramaPanel.IsDramaDone() ) {
						// Done is set before the transition starts, so the next frame does not
						// start a second transition while the fade runs.
						_effectState = EffectState.Done;
						// フェードして、表示を切り替える
						SequenceManager.StartTransition( TransitionType.Fade, delegate {
							SoundManager.GetBgmPlayer().Play( "BGM_MENU" );

							// Restores whichever view PlayQuestDrama or PlayEventDrama hid: the
							// character info (with side cover) or the scenario panels with the
							// back button.
							if ( _type == ScenarioType.Character && _panelCharaInfo != null ) {
								_panelCharaInfo.Hide( false );
								_seqOption.SetSideCover( true );
							}
							else {
								_nullScenariosPanels.SetActive( true );
								_seqOption.HideBackButton( false );
								_seqOption.EnableBackButton( true );
							}

							_dramaPanel.ExitEvent();
							_dramaPanel.gameObject.SetActive( false );
						} );
					}
				}
			}
			break;
		}
	}

	/// <summary>
	/// 初期化処理.
	/// </summary>
	public void InitScenario( Camera uiCam, SeqOption seqOption, PanelBook panelBook, ScenarioType type ) {
		// Entry for the normal story screen. It shows the panel for the given type and leaves the
		// state machine idle at Max until ChangeScenario or a drama call starts it.
		DebugUtils.Log( "InitScenario: ScenarioType = " + type.ToString(), eDebugLogLevel.Verbose );

		gameObject.SetActive( true );

		_uiCamera		= uiCam;
		_seqOption		= seqOption;
		_panelBook		= panelBook;


		gameObject.SetActive( true );				// シナリオシーンの親パネル

		_type = type;
		SetScenarioPanel();							// タイプに応じたパネルを表示

		_effectState	= EffectState.Max;			// 制御はやめるが、_nullSenariosPanelsをDisableにできないから...
	}

	/// <summary>
	/// Entry for returning after a quest clear. The Clear_Logo cut-in is loaded and kept hidden,
	/// and its first Animation (inactive children included) is what Effect_Clear polls. The panel
	/// is shown with left pages and scroll bar hidden until StartClearEffect runs.
	/// </summary>
	public void SetQuestClearEffect( ScenarioType type,SeqOption seqOption, PanelBook panelBook ) {

		_seqOption		= seqOption;
		_panelBook		= panelBook;

		gameObject.SetActive( true );				// シナリオシーンの親パネル

		_nullClearEffect.SetActive( true );
		_clearEffect		= NGUITools.AddChild( _nullClearEffect, Resources.Load( "2D/Prefab/Common/Clear_Logo" ) as GameObject );
		Animation [] anims	= _clearEffect.GetComponentsInChildren<Animation>( true );
		_clearEffectAnim	= anims[0];
		_clearEffect.SetActive( false );

		_type = type;
		SetScenarioPanel();							// タイプに応じたパネルを表示
		_scenarioPanels[ (int)_type ].HideScrollBar();
		_scenarioPanels[ (int)_type ].HideLeftPages( true );
		_effectState	= EffectState.Max;			// 制御はやめるが、_nullSenariosPanelsをDisableにできないから...
	}

	/// <summary>
	/// Requires SetQuestClearEffect first. The flow is Menu_Current, then Effect_Clear, then either
	/// Menu_Next or Effect_Complete, and each path ends in Done and a change to Map.
	/// </summary>
	public void StartClearEffect() {
		_scenarioPanels[ (int)_type ].HideLeftPages( false );
		_scenarioPanels[ (int)_type ].SetCurrentEffect();
		_effectState	= EffectState.Menu_Current;					// 現在エピソード演出
	}

	/// <summary>
	/// Hiding always removes the category block. Showing brings it back only if the last
	/// SetCategory made it visible.
	/// </summary>
	public void HideLeftPages( bool hide ) {
		_scenarioPanels[ (int)_type ].HideLeftPages( hide );
		if ( hide ) {
			_scenarioPanels[ (int)_type ].HideScrollBar();
			_nullLeftCategory.SetActive( false );
		}
		else {
			if ( _showCategory ) {
				_nullLeftCategory.SetActive( true );
			}
		}
	}

	public void SetCategory( ScenarioType type ) {
		SetCategory( type, string.Empty );
	}
	/// <summary>
	/// Campaign and Character show a fixed logo sprite. Chronicle shows the title text when it is
	/// non-empty and a logo otherwise. Any other type hides the whole block. title must not be
	/// null, since its Length is read.
	/// </summary>
	public void SetCategory( ScenarioType type, string title ) {
		DebugUtils.Log( "SetCategory(): title = " + title, eDebugLogLevel.Verbose );
		switch ( type ) {
			case ScenarioType.Campaign:
				_nullLeftCategory.SetActive( true );
				_titleTxt.gameObject.SetActive( false );
				_categoryType.gameObject.SetActive( true );
				_categoryType.spriteName = "main_gui_sel_logo_03a";
				_categoryType.MakePixelPerfect();
				break;
			case ScenarioType.Character:
				_nullLeftCategory.SetActive( true );
				_titleTxt.gameObject.SetActive( false );
				_categoryType.gameObject.SetActive( true );
				_categoryType.spriteName = "main_gui_sel_logo_04a";
				_categoryType.MakePixelPerfect();
				break;
			case ScenarioType.Chronicle:
				_nullLeftCategory.SetActive( true );
				if ( title.Length > 0 ) {
					_categoryType.gameObject.SetActive( false );
					_titleTxt.gameObject.SetActive( true );
					_titleTxt.text = title;
				}
				else {
					_titleTxt.gameObject.SetActive( false );
					_categoryType.gameObject.SetActive( true );
					_categoryType.spriteName = "main_gui_sel_logo_02a";
					_categoryType.MakePixelPerfect();
				}
				break;
			default:
				_nullLeftCategory.SetActive( false );
				break;
		}
		_showCategory = _nullLeftCategory.activeSelf;
	}

	public void HideCategory() {
		_nullLeftCategory.SetActive( false );
	}

	/// <summary>
	/// The currently shown type must already have a panel, because its menu type decides the flip.
	/// In SelectQuest the right side flips with fade-in counter 0.3 and fade-out 0. Otherwise the
	/// left side flips with 0 and 0.3. Update finishes the swap.
	/// </summary>
	public void ChangeScenario( ScenarioType type ) {
		DebugUtils.Log( "ChangeScenario: _lastType = " + _lastType + ", _type = " + _type + ", type = " + type, eDebugLogLevel.Verbose );

		float fadeInCounter		= 0.0f;
		float fadeOutCounter	= 0.0f;

		PanelPageEffect.PageSide side = PanelPageEffect.PageSide.LeftSide;
		PanelBook.BookPageType pageType = _panelBook.GetCurrentPageType();
		if ( _scenarioPanels[(int)_type].GetMenuType() == PanelScenarioBase.MenuType.SelectQuest ) {
			// 戦闘準備中狙い(パーティ編成画面では不要)
			side			= PanelPageEffect.PageSide.RightSide;
			fadeInCounter	= 0.3f;
		}
		else {
			fadeOutCounter = 0.3f;
		}
		_panelBook.FlipPage( side, pageType, 0.2f );

		// Recorded before _type is overwritten, because the FlipPage step compares the two to
		// choose refresh or swap.
		_lastType = _type;
		_type	  = type;

		_panelBook.StartPageFadeIn( 0.2f, fadeInCounter, fadeOutCounter );	// 本制御クラスではページフェードインが処理終了
		_seqOption.EnableBackButton( false );

		_effectState = EffectState.FlipPage;
	}
	
	/// <summary>
	/// 導入ドラマを開始(クエストクリア時).
	/// </summary>
	public void PlayQuestDrama( int questID ) {
		// Fades the menu BGM, then hides the menu inside a FadeWait transition. The PanelDrama
		// viewer is created on first use and reused afterwards. PlayingDrama is set inside the
		// callback, so Update polls the viewer only once playback has started.
		DebugUtils.Log( "PlayQuestDrama( ID = " + questID + " )", eDebugLogLevel.Verbose );
		_seqOption.EnableBackButton( false );
		SoundManager.GetBgmPlayer().FadeOut( 0.3f );				// メニューBGMをフェードアウト

		SequenceManager.StartTransition( TransitionType.FadeWait, delegate {

			if ( _type == ScenarioType.Character && _panelCharaInfo != null ) {
				_panelCharaInfo.Hide( true );
				_seqOption.SetSideCover( false );
			}
			else {
			_nullScenariosPanels.SetActive( false );		//	メニュー画面を切る
			}
			_seqOption.HideBackButton( true );

			if ( _dramaPanel == null ) {
				GameObject obj = NGUITools.AddChild( _nullEventPlayer, Resources.Load( "2D/Prefab/Scenario/PanelDramaViewer" ) as GameObject );
				_dramaPanel = obj.GetComponent<PanelDrama>();
				_dramaPanel.gameObject.SetActive( false );
			}

			_dramaPanel.PlayQuestDrama( questID );
			_effectState = EffectState.PlayingDrama;			// ドラマを解放中であることを示す

		} );
	}

	/// <summary>
	/// 導入ドラマを開始(クエストとイベント).
	/// </summary>
	public void PlayEventDrama( int eventID, int mode ) {
		// Same sequence as PlayQuestDrama, but starts the viewer with an event ID and mode.
		DebugUtils.Log( "PlayEventDrama( ID = " + eventID + " )", eDebugLogLevel.Verbose );
		_seqOption.EnableBackButton( false );
		SoundManager.GetBgmPlayer().FadeOut( 0.3f );				// メニューBGMをフェードアウト

		SequenceManager.StartTransition( TransitionType.FadeWait, delegate {

			if ( _type == ScenarioType.Character && _panelCharaInfo != null ) {
				_panelCharaInfo.Hide( true );
				_seqOption.SetSideCover( false );
			}
			else {
				_nullScenariosPanels.SetActive( false );		//	メニュー画面を切る
			}
			_seqOption.HideBackButton( true );

			if ( _dramaPanel == null ) {
				GameObject obj = NGUITools.AddChild( _nullEventPlayer, Resources.Load( "2D/Prefab/Scenario/PanelDramaViewer" ) as GameObject );
				_dramaPanel = obj.GetComponent<PanelDrama>();
				_dramaPanel.gameObject.SetActive( false );
			}

			_dramaPanel.PlayEventDrama( eventID, mode );
			_effectState = EffectState.PlayingDrama;			// ドラマを解放中であることを示す

		} );
	}

	/// <summary>
	/// Creates the character info panel once, passing _uiCamera, which only InitScenario supplies.
	/// It then swaps the scenario panels for it inside a fade.
	/// </summary>
	public void SetCharaInfo( CardInfo info ) {
		if ( _panelCharaInfo == null ) {
			GameObject panel	= NGUITools.AddChild( _nullCharaInfoPanel, Resources.Load( "2D/Prefab/Party/UI_Root_CharaInfo" ) as GameObject );
			Transform trans		= panel.transform.FindChild( "Null_CharaInfo" );
			_panelCharaInfo		= trans.GetComponent<CharaInfo>();
			_panelCharaInfo.Initialize( _uiCamera, gameObject, CharaInfo.SideMenuType.Scenario );
		}

		// パーティTOPと同じ..
		_seqOption.EnableBackButton( false );
		SequenceManager.StartTransition( TransitionType.Fade, delegate {
			_nullScenariosPanels.SetActive( false );
			_panelCharaInfo.Show( info );
			_seqOption.SetSideCover( true );
			_seqOption.HideBackButton( true );
		} );
	}

	/// <summary>
	/// シナリオ進行演出中かどうかチェック
	/// </summary>
	public bool IsEffectPlaying() {
		// True while any state other than Done or Max is active.
		return ( _effectState != EffectState.Done && _effectState != EffectState.Max );
	}

	// パネル表示を変える
	void SetScenarioPanel () {
		// Brings in the panel for _type and dismisses every other panel already created. On first
		// use the parent is activated before the prefab is loaded, added and initialized with this
		// controller.
		for ( int i = 0; i < _scenarioPanels.Length; i++ ) {
			if ( i == (int)_type ) {
				if ( _scenarioPanels[ (int)_type ] == null ) {
					_nullScenariosPanels.SetActive( true );

					string path		= "2D/Prefab/Scenario/" + _prefabName[(int)_type];
					GameObject obj	= NGUITools.AddChild( _nullScenariosPanels, Resources.Load( path ) as GameObject );
					_scenarioPanels[ (int)_type ] = obj.GetComponent<PanelScenarioBase>();
					_scenarioPanels[ (int)_type ].Initialize( this );
				}
				_scenarioPanels[ (int)_type ].BringIn();
			}
			else {
				if ( _scenarioPanels[i] != null ) {
					_scenarioPanels[i].Dismiss();
				}
			}
		}

	}

	// コンプリート演出
	void SetCompleteEffect() {
		// Each call adds a new Scenario_Comp instance under the clear-effect parent and plays its
		// root Animation.
		_compEffect		= NGUITools.AddChild( _nullClearEffect, Resources.Load( "2D/Prefab/Scenario/Scenario_Comp" ) as GameObject );
		_compEffectAnim	= _compEffect.gameObject.GetComponent<Animation>();
		_compEffectAnim.Play();

		_counter		= 1.0f;
	}

	public void SetPageType( bool clear ) {
		if ( clear ) {
			_panelBook.SetPageType( PanelBook.BookPageType.White );
		}
		else {
			_panelBook.SetPageType( PanelBook.BookPageType.Dark );
		}
	}


	/// <summary>
	/// 戻るのタイプを返す.
	/// </summary>
	public PanelScenarioBase.MenuType GetMenuType() {
		// Reports the menu type of the panel for the current _type, which must exist.
		return _scenarioPanels[ (int)_type ].GetMenuType();
	}
	
	/// <summary>
	/// 保持中のパネル情報をリセット.
	/// </summary>
	public void ResetPanels() {
		// Calls ResetPanel on every created panel without hiding it.
		for ( int i = 0; i < _scenarioPanels.Length; i++ ) {
			if ( _scenarioPanels[i] != null ) {
				_scenarioPanels[i].ResetPanel();
			}
		}
	}
	
	/// <summary>
	/// 戻る処理.
	/// </summary>
	public void Back() {
		_scenarioPanels[ (int)_type ].Back();
	}

	// 戻るボタン
	void OnClickExit() {
		// Returns from the character info view to the scenario panels, reversing the view changes
		// made in SetCharaInfo's callback.
		_nullScenariosPanels.SetActive( true );
		_seqOption.SetSideCover( false );
		_seqOption.HideBackButton( false );
		_seqOption.EnableBackButton( true );
	}

	// ステージマップへ
	void OnClickMap() {
		ExitSequence();
	}

	void OnClickGo() {
		ExitSequence();
	}


	/// <summary>
	/// Panels are reset before the scene change. SequenceManager switches the Map transition to
	/// FadeWait.
	/// </summary>
	void ExitSequence() {
		ResetPanels();
		SequenceManager.ChangeSequence( "Map" );
	}
}
