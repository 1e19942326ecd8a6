/*
 * Shows the selected character's SP skill panel: face icon, skill name, mana icon and cost, and
 * the SP skill button. BringPanelIn copies the character data into a SelectInfo snapshot and
 * slides the panel in with the tween. Each frame, Update dismisses the panel when the character is
 * dead, inactive or switching; otherwise it enables the skill button only while PanelManaGage
 * holds enough mana of the required element. DismissPanel slides the panel out, clears the mana
 * highlights and resets the snapshot, and PanelManaGage reads the getters to highlight mana again
 * after sorting.
 */
using UnityEngine;
using System.Collections;

public class PanelCharaInfo : MonoBehaviour
{
	/// <summary>
	/// Snapshot of the shown character; Init resets it to no character, skill -1, element MAX and
	/// cost 0.
	/// </summary>
	private struct SelectInfo
	{
		public CharaBehavior	_behavior;
		public int				_spSkillID;
		public int				_requiredManaNum;
		public string			_skillName;
        public ELEMENT_TYPE		_requiredMana;

		public void Init()
		{
			_behavior		= null;
			_spSkillID		= -1;
			_requiredManaNum= 0;
			_requiredMana	= ELEMENT_TYPE.MAX;
			_skillName		= string.Empty;
		}

	};

	public UITweener		_tween;
	public UITexture		_charaIcon;
	public UISprite			_manaIcon;
	public UILabel			_manaNumLabel;
	public UILabel			_skillName;
	public UIButton			_nullSkillButton;
	public UISprite			_skillBtnSprite;
	public GameObject		_skillBtnEffect;

	/// <summary>
	/// Because this is a struct field, Init and the assignments in SetCharaInfo change it in place.
	/// </summary>
	private SelectInfo		_currentChara;
	private bool			_isPanelIn;

	private Texture2D		_loadedTex		= null;

	private PlayerManager		_playerManager		= null;
	private InterfaceManager	_interfaceManager	= null;

	// SP Mana
	private readonly string[]	_manaIconName = {
		"btl_gui_jem_blue_03",
		"btl_gui_jem_green_03",
		"btl_gui_jem_purple_03",
		"btl_gui_jem_red_03",
		"btl_gui_jem_yellow_03",
	};

	/// <summary>
	/// The skill name keeps _fontScale while it is up to _defWordNum wide (relativeSize.x) and
	/// shrinks in proportion beyond that.
	/// </summary>
	public float _defWordNum = 8.0f;
	public float _fontScale = 32.0f;
	
	//-------------------------------------------------------------
	void Awake()
	{
		_skillName.text = string.Empty;
		_currentChara.Init();	// 念のため初期化

		// Playing the tween backwards leaves the panel on its hidden side at start.
		_tween.Play( false );

		_isPanelIn = false;
	}

	//-------------------------------------------------------------
	void Start()
	{
		_playerManager 		= PlayerManager.Get();
		_interfaceManager	= InterfaceManager.Get();
	}

	//-------------------------------------------------------------
	void Update()
	{
		CharaBehavior	chara = _currentChara._behavior;

		// パネル出し入れを制御している右腕が、
		// 不在、或いは生存していない、活動停止、SWITCH処理中 は、強制退場
		if( chara == null || !_isPanelIn ){
			return;
		}
		if( chara == null || !chara.IsAlive() || !chara._isActive ||
			_playerManager.IsSwitch( chara ) )
		{
			DismissPanel();

			return;
		}

		// SP Skill Check
		CheckSpSkillActiveState( false );

		_skillBtnEffect.SetActive( _nullSkillButton.isEnabled );
	}

	//---------------------------------------------------
	void OnDestroy()
	{
	}

	//---------------------------------------------------
	// 現在のキャラを返す（CharaBehavior）
	//---------------------------------------------------
	public CharaBehavior	GetCurrentChara()
	{
		return _currentChara._behavior;
	}


	public int	GetCurrentSpSkillID()
	{
		return _currentChara._spSkillID;
	}

	public ELEMENT_TYPE	GetSpSkillMana()
	{
		return _currentChara._requiredMana;
	}
	public int		GetSpSkillManaNum()
	{
		return _currentChara._requiredManaNum;
	}

	//---------------------------------------------------
	// パネルを呼び出す
	//---------------------------------------------------
	public void		BringPanelIn( CharaBehavior chara )
	{
		// Ignores null and switching characters. A second call while the panel is in updates its
		// contents without replaying the tween.
		if( chara == null ){
			return;
		}

		// Player Switch中は処理しない
		if( _playerManager.IsSwitch( chara ) ){
			return;
		}

		// The face icon loads in a coroutine keyed by the character's cid, so it may appear a few
		// frames later.
		StartCoroutine( "SetCharacterIcon", chara._param.cid );

		// Info の表示
		SetCharaInfo( chara );

		// PanelIn! Tween再生
		if( !_isPanelIn ){
			_tween.Play( true );
			_isPanelIn = true;
		}
		//--------------------------------------
		// SP スキルボタンの状態確認
		//--------------------------------------
		CheckSpSkillActiveState( true );
	}

	//---------------------------------------------------
	// パネルを消す
	//---------------------------------------------------
	public void		DismissPanel()
	{
		if( _isPanelIn ){
			_tween.Play( false );
			_isPanelIn = false;
		}
		// Mana のアクティブ状態を消す
		_interfaceManager.GetManaGagePanel().ClearActiveEffect();
		// キャラをnullに
		_currentChara.Init();
	}

	//---------------------------------------------------
	// パネル出現中かどうかを調べる
	//---------------------------------------------------
	public bool		IsPanelIn()
	{
		return _isPanelIn;
	}

	//---------------------------------------------------
	// SPスキルボタンが有効状態にあるか
	//---------------------------------------------------
	private bool CheckSpSkillActiveState( bool forceCheck )
	{
		// Returns whether the SP skill can be used now. Enough mana and enabled SP input are both
		// needed, and helpers qualify only if they are friends. To avoid highlighting mana every
		// frame, the button and highlights change only on a transition unless forceCheck is set.
		if( !forceCheck ){
			if( !_interfaceManager.IsEnableInputSPButton() ){
				return false;
			}
		}

		PanelManaGage	manaGage = _interfaceManager.GetManaGagePanel();
		if( manaGage.IsExistEnoughMana( _currentChara._requiredMana,
										_currentChara._requiredManaNum )
		&&  _interfaceManager.IsEnableInputSPButton() )
		{
			// Helper の時は配置中か、自身が FriendHelper である時だけ
			if( !_currentChara._behavior._param.isHelper ||
					_currentChara._behavior._param.isFriend )
			{
				// Mana がない時の検索は毎F行う必要が無いので、
				// 前回が無効かどうかを検査
				if( forceCheck || !_nullSkillButton.isEnabled ){
					_nullSkillButton.isEnabled = true;
					manaGage.SetActiveEffect( _currentChara._requiredMana,
											  _currentChara._requiredManaNum );
				}
				return true;
			}
		}

		// Mana が足りないか SpButton 不能状態
		if( forceCheck || _nullSkillButton.isEnabled ){
			_nullSkillButton.isEnabled = false;
			manaGage.ClearActiveEffect();
		}
		return false;
	}

	//---------------------------------------------------
	
	private void	TweenEventReceiver()
	{
	}

	//---------------------------------------------------
	// Chara の情報をセットする
	//---------------------------------------------------
	private	void	SetCharaInfo( CharaBehavior chara )
	{
		// The character's first skill id is treated as its SP skill; -1 leaves the name, element
		// and cost at their Init values.
		_currentChara.Init();

		charaParameter	param = DataManager.chara.get( chara._param.cid );

		_currentChara._behavior = chara;
		_currentChara._spSkillID = param.skillid[ 0 ];
		_currentChara._requiredManaNum = 0;

		if( _currentChara._spSkillID != -1 ){
			_currentChara._skillName = param.skillname;
			_currentChara._requiredMana = Constants.GetJobMana( (JOB_TYPE)param.jobtype );
			_currentChara._requiredManaNum = param.skill_cost;
		}

		_skillName.text = _currentChara._skillName;
		// Example: with _defWordNum 8 and _fontScale 32, a name of width 10 gets scale 32 × 8 / 10
		// = 25.6, while one of width 6 stays at 32.
		float wordNum = _skillName.relativeSize.x;
		float scale = ( wordNum < _defWordNum ) ? _fontScale : _fontScale * _defWordNum / wordNum;
		_skillName.cachedTransform.localScale = new Vector3( scale, scale, 1 );
		
		_manaIcon.spriteName = _manaIconName[ (int)_currentChara._requiredMana ];
		_manaNumLabel.text = "×\u3000" + _currentChara._requiredManaNum.ToString();
		
		// Helper なら SP ボタン無効
		if( !_currentChara._behavior._param.isHelper ||
				_currentChara._behavior._param.isFriend )
		{
			_skillBtnSprite.spriteName = "btl_gui_hissatu_jem_01";
		}else{
			_skillBtnSprite.spriteName = "btl_gui_hissatu_jem_off_01";
		}
	}

	//---------------------------------------------------
	// キャラのアイコン画像をロードして貼り付ける
	//---------------------------------------------------
	IEnumerator SetCharacterIcon( int id )
	{
		if( name.Length > 0 )
		{
			_loadedTex = _interfaceManager.GetCharaTexManager().GetFaceTexture( id );

			// Polls the texture manager every frame until the face texture exists.
			while( _loadedTex == null ){
				yield return null;
				_loadedTex = _interfaceManager.GetCharaTexManager().GetFaceTexture( id );
			}

			_charaIcon.mainTexture = _loadedTex;
		}
		
		yield return null;
	}

	
}
