/*
 * Wrapper stage that enters and leaves its single serialized child whenever it is entered or left
 * itself.
 */
using UnityEngine;

public class InGameStageLoader : AbstractStage
{
    #region SerializedFields

    [SerializeField] private AbstractStage _inGameStage;

    #endregion

    protected override void OnEnterStage()
    {
        base.OnEnterStage();
        _inGameStage.EnterStage();
    }

    protected override void OnLeaveStage()
    {
        base.OnLeaveStage();
        _inGameStage.LeaveStage();
    }
}
