/*
 * Shows one material card in the compose screen: level, HP and attack labels plus an icon texture
 * filled in two steps. Initialize keeps the texture manager and the SeqCompose, then passes the
 * card to SetResourceInfo, which asks the manager to load the icon and shows a dummy texture
 * meanwhile. SetCharaIcon later swaps in the real texture by polling the manager from a coroutine.
 * Select and Remove pass the card's idx back to the SeqCompose.
 */
#define DISP_DEBUG_LOG

using UnityEngine;
using System.Collections;

public class ItemComposeResource : MonoBehaviour
{
	public UITexture				_charaTex;
	public UILabel					_txtLv;
	public UILabel					_txtHP;
	public UILabel					_txtAtk;

	private CardResourceManager		_texManager;
	private SeqCompose 				_seqCompose;

	// テクスチャ名称
	private string					_iconName;

	// カードの情報
	private PartyManager.MemberData	_memberData;
	
	void Awake() 
	{
		_iconName		= string.Empty;
		_seqCompose		= null;
		_memberData		= null;
	}
	
	void Update() 
	{
	}
	
	void OnDisable()
	{
		// Ends the icon polling coroutine, which SetCharaIcon starts by the same string name.
		StopCoroutine("SetCharaIconTex");
	}
	
	public void Initialize(CardResourceManager texManager, SeqCompose target, PartyManager.MemberData memData)
	{
		_texManager		= texManager;
		_seqCompose		= target;
		
		SetResourceInfo(memData);
	}

	public void SetCharaIcon()
	{
		// Only the texture name is compared, so an icon already on the widget is re-enabled
		// instead of being fetched again.
		if((_charaTex.mainTexture != null) && (_iconName == _charaTex.mainTexture.name)){
			_charaTex.enabled = true;
		}
		else{
			StartCoroutine("SetCharaIconTex");
		}
	}

	public void SetResourceInfo(PartyManager.MemberData memData)
	{
		_memberData = memData;

		// Clearing _iconName makes the next non-null card always differ from it, so a new load
		// always starts.
		if(memData == null){
			DebugUtils.Log("ComposeResource: CardInfo == null!!", eDebugLogLevel.Verbose);
			gameObject.SetActive(false);
			_iconName					= string.Empty;
			_charaTex.mainTexture		= null;
			return;
		}

		CardInfo		cardInfo	= memData._cardInfo;

		// 素材キャラの情報を更新
		gameObject.SetActive(true);
		if(cardInfo.type == CardType.Chara){
			_txtLv.text	= "Lv. " + cardInfo.lv;
			_txtHP.text	= cardInfo.HP.ToString();
			_txtAtk.text	= cardInfo.ATK.ToString();
		}else{
			_txtLv.text	= "Lv. -";
			_txtHP.text	= "-";
			_txtAtk.text	= "-";
		}

		// The ID is padded to five digits, so ID 42 gives "cha_2d_icon_00042".
		string		cardName	= string.Format("cha_2d_icon_{0:D5}", cardInfo.ID);
		// キャラテクスチャの名前が異なっていれば、新しくロードし直してあげる
		if(cardName != _iconName){
			_texManager.LoadIconTexture(cardName);

			// カードアイコンテクスチャの名前を更新
			_iconName					= cardName;
			// ちらつき防止（ダミーテクスチャ設定を挟む）
			_charaTex.enabled			= false;
			// ダミーテクスチャを設定
			_charaTex.mainTexture		= _texManager.GetDummyIconTex();
			_charaTex.enabled			= true;
		}
	}

	public CardInfo GetCardInfo()
	{
		return _memberData._cardInfo;
	}

	public string GetCharaIconName()
	{
		return _iconName;
	}

	public int GetRarity()
	{
		return _memberData.GetRarity();
	}

	public bool IsPartyMember()
	{
		// Both Party and Sub members count; any other type returns false.
		if((_memberData._type == PartyManager.CharacterType.Party) || (_memberData._type == PartyManager.CharacterType.Sub)){
			return true;
		}

		return false;
	}

	public CardType GetCardType()
	{
		return _memberData._cardInfo.type;
	}

	public int GetCardID()
	{
		return _memberData._cardInfo.ID;
	}
	
	public void DisableItem()
	{
		gameObject.SetActive(false);
	}
	
	void Select()
	{
		if(_memberData == null){
			DebugUtils.Log("ItemComposeResource.Select(): _cardInfo == null", eDebugLogLevel.Verbose);
			return;
		}
		DebugUtils.Log("ItemComposeResource.Select(): idx = " + _memberData._cardInfo.idx, eDebugLogLevel.Verbose);

		_seqCompose.SelectResourceCard(_memberData._cardInfo.idx);
	}

	void Remove()
	{
		SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
		long		cardIdx		= _memberData._cardInfo.idx;
		_seqCompose.RemoveResourceCard(cardIdx);
	}

	IEnumerator SetCharaIconTex()
	{
		// タイミングによってはテクスチャ取得できないので、してくるまで取得を繰り返す
		Texture2D	tex = null;
		// Polls once per frame with no limit until GetTexture returns the icon named by _iconName;
		// if it never appears, the loop runs until stopped.
		while(tex == null){
			tex = _texManager.GetTexture(_iconName);
			yield return null;
		}

		// ちらつき防止（テクスチャ非アクティブ化してから、状態を元に戻すまで）
		_charaTex.enabled			= false;
		_charaTex.mainTexture		= tex;
		_charaTex.enabled			= true;
		
		yield return null;
	}
}
