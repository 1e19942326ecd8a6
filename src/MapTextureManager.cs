/*
 * Keeps the textures for a map screen: quest icons, an area map, a town background and a raid
 * banner. It requests them from AssetBundleManager and picks them up later by name.
 * CreateIconTextures turns ids and special names into icon names, requests the bundle icons and
 * replaces the wanted-name list. It then restarts a coroutine that fills the texture list one
 * frame at a time, loading built-in icons from Resources instead. The single textures are fetched
 * lazily by their Get methods after a Load call. A shared _loadWaitCount tracks requests not yet
 * read back, and UnloadResources releases all bundles only when that count is zero or below and no
 * load request is pending.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MapTextureManager : MonoBehaviour
{
//---------------------------------------------------------------
//	local variables
//---------------------------------------------------------------	

	List<Texture2D> _iconTexList = null;
	List<string> _iconNameList = null;

	string _areaMapTexName = null;
	string _townBGTexName = null;
	string _raidBannerTexName;
	Texture2D _areaMapTex = null;
	Texture2D _townBGTex = null;
    Texture2D _raidBannerTex;
	Texture2D _dummyIcon = null;

	/// <summary>
	/// Raised once for each bundle request made here and lowered when that texture is first read
	/// back; while it is above zero, UnloadResources keeps the bundles loaded.
	/// </summary>
	int _loadWaitCount = 0;

	/// <summary>
	/// GetIconTexName maps these codes to fixed built-in icons. Any positive id is a character
	/// icon, and any other unlisted value falls back to the free icon.
	/// </summary>
	static public readonly int _iconIdMain = 0;
	static public readonly int _iconIdFree = -1;
	static public readonly int _iconIdChain = -2;
	static public readonly int _iconIdEvent = -3;
	static public readonly int _iconIdSpQuest = -4;

	static public readonly string _charaIconPath = "Bundle/Card_Icon";
	static public readonly string _spIconPath = "Bundle/Town";

//---------------------------------------------------------------
//	MonoBehaviour methods
//---------------------------------------------------------------	
	// Use this for initialization
	void Awake() {
		_iconTexList = new List<Texture2D>();
		_iconNameList = new List<string>();

		_areaMapTexName = string.Empty;
		_townBGTexName = string.Empty;
		_areaMapTex = null;
		_townBGTex = null;
        _raidBannerTex = null;
		_dummyIcon = null;

		_loadWaitCount = 0;
	}

	void Start() {
	}
	
	// Update is called once per frame
	void Update() {
	}

	void OnDestroy()
	{
		DebugUtils.Log("PanelMoveInfo.OnDestroy", eDebugLogLevel.Verbose);
		// Coroutines are stopped before the lists are cleared and nulled, so LoadIconTexList
		// cannot run on into a null list.
		StopAllCoroutines();
		DestroyResouces();
		_iconTexList = null;
		_iconNameList = null;
	}

//---------------------------------------------------------------
// 	icon texture methods
//---------------------------------------------------------------	

	public void CreateIconTextures(List<int> idList, List<string> spIconList) {
		// The release is tried before any new request is made, so it only happens when every
		// earlier request has been read back.
		UnloadResources();

		if (idList == null || idList.Count == 0) {
			if(spIconList == null || spIconList.Count == 0) {
				return;
			}
		}

		// Set true when at least one name is not already in the current list; that is what starts
		// a reload.
		bool bAllCashed = false;
		string texName = string.Empty;
		List<string> tmpNameList = new List<string>();

		if (idList != null) {
			foreach (int id in idList) {
				texName = GetIconTexName(id);
				// Duplicate ids map to the same name and are handled once. Ids of zero or below
				// are tracked but not requested from a bundle, because the coroutine loads them
				// from Resources.
				if(!tmpNameList.Contains(texName)) {
					if (!_iconNameList.Contains(texName)) {
						bAllCashed = true;
						if(id > 0 ) {
							LoadIconTexture(_charaIconPath, texName);
						}
					}
					tmpNameList.Add(texName);
				}
			}
		}

		if(spIconList != null) {
			for(int i = 0; i < spIconList.Count; i++ ) {
				if(!tmpNameList.Contains(spIconList[i])) {
					if (!_iconNameList.Contains(spIconList[i])) {
						bAllCashed = true;
						LoadIconTexture(_spIconPath, spIconList[i]);
					}
					tmpNameList.Add(spIconList[i]);
				}
			}
		}

		// If every name was already known, the old list and the running coroutine are left alone.
		// Example: ids {5,5,0} with an empty list request cha_2d_icon_00005 once and track two
		// names.
		if (bAllCashed && tmpNameList.Count > 0) {
			StopCoroutine("LoadIconTexList");

			// Names dropped before their bundle texture was read give back their wait count.
			foreach (string oldName in _iconNameList) {
				if (!tmpNameList.Contains(oldName) && !IsIconTextureExists(oldName) && !IsBuiltinIconName(oldName)) {
					_loadWaitCount--;
				}
			}
			_iconNameList.Clear();
			_iconNameList = tmpNameList;

			// Textures whose names fell out of the new list are dropped, going backwards so
			// RemoveAt does not skip entries.
			for (int i = _iconTexList.Count - 1; i >= 0; i--) {
				if (!_iconNameList.Contains(_iconTexList[i].name)) {
					_iconTexList.RemoveAt(i);
				}
			}
			// The coroutine is started by its string name so that StopCoroutine("LoadIconTexList")
			// can stop it.
			StartCoroutine("LoadIconTexList");
		}

	}

	public Texture2D GetIconTexture(string name) {
		foreach (Texture2D tex in _iconTexList) {
			if (tex.name == name) {
				return tex;
			}
		}
		return (null);
	}

	public string GetIconTexName(int id) {

		if (id == _iconIdMain) {
			return ("main_gui_icon_main_01");
		}

		if (id == _iconIdChain) {
			return ("main_gui_icon_chain_01");
		}

		if (id == _iconIdEvent) {
			return ("main_gui_icon_event_01");
		}

		if (id == _iconIdSpQuest) {
			return ("main_gui_icon_sp_quest");
		}

		if (id > 0) {
			// Example: id 42 gives cha_2d_icon_00042, because D5 pads the id to five digits.
			return (string.Format("cha_2d_icon_{0:D5}", id));
		}

		return ("main_gui_icon_free_01");
	}

	public bool IsIconTextureExists(string name) {
		foreach (Texture2D tex in _iconTexList) {
			if (tex.name == name) {
				return (true);
			}
		}
		return (false);
	}

//---------------------------------------------------------------
// 	area/town/raidBanner bg texture methods
//---------------------------------------------------------------	

	public void LoadAreaMapTex(string texName) {
		DebugUtils.Log("LoadAreaMapTex: name = " + texName, eDebugLogLevel.Verbose);

		// A matching texture that is already loaded needs no request, but a name that is still
		// pending is requested again.
		if (_areaMapTex != null && _areaMapTex.name == texName) {
			return;
		}

		AssetBundleManager.Get().LoadRequest(typeof(Texture2D), "Bundle/Map", texName);
		// A request still unread from an earlier call already holds its count.
		if (_areaMapTex != null || string.IsNullOrEmpty(_areaMapTexName)) {
			_loadWaitCount++;
		}
		// Clearing the texture makes GetAreaMapTex fetch the new name on its next call.
		_areaMapTex = null;
		_areaMapTexName = texName;
	}

	/// <summary>
	/// Returns null until the bundle holds the texture, so callers poll. The first non-null fetch
	/// lowers the wait count once, and later calls return the cached texture.
	/// </summary>
	public Texture2D GetAreaMapTex() {
		if (_areaMapTex == null) {
			_areaMapTex = AssetBundleManager.Get().GetObject(typeof(Texture2D), _areaMapTexName) as Texture2D;
			if (_areaMapTex != null) {
				_loadWaitCount--;
			}
		}
		return (_areaMapTex);
	}

	/// <summary>
	/// Follows the same request-then-poll pattern as the area map, using Bundle/Town.
	/// </summary>
	public void LoadTownBGTex(string texName) {
		DebugUtils.Log("LoadTownBGTex: name = " + texName, eDebugLogLevel.Verbose);

		if (_townBGTex != null && _townBGTex.name == texName) {
			return;
		}

		AssetBundleManager.Get().LoadRequest(typeof(Texture2D), "Bundle/Town", texName);
		if (_townBGTex != null || string.IsNullOrEmpty(_townBGTexName)) {
			_loadWaitCount++;
		}
		_townBGTex = null;
		_townBGTexName = texName;
	}

    public Texture2D GetTownBGTex()
    {
		if (_townBGTex == null) {
            _townBGTex = AssetBundleManager.Get().GetObject(typeof(Texture2D), _townBGTexName) as Texture2D;
			if (_townBGTex != null) {
				_loadWaitCount--;
			}
		}
		return (_townBGTex);
	}

    /// <summary>
    /// Follows the same request-then-poll pattern as the area map, using Bundle/RaidBanner.
    /// </summary>
    public void LoadRaidBannerTex(string texName)
    {
        DebugUtils.Log("LoadRaidBannerTex: name = " + texName, eDebugLogLevel.Verbose);

        if(_raidBannerTex != null && _raidBannerTex.name == texName)
        {
            return;
        }

        AssetBundleManager.Get().LoadRequest(typeof(Texture2D), "Bundle/RaidBanner", texName);
        if (_raidBannerTex != null || string.IsNullOrEmpty(_raidBannerTexName))
        {
            _loadWaitCount++;
        }
        _raidBannerTex = null;
        _raidBannerTexName = texName;
    }

    public Texture2D GetRaidBannerTex()
    {
        if(_raidBannerTex == null)
        {
            _raidBannerTex = AssetBundleManager.Get().GetObject(typeof(Texture2D), _raidBannerTexName) as Texture2D;

            if (_raidBannerTex != null)
            {
                _loadWaitCount--;
            }
        }

        return _raidBannerTex;
    }

	public Texture2D GetDummyIconTex() {
		// The blank icon is loaded from Resources once and cached, so it never touches the wait
		// count.
		if (_dummyIcon == null) {
			_dummyIcon = Resources.Load("2D/Texture/Common/cha_2d_icon_Blank") as Texture2D;
		}
		return (_dummyIcon);
	}

	public void DestroyResouces() {
		if (_iconNameList != null) {
			_iconNameList.Clear();
		}

		if (_iconTexList != null) {
			_iconTexList.Clear();
		}

		_areaMapTex = null;
		_townBGTex = null;
		_dummyIcon = null;

		_areaMapTexName = string.Empty;
		_townBGTexName = string.Empty;
	}

	//*************************************************************
	//**	lccal method
	//*************************************************************	

	private bool IsBuiltinIconName(string name) {
		return (name == GetIconTexName(_iconIdMain) || name == GetIconTexName(_iconIdFree) || name == GetIconTexName(_iconIdChain)
			|| name == GetIconTexName(_iconIdEvent) || name == GetIconTexName(_iconIdSpQuest));
	}

	private void LoadIconTexture(string path, string name) {
		AssetBundleManager.Get().LoadRequest(typeof(Texture2D), path, name);
		_loadWaitCount++;
	}

	IEnumerator LoadIconTexList() {
		AssetBundleManager bundleManager = AssetBundleManager.Get();
		Texture2D tex = null;

		// Names already loaded are skipped. Built-in names load at once from Resources, and the
		// others poll the bundle manager every frame until the texture appears, then give back
		// their wait count.
		foreach (string name in _iconNameList) {
			if (IsIconTextureExists(name)) {
				continue;
			}

			tex = null;
			if (name == "main_gui_icon_free_01"){
				tex = Resources.Load("2D/Texture/Map/main_gui_icon_free_01") as Texture2D;
				yield return (0);
			}
			else if (name == "main_gui_icon_main_01"){
				tex = Resources.Load("2D/Texture/Map/main_gui_icon_main_01") as Texture2D;
				yield return (0);
			}
			else if (name == "main_gui_icon_chain_01"){
				tex = Resources.Load("2D/Texture/Map/main_gui_icon_chain_01") as Texture2D;
				yield return (0);
			}
			else if (name == "main_gui_icon_event_01"){
				tex = Resources.Load("2D/Texture/Map/main_gui_icon_event_01") as Texture2D;
				yield return (0);
			}
			else if (name == "main_gui_icon_sp_quest") {
				tex = Resources.Load("2D/Texture/Map/main_gui_icon_sp_quest") as Texture2D;
			}
			else {
				// This loop ends only when the bundle returns the texture, so a name that never
				// loads leaves the coroutine waiting here.
				while (tex == null) {
					tex = bundleManager.GetObject(typeof(Texture2D), name) as Texture2D;
					yield return (0);
				}
				_loadWaitCount--;
			}
			_iconTexList.Add(tex);
			DebugUtils.Log("IconTexturLoaded: " + tex.name, eDebugLogLevel.Verbose);
            yield return (0);
        }
		DebugUtils.Log("TexListCount = " + _iconTexList.Count, eDebugLogLevel.Verbose);
		yield return (0);
	}

	private void UnloadResources() {
		// Nothing is released while the bundle manager still has load requests pending.
		if (AssetBundleManager.Get().GetLoadRequestNum() > 0) {
			return;
		}

		if (_loadWaitCount <= 0) {
			DebugUtils.Log("AssetBundleManager: ReleaseAll", eDebugLogLevel.Verbose);
			AssetBundleManager.Get().ReleaseAll(false);
			// A count that went below zero is set back to zero after the release.
			_loadWaitCount = 0;
		}
	}
}
