/*
 * Gives the object a random yaw between the two serialized bounds each time it is enabled.
 */
using UnityEngine;

public class RandomRotation : MonoBehaviour
{
    #region SerializedFields
    [SerializeField]    
    private float _minYRotation = -180;

    [SerializeField]    
    private float _maxYRotation = 180;

    #endregion
    void OnEnable()
    {
        transform.rotation = Quaternion.Euler(0, Random.Range(_minYRotation, _maxYRotation), 0);
    }
}
