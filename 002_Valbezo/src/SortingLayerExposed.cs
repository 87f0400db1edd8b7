/*
 * Declares SortingLayerExposed as a MonoBehaviour with an empty body.
 */
using Valbezo;
using UnityEngine;

public class SortingLayerExposed : MonoBehaviour {
}
