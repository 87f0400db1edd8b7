/*
 * Settings for animations and tweens: the playback Direction, when to disable or enable the
 * target, and the input Trigger events. Direction and DisableCondition both use -1, 0 and 1, with
 * the reverse case as -1.
 */
namespace AnimationOrTween
{
    public enum Direction
    {
        Reverse = -1,
        Toggle,
        Forward,
    }
    public enum DisableCondition
    {
        DisableAfterReverse = -1,
        DoNotDisable,
        DisableAfterForward,
    }
    public enum EnableCondition
    {
        DoNothing,
        EnableThenPlay,
    }
    public enum Trigger
    {
        OnClick,
        OnHover,
        OnPress,
        OnHoverTrue,
        OnHoverFalse,
        OnPressTrue,
        OnPressFalse,
        OnActivate,
        OnActivateTrue,
        OnActivateFalse,
        OnDoubleClick,
        OnSelect,
        OnSelectTrue,
        OnSelectFalse
    }
}
