/*
 * Shows one card in a scrolling card list. SetCardInfo stores the member and clears the tags, and
 * RefreshCard derives the level text and icon name. SetCardTex shows a dummy icon while
 * CardResourceManager loads the real one, and the SetTexture coroutine polls for it each frame.
 * The other setters toggle overlays for party role, cost, sell price, lock and selection, while
 * Update hides the item when its world x leaves the SetScrollBorder range. Taps go to the parent
 * object by message.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// カードリストの1項目(PanelCardList, PanelPartyList, PanelGetCardList)。
/// カードのタップは親へ OnCardTap、詳細ボタンは OnButtonSelect を、自分を引数に SendMessage する。
/// </summary>
public class CardListItem : MonoBehaviour
{
	/// <summary>
	/// 入れ替え矢印の種類。_selectArrow の並びと同じ。
	/// </summary>
	public enum SwitchArrowType
	{
		None,		// 通常の選択矢印
		Switch,		// メイン/サブの入れ替え
		Leader,		// リーダー交代
	}

	public GameObject	_nullItemRoot;		// 表示ルート(スクロール範囲外では非表示)
	public UITexture	_cardTex;			// カードアイコン
	public UILabel		_txtLv;				// レベル
	public GameObject	_nullCost;			// コスト表示
	public UILabel		_txtCost;
	public GameObject	_nullSellPrice;		// 売却価格表示
	public UILabel		_txtSellPrice;
	public GameObject	_newTag;			// NEWタグ
	public GameObject	_presentTag;		// プレゼントボックス行き
	public GameObject	_lockIcon;			// ロック中
	public GameObject	_nullPartyTag;		// パーティタグ
	public UILabel		_txtPartyTag;
	public GameObject	_nullSelectState;	// 選択状態の覆い
	public UILabel		_txtSelectState;
	public GameObject[]	_selectArrow;		// SwitchArrowType 順

	private CardResourceManager			_resManager;
	private GameObject					_parentObj;
	private Transform					_myTrans;
	private PartyManager.MemberData		_memberData;
	private CardSelectState.SelectState	_selectState;
	private string						_texName;
	private int							_partyIdx;
	private bool						_useBorder;
	private float						_borderLeft;
	private float						_borderRight;

	// 文言指定が無いときの選択状態の表示(SelectState 順)
	private readonly string[] _stateText = {
		"",
		"选择中",
		"同一角色\n已在队伍中",
		"Cost\n超出",
		"需要\n邂逅",
		"无法选择",
		"武器\n不符",
	};

	/// <summary>
	/// The item starts with no icon name, no party slot and no border culling until SetScrollBorder
	/// is called.
	/// </summary>
	void Awake()
	{
		_myTrans		= transform;
		_texName		= string.Empty;
		_partyIdx		= -1;
		_selectState	= CardSelectState.SelectState.None;
		_useBorder		= false;
	}

	void Update()
	{
		if (!_useBorder) {
			return;
		}
		// ボーダーの外(ワールド座標)に出た項目は表示を切る
		float x = _myTrans.position.x;
		// Both ends are inclusive: with borders -2 and 2, an item at x = 2.5 is hidden and one at
		// x = 2 stays shown.
		bool inView = (x >= _borderLeft && x <= _borderRight);
		// SetActive runs only on a change, not every frame.
		if (_nullItemRoot.activeSelf != inView) {
			_nullItemRoot.SetActive(inView);
		}
	}

	void OnDisable()
	{
		// A coroutine started by name is stopped by that same name, so this ends any pending icon
		// poll.
		StopCoroutine("SetTexture");
	}

	public void Initialize(CardResourceManager resMgr, GameObject parent, PartyManager.MemberData data)
	{
		_resManager	= resMgr;
		_parentObj	= parent;
		SetCardInfo(data);
	}

	/// <summary>
	/// カード情報をセットし、タグや選択状態の表示を消す。テクスチャは SetCardTex で貼る。
	/// </summary>
	public void SetCardInfo(PartyManager.MemberData data)
	{
		// Stops the poll for the previous card's icon so it cannot land on this card.
		StopCoroutine("SetTexture");
		_memberData		= data;
		_partyIdx		= -1;

		_nullPartyTag.SetActive(false);
		_newTag.SetActive(false);
		_presentTag.SetActive(false);
		_lockIcon.SetActive(false);
		SetSelectState(CardSelectState.SelectState.None);
		SetSelectArrow(false, SwitchArrowType.None);

		RefreshCard();
	}

	// カードの表示(レベルとアイコン名)。パーティ入れ替えで MemberData のカードが差し替わることがある
	void RefreshCard()
	{
		CardInfo card = GetCardInfo();
		if (card == null) {
			// 空きスロット
			_texName		= string.Empty;
			_cardTex.enabled	= false;
			_txtLv.text		= string.Empty;
			return;
		}

		// Only character cards show a level.
		_txtLv.text = (card.type == CardType.Chara) ? "Lv." + card.LevelPerMaxText(true) : "Lv.-";
		// Example: ID 42 gives "cha_2d_icon_00042", which is both the bundle asset name and the
		// name the loaded texture carries.
		_texName = string.Format("cha_2d_icon_{0:D5}", card.ID);
	}

	/// <summary>
	/// アイコンテクスチャの表示。読み込みが済むまではダミーを貼る。
	/// </summary>
	public void SetCardTex(bool show)
	{
		// Refreshed first because the member's card may have changed since SetCardInfo.
		RefreshCard();
		if (!show || GetCardInfo() == null) {
			StopCoroutine("SetTexture");
			_cardTex.enabled = false;
			return;
		}

		// Loaded objects are named after their asset, so a matching name means the right icon is
		// already shown.
		if (_cardTex.mainTexture != null && _cardTex.mainTexture.name == _texName) {
			_cardTex.enabled = true;
			return;
		}

		// テクスチャ変更時のちらつき防止に一旦無効にする
		_cardTex.enabled		= false;
		_cardTex.mainTexture	= _resManager.GetDummyIconTex();
		_cardTex.enabled		= true;

		// A load is asked for once per name; the poll still starts and waits for an earlier
		// request.
		if (!_resManager.IsExist(_texName)) {
			_resManager.LoadIconTexture(_texName);
		}
		StopCoroutine("SetTexture");
		StartCoroutine("SetTexture");
	}

	public void EnableItem()
	{
		gameObject.SetActive(true);
		SetCardTex(true);
	}

	public void EnableCollider(bool enable)
	{
		collider.enabled = enable;
	}

	public void SetNewTag(bool on)
	{
		_newTag.SetActive(on);
	}

	public void SetItemForPresentBox()
	{
		_presentTag.SetActive(true);
	}

	public void SetLockState(bool show)
	{
		CardInfo card = GetCardInfo();
		_lockIcon.SetActive(show && card != null && card.locked);
	}

	public void SetItemForSale(bool forSale, bool sellable)
	{
		SetSellPrice(forSale && sellable);
	}

	public void SetSellPrice(bool show)
	{
		_nullSellPrice.SetActive(show);
		if (show) {
			// Example: 12345 shows as "12,345G".
			_txtSellPrice.text = GetSellPrice().ToString("#,0") + "G";
		}
	}

	public void SetCostInfo(bool show)
	{
		_nullCost.SetActive(show);
		if (show) {
			_txtCost.text = GetCost().ToString();
		}
	}

	/// <summary>
	/// パーティタグ。idx はパーティ内の位置(-1 はなし)、mainParty はメインパーティの表示か。
	/// </summary>
	public void SetPartyTag(PartyManager.CharacterType type, int idx, bool mainParty)
	{
		_partyIdx = idx;

		// There is no tag for a negative index or for types other than Party and Sub.
		if (idx < 0 || (type != PartyManager.CharacterType.Party && type != PartyManager.CharacterType.Sub)) {
			_nullPartyTag.SetActive(false);
			return;
		}

		_nullPartyTag.SetActive(true);
		// A sub member gets the sub label at any index; index 0 gets the leader label only when
		// mainParty is true.
		if (type == PartyManager.CharacterType.Sub) {
			_txtPartyTag.text = "替补";
		} else if (idx == 0 && mainParty) {
			_txtPartyTag.text = "队长";
		} else {
			_txtPartyTag.text = "队员";
		}
	}

	public void SetScrollBorder(float left, float right)
	{
		// 同じ値(PanelPartyList の 0,0)はボーダーなし
		_useBorder		= (left != right);
		_borderLeft		= left;
		_borderRight	= right;
		// With no border, Update no longer culls, so the item is forced visible.
		if (!_useBorder) {
			_nullItemRoot.SetActive(true);
		}
	}

	public void SetSelectState(CardSelectState.SelectState state)
	{
		SetSelectState(state, string.Empty, true);
	}

	public void SetSelectState(CardSelectState.SelectState state, string text)
	{
		SetSelectState(state, text, true);
	}

	/// <summary>
	/// 選択状態の覆い。text が空なら状態ごとの文言、enable が false なら文言を灰色にする。
	/// </summary>
	public void SetSelectState(CardSelectState.SelectState state, string text, bool enable)
	{
		_selectState = state;

		if (state == CardSelectState.SelectState.None) {
			_nullSelectState.SetActive(false);
			return;
		}

		_nullSelectState.SetActive(true);
		// text must not be null. An empty text looks up _stateText by the state's number, so that
		// array must follow the SelectState order.
		_txtSelectState.text	= (text.Length > 0) ? text : _stateText[(int)state];
		_txtSelectState.color	= enable ? Color.white : Color.gray;
	}

	public void SetSelectArrow(bool on, SwitchArrowType type)
	{
		for (int i = 0; i < _selectArrow.Length; i++) {
			// At most one arrow shows, the one at the type's index; on = false hides all.
			_selectArrow[i].SetActive(on && i == (int)type);
		}
	}

	public CardSelectState.SelectState GetSelectState()
	{
		return _selectState;
	}

	public PartyManager.MemberData GetMemberData()
	{
		return _memberData;
	}

	public CardInfo GetCardInfo()
	{
		return (_memberData != null) ? _memberData._cardInfo : null;
	}

	public PartyManager.CharacterType GetCharaType()
	{
		// Needs member data to be set, since there is no null check here.
		return _memberData._type;
	}

	public PartyManager.ComposeType GetComposeType()
	{
		return _memberData._composeType;
	}

	public int GetPartyIdx()
	{
		return _partyIdx;
	}

	/// <summary>
	/// コストを持つのはキャラカードだけ。
	/// </summary>
	public int GetCost()
	{
		CardInfo card = GetCardInfo();
		// Empty slots, non-character cards and cards with no parameter entry cost 0.
		if (card == null || card.type != CardType.Chara) {
			return 0;
		}
		charaParameter param = DataManager.chara.get(card.ID);
		return (param != null) ? param.cost : 0;
	}

	public int GetSellPrice()
	{
		CardInfo card = GetCardInfo();
		return (card != null) ? card.sellPrice : 0;
	}

	public int GetRingEquivarence()
	{
		return GetCardInfo().GetRingEquvalent();
	}

	public float GetCurrentPosX()
	{
		return _myTrans.position.x;
	}

	public float GetLocalPositionX()
	{
		return _myTrans.localPosition.x;
	}

	public void SetLocalPositionX(float x)
	{
		Vector3 pos = _myTrans.localPosition;
		pos.x = x;
		_myTrans.localPosition = pos;
	}

	// カード本体のタップ
	void OnClickCard()
	{
		// The parent gets this item as the argument and reads what it needs through the getters.
		_parentObj.SendMessage("OnCardTap", this);
	}

	// 詳細ボタン
	void OnClickInfo()
	{
		_parentObj.SendMessage("OnButtonSelect", this);
	}

	IEnumerator SetTexture()
	{
		Texture2D tex = null;

		// 読み込みが済むまで毎フレーム問い合わせる
		while (tex == null) {
			// GetTexture returns null until loading ends, so this retries once per frame.
			tex = _resManager.GetTexture(_texName);
			yield return null;
		}

		_cardTex.enabled		= false;
		_cardTex.mainTexture	= tex;
		_cardTex.enabled		= true;
	}
}
