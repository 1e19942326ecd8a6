// データ：サーバー動作状態情報
using UnityEngine;

// バナー管理構造体のクラス
public class BannerInfo
{
	public BannerType type;
	public string name;
	public int quest_id;
	public int area_id;
	public int place_id;
	public string url;
	public int start;
	public int end;
	public BannerTarget target;
};

// ゲーム共通情報のクラス(種族や職業の情報すらここに入れてみる)
public class GlobalInfo
{
	public int tmp_interval;
	public bool purchase;
	public bool review;
	public bool compose_up;
	public int raid_item;
};

// イベント管理のクラス
public class RaidEvent
{
	public int raid_id;		// 現在開催中のレイド
	public int bg;			// 背景ID
	public int event_start;	// スケジューリング時間
	public int event_end;	// スケジューリング時間
	public int close;
	public string name;		// イベントネーム
	public string banner;	// バナーファイル名
	public int full_time;	// 1日のリミッター(20:00:00)
	public int part_time;	// 1日のタイムリミット(24:00:00)
	public float atk_up;	// プレイヤー攻撃倍率

	public bool isOpen {
		get {
			// Open means a raid id above 0 and a server time from event_start inclusive up to
			// event_end exclusive.
			if( raid_id <= 0 ) return false;
			int now = DataManager.getServerTime();
			return event_start <= now && now < event_end;
		}
	}
	public bool isBefore {
		get {
			// With no raid (id 0 or below), isBefore and isAfter are both true; a zero event_start
			// is never treated as still ahead.
			if( raid_id <= 0 ) return true;
			if( event_start == 0 ) return false;
			int now = DataManager.getServerTime();
			return now < event_start;
		}
	}
	public bool isAfter {
		get {
			if( raid_id <= 0 ) return true;
			// A zero event_end never counts as passed. At now equal to event_end, the raid is
			// neither open nor after.
			if( event_end == 0 ) return false;
			int now = DataManager.getServerTime();
			return event_end < now;
		}
	}
}

// イベント謀略管理のクラス
public class CoverEvent
{
	public int cover_id;		// ID
	public int area_id;			// エリアID
	public int dist_start;	// 配信開始
	public int dist_end;	// 配信終了
	public int event_start;	// 実行開始
	public int event_end;	// 実行終了
	public string name;		// 表示名

	/// <summary>
	/// Distribution and execution use separate windows; daCover.isOpen and isPlayable read these
	/// two properties.
	/// </summary>
	public bool isOpen {
		get {
			int now = DataManager.getServerTime();
			return dist_start <= now && now < dist_end;
		}
	}
	public bool isPlayable {
		get {
			int now = DataManager.getServerTime();
			return event_start <= now && now < event_end;
		}
	}
}

// データベースバージョン情報のクラス
public class VersionInfo
{
	public int bundleinfo;
	public int charainfo;
	public int weaponlist;
	public int skilllist;
	public int worldinfo;
	public int episodeinfo;
	public int questdigest;
	public int itemlist;
	public int servertime;
};

// game_info.json / exec.json のデータ
public class daGameInfo
{
	public GlobalInfo settings;
	public RaidEvent raid;
	public CoverEvent cover;
	public VersionInfo version;
	public BannerInfo [] banner;

	public int TmpDataRefreshInterval {
		get {
			// Returns 0 until the settings block has been received.
			if( settings != null ) {
				return settings.tmp_interval;
			}
			return 0;
		}
	}
}
