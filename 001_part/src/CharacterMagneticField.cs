/*
 * Pulls pick-up items toward the character. Entering the trigger registers an item's collider at
 * speed 0. Each Update, the field follows the character at ground level, and every registered
 * collider speeds up and moves that frame's distance toward the character. Two dictionaries map
 * collider to speed and item to collider. Items leave them when picked, when stopped, or all
 * together on disable and Reset. Enable toggles both the collider and the magnet particle
 * emission.
 */
using UnityEngine;
using System.Collections.Generic;


public class CharacterMagneticField : MonoBehaviour 
{	
	[SerializeField]
	private float _acceleration = 100.0f;
	
	[SerializeField]
	private Transform _mainCharacterTransform;
	
	/// <summary>
	/// Items picked while the field is on; passed to the achievement call after each pick and
	/// cleared on disable or Reset.
	/// </summary>
	private int _numberOfCollectedItems;

	[SerializeField]
	private List<ParticleSystem> _magnetFxs = new List<ParticleSystem>();
	
	private Dictionary<Collider, float> _currentPickUpSpeedByCollider = new Dictionary<Collider, float>();
	private Dictionary<PickUpItem, Collider> _currentCollidersByPickUp = new Dictionary<PickUpItem, Collider>();
	
	#region MonoBehaviour

	private void OnTriggerEnter(Collider otherCollider)
	{
		Register(otherCollider);
	}
	
	private void Update()
	{
		if (!InGameStageOceanRun.Instance.Active || InGameStageOceanRun.Instance.Paused || collider.enabled == false)
		{
			return;
		}
		
		Vector3 newPosition = _mainCharacterTransform.position;
		newPosition.y = 0;
		transform.position = newPosition;
		transform.rotation = Quaternion.identity;
		
		// New speeds are gathered here and written after the loop, because assigning into the
		// dictionary while enumerating its keys would throw.
		List<KeyValuePair<Collider, float>> newPickUpSpeedByCollider = new List<KeyValuePair<Collider, float>>();
		
		foreach (Collider collider in _currentPickUpSpeedByCollider.Keys)
		{
			// Speed grows by acceleration times the stage speed scale per second; with 100, scale
			// 1 and 60 fps, that is about 1.67 per frame.
			float speed = _currentPickUpSpeedByCollider[collider] + Time.deltaTime * _acceleration * InGameStageOceanRun.Instance.CharacterSpeedScale;
			newPickUpSpeedByCollider.Add(new KeyValuePair<Collider, float>(collider, speed));
			
			Vector3 direction = _mainCharacterTransform.position - collider.transform.position;
			float distance = direction.magnitude;
			Vector3 normDirection = direction / distance;
			float moveAmount = Time.deltaTime * speed;
			// Snaps onto the character when this frame's step would overshoot it.
			if (distance < moveAmount)
				collider.transform.position = _mainCharacterTransform.position;
			else
				collider.transform.position += moveAmount * normDirection;
		}
		
		foreach (KeyValuePair<Collider, float> kv in newPickUpSpeedByCollider)
		{
			_currentPickUpSpeedByCollider[kv.Key] = kv.Value;
		}
	}
	
	#endregion 
	
	#region Interface
	
	public void Enable(bool enable)
	{
		foreach (ParticleSystem pSystem in _magnetFxs)
			pSystem.enableEmission = enable;
			
		// Emission is set even when the collider already matches; only the collider and
		// registration changes are skipped.
		if (collider.enabled == enable)
		{
			ValbezoDebug.Log("[Gameplay.PickUp] Character magnetic field is already " + (enable ? "enable" : "disabled") + "!");
			return;
		}
		collider.enabled = enable;
		if (!enable)
		{
			_numberOfCollectedItems = 0;
			UnregisterAll();
		}
	}
	
	public void Reset()
	{
		_numberOfCollectedItems = 0;
		UnregisterAll();
	}
	
	#endregion 
	
	#region Callback
	
	private void HasBeenPicked(PickUpItem item)
	{
		++_numberOfCollectedItems;
		HighLevelGameFlow.AchievementCollectSeaHorsesWithMagnet(_numberOfCollectedItems);
		UnRegister(item);
	}
	
	private void HasBeenStopped(AbstractItemComponent abstractItem)
	{
		ValbezoDebug.Log("[CharacterMagneticField] pick up " + abstractItem.name + " has been stopped before it has reached the character.");
		
		PickUpItem item = abstractItem as PickUpItem;
		UnRegister(item);
	}
	
	#endregion 
	
	#region Private Methods
	
	void Register(Collider otherCollider)
	{
		PickUpItem item = otherCollider.GetComponentInChildren<PickUpItem>();
		// Ignores colliders without a pick-up, items already picked and colliders already tracked,
		// so each collider registers once.
		if (item == null || item.HasBeenPicked || _currentPickUpSpeedByCollider.ContainsKey(otherCollider))
			return;
		_currentPickUpSpeedByCollider.Add(otherCollider, 0);
		_currentCollidersByPickUp.Add(item, otherCollider);
		item.hasBeenPicked += HasBeenPicked;
		item.hasBeenStopped += HasBeenStopped;
	}
	
	void UnRegister(PickUpItem item)
	{
		// Expects the item to be registered; both maps are updated together.
		Collider collider = _currentCollidersByPickUp[item];
		_currentPickUpSpeedByCollider.Remove(collider);
		_currentCollidersByPickUp.Remove(item);
		
		item.hasBeenPicked -= HasBeenPicked;
		item.hasBeenStopped -= HasBeenStopped;
	}
	
	void UnregisterAll()
	{	
		// Unsubscribes every item before both maps are cleared, so released items no longer call
		// back.
		foreach (PickUpItem item in _currentCollidersByPickUp.Keys)
		{
			item.hasBeenPicked -= HasBeenPicked;
			item.hasBeenStopped -= HasBeenStopped;
		}
		
		_currentPickUpSpeedByCollider.Clear();
		_currentCollidersByPickUp.Clear();
	}
	
	#endregion 
}
