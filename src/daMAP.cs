/*
 * Holds the world map as areas, each owning its places and routes, and reports each area's lock
 * state and its event and notification counts. daMap.createAreaInfo builds the areas from the
 * server lists and attaches places and routes to them by area id. updatePlaceFlag then switches on
 * the areas and places the player has opened, and ClearProgress switches them all off again.
 * clearQuestCurrent drops every quest link so the quest side can attach them anew. Lookups return
 * null, or Vector3.zero for a position, when an id is unknown.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

//------------------------------------------------------------------------------
/// <summary>
/// エリア情報
/// </summary>
public class daAreaInfo
{
	public int areaId;			// エリアID
	public string name;			// エリア名
	public int sx;				// 幅
	public int sy;				// 高さ

	public string tex;			// 地図テクスチャ
	public bool enable = false;		// 利用できるか

	// エリア内スポット
	public List<daPlaceInfo> places;
	// エリア内経路
	public List<daRouteInfo> routes;

	public int rank;				// 開放ランク

	// マップオープン日付
	public int open;				// 開放日付

	/// <summary>
	/// Capped while the player's level is below rank, or while open is negative or still later than
	/// the server time; e.g. rank 5 with player level 4 is capped whatever open holds.
	/// </summary>
	public bool isCapped {
		get {
			if( DataManager.user.player.lv < rank ) {
				return true;
			}
			// 日付が有効でなければ帯封
			if( open < 0 || open > DataManager.getServerTime() ) {
				return true;
			}
			// 帯封
			return false;
		}
	}

	public daAreaInfo()
	{
		// リスト初期化
		this.places = new List<daPlaceInfo>();
		this.routes = new List<daRouteInfo>();
	}
	//現在のアリアのイベント数を取得
	public int events {
		// Totals the event counts of every place and route in the area; an area with no places or
		// routes gives 0.
		get {
			int sum = 0;
			foreach (daPlaceInfo place in places) {
				sum += place.events;
			}
			foreach (daRouteInfo place in routes) {
				sum += place.events;
			}
			return sum;
		}
	}

	//読んでいないメールの数の取得
	public int notifications {
		// Same summing as events, over the notification counts of places and routes.
		get {
			int sum = 0;
			foreach (daPlaceInfo place in places) {
				sum += place.notifications;
			}
			foreach (daRouteInfo place in routes) {
				sum += place.notifications;
			}
			return sum;
		}
	}

	//表示を一回指定したイベントの情報のクリア
	//curQuestの情報のクリア
	public void clearQuestCurrent()
	{
		// Delegates to each place and route, so the area holds no quest links until they are added
		// again.
		foreach (daPlaceInfo it in places) {
			it.clearQuestCurrent();
		}
		foreach (daRouteInfo it in routes) {
			it.clearQuestCurrent();
		}
	}
	
	public bool isExistPlace( int placeId )
	{
		return getPlace( placeId ) != null;
	}
	
	// 場所IDからPlaceのデータを取得
	public daPlaceInfo getPlace(int placeId)
	{
		// Linear search that returns the first place with the id; a miss logs a warning and
		// returns null, which isExistPlace and getLandmarkPos both rely on.
		foreach (daPlaceInfo it in places) {
			if (it.placeId == placeId) {
				return it;
			}
		}
		DebugUtils.LogWarning("getPlace 所指定的placeID为无效 ID:" + placeId);
		return null;
	}

	// ランドマーク座標取得
	public Vector3 getLandmarkPos(int placeId)
	{
		daPlaceInfo pi = getPlace(placeId);
		if (pi != null) {
			return pi.getPos();
		}
		DebugUtils.LogWarning("getLandmarkPos 所指定的 placeID为无效 ID:" + placeId);
		return Vector3.zero;
	}
	
	#region [From/To]で検索
	/// <summary>
	/// Returns the first route joining the two places in either direction; a reversed match logs a
	/// warning, so a route stored as from 3 to 5 is also returned for getRoute(5, 3).
	/// </summary>
	public daRouteInfo getRoute( int from, int to ) {
		
		foreach (daRouteInfo it in routes) {
			if( it.from == from ) {
				if( it.to == to ) {
					return it;
				}
			}
			if( it.from == to ) {	// ないと予想する
				if( it.to == from ) {
					DebugUtils.LogWarning("From/To的指定为相反 From:" + from + " To:" + to);
					return it;
				}
			}
		}
		DebugUtils.LogWarning("所指定的 placeID无效 From" + from + "To:" + to);
		return null;
	}
	#endregion

	public void debugInfo()
	{
		DebugUtils.Log("Area:" + areaId + " / " + name + ((enable) ? "[Enable]" : "") +((isCapped) ? "[Capped]" : ""), eDebugLogLevel.Default);
		// Place
		DebugUtils.Log("[ Places: " + places.Count + " ]", eDebugLogLevel.Default);
		foreach (daPlaceInfo it in places) {
			it.debugInfo();
		}
		// Route
		DebugUtils.Log("[ Routes: " + routes.Count + " ]", eDebugLogLevel.Default);
		foreach (daRouteInfo it in routes) {
			it.debugInfo();
		}
	}
}

/// <summary>
/// くえすとを含む地図情報
/// </summary>
public class daMap
{
	/// <summary>
	/// Null until createAreaInfo runs and again after clear; getAreaInfo then returns null.
	/// </summary>
	daAreaInfo[] _areas;
	daPlaceBGInfo[] _placeBG;

	//他ユーザの宝物がでているかの情報.他ユーザのフレンドルート宝物のレアリティを保持.フレンドルート宝計算時にないrに設定
	public ItemDetail lastRouteTreasure;

	public daMap()
	{
	}

	public void clear()
	{
		//面情報のクリア
		_areas = null;
		//場所GGの情報の解放
		_placeBG = null;
		//宝物のクリア
		lastRouteTreasure = null;
	}

	// 進行状況のクリア(エリア・場所の開放状態とクエスト情報)
	public void ClearProgress()
	{
		// Only switches flags off; a later updatePlaceFlag switches them back on. Expects
		// createAreaInfo to have filled _areas.
		foreach (daAreaInfo area in _areas) {
			area.enable = false;
			foreach (daPlaceInfo place in area.places) {
				place.enable = false;
			}
		}
		clearQuestCurrent();
	}

	#region 同期取得インターフェース
	// エリア情報取得
	public daAreaInfo[] getAreas()
	{
		return _areas;
	}

	// ダンジョンBG情報
	public daPlaceBGInfo getBgInfo(int bgID)
	{
		// Returns null both before any backgrounds are loaded and for an unknown id.
		if (_placeBG != null) {
			foreach (daPlaceBGInfo it in _placeBG) {
				if (it.id == bgID) {
					return it;
				}
			}
		}
		return null;
	}


	// エリア数取得
	public int areas {
		get { return this.getAreas().Length; }
	}

	// エリアをIDで検索
	public daAreaInfo getAreaInfo(int idArea)
	{
		if (_areas != null) {
			foreach (daAreaInfo it in _areas) {
				if (it.areaId == idArea) {
					return it;
				}
			}
		}
		return null;
	}

	// 地図データの作成(Area, Place, Route)
	public void createAreaInfo( Dictionary<string, object> worldinfo )
	{
		// Expects the keys area, place, route and place_bg in worldinfo.
		List<object> arealist	= worldinfo["area"] as List<object>;
		List<object> placelist	= worldinfo["place"] as List<object>;
		List<object> routelist	= worldinfo["route"] as List<object>;
		List<object> placelist2	= worldinfo["place_bg"] as List<object>;
		
		// エリア作成
		_areas = MiniJSON.Json.ToObjectArray<daAreaInfo[]>(arealist);

		// プレイス作成
		daPlaceInfo[] places = MiniJSON.Json.ToObjectArray<daPlaceInfo[]>(placelist);

		// ルート作成
		daRouteInfo[] routes = MiniJSON.Json.ToObjectArray<daRouteInfo[]>(routelist);

		// エリアにプレイス、ルートの設定
		foreach (daAreaInfo area in _areas) {

			// プレイス追加
			foreach (daPlaceInfo pl in places) {
				// A place or route goes to the area with the same areaId; one whose areaId matches
				// no area ends up in no list.
				if (area.areaId == pl.areaId) {
					area.places.Add(pl);
				}
			}

			// ルート追加
			foreach (daRouteInfo rt in routes) {
				if (area.areaId == rt.areaId) {
					area.routes.Add(rt);
				}
			}
		}

		// ロケーション作成
		if (placelist2.Count > 0) {
			// Only replaced when the server sends backgrounds, so an empty list leaves _placeBG as
			// it was, which is null after clear.
			_placeBG = MiniJSON.Json.ToObjectArray<daPlaceBGInfo[]>(placelist2);
		}
	}
	#endregion

	#region 同期，一括処理
	// 現在クエストデータを初期化
	public void clearQuestCurrent()
	{
		foreach (daAreaInfo area in _areas) {
			area.clearQuestCurrent();
		}
	}

	private class PlaceCurrent
	{
		public int area_id;
		public int[] place_id;
		public PlaceCurrent() { area_id = 0; place_id = null;}
	}

	/// <summary>
	/// 開放されたプレイス情報の更新
	/// </summary>
	/// <param name="places">プレイス情報</param>
	public void updatePlaceFlag(List<object> places)
	{
		if(_areas == null) {
			DebugUtils.LogError("无daMap.updatePlaceFlag / Area信息");
			return;
		}

		// Each entry names an area and the place ids opened in it.
		PlaceCurrent[] list = MiniJSON.Json.ToObjectArray<PlaceCurrent[]>(places);
		foreach (daAreaInfo area in _areas) {
			int findIdx = -1;
			// If an area id appears more than once, the last entry wins.
			for (int i = 0; i < list.Length; i++) {
				if (list[i].area_id == area.areaId) {
					findIdx = i;
				}
			}
			if (findIdx >= 0) {
				// An area is enabled when its entry lists at least one place; an empty place_id
				// disables it.
				area.enable = list[findIdx].place_id.Length != 0;
				foreach (daPlaceInfo place in area.places) {
					// Places are only switched on here. A place already enabled stays enabled even
					// if it is missing from the list, and switching off is left to ClearProgress.
					if (!place.enable) {
						place.enable = ((findIdx >= 0) && list[findIdx].place_id.Contains(place.placeId));
					}
				}
			}
		}
	}
	#endregion
}
//==============================================================================
