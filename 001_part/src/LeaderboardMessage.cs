/*
 * Shows or hides per-platform leaderboard containers by whether the current game-center platform
 * is listed for each, and toggles the best-score label.
 */
using UnityEngine;
using Valbezo;
using System.Collections.Generic;

public class LeaderboardMessage : MonoBehaviour
{
    [SerializeField]
    UILabel _labelBestScore;

    [SerializeField]
	List<LeaderboardContainer> _listLeaderboardContainer = new List<LeaderboardContainer>();

	[System.Serializable]
	class LeaderboardContainer
	{
		[SerializeField]
		GameObject _containerGameCenter;

	    [SerializeField]
		List< EGameCenter > _platform = new List< EGameCenter >();
		public List<EGameCenter> Platform
		{
			get
			{
				return _platform;
			}

			set
			{
				_platform = value;
			}
		}

		/// <summary>
		/// A container whose object is unassigned is skipped, so empty slots in the list are
		/// ignored.
		/// </summary>
		public void SetActiveSafe(bool enable)
		{
			if(_containerGameCenter != null)
			{
				NGUITools.SetActive(_containerGameCenter, enable);
			}
		}
	}
	

	public void ActivateLeaderboardContainer()
    {
		// A container with an empty platform list is always hidden, and several containers can be
		// shown at once if they list the same platform.
		foreach (LeaderboardContainer leaderboardContainer in _listLeaderboardContainer)
        {
			leaderboardContainer.SetActiveSafe(leaderboardContainer.Platform.Contains(UserGameCenter.Instance.Current));			
        }
    }

    public void ActivateLabelBestScore(bool activate)
    {
        _labelBestScore.gameObject.SetActive(activate);
    }
}
