namespace Valbezo
{
    /// <summary>
    /// Environment dictionaries. This enum includes Version, which Valbezo.Game.EEnvDict lacks.
    /// </summary>
    public enum EEnvDict
    {
        Player,
        Shop,
        Options,
        Version
    }
}
