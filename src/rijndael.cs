/*
 * Encrypts request text to Base64 and decrypts Base64 responses back to UTF-8 text. CreateAes
 * builds a new AES object for each call and throws InvalidOperationException when either
 * environment variable is unset or empty.
 */
using System;
using System.Text;
using System.Security.Cryptography;

/// <summary>
/// 通信本文の暗号化/復号 (AES-256-CBC, PKCS7, 暗号文は Base64)。
/// 鍵と IV はコードに持たず、環境変数 GAME_AES_KEY (32文字) / GAME_AES_IV (16文字) から読む。
/// </summary>
public class rijndael
{
	/// <summary>
	/// リクエスト本文を暗号化して Base64 で返す
	/// </summary>
	public static string AES_encrypt( string text )
	{
		using( Aes aes = CreateAes() )
		using( ICryptoTransform enc = aes.CreateEncryptor() ) {
			byte[] src = Encoding.UTF8.GetBytes( text );
			return Convert.ToBase64String( enc.TransformFinalBlock( src, 0, src.Length ) );
		}
	}

	/// <summary>
	/// Base64 のレスポンス本文を復号して返す
	/// </summary>
	public static string AES_decrypt( string text )
	{
		using( Aes aes = CreateAes() )
		using( ICryptoTransform dec = aes.CreateDecryptor() ) {
			byte[] src = Convert.FromBase64String( text );
			return Encoding.UTF8.GetString( dec.TransformFinalBlock( src, 0, src.Length ) );
		}
	}

	static Aes CreateAes()
	{
		string key = Environment.GetEnvironmentVariable( "GAME_AES_KEY" );
		string iv = Environment.GetEnvironmentVariable( "GAME_AES_IV" );
		if( string.IsNullOrEmpty( key ) || string.IsNullOrEmpty( iv ) ) {
			throw new InvalidOperationException( "GAME_AES_KEY / GAME_AES_IV are not set" );
		}

		Aes aes = Aes.Create();
		aes.KeySize = 256;
		aes.Mode = CipherMode.CBC;
		aes.Padding = PaddingMode.PKCS7;
		// The UTF-8 bytes are used directly: the key must come to 32 bytes and the IV to 16, e.g.
		// 32 and 16 ASCII characters, or setting them throws.
		aes.Key = Encoding.UTF8.GetBytes( key );
		aes.IV = Encoding.UTF8.GetBytes( iv );
		return aes;
	}
}
