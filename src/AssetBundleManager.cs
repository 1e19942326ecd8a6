/*
 * Queues asset bundle requests and runs them one at a time. LoadRequest and DownloadRequest insert
 * requests into a priority-ordered list. Update starts the first eligible one as _current. The
 * Process coroutine then downloads the file through DataManager.accessor when it is missing or
 * forced, opens it from local storage, and stores the asset in _objects under the key
 * bundlePath/assetName. GetObject, GetStatus and the Release methods read or prune that table, and
 * Process clearing _current is what lets the next request start.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using CODE = eServerProviderCode.eAssetBundleManager_Code;

namespace eServerProviderCode
{
	/// <summary>
	/// AssetBundleManager のリクエスト結果
	/// </summary>
	public enum eAssetBundleManager_Code
	{
		eSVC_NONE = 0,			// 正常
		eSVC_NOT_FOUND,			// 端末にもサーバーの一覧にも無い
		eSVC_DOWNLOAD_ERROR,	// ダウンロード失敗(リトライしなかった)
		eSVC_LOAD_ERROR,		// ファイルはあるが読み込めなかった
		eSVC_CANCELED,			// CancelRequestAll で取り消された
	}
}

/// <summary>
/// アセットバンドルの読み込み・ダウンロード管理(シーンをまたいで1つ)。
/// リクエストは優先度順に1件ずつ処理する。端末(Documents/Bundle/フォルダ/名前.unity3d)に無いファイルは
/// サーバーのファイル一覧にあればダウンロード(DataAccessor.requestDownload2/startDownload2)してから読み込む。
/// 読み込んだオブジェクトは Release されるまで保持し、GetObject で返す。
/// 見つからない・読めないアセットは null のまま(リクエストはエラーで終わる)。
/// </summary>
public class AssetBundleManager : MonoBehaviour
{
	/// <summary>
	/// AddRequest compares these values as numbers, so High (0) sorts ahead of Normal and Low.
	/// </summary>
	public enum ePriority
	{
		High,
		Normal,
		Low,
	}

	/// <summary>
	/// ダウンロード失敗時の扱い
	/// </summary>
	public enum ErrorHandleMode
	{
		QueryRetry,			// リトライするか確認する
		ForceIgnore,		// 確認せずに諦める
		TutorialForceRetry,	// リトライのみ(諦められない)
	}

	public enum BundleState
	{
		NotFound,			// 読み込み済みでも端末にも無い
		FileExists,			// 端末にファイルはあるが読み込まれていない
		OnList,				// 読み込み済み
	}

	/// <summary>
	/// Appended both to local file paths and to the file name asked of the server, so the two
	/// always agree.
	/// </summary>
	public static string BundleExt = ".unity3d";

	class Request
	{
		public Type			type;
		public string		bundlePath;		// "Bundle/フォルダ"
		public string		assetName;
		public ePriority	priority;
		public bool			downloadOnly;
		public bool			isCacheable;	// ReleaseAll(false) では解放しない
		public bool			force;			// 既にあってもダウンロード/読み込みし直す
		public bool			canceled;
		public CODE			result = CODE.eSVC_NONE;
	}

	class LoadedObject
	{
		public string				bundlePath;
		public string				assetName;
		public UnityEngine.Object	obj;
		/// <summary>
		/// Copied from Request.isCacheable; ReleaseAll(false) keeps entries where this is true, and
		/// ReleaseStaticWithIgnoreList removes only such entries.
		/// </summary>
		public bool					isStatic;
	}

	static AssetBundleManager _inst = null;

	List<Request> _requests = new List<Request>();		// 待ち(優先度順)
	Request _current = null;							// 処理中
	Dictionary<string, LoadedObject> _objects = new Dictionary<string, LoadedObject>();	// key: bundlePath/assetName
	ErrorHandleMode _errorMode = ErrorHandleMode.QueryRetry;

	/// <summary>
	/// Created lazily on first call on a GameObject kept across scene loads, so every caller shares
	/// one queue and one object table.
	/// </summary>
	public static AssetBundleManager Get()
	{
		if( _inst == null ) {
			GameObject go = new GameObject( "AssetBundleManager" );
			DontDestroyOnLoad( go );
			_inst = go.AddComponent<AssetBundleManager>();
		}
		return _inst;
	}

	public void SetDownloadErrorHandle( ErrorHandleMode mode )
	{
		_errorMode = mode;
	}

	public void LoadRequest( Type type, string bundlePath, string assetName )
	{
		LoadRequest( type, bundlePath, assetName, ePriority.Normal );
	}

	public void LoadRequest( Type type, string bundlePath, string assetName, ePriority priority, bool isCacheable = false, bool force = false )
	{
		// Without force, the call is dropped when the asset is loaded or a load for it is queued
		// or running; a download-only request does not block it. With force, Process downloads
		// again and replaces the stored object.
		if( !force && (_objects.ContainsKey( Key( bundlePath, assetName ) ) || IsRequested( bundlePath, assetName, false )) ) {
			return;
		}
		AddRequest( new Request { type = type, bundlePath = bundlePath, assetName = assetName, priority = priority, isCacheable = isCacheable, force = force } );
	}

	/// <summary>
	/// ダウンロードだけする(端末にあれば何もしない)
	/// </summary>
	public void DownloadRequest( Type type, string bundlePath, string assetName, ePriority priority, bool force = false )
	{
		// Here any queued or running request for the asset counts as a duplicate, load or
		// download, since both fetch the file.
		if( !force && (File.Exists( LocalPath( bundlePath, assetName ) ) || IsRequested( bundlePath, assetName, true )) ) {
			return;
		}
		AddRequest( new Request { type = type, bundlePath = bundlePath, assetName = assetName, priority = priority, downloadOnly = true, force = force } );
	}

	/// <summary>
	/// 待ち+処理中のリクエスト数
	/// </summary>
	public int GetLoadRequestNum()
	{
		return _requests.Count + (_current != null ? 1 : 0);
	}

	/// <summary>
	/// 待ちを全て取り消す。処理中のものは終わるまで数に残り、結果は捨てられる。
	/// </summary>
	public void CancelRequestAll()
	{
		_requests.Clear();
		if( _current != null ) {
			// The running coroutine cannot be stopped mid-step, so it checks this flag to skip
			// loading, discard the object and end as eSVC_CANCELED.
			_current.canceled = true;
		}
	}

	public BundleState GetStatus( Type type, string assetName, string bundlePath )
	{
		// GetObject also checks the type, so an object loaded as another type falls through to the
		// file check.
		if( GetObject( type, assetName, bundlePath ) != null ) {
			return BundleState.OnList;
		}
		return File.Exists( LocalPath( bundlePath, assetName ) ) ? BundleState.FileExists : BundleState.NotFound;
	}

	public UnityEngine.Object GetObject( Type type, string assetName )
	{
		return GetObject( type, assetName, null );
	}

	/// <summary>
	/// 読み込み済みのオブジェクト。bundlePath が null なら名前と型だけで探す。無ければ null
	/// </summary>
	public UnityEngine.Object GetObject( Type type, string assetName, string bundlePath )
	{
		foreach( LoadedObject lo in _objects.Values ) {
			if( lo.assetName == assetName && (bundlePath == null || lo.bundlePath == bundlePath) && type.IsInstanceOfType( lo.obj ) ) {
				return lo.obj;
			}
		}
		return null;
	}

	public void ReleaseObject( string name )
	{
		// Iterates a copy because removing from a dictionary while enumerating it throws. Every
		// entry with this asset name goes, whatever its bundle path.
		foreach( LoadedObject lo in new List<LoadedObject>( _objects.Values ) ) {
			if( lo.assetName == name ) {
				_objects.Remove( Key( lo.bundlePath, lo.assetName ) );
			}
		}
	}

	/// <summary>
	/// 読み込み済みを解放する。force でなければキャッシュ指定(isCacheable)のものは残す
	/// </summary>
	public void ReleaseAll( bool force )
	{
		foreach( LoadedObject lo in new List<LoadedObject>( _objects.Values ) ) {
			if( force || !lo.isStatic ) {
				_objects.Remove( Key( lo.bundlePath, lo.assetName ) );
			}
		}
	}

	/// <summary>
	/// キャッシュ指定のもののうち ignore ("Bundle/フォルダ/名前") に無いものを解放する
	/// </summary>
	public void ReleaseStaticWithIgnoreList( List<string> ignore )
	{
		foreach( KeyValuePair<string, LoadedObject> pair in new List<KeyValuePair<string, LoadedObject>>( _objects ) ) {
			if( pair.Value.isStatic && !ignore.Contains( pair.Key ) ) {
				_objects.Remove( pair.Key );
			}
		}
	}

	/// <summary>
	/// Example: ("Bundle/BGM", "title") gives "Bundle/BGM/title", the form
	/// ReleaseStaticWithIgnoreList expects in its ignore list.
	/// </summary>
	static string Key( string bundlePath, string assetName )
	{
		return bundlePath + "/" + assetName;
	}

	static string LocalPath( string bundlePath, string assetName )
	{
		return FileLoader.GetDocumentsPath() + "/" + bundlePath + "/" + assetName + BundleExt;
	}

	// サーバー側のフォルダ名 ("Bundle/BGM" -> "BGM")
	static string ServerDir( string bundlePath )
	{
		// Only a leading "Bundle/" is stripped; any other path reaches the server unchanged.
		return bundlePath.StartsWith( "Bundle/" ) ? bundlePath.Substring( "Bundle/".Length ) : bundlePath;
	}

	bool IsRequested( string bundlePath, string assetName, bool downloadOnly )
	{
		// A canceled current request is ignored so the same asset can be requested again right
		// after CancelRequestAll.
		if( _current != null && !_current.canceled && _current.bundlePath == bundlePath && _current.assetName == assetName && (downloadOnly || !_current.downloadOnly) ) {
			return true;
		}
		return _requests.Exists( r => r.bundlePath == bundlePath && r.assetName == assetName && (downloadOnly || !r.downloadOnly) );
	}

	void AddRequest( Request req )
	{
		// 同じ優先度の中では先着順
		int idx = _requests.FindIndex( r => r.priority > req.priority );
		// idx is the first entry of strictly lower priority. Example: queue [High, Normal, Low]
		// plus a new Normal gives idx 2, placing it after the existing Normal; with no lower entry
		// it is appended.
		if( idx < 0 ) {
			_requests.Add( req );
		} else {
			_requests.Insert( idx, req );
		}
	}

	void Update()
	{
		if( _current != null ) {
			return;
		}
		// 端末に無いファイルはサーバーの一覧が届くまで待たせる
		bool listReady = DataManager.file.serverBundleFiles > 0;
		// While the server list is empty, only unforced requests whose file is already on the
		// device can start, so they may pass earlier entries that are still waiting.
		Request req = _requests.Find( r => listReady || (!r.force && File.Exists( LocalPath( r.bundlePath, r.assetName ) )) );
		if( req == null ) {
			return;
		}
		_requests.Remove( req );
		_current = req;
		StartCoroutine( Process( req ) );
	}

	IEnumerator Process( Request req )
	{
		string local = LocalPath( req.bundlePath, req.assetName );

		// ダウンロード
		if( req.force || !File.Exists( local ) ) {
			string dir = ServerDir( req.bundlePath );
			// Absent from the server list means eSVC_NOT_FOUND with no download, and the load step
			// is skipped.
			if( !DataManager.file.isServerFileExists( dir, req.assetName ) ) {
				req.result = CODE.eSVC_NOT_FOUND;
			} else {
				bool retry = true;
				while( retry ) {
					retry = false;
					// Each pass gets a new handle, polls every frame until the callback fires, and
					// releases the handle before judging the result.
					int handle = DataManager.accessor.requestDownload2( new DeliverFileInfo( dir, req.assetName + BundleExt ) );
					bool waiting = true;
					DP_RESULT res = DP_RESULT.OK;
					DataManager.accessor.startDownload2( r => { res = r; waiting = false; }, handle );
					while( waiting ) {
						yield return null;
					}
					DataManager.accessor.releaseDownload2( handle );

					if( res != DP_RESULT.OK ) {
						req.result = CODE.eSVC_DOWNLOAD_ERROR;
						// In ForceIgnore mode or once canceled the error stands. Otherwise
						// TutorialForceRetry always retries and QueryRetry takes the window's
						// answer.
						if( !req.canceled && _errorMode != ErrorHandleMode.ForceIgnore ) {
							bool answered = false;
							if( _errorMode == ErrorHandleMode.TutorialForceRetry ) {
								SequenceManager.SetErrorWindow( r => { retry = true; answered = true; },
									"资料下载失败。\n请在信号环境良好处重试。", "重试", null );
							} else {
								SequenceManager.SetErrorWindow( r => { retry = r; answered = true; },
									"资料下载失败。\n要重试吗？", "重试", "取消" );
							}
							while( !answered ) {
								yield return null;
							}
							if( retry ) {
								// Clearing the error lets the load step run after the retried
								// download.
								req.result = CODE.eSVC_NONE;
							}
						}
					}
				}
			}
		}

		// 読み込み
		if( req.result == CODE.eSVC_NONE && !req.downloadOnly && !req.canceled ) {
			UnityEngine.Object obj = null;
			WWW www = new WWW( "file://" + local );
			yield return www;
			if( www.error == null ) {
				AssetBundle bundle = www.assetBundle;
				if( bundle != null ) {
					AssetBundleRequest ar = bundle.LoadAsync( req.assetName, req.type );
					yield return ar;
					obj = ar.asset;
					// Unload(false) drops the bundle but keeps the asset already loaded from it.
					bundle.Unload( false );
				}
			}
			www.Dispose();

			if( obj == null ) {
				req.result = CODE.eSVC_LOAD_ERROR;
			} else if( !req.canceled ) {
				// Naming the object after the asset lets callers match a texture's name against
				// the requested name, as CardListItem.SetCardTex does.
				obj.name = req.assetName;
				_objects[Key( req.bundlePath, req.assetName )] = new LoadedObject { bundlePath = req.bundlePath, assetName = req.assetName, obj = obj, isStatic = req.isCacheable };
			}
		}

		if( req.canceled ) {
			req.result = CODE.eSVC_CANCELED;
		}
		if( req.result != CODE.eSVC_NONE ) {
			// The result is only logged; callers learn the outcome by polling GetObject or
			// GetLoadRequestNum.
			DebugUtils.LogWarning( "AssetBundleManager: " + req.bundlePath + "/" + req.assetName + " " + req.result );
		}
		_current = null;
	}
}
