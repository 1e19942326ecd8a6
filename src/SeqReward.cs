/*
 * Runs the Reward scene, which shows each card in a static reward list one at a time and then
 * shows the whole list. Other code fills the list through the static methods, and Start copies it.
 * When the lottery flag is set, a gacha effect plays first. Update steps each card through load,
 * slide-in, wait for tap, and slide-out, and may insert a new-member intro. Taps go through
 * FingerGestures to OnTapScreen, which skips, dismisses or forwards the tap depending on the
 * state. After the last card the list panel opens, and its OK chooses the next scene from the
 * tutorial state and the previous scene.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 報酬画面("Reward" シーン)。戦闘・ガチャ・プレゼント・宝箱で手に入れたカードを1枚ずつ見せ、
/// 新しい仲間なら加入演出を流し、最後に一覧(PanelGetCardList)を出す。
/// カードの一覧は DataAccessor がサーバーの応答から static に積む。
/// </summary>
public class SeqReward : MonoBehaviour
{
	enum SeqState
	{
		GachaEffect,	// ガチャ演出
		LoadCard,		// カード画像の読み込み待ち
		CardIn,			// カード登場中(タップでスキップ)
		CardWait,		// タップ待ち
		CardOut,		// カード退場中
		NewComer,		// 仲間加入演出
		List,			// 一覧
		Exit,
	}

	/// <summary>
	/// ガチャで引いたカードか(SeqLottery がセット)。ガチャ演出を先に流す。
	/// </summary>
	public static bool _isLottery = false;

	/// <summary>
	/// This list is shared by every caller until ExitRewardSequence clears it.
	/// </summary>
	private static List<CardInfo> _newCardList = new List<CardInfo>();

	public Camera			_uiCamera;
	public PanelGachaEffect	_gachaEffect;
	public RewardedCard		_rewardedCard;
	public GameObject		_nullRarityEffect;
	public PanelNewCommer	_panelNewCommer;
	public PanelGetCardList	_panelGetCardList;
	public GameObject		_nullCharaInfo;

	private SeqState		_state;
	private List<CardInfo>	_cards;
	private int				_cardIdx;
	private CharaInfo		_charaInfo;

	//----------------------------------------------------------
	// 報酬カードの一覧(DataAccessor, SeqLottery, SeqPresent, BattleManager から)

	public static void CreateNewCardList()
	{
		// This replaces the list object, while ClearNewCardList empties the existing one. The copy
		// made in Start is not affected by either.
		_newCardList = new List<CardInfo>();
	}

	public static void ClearNewCardList()
	{
		_newCardList.Clear();
	}

	public static void AddCardList(CardInfo card)
	{
		_newCardList.Add(card);
	}

	public static int GetCardListNum()
	{
		return _newCardList.Count;
	}

	//----------------------------------------------------------

	void Awake()
	{
		_charaInfo = null;
		_gachaEffect.gameObject.SetActive(false);
		_panelGetCardList.gameObject.SetActive(false);
	}

	void OnEnable()
	{
		// The tap handler is subscribed on enable and removed on disable, so a disabled or
		// destroyed scene no longer receives taps.
		FingerGestures.OnFingerTap += Reward_OnFingerTap;
	}

	void OnDisable()
	{
		FingerGestures.OnFingerTap -= Reward_OnFingerTap;
	}

	void Start()
	{
		// The list is copied, so ClearNewCardList at exit does not affect the cards being shown.
		_cards		= new List<CardInfo>(_newCardList);
		// The index starts at -1 because NextCard increments it before use. The first call shows
		// card 0.
		_cardIdx	= -1;

		bool gacha	= _isLottery;
		// The flag is consumed here, so the next Reward scene does not replay the gacha effect.
		_isLottery	= false;

		if (gacha) {
			// PanelGachaEffect は有効になると演出を始める
			_gachaEffect.gameObject.SetActive(true);
			_state = SeqState.GachaEffect;
		} else {
			NextCard();
		}
	}

	void Update()
	{
		switch (_state) {
		case SeqState.GachaEffect:
			if (_gachaEffect.IsEffectEnd()) {
				_gachaEffect.gameObject.SetActive(false);
				NextCard();
			}
			break;

		case SeqState.LoadCard:
			if (_rewardedCard.IsTextureReady()) {
				_rewardedCard.SetCardTexture();
				_rewardedCard.SetCardReady();
				_rewardedCard.BringCardIn();
				_state = SeqState.CardIn;
			}
			break;

		case SeqState.CardIn:
			if (_rewardedCard.IsCardIn()) {
				_state = SeqState.CardWait;
				// 武器カードを初めて手に入れたときは説明を出す(閉じるとタップ待ちになる)
				CardInfo card = _cards[_cardIdx];
				// Each weapon type shows its explanation until the matching client flag has been
				// set. When it is shown, the touch prompt is not.
				if (card.type == CardType.WeaponEvolve && !DataManager.user.player.CheckClientFlag(USER_FLAGS.READ_WEAPON_EVOLVE)) {
					_rewardedCard.SetFirstWeaponEvolveInfo();
				} else if (card.type == CardType.WeaponReinforce && !DataManager.user.player.CheckClientFlag(USER_FLAGS.READ_WEAPON_REINFORCE)) {
					_rewardedCard.SetFirstWeaponReinforceInfo();
				} else {
					SequenceManager.ShowTouchPlease(true);
				}
			}
			break;

		case SeqState.CardOut:
			if (_rewardedCard.IsCardOut()) {
				CardInfo card = _cards[_cardIdx];
				// PlayIntroDrama is read before DestroyCard, because the card object goes away
				// afterwards.
				bool intro = _rewardedCard.PlayIntroDrama();
				_rewardedCard.DestroyCard();
				// 新しい仲間の加入演出(ドラマが無ければ出さない)
				if (intro && _panelNewCommer.InitPanel(card)) {
					_panelNewCommer.BringPanelIn();
					_state = SeqState.NewComer;
				} else {
					NextCard();
				}
			}
			break;

		case SeqState.NewComer:
			if (_panelNewCommer.IsDone()) {
				_panelNewCommer.HideEvent();
				NextCard();
			}
			break;
		}
	}

	// 次のカード。全部見せたら一覧へ
	void NextCard()
	{
		_cardIdx++;
		// Once every card has been shown, including when the list is empty, control moves to the
		// list.
		if (_cardIdx >= _cards.Count) {
			ShowList();
			return;
		}

		CardInfo card = _cards[_cardIdx];
		// The intro is only for new character cards that carry a drama.
		bool playIntro = card.is_new && card.type == CardType.Chara && card.drama != null;
		_rewardedCard.InitCard(card, _nullRarityEffect, card.is_new, playIntro);
		_state = SeqState.LoadCard;
	}

	void ShowList()
	{
		if (_cards.Count == 0) {
			// With no cards there is nothing to list, so the scene exits immediately.
			ExitRewardSequence();
			return;
		}

		SoundManager.GetBgmPlayer().Play("BGM_MENU");
		_panelGetCardList.gameObject.SetActive(true);
		_panelGetCardList.CreateCardList(gameObject, _cards);
		_state = SeqState.List;
	}

	//----------------------------------------------------------
	// ボタン / SendMessage

	void Reward_OnFingerTap(int fingerIndex, Vector2 fingerPos)
	{
		OnTapScreen();
	}

	// 画面タップ
	void OnTapScreen()
	{
		switch (_state) {
		case SeqState.CardIn:
			_rewardedCard.SkipEffect();
			break;
		case SeqState.CardWait:
			// 初回説明を開いている間は IsCardIn が false
			if (_rewardedCard.IsCardIn()) {
				SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
				SequenceManager.ShowTouchPlease(false);
				_rewardedCard.DismissCard(0.5f);
				_state = SeqState.CardOut;
			}
			break;
		case SeqState.NewComer:
			_panelNewCommer.OnTapScreen();
			break;
		}
	}

	// 一覧のカードの詳細(PanelGetCardList から)
	void SetCharaInfoPanel(CardInfo card)
	{
		// Details open only from the list, and not while cards are still being shown or after
		// exit.
		if (_state != SeqState.List) {
			return;
		}

		// The detail view is created on first use and then reused.
		if (_charaInfo == null) {
			GameObject obj = NGUITools.AddChild(_nullCharaInfo, Resources.Load("2D/Prefab/Party/UI_Root_CharaInfo") as GameObject);
			obj.name = "UI_Root_CharaInfo";
			_charaInfo = obj.GetComponentsInChildren<CharaInfo>(true)[0];
			_charaInfo.Initialize(_uiCamera, gameObject, CharaInfo.SideMenuType.Reward);
		}

		_panelGetCardList.gameObject.SetActive(false);
		_charaInfo.Show(card);
	}

	// 詳細を閉じる(CharaInfo から)
	void OnClickExit()
	{
		// This relies on SetCharaInfoPanel having already created _charaInfo.
		_charaInfo.Hide();
		_panelGetCardList.gameObject.SetActive(true);
	}

	/// <summary>
	/// 一覧の OK(PanelGetCardList から)。来たシーンへ戻る。
	/// 戦闘後でエンディングドラマがあればドラマへ、チュートリアル中は次のステップへ。
	/// </summary>
	void ExitRewardSequence()
	{
		// The Exit state guard makes a repeated OK, or the empty-list path, leave only once.
		if (_state == SeqState.Exit) {
			return;
		}
		_state = SeqState.Exit;

		ClearNewCardList();
		SoundManager.GetBgmPlayer().FadeOut(0.5f);

		// During the tutorial the next tutorial step decides where to go, and the previous-scene
		// rules below are skipped.
		if (TutorialManager.IsTutorialSequence()) {
			TutorialManager.NextTutorialSequence(true);
			return;
		}

		string last = SequenceManager.GetLastSequenceName();
		string next = "Map";
		// Lottery and Present get control back. A battle with an ending drama goes to the Event
		// scene with that drama. Everything else goes to the Map.
		if (last == "Lottery" || last == "Present") {
			next = last;
		} else if (last == "Battle" && DataManager.battle.hasEndingDrama) {
			daDrama drama = DataManager.battle.drama;
			SeqEvent.SetDramaInfo(drama.dramaID, drama.chapter, true, drama, null);
			next = "Event";
		}
		SequenceManager.ChangeSequence(next);
	}
}
