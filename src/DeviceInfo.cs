/*
 * Holds a private session ID, server ID and login time, nothing more.
 */
using System;
using MiniJSON;

public class DeviceInfo
{
	ulong	_idSession;		// バトルモードで保持されているセッションID
	uint	_idServer;		// バトルモードで取得したサーバーID
	DateTime _loginTime;	// サーバーに送る認証情報を保持する時計盤
}
