/*
 * Turns a background segment's child renderers on and off as the main character moves along z, and
 * switches its quality-dependent children when the segment is activated. InitAfterInstantiate runs
 * once per instance: it records each renderer's near and far z relative to the object, sorts both
 * lists and hides every renderer. HasJustBeenPlaced records the segment's world z, and
 * HasJustBeenActivated rewinds the cursors. From then on, Update moves two forward-only cursors
 * through the sorted lists. It shows renderers whose near edge comes within the visibility
 * distance ahead of the character, and hides those whose far edge has dropped behind it.
 */
using UnityEngine;
using System.Collections.Generic;

public class Background : MonoBehaviour
{
    /// <summary>
    /// Index of the next _renderersFront entry to show; it only moves forward until
    /// HasJustBeenActivated rewinds it.
    /// </summary>
    private int                     _cursorShowInRendererList = 0;
    /// <summary>
    /// Index of the next _renderersBack entry to hide; it only moves forward until
    /// HasJustBeenActivated rewinds it.
    /// </summary>
    private int                     _cursorHideInRendererList = 0;

    /// <summary>
    /// World z of the segment, set by HasJustBeenPlaced and added to the stored keys to get world
    /// positions.
    /// </summary>
    private float                       _zPosition;
    
    [SerializeField]
    private float                   _length = 30;
    [SerializeField]
    private List<GameObject>        _levelQualities = new List<GameObject>();
    /// <summary>
    /// Sorted ascending by each renderer's min z; the same GameObject also appears in
    /// _renderersBack, keyed by its max z.
    /// </summary>
    private List<KeyValuePair<float, GameObject>>       _renderersFront = new List<KeyValuePair<float, GameObject>>();
    private List<KeyValuePair<float, GameObject>>       _renderersBack = new List<KeyValuePair<float, GameObject>>();

    private Transform           _characterTransform = null;
    private float                   _visibilityInFrontOfCharacter = 200;
    private float                   _visibilityBehindCharacter = 40;
    public float Length { get { return _length;}}

    public void InitAfterInstantiate()
    {
        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        for (int i = 0, max = renderers.Length; i < max; ++i)
        {
            // Keys are stored relative to this object's z, but bounds are in world space, so the
            // world position at init time is subtracted from the key; _zPosition is added during
            // Update.
            _renderersFront.Add(new KeyValuePair<float, GameObject>(renderers[i].bounds.min.z - transform.position.z, renderers[i].gameObject));
            _renderersBack.Add(new KeyValuePair<float, GameObject>(renderers[i].bounds.max.z - transform.position.z, renderers[i].gameObject));
            renderers[i].gameObject.SetActive(false);
        }
        // Sorting lets each Update loop stop at the first entry that is not yet in range.
        _renderersFront.Sort((x, y) => {return x.Key.CompareTo(y.Key);});
        _renderersBack.Sort((x, y) => {return x.Key.CompareTo(y.Key);});

        // Requires the stage instance and its main character to exist when this runs.
        InGameStageOceanRun stage = InGameStageOceanRun.Instance;
        _characterTransform = stage.MainCharacter.transform;
        _visibilityInFrontOfCharacter = stage.VisibilityInFrontOfCharacter;
        _visibilityBehindCharacter = stage.VisibilityBehindCharacter;
    }

    void Update()
    {
        float characterZPosition = _characterTransform.position.z;
        // Example: with _zPosition 100, the character at 150 and 40 visible behind, every renderer
        // whose far key is below 10 is hidden.
        while (_cursorHideInRendererList < _renderersBack.Count && _renderersBack[_cursorHideInRendererList].Key + _zPosition < characterZPosition-_visibilityBehindCharacter)
        {            
            _renderersBack[_cursorHideInRendererList].Value.SetActive(false);
            _cursorHideInRendererList++;
        }
        // Example: with _zPosition 100, the character at 150 and 200 visible ahead, every renderer
        // whose near key is below 250 is shown.
        while (_cursorShowInRendererList < _renderersFront.Count && _renderersFront[_cursorShowInRendererList].Key + _zPosition < characterZPosition + _visibilityInFrontOfCharacter)
        {
            _renderersFront[_cursorShowInRendererList].Value.SetActive(true);
            _cursorShowInRendererList++;
        }        
    }

    public void HasJustBeenPlaced(float zPosition)
    {
        _zPosition = zPosition;
    }

    public void HasJustBeenActivated()
    {
        _cursorShowInRendererList = 0;
        _cursorHideInRendererList = 0;

        // Entries below this index are switched on and the rest off; with index 2 and four
        // entries, 0 and 1 go on while 2 and 3 go off. A negative index turns them all off.
        int index = (int)Valbezo.QualityConfigSystem.Instance.CurrentConfig;

        for (int i = 0; i < Mathf.Min(index, _levelQualities.Count); ++i)
        {
            if (_levelQualities[i] != null)
            {
                _levelQualities[i].SetActive(true);
            }
        }
        for (int i = Mathf.Max(0, index); i < _levelQualities.Count; ++i)
        {
            if (_levelQualities[i] != null)
            {
                _levelQualities[i].SetActive(false);
            }
        }
    }
}
