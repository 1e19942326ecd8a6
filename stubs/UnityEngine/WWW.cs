// Stand-in for the Unity engine API (not Unity itself): WWW and WWWForm over real HTTP (HttpClient).
// UNITY_WWW_REDIRECT ("127.0.0.1:PORT") sends every request whose host is not loopback to this machine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.None, UseCookies = false });

		readonly string _url;
		internal Task task;
		volatile bool done;
		string _error;
		byte[] _bytes = new byte[0];
		Dictionary<string, string> _headers = new Dictionary<string, string>();

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, byte[] postData, Hashtable headers)
		{
			_url = url;
			if (url != null && url.StartsWith("file://")) {
				task = Task.Run(() => ReadFile(url.Substring(7)));
				FrameLoop.requests.Add(this);
				return;
			}
			var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, Redirect(url));
			if (postData != null) req.Content = new ByteArrayContent(postData);
			if (headers != null)
				foreach (DictionaryEntry h in headers) {
					string k = h.Key.ToString(), v = h.Value == null ? "" : h.Value.ToString();
					if (!req.Headers.TryAddWithoutValidation(k, v) && req.Content != null) {
						req.Content.Headers.Remove(k);
						req.Content.Headers.TryAddWithoutValidation(k, v);
					}
				}
			if (postData != null && req.Content.Headers.ContentType == null)
				req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
			task = Send(req);
			FrameLoop.requests.Add(this);
		}

		static string Redirect(string url)
		{
			string to = Environment.GetEnvironmentVariable("UNITY_WWW_REDIRECT");
			Uri u;
			if (string.IsNullOrEmpty(to) || !Uri.TryCreate(url, UriKind.Absolute, out u) || u.IsLoopback) return url;
			if (u.Scheme != "http" && u.Scheme != "https") return url;
			return "http://" + to + u.PathAndQuery;
		}

		void ReadFile(string path)
		{
			try {
				_bytes = System.IO.File.ReadAllBytes(path);
			} catch (Exception) {
				_error = "Couldn't open file " + path;
			} finally {
				done = true;
			}
		}

		async Task Send(HttpRequestMessage req)
		{
			try {
				using (HttpResponseMessage res = await client.SendAsync(req).ConfigureAwait(false)) {
					byte[] body = await res.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					var hs = new Dictionary<string, string>();
					hs["STATUS"] = "HTTP/" + res.Version + " " + (int)res.StatusCode + " " + res.ReasonPhrase;
					foreach (var h in res.Headers) hs[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					foreach (var h in res.Content.Headers) hs[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					_headers = hs;
					_bytes = body;
					if (!res.IsSuccessStatusCode) _error = (int)res.StatusCode + " " + res.ReasonPhrase;
				}
			} catch (Exception e) {
				while (e.InnerException != null) e = e.InnerException;
				_error = e.Message;
			} finally {
				req.Dispose();
				done = true;
			}
		}

		public string url { get { return _url; } }
		public bool isDone { get { return done; } }
		public string error { get { return done ? _error : null; } }
		public float progress { get { return done ? 1f : 0f; } }
		public float uploadProgress { get { return done ? 1f : 0f; } }
		public byte[] bytes { get { return done ? _bytes : new byte[0]; } }
		public int size { get { return done ? _bytes.Length : 0; } }
		public string text { get { return done ? Encoding.UTF8.GetString(_bytes) : ""; } }
		public Dictionary<string, string> responseHeaders { get { return done ? _headers : new Dictionary<string, string>(); } }

		public Texture2D texture
		{
			get {
				var t = new Texture2D();
				if (done) t.LoadImage(_bytes);
				return t;
			}
		}

		public AudioClip audioClip { get { return new AudioClip(); } }
		public AssetBundle assetBundle { get { return done && _error == null ? new AssetBundle { data = _bytes } : null; } }

		public void Dispose() { }
	}

	public sealed class WWWForm
	{
		readonly StringBuilder body = new StringBuilder();

		public void AddField(string fieldName, string value)
		{
			if (body.Length > 0) body.Append('&');
			body.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? ""));
		}

		public byte[] data { get { return Encoding.UTF8.GetBytes(body.ToString()); } }

		public Hashtable headers
		{
			get {
				var h = new Hashtable();
				h["Content-Type"] = "application/x-www-form-urlencoded";
				return h;
			}
		}
	}
}
