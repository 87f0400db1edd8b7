/*
 * Records which of a given set of Facebook pages the user has liked. RequestLikes first makes sure
 * "user_likes" is granted through the shared permissions helper, then sends an FQL query through
 * the Graph "fql" endpoint. The returned page_id values are stored in _likes, which IsLiked
 * checks. The completion handler gets true only when the reply held a "data" array.
 */
using MiniJSON;
using System.Collections.Generic;

namespace Valbezo
{

	public class FacebookLikes
	{
		/// <remarks>
		/// http://developers.facebook.com/docs/reference/api/
		/// </remarks>

		private List<string> _likes = new List<string>(); //ids of the liked pages

		public void RequestLikes(System.Action<bool> completionHandler, params string[] ids)
		{
			//check permissions
			FacebookSystem.Instance.PermissionsHelper.ManagePermissions(new string[] { "user_likes" }, new string[0], () => //user_likes needed to get likes
			{
				RequestLikesInternal(completionHandler, ids);
			}, (error) =>
			{
				ValbezoDebug.LogWarning("[RequestLikes] Error: " + error);
				completionHandler(false);
			});
		}

		private void RequestLikesInternal(System.Action<bool> completionHandler, params string[] ids)
		{
			// The old list is dropped before the query is sent, so IsLiked answers false for every
			// page while a request is in flight and after it fails.
			_likes = new List<string>();

			// Example: ids "1" and "2" give SELECT page_id FROM page_fan WHERE uid= me() AND
			// (page_id = '1' OR page_id = '2').
			string fqlQuery = "SELECT page_id FROM page_fan WHERE uid= me() AND (";
			for (int index = 0; index < ids.Length; index++)
			{
				if (index != 0)
				{
					fqlQuery += " OR ";
				}

				fqlQuery += "page_id = '" + EscapeFql(ids[index]) + "'";
			}
			fqlQuery += ")";

			FacebookSystem.Instance.API("fql", ValbezoHttpMethod.GET,
				new Dictionary<string, string>(){
				{ "q", fqlQuery }
			}, (ValbezoFBResult result) =>
				{
					object obj = null;

					if (result.Error == null && !string.IsNullOrEmpty(result.Text))
					{
						obj = Json.Deserialize(result.Text);
					}
					else
					{
						ValbezoDebug.LogWarning("[Facebook][RequestLikes] Like request failed. Error : " + result.Error);
					}

					// A reply that is a JSON object but has no "data" array falls through to
					// completionHandler(false) without the "no likes" warning.
					if (obj is IDictionary<string, object>)
					{
						var data = ((IDictionary<string, object>)obj)["data"] as IList<object>;
						if (data != null)
						{
							foreach (var row in data)
							{
								string likeId = ((IDictionary<string, object>)row)["page_id"].ToString();
								_likes.Add(likeId);
							}

							completionHandler(true);
							return;
						}
					}
					else
					{
						ValbezoDebug.LogWarning("[Facebook][RequestLikes] Like request failed. No likes found.");
					}

					completionHandler(false);
				});
		}

		private static string EscapeFql(string value)
		{
			if (value == null)
			{
				return string.Empty;
			}
			// Backslashes are doubled before quotes are escaped, so the backslash added in front
			// of a quote is not doubled again. For example, a'b becomes a\'b.
			return value.Replace("\\", "\\\\").Replace("'", "\\'");
		}

		public bool IsLiked(string pageId)
		{
			// False for every page until RequestLikes has succeeded.
			return _likes.Contains(pageId);
		}
	}
}
