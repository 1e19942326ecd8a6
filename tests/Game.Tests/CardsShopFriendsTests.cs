/*
 * End-to-end tests that drive the game's menu scenes the way a player would and then check the
 * shared DataManager state. They reach private fields by name through Game.Get, press buttons with
 * SendMessage and wait on conditions with Game.Until. Most tests read the current gold, stones,
 * items or cards first and assert only the change, because the player data carries over from test
 * to test. Scene tests start from the map through Enter and return with Back. The rule tests at
 * the end swap a DeepCopy of the player into DataManager.user and put the saved one back in
 * finally.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class CardsShopFriendsTests
{
	// From the map into a menu scene through the main menu's button for it (Present is not on the menu).
	static T Enter<T>(string scene) where T : Object
	{
		// Every entry starts from the map, so the main menu panel and its buttons are there to
		// look up.
		Game.ToMap();
		PanelMainMenu menu = Game.Find<PanelMainMenu>();
		// The scene's position in the menu's private name list is also the index of its button; -1
		// means the menu has no button for it.
		int i = System.Array.IndexOf((string[])Game.Get(menu, "_menuSeqName"), scene);
		// Scenes with no button, such as Present, are switched to directly instead.
		if (i < 0) SequenceManager.ChangeSequence(scene);
		else menu.SendMessage("SelectMenu", menu._menuButtons[i].gameObject);
		Game.Settle(scene);
		Game.Frames(30);
		return Game.Find<T>();
	}

	static void Back()
	{
		Game.Settle("Map");
	}

	// A tap on a card of a list: the item's collider sends OnClickCard.
	static void Tap(CardListItem item)
	{
		item.gameObject.SendMessage("OnClickCard");
		Game.Frames(15);
	}

	static CardListItem Card(object panel, long idx)
	{
		// Matches by card idx rather than list position, because sorting and swaps reorder the
		// list items; rows with no card are skipped, and null means the card is not listed.
		foreach (CardListItem i in (IEnumerable<CardListItem>)Game.Get(panel, "_listItems"))
			if (i.GetCardInfo() != null && i.GetCardInfo().idx == idx) return i;
		return null;
	}

	static bool InAnyParty(long idx)
	{
		// Checks every stored formation, not only the current one, so a card used in any party
		// never counts as free.
		foreach (PartyForm f in DataManager.user.player.forms)
			if (System.Array.IndexOf(f.mainForm, idx) >= 0 || System.Array.IndexOf(f.subForm, idx) >= 0) return true;
		return false;
	}

	// Cards in no party, drawn from the friend-point gacha (through the accessor) until there are n.
	static List<long> FreeCards(int n)
	{
		for (;;) {
			// Card id 7015 and locked cards are left out along with party members, so whatever is
			// returned can be used up as material or sold.
			List<long> free = DataManager.user.player.card.Where(c => c.ID != 7015 && !c.locked && !InAnyParty(c.idx)).Select(c => c.idx).ToList();
			if (free.Count >= n) return free;
			DP_RESULT r = DP_RESULT.ERR_UNKNOWN;
			bool done = false;
			// One draw at a time; each result must be OK, so a failing draw ends the test instead
			// of looping forever.
			DataManager.accessor.execGacha(x => { r = x; done = true; }, "type=0&cnt=1", "gacha");
			Game.Until(() => done);
			Assert.Equal(DP_RESULT.OK, r);
		}
	}

	[Fact]
	public void Job20_PartySwapIsSavedByGoAndHeldByClientAndServer()
	{
		// Game.Get reads private fields by name, so renaming any of these fields breaks the test
		// at run time rather than at compile time.
		SeqParty seq = Enter<SeqParty>("Party");
		var parties = (PanelPartyList)Game.Get(seq, "_panelPartyList");
		var main = (List<CardListItem>)Game.Get(parties, "_listItemsMain");
		var sub = (List<CardListItem>)Game.Get(parties, "_listItemsSub");
		// Taken before any tap because the swap changes the cards these items hold.
		long second = main[1].GetCardInfo().idx, reserve = sub[0].GetCardInfo().idx;
		// a card's details closed before they had loaded are loaded in full when opened again
		seq.ShowCardInfo(main[0].GetCardInfo());
		Game.Frames(1);
		Game.Send("Back");
		Game.Frames(60);
		seq.ShowCardInfo(main[0].GetCardInfo());
		CharaInfo info = Game.Find<CharaInfo>();
		Game.Until(() => info._nullCardPara.activeSelf && Game.Get(info, "_charaModel") != null);
		Game.Send("Back");
		Game.Frames(60);
		// Tapping a main member and then the reserve card in the card list swaps the two slots.
		Tap(main[1]);	// the second member and the reserve change places
		Tap(Card(Game.Get(seq, "_panelCardList"), reserve));
		Assert.Equal(reserve, main[1].GetCardInfo().idx);
		Assert.Equal(second, sub[0].GetCardInfo().idx);

		// the drum roll: party II (empty) and back to party I
		Game.Send("BringPartySelDrum");
		var drum = (List<DrumRollItem>)Game.Get(Game.Get(seq, "_partySelectRoll"), "drumRollItemList");
		seq.gameObject.SendMessage("SelectParty", drum[1]);
		// Party II holds nobody, so its first main slot has no card.
		Assert.Equal("Party\nII", seq._curPartyType[0].text);
		Assert.Null(main[0].GetCardInfo());
		Game.Send("BringPartySelDrum");
		seq.gameObject.SendMessage("SelectParty", drum[0]);
		Assert.Equal(reserve, main[1].GetCardInfo().idx);

		Game.Send("OnClickGo");
		Back();
		// Checked only after OnClickGo and the return to the map: the current main and sub arrays
		// and the stored formation 0 must both hold the swap.
		Assert.Equal(new[] { reserve, second }, new[] { DataManager.user.player.mainForm[1], DataManager.user.player.subForm[0] });
		Assert.Equal(new[] { reserve, second }, new[] { DataManager.user.player.forms[0].mainForm[1], DataManager.user.player.forms[0].subForm[0] });
	}

	[Fact]
	public void Job21_ComposeFusesTheMaterialIntoTheBase()
	{
		Game.ToMap();
		// Ordered newest first to match the material list; Take(2) ignores any extra free cards.
		long[] mats = FreeCards(2).OrderByDescending(i => i).Take(2).ToArray();	// the newest: first in the material list
		// The base card is always idx 1, and its level sets the price.
		int gold = DataManager.user.player.money, lv = DataManager.user.player.GetCardInfoByIndex(1).lv;
		SeqCompose seq = Enter<SeqCompose>("Compose");
		var list = (PanelCardList)Game.Get(seq, "_panelCardList");
		Game.Send("SelectBase");
		Game.Frames(30);
		Tap(Card(list, 1));
		Game.Frames(30);
		Game.Send("SelectResource");
		Game.Frames(30);
		foreach (long mat in mats) Tap(Card(list, mat));
		Game.Send("DecideResources");
		// The extra argument to Game.Until is not explained here; the wait ends when the list's
		// tween finishes the transition.
		Game.Until(() => SequenceManager.GetTransitionState() == LoadingTransition.TransitionState.Max, 10);	// the list's tween ends it
		Game.Send("Execute");
		// The cost text is the base level times 200 for two materials, in "#,0" form: base level 7
		// gives "1,400G", after the red colour tag.
		Assert.Contains("消耗金币：" + NGUIFontColorTag.red + (lv * 200).ToString("#,0") + "G", Game.OpenDialog("进行合成。")._messageText);
		Game.Send("OnClickOK");
		Game.Settle("ComposeResult");
		Assert.All(mats, mat => Assert.Null(DataManager.user.player.GetCardInfoByIndex(mat)));
		// Two materials give the base two levels in this setup.
		Assert.Equal(lv + 2, DataManager.user.player.GetCardInfoByIndex(1).lv);
		Assert.Equal(gold - lv * 200, DataManager.user.player.money);	// base level x 100 per material
		SeqComposeResult result = Game.Find<SeqComposeResult>();
		// Game.Logged seems to collect the log output from the steps inside it, so an exception
		// thrown while the result screen animates fails the test even though nothing else is
		// asserted.
		Assert.DoesNotContain("Exception:", Game.Logged(() => {	// the gauge with its level-up logo, then taps on through the level-up panel
			Game.Until(() => Game.Get(result, "_state").ToString() == "Wait");
			// Keeps tapping until the scene goes back to Compose, however many panels come up on
			// the way.
			Game.Until(() => { Player.Tap(); return Game.Scene == "Compose"; });
		}));
		SequenceManager.ChangeSequence("Map");
		Back();
	}

	[Fact]
	public void Job21_SellRemovesTheCardAndAddsGold()
	{
		Game.ToMap();
		// Max takes the newest free card, which is also the easiest one to find in the list.
		long idx = FreeCards(1).Max();
		CardInfo card = DataManager.user.player.GetCardInfoByIndex(idx);
		// Selling gives both gold (the card's sellPrice) and rings (GetRingEquvalent), so both
		// totals are taken first.
		int gold = DataManager.user.player.money, rings = DataManager.user.player.item[(int)ItemCode.RING_01];
		SeqCompose seq = Enter<SeqCompose>("Compose");
		Game.Send("Switch");
		Game.Frames(30);
		Tap(Card(Game.Get(seq, "_panelCardList"), idx));
		Game.Send("Sell");
		Game.Send("OnClickOK");
		// The server answer arrives later; the card disappearing from the player data shows the
		// sale was applied.
		Game.Until(() => DataManager.user.player.GetCardInfoByIndex(idx) == null);
		Assert.Equal(gold + card.sellPrice, DataManager.user.player.money);
		Assert.Equal(rings + card.GetRingEquvalent(), DataManager.user.player.item[(int)ItemCode.RING_01]);
		Game.Frames(10);
		Game.Send("OnClickOK");
		Game.Send("OnClickMap");
		Back();
	}

	[Fact]
	public void Job22_GachaDrawsACardForFriendPointsAndTokenTradesRings()
	{
		Game.ToMap();
		int cards = DataManager.user.player.card.Length, pt = DataManager.user.player.gachaPt;
		SeqLottery.SetGlobalMode();
		SeqLottery lot = Enter<SeqLottery>("Lottery");
		// the fortune teller's first-visit story, tapped through
		Game.Until(() => { Player.Tap(); return Game.Get(lot, "_currentState").ToString() == "ModeSelect"; });
		// the page's count: ten draws cost more points than the player has, refused; two draws give two cards
		Assert.True(pt < 10 * DataManager.config.normalgacha_rate);
		Game.Send("WebViewGacha", "type=0&cnt=10&text=" + System.Uri.EscapeDataString("抽卡"));
		Game.Send("OnClickOK");
		// The refusal appears as a system window whose text ends in the error code, for example
		// "(Err:" plus the numeric value of ERR_GACHA_NOT_ENOUGH_GACHA_P plus ")".
		Game.Until(() => Game.Find<SystemWindow>() != null && Game.Find<SystemWindow>()._message.text.EndsWith("(Err:" + (int)DP_RESULT.ERR_GACHA_NOT_ENOUGH_GACHA_P + ")"));
		Game.Find<SystemWindow>().SendMessage("Execute");
		Game.Until(() => Game.Get(lot, "_currentState").ToString() == "ModeSelect");
		// A refused draw must not cost points.
		Assert.Equal(pt, DataManager.user.player.gachaPt);
		Game.Send("WebViewGacha", "type=0&cnt=2&text=" + System.Uri.EscapeDataString("抽卡"));
		Game.Send("OnClickOK");
		Game.Settle("Reward");
		Assert.Equal(cards + 2, DataManager.user.player.card.Length);
		// Each draw costs normalgacha_rate points: with a rate of 200, two draws take 400.
		Assert.Equal(pt - 2 * DataManager.config.normalgacha_rate, DataManager.user.player.gachaPt);
		Assert.Equal(2, SeqReward.GetCardListNum());
		SequenceManager.ChangeSequence("Map");
		Back();

		int rings = DataManager.user.player.item[(int)ItemCode.RING_01], fruits = DataManager.user.player.item[(int)ItemCode.STAMINA_01];
		lot = Enter<SeqLottery>("Lottery");
		// The first-visit story was done on the earlier visit, so this time the scene goes
		// straight to mode select.
		Game.Until(() => Game.Get(lot, "_currentState").ToString() == "ModeSelect");
		Game.Send("WebViewToken", "item=1&cnt=2&text=x");
		Game.Send("OnClickOK");
		// The token trade takes two rings and gives two stamina fruits.
		Game.Until(() => DataManager.user.player.item[(int)ItemCode.RING_01] == rings - 2);
		Assert.Equal(fruits + 2, DataManager.user.player.item[(int)ItemCode.STAMINA_01]);
		Game.Frames(5);
		Game.Send("OnClickOK");
		Game.Send("Back");
		Back();
	}

	// The shop with its list loaded (the first visit's guide closed).
	static SeqShop Shop()
	{
		SeqShop shop = Enter<SeqShop>("Shop");
		// On the first visit a guide dialog comes up before the list; either state ends this wait.
		Game.Until(() => Game.Get(shop, "_state").ToString() == "Select" || Game.Find<PanelCommonDialog>() != null);
		// OK closes the guide, and the list then loads.
		if (Game.Get(shop, "_state").ToString() != "Select") Game.Send("OnClickOK");
		Game.Until(() => Game.Get(shop, "_state").ToString() == "Select");
		return shop;
	}

	[Fact]
	public void Job23_ShopBuysTwoPhoenixFeathersForStones()
	{
		SeqShop shop = Shop();
		int stones = DataManager.user.player.soulStone, feathers = DataManager.user.player.item[(int)ItemCode.REVIVAL_01];
		// Goods 3 is the phoenix feather, the one row with a purchase limit.
		ShopItemDesc desc = DataManager.shop.list.First(d => d.goods_id == 3);
		int bought = desc.bought;
		// the rows: no limit shows dashes, a limit its remainder
		string[] remain = Object.FindObjectsOfType(typeof(ShopListItem)).Cast<ShopListItem>().OrderBy(i => i.name).Select(i => i._itemRemain.text).ToArray();
		// The limited row shows what is left, for example limit 5 with 1 bought gives "剩余4个".
		Assert.Equal(new[] { "----", "----", "剩余" + (desc.limit - bought) + "个" }, remain);
		shop.gameObject.SendMessage("OnSelectItem", desc);
		Game.Frames(10);
		var drum = (DrumRoll)Game.Get(shop, "_drumRoll");
		// The quantity drum holds one entry more than what is left, for 0 up to the remainder: 4
		// left gives 5 entries.
		Assert.Equal(1 + desc.limit - bought, ((List<DrumRollItem>)Game.Get(drum, "drumRollItemList")).Count);
		// Entry 2 is a quantity of two, which the feathers + 2 check below confirms.
		shop.gameObject.SendMessage("OnDecideNum", ((List<DrumRollItem>)Game.Get(drum, "drumRollItemList"))[2]);
		Game.Send("OnClickOK");
		Game.Until(() => DataManager.user.player.item[(int)ItemCode.REVIVAL_01] == feathers + 2);
		Assert.Equal(stones - 2 * desc.price, DataManager.user.player.soulStone);
		Game.Frames(10);
		Game.Send("OnClickOK");
		Game.Frames(10);
		// The list entry is found again by goods_id, so the check reads the shop list as it is
		// after the purchase.
		Assert.Equal(bought + 2, DataManager.shop.list.First(d => d.goods_id == 3).bought);
		Game.Send("OnClickMap");
		Back();
	}

	[Fact]
	public void Job24_StoneStoreAnswersUnpaidSoNothingIsBoughtUntilATestQueuesAPayment()
	{
		SeqShop shop = Shop();
		int stones = DataManager.user.player.soulStone;
		Game.Send("OnSelectCoinShop");
		var coin = (PanelCoinShop)Game.Get(shop, "_coinShop");
		Game.Until(() => coin.GetPanelState() == PanelCoinShop.PanelState.Select);
		coin.gameObject.SendMessage("Select", GameObject.Find("ShopItem_0"));
		// With nothing paid, the coin shop finishes its purchase flow without adding stones and
		// shows "购买失败".
		Game.Until(() => coin.GetPanelState() == PanelCoinShop.PanelState.Max);
		Assert.Equal(stones, DataManager.user.player.soulStone);
		Assert.Equal("购买失败", Game.Find<PanelCommonDialog>()._messageText);
		Game.Send("OnClickOK");
		Game.Until(() => Game.Get(shop, "_state").ToString() == "Select");

		// the map's check of unfinished store payments: none without a test's purchase, then one paid order
		PurchaseDelegate.ExecTransactionCommit();
		Assert.Equal(0, PurchaseDelegate.GetCommitingNum());
		// The transaction and order ids contain the current stone count, so they are tied to this
		// starting state; the receipt names the 10-stone product.
		PurchasePlugin.QueuePurchase("t-" + stones, "{\"productId\":\"stone_010\",\"orderId\":\"o-" + stones + "\"}", "sig");
		PurchaseDelegate.ExecTransactionCommit();
		// The commit runs asynchronously; the wait ends when it has no orders left in flight.
		Game.Until(() => PurchaseDelegate.GetCommitingNum() == 0);
		Assert.Equal(PurchaseDelegate.ePurchaseStatus.Success, PurchaseDelegate.GetPurchaseStatus());
		Assert.Equal(stones + 10, DataManager.user.player.soulStone);
		// Only PurchasePlugin.FinishTransaction removes a pending purchase, so 0 means the commit
		// closed the store transaction after it was paid.
		Assert.Equal(0, PurchasePlugin.GetPurchaseItemNum());
		Game.Send("OnClickMap");
		Back();
	}

	// The rows of a friend tab's list.
	static FriendListItem[] Rows(Component tab)
	{
		// The rows come from the tab's private list object, so only rows that exist at that moment
		// are counted.
		return ((Component)Game.Get(tab, "_friendList")).GetComponentsInChildren<FriendListItem>();
	}

	static FriendListItem Row(Component tab, int uid)
	{
		// null when no row has that uid yet (or any longer), which the waits below rely on.
		return Rows(tab).FirstOrDefault(i => i.friendInfo.uid == uid);
	}

	[Fact]
	public void Job25_FriendRequestsAcceptedAndTurnedDownFriendReleasedAndPlayerFoundAndAsked()
	{
		SeqFriend seq = Enter<SeqFriend>("Friend");
		var notice = (PanelFriendNotice)Game.Get(seq, "_panelNotice");
		// The requests tab fills in after the scene opens, so the test waits for a known request
		// row before touching any.
		Game.Until(() => Row(notice, 20004) != null);	// requests pending: the requests tab opens
		Row(notice, 20002).SendMessage("OnClickAccept");
		Game.Send("OnClickOK");
		Game.Until(() => Row(notice, 20002) == null);
		Assert.True(DataManager.user.isFriend(20002));
		Row(notice, 20004).SendMessage("OnClickReject");
		Game.Send("OnClickOK");
		Game.Until(() => Row(notice, 20004) == null);
		// After one accept and one reject no requests remain, and the request count matches.
		Assert.Empty(DataManager.user.offeredList);
		Assert.Equal(0, DataManager.user.offereds);

		var manage = (PanelFriendManage)Game.Get(seq, "_panelManage");
		Game.Send("OnClickFriendManage");
		Game.Until(() => Row(manage, 20002) != null);
		// The accepted request now shows as a friend beside the existing one.
		Assert.Equal(new[] { 20001, 20002 }, Rows(manage).Select(i => i.friendInfo.uid).OrderBy(u => u));
		Row(manage, 20001).SendMessage("OnClickIcon");	// a friend's character info, closed by Back
		Game.Until(() => GameObject.Find("UI_Root_CharaInfo") != null);
		// The device back key closes the character info window, as the Back button would.
		Game.Send("OnAndroidKeyDown");
		Game.Until(() => GameObject.Find("UI_Root_CharaInfo") == null);
		Row(manage, 20002).SendMessage("OnClickReject");
		Game.Send("OnClickOK");
		Game.Until(() => Row(manage, 20002) == null);
		Assert.False(DataManager.user.isFriend(20002));
		// Releasing friend 20002 leaves one friend.
		Assert.Equal(1, DataManager.user.player.friendCnt);

		var search = (PanelFriendSearch)Game.Get(seq, "_panelSearch");
		Game.Send("OnClickFriendSearch");
		Game.Frames(20);
		((UIInput)Game.Get(search, "_inputID")).text = "20003";
		Game.Send("OnClickSearchButton");
		Game.Until(() => Row(search, 20003) != null);
		Row(search, 20003).SendMessage("OnClickAccept");
		Game.Send("OnClickOK");
		Game.Until(() => Row(search, 20003) == null);
		Game.Frames(5);
		// Several dialogs may be open at once, so any one of them with the sent message passes.
		Assert.Contains(Object.FindObjectsOfType(typeof(PanelCommonDialog)), d => ((PanelCommonDialog)d)._messageText == "好友申请已发送！");
		Game.Send("OnClickOK");
		Game.Send("OnClickMap");
		Back();
	}

	/// <summary>
	/// The scene's private list of present rows; removed rows may leave null entries, which the
	/// check below rules out.
	/// </summary>
	static List<PresentInfoItem> Presents(SeqPresent seq) { return (List<PresentInfoItem>)Game.Get(seq, "_presentItems"); }

	[Fact]
	public void Job26_PresentsReceivedOneThenAllButCardsThenAll()
	{
		SeqPresent seq = Enter<SeqPresent>("Present");
		Game.Until(() => Game.Get(seq, "_state").ToString() == "Selecting");
		PresentInfoItem gold = Presents(seq).First(p => p.GetPresentInfo().data.type == TreasureKind.gold);
		int money = DataManager.user.player.money, val = gold.GetPresentInfo().data.val, idx = gold.GetPresentInfo().idx;
		gold.OnClickReceive();
		// A gold present adds its val to the player's money, for example 1000 gold with val 500
		// makes 1500.
		Game.Until(() => DataManager.user.player.money == money + val);
		Game.Send("OnClickOK");
		Game.Until(() => Game.Get(seq, "_state").ToString() == "Selecting");
		// The received present must be gone from both the scene rows and the player's present
		// list.
		Assert.DoesNotContain(Presents(seq), p => p == null || p.GetPresentInfo().idx == idx);
		Assert.DoesNotContain(DataManager.user.player.presentList, p => p.idx == idx);

		int cards = DataManager.user.player.card.Length, cardGifts = DataManager.user.player.presentList.Count(p => p.data.isCardType);
		// The next step needs at least one card present to hold back.
		Assert.True(cardGifts > 0);
		seq.OnClickReceiveExceptCards();
		// Receiving all but cards leaves only card presents and adds no cards.
		Game.Until(() => DataManager.user.player.presentList.All(p => p.data.isCardType));
		Assert.Equal(cards, DataManager.user.player.card.Length);
		Game.Send("OnClickOK");
		Game.Until(() => Presents(seq).Count == cardGifts);

		seq.OnClickReceiveAll();
		Game.Settle("Reward");
		Assert.Empty(DataManager.user.player.presentList);
		// Receiving the rest then adds one card for each card present and shows all of them on the
		// reward screen.
		Assert.Equal(cards + cardGifts, DataManager.user.player.card.Length);
		Assert.Equal(cardGifts, SeqReward.GetCardListNum());
		SequenceManager.ChangeSequence("Map");
		Back();
	}


	[Fact]
	public void Job27_SoundAndPushSettingsAreSavedLocallyAndOnTheServer()
	{
		PanelOption option = Enter<SeqOption>("Option")._panelOption;
		// Menu entry 3 opens the sound and push settings.
		option.SelectMenu(option._objMenus[3]);
		Game.Frames(10);
		var sound = (PanelSoundSetting)Game.Get(option, "_panelSoundSetting");
		// The slider runs from 0 to 1 and the label shows a tenth: 0.3 shows "3".
		sound.OnBGMSliderChange(0.3f);
		sound.gameObject.SendMessage("SelectPushInfo", sound._btnPushInfo[0].gameObject);
		sound.gameObject.SendMessage("SelectPushRaid", sound._btnPushRaid[1].gameObject);
		// Index 0 turns a push setting on and index 1 turns it off, as the saved 1, 0, 1 below
		// shows.
		sound.gameObject.SendMessage("SelectPushAP", sound._btnPushAp[0].gameObject);	// kept on: the full-AP notice is another job's
		Assert.Equal("3", ((UILabel)Game.Get(sound, "_volBGMLabel")).text);
		Game.Send("OnClickBack");	// leaving saves
		Back();
		Game.Frames(10);
		Assert.Equal(0.3f, PlayerPrefs.GetFloat("BGMVol"));
		// In the same order as the buttons above: info on, raid off, full-AP recovery on.
		Assert.Equal(new[] { 1, 0, 1 }, new[] { PlayerPrefs.GetInt("PushEnable"), PlayerPrefs.GetInt("PushRaid"), PlayerPrefs.GetInt("PushRecover") });
		// The server stores push info and full recovery as bits of one flag; raid is off, so its
		// bit is not set.
		int flag = (int)(OPTION_FLAGS.USE_PUSH_NOTIFY | OPTION_FLAGS.NOTIFY_FULL_RECOVER);
		// Reloads all data until the flags match; the assert fails on the 51st try (i = 50), after
		// about one second of 20 ms pauses.
		for (int i = 0; ; i++) {	// the server's copy, once the save has reached it
			Game.Call(r => DataManager.accessor.updateAllData(r));
			if (DataManager.user.player.optionFlag == flag) break;
			Assert.True(i < 50, "option flags not saved");
			System.Threading.Thread.Sleep(20);
		}
	}

	[Fact]
	public void Job28_RenameSetsPlayerAndHeroNamesAndRefusesTooLongOnes()
	{
		PanelOption option = Enter<SeqOption>("Option")._panelOption;
		// Menu entry 4 opens the name change.
		option.SelectMenu(option._objMenus[4]);
		// Switches between two names so each run makes a real change, whatever name is there at
		// the start.
		string user = DataManager.user.player.name == "玩家甲" ? "玩家乙" : "玩家甲", hero = "勇者乙";
		option.gameObject.SendMessage("OnSubmitUser", user);
		option.gameObject.SendMessage("OnSubmitHero", hero);
		option.ReqNameChange();
		// Waits for both the result dialog and the new name, since the dialog can appear before
		// the data is applied.
		Game.Until(() => Game.Find<PanelCommonDialog>() != null && DataManager.user.player.name == user);
		Assert.Equal(hero, DataManager.user.player.heroName);
		Game.Send("OnClickOK");
		Game.Frames(10);

		// Seven characters is over the hero name limit, so the request is refused before anything
		// is sent.
		option.gameObject.SendMessage("OnSubmitHero", "七个字的名字啊");	// 7 characters: refused here, nothing sent
		option.ReqNameChange();
		Assert.False(option._btnChangeName.isEnabled);
		Game.Send("OnClickOK");
		// Closing the refusal puts the last accepted hero name back in the field and enables the
		// button again.
		Assert.Equal(hero, option._inputHeroName.text);
		Assert.True(option._btnChangeName.isEnabled);
		// A fresh load from the server shows that neither name was changed by the refused request.
		Game.Call(r => DataManager.accessor.updateAllData(r));
		Assert.Equal(user, DataManager.user.player.name);
		Assert.Equal(hero, DataManager.user.player.heroName);
		Game.Send("OnClickBack");
		Back();
	}

	[Fact]
	public void Job29_DownloadAllFetchesEveryMissingBundle()
	{
		PanelOption option = Enter<SeqOption>("Option")._panelOption;
		// Deleting one bundle makes sure at least one file is missing, even when everything was
		// downloaded before.
		System.IO.File.Delete(FileLoader.GetDocumentsPath() + "/Bundle/BGM/BGM_TITLE.unity3d");
		// Banner folders are left out of the missing-file check.
		var ignore = new List<string> { "Banner", "RaidBanner" };
		Assert.Contains("BGM/BGM_TITLE.unity3d", DataManager.file.getNonExistFileList(null, ignore));
		// Menu entry 8 opens the download panel.
		option.SelectMenu(option._objMenus[8]);
		Game.Frames(5);
		if (Game.Find<PanelCommonDialog>() != null) Game.Send("OnClickOK");	// first-time explanation
		var panel = (PanelDownload)Game.Get(option, "_panelDownload");
		panel.Download();
		Game.Until(() => Game.Get(panel, "_opMode").ToString() == "Done");
		Assert.Empty(DataManager.file.getNonExistFileList(null, ignore));
		// The whole set is downloaded: nothing is missing and the label reads "100%".
		Assert.Equal("100%", panel.labelProgress.text);
		Game.Frames(5);
		Game.Send("OnClickOK");
		Game.Send("OnClickBack");
		Back();
	}

	// ---- rules ----

	static CardInfo NewCard(long idx, int cid, int lv, int exp = 0, int price = 0)
	{
		// A bare card holding only the fields the sort, cost and sell rules read; the cost comes
		// from the character id.
		return new CardInfo(cid, CardType.Chara) { idx = idx, lv = lv, exp = exp, sellPrice = price };
	}

	static long[] Idx(List<PartyManager.MemberData> list) { return list.Select(m => m._cardInfo.idx).ToArray(); }

	// A list item as the card lists make them, holding one member of a formation.
	static CardListItem Item(PartyManager pm, int party, long idx)
	{
		var go = (GameObject)Object.Instantiate(Resources.Load("2D/Prefab/Party/CardListItem"));
		CardListItem item = go.GetComponent<CardListItem>();
		// The member is looked up by idx in party's default list, so an idx that is not listed
		// throws from First.
		item.Initialize(null, go, pm.GetPartySelectMember(party, PartyManager.SortType.Default, PartyManager.FilterType.None).First(m => m._cardInfo.idx == idx));
		return item;
	}

	[Fact]
	public void PartyManagerCostCountsMainAndReserveMembersAndSortsFollowTheirRules()
	{
		Game.ToMap();
		// The test changes this player heavily; the real one is kept aside and restored in
		// finally, so later tests see the server's data.
		PlayerInfo saved = DataManager.user.player;
		try {
			PlayerInfo p = saved.DeepCopy();
			DataManager.user.player = p;
			// costs: 7015 5, 1001 4, 1002 5, 1003 4, 1004 6
			p.card = new[] { NewCard(1, 7015, 5), NewCard(2, 1001, 3, 0, 300), NewCard(3, 1004, 3), NewCard(4, 1002, 7),
				NewCard(5, 1003, 3, 0, 100), NewCard(6, 1001, 2, 10, 500), NewCard(7, 1001, 1, 50, 100) };
			p.nowFormIdx = 0;
			p.mainForm = new long[] { 1, 2, -1, -1 };
			p.subForm = new long[] { 3, -1 };
			// Every stored formation is emptied first, so only the cards set next count as
			// members.
			for (int i = 0; i < p.forms.Length; i++) { p.forms[i].mainForm = new long[] { -1, -1, -1, -1 }; p.forms[i].subForm = new long[] { -1, -1 }; }
			p.forms[1].mainForm[0] = 4;
			// The deck is cleared so the party data comes only from the formations set above.
			p.deck = null;
			var pm = new PartyManager();
			const PartyManager.FilterType all = PartyManager.FilterType.None;

			// Party 0 is cards 1, 2 and 3: ids 7015, 1001 and 1004, costing 5 + 4 + 6 = 15, with
			// the reserve card included.
			Assert.Equal(5 + 4 + 6, pm.GetTotalPartyCost(0));
			// Party 1 is only card 4 (id 1002), cost 5.
			Assert.Equal(5, pm.GetTotalPartyCost(1));
			// formation order: this party's main members, its reserve, the other parties' members, then the rest by idx
			Assert.Equal(new long[] { 1, 2, 3, 4, 5, 6, 7 }, Idx(pm.GetPartySelectMember(0, PartyManager.SortType.Default, all)));
			Assert.Equal(new long[] { 4, 1, 2, 3, 5, 6, 7 }, Idx(pm.GetPartySelectMember(1, PartyManager.SortType.Default, all)));
			// GetOrder puts the newest idx first.
			Assert.Equal(new long[] { 7, 6, 5, 4, 3, 2, 1 }, Idx(pm.GetAllCards(PartyManager.SortType.GetOrder, all)));
			// level, ties by character id
			Assert.Equal(new long[] { 4, 1, 2, 5, 3, 6, 7 }, Idx(pm.GetAllCards(PartyManager.SortType.Lv_High, all)));
			// Card 3 costs 6; cards 4 and 1 both cost 5, and card 4 comes first with level 7
			// against 5.
			Assert.Equal(new long[] { 3, 4, 1 }, Idx(pm.GetAllCards(PartyManager.SortType.Cost_High, all)).Take(3));	// ties by level
			// Sell prices 500 (card 6) and 300 (card 2) come first; the low-price order ends with
			// the same two reversed.
			Assert.Equal(new long[] { 6, 2 }, Idx(pm.GetAllCards(PartyManager.SortType.SellValue_High, all)).Take(2));
			Assert.Equal(new long[] { 2, 6 }, Idx(pm.GetAllCards(PartyManager.SortType.SellValue_Low, all)).Skip(5));
			// most copies first, the copies by experience
			Assert.Equal(new long[] { 7, 6, 2 }, Idx(pm.GetAllCards(PartyManager.SortType.CardNum_High, all)).Take(3));
			// Card 5 (id 1003) is the only healer.
			Assert.Equal(new long[] { 5 }, Idx(pm.GetAllCards(PartyManager.SortType.Default, PartyManager.FilterType.Healer)));

			// the card picked to swap comes first; swapping it in for a member moves the cost with it
			CardListItem member = Item(pm, 0, 2), other = Item(pm, 0, 4);
			pm.SetChangeTarget(other);
			// While card 4 is picked, it heads party 0's list even though it is not in that party.
			Assert.Equal(4, Idx(pm.GetPartySelectMember(0, PartyManager.SortType.Default, all))[0]);
			pm.SetChangeTarget(member);
			// With card 2 picked, ChangeTypeParty puts card 4 in its place.
			Assert.True(pm.ChangeTypeParty(0, other));
			Assert.Equal(new long[] { 1, 4, -1, -1 }, pm.GetMainMemberArray(0));
			// Card 4 (cost 5) replaces card 2 (cost 4): 5 + 5 + 6 = 16.
			Assert.Equal(5 + 5 + 6, pm.GetTotalPartyCost(0));
			Assert.True(pm.IsFormationChanged());
			// a member taken out leaves the slots closed up; a card locked since is reported to the server
			pm.SetChangeTarget(member);
			Assert.True(pm.RemoveFromParty(1));
			// After the removal party 1 has no members left and its cost is 0.
			Assert.Equal(new long[] { -1, -1, -1, -1 }, pm.GetMainMemberArray(1));
			Assert.Equal(0, pm.GetTotalPartyCost(1));
			// The lock is set after the manager was made, and the manager reports it as a lock
			// change for the server.
			p.GetCardInfoByIndex(5).locked = true;
			Assert.True(pm.IsLockMemberChanged());
			Assert.Equal(new long[] { 5 }, pm.setLocked);
			Assert.Empty(pm.setUnlocked);
			// The list items came from a prefab, so they are destroyed to leave the scene as it
			// was.
			Object.Destroy(member.gameObject);
			Object.Destroy(other.gameObject);
		} finally {
			DataManager.user.player = saved;
		}
	}

	// A server answer (JSON with ' for ") through the accessor's dispatch of its body nodes.
	static List<RES_TYPE> Dispatch(string json)
	{
		// Swapping ' for " keeps the JSON in these literals readable; a value containing ' would
		// also be changed. MiniJSON returns a dictionary with whole numbers as int; a null result
		// means nothing matched, as in the first assert below.
		return DataManager.accessor.dispatchServerData((Dictionary<string, object>)MiniJSON.Json.Deserialize(json.Replace('\'', '"')));
	}

	/// <summary>
	/// Shares its name with the list-item lookup above; the parameter types choose which one is
	/// called.
	/// </summary>
	static string Card(long idx, int cid, int lv) { return "{'id':" + cid + ",'hp':100,'atk':100,'type':0,'idx':" + idx + ",'lv':" + lv + "}"; }

	/// <summary>
	/// Friend cards get idx 900000 + uid, far from the player's own card idx values.
	/// </summary>
	static string Friend(int uid) { return "{'uid':" + uid + ",'name':'f" + uid + "','card':" + Card(900000 + uid, 1001, 1) + "}"; }

	[Fact]
	public void DataAccessorAppliesEachBodyNodeByItsTypeAndProc()
	{
		Game.ToMap();
		PlayerInfo saved = DataManager.user.player;
		FriendInfo[] friends = DataManager.user.friendList;
		int expire = DataManager.user.FriendListExpire;
		try {
			// p is the copy the dispatch changes; it is taken again after a REPLACE below puts in
			// a new object.
			PlayerInfo p = DataManager.user.player = saved.DeepCopy();
			// no body: nothing; nested arrays: one flat list of types; a node without proc is refused
			Assert.Null(Dispatch("{'res':0}"));
			Assert.Equal(new[] { RES_TYPE.STONE_CNT, RES_TYPE.GET_CARD_ID, RES_TYPE.PROC_ERROR },
				Dispatch("{'body':[[{'type':15,'proc':0,'data':77},{'type':11,'proc':2,'data':[1001,9999]}],{'type':0,'data':{}}]}"));
			Assert.Equal(77, p.soulStone);
			// Proc 2 (APPEND) adds the card ids to ownedCard without doubling 1001.
			Assert.Equal(1, p.ownedCard.Count(c => c == 1001));
			Assert.Contains(9999, p.ownedCard);

			// user data: OVERRIDE keeps what it does not name; REPLACE starts over
			int lv = p.lv;
			Dispatch("{'body':[{'type':0,'proc':1,'data':{'name':'甲'}}]}");
			Assert.Equal("甲", DataManager.user.player.name);
			Assert.Equal(lv, DataManager.user.player.lv);
			Dispatch("{'body':[{'type':0,'proc':0,'data':{'name':'乙','lv':3}}]}");
			// Proc 0 (REPLACE) puts in a new player object, so the old reference p no longer sees
			// the data.
			Assert.NotSame(p, DataManager.user.player);
			p = DataManager.user.player;
			Assert.Equal("乙", p.heroName);
			// Fields the REPLACE data does not name start over, for example tutorial becomes -1.
			Assert.Equal(-1, p.tutorial);

			// cards: REPLACE, APPEND (a known idx overwritten, a new one added, both to the reward list), OVERRIDE by idx, REMOVE
			Dispatch("{'body':[{'type':1,'proc':0,'data':[" + Card(1, 7015, 1) + "," + Card(2, 1001, 1) + "]}]}");
			Dispatch("{'body':[{'type':1,'proc':2,'data':[" + Card(2, 1001, 4) + "," + Card(3, 1002, 1) + "]}]}");
			Assert.Equal(new long[] { 1, 2, 3 }, p.card.Select(c => c.idx));
			Assert.Equal(4, p.GetCardInfoByIndex(2).lv);
			// Both appended cards, the overwritten idx 2 and the new idx 3, go to the reward list.
			Assert.Equal(2, SeqReward.GetCardListNum());
			Dispatch("{'body':[{'type':1,'proc':1,'data':[" + Card(3, 1002, 9) + "]}]}");
			Assert.Equal(9, p.GetCardInfoByIndex(3).lv);
			Dispatch("{'body':[{'type':1,'proc':3,'data':[{'idx':1},{'idx':3}]}]}");
			// REMOVE needs only the idx of each card; card 2 is the only one left.
			Assert.Equal(new long[] { 2 }, p.card.Select(c => c.idx));

			// items: ids 1..14 only
			Dispatch("{'body':[{'type':2,'proc':0,'data':[{'item_id':1,'cnt':8},{'item_id':15,'cnt':8}]}]}");
			// Item id 15 is outside 1..14 and is skipped; id 1 gets 8.
			Assert.Equal(8, p.item[1]);

			// friends: the count follows the list
			Dispatch("{'body':[{'type':3,'proc':0,'data':{'list':[" + Friend(1) + "," + Friend(2) + "],'validtime':5}}]}");
			Dispatch("{'body':[{'type':3,'proc':2,'data':{'list':[" + Friend(2) + "," + Friend(3) + "]}}]}");
			// APPEND merges by uid, so friend 2 is not listed twice.
			Assert.Equal(new[] { 1, 2, 3 }, DataManager.user.friendList.Select(f => f.uid));
			Dispatch("{'body':[{'type':3,'proc':3,'data':{'list':[" + Friend(1) + "]}}]}");
			Assert.Equal(new[] { 2, 3 }, DataManager.user.friendList.Select(f => f.uid));
			Assert.Equal(2, p.friendCnt);
			Assert.Equal(5, DataManager.user.FriendListExpire);

			// presents: REMOVE by idx, the count follows
			Dispatch("{'body':[{'type':13,'proc':0,'data':[{'idx':1,'data':{'type':7,'val':1}},{'idx':2,'data':{'type':7,'val':1}}]}]}");
			Dispatch("{'body':[{'type':13,'proc':3,'data':[{'idx':1}]}]}");
			Assert.Equal(new[] { 2 }, p.presentList.Select(x => x.idx));
			// One present is left, so the count is 1.
			Assert.Equal(1, p.presentCnt);

			// formations: REPLACE sets every party and the current one, REMOVE clears the named ones
			Dispatch("{'body':[{'type':20,'proc':0,'data':{'nowFormIdx':1,'mainForm0':[2,-1,-1,-1],'subForm0':[-1,-1],'mainForm1':[2,5,-1,-1],'subForm1':[6,-1]}}]}");
			Assert.Equal(1, p.nowFormIdx);
			Assert.Equal(new long[] { 2, 5, -1, -1 }, p.forms[1].mainForm);
			Assert.Equal(new long[] { 6, -1 }, p.forms[1].subForm);
			Assert.Equal(new long[] { -1, -1, -1, -1 }, p.forms[2].mainForm);
			// An empty array under REMOVE still clears the whole named party to -1 and leaves
			// party 0 alone.
			Dispatch("{'body':[{'type':20,'proc':3,'data':{'mainForm1':[]}}]}");
			Assert.Equal(new long[] { -1, -1, -1, -1 }, p.forms[1].mainForm);
			Assert.Equal(new long[] { 2, -1, -1, -1 }, p.forms[0].mainForm);
		} finally {
			// The dispatches also changed the friend list and its expiry outside the player
			// object, so those are restored too.
			DataManager.user.player = saved;
			DataManager.user.friendList = friends;
			DataManager.user.FriendListExpire = expire;
		}
	}
}
