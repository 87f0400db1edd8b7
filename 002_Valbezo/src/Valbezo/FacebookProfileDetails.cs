/*
 * Caches profile pictures and names by Facebook id, fetching each on a cache miss through
 * FacebookSystem.Instance.API. Pictures come from the id's "/picture" Graph path, and names from
 * the id with fields=name. Results are stored only on success, so a failed lookup is retried on
 * the next call. Cached values are handed back synchronously, while fetched ones arrive later in
 * the Graph callback.
 */
using System;
using System.Collections.Generic;

using MiniJSON;
using UnityEngine;

namespace Valbezo
{
	/// <remarks>
	/// http://developers.facebook.com/docs/reference/api/
	/// </remarks>

	public class FacebookProfileDetails
	{			
		//Contains all friends FbPictures. K - FBid, V - Texture
		private Dictionary<string, Texture2D> _friendsPictures = new Dictionary<string, Texture2D>();
		/// <summary>
		/// Maps an id to the "name" value from its Graph reply.
		/// </summary>
		private Dictionary<string, string> _friendsNames = new Dictionary<string, string>();
		
		#region public

		/// <summary>
		/// A cached texture is returned at once; otherwise each call starts a download.
		/// </summary>
		public void RegisterAndDownloadPicture(string fbId, Action<bool, string, Texture2D> completionHandler)
		{			
			if (_friendsPictures.ContainsKey(fbId))
			{
                if(completionHandler != null)
                    completionHandler.Invoke(true, fbId, _friendsPictures[fbId]);
				return;
			}

            // Asks for an 80 by 80 "small" picture. Overlapping calls for an id that is not yet
            // cached each start their own download, and the later reply overwrites the earlier
            // one.
            FacebookSystem.Instance.API(fbId + "/picture", ValbezoHttpMethod.GET,
                                                        new Dictionary<string, string>()
                                                        {
                                                            {"width", "80"},
                                                            {"height", "80"},
                                                            {"type", "small"}
                                                        },
                delegate (ValbezoFBResult FbResult)
				{
					if (!string.IsNullOrEmpty(FbResult.Error) )
					{
                        Debug.LogWarning("[FacebookFriendsDetails] RegisterFriendPicture failed. Error : " + FbResult.Error);
                        if (completionHandler != null)
                            completionHandler(false, String.Empty, null);
					}
					else
					{
						// The indexer stores or replaces the texture without throwing on an
						// existing key.
						_friendsPictures[fbId] = FbResult.Texture;

                        if (completionHandler != null)
                            completionHandler(true, fbId, FbResult.Texture);
					}
				}
			);
		}
		
		/// <summary>
		/// Returns true only on a cache hit, after the handler has already run. On a miss it
		/// returns false, and the handler runs later from the download, with false and an empty id
		/// on error.
		/// </summary>
		public bool GetTextureFromFbId(string fbId, Action<bool, string, Texture2D> completionHandler)
		{
			if (_friendsPictures.ContainsKey(fbId))
			{
				completionHandler(true, fbId, _friendsPictures[fbId]);
				return true;
			}
			else
            {
                Debug.LogWarning("[FacebookFriendsDetails] Texture not found or not downloaded yet " + fbId);
				RegisterAndDownloadPicture(fbId, completionHandler);
                return false;
			}
		}

        public void GetProfileName(string id, Action<string, string> completionHandler)
        {
            if (_friendsNames.ContainsKey(id))
            {
                completionHandler(_friendsNames[id], id);
                return;
            }


            // The reply Text is expected to be a JSON object holding "name".
            FacebookSystem.Instance.API(id, ValbezoHttpMethod.GET, new Dictionary<string, string>() { { "fields", "name" } },
                               delegate(ValbezoFBResult FbResult)
                               {
                                   if (!string.IsNullOrEmpty(FbResult.Error))
                                   {
                                       Debug.LogWarning("[FacebookFriendsDetails] RegisterFriendPicture failed. Error : " + FbResult.Error);
                                       if (completionHandler != null)
                                           completionHandler(string.Empty, string.Empty);
                                   }
                                   else
                                   {
                                       var dict = Json.Deserialize(FbResult.Text) as Dictionary<string, object>;
                                       // Another request for the same id may have filled the entry
                                       // meanwhile, and Dictionary.Add would throw on the
                                       // duplicate key.
                                       if(!_friendsNames.ContainsKey(id))
                                            _friendsNames.Add(id, (string)dict["name"]);

                                       if (completionHandler != null)
                                           completionHandler((string)dict["name"], id);
                                   }
                               }
                );
        }
        #endregion
	}
	
}
