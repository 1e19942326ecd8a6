/*
 * Plays background music on two AudioSources: an optional one-shot intro on audioIntro, then the
 * main clip on audioMain, which is started with a delay equal to the intro's length. Clips are
 * looked up by name in _soundList. If a clip is not there, a high-priority load is requested from
 * AssetBundleManager under "Bundle/BGM", the state becomes Load, and Update polls every frame
 * until the clips can be fetched and played. FadeIn and FadeOut only set _counter, _fadeRate and
 * _volumeTo; Update applies the fade. A fade requested during a load is recorded through the
 * LoadWait state and _currentVolume.
 */
using UnityEngine;
/// <summary>
/// BGM プレイヤー
/// </summary>
public class BgmPlayer : MonoBehaviour
{
    /// <summary>
    /// BGM のリスト
    /// </summary>
    public AudioClip[]      _soundList;

    /// <summary>
    /// audioMain carries the main, usually looping, clip; audioIntro carries only the non-looping
    /// intro.
    /// </summary>
    public AudioSource      audioMain;
    public AudioSource      audioIntro;

    /// <summary>
    /// 今再生しているBGMのステータス
    /// </summary>
    private enum eState
    {
        Stop,
        Play,
        Load,
        /// <summary>
        /// FadeIn turns LoadWait back into Load. Update polls only in Load, so a clip that finishes
        /// loading during LoadWait does not start until FadeIn is called.
        /// </summary>
        LoadWait,               //!< ロード中にフェードが呼ばれた
    };

    /// <summary>
    /// 現在の状態
    /// </summary>
    private eState _currentState = eState.Stop;

    /// <summary>
    /// 現在流れているBGMの名前
    /// </summary>
    private string _currentMainName = null;

    /// <summary>
    /// 現在流れているBGMの名前（イントロ無い場合は無い）
    /// </summary>
    private string _currentIntroName = null;

    /// <summary>
    /// 現在の設定音量
    /// </summary>
    private float _currentVolume = 1.0f;

    /// <summary>
    /// フェード変化量
    /// </summary>
    private float _fadeRate = 0.0f;

    /// <summary>
    /// Seconds left in the current fade; Update counts it down only while it is positive.
    /// </summary>
    private float _counter = -1.0f;

    private float _volumeTo = -1;

    /// <summary>
    /// When a fade out reaches zero, true calls Stop and false calls Pause.
    /// </summary>
    private bool _stop = false;

    private bool _fadeIn    = false;

    private bool _fadeOut   = false;

    /// <summary>
    /// Loop flag kept for a clip that starts after an asynchronous load; Stop resets it to true.
    /// </summary>
    private bool _loadLoop  = true;

    /// <summary>
    /// While true, SetVolume multiplies the output by zero but still records the requested level.
    /// </summary>
    private bool _mannerMode = false;

    private float _userBGMVolume = 1.0f;

    public void SetUserBGMVolume(float vol)
    {
        _userBGMVolume = vol;
        // Reapplying the stored requested level makes the new user volume audible at once on both
        // sources.
        SetVolume(_currentVolume);
    }

    public bool IsMannerMode()
    {
        return _mannerMode;
    }
    

    /// <summary>
    /// 初期化
    /// </summary>
    private void Awake()
    {
        _currentState       = eState.Stop;
        _currentMainName    = null;
        _currentIntroName   = null;
        _currentVolume      = 1.0f;
        _fadeRate           = 0.0f;
        _counter            = -1.0f;
        _volumeTo           = -1;
        _stop               = false;
        _userBGMVolume      = 1.0f;
    }

    /// <summary>
    /// BGM を再生
    /// </summary>
    /// <param name="fileName"></param>
    public void Play(string fileName)
    {
        Play(fileName, 1.0f, true);
    }

    /// <summary>
    /// BGM を再生
    /// </summary>
    /// <param name="fileName"></param>
    public void Play(string fileName, float volume, bool loop)
    {
        DebugUtils.Log("BgmPlayer.Play( " + fileName + " )", eDebugLogLevel.Verbose);
        // Names are set when a load is requested, so repeating a call for a track that is still
        // loading does not restart it.
        if (fileName == _currentMainName){
            // すでに再生中
            return;
        }

        int iTemp = 0;
        AudioClip clipTemp = FindClip(fileName, out iTemp);
        if (clipTemp == null) {
            // 未ロード
            Stop();
            // ロードのリクエスト
            RequestAssetBundle(null, fileName, volume);
            // This must come after Stop, which resets _loadLoop to true; RequestAssetBundle does
            // not touch it.
            _loadLoop = loop;
        }
		else {
			Play (null, clipTemp, volume, loop);
		}
    }

    /// <summary>
    /// イントロ付きループBGM再生
    /// </summary>
    /// <param name="intro">イントロ部分</param>
    /// <param name="loop">ループ部分</param>
    /// <param name="volume">ボリューム</param>
    public void PlayIntroLoop(string intro, string loop, float volume)
    {
        // Both names must match. A track without an intro has a null intro name, so asking for it
        // with an intro counts as a new track.
        if (intro == _currentIntroName && loop == _currentMainName){
            // すでに再生中
            return;
        }

        Stop();

        int introIndex = 0;
        int loopIndex = 0;
        AudioClip introClip = FindClip(intro, out introIndex);
        AudioClip loopClip  = FindClip(loop, out loopIndex);
        // Both names are requested even if only one is missing. Update fetches them from
        // AssetBundleManager only, not from _soundList.
        if (introClip == null || loopClip == null) {
            // 未ロード
            // ロードのリクエスト
            RequestAssetBundle(intro, loop, volume);
        } else {
            Play(introClip, loopClip, volume, true);
        }
    }

    /// <summary>
    /// AudioClip による再生
    /// </summary>
    private void Play(AudioClip introClip, AudioClip mainClip, float volume, bool loop)
    {
        // Only the main source's clip is compared. If it is already playing, just the volume
        // changes; the intro and the loop flag stay as they were.
        if (IsPlaying(mainClip.name)){
            // すでに再生中
            SetVolume(volume);
            _currentVolume = volume;
            return;
        }

        Stop();
            
        //音楽ファイルの登録
        audioMain.loop = loop;
        audioMain.clip = mainClip;
        if (introClip != null) {
            audioIntro.loop = false;
            audioIntro.clip = introClip;

            //同時再生
            audioIntro.Play();
            // The main clip starts when the intro ends. For example, an 8.5 s intro makes the main
            // clip begin 8.5 s later.
            audioMain.PlayDelayed(audioIntro.clip.length);
        } else {
            //音楽の再生
            audioMain.Play();
        }

        // Volume is applied after Stop, because Stop resets _currentVolume to 1.
        SetVolume(volume);

        _currentState       = eState.Play;
        _currentMainName    = mainClip.name;
        _currentIntroName   = (introClip == null) ? null : introClip.name;
        _currentVolume      = volume;
    }

    /// <summary>
    /// Null names are skipped. Entering Load makes Update poll for the result.
    /// </summary>
    private void RequestAssetBundle(string introName, string mainName, float volume)
    {
        if (introName != null) {
            AssetBundleManager.Get().LoadRequest(typeof(AudioClip), "Bundle/BGM", introName, AssetBundleManager.ePriority.High, false, false);
        }
        if (mainName != null) {
            AssetBundleManager.Get().LoadRequest(typeof(AudioClip), "Bundle/BGM", mainName, AssetBundleManager.ePriority.High, false, false);
        }

        _currentState       = eState.Load;
        _currentMainName    = mainName;
        _currentIntroName   = introName;
        _currentVolume      = volume;
    }

    /// <summary>
    /// クリップを探す
    /// </summary>
    private AudioClip FindClip(string name, out int index)
    {
        // Linear search by clip name; the first match wins, and index is -1 when nothing matches.
        for (int ii = 0; ii < _soundList.Length; ii++){
            if (_soundList[ii].name == name){
                index = ii;
                return _soundList[ii];
            }
        }
        index = -1;
        return null;
    }

    /// <summary>
    /// 再生中か？
    /// </summary>
    /// <returns></returns>
    public bool IsPlaying()
    {
        // Also true while only the intro is playing.
        return (audioMain.isPlaying || audioIntro.isPlaying);
    }

    /// <summary>
    /// 指定のBGMを再生中か？
    /// </summary>
    /// <returns></returns>
    public bool IsPlaying(string bgmName)
    {
        if (audioMain.isPlaying && audioMain.clip.name == bgmName){
            return true;
        }
        return false;
    }

    /// <summary>
    /// 再生中のBGMの名前を取得
    /// </summary>
    /// <returns></returns>
    public string GetPlayName()
    {
        if (IsPlaying()){
            // Returns the main clip's name even when only audioIntro reports playing.
            return audioMain.clip.name;
        }
        return null;
    }

    /// <summary>
    /// 音量
    /// </summary>
    /// <param name="val"></param>
    public void SetVolume(float val)
    {
        // Output is user volume times requested level: user 0.8 and val 0.5 give 0.4, and manner
        // mode gives 0. _currentVolume keeps the unscaled val, so fades and user-volume changes
        // work from the requested level.
        audioMain.volume = (_userBGMVolume*((_mannerMode)?0.0f:1.0f)) * val;
        audioIntro.volume = (_userBGMVolume*((_mannerMode)?0.0f:1.0f))  * val;
        _currentVolume = val;
    }

    public float GetCurrentVolume()
    {
        return _currentVolume;
    }
    
    /// <summary>
    /// ループするか？
    /// </summary>
    /// <param name="loop"></param>
    public void Loop(bool loop)
    {
        // Affects the main source only.
        audioMain.loop = loop;
    }

    /// <summary>
    /// ポーズ
    /// </summary>
    public void Pause()
    {
        audioMain.Pause();
        audioIntro.Pause();
    }

    /// <summary>
    /// 停止
    /// </summary>
    public void Stop()
    {
        DebugUtils.Log("BgmPlayer.Stop()", eDebugLogLevel.Verbose);
        audioMain.Stop();
        audioIntro.Stop();
        // Clears playback, names and fade state. _counter becomes 0, so Update stops counting
        // down.
        _currentState       = eState.Stop;
        _currentMainName    = null;
        _currentIntroName   = null;
        _currentVolume      = 1.0f;
        _fadeIn             = false;
        _fadeOut            = false;
        _stop               = false;
        _counter            = 0.0f;
        _loadLoop           = true;
    }

    public void FadeOut(float sec)
    {
		FadeOut (sec, true);
    }

	public void FadeOut(float sec, bool stop)
	{
		// Nothing is audible during a load, so the fade only records a volume and enters LoadWait.
		// With stop, the Stop call then overwrites the state with Stop and clears the names, so
		// the pending load will not play.
		if (_currentState == eState.Load) {
			_currentVolume = 0.0f;
			_currentState = eState.LoadWait;
			if (stop)
				Stop ();
			return;
		}
		if (IsPlaying () == false) {
			return;
		}
		_counter = sec;
		// Rate is volume per second: 0.8 over 2 s gives 0.4 per second.
		_fadeRate = _currentVolume / _counter;
		_fadeOut = true;
		_fadeIn = false;
		_stop = stop;
		_volumeTo = 0.0f;
	}
	public void FadeOut(float sec, float volumeTo)
	{
		if (_currentState == eState.Load) {
			// The target becomes the starting volume for the loaded clip. In LoadWait, playback
			// waits for a FadeIn.
			_currentVolume = volumeTo;
			_currentState = eState.LoadWait;
			return;
		}
		if (IsPlaying () == false) {
			return;
		}

		// A request to fade out to a level higher than the current one is ignored.
		if (_currentVolume < volumeTo) {
			return;
		}
		_counter = sec;
		// For example, 1.0 down to 0.3 over 0.5 s gives a rate of 1.4 per second.
		_fadeRate = (_currentVolume - volumeTo) / _counter;
		_fadeOut = true;
		_fadeIn = false;
		_stop = false;
		_volumeTo = volumeTo;
	}

    public void FadeIn(float sec)
    {
        // Starts from the source's actual volume, which already includes user-volume and
        // manner-mode scaling, unlike _currentVolume.
        FadeIn(sec, audioMain.volume, 1.0f);
    }
    
    public void FadeIn(float sec, float volumeFrom)
    {
        FadeIn(sec, volumeFrom, 1.0f);
    }

	public void FadeIn(float sec, float volumeFrom, float volumeTo)
    {
        // Polling resumes, and the loaded clip then starts directly at volumeTo with no fade.
        if (_currentState == eState.LoadWait)
        {
            _currentState       = eState.Load;
            _currentVolume      = volumeTo;
            return;
        }
        if (_currentState != eState.Play)
        {
            return;
        }

		// The volume jumps to the starting level before the fade begins; if volumeTo is below it,
		// that jump is all that happens.
		SetVolume (volumeFrom);

		if (!audioMain.isPlaying)
		{
			audioMain.Play();
		}

        if (volumeTo < volumeFrom)
        {
            return;
        }
        _counter = sec;
        _fadeRate = (volumeTo - volumeFrom) / _counter;
        _fadeIn = true;
        _fadeOut = false;
        _stop = false;
        _volumeTo = volumeTo;
    }

    /// <summary>
    /// 位置設定
    /// </summary>
    /// <param name="pos"></param>
    public void SetPosition(Vector3 pos)
    {
        gameObject.transform.position = pos;
    }
    
    /// <summary>
    /// 更新
    /// </summary>
    private void Update()
    {
        // One countdown serves both fade directions.
        if (_counter > 0.0f){
            _counter -= Time.deltaTime;
        }

		if (_fadeIn) {
			// Fade-in works back from the target: target minus remaining time times rate. For 0 to
			// 1 over 2 s (rate 0.5) with 0.5 s left, the volume is 1 − 0.25 = 0.75. When time runs
			// out, the exact target is set.
			float volume = _volumeTo;
			if (_counter <= 0.0f) {
				_fadeIn = false;
			} else {
				volume -= _counter * _fadeRate;
			}
			SetVolume (volume);
		}
		else if (_fadeOut) {
			// The fade ends exactly on _volumeTo. Only a target of zero or below stops or pauses;
			// a partial fade holds its level.
			if (_counter <= 0.0f) {
				SetVolume (_volumeTo);
				if (_volumeTo <= 0.0f) {
					if (_stop) {
						Stop ();
					} else {
						Pause ();
					}
				}
				_fadeOut = false;
			} else {
				// For 1.0 to 0 over 2 s (rate 0.5) with 1.5 s left, the volume is 0.75.
				float volume = _volumeTo + _counter * _fadeRate;
				SetVolume (volume);
			}
		}

        // AssetBundle 中
        if (_currentState == eState.Load)
        {
            AudioClip clipIntro = null;
            // Play sets the state to Play, which ends this polling. An intro, if one is named,
            // must be available as well.
            AudioClip clip = (AudioClip)AssetBundleManager.Get().GetObject(typeof(AudioClip), _currentMainName, "Bundle/BGM");
            if (_currentIntroName != null) {
                clipIntro = (AudioClip)AssetBundleManager.Get().GetObject(typeof(AudioClip), _currentIntroName, "Bundle/BGM");
            }
            if (clip != null) { 
                if (_currentIntroName == null || clipIntro != null) {
                    Play(clipIntro, clip, _currentVolume, _loadLoop);
                }
            }
        }
    }
    
    /// <summary>
    /// 管理しているBGM数の取得
    /// </summary>
    /// <returns></returns>
    private int GetSoundNum()
    {
        return _soundList.Length;
    }
}
