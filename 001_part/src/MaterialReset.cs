/*
 * Declares an empty component that runs in edit mode and requires InGameStageOceanRun on the same
 * GameObject.
 */
using UnityEngine;

[RequireComponent(typeof(InGameStageOceanRun))]
[ExecuteInEditMode]
public class MaterialReset : MonoBehaviour
{
}
