using UnityEngine;
using MiniJSON;


//=====================================================================================
/// <summary>
/// ワールド情報
/// </summary>
public class worldInfo
{
	/// <summary>
	/// One selectable world; the address, status, order, IP and area fields are kept as the server
	/// sends them.
	/// </summary>
	public		string	name;				// ワールド名
	
	// 異地域配信した際に追加した項目
	public		string	server_addr;		// サーバーアドレス
	public		int		status1;			// 稼動ステータス1
	public		int		status2;			// 稼動ステータス2
	public		string	default_addr;		// デフォルトアドレス
	public		string	server_order;		// サーバー優先度
	public		string	white_ips;			// 接続可能IP
	public		string	area_code;			// エリアコード
};





//=====================================================================================
/// <summary>
/// ワールド選択情報クラス
/// </summary>
public class daWorldAreaInfo
{
	/// <summary>
	/// List of worlds offered to the player for server selection.
	/// </summary>
	public worldInfo[]	_worldInfo;			// ワールド情報
	
}
