/// <summary>
/// Three cursor kinds: normal, action and move.
/// </summary>
public enum ECursorType
{
    CursorNormal,
    CursorAction,
    CursorMove
}
