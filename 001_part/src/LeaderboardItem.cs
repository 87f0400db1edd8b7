/*
 * Fills one leaderboard row's rank, score and name labels from a RankingRow and tints all three
 * with one colour chosen by how the row's user relates to the player. A null row is logged and
 * shown as placeholder text in the other-user colour.
 */
using UnityEngine;
using Valbezo;

public class LeaderboardItem : MonoBehaviour
{
    [SerializeField]
    UILabel _rankLabel;
    [SerializeField]
    UILabel _scoreLabel;
    [SerializeField]
    UILabel _nameLabel;
    [SerializeField]
    Color _playerColor = Color.green;
    [SerializeField]
    Color _friendColor = Color.yellow;
    [SerializeField]
    Color _otherColor = Color.gray;

    public void Init(RankingRow row)
    {
        if(row == null)
        {
            ValbezoDebug.LogError("[LeaderboardItem] null row");
            _rankLabel.text = "??.";
            _scoreLabel.text = "??";
            _nameLabel.text = "???";
            _rankLabel.color = _otherColor;
            _scoreLabel.color = _otherColor;
            _nameLabel.color = _otherColor;
            return;
        }
        // The rank gets a trailing dot, so rank 3 reads "3.".
        _rankLabel.text = row.rank + ".";
        _scoreLabel.text = row.rating;
        _nameLabel.text = row.username;
        Color color;
        switch(row.userLinkType)
        {
            case EUserLinkType.Me:
            {
                color = _playerColor;
                break;
            }
            case EUserLinkType.Friend:
            {
                color = _friendColor;
                break;
            }
            case EUserLinkType.Other:
            {
                color = _otherColor;
                break;
            }
            default:
            {
                // Any link type other than Me, Friend or Other is logged and falls back to the
                // other-user colour, so the labels are always tinted.
                ValbezoDebug.LogError("[LeaderboardItem] Unknown userLinkType : " + row.userLinkType);
                color = _otherColor;
                break;
            }
        }
        _rankLabel.color = color;
        _scoreLabel.color = color;
        _nameLabel.color = color;
    }
}
