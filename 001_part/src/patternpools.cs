/*
 * Inspector-set pools: a general list of pattern pools plus three single pools for starter and
 * tutorial patterns. The class has no logic.
 */
using UnityEngine;
using System.Collections.Generic;

public class PatternPools : MonoBehaviour
{
    public List<Pool>         patternPools = new List<Pool>();
    public Pool               starterTorpedoPatternPool           = new Pool();
    public Pool               starterDoublerPatternPool           = new Pool();
    public Pool               tutorialFreeObjectivePatternPool    = new Pool();
}
