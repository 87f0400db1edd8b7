/*
 * On Awake, if the Facebook system is disabled, moves the first button up 0.4 units and the second
 * up 0.2 units in their local space.
 */
using UnityEngine;
using Valbezo;

public class SocialMenuButtons : MonoBehaviour
{
    [SerializeField] private GameObject _gartaroButton;
    [SerializeField] private GameObject _valbezoButton;

    private void Awake()
    {
        if (!FacebookSystem.Instance.IsEnabled)
        {
            _gartaroButton.transform.Translate(Vector3.up * 0.4f);
            _valbezoButton.transform.Translate(Vector3.up * 0.2f);
        }
    }
}
