/*
 * Shows one present entry, choosing between a character texture and a game-icon sprite by the
 * present's kind, and fills in its title and detail text. Initialize must run before
 * SetPresentItem, because that method reads _texManager and _dummyIcon. For character-type kinds,
 * SetPresentItem shows the dummy icon and records a texture name. Update then polls the resource
 * manager each frame until the texture arrives and swaps it in. A receive click is forwarded to
 * the parent object, with this item passed along.
 */
using UnityEngine;

public class PresentInfoItem : MonoBehaviour
{
	public GameObject _nullItem;

	public UITexture _charaIcon;			// キャラのアイコン

	public GameObject _nullItemIcon;
	public UISprite _itemIcon;				// プレゼントアイテムのアイコン
	public UILabel _presentTitle;			// プレゼントアイテムのタイトル
	public UILabel _presentInfo;			// プレゼントアイテムの詳細
	
	private PresentInfo _info;
	private GameObject _parentObj;
	private CardResourceManager _texManager;
	private Texture2D _dummyIcon;
	private string _charaTexName; 			// キャラアイコン取得用
	
	private float _moveOffsetY;
	
	/// <summary>
	/// Awake
	/// </summary>
	void Awake()
	{
		
	}
	
	/// <summary>
	/// Update
	/// </summary>
	void Update()
	{
		
		// A non-null _charaTexName means a texture load is still awaited, so this poll runs every
		// frame until GetTexture returns something.
		if(_charaTexName != null)
		{
			Texture2D tex = _texManager.GetTexture(_charaTexName);
			if(tex != null)
			{
				_charaIcon.enabled = false;
				_charaIcon.mainTexture = tex;
				_charaIcon.enabled = true;
				
				// Clearing the name stops the polling once the texture is in place. SetPresentItem
				// also clears it for non-character kinds, so a late load cannot overwrite a reused
				// item.
				_charaTexName = null;
			}
		}
	}
	
	/// <summary>
	/// プレゼント初期化
	/// </summary>
	/// <param name="parent">親オブジェクト</param>
	/// <param name="dummyIcon">プレゼントアイコンのダミー</param>
	public void Initialize(GameObject parent, CardResourceManager texManager, Texture2D dummyIcon)
	{
		_parentObj = parent;
		_texManager = texManager;
		_dummyIcon = dummyIcon;
	}
	
	/// <summary>
	/// プレゼント項目を設定する
	/// </summary>
	public void SetPresentItem(PresentInfo presentInfo)
	{
		_info = presentInfo;
		TreasureKind	type = _info.data.type;
		string iconName;
		string itemName;
		ItemTreasureBox.GetIconName(_info.data, out iconName, out itemName);
		
		// アイテム（キャラアイコン）
		if(type == TreasureKind.card || type == TreasureKind.chara_rf
		   || type == TreasureKind.weapon_ev || type == TreasureKind.weapon_rf)
		{
			_nullItemIcon.SetActive(false);
			_charaIcon.gameObject.SetActive(true);
			_charaIcon.mainTexture = _dummyIcon;
			
			// D5 zero-pads the id to five digits, e.g. id 42 gives "cha_2d_icon_00042". Ids with
			// more digits keep all of them.
			_charaTexName = string.Format("cha_2d_icon_{0:D5}", _info.data.id);
			// A load is only requested when the texture is not already held. Either way, Update
			// later fetches it by name.
			if(_texManager.IsExist(_charaTexName) == false)
			{
				_texManager.LoadIconTexture(_charaTexName);
			}
		}
		// アイテム（ゲームアイコン）
		else
		{
			_charaIcon.gameObject.SetActive(false);
			
			_nullItemIcon.SetActive(true);
			
			_charaTexName = null;
			
			// ローカル設定
			_itemIcon.spriteName = iconName;
			_itemIcon.MakePixelPerfect();
		}
		
		// タイトル
		if(_info.title != null && _info.title != string.Empty)
		{
			_presentTitle.text = _info.title;
		}
		else
		{
			// Fallback title of item name and quantity. "#,0" inserts group separators, e.g. val
			// 12000 gives "name x 12,000" in a culture that uses commas.
			_presentTitle.text = itemName + " x " + _info.data.val.ToString("#,0");
		}
		
		// 詳細
		_info.name = itemName;
		if(_info.text != null)
		{
			_presentInfo.text = _info.text;
		}
		else
		{
			_presentInfo.text = string.Empty;
		}
	}
	
	/// <summary>
	/// プレゼント情報を取得する
	/// </summary>
	/// <returns>プレゼント情報</returns>
	public PresentInfo GetPresentInfo()
	{
		return _info;
	}
	
	
	/// <summary>
	/// プレゼント項目消去処理
	/// </summary>
	public void DestroyItem()
	{
		this.gameObject.SetActive(false);
		// DestroyImmediate removes the object at once rather than at the end of the frame. The
		// object is deactivated first.
		DestroyImmediate(this.gameObject);
	}
	
	/// <summary>
	/// 本画像から受け取るをClick
	/// </summary>
	public void OnClickReceive()
	{
		DebugUtils.Log("OnClick Receive:" + _info.title);
		
		// The parent's OnClickReceive gets this component as its argument. _parentObj comes from
		// Initialize.
		_parentObj.SendMessage("OnClickReceive", this);
	}
}
