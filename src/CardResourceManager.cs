/*
 * Wraps AssetBundleManager for card icon textures in Bundle/Card_Icon. Requested names go into one
 * list and fetched textures into a cache. UnloadResouces clears both and releases each name from
 * the manager, and callers poll GetTexture after LoadIconTexture until it is non-null.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// カードリスト用アイコンテクスチャの管理。
/// LoadIconTexture で読み込みを依頼し、GetTexture が読めるまで null を返す。
/// 読み込んだ名前を覚えておき、UnloadResouces でまとめてバンドルから解放する。
/// </summary>
public class CardResourceManager : MonoBehaviour
{
	static readonly string _iconPath = "Bundle/Card_Icon";

	private List<string>					_requested;		// 読み込み依頼済みの名前
	private Dictionary<string, Texture2D>	_loaded;		// 取得済みのテクスチャ
	private Texture							_dummyIcon;

	void Awake()
	{
		_requested	= new List<string>();
		_loaded		= new Dictionary<string, Texture2D>();
		_dummyIcon	= null;
	}

	public void LoadIconTexture(string name)
	{
		// Each name is requested once until UnloadResouces clears the list.
		if (_requested.Contains(name)) {
			return;
		}
		AssetBundleManager.Get().LoadRequest(typeof(Texture2D), _iconPath, name);
		_requested.Add(name);
	}

	public Texture2D GetTexture(string name)
	{
		Texture2D tex = null;
		if (_loaded.TryGetValue(name, out tex)) {
			return tex;
		}
		// The first non-null result is cached so later calls skip the manager's scan.
		tex = AssetBundleManager.Get().GetObject(typeof(Texture2D), name, _iconPath) as Texture2D;
		if (tex != null) {
			_loaded[name] = tex;
		}
		return tex;
	}

	public bool IsExist(string name)
	{
		return _requested.Contains(name) || _loaded.ContainsKey(name);
	}

	public void UnloadResouces(int id)
	{
		UnloadResouces(id, false);
	}

	/// <summary>
	/// 読み込んだ数が keepNum を超えたら全て解放する。
	/// force でなければ読み込み待ちがある間は解放しない。
	/// </summary>
	public void UnloadResouces(int keepNum, bool force)
	{
		// Example: with keepNum 50, 51 requested names trigger a release, while 50 are kept unless
		// forced.
		if (_requested.Count <= keepNum && !force) {
			return;
		}
		if (!force && AssetBundleManager.Get().GetLoadRequestNum() > 0) {
			return;
		}

		AssetBundleManager manager = AssetBundleManager.Get();
		foreach (string name in _requested) {
			manager.ReleaseObject(name);
		}
		_requested.Clear();
		_loaded.Clear();
	}

	public Texture GetDummyIconTex()
	{
		if (_dummyIcon == null) {
			_dummyIcon = Resources.Load("2D/Texture/Common/cha_2d_icon_Blank") as Texture;
		}
		return _dummyIcon;
	}
}
