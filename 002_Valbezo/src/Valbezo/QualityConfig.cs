/*
 * Six quality levels valued 0 to 5, from UltraLowConfig to UltraHighConfig, so levels can be
 * compared numerically.
 */
namespace Valbezo
{
    public enum QualityConfig
    {
        UltraLowConfig = 0x00000000,
        LowConfig = 0x00000001,
        NormalConfig = 0x00000002,
        NormalPlusConfig = 0x00000003,
        HighConfig = 0x00000004,
        UltraHighConfig = 0x00000005
    }
}
