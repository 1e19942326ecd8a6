/*
 * Builds and runs an area map screen: CreateAreaMap lays out one landmark per place, one path per
 * route and stop icons along routes from the area data, loads the map texture through the
 * LoadMapTexture coroutine and puts the character back at its saved spot. Update drives a
 * per-frame effect sequence, either walking to a stop and showing its info or walking to a newly
 * opened place and playing the route-open effect, with an optional new-tavern dialog at the end.
 * Selection handlers and ExecTarget write _state, which the caller reads through GetCurrentState,
 * and ClearSelectedState returns it to Update. The character's place is kept in PlayerPrefs under
 * "LastFrom" and "LastTo" plus the area id, and the static _setRouteOpenEffect decides whether a
 * just-opened route is animated.
 */
#define DISP_DEBUG_LOG

using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PanelAreaMap : MonoBehaviour {
	/// <summary>
	/// Values of _state as read through GetCurrentState. Max means no map is built (Awake,
	/// DestroyMapItems) and Update is the idle state after a build or a cleared selection.
	/// </summary>
	public enum AreaMapState
	{
		PlayingEffects,
		Update,
		SelectLandmark,
		CardNumOver,
		CheckAP,
		SelectItem,
		SelectBattleTarget,
		TreasureGet,
		Max,
	}
	/// <summary>
	/// Static, so it outlives DestroyMapItems and rebuilds. CheckRouteOpen reports a new route only
	/// while this is true. The ExecTreasure callback sets it, and it is cleared when the route-open
	/// effect ends, on any selection, or when a build finds nothing to animate.
	/// </summary>
	public static bool _setRouteOpenEffect = true;

	public UIPanel		_panelMap = null;
	public UITexture	_mapTex = null;
	public GameObject	_nullAreaName = null;
	public UILabel		_areaName = null;
	public GameObject	_mapDragRoot = null;

	public CharaIcon	_charaIcon = null;
	public GameObject	_rootPath = null;
	public GameObject	_rootLandmark = null;
	public GameObject	_rootMapItems = null;
	public GameObject	_nullEffect = null;

	public GameObject	_nullEffectEvent = null;	// 目的地到達演出用
	public UISprite		_eventEffectSprite = null;

	/// <summary>
	/// Looked up by object name on the first CreateAreaMap and kept afterwards.
	/// </summary>
	private MapTextureManager	_mapTexManager = null;
	private bool				_isLoadingTexture = false;
	private UIDragObject		_dragObj = null;
	private daAreaInfo			_areaInfo = null;
	private PanelQuestDigest	_digestPanel = null;

	/// <summary>
	/// Filled by CreateAreaMap. Each route's stop icons sit next to each other in _targetList, in
	/// step order, which EnableNextTarget and ClearSelectedState index on.
	/// </summary>
	private List<LandmarkIcon>	_landmarkList = null;
	private List<MapPath>		_pathList = null;
	private List<TargetIcon>	_targetList = null;

	/// <summary>
	/// Container objects made once under the root objects and reused, until DestroyMapItems
	/// destroys them with all their children.
	/// </summary>
	private GameObject			_nullTowns = null;
	private GameObject			_nullPath = null;
	private GameObject			_nullTargetIcon = null;

	private AreaMapState		_state = AreaMapState.Max;
	private int					_areaID = -1;
	/// <summary>
	/// -1 when no landmark is selected.
	/// </summary>
	private int					_selectedTownID = -1;
	/// <summary>
	/// Stop icon that the running effect or the pending selection refers to. It is null when idle.
	/// </summary>
	private TargetIcon			_currentTarget = null;
	/// <summary>
	/// Set by CheckRouteOpen when the reached place has gacha &gt; 0 outside the tutorial. It
	/// decides whether RouteOpenEffect ends with the new-tavern dialog.
	/// </summary>
	private bool				_bInformNewGacha = false;

	/// <summary>
	/// Step of the Update sequence. Max means nothing is playing, and NewBarOpen has no case, so
	/// Update idles until the dialog callback runs.
	/// </summary>
	public enum EffectState
	{
		CharaMoving = 0,
		TargetEffect,
		TargetInfo,
		RouteEffect,
		RouteOpenEffect,
		NewBarOpen,
		Max,
	}
	private EffectState		_effectState = EffectState.Max;
	/// <summary>
	/// Seconds left in the RouteEffect delay and then in the RouteOpenEffect clip.
	/// </summary>
	private float			_counter = 0.0f;
	/// <summary>
	/// Place IDs the character stands at (to = -1) or walks between. They are saved to PlayerPrefs
	/// so that RestoreCharaPos can find the character again.
	/// </summary>
	private int				_lastFromId = -1;
	private int				_lastToId = -1;
	/// <summary>
	/// Map size in UI units, from the area's sx and sy, used by AdjustMapPos for clamping.
	/// </summary>
	private float			_mapWidth = 0.0f;
	private float			_mapHeight = 0.0f;
	private GameObject		_nullCommonDialog = null;
	private PanelCommonDialog	_commonDialog = null;

	/// <summary>
	/// Indexed by the target type cast to int in the TargetEffect step.
	/// </summary>
	private readonly string[] _targetInfoTex = { "main_gui_logo_map_Quest_01", "main_gui_logo_map_Battle_01", "main_gui_logo_map_Bonus_01" };


	// Use this for initialization
	void Awake () {

		_mapTexManager = null;
		// The texture stays hidden until a cached texture is reused or LoadMapTexture finishes.
		_mapTex.mainTexture = null;
		_mapTex.enabled = false;
		_isLoadingTexture = false;
		// The drag object's target is handed to every LandmarkIcon.
		_dragObj = _mapTex.gameObject.GetComponent<UIDragObject>();
		_digestPanel = null;

		_landmarkList = new List<LandmarkIcon>();
		_pathList = new List<MapPath>();
		_targetList = new List<TargetIcon>();

		_nullTowns = null;
		_nullPath = null;
		_nullTargetIcon = null;

		_state = AreaMapState.Max;
		_areaID = -1;
		_selectedTownID = -1;
		_bInformNewGacha = false;
		_currentTarget = null;

		_effectState = EffectState.Max;

		_nullCommonDialog = null;
		_commonDialog = null;

		// 目的地到達演出用
		_nullEffectEvent.SetActive(false);
	}

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {

		// Advances at most one step per frame. Each case sets the next state once its condition is
		// met.
		switch (_effectState)
		{
		case EffectState.CharaMoving:
			if (_currentTarget == null)
			{
				break;
			}
			// Follows the path's animation frame by frame, keeping the character icon on the
			// path's current edge position.
			MapPath path = _currentTarget.GetPath();
			bool isAnimating = path.IsAnimating();
			Vector3 charaPos = path.GetCurrentEdgePos();
			_charaIcon.SetCharacter(charaPos, true);
			if (!isAnimating)
			{
				_charaIcon.StopCharacter();
				// When the route-open effect is pending, the character has reached the
				// destination. It is stored as standing there (to = -1), the place is opened, and
				// the route's stop icons are removed before the effect starts. Otherwise it
				// stopped partway, so both ends of the path are stored.
				if (_setRouteOpenEffect)
				{
					_lastFromId = path.GetToID();
					_lastToId = -1;
					SetLandmarkState(_lastFromId, LandmarkIcon.OpenState.Open);
					SetEffectRouteOpen();
					_effectState = EffectState.RouteEffect;
				}
				else
				{
					_lastFromId = path.GetFromID();
					_lastToId = path.GetToID();
					_effectState = EffectState.TargetEffect;
				}
				// Saving here lets a later CreateAreaMap for this area restore the character where
				// it stopped.
				PlayerPrefs.SetInt("LastFrom" + _areaID.ToString(), _lastFromId);
				PlayerPrefs.SetInt("LastTo" + _areaID.ToString(), _lastToId);
			}
			break;

		case EffectState.TargetEffect:	// 目的地Sprite表示
			SoundManager.GetSePlayer().PlaySE("SE_MAP_POINT");
			_nullEffectEvent.SetActive(true);
			_eventEffectSprite.spriteName = _targetInfoTex[(int)(_currentTarget.GetTargetType())];
			_effectState = EffectState.TargetInfo;
			break;

		// Waits for the animation on _nullEffectEvent to finish. A treasure stop then asks the
		// server, while any other type is handed to the caller through SelectBattleTarget.
		case EffectState.TargetInfo:
			if (!_nullEffectEvent.animation.isPlaying)	// 終了＝＞追加受付へ
			{
				_nullEffectEvent.SetActive(false);
				if (_currentTarget.GetTargetType() == RouteStepType.Treasure)
				{
					ExecTreasure();
				}
				else
				{
					_state = AreaMapState.SelectBattleTarget;
				}
				_effectState = EffectState.Max;
			}
			break;

		case EffectState.RouteEffect:
			// The first 0.5 s come from SetEffectRouteOpen. The counter is then reused for the
			// clip length, with 1.3 s when the clip reports zero, and the effect object is
			// destroyed after 3 s either way.
			_counter -= Time.deltaTime;
			if (_counter <= 0.0f)
			{
				GameObject obj = NGUITools.AddChild(_nullEffect, (GameObject)Resources.Load("2D/Prefab/Map/Effect_RouteOpen"));
				_counter = obj.animation.clip.length;
				if (_counter <= 0.0f)
				{
					DebugUtils.Log("RouteOpenAnimTime = " + _counter.ToString(), eDebugLogLevel.Verbose);
					_counter = 1.3f;
				}
				Object.Destroy(obj, 3.0f);
				_effectState = EffectState.RouteOpenEffect;
			}
			break;

		case EffectState.RouteOpenEffect:
			_counter -= Time.deltaTime;
			if (_counter <= 0.0f)
			{
				// Cleared so that no later build replays this effect. With a new tavern,
				// ClearSelectedState waits for the dialog's OK button.
				_setRouteOpenEffect = false;
				if (_bInformNewGacha)
				{
					_effectState = EffectState.NewBarOpen;
					CreateCommonDialog();
					_commonDialog.SetCommonDialog(result => {
						// Unity's overloaded equality makes a destroyed component compare equal to
						// null, so a callback that arrives after destruction returns early.
						DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
						if (this == null)
						{
							return;
						}
						SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
						_commonDialog.Dismiss(true);
						_commonDialog = null;
						ClearSelectedState();
					}, PanelCommonDialog.TitleType.Texture,	"com_gui_Caption_GachaOpen",
					"可以前往新酒馆了。\n前往寻找与新伙伴的邂逅吧！", true, false);
					_commonDialog.SetOKButtonTxt("OK");
				}
				else
				{
					ClearSelectedState();
				}
			}
			break;

		}
	}

	/// <summary>
	/// Polls the manager once a frame until it returns a texture, with no limit on waiting. It then
	/// shows the texture, clears the loading flag and, one frame later, finishes the sequence
	/// transition. It is started by name, so Dismiss and DestroyMapItems can stop it by name.
	/// </summary>
	IEnumerator LoadMapTexture()
	{
		Texture2D map = null;
		while (map == null)
		{
			map = _mapTexManager.GetAreaMapTex();
			yield return null;
		}
		_mapTex.mainTexture = map;
		_mapTex.enabled = true;
		_isLoadingTexture = false;

		// ここで次のシーケンスを準備してみる
		yield return null;
		SequenceManager.FinishTransition();
		yield return null;
	}

	public bool IsLoadingTexture()
	{
		return _isLoadingTexture;
	}

	/// <summary>
	/// Builds the whole map for area id. Asking again for the current area only refreshes the
	/// texture and the character position, and a different area rebuilds the icons, the paths and
	/// the clip size.
	/// </summary>
	public void CreateAreaMap(int id)
	{
		DebugUtils.Log("CreateAreaMap: id = " + id, eDebugLogLevel.Verbose);

		gameObject.SetActive(true);

		if (_digestPanel != null)
		{
			_digestPanel.Dismiss();
		}

		_areaInfo = DataManager.map.getAreaInfo(id);

		GameObject obj = null;
		if (_mapTexManager == null)
		{
			obj = GameObject.Find("MapTextureManager");
			_mapTexManager = obj.GetComponent<MapTextureManager>();
		}

		// A texture whose name matches the area's tex is reused without reloading.
		if (_mapTex.mainTexture != null && _mapTex.mainTexture.name == _areaInfo.tex)
		{	// 現在ロードされているテクスチャが選ばれているエリアマップのものならそのまま使う
			_mapTex.enabled = true;
			_isLoadingTexture = false;
		}
		else
		{
			_isLoadingTexture = true;
			_mapTex.enabled = false;

			_mapTexManager.LoadAreaMapTex(_areaInfo.tex);
			StartCoroutine("LoadMapTexture");
		}

		if (id == _areaID)	// 同エリアならば再計算不要
		{
			// Existing objects are kept. Only the character is placed again, from the ids already
			// in memory.
			if (!SeqMap.isRaidTown)	// 急襲イベント発生時は次の街の状態が読み込まれているため以前の状態を読み込まない
				RestoreCharaPos();
			return;
		}

		// Restores the place saved for this area, or -1 when nothing was saved.
		_lastFromId = PlayerPrefs.GetInt("LastFrom" + id.ToString(), -1);
		_lastToId = PlayerPrefs.GetInt("LastTo" + id.ToString(), -1);
		DebugUtils.Log("LastFrom = " + _lastFromId + ", LastTo = " + _lastToId, eDebugLogLevel.Verbose);

		_areaID = id;
		Vector3 mapSize = new Vector3(_areaInfo.sx, _areaInfo.sy, 1.0f);

		// マップたての大きさにあわせて、位置・ドラッグ制御をすること
		_mapTex.transform.localScale = mapSize;
		_mapWidth = mapSize.x;
		_mapHeight = mapSize.y;
		float draggableMapSizeHeight = _mapHeight;

		// Maps taller than 640 get extra drag height. For example, a height of 800 gives 800 +
		// (800 - 640) = 960, while 640 or less is left unchanged.
		const float maxBufferSize = 640.0f;
		if (_mapHeight > maxBufferSize)
		{
			draggableMapSizeHeight = _mapHeight + (_mapHeight - maxBufferSize);		
		}
		
		// Map Clip
		var rootMapBaseGO = GameObject.Find ("MapBase_Root");
		var customRoot = rootMapBaseGO.GetComponent<NGUIRootCustom>();
		customRoot.CalcUIScale ();
		
		// Get the size of the root game object
		var uiRootComponent 	= rootMapBaseGO.GetComponent<UIRoot>();
		float manualHeight 		= (float)uiRootComponent.manualHeight;
		var screenHeightPixels 	= Screen.height;
		var screenWidthPixels 	= Screen.width;
		// Visible width in UI units at the root's manual height. For example, a 1136x640 screen
		// with manualHeight 640 gives 1136.
		var calculatedWidth 	= screenWidthPixels * manualHeight / screenHeightPixels;
		
		var mapPanelWidthDifference = (_mapWidth - calculatedWidth);
		// This works out to 2 * mapWidth - calculatedWidth. For example, a map 1600 wide on the
		// screen above gives a clip width of 2064.
		var clipWidth = _mapWidth + mapPanelWidthDifference;
		_panelMap.clipRange = new Vector4((float)0.0f, (float)0.0f, (float)clipWidth, draggableMapSizeHeight);
		
		_areaName.text = _areaInfo.name;

		LandmarkIcon icon = null;
		if (_nullTowns == null)
		{
			_nullTowns = NGUITools.AddChild(_rootLandmark);
			_nullTowns.name = "Null_Towns";
		}
		_landmarkList.Clear();

		QuestDigest nextQuest = null;
		// During the tutorial, the next-quest marker only appears after the
		// RouteBattle_1 step.
		if ( SequenceManager.IsTutorial() ) {
			TutorialManager.TutorialStep step = TutorialManager.GetCurrentTutorialStep();
			if ( step > TutorialManager.TutorialStep.RouteBattle_1  ) {
				nextQuest = DataManager.quest.nextMainQuest;
			}
		} else {
			nextQuest = DataManager.quest.nextMainQuest;
		}

		int nextId = -1;
		// The next-quest marker goes on the route's destination for a route quest, or on the
		// quest's own place otherwise, but only when that quest is in this area.
		if (nextQuest != null && nextQuest.area_id == _areaID)
		{
			if (nextQuest.isRouteQuest)
			{
				nextId = nextQuest.to;
			}
			else
			{
				nextId = nextQuest.place_id;
			}
		}
		
		foreach (daPlaceInfo p in _areaInfo.places)
		{
			obj = NGUITools.AddChild(_nullTowns, (GameObject)Resources.Load("2D/Prefab/Map/LandmarkIcon"));
			obj.name = "Landmark_" + p.placeId;
			obj.transform.localPosition = _areaInfo.getLandmarkPos(p.placeId);
			icon = obj.GetComponent<LandmarkIcon>();
			icon.Initialize(gameObject, p, _dragObj.target);
			if (nextId == p.placeId)
			{
				icon.SetNextIcon(true,_rootMapItems);
			}
			else
			{
				icon.SetNextIcon(false, null);
			}

			// Outside the tutorial, a place with at least one quest of type Other gets the event
			// effect.
			if ( !SequenceManager.IsTutorial() ) {
				QuestDigest[] quests = p.getQuests();
				if (quests != null )
				{
					foreach (QuestDigest q in quests)
					{
						if (q.type == QuestType.Other)
						{
							icon.SetEventEffect();
							break;
						}
					}
				}
			}
			_landmarkList.Add(icon);
		}

		if (_nullPath == null)
		{
			_nullPath = NGUITools.AddChild(_rootPath);
			_nullPath.name = "Null_Path";
		}

		if (_nullTargetIcon == null)
		{
			_nullTargetIcon = NGUITools.AddChild(_rootMapItems);
			_nullTargetIcon.name = "Null_TargetIcon";
		}
		else
		{
			// On a rebuild, the stop icons of the previous area are destroyed first.
			foreach (TargetIcon tgt in _targetList)
			{
				tgt.DestroyItem();
			}
			_targetList.Clear();
		}
		// Set before the loop so that only the first route passing the open check switches to
		// PlayingEffects. Later routes see PlayingEffects and are simply drawn fully open.
		_state = AreaMapState.Update;

		MapPath newPath;
		float openPathRatio = 0.0f;
		bool routeIsOpen = false;
		foreach (daRouteInfo route in _areaInfo.routes)
		{
			Vector3 p1;
			Vector3 p2;
			float dist;
			float rotZangle;
			route.getPathInfo(out p1, out p2, out dist, out rotZangle);
			obj = NGUITools.AddChild(_nullPath, (GameObject)Resources.Load("2D/Prefab/Map/MapPath"));
			obj.name = "Path_" + route.from + "_" + route.to;
			obj.transform.localPosition = p1;
			obj.transform.localRotation = Quaternion.AngleAxis(rotZangle, Vector3.forward);
			newPath = obj.GetComponent<MapPath>();
			newPath.Initialize(route, p1, p2, dist);

			openPathRatio = 0.0f;
			// Open ratio per route: fully open for an enabled route, except a just-opened one (no
			// events, CheckRouteOpen true, a last played quest exists). That route gets Done stops
			// and the ratio of its last stop, and WalkToGoalPt later extends it to 1. A locked
			// route with events opens up to its last Done stop, and a locked route without events
			// stays at 0.
			if (route.enable)  // 開放済
			{
				if (_state == AreaMapState.Update && route.events == 0)
				{
					routeIsOpen = CheckRouteOpen(route);
					if (routeIsOpen && DataManager.quest.lastPlayedQuest != null)
					{
						int num = DataManager.quest.lastPlayedQuest.stepMax;
						openPathRatio = CreateOpenTargets(newPath, num);

						DebugUtils.Log("RouteOpen! from = " + route.from + ", to = " + route.to + ", tgtNum = " + num, eDebugLogLevel.Verbose);
						DebugUtils.Log("CurrentTarget = " + _currentTarget.name + ", CurrentPath = " + _currentTarget.GetPath().name, eDebugLogLevel.Verbose);

						_state = AreaMapState.PlayingEffects;
					}
					else
					{
						openPathRatio = 1.0f;
					}
				}
				else
				{
					openPathRatio = 1.0f;
					if (route.events > 0)
					{
						// イベントは表示だけ
						CreateTarget(route, newPath);
					}
				}
			}
			else if (route.events > 0)
			{
				openPathRatio = CreateTarget(route, newPath);
			}

			newPath.SetOpenPathRatio(openPathRatio, false);
			_pathList.Add(newPath);
		}

		// Placed before the walk starts, so the walk begins from the restored position.
		RestoreCharaPos();

		if (_state == AreaMapState.PlayingEffects)
		{
			WalkToGoalPt();
		}
		else
		{
			_setRouteOpenEffect = false;
		}
	}

	/// <summary>
	/// Works out the character's position from _lastFromId and _lastToId. A path that is partly
	/// open puts the character on its edge, facing right (1) when the destination landmark lies
	/// further right. A path with zero ratio, or from-only ids, puts it on the from landmark if
	/// that place is enabled.
	/// </summary>
	private void RestoreCharaPos()
	{
		Vector3 pos = Vector3.zero;
		int direction = -1;
		bool restored = false;
		if (_lastFromId >= 0 && _lastToId >= 0)
		{
			MapPath lastPath = _pathList.Find(p => p.isMatch(_lastFromId, _lastToId));
			if (lastPath != null)
			{
				if (lastPath.GetOpenPathRatio() > 0.0f)
				{
					pos = lastPath.GetCurrentEdgePos();
					if (_areaInfo.getLandmarkPos(lastPath.GetToID()).x > pos.x)
					{
						direction = 1;
					}
					restored = true;
				}
				else
				{
					daPlaceInfo place = _areaInfo.getPlace(_lastFromId);
					if (place != null && place.enable)
					{
						pos = _areaInfo.getLandmarkPos(_lastFromId);
						restored = true;
					}
				}
			}
		}
		else if (_lastToId < 0 && _lastFromId >= 0)
		{
			daPlaceInfo place = _areaInfo.getPlace(_lastFromId);
			if (place != null && place.enable)
			{
				pos = _areaInfo.getLandmarkPos(_lastFromId);
				restored = true;
			}
		}
		
		// Fallback: the saved id for this area, and failing that the place with the smallest
		// placeId. For places with ids 7, 3 and 5, index 1 wins and id 3 is used.
		if (!restored)
		{
			_lastFromId = PlayerPrefs.GetInt("LastFrom" + _areaInfo.areaId.ToString(), -1);
			if (_lastFromId < 0)	// おそらくデバッグ用
			{
				int minID = int.MaxValue;
				int index = 0;
				int tmp = 0;
				foreach (daPlaceInfo p in _areaInfo.places)	// IDの値が順番とは限らないのでID単純では探せない
				{
					if (p.placeId < minID)
					{
						index = tmp;
						minID = p.placeId;
					}
					tmp++;
				}
				_lastFromId = _areaInfo.places[index].placeId;
			}
			_lastToId = -1;
			
			pos = _areaInfo.getLandmarkPos(_lastFromId);
		}
		
		_charaIcon.SetCharacter(pos);
		_charaIcon.SetCharaDirection(direction);
		AdjustMapPos(pos);
		
		// The resolved position is written back, so the saved ids always name a place this code
		// accepted.
		PlayerPrefs.SetInt("LastFrom" + _areaID.ToString(), _lastFromId);
		PlayerPrefs.SetInt("LastTo" + _areaID.ToString(), _lastToId);
	}

	private void AdjustMapPos(Vector3 charaPos)
	{
		// The spring is turned off so that it does not pull the map away from the position set
		// below.
		SpringPosition spring = _mapDragRoot.GetComponent<SpringPosition>();
		if (spring != null)
		{
			spring.enabled = false;
		}

		Vector4 mapBase = _panelMap.clipRange;
		// The map is centred on the character, clamped so that it stays inside the clip. For
		// example, a clip width of 2064 and a map width of 1600 give distX = 232, so a character
		// at x = 500 gives -500, clamped to -232.
		float distX = mapBase.z / 2.0f - _mapWidth / 2.0f;
		float distY = mapBase.w / 2.0f - _mapHeight / 2.0f;

		float posX = -charaPos.x;
		if (posX > distX)
		{
			posX = distX;
		}
		if (posX < -distX)
		{
			posX = -distX;
		}

		float posY = -charaPos.y;
		if (posY > distY)
		{
			posY = distY;
		}
		if (posY < -distY)
		{
			posY = -distY;
		}

		_mapDragRoot.transform.localPosition = new Vector3(posX, posY, 0.0f);
	}

	public void BringIn()
	{	// 画面に出します
		gameObject.SetActive(true);
	}

	public void Dismiss()
	{	// マップ表示をいったんオフにします（取得アイテム表示の間か？）
		// The map objects stay in place, so BringIn can show them again. DestroyMapItems is the
		// call that tears them down.
		StopCoroutine("LoadMapTexture");
		gameObject.SetActive(false);
	}

	public void HideAreaName(bool hide)
	{
		_nullAreaName.SetActive(!hide);
	}

	/// <summary>
	/// Destroying the containers also removes every landmark, path and stop icon under them.
	/// _areaID -1 forces the next CreateAreaMap into a full rebuild.
	/// </summary>
	public void DestroyMapItems()
	{	// マップを描画するアイテムを削除します
		StopCoroutine("LoadMapTexture");
		gameObject.SetActive(false);
		if (_digestPanel != null)
		{
			_digestPanel.Dismiss();
			_digestPanel.DestroyItems();
		}
		_mapTex.enabled = false;
		_mapTex.mainTexture = null;
		foreach (LandmarkIcon l in _landmarkList)
		{
			l.DestroyIcon();
		}
		_landmarkList.Clear();

		NGUITools.Destroy(_nullTowns);
		_nullTowns = null;
		NGUITools.Destroy(_nullPath);
		_nullPath = null;
		_pathList.Clear();

		NGUITools.Destroy(_nullTargetIcon);
		_nullTargetIcon = null;
		_targetList.Clear();

		_state = AreaMapState.Max;
		_areaID = -1;
		_selectedTownID = -1;
		_currentTarget = null;
		_effectState = EffectState.Max;
	}

	public AreaMapState GetCurrentState()
	{
		return _state;
	}

	public int GetSelectedLandmark()
	{
		return _selectedTownID;
	}

	public QuestDigest GetSelectedQuest()
	{
		if (_currentTarget == null)
		{
			return null;
		}
		daRouteInfo route = _currentTarget.GetRouteInfo();
		return route.getQuest();
	}

	public RouteStepType GetTargetType()
	{
		if (_currentTarget == null)
		{
			return RouteStepType.None;
		}
		return _currentTarget.GetTargetType();
	}
	
	public ItemDetail GetEarnedItem()
	{
		return DataManager.map.lastRouteTreasure;
	}

	/// <summary>
	/// Returns to idle after a selection or an effect. When a day change is pending, the Map
	/// sequence is reloaded instead, and _state is left at Max.
	/// </summary>
	public void ClearSelectedState()
	{
		DebugUtils.Log("PanelAreaMap.ClearSelectedState() => _state == " + _state.ToString(), eDebugLogLevel.Verbose);

		if (SeqMap._checkDayProceedAfter )
		{
			_state = AreaMapState.Max;
			SequenceManager.ChangeSequence("Map");
			return;
		}

		DataManager.quest.updateMap();

		if (_state == AreaMapState.SelectItem || _state == AreaMapState.CardNumOver)
		{
			if (_currentTarget != null)
			{
				_currentTarget.EnableCollider(true);
			}
		}
		else if (_state == AreaMapState.SelectBattleTarget)
		{
			_currentTarget.SetState(TargetIcon.TargetState.Active);
			MapPath path = _currentTarget.GetPath();
			daRouteInfo route = path.GetRouteInfo();
			DebugUtils.Log("CurPath from = " + path.GetFromID() + ", to = " + path.GetToID()
				     + ", openRatio = " + path.GetOpenPathRatio(), eDebugLogLevel.Verbose);
			DebugUtils.Log("Step num = " + route.steps + ", now = " + route.stepNow, eDebugLogLevel.Verbose);
			// A partly open path pulls back to the ratio of the icon just before the current one
			// in _targetList, or to 0 at the first step. For example, with stops at 0.25, 0.5 and
			// 0.75 and the current icon second, the path goes back to 0.25.
			if (path.GetOpenPathRatio() < 1.0f)
			{
				int prevIdx = -1;
				float ratio = 0.0f;
				if (route.stepNow > 0)
				{
					for (int i = 0; i < _targetList.Count - 1; i++)
					{
						if (_targetList[i + 1] == _currentTarget)
						{
							prevIdx = i;
							break;
						}
					}
					if (prevIdx >= 0)
					{
						ratio = _targetList[prevIdx].GetRatio();
					}
				}
				path.SetOpenPathRatio(ratio, false);
				DebugUtils.Log("prev idx = " + prevIdx + ", ratio = " + ratio, eDebugLogLevel.Verbose);
			}
			_lastFromId = path.GetFromID();
			_lastToId = path.GetToID();
			_currentTarget.EnableCollider(true);
		}
		else if (_state == AreaMapState.TreasureGet)
		{
			EnableNextTarget();
		}

		// While the route-open effect is still pending (after a treasure whose route just opened),
		// the state, the effect and the current target are kept for the walk already under way.
		if (!_setRouteOpenEffect)
		{
			_state = AreaMapState.Update;
			_effectState = EffectState.Max;
			_currentTarget = null;
		}

		_selectedTownID = -1;
	}

	/// <summary>
	/// Shown when a cover-event area is no longer playable. OK resets SeqMap to the world map and
	/// reloads the Map sequence.
	/// </summary>
	private void ShowCoverEventIsOver( ) {
		CreateCommonDialog();
		_commonDialog.SetCommonDialog( result =>
		{
			DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
			if (this == null)
			{
				return;
			}
			SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
			_commonDialog.Dismiss(true);

			_commonDialog = null;

			
			SeqMap._currentAreaID = -1;
			SeqMap._currentTownID = -1;
			SeqMap._currentMapType = SeqMap.MapType.World;
			
			SequenceManager.ChangeSequence("Map");
		}, PanelCommonDialog.TitleType.None, string.Empty, "战之年代记活动已结束。\n返回首页。", true, false);
		_commonDialog.SetOKButtonTxt("OK");
	}

	private void SelectTown(LandmarkIcon landmark)
	{
		// An Open landmark becomes the selection and the saved position, except for the raid boss
		// town. An InfoOnly landmark opens a quest digest panel, which is created on first use.
		// Any other state is ignored.
		LandmarkIcon.OpenState state = landmark.GetState();

		if ( SeqMap.isCoverEventArea && !DataManager.gameinfo.cover.isPlayable ) {
			ShowCoverEventIsOver();
			return;
		}

		if (state == LandmarkIcon.OpenState.Open)
		{
			_selectedTownID = landmark.GetID();
			_state = AreaMapState.SelectLandmark;
			if ( _selectedTownID != SeqMap._raidBossTownID ) {
				_lastFromId = _selectedTownID;
				_lastToId = -1;
				PlayerPrefs.SetInt("LastFrom" + _areaID.ToString(), _lastFromId);
				PlayerPrefs.SetInt("LastTo" + _areaID.ToString(), _lastToId);
			}
			_setRouteOpenEffect = false;
		}
		else if (state == LandmarkIcon.OpenState.InfoOnly)
		{
			if (_digestPanel == null)
			{
				GameObject parent = GameObject.Find("Null_QuestDigest");
				GameObject obj = NGUITools.AddChild(parent, (GameObject)Resources.Load("2D/Prefab/Map/Panel_QuestDigest"));
				obj.name = "Panel_QuestDigest";
				_digestPanel = obj.GetComponent<PanelQuestDigest>();
			}
			InitQuestDigest(landmark.GetPlaceInfo());
		}
	}

	private void SelectTarget(TargetIcon target)
	{
		if ( SeqMap.isCoverEventArea && !DataManager.gameinfo.cover.isPlayable ) {
			ShowCoverEventIsOver();
			return;
		}

		_currentTarget = target;
		// Too many cards stops the selection at CardNumOver. A treasure runs at once, and any
		// other stop waits for the AP check through CheckAP.
		int curNum = DataManager.user.player.card.Length;
		int maxNum = DataManager.user.player.cardMax;
		if (curNum > maxNum)
		{
			_state = AreaMapState.CardNumOver;
			return;
		}

		if (target.GetTargetType() == RouteStepType.Treasure)
		{
			ExecTarget();
		}
		else
		{
			_state = AreaMapState.CheckAP;
		}
	}
	
	public void SelectItem()
	{
		_state = AreaMapState.SelectItem;
	}
	
	/// <summary>
	/// Marks the stop Done. If its ratio already lies within the open part, the character jumps
	/// there; otherwise the path opens up to the stop and the character walks. For example, an open
	/// ratio of 0.25 and a stop at 0.5 gives the walk.
	/// </summary>
	public void ExecTarget()
	{
		_currentTarget.SetState(TargetIcon.TargetState.Done);
		MapPath path = _currentTarget.GetPath();
		float ratio = _currentTarget.GetRatio();
		float openRatio = path.GetOpenPathRatio();
		_lastFromId = path.GetFromID();
		_lastToId = path.GetToID();
		
		if (ratio <= openRatio)
		{
			Vector3 charaPos = path.GetPositionOnPath(ratio);
			_charaIcon.SetCharacter(charaPos);
			_effectState = EffectState.TargetEffect;
		}
		else
		{
			path.SetOpenPathRatio(ratio);
			_effectState = EffectState.CharaMoving;
			_charaIcon.AnimateCharacter();
		}
		
		_state = AreaMapState.PlayingEffects;
		_setRouteOpenEffect = false;
	}
	
	public GameObject GetActiveTargetIcon()
	{
		foreach (TargetIcon t in _targetList)
		{
			if (t.GetState() == TargetIcon.TargetState.Active)
			{
				return t.gameObject;
			}
		}
		return null;
	}
	
	public LandmarkIcon GetLandmarkIcon(int placeID)
	{
		foreach (LandmarkIcon l in _landmarkList)
		{
			if (l.GetID() == placeID)
			{
				return l;
			}
		}
		return null;
	}

	public bool IsDigestPanelIn()
	{
		if (_digestPanel == null)
		{
			return false;
		}

		return _digestPanel.IsPanelIn();
	}

	public void DismissDigestPanel()
	{
		if (_digestPanel != null)
		{
			_digestPanel.Dismiss();
		}
	}


	private void SetLandmarkState(int placeID, LandmarkIcon.OpenState state)
	{
		DebugUtils.Log("SetLandmarkState: id = " + placeID + ", state = " + state.ToString(), eDebugLogLevel.Verbose);
		foreach (LandmarkIcon landmark in _landmarkList)
		{
			if (landmark.GetID() == placeID)
			{
				landmark.SetState(state);
				break;
			}
		}
	}

	// 開放イベント後の処理
	private void EnableNextTarget()
	{
		// The route is finished when it is enabled and it has no steps or stepNow equals steps.
		// The destination then opens, the path opens fully, and a newly opened route starts the
		// walk that leads into the route-open effect.
		daRouteInfo route = _currentTarget.GetRouteInfo();
		int stepNum = route.steps;
		int nowStep = route.stepNow;
		DebugUtils.Log("EnableNextTarget(): stepNum = " + stepNum + ", stepNow = " + nowStep, eDebugLogLevel.Verbose);

		if (route.enable && (stepNum == 0 || nowStep == stepNum))
		{
			SetLandmarkState(route.to, LandmarkIcon.OpenState.Open);
			MapPath path = _currentTarget.GetPath();
			bool routeIsOpen = CheckRouteOpen(route);
			if (routeIsOpen)
			{
				_charaIcon.AnimateCharacter();
				_effectState = EffectState.CharaMoving;
				_state = AreaMapState.PlayingEffects;
			}
			else
			{
				_setRouteOpenEffect = false;
			}
			path.SetOpenPathRatio(1.0f, routeIsOpen);
		}
		else
		{
			TargetIcon.TargetState newState = TargetIcon.TargetState.Disabled;
			// Stop states are set by index 0..stepNum-1 from the first icon of this route in
			// _targetList, since a route's icons are added to the list one after another.
			int first = _targetList.FindIndex(t => t.GetPath() == _currentTarget.GetPath());
			// For example, with 3 steps and stepNow 1, the icons become Done, Active and Waiting.
			for (int i = 0; i < stepNum; ++i)
			{
				if (i < nowStep)
				{
					newState = TargetIcon.TargetState.Done;
				}
				else if (i == nowStep)
				{
					newState = TargetIcon.TargetState.Active;
				}
				else
				{
					newState = TargetIcon.TargetState.Waiting;
				}
				_targetList[first + i].SetState(newState);
			}
			_setRouteOpenEffect = false;
		}
	}

	/// <summary>
	/// Spreads steps icons evenly at i/(steps+1). It returns the ratio of the last Done icon, or 0
	/// when none is done. For example, 3 steps with stepNow 2 gives 0.25 Done, 0.5 Done and 0.75
	/// Active, and returns 0.5.
	/// </summary>
	private float CreateTarget(daRouteInfo route, MapPath path)
	{
		if (route.events == 0)
		{
			return 0.0f;
		}

		float openPathRatio = 0.0f;
		int step = route.steps;
		GameObject obj = null;
		TargetIcon target = null;
		
		float dist = 1.0f / (float)(step + 1);
		float totalDist = 0.0f;
		int from = route.from;
		int to = route.to;
		int now = route.stepNow;

		for (int i = 0; i < step; i++)
		{
			totalDist += dist;
			obj = NGUITools.AddChild(_nullTargetIcon, (GameObject)Resources.Load("2D/Prefab/Map/TargetIcon"));
			obj.name = "TargetIcon_" + from + "_" + to + "_" + i;
			target = obj.GetComponent<TargetIcon>();
			
			TargetIcon.TargetState state = TargetIcon.TargetState.Disabled;
			if (i < now)
			{
				state = TargetIcon.TargetState.Done;
				openPathRatio = totalDist;
			}
			else if (i == now)
			{
				state = TargetIcon.TargetState.Active;
			}
			else
			{
				state = TargetIcon.TargetState.Waiting;
			}
			target.Initialize(gameObject, route, path, totalDist, i, state);
			_targetList.Add(target);
		}
		return openPathRatio;
	}
	
	/// <summary>
	/// Adds targetNum stop icons, all Done, with no route info, and makes the last one current. For
	/// example, 2 icons sit at 1/3 and 2/3, and the call returns 2/3.
	/// </summary>
	private float CreateOpenTargets(MapPath path, int targetNum)
	{
		float dist = 1.0f / (float)(targetNum + 1);
		float totalDist = 0.0f;
		GameObject obj = null;
		TargetIcon target = null;
		
		for (int i = 0; i < targetNum; i++)
		{
			totalDist += dist;
			obj = NGUITools.AddChild(_nullTargetIcon, (GameObject)Resources.Load("2D/Prefab/Map/TargetIcon"));
			obj.name = "TargetIcon_" + path.GetFromID() + "_" + path.GetToID() + "_" + i;
			target = obj.GetComponent<TargetIcon>();
			
			target.Initialize(gameObject, null, path, totalDist, i, TargetIcon.TargetState.Done);
			_targetList.Add(target);
			if (i == targetNum - 1)
			{
				_currentTarget = target;	// ここでないとパスのオープンイベントに影響
			}
		}
		return totalDist;
	}

	private void InitQuestDigest(daPlaceInfo info)
	{
		_digestPanel.InitDigest(_mapTexManager, info);
		_digestPanel.BringIn();
	}

	private void ExecTreasure()
	{
		// The progress icon is hidden as soon as the reply arrives. The callback sets TreasureGet,
		// so ClearSelectedState calls EnableNextTarget, and it re-arms the route-open flag so that
		// CheckRouteOpen can detect a route this treasure opened.
		QuestDigest q = GetSelectedQuest();

		SequenceManager.ShowProgressIcon(true);
		DataManager.accessor.getTreasure(result =>
		{
			SequenceManager.ShowProgressIcon( false );

			DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
			if (this == null)
			{
				return;
			}

			DebugUtils.Log("On BattleInfo / Res:" + result, eDebugLogLevel.Verbose);
			_state = AreaMapState.TreasureGet;
			_setRouteOpenEffect = true;
			DataManager.quest.updateMap();
		}, q.type, q.quest_id);
	}

	private bool CheckRouteOpen(daRouteInfo route)
	{
		DebugUtils.Log("CheckRouteOpen()", eDebugLogLevel.Verbose);
		// A town that is currently open blocks any route-open detection.
		if (SeqMap._currentTownID >= 0)
		{
			DebugUtils.Log("_currentTownID = " + SeqMap._currentTownID.ToString(), eDebugLogLevel.Verbose);
			return false;
		}
		bool isOpenQuest = DataManager.quest.isRouteOpenQuest;

		DebugUtils.Log("routeOpen = " + isOpenQuest.ToString() + ", setEffect = " + _setRouteOpenEffect.ToString(), eDebugLogLevel.Verbose);
		// True only when the quest data reports a route-open quest, the flag is set, and this
		// route's area, from and to match the last played quest. As a side effect, it arms the
		// new-tavern dialog.
		if (isOpenQuest && _setRouteOpenEffect)
		{
			QuestDigest lastQuest = DataManager.quest.lastPlayedQuest;
			if (lastQuest != null)
			{
				if (route.areaId == lastQuest.area_id && route.from == lastQuest.from && route.to == lastQuest.to)
				{
					daPlaceInfo toPlace = DataManager.map.getAreaInfo(route.areaId).getPlace(route.to);
					if (toPlace.gacha > 0 && !TutorialManager.IsTutorial())	// チュートリアル中なら、どのみち情報を受け取ることはできない
					{
						_bInformNewGacha = true;
					}
					return true;
				}
			}
		}
		return false;
	}

	private void WalkToGoalPt()
	{
		// Opens the current target's path fully with the open flag set, then starts the walk,
		// which ends in RouteEffect because the flag is still set.
		MapPath path = _currentTarget.GetPath();
		path.SetOpenPathRatio(1.0f, true);
		_effectState = EffectState.CharaMoving;
		_charaIcon.AnimateCharacter();
	}

	private void SetEffectRouteOpen()
	{	// このタイミングでルートオープンアニメ＆ターゲット情報を消しておく
		MapPath path = _currentTarget.GetPath();
		DebugUtils.Log("RouteOpen! from = " + path.GetFromID() + ", to = " + path.GetToID(), eDebugLogLevel.Verbose);

		// Iterates backwards so that RemoveAt does not shift the entries still to be checked.
		for (int i = _targetList.Count - 1; i >= 0; --i)
		{
			if (_targetList[i].GetPath() == path)
			{
				_targetList[i].DestroyItem();
				_targetList.RemoveAt(i);
			}
		}
		_currentTarget = null;
		path.SetOpenEffect();
		// Delay before Update's RouteEffect step spawns the route-open prefab.
		_counter = 0.5f;
	}

	private void CreateCommonDialog()
	{
		// Only one dialog exists at a time. Each OK callback sets _commonDialog back to null after
		// dismissing it, so the next call can create a new one.
		DebugUtils.Assert(_commonDialog == null, "已经有某个CommonDialog对话框弹出了！！");

		if (_nullCommonDialog == null)
		{
			_nullCommonDialog = GameObject.Find("Null_CommonDialog");
		}

		if (_commonDialog == null)
		{
			GameObject curDialog = NGUITools.AddChild(_nullCommonDialog, (GameObject)Resources.Load("2D/Prefab/Common/Panel_Common"));
			_commonDialog = curDialog.GetComponent<PanelCommonDialog>();
		}
	}
}
