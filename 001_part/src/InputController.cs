/*
 * Turns drag input from the shared InputStateMachine into at most one slideEvent per drag. Start
 * subscribes to the machine's per-update callback and to entry into the DRAG state. Entering DRAG
 * records the start position and hooks the leaving callback, and leaving clears the drag flag and
 * the last direction. Each update compares the current position with the start and raises
 * slideEvent once the movement is long enough.
 */
using UnityEngine;
using System;

public class InputController : MonoBehaviour
{

    public event System.Action<ESlideDirection> slideEvent;

    #region << ENUMS >>

    public enum ESlideDirection
    {
        LEFT,
        RIGHT,
        UP,
        DOWN
    }

    #endregion

    #region << MEMBERS >>

    private static InputController _instance = null;
    /// <summary>
    /// Compared against the squared length of the drag vector. This value is about 0.548, so a drag
    /// of (0.7, 0.3) with squared length 0.58 counts, while (0.6, 0.3) at 0.45 does not.
    /// </summary>
    private static readonly float _sqrThreshold = Mathf.Sqrt(0.3f);
    private static float _minTimeBetweenGesture = 0.1f;

    private bool _dragging;
    private Vector2 _positionOnBeginDrag = Vector2.zero;
    /// <summary>
    /// Null until a direction is reported in the current drag, and reset on leaving DRAG.
    /// </summary>
    ESlideDirection? _lastGesture = null;

    #endregion

    #region << ACCESSORS >>

    public static InputController Instance
    {
        get { return _instance; }
    }

    #endregion

    #region << UNITY FUNCTIONS >>

    private void Awake()
    {
        // The last instance to run Awake is the one Instance returns.
        _instance = this;
    }

    #endregion

    #region << INSTANCE INTERFACE >>

    // Use this for initialization
    void Start()
    {
        InputStateMachine stateMachine = InputStateMachine.Instance;

        stateMachine.updatingStateMachine += OnStateMachineUpdate;
        stateMachine[InputStateMachine.EInputState.DRAG].enteringState += OnEnteringDrag;
    }

    void OnDestroy()
    {
        InputStateMachine stateMachine = InputStateMachine.Instance;

        stateMachine.updatingStateMachine -= OnStateMachineUpdate;
        stateMachine[InputStateMachine.EInputState.DRAG].enteringState -= OnEnteringDrag;
        // Removing a handler that is not subscribed has no effect, so this is harmless when no
        // drag is in progress.
        stateMachine[InputStateMachine.EInputState.DRAG].leavingState -= OnLeavingDrag;
    }

    #endregion

    #region << HANDLER >>

    void OnStateMachineUpdate(Vector2 gesturePosition, InputStateMachine.EInputState eCurrentState)
    {
        bool gesturePositionHasMoved = _positionOnBeginDrag != gesturePosition;
        Vector2 gestureVector = gesturePosition - _positionOnBeginDrag;



        if (_dragging && gesturePositionHasMoved && gestureVector.sqrMagnitude >= _sqrThreshold && slideEvent != null)
        {
            // The dominant axis wins, and a tie between |x| and |y| goes to vertical. Zero on the
            // chosen axis counts as RIGHT or UP. Once a direction is stored it is reused, so the
            // check below never fires twice in one drag.
            ESlideDirection gestureDirection = _lastGesture == null ?
                Mathf.Abs(gestureVector.x) > Mathf.Abs(gestureVector.y) ? gestureVector.x >= 0 ? ESlideDirection.RIGHT : ESlideDirection.LEFT :
                gestureVector.y >= 0 ? ESlideDirection.UP : ESlideDirection.DOWN
                : _lastGesture.Value;

            if (gestureDirection != _lastGesture)
            {
                slideEvent(gestureDirection);
                _lastGesture = gestureDirection;
            }
        }
    }

    #endregion

    #region << HANDLER >>

    void OnEnteringDrag(InputStateMachine.InputState sender, InputStateMachine.EInputState fromState, InputStateMachine.EInputStateTransition word, InputStateMachine.EInputState toState)
    {
        // Hooked on each entry into DRAG and unhooked on each exit, so the leaving handler stays
        // subscribed only while a drag is in progress.
        InputStateMachine.Instance[InputStateMachine.EInputState.DRAG].leavingState += OnLeavingDrag;

        _dragging = true;

        _positionOnBeginDrag = InputStateMachine.Instance.CurrentPosition;
    }

    #endregion

    #region << HANDLER >>

    void OnLeavingDrag(InputStateMachine.InputState sender, InputStateMachine.EInputState fromState, InputStateMachine.EInputStateTransition word, InputStateMachine.EInputState toState)
    {
        InputStateMachine.Instance[InputStateMachine.EInputState.DRAG].leavingState -= OnLeavingDrag;

        _dragging = false;

        _lastGesture = null;
    }

    #endregion
}
