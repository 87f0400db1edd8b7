/*
 * Collision item that launches the character. On contact it forces a jump of its helper type at
 * the helper offset from the item and plays a collision clip. The idle clip gets a random speed at
 * start and replays whenever nothing is playing. The collision sound can vary with the character's
 * jump multiplier.
 */
using UnityEngine;
using System.Collections.Generic;

public class HelperItem : AbstractCollisionItem 
{
	public enum EHelper
	{
		JELLY = 0,
		CLAM = 1
	}
	
	[SerializeField]
	private EHelper _helperType = EHelper.CLAM;
	[SerializeField]
	private Vector3 _helperLocalPosition = Vector3.zero;
	
	[SerializeField]
	private UnityEngine.Animation _animation;
	
	[SerializeField]
	private List<AudioClip> _audioClipByJumpMultiplier;
	[SerializeField]
	private string _idleAnimationName = string.Empty;
	[SerializeField]
	private float _animationMinSpeed = 0.8f;
	[SerializeField]
	private float _animationMaxSpeed = 1.2f;
	[SerializeField]
	private string _collisionAnimationName = string.Empty;
	
	private void Start()
	{
		if (_animation != null)
		{
			AnimationState state = _animation[_idleAnimationName];
			if (state != null)
			{
				state.speed = Random.Range(_animationMinSpeed, _animationMaxSpeed);
			}
		}
	}
	
	private void Update()
	{
		if (_animation != null && _animation.isPlaying == false)
			_animation.Play(_idleAnimationName);
	}
	
	protected override void OnCollisionWithCharacter(MainCharacterOceanRun mainCharacter)
	{
		ValbezoDebug.Log("[Gameplay.Helper] Collided a " + _helperType);
		// The local position is added as a plain world offset; the item's rotation does not affect
		// it.
		mainCharacter.ForceJump(_helperType, _helperLocalPosition + transform.position);
		if (_animation != null)
			_animation.Play(_collisionAnimationName);
	}
	
	protected override void PlayCollisionSound(Collider otherCollider)
	{
		if (_audioClipByJumpMultiplier == null || _audioClipByJumpMultiplier.Count == 0)
		{
			base.PlayCollisionSound(otherCollider);
		}
		else
		{
			// The jump multiplier indexes the clip list, clamped to its ends; for example,
			// multiplier 5 with three clips plays the last one. A null or empty list falls back to
			// the base sound.
			int indice = Mathf.Clamp(InGameStageOceanRun.Instance.MainCharacter.JumpMultiplier, 0, _audioClipByJumpMultiplier.Count - 1);
			AudioClip clip = _audioClipByJumpMultiplier[indice];
			if (clip != null)
			{
				PlaySound(clip);
			}
		}
	}
}
