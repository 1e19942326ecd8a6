// データ：会話シーン情報
using System;
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;


/// <summary>
/// One conversation chapter; dramaDataBase groups these by dramaID and keeps each group ordered by
/// chapter.
/// </summary>
public class daDrama
{
	public int dramaID;
	public int chapter;
	public string[] charaList;
	public string[] opening;
	public string[] ending;
	/// <summary>
	/// Set by dramaDataBase.add to the server time of the last store; getVersion returns it, or 0
	/// when there is no entry.
	/// </summary>
	public int ver;		// server time

	public daDrama()
	{}

	public bool isExecutable()
	{
		// A drama can run only with at least one character and at least one opening or ending
		// line; if both line arrays are empty, it returns false.
		if( charaList == null || charaList.Length == 0 ) 
			return false;
		if( opening == null || opening.Length == 0 ) {
			if( ending == null || ending.Length == 0 )
				return false;
		}
		return true;
	}
}


public class daDramaMaster
{
	public string[][] dramadata;
	public string[] chapter_list;
	public string[] chara_data_list;
}


public class QuestMaster
{
	public daDramaMaster drama;
	public string name;
	public int type;
	public int quest_id;
	public int place_id;
}


public class dramaDataBase
{
	/// <summary>
	/// Despite the note, add and Load key the lists by dramaID, and each list is kept sorted by
	/// chapter in ascending order.
	/// </summary>
	private Dictionary<int, List<daDrama>> dramaDB;	// key: questID, value: list[daDrama]

	public dramaDataBase()
	{
		// Building the database reads the saved file at once, so a new instance starts with the
		// last saved contents, or empty.
		Load();
	}

	public void add(daDrama drama, bool isSave)
	{
		if( dramaDB == null ) return;

		drama.ver = DataManager.getServerTime();
		if( !dramaDB.ContainsKey(drama.dramaID) ) {
			List<daDrama> l = new List<daDrama>();
			l.Add(drama);
			dramaDB.Add(drama.dramaID, l);
		} else { // add
			List<daDrama> l = dramaDB[drama.dramaID];

			// check duplication
			bool add = false;
			for( int i = 0; i < l.Count; ++i ) {
				// An entry with the same chapter is replaced rather than appended, so re-adding a
				// chapter updates it in place.
				if( l[i].chapter == drama.chapter ) { // over write
					l[i] = drama;
					add = true;
				}
			}

			if( !add ) {
				l.Add(drama);
			}

			// sort
			l.Sort(delegate(daDrama x, daDrama y){
				// Subtraction gives ascending chapter order; for example, chapters 3, 1, 2 become
				// 1, 2, 3.
				return x.chapter - y.chapter;
			});

			// debug log
			foreach( daDrama d in l ) {
				DebugUtils.Log("DramaInfo " + d.dramaID + "-" + d.chapter, eDebugLogLevel.Verbose);
			}
		}

		// With isSave false, the change stays in memory until a later Save call.
		if( isSave ) {
			Save();
		}
	}

	public List<daDrama> findDrama(int questID)
	{
		if( dramaDB.ContainsKey(questID) ) {
			return dramaDB[questID];
		}
		return null;
	}

	public int getVersion(int questID, int chapter)
	{
		// Returns 0 both when the id has no list and when the chapter is absent from it.
		List<daDrama> list = findDrama(questID);
		if( list == null ) return 0;
		for( int i = 0; i < list.Count; ++i ) {
			if( list[i].chapter == chapter ) {
				return list[i].ver;
			}
		}
		return 0;	// not found drama
	}

	// save data
	public void Save()
	{
		try {
			string path = FileLoader.GetDocumentsPath() + "/drama.data";
			// The whole dictionary is written as MiniJSON text, gzip-compressed, to drama.data
			// under the documents path; any exception is only logged.
			string json = Json.Serialize(dramaDB);
			byte[] c = Ionic.Zlib.GZipStream.CompressString(json);
			NativePlugin.WriteBinary( path, c );
		} catch( System.Exception ex ) {
			DebugUtils.LogError("daDrama.Save Exception: " + ex.ToString() );
		}
	}

	// load data
	private void Load()
	{
		string path = FileLoader.GetDocumentsPath() + "/drama.data";
		// The dictionary is created before any check, so every early return leaves an empty,
		// usable database.
		dramaDB = new Dictionary<int, List<daDrama>>();
		if( !System.IO.File.Exists(path) ) return;

		byte[] bin = NativePlugin.ReadBinary( path );
		if( bin == null ) {
			DebugUtils.LogError("daDrama.Load() file load error. " + dramaDB );
			return;
		}

		string json = null;
		try {
			json = Ionic.Zlib.GZipStream.UncompressString(bin);
			if( json == null ) {
				DebugUtils.LogError("daDrama.Load() error Ionic.Zlib.GZipStream.UncompressString(). ");
				return;
			}
		} catch( System.Exception ex ) {
			DebugUtils.LogError("daDrama.Load Exception: " + ex.ToString() );
		}

		object data = Json.Deserialize(json);
		var dic = data as Dictionary<string, object>;
		if( data == null || dic == null ) {
			DebugUtils.LogError("daDrama.Load() data is null. data:" + data + "dic:" + dic);
			return;
		}

		bool error = false;
		int idx = 0;
		foreach( var kv in dic ) {
			List<object> l = kv.Value as List<object>;
			if( l == null ) {
				DebugUtils.LogError("daDrama.Load() List<object> is null. index:" + idx + " " + kv.ToString());
				error = true;
				break;
			}
			List<daDrama> ld = new List<daDrama>();
			foreach( object o in l ) {
				daDrama drama = new daDrama();
				Json.ToObject(drama, o);

				ld.Add(drama);
			}

			// sort
			ld.Sort(delegate(daDrama x, daDrama y){
				return x.chapter - y.chapter;
			});

			// JSON object keys come back as strings, so they are parsed back to int here.
			dramaDB.Add(int.Parse(kv.Key), ld);
			idx++;
		}

		if( error ) {
			DebugUtils.LogError("daDrama.Load() data load error.");
			// A single malformed entry discards everything loaded so far and leaves the database
			// empty.
			dramaDB = new Dictionary<int, List<daDrama>>();
		}
	}
}
