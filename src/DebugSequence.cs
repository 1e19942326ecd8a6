/*
 * Debug battle scene controller that toggles a GUI object and a fake boss, and cycles between two
 * background sets. Set 0 is the textures already on the front and back renderers, and set 1 is
 * loaded from Resources in Awake. SwitchBG advances the index modulo BG_MAX, swaps in any non-null
 * textures and tints the cloud with the matching color.
 */
using System;

using UnityEngine;

public class DebugSequence : MonoBehaviour
{
	public GameObject _objGUI = null;
	public GameObject _bgFront = null;
	public GameObject _bgBack = null;
	public GameObject _bgCloud = null;
	public GameObject _fakeBoss = null;

	const int	BG_MAX = 2;
	/// <summary>
	/// One cloud tint per background set. It needs BG_MAX entries because SwitchBG indexes it by
	/// _bg.
	/// </summary>
	readonly Color[] _cloudCol = {
		new Color(251.0f/255.0f, 176.0f/255.0f, 176.0f/255.0f, 1.0f),
		new Color(173.0f/255.0f, 151.0f/255.0f, 236.0f/255.0f, 1.0f),
	};

	private Texture[]	_bgTexBack = null;
	private Texture[]	_bgTexFront = null;
	private int			_bg = 0;

	void Awake()
	{
		_objGUI.SetActive(false);
		_fakeBoss.SetActive(false);

		_bg = 0;
		_bgTexFront = new Texture[BG_MAX];
		_bgTexBack = new Texture[BG_MAX];

		_bgTexFront[0] = _bgFront.renderer.material.mainTexture;
		_bgTexBack[0] = _bgBack.renderer.material.mainTexture;

		// Both paths use test set 02, formatted as two digits.
		string frontBG = string.Format( "Environment/Texture/bg_battle_test{0:D2}_front", 2 );
		string backBG = string.Format( "Environment/Texture/bg_battle_test{0:D2}_mid", 2 );

		_bgTexFront[1] = Resources.Load(frontBG, typeof(Texture)) as Texture;
		_bgTexBack[1] = Resources.Load(backBG, typeof(Texture)) as Texture;
	}

	void Update () {
	}

	/// <summary>
	/// Drops the texture references first so that UnloadUnusedAssets can free them.
	/// </summary>
	void OnDestroy() {
		for (int i = 0; i < BG_MAX; i++) {
			_bgTexBack[i] = null;
			_bgTexFront[i] = null;
		}
		_bgTexBack = null;
		_bgTexFront = null;
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}

	void ReturnToMap() {
		SequenceManager.ChangeSequence("Map");
	}

	void SwitchBG() {
		_bg++;
		_bg %= BG_MAX;
		if (_bgTexFront[_bg] != null) {
			_bgFront.renderer.material.mainTexture = _bgTexFront[_bg];
		}
		if (_bgTexBack[_bg] != null) {
			_bgBack.renderer.material.mainTexture =_bgTexBack[_bg];
		}
		_bgCloud.renderer.material.color = _cloudCol[_bg];
	}

	void SwitchGUI() {
		bool flag = _objGUI.activeInHierarchy;
		_objGUI.SetActive(!flag);
	}

	void FakeBoss() {
		bool flag = _fakeBoss.activeInHierarchy;
		_fakeBoss.SetActive(!flag);
	}
}
