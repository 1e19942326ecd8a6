/*
 * Sends GET or form POST requests through Unity's WWW, adding session cookie and device headers,
 * an optional encrypted body and a sorted parameter string as the "nature" field. The static Get,
 * Post and CallApi factories build a client, and Get and Post first append cnt and timestamp
 * parameters. A caller then runs one coroutine: Download or ResponseApi poll with a stall timeout,
 * while WaitAPIResponse runs a step machine. That step machine decompresses and decrypts on a
 * worker thread, reads the JSON "res" code and drives retry dialogs, resending through retryWWW.
 * Results are read afterwards from jsonData, getLastError and the wrapper properties.
 */
#define DISP_DEBUG_LOG

using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Ionic.Zlib;

public class WebClient : IDisposable{

	private WWW _www;
	private WWWForm _form;
	private string _decodedText;
	private string _sid;
	private byte[] _nature;
	private bool disposed = false;
	/// <summary>
	/// Copied from the ErrorRetry argument by the factories. In WaitAPIResponse a negative value
	/// means unlimited retries, 0 fails without a dialog, 1 offers retry or give up, and larger
	/// values offer only retry.
	/// </summary>
	private int _retryNum;
	/// <summary>
	/// Reset to 2 for each WaitAPIResponse run and decremented on every -2001 reply, so two waits
	/// are allowed and the third -2001 throws ReturnToTitle.
	/// </summary>
	private int _processingRetry;
	/// <summary>
	/// Set by Download and ResponseApi when the network is offline or progress stalls; getLastError
	/// reports it before any WWW error.
	/// </summary>
	private bool _bTimeout;
	private DP_RESULT _APIResult;
	private int _ErrorCode;
	private string _ErrorDesc;
	private string _ErrorMsg;
	private string _CustomErrorMsg;
	public object jsonData;


	private enum DialogChoice
	{
		WAIT = 0,
		YES,
		NO,
	}
	private enum DownloadStep
	{
		GetWWW = 0,
		TimeoutDialog,
		CheckResponse,
		CheckResponse2,
		CheckResponse3,
		CheckResponse4,
		CheckResponse5,
		ResponseErrDialog,
		WaitDialog,
		Done,
	}

	/// <summary>
	/// Seconds of accumulated frame time with unchanged progress before a request counts as
	/// stalled.
	/// </summary>
	private float TIMEOUT_TIME = 30f;
	private float PROCESSING_WAITTIME = 10f;
	private float RELOGIN_WAITTIME = 2f;
	public float progress;
	//テキストデータにしちゃう
	private System.Threading.Thread zipWorker = null;
	private System.Threading.Thread sumWorker = null;

	/// <summary>
	/// GET requests carry no headers or signature. With _form left null, retryWWW rebuilds the
	/// request as a plain GET.
	/// </summary>
	public WebClient(string host, string path)
	{
		_www = new WWW(host + path);
		_form = null;
		DebugUtils.Log( "Create WWWClient GET:"+url, eDebugLogLevel.Web);
		progress = 0f;
		_bTimeout = false;
		_decodedText = null;
	}

	/// <summary>
	/// The signature is built from the plain form before encryption. The same header set is sent
	/// with the possibly encrypted body, and the cookie sid is empty when there is no session.
	/// </summary>
	public WebClient(string host, string path, WWWForm form, bool useCryptography)
	{
		if(form == null)
		{
			form = new WWWForm();
		}
		form.AddField("nature",createSignature(path,form));
		Hashtable headers = form.headers;

		string sid = DataManager.session == null
						? string.Empty
						: DataManager.session.updateSID( _nature );
		headers["Accept-Encoding"] = "identity";
		headers["AppVersion"] = AppInit.appVersion;
		headers["Cookie"] = "sid=" + sid;
		headers["Platform"] = ApolloUtil.PlatformID;
		headers["Device"] = ApolloUtil.DeviceID;
		headers["user-agent"] = AppInit.userAgent;
		// With useCryptography, _form becomes a new form holding only enc_body, and retryWWW
		// resends exactly this data.
		_form = CheckEncryptData(form,useCryptography);
		_www = new WWW(host+path, _form.data, headers);
		DebugUtils.Log( "Create WWWClient POST:"+url, eDebugLogLevel.Web);
		progress = 0f;
		_bTimeout = false;
		_decodedText = null;
	}

	public void Dispose()
	{
		GC.SuppressFinalize(this);
		Dispose(true);
	}

	~WebClient()
	{
		Dispose(false);
	}

	/// <summary>
	/// The disposed flag turns repeated calls into no-ops. The WWW is disposed only on the explicit
	/// Dispose path, not from the finalizer.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if(disposed)
		{
			return;
		}

		disposed = true;

		if(disposing)
		{
			_www.Dispose( );
			_www = null;
		}

	}

	protected void ThrowExceptionIfDisposed()
    {
		if(disposed)
		{
			throw new ObjectDisposedException(GetType().FullName);
		}
	}

    private void InitializeDisposeFinalizePattern()
    {
		disposed = false;
	}

	#region util
	  #region Signature
	private class SignParam{
		public string key;
		public string val;
	};
	/// <summary>
	/// Orders by key, then by value, so duplicate keys still sort deterministically: "a=2&amp;a=1"
	/// becomes "a=1&amp;a=2".
	/// </summary>
	private class SignParamComp:IComparer<SignParam> {
		public int Compare(SignParam a,SignParam b) {
			if( a.key == b.key ) {
				return string.Compare(a.val,b.val);
			}
			return string.Compare(a.key,b.key);
		}
	}
    /// <summary>
    /// Joins query and post parameters, drops pairs without '=' and any timestamp pair, then sorts
    /// them. Example: path "/api?x=1&amp;timestamp=9" and post data "b=2" give the parts x=1,
    /// timestamp=9 and b=2. The timestamp pair is dropped and the array shrinks to two, so the
    /// result is "b=2&amp;x=1".
    /// </summary>
    string createSignature(string path, WWWForm form)
    {
        string[] qparams = path.Split('?');
		string query = qparams.Length > 1 ? qparams[1] : string.Empty;

		string postdata = System.Text.Encoding.ASCII.GetString(form.data);
		string[] sortstring = (query+(postdata==string.Empty? string.Empty : "&"+postdata)).Split('&');
		if( sortstring.Length <= 0 ){
			return string.Empty;
		}

		int sortstring_idx = 0;
		SignParam [] sortstring_list = new SignParam[sortstring.Length];
		foreach( string str in sortstring ) {
			SignParam p = new SignParam();
			string [] keyval = str.Split('=');
			if( keyval.Length < 2 ){
				continue;
			}
			p.key = keyval[0];
			p.val = keyval[1];
			if( p.key == "timestamp" ){
				// Shrinking the array removes the slot the timestamp would take, so no empty entry
				// reaches the sort. The base string therefore does not depend on the timestamp
				// that retryWWW rewrites.
				Array.Resize( ref sortstring_list,sortstring.Length-1);
			}else{
				sortstring_list[sortstring_idx++] = p;
			}
		}

		Array.Sort(sortstring_list,new SignParamComp());

		string basestr = string.Empty;
		for( int i=0; i<sortstring_list.Length; i++) {
			SignParam p = sortstring_list[i];
			string keyvalstr = p.key +"="+p.val;
			if( i>0 ){
				basestr += "&";
			}
			basestr += keyvalstr;
		}
		DebugUtils.Log( "Signature Base:"+basestr, eDebugLogLevel.Web);
		return basestr;
	}
	  #endregion
	  #region Encrypt/Decrypt
	/// <summary>
	/// Wraps the UTF-8 form body in a single AES-encrypted enc_body field; without cryptography the
	/// form passes through unchanged.
	/// </summary>
	WWWForm CheckEncryptData(WWWForm form,bool useCryptography)
	{
		if(useCryptography) {
			WWWForm encForm = new WWWForm();
			string postdata = System.Text.Encoding.UTF8.GetString(form.data);
			encForm.AddField("enc_body", rijndael.AES_encrypt(postdata));
			return encForm;
		}
		return form;
	}

	/// <summary>
	/// Called on the worker thread in WaitAPIResponse; the decrypted text is logged.
	/// </summary>
	string DecryptData(string data)
	{
		string decodedText = rijndael.AES_decrypt( data );
		DebugUtils.Log(decodedText,eDebugLogLevel.Default);
		return decodedText;
	}
	  #endregion

	#endregion

	#region Download

	/// <summary>
	/// Polls once per frame until the WWW finishes or errors. An offline network ends it at once,
	/// and any progress change resets the stall timer. Example: with progress stuck at 0.4 for more
	/// than 30 seconds of frames, _bTimeout is set and _decodedText stays null.
	/// </summary>
	public IEnumerator Download()
	{
		float time = 0;
		while (!_www.isDone && _www.error == null)
        {
			//通信側の接続チェック
			if( !NativePlugin.IsConnectNetwork() ){
				_bTimeout = true;
				yield break;
			}

			//通信が進んでいないことを確認。
			if(progress == _www.progress)
			{
				//7 通信状況が変わらない.
				time += Time.deltaTime;
				if(time>TIMEOUT_TIME) {
					DebugUtils.Log("** Download Progress Stop... "+time, eDebugLogLevel.Web);
					_bTimeout = true;
					yield break;
				}
			}else{
				progress = _www.progress;
				time = 0;
			}
			yield return null;
		}

		if (_www.error == null){
			_decodedText = getResponseText(_www);
		}else {
			DebugUtils.Log("WWW Error:"+_www.error, eDebugLogLevel.Default);
		}

		yield break;
	}

	/// <summary>
	/// Same polling as Download, then parses _decodedText into jsonData. An early exit on timeout
	/// or offline skips the parse and leaves jsonData as it was.
	/// </summary>
	public IEnumerator ResponseApi()
	{
		float time = 0;
		while (!_www.isDone && _www.error == null)
        {
			//通信側の接続チェック
			if( !NativePlugin.IsConnectNetwork() ){
				_bTimeout = true;
				yield break;
			}

			//通信が進んでいないことを確認。
			if(progress == _www.progress)
			{
				//7 通信状況が変わらない.
				time += Time.deltaTime;
				if(time>TIMEOUT_TIME) {
					DebugUtils.Log("** Download Progress Stop... "+time, eDebugLogLevel.Web);
					_bTimeout = true;
					yield break;
				}
			}else{
				progress = _www.progress;
				time = 0;
			}
			yield return null;
		}

		if (_www.error == null){
			_decodedText = getResponseText(_www);
		}else {
			DebugUtils.Log("WWW Error:"+_www.error, eDebugLogLevel.Default);
		}
		DebugUtils.Log( "ResponseApi(json) : "+_decodedText, eDebugLogLevel.Verbose );
		jsonData = MiniJSON.Json.Deserialize( _decodedText );
		yield break;
	}

	/// <summary>
	/// A timeout takes priority; otherwise any WWW error maps to ERR_NOT_FOUND.
	/// </summary>
	public DP_RESULT getLastError()
	{
		//7 通信状況が変わらない.
		if(_bTimeout) {
			return DP_RESULT.ERR_TIMEOUT;
		}
		if( _www.error == null ) {
			return DP_RESULT.OK;
		}else {
			return DP_RESULT.ERR_NOT_FOUND;
		}
	}

	  #region static
	public static string getResponseText(WWW www)
	{
		if (www.error != null){ return null; }

		byte[] gzip_buf = GZip.check(www);
		if (gzip_buf != null){
			byte[] unzipped = null;
			try{
				unzipped = Ionic.Zlib.GZipStream.UncompressBuffer(gzip_buf);
			}catch(Exception ex) {
				DebugUtils.LogError("WebClient.getResponseText() Exception: "+ex.ToString());
				return null;
			}
			if (unzipped != null){
				string decodeText = System.Text.Encoding.UTF8.GetString(unzipped);
				// The ratio is compressed bytes over decoded characters, for example 200 and 1000
				// give 20%.
				DebugUtils.Log("gzipData Received: "+"Zipped:"+gzip_buf+" -> Org:"+decodeText.Length+"("+100*Math.Round((float)gzip_buf.Length/decodeText.Length,3)+"%)", eDebugLogLevel.Web);
				return decodeText;
			}
		}
		return www.text;
	}

	public static void addTimeCount(ref string url,bool isGet)
	{
		if( url.Contains("file://")){
			return;
		}

		int last = url.Length-1;
		if( last == -1 ){
			url = url + "?";
		}else {
			int amp = url.LastIndexOf('&');
			int q = url.LastIndexOf('?');
			if( q == -1 ){
				url = url + "?";
			}else if( last != amp ){
				url = url + "&";
			}
		}
		

        //JavaScript Date Format
        string jsticks = Convert.ToString((DateTime.UtcNow.Ticks - DataManager.unixEpoch.Ticks)/10000, 16);
		url = url + "cnt=" + jsticks;

		DateTime d = DateTime.Now;
		// Unix seconds followed by milliseconds padded to three digits, for example 12345 and 7 ms
		// give "12345007".
		string timestamp = string.Format("{0}{1:000}", DataManager.getUnixTime(d) , d.Millisecond);
		url = url + "&timestamp=" + timestamp;
	}

	public static WebClient Get(string host, string url, ErrorRetry retryNum)
	{
		addTimeCount(ref url,true);
		return new WebClient(host, url){
			_retryNum = (int)retryNum,
		};
	}

	/// <summary>
	/// Reads DataManager.session.sid directly, so a session must exist. The stored _sid is compared
	/// later to detect a re-login.
	/// </summary>
	public static WebClient Post(string host, string url, WWWForm form,ErrorRetry retryNum,bool useCryptography = false)
	{
		addTimeCount(ref url,false);
		return new WebClient(host, url,form,useCryptography){
			_sid = DataManager.session.sid,
			_retryNum = (int)retryNum,
		};
	}

	/// <summary>
	/// Unlike Get and Post this adds no cnt or timestamp parameters.
	/// </summary>
	public static WebClient CallApi(string host, string path, ErrorRetry retryNum)
	{
		return new WebClient(host, path){
			_sid = DataManager.session.sid,
			_retryNum = (int)retryNum,
		};
	}
	  #endregion

	#endregion

	public void SetCustomErrorMessage(string msg)
	{
		_CustomErrorMsg = msg;
	}

	/// <summary>
	/// Clears per-attempt state and swaps the digits after timestamp= for a fresh value. A POST
	/// resends the same _form.data with the current session cookie.
	/// </summary>
	private void retryWWW(string url)
	{
		progress = 0;
		_decodedText = null;
		_bTimeout = false;
		_www = null;
		DateTime d = DateTime.Now;
		string timestamp = string.Format("{0}{1:000}", DataManager.getUnixTime(d), d.Millisecond);

		//Request Must change
		url = System.Text.RegularExpressions.Regex.Replace( url, "timestamp?=[0-9]+", "timestamp=" + timestamp );

		if(_form!=null) {
			Hashtable header = _form.headers;
			string latestSID = DataManager.session == null ? "INVALID" : DataManager.session.updateSID( _nature );
			header["Accept-Encoding"] = "identity";
			header["AppVersion"] = AppInit.appVersion;
			header["Cookie"] = "sid=" + latestSID;
			header["Platform"] = ApolloUtil.PlatformID;
			header["Device"] = ApolloUtil.DeviceID;
			header["user-agent"] = AppInit.userAgent;
			_www = new WWW(url, _form.data, header);
		}else {
			_www = new WWW(url);
		}
	}

	/// <summary>
	/// Returns true for the four session, version, maintenance and ban results. A message is stored
	/// only when serverErrorMsg is empty, so server text copied earlier in CheckResponse5 is kept.
	/// </summary>
	public static bool isServerError(DP_RESULT result)
	{
		switch( result ) {
		case DP_RESULT.ERR_API_INVALID_SESSION:
			if(AppInit.serverErrorMsg == string.Empty) {
				AppInit.serverErrorMsg = "该账号在其他机器登陆";
			}
			return true;
		case DP_RESULT.ERR_API_INVALID_VERSION:
			if(AppInit.serverErrorMsg == string.Empty) {
				AppInit.serverErrorMsg = "APP已更新。\n请于"+DataManager.environment.market_name+"进行版本更新。";
			}
			return true;
		case DP_RESULT.ERR_API_MAINTENANCE:
			if(AppInit.serverErrorMsg == string.Empty) {
				AppInit.serverErrorMsg = "非常抱歉。\n服务器正在维护。\n返回标题画面。";
			}
			return true;
		case DP_RESULT.ERR_USER_BAN:
			//現在ログイン中のプレイヤIDは\n利用規約違反のため\n停止措置を受けました。
			if(AppInit.serverErrorMsg == string.Empty) {
				AppInit.serverErrorMsg = "现在正在登陆的玩家ID\n因违反游戏条约\n已遭停号处理。";
			}
			return true;
		default:
			break;
		}
		return false;
	}

	/// <summary>
	/// True for -1 through -99 and for -2001. Example: -5 is true, -100 is false, -150 is false.
	/// </summary>
	private bool isResponseError(int res)
	{
		if(-100 < res && res < 0){
			return true;
		}
		if( res == -2001 /* 処理中なので再応答してね */){
			return true;
		}
		return false;
	}

	/// <summary>
	/// Each loop pass handles one DownloadStep. The path runs GetWWW to CheckResponse, which starts
	/// the worker, then CheckResponse2 waits for it and CheckResponse3 reads "res". CheckResponse5
	/// then acts on the code, with ResponseErrDialog or TimeoutDialog leading to WaitDialog. A YES
	/// choice resends and returns to GetWWW; NO ends with the error state set.
	/// </summary>
	public IEnumerator WaitAPIResponse(bool processException,bool useCryptography = true)
	{
		float wwwTimeout = TIMEOUT_TIME;
		_APIResult = DP_RESULT.ERR_UNKNOWN;
		_ErrorCode = (int)_APIResult;
		_ErrorDesc = "Unknown Error";
		//通信中にエラーが発生しました。\n通信環境の良い場所で\nもう一度お試しください。
		_ErrorMsg = "[D61900]通信失败[-]\n请在信号良好的地方\n重新尝试";
		string FatalErrorMsg = "[D61900]发生了不可恢复的通信错误[-]\n\n游戏结束，回到标题画面";
		//ゲームを終了しタイトル画面に戻ります。
		int retryNum = _retryNum;
		// Int32.MaxValue means the counter never falls to 1 or 0, so the dialog only ever offers
		// retry.
		if(retryNum<0) retryNum = Int32.MaxValue;

		_processingRetry = 2;
		int response = 0;
		bool sumError = false;
		float downElapse = 0;
		DownloadStep step = DownloadStep.GetWWW;
		DialogChoice _dlgChoice = DialogChoice.WAIT;

		Dictionary<string, object> result = null;

		while (step != DownloadStep.Done)
		{
			yield return null;
			switch(step)
			{
			case DownloadStep.GetWWW:
				//通信中
				downElapse =0;
				while (!_www.isDone && _www.error == null)
				{
					//通信側の接続チェック
					if( !NativePlugin.IsConnectNetwork() ){
						setAPIResponseError(DP_RESULT.ERR_NETWORK_OFFLINE,null);
						step = DownloadStep.ResponseErrDialog;
						_dlgChoice = DialogChoice.WAIT;
						// The break leaves only the inner polling loop; the step check below keeps
						// this choice from being overwritten.
						break;
					}
					//通信が進んでいないことを確認。
					if(progress == _www.progress)
					{
						//7 通信状況が変わらない.
						downElapse += Time.deltaTime;
						if(downElapse>wwwTimeout) {
							DebugUtils.Log("** Download Progress Stop... "+downElapse, eDebugLogLevel.Web);
							step = DownloadStep.TimeoutDialog;
							break;
						}
					}else{
						progress = _www.progress;
						downElapse = 0;
					}
					yield return null;
				}
				if(_www.isDone && step == DownloadStep.GetWWW) {
					step = DownloadStep.CheckResponse;
				}
				break;
			case DownloadStep.TimeoutDialog:
				setAPIResponseError(DP_RESULT.ERR_TIMEOUT,null);
				step = DownloadStep.WaitDialog;
				_dlgChoice = DialogChoice.WAIT;
				// The retry dialog's result arrives later through callbacks, which set _dlgChoice
				// while WaitDialog polls it. In the custom prompt, the first button ends the
				// request.
				if(retryNum == 0) {
					DebugUtils.LogWarning("服务器通信超时。跳过错误");
					_dlgChoice = DialogChoice.NO;
				}else if(retryNum == 1) {
					SequenceManager.SetErrorWindow(
					(ret)=>{
						if( !ret && _CustomErrorMsg != null ){
							SequenceManager.SetErrorWindow(
							(r2)=>{ _dlgChoice = r2 ? DialogChoice.NO : DialogChoice.YES;}
							,_CustomErrorMsg,"是","否");
						}else {
							_dlgChoice = ret ? DialogChoice.YES : DialogChoice.NO;
						}
					}
					,_ErrorMsg + _ErrorDesc,"重试","放弃");
				}else {
					retryNum--;
					SequenceManager.SetErrorWindow(
						(ret)=>{
							_dlgChoice = DialogChoice.YES;
						}
						,_ErrorMsg + _ErrorDesc,"重试");
				}
				break;
			case DownloadStep.CheckResponse:
				if(_www.error != null) {
					setAPIResponseError(DP_RESULT.ERR_NOT_FOUND,_www.error);
					step = DownloadStep.ResponseErrDialog;
				}else {
	                //圧縮
					byte[] www_byte = GZip.check(_www);
					_decodedText = null;
					if( www_byte == null ){
						_decodedText = _www.text;
					}
					DebugUtils.Assert(this.zipWorker==null, "worker1 val MustBe null");
					//通信完了後、別スレッドで圧縮の展開と復号を行う。
					jsonData = null;
					// The worker shares _decodedText and jsonData with the coroutine, which does
					// not read them until CheckResponse2 sees the thread finish. Any exception
					// leaves jsonData null, which CheckResponse3 reports as an invalid response.
					zipWorker = new System.Threading.Thread(delegate(){
						try{
						if( _decodedText == null){
							byte[] unzipped = Ionic.Zlib.GZipStream.UncompressBuffer(www_byte);
							if (unzipped != null){
								_decodedText = System.Text.Encoding.UTF8.GetString(unzipped);
							}
						}
						if( useCryptography ){
							_decodedText = DecryptData( _decodedText );
						}
						jsonData = MiniJSON.Json.Deserialize( _decodedText );
						}catch(Exception ex){
							DebugUtils.LogError("WebClient worker Exception: "+ex.ToString());
							jsonData = null;
						}
					});
					zipWorker.Start();
					System.Threading.Thread.Sleep(0);// Yield
					step = DownloadStep.CheckResponse2;
				}
				break;
			case DownloadStep.CheckResponse2:
				if(!zipWorker.IsAlive) {
					zipWorker = null;
					step = DownloadStep.CheckResponse3;
				}
				break;
			case DownloadStep.CheckResponse3:
				if(jsonData == null) {
					setAPIResponseError(DP_RESULT.ERR_INVALID_RESPONSE,"Response 不正确");
					step = DownloadStep.ResponseErrDialog;
				}else {
					result = jsonData as Dictionary<string, object>;
					if ( !result.ContainsKey( "res" ) ) {
						setAPIResponseError(DP_RESULT.ERR_RESULT_MISSING,"Result Code 不正确");
						step = DownloadStep.ResponseErrDialog;
					}else {
						if( result.ContainsKey("aVer")) {
							string ver = result["aVer"].ToString();
							if( ver != AppInit.appVersion ){
								AppInit.needSoftUpdate = true;
							}
						}
						// setAPIResponseError returns early for res 0, so success leaves the
						// parsed server JSON in jsonData.
						response = (int)result["res"];
						string errMsg = result.ContainsKey("msg") ? result["msg"].ToString() : "Unknown Error";
						setAPIResponseError((DP_RESULT)response,errMsg);
						step = DownloadStep.CheckResponse5;
					}
				}
				break;
			case DownloadStep.CheckResponse5:
				// Response 1 with a login in progress or a changed sid waits in two-second steps
				// until login ends with a new sid. It then adopts that sid and resends.
				if(response == 1) {//再試行：共通仕様
				    if(ServerProvider.onLogin || DataManager.session.sid != _sid ) {
						while(true) {
							DebugUtils.LogWarning("InvalidSessionID. Wait & Retry...");
							yield return new WaitForSeconds(RELOGIN_WAITTIME);
							if( !ServerProvider.onLogin 
							   && DataManager.session.sid != _sid ) {
								_sid = DataManager.session.sid;
								break;
							}
						}

						retryWWW( url );
						step = DownloadStep.GetWWW;
						break;
					}
				}
				// These codes or a version mismatch copy the server's "text" into serverErrorMsg
				// before the isServerError check below.
				if( response == 5 || response == 6 || response == 107 || AppInit.needSoftUpdate) {
					if ( result.ContainsKey( "text" ) ) {
						AppInit.serverErrorMsg = result[ "text" ].ToString();
						DebugUtils.LogWarning( "API ErrorMsg : " + AppInit.serverErrorMsg );
					}
				}else {
					if(isResponseError(response)) {
						if( response == -2001 /* 処理中なので再応答してね */){
							//サーバ側で同じ処理の実行中なので、もうちょい待った後に再接続する。
							if( --_processingRetry < 0 ) {
								yield return new WaitForSeconds(2f);
								AppInit.serverErrorMsg = FatalErrorMsg + _ErrorDesc;
								throw new Exception("ReturnToTitle");
							}
							yield return new WaitForSeconds(PROCESSING_WAITTIME);
						}						
						step = DownloadStep.ResponseErrDialog;
						break;
					}else if( response < -100 ) {
						//サーバー側内部エラー。[-2]
						//ゲームを終了しタイトル画面に戻ります。
						AppInit.serverErrorMsg = FatalErrorMsg + _ErrorDesc;
						// Codes below -100, apart from -2001, end the session flow immediately.
						throw new Exception("ReturnToTitle");
					}
				}

				if( processException && isServerError((DP_RESULT)response)) {
					throw new Exception("ReturnToTitle");
				}
				yield break;
			case DownloadStep.ResponseErrDialog:
				step = DownloadStep.WaitDialog;
				_dlgChoice = DialogChoice.WAIT;
				if(retryNum == 0) {
					DebugUtils.LogWarning( "服务器通信错误。跳过错误"+_ErrorDesc );
					_dlgChoice = DialogChoice.NO;
				}else if(retryNum == 1) {
					SequenceManager.SetErrorWindow(
					(ret)=>{
						if( !ret && _CustomErrorMsg != null ){
							SequenceManager.SetErrorWindow(
							(r2)=>{ _dlgChoice = r2 ? DialogChoice.NO : DialogChoice.YES;}
							,_CustomErrorMsg,"是","否");
						}else {
							_dlgChoice = ret ? DialogChoice.YES : DialogChoice.NO;
						}
					}
					,_ErrorMsg + _ErrorDesc,"重试","放弃");
				}else {
					retryNum--;
					SequenceManager.SetErrorWindow(
					(ret)=>{
						_dlgChoice = DialogChoice.YES;
					}
					,_ErrorMsg + _ErrorDesc,"重试");
				}
				break;
			case DownloadStep.WaitDialog:
				//エラー処理を仰ぐ
				if(_dlgChoice == DialogChoice.WAIT) {
				}else if(_dlgChoice == DialogChoice.YES) {
					// Each retry gives the next attempt one more second before a stall: 30, then
					// 31, then 32.
					wwwTimeout += 1;
					retryWWW( url );
					DebugUtils.Log("[[WebClient]]Retry To Connect: "+url, eDebugLogLevel.Web);
					step = DownloadStep.GetWWW;
				}else {
					// Ends with _APIResult set; jsonData holds the minimal {"res": code} object
					// from setAPIResponseError.
					step = DownloadStep.Done;
				}
				break;
			}
			yield return null;
		}
		yield break;
	}

	/// <summary>
	/// Code 0 only records the code. Other codes set the result and description, and jsonData is
	/// replaced with a minimal object holding the numeric res.
	/// </summary>
	private void setAPIResponseError(DP_RESULT ret,string msg)
	{
		_ErrorCode = (int)ret;
		if( _ErrorCode == 0 ) { return; }

		_APIResult = ret;
		string _ErrorMsg = msg != null ? msg : _APIResult.ToString();
		_ErrorDesc = "\n(Err:"+_ErrorCode+")";
		jsonData = MiniJSON.Json.Deserialize( " { \"res\" : "+(int)_APIResult+"} ");
		DebugUtils.LogWarning("API Result:"+_APIResult+
								(msg != null ? "\n"+msg : string.Empty)+
								"\n");
	}

	public string error{ get{	return _www != null ? _www.error : null; } }
	public Dictionary<string, string>	responseHeaders	{ get{ return _www != null ? _www.responseHeaders : null; } }
	public string						data			{ get{ return _www != null ? _www.text : null; } }
	public byte[]						bytes			{ get{ return _www != null ? _www.bytes : null; } }
	public int							size			{ get{ return _www != null ? _www.size : 0; } }
	/// <summary>
	/// Prefers the decoded (unzipped or decrypted) text and falls back to the raw WWW text, or
	/// empty when there is no request.
	/// </summary>
	public string						text			{ get{ return _decodedText != null ? _decodedText : (_www != null ? _www.text : string.Empty); } }
	public Texture2D					texture			{ get{ return _www != null ? _www.texture : null; } }
	public AudioClip					audioClip		{ get{ return _www != null ? _www.audioClip : null; } }
	public bool							isDone			{ get{ return _www != null ? _www.isDone : false; } }
	public float						uploadProgress	{ get{ return _www != null ? _www.uploadProgress : 0; } }
	public string						url				{ get{ return _www != null ? _www.url : null; } }
}
