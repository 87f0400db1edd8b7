/*
 * Spawns a level chunk's items progressively as the character approaches and removes them once it
 * has passed. Init collects the child ItemPlaceholders once, sorted by z. StartPopulating sets the
 * speed scale and rewinds two cursors. After that, UpdatePopulation is called with a front and a
 * back z: it populates placeholders up to the front, feeds progressive placeholders their distance
 * from the front, and unpopulates those whose max z is behind the back. FullyPopulate does
 * everything at once, and FullyUnpopulate clears whatever has been spawned but not yet dismissed.
 * The static fields only feed editor gizmos.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Pattern : MonoBehaviour
{
    /// <summary>
    /// Passed to each placeholder's DrawGizmos as the simulated character position.
    /// </summary>
    public static Vector3 simulatedCharacterPos = Vector3.zero;
    public static float simulatedSpeedRatio = 1;

    /// <summary>
    /// Index of the next placeholder to populate.
    /// </summary>
    private int _currentSpawnIndexInPlaceHolders = 0;
    /// <summary>
    /// Index of the next placeholder to unpopulate; once it reaches the count, the pattern is
    /// finished.
    /// </summary>
    private int _currentDismissIndexInPlaceHolders = 0;

    public enum EPatternElementType
    {
        OBSTACLE_STONE_BLOCK,
        OBSTACLE_STONE_WALL_LOW,
        OBSTACLE_STONE_PILLAR,
        OBSTACLE_STONE_WALL,
        OBSTACLE_STONE_ARCHWAY,
        OBSTACLE_URCHIN,
        OBSTACLE_URCHIN_MOVING,
        OBSTACLE_BLOWFISH,
        OBSTACLE_SWORDFISH,
        HELPER_TOXIC_JELLYFISH,
        HELPER_JELLYFISH,
        HELPER_CLAM,
        PICKUP_SEAHORSE,
        PICKUP_LIFE,
        PICKUP_OBJECTIVE,
        THEME_CHAIN_BOUNCE,
        BOSS_CAMERA_OCCLUDER,
        SKILL_MID_AIR_LANE_SWITCH,
        SKILL_JUMP_INTERRUPT,
        SKILL_PERFECT_JUMP,
        SKILL_PERFECT_SLIDE,
        POWERUP_MAGNET,
        POWERUP_BOOST,
        POWERUP_SHIELD,
    }

    [SerializeField]
    private float          _length             = 10;           // in "Meters"
    [SerializeField]
    private int            _level              = 1;
    [SerializeField]
    private bool           _scaleWithSpeed     = true;         // Should this enviro element scale with speed?
    [SerializeField]
    private List<EPatternElementType> _patternContent = new List<EPatternElementType>();
    [SerializeField]
    private float          _randomWeight = 1.0f;
    public ICollection<EPatternElementType> PatternContent { get { return _patternContent; } }
    public float RandomWeight { get { return _randomWeight; } }
    /// <summary>
    /// Scaled length; for example, _length 10 with a scale factor of 1.5 gives 15.
    /// </summary>
    public float Length { get { return _length * _scaleFactor; } }
    public bool ScaleWithSpeed { get { return _scaleWithSpeed; } }
    public int Level { get { return _level; } }
    
    
    private List<ItemPlaceholder> _placeholders = new List<ItemPlaceholder>();
    private HashSet<ItemPlaceholder> _progressivePlaceHolders = new HashSet<ItemPlaceholder>();

    /// <summary>
    /// A pattern with no placeholders reports finished immediately.
    /// </summary>
    public bool IsFinished { get { return _currentDismissIndexInPlaceHolders >= _placeholders.Count; } }

    private float          _scaleFactor        = 1.0f;         // The current applied scale factor
    private float          _speed              = 15;          
    private string         _sequenceName       = String.Empty; // The current sequence Name (To be passed to the door being placed)

    public void Init()
    {
        // Makes Init run its scan only once; a pattern without placeholders scans again on each
        // call.
        if (_placeholders.Count > 0)
        {
            return;
        }
        _placeholders.Clear();
        // Includes inactive children, whereas FullyPopulate's own scan does not.
        ItemPlaceholder[] childrenFound = GetComponentsInChildren<ItemPlaceholder>(true);
        for (int i = 0, max = childrenFound.Length; i < max; i++)
        {
            _placeholders.Add(childrenFound[i]);
        }

        // Ordered by world z at the time of the scan; both cursors rely on this order.
        _placeholders.Sort((x, y) => (x.transform.position.z.CompareTo(y.transform.position.z)));
    }

    public float StartPopulating(float speedScale, float speed, string name)
    {
        // Patterns that do not scale with speed keep a factor of 1.
        _scaleFactor                    = _scaleWithSpeed? speedScale : 1.0f;
        _speed                          = speed;
        _sequenceName                   = name;
        _currentSpawnIndexInPlaceHolders     = 0;
        _currentDismissIndexInPlaceHolders     = 0;
        // Returns the scaled length so the caller knows where the next pattern starts.
        return Length;
    }
    
    /// <summary>
    /// Reused buffer, because the HashSet cannot be modified while it is being enumerated.
    /// </summary>
    private List<ItemPlaceholder> removeList = new List<ItemPlaceholder>();
    public void UpdatePopulation(float frontZ, float backZ)
    {
        while (_currentSpawnIndexInPlaceHolders < _placeholders.Count && _placeholders[_currentSpawnIndexInPlaceHolders].transform.position.z <= frontZ)
        {
            // A true result means the placeholder needs ProgressivePopulate calls on later frames.
            if (_placeholders[_currentSpawnIndexInPlaceHolders].Populate(_scaleFactor, _speed, gameObject.name))
            {
                _progressivePlaceHolders.Add(_placeholders[_currentSpawnIndexInPlaceHolders]);
            }
            _currentSpawnIndexInPlaceHolders++;
        }

        removeList.Clear();
        if (_progressivePlaceHolders.Count > 0)
        {
            foreach(ItemPlaceholder p in _progressivePlaceHolders)
            {
                // Passes how far the front is past the placeholder; a true result means it is
                // done.
                if (p.ProgressivePopulate(frontZ - p.transform.position.z))
                {
                    removeList.Add(p);
                }
            }
        }

        for (int i = 0, max = removeList.Count; i < max; ++i)
        {
            _progressivePlaceHolders.Remove(removeList[i]);
        }

        // Dismisses by MaxZPosition while placeholders are ordered by position, so one long
        // placeholder holds back the dismissal of the ones after it.
        while (_currentDismissIndexInPlaceHolders < _placeholders.Count && _placeholders[_currentDismissIndexInPlaceHolders].MaxZPosition <= backZ)
        {
            _placeholders[_currentDismissIndexInPlaceHolders].UnPopulate();
            ++_currentDismissIndexInPlaceHolders;
        }
    }

    /// <summary>
    /// Progressive placeholders are completed at once by passing a distance of Length + 10.
    /// </summary>
    public void FullyPopulate(float speedScale, float speed)
    {
        Init();
        _scaleFactor                    = _scaleWithSpeed? speedScale : 1.0f;
        _speed                          = speed;
        ItemPlaceholder[] childrenFound = GetComponentsInChildren<ItemPlaceholder>();
        for (int i = 0, max = childrenFound.Length; i < max; ++i)
        {
            if (childrenFound[i].Populate(_scaleFactor, _speed, gameObject.name))
            {
                childrenFound[i].ProgressivePopulate(Length + 10);
            }
        }
        // Moving the spawn cursor to the end stops UpdatePopulation from populating again, while
        // the dismiss cursor still starts from 0.
        _currentSpawnIndexInPlaceHolders     = _placeholders.Count;
        _currentDismissIndexInPlaceHolders     = 0;
    }

    public void FullyUnpopulate()
    {
        // Only placeholders that are spawned and not yet dismissed are cleared.
        for (int i = _currentDismissIndexInPlaceHolders; i < _currentSpawnIndexInPlaceHolders; ++i)
        {
            _placeholders[i].UnPopulate();
        }
    }

    /// <summary>
    /// Speed value passed to the placeholder gizmos.
    /// </summary>
    float baseCharacterSpeed = 15;

    void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Vector3 corner1 = transform.position - 0.1f * Vector3.up;

        // The gizmo uses the unscaled _length times localScale.z, not Length.
        Vector3 corner2 = corner1 + _length * transform.localScale.z * Vector3.forward - 0.1f * Vector3.up;
        Gizmos.DrawLine(corner1, corner2);
        // Outer lane lines are drawn one laneWidth to each side, then joined at both ends.
        Gizmos.DrawLine(corner1 - Vector3.left * MainCharacterOceanRun.laneWidth, corner2 - Vector3.left * MainCharacterOceanRun.laneWidth);
        Gizmos.DrawLine(corner1 + Vector3.left * MainCharacterOceanRun.laneWidth, corner2 + Vector3.left * MainCharacterOceanRun.laneWidth);
        Gizmos.DrawLine(corner1 + Vector3.left * MainCharacterOceanRun.laneWidth, corner1 - Vector3.left * MainCharacterOceanRun.laneWidth);
        Gizmos.DrawLine(corner2 + Vector3.left * MainCharacterOceanRun.laneWidth, corner2 - Vector3.left * MainCharacterOceanRun.laneWidth);
        ItemPlaceholder[] childrenFound = GetComponentsInChildren<ItemPlaceholder>();
        for (int i = 0, max = childrenFound.Length; i < max; ++i)
        {
            childrenFound[i].DrawGizmos(transform.localScale.z, baseCharacterSpeed, simulatedCharacterPos);
        }
    }
}
