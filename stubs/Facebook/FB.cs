/*
 * Stand-in for FB, the static API of the Facebook SDK for Unity (6.x): a sign-in service holding one
 * account, read at Init from the JSON file named by GAME_FACEBOOK:
 *   {"id": "...", "name": "...", "friends": [{"id","name"}],
 *    "appRequests": [{"id", "from": {"id","name"}, "data", "message"}], "likes": ["pageId"],
 *    "permissions": ["user_likes", ...] (absent: every permission asked is granted),
 *    "refuseLogin": false, "cancelAppRequests": false,
 *    "sentRequestFiles": ["other-run/facebook_sent.json"] (relative to the account file)}
 * No file gives an account without friends. The requests another run sent to this account's id,
 * read from its facebook_sent.json files, wait for the player too (id "<request>_<this id>"). It answers the Graph paths the game asks (me/permissions
 * in the v1.0 shape, me/apprequests, <id>/picture, <id> with fields=name, DELETE of a request, the
 * page_fan FQL query); app requests sent are kept in SentRequests and appended, one JSON object a
 * line, to GAME_DATA_DIR/facebook_sent.json. The next request id and the deleted requests are kept in
 * GAME_DATA_DIR/facebook_state.json, so ids stay unique and deleted requests stay deleted across
 * runs. AppRequest and API answer on the next frame, by a coroutine of the GameObject
 * "UnityFacebookSDKPlugin"; the other callbacks are called at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Text.Json.Nodes;
using UnityEngine;

/// <summary>
/// Static fields hold one session, and Init must come before the other calls: LoadAccount resets
/// the account, the sign-in, the grants, the sent list and the waiting requests. Those requests
/// come from the account file and other runs' sent files, less the ids already deleted in the saved
/// state. Login grants public_profile and each scope permission found in the account's permissions
/// list, and reports the rest as declined. API goes through Answer, which refuses every call until
/// Login, lays query-string parameters over the form data and matches the path in a fixed order.
/// Every id NextId hands out is written to the state file at once.
/// </summary>
public sealed class FB
{
	#region Fields
	static JsonObject s_account = new JsonObject();
	static List<JsonObject> s_waitingRequests = new List<JsonObject>();
	static readonly List<JsonObject> s_sentRequests = new List<JsonObject>();
	static readonly List<string> s_granted = new List<string>();
	static bool s_loggedIn;
	static JsonObject s_state = new JsonObject();
	static MonoBehaviour s_plugin;
	#endregion

	#region Properties
	public static bool IsLoggedIn
	{
		get { return s_loggedIn; }
	}

	public static string AccessToken
	{
		// The real token is issued by the service; here it is made-up text built from the user id,
		// and empty while logged out.
		get { return s_loggedIn ? "stub-token-" + UserId : string.Empty; }
	}

	static string UserId
	{
		get { return Text(s_account, "id") ?? "100000000000001"; }
	}

	/// <summary>The app requests sent by the player in this run: {"request", "from": {"id","name"}, "to": [...], "data", "message", "title"}.</summary>
	public static List<JsonObject> SentRequests
	{
		get { return s_sentRequests; }
	}
	#endregion

	#region SDK calls
	/// <summary>
	/// The real Init uses the app id and its options; this stub only logs appId, ignores every
	/// other option and calls the callback before returning.
	/// </summary>
	public static void Init(InitDelegate onInitComplete, string appId, bool cookie = true, bool logging = true, bool status = true, bool xfbml = false, bool frictionlessRequests = true)
	{
		Debug.Log("[FB] Init " + appId);
		LoadAccount();
		if (onInitComplete != null)
		{
			onInitComplete();
		}
	}

	public static void Login(string scope = "", FacebookDelegate callback = null)
	{
		Debug.Log("[FB] Login " + scope);
		FBResult result;
		if (Flag("refuseLogin"))
		{
			result = new FBResult("{\"is_logged_in\":false}", "User cancelled login");
		}
		else
		{
			s_loggedIn = true;
			Grant("public_profile");
			JsonArray allowed = s_account["permissions"] as JsonArray;
			List<string> declined = new List<string>();
			foreach (string permission in (scope ?? string.Empty).Split(','))
			{
				string name = permission.Trim();
				if (name.Length == 0)
				{
					continue;
				}
				if (allowed == null || Contains(allowed, name))
				{
					Grant(name);
				}
				else
				{
					declined.Add(name);
				}
			}
			string text = new JsonObject { ["is_logged_in"] = true, ["user_id"] = UserId, ["access_token"] = AccessToken }.ToJsonString();
			result = new FBResult(text, declined.Count > 0 ? "Permissions declined: " + string.Join(",", declined) : null);
		}
		if (callback != null)
		{
			callback(result);
		}
	}

	public static void Logout()
	{
		Debug.Log("[FB] Logout");
		// The permissions granted to the app stay granted, as on the service.
		s_loggedIn = false;
	}

	public static void API(string query, Facebook.HttpMethod method, FacebookDelegate callback = null, Dictionary<string, string> formData = null)
	{
		Debug.Log("[FB] API " + method + " " + query);
		AnswerNextFrame(callback, Answer(query ?? string.Empty, method, formData));
	}

	public static void AppRequest(string message, string[] to = null, List<object> filters = null, string[] excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate callback = null)
	{
		Debug.Log("[FB] AppRequest " + data + " " + message);
		FBResult result;
		if (!s_loggedIn)
		{
			result = new FBResult(null, "User not logged in");
		}
		else
		{
			// No recipient given: the player picks every friend the dialog offers.
			List<string> recipients = new List<string>();
			if (to != null)
			{
				foreach (string id in to)
				{
					if (!string.IsNullOrEmpty(id))
					{
						recipients.Add(id);
					}
				}
			}
			if (recipients.Count == 0)
			{
				foreach (JsonObject friend in Items(s_account, "friends"))
				{
					string id = Text(friend, "id");
					if (id != null && (excludeIds == null || Array.IndexOf(excludeIds, id) < 0))
					{
						recipients.Add(id);
					}
				}
				if (maxRecipients.HasValue && recipients.Count > maxRecipients.Value)
				{
					recipients.RemoveRange(maxRecipients.Value, recipients.Count - maxRecipients.Value);
				}
			}
			if (Flag("cancelAppRequests") || recipients.Count == 0)
			{
				result = new FBResult("{\"cancelled\":true}");
			}
			else
			{
				JsonArray toArray = new JsonArray();
				foreach (string id in recipients)
				{
					toArray.Add(id);
				}
				// Unique across the runs of several accounts, whose requests may meet in one account.
				string requestId = UserId + NextId();
				JsonObject from = new JsonObject { ["id"] = UserId, ["name"] = NameOf(UserId) };
				JsonObject sent = new JsonObject { ["request"] = requestId, ["from"] = from, ["to"] = toArray, ["data"] = data, ["message"] = message, ["title"] = title };
				s_sentRequests.Add(sent);
				AppendSent(sent);
				result = new FBResult(new JsonObject { ["request"] = requestId, ["to"] = toArray.DeepClone() }.ToJsonString());
			}
		}
		AnswerNextFrame(callback, result);
	}

	/// <summary>
	/// The real Feed opens a share dialog; this stub shows none, ignores every argument but link
	/// and linkName (logged only) and the callback, and answers at once with the user id, an
	/// underscore and the next saved id.
	/// </summary>
	public static void Feed(string toId = "", string link = "", string linkName = "", string linkCaption = "", string linkDescription = "", string picture = "", string mediaSource = "", string actionName = "", string actionLink = "", string reference = "", Dictionary<string, string[]> properties = null, FacebookDelegate callback = null)
	{
		Debug.Log("[FB] Feed " + link + " " + linkName);
		if (callback != null)
		{
			callback(new FBResult(new JsonObject { ["id"] = UserId + "_" + NextId() }.ToJsonString()));
		}
	}
	#endregion

	#region Graph answers
	static FBResult Answer(string query, Facebook.HttpMethod method, Dictionary<string, string> formData)
	{
		if (!s_loggedIn)
		{
			return new FBResult(null, "OAuthException: An active access token must be used");
		}
		Dictionary<string, string> parameters = formData != null ? new Dictionary<string, string>(formData) : new Dictionary<string, string>();
		string path = query.TrimStart('/');
		int mark = path.IndexOf('?');
		if (mark >= 0)
		{
			foreach (string pair in path.Substring(mark + 1).Split('&'))
			{
				string[] parts = pair.Split(new[] { '=' }, 2);
				parameters[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : string.Empty;
			}
			path = path.Substring(0, mark);
		}

		if (method == Facebook.HttpMethod.DELETE)
		{
			JsonObject request = s_waitingRequests.Find(r => Text(r, "id") == path);
			if (request == null)
			{
				return new FBResult(null, "GraphMethodException: Unsupported delete request " + path);
			}
			s_waitingRequests.Remove(request);
			s_state["deletedRequests"].AsArray().Add(path);
			SaveState();
			return new FBResult("true");
		}
		if (method != Facebook.HttpMethod.GET)
		{
			return new FBResult(null, "GraphMethodException: Unsupported post request " + path);
		}

		if (path == "me/permissions")
		{
			JsonObject granted = new JsonObject();
			foreach (string permission in s_granted)
			{
				granted[permission] = 1;
			}
			return Data(new JsonArray(granted));
		}
		if (path == "me/apprequests")
		{
			JsonArray rows = new JsonArray();
			foreach (JsonObject request in s_waitingRequests)
			{
				JsonObject row = (JsonObject)request.DeepClone();
				if (!row.ContainsKey("data"))
				{
					row["data"] = string.Empty;
				}
				rows.Add(row);
			}
			return Data(rows);
		}
		if (path == "fql")
		{
			JsonArray rows = new JsonArray();
			string fql;
			if (s_granted.Contains("user_likes") && parameters.TryGetValue("q", out fql))
			{
				foreach (Match match in Regex.Matches(fql, @"page_id\s*=\s*'((?:[^'\\]|\\.)*)'"))
				{
					string pageId = Regex.Replace(match.Groups[1].Value, @"\\(.)", "$1");
					JsonArray likes = s_account["likes"] as JsonArray;
					if (likes != null && Contains(likes, pageId))
					{
						rows.Add(new JsonObject { ["page_id"] = pageId });
					}
				}
			}
			return Data(rows);
		}
		if (path.EndsWith("/picture"))
		{
			int width = Size(parameters, "width");
			int height = Size(parameters, "height");
			// The real call downloads the profile picture; here the result is a new texture whose
			// pixels are never set, with the asked width and height, each 50 when missing,
			// unreadable or not above zero, and empty text.
			return new FBResult(string.Empty, null, new Texture2D(width, height));
		}

		string userId = path == "me" ? UserId : path;
		string name = NameOf(userId);
		if (!path.Contains("/") && name != null)
		{
			return new FBResult(new JsonObject { ["id"] = userId, ["name"] = name }.ToJsonString());
		}
		return new FBResult(null, "GraphMethodException: Unsupported get request " + path);
	}

	static FBResult Data(JsonArray rows)
	{
		return new FBResult(new JsonObject { ["data"] = rows }.ToJsonString());
	}

	static string NameOf(string id)
	{
		if (id == UserId)
		{
			return Text(s_account, "name") ?? "Player";
		}
		foreach (JsonObject friend in Items(s_account, "friends"))
		{
			if (Text(friend, "id") == id)
			{
				return Text(friend, "name") ?? string.Empty;
			}
		}
		return null;
	}

	static int Size(Dictionary<string, string> parameters, string key)
	{
		string text;
		int size;
		return parameters.TryGetValue(key, out text) && int.TryParse(text, out size) && size > 0 ? size : 50;
	}
	#endregion

	#region State
	static void LoadAccount()
	{
		s_account = new JsonObject();
		string path = Environment.GetEnvironmentVariable("GAME_FACEBOOK");
		if (!string.IsNullOrEmpty(path))
		{
			if (File.Exists(path))
			{
				s_account = JsonNode.Parse(File.ReadAllText(path)) as JsonObject ?? new JsonObject();
			}
			else
			{
				Debug.LogWarning("[FB] No account file " + path + ": an account without friends");
			}
		}
		s_state = File.Exists(StatePath) ? (JsonObject)JsonNode.Parse(File.ReadAllText(StatePath)) : new JsonObject { ["nextId"] = 1000000001L, ["deletedRequests"] = new JsonArray() };
		s_waitingRequests = new List<JsonObject>(Items(s_account, "appRequests"));
		s_sentRequests.Clear();
		JsonArray sentFiles = s_account["sentRequestFiles"] as JsonArray;
		if (sentFiles != null)
		{
			foreach (JsonNode file in sentFiles)
			{
				ReadRequestsSentToMe(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), file.GetValue<string>()));
			}
		}
		s_waitingRequests.RemoveAll(r => Contains(s_state["deletedRequests"].AsArray(), Text(r, "id")));
		s_loggedIn = false;
		s_granted.Clear();
	}

	/// <summary>Adds the requests of another run's facebook_sent.json whose recipients hold this account's id.</summary>
	static void ReadRequestsSentToMe(string file)
	{
		if (!File.Exists(file))
		{
			Debug.LogWarning("[FB] No sent requests file " + file);
			return;
		}
		foreach (string line in File.ReadAllLines(file))
		{
			JsonObject sent = line.Trim().Length > 0 ? JsonNode.Parse(line) as JsonObject : null;
			JsonArray to = sent == null ? null : sent["to"] as JsonArray;
			if (to != null && Contains(to, UserId))
			{
				s_waitingRequests.Add(new JsonObject { ["id"] = Text(sent, "request") + "_" + UserId, ["from"] = sent["from"] == null ? null : sent["from"].DeepClone(), ["data"] = Text(sent, "data"), ["message"] = Text(sent, "message") });
			}
		}
	}

	static void AppendSent(JsonObject sent)
	{
		File.AppendAllText(Path.Combine(Application.persistentDataPath, "facebook_sent.json"), sent.ToJsonString() + "\n");
	}

	static long NextId()
	{
		long id = s_state["nextId"].GetValue<long>();
		s_state["nextId"] = id + 1;
		SaveState();
		return id;
	}

	static string StatePath
	{
		get { return Path.Combine(Application.persistentDataPath, "facebook_state.json"); }
	}

	static void SaveState()
	{
		File.WriteAllText(StatePath, s_state.ToJsonString());
	}

	/// <summary>The SDK's answer comes back on a later frame, through its own GameObject.</summary>
	static void AnswerNextFrame(FacebookDelegate callback, FBResult result)
	{
		if (callback == null)
		{
			return;
		}
		if (s_plugin == null)
		{
			GameObject plugin = new GameObject("UnityFacebookSDKPlugin");
			GameObject.DontDestroyOnLoad(plugin);
			s_plugin = plugin.AddComponent<MonoBehaviour>();
		}
		s_plugin.StartCoroutine(AfterOneFrame(callback, result));
	}

	static IEnumerator AfterOneFrame(FacebookDelegate callback, FBResult result)
	{
		yield return null;
		callback(result);
	}

	static void Grant(string permission)
	{
		if (!s_granted.Contains(permission))
		{
			s_granted.Add(permission);
		}
	}

	static bool Flag(string key)
	{
		JsonNode value = s_account[key];
		bool flag;
		return value is JsonValue && value.AsValue().TryGetValue(out flag) && flag;
	}

	static string Text(JsonObject obj, string key)
	{
		JsonNode value = obj == null ? null : obj[key];
		if (value == null)
		{
			return null;
		}
		string text;
		return value is JsonValue && value.AsValue().TryGetValue(out text) ? text : value.ToJsonString();
	}

	static IEnumerable<JsonObject> Items(JsonObject obj, string key)
	{
		JsonArray array = obj[key] as JsonArray;
		if (array != null)
		{
			foreach (JsonNode item in array)
			{
				JsonObject row = item as JsonObject;
				if (row != null)
				{
					yield return row;
				}
			}
		}
	}

	static bool Contains(JsonArray array, string text)
	{
		foreach (JsonNode item in array)
		{
			string value;
			if (item is JsonValue && item.AsValue().TryGetValue(out value) && value == text)
			{
				return true;
			}
		}
		return false;
	}
	#endregion
}
