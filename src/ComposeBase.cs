/*
 * Shows the base card on the compose screen. SetCardInfo fills name, level, stats and party tag,
 * and shows a dummy icon while the real one loads through the shared CardResourceManager.
 * DisableItem returns to the empty state. The notice setters toggle their banners and open at most
 * one unread first-time description, with _showingFirstDesc set until its close callback runs.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 合成画面のベースカード表示(SeqCompose._compBase)。
/// 限界突破・武器進化・武器強化の予告を出し、初めて出たときは初回説明を開く。
/// </summary>
public class ComposeBase : MonoBehaviour
{
	public CardResourceManager	_texManager;
	public GameObject	_nullCard;			// ベースカード表示(未選択時は非表示)
	public GameObject	_nullNoBase;		// 未選択時の案内
	public UITexture	_cardTex;
	public UILabel		_txtName;
	public UILabel		_txtLv;
	public UILabel		_txtHP;
	public UILabel		_txtAtk;
	public GameObject	_nullPartyTag;
	public UILabel		_txtPartyTag;
	public GameObject	_limitBreakNotice;	// 限界突破の予告
	public GameObject	_weaponEvoNotice;	// 武器進化の予告
	public GameObject	_weaponReinNotice;	// 武器強化の予告
	public UILabel		_txtSuccessRate;	// 武器強化の成功率

	private CardInfo	_cardInfo;
	private string		_texName;
	private bool		_showingFirstDesc;

	void Awake()
	{
		_texName			= string.Empty;
		_showingFirstDesc	= false;
		// Starts in the no-base state until SetCardInfo is called.
		DisableItem();
	}

	void OnDisable()
	{
		StopCoroutine("SetTexture");
	}

	public void DisableItem()
	{
		StopCoroutine("SetTexture");
		_cardInfo = null;
		_nullCard.SetActive(false);
		_nullNoBase.SetActive(true);
		_limitBreakNotice.SetActive(false);
		_weaponEvoNotice.SetActive(false);
		_weaponReinNotice.SetActive(false);
	}

	/// <summary>
	/// ベースカードをセット。type と index はメインパーティでの役割と位置。
	/// </summary>
	public void SetCardInfo(CardInfo card, PartyManager.CharacterType type, int index)
	{
		_cardInfo = card;
		_nullCard.SetActive(true);
		_nullNoBase.SetActive(false);

		charaParameter param = DataManager.chara.get(card.ID);
		// The hero card shows the player's own name; card and its parameter entry must not be
		// null.
		_txtName.text	= (card.ID == charaParameter.HERO_CID) ? DataManager.user.player.heroName : param.name;
		_txtLv.text		= "Lv." + card.LevelPerMaxText(true);
		_txtHP.text		= card.HP.ToString();
		_txtAtk.text	= card.ATK.ToString();

		if (type == PartyManager.CharacterType.Party && index >= 0) {
			_nullPartyTag.SetActive(true);
			_txtPartyTag.text = (index == 0) ? "队长" : "队员";
		} else if (type == PartyManager.CharacterType.Sub && index >= 0) {
			_nullPartyTag.SetActive(true);
			_txtPartyTag.text = "替补";
		} else {
			_nullPartyTag.SetActive(false);
		}

		string texName = string.Format("cha_2d_icon_{0:D5}", card.ID);
		// The icon reloads when the card changes or the shown texture no longer carries the
		// expected name.
		if (texName != _texName || _cardTex.mainTexture == null || _cardTex.mainTexture.name != texName) {
			_texName = texName;
			_cardTex.enabled		= false;
			_cardTex.mainTexture	= _texManager.GetDummyIconTex();
			_cardTex.enabled		= true;
			if (!_texManager.IsExist(_texName)) {
				_texManager.LoadIconTexture(_texName);
			}
			StopCoroutine("SetTexture");
			StartCoroutine("SetTexture");
		}
	}

	public CardInfo GetCardInfo()
	{
		return _cardInfo;
	}

	public bool IsShowingFirstDesc()
	{
		return _showingFirstDesc;
	}

	public void SetLimitBreakNotice(bool on)
	{
		_limitBreakNotice.SetActive(on);
		if (on) {
			ShowFirstDesc(USER_FLAGS.READ_LIMIT_BREAK, eFirstDescID.LIMIT_BREAK);
		}
	}

	/// <summary>
	/// 武器進化/強化の予告。successRate は割合(1.0 で 100%)。
	/// </summary>
	public void SetWeponUpNotice(bool isWeaponEvo, bool isWeaponRein, float successRate)
	{
		_weaponEvoNotice.SetActive(isWeaponEvo);
		_weaponReinNotice.SetActive(isWeaponRein);

		if (isWeaponRein) {
			// Example: 1.25 gives 125, which is capped to show 100%.
			float percent = Mathf.Min(successRate * 100.0f, 100.0f);
			_txtSuccessRate.text = "成功率 " + percent.ToString("0") + "%";
		}

		if (isWeaponEvo) {
			ShowFirstDesc(USER_FLAGS.READ_WEAPON_EVOLVE, eFirstDescID.WEAPON_EVOLVE);
		}
		if (isWeaponRein) {
			ShowFirstDesc(USER_FLAGS.READ_WEAPON_REINFORCE, eFirstDescID.WEAPON_REINFORCE);
			// 100%を超えた分は無駄になる
			if (successRate > 1.0f) {
				ShowFirstDesc(USER_FLAGS.READ_WEAPON_REIN_OVER_100, eFirstDescID.WEAPON_REIN_OVER_100);
			}
		}
	}

	// 未読の初回説明を一つだけ開く
	void ShowFirstDesc(USER_FLAGS flag, eFirstDescID id)
	{
		// Only one description opens at a time, and a later unread one is skipped, not queued.
		// With both evolve and reinforce set, only the evolve description opens on this call.
		if (_showingFirstDesc || DataManager.user.player.CheckClientFlag(flag)) {
			return;
		}

		_showingFirstDesc = true;
		FirstDesc.ShowFirstDesc(() => {
			DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
			// A destroyed Unity object compares equal to null, so the flag is not touched after
			// this component is gone.
			if (this == null) {
				return;
			}
			_showingFirstDesc = false;
		}, id, transform.parent.gameObject, false);
	}

	IEnumerator SetTexture()
	{
		Texture2D tex = null;

		while (tex == null) {
			tex = _texManager.GetTexture(_texName);
			yield return null;
		}

		_cardTex.enabled		= false;
		_cardTex.mainTexture	= tex;
		_cardTex.enabled		= true;
	}
}
