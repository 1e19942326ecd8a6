/*
 * Holds the server's bundle file list in memory as folder → (file name → SHA1) maps and answers
 * lookups against it. processServerBundleFileList replaces the list, its file count and the list
 * text's hash together and clears needFilelistUpdate. checkServerHash sets that flag again when a
 * newly fetched hash differs. checkSHA1 and isServerFileExists look entries up by folder and name.
 * getNonExistFileList compares every listed file with the Documents/Bundle tree that
 * updateDataFilePath creates.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

/// <summary>
/// 配信ファイル(アセットバンドル)の一覧。
/// サーバーのファイルリスト {"res":0, "files":{ "フォルダ":{ "ファイル名":"SHA1", ... }, ... }} を保持し、
/// ダウンロードしたファイルの SHA1 照合と、端末に無いファイルの列挙をする。
/// ファイルは Documents/Bundle/フォルダ/ファイル名 に置かれる。
/// </summary>
public class daFile
{
	/// <summary> 一覧の更新が必要(sum ファイルのハッシュが変わった) </summary>
	public bool needFilelistUpdate = false;
	/// <summary> サーバーにあるファイルの総数 </summary>
	public int serverBundleFiles = 0;

	// フォルダ -> (ファイル名 -> SHA1)。受信スレッドから差し替えるので参照ごと入れ替える
	private Dictionary<string, Dictionary<string, string>> _serverFiles = new Dictionary<string, Dictionary<string, string>>();
	// 一覧テキストの SHA1
	private string _serverHash = null;

	/// <summary>
	/// フォルダ名からアセットの型を決める ("BGM" -> AudioClip, "Motion/xxx_r" -> AnimationClip)
	/// </summary>
	public static Type getTypeByPath( string path )
	{
		// Only the first segment counts: "Motion/xxx_r" gives "Motion", and a path without '/' is
		// its own top folder.
		string top = path.Split( '/' )[0];
		switch( top ) {
		case "BGM":
		case "Voice":
			return typeof(AudioClip);
		case "Motion":
			return typeof(AnimationClip);
		case "Character":
		case "Weapon":
			return typeof(GameObject);
		}
		// Any unlisted top folder, an empty path included, falls back to Texture2D.
		return typeof(Texture2D);
	}

	/// <summary>
	/// 端末のバンドルフォルダを用意する
	/// </summary>
	public void updateDataFilePath()
	{
		string path = FileLoader.GetDocumentsPath() + "/Bundle";
		if( !Directory.Exists( path ) ) {
			Directory.CreateDirectory( path );
		}
	}

	/// <summary>
	/// ファイルリストの "files" を取り込み、一覧テキストのハッシュを覚える
	/// </summary>
	public void processServerBundleFileList( Dictionary<string, object> list, string hash )
	{
		// Built into a fresh map and assigned only at the end, so _serverFiles never refers to a
		// half-filled list.
		Dictionary<string, Dictionary<string, string>> files = new Dictionary<string, Dictionary<string, string>>();
		int count = 0;
		// A missing "files" key throws KeyNotFoundException; a value that is not a map leaves dirs
		// null and the foreach throws.
		Dictionary<string, object> dirs = list["files"] as Dictionary<string, object>;
		foreach( KeyValuePair<string, object> dir in dirs ) {
			Dictionary<string, string> entries = new Dictionary<string, string>();
			foreach( KeyValuePair<string, object> file in (Dictionary<string, object>)dir.Value ) {
				entries[file.Key] = file.Value.ToString();
				// One per file across all folders, e.g. folders of 3 and 5 files give 8.
				count++;
			}
			files[dir.Key] = entries;
		}

		_serverFiles = files;
		serverBundleFiles = count;
		_serverHash = hash;
		needFilelistUpdate = false;
	}

	/// <summary>
	/// sum ファイルのハッシュと取得済み一覧のハッシュを比べる。
	/// 違えば(まだ一覧が無くても) true を返し、次の一覧取得を強制する。
	/// </summary>
	public bool checkServerHash( string hash )
	{
		// Case-insensitive, so "AB12" matches "ab12"; with no list yet (_serverHash null), any
		// hash counts as changed.
		if( _serverHash != null && string.Equals( _serverHash, hash, StringComparison.OrdinalIgnoreCase ) ) {
			return false;
		}
		needFilelistUpdate = true;
		return true;
	}

	/// <summary>
	/// ダウンロードしたデータの SHA1 を一覧と照合する
	/// </summary>
	public SHA1COMP checkSHA1( string dir, string path, string sha1 )
	{
		Dictionary<string, string> entries;
		string serverSHA1;
		// A folder or file absent from the list gives NOT_INLIST before any SHA1 comparison.
		if( !_serverFiles.TryGetValue( dir, out entries ) || !entries.TryGetValue( path, out serverSHA1 ) ) {
			return SHA1COMP.NOT_INLIST;
		}
		return string.Equals( serverSHA1, sha1, StringComparison.OrdinalIgnoreCase ) ? SHA1COMP.SUM_OK : SHA1COMP.SUM_ERROR;
	}

	/// <summary>
	/// サーバーにそのアセット(拡張子なしの名前)があるか
	/// </summary>
	public bool isServerFileExists( string dir, string name )
	{
		Dictionary<string, string> entries;
		// The list's keys carry the bundle extension, so it is appended to the bare name before
		// lookup.
		return _serverFiles.TryGetValue( dir, out entries ) && entries.ContainsKey( name + AssetBundleManager.BundleExt );
	}

	/// <summary>
	/// サーバーにあって端末に無いファイルを "フォルダ/ファイル名" で返す。
	/// dirs が null なら全フォルダ、ignoreDirs のフォルダは除く。
	/// </summary>
	public List<string> getNonExistFileList( List<string> dirs, List<string> ignoreDirs )
	{
		List<string> result = new List<string>();
		string root = FileLoader.GetDocumentsPath() + "/Bundle/";
		foreach( KeyValuePair<string, Dictionary<string, string>> dir in _serverFiles ) {
			// dirs, when given, is an allow-list and ignoreDirs a block-list; a folder in both is
			// skipped.
			if( (dirs != null && !dirs.Contains( dir.Key )) || (ignoreDirs != null && ignoreDirs.Contains( dir.Key )) ) {
				continue;
			}
			foreach( string file in dir.Value.Keys ) {
				// Only presence is checked; a file that exists with other content is not listed.
				if( !File.Exists( root + dir.Key + "/" + file ) ) {
					result.Add( dir.Key + "/" + file );
				}
			}
		}
		return result;
	}
}
