/*
 * Fills one helper entry in a list from a FriendInfo: name, rank, last play time, friend and bonus
 * plates, job plate and icon, and a switchable status value. InitHelperItem requests the card icon
 * texture from AssetBundleManager and shows a blank placeholder meanwhile. Update then polls each
 * frame until the texture can be fetched, swaps it in and clears _spriteName so polling stops.
 * Taps on the panel or the icon are forwarded by SendMessage to the parent object given at
 * initialization, so InitHelperItem must run before any tap or status change.
 */
using UnityEngine;

public class HelperInfoItem : MonoBehaviour {

  // プレハブ用メンバー
  public UITexture _charaIcon;
  public UILabel _helperName;
  public UILabel _helperRank;
  public UILabel _timeTitle;
  public UILabel _lastPlayTime;
  public UILabel _statusLabel;
  public UILabel _statusValue;
  public GameObject _friendPlate;
  public GameObject _bonusPlate;
  public UILabel _bonusNum;
  public UILabel _bonusNum2;
  public UISprite _jobPanel;
  public UISprite _jobIcon;
  public GameObject _selectButton;
  public BoxCollider _iconCollision;
  // ========================================
  
  private string _spriteName;
  private FriendInfo _helper;
  private GameObject  _parentObj;
  /// <summary>
  /// Both tables are indexed by the character's job type and hold five entries, so job types 0 to 4
  /// each map to one plate colour and one icon.
  /// </summary>
  private string[] _jobPanelTable = new string[5] { "main_gui_HelperJobPlate_Red",
                                                    "main_gui_HelperJobPlate_Yellow",
                                                    "main_gui_HelperJobPlate_Purple",
                                                    "main_gui_HelperJobPlate_Green",
                                                    "main_gui_HelperJobPlate_Blue" };
  private string[] _jobIconTable = new string[5] { "main_gui_JobIcon00",
                                                   "main_gui_JobIcon01",
                                                   "main_gui_JobIcon02",
                                                   "main_gui_JobIcon03",
                                                   "main_gui_JobIcon04"  };

  void Awake()
  {
  }

  void Update()
  {
    if (_spriteName != null)
    {
      // This gives null while the bundle load is still pending, and polling then simply continues
      // on the next frame.
      Texture2D tex = AssetBundleManager.Get().GetObject(typeof(Texture2D), _spriteName, null) as Texture2D;
      if (tex != null)
      {
        _charaIcon.enabled = false;
        _charaIcon.mainTexture = tex;
        _charaIcon.enabled = true;

        // Clearing the name ends polling, so the texture is fetched and assigned only once.
        _spriteName = null;
      }
    }
  }

  // ヘルパー情報の初期化
  public void InitHelperItem(GameObject parent, FriendInfo helper, bool isOffer)
  {
    _helper = helper;

    // The card ID is zero-padded to five digits, so ID 42 gives "cha_2d_icon_00042". This one name
    // is both the load request below and the key polled in Update.
    _spriteName = string.Format( "cha_2d_icon_{0:D5}", _helper.card.ID);

    AssetBundleManager.Get().LoadRequest( typeof(Texture2D), "Bundle/Card_Icon", _spriteName );
    _charaIcon.mainTexture = Resources.Load( "2D/Texture/Common/cha_2d_icon_Blank" ) as Texture2D;
    _helperName.text = _helper.name;
    _helperRank.text = _helper.lv.ToString();

    // レベル値で初期化
    SetHelperStatus(PanelHelperSelect.eInfoType.Level);

    _lastPlayTime.text  = DataManager.getDiffTime(helper.lasttime, false);

    _friendPlate.SetActive( helper.isFriend );
    // The bonus plate shows only for non-offer entries. Its point value comes from config and
    // depends on friendship, and it is shown with a leading "+" in both labels.
    _bonusPlate.SetActive( isOffer == false );
    _bonusNum.text = "+" + DataManager.config.battleArcanaPoint(helper.isFriend);    
    _bonusNum2.text = _bonusNum.text;

    //  職種情報の初期化
    charaParameter jobParam = DataManager.chara.get( _helper.card.ID );
    // jobtype is used directly as an index and must lie in 0 to 4.
    _jobPanel.spriteName = _jobPanelTable[jobParam.jobtype];
    _jobIcon.spriteName = _jobIconTable[jobParam.jobtype];
    _jobIcon.MakePixelPerfect();


    // For offers the select button is hidden, and the icon collider is shrunk to zero size so it
    // no longer receives taps. The icon shader is also switched.
    if (isOffer)
    {
      _selectButton.SetActive(false);
      _iconCollision.size = Vector3.zero;
      _charaIcon.shader = Shader.Find("Unlit/Transparent Colored");
    }
    _parentObj = parent;
  }

  // ヘルパーステータスの割り当て
  public void SetHelperStatus(PanelHelperSelect.eInfoType type)
  {
    // Other eInfoType values leave both labels as they were. For Attack, weapon attack is added to
    // base ATK, so 120 and 30 show 150.
    switch (type)
    {
    case PanelHelperSelect.eInfoType.Level:
      _statusLabel.text = "Lv.";
      _statusValue.text = _helper.card.lv.ToString();
      break;
    case PanelHelperSelect.eInfoType.Hp:
      _statusLabel.text = "HP";
      _statusValue.text = _helper.card.HP.ToString();
      break;
    case PanelHelperSelect.eInfoType.Attack:
      _statusLabel.text = "Atk";
      _statusValue.text = (_helper.card.ATK + _helper.card.weaponAttack).ToString();
      break;
    default:
      break;
    }
  }

  public FriendInfo GetHelperInfo()
  {
    return _helper;
  }

  public void DestroyItem()
  {
    // The object is deactivated first and then destroyed at once, rather than at the end of the
    // frame.
    gameObject.SetActive(false);

    // ゲームオブジェクト削除
    MonoBehaviour.DestroyImmediate(this.gameObject);
  }


  // パネル選択時
  private void OnClickPanel()
  {
    DebugUtils.Log("OnClickPanel");
    // SendMessage with no options requires a receiver, so Unity logs an error if the parent has no
    // OnClickHelper.
    _parentObj.SendMessage("OnClickHelper", _helper);
  }

  // アイコン選択時
  private void OnClickIcon()
  {
    DebugUtils.Log("OnClickIcon");
    _parentObj.SendMessage("OnClickIcon", _helper);
  }



}
