/*
 * Marker component; on a back input, KeyboardNavigation selects this object's collider and clicks
 * it.
 */
using UnityEngine;

public class BackNavigationButton : MonoBehaviour {
}
