/*
 * Streams background segments end to end along z, drawing them from pools grouped by
 * EBackgroundType. Init is called with increasing indices: index 0 builds the type lookup, each
 * later index starts one Pool, and it returns true once every pool is started. After Reset,
 * InitializeFirstBackgrounds fills the track up to zMax. Each OnUpdate then disposes at most one
 * segment that lies fully behind zMin and adds at most one segment when the end of the track is at
 * or before zMax. ChangeBackgroundType only queues a new type; AddBackground performs the switch,
 * placing the old type's end segment and then the new type's start segment.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class BackgroundPools : MonoBehaviour
{
    public enum EBackgroundType
    {
		SAND,
		CLIFF,
		ABYSS,
		SHIPWRECK_SAND,
		SHIPWRECK_CLIFF,
		SHIPWRECK_ABYSS,
		CORAL_SAND,
		CORAL_CLIFF,
		CORAL_ABYSS
    }

    /// <summary>
    /// All pools of one background type: start pools supply the first segment after switching in,
    /// end pools the last segment before switching out, and _pools every segment in between.
    /// </summary>
    [Serializable]
    private class BackgroundPool
    {
        [SerializeField]
		private EBackgroundType  _backgroundType;
        [SerializeField]
        private List<Pool> _startTypePools = new List<Pool>();
        [SerializeField]
        private List<Pool> _endTypePools = new List<Pool>();
        [SerializeField]
        private List<Pool> _pools = new List<Pool>();

        public int TotalNumberOfPools {get{return _startTypePools.Count + _endTypePools.Count + _pools.Count;}}

        /// <summary>
        /// Treats index as a flat position over start, end and then regular pools. Example: with 2
        /// start, 1 end and 3 regular pools, index 2 starts end pool 0, index 4 starts _pools[1],
        /// and index 6 returns true.
        /// </summary>
        public bool Init(GameObject owner, int index)
        {
            if (index < _startTypePools.Count)
            {
                _startTypePools[index].Start(owner, InitBackground, ActivateBackground, Pool.DeactivateBasicFunction);
                return false;
            }
            index -= _startTypePools.Count;
            if (index < _endTypePools.Count)
            {
                _endTypePools[index].Start(owner, InitBackground, ActivateBackground, Pool.DeactivateBasicFunction);
                return false;
            }
            index -= _endTypePools.Count;
            if (index < _pools.Count)
            {
                _pools[index].Start(owner, InitBackground, ActivateBackground, Pool.DeactivateBasicFunction);
                return false;
            }
            index -= _pools.Count;

            return true;
        }

		public EBackgroundType GetBackgroundType()
		{
			return _backgroundType;
		}

        /// <summary>
        /// Activation also rewinds the Background's renderer cursors and reapplies the quality
        /// objects.
        /// </summary>
        private void ActivateBackground(GameObject go)
        {
            Pool.ActivateBasicFunction(go);
            go.GetComponent<Background>().HasJustBeenActivated();
        }

		public GameObject GetInstance()
		{
			// Picks a regular pool uniformly at random, so at least one regular pool is required.
			return _pools[UnityEngine.Random.Range(0, _pools.Count)].GetInstance();
		}

		public GameObject GetEndInstance()
		{
			// With no end pools, a regular segment is used instead.
			if (_endTypePools.Count <= 0) {
				return GetInstance ();
			}
			return _endTypePools[UnityEngine.Random.Range(0, _endTypePools.Count)].GetInstance();
		}

		public GameObject GetStartInstance()
		{
			// With no start pools, a regular segment is used instead.
			if (_startTypePools.Count <= 0) {
				return GetInstance ();
			}
			return _startTypePools[UnityEngine.Random.Range(0, _startTypePools.Count)].GetInstance();
		}

        /// <summary>
        /// Creation callback: prepares the Background once per instance, then leaves the instance
        /// deactivated in the pool.
        /// </summary>
        private void InitBackground(GameObject backgroundGameObject)
        {
            Background background = backgroundGameObject.GetComponent<Background>();
            if (background != null)
            {
                background.InitAfterInstantiate();
            }
            else
            {
                ValbezoDebug.LogError("[Gameplay.Population] There is no background script on this object!!!");
            }
            Pool.DeactivateBasicFunction(backgroundGameObject);
        }

        public void OptimizePoolSizes()
        {
            foreach (var pool in _startTypePools)
            {
                pool.PoolSize = 1;
            }
            foreach (var pool in _endTypePools)
            {
                pool.PoolSize = 1;
            }

            // Gives 0 for fewer than 2 pools, 1 for 2 or 3 pools, and 2 for 4 or more; more
            // variants mean fewer copies of each are needed.
            int poolsModulator = _pools.Count >= 2 ? (_pools.Count >= 4 ? 2 : 1) : 0;
            foreach (var pool in _pools)
            {
                // One copy per started 100 units of length plus one, minus the modulator, clamped
                // to the range 1 to 3. Example: length 250 with 3 pools gives 3 + 1 - 1 = 3;
                // length 50 with 4 pools gives 1 + 1 - 2 = 0, which is clamped to 1.
                pool.PoolSize =  Mathf.Max(1, Mathf.Min(3, Mathf.CeilToInt(pool.Prefab.GetComponent<Background>().Length / 100.0f) + 1 - poolsModulator));
            }
        }

        public int TotalPoolSizes
        {
             get 
             {
                int res = 0;
                foreach (var pool in _startTypePools)
                {
                    res += pool.PoolSize;
                }
                foreach (var pool in _endTypePools)
                {
                    res += pool.PoolSize;
                }
                foreach (var pool in _pools)
                {
                    res += pool.PoolSize;
                }

                return res; 
             }
        }
        
    }

    [SerializeField]
    List<BackgroundPool> _backgrounds = new List<BackgroundPool>();

    /// <summary>
    /// Filled at Init(0); when two pools share a type, the first one is kept and an error is
    /// logged.
    /// </summary>
    private Dictionary<EBackgroundType, BackgroundPool>  _backgroundsByType = new Dictionary<EBackgroundType, BackgroundPool>();

    public void OptimizePoolSize()
    {
        foreach (var pool in _backgrounds)
        {
            pool.OptimizePoolSizes();
        }
    }

    public int GetTotalPoolSize()
    {
        int sum = 0;
        foreach (var pool in _backgrounds)
        {
            sum += pool.TotalPoolSizes;
        }
        return sum;
    }
    
	/// <summary>
	/// Stepped initialization. Example: with two backgrounds of 4 and 3 pools, Init(5) becomes
	/// index 4, which skips the first background and starts pool 0 of the second; Init(8) becomes
	/// index 7, which passes the end and returns true.
	/// </summary>
	public bool Init(int index)
	{
        // Special Case
        if (index == 0)
        {
            // Init the dictionary. Other hard inits are done per pool
		    foreach(var backgroundPool in _backgrounds)
		    {
                var backgroundType = backgroundPool.GetBackgroundType();
                if (_backgroundsByType.ContainsKey(backgroundType))
                {
                     ValbezoDebug.LogError("[Gameplay.Background] There is multiple pools of type " + backgroundType);
                }
                else
                {
                    _backgroundsByType.Add(backgroundType, backgroundPool);
                }
                
		    }
            return false;
        }
        index--;

        // Count the pools. If the index exceeds the number of pools, this proc is done.
        int poolIndex = 0;
        // Skips whole BackgroundPool entries, subtracting each one's pool count until index falls
        // inside one.
        for (; poolIndex < _backgrounds.Count && index >= _backgrounds[poolIndex].TotalNumberOfPools; index -= _backgrounds[poolIndex].TotalNumberOfPools, poolIndex++);
        if (poolIndex >= _backgrounds.Count)
        {
            return true;
        }

		// Init one pool and return false, as this proc is not done yet
		_backgrounds[poolIndex].Init(this.gameObject, index);
		return false;
	}
	
    /// <summary>
    /// Segments in placement order, so the front of the queue is the one furthest behind.
    /// </summary>
    private Queue<Background>   _activeBackgroundObjects = new Queue<Background>();
    /// <summary>
    /// World z where the next segment will start.
    /// </summary>
    private float               _currentBackgroundPosition;
    private EBackgroundType     _currentBackgroundType;
    private EBackgroundType     _nextBackgroundType;
    /// <summary>
    /// Whether a start segment of the current type has been placed yet.
    /// </summary>
    private bool                _currentBackgroundTypeHasBeenStarted = false;
    /// <summary>
    /// Until the first fill, ChangeBackgroundType sets the current type directly, with no
    /// transition segments.
    /// </summary>
    private bool                _firstBackgroundsInitialized = false;

    /// <summary>
    /// Performs at most one disposal and one addition per call, so a large jump in zMin or zMax
    /// takes several frames to catch up.
    /// </summary>
    public void OnUpdate(float zMin, float zMax)
	{
        if (_activeBackgroundObjects.Count > 0)
        {
            var backgroundToDispose = _activeBackgroundObjects.Peek();
            // A segment is released only when its far end (position plus Length) is at or behind
            // zMin.
            if (backgroundToDispose.transform.position.z + backgroundToDispose.Length <= zMin)
            {
                _activeBackgroundObjects.Dequeue();
                backgroundToDispose.GetComponent<AutoDisposablePooledObject>().AutoDispose();
            }
        }
        
        if (_currentBackgroundPosition <= zMax)
        {
            AddBackground();
        }
	}

    private void AddBackground()
    {
        GameObject backgroundObject;

        // Normal switch over two calls: this call places the old type's end segment and changes
        // the type with started cleared, so the next call places the new type's start segment. If
        // the old type never started, its end segment is skipped.
        if (_nextBackgroundType != _currentBackgroundType)
        {
            if (!_currentBackgroundTypeHasBeenStarted)
            {
                // If this is not acceptable, we get the same background twice.
                // This problem can happen if the length of the pattern previous a pattern change is shorter than the longuest background.
                // Here, we will get an itering between two patterns types. It show.
                ValbezoDebug.LogWarning("[Gameplay.Background] the previous background " + _currentBackgroundType + " has not been given enough space to start before it has changed to " + _nextBackgroundType);
                _currentBackgroundType = _nextBackgroundType;
                backgroundObject = _backgroundsByType[_currentBackgroundType].GetStartInstance();
                _currentBackgroundTypeHasBeenStarted = true;
            }
            else
            {
                backgroundObject = _backgroundsByType[_currentBackgroundType].GetEndInstance();
                _currentBackgroundTypeHasBeenStarted = false;
                _currentBackgroundType = _nextBackgroundType;
            }
        }
        else
        {
            if (!_currentBackgroundTypeHasBeenStarted)
            {
                backgroundObject = _backgroundsByType[_currentBackgroundType].GetStartInstance();
                _currentBackgroundTypeHasBeenStarted = true;
            }
            else
            {
                backgroundObject = _backgroundsByType[_currentBackgroundType].GetInstance();
            }
            
        }
        
        // A null instance places nothing and leaves the position unchanged, so a later call tries
        // again.
        if (backgroundObject != null)
        {
            Background background = backgroundObject.GetComponent<Background>();        
            // Segments sit on the z axis at x = 0 and y = 0.
            backgroundObject.transform.position = _currentBackgroundPosition * Vector3.forward;
            background.HasJustBeenPlaced(_currentBackgroundPosition);

            // Advancing by Length places the next segment flush against this one.
            _currentBackgroundPosition += background.Length;
            _activeBackgroundObjects.Enqueue(background);
        }
    }

    /// <summary>
    /// Returns every active segment to its pool and restarts the track at z 0 with SAND, not yet
    /// started.
    /// </summary>
    public void Reset()
    {
        foreach (var backgroundObject in _activeBackgroundObjects)
        {
            backgroundObject.GetComponent<AutoDisposablePooledObject>().AutoDispose();
        }
        _activeBackgroundObjects.Clear();

        _currentBackgroundPosition = 0;
        _currentBackgroundType     = EBackgroundType.SAND;
        _nextBackgroundType        = EBackgroundType.SAND;
        _currentBackgroundTypeHasBeenStarted = false;
        _firstBackgroundsInitialized = false;
    }

    /// <summary>
    /// Fills the whole range in one call. Setting _firstBackgroundsInitialized afterwards makes
    /// later type changes use transition segments.
    /// </summary>
    public void InitializeFirstBackgrounds(float zMax)
    {
        while (_currentBackgroundPosition <= zMax)
        {
            AddBackground();
        }

        _firstBackgroundsInitialized = true;
    }

    public void ChangeBackgroundType(EBackgroundType eBackground)
    {
        if (!_firstBackgroundsInitialized)
        {
            _currentBackgroundType = eBackground;
        }
        _nextBackgroundType = eBackground;
    }

}
