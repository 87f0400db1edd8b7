/*
 * Turns per-frame pointer input into a gesture state machine. Each Update picks a recognizer,
 * touch before mouse, which reports finger-added and finger-removed events. Update otherwise
 * checks movement since the last snapshot and time spent steady against the current state's
 * thresholds, and feeds words into Transit. Transit looks up the next state in _transitions, fires
 * leaving and entering events on the per-state InputState objects, and may reset the began
 * position and steady timer. Afterwards the finger count implied by the state is compared with the
 * recognizer's count, and GoToState resyncs by replaying a shortest word path or forcing a jump.
 * The InputState objects read position and timing back through the static Instance, so Awake must
 * have run first.
 */
using Valbezo;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Awake stores the component in the static Instance, overwriting any earlier one, so the
/// InputState objects of every instance read from the last awakened component. Enumerating it
/// yields the eighteen InputState objects in EInputState order.
/// </summary>
public class InputStateMachine : MonoBehaviour, IEnumerable<InputStateMachine.InputState> {

    /// <summary>
    /// Per-state thresholds and event hub. Update leaves the state by FINGER_STEADY once the
    /// accumulated steady time reaches SteadyDuration, and by FINGER_MOVED once the pointer has
    /// travelled more than SteadyMaxDistance from the last snapshot. Positive infinity disables
    /// either check.
    /// </summary>
    public class InputState {

        private EInputState _state;
        /// <summary>
        /// Seconds. It is writable through SteadyDuration, so a change takes effect at the next
        /// Update comparison.
        /// </summary>
        private float _steadyDuration;
        /// <summary>
        /// Centimetres, compared after Update converts the pixel distance with _centimetersPerDots.
        /// </summary>
        private float _steadyMaxDistance;

        public InputState(EInputState state, float steadyDuration, float steadyMaxDistance) {
			_state = state;
            _steadyDuration = steadyDuration;
            _steadyMaxDistance = steadyMaxDistance;
        }

        public EInputState State
        {
            get
            {
                return _state;
            }
        }

        public float SteadyDuration
        {
            get
            {
                return _steadyDuration;
            }
            set
            {
                _steadyDuration = value;
            }
        }
        public float SteadyMaxDistance
        {
            get
            {
                return _steadyMaxDistance;
            }
        }

        /// <summary>
        /// These three forward to the singleton rather than storing anything. They describe the
        /// live gesture whatever state this object represents, and they fail with a null reference
        /// if no instance has run Awake.
        /// </summary>
        public float CurrentSteadyDuration
        {
            get
            {
                return Instance.CurrentSteadyDuration;
            }
        }
        public Vector2 CurrentPosition
        {
            get
            {
                return Instance.CurrentPosition;
            }
        }
        public Vector2 BeganPosition
        {
            get
            {
                return Instance.BeganPosition;
            }
        }

        /// <summary>
        /// Raised after _currentState already points at this state, so handlers see any reset began
        /// position and steady time.
        /// </summary>
        public event StateTransitionDelegate enteringState;
        /// <summary>
        /// Raised while this state is still current, before the state field changes and before any
        /// reset.
        /// </summary>
        public event StateTransitionDelegate leavingState;
        /// <summary>
        /// Raised once per Update for whichever state is current at the end of that Update, after
        /// transitions and any finger-count correction.
        /// </summary>
        public event StateUpdateDelegate updatingState;

        /// <summary>
        /// Sender is this object, the state being entered; fromState is the one just left.
        /// </summary>
        public void EnteringState(EInputStateTransition word, EInputState fromState) {
            if (enteringState != null) {
                enteringState(this, fromState, word, _state);
            }
        }
        /// <summary>
        /// Argument order is (this, this state, word, destination), mirroring EnteringState with
        /// the roles swapped.
        /// </summary>
        public void LeavingState(EInputStateTransition word, EInputState toState) {
            if (leavingState != null) {
                leavingState(this, _state, word, toState);
            }
        }

        public void UpdatingState() {
            if (updatingState != null) {
                updatingState(this, _state);
            }
        }
    }

	/// <summary>
	/// Words fed to Transit. The first four values are used as column indexes into each
	/// _transitions row, so their order must match the row layout.
	/// </summary>
	public enum EInputStateTransition {
        // "a/another finger" is touching "the screen" 
    	FINGER_ADDED,

        // finger(s) left the screen
		FINGER_REMOVED,

        // there is one finger touching the screen which is moving
        FINGER_MOVED,

        // finger are steady/staying still
        FINGER_STEADY,

        /// <summary>
        /// Has no column in _transitions. Only ErrorCaseTransit uses it, because Transit would
        /// index past the four-entry rows.
        /// </summary>
        CORRECTING_FINGER_COUNT,
    };

    /// <summary> Recall the _states array, you cannot change this order, it is correlated to the array. </summary>
    public enum EInputState {
        /// <summary>
        /// GetNumberOfFingerForInputState and GetDefaultStateForNumberOfFinger also depend on these
        /// values. THREE_FINGERS to TEN_FINGERS must stay consecutive, because the finger count is
        /// computed as 3 plus the offset from THREE_FINGERS.
        /// </summary>
        ZERO_FINGER = 0,
		TAP = 1,
		WAITING_LONG_PRESS_DETECTION = 2,
		LONG_PRESS_LOADING = 3,
		DRAG = 4,
        DOUBLE_TAP = 5,
        WAITING_DOUBLE_TAP_DETECTION = 6,
        WAITING_DOUBLE_LONG_PRESS_DETECTION = 7,
        DOUBLE_LONG_PRESS_LOADING = 8,
        DOUBLE_DRAG = 9,
        THREE_FINGERS = 10,
        FOUR_FINGERS = 11,
        FIVE_FINGERS = 12,
        SIX_FINGERS = 13,
        SEVEN_FINGERS = 14,
        EIGHT_FINGERS = 15,
        NINE_FINGERS = 16,
        TEN_FINGERS = 17,
    };

    /// <summary>
    /// Shared by enteringState and leavingState; sender is the InputState whose event fired.
    /// </summary>
    public delegate void StateTransitionDelegate(InputState sender, EInputState fromState, EInputStateTransition word, EInputState toState);
    public delegate void StateUpdateDelegate(InputState sender, EInputState inState);

    /// <summary>
    /// Fires every Update with the current pointer position and the state as it was before this
    /// frame's transitions.
    /// </summary>
    public event Action<Vector2, EInputState> updatingStateMachine;

    /// <summary>
    /// One edge of the machine. ResetBeganPosition and ResetCurrentSteadyDuration tell Transit
    /// whether the edge starts a new gesture segment (new began point, movement snapshot and timer)
    /// or continues the previous one.
    /// </summary>
    public class InputStateTransition {

        private EInputStateTransition _word;
        private EInputState _previousState;
        private EInputState _nextState;
        private bool _resetBeganPosition;
        private bool _resetCurrentSteadyDuration;

        public InputStateTransition(EInputState previousState, EInputStateTransition word, EInputState nextState) {
            _previousState = previousState;
            _word = word;
            _nextState = nextState;
            _resetBeganPosition = true;
            _resetCurrentSteadyDuration = true;
        }

        /// <summary>
        /// Passing false keeps both the began position and the steady timer. For example, TAP to
        /// DRAG on FINGER_MOVED keeps measuring the drag from where the finger went down.
        /// </summary>
        public InputStateTransition(EInputState previousState, EInputStateTransition word, EInputState nextState, bool resetGesture) {
            _previousState = previousState;
            _word = word;
            _nextState = nextState;
            _resetBeganPosition = resetGesture;
            _resetCurrentSteadyDuration = resetGesture;
        }

        public EInputStateTransition Word
        {
            get
            {
                return _word;
            }
        }
        public EInputState PreviousState
        {
            get
            {
                return _previousState;
            }
        }
        public EInputState NextState
        {
            get
            {
                return _nextState;
            }
        }
        public bool ResetBeganPosition
        {
            get
            {
                return _resetBeganPosition;
            }
        }
        public bool ResetCurrentSteadyDuration
        {
            get
            {
                return _resetCurrentSteadyDuration;
            }
        }
    }

    /// <summary>
    /// Reported through CurrentInputType and inputHasChanged; the two recognizers here report MOUSE
    /// and TOUCH.
    /// </summary>
    public enum EInputType {
        MOUSE,
        TOUCH,
        PAD,
    }

    /// <summary>
    /// Contract between Update and a device. UpdateUpAndDown is called once per frame and returns
    /// ordered finger events (true adds a finger, false removes one), which Update turns into
    /// FINGER_ADDED or FINGER_REMOVED. NumberOfFinger must agree with the state reached after them,
    /// otherwise Update resynchronises with GoToState. TakeSnapshot fixes the origin for
    /// MovementSinceLastSnapshot, which is in pixels.
    /// </summary>
    private interface ILowLevelInputRecognizer {
        bool[] UpdateUpAndDown();
        void TakeSnapshot();

        float MovementSinceLastSnapshot { get; }
        Vector2 Position { get; }
        int NumberOfFinger { get; }

        EInputType InputType { get; }
        /// <summary>
        /// Called each Update in array order; the first recognizer returning true becomes current.
        /// </summary>
        bool ShouldBeMe(bool touchControlInEditor);
    }

    /// <summary>
    /// Static event, raised as (old type, new type) only when Update switches to a different
    /// recognizer.
    /// </summary>
    public static event Action<EInputType, EInputType> inputHasChanged;

    /// <summary>
    /// Treats each held mouse button from 0 to 2 as one finger but reports TOUCH, and claims input
    /// whenever Input.touchCount is positive. It keeps its own record of pressed buttons, so events
    /// come from changes against that record rather than only from Unity's per-frame up/down flags.
    /// </summary>
    private class TouchLowLevelInputRecognizer : ILowLevelInputRecognizer {

        private Vector2 _mousePositionAtSnapshot;        
        /// <summary>
        /// Recorded pressed state per button, compared each frame against Input.GetMouseButton to
        /// detect changes.
        /// </summary>
        private bool[] _buttonsPressed;
        /// <summary>
        /// Set when a button was force-released because the pointer left the screen.
        /// </summary>
        private bool[] _wasOutOfScreen;

        public TouchLowLevelInputRecognizer()
            : base()
        {
            _buttonsPressed = new bool[3];
            _wasOutOfScreen = new bool[3];
        }

        public bool[] UpdateUpAndDown() {
            List<bool> eventsToSend = new List<bool>();

            // Off screen, every recorded press is reported as released once and marked. This keeps
            // the state machine in line with NumberOfFinger, which returns 0 off screen.
            if (!MouseIsOnScreen()) {
                for (int i = 0; i < 3; ++i) {
                    if (_buttonsPressed[i]) {
                        eventsToSend.Add(false);
                        _buttonsPressed[i] = false;
                        _wasOutOfScreen[i] = true;
                    }
                }
            }
            else {
                for (int i = 0; i < 3; ++i) {
                    bool mouseButtonUp = Input.GetMouseButtonUp(i);
                    bool mouseButtonDown = Input.GetMouseButtonDown(i);
                    bool mouseButtonPressed = Input.GetMouseButton(i);
                    bool wasPressed = _buttonsPressed[i];
                    bool wasOutOfScreen = _wasOutOfScreen[i];
                    _buttonsPressed[i] = mouseButtonPressed;
                    _wasOutOfScreen[i] = false;

                    // A change against the record is the main signal; the up/down flags only
                    // decide whether the change is reported now.
                    if (mouseButtonPressed != wasPressed) {
                        if (mouseButtonUp || mouseButtonDown) {
                            // normal case, use the event for truth detection
                            eventsToSend.Add(mouseButtonPressed);
                        }
                        // bug recovery, happens when a tap gets too short or a button is released outside of the screen,
                        // as the event is not instant, it appears the state changed sometimes, previously that was ignored
                        // undo the recording and treat the event as if it happened previously
                        else if (wasOutOfScreen) {
                            // Restoring the old record means no event is sent, and with the flag
                            // kept the same mismatch is re-examined next frame. For example, a
                            // button released off screen and still held on return stays recorded
                            // as released while it is held.
                            _buttonsPressed[i] = wasPressed;
                            _wasOutOfScreen[i] = true;
                        }
                        else {
                            // A change with neither flag and no off-screen history is still
                            // reported from the polled state, so a press or release the flags
                            // missed is not lost.
                            eventsToSend.Add(mouseButtonPressed);
                        }
                    }
                    else if(mouseButtonUp && mouseButtonDown) {
                        ValbezoDebug.LogWarning("[InputStateMachine] up and down in the same frame!");
                        // little tap, but not too little, so both up and down
                        if (mouseButtonPressed) {
                            eventsToSend.Add(false);
                            eventsToSend.Add(true);
                        }
                        else {
                            eventsToSend.Add(true);
                            eventsToSend.Add(false);
                        }
                    }
                    else if (mouseButtonUp || mouseButtonDown) {
                        // Only one flag with no state change cannot be ordered consistently, so it
                        // is logged and no event is sent.
                        ValbezoDebug.LogError("[InputStateMachine] pressed == wasPressed  and only up or down for button " + i + ". Trying to recover from this was out of screen? " + wasOutOfScreen);
                    }
                }
            }

            return eventsToSend.ToArray();
        }

		public void TakeSnapshot() {
			_mousePositionAtSnapshot = Input.mousePosition.XY();
		}

        public float MovementSinceLastSnapshot {
            get {
                return (Input.mousePosition.XY() - _mousePositionAtSnapshot).magnitude;
            }
        }

        public Vector2 Position {
            get {
                return Input.mousePosition.XY();
            }
        }

        /// <summary>
        /// Sum of recorded presses, ranging 0 to 3 and matching the events already emitted; off
        /// screen it is 0.
        /// </summary>
        public int NumberOfFinger {
            get {
                if (MouseIsOnScreen()) {
                    int count = 0;
                    for (int i = 0; i < 3; ++i) {
                        count += (_buttonsPressed[i]) ? 1 : 0;
                    }
                    return count;
                }
                else {
                    return 0;
                }
            }           
        }

        private bool MouseIsOnScreen() {
            return new Rect(0, 0, Screen.width, Screen.height).Contains(Input.mousePosition.XY());
        }

        public EInputType InputType {
            get {
                return EInputType.TOUCH;
            }
        }
        /// <summary>
        /// Any active touch makes this true, and this recognizer comes first in
        /// _possibleInputsrecognizers, so it takes priority.
        /// </summary>
        public bool ShouldBeMe(bool touchControlInEditor) {
            return Input.touchCount > 0;
        }
    }

    /// <summary>
    /// Tracks a single button at a time: left acts as one finger and right as two, so holding right
    /// leads to the two-finger states. _currentPressedButton is -1 when idle and 0 or 1 otherwise,
    /// and NumberOfFinger is that value plus one.
    /// </summary>
    private class MouseLowLevelInputRecognizer : ILowLevelInputRecognizer {

        private Vector2 _mousePositionAtSnapshot;
        private int _currentPressedButton;

        public MouseLowLevelInputRecognizer() {
            _currentPressedButton = -1;
        }

        /// <summary>
        /// Events are shaped so the finger count after applying them equals NumberOfFinger: idle to
        /// left gives one add, idle to right gives two adds, and holding the same button gives
        /// nothing.
        /// </summary>
        public bool[] UpdateUpAndDown() {
            // already pressed the last frame
            if (_currentPressedButton >= 0) {
                // still pressed, do not track double press with the mouse
                if (Input.GetMouseButton(_currentPressedButton)) {
                    return new bool[0];
                }
                // other button pressed, simulate double tap
                else if (Input.GetMouseButton((_currentPressedButton + 1) % 2)) {
                    // (b + 1) % 2 toggles between 0 and 1. Switching to left returns false, false,
                    // true: remove both fingers and add one, ending at 1. Switching to right
                    // returns false, true, true: remove one and add two, ending at 2.
                    _currentPressedButton = (_currentPressedButton + 1) % 2;
                    if (_currentPressedButton == 0) {
                        return new[] { false, false, true };
                    }
                    else {
                        return new[] { false, true, true };
                    }
                }
                // the release just happened
                else {
                    // Release removes as many fingers as the button stood for: one for left, two
                    // for right.
                    int oldButton = _currentPressedButton;
                    _currentPressedButton = -1;
                    if (oldButton == 0) {
                        return new[] { false };
                    }
                    else {
                        return new[] { false, false };
                    }
                }
            }
            // was not pressed before
            else {
                // Left is checked first, so pressing both in the same frame counts as left.
                if (Input.GetMouseButton(0)) {
                    _currentPressedButton = 0;
                    return new[] { true };
                }
                else if (Input.GetMouseButton(1)) {
                    _currentPressedButton = 1;
                    return new[] { true, true };
                }
                else {
                    return new bool[0];
                }
            }
        }

        public void TakeSnapshot() {
            _mousePositionAtSnapshot = Input.mousePosition.XY();
        }

        public float MovementSinceLastSnapshot {
            get {
                return (Input.mousePosition.XY() - _mousePositionAtSnapshot).magnitude;
            }
        }

        public Vector2 Position {
            get {
                return Input.mousePosition.XY();
            }
        }

        public int NumberOfFinger {
            get {
                return _currentPressedButton + 1;
            }
        }

        public EInputType InputType {
            get {
                return EInputType.MOUSE;
            }
        }

        /// <summary>
        /// Wins only when no touch is active and a button is held, so an idle mouse never takes
        /// over from touch.
        /// </summary>
        public bool ShouldBeMe(bool touchControlInEditor) {
            return Input.touchCount == 0 && (Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2));
        }
    }

    /// <summary>
    /// Raised by ChangeBeganPosition, at most once per frame.
    /// </summary>
    public event Action<Vector2> beganPositionChanged;

    /// <summary>
    /// Fallback used when Screen.dpi reports 0 or less, which Unity does when it cannot determine
    /// it.
    /// </summary>
    private const float _defaultDpi = 200f;
    private const float _centimetersPerInches = 2.54f;
    private static InputStateMachine _instance;
    /// <summary>
    /// Static, so it is readable through CurrentInputType before or without an instance; it starts
    /// as TOUCH.
    /// </summary>
    private static EInputType _currentInputType = EInputType.TOUCH;

    /// <summary>
    /// Passed to every ShouldBeMe call; neither recognizer here reads it.
    /// </summary>
    [SerializeField]
    private bool _UseTouchInputInEditor = true;


	private EInputState _currentState;
    private ILowLevelInputRecognizer _currentRecognizer;
	private float _currentSteadyDuration;
	private Vector2 _beganPosition;
	private Vector2 _currentPosition;
    /// <summary>
    /// Cleared at the start of every Update. Only the first began-position reset of a frame takes
    /// effect, so a chain of transitions in one frame keeps the first position and snapshot.
    /// </summary>
    private bool _beganPositionChangedEventHasAlreadyBeenCalledThisFrame;
    /// <summary>
    /// Centimetres per pixel: at the default dpi, 2.54 / 200 = 0.0127, so TAP's 0.1 cm limit is
    /// about 7.9 pixels.
    /// </summary>
    private float _centimetersPerDots;

	/// <summary>
	/// Durations are seconds of accumulated Time.deltaTime and distances are centimetres. Positive
	/// infinity means the check never fires: ZERO_FINGER leaves only on finger events, and
	/// LONG_PRESS_LOADING never leaves on movement but goes on to DRAG after 42 s steady.
	/// </summary>
	private InputState[] _states = new []{
		new InputState(EInputState.ZERO_FINGER, float.PositiveInfinity, float.PositiveInfinity),
		new InputState(EInputState.TAP, float.PositiveInfinity, 0.1f),
		new InputState(EInputState.WAITING_LONG_PRESS_DETECTION, 0.21f, 0.5f),
        new InputState(EInputState.LONG_PRESS_LOADING, 42, float.PositiveInfinity),
        new InputState(EInputState.DRAG, float.PositiveInfinity, float.PositiveInfinity),
        new InputState(EInputState.DOUBLE_TAP, 0.1f, 1f),
        new InputState(EInputState.WAITING_DOUBLE_TAP_DETECTION, 0.1f, 5f),
        new InputState(EInputState.WAITING_DOUBLE_LONG_PRESS_DETECTION, 0.2f, 0.5f),
        new InputState(EInputState.DOUBLE_LONG_PRESS_LOADING, 42, float.PositiveInfinity),
        new InputState(EInputState.DOUBLE_DRAG, float.PositiveInfinity, float.PositiveInfinity),

        new InputState(EInputState.THREE_FINGERS, float.PositiveInfinity, float.PositiveInfinity),
        new InputState(EInputState.FOUR_FINGERS, float.PositiveInfinity, float.PositiveInfinity),
        new InputState(EInputState.FIVE_FINGERS, float.PositiveInfinity, float.PositiveInfinity),
        new InputState(EInputState.SIX_FINGERS, float.PositiveInfinity, float.PositiveInfinity),
        new InputState(EInputState.SEVEN_FINGERS, float.PositiveInfinity, float.PositiveInfinity),
        new InputState(EInputState.EIGHT_FINGERS, float.PositiveInfinity, float.PositiveInfinity),
        new InputState(EInputState.NINE_FINGERS, float.PositiveInfinity, float.PositiveInfinity),
        new InputState(EInputState.TEN_FINGERS, float.PositiveInfinity, float.PositiveInfinity),

	};

	/// <summary>
	/// Rows follow (int)EInputState and columns follow (int)EInputStateTransition, so each row must
	/// hold ADDED, REMOVED, MOVED, STEADY in that order. Edges built with false continue the
	/// gesture without resetting the began position or timer. Multi-finger rows loop to themselves
	/// on movement and steadiness, and their removal edges step down one count; THREE_FINGERS, for
	/// example, returns to WAITING_DOUBLE_LONG_PRESS_DETECTION.
	/// </summary>
	private InputStateTransition[][] _transitions = new []{
		new []{
			new InputStateTransition( EInputState.ZERO_FINGER, EInputStateTransition.FINGER_ADDED, EInputState.TAP),
			new InputStateTransition( EInputState.ZERO_FINGER, EInputStateTransition.FINGER_REMOVED, EInputState.ZERO_FINGER),
			new InputStateTransition( EInputState.ZERO_FINGER, EInputStateTransition.FINGER_MOVED, EInputState.ZERO_FINGER),
			new InputStateTransition( EInputState.ZERO_FINGER, EInputStateTransition.FINGER_STEADY, EInputState.ZERO_FINGER)
		},
		new []{
			new InputStateTransition( EInputState.TAP, EInputStateTransition.FINGER_ADDED, EInputState.DOUBLE_TAP),
			new InputStateTransition( EInputState.TAP, EInputStateTransition.FINGER_REMOVED, EInputState.ZERO_FINGER),
			new InputStateTransition( EInputState.TAP, EInputStateTransition.FINGER_MOVED, EInputState.DRAG, false),
			new InputStateTransition( EInputState.TAP, EInputStateTransition.FINGER_STEADY, EInputState.WAITING_LONG_PRESS_DETECTION, false)
		},
		new []{
			new InputStateTransition( EInputState.WAITING_LONG_PRESS_DETECTION, EInputStateTransition.FINGER_ADDED, EInputState.WAITING_DOUBLE_LONG_PRESS_DETECTION),
			new InputStateTransition( EInputState.WAITING_LONG_PRESS_DETECTION, EInputStateTransition.FINGER_REMOVED, EInputState.ZERO_FINGER),
			new InputStateTransition( EInputState.WAITING_LONG_PRESS_DETECTION, EInputStateTransition.FINGER_MOVED, EInputState.DRAG, false),
			new InputStateTransition( EInputState.WAITING_LONG_PRESS_DETECTION, EInputStateTransition.FINGER_STEADY, EInputState.LONG_PRESS_LOADING)
		},
		new []{
			new InputStateTransition( EInputState.LONG_PRESS_LOADING, EInputStateTransition.FINGER_ADDED, EInputState.WAITING_DOUBLE_LONG_PRESS_DETECTION),
			new InputStateTransition( EInputState.LONG_PRESS_LOADING, EInputStateTransition.FINGER_REMOVED, EInputState.ZERO_FINGER),
			new InputStateTransition( EInputState.LONG_PRESS_LOADING, EInputStateTransition.FINGER_MOVED, EInputState.DRAG),
			new InputStateTransition( EInputState.LONG_PRESS_LOADING, EInputStateTransition.FINGER_STEADY, EInputState.DRAG)
		},
		new []{
			new InputStateTransition( EInputState.DRAG, EInputStateTransition.FINGER_ADDED, EInputState.WAITING_DOUBLE_LONG_PRESS_DETECTION),
			new InputStateTransition( EInputState.DRAG, EInputStateTransition.FINGER_REMOVED, EInputState.ZERO_FINGER),
			new InputStateTransition( EInputState.DRAG, EInputStateTransition.FINGER_MOVED, EInputState.DRAG),
			new InputStateTransition( EInputState.DRAG, EInputStateTransition.FINGER_STEADY, EInputState.DRAG)
		},
		new[]{
			new InputStateTransition( EInputState.DOUBLE_TAP, EInputStateTransition.FINGER_ADDED, EInputState.THREE_FINGERS),
            new InputStateTransition( EInputState.DOUBLE_TAP, EInputStateTransition.FINGER_REMOVED, EInputState.WAITING_DOUBLE_TAP_DETECTION),
            new InputStateTransition( EInputState.DOUBLE_TAP, EInputStateTransition.FINGER_MOVED, EInputState.DOUBLE_DRAG, false),
            new InputStateTransition( EInputState.DOUBLE_TAP, EInputStateTransition.FINGER_STEADY, EInputState.WAITING_DOUBLE_LONG_PRESS_DETECTION, false),
		},
        new[]{
			new InputStateTransition( EInputState.WAITING_DOUBLE_TAP_DETECTION, EInputStateTransition.FINGER_ADDED, EInputState.WAITING_DOUBLE_LONG_PRESS_DETECTION),
			new InputStateTransition( EInputState.WAITING_DOUBLE_TAP_DETECTION, EInputStateTransition.FINGER_REMOVED, EInputState.ZERO_FINGER),
			new InputStateTransition( EInputState.WAITING_DOUBLE_TAP_DETECTION, EInputStateTransition.FINGER_MOVED, EInputState.DRAG),
			new InputStateTransition( EInputState.WAITING_DOUBLE_TAP_DETECTION, EInputStateTransition.FINGER_STEADY, EInputState.WAITING_LONG_PRESS_DETECTION, false)
		},
		new []{
			new InputStateTransition( EInputState.WAITING_DOUBLE_LONG_PRESS_DETECTION, EInputStateTransition.FINGER_ADDED, EInputState.THREE_FINGERS),
            new InputStateTransition( EInputState.WAITING_DOUBLE_LONG_PRESS_DETECTION, EInputStateTransition.FINGER_REMOVED, EInputState.WAITING_LONG_PRESS_DETECTION),
            new InputStateTransition( EInputState.WAITING_DOUBLE_LONG_PRESS_DETECTION, EInputStateTransition.FINGER_MOVED, EInputState.DOUBLE_DRAG, false),
            new InputStateTransition( EInputState.WAITING_DOUBLE_LONG_PRESS_DETECTION, EInputStateTransition.FINGER_STEADY, EInputState.DOUBLE_LONG_PRESS_LOADING)
		},
		new []{
			new InputStateTransition( EInputState.DOUBLE_LONG_PRESS_LOADING, EInputStateTransition.FINGER_ADDED, EInputState.THREE_FINGERS),
            new InputStateTransition( EInputState.DOUBLE_LONG_PRESS_LOADING, EInputStateTransition.FINGER_REMOVED, EInputState.WAITING_LONG_PRESS_DETECTION),
            new InputStateTransition( EInputState.DOUBLE_LONG_PRESS_LOADING, EInputStateTransition.FINGER_MOVED, EInputState.DOUBLE_DRAG),
            new InputStateTransition( EInputState.DOUBLE_LONG_PRESS_LOADING, EInputStateTransition.FINGER_STEADY, EInputState.DOUBLE_DRAG)
		},
		new []{
			new InputStateTransition( EInputState.DOUBLE_DRAG, EInputStateTransition.FINGER_ADDED, EInputState.THREE_FINGERS),
            new InputStateTransition( EInputState.DOUBLE_DRAG, EInputStateTransition.FINGER_REMOVED, EInputState.WAITING_LONG_PRESS_DETECTION),
            new InputStateTransition( EInputState.DOUBLE_DRAG, EInputStateTransition.FINGER_MOVED, EInputState.DOUBLE_DRAG),
            new InputStateTransition( EInputState.DOUBLE_DRAG, EInputStateTransition.FINGER_STEADY, EInputState.DOUBLE_DRAG)
		},

        new []{
			new InputStateTransition( EInputState.THREE_FINGERS, EInputStateTransition.FINGER_ADDED, EInputState.FOUR_FINGERS),
            new InputStateTransition( EInputState.THREE_FINGERS, EInputStateTransition.FINGER_REMOVED, EInputState.WAITING_DOUBLE_LONG_PRESS_DETECTION),
            new InputStateTransition( EInputState.THREE_FINGERS, EInputStateTransition.FINGER_MOVED, EInputState.THREE_FINGERS),
            new InputStateTransition( EInputState.THREE_FINGERS, EInputStateTransition.FINGER_STEADY, EInputState.THREE_FINGERS)
		},

        new []{
			new InputStateTransition( EInputState.FOUR_FINGERS, EInputStateTransition.FINGER_ADDED, EInputState.FIVE_FINGERS),
            new InputStateTransition( EInputState.FOUR_FINGERS, EInputStateTransition.FINGER_REMOVED, EInputState.THREE_FINGERS),
            new InputStateTransition( EInputState.FOUR_FINGERS, EInputStateTransition.FINGER_MOVED, EInputState.FOUR_FINGERS),
            new InputStateTransition( EInputState.FOUR_FINGERS, EInputStateTransition.FINGER_STEADY, EInputState.FOUR_FINGERS)
		},

        new []{
			new InputStateTransition( EInputState.FIVE_FINGERS, EInputStateTransition.FINGER_ADDED, EInputState.SIX_FINGERS),
            new InputStateTransition( EInputState.FIVE_FINGERS, EInputStateTransition.FINGER_REMOVED, EInputState.FOUR_FINGERS),
            new InputStateTransition( EInputState.FIVE_FINGERS, EInputStateTransition.FINGER_MOVED, EInputState.FIVE_FINGERS),
            new InputStateTransition( EInputState.FIVE_FINGERS, EInputStateTransition.FINGER_STEADY, EInputState.FIVE_FINGERS)
		},

        new []{
			new InputStateTransition( EInputState.SIX_FINGERS, EInputStateTransition.FINGER_ADDED, EInputState.SEVEN_FINGERS),
            new InputStateTransition( EInputState.SIX_FINGERS, EInputStateTransition.FINGER_REMOVED, EInputState.FIVE_FINGERS),
            new InputStateTransition( EInputState.SIX_FINGERS, EInputStateTransition.FINGER_MOVED, EInputState.SIX_FINGERS),
            new InputStateTransition( EInputState.SIX_FINGERS, EInputStateTransition.FINGER_STEADY, EInputState.SIX_FINGERS)
		},
        
        new []{
			new InputStateTransition( EInputState.SEVEN_FINGERS, EInputStateTransition.FINGER_ADDED, EInputState.EIGHT_FINGERS),
            new InputStateTransition( EInputState.SEVEN_FINGERS, EInputStateTransition.FINGER_REMOVED, EInputState.SIX_FINGERS),
            new InputStateTransition( EInputState.SEVEN_FINGERS, EInputStateTransition.FINGER_MOVED, EInputState.SEVEN_FINGERS),
            new InputStateTransition( EInputState.SEVEN_FINGERS, EInputStateTransition.FINGER_STEADY, EInputState.SEVEN_FINGERS)
        	},

        new []{
			new InputStateTransition( EInputState.EIGHT_FINGERS, EInputStateTransition.FINGER_ADDED, EInputState.NINE_FINGERS),
            new InputStateTransition( EInputState.EIGHT_FINGERS, EInputStateTransition.FINGER_REMOVED, EInputState.SEVEN_FINGERS),
            new InputStateTransition( EInputState.EIGHT_FINGERS, EInputStateTransition.FINGER_MOVED, EInputState.EIGHT_FINGERS),
            new InputStateTransition( EInputState.EIGHT_FINGERS, EInputStateTransition.FINGER_STEADY, EInputState.EIGHT_FINGERS)
        	},

        new []{
			new InputStateTransition( EInputState.NINE_FINGERS, EInputStateTransition.FINGER_ADDED, EInputState.TEN_FINGERS),
            new InputStateTransition( EInputState.NINE_FINGERS, EInputStateTransition.FINGER_REMOVED, EInputState.EIGHT_FINGERS),
            new InputStateTransition( EInputState.NINE_FINGERS, EInputStateTransition.FINGER_MOVED, EInputState.NINE_FINGERS),
            new InputStateTransition( EInputState.NINE_FINGERS, EInputStateTransition.FINGER_STEADY, EInputState.NINE_FINGERS)
        	},

        new []{
			new InputStateTransition( EInputState.TEN_FINGERS, EInputStateTransition.FINGER_ADDED, EInputState.ZERO_FINGER),
            new InputStateTransition( EInputState.TEN_FINGERS, EInputStateTransition.FINGER_REMOVED, EInputState.NINE_FINGERS),
            new InputStateTransition( EInputState.TEN_FINGERS, EInputStateTransition.FINGER_MOVED, EInputState.TEN_FINGERS),
            new InputStateTransition( EInputState.TEN_FINGERS, EInputStateTransition.FINGER_STEADY, EInputState.TEN_FINGERS)
        	},
    };

    /// <summary>
    /// Order is priority. Awake starts with index 0, and Update takes the first whose ShouldBeMe is
    /// true; if none is, the current one stays.
    /// </summary>
    private ILowLevelInputRecognizer[] _possibleInputsrecognizers = new ILowLevelInputRecognizer[]{
        new TouchLowLevelInputRecognizer(),
        new MouseLowLevelInputRecognizer(),
    };

    /// <summary>
    /// Non-generic form over the same array.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator() {
        return _states.GetEnumerator();
    }

    /// <summary>
    /// Maps a state to how many fingers it implies, which Update compares with the recognizer
    /// count. For example, FIVE_FINGERS (12) gives 3 + 12 - 10 = 5. Values outside the switch give
    /// -1, which no recognizer count here equals.
    /// </summary>
    private static int GetNumberOfFingerForInputState(EInputState eState) {
        switch (eState) {
            case EInputState.ZERO_FINGER:
                return 0;
            case EInputState.TAP:
            case EInputState.WAITING_LONG_PRESS_DETECTION:
            case EInputState.LONG_PRESS_LOADING:
            case EInputState.DRAG:
            case EInputState.WAITING_DOUBLE_TAP_DETECTION:
                return 1;
            case EInputState.DOUBLE_TAP:
            case EInputState.WAITING_DOUBLE_LONG_PRESS_DETECTION:
            case EInputState.DOUBLE_LONG_PRESS_LOADING:
            case EInputState.DOUBLE_DRAG:
                return 2;
            case EInputState.THREE_FINGERS:
            case EInputState.FOUR_FINGERS:
            case EInputState.FIVE_FINGERS:
            case EInputState.SIX_FINGERS:
            case EInputState.SEVEN_FINGERS:
            case EInputState.EIGHT_FINGERS:
            case EInputState.NINE_FINGERS:
            case EInputState.TEN_FINGERS:
                return 3 + (int)eState - (int)EInputState.THREE_FINGERS;
            default:
                return -1;
        }
    }

    /// <summary>
    /// Target state used when resynchronising. One and two fingers map to the
    /// waiting-for-long-press states rather than TAP or DOUBLE_TAP, and 3 to 10 map by offset: 4
    /// gives THREE_FINGERS + 1 = FOUR_FINGERS. Any other count, including negative ones, falls back
    /// to ZERO_FINGER.
    /// </summary>
    private static EInputState GetDefaultStateForNumberOfFinger(int numberOfFinger) {
        switch (numberOfFinger) {
            case 0:
                return EInputState.ZERO_FINGER;
            case 1:
                return EInputState.WAITING_LONG_PRESS_DETECTION;
            case 2:
                return EInputState.WAITING_DOUBLE_LONG_PRESS_DETECTION;
            case 3:
            case 4:
            case 5:
            case 6:
            case 7:
            case 8:
            case 9:
            case 10:
                return EInputState.THREE_FINGERS + (numberOfFinger - 3);
        }
        return EInputState.ZERO_FINGER;
    }

	#region Public Access

	public static EInputType CurrentInputType {
		get {
			return _currentInputType;
		}
	}

    /// <summary>
    /// Set in Awake; null until an instance has awakened.
    /// </summary>
    public static InputStateMachine Instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// The InputState object for _currentState, which supplies the thresholds Update checks and the
    /// events Transit fires.
    /// </summary>
    public InputState CurrentState
    {
        get
        {
            return _states[(int)_currentState];
        }
    }
    public InputState this[EInputState state] {
        get {
            return _states[(int)state];
        }
    }
    public IEnumerator<InputState> GetEnumerator() {
        return ((IEnumerable<InputState>)_states).GetEnumerator();
    }

    /// <summary>
    /// Seconds since the last timer reset; grows by Time.deltaTime every Update.
    /// </summary>
    public float CurrentSteadyDuration
    {
        get
        {
            return _currentSteadyDuration;
        }
    }
    /// <summary>
    /// Pointer position at the last began-position reset; movement is measured from the snapshot
    /// taken at that same moment.
    /// </summary>
    public Vector2 BeganPosition
    {
        get
        {
            return _beganPosition;
        }
    }
    public Vector2 CurrentPosition
    {
        get
        {
            return _currentPosition;
        }
    }
    #endregion

    /// <summary>
    /// Resets the gesture origin and the movement snapshot together, so the next FINGER_MOVED check
    /// measures from this point. When several resetting transitions run in one frame, as with the
    /// mouse's false, true, true burst or a GoToState replay, later calls are skipped. Those calls
    /// pass the same frame position, so they lose only the extra beganPositionChanged
    /// notifications.
    /// </summary>
    private void ChangeBeganPosition(Vector2 position)
    {
        if (!_beganPositionChangedEventHasAlreadyBeenCalledThisFrame)
        {
            _beganPosition = position;
            _currentRecognizer.TakeSnapshot();
            _beganPositionChangedEventHasAlreadyBeenCalledThisFrame = true;
            if(beganPositionChanged != null)
            {
                beganPositionChanged(position);
            }
        }
    }

    #region Unity Interface

    // Use this for initialization
    private void Awake() {
        // Later Awake calls on other components overwrite this, and InputState properties read
        // whichever instance is stored last.
        _instance = this;

        // Example: a reported dpi of 400 gives 2.54 / 400 = 0.00635 cm per pixel, halving each
        // state's distance limit in pixels compared with the 200 default.
        float dpi = Screen.dpi;
        if (dpi <= 0) {
            dpi = _defaultDpi;
        }
        _centimetersPerDots = _centimetersPerInches / dpi;

        // The return values are not stored here; the starting recognizer is index 0 whatever these
        // calls report.
        foreach (ILowLevelInputRecognizer recognizer in _possibleInputsrecognizers) {
            recognizer.ShouldBeMe(_UseTouchInputInEditor);
        }

		_currentRecognizer = _possibleInputsrecognizers[0];
        _currentInputType = _currentRecognizer.InputType;

        // Primes the recognizer's recorded button state. The returned events are discarded, so no
        // transition comes from input already present at start.
        _currentRecognizer.UpdateUpAndDown();

		// Starts the gesture origin at the current pointer position; the per-frame flag this sets
		// is cleared at the start of the first Update.
		_currentPosition = _currentRecognizer.Position;
		ChangeBeganPosition(_currentPosition);
		_currentSteadyDuration = 0;
    }
	
	// Update is called once per frame
	private void Update() {

        // Recognizer selection runs first so this frame's events come from the device in use;
        // break stops at the first match, keeping array order as priority.
        foreach (ILowLevelInputRecognizer recognizer in _possibleInputsrecognizers) {
            if (recognizer.ShouldBeMe(_UseTouchInputInEditor)) {
                if (_currentRecognizer != recognizer) {
                    EInputType oldType = _currentRecognizer.InputType;
                    _currentRecognizer = recognizer;
                    _currentInputType = _currentRecognizer.InputType;
                    if (inputHasChanged != null) {
                        inputHasChanged(oldType, _currentInputType);
                    }
                }
                break;
            }
        }

        _beganPositionChangedEventHasAlreadyBeenCalledThisFrame = false;
		// Read exactly once per frame: both recognizers update their own recorded button state
		// while producing these events.
		bool[] events = _currentRecognizer.UpdateUpAndDown();

		// The timer grows before the checks. A state with SteadyDuration 0.21 fires FINGER_STEADY
		// on the first frame where the time since its last reset is at least 0.21 s.
		_currentSteadyDuration += Time.deltaTime;
		_currentPosition = _currentRecognizer.Position;

        if (updatingStateMachine != null) {
            updatingStateMachine(_currentPosition, _currentState);
        }
        

        // Finger events take precedence: in a frame that has any, movement and steadiness are not
        // checked. Each event is applied in order, so the mouse's true, true from ZERO_FINGER goes
        // to TAP and then DOUBLE_TAP.
        if (events.Length > 0) {
            foreach (bool eventValue in events) {
                Transit(eventValue ? EInputStateTransition.FINGER_ADDED : EInputStateTransition.FINGER_REMOVED, _currentPosition);
            }
        }
		// movement
        else if (_currentRecognizer.MovementSinceLastSnapshot * _centimetersPerDots > CurrentState.SteadyMaxDistance) {
			// Pixel distance from the last snapshot, converted to centimetres and compared with
			// the current state's limit. At 200 dpi, 40 pixels is 0.508 cm, which exceeds
			// WAITING_LONG_PRESS_DETECTION's 0.5.
			Transit(EInputStateTransition.FINGER_MOVED, _currentPosition);
		}
		// steady
		else if(_currentSteadyDuration >= CurrentState.SteadyDuration)
        {
			// Reached only when the pointer stayed within the limit; a state with infinite
			// SteadyDuration never fires this.
			Transit(EInputStateTransition.FINGER_STEADY, _currentPosition);
		}

        // Resync check: after this frame's transitions, the finger count implied by the state must
        // equal the recognizer's, or GoToState walks to the default state for that count.
        int numberOfFinger = _currentRecognizer.NumberOfFinger;
        if (GetNumberOfFingerForInputState(_currentState) != numberOfFinger) {
            ValbezoDebug.LogError("[InputStateMachine] Wrong state \"" + _currentState + "\" for number of finger " + numberOfFinger + "!!! Correcting with Djikstra!");
            GoToState(GetDefaultStateForNumberOfFinger(numberOfFinger), _currentPosition);
        }
        
		// Runs on the state that is current after all transitions and any correction.
		CurrentState.UpdatingState();
    }

    /// <summary>
    /// Applies one edge: leaving event on the old state, state change, optional resets, then
    /// entering event on the new state, so entering handlers already see the new origin and timer.
    /// The word must be one of the first four transition values, because it indexes the row.
    /// </summary>
    private void Transit(EInputStateTransition eTransition, Vector2 position)
    {
		EInputState previousState = _currentState;
		InputState currentState = CurrentState;

		InputStateTransition transition = _transitions[(int)_currentState][(int)eTransition];
		EInputState nextState = transition.NextState;
		
        currentState.LeavingState(eTransition, nextState);

		_currentState = nextState;

        if (transition.ResetBeganPosition) {
            ChangeBeganPosition(position);
        }
        if (transition.ResetCurrentSteadyDuration) {
            _currentSteadyDuration = 0;
        }
        
		CurrentState.EnteringState(eTransition, previousState);
    }

    /// <summary>
    /// Forced jump used when GoToState finds no path. Events fire in the same order as Transit, but
    /// with the CORRECTING_FINGER_COUNT word, and both resets always happen.
    /// </summary>
    private void ErrorCaseTransit(EInputState goToState, Vector2 position) {

        EInputState previousState = _currentState;
        InputState currentState = CurrentState;

        EInputState nextState = goToState;

        currentState.LeavingState(EInputStateTransition.CORRECTING_FINGER_COUNT, nextState);

        _currentState = nextState;

        ChangeBeganPosition(position);
        _currentSteadyDuration = 0;

        CurrentState.EnteringState(EInputStateTransition.CORRECTING_FINGER_COUNT, previousState);
    }

    /// <summary>
    /// Breadth-first search over _transitions from the current state. For each state reached,
    /// target records the edge that first reached it (null for the start), and following
    /// PreviousState back from the goal gives a shortest word sequence. That sequence is replayed
    /// through Transit so listeners see every intermediate state. Example: from ZERO_FINGER to
    /// WAITING_DOUBLE_LONG_PRESS_DETECTION the search passes TAP and DOUBLE_TAP, replaying
    /// FINGER_ADDED, FINGER_ADDED, FINGER_STEADY.
    /// </summary>
    private void GoToState(EInputState goToState, Vector2 position) {
	    // Implement Dijkstra (the computer way)
		Dictionary<EInputState, InputStateTransition> target = new Dictionary<EInputState, InputStateTransition>();
		// Current frontier and next frontier, swapped after each level so both lists are reused.
		List<EInputState> nextStatuses = new List<EInputState>();
        List<EInputState> buffer = new List<EInputState>();


		// The start gets a null edge, which is where the walk-back loop stops.
		target.Add(_currentState, null);
        nextStatuses.Add(_currentState);
        nextStatuses.Add(_currentState);

        bool isThere = false;
        // One breadth-first level per pass; the loop ends when the goal is found or no new states
        // remain.
        while (nextStatuses.Count > 0 && !isThere) {

            foreach (EInputState state in nextStatuses)
            {
                foreach (InputStateTransition transition in _transitions[(int)state])
                {
                    EInputState nextState = transition.NextState;
                    // First discovery wins, and because levels are expanded in order, that edge
                    // lies on a shortest path.
                    if (target.ContainsKey(nextState))
                    {
                        continue;
                    }
                    target.Add(nextState, transition);

                    buffer.Add(nextState);

		            // The flag stops both the inner and outer loops, and the while condition ends
		            // the search.
		            if (nextState == goToState) {
                        isThere = true;
			            break;
		            }
                }
                if (isThere)
                {
                    break;
                }
            }

            nextStatuses.Clear();
            List<EInputState> tmp = nextStatuses;
            nextStatuses = buffer;
            buffer = tmp;
        }

		// The goal was never reached, so no word sequence leads there and the state is set
		// directly without intermediate states.
		if (!target.ContainsKey(goToState)) {
            ValbezoDebug.LogError("[InputStateMachine] State \"" + goToState + "\" is not accessible from current state \"" + _currentState + "\"!!! Making an ErrorCaseTransit!");
            ErrorCaseTransit(goToState, position);
			return;
		}

		// obvious recursion, simulated with a loop
		List<EInputStateTransition> words = new List<EInputStateTransition>();
		// Collects words from the goal back to the start, so they come out in reverse order.
		for (EInputState it = goToState; target[it] != null; it = target[it].PreviousState) {
			words.Add(target[it].Word);
		}
		// Replays from the start state. Each Transit uses the same frame position, and the
		// per-frame guard keeps the began position set by the first resetting edge.
		for (int i = words.Count - 1; i >= 0; --i) {
			Transit(words[i], position);
		}
	}
	#endregion
}
