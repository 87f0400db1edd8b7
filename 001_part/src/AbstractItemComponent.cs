/*
 * Base for items placed along a run. The struct bundles the speed, oscillation and pattern-name
 * values handed to Init for each spawn. Stop raises hasBeenStopped so listeners such as the
 * magnetic field can drop the item. DrawGizmos is an empty virtual that subclasses can override.
 */
using UnityEngine;
using System;

public abstract class AbstractItemComponent : MonoBehaviour 
{
	public struct ItemInitializationInfo
	{
		public float speedScale;
		public float speed;
		public float oscillatingAmplitudeRatioAtHit;
		public bool oscillatingDirectionUpAtHit;
		public string patternName;
		public ItemInitializationInfo(float _speedScale, float _speed, float _oscillatingAmplitudeRatioAtHit, bool _oscillatingDirectionUpAtHit, string _patternName)
		{
			speedScale = _speedScale;
			speed = _speed;
			oscillatingAmplitudeRatioAtHit = _oscillatingAmplitudeRatioAtHit;
			oscillatingDirectionUpAtHit = _oscillatingDirectionUpAtHit;
			patternName = _patternName;
		}
	}
	
	public abstract void Init(ItemInitializationInfo info);
	public event Action<AbstractItemComponent> hasBeenStopped;
	
	public virtual void Stop()
	{
		// Raises the event only when it has a subscriber.
		if (hasBeenStopped != null)
			hasBeenStopped(this);
	}
	
	public virtual void DrawGizmos(Vector3 position, ItemInitializationInfo info, Vector3 simulatedCharacterPos)
	{
	}
}
