/*
 * Base for popups that show Facebook friends. For each friend id it requests a profile picture and
 * a name, then places them in the slot that matches the id's position in the list.
 */
using UnityEngine;
using System.Collections.Generic;
using Valbezo.Extensions;

public abstract class PopupWithFbPicts : AbstractValbezoPopup
{
    [SerializeField]
    protected UITexture[] _FbPicts;

    [SerializeField]
    protected UISprite[] _FbPlaceHolder;

    [SerializeField]
    protected UILabel[] _FbLabelNames;


    protected void UpdateFriendsTextureAndName(List<string> sFriendsList)
    {
        int i = 0;
        // Maps each id to its list position so that the callbacks, whenever they run, find the
        // right slot. Ids must be distinct, because Dictionary.Add throws on a repeated key.
        Dictionary<string, int> fbIdToInt = new Dictionary<string, int>();
        foreach (string friendFbId in sFriendsList)
        {
            fbIdToInt.Add(friendFbId, i);
            i++;
            Valbezo.FacebookSystem.Instance.ProfileDetailsHelper.GetTextureFromFbId(friendFbId, delegate(bool res, string fbid, Texture2D texture)
            {
                if (res)
                {
                    int l = fbIdToInt[fbid];
                    // Friends beyond the number of slots are requested but not shown. A loaded
                    // picture takes its texture's size and hides that slot's placeholder.
                    if (l < _FbPicts.Length)
                    {
                        _FbPicts[l].mainTexture = texture;
                        _FbPicts[l].width = texture.width;
                        _FbPicts[l].height = texture.height;
                    }
                    if (l < _FbPlaceHolder.Length)
                    {
                        _FbPlaceHolder[l].gameObject.SetActive(false);
                    }
                }
            });

            if (fbIdToInt[friendFbId] < _FbLabelNames.Length)
            {
                // The name is cleared first, so the slot shows nothing until its name arrives, and
                // an empty name leaves it blank.
                _FbLabelNames[fbIdToInt[friendFbId]].text = string.Empty;
            }

            Valbezo.FacebookSystem.Instance.ProfileDetailsHelper.GetProfileName(friendFbId, delegate(string res, string fbid)
            {
                if (!string.IsNullOrEmpty(res))
                {
                    int l = fbIdToInt[fbid];
                    if (l < _FbLabelNames.Length)
                    {
                        _FbLabelNames[fbIdToInt[fbid]].text = res;
                    }
                }
            });
        }
    }
}
