/*
 * Finds or creates one persistent BGM player and one SE player and caches their components in
 * static fields. Volume setup goes through those getters, so calling it also creates the players.
 * SetDefaultVolume resets music, effect and voice volume to 1.0 and saves them to PlayerPrefs.
 * SetSavedVolume reads each key and seeds missing ones with 1.0.
 */
using UnityEngine;

public class SoundManager : ScriptableObject
{
	/// <summary>
	/// Cached on first getter call; both are re-resolved once the component is destroyed, since
	/// Unity's null check treats destroyed objects as null.
	/// </summary>
	private static SePlayer _sePlayer;
    private static BgmPlayer _bgmPlayer = null;
	
	public static void SetDefaultVolume()
	{
		BgmPlayer bgmplayer = SoundManager.GetBgmPlayer();
		SePlayer seplayer = SoundManager.GetSePlayer();
		
		bgmplayer.SetUserBGMVolume(1.0f);
		seplayer.SetUserSEVolume(1.0f);
		seplayer.SetUserVoiceVolume(1.0f);
		PlayerPrefs.SetFloat("BGMVol", 1.0f);
		PlayerPrefs.SetFloat("SEVol", 1.0f);
		PlayerPrefs.SetFloat("VoiceVol", 1.0f);
	}
	
	public static void SetSavedVolume()
	{
		BgmPlayer bgmplayer = SoundManager.GetBgmPlayer();
		SePlayer seplayer = SoundManager.GetSePlayer();
		
		// Reused for all three keys in turn; each branch assigns it before use.
		float savedVol = 0.0f;
		if(PlayerPrefs.HasKey("BGMVol")){
			savedVol = PlayerPrefs.GetFloat("BGMVol");
		}else{
			savedVol = 1.0f;
			PlayerPrefs.SetFloat("BGMVol", savedVol);
		}
		bgmplayer.SetUserBGMVolume(savedVol);
		
		if(PlayerPrefs.HasKey("SEVol")){
			savedVol = PlayerPrefs.GetFloat("SEVol");
		}else{
			savedVol = 1.0f;
			PlayerPrefs.SetFloat("SEVol", savedVol);
		}
		seplayer.SetUserSEVolume(savedVol);
		
		if(PlayerPrefs.HasKey("VoiceVol")){
			savedVol = PlayerPrefs.GetFloat("VoiceVol");
		}else{
			savedVol = 1.0f;
			PlayerPrefs.SetFloat("VoiceVol", savedVol);
		}
		seplayer.SetUserVoiceVolume(savedVol);
	}
	
	public static BgmPlayer GetBgmPlayer()
	{
		if (_bgmPlayer == null)
		{
			// An existing scene object named "BGMPlayer" is reused first; otherwise the prefab is
			// instantiated and renamed, because Instantiate appends "(Clone)" and the later Find
			// would miss it.
			GameObject playerObject = GameObject.Find("BGMPlayer");
			if (playerObject == null)
			{
				playerObject = GameObject.Instantiate(Resources.Load("Sound/BGMPlayer")) as GameObject;
				playerObject.name = "BGMPlayer";
                // Keeps the player alive across scene loads, so one instance serves the whole
                // session.
                DontDestroyOnLoad(playerObject);
			}
            _bgmPlayer = playerObject.GetComponent<BgmPlayer>();
		}
		return _bgmPlayer;
	}
	
	public static SePlayer GetSePlayer()
	{
		if (_sePlayer == null)
		{
			GameObject playerObject = GameObject.Find("SEPlayer");
			if (playerObject == null)
			{
				playerObject = GameObject.Instantiate(Resources.Load("Sound/SEPlayer")) as GameObject;
				playerObject.name = "SEPlayer";
				DontDestroyOnLoad(playerObject);
			}
			_sePlayer = playerObject.GetComponent<SePlayer>();
		}
		return _sePlayer;
	}
}
