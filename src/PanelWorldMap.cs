/*
 * Lays out the world map icons from current data and turns one tap into a single WorldMapState
 * that SeqMap polls through GetCurrentState. While the state is Max every button responds; the
 * first accepted tap sets another state, and later taps are ignored until Initialize resets it.
 * The cover event's first entry is asynchronous, and _waitCover blocks other taps until the
 * opening drama has been fetched.
 */
using UnityEngine;

/// <summary>
/// 世界地図(SeqMap の World 表示)。エリア・進軍イベント・バナー・プレゼントのアイコンを並べ、
/// タップされたものを WorldMapState で SeqMap に知らせる(Max は選択待ち)。
/// </summary>
public class PanelWorldMap : MonoBehaviour
{
	public enum WorldMapState
	{
		SelectArea,			// エリアが選ばれた(GetSelectedArea)
		SelectBanner,		// バナーが選ばれた(SeqMap._currentAreaID/_currentTownID に設定済み)
		SelectPresent,		// プレゼントボタン
		CoverOpeningDrama,	// 進軍イベントのオープニングドラマへ
		Max,
	}

	public UIButton[]	_areaButtons;	// 通常エリア(エリアID順)
	public UILabel[]	_areaNames;
	public GameObject	_coverAreaIcon;	// 進軍イベントのエリア
	public UILabel		_coverAreaName;
	public GameObject	_presentIcon;
	public UILabel		_presentNum;
	public GameObject	_banner;
	public UILabel		_bannerName;

	private WorldMapState	_state = WorldMapState.Max;
	private int				_selectedArea = -1;
	private daAreaInfo[]	_iconAreas;		// _areaButtons に対応するエリア
	private BannerInfo		_bannerInfo;
	private bool			_waitCover;		// 進軍イベントの通信待ち

	public void Initialize()
	{
		gameObject.SetActive(true);

		_state			= WorldMapState.Max;
		_selectedArea	= -1;
		_waitCover		= false;

		InitAreaIcons();

		// プレゼント件数
		int presents = DataManager.user.player.presentCnt;
		_presentNum.gameObject.SetActive(presents > 0);
		_presentNum.text = presents.ToString();

		// 期間中で行き先のあるバナーを一つ
		_bannerInfo = null;
		if (DataManager.gameinfo.banner != null) {
			int now = DataManager.getServerTime();
			foreach (BannerInfo b in DataManager.gameinfo.banner) {
				// The first banner in array order that has an area and whose period contains the
				// server time is used; start is inclusive and end exclusive.
				if (b.area_id > 0 && b.start <= now && now < b.end) {
					_bannerInfo = b;
					break;
				}
			}
		}
		_banner.SetActive(_bannerInfo != null);
		if (_bannerInfo != null) {
			_bannerName.text = _bannerInfo.name;
		}
	}

	/// <summary>
	/// エリアアイコンの開放状態を更新する(メインストーリーのキャップ解除後にも呼ばれる)。
	/// </summary>
	public void InitAreaIcons()
	{
		daAreaInfo[] areas = DataManager.map.getAreas();
		_iconAreas = new daAreaInfo[_areaButtons.Length];

		// 1000番以降は進軍イベントのエリア
		int n = 0;
		foreach (daAreaInfo area in areas) {
			// Area ids of 1000 or more belong to the cover event and get no button; areas beyond
			// the button count are dropped, and the rest fill buttons in the order getAreas
			// returns them.
			if (area.areaId >= 1000 || n >= _areaButtons.Length) {
				continue;
			}
			_iconAreas[n] = area;
			n++;
		}

		for (int i = 0; i < _areaButtons.Length; i++) {
			daAreaInfo area = _iconAreas[i];
			_areaButtons[i].gameObject.SetActive(area != null);
			if (area == null) {
				continue;
			}
			_areaNames[i].text = area.name;
			// A capped area stays visible but cannot be pressed.
			_areaButtons[i].isEnabled = (area.enable && !area.isCapped);
		}

		CoverEvent cover = DataManager.gameinfo.cover;
		bool showCover = (cover != null && cover.isOpen);
		_coverAreaIcon.SetActive(showCover);
		if (showCover) {
			_coverAreaName.text = cover.name;
		}
	}

	public WorldMapState GetCurrentState()
	{
		return _state;
	}

	public int GetSelectedArea()
	{
		return _selectedArea;
	}

	public GameObject GetPresentIcon()
	{
		return _presentIcon;
	}

	public void DestroyWorldMap()
	{
		gameObject.SetActive(false);
		NGUITools.Destroy(gameObject);
	}

	//----------------------------------------------------------
	// ボタン

	// エリアボタン(押されたボタンを引数に受ける)
	void SelectArea(GameObject button)
	{
		if (_state != WorldMapState.Max || _waitCover) {
			return;
		}
		int idx = -1;
		// The pressed button's index also indexes _iconAreas, because InitAreaIcons fills both
		// arrays in the same order.
		for (int i = 0; i < _areaButtons.Length; i++) {
			if (_areaButtons[i].gameObject == button) {
				idx = i;
			}
		}
		if (idx < 0 || _iconAreas[idx] == null) {
			return;
		}

		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		_selectedArea	= _iconAreas[idx].areaId;
		_state			= WorldMapState.SelectArea;
	}

	void SelectCoverArea()
	{
		if (_state != WorldMapState.Max || _waitCover) {
			return;
		}

		CoverEvent cover = DataManager.gameinfo.cover;
		if (!cover.isPlayable) {
			SequenceManager.SetErrorWindow((res) => { }, "战之年代记活动已经结束", "OK", null);
			return;
		}

		SoundManager.GetSePlayer().PlaySE("SE_FIX");

		// 行動ポイントがまだ無い = 初回。オープニングドラマを取ってからドラマへ
		if (DataManager.cover.point < 0) {
			_waitCover = true;
			SequenceManager.ShowProgressIcon(true);
			DataManager.accessor.updateCoverData((DP_RESULT ret) => {
				DataManager.accessor.getCoverOpeninng((DP_RESULT res, daDrama drama) => {
					SequenceManager.ShowProgressIcon(false);

					DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
					if (this == null) {
						return;
					}

					SeqEvent.SetDramaInfo(drama, "Map");
					SeqMap._currentAreaID	= cover.area_id;
					SeqMap._currentMapType	= SeqMap.MapType.Area;
					_waitCover	= false;
					_state		= WorldMapState.CoverOpeningDrama;
				});
			});
			return;
		}

		// Later entries treat the cover area like a normal area selection.
		_selectedArea	= cover.area_id;
		_state			= WorldMapState.SelectArea;
	}

	void SelectBanner()
	{
		if (_state != WorldMapState.Max || _waitCover || _bannerInfo == null) {
			return;
		}

		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		// The banner passes its destination through SeqMap's static fields, not through
		// _selectedArea.
		SeqMap._currentAreaID	= _bannerInfo.area_id;
		SeqMap._currentTownID	= _bannerInfo.place_id;
		_state = WorldMapState.SelectBanner;
	}

	void SelectPresent()
	{
		if (_state != WorldMapState.Max || _waitCover) {
			return;
		}

		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		_state = WorldMapState.SelectPresent;
	}
}
