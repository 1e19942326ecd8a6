/*
 * Drives one simulated player through a login request and two tutorial requests against a given
 * host, then removes itself. Work sets the name and host and moves the state to login. Update then
 * starts the coroutine for the current step once and parks in that step's wait state. Each
 * coroutine sets the next state when its request finishes. The UUID field is static, so every bot
 * in the scene reads and overwrites the same value.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;



public class BotClient : MonoBehaviour {

    /// <summary>
    /// Each action state is followed by a _wait state so that Update starts its coroutine only
    /// once; init does nothing until Work is called.
    /// </summary>
    public enum BotState
    {
        init,

        login,
        login_wait,

        tutorialStep0,
        tutorialStep0_wait,

        tutorialStep1,
        tutorialStep1_wait,

        done
    }

    BotState _state;

    string _name = "BOT_";
    string _hostIP = string.Empty;

	void Update () {
        switch (_state)
        {
            case BotState.init: break;
            case BotState.login:
                StartCoroutine(login());
                _state = BotState.login_wait;
                break;
            case BotState.login_wait:
                break;
            case BotState.tutorialStep0:
                StartCoroutine(TutorialStep0());
                _state = BotState.tutorialStep0_wait;
                break;
            case BotState.tutorialStep0_wait:
                break;
            case BotState.tutorialStep1:
                StartCoroutine(TutorialStep1());
                _state = BotState.tutorialStep1_wait;
                break;
            case BotState.tutorialStep1_wait:
                break;
            case BotState.done:
                Debug.Log("#### Bot Work Finish");
                // Destroying the object also stops this component's Update and coroutines, which
                // ends the bot.
                DestroyImmediate(this.gameObject);
                break;
        }
	}

    public void Work(int index, string hostIP)
    {
        // The index is appended to the current name, so index 7 gives BOT_7; a second call would
        // append again, giving for example BOT_73.
        _name += index.ToString();
        _hostIP = hostIP;
        _state = BotState.login;
    }
	
    public IEnumerator login()
	{
        ReNewUUID();

		string devinfo = CreateDeviceInfo();
		WWWForm form = new WWWForm();
		form.AddField("param", devinfo);
		DebugUtils.Log("Login Param:"+devinfo, eDebugLogLevel.Web);
		using(WebClient wc = WebClient.Post(_hostIP, "/session/login", form, ErrorRetry.Infinite, false))
		{
			yield return StartCoroutine(wc.WaitAPIResponse(false, true));
			Dictionary<string, object> result = wc.jsonData as Dictionary<string, object>;
            // If the reply has no login key, the state stays at login_wait and the bot remains
            // idle.
            if (result.ContainsKey("login"))
            {
				DataManager.accessor.provider.checkLogin(result);
                DataManager.accessor.dispatchServerData(result);
                _state = BotState.tutorialStep0;
            }
		} // using WebClient wc
	}

    public IEnumerator TutorialStep0()
    {
        string strCommand = "/tutorial?tid=0";
        using(WebClient wc = WebClient.Post(_hostIP, strCommand, null, ErrorRetry.Infinite, false))
        {
            yield return StartCoroutine(wc.WaitAPIResponse(true, true));
            _state = BotState.tutorialStep1;
        }
    }

    public IEnumerator TutorialStep1()
    {
        // The bot's name is sent as both the name and hero parameters, escaped for the query
        // string.
        string strCommand = "/tutorial?tid=1" + "&name=" + Uri.EscapeUriString(_name) + "&hero=" + Uri.EscapeUriString(_name);
        using(WebClient wc = WebClient.Post(_hostIP, strCommand, null, ErrorRetry.Infinite, false))
        {
            yield return StartCoroutine(wc.WaitAPIResponse(false, true));
            _state = BotState.done;
        }

    }

	#region LoginHelp
    private static string UUID = null;
    private static bool EnableUUID = false;
	private void ReNewUUID()
	{
		// PlayerPrefs is shared by all bots in the process, so a key left by an earlier bot is
		// removed first.
		if( PlayerPrefs.HasKey("UUID") )
		{
			PlayerPrefs.DeleteKey("UUID"); // UUID 리셋을 위해 일단 킷
		}

		DataManager.IssueUUID();

		// The callback stores its result in the static UUID that GetUUID returns, and login reads
		// it through CreateDeviceInfo right after this call.
		NativePlugin.GetUUID(false, 	delegate(bool ret, string uuid)
	    {
		    UUID = uuid;
             
		    Debug.Log(uuid);
	    });
	}
	public string CreateDeviceInfo()
	{
		Dictionary<string, object> payload = new Dictionary<string, object>();
		
		// App Info
		Dictionary<string, object> AppInfo = new Dictionary<string, object>();
		payload.Add("App", AppInfo);
		AppInfo.Add("Ver", 0);
		// Rev is added only when the plugin returns a non-null value.
		if( NativePlugin.GetSVNResivison() != null ) 
		{
			AppInfo.Add("Rev", NativePlugin.GetSVNResivison());
		}

		AppInfo.Add("TM", getUnixTime().ToString() );
		
		// Device Info
		Dictionary<string, object> DeviceInfo = new Dictionary<string, object>();
		payload.Add("Device", DeviceInfo);
		DeviceInfo.Add("DeviceModel", SystemInfo.deviceModel);
		DeviceInfo.Add("Processor", SystemInfo.processorType);
		DeviceInfo.Add("Graphics", SystemInfo.graphicsDeviceName);
		DeviceInfo.Add("OSVer", SystemInfo.operatingSystem);
		DeviceInfo.Add("UUID", GetUUID());
		DeviceInfo.Add("RAM", SystemInfo.systemMemorySize);
		DeviceInfo.Add("VRAM", SystemInfo.graphicsMemorySize);

		
		string gcmtoken = NativePlugin.GetGCMRegistrationId();
		DeviceInfo.Add("OS", "2");
		DeviceInfo.Add("Token", gcmtoken);

		DebugUtils.Log("==============================SendRegistrationId:"+gcmtoken, eDebugLogLevel.Default );
		
		// The nested dictionaries serialize to a JSON object with App and Device members, which
		// login sends as the param form field.
		string result = MiniJSON.Json.Serialize(payload);
	
		return result;
	}
	public string GetUUID()
	{

		return UUID;
	}
	public static readonly DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	public int getUnixTime() {
		// Gives whole UTC seconds since the Unix epoch, truncated, so 90.7 seconds after the epoch
		// gives 90.
		return (int)(System.DateTime.UtcNow - unixEpoch).TotalSeconds;
	}
	#endregion
}
