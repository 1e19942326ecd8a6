/*
 * Static device helpers. The device ID is kept in PlayerPrefs, and network and memory checks use
 * .NET APIs. File reads and writes go straight to the file system, while the alert, clipboard,
 * idle-timer and back-key calls only log or do nothing.
 */
using UnityEngine;
using System;
using System.IO;
using System.Net.NetworkInformation;

/// <summary>
/// 端末(ネイティブ)とのブリッジ。
/// UUID・ネットワーク確認・ファイル入出力・メモリ量はここで処理し、
/// アラート・クリップボード・スリープ抑止・バックキーは端末側の機能なので何もしない。
/// </summary>
public class NativePlugin
{
	/// <summary> Data/revision から読んだリビジョン(AppInit.CheckRevision が設定) </summary>
	public static string svnRevision = string.Empty;

	/// <summary>
	/// 端末固有ID。PlayerPrefs "UUID" に保存して次回起動でも同じIDを返す。
	/// issueNew なら新しいIDを発行し直す。結果は callback(成功, ID) で返る。
	/// </summary>
	public static void GetUUID( bool issueNew, Action<bool, string> callback )
	{
		string uuid = PlayerPrefs.HasKey( "UUID" ) ? PlayerPrefs.GetString( "UUID" ) : string.Empty;
		if( issueNew || string.IsNullOrEmpty( uuid ) ) {
			uuid = Guid.NewGuid().ToString();
			PlayerPrefs.SetString( "UUID", uuid );
			PlayerPrefs.Save();
		}
		// The callback runs synchronously and always reports success.
		callback( true, uuid );
	}

	/// <summary>
	/// 利用可能なネットワークがあるか(ローカルのサーバーへ届くループバックも含む)
	/// </summary>
	public static bool IsConnectNetwork()
	{
		foreach( NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces() ) {
			// A loopback interface counts even when it is not up, so a machine that has one
			// returns true.
			if( ni.OperationalStatus == OperationalStatus.Up || ni.NetworkInterfaceType == NetworkInterfaceType.Loopback ) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// ファイルを読み込む。読めなければ null
	/// </summary>
	public static byte[] ReadBinary( string path )
	{
		try {
			return File.ReadAllBytes( path );
		} catch( Exception e ) {
			DebugUtils.LogError( "NativePlugin.ReadBinary " + path + " : " + e.Message );
			return null;
		}
	}

	/// <summary>
	/// ファイルを書き込む(フォルダが無ければ作る)
	/// </summary>
	public static void WriteBinary( string path, byte[] data )
	{
		string dir = Path.GetDirectoryName( path );
		if( !string.IsNullOrEmpty( dir ) && !Directory.Exists( dir ) ) {
			Directory.CreateDirectory( dir );
		}
		// Write errors are not caught and reach the caller.
		File.WriteAllBytes( path, data );
	}

	/// <summary>
	/// 端末のメモリ量(バイト)
	/// </summary>
	public static int GetSystemMemorySize()
	{
		// The long total is capped to int: for example, 8 GiB reports int.MaxValue, about 2 GiB.
		return (int)Math.Min( int.MaxValue, GC.GetGCMemoryInfo().TotalAvailableMemoryBytes );
	}

	public static string GetSVNResivison()
	{
		return svnRevision;
	}

	// 以下は端末の機能(端末が無いので何もしない)
	public static void InitBreakKey()
	{
	}

	public static void TerminateBreakKey()
	{
	}

	public static void AvoidIdleTimer( bool avoid )
	{
	}

	/// <summary>
	/// 端末の2択アラート。押されたボタンは objName の method へ送られる(端末が無いので表示されない)
	/// </summary>
	public static void ShowAlert2( string title, string message, string button1, string button2, string objName, string method )
	{
		// Only logs, and nothing is sent to objName, so a caller waiting on method gets no reply.
		DebugUtils.Log( "NativePlugin.ShowAlert2: " + title + " / " + message, eDebugLogLevel.Default );
	}

	public static void SetClipBoard( string text )
	{
	}

	/// <summary>
	/// プッシュ通知の登録ID(端末が無いので空)
	/// </summary>
	public static string GetGCMRegistrationId()
	{
		return string.Empty;
	}
}
