/*
 * Base for pooled items that react once when a trigger collider touches them. A touch from any
 * layer plays a sound, spawns the configured effects, hides the listed objects and disables the
 * item's collider. Only the main-character and surf layers call the subclass hook. Init re-arms
 * the item by showing the hidden objects again and re-enabling the collider. When a
 * CompoundCollisionItems parent is set, it disables the colliders of its sibling items on the
 * first hit. InitLayers must run before any collision, otherwise the static layer ids stay at 0.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public abstract class AbstractCollisionItem : AbstractItemComponent
{	
	[Serializable]
	public class SimpleFxInfo
	{
		public GameObject fx;
		public Transform position;
		public bool playOnCharacter = false;
	}
	
	[SerializeField]
	private List<SimpleFxInfo> _onCollisionFxPrefabs;
	
	[SerializeField]
	protected AudioClip _collisionSound;
	[SerializeField]
	protected bool _soundPlayOnCamera = false;
	
	[SerializeField]
	private List<GameObject> _disableOnCollision = new List<GameObject>();
	
	protected string _patternName = string.Empty;
	
	private CompoundCollisionItems _compoundedObject = null;
	
	/// <summary>
	/// Filled by InitLayers; until then each holds 0.
	/// </summary>
	protected static int _layerMainCharacter;
	protected static int _layerSurf;
	protected static int _layerBossFish;
	
	protected abstract void OnCollisionWithCharacter(MainCharacterOceanRun mainCharacter);
	
	public static void InitLayers()
	{
		_layerMainCharacter = LayerMask.NameToLayer("MainCharacter");
		_layerSurf = LayerMask.NameToLayer("Surf");
		_layerBossFish = LayerMask.NameToLayer("BossFish");
	}
	
	void OnTriggerEnter(Collider otherCollider)
	{
		// Checking the collider's enabled flag limits the reaction to one per Init, since the
		// collider is switched off at the end or by the compound parent.
		if(this.collider.enabled)
		{
			PlayCollisionSound(otherCollider);
			int layer = otherCollider.gameObject.layer;
			if (layer == _layerMainCharacter || layer == _layerSurf)
			{
			 	// The hook receives the stage's main character, not the touching object, so a surf
			 	// contact counts as a character hit.
			 	OnCollisionWithCharacter(InGameStageOceanRun.Instance.MainCharacter);
			}
			
			if (_compoundedObject != null)
				_compoundedObject.Trigger();
			
			foreach(SimpleFxInfo fx in _onCollisionFxPrefabs)
			{
				// An unset position falls back to the item's own position.
				Vector3 pos = (fx.position == null)? this.transform.position : fx.position.position;
				if(fx.playOnCharacter)
					FxPools.Instance.PlayOnTransform(fx.fx, pos, InGameStageOceanRun.Instance.MainCharacter.transform);
				else
					FxPools.Instance.PlayAtPosition(fx.fx, pos);
			}
			
			foreach (GameObject gameObject in _disableOnCollision)
			{	
				gameObject.SetActive(false);
			}
			
			this.collider.enabled = false;
		}
	}
	
	protected virtual void PlayCollisionSound(Collider otherCollider)
	{
		if (_collisionSound != null)
		{
			PlaySound(_collisionSound, 1.0f);
		}
	}
	
	/// <summary>
	/// With _soundPlayOnCamera set, the sound manager overload without a transform is used;
	/// otherwise the sound is tied to this item's transform.
	/// </summary>
	protected void PlaySound(AudioClip clipToPlay, float pitch = 1)
	{
		if (_soundPlayOnCamera)
		{
			OceanRunSoundManager.Instance.PlaySound(clipToPlay, pitch);
		}
		else
		{
			OceanRunSoundManager.Instance.PlaySound(clipToPlay, transform, pitch);
		}
	}
	
	/// <summary>
	/// Re-arms a reused item: shows the objects hidden by its last collision and re-enables the
	/// collider so OnTriggerEnter reacts again.
	/// </summary>
	public override void Init(ItemInitializationInfo info)
	{
		_patternName = info.patternName;
		
		foreach (GameObject gameObject in _disableOnCollision)
		{	
			gameObject.SetActive(true);
		}

		this.collider.enabled = true;
	}
	
	public void SetCompoundedObject(CompoundCollisionItems compoundedObject)
	{
		_compoundedObject = compoundedObject;
	}
}
