using UnityEngine;

/// <summary>
/// 端末内のファイルパス
/// </summary>
public class FileLoader
{
	/// <summary>
	/// The game's Documents folder (local masters, drama.data, helper.data, Bundle/...), made on
	/// first use so callers can list it at once.
	/// </summary>
	public static string GetDocumentsPath()
	{
		string path = Application.persistentDataPath + "/Documents";
		if( !System.IO.Directory.Exists( path ) ) {
			System.IO.Directory.CreateDirectory( path );
		}
		return path;
	}
}
