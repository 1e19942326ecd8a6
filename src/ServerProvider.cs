/*
 * Talks to the game server, content host and platform endpoints from Unity coroutines, each
 * reporting its outcome through a callback as decoded JSON or a result code. login stores the
 * content, file-list and checksum URLs that the download, file-list and day-check coroutines read
 * later, and checkLogin stores the session and last login time that isNeedReLogin compares by day.
 * Bundle downloads take two steps: requestDownloadBundle registers an entry under an integer
 * handle, and downloadFile2 fetches it, checks its SHA1 against the master file list and writes it
 * to disk. callAPI runs CheckMaster on every response, so changed master versions are refetched
 * before the caller sees the answer.
 */
#define DISP_DEBUG_LOG

using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Text.RegularExpressions;
using Ionic.Zlib;
using MiniJSON;

public class ServerProvider : MonoBehaviour
{
	/// <summary>
	/// Never assigned anywhere else, so it holds null for the lifetime of the instance.
	/// </summary>
	readonly string strMockURL;
	/// <summary>
	/// Set only by login from the "ctroot" key; null until then, and every bundle, tutorial and
	/// plain file download is resolved against it.
	/// </summary>
	string strContentsRoot;
	/// <summary>
	/// Set by login from "cdn_files_json"; getDeliverList requests this URL as is, with an empty
	/// path.
	/// </summary>
	string strFilesPathRoot;     //Deliverablerlist取得用パスの入るルートURL
	/// <summary>
	/// Set by login from "cdn_sum_json"; checkDayProceed requests it to compare the master file
	/// hash.
	/// </summary>
	string strSumPathRoot;       //MDhash取得用パスの入るルートURL
	/// <summary>
	/// Server time captured in CheckLoginInfo; isNeedReLogin turns it into a day number to detect a
	/// day change.
	/// </summary>
	int _lastLoginTime;
	/// <summary>
	/// Static, so download handles keep increasing across instances of this component.
	/// </summary>
	static int counter = 0;
	/// <summary>
	/// Entries registered by requestDownloadBundle and removed by releaseDownload2; the list exists
	/// only after Awake has run.
	/// </summary>
	List<DownloadInfo> DownloadList;
	/// <summary>
	/// Count of running getDeliverList calls; a second caller waits while it is above zero.
	/// </summary>
	int reentFlag;
	/// <summary>
	/// Raised by CheckMaster when character, episode or quest masters were refreshed; callAPI
	/// resets it before CheckMaster and then reads it.
	/// </summary>
	bool _needQuestUpdate;
	/// <summary>
	/// Appended to every game-server command path built here, so it must be empty or a valid path
	/// suffix.
	/// </summary>
	public string Xdebug = string.Empty;

	/// <summary>
	/// True from the start of login until its response has been processed, just before the callback
	/// runs.
	/// </summary>
	public static bool onLogin = false;

	public ServerProvider ()
	{
		strContentsRoot = null;
		strMockURL = null;

		// Marks the session as unusable until login clears it and checkLogin fills in a real
		// session.
		DataManager.session.sid = "INVALID";
	}
	
	void Awake()
	{
		DownloadList = new List<DownloadInfo> ();
	}

	/// <summary>
	/// Never returns a raw failure: network errors, exceptions and text that does not deserialize
	/// are all turned into a dictionary whose "res" is ERR_UNKNOWN, so callers can always read
	/// "res".
	/// </summary>
	public static object getJsonData (WebClient wc)
	{
		object data = null;

		try {
			if (wc.error != null) {
				throw new Exception ("Unity WWW Error:" + wc.error);
			}

			// recv result json  
			DebugUtils.Log (
				"Received JsonData:\n" 
				+ wc.text, eDebugLogLevel.Web);
		
			data = Json.Deserialize (wc.text);
		
			// decode error ?  
			if (data == null) {
				// Json.Deserialize gives null for text it cannot parse; the substitute object
				// keeps the same shape as a server reply.
				data = Json.Deserialize (
					" { \"res\" : " + 
					(int)DP_RESULT.ERR_UNKNOWN + "} ");
			}
		} catch (System.Exception e) {
			// 何らかの原因（NETERROR,JsonPasrseError）でデータが取得できないときには
			// 直接 DP_RESULT.ERR_UNKNOWN を返すことになる。
			DebugUtils.LogError ("Webclient Exception >> RequestURL:"+wc.url+"\n" + e.ToString());
			data = Json.Deserialize (
				" { \"res\" : " + 
				(int)DP_RESULT.ERR_UNKNOWN + "} ");
		}

		return data;
	}

	public string ServerHost { get; set; }
	public string SSLServerHost { get; set; }
	public int APIVer { get; set; }
	public string ServerDomain
	{
		get
		{
			Regex reUrl = new Regex(@"http://([^:^/]*)", RegexOptions.IgnoreCase);	// URLのドメイン部分を取り出す
			Match mchUrl = reUrl.Match(ServerHost);
			string strDomain = string.Empty;
			if(mchUrl.Success) {
				strDomain = mchUrl.Groups[1].Value;
			}
			return strDomain;
		}
	}

	/// <summary>
	/// ユーザー端末情報をセットアップ
	/// 基本的に一回だけ呼ばれる
	/// </summary>
	/// <returns></returns>
	public string CreateDeviceInfo()
	{
		// Builds {"App":{...},"Device":{...}}, where the two inner dictionaries are filled after
		// being attached, so later assignments still appear in the serialized result.
		Dictionary<string, object> dicDevice = new Dictionary<string, object>();
		Dictionary<string, object> dicInfoApp = new Dictionary<string, object>();
		Dictionary<string, object> dicInfoDevice = new Dictionary<string, object>();
		dicDevice["App"] = dicInfoApp;
		dicInfoApp["Ver"] = AppInit.appVersion;
		// The revision key is added only when the plugin reports one, so the server may get an App
		// object without it.
		if(NativePlugin.GetSVNResivison() != null) {
			dicInfoApp["Rev"] = NativePlugin.GetSVNResivison();
		}
		dicInfoApp["TM"] = DataManager.getUnixTime().ToString();
		dicDevice["Device"] = dicInfoDevice;
		dicInfoDevice["DeviceModel"] = SystemInfo.deviceModel;
		dicInfoDevice["Processor"] = SystemInfo.processorType;
		dicInfoDevice["Graphics"] = SystemInfo.graphicsDeviceName;
		dicInfoDevice["OSVer"] = SystemInfo.operatingSystem;
		dicInfoDevice["UUID"] = Snd_Core_Plugin.UserID;
		dicInfoDevice["Ticket"] = Snd_Core_Plugin.Ticket;
		// The market enum is sent as its decimal integer text.
		dicInfoDevice["Market"] = ((int)MarketInfo.market_talrorix).ToString("d");
		dicInfoDevice["RAM"] = SystemInfo.systemMemorySize;
		dicInfoDevice["VRAM"] = SystemInfo.graphicsMemorySize;
		// プッシュ用の固有ID
		string regid = Snd_Core_Plugin.GetPushID();
		// OSの選択
		dicInfoDevice["OS"] = "2";
		// The push registration id is sent under "Token" next to a fixed OS code of "2".
		dicInfoDevice["Token"] = regid;
		
		DebugUtils.Log("==============================SendRegistrationId:" + regid, eDebugLogLevel.Default);
		
		return Json.Serialize(dicDevice);
	}

	/// <summary>
	/// Prefix placed before bundle and tutorial paths relative to the content root; downloadFile
	/// does not use it.
	/// </summary>
	private string AssetBundleRoot { get { return "Bdl_And/"; } }

	public IEnumerator getDeliverList( Action<object, string> resultCB, ErrorRetry retryMode)
	{
		// Waits frame by frame while another call is in progress, so only one file-list request is
		// outstanding at a time.
		while(reentFlag>0)
		{
			DebugUtils.LogWarning("getDeliverList: Detect Reentrant!!!!");
			yield return new WaitForEndOfFrame();
		}
		
		reentFlag++;
		// Seconds since the bundle info version; for example a server time of 1000 and bundleinfo
		// of 950 give 50, which is under 60, so unless a file-list update is flagged the call
		// reports ERR_API_NOT_MODIFIED without a request.
		int diff = DataManager.getServerTime() - DataManager.gameinfo.version.bundleinfo;
		if(diff < 60 && !DataManager.file.needFilelistUpdate)
		{
			// The counter must be lowered on this early exit as well, or every later caller would
			// wait forever.
			reentFlag--;
			object jsonResult = Json.Deserialize (" { \"res\" : " + (int)DP_RESULT.ERR_API_NOT_MODIFIED + "} ");
			resultCB( jsonResult, string.Empty );	
			yield break;
		}
		
		using( WebClient wc = WebClient.Get( strFilesPathRoot, string.Empty, retryMode ) )
		{
			yield return StartCoroutine (wc.WaitAPIResponse(false, false));
			// Lowered as soon as the response arrives, before the result is handled, so a waiting
			// caller can proceed.
			reentFlag--;
		
			if( wc.getLastError() == DP_RESULT.OK )
			{
				// The hash is taken over the ASCII bytes of the response text and handed to the
				// caller along with the parsed JSON.
				byte[] files = Encoding.ASCII.GetBytes (wc.text);

				string dataSHA1 = CalcSHA1.CheckData(files);

				resultCB( wc.jsonData, dataSHA1 );
			}
			else
			{
				object jsonResult = Json.Deserialize (" { \"res\" : " + (int)DP_RESULT.ERR_UNKNOWN + "} ");
				resultCB( jsonResult, string.Empty );
			}
		}
	}

	public IEnumerator getTutorialFiles(Action<object> resultCB)
	{
		// バンドル配布用ベースURL
		const string strBaseTutFiles = "tutfiles.json";     //TutorialGDLファイル用のインデックスファイル公開URL。

		// No retry is used, and the callback gets whatever JSON the client holds even when the
		// request failed.
		using (WebClient wc = WebClient.Get(strContentsRoot, AssetBundleRoot + strBaseTutFiles, ErrorRetry.Never))
		{
			yield return StartCoroutine(wc.WaitAPIResponse(false, false));

			resultCB(wc.jsonData);   //Stringデータとして取得
		}
	}
	

	public IEnumerator downloadFile(Action<WebClient> resultCB, DeliverFileInfo info)	// ダウンロード用
	{
		string	filePath = info.dir + "/" + info.path;
		// Uses the file's dir/path directly under the content root, without the bundle prefix; the
		// caller receives the client itself and reads its bytes and error state.
		WebClient wc = WebClient.Get( strContentsRoot, filePath, ErrorRetry.Infinite );
		yield return StartCoroutine(wc.Download());
		resultCB(wc);
	}

	static uint rotL(uint val, int rot)
	{
		// Rotates left by rot bits; rotL(0x80000001, 1) is 0x00000003. With rot 0 the right shift
		// by 32 becomes a shift by 0 because C# masks the count to five bits, so the value comes
		// back unchanged.
		return (val >> 32 - rot) | (val << rot);
	}
	
	public static byte[] DecodeRotData(byte[] from)
	{
		// The first byte holds how many bytes the last block carries, with 0 meaning a full block.
		int mod = from[0];
		// Drops the four-byte header and the unused tail of the last block: a 12-byte input with
		// mod 2 gives 12 - (8 - 2) = 6 output bytes, and with mod 0 gives 12 - 4 = 8.
		int remain = from.Length - (sizeof(uint) + 4 - (mod != 0?mod :4 ));
		byte[] dst_buf = new byte[remain];
		
		DecodeRotData_CS(dst_buf, dst_buf.Length, from);
		
		return dst_buf;
	}
	
	static void DecodeRotData_CS(byte[] dst_buf, int dst_size, byte[] from_buf)
	{
		// Header bytes: last-block size, starting rotation and rotation modulus; the fourth byte
		// is skipped because fp moves past it before the first read.
		int mod = from_buf[0];
		int rot = from_buf[1];
		int cnt = from_buf[2];
		byte[] bt = new byte[4];
		
		int fp = 0;	// Source file pointer
		int np = 0;	// New file pointer

		// For 6 output bytes loop is 1 and mod 2, so blocks 0 and 1 are read and the second writes
		// 2 bytes; for 8 bytes with mod 0, loop drops from 2 to 1 and mod becomes 4, giving two
		// full blocks.
		int loop = dst_size / 4;
		if(mod == 0) {
			loop--;
			mod = 4;
		}
		
		for(int i=0; i<=loop; i++) {
			// Moved before reading, so the first block starts at offset 4, right after the header.
			fp += 4;
			
			// Convert BigEndian to LiteEndian
			bt[0] = from_buf[fp+3];
			bt[1] = from_buf[fp+2];
			bt[2] = from_buf[fp+1];
			bt[3] = from_buf[fp+0];
			uint val = BitConverter.ToUInt32(bt, 0);
			// 鍵ローテーション
			uint dec_val = rotL(val, (rot + i) % cnt);
			// Convert LitteEndian to BigEndian
			byte[] arry = BitConverter.GetBytes(dec_val);
			// Only the final block may be partial; writing arry[size-1-j] emits the bytes from
			// most to least significant, so a partial block keeps the low-order bytes of the
			// value.
			int size = (i == loop) ? mod : 4;
			for(int j=0; j<size; j++) {
				dst_buf[np] = arry[size-1-j];
				np++;
			}
		}
	}
	
	public static bool DecodeXorData(ref byte[] from)
	{
		bool result = DecodeXorData_CS(ref from);
		
		return result;
	}
	
	static bool DecodeXorData_CS(ref byte[] from)
	{
		// key placeholder
		byte[] key = {0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00};

		// Only the first 256 bytes at most are transformed; the rest of the data is left as it is.
		int check_dist	= 256;	// 255 byte間のUnityWehが存在するかをチェック

		// XOR decoding process block 
		
		int file_len = from.Length;
		int dist = (file_len < check_dist)? file_len : check_dist;
		// The key position is shifted by the length modulo the 11-byte key, so a 300-byte input
		// starts at key index 3.
		int sft = file_len % key.Length;
		for( int i = 0; i < dist; ++i ) {
			// Changes the caller's array in place, so the data stays altered even when the check
			// below fails.
			from[i] ^= key[(i+sft) % key.Length];
		}
		
		//UnityWeb チェック
		byte[] target_char = { 85,110,105,116,121,87,101,98 };	// "UnityWeb" 
		// Success means the first eight transformed bytes equal the expected header signature; any
		// mismatch returns false at once.
		for (int i = 0; i < target_char.Length; ++i) {
			if (from[i] != target_char[i])
				return false;
		}
		
		return true;
	}

	// ダウンロードのエントリエリアを作成
	public int requestDownloadBundle( DeliverFileInfo info )
	{
		DebugUtils.Log ("##### requestDownloadBundle", eDebugLogLevel.Verbose);

		// Bundles are fetched from the content root under the bundle prefix, then the folder and
		// file name.
		string	filePath = AssetBundleRoot + info.dir + "/" + info.path;
		
		// ダウンロードエントリリストに登録
		DownloadInfo di = new DownloadInfo();
		di.info = info;
		// The client is created here but no request is awaited until downloadFile2 runs for this
		// handle.
		di.www = WebClient.Get( strContentsRoot, filePath, ErrorRetry.Infinite );

		// Handles wrap after 0xFFFFFF back to 0, so a very old handle number can in time be issued
		// again.
		di.index = (++counter) & 0xFFFFFF; // 24bitマスク
		DownloadList.Add(di);
		
		// ハンドル返却
		return di.index;
	}

	// リストから指定したインデックスのエントリを探す
	public DownloadInfo getDownloadInfo( int handle )
	{
		// Returns the first entry with that handle, or null when it was never registered or has
		// been released.
		foreach( DownloadInfo di in DownloadList )
		{
			if( di.index == handle )
			{
				return di;
			}
		}
		return null;
	}

	public void releaseDownload2( int handle )
	{
		foreach (DownloadInfo di in DownloadList)
		{
			if( di.index == handle )
			{
				// Returning right after Remove matters: continuing the foreach over a changed List
				// would throw.
				DownloadList.Remove(di);
				return;
			}
		}
	}

	/// <summary>
	/// Needs a handle from requestDownloadBundle; an unknown handle is reported as ERR_ARG_MISMATCH
	/// without any request.
	/// </summary>
	public IEnumerator downloadFile2( Action<DP_RESULT> resultCB, int handle )	// ダウンロード用
	{
		DebugUtils.Log ("##### downloadFile2", eDebugLogLevel.Verbose);

		DP_RESULT res = DP_RESULT.OK;
		DownloadInfo di = getDownloadInfo(handle);
		if( di == null )
		{
			DebugUtils.LogWarning("[ReqDown]Download Info not Found");
			res = DP_RESULT.ERR_ARG_MISMATCH;
			resultCB(res);
			yield break;
		}
		
		// 通信待ち
		yield return StartCoroutine(di.www.Download());
		if( di.www.getLastError() != DP_RESULT.OK )
		{
			res = di.www.getLastError();
		}
		else
		{
			byte[]	data = di.www.bytes;
			// 完了したのでファイルに書き込む
			string	dir = FileLoader.GetDocumentsPath() + "/Bundle" + "/"  + di.info.dir;

			//引数にdata入れてるのは可変長のハッシュ値のためなので、とりあえずSHA1のみ。
			string dataSHA1 = CalcSHA1.CheckData(data);

			//folder name
			//path:file name
			//hash:sha1 
			SHA1COMP comp = DataManager.file.checkSHA1 (di.info.dir, di.info.path, dataSHA1);

			//folderName、fileName、dataSHA1
			res = DP_RESULT.ERR_WRONG_FILEHASH;
			// On a mismatch the master file list is fetched again and the hash checked once more;
			// the file is saved only if it now matches.
			if (comp == SHA1COMP.SUM_ERROR) 
			{
				bool refreshing = true;

				DataManager.accessor.getMasterFileList(
					(ret) => {
						if (DataManager.file.checkSHA1 (di.info.dir, di.info.path, dataSHA1) == SHA1COMP.SUM_OK) {
							// Runs inside the callback, which assigns the captured res that the
							// coroutine reports after the wait loop.
							res = saveFile (dir, di.info.path, data);
						}
						
						refreshing = false;
					}, ErrorRetry.Infinite
				);

				//ファイルリスト更新待ち
				while (refreshing) {
					yield return null;
				}
			}

			// Uses the first comparison only, so a file that needed a refresh is not saved a
			// second time here; files missing from the list are saved without a hash match.
			if (comp == SHA1COMP.SUM_OK || comp == SHA1COMP.NOT_INLIST) 
			{
				res = saveFile (dir, di.info.path, data);
			}
		}

		resultCB(res);
	}

	DP_RESULT saveFile(string dir, string path, byte[] data)
	{
		DP_RESULT res = DP_RESULT.OK;
		
		try {
			// Any failure to create the folder or write the file is reported as
			// ERR_STORAGE_SHORTAGE, whatever its real cause.
			if (Directory.Exists(dir) == false) {
				DebugUtils.Log(
					"*** Expected directrory not found.  >> Create : " 
					+ dir, eDebugLogLevel.Default
				);
				Directory.CreateDirectory(dir);
			}

			File.WriteAllBytes( dir + "/" + path, data);
		}
		catch( System.Exception e )
		{
			DebugUtils.LogError("FileWriteError: " + e.Message);
			res = DP_RESULT.ERR_STORAGE_SHORTAGE;
		}
		
		return res;
	}

	public IEnumerator login(Action<object> resultCB, bool processError = true) 
	{
		// Clears the session id before the request is sent.
		DataManager.session.sid = string.Empty;
		onLogin = true;

		//ログイン処理(ここでstrContentsRootの値が与えられる)
		string devinfo = CreateDeviceInfo();
		// POST用にHTTPheaderを作る
		WWWForm form = new WWWForm();
		form.AddField("param", devinfo);
		
		DebugUtils.Log("Login Param prepared.", eDebugLogLevel.Web);
		
		// The device info goes as the "param" form field to the SSL host, with infinite retry and
		// the final true flag set.
		using (WebClient wc = WebClient.Post(SSLServerHost, "/session/login", form, ErrorRetry.Infinite, true))
		{
			yield return StartCoroutine(wc.WaitAPIResponse(processError, true));

			Dictionary<string, object> result = wc.jsonData as Dictionary<string, object>;
			// A reply carrying "login" is marked OK here, so checkLogin will accept it and store
			// the session.
			if (result.ContainsKey("login")) {
				result["res"] = (int)DP_RESULT.OK;
			}
			
			// These URLs are stored only when present; otherwise earlier values remain.
			if (result.ContainsKey("ctroot")) {
				strContentsRoot = (string)result["ctroot"]; 
			}
			
			if (result.ContainsKey("cdn_files_json")) {
				strFilesPathRoot = (string)result["cdn_files_json"];
				DebugUtils.Log("##### strFilesPathRoot : " + strFilesPathRoot, eDebugLogLevel.Verbose);
			}
			if (result.ContainsKey("cdn_sum_json")) {
				strSumPathRoot = (string)result["cdn_sum_json"];
				DebugUtils.Log("##### strSumPath : " + strSumPathRoot, eDebugLogLevel.Verbose);
			}
			if (result.ContainsKey("mVer")) 
			{
				// A new VersionInfo replaces the old one, so fields missing from "mVer" are reset
				// to their defaults.
				DataManager.gameinfo.version = new VersionInfo();
				Json.ToObject( DataManager.gameinfo.version, result["mVer"]);
			}
			if (result.ContainsKey("environment"))
			{
				Json.ToObject( DataManager.environment, result["environment"]);
			}
			// Cleared before the callback so the callback sees login as finished.
			onLogin = false;
			resultCB(result);
		}
	}

	//ログイン情報を処理してDataManager.sessionに詰める処理
	private void CheckLoginInfo(Dictionary<string, object> result)
	{
		// The "login" object fills the shared session; the server time it carries resets the local
		// clock offset.
		Json.ToObject( DataManager.session, result["login"]);
		
		DebugUtils.Log ("##### UserID : " + DataManager.session.uid, eDebugLogLevel.Verbose);
		
		int diff = DataManager.setServerTime(DataManager.session.svrtime);
		// Read after setServerTime, so the stored time is the server's clock at login.
		_lastLoginTime = DataManager.getServerTime();
		DebugUtils.Log("ServerTime Diff " + diff + " sec.", eDebugLogLevel.Default);
		// もしログインボーナスもらっていたら表示する文章を抜き出す
		if(DataManager.session.login_bonus != null) {
			// When the bonus text matches, group 1 becomes the bonus message and group 3 the text
			// about later days; with no match the later-day text is cleared and the message is
			// left as it came.
			Regex reBonus = new Regex(@"(.*到手！(\[-\])?)\n+(再连续.*)、", RegexOptions.Singleline);	// ログインボーナスを受け取った表示
			Match mchBonus = reBonus.Match(DataManager.session.login_bonus);
			if( mchBonus.Success ) {
				DataManager.session.login_bonus = mchBonus.Groups[1].Value.ToString();
				DataManager.session.day_to_bonus = mchBonus.Groups[3].Value.ToString();	//再连续登录１天［联盟积分×４＆EM×４０］到手、（のこり３日）		
			}	
			else
				DataManager.session.day_to_bonus = null;
		}
	}

	//Masterのハッシュ値チェック
	//今json値のリスト読み込んでるのでここでやるのは重いかな・・・
	public IEnumerator checkDayProceed(Action<object> resultCB)
	{
		// Returns ERR_NETWORK_OFFLINE to the caller without touching the server.
		if( !NativePlugin.IsConnectNetwork() )
		{
			object jsonResult = Json.Deserialize (" { \"res\" : " + (int)DP_RESULT.ERR_NETWORK_OFFLINE + "} ");
			resultCB( jsonResult );
			yield break;
		}

		using(WebClient wc = WebClient.Get(strSumPathRoot, string.Empty, ErrorRetry.Never)) 
		{
			yield return StartCoroutine(wc.WaitAPIResponse(false, false));
			Dictionary<string, object> result = wc.jsonData as Dictionary<string, object>;

			if (result.ContainsKey("files"))
			{
				bool bWait = true;

				string filesHash = result["files"].ToString();
				
				// When the hash check reports true the master file list is fetched again, and the
				// coroutine waits for its callback before checking the day.
				if(DataManager.file.checkServerHash(filesHash)) //Hash値不一致だったら落とす
				{
					DataManager.accessor.getMasterFileList(
						(ret) => { bWait = false; }, ErrorRetry.Never
					);

					while (bWait)
					{
						yield return new WaitForSeconds(0);
					}
				}
			}
		}

		// Without a day change the caller gets ERR_API_NOT_MODIFIED.
		bool isLoginDone    = false;
		DP_RESULT res       = DP_RESULT.ERR_API_NOT_MODIFIED;
		bool  isNeedLogin = isNeedReLogin();

		//ログインが必要な場合
		if (isNeedLogin)
		{

			// A new platform ticket is obtained first; only with an OK ticket is login started,
			// and its reply goes through checkLogin so the session and login time are refreshed.
			Snd_Core_Plugin.GetTicket (
				(ret) => 
				{

					if (ret == DP_RESULT.OK)
					{					
						StartCoroutine (login((loginData) =>
						                      {
							res = checkLogin (loginData);
							isLoginDone = true;
						}, true));
					}
					else
					{
						res = ret;
						isLoginDone = true;
					}
				}, Snd_Core_Plugin.GameID, Snd_Core_Plugin.AreaID);


			//loginComplete待ち
			while(!isLoginDone)
			{
				// The ticket and login callbacks both end by setting isLoginDone, so this loop
				// exits on success and on failure.
				yield return null; //ログイン終ってない場合は待つ
			}
			
			if (res != DP_RESULT.OK)
			{
				object jsonResult = Json.Deserialize (" { \"res\" : " + (int)res + "} ");
				resultCB (jsonResult);
				yield break;
			}
			
			//Master取得
			if (!DataManager.MasterDataVersionValid)
			{
				res = DP_RESULT.ERR_MASTER_NEEDUPDATE;
				object jsonResult = Json.Deserialize (" { \"res\" : " + (int)res + "} ");
				resultCB (jsonResult);
				yield break;
			}

			//データ検証
			using (WebClient wc = WebClient.Post (ServerHost, "/user/part_data" + Xdebug, null, ErrorRetry.Infinite, true)) 
			{
				yield return StartCoroutine (wc.WaitAPIResponse(true, true));

				Dictionary<string, object> result = wc.jsonData as Dictionary<string, object>;
				resultCB (result);
			}
		}
		else
		{
			object jsonResult = Json.Deserialize (" { \"res\" : " + (int)res + "} ");
			resultCB (jsonResult);
		}
	}
	
	public IEnumerator reLogin()
	{
		//初期ログイン
		bool isLoginDone = false;
		// checkLogin stores the session but its result is not checked, so the full data request
		// below runs even when login failed.
		StartCoroutine(login((loginData) =>
		                     {
			checkLogin(loginData);
			isLoginDone = true;
		},
		                     true));

		//loginComplete待ち
		while (true)
		{
			if (isLoginDone)
			{
				// Once login is done the full user data is fetched, pushed into the caches, and
				// the coroutine leaves the loop through break.
				using (WebClient wc = WebClient.Post(ServerHost, "/user/all_data" + Xdebug, null, ErrorRetry.Infinite, true)) 
				{
					yield return StartCoroutine(wc.WaitAPIResponse(true, true));

					Dictionary<string, object> result = wc.jsonData as Dictionary<string, object>;
					DataManager.accessor.dispatchServerData(result);
					DataManager.quest.clearNewChampaignQuestList();
					break;
				}
			}
			yield return null; //ログイン終ってない場合は待つ
		}
	}

	public DP_RESULT checkLogin (object data)
	{
		Dictionary<string, object> result = data as Dictionary<string, object>;
		DP_RESULT res = DP_RESULT.ERR_UNKNOWN;
		// A reply without "res" counts as ERR_UNKNOWN, and nothing is stored or dispatched.
		if (result.ContainsKey ("res")) {
			res = (DP_RESULT)(int)result ["res"];
		} else {
			DebugUtils.Log ("未找到DataAccessor.getAPIResult [res]参数", eDebugLogLevel.Web);
		}
		
		if (res == DP_RESULT.OK) 
		{
			//UserInfoの保存
			if (result.ContainsKey ("login")) {
				// Only replies with a "login" object update the session and the last login time.
				CheckLoginInfo (result);
			}

			// サーバキャッシュデータのアップデート
			DataManager.accessor.dispatchServerData (result);
		}

		return res;
	}

	private bool isValidSession(object data)
	{
		Dictionary<string, object> result = data as Dictionary<string, object>;
		// A reply without "res" counts as invalid; every result code other than
		// ERR_API_INVALID_SESSION, including other errors, counts as valid.
		if (!result.ContainsKey ("res")) {

			return false;
		}
		
		DP_RESULT res = (DP_RESULT)(int)result ["res"];
		
		if (res == DP_RESULT.ERR_API_INVALID_SESSION) {
			return false;
		} else {
			return true;
		}
	}

	public bool isNeedReLogin()
	{
		// 最終ログイン時間
		// 日替わりの基点（GMT+9:00）をUNIX時間で表す
		const int JTIME_NEXT_DAY_POINT = 60*60 * 9; /* GMT+9   ０時オフセット */
		// 日単位
		const int SEC_IN_DAY = 60 * 60 * 24;
		

		//20130823 サーバから送られる時間をGMT+9時間に設定している
		//日替わりチェックは、（チェック時刻のUNIX時間+9時間補正）/ 1日 で日数に変換して比較する。
		int svrOffsetTime = DataManager.session.offset_sec;

		//ログイン時刻を日替わり情報に変換
		//ログインの時刻が可変になっても対応できる。
		int lastLoginDayInfo = (_lastLoginTime + JTIME_NEXT_DAY_POINT - svrOffsetTime) / SEC_IN_DAY;

		//現在時刻を日替わり情報に変換
		int nowLoginDayInfo = (DataManager.getServerTime() + JTIME_NEXT_DAY_POINT - svrOffsetTime) / SEC_IN_DAY;

		//二つを比べて差が無ければ何もしない 一致しなければログインする。
		return (nowLoginDayInfo > lastLoginDayInfo);
	}
	
	/// <summary>
	/// Applies master version info from a reply: resets the server clock if a time is given, then
	/// refreshes each master whose local version differs, one after another.
	/// </summary>
	private IEnumerator CheckMaster (object data)
	{
		Dictionary<string, object> ret = data as Dictionary<string, object>;

		//maser取得処理
		if (ret.ContainsKey ("mVer")) {
			DataManager.gameinfo.version = new VersionInfo ();
			Json.ToObject (DataManager.gameinfo.version, ret ["mVer"]);

			if (DataManager.gameinfo.version.servertime != 0) {
				int diff = DataManager.setServerTime (DataManager.gameinfo.version.servertime);
				DebugUtils.Log ("ServerTime Diff " + diff + " sec.", eDebugLogLevel.Verbose);
			}

			Thread worker = null;
			DP_RESULT result = DP_RESULT.OK;

			//modult取得
			if (DataManager.GetLocalMasterVersion ("charainfo") != DataManager.gameinfo.version.charainfo) {
				DebugUtils.Log ("*** Updating CharaInfo ***", eDebugLogLevel.Default);
				DataManager.accessor.getMasterCharaInfo ((res, wk) => {
					worker = wk;
					result = res;
				});

				// The callback hands back a worker thread later, so the wait covers both the time
				// before the worker is known and the time it is running.
				while (worker == null || worker.IsAlive) {
					yield return null;
				}

				// A new character master forces the quest master to reload and tells callAPI to
				// fetch quest-related user data.
				_needQuestUpdate = true;
				worker = null;
			}

			if (DataManager.GetLocalMasterVersion ("episodeinfo") != DataManager.gameinfo.version.episodeinfo) {
				DebugUtils.Log ("*** Updating EpisodeInfo ***", eDebugLogLevel.Default);
				DataManager.accessor.getMasterEpisodeData ((res, wk) => {
					worker = wk;
					result = res;
				});

				while (worker == null || worker.IsAlive) {
					yield return null;
				}

				_needQuestUpdate = true;
				worker = null;
			}

			// Checked after the character and episode steps so their flag can force this reload
			// even when the quest version matches.
			if (_needQuestUpdate || DataManager.GetLocalMasterVersion ("questdigest") != DataManager.gameinfo.version.questdigest) {
				DebugUtils.Log ("*** Updating QuestDigest ***", eDebugLogLevel.Default);
				DataManager.accessor.getMasterQuestData ((res, wk) => {
					worker = wk;
					result = res;
				});

				while (worker == null || worker.IsAlive) {
					yield return null;
				}

				_needQuestUpdate = true;
				worker = null;
			}

			if (DataManager.GetLocalMasterVersion ("weaponlist") != DataManager.gameinfo.version.weaponlist) {
				DebugUtils.Log ("*** Updating WeaponInfo ***", eDebugLogLevel.Default);
				DataManager.accessor.getMasterWeaponList ((res, wk) => {
					worker = wk;
					result = res;
				});

				while (worker == null || worker.IsAlive) {
					yield return null;
				}

				worker = null;
			}

			if (DataManager.GetLocalMasterVersion ("skilllist") != DataManager.gameinfo.version.skilllist) {
				DebugUtils.Log ("*** Updating SkillList ***", eDebugLogLevel.Default);
				DataManager.accessor.getMasterSkillList ((res, wk) => {
					worker = wk;
					result = res;
				});

				while (worker == null || worker.IsAlive) {
					yield return null;
				}

				// Skill parameters are rebuilt from the new list only when the skill manager
				// exists.
				if (DataManager.skill != null) {
					DataManager.skill.initSkillParameter ();
				}

				worker = null;

			}

			if (DataManager.GetLocalMasterVersion ("itemlist") != DataManager.gameinfo.version.itemlist) {
				DebugUtils.Log ("*** Updating ItemList ***", eDebugLogLevel.Default);
				DataManager.accessor.getMasterItemList ((res, wk) => {
					worker = wk;
					result = res;
				});
				while (worker == null || worker.IsAlive) {
					yield return null;
				}

				worker = null; 

			}

		}
	}
	
	public IEnumerator callAPI(string strCommand, Action<object> resultCB, WWWForm form, ErrorRetry mode, 
							   string CustomError = null, bool useAESCryptography = false)
	{
		// Every game API call goes to the plain host with the debug suffix appended and the
		// caller's retry mode and encryption flag.
		using(WebClient wc = WebClient.Post( ServerHost, strCommand + Xdebug, form, mode, useAESCryptography)) 
		{
			wc.SetCustomErrorMessage(CustomError);
			yield return StartCoroutine(wc.WaitAPIResponse(true, true));
			
			// Reset before CheckMaster, so only master updates caused by this reply trigger the
			// follow-up request.
			_needQuestUpdate = false;
			yield return StartCoroutine(CheckMaster(wc.jsonData));

			if (_needQuestUpdate) {
				// When quest-related masters changed, partial user data is fetched without retry
				// and dispatched before the caller gets the original reply.
				using (WebClient wc2 = WebClient.Post (ServerHost, "/user/half_data" + Xdebug, null, ErrorRetry.Never, true)) {		
					yield return StartCoroutine (wc2.WaitAPIResponse(false, true));
					Dictionary<string, object> result = wc2.jsonData as Dictionary<string, object>;
				
					DataManager.accessor.dispatchServerData (result);
					DataManager.quest.clearNewChampaignQuestList ();
				}
			}
			resultCB(wc.jsonData);
		}
	}

	public IEnumerator callAPIErrorIgnore( string strCommand, Action<object> resultCB)
	{
		// No retry, no encryption, and errors are not processed, so the caller gets whatever JSON
		// the client holds.
		using(WebClient wc = WebClient.Post( ServerHost, strCommand + Xdebug, null, ErrorRetry.Never, false)) 
		{
			yield return StartCoroutine(wc.WaitAPIResponse(false, true));	// process Error しない
			resultCB(wc.jsonData);
		}
	}

	public IEnumerator stonePurchase(Action<object> resultCB, bool isAndroid, string transactionID, string receipt, string signature)
	{
		// The platform selects both the endpoint and the fields: Android sends the purchase data
		// and signature, iOS the transaction id and receipt.
		string filePath = isAndroid ? "/purchase/android" : "/purchase/ios";

		// form setting
		WWWForm form = new WWWForm();

		//android
		if (isAndroid) {
			form.AddField ("data", receipt);
			form.AddField ("sig", signature);
		} 
		//ios
		else {
			form.AddField ("tid", transactionID);
			form.AddField ("receipt", receipt);
		}

		using(WebClient wc = WebClient.Post ( SSLServerHost, filePath, form, ErrorRetry.Infinite, true))
		{
			yield return StartCoroutine(wc.WaitAPIResponse(true, true));
			resultCB(wc.jsonData);
		}
	}

	public IEnumerator transPassword(Action<object> resultCB, string passwd)
	{
		string filePath = "/user/set_password";
		
		// form setting
		WWWForm form = new WWWForm();
		
		// The password goes to the SSL host with encryption on.
		form.AddField ("pass", passwd);
		
		using(WebClient wc = WebClient.Post ( SSLServerHost, filePath, form, ErrorRetry.Infinite, true))
		{
			yield return StartCoroutine(wc.WaitAPIResponse(true, true));
			resultCB(wc.jsonData);
		}
	}

	public IEnumerator transAccount(Action<object> resultCB, string transferID, string passwd)
	{
		string filePath = "/user/takeover";
		
		// form setting
		WWWForm form = new WWWForm();
		
		form.AddField ("uuid", DataManager.GetUUID());
		form.AddField ("account", transferID);
		form.AddField ("pass", passwd);
		
		// Unlike the other account calls, this takeover request is sent with encryption off.
		using(WebClient wc = WebClient.Post ( SSLServerHost, filePath, form, ErrorRetry.Infinite, false))
		{
			yield return StartCoroutine(wc.WaitAPIResponse(true, true));
			resultCB(wc.jsonData);
		}
	}

	public IEnumerator checkStoneItem(Action<object> resultCB) { yield return null; }

	/// <summary>マスタデータ取得
	/// マスタデータを取得する（ローカルに有効なデータがあればそれを返す）
	/// </summary>
	/// <returns>マスターが更新されているかどうか</returns>
	/// <param name="resultCB">Result CB.引数はマスタのJSONデータ</param>
	/// <param name="dataName">Data name.マスタ名</param>
	/// <param name="serverVerTime">Server ver time.サーバー側のタイムスタンプ</param>
	public IEnumerator masterDataGet(Action<object> resultCB, string dataName, int serverVerTime)
	{
		// Each master is cached as gzip-compressed JSON named after the master in the documents
		// folder.
		string dataPath = FileLoader.GetDocumentsPath() + "/" + dataName + ".data";
		string loadData = string.Empty;
		object localJson = null;
		object serverJson = null;
		object retJson = null;

		int localVerTime = 0;

		DebugUtils.Log("<<<<<<<<<<< masterDataGet : " + dataPath, eDebugLogLevel.Default);

		// まずは、ローカルにキャッシュされているマスタデータをチェックする
		if (serverVerTime != 0 && File.Exists(dataPath)) 
		{
			// 解凍処理実行
			Thread thUncomp = new Thread(delegate ()
			{
				// 一度NativeのBinaryレイヤー経由で読み込み
				byte[] localGZip = NativePlugin.ReadBinary(dataPath);
				if(localGZip != null) {
					try {
						loadData = GZipStream.UncompressString(localGZip);
					} catch (System.Exception) {
						DebugUtils.LogError("ServerProvider.masterDataGet() file decode error. " + dataPath);
						loadData = string.Empty;
					}
				}
				else {
					DebugUtils.LogError("ServerProvider.masterDataGet() file load error. " + dataPath);
				}
			});
			
			// 解凍待ち
			thUncomp.Start();
			// Gives up the time slice so the new thread can start; the coroutine then polls it
			// once per frame.
			Thread.Sleep(0);
			while(thUncomp.IsAlive) {
				yield return null;
			}

			// 解凍に失敗はしないと思うが一応チェック
			if(loadData != string.Empty)
			{
				// JSONデコード実行
				Thread thJson = new Thread(delegate ()
				{
					localJson = Json.Deserialize(loadData);
				});
				
				// JSONデコード待ち
				thJson.Start();
				Thread.Sleep(0);
				while(thJson.IsAlive) {
					yield return null;
				}

				// ローカルマスターのタイムスタンプを確認
				Dictionary<string, object> data = localJson as Dictionary<string, object>;
				// Only a cached answer that succeeded counts; an error answer is fetched again.
				if(data != null && data.ContainsKey("sv") && data.ContainsKey("res") && int.Parse(data["res"].ToString()) == 0) {
					localVerTime = int.Parse(data["sv"].ToString());
				}

				// The cached JSON is returned unless the version check below replaces it.
				retJson = localJson;
			}
		}
		
		// ローカルにマスターデータがないもしくは、古くなっているときには取りに行く
		if ( (loadData == string.Empty || localVerTime != serverVerTime) )
		{
			Debug.Log ("##### [MasterData] local vs server : ");
			Debug.Log ("##### [MasterData] localVerTime : " + localVerTime);
			Debug.Log ("##### [MasterData] serverVerTime : " + serverVerTime);

			// ファイル名を作って
			string filePath = "/data/" + dataName;
			
			// webclientを呼ぼう
			Debug.Log ("##### [MasterData] ServerHost : " + ServerHost);
			using(WebClient wc = WebClient.Post(ServerHost, filePath, null, ErrorRetry.Infinite, false))
			{
				yield return StartCoroutine(wc.WaitAPIResponse(false, true));
				
				Debug.Log ("##### MasterData : " + wc.text);

				// ローカルファイルに書き込む。
				// 保存時に time を追加する
				loadData = Regex.Replace( wc.text, @"}$", ", \"sv\":" + serverVerTime + "}");
				// Compression and writing run on a worker thread; a save failure is only logged,
				// and the fetched data is still returned.
				Thread thComp = new Thread(delegate ()
				{
					try {
						byte[] localGzip = GZipStream.CompressString(loadData);
						// 一度NativeのBinaryレイヤー経由で処理する
						NativePlugin.WriteBinary(dataPath, localGzip);
					} catch (System.Exception e) {
						DebugUtils.LogError("##### Error Messge : " + e.Message);
						DebugUtils.LogError("ServerProvider.masterDataGet() file save error. " + dataPath);
					}
				});

				// 圧縮処理
				thComp.Start();
				Thread.Sleep(0);
				while(thComp.IsAlive) {
					yield return null;
				}


				// JSONデコード処理
				Thread thJson = new Thread(delegate ()
				{
					// Decodes the stamped text, so the returned object also carries "sv".
					serverJson = Json.Deserialize( loadData );
				});
				
				thJson.Start();
				Thread.Sleep(0);
				while(thJson.IsAlive) {
					yield return null;
				}

				retJson = serverJson;
			}
		}

		// The server version is recorded as local even if saving failed.
		DataManager.SetLocalMasterVersion(dataName, serverVerTime);

		DebugUtils.Assert(retJson != null, "ResultJSON is NULL!!");
		resultCB(retJson);
	}

	#region check

	public IEnumerator serviceInfo(Action<object> resultCB)
	{
		DebugUtils.Log ("#### serviceInfo", eDebugLogLevel.Verbose);
		// Asks the platform service-info endpoint for the game id, without retry, and passes its
		// JSON on unchanged.
		using (WebClient wc = WebClient.CallApi(Snd_Core_Plugin.ServiceInfoURL, Snd_Core_Plugin.GameID, ErrorRetry.Never))
		{
			// メンテナンスを取りに行く
			yield return StartCoroutine(wc.ResponseApi());			
			resultCB(wc.jsonData); 
		}
	}

	public IEnumerator worldAreaInfo (Action<object> resultCB)
	{
		Debug.Log ("#### worldAreaInfo");
		// The world-info request joins the game id and MID into a single string argument.
		using (WebClient wc = WebClient.CallApi (Snd_Core_Plugin.WorldInfoURL, Snd_Core_Plugin.GameID + Snd_Core_Plugin.MID, ErrorRetry.Never)) {
			// メンテナンスを取りに行く
			yield return StartCoroutine (wc.ResponseApi ());			
			resultCB (wc.jsonData); 
		}
	}
	#endregion

}
