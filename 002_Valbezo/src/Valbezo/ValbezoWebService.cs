/*
 * Runs the framework's web requests. ExecuteRequest queues a request and the next frame starts
 * it, so a request still waiting can be withdrawn by type. The server's address comes from the
 * build configuration (valbezo.livevariables.url); without it requests answer with an error.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Valbezo
{
	/// <summary>
	/// Starts the queued requests once a frame.
	/// </summary>
	public class ValbezoWebServiceComponent : MonoBehaviour
	{
		private void Update()
		{
			ValbezoWebService.Instance.ExecutePendingRequests();
		}
	}

	public class ValbezoWebService
	{
		#region Singleton
		private static ValbezoWebService _instance = null;
		public static ValbezoWebService Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new ValbezoWebService();
				}
				return _instance;
			}
		}
		#endregion

		private List<IWebRequest> _pendingRequests = new List<IWebRequest>();
		private GameObject _serviceObject = null;

		/// <summary>
		/// The server's base address, or null when the build configuration gives none.
		/// </summary>
		public static string ServerUrl
		{
			get { return BuildConfigVariables.Instance.GetVariable("valbezo.livevariables.url"); }
		}

		public void ExecuteRequest(IWebRequest request)
		{
			if (request == null)
				return;

			// Outside play mode no frame comes, so the request starts at once.
			if (!Application.isPlaying)
			{
				request.Execute(OnRequestError);
				return;
			}

			_pendingRequests.Add(request);
			if (_serviceObject == null)
			{
				_serviceObject = new GameObject("ValbezoWebService");
				_serviceObject.AddComponent<ValbezoWebServiceComponent>();
				UnityEngine.Object.DontDestroyOnLoad(_serviceObject);
			}
		}

		public void RemovePendingRequestOfType<T>()
		{
			int removed = _pendingRequests.RemoveAll(request => request is T);
			if (removed > 0)
			{
				ValbezoDebug.Log("[ValbezoWebService] Removed " + removed + " pending " + typeof(T).Name);
			}
		}

		internal void ExecutePendingRequests()
		{
			if (_pendingRequests.Count == 0)
				return;

			List<IWebRequest> requests = new List<IWebRequest>(_pendingRequests);
			_pendingRequests.Clear();
			foreach (IWebRequest request in requests)
			{
				request.Execute(OnRequestError);
			}
		}

		private void OnRequestError(IWebRequest request)
		{
			ValbezoDebug.LogWarning("[ValbezoWebService] " + request.GetType().Name + " failed.");
		}
	}
}
