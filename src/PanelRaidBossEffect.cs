using UnityEngine;

//-------------------------------------------------------------------------
// 魔神出現演出
// Initialize fills in the boss shown; StartEffect plays the effect, and its end sends funcName to
// the caller (SeqMap.EndRaidEffect, which destroys the panel).
public class PanelRaidBossEffect : MonoBehaviour {
	public GameObject	_nullEffect;		// 演出本体（開始まで非表示）
	public UILabel		_bossName;			// ボス名
	public UILabel		_bossLv;			// ボスLv

	private GameObject	_sequenceObj = null;
	private string		_funcName = string.Empty;
	private bool		_playing = false;

	void Awake()
	{
		_nullEffect.SetActive( false );
	}

	public void Initialize( int bossID, int bossLV, GameObject seqObj, string funcName )
	{
		_sequenceObj = seqObj;
		_funcName = funcName;

		// bossID is the boss's enemy (chara) id, as daRaid.setOwnedBoss receives it.
		charaParameter charaInfo = DataManager.chara.get( bossID );
		_bossName.text = ( charaInfo != null ) ? charaInfo.name : string.Empty;
		_bossLv.text = "Lv:" + bossLV.ToString();
	}

	public void StartEffect()
	{
		_nullEffect.SetActive( true );
		this.animation.Play( "RaidBoss_start" );
		_playing = true;
	}

	void Update()
	{
		if( _playing && !this.animation.isPlaying ) {
			_playing = false;
			// 終了のメッセージを送る
			if( _sequenceObj != null && _funcName.Length > 0 ) {
				_sequenceObj.SendMessage( _funcName, SendMessageOptions.DontRequireReceiver );
			}
			_sequenceObj = null;
		}
	}
}
