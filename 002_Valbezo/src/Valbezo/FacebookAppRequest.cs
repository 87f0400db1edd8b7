/*
 * Sends, lists and deletes Facebook app requests through FacebookSystem.Instance. Each public
 * method hands FacebookSystem a lambda that receives a ValbezoFBResult and treats a null or empty
 * Error as success. On success the JSON Text is parsed with MiniJSON, either into the list of
 * recipient ids from the send dialog or into AppRequestData rows from "me/apprequests". The parsed
 * result then goes to the caller's optional callback. No state is kept between calls, so the
 * methods may be called in any order.
 */
using MiniJSON;
using System.Collections.Generic;
using UnityEngine;

namespace Valbezo
{
	public class FacebookAppRequest
	{
		#region AppRequest-Inside structures

		/// <summary>
		/// The values are numbered from zero: all is 0, app_users is 1, app_non_users is 2.
		/// </summary>
		public enum FacebookAppRequestFilter : int
		{
			all = 0,
			app_users,
			app_non_users
		};

		/// <summary>
		/// One received request as parsed from "me/apprequests"; a field is null when its value is
		/// not a string, or when "from" is absent; data is empty when its key is absent.
		/// </summary>
		public class AppRequestData
		{
			public string id;
			public string data;
			public string fromId;
			public string fromName;
		};

		#endregion

		#region AppRequest-Delegates

		/// <summary>
		/// Success and result user ids
		/// </summary>
		public delegate void SendAppRequestDelegate(bool success, List<string> userIds);

		/// <summary>
		/// Receives the parsed rows, which may be empty, whether the Graph call succeeded or
		/// failed.
		/// </summary>
		public delegate void CheckAppRequestDelegate(List<AppRequestData> requests);

		#endregion

		#region AppRequest-Public functions

		/// <summary>
		/// The filters value is not forwarded, because string.Empty is passed in its place. Success
		/// reported to the callback means at least one recipient id was parsed, not merely that no
		/// error came back.
		/// </summary>
		public void ShowAppRequestDialog(string message,
								  string[] to = null,
								  FacebookAppRequestFilter filters = FacebookAppRequestFilter.all,
								  string[] excludeIds = null,
								  int? maxRecipients = null,
								  string data = "",
								  string title = "",
								  SendAppRequestDelegate callback = null)
		{
			FacebookSystem.Instance.AppRequest(message, to, string.Empty, excludeIds, maxRecipients, data, title, (ValbezoFBResult result) =>
			 {
				 // Some platforms return the empty string instead of null.
				 if (string.IsNullOrEmpty(result.Error))
				 {
					 ValbezoDebug.Log("[Facebook] ShowAppRequestDialog has completed successfully.");

					 if (callback != null)
					 {
						 // A dialog closed without sending counts as a failure, with an empty list.
						 var userIds = new List<string>();
						 // Example: Text {"request":"r","to":["1","2"]} fills userIds with "1" and
						 // "2", and the callback gets (true, ["1","2"]). Non-string entries are
						 // skipped, so the count can be lower than the length of the "to" array.
						 ParseShowAppRequestDialogResult(result.Text, ref userIds);

						 callback(userIds.Count > 0, userIds);
					 }
				 }
				 else
				 {
					 ValbezoDebug.LogError("[Facebook] ShowAppRequestDialog has failed with error: " + result.Error);

					 if (callback != null)
					 {
						 // On failure the id list is empty.
						 callback(false, new List<string>());
					 }
				 }
			 });
		}

		/// <summary>
		/// Lists the requests received by the logged-in user. onCompleted is reached on error as
		/// well, with an empty list, so an error and an empty inbox look the same to the caller.
		/// </summary>
		public void CheckAppRequest(CheckAppRequestDelegate onCompleted)
		{
			ValbezoFacebookDelegate appRequestDelegate = (ValbezoFBResult result) =>
			{
				var requests = new List<AppRequestData>();
				if (string.IsNullOrEmpty(result.Error))
				{
					ValbezoDebug.Log("[Facebook] CheckAppRequest. Result= " + result.Text);
					ParseCheckAppRequestResult(result.Text, ref requests);
				}
				else
				{
					ValbezoDebug.LogError("[Facebook] An error has occurred while retrieving app requests. Error= " + result.Error);
				}

				if (onCompleted != null)
				{
					onCompleted(requests);
				}
			};

			// No parameters are sent. The lambda above runs whenever the Graph reply arrives.
			FacebookSystem.Instance.API("me/apprequests", ValbezoHttpMethod.GET, null, appRequestDelegate);
		}

		public void DeleteAppRequest(string requestId, System.Action<bool> onComplete)
		{
			ValbezoFacebookDelegate deleteAppRequestDelegate = (ValbezoFBResult result) =>
			{
				if (string.IsNullOrEmpty(result.Error))
				{
					ValbezoDebug.Log("[Facebook] Successfully deleted AppRequest: " + requestId);

					if (onComplete != null)
					{
						onComplete(true);
					}
				}
				else
				{
					ValbezoDebug.LogError("[Facebook] Failed to delete AppRequest: " + requestId);

					if (onComplete != null)
					{
						onComplete(false);
					}
				}
			};

			// The request id itself is the Graph path. Deletion success is judged only by an empty
			// Error, and the reply Text is not read.
			FacebookSystem.Instance.API(requestId, ValbezoHttpMethod.DELETE, null, deleteAppRequestDelegate);
		}

		#endregion

		#region AppRequest-Private functions

		/// <summary>
		/// Appends to the caller's list and never clears it. Each early return leaves the list as
		/// it was, which ShowAppRequestDialog reports as failure.
		/// </summary>
		private void ParseShowAppRequestDialogResult(string result, ref List<string> userIds)
		{
			ValbezoDebug.Log("[Facebook] ParseShowAppRequestDialogResult. result: " + result);

			object dict = Json.Deserialize(result);
			if (!(dict is IDictionary<string, object>))
			{
				ValbezoDebug.LogError("[Facebook] ParseShowAppRequestDialogResult. Could not convert result to dictionary, invalid data received: " + result);
				return;
			}

			var data = dict as IDictionary<string, object>;
			if (data == null)
			{
				ValbezoDebug.LogError("[Facebook] ParseShowAppRequestDialogResult. Could not find 'data' key, invalid data received: " + result);
				return;
			}

			if (!data.ContainsKey("to"))
			{
				ValbezoDebug.LogWarning("[Facebook] ParseShowAppRequestDialogResult. It looks like the user has closed the app request dialog without sending anything.");
				return;
			}

			// A "to" value that is not a JSON array becomes null here and is handled like a closed
			// dialog.
			var to = data["to"] as IList<object>;
			if (to != null)
			{
				foreach (var user in to)
				{
					if (user is string)
					{
						userIds.Add(user as string);
					}
					else
					{
						ValbezoDebug.LogError("[Facebook] ParseShowAppRequestDialogResult. Parsing error. User id=" + user);
					}
				}
			}
			else
			{
				ValbezoDebug.LogWarning("[Facebook] ParseShowAppRequestDialogResult. It looks like the user has closed the app request dialog without sending anything.");
			}
		}

		/// <summary>
		/// Expects an object whose "data" is an array of row objects. Rows that are not objects are
		/// logged and skipped, and the remaining rows are appended in order.
		/// </summary>
		private void ParseCheckAppRequestResult(string result, ref List<AppRequestData> requests)
		{
			ValbezoDebug.Log("[Facebook] ParseCheckAppRequestResult. Result=" + result);

			object dict = Json.Deserialize(result);
			if (!(dict is IDictionary<string, object>))
			{
				ValbezoDebug.LogError("[Facebook] ParseCheckAppRequestResult. Could not convert result to dictionary, invalid data received: " + result);
				return;
			}

			// The value becomes null when "data" holds something other than a JSON array.
			var data = ((IDictionary<string, object>)dict)["data"] as IList<object>;
			if (data == null)
			{
				ValbezoDebug.LogError("[Facebook] ParseCheckAppRequestResult. Could not find 'data' key, invalid data received: " + result);
				return;
			}

			foreach (var row in data)
			{
				var appRequestData = new AppRequestData();

				var row_dict = row as IDictionary<string, object>;

				if (row_dict == null)
				{
					ValbezoDebug.LogError("[Facebook] CheckAppRequest. Could not parse row, invalid data: " + row);
					continue;
				}

				// The "id" lookup throws when a row lacks the key; "from" is optional and a missing
				// "data" reads as empty.
				appRequestData.id = row_dict["id"] as string;

				var from = row_dict.ContainsKey("from") ? row_dict["from"] as IDictionary<string, object> : null;
				if (from != null)
				{
					appRequestData.fromName = from["name"] as string;
					appRequestData.fromId = from["id"] as string;
				}

				appRequestData.data = row_dict.ContainsKey("data") ? row_dict["data"] as string : string.Empty;

				requests.Add(appRequestData);
			}
		}

		#endregion

	}
}
