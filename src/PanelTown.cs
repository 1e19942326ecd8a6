/*
 * Drives the town panel on the map, which lists either the quests of a place or the raid bosses of
 * the raid town, loads its background and banner textures, and walks the player through picking an
 * entry. Initialize fills the lists: at once for a normal town, or after a server refresh for the
 * raid town. BringIn then plays the entry animation, and Update advances the PlayingEffects state
 * until the animations and quest step effects finish. Selection methods move _state to values such
 * as CheckAP, CardNumOver, SelectQuest or SelectRaid, which GetCurrentState reports. The static
 * fields lastMode, _setQuestEffect, _selectedQuest and _selectedRaid outlive the instance, so they
 * carry the outcome of a quest or raid into the next Initialize until ClearStaticValues resets
 * them.
 */
#define DISP_DEBUG_LOG

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelTown : MonoBehaviour
{
	/// <summary>
	/// Phases of the panel. Max means idle or torn down, and Update does no work in either Max or
	/// CheckRaidInfo.
	/// </summary>
	public enum LandmarkState
	{
		PlayingEffects,
		CheckRaidInfo,		// 突袭情报检查中
		Update,
		CardNumOver,		// 卡片超数警报发生中
		CheckAP,			// AP情报检查中
		SelectItem,			// 选择任务或者设施
		SelectQuest,		// 选择任务开始
		RaidResult,			// 突袭履历/报酬的查看
		SelectRaidSoul,		// 突袭选择要消耗的SOUL数
		CheckSoul,			// 检查SOUL的所持数
		CheckSuperSoulShop,	// 检查超级魂石在商店的库存
		CheckSuperSoul,		// 超级魂石确认
		SelectRaid,			// 选择突袭开始
		ExitRaid,
		QuestClear,			// 任务完成演出

		Max
	}

	/// <summary>
	/// Where the player came from before the panel opened. AfterRaid makes the raid town's
	/// Initialize look up the result of _selectedRaid. Most dialog handlers set it back to FromMap
	/// once they are done.
	/// </summary>
	public enum LastMode
	{
		FromMap,
		AfterQuest,
		AfterRaid,
	}

	/* instance members */

	public static LastMode lastMode = LastMode.FromMap;

    /// <summary>
    /// Static, so it survives the panel being rebuilt. While it is true, CreateQuestList inserts
    /// the quest cleared last, and BringIn and Update play its step effect. Dismiss,
    /// ClearSelectedState and Update set it false; only ClearStaticValues sets it back to true.
    /// </summary>
    public static bool _setQuestEffect = true;

    public UITexture _bgTex = null;
	public UILabel _placeName = null;
	public GameObject _placeNameBase = null;
	public UIButton _btnLottery = null;
	public UIDraggablePanel _listPanel = null;
	public UIGrid _questListRoot = null;
	public UITexture _raidBannerTex = null;
	public GameObject _nullEventItem = null;

	/// <summary>
	/// Looked up by object name on the first Initialize. It serves the background, banner and icon
	/// textures for every list build.
	/// </summary>
	MapTextureManager _mapTexManager = null;

	UIPanel	_clipPanel = null;
	RaidEventState	_raidState = null;
	PanelRaidBossWindow _raidWindow = null;

	/// <summary>
	/// Pooled list rows. CreateQuestList and CreateRaidList reuse entries by index, add prefabs for
	/// extra rows and destroy the surplus rows from the end.
	/// </summary>
	List<QuestListItem> _questItems = null;
	List<RaidListItem> _raidItems = null;

	/// <summary>
	/// Stay at -1 until Initialize; DestroyItems sets them back to -1.
	/// </summary>
	int _areaID = -1;
	int _townID = -1;
	int _bgID = -1;
	bool _isLotteryExist = false;

	UITweener		_bgTweener = null;
	Animation		_raidBgAnim = null;

	PanelTown.LandmarkState _state = LandmarkState.Max;

	/// <summary>
	/// The _isLoading flags are true while a coroutine polls the texture manager. The _bringIn
	/// flags record that BringIn wanted to show the background or banner before its texture was
	/// ready, so the texture setters start the tween or animation later.
	/// </summary>
	bool _isLoadingBG = false;
	bool _isLoadingRaidBanner = false;
	bool _bringInBG = false;
	bool _bringInBanner = false;

	GameObject _nullCommonDialog = null;
	PanelCommonDialog _commonDialog = null;

	/// <summary>
	/// Name of the current panel clip. The two names ending in 00 drive Update's PlayingEffects
	/// branch, and BringInList and DismissList compare against it so the same direction cannot
	/// start twice.
	/// </summary>
	string _curAnimName = string.Empty;

	/// <summary>
	/// Countdown in seconds after a quest step effect. Update sets it to -1 while no countdown is
	/// running.
	/// </summary>
	float _counter = 0.0f;

	/// <summary>
	/// Static selections that survive a sequence change. CheckRaidResult reads _selectedRaid when
	/// the panel returns from a raid.
	/// </summary>
	static QuestDigest _selectedQuest = null;
	static RaidInfo _selectedRaid = null;


	/// <summary>
	/// Caches components of the serialized widgets and resets all state. The widget references must
	/// be assigned in the scene, because GetComponent is called on them directly.
	/// </summary>
	void Awake()
	{
		_mapTexManager = null;

		_clipPanel = _listPanel.gameObject.GetComponent<UIPanel>();
		_bgTweener = _bgTex.gameObject.GetComponent<UITweener>();
		_raidBgAnim = _raidBannerTex.gameObject.GetComponent<Animation>();

		_raidState = null;
		_raidWindow = null;

		_questItems = new List<QuestListItem>();
		_raidItems = new List<RaidListItem>();

		_areaID = -1;
		_townID = -1;
		_bgID = -1;

		_nullCommonDialog = null;
		_commonDialog = null;

		_curAnimName = string.Empty;
		_counter = 0.0f;

		_state = LandmarkState.Max;

		_bringInBG = false;
		_bringInBanner = false;
	}

	void Start()
	{

	}

	/// <summary>
	/// The coroutines were started by name, which lets them be stopped here by name. Setting the
	/// state to Max keeps Update idle until the next Initialize.
	/// </summary>
	void OnDisable()
	{
		StopCoroutine("LoadBGTexture");
		StopCoroutine("LoadRaidBannerTexture");

		_state = LandmarkState.Max;
	}

	void Update()
	{
		// Either idle, or waiting for the callback that refreshes the raid info; there is nothing
		// to advance.
		if (_state == PanelTown.LandmarkState.Max ||
			_state == PanelTown.LandmarkState.CheckRaidInfo)
		{
			return;
		}

		if (!SequenceManager.IsFinishTransition(TransitionType.FadeWait))
		{
			// フェード中は制御をUpdate()に渡さない
			return;
		}

		if (_state == PanelTown.LandmarkState.PlayingEffects)
		{
			if (_curAnimName == "Town_Panel_In_00")
			{
				// Once the entry clip has ended, the scan stops at the first quest row whose step
				// effect starts, with a 0.3 delay. If that quest isn't cleared, a 0.5 second
				// countdown follows; with no effect at all, the panel goes straight to Update. A
				// cleared quest leaves the state as it is here.
				if (!gameObject.animation.IsPlaying(_curAnimName))
				{
					_counter = -1.0f;

					if (!SeqMap.isRaidTown &&
						_setQuestEffect)
					{
						bool ret = false;
						bool clear = false;
						int idx = 0;

						foreach (var item in _questItems)
						{
							ret = item.PlayStepEffect(0.3f);
							if (ret)
							{
								clear = item.IsCleared();
								break;
							}
							idx++;
						}

						_curAnimName = string.Empty;
						lastMode = LastMode.FromMap;

						if (!clear)
						{
							if (ret)
							{
								// クエスト達成演出が発生した
								_counter = 0.5f;
							}
							else
							{
								_state = PanelTown.LandmarkState.Update;
							}
						}

						_setQuestEffect = false;
					}
					else
					{
						_curAnimName = string.Empty;
						_state = PanelTown.LandmarkState.Update;
					}
				}
			}
			else if (_curAnimName == "Town_Panel_Out_00")
			{
				// The exit clip has finished. DestroyItems deactivates the object and sets Max.
				if (!gameObject.animation.IsPlaying(_curAnimName))
				{
					DestroyItems();
					_curAnimName = string.Empty;
					_state = PanelTown.LandmarkState.Max;
				}
			}
			else
			{
				// No panel clip is being tracked, so this counts down the delay set after the step
				// effect: 0.5 s at 60 fps takes about 30 frames. After that it either reloads the
				// Map sequence when a day change is pending or returns to Update.
				if (_counter > 0.0f)
				{
					_counter -= Time.deltaTime;
					if (_counter <= 0.0f)
					{
						if (SeqMap._checkDayProceedAfter)
						{
							_state = LandmarkState.Max;
							SequenceManager.ChangeSequence("Map");
						}
						else
						{
							_state = PanelTown.LandmarkState.Update;
						}
					}
				}
			}
		}

	}

	/// <summary>
	/// Sets the panel up for a place. It returns at once while PlayingEffects, so a running in or
	/// out animation isn't cut. A normal town builds its quest list from map data and enters Update
	/// right away. The raid town enters CheckRaidInfo, which blocks Update, and asks the server for
	/// fresh raid info before it builds the raid list.
	/// </summary>
	public void Initialize(int areaID, int townID)
	{
		DebugUtils.Log("PanelTown.Initialize(): area = " + areaID + ", town = " + townID);

		if (_state == PanelTown.LandmarkState.PlayingEffects)
		{
			// 終了処理中ならここで復帰
			return;
		}

		if (_mapTexManager == null)
		{
			GameObject go = GameObject.Find("MapTextureManager");
			_mapTexManager = go.GetComponent<MapTextureManager>();
		}

		if (!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
		}

		// Sampling frame 0 of the entry clip holds the panel in the clip's start pose until
		// BringIn plays it.
		gameObject.animation.Stop();
		{
			var clip = gameObject.animation.GetClip("Town_Panel_In_00");
			gameObject.SampleAnimation(clip, 0.0f);
		}

		_bgTweener.gameObject.SetActive(false);
		_raidBannerTex.gameObject.SetActive(false);

		_selectedQuest = null;
		_state = PanelTown.LandmarkState.Max;

		daPlaceInfo place = null;

		_areaID = areaID;
		_townID = townID;
		_isLotteryExist = false;

		// Every town other than the raid boss town is built from quest data.
		if (townID != SeqMap._raidBossTownID)
		{
			place = DataManager.map.getAreaInfo(areaID).getPlace(townID);

			CreateQuestList(place);
			_bgID = place.bg;

			_state = PanelTown.LandmarkState.Update;

			_placeName.text = place.name;
			_raidBannerTex.gameObject.SetActive(false);
			_isLoadingRaidBanner = false;

			RequestBGLoad();			

			// BringIn reads _isLotteryExist to decide whether the lottery button is shown.
			if (place.gacha > 0)
			{
				// ガチャボタンを付ける
				_isLotteryExist = true;
			}
		}
		else
		{
			_state = PanelTown.LandmarkState.CheckRaidInfo;
			// Both loading flags start true, so IsLoadingBG reports busy until the server reply
			// triggers the texture loads.
			_isLoadingBG = true;
			_isLoadingRaidBanner = true;

			// When the panel returns from a raid after the event has closed, the notice is shown
			// without asking the server.
			if (lastMode == LastMode.AfterRaid &&
				!DataManager.gameinfo.raid.isOpen)
			{
				// イベント終了
				ShowRaidEventNotOpen();
				return;
			}

			// 最新情報を獲得してからパネルを動かす
			SequenceManager.ShowProgressIcon(true);
			DataManager.accessor.updateRaidInfo((res) =>
			{
				SequenceManager.ShowProgressIcon(false);
				DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
				// The callback can arrive after the panel has been destroyed. Unity's overloaded
				// == then makes this == null true, and the rest is skipped.
				if (this == null) { return; }


				if (!DataManager.gameinfo.raid.isOpen)
				{
					// イベント終了
					ShowRaidEventNotOpen();
				}
				else if (res == DP_RESULT.OK ||
						 res == DP_RESULT.ERR_API_NOT_MODIFIED)
				{
					DebugUtils.Assert(DataManager.gameinfo.raid != null, "突袭活动的详细信息不存在");

					// A place record is built from the raid event data, because this path takes
					// the name from the raid info instead of the map.
					place = new daPlaceInfo();
					place.areaId = _areaID;
					place.placeId = _townID;
					place.name = DataManager.gameinfo.raid.name;
					place.enable = true;
					_bgID = DataManager.gameinfo.raid.bg;

					_placeName.text = place.name;

					RequestBGLoad();

					bool showBanner = true;

					if (showBanner)
					{
						RequestRaidBannerLoad();
					}
					else
					{
						_raidBannerTex.gameObject.SetActive(false);
						_isLoadingRaidBanner = false;
					}
					// The boss info header is created once and reused across Initialize calls
					// until DestroyItems removes it.
					if (_raidState == null)
					{
						GameObject go = NGUITools.AddChild(_nullEventItem, Resources.Load("2D/Prefab/NetEvent/Null_BossInfo") as GameObject);
						_raidState = go.GetComponent<RaidEventState>();
					}
					_raidState.Initialize(place.name);
			
					CreateRaidList();
					_state = PanelTown.LandmarkState.Update;

					// The panel is returning from a raid, so CheckRaidResult shows that raid's
					// result. If nothing matches, ClearSelectedState runs in RaidResult and
					// rebuilds the raid list.
					if (lastMode == LastMode.AfterRaid)
					{
						// 商店or集会所でヒールした場合
						// おまけ報酬の表示は行わない
						_state = PanelTown.LandmarkState.RaidResult;
						lastMode = LastMode.FromMap;
						bool find = CheckRaidResult();
						if (!find)
						{
							// 報酬受け取りウィンドウが出ていない場合にはクリティカルなエラー
							// 安全のためステートのリセットを行う
							ClearSelectedState();
						}
					}
					else
					{
						// With no raids to list, the event flag is closed and the state moves to
						// ExitRaid.
						if (_raidItems.Count == 0)
						{
							// 突袭一个都没有，直接返回商店
							DataManager.raid.changeOpenFlag(false);
							_state = PanelTown.LandmarkState.ExitRaid;
						}
						else if (DataManager.raid.active)
						{
							// 必ず結果の出ているレイドを表示させるようにする
							foreach (RaidInfo info in DataManager.raid.raidEventList)
							{
								if (info.own)
								{
									if (info.smashed || info.validtime < DataManager.getServerTime())
									{
										_state = LandmarkState.RaidResult;
										CreateCommonDialog();
										_commonDialog.SetCommonDialog((bool result) => {
											DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
											if (this == null) { return; }

											SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
											_commonDialog.Dismiss(true);
											_commonDialog = null;

											_state = PanelTown.LandmarkState.Update;

											SelectRaid(info);

											lastMode = LastMode.FromMap;
										},
										PanelCommonDialog.TitleType.None,
										String.Empty,
										"您所发现的魔神任务已结束",
										true,
										false);
										_commonDialog.SetOKButtonTxt("确认历史记录");
										break;
									}
								}
							}
						}
					}
				}
				else
				{
					// Any other server result leaves the raid town. Setting boss_id to -1 on the
					// static selection keeps CheckRaidResult from matching it later.
					lastMode = LastMode.FromMap;
					_state = PanelTown.LandmarkState.ExitRaid;

					if (_selectedRaid != null)
					{
						_selectedRaid.boss_id = -1;
					}
				}

			});
		}
	}

	/// <summary>
	/// Turns _bgID into the resource name TownBG_&lt;id&gt;, using id 50 when the map has no entry
	/// for it. A texture with the same name already on the widget is reused. Otherwise the widget
	/// is hidden, the load is requested, and LoadBGTexture polls until the manager returns the
	/// texture.
	/// </summary>
	void RequestBGLoad()
	{
		daPlaceBGInfo bgInfo = DataManager.map.getBgInfo(_bgID);
		int bgid = 50;
		if (bgInfo != null)
		{
			bgid = (int)bgInfo.id;
		}

		string resName = "TownBG_" + bgid;
		if (_bgTex.mainTexture != null &&
			_bgTex.mainTexture.name == resName)
		{
			// 画像ファイルが既にある場合には何もしない
			_bgTex.enabled = true;
			_isLoadingBG = false;
		}
		else
		{
			_bgTex.enabled = false;
			_bgTex.mainTexture = null;
			_mapTexManager.LoadTownBGTex(resName);
			_isLoadingBG = true;

			DebugUtils.Log("LoadBGTexture: name = " + resName);
			StartCoroutine("LoadBGTexture");
		}
	}

	/// <summary>
	/// Works like RequestBGLoad for the fixed RaidBanner resource, but first activates the banner
	/// and samples frame 0 of its clip.
	/// </summary>
	void RequestRaidBannerLoad()
	{
		DebugUtils.Log("RequestRaidBannerLoad()");

		_raidBannerTex.gameObject.SetActive(true);
		{
			// ファイルの読み込みが終わるまで画面外にいるようにする
			AnimationClip clip = _raidBgAnim.GetClip("RaidBanner");
			_raidBgAnim.gameObject.SampleAnimation(clip, 0.0f);
		}

		// 現状はこれで
		string resName = "RaidBanner";
		if (_raidBannerTex.mainTexture != null &&
			_raidBannerTex.mainTexture.name == resName)
		{
			// 画像ファイルが既にある場合には何もしない
			_raidBannerTex.enabled = true;
			_isLoadingRaidBanner = false;
		}
		else
		{
			_raidBannerTex.enabled = false;
			_raidBannerTex.mainTexture = null;
			_mapTexManager.LoadRaidBannerTex(resName);
			_isLoadingRaidBanner = true;

			DebugUtils.Log("LoadRaidBannerTexture: name = " + resName);
			StartCoroutine("LoadRaidBannerTexture");
		}
	}

	/// <summary>
	/// Tears everything down: stops both coroutines, destroys all rows and the boss header, drops
	/// the texture references, clears the ids and the selected quest, deactivates the object and
	/// sets Max. _selectedRaid and the other static fields are left unchanged.
	/// </summary>
	public void DestroyItems()
	{
		DebugUtils.Log("Destroy " + _questItems.Count + " quest items.");

		StopCoroutine("LoadBGTexture");
		StopCoroutine("LoadRaidBannerTexture");

		foreach (QuestListItem qitem in _questItems)
		{
			qitem.DestroyItem();		// 中でGameObjectは破棄済
		}
		// GameObject破棄済みなので、ここでClearしてしまってOK
		_questItems.Clear();

		foreach (RaidListItem ritem in _raidItems)
		{
			ritem.DestroyItem();
		}
		_raidItems.Clear();

		if (_raidState != null)
		{
			_raidState.gameObject.SetActive(false);
			NGUITools.Destroy(_raidState.gameObject);
			_raidState = null;
		}

		// テクスチャが載っているとリロード時に黒くなる事があるのでリソース破棄
		// ユニークテクスチャ（BGとバナー）は解放すると破棄されてしまうため参照を外すのみ
		if (_bgTex != null)
		{
			_bgTex.mainTexture = null;
		}

		if (_raidBannerTex != null)
		{
			_raidBannerTex.mainTexture = null;
		}

		_areaID = -1;
		_townID = -1;
		_selectedQuest = null;

		gameObject.SetActive(false);
		_state = PanelTown.LandmarkState.Max;
	}

	public PanelTown.LandmarkState GetCurrentState() { return _state; }

	/// <summary>
	/// True while either texture is pending, and in the raid town also while the panel waits for
	/// the server reply.
	/// </summary>
	public bool IsLoadingBG()
	{
		return (_isLoadingBG || _isLoadingRaidBanner);
	}

	public QuestDigest GetSelectedQuestDigest() { return _selectedQuest; }

	public static RaidInfo GetSelectedRaidBossInfo() { return _selectedRaid; }

	/// <summary>
	/// The message depends on raid.isBefore: one text before the event starts, another after it
	/// ends. OK moves the state to ExitRaid.
	/// </summary>
	void ShowRaidEventNotOpen()
	{
		CreateCommonDialog();
		_commonDialog.SetCommonDialog((bool result) => {
			DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
			if (this == null) { return; }

			// 戻る
			SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
			_commonDialog.Dismiss(true);
			_commonDialog = null;

			lastMode = LastMode.FromMap;
			_state = PanelTown.LandmarkState.ExitRaid;
		},
		PanelCommonDialog.TitleType.None,
		String.Empty,
		DataManager.gameinfo.raid.isBefore ? "魔神讨伐活动尚未开始，\n请稍候" : "魔神讨伐活动已结束",
		true,
		false);
		_commonDialog.SetOKButtonTxt("OK");
	}

	/// <summary>
	/// Rebuilds and shows the raid list while raid data is active, and otherwise destroys all rows.
	/// An empty result zeroes numBoss, closes the event and moves the state to ExitRaid.
	/// </summary>
	void UpdateRaidList()
	{
		if (DataManager.raid.active)
		{
			ResetRaidList();
			BringInList();
		}
		else
		{
			foreach (RaidListItem ritem in _raidItems)
			{
				ritem.DestroyItem();
			}
			_raidItems.Clear();
		}

		if (_raidItems.Count == 0)
		{
			// 抜ける
			DataManager.raid.numBoss = 0;
			DataManager.raid.changeOpenFlag(false);
			_state = LandmarkState.ExitRaid;
		}
	}

	/* public members */
	public void ClearSelectedState()
	{
		// Returns the panel to browsing once a quest, raid dialog or selection is finished, doing
		// what the current state needs: it rebuilds the quests after QuestClear, shows the defeat
		// bonus or rebuilds the raids after RaidResult, and shows the list again after a
		// selection. Apart from the defeat-bonus path, which returns early and clears the
		// selection in its dialog callback, the selections are cleared and every state except
		// ExitRaid becomes Update.
		DebugUtils.Log("PanelTown.ClearSelectedState: state = " + _state.ToString());

		_setQuestEffect = false;

		// 1日が変わる場合には遷移を待つ
		if (SeqMap._checkDayProceedAfter)
		{
			_state = PanelTown.LandmarkState.Max;
			SequenceManager.ChangeSequence("Map");
			return;
		}

		if (_state == LandmarkState.QuestClear)
		{
			ResetQuestList();
			BringInList();
		}
		else if (_state == LandmarkState.RaidResult)
		{
			// The defeat-bonus dialog runs UpdateRaidList only after OK, and clears the bonus text
			// so the dialog isn't shown twice.
			if (DataManager.raid.record != null &&
				DataManager.raid.record.defeatBonus != null)
			{
				// おまけ演出
				CreateCommonDialog();
				_commonDialog.SetCommonDialog((bool result) => {
					DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
					if (this == null) { return; }

					SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
					_commonDialog.Dismiss(true);
					_commonDialog = null;

					UpdateRaidList();

					_selectedQuest = null;
					_selectedRaid = null;
					DataManager.raid.record.defeatBonus = null;

					lastMode = LastMode.FromMap;
				},
				PanelCommonDialog.TitleType.CommonBase,
				"发现击破报酬",
				DataManager.raid.record.defeatBonus,
				true,
				false);
				_commonDialog.SetOKButtonTxt("OK");
				return;
			}
			else
			{
				UpdateRaidList();
			}
		}
		else if (_state == LandmarkState.SelectItem ||
				 _state == LandmarkState.SelectRaid)
		{
			BringInList();
		}

		_selectedQuest = null;
		_selectedRaid = null;
		lastMode = LastMode.FromMap;
		if (_state != PanelTown.LandmarkState.ExitRaid)
		{
			// 復帰用のフラグが立っているのでここは通常に戻る
			_state = PanelTown.LandmarkState.Update;
		}
	}

	/// <summary>
	/// Shows the panel. It sets up the lottery button (disabled during the tutorial), moves the
	/// list back to its origin, scrolls to the first quest row that takes a step effect, and plays
	/// or snaps to the entry clip. The background and banner start now if their textures are
	/// loaded; otherwise the _bringIn flags defer them to the texture setters. It ends in
	/// PlayingEffects, so Update waits for the clip.
	/// </summary>
	public void BringIn(bool animate)
	{
		DebugUtils.Log("PanelTown.BringIn( animate = " + animate + " )");

		gameObject.SetActive(true);

		_btnLottery.gameObject.SetActive(_isLotteryExist);
		if (_isLotteryExist) {
			if (SequenceManager.IsTutorial()) {
				_btnLottery.isEnabled = false;
				_btnLottery.UpdateColor(false, true);
			}
			else {
				_btnLottery.isEnabled = true;
			}
		}

		ResetListPosition();

		// 演出の再生
		if (!SeqMap.isRaidTown &&
			_setQuestEffect)
		{
			bool ret = false;
			int idx = 0;
			foreach (var item in _questItems)
			{
				ret = item.SetStepEffect();
				if (ret)
				{
					SetFocus(idx);
					break;
				}
				idx++;
			}
		}

		_curAnimName = "Town_Panel_In_00";
		if (animate)
		{
			gameObject.animation.Play(_curAnimName);
		}
		else
		{
			// Without animation, the clip is sampled at its last frame. The panel appears in its
			// final pose, and Update treats the clip as finished on its next frame.
			gameObject.animation.Stop();
			{
				var clip = gameObject.animation.GetClip(_curAnimName);
				gameObject.SampleAnimation(clip, clip.length);
			}
		}

		_bgTweener.Reset();
		if (_isLoadingBG)
		{
			// PLAYの位置をLoad完了箇所に移す
			_bgTweener.gameObject.SetActive(false);
			_bringInBG = true;
		}
		else
		{
			_bgTweener.gameObject.SetActive(true);
			_bgTweener.Play(true);
			_bringInBG = false;
		}

		if (_townID == SeqMap._raidBossTownID)
		{
			// The banner plays now only if it is active and both textures have loaded; otherwise
			// it waits for a texture setter.
			if (_raidBannerTex.gameObject.activeSelf &&
				!_isLoadingBG &&
				!_isLoadingRaidBanner)
			{
				_raidBgAnim.Play("RaidBanner");
				_bringInBanner = false;
			}
			else
			{
				_bringInBanner = true;
			}
		}

		_state = PanelTown.LandmarkState.PlayingEffects;
	}

	/// <summary>
	/// Animated dismissal plays the out clips and leaves cleanup to Update once Town_Panel_Out_00
	/// ends; without animation, the items are destroyed at once. Both paths cancel the pending
	/// quest effect and the deferred bring-ins.
	/// </summary>
	public void Dismiss(bool animate)
	{
		_setQuestEffect = false;
		_bringInBG = false;
		_bringInBanner = false;

		if (animate)
		{
			_curAnimName = "Town_Panel_Out_00";
			gameObject.animation.Play(_curAnimName);
			if (_raidBannerTex.gameObject.activeSelf)
			{
				_raidBgAnim.Play("RaidBanner_Out");
			}
			_state = PanelTown.LandmarkState.PlayingEffects;
		}
		else
		{
			DestroyItems();
			// DestryItems()でリセットしているが念のため
			_curAnimName = string.Empty;
		}
	}

	public void HidePlaceName(bool hide)
	{
		_placeNameBase.SetActive(!hide);
		_placeName.gameObject.SetActive(!hide);
	}

	/* private members */
	void CreateQuestList(daPlaceInfo place)
	{
		// Builds the quest rows for a place. questNum counts the place's quests plus one slot for
		// the quest just cleared, which goes first; later quests of the same kind as it are
		// skipped. Each row reuses a pooled item or a new prefab and is named
		// <type>_QuestListItem_<id>, so sorting by name groups the rows by type. Surplus rows are
		// then destroyed, icons are requested and the grid is repositioned.
		int questNum = 0;
		QuestDigest[] quests = null;

		bool isTuts = SequenceManager.IsTutorial();
		bool showQuestList = true;
		// During the tutorial, the quest list can be hidden completely, which leaves questNum at
		// 0.
		if (isTuts)
		{
			showQuestList = SeqMapTutorial._showQuestList;
		}

		if (showQuestList)
		{
			quests = place.getQuests();
			if (quests != null)
			{
				questNum = quests.Length;
			}
		}

		int itemCount = _questItems.Count;
		QuestListItem item = null;

		List<int> iconIdArray = new List<int>();
		List<string> iconStrArray = new List<string>();
		int iconId = 0;

		QuestDigest lastPlayedQuest = null;
		QuestDigest clearedQuest = DataManager.quest.lastPlayedQuest;

		// The quest cleared last is prepended only while the step effect is pending and a clear
		// has been recorded. Further down, a non-null lastPlayedQuest means that extra first slot
		// is in use.
		if (!SeqMap.isRaidTown &&
			_setQuestEffect &&
			DataManager.quest.lastClearedQuestID > 0)
		{
			// クリアした直後＆新情報獲得後のみ「クリアしたクエスト & Next Questを表示する
			
			// とりあえずクリアしたクエストを表示する
			lastPlayedQuest = clearedQuest;
			DebugUtils.Log(	"ClearedQuest: id = " + DataManager.quest.lastClearedQuestID + 
							", LastPlayed: id = " + lastPlayedQuest.quest_id + 
							", type = " + lastPlayedQuest.type);

			if (lastPlayedQuest.from > 0 ||
				lastPlayedQuest.to > 0)
			{
				// 期間が掛かっているイベントクエストは演出を出さない
				lastPlayedQuest = null;
			}
			else
			{
				// Adds one slot for the cleared quest. Its type also raises the matching
				// next-quest flag on SeqMap.
				questNum++;

				// 次のクエストの表示フラグを立てる
				if (lastPlayedQuest.type == QuestType.Main)
				{
					SeqMap._showNextMainInfo = true;
				}
				else if (lastPlayedQuest.type == QuestType.Campaign)
				{
					SeqMap._showNextChainInfo = true;
				}
				else if (lastPlayedQuest.type == QuestType.Event)
				{
					// For an event quest without treasure, the next-cover flag stays raised only
					// when the place lists no other quest of that kind.
					if (lastPlayedQuest.eneset_treasure == null)
					{
						SeqMap._showNextCoverInfo = true;

						if (quests != null &&
							quests.Length > 0)
						{
							// 一應該存在
							for (int i = 0; i < quests.Length; ++i)
							{
								if (quests[i].type == QuestType.Event &&
									quests[i].eneset_treasure == null)
								{
									SeqMap._showNextCoverInfo = false;
									break;
								}
							}
						}
					}
				}
			}
		}

		GameObject go = null;
		QuestDigest qd = null;
		int idx = 0;
		int slot = 0;
		int qtype = 0;

		// i counts candidate slots, idx walks quests[] and slot counts the rows filled. A skipped
		// entry uses up an i without filling a slot. Example: 3 quests plus a cleared Main quest
		// give questNum 4. If quests[0] is also Main it is skipped, so only 3 rows are filled.
		for (int i = 0; i < questNum; ++i)
		{
			if (slot == 0 &&
				lastPlayedQuest != null)
			{
				// An expired, time-limited cleared quest with a treasure is dropped when its
				// stored copy is complete or its fresh progress isn't. Its slot then stays
				// unfilled.
				if (lastPlayedQuest.isTimeLimited &&
					(lastPlayedQuest.flag.time.end - DataManager.getServerTime()) < 0)
				{
					// クリアしたクエストが期限切れになっていた場合、すぐにそれを表示するとおかしくなるので抜ける
					QuestDigest progQuest = DataManager.quest.getDigestProgress(lastPlayedQuest.quest_id);

					if (lastPlayedQuest.eneset_treasure != null)
					{
						if (lastPlayedQuest.isComplete ||
							progQuest.isComplete == false)
						{
							// 達成出来ていないが終わってしまっている
							lastPlayedQuest = null;
							continue;
						}
					}
				}

				qd = lastPlayedQuest;
			}
			else
			{
				// The place list ran out before questNum was reached.
				if (idx >= quests.Length)
				{
					break;
				}
				if (lastPlayedQuest != null)
				{
					if (lastPlayedQuest.type == QuestType.Main &&
						quests[idx].type == QuestType.Main)
					{
						// かぶってるのでスキップ
						idx++;
						continue;
					}
					if (IsSameChainQuest(ref lastPlayedQuest, ref quests[idx]) ||
						IsSameCharaQuest(ref lastPlayedQuest, ref quests[idx]) ||
						IsBothMainCoverQuest(ref lastPlayedQuest, ref quests[idx]) ||
						lastPlayedQuest.quest_id == quests[idx].quest_id)
					{
						// 以下の場合と同じ
						// - 直前にクリアしたクエストと同じ章に所属する別クエをリスト
						// - 直前にクリアしたクエストと同じシナリオに所属する別クエストをリスト
						// - 直前にクリアしたクエストと同じメインカバーの別クエストをリスト
						// - 直前にクリアしたクエストを同リスト
						// ※ 追加クエスト的な扱いで見せているものだので、再表示はしない
						idx++;
						continue;
					}
				}
				else
				{
					// 最後にクリアされたクエストが表示されており、
					// かつその表示済みのクエストが時限クエストだった場合はスキップする
					if (clearedQuest != null &&
						clearedQuest.quest_id == quests[idx].quest_id &&
						clearedQuest.isTimeLimited &&
						(clearedQuest.flag.time.end - DataManager.getServerTime()) < 0)
					{
						idx++;
						continue;
					}
				}
				qd = quests[idx];
				idx++;
			}

			if (isTuts && qd.type != QuestType.Main)
			{
				// チュートリアル中はメインコレクション以外は表示スキップ
				continue;
			}

			// Existing rows are reused in order; rows past the pool are created from the prefab.
			if (slot < itemCount)
			{
				item = _questItems[slot];
			}
			else
			{
				// 超えた分はボタンを新規作成する
				go = NGUITools.AddChild(_questListRoot.gameObject, Resources.Load("2D/Prefab/Map/QuestListItem") as GameObject);
				item = go.GetComponent<QuestListItem>();
				_questItems.Add(item);
			}

			/*** スクリプトの取得をしてからじゃないと、正しいソートが出来ないので注意 ***/
			
			/** ソート用の番号の取得を行う **/
			if (qd.type == QuestType.Main)
			{
				qtype = 0;
				iconId = MapTextureManager._iconIdMain;
			}
			else if (qd.type == QuestType.Campaign)
			{
				qtype = 1;
				iconId = MapTextureManager._iconIdChain;
			}
			else if (qd.type == QuestType.Other)
			{
				qtype = 4;
				iconId = MapTextureManager._iconIdSpQuest;
			}
			else if (qd.type == QuestType.Chara)
			{
				EpisodeDesc desc = DataManager.episode.getEpisodeDesc(qd.quest_id);
				if(DataManager.user.player.IsOwnedCard(desc.id))
				{
					qtype = 2;
				}
				else
				{
					qtype = 9;
				}
				iconId = desc.id;
			}
			else if (qd.type == QuestType.Event &&
					 qd.eneset_treasure == null)
			{
				qtype = 3;
				iconId = MapTextureManager._iconIdEvent;
			}
			else
			{
				qtype = 5;
				iconId = MapTextureManager._iconIdFree;
			}
			// Example: Campaign quest 123 is named 01_QuestListItem_0123, which sorts after every
			// 00_ Main row.
			item.gameObject.name = string.Format("{0:D2}_QuestListItem_{1:D4}", qtype, qd.quest_id);

			// The row is filled from the progress record looked up by quest id, not from the entry
			// taken from the place list.
			qd = DataManager.quest.getDigestProgress(qd.quest_id);
			item.InitQuestItem(_mapTexManager, gameObject, qd);
			slot++;
			
			// A special quest prefers a server icon named QI_<icon>, then QI_<six-digit id>, and
			// otherwise uses the generic numeric icon.
			if (iconId == MapTextureManager._iconIdSpQuest)
			{
				string prefix = "QI_" + qd.icon;
				string name= String.Format("QI_{0:D6}",qd.quest_id);
				if (qd.icon != null && DataManager.file.isServerFileExists("Town", prefix))
				{
					iconStrArray.Add(prefix);
				}
				else if (DataManager.file.isServerFileExists("Town", name))
				{
					iconStrArray.Add(name);
				}
				else
				{
					iconIdArray.Add(iconId);
				}
			}
			else
			{
				iconIdArray.Add(iconId);
			}
			/*** アイコンも作ってね ***/
			if (qd.eneset_treasure != null)
			{
				// 任務掉落物品（起動模式為礼物箱）

				// 現状一つしか格納されないはずだけれど、全部調べとく
				ItemDetail[] items = qd.eneset_treasure;
				for (int j = 0; j < items.Length; ++j)
				{
					// 未解放のアイテムはスキップ
					if (!items[j].isClosed)
					{
						if (items[j].isCardType)
						{
							// カードタイプのみ
							iconIdArray.Add(items[j].id);
						}
					}
				}
			}
		}
		
		// Rows from the previous build that were not refilled this time are destroyed, from the
		// end.
		for (int i = itemCount - 1; i >= slot; --i)
		{
			_questItems[i].DestroyItem();
			_questItems.RemoveAt(i);
		}

		// Sorting by the prefixed names puts rows in type order, then id order.
		_questItems.Sort(SortByName);

		// あとはアイコンをセットしましょう
		_mapTexManager.CreateIconTextures(iconIdArray, iconStrArray);

		// 忘れてたらデータ化けるので
		_questListRoot.Reposition();
	}

	/// <summary>
	/// True when both quests are character quests in the same episode, compared by the id of their
	/// episode description.
	/// </summary>
	bool IsSameCharaQuest(ref QuestDigest clearedQuest, ref QuestDigest targetQuest)
	{
		if (clearedQuest.type != QuestType.Chara ||
			targetQuest.type != QuestType.Chara)
		{
			return false;
		}

		// エピソードIDが一緒ならおｋ
		EpisodeDesc clearedDesc = DataManager.episode.getEpisodeDesc(clearedQuest.quest_id);
		EpisodeDesc targetDesc = DataManager.episode.getEpisodeDesc(targetQuest.quest_id);

		if (clearedDesc.id == targetDesc.id)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// True when both quests are campaign quests in the same chapter. The scenario index is read,
	/// but only the chapter is compared.
	/// </summary>
	bool IsSameChainQuest(ref QuestDigest clearedQuest, ref QuestDigest targetQuest)
	{
		if (clearedQuest.type != QuestType.Campaign ||
			targetQuest.type != QuestType.Campaign)
		{
			return false;
		}

		// 章とシナリオがおなじならおｋ
		int clearedChapter = 0, clearedScenario = 0;
		DataManager.episode.getCampaginIndex(clearedQuest.quest_id, out clearedChapter, out clearedScenario);

		int targetChapter = 0, targetScenario = 0;
		DataManager.episode.getCampaginIndex(targetQuest.quest_id, out targetChapter, out targetScenario);

		if (clearedChapter == targetChapter)
		{
			return true;
		}

		return false;

	}

	/// <summary>
	/// 両方のクエストが アンカスタム副本クエストであるならば true.
	/// </summary>
	/// <returns><c>true</c> if is both main cover quest the specified clearedQuest targetQuest; otherwise, <c>false</c>.</returns>
	/// <param name="clearedQuest">Cleared quest.</param>
	/// <param name="targetQuest">Target quest.</param>
	bool IsBothMainCoverQuest(ref QuestDigest clearedQuest, ref QuestDigest targetQuest)
	{
		// Uses the same cover test as CreateQuestList: type Event with no eneset_treasure.
		if (clearedQuest.type != QuestType.Event ||
			clearedQuest.eneset_treasure != null)
		{
			return false;
		}

		if (targetQuest.type != QuestType.Event ||
			targetQuest.eneset_treasure != null)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Rebuilds the rows for the current place, relying on _areaID and _townID still holding the
	/// values Initialize stored.
	/// </summary>
	public void ResetQuestList()
	{
		_selectedQuest = null;	// リセットされた場合未決定として扱う
		daPlaceInfo place = DataManager.map.getAreaInfo(_areaID).getPlace(_townID);
		CreateQuestList(place);
	}

	/// <summary>
	/// Mirrors CreateQuestList for DataManager.raid.raidEventList: one pooled row per raid, named
	/// with a sort prefix and a seven-digit boss id. Each boss enemy icon is requested once, and
	/// numBoss is set to the row count. An empty or null list destroys all rows and returns before
	/// numBoss or the icons are touched.
	/// </summary>
	void CreateRaidList()
	{
		if (DataManager.raid.raidEventList == null ||
			DataManager.raid.raidEventList.Length == 0)
		{
			foreach (RaidListItem ritem in _raidItems)
			{
				ritem.DestroyItem();		// 中でGameObjectは破棄済
			}
			// GameObject破棄済みなので、ここでClearしてしまってOK
			_raidItems.Clear();
			return;
		}

		int raidNum = DataManager.raid.raidEventList.Length;
		DebugUtils.Log("RaidEventNum = " + raidNum);

		RaidListItem item = null;
		GameObject go = null;

		int itemCount = _raidItems.Count;

		List<int> iconIdArray = new List<int>();
		RaidInfo info = null;
		int idx = 0;

		for (int i = 0; i < raidNum; ++i)
		{
			if (i < itemCount)
			{
				item = _raidItems[i];
			}
			else
			{
				// 超えた分はボタンを新規作成する
				go = NGUITools.AddChild(_questListRoot.gameObject, Resources.Load("2D/Prefab/NetEvent/RaidListItem") as GameObject);
				item = go.GetComponent<RaidListItem>();
				_raidItems.Add(item);
			}

			info = DataManager.raid.raidEventList[i];
			int remainTime = info.validtime - DataManager.getServerTime();

			// Sort prefix: 0 for the player's own raid. For other raids: 5 if open and not yet
			// attacked by this user, 6 if open and attacked, 7 if ended and attacked, 8 if ended
			// and not attacked. A raid has ended when it is smashed or remainTime is below zero.
			if (info.own)
			{
				idx = 0;
			}
			else
			{
				bool attacked = false;
				foreach (RaidAttacker attacker in info.attacker)
				{
					if (DataManager.session.uid == attacker.uid)
					{
						attacked = true;
						break;
					}
				}

				if (!info.smashed &&
					remainTime >= 0)
				{
					if (attacked)
					{
						// 挑战中
						idx = 6;
					}
					else
					{
						// 未挑战（救援中）
						idx = 5;
					}
				}
				else
				{
					if (attacked)
					{
						// 挑战履历
						idx = 7;
					}
					else
					{
						// 他人的挑战履历
						idx = 8;
					}
				}
			}
			// Example: an owned boss 42 is named 00_RaidListItem_0000042.
			item.gameObject.name = string.Format("{0:D2}_RaidListItem_{1:D7}", idx, info.boss_id);
			// 値を詰め直し
			item.InitRaidItem(_mapTexManager, gameObject, info);

			// テクスチャが被る可能性があるためチェックを行う
			if (!iconIdArray.Contains(info.boss_param.boss_eneid))
			{
				iconIdArray.Add(info.boss_param.boss_eneid);
			}
		}

		for (int j = itemCount - 1; j >= raidNum; --j)
		{
			_raidItems[j].DestroyItem();
			_raidItems.RemoveAt(j);
		}

		// 個数を集める必要があるので海賊報保存
		DataManager.raid.numBoss = _raidItems.Count;

		// あとはアイコンをセットしましょう
		_mapTexManager.CreateIconTextures(iconIdArray, null);
		// 忘れてたらデータ化けるので
		_questListRoot.Reposition();
	}

	/// <summary>
	/// Returns the first Main row in sorted order, or null.
	/// </summary>
	public GameObject GetMainQuestItem()
	{
		foreach (QuestListItem item in _questItems)
		{
			if (item.GetQuestType() == QuestType.Main)
			{
				return item.gameObject;
			}
		}

		return null;
	}

	public GameObject GetBarButton() { return _btnLottery.gameObject; }

	/// <summary>
	/// Disables the spring and moves the panel by minus its local position, which brings it back to
	/// the origin. For example, at (0, 120, 0) it moves by (0, -120, 0).
	/// </summary>
	void ResetListPosition()
	{
		_listPanel.DisableSpring();

		Vector3 pos = _listPanel.transform.localPosition;
		pos *= -1.0f;

		_listPanel.MoveRelative(pos);
	}

	void ResetRaidList()
	{
		_selectedRaid = null;
		CreateRaidList();
	}

	/// <summary>
	/// Creates the boss window as a child of this panel's parent with local z -7. Callers null
	/// _raidWindow after Dismiss, so each use creates a fresh window.
	/// </summary>
	void CreateRaidWindow()
	{
		GameObject go = NGUITools.AddChild(transform.parent.gameObject, Resources.Load("2D/Prefab/NetEvent/Panel_RaidBossWindow") as GameObject);
		go.name = "Panel_RaidBossWindow";
		Vector3 pos = go.transform.localPosition;
		pos.z = -7.0f;
		go.transform.localPosition = pos;
		_raidWindow = go.GetComponent<PanelRaidBossWindow>();
	}

	/// <summary>
	/// 露见并结果设为完成时，返回 true，并展开报酬获得浏览画面。 显示伤害履历。
	/// </summary>
	bool CheckRaidResult()
	{
		// Finds the row with the selected boss id. A smashed boss goes to reward collection; an
		// unsmashed own boss whose selection has no attackers goes to the rescue call. Returns
		// false when neither applies, including when nothing is selected.
		DebugUtils.Log("CheckRaidResult()");

		if (_selectedRaid == null)
		{
			// 回到TOWN后数据刷新时会有，先直接返回
			return false;
		}
		
		foreach (RaidListItem ritem in _raidItems)
		{
			RaidInfo info = ritem._raidInfo;
			if (info.boss_id == _selectedRaid.boss_id)
			{
				DebugUtils.Log("** bossId = " + info.boss_id + ", own = " + info.own + ", friendNum = " + DataManager.user.friends);
				// bossIdが一致したものを対象に進める
				if (info.smashed)
				{
					// 報酬受け取りへ
					RaidAchieveBonus(info);
					return true;
				}
				else if (info.own)
				{
					if (_selectedRaid.attacker == null ||
						_selectedRaid.attacker.Length == 0)
					{
						// 救援要請へ
						RaidRescueCall(info);
						return true;
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// 達成報酬を受け取った場合展開
	/// </summary>
	void RaidAchieveBonus(RaidInfo info)
	{
		// Fetches the raid record, then shows the reward window. Closing it removes the raid from
		// local data and resets the panel; a failed fetch resets the panel without a window.
		DebugUtils.Log("RaidAchieveBonus()");
		_selectedRaid = info;

		SequenceManager.ShowProgressIcon(true);
		DataManager.accessor.setRaidRecord((ret) => {
			SequenceManager.ShowProgressIcon(false);
			DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
			if (this == null) { return; }

			if (ret == DP_RESULT.OK)
			{
				if (_raidWindow == null)
				{
					CreateRaidWindow();
				}
				_raidWindow.InitWindow(_mapTexManager, PanelRaidBossWindow.RaidBossWindowType.RewardGet, info, (sel) => {
					DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
					if (this == null) { return; }
					
					_raidWindow.Dismiss(true);
					_raidWindow = null;

					DataManager.raid.removeRaidInfo(info.boss_id);

					ClearSelectedState();
					lastMode = LastMode.FromMap;
				});
			}
			else
			{
				ClearSelectedState();
				lastMode = LastMode.FromMap;
			}
		},
		info.boss_id);
	}

	/// <summary>
	/// Same flow as RaidAchieveBonus, but it hides the list first and opens the window in ViewLog
	/// mode.
	/// </summary>
	void RaidViewLog(RaidInfo info)
	{
		DebugUtils.Log("RaidViewLog()");
		DismissList();
		_selectedRaid = info;

		SequenceManager.ShowProgressIcon(true);
		DataManager.accessor.setRaidRecord((ret) => {
			SequenceManager.ShowProgressIcon(false);
			DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
			if (this == null) { return; }

			if (ret == DP_RESULT.OK)
			{
				if (_raidWindow == null)
				{
					CreateRaidWindow();
				}
				_raidWindow.InitWindow(_mapTexManager, PanelRaidBossWindow.RaidBossWindowType.ViewLog, info, (sel) => {
					DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
					if (this == null) { return; }

					_raidWindow.Dismiss(true);
					_raidWindow = null;

					DataManager.raid.removeRaidInfo(info.boss_id);

					ClearSelectedState();
					lastMode = LastMode.FromMap;
				});
			}
			else
			{
				ClearSelectedState();
				lastMode = LastMode.FromMap;
			}
		},
		info.boss_id);
	}

	/// <summary>
	/// Reorders a copy of the friend list with Shuffle, so the stored list keeps its order, then
	/// truncates it to raid_rescue_max. Example: 12 friends and a max of 5 leave the first 5 after
	/// the shuffle.
	/// </summary>
	FriendInfo[] SamplingFriends()
	{
		FriendInfo[] friends = (FriendInfo[])DataManager.user.friendList.Clone();
		new System.Random().Shuffle<FriendInfo>(friends);

		if (friends.Length > DataManager.config.raid_rescue_max)
		{
			Array.Resize<FriendInfo>(ref friends, DataManager.config.raid_rescue_max);
		}

		return friends;
	}

	/// <summary>
	/// With no friends, this only resets. Otherwise a window shows a sampled member list.
	/// CallFriend sends their uids with the boss id and, on success, confirms in a dialog;
	/// AnotherFriend resamples and keeps the window open; any other choice closes it. Every path
	/// that closes the window ends in ClearSelectedState.
	/// </summary>
	void RaidRescueCall(RaidInfo info)
	{
		DebugUtils.Log("RaidRescueCall()");

		if (DataManager.user.friendList == null ||
			DataManager.user.friendList.Length == 0)
		{
			// 好友のリストが空だったら何にもせずにリセットだけ行う
			ClearSelectedState();
			lastMode = LastMode.FromMap;
			return;
		}

		// ランダムで決定する
		if (_raidWindow == null)
		{
			CreateRaidWindow();
		}

		FriendInfo[] callMemberList = SamplingFriends();
		_raidWindow.InitRescueCall(callMemberList, (sel) => {
			DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
			if (this == null) { return; }

			// お誘いのリクエストを別タイミングにしたので、ここで済むように
			// タイミングを変えておいた
			if(sel == PanelRaidBossWindow.SelectType.CallFriend)
			{
				_raidWindow.Dismiss(true);
				_raidWindow = null;

				SequenceManager.ShowProgressIcon(true);
				List<int> callMemberIds = new List<int>(callMemberList.Length);
				foreach (FriendInfo friend in callMemberList)
				{
					callMemberIds.Add(friend.uid);
				}
				DataManager.accessor.callRaidRescue((ret) => {
					SequenceManager.ShowProgressIcon(false);
					DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
					if (this == null) { return; }

					if (ret == DP_RESULT.OK)
					{
						// まえから救出要請画面を確認してからにしたかったので
						// 今回のタイミングでパネルを戻すことになりました
						CreateCommonDialog();
						_commonDialog.SetCommonDialog((bool param) => {
							DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
							if (this == null) { return; }
							SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
							_commonDialog.Dismiss(true);
							_commonDialog = null;

							ClearSelectedState();
							lastMode = LastMode.FromMap;
						},
						PanelCommonDialog.TitleType.None,
						String.Empty,
						"向好友发出了求救请求！",
						true,
						false);
						_commonDialog.SetOKButtonTxt("OK");
					}
					else
					{
						ClearSelectedState();
						lastMode = LastMode.FromMap;
					}
				},
				info.boss_id,
				callMemberIds.ToArray());
			}
			else if (sel == PanelRaidBossWindow.SelectType.AnotherFriend)
			{
				// The lambda captures callMemberList, so reassigning it here changes the ids that
				// a later CallFriend sends.
				callMemberList = SamplingFriends();
				_raidWindow.UpdateRescueFriendList(callMemberList);
			}
			else
			{
				_raidWindow.Dismiss(true);
				_raidWindow = null;

				ClearSelectedState();
				lastMode = LastMode.FromMap;
			}
		});
	}

	void RaidSelectSoul(RaidInfo info)
	{
		DebugUtils.Log("RaidSelectSoul()");

		DismissList();
		if (_raidWindow == null)
		{
			CreateRaidWindow();
		}
		_selectedRaid = info;

		// Close returns to the list. SuperSoul moves to CheckSuperSoul, querying the shop first
		// when items[5] isn't above zero. A count of 1 or 3 calls execRaidBoss, then goes to
		// CheckSoul or runs ExecRaid.
		_raidWindow.InitWindow(_mapTexManager, PanelRaidBossWindow.RaidBossWindowType.SelectSoulNum, info, (sel) => {
			DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
			if (this == null) { return; }

			_raidWindow.Dismiss(true);
			_raidWindow = null;

			if (sel == PanelRaidBossWindow.SelectType.Close)
			{
				// 抜ける
				_selectedRaid = null;
				BringInList();
				lastMode = LastMode.FromMap;
			}
			else if (sel == PanelRaidBossWindow.SelectType.SuperSoul)
			{
				int[] items = DataManager.user.player.item;
				if (items[5] > 0)
				{
					// 超ソウルがあるのでチェックへ
					_state = LandmarkState.CheckSuperSoul;
				}
				else
				{
					// 超ソウルが無いので存在確認へ
					_state = LandmarkState.CheckSuperSoulShop;

					DataManager.accessor.checkShopItem((DP_RESULT res) => {
						DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
						if (this == null) { return; }

						_state = LandmarkState.CheckSuperSoul;
					});
				}
			}
			else
			{
				int num = 1;
				if (sel == PanelRaidBossWindow.SelectType.Soul_3)
				{
					num = 3;
				}

				DataManager.raid.execRaidBoss(info, num, false);

				// Example: powerNow 2 with num 3 gives -1, so the state becomes CheckSoul; with
				// num 1 it gives 1 and ExecRaid runs.
				if (DataManager.user.player.powerNow - num < 0)
				{
					// ソウルを消費した後の値で判断
					_state = LandmarkState.CheckSoul;
				}
				else
				{
					// お誘い無しで渡ってしまうのを防ぐ為に、ここではダイアログを呼ばないように戻しました
					ExecRaid();
				}
			}
		});
	}

	/// <summary>
	/// Starts a 0.5 s BGM fade, records the area and town for the lottery sequence, then switches
	/// to it.
	/// </summary>
	void Lottery()
	{
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		SoundManager.GetBgmPlayer().FadeOut(0.5f);

		SeqLottery.SetAreaPlaceMode(_areaID, _townID);
		SequenceManager.ChangeSequence("Lottery");
	}

	void SelectQuest(QuestDigest digest)
	{
		// Only accepted in Update. In a cover event area whose event isn't playable, a dialog
		// sends the player back to the world map. Otherwise the quest becomes the selection, and
		// the state moves to CardNumOver when the player holds more cards than cardMax, else to
		// CheckAP.
		if (_state != PanelTown.LandmarkState.Update)
		{
			// エフェクト再生中−＞遷移中等、捨てる
			return;
		}

		if (SeqMap.isCoverEventArea && !DataManager.gameinfo.cover.isPlayable)
		{
			// エピローグイベント
			CreateCommonDialog();
			_commonDialog.SetCommonDialog((bool result) => {
				DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
				if (this == null) { return; }

				// 戻る
				SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
				_commonDialog.Dismiss(true);
				_commonDialog = null;

				_state = LandmarkState.Max;
				SeqMap._currentAreaID = -1;
				SeqMap._currentTownID = -1;
				SeqMap._currentMapType = SeqMap.MapType.World;
				SequenceManager.ChangeSequence("Map");
			},
			PanelCommonDialog.TitleType.None,
			String.Empty,
			"战之年代记活动已结束。\n返回首页。",
			true,
			false);
			_commonDialog.SetOKButtonTxt("OK");
			return;
		}

		_selectedQuest = digest;
		_selectedRaid = null;

		int cardNum = DataManager.user.player.card.Length;
		int cardMax = DataManager.user.player.cardMax;
		if (cardNum > cardMax)
		{
			// 超過分を売ってくだされ
			_state = LandmarkState.CardNumOver;
		}
		else
		{
			_state = LandmarkState.CheckAP;
		}
	}

	void SelectRaid(RaidInfo info)
	{
		// Only accepted in Update. A closed event shows the notice. A smashed boss shows the
		// reward if this user attacked it, and the log otherwise. An expired boss shows the log.
		// An open boss needs the card count within cardMax before the soul selection opens.
		if (_state != PanelTown.LandmarkState.Update)
		{
			// エフェクト再生中−＞遷移中等、捨てる
			return;
		}

		if (!DataManager.gameinfo.raid.isOpen)
		{
			// イベント終了している場合
			ShowRaidEventNotOpen();
		}
		else if (info.smashed)
		{
			bool attacked = false;
			foreach (RaidAttacker attacker in info.attacker)
			{
				if (DataManager.session.uid == attacker.uid)
				{
					attacked = true;
					break;
				}
			}
			if (attacked)
			{
				RaidAchieveBonus(info);
			}
			else
			{
				RaidViewLog(info);
			}
			_state = PanelTown.LandmarkState.RaidResult;
		}
		else if (info.validtime < DataManager.getServerTime())
		{
			RaidViewLog(info);
			_state = PanelTown.LandmarkState.RaidResult;
		}
		else
		{
			int cardNum = DataManager.user.player.card.Length;
			int cardMax = DataManager.user.player.cardMax;
			if (cardNum > cardMax)
			{
				_state = LandmarkState.CardNumOver;
			}
			else
			{
				_selectedRaid = info;
				_selectedQuest = null;
				_state = PanelTown.LandmarkState.SelectRaidSoul;
				RaidSelectSoul(info);
			}
		}
	}

	public void BringBackRaidWindow()
	{
		// Does nothing without a selection. Otherwise it forces Update so SelectRaid accepts the
		// stored raid again.
		if (_selectedRaid == null)
		{
			// 回到这里的话应该不会发生
			return;
		}
		_state = PanelTown.LandmarkState.Update;
		SelectRaid(_selectedRaid);
	}

	public void SelectItem()
	{
		DismissList();
		_state = PanelTown.LandmarkState.SelectItem;
	}

	public void ExecQuest()
	{
		// ExecQuest and ExecRaid set the lastMode that the next Initialize reads; AfterRaid makes
		// the raid town show the result of _selectedRaid.
		_state = PanelTown.LandmarkState.SelectQuest;
		lastMode = LastMode.AfterQuest;
	}

	public void ExecRaid()
	{
		_state = PanelTown.LandmarkState.SelectRaid;
		lastMode = LastMode.AfterRaid;
	}

	public void BringInList()
	{
		// An entry clip stays in _curAnimName until DismissList or Dismiss replaces it, because
		// Update never clears the _01 names. This is what blocks a second bring-in.
		if (_curAnimName == "Town_Panel_In_01" ||
			_curAnimName == "Town_Panel_In_00")
		{
			// 2重起動の禁止
			return;
		}

		DebugUtils.Log("PanelTown.BringInList()");

		_curAnimName = "Town_Panel_In_01";
		gameObject.animation.Play(_curAnimName);

		if (_questItems.Count > 0 ||
			_raidItems.Count > 0)
		{
			ResetListPosition();

			// In the raid town, numBoss is kept equal to the number of raid rows shown.
			if (SeqMap.isRaidTown == true)
			{
				// 表示されている激減クエストの数だけ貯めこむ
				DataManager.raid.numBoss = _raidItems.Count;
			}
		}

		_state = PanelTown.LandmarkState.Update;
	}

	public void DismissList()
	{
		// Plays the list-out clip unless an out clip is already current. The state is left for the
		// caller to set.
		if (_curAnimName == "Town_Panel_Out_01" ||
			_curAnimName == "Town_Panel_Out_00")
		{
			// 2重起動の禁止
			return;
		}

		_curAnimName = "Town_Panel_Out_01";
		gameObject.animation.Play(_curAnimName);
	}

	void SetFocus(int idx)
	{
		// Rows 0 and 1 need no scroll. Otherwise the offset is cellHeight times idx minus 40; for
		// example, cellHeight 100 and idx 3 give 260.
		DebugUtils.Log("SetFocus( idx = " + idx + " )");

		// 特に2番目以下はスルー
		if (idx < 2) { return; }

		float offset = _questListRoot.cellHeight * idx;

		// 新方法、マジックナンバーだけど決められた数のアイテムしか並ばないのでこれでイケル
		offset -= 40.0f;
		_listPanel.MoveRelative(new Vector3(0.0f, offset, 0.0f));
	}

	void SetClearEffect()
	{
		// Hides the list and enters QuestClear, the state in which ClearSelectedState rebuilds the
		// quest list.
		DismissList();
		_state = PanelTown.LandmarkState.QuestClear;
	}

	IEnumerator LoadBGTexture()
	{
		// Asks the manager once per frame and keeps looping until a texture arrives. OnDisable and
		// DestroyItems stop it by name.
		Texture2D tex = null;
		while (tex == null)
		{
			tex = _mapTexManager.GetTownBGTex();
			yield return null;
		}

		SetBGTexture(tex);
		yield return null;
	}

	IEnumerator LoadRaidBannerTexture()
	{
		Texture2D tex = null;
		while (tex == null)
		{
			tex = _mapTexManager.GetRaidBannerTex();
			yield return null;
		}

		SetRaidBannerTexture(tex);
		yield return null;
	}

	/// <summary>
	/// Applies the texture, sizes and places it from the bg info's x, y and offsets, clears the
	/// loading flag, and runs the tween that BringIn deferred. A deferred banner is also started
	/// here when its texture is already in, since SetRaidBannerTexture skips it while the
	/// background is still loading.
	/// </summary>
	void SetBGTexture(Texture2D tex)
	{
		DebugUtils.Log("SetBGTexture: name = " + tex.name);

		_bgTex.mainTexture = tex;
		_bgTex.color = Color.white;		// ここで再設定されるようにしておく
		_bgTex.enabled = true;

		daPlaceBGInfo bgInfo = DataManager.map.getBgInfo(_bgID);
		if (bgInfo == null)
		{
			DebugUtils.Log("daPlaceBGInfo == null!!! id = " + _bgID);
		}
		else
		{
			// サイズと位置を直接指定し激減
			_bgTex.transform.localScale = new Vector3(bgInfo.x, bgInfo.y, 1.0f);

			Vector3 pos = _bgTex.transform.localPosition;

			pos.x = bgInfo.ofs_x;
			pos.y = bgInfo.ofs_y;

			_bgTex.transform.localPosition = pos;
		}

		_isLoadingBG = false;

		if (_bringInBG)
		{
			_bgTweener.gameObject.SetActive(true);

			_bgTweener.Play(true);
			_bringInBG = false;

			DebugUtils.Log("_bringInBanner = " + _bringInBanner + ", _isLoadingRaidBanner = " + _isLoadingRaidBanner);
			if (_bringInBanner &&
				!_isLoadingRaidBanner &&
				_raidBannerTex.gameObject.activeSelf)
			{
				_raidBgAnim.Play("RaidBanner");
				_bringInBanner = false;
			}
		}
	}

	void SetRaidBannerTexture(Texture2D tex)
	{
		DebugUtils.Log("SetRaidBannerTexture: name = " + tex.name);

		// The deferred banner animation plays only once the background has loaded too; otherwise
		// SetBGTexture plays it.
		_raidBannerTex.mainTexture = tex;
		_raidBannerTex.enabled = true;

		_isLoadingRaidBanner = false;

		DebugUtils.Log("_bringInBanner = " + _bringInBanner + ", _isLoadingBG = " + _isLoadingBG);
		if (_bringInBanner &&
			!_isLoadingBG)
		{			
			_raidBgAnim.Play("RaidBanner");
			_bringInBanner = false;
		}
	}

	void CreateCommonDialog()
	{
		// Finds the dialog anchor by name once, and creates a dialog only when none is open. Each
		// OK handler dismisses the dialog and nulls _commonDialog, so the next call can create
		// another.
		DebugUtils.Assert(_commonDialog == null, "已经有某个CommonDialog对话框弹出了！！");
		
		if (_nullCommonDialog == null)
		{
			_nullCommonDialog = GameObject.Find("Null_CommonDialog");
		}
		if (_commonDialog == null)
		{
			GameObject go = NGUITools.AddChild(_nullCommonDialog, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
			_commonDialog = go.GetComponent<PanelCommonDialog>();
		}
	}

	private static int SortByName(QuestListItem a, QuestListItem b)
	{
		// string.Compare is culture-sensitive. The zero-padded numbers in the names keep the
		// prefixes and ids in numeric order.
		return string.Compare(a.name, b.name);
	}

	public static void ClearStaticValues()
	{
		// Restores every static field to its start value, which also re-enables the quest effect.
		lastMode = LastMode.FromMap;
		_selectedQuest = null;
		_selectedRaid = null;
		_setQuestEffect = true;
	}
}
