// Stand-in for the Unity engine (UnityEngine): WWW. http(s) is fetched with .NET's HttpClient in the background,
// file:// is read from disk; isDone turns true when the data (or the error) is in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWW : IDisposable
	{
		static readonly HttpClient s_Client = new HttpClient();
		volatile bool m_Done;
		byte[] m_Bytes;
		string m_Error;

		public WWW(string url)
		{
			this.url = url;
			Task.Run(() => Fetch(url));
		}

		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }

		public string url { get; private set; }
		public bool isDone { get { return m_Done; } }
		public float progress { get { return m_Done ? 1f : 0f; } }
		public string error { get { return m_Done ? m_Error : null; } }
		public byte[] bytes { get { return m_Done ? m_Bytes ?? new byte[0] : new byte[0]; } }
		public string text { get { return m_Done && m_Bytes != null ? Encoding.UTF8.GetString(m_Bytes).TrimStart('\uFEFF') : ""; } }
		/// A new texture each time: the image when the data is a PNG, else a blank 8x8 one.
		public Texture2D texture
		{
			get
			{
				Texture2D tex = new Texture2D(8, 8);
				if (m_Done && m_Bytes != null) tex.LoadImage(m_Bytes);
				return tex;
			}
		}
		public void Dispose() { }

		async Task Fetch(string address)
		{
			try
			{
				if (address.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				{
					string path = Uri.UnescapeDataString(address.Substring(7));
					path = path.Length > 2 && path.TrimStart('/').Length > 1 && path.TrimStart('/')[1] == ':' ? path.TrimStart('/') : "/" + path.TrimStart('/');
					if (System.IO.File.Exists(path)) m_Bytes = System.IO.File.ReadAllBytes(path);
					else m_Error = "Couldn't open file " + path;
				}
				else if (address.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || address.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
				{
					using (HttpResponseMessage r = await s_Client.GetAsync(address).ConfigureAwait(false))
					{
						m_Bytes = await r.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
						if (!r.IsSuccessStatusCode) m_Error = (int)r.StatusCode + " " + r.ReasonPhrase;
					}
				}
				else m_Error = "<url> malformed";
			}
			catch (Exception e) { m_Error = e.InnerException != null ? e.InnerException.Message : e.Message; }
			m_Done = true;
		}

		public static string UnEscapeURL(string s) { return s == null ? null : Uri.UnescapeDataString(s.Replace('+', ' ')); }
	}
}
