/*
 * Panel for sound volume and push notification settings. Awake loads the three saved volumes from
 * PlayerPrefs into the sliders and shows each one as a 0–10 label. Start copies the player's three
 * notification flags into PlayerPrefs and the on/off button pairs and preloads the preview voices.
 * It sets _bInit last, and the slider handlers need that flag. The button handlers change the
 * flags, and OnDisable calls SaveSetting to store the volumes and send the flags to the server.
 */
using UnityEngine;
using System;

public class PanelSoundSetting : MonoBehaviour {

	public Transform	_nullSoundSetting;
	public Transform	_nullPushSetting;
	public UISlider		_volBGM;
	public UISlider		_volSE;
	public UISlider		_volVoice;
	public UILabel		_volBGMLabel;
	public UILabel		_volSELabel;
	public UILabel		_volVoiceLabel;

	public Transform	_nullPushInfo;
	public Transform	_nullPushAp;
	public Transform	_nullPushRaid;
	public UIButton[]	_btnPushInfo;
	public UIButton[]	_btnPushAp;
	public UIButton[]	_btnPushRaid;
	public	UILabel[]	_labelPushInfo;
	public	UILabel[]	_labelPushAp;
	public	UILabel[]	_labelPushRaid;

	/// <summary>
	/// Label colour of the button that matches the current state and is disabled; _colEnable marks
	/// the one that can be pressed.
	/// </summary>
	private readonly Color _colDisable	= new Color(0.19f, 0.07f, 0.0f, 1.0f);
	private readonly Color _colEnable	= new Color(0.23f, 0.23f, 0.23f, 1.0f);

	// 初期化が済んだかどうか
	private bool _bInit;

	// 一回目のUpdateかどうか
	private bool _bFirst;

	// 保持しておくサウンドの値
	private int _curBGMVol = 10;
	private int _curSEVol = 10;
	private int _curVoiceVol = 10;

	// デバッグ用
	private int[] voiceId = new int[] { 81037, 81039, 81040, 81041, 81042, 81043, 81044 };
	/// <summary>
	/// Preview last started by the voice slider; it is stopped before the next one plays.
	/// </summary>
	private AudioSource _currentVoice = null;


	// 最初のフレームが始まる前に呼ばれる。
	void Awake() {
		_bInit = false;

		_currentVoice = null;

		_curBGMVol = 10;
		_curSEVol = 10;
		_curVoiceVol = 10;

		// 設定値を取得
		float bgmVol	= PlayerPrefs.GetFloat("BGMVol");
		// GetFloat returns 0 for a missing key, so on first use every slider and label starts at
		// 0.
		float seVol 	= PlayerPrefs.GetFloat("SEVol");
		float voiceVol	= PlayerPrefs.GetFloat("VoiceVol");

		// バーを値に合わせて動かす
		_volBGM.sliderValue 	= bgmVol;
		_volSE.sliderValue		= seVol;
		_volVoice.sliderValue	= voiceVol;

		// ラベルを初期化
		_curBGMVol	= (int)Mathf.Round(bgmVol * 10.0f);
		_curSEVol	= (int)Mathf.Round(seVol * 10.0f);
		_curVoiceVol = (int)Mathf.Round(voiceVol * 10.0f);
		_volBGMLabel.text 	= _curBGMVol.ToString();
		_volSELabel.text 	= _curSEVol.ToString();
		_volVoiceLabel.text	= _curVoiceVol.ToString();

	}

	// 1回目フレームが始まる前
	void Start () {
		DebugUtils.Log("PanelSoundSetting.Start()", eDebugLogLevel.Verbose);

		// 現在のユーザー情報に基づいてメニューを初期化
		bool pushInfo 	= DataManager.user.player.CheckOptionFlag(OPTION_FLAGS.USE_PUSH_NOTIFY);
		bool pushAp 	= DataManager.user.player.CheckOptionFlag(OPTION_FLAGS.NOTIFY_FULL_RECOVER);
		bool pushRaid	= DataManager.user.player.CheckOptionFlag(OPTION_FLAGS.NOTIFY_RAID_RESCUE);
		// PlayerPrefs is overwritten from the player data on every Start.
		PlayerPrefs.SetInt("PushEnable", pushInfo ? 1 : 0);
		PlayerPrefs.SetInt("PushRecover",	pushAp ? 1 : 0);
		PlayerPrefs.SetInt("PushRaid", pushRaid ? 1 : 0);

		_nullSoundSetting.localPosition = Vector3.zero;
		_nullPushSetting.localPosition 	= Vector3.zero;
		
		_nullPushInfo.gameObject.SetActive(true);

		_nullPushInfo.localPosition 	= Vector3.zero;
		_nullPushAp.localPosition 		= Vector3.zero;
		_nullPushRaid.localPosition 	= Vector3.zero;

		SetPushInfoSetting(pushInfo);
		SetPushRecoverSetting(pushAp);
		SetPushRaidSetting(pushRaid);

		// Refreshes both buttons of each pair at once, so their colours match the isEnabled states
		// just set.
		for ( int i = 0; i < 2; i++) {
			_btnPushAp[i].UpdateColor(_btnPushAp[i].isEnabled, true);
			_btnPushRaid[i].UpdateColor(_btnPushRaid[i].isEnabled, true);
			if(_nullPushInfo.gameObject.activeSelf) {
				_btnPushInfo[i].UpdateColor(_btnPushInfo[i].isEnabled, true);
			}
		}

		foreach ( int id in voiceId) {
			// The id is padded to five digits, e.g. 81037 gives VOICE_81037.
			string key = string.Format("VOICE_{0:D5}", id);
			AssetBundleManager.Get().LoadRequest(typeof(AudioClip), "Bundle/Voice", key);
		}

		_bInit = true;
	}

	void OnDisable() {

		// 設定の保存
		SaveSetting();
	}
	
	//---------------------------------------------
	// サウンド関連シークバーの変更
	public void OnBGMSliderChange(float vol) {

		int current = (int)Mathf.Round(vol * 10.0f);

		// Acts only after Start and only when the 0–10 step changes: moving from 0.52 to 0.54
		// stays at 5 and does nothing.
		if ( _bInit && _curBGMVol != current ) {
			_curBGMVol = (int)Mathf.Round(vol * 10.0f);
			_volBGMLabel.text = _curBGMVol.ToString();

			_volBGM.sliderValue = vol;
			SoundManager.GetBgmPlayer().SetUserBGMVolume(vol);
		}
	}
	
	public void OnSESliderChange(float vol) {

		int current = (int)Mathf.Round(vol * 10.0f);

		if ( _bInit && _curSEVol != current ) {
			_curSEVol = current;
			_volSELabel.text = _curSEVol.ToString();

			_volSE.sliderValue = vol;
		    SoundManager.GetSePlayer().SetUserSEVolume(vol);
			// 決定音を流す
			SoundManager.GetSePlayer().PlaySE("SE_TOUCH",1,false);
		}
	}
	
	public void OnVoiceSliderChange(float vol) {

		int current = (int)Mathf.Round(vol * 10.0f);

		if ( _bInit && _curVoiceVol != current ) {
			_curVoiceVol = current;
			_volVoiceLabel.text = _curVoiceVol.ToString();

			_volVoice.sliderValue = vol;
        	SoundManager.GetSePlayer().SetUserVoiceVolume(vol);

			// デバッグがてらランダム再生
			var key = string.Format("VOICE_{0:D5}", voiceId[UnityEngine.Random.Range(0, voiceId.Length)]);
			// Plays a random preloaded voice at the new level.
			if(_currentVoice!=null) {
				_currentVoice.Stop();
			}
			_currentVoice = SoundManager.GetSePlayer().PlayVoice(key, Vector3.zero, 1.0f);
		}
	}

	//---------------------------------------------
	// 前半部分
	// プッシュ通知設定を行う
	private void SetPushInfoSetting(bool pushInfo) {

		int disIdx = 0;

		// disIdx is the button that shows the current state: true disables button 0 and false
		// disables button 1, leaving the other button to press.
		if ( !pushInfo ) {
			disIdx = 1;
		}
		
		for ( int i = 0; i < 2; i++ ) {

			// 対象なら、選択不可、文字色を暗く
			if ( i == disIdx ) {
				_btnPushInfo[i].isEnabled = false;
				_labelPushInfo[i].color = _colDisable;

			} else {

				// そうでない場合は、選択可能、文字色を明るく
				_btnPushInfo[i].isEnabled = true;
				_labelPushInfo[i].color = _colEnable;
			}
		}
	}
	
	// APプッシュ通知設定を行う
	private void SetPushRecoverSetting(bool pushAp) {

		int disIdx = 0;

		if ( !pushAp ) {
			disIdx = 1;
		}
		
		for ( int i = 0; i < 2; i++ ) {

			// 対象なら、選択不可、文字色を暗く
			if ( i == disIdx ) {
				_btnPushAp[i].isEnabled = false;
				_labelPushAp[i].color = _colDisable;
			} else {

				// そうでない場合は、選択可能、文字色を明るく
				_btnPushAp[i].isEnabled = true;
				_labelPushAp[i].color = _colEnable;
			}
		}
	}

	// Raidプッシュ通知設定を行う
	private void SetPushRaidSetting(bool pushRaid) {

		int disIdx = 0;

		if ( !pushRaid ) {
			disIdx = 1;
		}
		
		for ( int i = 0; i < 2; i++ ) {

			// 対象なら、選択不可、文字色を暗く
			if ( i == disIdx ) {
				_btnPushRaid[i].isEnabled = false;
				_labelPushRaid[i].color = _colDisable;

			} else {

				// そうでない場合は、選択可能、文字色を明るく
				_btnPushRaid[i].isEnabled = true;
				_labelPushRaid[i].color = _colEnable;
			}
		}
	}

	// プッシュ通知設定　情報配信選択
	private void SelectPushInfo(GameObject obj) {
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		string objName = obj.name;
		// A name ending in _2 turns the notification off; any other suffix turns it on.
		objName = objName.Substring(objName.LastIndexOf('_')+1);

		bool isPush = true;
		if ( objName == "2" ) {
			isPush = false;
		}

		SetPushInfoSetting(isPush);
		// The flag changes only locally here and reaches the server through SaveSetting.
		DataManager.user.player.SetOptionFlag(OPTION_FLAGS.USE_PUSH_NOTIFY, isPush);
		PlayerPrefs.SetInt("PushEnable", isPush ? 1 : 0);
	}

	// プッシュ通知設定　AP通知
	private void SelectPushAP(GameObject obj) {
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		string objName = obj.name;
		objName = objName.Substring(objName.LastIndexOf('_')+1);

		bool isPush = true;
		if ( objName == "2" ) {
			isPush = false;
		}

		SetPushRecoverSetting(isPush);
		DataManager.user.player.SetOptionFlag(OPTION_FLAGS.NOTIFY_FULL_RECOVER, isPush);
		PlayerPrefs.SetInt("PushRecover", isPush ? 1 : 0);
	}

	// プッシュ通知設定　Raid通知
	private void SelectPushRaid(GameObject obj) {
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		string objName = obj.name;
		objName = objName.Substring(objName.LastIndexOf('_')+1);

		bool isPush = true;
		if ( objName == "2" ) {
			isPush = false;
		}

		SetPushRaidSetting(isPush);
		DataManager.user.player.SetOptionFlag(OPTION_FLAGS.NOTIFY_RAID_RESCUE, isPush);
		PlayerPrefs.SetInt("PushRaid", isPush ? 1 : 0);
	}

	// サウンド設定値・プッシュ通知設定の保存
	public 	void	SaveSetting() {

		// Without an accessor nothing is saved, not even the local volumes.
		if((DataManager.accessor) == null) {
			return;
		}

		//----------------------------
		// サウンドの値を保存
		// 値のPlayerPrefを保存
		PlayerPrefs.SetFloat("BGMVol", _volBGM.sliderValue);
		PlayerPrefs.SetFloat("SEVol", _volSE.sliderValue);
		PlayerPrefs.SetFloat("VoiceVol", _volVoice.sliderValue);
		PlayerPrefs.Save();

		// アイコン表示を開始
		SequenceManager.ShowProgressIconNonBlock(true);

		// データベースに保存
		DataManager.accessor.updateOptionFlag((res)=> {

			// アイコン消去
			SequenceManager.ShowProgressIconNonBlock(false);
		});
	}
}
