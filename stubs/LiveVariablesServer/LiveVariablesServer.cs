/*
 * Stands in for the live-variables web service the game asks for patches: a small HTTP server on
 * this machine (System.Net.HttpListener) answering
 *   GET /livevariables?gameid=<id>&version=<v>&prod=<0|1>
 * from the patch file the run names in GAME_LIVEVARIABLES_PATCH, shaped {"version": n, "patch": {...}}.
 * When n is above v the answer is that same {"version": n, "patch": {...}}; otherwise (or with no
 * file) it is {"version": v}. The file is read at each request, so a run may change it.
 * The host calls Start(GAME_SERVER_URL) and Stop().
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

public static class LiveVariablesServer
{
	private static HttpListener _listener;
	private static Thread _thread;

	/// <summary>Serves on the address given (for example http://127.0.0.1:8765) until Stop.</summary>
	public static void Start(string url)
	{
		if (_listener != null)
		{
			Console.WriteLine("[LiveVariablesServer] Already running.");
			return;
		}

		HttpListener listener = new HttpListener();
		listener.Prefixes.Add(url.TrimEnd('/') + "/");
		listener.Start();
		_listener = listener;
		_thread = new Thread(() => Serve(listener)) { IsBackground = true, Name = "LiveVariablesServer" };
		_thread.Start();
		Console.WriteLine("[LiveVariablesServer] Listening on " + url);
	}

	public static void Stop()
	{
		if (_listener == null)
			return;

		HttpListener listener = _listener;
		_listener = null;
		listener.Stop();
		listener.Close();
		_thread.Join(1000);
		_thread = null;
		Console.WriteLine("[LiveVariablesServer] Stopped.");
	}

	private static void Serve(HttpListener listener)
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
				Answer(context);
			}
			catch (Exception e)
			{
				Console.WriteLine("[LiveVariablesServer] Request failed: " + e.Message);
				context.Response.Abort();
			}
		}
	}

	private static void Answer(HttpListenerContext context)
	{
		HttpListenerRequest request = context.Request;
		HttpListenerResponse response = context.Response;

		if (request.Url.AbsolutePath.TrimEnd('/') != "/livevariables")
		{
			response.StatusCode = 404;
			response.Close();
			return;
		}

		int askedVersion;
		int.TryParse(request.QueryString["version"], out askedVersion);

		JsonObject answer = new JsonObject();
		answer["version"] = askedVersion;

		JsonObject patchFile = ReadPatchFile();
		if (patchFile != null && patchFile["version"] != null && patchFile["patch"] != null)
		{
			int patchVersion = patchFile["version"].GetValue<int>();
			if (patchVersion > askedVersion)
			{
				answer["version"] = patchVersion;
				answer["patch"] = patchFile["patch"].DeepClone();
			}
		}

		Console.WriteLine("[LiveVariablesServer] gameid=" + request.QueryString["gameid"] + " version=" + askedVersion
			+ " prod=" + request.QueryString["prod"] + " -> " + (answer["patch"] != null ? "patch version " + answer["version"] : "no newer patch"));

		byte[] body = Encoding.UTF8.GetBytes(answer.ToJsonString());
		response.StatusCode = 200;
		response.ContentType = "application/json";
		response.ContentLength64 = body.Length;
		response.OutputStream.Write(body, 0, body.Length);
		response.Close();
	}

	private static JsonObject ReadPatchFile()
	{
		string path = Environment.GetEnvironmentVariable("GAME_LIVEVARIABLES_PATCH");
		if (string.IsNullOrEmpty(path) || !File.Exists(path))
			return null;

		try
		{
			return JsonNode.Parse(File.ReadAllText(path)) as JsonObject;
		}
		catch (Exception e)
		{
			Console.WriteLine("[LiveVariablesServer] Unreadable patch file " + path + ": " + e.Message);
			return null;
		}
	}
}
