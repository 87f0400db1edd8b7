using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Valbezo {
	public abstract class AbstractWebResquest : IWebRequest {
		private Action<IWebRequest> _errorCallback;
		private static MonoBehaviour _coroutiner = null;

		protected void CallServer(WWW www) {
			Coroutiner.StartCoroutine(ResponseCoroutine(www));
		}

		protected void CallErrorCallback() {
			if (_errorCallback != null) {
				_errorCallback(this);
			}
		}

		/// <summary>
		/// Checks every required key and logs each missing one, instead of stopping at the first.
		/// </summary>
		protected bool HandleResponseIntegrity(Dictionary<string, object> dict, List<string> requiredKeys) {
			bool goodIntegrity = true;
			foreach (string key in requiredKeys) {
				if (!dict.ContainsKey(key)) {
					goodIntegrity = false;
					ValbezoDebug.LogError("WebRequest:: server answer unparsable, missing field : " + key);
				}
			}
			return goodIntegrity;
		}

		public void Execute(Action<IWebRequest> errorCallback) {
			_errorCallback = errorCallback;
			DoExecute();
		}

		protected abstract void DoExecute();

		protected abstract void HandleResponseError(WWW www);
		protected abstract void HandleResponseSuccess(WWW www);

		/// <summary>
		/// One host object serves all requests; it is created on first use and kept across scene
		/// loads, so pending downloads keep running.
		/// </summary>
		private static MonoBehaviour Coroutiner {
			get {
				if (_coroutiner == null) {
					GameObject go = new GameObject("WebServiceCoroutiner", new[] { typeof(WebCoroutiner) });
					_coroutiner = go.GetComponent<WebCoroutiner>();
					GameObject.DontDestroyOnLoad(go);
				}
				return _coroutiner;
			}
		}

		IEnumerator ResponseCoroutine(WWW www) {
			yield return www;
			if (www.error != null) {
				HandleResponseError(www);
			} else {
				HandleResponseSuccess(www);
			}
		}
	}
}
