/* SideCharaItem.cs
 *   アイテム表示制御クラス
 */

using UnityEngine;

/// <summary>
/// サイドキャラアイテム.
/// </summary>
public class SideCharaItem : MonoBehaviour
{
	/// <summary>キャラアイコンテクスチャ.</summary>
	public UITexture		_charaIcon;
	/// <summary>マナアイコン.</summary>
	public UISprite			_manaIcon;
	/// <summary>マナラベル.</summary>
	public UILabel			_manaLabel; 
	/// <summary>HPゲージ.</summary>
	public UIFilledSprite	_hpGage;
	/// <summary>キャラ名ラベル.</summary>
	public UILabel			_charaName;
	/// <summary>レベルラベル.</summary>
	public UILabel			_level;
	/// <summary>職パネル.</summary>
	public UISprite			_jobPanel;
	/// <summary>職アイコン.</summary>
	public UISprite			_jobIcon;
	/// <summary>スキル名.</summary>
	public UILabel			_skillName;

	/// <summary>
	/// サイドキャラクターパネル.
	/// </summary>
	private PanelSideCharacter _panelSideChara;
	/// <summary>
	/// キャラビヘイビア.
	/// </summary>
	private CharaBehavior _charaBehavior;
	/// <summary>
	/// キャラアイコン名.
	/// </summary>
	private string _charaIconName;

	/// <summary>
	/// マナアイコン名.
	/// </summary>
	private readonly string[] _manaIconName = 
	{
		"btl_gui_jem_blue_02",
		"btl_gui_jem_green_02",
		"btl_gui_jem_purple_02",
		"btl_gui_jem_red_02",
		"btl_gui_jem_yellow_02",
		"btl_gui_jem_s_empty"
	};

	/// <summary>
	/// 職パネル名.
	/// </summary>
	private readonly string[] _jobPanelTable =
	{
		"main_gui_HelperJobPlate_Red",
		"main_gui_HelperJobPlate_Yellow",
		"main_gui_HelperJobPlate_Purple",
		"main_gui_HelperJobPlate_Green",
		"main_gui_HelperJobPlate_Blue"
	};

	/// <summary>
	/// 職アイコン名.
	/// </summary>
	private readonly string[] _jobIconTable =
	{
		"main_gui_JobIcon00",
		"main_gui_JobIcon01",
		"main_gui_JobIcon02",
		"main_gui_JobIcon03",
		"main_gui_JobIcon04"
	};

	//=========================================================================
	// Unity callbacks
	//=========================================================================
	
	/// <summary>
	/// 初期化.
	/// </summary>
	void Awake()
	{
		// These stay null until SetSideCharacter runs. OnClickSelect relies on _panelSideChara
		// having been set by then.
		_panelSideChara = null;
		_charaBehavior = null;
	}

	/// <summary>
	/// 更新処理.
	/// </summary>
	void Update()
	{
	}

	//==============================================================================================
	/// <summary>
	/// サイドパネルをセットする.
	/// </summary>
	/// <param name="parent">親.</param>
	/// <param name="chara">キャラクタービヘイビア.</param>
	//==============================================================================================
	public void SetSideCharacter( PanelSideCharacter parent, CharaBehavior chara )
	{
		_panelSideChara = parent;
		_charaBehavior = chara;

		// A missing character only raises an assert and hides the item. No field is filled in that
		// case.
		if( _charaBehavior == null )
		{
			DebugUtils.Assert( false, "Character not found!\n" );
			gameObject.SetActive( false );
			return;
		}

		// キャラアイコン.
		_charaIcon.mainTexture = InterfaceManager.Get().GetCharaTexManager().GetIconTexture( chara._param.cid );

		// マナアイコン、ラベル.
		_manaIcon.spriteName = _manaIconName[ (int)Constants.GetJobMana( chara._param.jobType ) ];
		_manaLabel.text = "×　" + chara._param.skillCost;

		// HPゲージ.
		_hpGage.fillAmount = (float)_charaBehavior._param.hp / (float)_charaBehavior._param.hpMax;

		// キャラ名.
		if( _charaBehavior._param.cid != charaParameter.HERO_CID )
		{
			// Non-hero characters show their display name. The hero shows the selected helper's
			// name when it is a helper, and otherwise the player's hero name.
			_charaName.text = _charaBehavior._param.dispName;
		}
		else if( chara._param.isHelper )
		{
			_charaName.text = DataManager.battle.selectedHelper.name;
		}
		else
		{
			_charaName.text = DataManager.user.player.heroName;
		}
		
		// レベル.
		_level.text = _charaBehavior._param.lv.ToString();
		
		// 職、スキル名.
		charaParameter param = DataManager.chara.get( chara._param.cid );
		// The master data jobtype indexes both five-entry tables, so it must lie in 0 to 4.
		_jobPanel.spriteName = _jobPanelTable[param.jobtype];
		_jobIcon.spriteName = _jobIconTable[param.jobtype];
		// After the sprite name changes, the widget is resized to the new sprite's native size.
		_jobIcon.MakePixelPerfect();
		_skillName.text = param.skillname;
	}

	//==============================================================================================
	/// <summary>
	/// サイドパネル選択時イベント.
	/// </summary>
	//==============================================================================================
	private void OnClickSelect()
	{
		// The click hands the stored behaviour back to the parent panel, which handles the
		// selection.
		_panelSideChara.SelectCharacter( _charaBehavior );
	}
}
