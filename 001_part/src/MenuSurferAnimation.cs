/*
 * Drives the menu's surfer and title tweens from menu stage events. Entering rewinds both and
 * hides the surfer, the end of the transition starts both, and leaving hides the surfer once it
 * has passed the threshold.
 */
using UnityEngine;

public class MenuSurferAnimation : MenuStageComponent
{
    [SerializeField]
    UITweener _surferTweener;
    [SerializeField]
    UITweener _titleTweener;

    [SerializeField]
    float _surferHalfWidth = 180;

    float SurferXThreshold
    {
        get
        {
            // This is the integer half of the screen width plus the surfer's half width. On a
            // 1024-pixel screen it is 512 + 180 = 692.
            return Screen.width / 2 + _surferHalfWidth;
        }
    }

    public override void OnLeaveStage()
    {
        bool isVisible = IsSurferVisible();
        if (!isVisible)
        {
            DisableSurfer();
        }
    }

    public override void OnEnterStage()
    {
        Reset();
    }

    public override void OnEnterStageAfterTransition()
    {
        if(_surferTweener != null)
        {
            _surferTweener.gameObject.SetActive(true);
            _surferTweener.enabled = true;
        }
        if(_titleTweener != null)
        {
            ResetTweener(_titleTweener);
            _titleTweener.enabled = true;
        }
    }

    void Reset()
    {
        if(_surferTweener != null)
        {
            ResetTweener(_surferTweener);
            _surferTweener.gameObject.SetActive(false);
        }
        if (_titleTweener != null)
        {
            ResetTweener(_titleTweener);
        }
    }

    void ResetTweener(UITweener tweener)
    {
        // The object is activated before rewinding, and the tween stays disabled until
        // OnEnterStageAfterTransition enables it.
        tweener.gameObject.SetActive(true);
        tweener.ResetToBeginning();
        tweener.enabled = false;
    }

    void DisableSurfer()
    {
        if (_surferTweener != null)
        {
            _surferTweener.gameObject.SetActive(false);
        }
    }

    bool IsSurferVisible()
    {
        return _surferTweener.transform.localPosition.x < SurferXThreshold;
    }
}
