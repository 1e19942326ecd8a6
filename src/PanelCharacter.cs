/*
 * Shows a filterable grid of non-enemy characters, sorted by rarity and then ID, using a pool of
 * at most 21 list items (7 rows of 3) that is recycled while the panel scrolls. SetCharaListData
 * builds and sorts the data rows for the current place filter. CreateCharaList binds the first
 * rows to pooled items and resets all scroll bookkeeping. While the panel is shown, OnUpdate
 * watches the middle-row item; when it crosses a border, ReplaceTexture moves the row that left
 * the view to the opposite end and rebinds it, keeping _topMostRow, _btmMostRow and _anchorIdx in
 * step. A drum-roll menu picks the place filter, which rebuilds the list.
 */
#define DISP_DEBUG_LOG

using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// 物語／人物メニュー画面制御
/// </summary>
public class PanelCharacter : PanelScenarioBase
{
	/// <summary>
	/// キャラクターリストパネル
	/// </summary>
	public UIDraggablePanel _charaListPanel = null;

	/// <summary>
	/// キャラクターリストアイテムの親
	/// </summary>
	public UIGrid _rootCharaList = null;

	/// <summary>
	/// ドラムロール親
	/// </summary>
	public GameObject _nullSortDrum = null;

	/// <summary>
	/// 現在選んでいるフィルター名
	/// </summary>
	public UILabel _txtSortType = null;

	/// <summary>
	/// カード所持数／総数表示
	/// </summary>
	public UILabel _txtCardNum = null;

	/// <summary>
	/// スクロールバー挿入親
	/// </summary>
	public GameObject _nullScrollBar = null;

	/// <summary>
	/// スクロールバー
	/// </summary>
	public Transform _transScrollBar = null;

	/// <summary>
	/// ドラムロールの制御
	/// </summary>
	DrumRoll _filterSelectRoll = null;

	/// <summary>
	/// キャラクターリストに表示するデータのリスト
	/// </summary>
	List<CharaListData> _charaDataList = null;

	/// <summary>
	/// キャラクターアイテムの表示リスト
	/// </summary>
	List<CharaListItem> _listItems = null;

	/// <summary>
	/// リソース管理
	/// </summary>
	CardResourceManager _texManager = null;

	/// <summary>
	/// 不明アイコンのリソース
	/// </summary>
	Texture2D _unkonownIcon = null;

	/// <summary>
	/// ダミーアイコンのリソース
	/// </summary>
	Texture2D _dummyIcon = null;

	/// <summary>
	/// 条件に合致するキャラクターの数
	/// </summary>
	int _charaNum = 0;

	/// <summary>
	/// キャラクターリスト（表示部）の最大数（図鑑が3*7 = 21）
	/// </summary>
	int _itemNum = 0;

	/// <summary>
	/// 下にスクロールした際の入れ替え判定ライン
	/// </summary>
	float _borderTop = 0f;

	/// <summary>
	/// 上にスクロールした際の入れ替え判定ライン
	/// </summary>
	float _borderBtm = 0f;

	/// <summary>
	/// いま一番上にあるキャラクターの行
	/// </summary>
	int _topMostRow = 0;

	/// <summary>
	/// いま一番下にあるキャラクターの行
	/// </summary>
	int _btmMostRow = 0;

	/// <summary>
	/// キャラクターの最大行数
	/// </summary>
	int _maxRowNum = 0;

	/// <summary>
	/// 中央にいるキャラクターの列index
	/// </summary>
	int _anchorIdx = -1;

	/// <summary>
	/// テクスチャ入れ替え判定の開始フラグ
	/// </summary>
	bool _updatePanel = false;

	/// <summary>
	/// スクロールバーの有無
	/// </summary>
	bool _updateScrollBar = false;

	/// <summary>
	/// スクロールバーのヘッダ部分操作に要する想定値
	/// </summary>
	readonly float _scrollBarSize = 520f;

	/// <summary>
	/// スクロールバーの1ステップ可動距離
	/// </summary>
	float _scrollStep = 0f;

	/// <summary>
	/// スクロール時の最大Y位置
	/// </summary>
	float _scrollPosMax = 0f;

	/// <summary>
	/// キャラクターリストパネルのトランスフォーム
	/// </summary>
	Transform _listTrans = null;

	/// <summary>
	/// 場所フィルター値
	/// </summary>
	int _filterType = 0;

	/// <summary>
	/// 場所フィルター名
	/// </summary>
	readonly string[] _placeName = { "所有的", "副都", "圣都", "贤者之塔", "迷宫山脉", "沙漠的湖都", "精灵岛", "炎之九领", "其他" };

	/// <summary>
	/// キャラクターリストの1行に表示するカード枚数
	/// </summary>
	static readonly int _itemCol = 3;

	/// <summary>
	/// キャラクターリストの表示する行数
	/// </summary>
	static readonly int _itemRow = 7;

	/// <summary>
	/// 毎フレーム更新
	/// </summary>
	protected override void OnUpdate()
	{
		// パネルのテクスチャ入れ替え処理
		if (!_updatePanel)	return;

		// Recycling only happens when more characters match than the 21 pooled items. With 21 or
		// fewer, every character has its own item and nothing is moved.
		if (_charaNum > _itemNum) {
			// The anchor is the first item of the pooled row that sits in the middle of the 7
			// rows, so its Y position tells how far the view has drifted from the middle.
			float curPosY = _listItems[_anchorIdx].GetCurrentPosY();
			// Shifting down stops once the bottom pooled row already shows the last data row. For
			// example, with 22 characters _maxRowNum is 8, so only one downward shift (bottom row
			// 6 to 7) can happen.
			if (_btmMostRow < (_maxRowNum - 1)) {
				// 下にスクロールしたときの判定
				if (curPosY > _borderTop) {
					// Both row counters move before ReplaceTexture, because it binds data row
					// _btmMostRow to the recycled items.
					_topMostRow++;
					_btmMostRow++;
					ReplaceTexture(1);
				}
			}
			
			// Shifting up stops once the top pooled row shows data row 0.
			if (_topMostRow > 0) {
				// 上にスクロールしたときの判定
				if (curPosY < _borderBtm) {
					// Both counters are decremented first so that ReplaceTexture binds the new
					// _topMostRow. At most one shift per direction happens each frame.
					_topMostRow--;
					_btmMostRow--;
					ReplaceTexture(-1);
				}
			}
		}

		// CreateCharaList sets this flag only when the list has more than 3 rows.
		if (_updateScrollBar) {
			UpdateScrollBar();
		}
	}

	/// <summary>
	/// パネル初期化
	/// </summary>
	/// <param name="panelScenario">物語ロータリー画面制御</param>
	public override void Initialize(PanelScenario panelScenario)
	{
		DebugUtils.Log("PanelCharacter.InitPanel()", eDebugLogLevel.Verbose);

		base.Initialize(panelScenario);

		// The resource manager must sit on the same GameObject. ReplaceTexture, ReleaseTexture and
		// every pooled item use it.
		_texManager = gameObject.GetComponent<CardResourceManager>();
		_filterSelectRoll = null;
		_filterType = 0;
		_topMostRow = 0;
		_btmMostRow = 0;
		_maxRowNum = 0;
		_anchorIdx = -1;
		_updatePanel = false;

		_charaDataList = new List<CharaListData>();
		_listItems = new List<CharaListItem>();
		// 7 rows × 3 columns = 21 pooled items at most.
		_itemNum = _itemRow * _itemCol;

		GameObject uiRoot = GameObject.Find("UI_Root");
		if (uiRoot != null) {
			// The swap borders are ±100 units multiplied by the UI root's Y scale, so they follow
			// the root's scaling. Without a UI_Root object, fixed values are used instead.
			_borderTop = 100.0f * uiRoot.transform.localScale.y;
			_borderBtm = -100.0f * uiRoot.transform.localScale.y;
		} else {
			_borderTop = 0.3125f;
			_borderBtm = -0.3125f;
		}
		// Cached so that UpdateScrollBar can read the panel's scroll offset every frame.
		_listTrans = _charaListPanel.transform;
		_updateScrollBar = false;
		// The scroll bar stays hidden until CreateCharaList decides whether the list is long
		// enough to need one.
		_nullScrollBar.SetActive(false);

		DebugUtils.Log("borderTop = " + _borderTop + ", borderBtm = " + _borderBtm, eDebugLogLevel.Verbose);

		// Both icons are loaded once here and handed to list items through GetUnknownIcon and
		// GetDummyIcon.
		_unkonownIcon = Resources.Load("2D/Texture/Card/main_gui_question_02") as Texture2D;
		_dummyIcon = Resources.Load("2D/Texture/Common/cha_2d_icon_Blank") as Texture2D;
		_type = MenuType.SelectEpisode;
		
	}

	/// <summary>
	/// キャラクター一覧画面に変更する
	/// </summary>
	public override void SetScenarioPage()
	{
		_panelScenario.SetCategory(PanelScenario.ScenarioType.Character);
		_panelScenario.SetPageType(true);
		// Filter index 0 means no place filter; see SetCharaListData.
		_txtSortType.text = _placeName[_filterType];
		// The list is rebuilt every time this page is set, so ownership and quest progress are
		// re-read each time.
		CreateCharaList();
	}

	/// <summary>
	/// 画面が表示状態になる際の更新
	/// </summary>
	public override void BringIn()
	{
		base.BringIn();

		// Turns on OnUpdate's row recycling and scroll bar tracking.
		_updatePanel = true;
	}

	/// <summary>
	/// 画面を非表示に
	/// </summary>
	public override void Dismiss()
	{
		base.Dismiss();

		// Updates stop before the textures are released, so no row is rebound while its textures
		// are unloaded.
		_updatePanel = false;
		ReleaseTexture();
	}

	/// <summary>
	/// 不明アイコンを取得
	/// </summary>
	/// <returns>不明アイコン</returns>
	public Texture2D GetUnknownIcon()
	{
		return _unkonownIcon;
	}

	/// <summary>
	/// ダミーアイコンを取得
	/// </summary>
	/// <returns>ダミーアイコン</returns>
	public Texture2D GetDummyIcon()
	{
		return _dummyIcon;
	}

	/// <summary>
	/// メニュー選択
	/// </summary>
	/// <param name="menuItem">物語パネルのメニュー</param>
	public override void SelectMenu(GameObject menuItem)
	{
		CharaListItem charaItem = menuItem.GetComponent<CharaListItem>();
		int charaId = charaItem.GetCharaID();
		DebugUtils.Log("SelectMenu( charaId = " + charaId + " )", eDebugLogLevel.Verbose);

		// The parameter is only checked by the assert. The card info itself is built from the ID
		// alone.
		charaParameter chara = DataManager.chara.get(charaId);
		DebugUtils.Assert( chara != null , "获取角色信息时出现错误 cid:" + charaId);
		CardInfo targetCard = new CardInfo(charaId, CardType.Chara);
		CardProgress progress = DataManager.user.player.GetCardProgress(charaId);
		// A character with no progress record keeps the skill id that CardInfo starts with.
		if (progress != null) {
			targetCard.skillid = progress.skillid;
		}
		_panelScenario.SetCharaInfo(targetCard);
	}

	/// <summary>
	/// 戻るボタン押下処理
	/// </summary>
	/// <returns>メニュー内で戻るで済んだらtrue。いきなり戻りたかったらfalse。</returns>
	public override bool Back()
	{
		// Back only closes the filter drum and always returns true, so this method never asks to
		// leave the character page.
		DismissFilterPanel();
		return true;
	}

	/// <summary>
	/// 図鑑上の登場カード総数を取得
	/// </summary>
	/// <returns>敵カード除く総数</returns>
	int GetTotalCharaCardNum()
	{
		int num = 0;
		// Counts every non-enemy entry whatever its place. SetCharaListData, by contrast, also
		// drops negative places and applies the filter.
		foreach (charaParameter charaParam in DataManager.chara.charainfo) {
			if (!charaParam.is_enemy)	{
				num++;
			}
		}
		return num;
	}

	/// <summary>
	/// キャラクター図鑑リストを生成
	/// </summary>
	void CreateCharaList()
	{
		int listNum = _listItems.Count;
		GameObject item = null;
		CharaListItem charaItem = null;
		// Must run first, because it fills _charaDataList and _charaNum, which both loops below
		// read.
		int ownNum = SetCharaListData();
		DebugUtils.Log("CreateCharaList: place = " + _filterType + ", charaNum = " + _charaNum, eDebugLogLevel.Verbose);

		// 生成　不足分のみ生成して後で表示
		for (int i = 0; i < _itemNum; i++) {
			// The pool size is the smaller of 21 and _charaNum.
			if (i >= _charaNum) {
				break;
			}
			// Existing items are reused. Only the shortfall is instantiated and initialised with
			// this panel and the shared resource manager.
			if (i >= listNum) {
				item = NGUITools.AddChild(_rootCharaList.gameObject, Resources.Load("2D/Prefab/Scenario/CharaListItem") as GameObject);
				charaItem = item.GetComponent<CharaListItem>();
				charaItem.Initialize(this, _texManager);
				_listItems.Add(charaItem);
			} else {
				// 保持分は表示状態に
				charaItem = _listItems[i];
				// Re-enables items that ReplaceTexture may have disabled for a short last row.
				charaItem.EnableItem(true);
			}
			// The name carries the data index as three digits, e.g. index 7 gives
			// "CharaListItem_007". ReplaceTexture renames items the same way.
			charaItem.name = string.Format("CharaListItem_{0:D3}", i);
			charaItem.SetCharaInfo(_charaDataList[i]._cid, _charaDataList[i]._questNum, _charaDataList[i]._clearedNum);
		}

		// 収まらない分を削除
		for (int i = _listItems.Count - 1; i >= _charaNum; i--) {
			// Deactivated first so the item vanishes at once, even though Unity destroys objects
			// only at the end of the frame.
			_listItems[i].gameObject.SetActive(false);
			NGUITools.Destroy(_listItems[i].gameObject);
			_listItems.RemoveAt(i);
		}

		// 行揃え
		_rootCharaList.Reposition();

		// パネルのフォーカス位置を上端に
		_charaListPanel.DisableSpring();
		// Scrolls back to the top, matching _topMostRow = 0 set below.
		_charaListPanel.ResetPosition();

		// 可視範囲内のカードの情報を設定
		_topMostRow = 0;
		_btmMostRow = _itemRow - 1;
		// Rounds up for a partial last row, e.g. 22 characters gives 8 rows.
		_maxRowNum = (int)Mathf.CeilToInt( (float)_charaNum / (float)_itemCol );
		// 3 × ((7 − 1) / 2) = 9, the first item of the fourth (middle) pooled row.
		_anchorIdx = _itemCol * ( (_itemRow - 1) / 2);
		DebugUtils.Log("top = 0" + ", btm = " + _btmMostRow + ", maxRow = " + _maxRowNum + ", anchorIdx = " + _anchorIdx, eDebugLogLevel.Verbose);

		// Keeps the drum area from taking touches until BringFilterPanel enables it.
		_nullSortDrum.collider.enabled = false;
		// Shows owned characters over characters matching the current filter.
		_txtCardNum.text = ownNum + "/" + _charaNum;

		if (_maxRowNum > 3) {
			_updateScrollBar = true;
			// Example: 10 rows gives a step of 520 / 10 = 52, a bar length of 52 × 3.2 = 166.4,
			// and _scrollPosMax = 6.8 cell heights.
			_scrollStep = _scrollBarSize / _maxRowNum;
			Vector3 barScale = _transScrollBar.localScale;
			barScale.y = _scrollStep * 3.2f;
			_transScrollBar.localScale = barScale;
			_scrollPosMax = _rootCharaList.cellHeight * _maxRowNum - _rootCharaList.cellHeight * 3.2f;
			DebugUtils.Log("ScrollStep = " + _scrollStep + ", barSize = " + _transScrollBar.localScale.y + ", scrollMax = " + _scrollPosMax, eDebugLogLevel.Verbose);
		} else {
			_updateScrollBar = false;
		}
		_nullScrollBar.SetActive(_updateScrollBar);
	}

	/// <summary>
	/// キャラクターリストの各キャラクターの所持／クエスト状況をメモリ上に構築
	/// </summary>
	/// <returns>所持数</returns>
	int SetCharaListData()
	{
		// Cleared and recounted on every call, so repeated rebuilds do not accumulate rows.
		_charaDataList.Clear();
		_charaNum = 0;
		int ownNum = 0;

		charaParameter[] charaList = DataManager.chara.charainfo;
		int cid = 0;
		int initNum = 0;
		int clearNum = 0;
		int[] quest;
		// Filter 0 becomes −1, meaning no place filter. Filter k keeps only place k − 1.
		int type = _filterType - 1;

		for (int i = 0; i < charaList.Length; i++) {
			if (charaList[i].is_enemy)	continue;
			// Entries with a negative place are left out even when no filter is set.
			if (charaList[i].place < 0)	continue;

			if (type >= 0) {
				if ((int)charaList[i].place != type) continue;
			}
			cid = charaList[i].cid;
			initNum = 0;
			clearNum = 0;
			// Only owned characters get quest totals. Unowned characters are still listed, with 0
			// quests and 0 cleared.
			if (DataManager.user.player.IsOwnedCard(cid)) {
				EpisodeInfo[] chapters = DataManager.episode.getCharaEpisode(cid);
				if (chapters != null) {
					foreach (EpisodeInfo chapter in chapters) {
						quest = chapter.quest;
						if (quest == null)	continue;

						for (int j = 0; j < quest.Length; j++) {
							// Counts each quest ID in the character's episodes that has a digest.
							// IDs without a digest are not counted.
							QuestDigest qd = DataManager.quest.findDigest(quest[j]);
							if (qd != null) {
								initNum++;
							}
						}
					}
				}

				CardProgress curProgress = DataManager.user.player.GetCardProgress(cid);
				if (curProgress != null && curProgress.quest != null) {
					// The cleared count is the length of the progress record's quest array.
					clearNum = curProgress.quest.Length;
				}
				ownNum++;
			}

			// Every character that passes the filters gets a row, owned or not.
			_charaDataList.Add(new CharaListData(cid, charaList[i].rarity, initNum, clearNum));
			_charaNum++;
		}

		/// 図鑑に表示するリストを構築
		_charaDataList.Sort(CompareRarityAscending);

		return ownNum;
	}

	/// <summary>
	/// テクスチャ入れ替え処理
	/// </summary>
	/// <param name="direction">入れ替え方向(+:↓　－:↑)</param>
	void ReplaceTexture(int direction)
	{
		// 不要なテクスチャを破棄
		_texManager.UnloadResouces(50, false);

		int newPosIdx = 0;
		int newItemsIdx = 0;
		// halfIdx is 9, the distance in items from the middle pooled row to the top or bottom one.
		// _listItems works as a ring of 21 items, and the top visible row can start at any
		// multiple of 3.
		int halfIdx = _itemCol * ((_itemRow - 1) / 2);
		CharaListItem targetItem = null;

		// Downward case from the start: anchor 9 gives newPosIdx 0, the top pooled row leaving
		// view, and refIdx 18, the bottom pooled row. Row 0 moves one cell height below item 18
		// and binds data row 7 (indices 21–23). The anchor then becomes 12.
		if (direction > 0) {
			// 下にスクロールしているとき
			// 画面外に移動する列
			newPosIdx = (_itemNum + (_anchorIdx - halfIdx)) % _itemNum;
			// テクスチャ入れ替え対象
			newItemsIdx = _btmMostRow * _itemCol;

			// 画面外に出たカードを入れ替え後先頭にあったカードのY座標に指定数値を足したY座標位置へ移動
			int refIdx = (_anchorIdx + halfIdx) % _itemNum;
			float localY = _listItems[refIdx].GetLocalPositionY();
			localY -= _rootCharaList.cellHeight;
			for (int i = 0; i < _itemCol; i++) {
				targetItem = _listItems[newPosIdx + i];
				targetItem.SetLocalPositionY(localY);
			}
			// The anchor moves on one row around the ring.
			_anchorIdx = (_anchorIdx + _itemCol) % _itemNum;
			
		} else {
			// 上にスクロールしているとき
			// 画面外に移動する列
			newPosIdx = (_anchorIdx + halfIdx) % _itemNum;
			// テクスチャ入れ替え対象
			newItemsIdx = _topMostRow * _itemCol;

			// 画面外に出たカードを入れ替え後最後尾にあったカードのY座標に指定数値を足したY座標位置＋α移動
			int refIdx = (_itemNum + (_anchorIdx - halfIdx)) % _itemNum;
			// Upward case with anchor 12: newPosIdx (12 + 9) % 21 = 0 is now the bottom pooled row
			// and refIdx 3 the top one. Row 0 moves one cell height above item 3 and binds data
			// row _topMostRow. The anchor then returns to 9.
			float localY = _listItems[refIdx].GetLocalPositionY();
			localY += _rootCharaList.cellHeight;
			for (int i = 0; i < _itemCol; i++) {
				targetItem = _listItems[newPosIdx + i];
				targetItem.SetLocalPositionY(localY);
			}
			// Adding _itemNum keeps the modulo operand non-negative when the anchor is below 3.
			_anchorIdx = (_itemNum + (_anchorIdx - _itemCol)) % _itemNum;
		}
		DebugUtils.Log("ReplaceTexture( " + direction + " ) target = " + newPosIdx + ", anchorItem = " + _listItems[_anchorIdx].name, eDebugLogLevel.Verbose);

		for (int i = 0; i < _itemCol; i++) {
			targetItem = _listItems[newPosIdx + i];
			// Data indices past _charaNum belong to a short last row and are disabled. For
			// example, with 22 characters, row 7 binds index 21 and hides the items for 22 and 23.
			if ((newItemsIdx + i) < _charaNum) {
				targetItem.EnableItem(true);
				targetItem.name = string.Format("CharaListItem_{0:D3}", newItemsIdx + i);
				targetItem.SetCharaInfo(_charaDataList[newItemsIdx + i]._cid, _charaDataList[newItemsIdx + i]._questNum, _charaDataList[newItemsIdx + i]._clearedNum);
			} else {
				targetItem.EnableItem(false);
			}
		}
	}

	/// <summary>
	/// スクロールバー位置更新
	/// </summary>
	void UpdateScrollBar()
	{
		float scrollY = _listTrans.localPosition.y;
		
		Vector3 barPos = _transScrollBar.localPosition;
		Vector3 barScale = _transScrollBar.localScale;
		// At or above the top, including a pull past it that makes the offset negative, the bar is
		// pinned at 0 and shortened by the overscroll. For example, −52 gives 0.9 of the normal
		// length. The length never drops below 20.
		if (scrollY <= 10f) {
			barPos.y = 0;
			float size = (1f + scrollY / _scrollBarSize) * (_scrollStep * 3.2f);
			if (size < 20f) {
				size = 20f;
			}
			barScale.y = size;
			_transScrollBar.localScale = barScale;
		} else if (scrollY >= _scrollPosMax) {
			float size = (1f - Math.Abs(scrollY - _scrollPosMax) / _scrollBarSize) * (_scrollStep * 3.2f);
			if (size < 20f) {
				size = 20f;
			}
			barScale.y = size;
			_transScrollBar.localScale = barScale;
			barPos.y = -_scrollBarSize + barScale.y;
		} else {
			// Within range, the bar moves one step per cell height scrolled, e.g. 2 cell heights
			// gives −2 steps.
			barPos.y = -scrollY / _rootCharaList.cellHeight * _scrollStep;

			float size = _scrollStep * 3.2f;
			if (size < 20f) {
				size = 20f;
			}
			barScale.y = size;

			_transScrollBar.localScale = barScale;
		}
		_transScrollBar.localPosition = barPos;

	}

	/// <summary>
	/// テクスチャ破棄
	/// </summary>
	void ReleaseTexture()
	{
		// Unlike the per-scroll call in ReplaceTexture, this call uses (0, true).
		_texManager.UnloadResouces(0, true);
	}

	/// <summary>
	/// フィルターパネルを出現させる
	/// </summary>
	void BringFilterPanel()
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		// ドラムロール生成　要データ渡し
		if (_filterSelectRoll == null) {
			GameObject drumRoll = NGUITools.AddChild(_nullSortDrum, Resources.Load("2D/Prefab/Scenario/Panel_ScenarioDrum") as GameObject);
			drumRoll.name = "Panel_ScenarioDrum";
			_filterSelectRoll = drumRoll.GetComponent<DrumRoll>();
			List<string> list = new List<string>(_placeName.Length);
			string itemRes = "2D/Prefab/Party/DrumRollItem_Short";

			for (int i = 0; i < _placeName.Length; i++) {
				list.Add(_placeName[i]);
			}

			_filterSelectRoll.Initialize(list, 0, gameObject, "SelectFilter", itemRes);
		} else {
			_filterSelectRoll.BringIn(_filterType);
		}
		// Enabled while the drum is open. DismissFilterPanel turns it off again.
		_nullSortDrum.collider.enabled = true;
	}

	/// <summary>
	/// フィルター選択
	/// </summary>
	/// <param name="selectedItem">選択アイテム</param>
	void SelectFilter(DrumRollItem selectedItem)
	{
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		int index = selectedItem.GetIndex();
		DebugUtils.Log("SelectFilter: idx = " + index, eDebugLogLevel.Verbose);
		// Choosing the filter already in use skips the rebuild, but the drum closes either way.
		if (_filterType != index) {
			_txtSortType.text = _placeName[index];
			_filterType = index;
			CreateCharaList();
		}
		DismissFilterPanel();
	}

	/// <summary>
	/// フィルター選択UI消去
	/// </summary>
	void DismissFilterPanel()
	{
		if (_filterSelectRoll != null) {
			_filterSelectRoll.Dismiss(false);
		}

		_nullSortDrum.collider.enabled = false;
	}

	/// <summary>
	/// キャラリストの並び順.レアリティ昇順
	/// </summary>
	/// <param name="a">比較元データ</param>
	/// <param name="b">比較先データ</param>
	/// <returns>負:aが先, 0:同順, 正:bが先</returns>
	static int CompareRarityAscending(CharaListData a, CharaListData b)
	{
		if (a._rarity == b._rarity) {
			// Rarity ascending, with ties broken by ascending cid, so the order is the same on
			// every rebuild.
			return a._cid - b._cid;
		} else {
			return a._rarity - b._rarity;
		}
	}

	/// <summary>
	/// キャラクター表示リスト生成時の情報格納
	/// </summary>
	struct CharaListData
	{
		public int _cid;
		public int _rarity;
		public int _questNum;
		public int _clearedNum;

		public CharaListData(int cid, int rarity, int questNum, int clearedNum) {
			_cid = cid;
			_rarity = rarity;
			_questNum = questNum;
			_clearedNum = clearedNum;
		}
	}
}
