/*
 * Obstacle that reports a hit to the character with its kill or hit type, pattern name and object
 * name. It plays the destroyed sound when the character or surf breaks obstacles or the boss fish
 * touches it, and the base collision sound otherwise.
 */
using UnityEngine;

public class ObstacleItem : AbstractCollisionItem 
{
	public enum EObstacle
	{
		KILL,
		HIT
	}

	[SerializeField]
	private EObstacle _obstacleType;
	[SerializeField]
	private AudioClip _destroyedByCharacterSound;
	
	protected override void OnCollisionWithCharacter(MainCharacterOceanRun mainCharacter)
	{
		ValbezoDebug.Log("[Gameplay.Obstacle] Collided a " + _obstacleType + " with name \"" + _patternName + "/" + name + "\"");
		mainCharacter.OnCollideObstacle(this, _obstacleType, _patternName, name);
	}
	
	protected override void PlayCollisionSound(Collider otherCollider)
	{
		int layer = otherCollider.gameObject.layer;
		if ((layer == _layerMainCharacter || layer == _layerSurf) && InGameStageOceanRun.Instance.MainCharacter.BreakObstacle)
		{
			PlayDestroyedSound();
		}
		else if (layer == _layerBossFish)
		{
			PlayDestroyedSound();			
		}
		else
		{
			base.PlayCollisionSound(otherCollider);
		}
		
	}
	
	private void PlayDestroyedSound()
	{
		{
			if (_destroyedByCharacterSound != null)
			{
				PlaySound(_destroyedByCharacterSound, 1.0f);
			}
			
		}
	}
}
