/*
 * Supplies spawned population objects from prefab pools and enforces the spawning rules for one
 * game. Init is called with indices 0, 1, 2 and so on until it returns true, starting the pools a
 * chunk at a time. Reset then sets per-game timers and caps, and Continue refreshes the objective
 * cap. GetObjectFromPrefab maps a prefab to its kind: ordinary prefabs come straight from their
 * pool, while power-ups, objectives and lives must pass time and count checks or fall back to the
 * default or mega default pools. The objective and life dispose callbacks feed pick results back
 * into those counts.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class PopulationPools : MonoBehaviour
{
	[SerializeField]
	private List< Pool > _populationsPools = new List< Pool >();
	[SerializeField]
	private List< Pool > _powerUpPopulationsPools = new List< Pool >();
	[SerializeField]
	private Pool _objectivePool = new Pool();
	[SerializeField]
	private Pool _lifePool = new Pool();
	[SerializeField]
	private Pool _defaultPopulationForConditionalPools = new Pool();
	[SerializeField]
	private Pool _megaDefaultPopulationForConditionalPools = new Pool();
	/// <summary>
	/// The objective cap counts both objectives already picked and those currently spawned. The
	/// spawned count drops again when an instance is disposed.
	/// </summary>
	private int _objectiveAlreadyPickedInThisGame;
	private int _objectiveSpawnedInThisGame;
	private int _maxNumberOfObjective;
	private bool _lifeAlreadyPickedInThisGame;

	private enum EPopulationType { POWER_UP, OBJECTIVE, LIFE, OTHER }
	/// <summary>
	/// Only ordinary and power-up pools are looked up by prefab here. Objective and life prefabs
	/// are registered only by type and served from their own pool fields.
	/// </summary>
	private Dictionary< GameObject, Pool > _populationsPoolByPrefab = new Dictionary< GameObject, Pool >();
	private Dictionary< GameObject, EPopulationType > _populationTypeByPrefab = new Dictionary< GameObject, EPopulationType >();
	/// <summary>
	/// Each last time holds the virtual time of the latest allowed spawn. A new spawn of that kind
	/// is allowed once virtual time exceeds it by the forbidden duration.
	/// </summary>
	private float _powerUpForbiddenDuration = 60.0f;
	private float _lastPowerUpVirtualTime = -1.0f;
	private float _objectiveForbiddenDuration = 120.0f;
	private float _lastObjectiveVirtualTime = -1.0f;
	private float _lifeForbiddenDuration = 120.0f;
	private float _lastLifeVirtualTime = -1.0f;

	private int _totalNumberOfInitialisations;
	private List< int > _populationPoolSizes = new List< int >();
	/// <summary>
	/// Population pools start with at most this many instances and grow by this amount per Init
	/// step.
	/// </summary>
	private int _maxNumberOfInitialisations = 10;
	/// <summary>
	/// Index of the population pool currently being filled, or -1 until the first step starts one.
	/// </summary>
	private int _cursorInPopulationPools = -1;

	/// <summary>
	/// Index 0 records each population pool's configured size, counts the chunked steps it needs
	/// and shrinks it to the first chunk. A size of 25 gives two full chunks plus one for the
	/// remainder, so 3 steps, with PoolSize starting at 10. Later indices run those steps, then one
	/// per power-up pool, then the objective, life, default and mega default pools, returning true
	/// on the last. Dictionary.Add throws if two pools share a prefab.
	/// </summary>
	public bool Init( int index )
	{
		if ( index == 0 )
		{
			foreach ( Pool pool in _populationsPools )
			{
				int poolsize = pool.PoolSize;
				_populationPoolSizes.Add( poolsize );
				_totalNumberOfInitialisations += poolsize / _maxNumberOfInitialisations + ( poolsize % _maxNumberOfInitialisations == 0 ? 0 : 1 );
				pool.PoolSize = Mathf.Min( _maxNumberOfInitialisations , poolsize );
			}
			return false;
		}
		--index;

		if ( index < _totalNumberOfInitialisations )
		{
			// A step starts the next pool once the current one reaches its recorded size;
			// otherwise it raises the size by one chunk. For 25 the steps give 10, 20 and then 25.
			if ( _cursorInPopulationPools < 0 || _populationsPools[ _cursorInPopulationPools ].PoolSize >= _populationPoolSizes[ _cursorInPopulationPools ] )
			{
				++_cursorInPopulationPools;
				Pool pool = _populationsPools[ _cursorInPopulationPools ];
				pool.Start( gameObject , Pool.DeactivateBasicFunction , Pool.ActivateBasicFunction , Pool.DeactivateBasicFunction );
				_populationsPoolByPrefab.Add( pool.Prefab , pool );
				_populationTypeByPrefab.Add( pool.Prefab , EPopulationType.OTHER );
			}
			else
			{
				Pool pool = _populationsPools[ _cursorInPopulationPools ];
				pool.PoolSize = Mathf.Min( _populationPoolSizes[ _cursorInPopulationPools ] , pool.PoolSize + _maxNumberOfInitialisations );
			}
			return false;
		}
		index -= _totalNumberOfInitialisations;

		if ( index < _powerUpPopulationsPools.Count )
		{
			Pool pool = _powerUpPopulationsPools[ index ];
			pool.Start( gameObject , Pool.DeactivateBasicFunction , Pool.ActivateBasicFunction , Pool.DeactivateBasicFunction );
			_populationsPoolByPrefab.Add( pool.Prefab , pool );
			_populationTypeByPrefab.Add( pool.Prefab , EPopulationType.POWER_UP );
			return false;
		}
		index -= _powerUpPopulationsPools.Count;

		// Objective and life pools get their own dispose callbacks so that picks are counted when
		// their instances go back.
		if ( index == 0 )
		{
			_objectivePool.Start( gameObject , Pool.DeactivateBasicFunction , Pool.ActivateBasicFunction , DisposeObjective );
			_populationTypeByPrefab.Add( _objectivePool.Prefab , EPopulationType.OBJECTIVE );
			return false;
		}
		if ( index == 1 )
		{
			_lifePool.Start( gameObject , Pool.DeactivateBasicFunction , Pool.ActivateBasicFunction , DisposeLife );
			_populationTypeByPrefab.Add( _lifePool.Prefab , EPopulationType.LIFE );
			return false;
		}

		if ( index == 2 )
		{
			_defaultPopulationForConditionalPools.Start( gameObject , Pool.DeactivateBasicFunction , Pool.ActivateBasicFunction , Pool.DeactivateBasicFunction );
			return false;
		}
		if ( index == 3 )
		{
			_megaDefaultPopulationForConditionalPools.Start( gameObject , Pool.DeactivateBasicFunction , Pool.ActivateBasicFunction , Pool.DeactivateBasicFunction );
			return true;
		}
		return true;
	}

	/// <summary>
	/// Setting each last time to start minus the forbidden duration makes the first spawn allowed
	/// just after the start time. A power-up start of 30 with a 60-second ban gives -30, so the
	/// check passes once virtual time exceeds 30.
	/// </summary>
	public void Reset( float powerUpForbiddenDuration , float powerUpStartTime , int maxNumberOfObjective , float objectiveForbiddenDuration
		, float objectiveStartTime , float lifeStartTime , float lifeForbiddenDuration )
	{
		_powerUpForbiddenDuration = powerUpForbiddenDuration;
		_lastPowerUpVirtualTime = powerUpStartTime - powerUpForbiddenDuration;
		_objectiveAlreadyPickedInThisGame = 0;
		_objectiveSpawnedInThisGame = 0;
		_maxNumberOfObjective = maxNumberOfObjective;
		_objectiveForbiddenDuration = objectiveForbiddenDuration;
		_lastObjectiveVirtualTime = objectiveStartTime - objectiveForbiddenDuration;
		_lifeAlreadyPickedInThisGame = false;
		HighLevelGameFlow.LifeInfo lifeInfo = HighLevelGameFlow.GetCurrentLivesInfo();
		// With infinite lives, or lives already at the maximum, the life is marked as taken so no
		// life spawns in this game.
		if ( lifeInfo.infiniteNumberOfLives || lifeInfo.numberOfLives >= lifeInfo.maxNumberOfLives )
		{
			_lifeAlreadyPickedInThisGame = true;
		}
		_lifeForbiddenDuration = lifeForbiddenDuration;
		_lastLifeVirtualTime = lifeStartTime - lifeForbiddenDuration;
	}

	/// <summary>
	/// Resets the picked count under a new cap but keeps the count of objectives still spawned.
	/// </summary>
	public void Continue( int maxNumberOfObjectives )
	{
		_maxNumberOfObjective = maxNumberOfObjectives;
		_objectiveAlreadyPickedInThisGame = 0;
	}

	public GameObject GetObjectFromPrefab( GameObject prefab , float patternVirtualTime )
	{
		if ( ! _populationTypeByPrefab.ContainsKey( prefab ) )
		{
			ValbezoDebug.LogError( "[Gameplay.Population] No Population type for prefab " + prefab );
			return null;
		}
		switch ( _populationTypeByPrefab[prefab] )
		{
		case EPopulationType.OTHER:
			return PickFromPopulationPool( prefab );
		case EPopulationType.POWER_UP:
			if ( patternVirtualTime > _lastPowerUpVirtualTime + _powerUpForbiddenDuration )
			{
				_lastPowerUpVirtualTime = patternVirtualTime;
				ValbezoDebug.Log( "[Gameplay.Population] PowerUp last spawn was at "
					+ _lastPowerUpVirtualTime + " seconds and it is ( in virtual time ) " + patternVirtualTime + ". PowerUps are forbidden for " + _powerUpForbiddenDuration
					+ " seconds in this level. good! PowerUps will be authorized when virtual time will be " + ( patternVirtualTime + _powerUpForbiddenDuration ) + "." );
				return PickFromPopulationPool( prefab );
			}
			else
			{
				ValbezoDebug.Log( "[Gameplay.Population] PowerUp last spawn was at "
					+ _lastPowerUpVirtualTime + " seconds and it is ( in virtual time ) " + patternVirtualTime + ". PowerUps are forbidden for " + _powerUpForbiddenDuration
					+ " in this level. Using default pool. PowerUps will be authorized when virtual time will be " + ( _lastPowerUpVirtualTime + _powerUpForbiddenDuration ) + "." );
				return _defaultPopulationForConditionalPools.GetInstance();
			}
		case EPopulationType.OBJECTIVE:
			// The objective timer advances whenever the time check passes, even when the cap then
			// sends a mega default instance instead.
			if ( patternVirtualTime > _lastObjectiveVirtualTime + _objectiveForbiddenDuration )
			{
				_lastObjectiveVirtualTime = patternVirtualTime;
				// With a cap of 3, 1 picked and 1 on screen, 2 < 3 holds, so one more may spawn.
				if ( _objectiveAlreadyPickedInThisGame + _objectiveSpawnedInThisGame < _maxNumberOfObjective )
				{
					GameObject objective = _objectivePool.GetInstance();
					if ( objective != null )
					{
						// Counted only when the pool actually returned an instance.
						++ _objectiveSpawnedInThisGame;
					}
					return objective;
				}
				else
				{
					ValbezoDebug.Log( "[Gameplay.Population] " + _objectiveSpawnedInThisGame + " Objective(s) have already been spawned during this game. Using mega default pool." );
					return _megaDefaultPopulationForConditionalPools.GetInstance();
				}
			}
			else
			{
				ValbezoDebug.Log( "[Gameplay.Population] Objective last spawn was at "
					+ _lastObjectiveVirtualTime + " seconds and it is ( in virtual time ) " + patternVirtualTime + ". PowerUps are forbidden for " + _objectiveForbiddenDuration
					+ " in this level. Using default pool. PowerUps will be authorized when virtual time will be " + ( _lastObjectiveVirtualTime + _objectiveForbiddenDuration ) + "." );
				return _defaultPopulationForConditionalPools.GetInstance();
			}
		case EPopulationType.LIFE:
			if ( patternVirtualTime > _lastLifeVirtualTime + _lifeForbiddenDuration )
			{
				_lastLifeVirtualTime = patternVirtualTime;
				// At most one life spawns while this flag stays set. DisposeLife clears it when a
				// life goes back unpicked.
				if ( ! _lifeAlreadyPickedInThisGame )
				{
					_lifeAlreadyPickedInThisGame = true;
					return _lifePool.GetInstance();
				}
				else
				{
					ValbezoDebug.Log( "[Gameplay.Population] Life has already been spawned during this game. Using mega default pool." );
					return _megaDefaultPopulationForConditionalPools.GetInstance();
				}
			}
			else
			{
				ValbezoDebug.Log( "[Gameplay.Population] Life last spawn was at "
					+ _lastLifeVirtualTime + " seconds and it is ( in virtual time ) " + patternVirtualTime + ". PowerUps are forbidden for " + _lifeForbiddenDuration
					+ " in this level. Using default pool. PowerUps will be authorized when virtual time will be " + ( _lastLifeVirtualTime + _lifeForbiddenDuration ) + "." );
				return _defaultPopulationForConditionalPools.GetInstance();
			}
		default:
			ValbezoDebug.Log( "[Gameplay.Population] Unknown PopulationType " + _populationTypeByPrefab[prefab] + "." );
			return null;
		}
	}

	private GameObject PickFromPopulationPool( GameObject prefab )
	{
		if ( _populationsPoolByPrefab.ContainsKey( prefab ) )
		{
			return _populationsPoolByPrefab[prefab].GetInstance();
		}
		else
		{
			ValbezoDebug.LogError( "[Gameplay.Population] No pool for prefab " + prefab );
			return null;
		}
	}

	/// <summary>
	/// Runs when an objective goes back to its pool. A picked one moves from the spawned count to
	/// the picked count, while an unpicked one only leaves the spawned count and frees its slot. A
	/// missing PickUpItem is counted as picked.
	/// </summary>
	private void DisposeObjective( GameObject go )
	{
		PickUpItem pickup = go.GetComponentInChildren< PickUpItem >();
		if ( pickup == null )
		{
			ValbezoDebug.LogError( "[Gameplay.Population] An Objective has been disposed but it has no PickUpItem component on it... Considering it has been picked.");
			++ _objectiveAlreadyPickedInThisGame;
		}
		else if ( pickup.HasBeenPicked )
		{
			++ _objectiveAlreadyPickedInThisGame;
		}
		--_objectiveSpawnedInThisGame;
		Pool.DeactivateBasicFunction( go );
	}

	/// <summary>
	/// An unpicked life clears the flag so a life can spawn again later. A picked one, or one
	/// without PickUpItem, leaves the flag set.
	/// </summary>
	private void DisposeLife( GameObject go )
	{
		PickUpItem pickup = go.GetComponentInChildren< PickUpItem >();
		if ( pickup == null )
		{
			ValbezoDebug.LogError( "[Gameplay.Population] A life has been disposed but it has no PickUpItem component on it... Considering it has been picked.");
		}
		else if ( ! pickup.HasBeenPicked )
		{
			_lifeAlreadyPickedInThisGame = false;
		}
		Pool.DeactivateBasicFunction( go );
	}

}
