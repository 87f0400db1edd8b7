/*
 * Configures one sequence of the run as an asset: random start and pattern intervals, speed ratio,
 * minimum length, allowed pattern levels and element types. InitAllowedPools filters the given
 * pattern pools once and keys them by random weight. PickAuthorizedPool then draws a weighted pool
 * and keeps the most recent picks out of the draw. StartSequence and HasReachedEndSequence measure
 * progress from the sequence's start position against its minimum length, and the remaining checks
 * report how a pattern falls outside the allowed level range or element types.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Sequence : ScriptableObject
{
	[SerializeField]
	private float _startSequenceMinInterval = 10.0f;
	[SerializeField]
	private float _startSequenceMaxInterval = 10.0f;
	[SerializeField]
	private float _sequenceSpeedRatio = 1.0f;
	[SerializeField]
	private float _sequenceMinLength = 200.0f;
	[SerializeField]
	private float _patternsMinInterval = 10.0f;
	[SerializeField]
	private float _patternsMaxInterval = 20.0f;
	[SerializeField]
	private int _patternMinLevel = 1;
	[SerializeField]
	private int _patternMaxLevel = 1;
	[SerializeField]
	private List< Pattern.EPatternElementType > _allowedItemType = new List< Pattern.EPatternElementType >();
	private HashSet< Pattern.EPatternElementType > _allowedItemTypeSet = new HashSet< Pattern.EPatternElementType >();
	[SerializeField]
	private int _patternAvoidRepetitionLength = 1;
	[SerializeField]
	private BackgroundPools.EBackgroundType _backgroundType;
	[SerializeField]
	private bool _isBossFishSequence;

	public float StartSequenceInterval
	{
		// Draws a new random value on every read. With min and max both at their default of 10, it
		// returns 10.
		get{ return UnityEngine.Random.Range( _startSequenceMinInterval , _startSequenceMaxInterval ); } 
	}

	public float StartSequenceMinInterval
	{
		get{ return _startSequenceMinInterval; }
	}

	public float SequenceSpeedRatio
	{
		get{ return _sequenceSpeedRatio; }
	}

	public float SequenceMinLength
	{
		get{ return _sequenceMinLength; }
	}

	public float PatternInterval
	{
		get{ return UnityEngine.Random.Range( _patternsMinInterval , _patternsMaxInterval ); }
	}

	public int PatternMinLevel
	{
		get{ return _patternMinLevel; }
	}

	public int PatternMaxLevel
	{
		get{ return _patternMaxLevel; }
	}

	public List< Pattern.EPatternElementType > AllowedItemTypes
	{
		get{ return _allowedItemType; }
	}

	public int PatternAvoidRepetitionLength
	{
		get{ return _patternAvoidRepetitionLength; }
	}

	public BackgroundPools.EBackgroundType BackgroundType
	{
		get{ return _backgroundType; }
	}

	public bool IsBossFishSequence
	{
		get{ return _isBossFishSequence; }
	}

	private bool _initialized;

	/// <summary>
	/// Runs only on the first call for this asset instance; later calls keep the first filtered
	/// set. The element set is filled before filtering because MatchCriteria tests against it.
	/// </summary>
	public void InitAllowedPools( List< Pool > patternPools )
	{
		if ( ! _initialized )
		{
			_orderedByRandomWeightPools.Clear();
			_alreadyPickedPools.Clear();
			 
			foreach ( Pattern.EPatternElementType elementType in _allowedItemType )
			{
				_allowedItemTypeSet.Add( elementType );
			}
			foreach ( Pool pool in patternPools )
			{
				if ( MatchCriteria( pool ) )
				{
					float key = pool.Prefab.GetComponent< Pattern >().RandomWeight;
					// Weights serve as dictionary keys, so a taken key is raised by 0.01 until
					// free, and the raised value becomes that pool's weight. Two weights of 1
					// become 1 and 1.01.
					while ( _orderedByRandomWeightPools.ContainsKey( key ) )
					{
						key += 0.01f;
					}
					_currentTotalRandomWeight += key;
					_orderedByRandomWeightPools.Add( key , pool );
				}
			}
			_initialized = true;
		}
	}

	private bool MatchCriteria( Pool p )
	{
		GameObject go = p.Prefab;
		if ( go == null )
		{
			ValbezoDebug.Log( "[Gameplay.SequencePoolSelection] A pattern does not match sequence " + name + " because the pool is empty." );
			return false;
		}
		Pattern pattern = go.GetComponent< Pattern >();
		if ( pattern == null )
		{
			ValbezoDebug.Log( "[Gameplay.SequencePoolSelection] pattern " + p.Prefab.name + " does not match sequence " + name + " because not a pattern." );
			return false;
		}
		if ( pattern.Level < _patternMinLevel || pattern.Level > _patternMaxLevel )
		{
			ValbezoDebug.Log( "[Gameplay.SequencePoolSelection] pattern " + p.Prefab.name + " does not match sequence " + name + " because pattern level ( " + pattern.Level + " ) is not in range [ " + _patternMinLevel + ", " + _patternMaxLevel + " ]." );
			return false;
		}
		// Every element type in the pattern must be in the allowed list.
		if ( ! _allowedItemTypeSet.IsSupersetOf( pattern.PatternContent ) )
		{
			ValbezoDebug.Log( "[Gameplay.SequencePoolSelection] pattern " + p.Prefab.name + " does not match sequence " + name + " because because the pattern contains some unwanted items." );
			return false;
		}
		ValbezoDebug.Log( "[Gameplay.SequencePoolSelection] pattern " + p.Prefab.name + " is authorized in sequence " + name + "." );
		return true;
	}

	private float _sequenceStart;
	private float _currentTotalRandomWeight;
	/// <summary>
	/// Holds the pools that can still be drawn, sorted by ascending weight. The total above tracks
	/// the sum of these keys.
	/// </summary>
	private SortedDictionary< float , Pool > _orderedByRandomWeightPools = new SortedDictionary<float, Pool>();
	/// <summary>
	/// Holds the recently picked pools, oldest first, out of the draw.
	/// </summary>
	private Queue< KeyValuePair< float , Pool > > _alreadyPickedPools = new Queue<KeyValuePair<float, Pool>>();

	/// <summary>
	/// Returns every held-out pool, so each sequence begins with the full candidate set.
	/// SetSequenceStart moves the start without doing this.
	/// </summary>
	public void StartSequence( float patternPosition )
	{
		_sequenceStart = patternPosition;
		while ( _alreadyPickedPools.Count > 0 )
		{
			MakeOldestPoolAvailableAgain();
		}
	}

	public void SetSequenceStart( float patternPosition )
	{
		_sequenceStart = patternPosition;
	}

	/// <summary>
	/// With a start of 100 and a minimum length of 200, this becomes true once the position passes
	/// 300.
	/// </summary>
	public bool HasReachedEndSequence( float patternPosition )
	{
		return patternPosition > _sequenceStart + _sequenceMinLength;
	}

	public Pool PickAuthorizedPool()
	{
		if ( _orderedByRandomWeightPools.Count <= 0 )
		{
			ValbezoDebug.LogError( "[Gameplay.Population] No pool is matching the criteria of Sequence " + name );
			return null;
		}
		// Walks the keys in ascending order, adding them up, and takes the first whose running sum
		// exceeds the draw. Keys 1, 1.01 and 3 with a total of 5.01 and a draw of 2.5 give sums 1,
		// 2.01 and 5.01, so the pool keyed 3 is picked. If no sum exceeds the draw, it logs and
		// returns null.
		float random = UnityEngine.Random.Range( 0 , _currentTotalRandomWeight );
		float pickedWeight = -1.0f;
		float weightsSum = 0.0f;
		foreach ( float weight in _orderedByRandomWeightPools.Keys )
		{
			weightsSum += weight;
			if ( random < weightsSum )
			{
				pickedWeight = weight;
				break;
			}
		}
		if ( pickedWeight < 0.0f )
		{
			ValbezoDebug.LogError( "[Gameplay.Population] Should not be here... maybe a float accuracy problem..." );
			return null;
		}
		return PickPoolWithThisWeight( pickedWeight );
	}

	private Pool PickPoolWithThisWeight( float weight )
	{
		// The chosen pool leaves the candidates and the total, and joins the held-out queue.
		Pool pool = _orderedByRandomWeightPools[ weight ];
		_alreadyPickedPools.Enqueue( new KeyValuePair<float, Pool>( weight , pool ) );
		_orderedByRandomWeightPools.Remove( weight );
		_currentTotalRandomWeight -= weight;
		// Keeps at most _patternAvoidRepetitionLength pools out of the draw. The oldest is
		// returned to the candidates once that number is exceeded or no candidate is left.
		if ( _alreadyPickedPools.Count > _patternAvoidRepetitionLength || _orderedByRandomWeightPools.Count == 0 )
		{
			MakeOldestPoolAvailableAgain();
		}
		return pool;
	}

	private void MakeOldestPoolAvailableAgain()
	{
		KeyValuePair< float , Pool > oldest = _alreadyPickedPools.Dequeue();
		_orderedByRandomWeightPools.Add( oldest.Key , oldest.Value );
		_currentTotalRandomWeight += oldest.Key;
	}

	public bool IsPatternCompatible( Pattern patternToCheck )
	{
		// Builds its own set from the list, so it works before InitAllowedPools. Compatible means
		// the level is in range and no element is disallowed.
		HashSet< Pattern.EPatternElementType > allowedElementTypes = new HashSet< Pattern.EPatternElementType >( _allowedItemType );
		return PatternLevelDifference( patternToCheck ) == 0 && allowedElementTypes.IsSupersetOf( patternToCheck.PatternContent );
	}

	/// <summary>
	/// Returns the signed distance outside the level range. With a range of 2 to 4, level 1 gives
	/// -1, level 6 gives 2, and any level inside gives 0.
	/// </summary>
	public int PatternLevelDifference( Pattern patternToCheck )
	{
		if ( patternToCheck.Level < _patternMinLevel )
		{
			return patternToCheck.Level - _patternMinLevel;
		}
		else if ( patternToCheck.Level > _patternMaxLevel )
		{
			return patternToCheck.Level - _patternMaxLevel;
		}
		else
		{
			return 0;
		}
	}

	public HashSet< Pattern.EPatternElementType > FindIncompatiblePatternElements( Pattern patternToCheck )
	{
		// Returns the pattern's element types missing from the allowed list, which is empty when
		// all of them are allowed.
		HashSet< Pattern.EPatternElementType > patternElementsToCheck = new HashSet< Pattern.EPatternElementType >( patternToCheck.PatternContent );
		patternElementsToCheck.ExceptWith( _allowedItemType );
		return patternElementsToCheck;
	}
}
