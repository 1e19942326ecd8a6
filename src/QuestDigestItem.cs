/*
 * Shows one quest icon with an optional episode-story label. While the icon texture is not yet
 * available it shows a placeholder, and Update swaps in the real texture from the texture manager
 * once it appears. Initialize must run before the first Update, because Update reads the manager
 * that Initialize stores.
 */
using UnityEngine;

public class QuestDigestItem : MonoBehaviour {
	public UITexture		_iconTex;
	public UILabel			_chapterLabel;
	private MapTextureManager _texManager;
	private string			_iconName;
	private bool			_setIconTex;

	private void Start() {
	}
	
	private void Update() {
		//アイコン画像の更新チェック
		if(_setIconTex && _texManager.IsIconTextureExists(_iconName)) {
			_iconTex.gameObject.SetActive(true);
			_iconTex.enabled = false;
			_iconTex.mainTexture = _texManager.GetIconTexture(_iconName);
			_iconTex.enabled = true;
			if(_chapterLabel.text.Length > 0) {
				_chapterLabel.gameObject.SetActive(true);
			}
			_setIconTex = false;
		}
	}

	public void Initialize(MapTextureManager texManager, int iconID, bool isActive, int episodeNo, int storyNo) {
		_texManager = texManager;
		_iconName = _texManager.GetIconTexName(iconID);
		_iconTex.enabled = false;
		DebugUtils.Log("DigestItem: texName = " + _iconName, eDebugLogLevel.Verbose);
		if(_texManager.IsIconTextureExists(_iconName)) {
			_iconTex.mainTexture = _texManager.GetIconTexture(_iconName);
			_iconTex.enabled = true;
			_setIconTex = false;
		}
		else {
			_iconTex.mainTexture = _texManager.GetDummyIconTex();
			_iconTex.enabled = true;
			_setIconTex = true;
		}

		if(isActive) {
			_iconTex.color = Color.white;
		}
		else {
			_iconTex.color = Color.gray;
		}

		// Example: episode 3 and story 2 give "3-2". The label is shown now only if the real icon
		// is already loaded; otherwise Update shows it later.
		if(episodeNo > 0 && storyNo > 0) {
			_chapterLabel.text = episodeNo + "-" + storyNo;
			_chapterLabel.gameObject.SetActive(!_setIconTex);
		}
		else {
			_chapterLabel.text = string.Empty;
			_chapterLabel.gameObject.SetActive(false);
		}
	}

	public void DestroyItem() {
		_iconTex.enabled = false;
		_iconTex.mainTexture = null;
		gameObject.SetActive(false);
		NGUITools.Destroy(gameObject);
	}

	public void Initialize(MapTextureManager texManager, int iconID, bool isActive) {
		// Passing -1 for both numbers takes the branch that blanks and hides the label.
		Initialize(texManager, iconID, isActive, -1, -1);
	}
}
