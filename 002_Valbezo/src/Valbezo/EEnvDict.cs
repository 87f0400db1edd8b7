namespace Valbezo
{
    /// <summary>
    /// Environment dictionaries. This enum includes Version and the game's sections, which Valbezo.Game.EEnvDict lacks.
    /// </summary>
    public enum EEnvDict
    {
        Player,
        Shop,
        Options,
        Version,
        E_PRODUCTION,
        E_SCORE,
        Global,
        LOCAL
    }
}
