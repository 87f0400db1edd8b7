/*
 * How a user relates to the player: Me, Friend or Other.
 */
namespace Valbezo
{
    public enum EUserLinkType
    {
        Me,
        Friend,
        Other
    }
}
