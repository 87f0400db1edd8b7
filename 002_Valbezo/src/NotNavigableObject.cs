/*
 * Marker component; KeyboardNavigation's directional and fallback searches skip colliders on
 * objects carrying it.
 */
using UnityEngine;

public class NotNavigableObject : MonoBehaviour {
}
