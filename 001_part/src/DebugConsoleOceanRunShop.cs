/*
 * Empty MonoBehaviour with no fields or methods, so it adds no behaviour.
 */
using UnityEngine;
using Valbezo;

public class DebugConsoleOceanRunShop : MonoBehaviour
{
}
