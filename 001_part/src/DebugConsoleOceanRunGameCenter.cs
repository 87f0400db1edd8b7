/*
 * Empty MonoBehaviour with no fields or methods. Attaching it adds no behaviour.
 */
using UnityEngine;
using Valbezo;

public class DebugConsoleOceanRunGameCenter : MonoBehaviour
{
}
