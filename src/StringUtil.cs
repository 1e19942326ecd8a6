/*
 * Converts a byte array to lowercase hex, two characters per byte.
 */
using UnityEngine;
using System.Security.Cryptography;

class StringUtil
{
	public static string ToHex(byte[] data)
	{
		string outbuffer  = string.Empty;

		for (int i = 0; i < data.Length; ++i)
			outbuffer += data[i].ToString("x2");

		return outbuffer;
	}
}
