/*
 * Holds only serialized time-scale settings with their defaults; the class defines no behaviour.
 */
using UnityEngine;
using Valbezo;

public class TimeAcceleration : MonoBehaviour
{
    [SerializeField] private bool _stayPressed = false;
    [SerializeField] private float _maxTimeScale = 4.0f;
    [SerializeField] private float _timeScaleMultiplier = 2.0f;
}
