/*
 * Asks the live-variables server for a patch newer than the version the game holds:
 * GET <valbezo.livevariables.url>/livevariables?gameid=<id>&version=<version>&prod=<0|1>, answered with
 * {"version": n, "patch": {...}} when a newer patch exists and {"version": n} otherwise. The
 * callback gets the patch as JSON text (empty when there is none) and the version; a failed or
 * unreadable answer, or no server address, calls back with an empty patch and the version sent.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

namespace Valbezo
{
	public class LiveVariablesWebRequest : AbstractWebResquest
	{
		private const string SERVICE_PATH = "/livevariables";
		private const string KEY_VERSION = "version";
		private const string KEY_PATCH = "patch";

		private int _gameId;
		private int _version;
		private bool _isProduction;
		private Action<string, int> _onAnswer;

		public LiveVariablesWebRequest(int gameId, int version, bool isProduction, Action<string, int> onAnswer)
		{
			_gameId = gameId;
			_version = version;
			_isProduction = isProduction;
			_onAnswer = onAnswer;
		}

		protected override void DoExecute()
		{
			string serverUrl = ValbezoWebService.ServerUrl;
			if (string.IsNullOrEmpty(serverUrl))
			{
				ValbezoDebug.LogWarning("[LiveVariablesWebRequest] No server address (valbezo.livevariables.url); the server is not asked.");
				AnswerFailure();
				return;
			}

			string url = serverUrl.TrimEnd('/') + SERVICE_PATH
				+ "?gameid=" + _gameId
				+ "&version=" + _version
				+ "&prod=" + (_isProduction ? "1" : "0");
			ValbezoDebug.Log("[LiveVariablesWebRequest] Asking " + url);
			CallServer(new WWW(url));
		}

		protected override void HandleResponseError(WWW www)
		{
			ValbezoDebug.LogWarning("[LiveVariablesWebRequest] Server error: " + www.error);
			AnswerFailure();
		}

		protected override void HandleResponseSuccess(WWW www)
		{
			Dictionary<string, object> answer = Json.Deserialize(www.text) as Dictionary<string, object>;
			if (answer == null || !HandleResponseIntegrity(answer, new List<string> { KEY_VERSION }))
			{
				ValbezoDebug.LogError("[LiveVariablesWebRequest] Unreadable answer: " + www.text);
				AnswerFailure();
				return;
			}

			int version = Convert.ToInt32(answer[KEY_VERSION]);
			string patch = string.Empty;
			object patchValue;
			if (answer.TryGetValue(KEY_PATCH, out patchValue) && patchValue != null)
			{
				patch = patchValue as string ?? Json.Serialize(patchValue);
			}

			if (_onAnswer != null)
				_onAnswer(patch, version);
		}

		private void AnswerFailure()
		{
			if (_onAnswer != null)
				_onAnswer(string.Empty, _version);
			CallErrorCallback();
		}
	}
}
