/*
 * Sends, collects and answers Facebook app requests through which friends help unlock episodes.
 * MakeAnHelpRequest logs in if needed, then sends a request whose data is "helpRequest" plus the
 * episode. CheckOtherPlayersHelpRequests fetches pending requests. OnHelpRequestsChecked then
 * groups incoming help requests by episode, keeping one per sender, and records incoming help
 * responses as answers before deleting them. The episode with the most pending senders is the one
 * answered. CheckHelpResponseDialog lists its senders who are not yet helped, and
 * OpenHelpResponseDialog sends them "helpResponse" plus the episode. A successful send, or
 * DiscardHelpResponseDialog, marks those senders helped, deletes their requests and drops all
 * pending state. Open and Discard index the chosen episode, which a true result from
 * CheckHelpResponseDialog guarantees exists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using Valbezo;

public class EpisodeUnlockAppRequests : MonoBehaviour 
{
	/// <summary>
	/// Keeps the request id alongside the sender, because deleting a request needs its id while
	/// matching uses the sender.
	/// </summary>
	private struct ReceivedAppRequest
	{
		public string fromUserId;
		public string requestId;
		
		public ReceivedAppRequest(string _fromUserId, string _requestId)
		{
			fromUserId = _fromUserId;
			requestId = _requestId;
		}
	}

	/// <summary>
	/// Compares by sender only, so each episode's set keeps one request per sender; GetHashCode
	/// throws if fromUserId is null.
	/// </summary>
	class ReceivedAppRequestEqualityComparer : IEqualityComparer<ReceivedAppRequest>
	{
		#region IEqualityComparer implementation
		
		public bool Equals (ReceivedAppRequest x, ReceivedAppRequest y)
		{
			return string.Equals(x.fromUserId, y.fromUserId);
		}
		
		public int GetHashCode (ReceivedAppRequest obj)
		{
			return obj.fromUserId.GetHashCode();
		}
		
		#endregion
		
	}

	/// <summary>
	/// Set by the first instance to wake; a later instance only logs an error and leaves this
	/// reference unchanged.
	/// </summary>
	private static EpisodeUnlockAppRequests _instance = null;
	public static EpisodeUnlockAppRequests Instance {
		get {
			return _instance;
		}
	}

	private bool _retrievingAppRequests;

	/// <summary>
	/// Keyed by episode index. It is cleared at the start of each fetch and replaced wholesale
	/// after a successful response.
	/// </summary>
	private Dictionary<int, HashSet<ReceivedAppRequest>> _receivedHelpRequestsIdsByEpisode = new Dictionary<int, HashSet<ReceivedAppRequest>> ();

	private int _lastepisodeForDebugTest = 0;

	#region Menu lifecycle

	void Awake()
	{
		if (_instance == null) {
			_instance = this;
		} else {
			ValbezoDebug.LogError("[EpisodeUnlockAppRequests] multiple EpisodeUnlockAppRequests!");
		}
	}

	#endregion

	public void	MakeAnHelpRequest(int episodeIndex)
	{
		if (!FacebookSystem.Instance.IsLoggedIn) {
			ValbezoDebug.Log("[EpisodeUnlockAppRequests] Not yet logged-in for an help request on episode index " + episodeIndex);
			// The login callback ignores its result; OnLoginComplete checks IsLoggedIn again
			// before opening the dialog.
			FacebookSystem.Instance.Login(string.Empty, new ValbezoFacebookDelegate( (ValbezoFBResult result) => {
				OnLoginComplete(episodeIndex);
			}));			
		} else {
			DisplayAppRequestDialogInternal(episodeIndex);
		}
	}

	public void CheckOtherPlayersHelpRequests()
	{
		_retrievingAppRequests = true;
		FacebookSystem.Instance.AppRequestHelper.CheckAppRequest( OnHelpRequestsChecked );
	}

	public bool CheckHelpResponseDialog(out List<string> ids)
	{
		ids = new List<string>();
	
		int chosenEpisode = ChosenEpisodeIndexForHelpResponseDialog;
		if (chosenEpisode >= 0) {
			// The chosen episode comes from this dictionary's own keys, so the lookup cannot miss
			// here.
			ids.AddRange(_receivedHelpRequestsIdsByEpisode[chosenEpisode].Select(arg => arg.fromUserId));
			
			// Let's remove already helped id (if some help request id are still not deleted because of a bad network connection
			foreach (string id in ids.ToArray()) {
				// Iterating a copy lets ids be removed from the list during the loop.
				if (HighLevelGameFlow.HasAlreasyFbHelpSentForEpisode(chosenEpisode, id)) {
					ValbezoDebug.LogWarning("[EpisodeUnlockAppRequests] removing id for help dialog " + id);
					ids.Remove(id);
				}
			}
			
			if (ids.Count == 0) {
				return false;
			}
			
			return true;
		}
		
		return false;
	}

	public void OpenHelpResponseDialog(List<string> ids, Action<List<string>> callback)
	{
		int episode = ChosenEpisodeIndexForHelpResponseDialog;
		// The arguments are the message for this episode, the senders as recipients, no filter, no
		// recipient limit, and the data "helpResponse" plus the episode, which
		// OnHelpRequestsChecked parses on the receiving side.
		FacebookSystem.Instance.AppRequestHelper.ShowAppRequestDialog(
			ValbezoLocManager.GetLocalisation( "Unlock_Episode" + episode + "_HelpResponse_Dialog_Message"),
			ids.ToArray(), 
			FacebookAppRequest.FacebookAppRequestFilter.all, // No filter 
			null,
			null, // No recipient limit
			"helpResponse" + episode, // Request data = episode index
			ValbezoLocManager.GetLocalisation( "Unlock_Episode" + episode + "_HelpResponse_Dialog_Title"),
			new FacebookAppRequest.SendAppRequestDelegate( (success, userIds) => {
			// The episode read before the dialog opened is the one passed on, even if the chosen
			// episode changes while the dialog is shown.
			OnHelpResponseComplete(episode, success, userIds, callback);
		} ));
	}

	public void DiscardHelpResponseDialog(List<string> ids)
	{
		int chosenEpisode = ChosenEpisodeIndexForHelpResponseDialog;
		// Counts as a successful response: senders are marked helped and their requests deleted
		// without sending anything, and no callback runs.
		OnHelpResponseComplete (chosenEpisode, true, ids, null);
	}

	/// <summary>
	/// Picks the episode with the most pending senders; the strict comparison from 0 skips empty
	/// sets and keeps the first of any tie. For example, with {1: 2 senders, 3: 4 senders} the
	/// result is 3, and with no entries it is -1.
	/// </summary>
	private int ChosenEpisodeIndexForHelpResponseDialog
	{
		get {
			int chosenEpisode = -1;
			int maxNumberOfResponse = 0;
			foreach (KeyValuePair<int, HashSet<ReceivedAppRequest>> pair in _receivedHelpRequestsIdsByEpisode) {
				if (pair.Value.Count > maxNumberOfResponse) {
					chosenEpisode = pair.Key;
					maxNumberOfResponse = pair.Value.Count;
				}
			}
			return chosenEpisode;
		}
	}

	private void OnHelpResponseComplete(int episodeIndex, bool success, List<string> userIds, Action<List<string>> callback)
	{
		// Delete all FB app request
		if (success) {
			// Every pending sender for the episode is marked helped, not only the userIds returned
			// by the dialog.
			foreach (ReceivedAppRequest helpRequest in _receivedHelpRequestsIdsByEpisode[episodeIndex]) {
				HighLevelGameFlow.AddFbHelpSentForEpisode(episodeIndex, helpRequest.fromUserId);
				// Deletion is asynchronous and a failure is only logged; a request left undeleted
				// comes back on the next fetch and is filtered out by CheckHelpResponseDialog.
				FacebookSystem.Instance.AppRequestHelper.DeleteAppRequest(helpRequest.requestId, (bool deleteSuccess) => {
					if (!deleteSuccess) {
						ValbezoDebug.LogWarning ("[EpisodeUnlockAppRequests] unable to delete request id " + helpRequest.requestId);
					}
				});
			}
			
			// A new dictionary drops pending requests for every episode, not just the one
			// answered.
			_receivedHelpRequestsIdsByEpisode = new Dictionary<int, HashSet<ReceivedAppRequest>> ();
		}
		
		// The callback runs on failure as well, with whatever userIds the dialog reported.
		if (callback != null) {
			callback(userIds);
		}
	}

	#region FacebookSystem Callbacks

	private void OnHelpRequestsChecked(List<FacebookAppRequest.AppRequestData> requests)
	{
		_retrievingAppRequests = false;
		
		_receivedHelpRequestsIdsByEpisode.Clear ();
		
		foreach(FacebookAppRequest.AppRequestData request in requests) {
			// Data has the form prefix plus episode; for example, "helpRequest2" leaves "2" after
			// the prefix and parses to episode 2.
			if (request.data.StartsWith("helpRequest")) {
				int episodeIndex;
				if (!int.TryParse(request.data.Substring("helpRequest".Length), out episodeIndex)) {
					ValbezoDebug.LogError ("[EpisodeUnlockAppRequests] unable to parse helpRequest data : " + request.data);
				} else {
					HashSet<ReceivedAppRequest> ids = null;
					if (_receivedHelpRequestsIdsByEpisode.ContainsKey(episodeIndex)) {
						ids = _receivedHelpRequestsIdsByEpisode[episodeIndex];
					}
					
					if (ids == null) {
						ids = new HashSet<ReceivedAppRequest>(new ReceivedAppRequestEqualityComparer());
						_receivedHelpRequestsIdsByEpisode[episodeIndex] = ids;
					}
					
					// Add returns false when this sender already has a pending request for the
					// episode; the first request is kept and the extra one is deleted.
					if (!ids.Add(new ReceivedAppRequest(request.fromId, request.id))) {
						// Already have this Id, maybe we didn't respond yet as the invitation were deleted.
						string requestId = request.id;
						FacebookSystem.Instance.AppRequestHelper.DeleteAppRequest(request.id, (bool deleteSuccess) => {
							if (!deleteSuccess) {
								ValbezoDebug.LogWarning ("[EpisodeUnlockAppRequests] unable to delete request id " + requestId);
							}
						});
					}
				}
			} else if (request.data.StartsWith("helpResponse")) {
				int episodeIndex;
				if (!int.TryParse(request.data.Substring("helpResponse".Length), out episodeIndex)) {
					ValbezoDebug.LogError ("[EpisodeUnlockAppRequests] unable to parse helpResponse data : " + request.data);
				} else {
					// A help response is recorded as an answer for its episode and then deleted,
					// so the next fetch does not see it again once deletion succeeds.
					HighLevelGameFlow.AddFbAnswerForEpisode(episodeIndex, request.fromId);
					FacebookSystem.Instance.AppRequestHelper.DeleteAppRequest(request.id, (bool deleteSuccess) => {
						if (!deleteSuccess) {
							ValbezoDebug.LogWarning ("[EpisodeUnlockAppRequests] unable to delete request id " + request.id);
						}
					});
				}
			}
		}
	}

	private void DisplayAppRequestDialogInternal(int episodeIndex)
	{
		_lastepisodeForDebugTest = episodeIndex;
		
		ValbezoDebug.Log ("[EpisodeUnlockAppRequests] DisplayAppRequestDialog for an help request on episode index " + episodeIndex);
		// Sends data "helpRequest" plus the episode, the same format OnHelpRequestsChecked parses
		// on the receiving side.
		FacebookSystem.Instance.AppRequestHelper.ShowAppRequestDialog(
			ValbezoLocManager.GetLocalisation ("Unlock_Episode_HelpRequest_Dialog_Message"), 
			null,
			FacebookAppRequest.FacebookAppRequestFilter.all,
			new []{"me"},
			null, // No recipient limit
			"helpRequest" + episodeIndex, // Request data = episode index
			ValbezoLocManager.GetLocalisation ("Unlock_Episode_HelpRequest_Dialog_Title"),
			new FacebookAppRequest.SendAppRequestDelegate (OnHelpRequestComplete)
			);
	}

	private void OnLoginComplete(int episodeIndex)
	{
		ValbezoDebug.LogError ("[EpisodeUnlockAppRequests] OnLoginComplete for an help request on episode index " + episodeIndex);
		if (FacebookSystem.Instance.IsLoggedIn) {
			DisplayAppRequestDialogInternal(episodeIndex);
		}
	}

	/// <summary>
	/// Only logs the outcome; neither the success flag nor the recipient ids are stored.
	/// </summary>
	private void OnHelpRequestComplete(bool success, List<string> userIds) 
	{
		string userIdsText = string.Empty;
		foreach (string id in userIds) {
			userIdsText += id + ", ";
		}

		ValbezoDebug.Log ("[EpisodeUnlockAppRequests] Successfully send an App request! success = " + success + " / userIds = " + userIdsText);
	}

	#endregion

	/// <summary>
	/// Overwrites episodes 1 to 3 with the same three senders, all sharing request id "1", and
	/// leaves any other episode keys as they are.
	/// </summary>
	public void FillRequestForDebug()
	{
		ReceivedAppRequest sam = new ReceivedAppRequest ("100000001", "1");
		ReceivedAppRequest dexter = new ReceivedAppRequest ("100000002", "1");
		ReceivedAppRequest morgue = new ReceivedAppRequest ("100000003", "1");
		
		_receivedHelpRequestsIdsByEpisode [1] = new HashSet<ReceivedAppRequest> () { sam, dexter, morgue };
		_receivedHelpRequestsIdsByEpisode [2] = new HashSet<ReceivedAppRequest> () { sam, dexter, morgue };
		_receivedHelpRequestsIdsByEpisode [3] = new HashSet<ReceivedAppRequest> () { sam, dexter, morgue };
	}

}
