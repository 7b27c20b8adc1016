// Stand-in for UnityEngine.WWW: real HTTP (GET, or POST with a body) through System.Net.Http; file:// reads the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public partial class WWW : IDisposable
	{
		static readonly HttpClient s_http = new HttpClient();
		readonly Task m_task;
		byte[] m_bytes = new byte[0];
		string m_error;
		readonly Dictionary<string, string> m_headers = new Dictionary<string, string>();

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			m_task = Task.Run(() => Fetch(Rewrite(url), postData, headers));
		}
		public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);

		async Task Fetch(string url, byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				if (url.StartsWith("file://")) { m_bytes = File.ReadAllBytes(url.Substring(7)); return; }
				var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null)
				{
					req.Content = new ByteArrayContent(postData);
					req.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
				}
				foreach (var h in headers ?? new Dictionary<string, string>())
				{
					if (req.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)) { req.Content.Headers.Remove(h.Key); req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value); }
					else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
				using var resp = await s_http.SendAsync(req).ConfigureAwait(false);
				m_bytes = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
				lock (m_headers)
				{
					m_headers["STATUS"] = "HTTP/" + resp.Version + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
					foreach (var h in resp.Headers.Concat(resp.Content.Headers)) m_headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
				}
				if (!resp.IsSuccessStatusCode) m_error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
			}
			catch (Exception e) { m_error = e.InnerException?.Message ?? e.Message; }
		}

		public string url { get; }
		public bool isDone => m_task.IsCompleted;
		public float progress => isDone ? 1f : 0f;
		public string error => isDone ? m_error : null;
		public byte[] bytes => isDone ? m_bytes : new byte[0];
		public string text => Encoding.UTF8.GetString(bytes);
		public Dictionary<string, string> responseHeaders { get { lock (m_headers) return isDone ? new Dictionary<string, string>(m_headers) : new Dictionary<string, string>(); } }
		// Bundles hold no assets in this stand-in.
		public AssetBundle assetBundle => isDone && m_error == null ? new AssetBundle() : null;
		public void Dispose() { }
	}
}
