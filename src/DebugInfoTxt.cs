/*
 * Debug overlay that shows the average FPS top-left every half second, heap memory bottom-right in
 * debug builds, the NativePlugin revision bottom-left, and the session uid top-right once it is
 * nonzero.
 */
using System.Diagnostics;

using UnityEngine;


public class DebugInfoTxt : MonoBehaviour
{
	const float updateInterval = 0.5f;

	public UILabel _txtTopLeft;
	public UILabel _txtTopRight;
	public UILabel _txtBtmLeft;
	public UILabel _txtBtmRight;
	public UILabel _txtBtmRight2;

	float     m_accum;          // フレーム合計値
	int       m_frames;         // 取得したフレーム数
	float     m_timeleft;       // 左の時間
	bool      m_bInit;          // 初期化判定

	string    _dispStr;
	string    m_svnRevision = string.Empty;

	void Start()
	{
		m_svnRevision = NativePlugin.GetSVNResivison();

		m_accum = 0.0f;
		m_frames = 0;
		m_timeleft = updateInterval;
		m_bInit  = true;

		_dispStr		= "";
		_txtTopLeft.text	= "";
		_txtTopRight.text	= "";
		_txtBtmLeft.text	= "";
		_txtBtmRight.text	= "";
		_txtBtmRight2.text	= "";
	}

	void Update()
	{
		if( !m_bInit )return;

		// 左時間更新
		m_timeleft -= Time.deltaTime;
		// フレーム毎の時間を足していく
		m_accum += Time.timeScale/Time.deltaTime;
		++m_frames;

		// 更新時間ごえてたら描画
		if( m_timeleft <= 0.0 )
		{
			// 表示
			_dispStr = "FPS " + (m_accum / m_frames).ToString("f2"); // 小数点第二位まで
			_txtTopLeft.text = _dispStr;
		
			// 左時間リセット
			m_timeleft = updateInterval;
			m_accum = 0.0f;
			m_frames = 0;
		}

		// The memory, revision and uid labels refresh every frame, not on the half-second
		// interval.
		if( UnityEngine.Debug.isDebugBuild ) {
			float useMem = DebugUtils.getUsedMemoryMB();

			_txtBtmRight.text = "Mem " + useMem.ToString("f2") + " MB";
		}

		if( m_svnRevision != string.Empty ) {
			_txtBtmLeft.text = "Rev." + m_svnRevision;
		}

		if( DataManager.session != null && DataManager.session.uid != 0 ) {
			_txtTopRight.text = "UID:" + DataManager.session.uid;
		}
	}
}
