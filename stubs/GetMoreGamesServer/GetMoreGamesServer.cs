/*
 * Stands in for the "get more games" web service (ValbezoGetMoreGames): a small HTTP server on this
 * machine (System.Net.HttpListener) answering the POSTs under /GetMoreGamesEndPoint.svc/, whose
 * bodies are encrypted as the game's EncryptorDecryptor does (base64 of the IV then AES-CBC over
 * UTF-8 JSON, the key the SHA-256 of the default key text), and encrypting its answers the same way:
 *   getmoregames      {"gameID"}             -> {"games": [{"gameID", "pictureURL", "link"}...]} (the others)
 *   updateplayergames {"playerID", "gameID"} -> "Update Ok" (remembers the game as played)
 *   getplayedgames    {"playerID"}           -> {"PlayedGames": [...]}
 * The catalogue is the game ids given to Start; played games are kept in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

public static class GetMoreGamesServer
{
	private const string Path = "/GetMoreGamesEndPoint.svc/";
	private const string DefaultKey = "EncryptorDecryptor.DefaultKey";

	private static HttpListener _listener;
	private static string[] _catalogue;
	private static readonly Dictionary<string, HashSet<string>> _playedGames = new Dictionary<string, HashSet<string>>();

	/// <summary>Serves at the address given (for example http://127.0.0.1:8766) until Stop.</summary>
	public static void Start(string url, params string[] catalogue)
	{
		_catalogue = catalogue;
		_listener = new HttpListener();
		_listener.Prefixes.Add(url.TrimEnd('/') + Path);
		_listener.Start();
		HttpListener listener = _listener;
		new Thread(() => Serve(listener, url.TrimEnd('/'))) { IsBackground = true, Name = "GetMoreGamesServer" }.Start();
		Console.WriteLine("[GetMoreGamesServer] Listening on " + url);
	}

	public static void Stop()
	{
		if (_listener == null)
			return;
		_listener.Close();
		_listener = null;
		lock (_playedGames)
			_playedGames.Clear();
	}

	private static void Serve(HttpListener listener, string url)
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try
			{
				context = listener.GetContext();
			}
			catch (Exception)
			{
				// Stop() ends the wait with an exception.
				return;
			}
			try
			{
				string request = Crypt(new StreamReader(context.Request.InputStream).ReadToEnd(), false);
				string answer = Answer(context.Request.Url.AbsolutePath.Substring(Path.Length), JsonNode.Parse(request).AsObject(), url);
				Console.WriteLine("[GetMoreGamesServer] " + context.Request.Url.AbsolutePath + " " + request + " -> " + answer);
				byte[] body = Encoding.ASCII.GetBytes(Crypt(answer, true));
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
			catch (Exception e)
			{
				Console.WriteLine("[GetMoreGamesServer] Request failed: " + e.Message);
				context.Response.StatusCode = 400;
				context.Response.Close();
			}
		}
	}

	private static string Answer(string service, JsonObject request, string url)
	{
		string gameID = (string)request["gameID"];
		string playerID = (string)request["playerID"];
		lock (_playedGames)
		{
			switch (service)
			{
				case "getmoregames":
					JsonArray games = new JsonArray();
					foreach (string game in _catalogue.Where(g => g != gameID))
						games.Add(new JsonObject { ["gameID"] = game, ["pictureURL"] = url + "/pictures/" + game + ".png", ["link"] = url + "/games/" + game });
					return new JsonObject { ["games"] = games }.ToJsonString();
				case "updateplayergames":
					if (!_playedGames.ContainsKey(playerID))
						_playedGames[playerID] = new HashSet<string>();
					_playedGames[playerID].Add(gameID);
					return "Update Ok";
				case "getplayedgames":
					HashSet<string> played;
					_playedGames.TryGetValue(playerID, out played);
					return new JsonObject { ["PlayedGames"] = new JsonArray((played ?? new HashSet<string>()).Select(g => (JsonNode)g).ToArray()) }.ToJsonString();
				default:
					throw new InvalidOperationException("no service " + service);
			}
		}
	}

	/// <summary>Encrypts text to base64 (IV first), or decrypts such base64 back to text.</summary>
	private static string Crypt(string text, bool encrypt)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(DefaultKey));
			if (encrypt)
			{
				byte[] plain = Encoding.UTF8.GetBytes(text);
				return Convert.ToBase64String(aes.IV.Concat(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length)).ToArray());
			}
			byte[] data = Convert.FromBase64String(text);
			aes.IV = data.Take(aes.BlockSize / 8).ToArray();
			byte[] decrypted = aes.CreateDecryptor().TransformFinalBlock(data, aes.IV.Length, data.Length - aes.IV.Length);
			return Encoding.UTF8.GetString(decrypted);
		}
	}
}
