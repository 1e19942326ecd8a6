/*
 * Computes the SHA-1 of a byte array, or of a whole file read from path, and returns it as a hex
 * string from StringUtil.ToHex. A path that does not exist yields null.
 */
using UnityEngine;
using System.Security.Cryptography;

/// <summary>
/// SHA1の計算をします。
/// </summary>
public class CalcSHA1
{
    /// <summary>
    /// ファイルのSHA1を出し、文字列にして返します。
    /// </summary>
    /// <returns></returns>
    public static string CheckFile( string path )
    {
        if ( System.IO.File.Exists(path) )
        {
            // The entire file is read into memory before hashing.
            byte[] readdata = System.IO.File.ReadAllBytes(path);
            return CheckData(readdata);    
        }
        return null;
    }

    public static string CheckData( byte[] data )
    {
        string result = string.Empty;

        SHA1 sha1 = new SHA1Managed();
        byte[] hashByte = sha1.ComputeHash(data);
        result = StringUtil.ToHex(hashByte);
        return result;
    }

}
