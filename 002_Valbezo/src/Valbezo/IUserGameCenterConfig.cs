/*
 * String arrays naming the achievements and leaderboards a game center uses.
 */
namespace Valbezo
{
    public interface IUserGameCenterConfig
    {
        string[] Achievements { get; }
        string[] Leaderboards { get; }
    }
}
