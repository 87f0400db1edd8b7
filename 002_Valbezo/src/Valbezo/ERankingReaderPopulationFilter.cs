/*
 * Whose rankings to read: world or friends, around the player or from the top.
 */
namespace Valbezo
{
    public enum ERankingReaderPopulationFilter
    {
        WorldAroundMe,
        FriendsAroundMe,
        WorldTop,
        FriendsTop
    }
}
