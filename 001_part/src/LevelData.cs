/*
 * A ScriptableObject asset that holds one level's settings: its sequence list, the timing windows
 * for power-ups, objectives and lives, its mood, and its star thresholds. Reading Sequences copies
 * the asset's sequences once into a separate instance list, and GetSequence reads only from those
 * copies, so Sequences must be read before GetSequence returns anything. OnDisable drops the
 * copies, and the next read makes new ones. The progress methods pass the index stored through
 * LevelIndex to HighLevelGameFlow.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


[ComponentLiveVariable("Game.Levels")]
public class LevelData : ScriptableObject {
    /// <summary>
    /// -1 means no index has been assigned yet; the progress methods below then return 0 or do
    /// nothing.
    /// </summary>
    private int			_levelIndex = -1;
    [SerializeField]
    private int			_loopIndex;
    
    [SerializeField]
    private List<Sequence>	_sequenceList = new List<Sequence>();
    /// <summary>
    /// Records whether _sequenceInstanceList already holds copies, so the getter copies only once
    /// per enable.
    /// </summary>
    private bool			_sequencesAreInstances = false;
    private List<Sequence>	_sequenceInstanceList = new List<Sequence>();

    [SerializeField]
    private float		_powerUpForbiddenDuration = 60;
    [SerializeField]
    private float		_powerUpStartTime;
    [LiveVariable]
    [SerializeField]
    private UnityLiveVariableFloat _objectiveStartTime;
    [SerializeField]
    private int			_nbMaxObjective = 1;
    [SerializeField]
    [LiveVariable]
    private UnityLiveVariableFloat _objectiveForbiddenDuration;
    [SerializeField]
    private float		_lifeForbiddenDuration = 120;
    [SerializeField]
    [LiveVariable]
    private UnityLiveVariableFloat _lifeStartTime;
    
    [SerializeField]
    private EnvironmentMood _mood;

    [SerializeField]
    [LiveVariable]
    private UnityLiveVariableInt _bronzeStarThreshold;
    [SerializeField]
    [LiveVariable]
    private UnityLiveVariableInt _silverStarThreshold;
    [SerializeField]
    [LiveVariable]
    private UnityLiveVariableInt _goldStarThreshold;
    

    public int LoopIndex { get { return _loopIndex; } }
    public int LevelIndex {
        set {
            _levelIndex = value;
        }
    }

    public ICollection<Sequence> Sequences {
        get {
            // lazy copy to prevent runtime modification of the asset
            if (!_sequencesAreInstances) {
                for (int i = 0; i < _sequenceList.Count; i++) {
                    // Copies are made so that runtime changes never touch the asset. The name is
                    // set back because Instantiate gives the clone a changed name.
                    Sequence seq = Instantiate(_sequenceList[i]) as Sequence;
                    seq.name = _sequenceList[i].name;
                    _sequenceInstanceList.Add(seq);
                }
                _sequencesAreInstances = true;
            }

            return _sequenceInstanceList;
        }
    }

    /// <summary>
    /// Empties the copy list so the next Sequences read rebuilds it from _sequenceList.
    /// </summary>
    void OnDisable() {
        _sequencesAreInstances = false;
        _sequenceInstanceList.Clear();
    }

    public ICollection<Sequence> SourceSequences { get { return _sequenceList; } }
    /// <summary>
    /// Indexes past the end wrap around the tail of the list that starts at _loopIndex, which must
    /// be below the count. With 5 sequences and _loopIndex 2: index 5 gives (0 % 3) + 2 = 2, index
    /// 7 gives 4, and index 8 gives 2 again.
    /// </summary>
    public Sequence GetSequence(int index) {
        int nbOfSequences = _sequenceInstanceList.Count;
        return index < nbOfSequences
            ? _sequenceInstanceList[index]
            : _sequenceInstanceList[(index-nbOfSequences) % (nbOfSequences-_loopIndex) + _loopIndex];
    }

    public float PowerUpForbiddenDuration { get { return _powerUpForbiddenDuration; } }
    public float PowerUpStartTime { get { return _powerUpStartTime; } }
    public int MaxNumberOfObjectives { get { return _nbMaxObjective; } }
    public float ObjectiveForbiddenDuration { get { return _objectiveForbiddenDuration.GetValue(); } }
    public float ObjectiveStartTime { get { return _objectiveStartTime.GetValue(); } }
    public float LifeForbiddenDuration { get { return _lifeForbiddenDuration; } }
    public float LifeStartTime { get { return _lifeStartTime.GetValue(); } }

    public EnvironmentMood Mood { get { return _mood; } }



    /// <summary>
    /// This method and the three below it return 0 or skip the call while no level index is set.
    /// </summary>
    public int GetNumberOfObjectivesCollected() {
        return _levelIndex < 0 ? 0 : HighLevelGameFlow.GetNumberOfObjectivesCollected(_levelIndex);
    }
    public int CollectObjective() {
        return _levelIndex < 0 ? 0 : HighLevelGameFlow.CollectObjective(_levelIndex);
    }
    public int GetBestScore() {
        return _levelIndex < 0 ? 0 : HighLevelGameFlow.GetBestScore(_levelIndex);
    }
    public void SetBestScoreIfActuallyBetter(int score) {
        if (_levelIndex < 0)
            return;
        HighLevelGameFlow.SetBestScoreIfActuallyBetter(_levelIndex, score);
    }

    /// <summary>
    /// These thresholds are read through live variables on each call.
    /// </summary>
    public int BronzeStarThreshold { get { return _bronzeStarThreshold.GetValue(); } }
    public int SilverStarThreshold { get { return _silverStarThreshold.GetValue(); } }
    public int GoldStarThreshold { get { return _goldStarThreshold.GetValue(); } }
}
