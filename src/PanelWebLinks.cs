/*
 * Builds the option screen's link buttons from the server environment and opens the pressed link
 * either in the system browser or in a single Panel_Web dialog. Buttons are matched to link types
 * by array position.
 */
using UnityEngine;

/// <summary>
/// オプションのWebリンク一覧(問い合わせ・掲示板・ストア)。
/// URL はサーバーの環境設定から取り、mode_browser が内部ならWebダイアログ、外部ならブラウザで開く。
/// </summary>
public class PanelWebLinks : MonoBehaviour
{
	public GameObject[]	_linkButtons;	// LinkType 順
	public UILabel[]	_linkNames;

	enum LinkType
	{
		Contact,	// cs_url
		BBS,		// bbs_link_url
		Market,		// market_url
		Max,
	}

	private readonly string[] _linkTitle = { "联系我们", "公告板", "商店" };

	private PanelWebDialog	_webDialog;

	public void Initialize()
	{
		gameObject.SetActive(true);

		for (int i = 0; i < _linkButtons.Length; i++) {
			// Buttons past the three link types stay hidden, and a type with an empty URL also
			// hides its button.
			if (i >= (int)LinkType.Max) {
				_linkButtons[i].SetActive(false);
				continue;
			}
			string url = GetURL((LinkType)i);
			_linkButtons[i].SetActive(!string.IsNullOrEmpty(url));
			_linkNames[i].text = GetTitle((LinkType)i);
		}
	}

	string GetURL(LinkType type)
	{
		daEnvironment env = DataManager.environment;
		switch (type) {
		case LinkType.Contact:	return env.cs_url;
		case LinkType.BBS:		return env.bbs_link_url;
		case LinkType.Market:	return env.market_url;
		}
		return string.Empty;
	}

	string GetTitle(LinkType type)
	{
		// A server-given market name replaces the fixed store title.
		if (type == LinkType.Market && !string.IsNullOrEmpty(DataManager.environment.market_name)) {
			return DataManager.environment.market_name;
		}
		return _linkTitle[(int)type];
	}

	// リンクボタン(押されたボタンを引数に受ける)
	void OnClickLink(GameObject button)
	{
		int idx = System.Array.IndexOf(_linkButtons, button);
		// Clicks are ignored while a web dialog is open; the dialog's close callback clears
		// _webDialog so the next link can open.
		if (idx < 0 || idx >= (int)LinkType.Max || _webDialog != null) {
			return;
		}

		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		LinkType type = (LinkType)idx;
		string url = GetURL(type);
		// Any browser mode other than the internal one opens the URL in the system browser.
		if (DataManager.environment.mode_browser != (int)WebBrowserMode.web_internal) {
			Application.OpenURL(url);
			return;
		}

		GameObject obj = Instantiate(Resources.Load("2D/Prefab/Common/Panel_Web")) as GameObject;
		obj.name = "Panel_Web";
		_webDialog = obj.GetComponent<PanelWebDialog>();
		_webDialog.SetWebViewDialog((bool sel) => {
			DebugUtils.Assert(this != null, "在Lambda演算中对象无效");
			if (this == null) {
				return;
			}
			_webDialog.Dismiss(true);
			_webDialog = null;
		}, GetTitle(type), url);
	}
}
