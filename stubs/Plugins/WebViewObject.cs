// Stand-in for the unity-webview plugin's WebViewObject (no web view): keeps URL, margins, cookie and visibility; CallFromJS is a page talking to the game.
using System;
using UnityEngine;

public class WebViewObject : MonoBehaviour {
	Action<string> _callback;
	bool _visible;

	public string Url { get; private set; }
	public string Cookie { get; private set; }
	public int Left { get; private set; }
	public int Top { get; private set; }
	public int Right { get; private set; }
	public int Bottom { get; private set; }

	public void Init(Action<string> cb, string userAgent) { _callback = cb; }
	public void LoadURL(string url) { Url = url; }
	public void SetMargins(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
	public void SetCookie(string name, string value, string path, string domain) { Cookie = name + "=" + value + "; path=" + path + "; domain=" + domain; }
	public void SetVisibility(bool v) { _visible = v; }
	public bool GetVisibility() { return _visible; }
	public bool CanGoBack() { return false; }
	public void Reload() {}
	public void PostData(GameObject go) {}

	// What the page's script sends ("GoPresent", "GoWeb?url", ...), handed to Init's callback.
	public void CallFromJS(string message) {
		if (_callback != null) _callback(message);
	}
}
