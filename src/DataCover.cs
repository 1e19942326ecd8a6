/*
 * Holds the client's state for a cover event: remaining action points, the fever bonus with its
 * server-time expiry, and the result list parsed from server data. Fever display is tracked apart
 * from the fever itself. setFeverMode raises a display flag, hasFeverEffect drops it once the
 * fever has expired, and clearFeverModeEffect drops it on demand. Open and playable state are read
 * from the shared game info and are not stored here.
 */
using UnityEngine;
using MiniJSON;

public class FeverInfo
{
	public FeverType type;
	public int val;
	public int validtime;
}

public class CoverResult
{
	public int cover_id;
	public string name;
	public string text;
	public int rank;
}

public class daCover
{
	public int cover_id;		// イベントバナー ID
	public int point;			// 行動ポイント残り
	public FeverInfo fever;		// フィーバー状態
	public CoverResult [] result; // 処理終了時のパラメータ
	public string feverText;	// feverの設定時に来るメッセージ
	bool _dispFeverMode;		// 表示上の演出が必要かどうか

	public daCover()
	{
	}

	public bool hasResult
	{
		get { return result != null && result.Length > 0; }
	}

	public void ClearProgress()
	{
		// Resets every field to its no-progress value; the id and points use -1 rather than 0.
		cover_id = -1;
		point = -1;
		fever = null;
		result = null;
		feverText = null;
		_dispFeverMode = false;
	}

	public void setFeverMode(string msg)
	{
		feverText = msg;
		_dispFeverMode = true;
	}

	public void GetResult(object data)
	{
		result = Json.ToObjectArray<CoverResult []>(data);
	}

	public FeverType feverMode
	{
		get {
			if( fever == null ) return FeverType.None;
			// The fever counts only while validtime is strictly after server time, so at the exact
			// expiry second the type is already None.
			if( fever.validtime > DataManager.getServerTime() )
				return fever.type;

			return FeverType.None;
		}
	}

	public string timeLeft
	{
		get {
			if( fever == null ) return string.Empty;
			int left = fever.validtime - DataManager.getServerTime();
			if(left < 0) left = 0;		// minus
			int min = left / 60;
			int sec = left % 60;

			// For example, 125 seconds left gives min 2 and sec 5, formatted as " 2:05" because
			// minutes are padded to width 2.
			return string.Format("{0,2}:{1:D2}", min, sec);
		}
	}
	public bool hasFeverEffect()
	{
		// fever期限が切れた場合も演出を消してください
		if( fever == null || fever.validtime < DataManager.getServerTime() )
			_dispFeverMode = false;
		return _dispFeverMode;
	}
	public void clearFeverModeEffect()
	{
		_dispFeverMode = false;
	}

	public bool isOpen
	{
		get { return DataManager.gameinfo.cover.isOpen; }
	}

	public bool isPlayable
	{
		get { return DataManager.gameinfo.cover.isPlayable; }
	}
}
