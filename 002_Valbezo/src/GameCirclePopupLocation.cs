/// <summary>
/// Six popup anchors: bottom row 0 to 2, top row 3 to 5.
/// </summary>
public enum GameCirclePopupLocation
{
    BOTTOM_LEFT = 0x00000000,
    BOTTOM_CENTER = 0x00000001,
    BOTTOM_RIGHT = 0x00000002,
    TOP_LEFT = 0x00000003,
    TOP_CENTER = 0x00000004,
    TOP_RIGHT = 0x00000005
}
