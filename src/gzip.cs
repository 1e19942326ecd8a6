using System;

using UnityEngine;

/// <summary>
/// GZipの圧縮がかかっているかを判定します.
/// </summary>
public class GZip
{
	/// <summary>
	/// WWW.bytes を渡して検査し、
	/// GZipの圧縮がかかっていればbytesを返し、
	/// かかっていなければnullを返します。
	/// </summary>
	/// <param name="www">WWW</param>
	/// <returns>GZipの圧縮がかかっているときのbytes</returns>
	public static byte[] check( WWW www )
	{
		byte[] ret = null;
		bool isGZIP = false;

		string value = string.Empty;
		// The key is looked up exactly as "CONTENT-ENCODING", and the value must equal "gzip"
		// case-sensitively.
		if( www.responseHeaders.TryGetValue("CONTENT-ENCODING", out value) )
		{
			isGZIP = value.Equals("gzip");
		}
		
		if( isGZIP )
		{
			//gzip圧縮されたデータだった場合
			byte[] bytes = www.bytes;
			// The header alone is not enough: the first two bytes must also match the gzip ID. A
			// body shorter than 2 bytes returns null.
			if ( bytes != null && bytes.Length >= 2 && bytes[0] == 0x1f && bytes[1] == 0x8b )
			{	//IDが一致
				ret = bytes;
			}
		}
		
		return ret;
	}
}
