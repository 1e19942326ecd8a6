/*
 * Shows the list of event results and, for a chosen one, its rank and digest text, and plays its
 * opening or ending drama. SetScenarioPage picks the view: a pending static _targetEventID is
 * resolved to an index into DataManager.cover.result; otherwise _targetEventIdx decides between
 * the list and the digest. SelectMenu stores the picked index and the list's scroll value, then
 * asks PanelScenario to switch to the chronicle scenario; with the index set, the next
 * SetScenarioPage shows the digest. Back clears the selection so the list is shown again,
 * restoring its saved scroll value.
 */
#define DISP_DEBUG_LOG

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 物語／イベントメニュー画面制御
/// </summary>
public class PanelChronicle : PanelScenarioBase
{
	/// <summary>
	/// 選択状態にあるアイテムの保持用
	/// </summary>
	public static int _targetEventID = -1;

	/// <summary>
	/// 右ページのキャンペーン選択アイテム領域
	/// </summary>
	public GameObject _nullRightScrollMenu = null;

	/// <summary>
	/// 右ページのイベント詳細領域
	/// </summary>
	public GameObject _nullRightEventDigest = null;

	/// <summary>
	/// キャンペーンリストのパネル
	/// </summary>
	public UIDraggablePanel _panelCampaignList = null;
	
	/// <summary>
	/// キャンペーンリストのアイテム親
	/// </summary>
	public UIGrid _listRoot = null;

	/// <summary>
	/// スクロールバー制御
	/// </summary>
	public UIScrollBar _scrollBar = null;

	/// <summary>
	/// イベント詳細文のスクロールパネル
	/// </summary>
	public UIDraggablePanel _panelTxtScroll = null;

	/// <summary>
	/// イベント詳細文スクロールのアイテム
	/// </summary>
	public GameObject _nullScrollTxt = null;

	/// <summary>
	/// イベント順位表示
	/// </summary>
	public UILabel _txtRankNum = null;

	/// <summary>
	/// イベント詳細文
	/// </summary>
	public UILabel _txtEventDigest = null;

	/// <summary>
	/// キャンペーンアイテム管理
	/// </summary>
	List<CampMenuItem> _menuItems = null;

	/// <summary>
	/// 選んでいるアイテムのリストNo
	/// </summary>
	int _targetEventIdx = -1;

	/// <summary>
	/// キャンペーン側から戻ってきたときのスクロールの値
	/// </summary>
	float _lastEpisodeScrollVal = 0;

	/// <summary>
	/// イベントパネルの情報管理
	/// </summary>
	CoverResult _result = null;

	/// <summary>
	/// 下にスクロールした際の入れ替え判定ライン
	/// </summary>
	float _borderTop = 0f;
	
	/// <summary>
	/// 上にスクロールした際の入れ替え判定ライン
	/// </summary>
	float _borderBtm = 0f;

	/// <summary>
	/// パネル初期化
	/// </summary>
	/// <param name="panelScenario">物語ロータリー画面制御</param>
	public override void Initialize(PanelScenario panelScenario)
	{
		DebugUtils.Log("PanelChronicle.InitPanel()", eDebugLogLevel.Verbose);

		base.Initialize(panelScenario);

		_menuItems = new List<CampMenuItem>();
		_targetEventIdx = -1;
		_lastEpisodeScrollVal = 0f;
		// Stays hidden until CreateEventList shows it.
		_scrollBar.gameObject.SetActive(false);
		
		_type = MenuType.SelectEpisode;

		GameObject root = GameObject.Find("UI_Root");
		float uiRootScale =  root.transform.localScale.y;
		// The borders are ±400 units multiplied by the UI root's Y scale, and are handed to each
		// menu item in CreateEventList.
		_borderTop = 400f * uiRootScale;
		_borderBtm = -400f * uiRootScale;
	}

	/// <summary>
	/// イベント一覧画面に変更する
	/// </summary>
	public override void SetScenarioPage()
	{
		DebugUtils.Log("PanelChronicle.SetScenarioPage(): _targetEventIdx = " + _targetEventIdx + ", _targetEventID = " + _targetEventID, eDebugLogLevel.Verbose);

		// キャンペーンに送ったIDに基づき戻る先を変えてあげる
		if (_targetEventID >= 0) {
			_targetEventIdx = -1;
			int i = 0;
			foreach(CoverResult result in DataManager.cover.result) {
				if (result.cover_id == _targetEventID) {
					_targetEventIdx = i;
					break;
				}
				i++;
			}
			_targetEventID = -1;

			// 対象データが見つかったら
			if (_targetEventIdx >= 0) {
				_result = DataManager.cover.result[_targetEventIdx];
				// Set here because this path can be reached without SelectMenu having set it.
				_type = MenuType.SelectQuest;
				string name = _result.name;
				_panelScenario.SetCategory(PanelScenario.ScenarioType.Chronicle, name);
				CreateEventDigest();
			} else {
				// なかったらとりあえずカテゴリ一覧に
				_panelScenario.SetCategory(PanelScenario.ScenarioType.Chronicle);
				CreateEventList();
			}
		} else if (_targetEventIdx < 0) {
			// イベント一覧をつくる
			_panelScenario.SetCategory(PanelScenario.ScenarioType.Chronicle);
			CreateEventList();
		} else {
			// An out-of-range index builds nothing.
			if (_targetEventIdx < DataManager.cover.result.Length) {
				_result = DataManager.cover.result[_targetEventIdx];
		
				string name = _result.name;
				_panelScenario.SetCategory(PanelScenario.ScenarioType.Chronicle, name);

				DebugUtils.Log("EventID = " + _result.cover_id, eDebugLogLevel.Verbose);
				CreateEventDigest();
			}
		}
	}

	/// <summary>
	/// メニュー選択
	/// </summary>
	/// <param name="menuItem">物語パネルのメニュー</param>
	public override void SelectMenu(GameObject menuItem)
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		CampMenuItem campItem = menuItem.GetComponent<CampMenuItem>();
		_targetEventIdx = campItem.GetIndex();
		_type = MenuType.SelectQuest;
		// Saved so that CreateEventList can restore the list's position on return.
		_lastEpisodeScrollVal = _scrollBar.scrollValue;
		_scrollBar.gameObject.SetActive(false);

		_panelScenario.ChangeScenario(PanelScenario.ScenarioType.Chronicle);
	}

	/// <summary>
	/// メニューのリセット
	/// </summary>
	public override void ResetPanel()
	{
		_type = MenuType.SelectEpisode;
		_targetEventID = -1;
		_targetEventIdx = -1;
	}

	/// <summary>
	/// 戻るボタン押下処理
	/// </summary>
	/// <returns>メニュー内で戻るで済んだらtrue。いきなり戻りたかったらfalse。</returns>
	public override bool Back()
	{
		// Captured before ResetPanel sets the type back to SelectEpisode.
		MenuType type = _type;
		ResetPanel();

		switch(type) {
		case MenuType.SelectEpisode:
			// At list level nothing changes page: the saved scroll is forgotten, the bar is
			// hidden, and the method still returns true.
			_lastEpisodeScrollVal = 0f;
			_scrollBar.gameObject.SetActive(false);
			break;
		case MenuType.SelectQuest:
			// From the digest, _targetEventIdx is now −1, so the next page setup builds the list.
			_panelScenario.ChangeScenario(PanelScenario.ScenarioType.Chronicle);
			break;
		}
		return true;
	}

	/// <summary>
	/// 左ページの表示
	/// </summary>
	/// <param name="hide">非表示にしたいのか。表示したいのか</param>
	public override void HideLeftPages(bool hide)
	{
		// 一覧表示中は左ページを表示しない
		if (!hide && _type == MenuType.SelectEpisode) return;
		
		// Hiding is always allowed; showing is refused while the list is displayed.
		_nullLeftPages.SetActive(!hide);
	}
	
	/// <summary>
	/// イベントリストを生成
	/// </summary>
	void CreateEventList()
	{
		DebugUtils.Log("CreateEventList()", eDebugLogLevel.Verbose);
		
		_panelScenario.SetPageType(true);
		_nullLeftPages.SetActive(false);
		_nullRightEventDigest.SetActive(false);
		_nullRightScrollMenu.SetActive(true);
		
		// generate menu item prefabs
		int listNum = _menuItems.Count;
		// Counts the results bound to items. Items at or past this count are hidden, not
		// destroyed.
		int createNeedNum = 0;
		
		CoverResult[] cover = DataManager.cover.result;
		// With no results, no item is bound and every existing item is hidden.
		if (cover == null) {
			DebugUtils.Log("PanelChronicle.CreateEventList(): cover.result == null", eDebugLogLevel.Verbose);
			
		} else {
			GameObject item = null;
			CampMenuItem menuItem = null;
			for (int i = 0; i < cover.Length; i++) {
				if (i >= listNum) {
					item = NGUITools.AddChild(_listRoot.gameObject, Resources.Load("2D/Prefab/Scenario/CampainMenuItem") as GameObject);
					item.name = string.Format("EventMenuItem_{0:D3}", i);
					menuItem = item.GetComponent<CampMenuItem>();
					menuItem.InitMenuItem(this, _borderTop, _borderBtm);
					_menuItems.Add(menuItem);
				} else {
					menuItem = _menuItems[i];
					menuItem.gameObject.SetActive(true);
				}
				menuItem.SetEvent(i, cover[i], CampMenuItem.MenuState.Active);
				createNeedNum++;
			}
		}

		// hide rest gameobject
		for (int i = createNeedNum; i < listNum; i++) {
			_menuItems[i].gameObject.SetActive(false);
		}

		// reposition
		_panelCampaignList.DisableSpring();
		// The grid is laid out and scrolled to the top only when at least one item is shown.
		if (createNeedNum > 0) {
			_listRoot.Reposition();
			_panelCampaignList.ResetPosition();
		}

		// 勝手に補正が入って見せたい位置から動かされてしまうので、戻す
		_scrollBar.gameObject.SetActive(true);
		// The bar is kept active but invisible, and it puts the saved list position back.
		_scrollBar.alpha = 0.0f;
		_scrollBar.scrollValue = _lastEpisodeScrollVal;
	}

	/// <summary>
	/// イベントクエスト導入文の生成
	/// </summary>
	void CreateEventDigest()
	{
		DebugUtils.Log("CreateEventDigest()", eDebugLogLevel.Verbose);

		_panelScenario.SetPageType(true);
		_nullLeftPages.SetActive(true);
		_nullRightEventDigest.SetActive(true);
		_nullRightScrollMenu.SetActive(false);
		int rank = _result.rank;
		_txtRankNum.text = "第" + rank + "位";

		string s = _result.text;
		// 主人公名のプレースホルダーを置換
		s = s.Replace("※※※※※※", DataManager.user.player.heroName);
		// The text is laid out at width 282 first. If ReProcessText changes the line breaks, the
		// width grows by 0.7 × the label's X scale and the reprocessed text is set.
		_txtEventDigest.lineWidth = 282;
		_txtEventDigest.text = s;
		// 改行処理をやり直し、変化があれば行幅を広げて再設定
		string replacedText = _txtEventDigest.processedText;
		replacedText = StringExtensions.ReProcessText(replacedText);

		if (_txtEventDigest.processedText != replacedText) {
			_txtEventDigest.lineWidth += (int)(_txtEventDigest.transform.localScale.x * 0.7f);
			_txtEventDigest.text = replacedText;
		}
		
		// The collider is sized to the text so the digest can be dragged; its centre z is set to
		// 0.
		BoxCollider collider = NGUITools.AddWidgetCollider(_nullScrollTxt);
		Vector3 tmp = collider.center;
		tmp.z = 0;
		collider.center = tmp;
		_panelTxtScroll.DisableSpring();
		_panelTxtScroll.ResetPosition();
	}

	/// <summary>
	/// オープニングシナリオ再生
	/// </summary>
	void PlayOpeningDrama()
	{
		// Does nothing until an event is selected. Drama index 0 is the opening; PlayEndingDrama
		// passes 1.
		if (_targetEventIdx < 0)	return;	// 不整合

		SoundManager.GetSePlayer().PlaySE("SE_FIX");

		_panelScenario.PlayEventDrama(_result.cover_id, 0);
	}

	/// <summary>
	/// エンディングシナリオ再生
	/// </summary>
	void PlayEndingDrama()
	{
		if (_targetEventIdx < 0)	return;	// 不整合

		SoundManager.GetSePlayer().PlaySE("SE_FIX");

		_panelScenario.PlayEventDrama(_result.cover_id, 1);
	}
}
