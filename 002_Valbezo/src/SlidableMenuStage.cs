/*
 * Builds a scrollable NGUI grid from a pool of prefab instances. OnInit grows the pool one batch
 * at a time and reports done once it holds MaxNumberOfElements items. On each entry, RefreshMenu
 * asks InitContentAtIndex to fill the items in index order and moves the filled ones under the
 * grid. Update applies one delayed position nudge after each refresh, then calls DoUpdate.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class SlidableMenuStage : MenuStage
{
    [SerializeField]
    private UIDragScrollView _contentPrefab = null;
    [SerializeField]
    private UIScrollView _draggablePanel = null;
    [SerializeField]
    private UIGrid _uiGrid = null;


    [SerializeField]
    private bool _initializeAll = false;
    [SerializeField]
    private bool _inverseSorting = false;


    private bool _shouldResetPosition = false;
    private bool _isConfigured = false;

    private List<GameObject> _content = new List<GameObject>();
    private List<GameObject> _activeContent = new List<GameObject>();
    private bool _firstInit = true;

    protected abstract int MaxNumberOfElements { get; }

    [SerializeField]
    private int _maxNumberOfElementsPerInitialization = 5;


    /// <summary>
    /// Returns false while the pool is short. With MaxNumberOfElements 12 and a batch of 5,
    /// successive calls grow it from 0 to 5, 5 to 10 and 10 to 12, and only the third call returns
    /// true.
    /// </summary>
    protected override bool OnInit()
    {
        if (_firstInit)
        {
            base.OnInit();

            if (_contentPrefab != null && _uiGrid != null && _draggablePanel != null && _contentPrefab.GetComponent<UIDragScrollView>() != null)
            {
                _isConfigured = true;
                _firstInit = false;
            }
            else
            {
                ValbezoDebug.LogError("[Menu.Sliding] Not configured!");
                _firstInit = false;
                // Returning true ends init for a stage that is not set up; later calls skip the
                // set-up check and keep _isConfigured false.
                return true;
            }
        }

        int maxRequired = MaxNumberOfElements;
        int maxPossible = _content.Count;

        // Init new prefabs if needed.
        for (int i = maxPossible, max = Mathf.Min(maxRequired, maxPossible + _maxNumberOfElementsPerInitialization); i < max; ++i)
        {
            GameObject item = NGUITools.AddChild(gameObject, _contentPrefab.gameObject);
            // With 12 required, i = 0 gets the suffix 000, or 012 when sorting is inverted, and i
            // = 11 gets 011, or 001 when inverted.
            item.name += _inverseSorting ? (maxRequired - i).ToString("000") : i.ToString("000"); // Sort the items on the draggable menu.
            _content.Add(item);

            // Check prefab across collider size and cell size...
            BoxCollider collider = item.GetComponent<BoxCollider>();
            if (collider == null)
            {
                ValbezoDebug.LogError("[Menu.Sliding] no collider on DragPanelContent. The ");
            }
            else if (_uiGrid.cellWidth != collider.size.x || _uiGrid.cellHeight != collider.size.y)
            {
                ValbezoDebug.LogWarning("[Menu.Sliding] DragPanelContent has a different size than UIGrid cell size...");
            }
            // Pool items stay inactive until RefreshMenu uses them.
            NGUITools.SetActive(item, false);
        }

        return _content.Count >= maxRequired;
    }


    protected override void OnEnterStage()
    {
        base.OnEnterStage();
        RefreshMenu();
    }

    public virtual void RefreshMenu()
    {
        if (!_isConfigured)
        {
            ValbezoDebug.LogError("[SlidableMenuStage] Not configured! ( OnEnter )");
            return;
        }

        _draggablePanel.ResetPosition();

        // Items from the previous refresh go back under this stage, so the grid holds only the
        // items filled below.
        foreach (GameObject content in _activeContent)
        {
            content.transform.parent = transform;
        }
        _activeContent.Clear();
        foreach (GameObject content in _content)
        {
            NGUITools.SetActive(content, false);
        }


        // Indexes the pool directly, so OnInit must have returned true first; otherwise this runs
        // past the end of _content.
        for (int i = 0; i < MaxNumberOfElements; ++i)
        {
            GameObject container = _content[i];

            NGUITools.SetActive(container, true);

            if (InitContentAtIndex(i, container))
            {
                container.transform.parent = _uiGrid.transform;
                container.collider.enabled = true;
                // Init scrollview on dragscrollview elements.
                foreach (UIDragScrollView scrollView in container.GetComponentsInChildren<UIDragScrollView>())
                {
                    scrollView.scrollView = _draggablePanel;
                }
                _activeContent.Add(container);
            }
            else
            {
                NGUITools.SetActive(container, false);

                // Without _initializeAll, the first refused index ends the pass. With 5 slots and
                // index 2 refused, only 0 and 1 show; with the flag set, 3 and 4 are still
                // offered.
                if (!_initializeAll)
                {
                    break;
                }
            }
        }

        _draggablePanel.ResetPosition();
        NGUITools.MarkParentAsChanged(_uiGrid.gameObject);
        _uiGrid.repositionNow = true;
        // The grid repositions later, so a further reset is left to the next Update.
        _shouldResetPosition = true;
    }


    void Update()
    {
        if (_shouldResetPosition)
        {
            _draggablePanel.ResetPosition();
            // Moves the panel down one unit and shifts its clip offset up by the same amount, once
            // per refresh.
            _draggablePanel.GetComponent<UIPanel>().clipOffset += Vector2.up;
            _draggablePanel.transform.localPosition += Vector3.down;
            _shouldResetPosition = false;
        }

        DoUpdate();
    }

    /// <summary>
    /// Update is private here, so subclasses add per-frame work through this hook.
    /// </summary>
    protected virtual void DoUpdate()
    {

    }

    protected abstract bool InitContentAtIndex(int index, GameObject content);
}
