/*
 * Empty MonoBehaviour that AbstractWebResquest attaches to its persistent host object to run
 * coroutines.
 */
using UnityEngine;

public class WebCoroutiner : MonoBehaviour {}
