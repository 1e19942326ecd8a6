/*
 * Shows one party on the pre-quest party check: its label, the main and sub member icons, and an
 * optional helper with name. Initialize reads the party form once and turns each slot into an icon
 * texture name, an empty name meaning an empty slot. SetCharaIcon then applies those names. Any
 * texture that is not loaded yet is drawn with the dummy icon and raises _setIcon, so Update calls
 * SetCharaIcon again every frame until every icon has its real texture. SetCharaIcon must not run
 * before Initialize, because it reads the name arrays Initialize builds.
 */
using UnityEngine;

/// <summary>
/// クエスト出発前のパーティ確認(PanelPartyCheck)の1ページ。
/// メイン4人・サブ2人・助っ人のアイコンを MapTextureManager から貼る。
/// </summary>
public class PartySelItem : MonoBehaviour
{
	public UILabel		_txtPartyName;
	public UITexture[]	_mainIcons;		// メイン4枠
	public UITexture[]	_subIcons;		// サブ2枠
	public UITexture	_helperIcon;
	public UILabel		_txtHelperName;

	private MapTextureManager	_texManager;
	private int					_partyIdx;
	private string[]			_mainTexNames;
	private string[]			_subTexNames;
	private string				_helperTexName;
	/// <summary>
	/// Set only by SetIcon when it falls back to the dummy texture, and cleared at the start of
	/// each SetCharaIcon pass.
	/// </summary>
	private bool				_setIcon;	// 未取得のアイコンが残っている

	void Update()
	{
		if (_setIcon) {
			SetCharaIcon();
		}
	}

	public void Initialize(MapTextureManager texManager, int partyIdx, FriendInfo helper)
	{
		_texManager	= texManager;
		_partyIdx	= partyIdx;
		_setIcon	= false;

		// partyIdx is zero-based, so index 0 is labelled with the number 1.
		_txtPartyName.text = "队伍" + (partyIdx + 1);

		PartyForm form = DataManager.user.player.GetPartyForm(partyIdx);
		_mainTexNames	= GetTexNames(form.mainForm, _mainIcons.Length);
		_subTexNames	= GetTexNames(form.subForm, _subIcons.Length);

		// With no helper the name is left empty, which makes SetCharaIcon skip the helper slot and
		// keeps the inactive helper icon untouched.
		if (helper != null) {
			_helperTexName		= _texManager.GetIconTexName(helper.card.ID);
			_txtHelperName.text	= helper.name;
			_helperIcon.gameObject.SetActive(true);
		} else {
			_helperTexName		= string.Empty;
			_txtHelperName.text	= string.Empty;
			_helperIcon.gameObject.SetActive(false);
		}
	}

	public int GetPartyIdx()
	{
		return _partyIdx;
	}

	/// <summary>
	/// アイコンを貼る。読み込みが済んでいないものはダミーにして、Update で貼り直す。
	/// </summary>
	public void SetCharaIcon()
	{
		// Cleared first so that only the icons still missing in this pass can raise it again.
		_setIcon = false;
		for (int i = 0; i < _mainIcons.Length; i++) {
			SetIcon(_mainIcons[i], _mainTexNames[i]);
		}
		for (int i = 0; i < _subIcons.Length; i++) {
			SetIcon(_subIcons[i], _subTexNames[i]);
		}
		if (_helperTexName.Length > 0) {
			SetIcon(_helperIcon, _helperTexName);
		}
	}

	// パーティ枠のカード(-1 は空き)のアイコン名
	string[] GetTexNames(long[] form, int num)
	{
		string[] names = new string[num];
		for (int i = 0; i < num; i++) {
			names[i] = string.Empty;
			// A null form, a form shorter than num, or a negative entry (an empty slot) all leave
			// an empty name. For example, form {12, -1} with num 4 gives a name only for slot 0.
			if (form == null || i >= form.Length || form[i] < 0) {
				continue;
			}
			CardInfo card = DataManager.user.player.GetCardInfoByIndex(form[i]);
			// An index with no CardInfo also stays empty, so its icon is hidden rather than drawn
			// with a dummy.
			if (card != null) {
				names[i] = _texManager.GetIconTexName(card.ID);
			}
		}
		return names;
	}

	void SetIcon(UITexture icon, string texName)
	{
		// An empty name hides the icon and never asks for a texture.
		if (texName.Length == 0) {
			icon.enabled = false;
			return;
		}

		Texture2D tex = _texManager.GetIconTexture(texName);
		if (tex == null) {
			tex = _texManager.GetDummyIconTex();
			_setIcon = true;
		}
		// The texture is reassigned only when it changed, so a repeated pass over icons that are
		// already loaded does not reset them.
		if (icon.mainTexture != tex) {
			icon.enabled		= false;
			icon.mainTexture	= tex;
		}
		icon.enabled = true;
	}
}
