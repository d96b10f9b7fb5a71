// Stand-in for UnityEngine's WWW and WWWForm: the request is done when the constructor returns (file:// read from disk, http(s):// through HttpClient honouring http_proxy).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Runs each request to the end inside the WWW constructor, so isDone is always true and error
	/// and text are ready at once, unlike Unity, whose WWW loads in the background.
	/// </summary>
	public sealed class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) { m_fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
	}

	public sealed class WWW : IDisposable
	{
		readonly string m_url;
		byte[] m_bytes = new byte[0];
		string m_error;

		public WWW(string url) : this(url, (WWWForm)null) { }
		public WWW(string url, WWWForm form)
		{
			m_url = url;
			try {
				if (url == null) throw new ArgumentNullException("url");
				if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) ReadFile(url);
				else if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) Request(url, form);
				else m_error = "<url> malformed";
			} catch (Exception e) {
				m_error = e.Message;
				m_bytes = new byte[0];
			}
		}

		void ReadFile(string url)
		{
			// The path as written after "file://" first (it may hold spaces or '#'), then as a URI.
			string path = url.Substring("file://".Length);
			if (!File.Exists(path)) {
				try { path = new Uri(url).LocalPath; } catch (UriFormatException) { }
			}
			if (!File.Exists(path)) { m_error = "Couldn't open file " + path; return; }
			m_bytes = File.ReadAllBytes(path);
		}

		void Request(string url, WWWForm form)
		{
			string proxy = Environment.GetEnvironmentVariable("http_proxy");
			HttpClientHandler handler = new HttpClientHandler();
			if (!string.IsNullOrEmpty(proxy)) {
				handler.Proxy = new WebProxy(proxy.Contains("://") ? proxy : "http://" + proxy);
				handler.UseProxy = true;
			} else {
				handler.UseProxy = false;
			}
			using (HttpClient client = new HttpClient(handler)) {
				client.Timeout = TimeSpan.FromSeconds(10);
				HttpResponseMessage response;
				if (form == null) response = client.GetAsync(url).GetAwaiter().GetResult();
				else using (var content = new FormUrlEncodedContent(form.m_fields)) response = client.PostAsync(url, content).GetAwaiter().GetResult();
				using (response) {
					m_bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
					if (!response.IsSuccessStatusCode) m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
		}

		public bool isDone { get { return true; } }
		public string error { get { return m_error; } }
		public string text { get { return Encoding.UTF8.GetString(m_bytes); } }
		public Texture2D texture {
			get {
				Texture2D t = new Texture2D(2, 2);
				t.LoadImage(m_bytes);
				return t;
			}
		}
		public void Dispose() { }
	}
}
