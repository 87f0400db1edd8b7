/*
 * Moves the main camera after the character each frame. It adds a base offset, rotation and field
 * of view to the character's position. Those three values blend toward their boss-fish settings
 * through a ratio that moves between 0 and 1 while the stage's BossFishCamera flag is on or off.
 * Reset must run before Update can act: it stores the character transform and turns the Euler
 * rotation settings into quaternions. PreviewTransform sets the ratio outright and places the
 * camera in local space for a still preview.
 */
using UnityEngine;

public class MainCameraOceanRun  : MonoBehaviour {
    [SerializeField]
    Vector3 _baseCameraPosition = new Vector3(0, 5.5f, -3.5f);
    Transform _characterTransform;
    /// <summary>
    /// At a ratio of 0 this gives the normal offset, and at 1 it gives the boss-fish offset.
    /// </summary>
    Vector3 BaseCameraPosition {
        get { return Vector3.Lerp(_baseCameraPosition, _baseCameraPositionDuringBossFish, _cameraBossFishRatio); }
    }
    [SerializeField]
    Vector3 _baseCameraPositionDuringBossFish = new Vector3(0, 11f, -7f);

    [SerializeField]
    Vector3 _baseCameraRotation = new Vector3(31, 0, 0);
    /// <summary>
    /// Stays at identity until Reset or PreviewTransform converts _baseCameraRotation.
    /// </summary>
    Quaternion _baseRotation = Quaternion.identity;
    Quaternion BaseCameraRotation {
        get { return Quaternion.Lerp(_baseRotation, _baseRotationDuringBossFish, _cameraBossFishRatio); }
    }

    [SerializeField]
    Vector3 _baseCameraRotationDuringBossFish = new Vector3(31, 0, 0);
    Quaternion _baseRotationDuringBossFish = Quaternion.identity;

    // field of view
    [SerializeField]
    float _fieldOfView = 95;
    float FieldOfView {
        get { return Mathf.Lerp(_fieldOfView, _fieldOfViewDuringBossFish, _cameraBossFishRatio); }
    }
    [SerializeField]
    float _fieldOfViewDuringBossFish = 95;
    // boss fish ratio
    float _cameraBossFishRatio;
    [SerializeField]
    float _cameraBossFishRatioSpeed = 0.5f;

    float _currentYVelocity;
    float _currentXVelocity;
    [SerializeField]
    float _followXAxisRatio = 0.7f;
    [SerializeField]
    float _beginFollowHeight = 3.6f;
    [SerializeField]
    float _followYAxisRatio = 1.3f;
    [SerializeField]
    float _followYAxisSmoothTime = 0.1f;
    [SerializeField]
    float _pitchAtFollowHeightRatio= 2;

    void Update () {
        if (!InGameStageOceanRun.Instance.Active || InGameStageOceanRun.Instance.Paused || _characterTransform == null)
            return;

        UpdateCameraBossFishRatio();

        Vector3 currentPosition = transform.position;
        Vector3 basePosition = BaseCameraPosition;
        Vector3 characterPosition = _characterTransform.position;
        Vector3 cameraPosition = characterPosition + basePosition;

        // ease x translate
        cameraPosition.x = Mathf.SmoothDamp(currentPosition.x, cameraPosition.x * _followXAxisRatio, ref _currentXVelocity, 0.1f, 15, Time.deltaTime);

        // ease y translate
        float lastPlayerHeight = Mathf.Max(characterPosition.y - _beginFollowHeight, 0);
        float yTranslate = lastPlayerHeight * _followYAxisRatio + basePosition.y;
        cameraPosition.y = Mathf.SmoothDamp(transform.position.y, yTranslate, ref _currentYVelocity, _followYAxisSmoothTime);

        transform.position = cameraPosition;
        // Pitch grows by 2 degrees per unit of that height, so 1.4 adds 2.8 degrees.
        transform.rotation = BaseCameraRotation * Quaternion.Euler(_pitchAtFollowHeightRatio * lastPlayerHeight, 0, 0);

        camera.fieldOfView = FieldOfView;
    }

    void UpdateCameraBossFishRatio() {
        // At a speed of 0.5 per second, a full blend in either direction takes 2 seconds.
        _cameraBossFishRatio = Mathf.Clamp01(_cameraBossFishRatio + (InGameStageOceanRun.Instance.BossFishCamera ? 1 : -1) * Time.deltaTime * _cameraBossFishRatioSpeed);
    }

    public void Reset() {
        _cameraBossFishRatio = 0;

        MainCharacterOceanRun mainCharacter = InGameStageOceanRun.Instance.MainCharacter;
        _baseRotation = Quaternion.Euler(_baseCameraRotation);
        _baseRotationDuringBossFish = Quaternion.Euler(_baseCameraRotationDuringBossFish);

        _currentYVelocity = 0;
        _currentXVelocity = 0;
        if (mainCharacter != null)
            _characterTransform = mainCharacter.transform;     
        // Sets the camera to the raw base offset in world space, not relative to the character.
        transform.position = _baseCameraPosition;
        transform.rotation = _baseRotation;
    }

    public void PreviewTransform(float offset, bool bossMode) {
        _baseRotation = Quaternion.Euler(_baseCameraRotation);
        _baseRotationDuringBossFish = Quaternion.Euler(_baseCameraRotationDuringBossFish);

        _cameraBossFishRatio = bossMode ? 1 : 0;

        // Offset moves the preview camera along the local forward axis.
        transform.localPosition = BaseCameraPosition + Vector3.forward * offset;
        transform.localRotation = BaseCameraRotation;
    }
}
