/*
 * A popup showing an icon and a tinted base for one battle status. SetStatus picks the sprite and
 * colour and records the invalid flag. Show places the popup 25 units above the given position,
 * activates it, and for invalid statuses adds an extra child from a prefab. Once active, Update
 * destroys the object as soon as its Animation is not playing, except while the battle is paused.
 */
using UnityEngine;

public class StatusMessage : MonoBehaviour
{
//	インスペクタからセットするデータ
	public		UISprite	_baseSprite;
	public		UISprite	_iconSprite;

//	データ保持
	private		Transform		_myTrans;
	private		Animation		_myAnim;

	private		bool			_invalid;

	public enum eStatusType
	{
		Critical,
		Counter,
		Miss,
		AttackUp,
		GuardUp,
		RegistUp,
		WeaponUp,
		Poison,
		Blind,
		Bone,
		Slow,
		Freeze,
		Down,
	}

	protected void Awake()
	{
		_myTrans = transform;
		// Uses the legacy animation shortcut to cache this object's Animation component.
		_myAnim = animation;
		_invalid = false;
		// Starts inactive so that StatusGage can create and queue it before it is shown.
		gameObject.SetActive(false);
	}
	
	protected void Update()
	{
		if(BattleManager.Get().IsPause())
		{
			return;
		}
		// If no clip is playing after activation, the popup is destroyed on the next frame that is
		// not paused.
		if(!_myAnim.isPlaying)
		{
			Destroy(gameObject);
		}
	}

	public void SetStatus(eStatusType type, bool invalid)
	{
		_invalid = invalid;
		// Every status from Poison onward shares the same purple base and differs only in its
		// icon. A value not listed here leaves the prefab's sprite and colour unchanged.
		switch(type)
		{
		case eStatusType.Critical:
			_iconSprite.spriteName = "btl_gui_Status01";
			_baseSprite.color = new Color(1.0f, 0.35f, 0.00f, 1.0f);
			break;
		case eStatusType.Counter:
			_iconSprite.spriteName = "btl_gui_Status02";
			_baseSprite.color = new Color(1.0f, 0.82f, 0.00f, 1.0f);
			break;
		case eStatusType.Miss:
			_iconSprite.spriteName = "btl_gui_Status07";
			_baseSprite.color = new Color(0.18f, 0.06f, 0.22f, 1.0f);
			break;
		case eStatusType.AttackUp:
			_iconSprite.spriteName = "btl_gui_Status03";
			_baseSprite.color = new Color(1.00f, 0.00f, 0.00f, 1.0f);
			break;
		case eStatusType.GuardUp:
			_iconSprite.spriteName = "btl_gui_Status04";
			_baseSprite.color = new Color(0.53f, 1.00f, 0.75f, 1.0f);
			break;
		case eStatusType.RegistUp:
			_iconSprite.spriteName = "btl_gui_Status06";
			_baseSprite.color = new Color(0.00f, 0.75f, 1.00f, 1.0f);
			break;
		case eStatusType.WeaponUp:
			_iconSprite.spriteName = "btl_gui_Status05";
			_baseSprite.color = new Color(0.00f, 1.00f, 0.45f, 1.0f);
			break;
		case eStatusType.Poison:
			_iconSprite.spriteName = "btl_gui_Status08";
			_baseSprite.color = new Color(0.35f, 0.13f, 0.47f, 1.0f);
			break;
		case eStatusType.Blind:
			_iconSprite.spriteName = "btl_gui_Status12";
			_baseSprite.color = new Color(0.35f, 0.13f, 0.47f, 1.0f);
			break;
		case eStatusType.Bone:
			_iconSprite.spriteName = "btl_gui_Status10";
			_baseSprite.color = new Color(0.35f, 0.13f, 0.47f, 1.0f);
			break;
		case eStatusType.Slow:
			_iconSprite.spriteName = "btl_gui_Status09";
			_baseSprite.color = new Color(0.35f, 0.13f, 0.47f, 1.0f);
			break;
		case eStatusType.Freeze:
			_iconSprite.spriteName = "btl_gui_Status11";
			_baseSprite.color = new Color(0.35f, 0.13f, 0.47f, 1.0f);
			break;
		case eStatusType.Down:
			_iconSprite.spriteName = "btl_gui_Status13";
			_baseSprite.color = new Color(0.35f, 0.13f, 0.47f, 1.0f);
			break;
		}
		// The icon is resized to the native size of the sprite just chosen.
		_iconSprite.MakePixelPerfect();
	}

	public void Show(Vector3 pos)
	{
		// The shifted value is applied as a local position.
		pos.y += 25;
		_myTrans.localPosition = pos;
		gameObject.SetActive(true);
		if(_invalid)
		{
			GameObject msgObj = (GameObject)Resources.Load("2D/Prefab/Battle/StatusMessage_Invalid");
			NGUITools.AddChild(gameObject, msgObj);		
		}
	}
}
