/*
 * Rewards the player for friends who helped. The first argument is the list of friend ids, and one
 * placeholder and container is shown per friend. ComputeReward draws one random reward per friend
 * from a weighted table. Hearts are left out of the draw once lives are full or infinite, counting
 * the hearts already drawn in the same call. The drawn counts are then given through shop items
 * and settings are saved. Sprites are shown for as many draws as there are reward slots.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Valbezo;

/// <summary>
/// Title selects both the shop item and the sprite, weight is relative to the other entries, and
/// nbGot counts how many times ComputeReward drew the entry.
/// </summary>
[Serializable]
class WeightsProba
{
	public string title;
	public float weight;
	public int nbGot;
	public WeightsProba(string newtitle, float newweight)
	{
		title = newtitle;
		weight = newweight;
		nbGot = 0;
	}
}

public class FbHelpSentPopup : PopupWithFbPicts
{
	[SerializeField]
	private UISprite[] _rewardsSprite = new UISprite[5];
	
	[SerializeField]
	private WeightsProba[] _weights = new WeightsProba[] {new WeightsProba("hearts", 1.0f), new WeightsProba("doubler", 1.0f), new WeightsProba("missile", 1.0f)}; 

	[SerializeField]
	private GameObject[] _containerFriends = new GameObject[5];
	
	string[] _rewardsName;
	private Action<bool> _callbackFinished;
	
	public override void ShowPopup(object[] args) 
	{
		if (args == null || args.Length < 1) {
			ValbezoDebug.LogError ("[EpisodePopup] no episode index! args should include the level index!");
			OnFinish ();
			return;
		}
		
		// `as` yields null if args[0] is not a List<string>.
		List<string> friendsList = args[0] as List<string>;

		UpdateFriendsTextureAndName (friendsList);
		for (int i=0; i<_FbPlaceHolder.Length; i++)
		{
			if ((i < friendsList.Count))
				_FbPlaceHolder[i].gameObject.SetActive(true);
			else
				_FbPlaceHolder[i].gameObject.SetActive(false);

			// _containerFriends is indexed with the same i as _FbPlaceHolder.
			_containerFriends[i].SetActive(i < friendsList.Count);
		}
		ComputeReward (friendsList.Count);
		
		foreach (WeightsProba it in _weights) 
		{
			GameItem rewardItem = null;
			// Titles without a matching branch get no item, so nothing is given for them.
			if (it.title == "hearts")
				rewardItem = Shop.Instance.GetGameItem("RefillOneLifeItem");
			else if (it.title == "doubler")
				rewardItem = Shop.Instance.GetGameItem("StarterX2Item");
			else if (it.title == "missile")
				rewardItem = Shop.Instance.GetGameItem("StarterSpeedItem");			
			
			if (rewardItem!=null)
				rewardItem.Give(it.nbGot);
			
		}
		// Saves once, after all items have been given.
		UserSettingsSystem.Instance.Save();
		// Every friend's reward is given; the first _rewardsSprite.Length are shown.
		for (int index = 0; index < this._rewardsName.Length && index < this._rewardsSprite.Length; ++index)
		{
			if (this._rewardsName[index] == "hearts")
				this._rewardsSprite[index].spriteName = "Life";
			else if (this._rewardsName[index] == "doubler")
				this._rewardsSprite[index].spriteName = "StarterX2_Sprite";
			else if (this._rewardsName[index] == "missile")
				this._rewardsSprite[index].spriteName = "StarterSpeed_Sprite";
		}
	}	

	private void ComputeReward(int nRewardToGive)
	{
		_rewardsName = new string[nRewardToGive];
		// Counts from an earlier showing of this popup are not given again.
		foreach (WeightsProba entry in _weights)
			entry.nbGot = 0;
		float sumProba = 0.0f;
		HighLevelGameFlow.LifeInfo currentLifeState = HighLevelGameFlow.GetCurrentLivesInfo();
		bool maxReachLife = false;
		int addLife = 0;
		for (int i=0; i<nRewardToGive; ++i) 
		{	
			// Once set, maxReachLife stays true for the remaining draws. For example, at 4 of 5
			// lives, a first draw of hearts makes addLife 1, and from the second draw on hearts
			// are excluded.
			if (((currentLifeState.numberOfLives + addLife)>=currentLifeState.maxNumberOfLives)||currentLifeState.infiniteNumberOfLives)
			{
				maxReachLife = true;
			}
			sumProba = 0.0f;
			foreach (WeightsProba entry in _weights)
			{
				if ((entry.title!="hearts") || (maxReachLife==false))
					sumProba+=entry.weight;
			}
			
			// Random.value includes both 0 and 1, so the draw lies anywhere in [0, sumProba].
			float tirageReward = UnityEngine.Random.value*sumProba;
			float cut = 0.0f;
			int nCut = -1;
			// Walks cumulative weights until they pass the draw, so a draw of exactly 0 still
			// picks an entry.
			while (cut<=tirageReward && nCut < _weights.Length-1) 
			{
				nCut++;
				// Excluded hearts add no weight, so the walk passes over them. For example, with
				// weights 1,1,1 and a draw of 1.5, cut reaches 1 then 2 and stops on doubler; with
				// a draw of exactly 3, the index limit stops the walk on missile.
				if ((_weights[nCut].title!="hearts") || (maxReachLife==false))
				{
					cut+=_weights[nCut].weight;
				// Only hearts that the walk stops on count as a life.
				if (_weights[nCut].title=="hearts" && cut>tirageReward)
				{
					addLife++;
				}
				}
			}
			// nCut is the entry where the walk stopped, which is the reward for this friend.
			_weights[nCut].nbGot++;
			_rewardsName[i] = _weights[nCut].title;
		}		
	}

	#region IValbezoMenu
	
	public override void OnBackActionCalled()
	{
		// Backing out reports false before the popup closes.
		if (_callbackFinished != null) {
			_callbackFinished (false);
		}
		
		OnFinish();
	}	
	
	#endregion
}
