/*
 * Serialized tutorial level data. It holds positions for the last pattern, the finish and two
 * slow-motion starts, plus a list of arrow cues, each with a distance, an arrow value and a
 * displayed distance.
 */
using System.Collections.Generic;
using Valbezo;
using UnityEngine;

[ComponentLiveVariable("Game.Levels")]
public class TutoLevel : LevelData
{
	
	[System.Serializable]
	public class ArrowDisplay
	{
		public float distance = 0.0f;
		public InGameStageOceanRun.ETutoArrow arrow = 0;
		public float displayedDistance = 7.0f;
	}
	
    public float positionOfTheLastPattern = 140.0f;
    public float finishPosition = 260.0f;
	public List<ArrowDisplay> _arrows = new List<ArrowDisplay>();
	
	public float firstSlowMotionBeganPosition = 21.0f;
	public float secondSlowMotionBeganPosition = 81.0f;
}
