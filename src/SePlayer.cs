/*
 * Plays sound effects and voice clips by creating one child GameObject with an AudioSource for
 * each playback under this transform. Each child is named after its clip, which is how Stop and
 * GetSESource find it. Sound effects are looked up by name in _seList, and voices come from
 * AssetBundleManager; each kind is scaled by its own user volume. A queue plays named effects one
 * after another, waiting each clip's length. Update also pauses looping sources when
 * Time.timeScale drops to zero and resumes them when it rises again.
 */
using UnityEngine;
using System.Collections;

public class SePlayer : MonoBehaviour
{
    public AudioClip[]		_seList;
    
    /// <summary>
    /// Holds clip names as strings, which are cast back on Dequeue. _counter is the number of
    /// seconds left before the next queued clip starts.
    /// </summary>
    private Queue			_seQueue;
    private bool			_playQueue;
    private float			_counter;
    private Transform		_myTrans;
    /// <summary>
    /// Remembers whether PauseAll has already run, so pause and resume fire once per timeScale
    /// transition instead of on every frame.
    /// </summary>
    private bool			_isPause;
    private float			_userSEVolume = 1.0f;
    private float			_userVoiceVolume = 1.0f;
    
    public void SetUserSEVolume(float vol){ _userSEVolume = vol; }
    public void SetUserVoiceVolume(float vol){ _userVoiceVolume = vol; }
    public float GetUserSEVolume(){ return _userSEVolume; }
    public float GetUserVoiceVolume(){ return _userVoiceVolume; }
    

    // Use this for initialization
    void Awake()
    {
        _seQueue = new Queue();
        _playQueue = false;
        _counter = 0.0f;
        _myTrans = gameObject.transform;
        _isPause = false;
        _userSEVolume = 1.0f;
        _userVoiceVolume = 1.0f;
    }
    
    // Update is called once per frame
    void Update()
    {
        if (_playQueue)
        {
            if (_counter <= 0)
            {
                // For a queue of A (1.2s) and B, A starts and sets _counter to 1.2. The counter
                // falls by deltaTime each frame, and B starts on the first frame after it reaches
                // zero. A missing clip leaves the counter at zero, so the next entry plays on the
                // following frame.
                string	name = (string)_seQueue.Dequeue();
                AudioClip	clip = GetSE(name);
                if (clip == null)
                {
                    DebugUtils.Log("SE not found", eDebugLogLevel.Verbose);
                }
                else
                {
                    // Queued clips are passed straight to PlayAudioClip at volume 1, without the
                    // user SE factor.
                    PlayAudioClip(clip, Vector3.zero, 1.0f, false);
                    _counter = clip.length;
                }

                // Queue playback ends once the last entry has been started, not when it finishes.
                if (_seQueue.Count == 0)
                {
                    _playQueue = false;
                }
            }
            else
            {
                _counter -= Time.deltaTime;
            }
        }
        
        if (Time.timeScale <= 0.0f && !_isPause)
        {
            _isPause = true;
            PauseAll();
        }
        
        if (Time.timeScale > 0.0f && _isPause)
        {
            _isPause = false;
            ResumeAll();
        }
    }
    
    /// <summary>
    /// Play the Specified Sound Effect.
    /// </summary>
    public float PlaySE(string name)
    {
        return PlaySE(name, Vector3.zero, 1.0f, false);
    }
    
    /// <summary>
    /// Play the Specified Sound Effect.
    /// </summary>
    public float PlaySE(string name, float volume)
    {
        return PlaySE(name, Vector3.zero, volume, false);
    }
    
    /// <summary>
    ///  Play the Specified Sound Effect.
    /// </summary>
    public float PlaySE(string name, float volume, bool loop)
    {
        return PlaySE(name, Vector3.zero, volume, loop);
    }
    
    /// <summary>
    ///  Play the Specified Sound Effect.
    /// </summary>
    public float PlaySE(string name, Vector3 position, float volume = 1.0f, bool loop = false)
    {
        AudioClip clip = GetSE(name);
        if (clip == null)
        {
            DebugUtils.Log("SE not found", eDebugLogLevel.Verbose);
            return 0.0f;
        }
        // The result is the clip length, or 0 when the clip is not found, so callers can time
        // follow-up actions.
        PlayAudioClip(clip, position, volume*_userSEVolume, loop);
        return clip.length;
    }
    
    /// <summary>
    /// SEが鳴っているAudioSourceを取得する
    /// </summary>
    /// <param name="name">サウンド名</param>
    /// <returns>サウンドのAudioSource</returns>
    public AudioSource GetSESource(string name)
    {
        // Children are named after their clip, so when the same effect is playing several times
        // this returns the first match in child order.
        int		child_num = _myTrans.childCount;
        Transform child = null;
        for (int i = 0; i < child_num; i++)
        {
            child = _myTrans.GetChild (i);
            if (child != null && child.name == name)
            {
                return child.GetComponent<AudioSource>();
            }
        }
        return null;
    }
    
    
    /// <summary>
    /// SEの音量を調節する
    /// </summary>
    /// <param name="src">amaudio.audiosource.</param>
    /// <param name="volume">Volume.</param>
    public void SetSEVolume(AudioSource src, float volume)
    {
        // マナーモードチェック
        if (SoundManager.GetBgmPlayer().IsMannerMode())
        {
            volume = 0;
        }
        // Manner mode mutes the source; otherwise the volume is scaled by the user SE factor, the
        // same way PlaySE scales it.
        src.volume = volume * _userSEVolume;
    }
    
    public void AddSEQueue(string name)
    {
        if (_playQueue)
        {
            // Adding while a queue is playing discards its remaining entries and stops the
            // sequence, so a new one begins and needs PlaySEQueue again. A clip already sounding
            // keeps playing on its own AudioSource.
            _seQueue.Clear();
            _playQueue = false;
        }
        
        _seQueue.Enqueue(name);
    }
    
    public void PlaySEQueue()
    {
        if (_seQueue.Count > 0)
        {
            _playQueue = true;
            // Zeroing the counter makes the first queued entry start on the next Update.
            _counter = 0;
        }
    }
    
    /// <summary>
    /// すべて一時停止
    /// </summary>
	public void PauseAll()
    {
        int		child_num = _myTrans.childCount;
        Transform child = null;
        AudioSource src = null;
        for (int i = 0; i < child_num; i++)
        {
            child = _myTrans.GetChild (i);
            if (child != null)
            {
                src = child.GetComponent<AudioSource>();
                if (src != null && src.loop)
                {
                    src.Pause();    // 繰り返し再生音のみポーズ
                }
            }
        }
    }
    
    /// <summary>
    /// 再開
    /// </summary>
    public void ResumeAll()
    {
        int		child_num = _myTrans.childCount;
        Transform child = null;
        AudioSource src = null;
        for (int i = 0; i < child_num; i++)
        {
            child = _myTrans.GetChild (i);
            if (child != null)
            {
                src = child.GetComponent<AudioSource>();
                if (src != null && src.loop)
                {
                    src.Play();     // ポーズから再生
                }
            }
        }
    }
    
    /// <summary>
    /// 指定したSEを停止させる。
    /// </summary>
	public void Stop(string name)
    {
        DebugUtils.Log("StopSE( " + name + " )", eDebugLogLevel.Verbose);
        int		child_num = _myTrans.childCount;
        Transform child = null;
        for (int i = 0; i < child_num; i++)
        {
            child = _myTrans.GetChild (i);
            if (child.name == name && child.audio != null)
            {
                // audioクリップを停止
                child.audio.Stop();
                // ゲームオブジェクトごと削除
                GameObject.DestroyImmediate(child.gameObject);
                // DestroyImmediate removes the child at once and would shift later indices, so the
                // loop stops after the first match.
                break;
            }
        }
    }
    
    /// <summary>
    /// 全てのSEを停止させる。
    /// </summary>
	public void StopAll()
    {
        int		child_num = _myTrans.childCount;
        Transform child = null;
        AudioSource source = null;
        // 再生のキャンセルは逆順で行う
        for (int i = child_num-1; i >= 0; i--)
        {
            child = _myTrans.GetChild (i);
            if (child != null)
            {
                source = child.GetComponent<AudioSource>();
                if (source != null)
                {
                    source.Stop();
                }
                // Destroy is deferred to the end of the frame, so the children remain while the
                // loop walks them from last to first.
                GameObject.Destroy(child.gameObject);
            }
        }
    }
    
    /// <summary>
    /// Get the sound effect by the specified name
    /// </summary>
    public AudioClip GetSE(string name)
    {
        int length = _seList.Length;
        for (int i = 0; i < length; i++)
        {
            // A linear search by clip name; the first match wins.
            if (_seList [i].name == name)
            {
                return _seList [i];
            }
        }
        
        return null;
    }
    
    public AudioSource PlayVoice(string name, Vector3 position, float volume)
    {
        // ボイスASSETBUNDLEからロード
        AudioClip clip = (AudioClip)AssetBundleManager.Get().GetObject (typeof(AudioClip), name, null);
        // The user voice volume is applied by the overload, which also handles a clip that failed
        // to load.
        return PlayVoice(clip, position, volume);
    }
    
    public AudioSource PlayVoice(AudioClip clip, Vector3 position, float volume)
    {
        if (clip == null)
        {
            DebugUtils.LogWarning("Voice not found:"+name);
            return null;
        }
        return PlayAudioClip(clip, position, volume*_userVoiceVolume, false);
    }
    
    /// <summary>
    ///  Play the Specified Audio Clip.
    /// </summary>
    private AudioSource PlayAudioClip(AudioClip clip, Vector3 position, float volume, bool loop)
    {
        
        if (clip == null)
        {
            DebugUtils.LogWarning("[PlayAudioClip]　没有可播放的影音文件");
            return null;
        }
        
        // マナーモードチェック
        if (SoundManager.GetBgmPlayer().IsMannerMode())
        {
            volume = 0;
        }
        
        // すぐに再生する場合
        GameObject go = new GameObject("One shot audio");
        go.transform.parent = _myTrans;
        go.transform.localPosition = position;
        // Naming the object after the clip is what lets GetSESource and Stop find it later.
        go.name = clip.name;
        
        AudioSource source = go.AddComponent<AudioSource>();
        source.clip = clip;
        source.volume = volume;
        source.loop = loop;
        source.rolloffMode = AudioRolloffMode.Linear;
        // With linear rolloff and a minimum distance of 10000, the sound stays at full volume
        // unless the listener is more than 10000 units away.
        source.minDistance = 10000;
        source.maxDistance = 100000;
        source.Play();
        if (!loop)
        {
            // One-shot objects destroy themselves after the clip's length. Looping sources stay
            // until Stop or StopAll removes them.
            Destroy(go, clip.length);
        }
        return source;
    }
}
