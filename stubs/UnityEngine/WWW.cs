/*
 * Stand-in for UnityEngine.WWW, WWWForm and Caching of the Unity 4 engine. file:// and
 * jar:file://<folder>!/<path> read local files at once; http(s) requests run through
 * System.Net.Http on a background task, so isDone turns true off the main thread. Web requests go
 * to this machine: the scheme, host and port of an http(s) URL to another host are replaced by
 * env GAME_SERVER_URL (unset: the request fails without a connection). A download holds an
 * asset bundle when its bytes begin with a Unity 4 bundle signature ("UnityRaw" or "UnityWeb"); the
 * bundle's assets are not read. Caching keeps a file per cached URL and version under
 * <data folder>/Caching.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWW : IDisposable
	{
		#region Fields
		static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

		readonly string _url;
		readonly CancellationTokenSource _cancel = new CancellationTokenSource();
		byte[] _bytes = new byte[0];
		string _error;
		volatile bool _isDone;
		Texture2D _texture;
		AssetBundle _assetBundle;
		#endregion

		#region Constructors
		public WWW(string url)
		{
			_url = url;
			Start(null, null, null);
		}

		public WWW(string url, byte[] postData)
		{
			_url = url;
			Start(postData ?? new byte[0], null, null);
		}

		public WWW(string url, byte[] postData, Hashtable headers)
		{
			_url = url;
			Start(postData, headers, null);
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			_url = url;
			Hashtable table = new Hashtable();
			if(headers != null)
			{
				foreach(KeyValuePair<string, string> header in headers)
					table[header.Key] = header.Value;
			}
			Start(postData, table, null);
		}

		public WWW(string url, WWWForm form)
		{
			_url = url;
			Start(form.data, form.headers, null);
		}

		/// <summary>A download kept in the cache under its URL and version when it succeeds.</summary>
		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			string cached = Caching.FileFor(url, version);
			if(File.Exists(cached))
				return new WWW(url, File.ReadAllBytes(cached), true);
			return new WWW(url, null, null, cached);
		}

		WWW(string url, byte[] bytes, bool fromCache)
		{
			_url = url;
			_bytes = bytes;
			_isDone = true;
		}

		WWW(string url, byte[] postData, Hashtable headers, string cacheFile)
		{
			_url = url;
			Start(postData, headers, cacheFile);
		}
		#endregion

		#region Request
		void Start(byte[] postData, Hashtable headers, string cacheFile)
		{
			if(string.IsNullOrEmpty(_url))
			{
				Finish(null, "Empty URL");
				return;
			}
			string localPath = LocalPath(_url);
			if(localPath != null)
			{
				if(File.Exists(localPath))
					Finish(File.ReadAllBytes(localPath), null);
				else
					Finish(null, "Couldn't open file " + localPath);
				if(cacheFile != null && _error == null)
					Caching.Store(cacheFile, _bytes);
				return;
			}
			if(!_url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !_url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
			{
				Finish(null, "<url> malformed");
				return;
			}
			HttpRequestMessage request;
			try
			{
				request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, Redirect(_url));
			}
			catch(Exception e)
			{
				Finish(null, e.Message);
				return;
			}
			if(postData != null)
				request.Content = new ByteArrayContent(postData);
			if(headers != null)
			{
				foreach(DictionaryEntry header in headers)
				{
					string key = header.Key.ToString();
					string value = header.Value == null ? "" : header.Value.ToString();
					if(!request.Headers.TryAddWithoutValidation(key, value) && request.Content != null)
					{
						request.Content.Headers.Remove(key);
						request.Content.Headers.TryAddWithoutValidation(key, value);
					}
				}
			}
			if(postData != null && !request.Content.Headers.Contains("Content-Type"))
				request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
			CancellationToken token = _cancel.Token;
			Task.Run(async () =>
			{
				try
				{
					using(HttpResponseMessage response = await s_client.SendAsync(request, token))
					{
						byte[] body = await response.Content.ReadAsByteArrayAsync(token);
						if((int)response.StatusCode >= 400)
						{
							Finish(body, (int)response.StatusCode + " " + response.ReasonPhrase);
							return;
						}
						if(cacheFile != null)
							Caching.Store(cacheFile, body);
						Finish(body, null);
					}
				}
				catch(Exception e)
				{
					Finish(null, token.IsCancellationRequested ? "aborted" : e.Message);
				}
			});
		}

		void Finish(byte[] bytes, string error)
		{
			_bytes = bytes ?? new byte[0];
			_error = error;
			_isDone = true;
		}

		/// <summary>The file a file:// or jar:file://folder!/path URL names, or null for another scheme.</summary>
		static string LocalPath(string url)
		{
			string rest;
			if(url.StartsWith("jar:file://", StringComparison.OrdinalIgnoreCase))
			{
				rest = Uri.UnescapeDataString(url.Substring("jar:file://".Length));
				int bang = rest.IndexOf('!');
				if(bang >= 0)
					rest = rest.Substring(0, bang) + "/" + rest.Substring(bang + 1).TrimStart('/');
				return rest;
			}
			if(url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				return Uri.UnescapeDataString(url.Substring("file://".Length));
			return null;
		}

		/// <summary>A URL to another machine, with its scheme, host and port replaced by GAME_SERVER_URL.</summary>
		static string Redirect(string url)
		{
			Uri uri = new Uri(url);
			if(uri.IsLoopback)
				return url;
			string server = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
			if(string.IsNullOrEmpty(server))
				throw new InvalidOperationException("Cannot connect to " + uri.Host + " (no GAME_SERVER_URL)");
			return server.TrimEnd('/') + uri.PathAndQuery;
		}
		#endregion

		#region State
		public string url
		{
			get { return _url; }
		}

		public bool isDone
		{
			get { return _isDone; }
		}

		public float progress
		{
			get { return _isDone ? 1f : 0f; }
		}

		/// <summary>null on success.</summary>
		public string error
		{
			get { return _isDone ? _error : null; }
		}

		public byte[] bytes
		{
			get { return _isDone ? _bytes : new byte[0]; }
		}

		public string text
		{
			get
			{
				if(!_isDone)
					return "";
				string text = Encoding.UTF8.GetString(_bytes);
				return text.Length > 0 && text[0] == '\uFEFF' ? text.Substring(1) : text;
			}
		}

		/// <summary>A blank texture: images are not decoded.</summary>
		public Texture2D texture
		{
			get
			{
				if(_texture == null)
					_texture = new Texture2D(8, 8);
				return _texture;
			}
		}

		/// <summary>The bundle of a finished download that begins with a bundle signature, else null.</summary>
		public AssetBundle assetBundle
		{
			get
			{
				if(_assetBundle == null && _isDone && _error == null && (HasPrefix("UnityRaw") || HasPrefix("UnityWeb")))
					_assetBundle = new AssetBundle();
				return _assetBundle;
			}
		}

		bool HasPrefix(string signature)
		{
			return _bytes.Length >= signature.Length && Encoding.ASCII.GetString(_bytes, 0, signature.Length) == signature;
		}

		public void Dispose()
		{
			if(!_isDone)
				_cancel.Cancel();
		}
		#endregion

		#region Escaping
		public static string EscapeURL(string s)
		{
			return WebUtility.UrlEncode(s);
		}
		#endregion
	}

	public sealed class WWWForm
	{
		readonly StringBuilder _body = new StringBuilder();

		public void AddField(string fieldName, string value)
		{
			if(_body.Length > 0)
				_body.Append('&');
			_body.Append(WWW.EscapeURL(fieldName)).Append('=').Append(WWW.EscapeURL(value ?? ""));
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}

		public byte[] data
		{
			get { return Encoding.UTF8.GetBytes(_body.ToString()); }
		}

		public Hashtable headers
		{
			get
			{
				Hashtable headers = new Hashtable();
				headers["Content-Type"] = "application/x-www-form-urlencoded";
				return headers;
			}
		}
	}

	public sealed class Caching
	{
		static string Folder
		{
			get { return Path.Combine(Application.DataDirectory, "Caching"); }
		}

		internal static string FileFor(string url, int version)
		{
			byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(url ?? ""));
			return Path.Combine(Folder, Convert.ToHexString(hash) + "_" + version);
		}

		internal static void Store(string file, byte[] bytes)
		{
			Directory.CreateDirectory(Folder);
			File.WriteAllBytes(file, bytes);
		}

		public static bool IsVersionCached(string url, int version)
		{
			return File.Exists(FileFor(url, version));
		}

		public static bool CleanCache()
		{
			if(Directory.Exists(Folder))
				Directory.Delete(Folder, true);
			return true;
		}
	}
}
