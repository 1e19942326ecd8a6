/*
 * Shows a detail card for a character, or for a character or weapon reinforcement or weapon
 * evolution item. Show loads the card texture, the 3D model and the voice clips through coroutines
 * that poll the asset bundle manager each frame, then fills the labels and resizes the detail
 * blocks; Hide and StopCoroutines stop that work. Initialize must run before Show: it supplies the
 * 2D camera and the parent object, and the input handlers return early while the camera is unset;
 * its menu type decides which buttons, quest details and ability interactions appear. Finger
 * gestures, subscribed while the component is enabled, zoom the card, trigger the skill motion and
 * spin the model; Update runs that spin and a gyroscope-driven hologram. Button handlers report to
 * the parent with SendMessage, and SelectGo writes map statics that ResetStaticData restores from
 * values captured in Awake.
 */
#define DISP_DEBUG_LOG

using UnityEngine;
using System;
using System.Collections;
using eServerProviderCode;
using CODE = eServerProviderCode.eAssetBundleManager_Code;

/// <summary>
/// キャラ・装備強化入手の際に表示されるカード
/// </summary>
public class CharaInfo : MonoBehaviour {

	#region Enums
	/// <summary>
	/// Indices into _menuButtons, so the Inspector array must follow this order; Awake, Initialize,
	/// InitReinforceInfo and SetDramaButtonState index it with these values, and InitCharaInfo uses
	/// the literal 1 for Compose.
	/// </summary>
	private enum ButtonType {
		PlayDrama = 0,
		Compose,
		Back,
		Map,

		Max,
	}

	/// <summary>
	/// The screen the card was opened from. Initialize stores it in _menuType, and it chooses the
	/// visible buttons and back sprite, whether next-quest details and the Go button appear, and
	/// whether unowned abilities accept taps.
	/// </summary>
	public enum SideMenuType {
		Party = 0,
		Compose,
		Reward,
		Scenario,
		Helper,
		Ability,

		Max,
	}

	/// <summary>
	/// Indices into _nullDetail and _detailBase, the blocks stacked in the drag panel's table.
	/// InitAbility also uses the Skill value (0) to pick which weapon-ability label gets tinted.
	/// </summary>
	private enum DetailType {
		Skill = 0,
		Ability,
		NextQuest,
		Profile,
		ExtraInfo,

		Max,
	}
	#endregion

	#region Fields
	public UIViewport _modelView;
	public GameObject _panelInfo;			//カード,3DMODEL等表示Panel親Object
	public GameObject _nullCharaCard;		//カード表示用Object
	public GameObject _nullCardPara;		//カード用パラメータ等表示Object
	public UITexture _cardTex;				//カードテクスチャ格納UITexture
	public UILabel _labelAtk;				//ATK用Label
	public UILabel _labelHP;				//HP用Label
	public GameObject _nullChara3d;			//Chara3Dの親Object
	public GameObject _nullCharaData;		//キャラ情報等の親Object
	public Collider _colliderCharaIcon;		//SPスキル発動アイコンのCollider
	public Transform _nullCharaModel;		//Chara3dのMODEL格納Object
	public GameObject _nullDramaSelect;		//ドラマ再生Window格納用Object
	public UILabel _txtLv;					//Lv表示用Label
	public UILabel _txtCost;				//Cost表示用Label
	public UISprite _growthLv;				//育成タイプ
	public Transform _nullLimitBreak;		//限界突破状態格納用
	public Transform _curLimitBreak;		//現在の限界突破
	public Transform _maxLimitBreak;		//最大限界突破
	public UILabel _txtWeaponName;			//武器名表示用Label
	public UILabel _txtWeaponNameShadow;	//武器名表示用Label(影)
	public UILabel _txtWeaponType;			//武器タイプ表示用Label
	public UISprite _weaponRank;			//武器レアリティ表示用SPR
	public UILabel _txtSpSkill;				//SPスキル名表示用Label
	public UILabel _txtManaNum;				//SPスキル消費数表示用Label
	public UILabel _txtSpSkillInfo;			//SPスキル詳細表示用Label
	public UILabel _txtProfile;				//キャラプロフィール表示用Label
	public UILabel _txtExtraInfo;			//キャラの追加情報(イラストレーター・声優)表示用Label
	public UILabel _questName;				//次クエスト名表示用Lablel
	public UILabel _questInfo;				//クエスト情報表示用Label
	public GameObject _nullCharaIcon;		//キャラIcon格納Object
	public UITexture[] _questCharaIcon;		//クエストに必要なキャラのアイコン
	public UIButton _goQuestBtn;			//クエストに進むボタン
	public UIDraggablePanel _dragPanel;		//ドラッグパネル
	public UITable _infoTable;				//ドラッグパネル内のテーブル
	public Transform[] _nullDetail;			//Detail格納Object
	public Transform[] _detailBase;			//DetailのBG用Object
	public Transform _nullSpCardInfo;		//強化用情報格納用Obejct
	public Transform _spCardInfoBase;		//強化用情報BG用Object
	public UILabel _txtSpCardInfo;			//強化用情報表示用Label
	public UISprite _manaIcon;				//SPスキルのMana種類表示用アイコン
	public UISprite[] _abilityIcon;			//アビリティアイコン格納用SPR
	public GameObject[] _nullAbilityItem;	//アビリティアイテム格納用Obejct配列
	public UISprite _weaponAbilityIcon;		//武器アビリティアイコン
	public UILabel[] _weaponAbilityName;	//武器アビリティアイコン表示テキスト
	public WeaponInfo _weaponInfo;			//武器情報表示Panel格納Object
	public CharaInfoSub _subWindow;			//スキル・アビリティ情報表示Window
	public GameObject[] _menuButtons;		//各種メニュー格納用Object
	public UISprite _backBtnSprite;			//戻るボタンのSPR
	public UITexture _hologram;				//トレーディングカード専用旋光演出用UITexture

	/// <summary>
	/// Set only by Initialize. While it is null, every finger handler returns at once.
	/// </summary>
	Camera _cam2d;
	PanelDramaSelect _panelDramaSelect;
	GameObject _parentObj;
	SideMenuType _menuType;
	/// <summary>
	/// All UITweener components on the card object. PlayTweens plays them together, forward to zoom
	/// in and backward to zoom out.
	/// </summary>
	UITweener[] _cardTween;
	GameObject _charaModel;
	/// <summary>
	/// The two weapon models returned as elements 1 and 2 of CharacterFactory.CreateCharacter.
	/// Update resets their parents' scale once the skill motion ends.
	/// </summary>
	GameObject[] _weaponModel;
	UIButton _btnPlayDrama;
	/// <summary>
	/// The voice that is playing now. StopVoice stops it and destroys its GameObject before another
	/// voice starts, so only one plays at a time.
	/// </summary>
	AudioSource _currentVoice;

	/// <summary>
	/// Grey used for the text of abilities the card does not own, and for the weapon ability label
	/// when there is no weapon ability.
	/// </summary>
	readonly Color _disableColTxt = new Color(0.588f, 0.588f, 0.588f, 1f);
	/// <summary>
	/// Tint for the weapon ability icon when the weapon has no usable ability.
	/// </summary>
	readonly Color _disableColIcon = new Color(0.22f, 0.24f, 0.314f, 1f);
	readonly Color _lockBtnOff = new Color(0.369f, 1f, 0.247f, 1f);
	readonly Color _lockBtnOn = new Color(1f, 0.247f, 0.247f, 1f);

	/// <summary>
	/// Indexed by the integer value of the ELEMENT_TYPE that Constants.GetJobMana returns for the
	/// character's job, so its order must follow that enum.
	/// </summary>
	readonly string[] _manaIconName = {
		"btl_gui_jem_blue_02",		//BLUE
		"btl_gui_jem_green_02",		//GREEN
		"btl_gui_jem_purple_02",	//PURPLE
		"btl_gui_jem_red_02",		//RED
		"btl_gui_jem_yellow_02",	//YELLOW
	};

	/// <summary>
	/// Indexed by weapon rank, so ranks 0 to 4 are valid; ranks 0 and 1 both give the C icon.
	/// </summary>
	readonly string[] _weaponRankIconName = {
		"main_gui_GradeIcon_C_01",
		"main_gui_GradeIcon_C_01",
		"main_gui_GradeIcon_B_01",
		"main_gui_GradeIcon_A_01",
		"main_gui_GradeIcon_S_01",
	};

	/// <summary>
	/// Indexed by charaParameter.growth, so growth must be 0, 1 or 2.
	/// </summary>
	readonly string[] _growthTypeName = {
		"main_gui_logo_growth_02",
		"main_gui_logo_growth_03",
		"main_gui_logo_growth_01",
	};

	/// <summary>
	/// Rank letters used in the evolution card text, indexed like the rank icons above: 0 and 1
	/// both give "C".
	/// </summary>
	readonly string[] _weaponRankName = {
		"C",
		"C",
		"B",
		"A",
		"S",
	};

	/// <summary>
	/// Indexed by (int)weaponParameter.type, so six weapon types, 0 to 5, are covered.
	/// </summary>
	readonly string[] _weaponTypeName = {
		"斩","打","突","弓","魔","圣",
	};

	/// <summary>
	/// The card now shown. Show compares the incoming card's idx, ID and weaponid with it to decide
	/// what to reload; most of the init and button methods read it.
	/// </summary>
	CardInfo _cardInfo;
	/// <summary>
	/// Asset name of the requested card texture, polled by LoadCharaCard; for card ID 42 it is
	/// "cha_2d_card_00042".
	/// </summary>
	string _cardTexName;
	/// <summary>
	/// Icon asset names that SetQuestCharaIcon waits for, one per quest icon slot; an empty entry
	/// means that slot needs no load.
	/// </summary>
	string[] _questIconName;
	/// <summary>
	/// Rarity taken from the character or reinforcement data; Update shows the hologram only when
	/// it is 3 or more.
	/// </summary>
	int _rarity;
	/// <summary>
	/// Quest that SelectGo opens the map at; -1 when InitQuestInfo found no playable quest.
	/// </summary>
	int _playableQuestId;
	string _spSkillVoice;
	string _meetVoice;
	/// <summary>
	/// True from a CharaIcon tap until Update sees the Skill clip stop; while set, further icon
	/// taps do not restart the motion.
	/// </summary>
	bool _isSpMotionPlaying;
	/// <summary>
	/// True while the card is zoomed in. The next tap anywhere zooms out, and Update keeps the
	/// hologram idle while it is set.
	/// </summary>
	bool _zoomIn;
	/// <summary>
	/// Set when a drag starts on the character icon collider, and cleared by the first drag move
	/// that reads its delta.
	/// </summary>
	bool _rotateCharacter;
	/// <summary>
	/// Spin speed in degrees per frame that Update applies around the model's up axis;
	/// _rotDirection holds the sign.
	/// </summary>
	float _rotAngle;
	int _rotDirection;
	/// <summary>
	/// Card back shown while the real texture loads. Show treats a card still showing it as not
	/// fully loaded.
	/// </summary>
	Texture2D _dummyCardTex;
	/// <summary>
	/// High-resolution card downloaded on zoom. This component owns it: Show destroys it when
	/// another texture replaces it, and so does Destroy.
	/// </summary>
	Texture2D _loadedTexHiRes;
	/// <summary>
	/// Colour tween on the hologram. Update enables it when the device moves, and HoloTweenEnd
	/// plays it back and then disables it.
	/// </summary>
	TweenColor _tweenColorHolo;
	/// <summary>
	/// Whether SetNextQuestInfo enabled the Go button for a playable quest; ResetStaticData
	/// restores the button from it.
	/// </summary>
	bool _isGoButtonActive;

	/// <summary>
	/// Map and compose statics captured in Awake, so ResetStaticData can undo what SelectGo and
	/// Compose write.
	/// </summary>
	SeqMap.MapType _curMapType;
	int _curAreaID;
	int _curTownID;
	long _curComposeBase;
	#endregion

	#region MonoBehaviour Methods
	/// <summary>
	/// Awake
	/// </summary>
	void Awake() {
		DebugUtils.Log("CharaInfo.Awake()", eDebugLogLevel.Verbose);
		
		_cam2d = null;
		_panelDramaSelect = null;
		// Collected before PlayTweens(false), which iterates this array, so the card starts in its
		// un-zoomed pose.
		_cardTween = _nullCharaCard.GetComponents<UITweener>();

		// Kept for PlayDrama, which passes this button to the drama selection panel.
		_btnPlayDrama = _menuButtons[(int)ButtonType.PlayDrama].GetComponent<UIButton>();

		PlayTweens( false );
		_zoomIn = false;
		_isSpMotionPlaying = false;
		_rotAngle = 0f;
		_rotDirection = 1;
		_playableQuestId = -1;

		_cardInfo = null;
		_cardTexName = string.Empty;
		_charaModel = null;
		// Two slots, matching the two weapon entries that SetCharaModel copies from
		// CreateCharacter.
		_weaponModel = new GameObject[ 2 ];
		_weaponModel[ 0 ] = null;
		_weaponModel[ 1 ] = null;
		_currentVoice = null;
		// Same length as the icon array, so SetQuestCharaIcon can walk both with one index.
		_questIconName = new string[ _questCharaIcon.Length ];

		_panelInfo.SetActive( false );
		_nullChara3d.gameObject.SetActive( false );

		_dummyCardTex = null;
		_loadedTexHiRes = null;
		_tweenColorHolo = _hologram.gameObject.GetComponent<TweenColor>();
		_isGoButtonActive = false;

		// 現在の状態退避
		_curMapType		= SeqMap._currentMapType;
		// Read once when the component wakes, before SelectGo or Compose can change these statics.
		_curAreaID		= SeqMap._currentAreaID;
		_curTownID		= SeqMap._currentTownID;
		_curComposeBase	= SeqCompose._baseCharaIdx;
	}

	/// <summary>
	/// Start
	/// </summary>
	void Start () {
		DebugUtils.Log("CharaInfo.Start()", eDebugLogLevel.Verbose);

		_hologram.gameObject.SetActive( false );
	}

	/// <summary>
	/// Update
	/// </summary>
	void Update () {
		// With no model, nothing below runs. Show destroys the model for non-character cards, so
		// those cards get neither the spin nor the hologram.
		if( _charaModel == null ) { return; }

		// スキルモーションの再生終了を監視
		if( _isSpMotionPlaying && !_charaModel.animation.IsPlaying( eCharaState.Skill.ToString() ) ) {
			// The skill clip is over, so both weapons' parent transforms go back to unit scale.
			_isSpMotionPlaying = false;
			for( int i = 0; i < _weaponModel.Length; ++i ) {
				if( _weaponModel[ i ] != null ) {
					_weaponModel[ i ].transform.parent.localScale = Vector3.one;
				}
			}
		}

		// 指スワイプによるキャラ回転
		if( 0.4f < _rotAngle ) {
			float angle = ( _rotAngle * _rotDirection );
			_nullCharaModel.Rotate( Vector3.up, angle );
			_rotAngle *= 0.9f;
			if( _rotAngle < 0.4f ) {
				_rotAngle = 0f;
			}
		}else if( 0f < _rotAngle ) {
			float angle = ( _rotAngle * _rotDirection );
			_nullCharaModel.Rotate( Vector3.up, angle );
		}

		// The hologram is only for rarity 3 and up, and not while zoomed.
		if( _rarity < 3 || _zoomIn ) { return; }
		// On the first eligible frame the hologram is switched on black with its tween off, so it
		// stays dark until movement is sensed.
		if( SystemInfo.supportsGyroscope ) {
			if( !_hologram.gameObject.activeSelf ) {
				_hologram.gameObject.SetActive( true );
				_tweenColorHolo.enabled = false;
				_hologram.color = Color.black;
			}
			if( Input.gyro.enabled && _hologram.gameObject.activeSelf ) {
				Vector3 gyroValue = Input.gyro.rotationRateUnbiased;
				// rotationRateUnbiased is in radians per second. Turning faster than 0.6 starts
				// the forward tween; while the tween is enabled it is not restarted.
				if( !_tweenColorHolo.enabled && 0.6f < gyroValue.magnitude ) {
					_tweenColorHolo.enabled = true;
					_tweenColorHolo.Play( true );
				}
			}
		}
	}
	#endregion

	#region Public Method
	/// <summary>
	/// Teardown for the owner to call. Coroutines stop first so no load writes into fields cleared
	/// here. The Destroy call below takes an argument, so it resolves to
	/// UnityEngine.Object.Destroy, not to this method.
	/// </summary>
	public void Destroy() {
		DebugUtils.Log("CharaInfo.OnDestroy()", eDebugLogLevel.Verbose);
		StopCoroutines();
		StopVoice();

		// テクスチャのUVを破棄
		_cardTex = null;
		if( _loadedTexHiRes != null ) {
			Destroy( _loadedTexHiRes );
		}
		_loadedTexHiRes = null;
		// カードTweenを破棄
		if( _cardTween != null ) {
			for( int i = 0; i < _cardTween.Length; ++i ) {
				_cardTween[ i ] = null;
			}
			_cardTween = null;
		}

		// 3Dモデルを破棄
		if( _charaModel != null ){
			_charaModel.animation.Stop();
			// DestroyImmediate removes the model in this frame, so it does not linger after
			// teardown.
			DestroyImmediate( _charaModel );
			_charaModel = null;
		}
	}
	#endregion

	#region Event Listener
	/// <summary>
	/// Gesture handlers are attached only while the component is enabled, and OnDisable detaches
	/// the same four.
	/// </summary>
	void OnEnable() {
		FingerGestures.OnFingerTap			+= CharaInfo_OnFingerTap;
		FingerGestures.OnFingerDown			+= CharaInfo_OnFingerDown;
		FingerGestures.OnFingerDragBegin	+= CharaInfo_OnFingerDragBegin;
		FingerGestures.OnFingerDragMove		+= CharaInfo_OnFingerDragMove;
	}
	void OnDisable() {
		FingerGestures.OnFingerTap			-= CharaInfo_OnFingerTap;
		FingerGestures.OnFingerDown			-= CharaInfo_OnFingerDown;
		FingerGestures.OnFingerDragBegin	-= CharaInfo_OnFingerDragBegin;
		FingerGestures.OnFingerDragMove		-= CharaInfo_OnFingerDragMove;
	}

	//表面Cardタップで拡大
	void CharaInfo_OnFingerTap(int fingerIndex, Vector2 fingerPos) {
		// Ignored while the info panel is hidden or before Initialize has set the camera.
		if( !_panelInfo.activeSelf || _cam2d == null ) return;
		DebugUtils.Log("CaraInfo.OnTap()", eDebugLogLevel.Verbose);
		bool play = false;

		// プレイ可能チェック
		if( _zoomIn ) {
			// ズームイン中なら
			_zoomIn = false;
			// Zooming out needs no hit test: any tap reverses the zoom.
			play = true;
			SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		}else{
			// タップしたオブジェクトを取得
			RaycastHit hit = UICamera.lastHit;
			string hitTag = string.Empty;
			if( hit.collider != null )
			{
				hitTag = hit.collider.gameObject.name;
			}
			if( hitTag == "Null_Card" ) {
				// カードなら
				bool play2 = true;
				if( play2 ) {
					// HiResテクスチャがあれば表示
					StartCoroutine( "LoadHiResCharaCard" );
				}
				_zoomIn = true;
				play = true;
				SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
			}else if( hitTag == "CharaIcon" ) {
				// キャラアイコンなら
				if( _charaModel != null && !_isSpMotionPlaying ) {
					// SPスキルモーション再生
					_charaModel.animation.CrossFade( eCharaState.Skill.ToString() );
					// Walk is queued behind Skill so the model walks again after the motion;
					// Update watches the Skill clip to clear _isSpMotionPlaying.
					_charaModel.animation.CrossFadeQueued( eCharaState.Walk.ToString() );
					_isSpMotionPlaying = true;

					// ボイス再生
					StopVoice();
					_currentVoice = SoundManager.GetSePlayer().PlayVoice(_spSkillVoice, Vector3.zero, 1.0f);
					// Stops any swipe spin so the skill motion plays facing the same way.
					_rotAngle = 0f;
				}
			}
		}

		// _zoomIn already holds the new state, so true plays the tweens forward and false plays
		// them back.
		if( play ) {
			// Tween再生
			PlayTweens(_zoomIn);
		}
	}

	void CharaInfo_OnFingerDown(int fingerIndex, Vector2 fingerPos) {
		// Closes the sub windows on any touch except on the objects checked below.
		if( !_panelInfo.activeSelf || _cam2d == null ) return;

		// 強化情報の場合なら終了
		if( _cardInfo != null && _cardInfo.type != CardType.Chara ) return;

		// タップしたオブジェクトを取得
		Ray ray = _cam2d.ScreenPointToRay( fingerPos );
		RaycastHit hit;
		if( Physics.Raycast( ray, out hit ) ) {
			string hitTag = hit.collider.gameObject.name;
			DebugUtils.Log( "OnFingerDown: hit = " + hitTag, eDebugLogLevel.Verbose );
			if( hitTag == "WeaponInfo" || hitTag.Contains("Ability") || hitTag.Contains("Drama") )
			{
				//詳細Windowなら終了
				return;
			}
		}

		// 各Window閉じる
		if( _subWindow.IsWindowOpen() ) {
			_subWindow.Toggle();
		}
		if( _weaponInfo.IsWindowOpen() ) {
			_weaponInfo.Toggle();
		}
		// ドラマセレクトウインドウを閉じる
		CloseDramaSelectWindow();
	}

	void CharaInfo_OnFingerDragBegin(int fingerIndex, Vector2 fingerPos, Vector2 startPos) {
		// Rotation can start only once a model is loaded.
		if( _cam2d == null || _charaModel == null ) return;

		// タップしたオブジェクトを取得
		RaycastHit hit = UICamera.lastHit;
		// Only a drag that begins on the character icon's own collider arms the spin.
		if( hit.collider != null && hit.collider == _colliderCharaIcon )
		{
			// Chara3Dの場合は回転開始
			_rotateCharacter = true;
		}
	}

	void CharaInfo_OnFingerDragMove(int fingerIndex, Vector2 fingerPos, Vector2 delta) {
		if( _cam2d == null || _charaModel == null || !_rotateCharacter ) return;

		// Only the first move event of each drag sets the spin, because the flag is cleared below;
		// an 8-unit delta starts the model at 8° per frame, then Update decays it. A rightward
		// drag turns it negatively about the up axis.
		_rotAngle = delta.magnitude;
		if( delta.x > 0f ) {
			_rotDirection = -1;
		}else{
			_rotDirection = 1;
		}
		_rotateCharacter = false;
	}
	#endregion

	#region CharaInfo_Methods
	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="cam2d">2Dカメラ</param>
	/// <param name="parent">親Object</param>
	public void Initialize( Camera cam2d, GameObject parent, SideMenuType type ) {
		// Must run before Show: the model viewport renders through this camera, and the finger
		// handlers need it.
		_cam2d = cam2d;
		_modelView.sourceCamera = _cam2d;
		_parentObj = parent;
		// The card back is loaded from Resources once and reused for every later card.
		if( _dummyCardTex == null ) {
			_dummyCardTex = Resources.Load("2D/Texture/Card/card_reverse_v00_00") as Texture2D;
		}

		// メニューボタン切り替え
		switch( type )
		{
		// Party shows every button; the back sprite is set to a fixed 60×37 scale.
		case SideMenuType.Party:
			// 全メニュー表示
			for( int i=0 ; i < _menuButtons.Length ; ++i ) {
				_menuButtons[ i ].SetActive( true );
			}
			_backBtnSprite.spriteName = "main_gui_icon_logo_13";
			_backBtnSprite.cachedTransform.localScale = new Vector3( 60f, 37f, 1f );
			break;

		// Compose keeps only Back and Map.
		case SideMenuType.Compose:
			// 戻る・マップボタン表示
			for( int i=0 ; i < _menuButtons.Length ; ++i ) {
				if( i == (int)ButtonType.Back || i == (int)ButtonType.Map ) {
					_menuButtons[ i ].SetActive( true );
				}else{
					_menuButtons[ i ].SetActive( false );
				}
			}
			_backBtnSprite.spriteName = "main_gui_icon_logo_13";
			_backBtnSprite.cachedTransform.localScale = new Vector3( 60f, 37f, 1f );
			break;

		// These screens keep only Back. Helper uses the same back sprite and scale as Party;
		// Reward and Ability switch to the other sprite sized by MakePixelPerfect.
		case SideMenuType.Reward:
		case SideMenuType.Helper:
		case SideMenuType.Ability:
			// 閉じるボタン表示
			for( int i=0 ; i < _menuButtons.Length ; ++i ) {
				if( i == (int)ButtonType.Back ) {
					_menuButtons[ i ].SetActive( true );
				}else{
					_menuButtons[ i ].SetActive( false );
				}
			}
			if( type == SideMenuType.Helper ) {
				_backBtnSprite.spriteName = "main_gui_icon_logo_13";
				_backBtnSprite.cachedTransform.localScale = new Vector3( 60f, 37f, 1f );
			} else {
				_backBtnSprite.spriteName = "main_gui_logo_ok_01";
				_backBtnSprite.MakePixelPerfect();
			}
			break;

		// Scenario keeps Back, Map and PlayDrama, with the pixel-perfect sprite. InitCharaInfo
		// later sets PlayDrama again from the episode data.
		case SideMenuType.Scenario:
			// OK MapButton DramaButton表示
			for( int i=0 ; i < _menuButtons.Length ; ++i ) {
				if( i == (int)ButtonType.Back || i == (int)ButtonType.Map || i == (int)ButtonType.PlayDrama ) {
					_menuButtons[ i ].SetActive( true );
				}else{
					_menuButtons[ i ].SetActive( false );
				}
			}
			_backBtnSprite.spriteName = "main_gui_logo_ok_01";
			_backBtnSprite.MakePixelPerfect();
			break;
		}

		// メニュータイプを退避
		_menuType = type;
	}

	/// <summary>
	/// キャラ情報表示
	/// </summary>
	/// <param name="card">カードデータ</param>
	public void Show(CardInfo card) {
		DebugUtils.Log("CharaInfo.Show( id = "+card.ID+", idx = "+card.idx+" )", eDebugLogLevel.Verbose);
		// Stops the previous card's loads so they cannot write stale results over this card.
		StopCoroutines();
		_panelInfo.SetActive( true );
		_nullChara3d.gameObject.SetActive( false );
		// 0.4 is the threshold at which Update spins without decay, giving the model a slow idle
		// turn.
		_rotAngle		= 0.4f;
		_rotDirection	= 1;
		_nullCharaModel.localRotation	= Quaternion.identity;

		_isSpMotionPlaying	= false;
		_meetVoice			= string.Empty;
		_spSkillVoice		= string.Empty;

		AssetBundleManager bundleManager = AssetBundleManager.Get();
		bool showAtOnce	= true;
		// The card data is refreshed only when the unique idx or the card ID changes. Re-showing
		// the same card keeps the loaded texture, model and texts, and shows them at once; a card
		// whose loads Hide stopped before they ended is loaded again.
		if( _cardTex.mainTexture == _dummyCardTex || ( card.type == CardType.Chara && _charaModel == null ) ) { _cardInfo = null; }
		// Data is rebuilt when idx or ID differs. Another copy of the same card (same ID, new idx)
		// keeps the texture but still checks the model and fills every text again.
		if( _cardInfo == null || card.idx != _cardInfo.idx || _cardInfo.ID != card.ID ) {
			// The texture is requested only when the card ID changes.
			if( _cardInfo == null || card.ID != _cardInfo.ID ) {
				// テクスチャロード(キャラクター以外のカードを含む)
				string bundleName	= "Bundle/Card_OrgSize";
				_cardTexName		= string.Format("cha_2d_card_{0:D5}", card.ID);
				bundleManager.LoadRequest( typeof(Texture2D), bundleName, _cardTexName );

				// ダミーカードを表示
				_cardTex.mainTexture = _dummyCardTex;
				_cardTex.MarkAsChangedLite();

				_nullCharaCard.collider.enabled = false;
				_nullCardPara.SetActive( false );

				// コルーチンスタート
				StartCoroutine( "LoadCharaCard" );
				// LoadCharaCard re-enables the card itself, so ShowCardItems is not started at the
				// end.
				showAtOnce		= false;
			}
			// 3Dモデルを作成する(キャラクター入手のみ)
			if( card.type == CardType.Chara ) {
				// The model is rebuilt when it is missing or when the character or weapon differs;
				// a new idx with the same ID and weapon keeps the current model.
				if( _charaModel == null || _cardInfo == null ||
					card.ID != _cardInfo.ID || card.weaponid != _cardInfo.weaponid ) {
					// 再生中のモデルがあれば削除
					if( _charaModel != null ) {
						_charaModel.animation.Stop();
						DestroyImmediate( _charaModel );
						_charaModel = null;
					}
					DebugUtils.Log( "LoadCharaModel: cid = " + card.ID, eDebugLogLevel.Verbose );
					// LoadCharacter issues the bundle requests; LoadCharaModel waits for them and
					// then builds the model.
					CharacterFactory.LoadCharacter( card.ID, card.weaponid );
					StartCoroutine( "LoadCharaModel" );
				}
			}else{
				// 再生中のモデルがあれば削除
				if( _charaModel != null ) {
					_charaModel.animation.Stop();
					DestroyImmediate( _charaModel );
					_charaModel = null;
				}
			}
			// Stored before InitCharaInfo or InitReinforceInfo, which read _cardInfo.
			_cardInfo = card;
			// A high-resolution texture that is no longer displayed is freed. When only idx
			// changed it may still be on the card, and then it is kept.
			if( _loadedTexHiRes != null && _cardTex.mainTexture != _loadedTexHiRes ) {
				Destroy( _loadedTexHiRes );
				_loadedTexHiRes = null;
			}

			// カードデータ取得・表示
			if( card.type == CardType.Chara ) {
				// Character cards get full details, and the other card types get the reinforcement
				// text.
				InitCharaInfo();
			}else{
				InitReinforceInfo();
			}
		}

		// 旋光演出を非表示
		_hologram.gameObject.SetActive( false );

		// Weapon evolution cards open the weapon window by themselves; SelectWeaponInfo ignores
		// taps for this type.
		if( card.type == CardType.WeaponEvolve ) {
			// 装備進化の場合は、装備情報を表示
			_weaponInfo.Toggle();
		}else if( card.type == CardType.Chara ) {
			// For card ID 42 these are "VOICE_00042_1" (PlayVoice) and "VOICE_00042_2" (skill
			// motion tap). Both are requested now so they are ready when played.
			_meetVoice   = string.Format("VOICE_{0:D5}_1", card.ID);
			_spSkillVoice = string.Format("VOICE_{0:D5}_2", card.ID);
			AssetBundleManager.Get().LoadRequest( typeof(AudioClip), "Bundle/Voice", _spSkillVoice );
			AssetBundleManager.Get().LoadRequest( typeof(AudioClip), "Bundle/Voice", _meetVoice );
		}

		// 即時表示の場合は、ここで表示
		if( showAtOnce ) {
			// The card stays untappable until ShowCardItems re-enables its collider 0.1 s later.
			_nullCharaCard.collider.enabled = false;
			StartCoroutine( "ShowCardItems" );
		}
	}

	/// <summary>
	/// キャラ情報表示
	/// </summary>
	/// <param name="card">カードデータ</param>
	/// <param name="cardTex">カードテクスチャ</param>
	public void Show(CardInfo card, Texture2D cardTex) {
		// Overload for a caller that already has the texture. Nothing waits on a card load and no
		// card back is shown, so the parameters appear at once and ShowCardItems always runs. It
		// does not reset the spin or hide the 3D node.
		DebugUtils.Log("CharaInfo.Show("+card.ID+", idx = "+card.idx+" )", eDebugLogLevel.Verbose);
		StopCoroutines();
		_panelInfo.SetActive( true );
		// With a ready texture, the parameters are shown now instead of after a load.
		_nullCardPara.SetActive( true );
		_cardTex.mainTexture	= cardTex;
		_cardTex.MarkAsChangedLite();

		_isSpMotionPlaying	= false;
		_meetVoice			= string.Empty;
		_spSkillVoice		= string.Empty;

		if( _cardInfo == null || _cardInfo.idx != card.idx || _cardInfo.ID != card.ID ) {
			// キャラクター入手の場合、3DMODELをセットアップ
			if( card.type == CardType.Chara ) {
				if( _charaModel == null || _cardInfo == null ||
					card.ID != _cardInfo.ID || card.weaponid != _cardInfo.weaponid ) {
					// 再生中のモデルがあれば削除
					if( _charaModel != null ) {
						_charaModel.animation.Stop();
						DestroyImmediate( _charaModel );
						_charaModel = null;
					}
					DebugUtils.Log( "LoadCharaModel: cid = " + card.ID, eDebugLogLevel.Verbose );
					CharacterFactory.LoadCharacter( card.ID, card.weaponid );
					StartCoroutine( "LoadCharaModel" );
				}
			}else{
				// 再生中のモデルがあれば削除
				if( _charaModel != null ) {
					_charaModel.animation.Stop();
					DestroyImmediate( _charaModel );
					_charaModel = null;
				}
			}
			_cardInfo = card;
			if( _loadedTexHiRes != null && _cardTex.mainTexture != _loadedTexHiRes ) {
				Destroy( _loadedTexHiRes );
				_loadedTexHiRes = null;
			}

			// カードデータ取得・表示
			if( card.type == CardType.Chara ) {
				InitCharaInfo();
			}else{
				InitReinforceInfo();
			}
		}

		// 旋光演出を非表示
		_hologram.gameObject.SetActive( false );

		if( card.type == CardType.WeaponEvolve ) {
			// 装備進化の場合は、装備情報を表示
			_weaponInfo.Toggle();
		}else if( card.type == CardType.Chara ) {
			_meetVoice   = string.Format("VOICE_{0:D5}_1", card.ID);
			_spSkillVoice = string.Format("VOICE_{0:D5}_2", card.ID);
			AssetBundleManager.Get().LoadRequest( typeof(AudioClip), "Bundle/Voice", _spSkillVoice );
			AssetBundleManager.Get().LoadRequest( typeof(AudioClip), "Bundle/Voice", _meetVoice );
		}
		_nullCharaCard.collider.enabled = false;
		StartCoroutine( "ShowCardItems" );
	}

	/// <summary>
	/// キャラ情報非表示
	/// </summary>
	public void Hide() {
		// Shorthand for hiding with every window closed.
		Hide( true );
	}

	/// <summary>
	/// Hide(false) shows the panel and the model again and resumes the Walk clip; the weapon and
	/// ability windows are closed only when hiding.
	/// </summary>
	public void Hide(bool hide) {
		StopCoroutines();
		StopVoice();
		_panelInfo.SetActive( !hide );
		_nullChara3d.gameObject.SetActive( !hide );

		// 各Window
		if( hide ) {
			if( _weaponInfo.IsWindowOpen() ) {
				_weaponInfo.Toggle();
			}
			if( _subWindow.IsWindowOpen() ) {
				_subWindow.Toggle();
			}
		}

		// ドラマセレクトウインドウ LastDramaBundle問題でpanel切り替えても閉じないように
		if( _panelDramaSelect != null ) {
			if( _panelDramaSelect.IsDramaPlayed() && _panelDramaSelect.IsWindowOpen() ) {
				_panelDramaSelect.Hide( hide );
			}else{
				// The drama selection is closed unless a drama was played and its window is open;
				// in that case it is only hidden or shown with the panel.
				CloseDramaSelectWindow();
			}
		}

		if( _charaModel != null ) {
			// キャラモデル
			if( hide ) {
				_charaModel.animation.Stop();
			} else {
				_charaModel.animation.CrossFade(eCharaState.Walk.ToString());
			}
			// Cleared in both cases because the skill clip has been stopped or replaced by Walk.
			_isSpMotionPlaying = false;
		}
	}

	/// <summary>
	/// 現在表示中のCardのIndex取得
	/// </summary>
	/// <returns>Cardのユニークなindex</returns>
	public long GetCardIdx() {
		// -1 when no card has been shown; Compose stores this value as the base character.
		if( _cardInfo == null ) { return -1L; }
		// A shown card must have a nonzero unique index.
		DebugUtils.Assert( _cardInfo.idx != 0L, "指定了无效的CardIndex:" + _cardInfo.idx );
		return _cardInfo.idx;
	}
	#endregion

	#region Private Methods
	/// <summary>
	/// カードTween再生
	/// </summary>
	/// <param name="forward">TRUE:正位置のTween</param>
	void PlayTweens(bool forward) {
		DebugUtils.Log("Play Tween", eDebugLogLevel.Verbose);
		// Every card tween plays in the same direction, so the parts of the card move together.
		for( int i = 0; i < _cardTween.Length; ++i ) {
			_cardTween[ i ].Play( forward );
		}
	}
	#endregion

	#region Coroutine
	/// <summary>
	/// StopCoroutine with a string stops only coroutines started with that same string, which is
	/// why every coroutine here is started by name.
	/// </summary>
	void StopCoroutines() {
		StopCoroutine( "LoadCharaCard" );
		StopCoroutine( "LoadHiResCharaCard" );
		StopCoroutine( "LoadCharaModel" );
		StopCoroutine( "ShowCardItems" );
		StopCoroutine( "SetQuestCharaIcon" );
	}

	/// <summary>
	/// カードアイテム表示
	/// </summary>
	/// <returns>IEnumerator</returns>
	IEnumerator ShowCardItems() {
		// A short delay before the card accepts taps again; then the model, if loaded, is shown
		// walking.
		yield return new WaitForSeconds(0.1f);

		_nullCharaCard.collider.enabled = true;

		if( _charaModel != null ) {
			// キャラモデル
			_nullChara3d.gameObject.SetActive( true );
			_charaModel.animation.CrossFade( eCharaState.Walk.ToString() );
			yield return null;
		}

		yield return null;
	}

	IEnumerator LoadCharaCard() {
		// テクスチャをロード待機
		AssetBundleManager	bundleManager	= AssetBundleManager.Get();
		Texture2D			tex				= null;
		// Polls each frame while the manager returns null for the requested asset name.
		while( tex == null ) {
			tex = bundleManager.GetObject( typeof(Texture2D), _cardTexName ) as Texture2D;
			yield return null;
		}

		// テクスチャ変更
		_nullCardPara.SetActive( true );
		_nullCharaCard.collider.enabled = true;
		_cardTex.mainTexture = tex;
		_cardTex.MarkAsChangedLite();

		yield return null;
	}

	IEnumerator LoadHiResCharaCard() {
		// The high-resolution texture is loaded once per card. Show destroys and clears
		// _loadedTexHiRes when another card's texture replaces it, which forces a reload.
		if(_loadedTexHiRes != null) yield break;
		// The OS progress indicator stays on until the download callback runs.
		SequenceManager.ShowOSProgressIcon( true );

		// For card ID 42 this requests "cha_2d_card_00042.scr" from "Resource/Card".
		var path	= string.Format( "cha_2d_card_{0:D5}.scr", _cardInfo.ID );
		var info	= new DeliverFileInfo( "Resource/Card", path );
		bool isLoaded = false;
		WebClient wc= null;
		DataManager.accessor.downloadFile( (_wc)=>{
			SequenceManager.ShowOSProgressIcon( false );
			// If the component was destroyed meanwhile (Unity's overloaded null check), the
			// callback touches nothing else.
			if( this == null ) { return; }
			isLoaded	= true;
			wc			= _wc;
		}, info );
		while(!isLoaded) {
			// WaitForSeconds(0) resumes on a later frame, so this waits a frame at a time for the
			// callback.
			yield return new WaitForSeconds(0f);
		}
		// On a missing response or any error the warning is logged and the card keeps its current
		// texture.
		if(wc == null || wc.getLastError() != DP_RESULT.OK) {
			DebugUtils.LogWarning("卡片文字档案:" + info.path + "未找到");
			yield break;
		}
		// The downloaded bytes pass through ServerProvider.DecodeRotData before they become an
		// image; the WebClient is disposed once they are taken.
		var tmp		= ServerProvider.DecodeRotData(wc.bytes);
		wc.Dispose();
		wc = null;

		// Created with these dimensions and this format, then LoadImage fills it from the decoded
		// bytes.
		_loadedTexHiRes			= new Texture2D(960, 640, TextureFormat.ATF_RGB_JPG, false);
		_loadedTexHiRes.LoadImage(tmp);
		_nullCardPara.SetActive(true);
		_nullCharaCard.collider.enabled = true;
		// The new texture replaces the card's current one; Show or Destroy frees it later.
		_cardTex.mainTexture		= _loadedTexHiRes;
		_cardTex.MarkAsChangedLite();
		yield return null;
	}

	IEnumerator LoadCharaModel() {
		// 3DMODELをロード待機
		AssetBundleManager bundleManager = AssetBundleManager.Get();
		// Starting at 1 makes the loop poll at least once. It then waits until the manager reports
		// no pending requests at all, not only the model's.
		int bundleNum = 1; // isLoadingフラグ分でプラス1
		while( bundleNum > 0 ) {
			bundleNum = bundleManager.GetLoadRequestNum();
			yield return null;
		}

		SetCharaModel();
		yield return null;
	}
	#endregion

	#region Private Methods
	/// <summary>
	/// キャラ3DMODELをセット
	/// </summary>
	void SetCharaModel() {
		// キャラ・武器モデル読み込み
		GameObject[] charaModels = CharacterFactory.CreateCharacter( eCharaType.PLAYER, _cardInfo.ID, _cardInfo.weaponid );
		_charaModel				= charaModels[ 0 ];
		_weaponModel[ 0 ]		= charaModels[ 1 ];
		_weaponModel[ 1 ]		= charaModels[ 2 ];
		CharacterFactory.resetMaterialValue(_charaModel);

		// 座標を合わせる
		Transform cTrans	= _charaModel.transform;
		// Attached under the node that Update spins, at its origin and unit scale.
		cTrans.parent		= _nullCharaModel;
		cTrans.localPosition= Vector3.zero;
		cTrans.localScale	= Vector3.one;
		// The model starts turned 20° about the up axis, replacing the identity rotation Show set.
		_nullCharaModel.localRotation	= Quaternion.AngleAxis( 20f, Vector3.up );

		// レイヤー変更
		int cLayer		= LayerMask.NameToLayer( "Player" );
		// The whole hierarchy moves to the "Player" layer, not just the root.
		SetLayerRecursively( _charaModel, cLayer );

		// 3Dキャラ表示
		_nullChara3d.gameObject.SetActive( true );
		_charaModel.animation.CrossFade( eCharaState.Walk.ToString() );
	}

	/// <summary>
	/// キャラ情報表示を初期化
	/// </summary>
	void InitCharaInfo() {
		//キャラ一般情報表示
		_nullCharaData.SetActive( true );
		_dragPanel.gameObject.SetActive( true );
		for( int i = 0; i < _nullDetail.Length; ++i ) {
			_nullDetail[ i ].gameObject.SetActive( true );
		}
		_nullSpCardInfo.gameObject.SetActive( false );

		charaParameter PlayerParam = DataManager.chara.get( _cardInfo.ID );
		// Character rarity decides whether Update shows the hologram.
		_rarity				= PlayerParam.rarity;

		_labelHP.text		= _cardInfo.HP.ToString();
		_labelAtk.text		= _cardInfo.ATK.ToString();
		_txtLv.text			= _cardInfo.LevelPerMaxText(true);
		_txtCost.text		= PlayerParam.cost.ToString();
		int growth			= PlayerParam.growth;
		// The growth value indexes the three sprite names directly.
		_growthLv.spriteName= _growthTypeName[ growth ];
		_growthLv.MakePixelPerfect();
		// 限界突破状態を表示
		Vector3 lScale		= _maxLimitBreak.localScale;
		// Width is 12 units per limit break: a maximum of 4 gives 48 and a current value of 2
		// gives 24.
		lScale.x			= 12f * PlayerParam.limit_break;
		_maxLimitBreak.localScale = lScale;
		lScale				= _curLimitBreak.localScale;
		lScale.x			= 12f * _cardInfo.limit_break;
		_curLimitBreak.localScale = lScale;
		// 限界突破の位置を調整、現在LB+Maxで最大12
		Vector3 lbPos	= _nullLimitBreak.localPosition;
		// Shifts the bar by the unused breaks: a maximum of 4 gives x 0; a maximum of 2 with node
		// scale 1 gives 24.
		float lbPosX	= 12f * _nullLimitBreak.localScale.x * ( 4 - PlayerParam.limit_break );
		lbPos.x			= lbPosX;
		_nullLimitBreak.localPosition	= lbPos;

		weaponParameter weapon	= DataManager.weapon.get( _cardInfo.weaponid );
		// Without weapon data the weapon texts are blanked and the rank icon falls back to element
		// 0.
		if( weapon != null ) {
			_txtWeaponName.text	= weapon.name;
			_txtWeaponNameShadow.text	= weapon.name;
			_txtWeaponType.text	= _weaponTypeName[ (int)weapon.type ];
			_weaponRank.spriteName	= _weaponRankIconName[ weapon.rank ];
		}else{
			_txtWeaponName.text	= string.Empty;
			_txtWeaponNameShadow.text	= string.Empty;
			_txtWeaponType.text	= string.Empty;
			_weaponRank.spriteName	= _weaponRankIconName[ 0 ];
		}
		// Character cards place the weapon window at y -53; weapon evolution cards use 175.
		_weaponInfo.Initialize( _cardInfo );
		Vector3 wPos		= _weaponInfo.transform.localPosition;
		wPos.y				= -53f;
		_weaponInfo.transform.localPosition	= wPos;

		//SPスキル情報取得表示
		_txtSpSkill.text		= PlayerParam.skillname;

		// スキル名に応じて長音整形
		int len			= 36;
		// Up to 10 characters get scale 36; longer names share a 360-unit width, for example 12
		// characters give 360/12 = 30 and 14 give 25 by integer division.
		if( _txtSpSkill.text.Length > 10 ) {
			len				= 360 / _txtSpSkill.text.Length;
		}
		Vector3 lsc		= _txtSpSkill.transform.localScale;
		lsc.x			= len;
		_txtSpSkill.transform.localScale	= lsc;
		// SPスキル説明文
		_txtSpSkillInfo.lineWidth	= 340;
		_txtSpSkillInfo.text		= PlayerParam.skilltext;
		string letterConvertedSkillInfo	= _txtSpSkillInfo.processedText;
		letterConvertedSkillInfo		= StringExtensions.ReProcessText( letterConvertedSkillInfo );
		if( _txtSpSkillInfo.processedText != letterConvertedSkillInfo ) {
			_txtSpSkillInfo.lineWidth	+= (int)(_txtSpSkillInfo.transform.localScale.x * 0.7f);
			_txtSpSkillInfo.text		= letterConvertedSkillInfo;
		}
		char[] delimiter = new char[] { '\r', '\n' };
		string[] lines = letterConvertedSkillInfo.Split( delimiter, StringSplitOptions.RemoveEmptyEntries );
		// Height grows by one text-line scale per extra non-empty line: 4 lines with y scale 24
		// give 95 + 72 = 167.
		float detailHeight = 95f + (_txtSpSkillInfo.transform.localScale.y * (lines.Length - 1));
		Vector3 bScale	= _detailBase[(int)DetailType.Skill].localScale;
		bScale.y		= detailHeight;
		_detailBase[(int)DetailType.Skill].localScale = bScale;

		//所持アビリティ情報取得表示
		InitAbility( PlayerParam, weapon );

		//詳細情報取得表示
		ELEMENT_TYPE mana	= Constants.GetJobMana( (JOB_TYPE)( PlayerParam.jobtype ) );
		// The mana icon follows the job's element, and the count shows the skill cost, such as
		// "x3".
		_manaIcon.spriteName = _manaIconName[ (int)mana ];
		_txtManaNum.text		= "x" + PlayerParam.skill_cost;
		// Helper cards never show the next-quest block.
		if( _menuType == SideMenuType.Helper ) {
			_nullDetail[ (int)DetailType.NextQuest ].gameObject.SetActive( false );
		} else {
			InitQuestInfo();
		}

		// プロフィール文
		_txtProfile.lineWidth	= 340;
		_txtProfile.text		= PlayerParam.profile;
		string letterConvertedProfile	= _txtProfile.processedText;
		letterConvertedProfile			= StringExtensions.ReProcessText( letterConvertedProfile );
		if( _txtProfile.processedText != letterConvertedProfile ) {
			_txtProfile.lineWidth	+= (int)(_txtProfile.transform.localScale.x * 0.7f);
			_txtProfile.text		= letterConvertedProfile;
		}
		lines			= letterConvertedProfile.Split( delimiter, StringSplitOptions.RemoveEmptyEntries );
		detailHeight	= 65f + (_txtProfile.transform.localScale.y * (lines.Length - 1));
		bScale			= _detailBase[(int)DetailType.Profile].localScale;
		bScale.y		= detailHeight;
		_detailBase[(int)DetailType.Profile].localScale = bScale;

		// 追加情報
		if( 0 < PlayerParam.illustrator.Length || 0 < PlayerParam.voice_artist.Length ) {
			_nullDetail[ (int)DetailType.ExtraInfo ].gameObject.SetActive( true );
			// イラストレーター・声優表示
			string extraInfo = "ILLUST：" + PlayerParam.illustrator;
			extraInfo += "\nCV：" + PlayerParam.voice_artist;
			_txtExtraInfo.text		= extraInfo;
		}else{
			_nullDetail[ (int)DetailType.ExtraInfo ].gameObject.SetActive( false );
		}

		// スキル情報位置初期化
		ResetListPosition();

		// ドラマ
		if( _menuType == SideMenuType.Party || _menuType == SideMenuType.Scenario ) {
			// The drama button follows the episode data; Compose is turned on again for Party
			// because InitReinforceInfo hides it for non-character cards.
			SetDramaButtonState();
			if( _menuType == SideMenuType.Party ) {
				_menuButtons[ 1 ].SetActive( true );
			}
		}
	}

	/// <summary>
	/// 強化情報を初期化
	/// </summary>
	void InitReinforceInfo() {
		//強化情報を取得,表示
		_nullSpCardInfo.gameObject.SetActive( true );
		_nullChara3d.SetActive( false );
		_nullCharaData.SetActive( false );
		_dragPanel.gameObject.SetActive( false );
		_labelHP.text		= string.Empty;
		_labelAtk.text		= string.Empty;
		for( int i = 0; i < _nullDetail.Length; ++i ) {
			if( i == (int)DetailType.Profile ) {
				_nullDetail[ i ].gameObject.SetActive( true );
			} else {
				_nullDetail[ i ].gameObject.SetActive( false );
			}
		}
		// Reinforcement cards offer neither drama nor compose.
		_menuButtons[ (int)ButtonType.PlayDrama ].SetActive( false );
		_menuButtons[ (int)ButtonType.Compose ].SetActive( false );
		Vector3 bScale	= _detailBase[ (int)DetailType.Profile ].localScale;
		string newText	= string.Empty;
		// Each card type takes its own text and rarity and sets the background height: 575 for
		// reinforcements, 310 for weapon evolution.
		if( _cardInfo.type == CardType.CharaReinforce ) {
			// キャラ強化限界突破
			charaReinParam param = DataManager.chara.getReinforce( _cardInfo.ID );
			if( param == null ) {
				DebugUtils.Log( "charaReinParam == null!! id = " + _cardInfo.ID, eDebugLogLevel.Verbose );
				// With no data the text names the missing ID, and _rarity keeps its previous
				// value.
				newText = "ID: " + _cardInfo.ID + "的，charaReinParam为NULL。";
			}else{
				newText = param.profile;
				_rarity = param.rarity;
			}
			bScale.y = 575f;
		}else if( _cardInfo.type == CardType.WeaponEvolve ) {
			// 装備進化
			weaponEvolve evol = DataManager.weapon.getEvolve( _cardInfo.ID );
			if( evol == null ) {
				DebugUtils.Log( "weaponEvolve == null!! id = " + _cardInfo.ID, eDebugLogLevel.Verbose );
				newText = "ID: " + _cardInfo.ID + "的，weaponEvolve为NULL。";
			}else{
				newText = CreateWeaponEvoCardProfile( evol );
				_rarity = evol.rarity;
			}
			bScale.y = 310f;
		}else if( _cardInfo.type == CardType.WeaponReinforce ) {
			// 装備強化
			weaponReinforce reinforce = DataManager.weapon.getReinforce( _cardInfo.ID );
			if( reinforce == null ) {
				DebugUtils.Log( "weaponReinforce == null!! id = " + _cardInfo.ID, eDebugLogLevel.Verbose );
				newText = "ID: " + _cardInfo.ID + "的，weaponReinforce为NULL。";
			}else{
				newText = reinforce.profile;
				_rarity = reinforce.rarity;
			}
			bScale.y = 575f;
		}
		_txtSpCardInfo.text	= newText;
		_spCardInfoBase.localScale	= bScale;

		// Weapon evolution moves the text block down and shows the weapon window above it; the
		// other types place the text block near the top.
		if( _cardInfo.type == CardType.WeaponEvolve ) {
			// 武器進化インフォ
			_nullSpCardInfo.localPosition	= new Vector3( -42f, 5, 0 );
			_weaponInfo.Initialize( _cardInfo );
			Vector3 wPos		= _weaponInfo.transform.localPosition;
			wPos.y				= 175f;
			_weaponInfo.transform.localPosition	= wPos;
		}else{
			_nullSpCardInfo.localPosition	= new Vector3( -42f, 275f, 0 );
		}
	}

	/// <summary>
	/// 装備進化カードのプロフィール生成
	/// </summary>
	/// <param name="evo"></param>
	/// <returns></returns>
	string CreateWeaponEvoCardProfile( weaponEvolve evo ) {
		// Built from the evolution's destination weapon. [RRGGBB] … [-] are NGUI colour tags, so
		// the condition lines appear in colour.
		weaponParameter dstWeapon = DataManager.weapon.get( evo.evol_dst );
		string profile	= _weaponRankName[ dstWeapon.rank ] + "等级武器\n";

		profile			+= "「" + dstWeapon.name + "」 \n\n";

		//　進化条件を表示
		profile			+= "[DDDD00]【进化条件】\n";
		// The rank letter comes from rank_limit, for example 3 gives "A", and the weapon type word
		// from the destination weapon.
		profile			+= "　　" + _weaponRankName[ evo.rank_limit ] + "等级以上　" + _weaponTypeName[ (int)dstWeapon.type ] + "类型[-]";
		// The character list is added only when usable has entries; IDs with no character data are
		// skipped.
		if( evo.usable != null && evo.usable.Length > 0 ) {
			profile			+= "\n[99FF00]【角色条件】";
			charaParameter chara = null;
			for( int i=0 ; i < evo.usable.Length ; ++i ) {
				chara = DataManager.chara.get( evo.usable[ i ] );
				if( chara != null ) {
					profile	+= "\n·" + chara.name;
				}
			}
			profile			+= "[-]";
		}

		return profile;
	}

	/// <summary>
	/// 下記UI;List位置修正した
	/// </summary>
	void ResetListPosition() {
		// After the table is laid out, the panel moves by minus its own position, back to its
		// origin: a panel at y -120 moves by +120, showing the top of the list.
		_infoTable.Reposition();
		_dragPanel.DisableSpring();
		Vector3 pos			= _dragPanel.transform.localPosition;
		pos					*= -1f;
		_dragPanel.MoveRelative( pos );
		// A collider is fitted to the table, and its center is set to z -1.
		NGUITools.AddWidgetCollider( _infoTable.gameObject );
		BoxCollider bCol	= _infoTable.collider as BoxCollider;
		Vector3 col			= bCol.center;
		col.z				= -1f;
		bCol.center			= col;
	}

	/// <summary>
	/// アビリティ情報初期化
	/// </summary>
	/// <param name="chara">キャラパラメータ</param>
	void InitAbility( charaParameter chara, weaponParameter weapon ) {

		// The card's skillid lists the abilities it owns; the character's skillid lists the slots
		// to display.
		int[] SkillIdList = _cardInfo.skillid;
		int[] slots = chara.skillid;
		UILabel[] lbl;
		skillParameter skill = null;

		// アビリティ
		int btnIdx				= 0;
		bool IsHaveSkill		= false;
		Color col				= Color.white;
		string objectName		= string.Empty;
		// Slots start at 1. Empty slots (≤0) and unknown skills do not take a button, and the loop
		// stops once every icon is used.
		for( int i = 1; i < slots.Length; ++i ) {
			// アビリティアイコン確認、4番目以降は破棄
			if( btnIdx >= _abilityIcon.Length ) {
				break;
			}
			DebugUtils.Log( "Ability #" + i + " = " + slots[ i ], eDebugLogLevel.Verbose );

			if( slots[ i ] <= 0 ) {
				continue;
			}

			// スキル情報取得
			skill	= DataManager.skill.get( slots[i] );
			if( skill == null ) {
				DebugUtils.Log( "Skill is NULL!! id = " + slots[ i ], eDebugLogLevel.Verbose );
				continue;
			}

			_nullAbilityItem[ btnIdx ].SetActive( true );
			lbl = _nullAbilityItem[ btnIdx ].GetComponentsInChildren<UILabel>(true);
			col					= Color.white;
			// アビリティが付属していたら
			IsHaveSkill			= false;
			// An ability counts as owned when its ID appears anywhere in the card's list.
			if( SkillIdList != null ) {
				for( int j = 0; j < SkillIdList.Length; ++j ) {
					if( SkillIdList[j] == slots[i] ) {
						IsHaveSkill = true;
						break;
					}
				}
			}

			// アビリティ表示UI設定
			objectName			= i + "_";
			objectName			+= string.Format("Ability_{0:D4}_", skill.skillid);
			if( IsHaveSkill ) {
				_abilityIcon[ btnIdx ].spriteName = "main_gui_but_ability_01";
				objectName		+= "T";
			}else{
				_abilityIcon[ btnIdx ].spriteName = "main_gui_but_ability_00";
				col				= _disableColTxt;
				objectName		+= "F";
			}
			_abilityIcon[ btnIdx ].MakePixelPerfect();
			_abilityIcon[ btnIdx ].transform.parent.name	= objectName;
			// ドラマ,装備画面の場合はインタラクど無効に
			if( !IsHaveSkill && _menuType == SideMenuType.Helper ) {
				_abilityIcon[ btnIdx ].transform.parent.collider.enabled = false;
			}else{
				_abilityIcon[ btnIdx ].transform.parent.collider.enabled = true;
			}
			// アビリティ名画像表示
			for( int j = 0; j < lbl.Length; ++j ) {
				if( lbl[ j ] == null ) {
					DebugUtils.Log( "txtName[" + j + "] == null", eDebugLogLevel.Verbose );
					continue;
				}
				lbl[ j ].text		= skill.name;
				// ディテール
				if( lbl[ j ].name == "Detail" ) {
					lbl[ j ].color		= col;
				}
			}
			++btnIdx;
		}

		// スロットの空欄を表示しておく
		for( int i = btnIdx; i < _abilityIcon.Length; ++i ) {
			_abilityIcon[ i ].spriteName = "main_gui_but_ability_02";
			_abilityIcon[ i ].MakePixelPerfect();
			_nullAbilityItem[i].SetActive(false);
			_abilityIcon[ i ].transform.parent.collider.enabled = false;
		}

		// 武器アビリティ
		if( weapon != null ) {
			skill	= DataManager.skill.get( weapon.skill );
		}else{
			skill	= null;
		}
		// The weapon ability counts only when skill data exists and the weapon's skill ID is
		// positive.
		if( skill != null && weapon.skill > 0 ) {
			IsHaveSkill	= true;
			_weaponAbilityIcon.spriteName	= "main_gui_but_ability_01";
			_weaponAbilityIcon.color		= Color.white;
			col		= Color.white;
			// Weapon abilities always use slot prefix 3. With no skill data the name is
			// "3_Ability_F", whose middle part is not a number, so SelectAbility just closes the
			// sub window.
			objectName	= string.Format("3_Ability_{0:D4}_T", skill.skillid);
		}else{
			IsHaveSkill	= false;
			_weaponAbilityIcon.spriteName	= "main_gui_but_ability_00";
			_weaponAbilityIcon.color		= _disableColIcon;
			col			= _disableColTxt;
			if( skill != null ) {
				objectName	= string.Format("3_Ability_{0:D4}_F", skill.skillid);
			}else{
				objectName	= "3_Ability_" + "F";
			}
		}
		_weaponAbilityIcon.transform.parent.name = objectName;
		// The weapon ability is tappable only when it counts.
		_weaponAbilityIcon.transform.parent.collider.enabled = IsHaveSkill;
		// All labels show the name or the placeholder; only the label at index 0 takes the colour.
		for( int j = 0; j < _weaponAbilityName.Length; ++j ) {
			if( IsHaveSkill ) {
				_weaponAbilityName[ j ].text = skill.name;
			}else{
				_weaponAbilityName[ j ].text = "Weapon\nAbility";
			}
			if( j == ( int )DetailType.Skill ) {
				_weaponAbilityName[ j ].color = col;
			}
		}
	}

	/// <summary>
	/// クエスト情報初期化
	/// </summary>
	void InitQuestInfo() {

		// 次のクエストを取得
		bool find			= false;
		_playableQuestId	= -1;
		// Searches the character's episodes in order for the first quest not yet cleared. If that
		// quest has no progress digest, the search goes on with the next episode.
		EpisodeInfo[] episodes	= DataManager.episode.getCharaEpisode( _cardInfo.ID );
		if( episodes != null ) {
			int[] questIdList;
			bool enable;
			foreach( EpisodeInfo episode in episodes ) {
				questIdList	= episode.quest;
				if( questIdList == null ) { continue; }
				for( int i=0 ; i < questIdList.Length ; ++i ) {
					enable	= DataManager.quest.isCleared( questIdList[i] );
					if( !enable ) {
						QuestDigest digest = DataManager.quest.getDigestProgress(questIdList[i]);
						if(digest == null) break;
						SetNextQuestInfo(digest);
						find = true;
						break;
					}
				}
				if( find ) { break; }
			}
		}

		// 未発見だったら
		if( !find ) {
			// With no uncleared quest found, the next-quest block is hidden.
			_nullDetail[ (int)DetailType.NextQuest ].gameObject.SetActive( false );
		}
	}

	/// <summary>
	/// 次クエスト情報を表示
	/// </summary>
	/// <param name="quest">クエストの登録情報</param>
	void SetNextQuestInfo( QuestDigest quest ) {
		// クエストあり
		_nullDetail[ (int)DetailType.NextQuest ].gameObject.SetActive( true );
		_questName.text				= quest.name;

		// スキル名に応じて長音整形
		int len		= 34;
		// Up to 9 characters get scale 34; longer names share 306 units, for example 12 characters
		// give 25.
		if( _questName.text.Length > 9 ) {
			len			= 306 / _questName.text.Length;
		}
		Vector3 lsc = _questName.transform.localScale;
		lsc.x		= len;
		_questName.transform.localScale	= lsc;

		// リスト内の縦の長さを計算
		float detailHeight	= 65f + 30f;

		// GoButton
		_isGoButtonActive = false;
		// True when the Go button is shown (Party, Compose or Scenario outside the tutorial); only
		// then is its state updated below.
		bool blockGo = false;
		if(SequenceManager.IsTutorial()) {
			_goQuestBtn.gameObject.SetActive(false);
		} else if( _menuType == SideMenuType.Party || _menuType == SideMenuType.Compose || _menuType == SideMenuType.Scenario ) {
			_goQuestBtn.gameObject.SetActive( true );
			blockGo = true;
		} else {
			_goQuestBtn.gameObject.SetActive( false );
		}

		// クエスト挑戦可能かチェック
		daAreaInfo area = DataManager.map.getAreaInfo( quest.area_id );
		daPlaceInfo place = area.getPlace( quest.place_id );
		// The quest's place counts as reached when its area is not capped and the place is
		// enabled; isPlayable is asked only then.
		bool isTransfered = !area.isCapped && place.enable;
		bool isPlayable = false;
		if( isTransfered ) {
			isPlayable = DataManager.quest.isPlayable( quest.quest_id );
		}

		// A playable quest shows its place name and becomes the Go target.
		if( isPlayable ) {
			// クエスト発見,プレイ可能,出現は不明
			_nullCharaIcon.SetActive( false );
			_questInfo.text			= "场所：" + place.name;
			_playableQuestId		= quest.quest_id;
			if( blockGo ) {
				_goQuestBtn.gameObject.collider.enabled	= true;
				_goQuestBtn.UpdateColor( true, true );
				_isGoButtonActive = true;
			}
		}else{

			// クエスト条件を取得
			QuestDigestFlag cond = quest.flag;
			string str			= "【任务条件】\n";
			string brk			= string.Empty;
			if( !isTransfered ) {
				str				+= brk + "◆「" + place.name + "」到达";
				brk				= "\n";
			}
			// CLEARすべきクエスト
			if( cond.quest != null ) {
				foreach( QDFlagQuest questCond in cond.quest ) {
					if( questCond.type == 2 ) {
						// ストーリークリアフラグの場合
						EpisodeDesc episodeDesc = DataManager.episode.getEpisodeDesc( questCond.qid );
						str			+= brk + "◆ 主线故事\n";
						str			+= " 　" + episodeDesc.name + "通关「第" + episodeDesc.step + "话」";
					}else if( questCond.type == 0 ) {
						// キャラクタークリアフラグの場合
						EpisodeDesc episodeDesc = DataManager.episode.getEpisodeDesc( questCond.qid );
						QuestDigest digest = DataManager.quest.findDigest( questCond.qid );
						if( episodeDesc.id == _cardInfo.ID ) {
							str		+= brk + "◆ " + episodeDesc.name + "\n";
						}else{
							charaParameter charaParam = DataManager.chara.get( episodeDesc.id );
							str		+= brk + "◆ " + episodeDesc.name + " / " + charaParam.name + "\n";
						}
						str			+= " 　「" + digest.name + "」已经通关";
					}else if( questCond.type == 1 ) {
						// イベントクリアフラグの場合
						var episodeDesc = DataManager.episode.getEpisodeDesc( questCond.qid );
						QuestDigest digest = DataManager.quest.findDigest( questCond.qid );
						str			+= brk + "◆ 锁链故事\n";
						str			+= " 　" + episodeDesc.name + "\n";
						str			+= " 　「" + digest.name + "」已经通关";
					}else{
						// クエストクリアフラグの場合
						QuestDigest digest = DataManager.quest.findDigest( questCond.qid );
						str			+= brk + "◆ 任务\n";
						str			+= " 　「" + digest.name + "」已经通关";
					}
					brk				= "\n";
				}
			}

			// キャラが 仲間になっていること
			int charaCondCount	= 0;
			int[] chara = new int[ 2 ];
			if( cond.chara != null ) {
				foreach( QDFlagChara charaCond in cond.chara ) {
					if( charaCond.cid == _cardInfo.ID ) {
						if( charaCond.lv > 1 ) {
							str		+= brk + "◆ 所需要Lv：" + charaCond.lv;
						}
					}else{
						if( charaCondCount < 2 ) {
							chara[ charaCondCount ] = charaCond.cid;
							charaCondCount++;
						}
					}
				}
			}
			_questInfo.text			= str;
			// Splitting the wrapped text counts the lines on screen, and each line past the first
			// adds one y scale to the height.
			int lines	= _questInfo.processedText.Split( new char[]{ '\n' } ).Length;
			float bgHeight				= _questInfo.transform.localScale.y * (lines - 1);
			detailHeight				+= bgHeight;

			if( charaCondCount == 0 ) {
				_nullCharaIcon.SetActive( false );
			}else{
				_nullCharaIcon.SetActive( true );
				AssetBundleManager bundleManager	= AssetBundleManager.Get();

				const string bundleName		= "Bundle/Card_Icon";
				// Every icon is hidden first. An icon that already shows the named texture is
				// re-enabled and its name cleared so the coroutine skips it; otherwise a load is
				// requested. Characters the player does not own are tinted grey.
				for( int i=0 ; i < _questCharaIcon.Length ; ++i ) {
					_questCharaIcon[ i ].enabled= false;
					if( i < charaCondCount ) {
						_questIconName[ i ]		= string.Format("cha_2d_icon_{0:D5}", chara[ i ]);
						if( _questCharaIcon[ i ].mainTexture != null && _questCharaIcon[ i ].mainTexture.name == _questIconName[ i ] )
						{
							_questCharaIcon[i].enabled=true;
							_questIconName[i] = string.Empty;
						}else{
							bundleManager.LoadRequest( typeof(Texture2D), bundleName, _questIconName[ i ] );
						}
						if( DataManager.user.player.IsOwnedCard( chara[ i ] ) ) {
							_questCharaIcon[ i ].color = Color.white;
						}else{
							_questCharaIcon[ i ].color = Color.gray;
						}
					}else{
						_questIconName[ i ]		= string.Empty;
					}
				}
				StartCoroutine( "SetQuestCharaIcon" );

				// 条件CharaのY座標を調整
				Vector3 pos				= _nullCharaIcon.transform.localPosition;
				pos.y					= -detailHeight - 15f;
				_nullCharaIcon.transform.localPosition = pos;
				detailHeight			+= 125f;
			}

			// GoButton
			if( blockGo ) {
				_goQuestBtn.isEnabled	= false;
				_goQuestBtn.UpdateColor( false, true );
			}
		}

		// リスト内の縦の長さを調整
		Vector3 bScale						= _detailBase[ (int)DetailType.NextQuest ].localScale;
		// Final height: 95 plus the extra lines, plus 125 when the icon row is shown.
		bScale.y							= detailHeight;
		_detailBase[ (int)DetailType.NextQuest ].localScale = bScale;
	}

	/// <summary>
	/// 条件に必要なキャラアイコンをロード
	/// </summary>
	/// <returns></returns>
	IEnumerator SetQuestCharaIcon() {
		// テクスチャをロード待機
		AssetBundleManager bundleManager	= AssetBundleManager.Get();
		Texture2D icon						= null;
		for( int i=0 ; i < _questIconName.Length ; ++i ) {
			// Empty names (no condition, or already shown) are skipped; each remaining icon is
			// awaited in slot order.
			if( _questIconName[ i ].Length == 0 ) { continue; }
			icon			= null;
			while( icon == null ) {
				icon		= bundleManager.GetObject( typeof(Texture2D), _questIconName[ i ] ) as Texture2D;
				yield return null;
			}

			// テクスチャ変更
			_questCharaIcon[ i ].mainTexture	= icon;
			_questCharaIcon[ i ].enabled		= true;

			yield return null;
		}
		yield return null;
	}

	/// <summary>
	/// 武器詳細表示
	/// </summary>
	void SelectWeaponInfo() {
		// Weapon evolution cards already opened this window in Show, so taps are ignored for them.
		if( _cardInfo != null && _cardInfo.type == CardType.WeaponEvolve ) { return; }
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		_weaponInfo.Toggle();
		if( _subWindow.IsWindowOpen() ) {
			_subWindow.Toggle();
		}

		// ドラマセレクトウインドウを閉じる
		CloseDramaSelectWindow();
	}

	/// <summary>
	/// アビリティ詳細表示
	/// </summary>
	void SelectAbility( GameObject obj ){
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		// Reads the name InitAbility assigned: "2_Ability_0057_T" gives active "T", then skill 57,
		// then slot index 2.
		string objname = obj.name;
		int lastSplit  = objname.LastIndexOf('_');
		string active  = objname.Substring(lastSplit+1);
		objname        = objname.Substring(0,lastSplit);

		lastSplit      = objname.LastIndexOf('_');
		string skillId = objname.Substring(lastSplit+1);
		
		int skill      = 0;
		if(!int.TryParse(skillId, out skill)){
			DebugUtils.Log("Invalid Object Name! = " + obj.name + ", id = " + skillId, eDebugLogLevel.Verbose);
			if( _subWindow.IsWindowOpen() ) {
				_subWindow.Toggle();
			}
			return;
		}
		
		string indexStr = objname.Substring( 0, objname.IndexOf('_') );
		int index       = 1;
		// A name whose slot part is not a number also closes the sub window and stops.
		if(!int.TryParse(indexStr, out index)){
			DebugUtils.Log("Invalid Object Name! = " + obj.name + "idx = " + indexStr, eDebugLogLevel.Verbose );
			if( _subWindow.IsWindowOpen() ) {
				_subWindow.Toggle();
			}
			return;
		}

		DebugUtils.Log( "SelectedAbility: idx = " + index + ", id = " + skill + ", active = " + active, eDebugLogLevel.Verbose );
		bool open = false;
		QuestDigest appendQuest = null;
		// Owned abilities open their details. Unowned ones outside Helper look for an append-skill
		// quest whose slot index matches, to pass to the sub window.
		if( active == "T" ) {
			open	= true;
		}else if( _menuType != SideMenuType.Helper ) {
			QuestDigest[] digestAppend = DataManager.quest.findAppendSkill( _cardInfo.ID );
			if( digestAppend != null ) {
				for( int i = 0; i < digestAppend.Length; ++i ) {
					DebugUtils.Log( "SkillIdx = " + index + ", Append_Skill_Idx = " + digestAppend[i].append_skill.idx, eDebugLogLevel.Verbose );
					if( digestAppend[i].append_skill.idx == index ) {
						appendQuest	= digestAppend[i];
						break;
					}
				}
			}
		}

		// 開いてたら、一緒だったら閉じる、違ったら再度開く
		int currentSkillID = _subWindow.GetCurrentSkillID();
		_subWindow.InitAbilityDetail( DataManager.skill.get( skill ), appendQuest, open );
		if( _subWindow.IsWindowOpen() ) {
			if( currentSkillID == skill ) {
				_subWindow.Toggle();
			}
		}else{
			_subWindow.Toggle();
		}
		// 武器詳細を閉じておく
		if( _weaponInfo.IsWindowOpen() ) {
			_weaponInfo.Toggle();
		}
		// ドラマセレクトウインドウを閉じる
		CloseDramaSelectWindow();
	}

	/// <summary>
	/// レイヤー変更(再帰対応)
	/// </summary>
	/// <param name="obj">対象Object</param>
	/// <param name="layer">変更するレイヤー</param>
	void SetLayerRecursively( GameObject obj, int layer ) {
		// The root, every child and every grandchild get the same layer.
		obj.layer = layer;
		Transform myTrans = obj.transform;
		Transform child = null;
		for( int i = 0, n = myTrans.childCount; i < n; ++i ) {
			child = myTrans.GetChild( i );
			child.gameObject.layer = layer;
			if( 0 < child.childCount ) {
				SetLayerRecursively( child.gameObject, layer );
			}
		}
	}

	/// <summary>
	/// ドラマボタンの有効を設定
	/// </summary>
	void SetDramaButtonState() {
		// ドラマ可能かをチェック
		EpisodeInfo[] episodeList = DataManager.episode.getCharaEpisode( _cardInfo.ID );
		// The drama button appears only when the character has at least one episode.
		if( episodeList == null || episodeList.Length == 0 ) {
			_menuButtons[ (int)ButtonType.PlayDrama ].SetActive( false );
		}else{
			_menuButtons[ (int)ButtonType.PlayDrama ].SetActive( true );
		}
	}

	/// <summary>
	/// SE停止
	/// </summary>
	public void StopVoice() {
		// The voice's GameObject is destroyed along with the stopped clip.
		if( _currentVoice != null ) {
			// SE停止
			_currentVoice.Stop();
			Destroy( _currentVoice.gameObject );
			_currentVoice = null;
		}
	}
	#endregion

	#region Button_Push_Event
	/// <summary>
	/// クエスト直線
	/// </summary>
	void SelectGo() {
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		_goQuestBtn.isEnabled				= false;	// 連打防止
		_parentObj.SendMessage( "OnClickGo", SendMessageOptions.DontRequireReceiver );

		// Without quest data the parent has still been told, but the map statics stay unchanged.
		QuestDigest quest	= DataManager.quest.findDigest( _playableQuestId );
		if( quest == null ) { return; }
		// Opens the map at the quest's town and writes prefs keyed by area, for example area 5 and
		// place 12 give "LastFrom5" = 12 and "LastTo5" = -1.
		SeqMap._currentMapType	= SeqMap.MapType.Town;
		SeqMap._currentAreaID	= quest.area_id;
		SeqMap._currentTownID	= quest.place_id;
		PlayerPrefs.SetInt("LastFrom"+quest.area_id.ToString(),quest.place_id);
		PlayerPrefs.SetInt("LastTo"+quest.area_id.ToString(),-1);
	}

	public void ResetStaticData() {
		// Puts back the map and compose statics from Awake, rewrites the same prefs keys for that
		// area, and sets the Go button as SetNextQuestInfo last left it.
		SeqMap._currentMapType  = _curMapType;
		SeqMap._currentAreaID   = _curAreaID;
		SeqMap._currentTownID   = _curTownID;
		PlayerPrefs.SetInt("LastFrom"+_curAreaID.ToString(),_curTownID);
		PlayerPrefs.SetInt("LastTo"+_curAreaID.ToString(),-1);

		SeqCompose._baseCharaIdx= _curComposeBase;
		_goQuestBtn.isEnabled	= _isGoButtonActive;
	}

	void PlayVoice()
	{
		// Any earlier voice is stopped before the greeting plays.
		StopVoice();
		_currentVoice = SoundManager.GetSePlayer().PlayVoice(_meetVoice, Vector3.zero, 1.0f);
	}

	/// <summary>
	/// カードを閉じる
	/// </summary>
	void Back() {
		StopVoice();
		SequenceManager.ShowOSProgressIcon( false );
		// Party and Compose play the cancel sound; the other screens play the touch sound.
		if( _menuType == SideMenuType.Compose || _menuType == SideMenuType.Party ) {
			SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
		}else{
			SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		}
		// Reward and Ability tell the parent at once; the other screens fade out first, then close
		// the drama window, hide the card and tell the parent.
		if( _menuType == SideMenuType.Reward || _menuType == SideMenuType.Ability ) {
			_parentObj.SendMessage( "OnClickExit", SendMessageOptions.DontRequireReceiver );
		}else{
			SequenceManager.StartTransition( TransitionType.Fade, delegate() {
				CloseDramaSelectWindow();
				Hide();
				_parentObj.SendMessage( "OnClickExit", SendMessageOptions.DontRequireReceiver );
			});
		}
	}

	/// <summary>
	/// マップを開く
	/// </summary>
	void Map() {
		// The voice stops before the parent opens the map.
		StopVoice();
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		_parentObj.SendMessage( "OnClickMap", SendMessageOptions.DontRequireReceiver );
	}

	/// <summary>
	/// ドラマ再生
	/// </summary>
	void PlayDrama() {
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		StopVoice();
		// 武器情報が開いていたら閉じる
		if( _weaponInfo.IsWindowOpen() ) {
			_weaponInfo.Toggle();
		}
		// 能力情報が開いていたら閉じる
		if( _subWindow.IsWindowOpen() ) {
			_subWindow.Toggle();
		}

		// ドラマ選択Windowを表示
		if( _panelDramaSelect == null ) {
			GameObject obj = NGUITools.AddChild( _nullDramaSelect, (GameObject)Resources.Load("2D/Prefab/Party/Panel_PlayDrama") );
			_panelDramaSelect = obj.GetComponent<PanelDramaSelect>();
		}
		_panelDramaSelect.Initialize( _parentObj, _cardInfo.ID, _btnPlayDrama );
		_panelDramaSelect.BringIn();
	}

	/// <summary>
	/// ドラマ選択windowを閉じる
	/// </summary>
	void CloseDramaSelectWindow() {
		// Dismisses the drama panel only when it exists and is open.
		if( _panelDramaSelect != null && _panelDramaSelect.IsWindowOpen() ) {
			_panelDramaSelect.Dismiss();
		}
	}

	/// <summary>
	/// 合成画面へ
	/// </summary>
	void Compose() {
		StopVoice();
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		// The shown card's unique index becomes the compose base; it is -1 if no card is shown.
		SeqCompose._baseCharaIdx	= GetCardIdx();
		_parentObj.SendMessage( "OnClickCompose", SendMessageOptions.DontRequireReceiver );
	}

	/// <summary>
	/// 旋光演出Tween終了時に呼ばれる
	/// </summary>
	void HoloTweenEnd() {
		// After the forward pass the tween plays back; after the backward pass it is disabled, so
		// Update can start it again on the next movement.
		if( _tweenColorHolo.direction == AnimationOrTween.Direction.Forward ) {
			_tweenColorHolo.Play( false );
		}else{
			_tweenColorHolo.enabled = false;
		}
	}
	#endregion
}
