/*
 * Marker component; KeyboardNavigation picks this object's collider first when choosing a default
 * selection.
 */
using UnityEngine;

public class DefaultNavigationButton : MonoBehaviour {
}
