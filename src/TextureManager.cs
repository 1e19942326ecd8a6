/*
 * Loads textures from local files in queued order and lets callers refer to them by index or name.
 * LoadTexture records the file's base name in _loadingList and queues the path. Update starts one
 * LoadLocal coroutine per frame. LoadLocal reads the file as an asset bundle or a PNG/JPG image
 * and adds the result to _textureList. Index lookups map a _loadingList position to the loaded
 * texture by that shared name.
 */
#define DISP_DEBUG_LOG

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
 
public class TextureManager : MonoBehaviour {		
	Queue 					_loadWait;
	List<Texture2D> 		_textureList;
	/// <summary>
	/// Positions here are the indexes handed out by LoadTexture; names are added at queue time,
	/// before loading finishes.
	/// </summary>
	List<string> 			_loadingList;
	
	void Awake()
	{
		_loadWait = new Queue();
		_textureList = new List<Texture2D>();
		_loadingList = new List<string>();
	}
	
	void Update()
	{
		// One load starts per frame, e.g. three queued paths start over three frames.
		if(_loadWait.Count > 0)
		{
			string path = (string)_loadWait.Dequeue();
			StartCoroutine("LoadLocal", path); 
		}
	}
	
	void OnDestroy()
	{
		UnloadAll();
		_loadWait = null;
		_loadingList = null;
		_textureList = null;
	}
	
	public int LoadTexture(string path)
	{
		// "dir/tex.png" becomes "tex.png" then "tex"; a file name without '.' makes the next
		// Substring throw.
		string texName = path.Substring(path.LastIndexOf('/')+ 1);
		texName = texName.Substring(0, texName.LastIndexOf('.'));
		
		// A repeated base name returns the first index without queuing again, even if the
		// directory differs.
		if (_loadingList.Contains(texName))
		{
			int outIndex = _loadingList.IndexOf(texName);
			return outIndex;
		}
		
		_loadWait.Enqueue(path);
		_loadingList.Add(texName);
		
		// The new entry's position; it stays valid until UnloadAll clears the list.
		return _loadingList.Count-1;
	}
	public Texture2D GetTexture(string name)
	{
		DebugUtils.Log("GetTexture( " +name+ " )", eDebugLogLevel.Verbose);
		foreach(Texture2D tex2d in _textureList)
		{
			// Linear scan; the first texture with a matching name wins.
			if(tex2d.name == name)
			{
				return tex2d;
			}
		}
		return null;
	}

	/// <summary>
	/// Takes the index LoadTexture returned; null while that texture is loading or if its load
	/// failed.
	/// </summary>
	public Texture2D GetTexture( int index )
	{
		if(index < 0 || index >= _loadingList.Count) {
			return null;
		}
		
		Texture2D tex = GetTexture(_loadingList[index]);
		
		return tex;
	}
	
	// atlas에서 NGUI texture 사용을 위해 필요한 함수
	// 순서대로 등록되어있으니 이름을 불러오면 index를 갖고온다.
	public int GetIndex(string texName)
	{
		int index = 0;
		
		foreach(Texture2D texture in _textureList)
		{
			if(texture.name == texName)
			{
				// Returns -1 until the texture has finished loading, even if it is queued; the
				// result is its _loadingList position.
				return _loadingList.IndexOf(texName);
			}
			index++;
		}
		return -1;
	}
	
	public bool IsExist(string texName)
	{
		// True once queued, whether or not the load has finished or succeeded.
		return _loadingList.Contains(texName);
	}
	
	public void UnloadAll()
	{
		DebugUtils.Log("TextureManager.UnloadAll()", eDebugLogLevel.Verbose);
		// The null checks let this run after OnDestroy has nulled the fields; clearing the lists
		// drops the references without destroying the textures.
		if(_loadWait != null)
		{
			_loadWait.Clear();
		}
		
		if(_loadingList != null)
		{
			_loadingList.Clear();
		}
		
		if(_textureList != null)
		{
			_textureList.Clear();
		}
	}
	
	IEnumerator LoadLocal (string path)
	{
		DebugUtils.Log("LoadLocal( " +path+ " )", eDebugLogLevel.Verbose);
		// The path must be an absolute local path, since it is turned into a file URL.
		string url	= "file://" + path;
		WWW wwwLoader = new WWW(url);
		
		yield return wwwLoader;		
		
		if(wwwLoader.error == null && wwwLoader.isDone)
		{
			DebugUtils.Log("Load Success!", eDebugLogLevel.Verbose);
			string name = path.Substring(path.LastIndexOf('/')+ 1);
			// The bundle check comes first, so a bundle name that also contains ".png" is treated
			// as a bundle.
			if(name.Contains(AssetBundleManager.BundleExt))
			{
				AssetBundle bundle 	= wwwLoader.assetBundle;
				DebugUtils.Assert(bundle != null, "AssetBundle == null ( " +name+ ")\n");
				string texName = name.Substring(0, name.LastIndexOf('.'));
				
				// The asset inside the bundle must be named like the file minus its extension.
				AssetBundleRequest req = bundle.LoadAsync(texName, typeof(Texture2D));
				yield return req;
				
				Texture2D data = req.asset as Texture2D;
				
				data.name = texName;
				_textureList.Add(data);
				
				// false unloads the bundle but keeps the loaded texture usable.
				bundle.Unload(false);
			}
			else if(name.Contains(".png") || name.Contains(".jpg"))
			{
				byte[] binData 	= wwwLoader.bytes;
				// The 1x1 size is replaced by LoadImage with the image's real size; files with
				// other extensions load but add no texture.
				Texture2D data = new Texture2D(1, 1, TextureFormat.ARGB32, false);
				data.LoadImage(binData);
				string texName = name.Substring(0, name.LastIndexOf('.'));
				
				data.name = texName;
				_textureList.Add(data);
			}
		}
		else
		{
			DebugUtils.Log("ERROR on Loading: " + path, eDebugLogLevel.Verbose);
			DebugUtils.Assert(false, wwwLoader.error);
		}
		wwwLoader.Dispose();
		wwwLoader = null;
	}
}
