/*
 * Static front end to a platform SDK that keeps one shared session: game, channel and area ids,
 * user id, ticket and a review flag, all in static fields that every method reads or writes.
 * Login, GetTicket, Logout and Buy forward to GamePlus and get a JSON reply in a callback. That
 * reply's "code" is cast to DP_RESULT, any user id or ticket in it is stored in the shared fields,
 * and the code goes on to the caller's resultCB. RunEvent, Buy and MID read the stored area and
 * user id, so those must be set before they run. The update group wraps glupgrade calls and
 * reports their results at once.
 */
#define DISP_DEBUG_LOG

using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using MiniJSON;

// ########## SNDA CORE SDK #########

public class Snd_Core_Plugin : MonoBehaviour {
		
	// Core SDK Test
	static string _sndGameID 	= "YOUR_SND_GAME_ID";
	/// <summary>
	/// Defaults to "0"; RunEvent parses it with int.Parse, so it must stay a decimal integer
	/// string.
	/// </summary>
	static string _channelID	= "GG100";
	static string _areaID 		= "0";

	/// <summary>
	/// Overwritten by SetUserInfo, by the UserID setter and by a successful Login; MID builds its
	/// query fragment from it.
	/// </summary>
	static string _userID		= "10000000";
	static string _ticket 		= "10000000";
	
	/// <summary>
	/// WorldInfoURL returns this one or the review variant below, depending on _inReview; callers
	/// append the app id.
	/// </summary>
	static string _worldInfoURL	 		= "http://gsk.sdo.com/merchant/queryAreaInfo?appId=";
	static string _worldInfoURL_review	= "http://gsk.sdo.com/merchant/queryAreaInfo?area_code=999&appId=";
	static string _serviceInfoURL  = "http://gsk.sdo.com/merchant/queryServiceInfo?appId=";


	public static string GameID{
		get { return _sndGameID; }
	}
	public static string ChannelID{
		get { return _channelID; }
	}
	public static string AreaID{
		get { return _areaID; }
		set { _areaID = value; }
	}
	
	public static string UserID{
		get { return _userID; }
		set { _userID = value; }
	}
	public static string Ticket{
		get { return _ticket; }
		set { _ticket = value; }
	}

	public static string WorldInfoURL{
		get{
			if(_inReview) return _worldInfoURL_review;
			return _worldInfoURL;
		}
	}
	public static string ServiceInfoURL{
		get{ return _serviceInfoURL; }
	}
	public static string MID{
		get{
			// Starts with '&' so it can follow an existing query string, e.g. _userID "123" gives
			// "&mid=123".
			return "&mid="+_userID;
		}
	}
	
	/// <summary>
	/// While false, WorldInfoURL returns the normal query URL.
	/// </summary>
	static bool _inReview = false;
	public static bool InReview{
		get{ return _inReview; }
		set{ _inReview = value; }
	}
	
	public static void SetUserInfo(string id, string ticket){
		_userID = id;
		_ticket = ticket;
	}
	
	public static void Init(){
		DebugUtils.Log("SND CORE SDK - INIT", eDebugLogLevel.Default);
		
		GamePlus.Init(_sndGameID);
		glupgrade.gluInit();
		
		// Registers the close callback for the event SDK under the given callback name.
		com.snda.sysdev.ActSDKUnity.InitUpgrade("Snd_Event_Callback", new com.snda.sysdev.CloseDelegate(SndDelegate.onEventClose));
	}
	
	public static void Login(System.Action<DP_RESULT> resultCB)
	{
		DebugUtils.Log("SND CORE SDK - LOGIN", eDebugLogLevel.Default);
		
		GamePlus.Login(false, false,
			(string json) => {
				// 리턴 된 JSON String 파싱
				IDictionary outer = Json.Deserialize(json) as IDictionary;

				DP_RESULT resultCode = DP_RESULT.ERR_UNKNOWN;
				// The ERR_UNKNOWN above is replaced at once; a reply whose "code" is missing or
				// not an integer throws here, and resultCB never runs.
				resultCode = (DP_RESULT)int.Parse(outer["code"].ToString());
				
				// 로그인 성공 시
				if(resultCode == DP_RESULT.OK)
				{
					DebugUtils.Log("Shanda Code SDK Login ... SUCCESS", eDebugLogLevel.Default);
					
					// userid, ticket 확보
					IDictionary data = outer["data"] as IDictionary;
					DebugUtils.Log("userid : " +data["userid"].ToString(), eDebugLogLevel.Default);
					DebugUtils.Log("ticket received", eDebugLogLevel.Default);
					// Both values go into the shared statics, so later MID, Ticket and GetTicket
					// callers see this login's user.
					UserID = data["userid"].ToString();
					Ticket = data["ticket"].ToString();
				}

				// RESULT CALLBACK
				resultCB(resultCode);
			}
		);
	}
	
	public static void Logout(System.Action<DP_RESULT> resultCB)
	{
		DebugUtils.Log("SND CORE SDK - LOGOUT", eDebugLogLevel.Default);
		
		GamePlus.Logout(
			(string json) => {
				// 리턴 된 JSON String 파싱
				IDictionary outer = Json.Deserialize(json) as IDictionary;

				DP_RESULT resultCode = DP_RESULT.ERR_UNKNOWN;
				resultCode = (DP_RESULT)int.Parse(outer["code"].ToString());

				// 로그아웃 성공 시
				if(resultCode == DP_RESULT.OK)
				{
					// Logout leaves UserID and Ticket as they were; only the caller is told.
					DebugUtils.Log("Shanda Code SDK Logout ... SUCCESS", eDebugLogLevel.Default);
					
					// RESULT CALLBACK
					resultCB(resultCode);
				}
				
				// 로그아웃 실패시
				else
				{	
					// 게임팝업에 로그아웃 실패 메시지 출력
					SequenceManager.SetErrorWindow((bool res2) => {
						// Any failure code reaches the caller as ERR_UNKNOWN, and only after the
						// error window's callback fires, so the caller waits on the user closing
						// it.
						resultCB(DP_RESULT.ERR_UNKNOWN);	
					}, Localization.instance.Get("sndLogoutFail"), "OK", null);
				}
			}
		);
	}

	/// <summary>
	/// A non-OK result code is passed to resultCB; an OK reply without "data" throws before resultCB
	/// runs.
	/// </summary>
	public static void GetTicket(System.Action<DP_RESULT> resultCB, string appID, string areaID)
	{
		DebugUtils.Log("SND CORE SDK - GETTICKET", eDebugLogLevel.Default);
		
		GamePlus.GetTicket(appID, areaID, 
			(string ticket) => {
				DebugUtils.Log("##### Ticket response received", eDebugLogLevel.Default);

				IDictionary outer = Json.Deserialize(ticket) as IDictionary;
				DP_RESULT resultCode = (DP_RESULT)int.Parse(outer["code"].ToString());
				if(resultCode != DP_RESULT.OK)
				{
					resultCB(resultCode);
					return;
				}
				IDictionary data = outer["data"] as IDictionary;
				// Only the ticket is refreshed; UserID keeps its value from the last login.
				Ticket = data["ticket"].ToString();
				DebugUtils.Log("#####Get Ticket ... OK", eDebugLogLevel.Default);

				resultCB(DP_RESULT.OK);
			}
		);
	}
	public static void Buy(System.Action<DP_RESULT> resultCB, string orderid, string productID, string extend)
	{
		DebugUtils.Log("SND CORE SDK - PAY", eDebugLogLevel.Default);
		DebugUtils.Log("[Payment] orderid : " + orderid, eDebugLogLevel.Default);
		DebugUtils.Log("[Payment] productID : " + productID, eDebugLogLevel.Default);
		DebugUtils.Log("[Payment] _areaID : " + _areaID, eDebugLogLevel.Default);

		// Uses the stored _areaID, not SetGameArea's argument, so AreaID must be set before
		// paying; both success and failure codes pass on unchanged.
		GamePlus.Pay(orderid, _areaID, productID, extend, 
			(string json) =>{
				// 리턴 된 JSON String 파싱
				IDictionary outer = Json.Deserialize(json) as IDictionary;

				DP_RESULT resultCode = DP_RESULT.ERR_UNKNOWN;
				resultCode = (DP_RESULT)int.Parse(outer["code"].ToString());
				
				// 결제 성공 시
				if(resultCode == DP_RESULT.OK)
				{
					DebugUtils.Log("Shanda Code SDK Pay ... SUCCESS", eDebugLogLevel.Default);
				}
				// 결제 실패 시
				else
				{
					DebugUtils.Log("Shanda Code SDK Pay ... FAIL", eDebugLogLevel.Default);
				}
				
				// RESULT CALLBACK
				resultCB(resultCode);
			} 
		);
	}
	
	public static void SetGameArea(string areaID)
	{
		DebugUtils.Log("SND CORE SDK - SET GAME AREA", eDebugLogLevel.Default);

		// Forwards to GamePlus only; _areaID is not changed here, so AreaID has to be set
		// separately.
		GamePlus.SetGameArea(areaID);	
	}
	
	public static void SndAd()
	{
		DebugUtils.Log("SND AD SDK - RUN", eDebugLogLevel.Default);
			
		SndPlugin.SNDAD();
	}
	
	public static void RunEvent(string sessionID)
	{
		// int.Parse(_areaID) in the call below throws if the area id is not numeric; the event URL
		// comes from DataManager's environment settings.
		DebugUtils.Log("SND EVENT SDK - RUN", eDebugLogLevel.Default);
		DebugUtils.Log("#### url : " + DataManager.environment.event_sdk_url, eDebugLogLevel.Default);
		DebugUtils.Log("#### gameid : " + _sndGameID, eDebugLogLevel.Default);
		DebugUtils.Log("#### _areaID : " + _areaID, eDebugLogLevel.Default);
		DebugUtils.Log("#### sseingID : " + sessionID, eDebugLogLevel.Default);
		
		//Call OpenAct on Unity3D
		com.snda.sysdev.ActSDKUnity.openAct(
			DataManager.environment.event_sdk_url,
			_sndGameID, int.Parse(_areaID), sessionID, "{}");
	}
	
	/// <summary>
	/// Created when this class's static fields initialize and shared by every GetPushID call.
	/// </summary>
	static AndroidJavaClass cls_CompassActivity_push = new AndroidJavaClass ("com.sdg.android.gt.sdk.push.GTPushConfig");
	public static string GetPushID()
	{
		DebugUtils.Log("SDN PUSH - RUN", eDebugLogLevel.Default);
		string pushID	=	string.Empty;
		// The using blocks release the Java references for UnityPlayer and the activity; init runs
		// again before each getPushId call.
		using (AndroidJavaClass cls_cp = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using (AndroidJavaObject obj_Activity = cls_cp.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				cls_CompassActivity_push.CallStatic("init", obj_Activity, _sndGameID );
				pushID = cls_CompassActivity_push.CallStatic<string>("getPushId",obj_Activity);
				
				DebugUtils.Log("##### Push ID : " + pushID, eDebugLogLevel.Default);
			}
		}
		return pushID;
	}
	
	//-----------------Update-------------------
	public static void CheckNetworkStatus(System.Action<bool> resultCB){
		DebugUtils.Log("SND UPDATE SDK - CHECK STATUS", eDebugLogLevel.Default);
		// Only 0 counts as offline; any other value, e.g. 2, reports true.
		int result = glupgrade.checkNetworkStatus();
		DebugUtils.Log("SND Network Statue - "+result, eDebugLogLevel.Default);
		if(result == 0){
			resultCB(false);
			return;
		}
		resultCB(true);
	}
	
	public static void InitUpgrade(System.Action<int> resultCB){
		DebugUtils.Log("SND UPDATE SDK - INITUPGRADE", eDebugLogLevel.Default);
		
		// InitUpgrade is called once; the logged value is the one passed on.
		int result = glupgrade.InitUpgrade();
		DebugUtils.Log("SND InitUpgrade - "+result, eDebugLogLevel.Default);
		resultCB(result);
	}
	
	public static void StartUpgrade(){
		DebugUtils.Log("SND UPDATE SDK - STARTUPGRADE", eDebugLogLevel.Default);
		
		// Gives no result; progress and outcome are not reported through this wrapper.
		glupgrade.startUpdate();
	}
	
	public static void StopUpgrade(){
		DebugUtils.Log("SND UPDATE SDK - STOPUPGRADE", eDebugLogLevel.Default);
		
		glupgrade.stopUpdate();
	}
}
