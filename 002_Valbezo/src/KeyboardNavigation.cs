/*
 * Moves one hover selection between colliders in response to keyboard arrows, Enter, Escape,
 * Backspace, controller buttons and the analog stick, and sends OnHover and OnClick messages to
 * those colliders. Each LateUpdate first updates the key-hold timers and the stick state, then
 * turns them into MenuInput events through GetMenuInput, and then handles a validate, back or
 * move. A NavigationActions component on the selected collider can take over any input. Otherwise
 * a move scores every eligible collider under the displayed popup, or under this object if there
 * is none, and selects the one with the lowest score. The selection is static and shared. It is
 * cleared when the mouse moves, when a popup opens or closes, or when navigation or movements are
 * switched off.
 */
using UnityEngine;
using System.Collections.Generic;

public class KeyboardNavigation : MonoBehaviour
{

    /// <summary>
    /// Abstract menu commands; GetMenuInput maps keys, buttons and the stick onto them, and
    /// NavigationActions uses them to key its overrides.
    /// </summary>
    public enum MenuInput
    {
        VALIDATE, BACK, UP, DOWN, RIGHT, LEFT
    };


    #region front config
    private static bool _enable = true;
    private static bool _enableKeyboardMovements = true;
    private static bool _enableKeyboardBack = true;
    private static bool _enableKeyboardValidate = true;

    /// <summary>
    /// When set, a back input calls this and ends the frame at once. That happens before the
    /// InputDisabled check, and the BackNavigationButton search is skipped.
    /// </summary>
    public static System.Action backNavigationHandler = null;

    public static bool EnableKeyboardNavigation
    {
        get { return _enable; }
        set
        {
            _enable = value;
            // Turning navigation off clears the selection, so the last button receives
            // OnHover(false) and does not stay highlighted.
            if (!_enable && CurrentButton != null)
            {
                CurrentButton = null;
            }
        }
    }

    public static bool EnableKeyboardMovements
    {
        get { return _enableKeyboardMovements; }
        set
        {
            _enableKeyboardMovements = value;
            if (!_enableKeyboardMovements && CurrentButton != null)
            {
                CurrentButton = null;
            }
        }
    }

    /// <summary>
    /// Unlike the two switches above, toggling back or validate keeps the current selection.
    /// </summary>
    public static bool EnableKeyboardBack
    {
        get { return _enableKeyboardBack; }
        set
        {
            _enableKeyboardBack = value;
        }
    }

    public static bool EnableKeyboardValidate
    {
        get { return _enableKeyboardValidate; }
        set
        {
            _enableKeyboardValidate = value;
        }
    }
    #endregion



    //######################################
    //
    //            button detection
    //
    //#####################################



    private static Collider _currentButton = null;
    /// <summary>
    /// Assigning the same collider again does nothing. A different value sends OnHover(false) to
    /// the old collider and OnHover(true) to the new one, can recolour the new one's UIButton
    /// hover, and asks an enclosing UICenterOnChild to centre it. Assigning null only releases the
    /// old hover.
    /// </summary>
    private static Collider CurrentButton
    {
        get { return _currentButton; }
        set
        {
            if (value != _currentButton)
            {

                if (_currentButton != null)
                {
                    _currentButton.gameObject.SendMessage("OnHover", false, SendMessageOptions.DontRequireReceiver);
                }

                _currentButton = value;

                if (_currentButton != null)
                {
                    // override of the color if necessary
                    if (Instance._overrideHoverColor)
                    {
                        // The setter is static, so the hover colour settings come from the last
                        // awakened instance.
                        UIButton uiButton = _currentButton.GetComponent<UIButton>();
                        if (uiButton != null)
                        {
                            uiButton.hover = Instance._overrideHoverColorValue;
                        }
                    }

                    _currentButton.gameObject.SendMessage("OnHover", true, SendMessageOptions.DontRequireReceiver);
                    ValbezoDebug.Log("[KeyboardNavigation] navigate towards \"" + _currentButton.name + "\".");


                    // GetComponentInParent also checks the collider's own object, so a selection
                    // inside a centring scroll list is brought into view.
                    UICenterOnChild centerOnChild = _currentButton.GetComponentInParent<UICenterOnChild>();
                    if (centerOnChild != null)
                    {
                        centerOnChild.CenterOn(_currentButton.transform);
                    }
                }
            }


        }
    }

    /// <summary>
    /// When true, each newly selected UIButton gets its hover colour replaced by the value below
    /// before OnHover(true) is sent.
    /// </summary>
    [SerializeField]
    private bool _overrideHoverColor = false;
    [SerializeField]
    private Color _overrideHoverColorValue = new Color(18/255f, 126/255f, 86/255f);

    /// <summary>
    /// Mouse position from the previous LateUpdate; any difference means the mouse moved.
    /// </summary>
    private static Vector3 _previousMousePosition = Vector3.zero;

    private static KeyboardNavigation _instance = null;

    public static KeyboardNavigation Instance
    {
        get { return _instance; }
    }


    /// <summary>
    /// Switches ComputeDistanceInDirection to its second scoring formula.
    /// </summary>
    [SerializeField]
    private bool _useAlternateDistance = false;

    /// <summary>
    /// Popup state seen in the previous frame, used to detect a popup opening or closing.
    /// </summary>
    private bool _displayingPopup = false;


    #region pad input data
    /// <summary>
    /// Stick direction for this frame, NONE inside the dead zone; it is only read together with
    /// _hasJustExitedDeadZone.
    /// </summary>
    private Direction _direction = Direction.NONE;

    /// <summary>
    /// One-frame pulse that is true when the stick leaves the dead zone and on each hold repeat; it
    /// acts as the stick's key-down.
    /// </summary>
    private bool _hasJustExitedDeadZone = false;
    private bool _inDeadZone = true;
    /// <summary>
    /// The stick counts as centred only while both axes are below this absolute value.
    /// </summary>
    private float _padDeadZoneThreshold = 0.1f;

    /// <summary>
    /// Hold timers for one key: timeKeyPressed is how long the key has been held, and
    /// timeBetweenKeyPressed is the time since the last repeat tick. Both drop to 0 on release.
    /// </summary>
    private class KeyTimes
    {
        public float timeKeyPressed;
        public float timeBetweenKeyPressed;
    }
    /// <summary>
    /// Parallel lists: entry i of _keyTimes belongs to key i of _keyList.
    /// </summary>
    private List<KeyTimes> _keyTimes = new List<KeyTimes>();
    private List<KeyCode> _keyList = new List<KeyCode>();
    private KeyTimes _padKeyTime = new KeyTimes();
    private float repeatThreshold = 1f; //When the key status will change for repeat mode.
    private float repeatBetweenThreshold = 0.2f;    //by second, when a repeat mode get active.


    #endregion

    private void Awake()
    {
        // Instance gives the static CurrentButton setter access to the hover colour fields; a
        // later Awake replaces it.
        _instance = this;
    }

    void Start()
    {
        _previousMousePosition = Input.mousePosition;
        // Starting from the current mouse and popup state keeps the first LateUpdate from seeing a
        // change and clearing the selection.
        _displayingPopup = NotificationsManager.DisplayingPopup;

        InitKeyList();
    }

    void LateUpdate()
    {
        if (!_enable) return;

        // A registered back handler takes priority over everything else in the frame.
        if (backNavigationHandler != null && EnableKeyboardBack && GetMenuInput(MenuInput.BACK))
        {
            backNavigationHandler();
            return;
        }

        if (NotificationsManager.InputDisabled) return;



        // The timers and stick state are refreshed before the validate and move checks below read
        // them through GetMenuInput.
        UpdatePad();
        CalculateTimeKeyPressed();

        // Any mouse movement drops the keyboard selection, which hands control back to the mouse.
        if (_previousMousePosition != Input.mousePosition)
        {
            CurrentButton = null;
        }

        _previousMousePosition = Input.mousePosition;

        //reinit if new/removed Popup
        if (NotificationsManager.DisplayingPopup != _displayingPopup)
        {
            // While a popup is shown, navigation is limited to that popup, so a popup opening or
            // closing invalidates the selection.
            CurrentButton = null;
        }

        _displayingPopup = NotificationsManager.DisplayingPopup;


        // At most one of validate, back or movement is handled per frame, in that order of
        // priority.
        if (EnableKeyboardValidate && GetMenuInput(MenuInput.VALIDATE))
        {
            // If there is no usable selection, the press only selects the default button, and the
            // click comes on the next press. A selection outside the displayed popup counts as
            // unusable.
            if (CurrentButton == null || !CurrentButton.enabled || !CurrentButton.gameObject.activeInHierarchy ||
               (NotificationsManager.DisplayingPopup && !IsChildOf(NotificationsManager.CurrentPopup.transform, CurrentButton.transform)))
            {
                FindDefaultButton();
            }
            else if (!CheckNavigationActions(CurrentButton, MenuInput.VALIDATE))
            {
                // No override handled the input, so the selection receives a plain OnClick.
                CurrentButton.gameObject.SendMessage("OnClick", true, SendMessageOptions.DontRequireReceiver);
            }
        }
        else if (EnableKeyboardBack && GetMenuInput(MenuInput.BACK) && !NotificationsManager.DisplayingPopup)
        {
            // Back is ignored while a popup is shown. The selected button's NavigationActions can
            // redirect it; otherwise the BackNavigationButton is clicked.
            if (!CheckNavigationActions(CurrentButton, MenuInput.BACK))
            {
                FindBackButtonAndClickIt();
            }
        }
        else if (EnableKeyboardMovements)
        {
            // The four directions are tested separately, so two held arrows can move the selection
            // twice in one frame. Each later test starts from the already moved selection.
            if (GetMenuInput(MenuInput.LEFT) &&
                !CheckNavigationActions(CurrentButton, MenuInput.LEFT))
            {
                FindButtonInDirection(Vector3.left);
            }
            if (GetMenuInput(MenuInput.RIGHT) &&
                !CheckNavigationActions(CurrentButton, MenuInput.RIGHT))
            {
                FindButtonInDirection(Vector3.right);
            }
            if (GetMenuInput(MenuInput.UP) &&
                !CheckNavigationActions(CurrentButton, MenuInput.UP))
            {
                FindButtonInDirection(Vector3.up);
            }
            if (GetMenuInput(MenuInput.DOWN) &&
                !CheckNavigationActions(CurrentButton, MenuInput.DOWN))
            {
                FindButtonInDirection(Vector3.down);
            }
        }
    }

    /// <summary>
    /// The order here fixes each key's index and must match the switch in TryGetKeyTimes; a key
    /// added here also needs a case there.
    /// </summary>
    private void InitKeyList()
    {
        _keyList.Add(KeyCode.KeypadEnter);
        _keyTimes.Add(new KeyTimes());
        _keyList.Add(KeyCode.Return);
        _keyTimes.Add(new KeyTimes());
        _keyList.Add(KeyCode.Escape);
        _keyTimes.Add(new KeyTimes());
        _keyList.Add(KeyCode.Backspace);
        _keyTimes.Add(new KeyTimes());
        _keyList.Add(KeyCode.UpArrow);
        _keyTimes.Add(new KeyTimes());
        _keyList.Add(KeyCode.DownArrow);
        _keyTimes.Add(new KeyTimes());
        _keyList.Add(KeyCode.LeftArrow);
        _keyTimes.Add(new KeyTimes());
        _keyList.Add(KeyCode.RightArrow);
        _keyTimes.Add(new KeyTimes());
        _keyList.Add(KeyCode.JoystickButton0);
        _keyTimes.Add(new KeyTimes());
        _keyList.Add(KeyCode.JoystickButton1);
        _keyTimes.Add(new KeyTimes());
        _keyList.Add(KeyCode.JoystickButton2);
        _keyTimes.Add(new KeyTimes());
        _keyList.Add(KeyCode.JoystickButton3);
        _keyTimes.Add(new KeyTimes());
    }

    /// <summary>
    /// Maps a tracked key to its index in _keyTimes; an untracked key returns false and null.
    /// </summary>
    private bool TryGetKeyTimes(KeyCode keyCode, out KeyTimes keyTimes)
    {
        int i;
        switch (keyCode)
        {
            case KeyCode.KeypadEnter:
                i = 0;
                break;
            case KeyCode.Return:
                i = 1;
                break;
            case KeyCode.Escape:
                i = 2;
                break;
            case KeyCode.Backspace:
                i = 3;
                break;
            case KeyCode.UpArrow:
                i = 4;
                break;
            case KeyCode.DownArrow:
                i = 5;
                break;
            case KeyCode.LeftArrow:
                i = 6;
                break;
            case KeyCode.RightArrow:
                i = 7;
                break;
            case KeyCode.JoystickButton0:
                i = 8;
                break;
            case KeyCode.JoystickButton1:
                i = 9;
                break;
            case KeyCode.JoystickButton2:
                i = 10;
                break;
            case KeyCode.JoystickButton3:
                i = 11;
                break;
            default:
                keyTimes = null;
                return false;
        }
        keyTimes = _keyTimes[i];
        return true;
    }


    /// <summary>
    /// Adds this frame's deltaTime to both timers of each held key and resets both timers of each
    /// released key to 0.
    /// </summary>
    private void CalculateTimeKeyPressed()
    {
        float t = Time.deltaTime;
        int i = 0;
        int len = _keyList.Count;
        while (i < len)
        {
            KeyCode keyCode = _keyList[i];
            bool keyPressed = Input.GetKey(keyCode);
            _keyTimes[i].timeKeyPressed = keyPressed ? (_keyTimes[i].timeKeyPressed + t) : 0f;
            _keyTimes[i].timeBetweenKeyPressed = keyPressed ? (_keyTimes[i].timeBetweenKeyPressed + t) : 0f;
            i++;
        }
    }

    /// <summary>
    /// A held key fires once its hold time reaches repeatThreshold and at least
    /// repeatBetweenThreshold has passed since the last tick. Firing resets the gap timer. With 1 s
    /// and 0.2 s, a held arrow moves on key-down and then at about 1.0 s, 1.2 s, 1.4 s and so on.
    /// </summary>
    private bool IsKeyRepeated(KeyCode keyCode)
    {
        KeyTimes keyTimes;
        bool has = TryGetKeyTimes(keyCode, out keyTimes);


        if (!has)
        {
            return false;
        }


        if (keyTimes.timeKeyPressed >= repeatThreshold && keyTimes.timeBetweenKeyPressed >= repeatBetweenThreshold)
        {
            keyTimes.timeBetweenKeyPressed = 0f;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns true only when the collider's NavigationActions answered, after making the answer
    /// the selection. When the answer is the button's own collider, the selection stays the same
    /// but the default action is still suppressed.
    /// </summary>
    private bool CheckNavigationActions(Collider currentButton, MenuInput input)
    {
        if (currentButton == null)
        {
            return false;
        }
        NavigationActions na = currentButton.GetComponent<NavigationActions>();
        if (na == null)
        {
            return false;
        }
        Collider next = na.Respond(input);
        if (next == null)
        {
            return false;
        }

        CurrentButton = next;
        return true;
    }

    /// <summary>
    /// An input is true on a key-down or on a repeat tick of a held key. Validate and back also
    /// accept the controller codes from ControllerPlugged.GetCode, and each direction also accepts
    /// a stick pulse in that direction.
    /// </summary>
    public bool GetMenuInput(MenuInput inputDown)
    {
        bool keyPressed = false;
        switch (inputDown)
        {
            case MenuInput.VALIDATE:
                keyPressed = IsKeyRepeated(KeyCode.KeypadEnter) || IsKeyRepeated(KeyCode.Return);
                return keyPressed || Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return) ||
                       Input.GetKeyDown(Valbezo.ControllerPlugged.GetCode(Valbezo.ControllerPlugged.GameInput.DOWNBUTTON));
            case MenuInput.BACK:
                keyPressed = IsKeyRepeated(KeyCode.Escape) || IsKeyRepeated(KeyCode.Backspace);
                return keyPressed || Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Backspace) ||
                       Input.GetKeyDown(Valbezo.ControllerPlugged.GetCode(Valbezo.ControllerPlugged.GameInput.RIGHTBUTTON)) || 
                       Input.GetKeyDown(Valbezo.ControllerPlugged.GetCode(Valbezo.ControllerPlugged.GameInput.BACK));
            case MenuInput.UP:
                keyPressed = IsKeyRepeated(KeyCode.UpArrow);
                return keyPressed || Input.GetKeyDown(KeyCode.UpArrow) || (_hasJustExitedDeadZone && _direction == Direction.UP);
            case MenuInput.DOWN:
                keyPressed = IsKeyRepeated(KeyCode.DownArrow);
                return keyPressed || Input.GetKeyDown(KeyCode.DownArrow) || (_hasJustExitedDeadZone && _direction == Direction.DOWN);
            case MenuInput.RIGHT:
                keyPressed = IsKeyRepeated(KeyCode.RightArrow);
                return keyPressed || Input.GetKeyDown(KeyCode.RightArrow) || (_hasJustExitedDeadZone && _direction == Direction.RIGHT);
            case MenuInput.LEFT:
                keyPressed = IsKeyRepeated(KeyCode.LeftArrow);
                return keyPressed || Input.GetKeyDown(KeyCode.LeftArrow) || (_hasJustExitedDeadZone && _direction == Direction.LEFT);
        }
        return false;
    }

    #region pad part
    /// <summary>
    /// A held stick reuses the key-repeat timing, so it pulses the same way a held arrow repeats.
    /// </summary>
    private void UpdatePad()
    {
        float padAngleX = Input.GetAxis("Horizontal");  //{-1.0f --> 0.0f --> +1.0f} = {left --> middle --> right}
        float padAngleY = Input.GetAxis("Vertical");    //{-1.0f --> 0.0f --> +1.0f} = {down --> middle --> up}

        // Cleared every frame so the pulse lasts a single frame.
        _hasJustExitedDeadZone = false;

        //Handle dead zone in the middle of pad.
        bool isPadInDeadZone = (Mathf.Abs(padAngleX) < _padDeadZoneThreshold) && (Mathf.Abs(padAngleY) < _padDeadZoneThreshold);
        // Edge detection: true only when the previous frame was centred and this one is not.
        _hasJustExitedDeadZone = _inDeadZone && !isPadInDeadZone;
        _inDeadZone = isPadInDeadZone;

        //Handle holding button pad.
        float t = Time.deltaTime;
        bool keyPressed = !_inDeadZone;
        _padKeyTime.timeKeyPressed = keyPressed ? (_padKeyTime.timeKeyPressed + t) : 0f;
        _padKeyTime.timeBetweenKeyPressed = keyPressed ? (_padKeyTime.timeBetweenKeyPressed + t) : 0f;
        // Uses a strict greater-than, unlike the >= used for keys. A repeat raises the same pulse
        // as leaving the dead zone.
        if (_padKeyTime.timeKeyPressed > repeatThreshold && _padKeyTime.timeBetweenKeyPressed > repeatBetweenThreshold)
        {
            _hasJustExitedDeadZone = true;
            _padKeyTime.timeBetweenKeyPressed = 0f;
        }


        if (_inDeadZone)
        {
            _direction = Direction.NONE;
        }
        else
        {
            _direction = CalculateDirection(new Vector2(padAngleX, padAngleY));
        }
    }

    /// <summary>
    /// Picks the dominant axis; ties go to horizontal and zero counts as positive. For (0.5, 0.5)
    /// the result is RIGHT, and for (-0.3, 0.6) it is UP.
    /// </summary>
    private Direction CalculateDirection(Vector2 direction)
    {
        Direction correspondingDirection;
        if (Mathf.Abs(direction.x) >= Mathf.Abs(direction.y))
        {
            correspondingDirection = direction.x >= 0 ? Direction.RIGHT : Direction.LEFT;
        }
        else
        {
            correspondingDirection = direction.y >= 0 ? Direction.UP : Direction.DOWN;
        }
        return correspondingDirection;
    }

    #endregion

    #region navigation algorithm
    private enum Direction
    {
        UP,
        DOWN,
        RIGHT,
        LEFT,
        NONE
    };
    /// <summary>
    /// The search runs under the displayed popup, or under this object when no popup is shown. A
    /// DefaultNavigationButton on an active object with an enabled collider wins. Otherwise the
    /// first eligible collider in hierarchy order is chosen, and if none exists the selection is
    /// left unchanged.
    /// </summary>
    private void FindDefaultButton()
    {
        GameObject target = NotificationsManager.DisplayingPopup ? NotificationsManager.CurrentPopup.gameObject : gameObject;

        DefaultNavigationButton dnb = target.GetComponentInChildren<DefaultNavigationButton>();

        if (dnb != null && dnb.collider != null && dnb.gameObject.activeInHierarchy && dnb.collider.enabled)
        {
            CurrentButton = dnb.collider;
        }
        else
        {
            foreach (Collider col in target.GetComponentsInChildren<Collider>())
            {
                if (ColliderCanBeDestination(col))
                {
                    CurrentButton = col;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// With no usable selection, a move only selects the default button. Otherwise the lowest
    /// finite score wins, and the selection stays unchanged if every score is infinite.
    /// </summary>
    private void FindButtonInDirection(Vector3 direction)
    {
        
        if (CurrentButton == null || !CurrentButton.enabled || !CurrentButton.gameObject.activeInHierarchy)
        {
            FindDefaultButton();
            return;
        }

        Vector3 currentPosition = CurrentButton.transform.position;
        float minDistance = float.PositiveInfinity;
        Collider nextButton = null;

        GameObject target = NotificationsManager.DisplayingPopup ? NotificationsManager.CurrentPopup.gameObject : gameObject;

        // GetComponentsInChildren without includeInactive skips inactive objects, so only
        // colliders on active objects are candidates.
        foreach (Collider col in target.GetComponentsInChildren<Collider>())
        {
            if (ColliderCanBeDestination(col) && col != CurrentButton)
            {
                float distance = ComputeDistanceInDirection(currentPosition, col.transform.position, direction);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    nextButton = col;
                }
            }
        }

        if (nextButton != null)
        {
            CurrentButton = nextButton;
        }
    }

    /// <summary>
    /// A collider is eligible when it exists, is enabled and carries no NotNavigableObject.
    /// </summary>
    private bool ColliderCanBeDestination(Collider col)
    {
        return col != null && col.enabled && col.GetComponent<NotNavigableObject>() == null;
    }


    /// <summary>
    /// Lower scores are better, and PositiveInfinity rules a candidate out. A candidate at the same
    /// position has a zero delta and a zero dot, so it is always ruled out.
    /// </summary>
    private float ComputeDistanceInDirection(Vector3 currentPosition, Vector3 nextPosition, Vector3 compareTo)
    {
        if (!_useAlternateDistance)
        {
            // Default formula: candidates more than 60 degrees off the direction are dropped, and
            // the rest score their x/y Manhattan distance times (2 - dot), a factor between 1 and
            // 1.5. Moving right from (0,0), (100,0) scores 100 and (60,60) scores 120 × 1.29 ≈
            // 155.
            Vector3 delta = nextPosition - currentPosition;
            Vector3 deltaNormalized = delta.normalized;

            float dot = Vector3.Dot(deltaNormalized, compareTo);
            if (dot < 0.5f)
            {
                return float.PositiveInfinity;
            }

            float multiplierFromAngle = 2.0f - dot;
            return (Mathf.Abs(delta.x) + Mathf.Abs(delta.y)) * multiplierFromAngle;
        }
        else
        {
            // Alternate formula: the cone widens to about 73 degrees, and the score is the
            // distance along the direction plus ten times the sideways offset. Crossing right
            // (1,0,0) with Vector3.back gives (0,1,0), so (60,60) scores 60 + 600 = 660.
            Vector3 delta = nextPosition - currentPosition;
            Vector3 deltaNormalized = delta.normalized;

            float dot = Vector3.Dot(deltaNormalized, compareTo);
            if (dot < 0.3f)
            {
                return float.PositiveInfinity;
            }

            float distanceLong = Vector3.Dot(delta, compareTo);
            Vector3 comparedToPerpendicular = Vector3.Cross(compareTo, Vector3.back);
            float distanceShort = Mathf.Abs(Vector3.Dot(delta, comparedToPerpendicular));
            return distanceLong + distanceShort * 10f;
        }

    }

    /// <summary>
    /// Searching only under this object is enough, because back is not handled while a popup is
    /// shown. The button is selected even when its collider is disabled, but it is clicked only
    /// when the collider is enabled.
    /// </summary>
    private void FindBackButtonAndClickIt()
    {
        BackNavigationButton bnb = GetComponentInChildren<BackNavigationButton>();

        if (bnb != null&& bnb.collider!=null)
        {
            CurrentButton = bnb.collider;
            if (CurrentButton.enabled)
            {
                CurrentButton.gameObject.SendMessage("OnClick", true, SendMessageOptions.DontRequireReceiver);
            }

        }
    }

    /// <summary>
    /// Walks up the parent chain from child; a transform counts as its own child.
    /// </summary>
    private static bool IsChildOf(Transform parent, Transform child)
    {
        if (child == null) return false;
        if (parent == child) return true;
        return IsChildOf(parent, child.parent);
    }

    #endregion
}
