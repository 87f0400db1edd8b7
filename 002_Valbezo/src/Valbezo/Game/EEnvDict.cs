namespace Valbezo.Game
{
    /// <summary>
    /// A separate enum from Valbezo.EEnvDict, and it has no Version entry.
    /// </summary>
    public enum EEnvDict
    {
        Player,
        Shop,
        Options
    }
}
