/*
 * Keeps the main light at a fixed offset from the character and spawns light shafts from a pool
 * ahead of the character, fading each one by distance. Init starts the pool under the parent
 * object and must come first. Reset then picks up the character transform and empties the pool and
 * queue; until a character is found, Update does nothing. Each Update follows the character, pins
 * the sea surface height, drops shafts the character has passed, spawns new ones within
 * _lightShaftDistance and recomputes every shaft's alpha.
 */
using UnityEngine;
using System.Collections.Generic;

public class MainLightOceanRun : MonoBehaviour
{
    [SerializeField]
    private Vector3 _baseOffsetPosition = 30 * Vector3.up - 5 * Vector3.forward;

    [SerializeField]
    private Pool _lightShaftsPool = new Pool();

    [SerializeField]
    private float _lightShaftDistance = 30;
    [SerializeField]
    private float _lightShaftIntervals = 5;
    [SerializeField]
    private float _lightShaftIntervalsRandomness = 2;
    [SerializeField]
    private float _lightShaftWidthRange = 20;
    [SerializeField]
    private float _lightShaftMaxAlpha = 0.5f;
    [SerializeField]
    private float _lightShaftBlinkFrequency = 0.2f;
    [SerializeField]
    private AnimationCurve _alphaByDistance = new AnimationCurve();

    [SerializeField]
    private Transform _seaSurfaceTransform;

    /// <summary>
    /// The material field is a reference, so setting its color works even on the struct copies that
    /// the foreach in UpdateLightShafts walks.
    /// </summary>
    private struct LightShaftInfo
    {
        public float zPosition;
        public Material material;
        public GameObject gameObject;

        public LightShaftInfo(float _zPosition, Material _material, GameObject _gameObject)
        {
            zPosition = _zPosition;
            material = _material;
            gameObject = _gameObject;
        }
    };

    /// <summary>
    /// World z of the next shaft to spawn; Reset puts it back to 1.
    /// </summary>
    private float _nextLightShaft = 1;
    private Color _lightColor = Color.white;
    private Queue<LightShaftInfo> _activeLightShafts = new Queue<LightShaftInfo>();
    private Transform _characterTransform;

    // Update is called once per frame
    void Update()
    {
        if (!InGameStageOceanRun.Instance.Active || InGameStageOceanRun.Instance.Paused || _characterTransform == null)
        {
            return;
        }
        transform.position = _characterTransform.position + _baseOffsetPosition;
        if (_seaSurfaceTransform != null)
        {
            Vector3 seaSurfacePosition = _seaSurfaceTransform.position;
            // The sea surface keeps its x and z and only its height is forced to 17.
            seaSurfacePosition.y = 17;
            _seaSurfaceTransform.position = seaSurfacePosition;
        }
        UpdateLightShafts(_characterTransform.position.z);
    }

    public void UpdateAtCharacterPosition(float zCharacterPosition)
    {
        // Uses only the given z, so x and y come solely from the offset; light shafts are not
        // updated here.
        transform.position = new Vector3(0, 0, zCharacterPosition) + _baseOffsetPosition;
        if (_seaSurfaceTransform != null)
        {
            Vector3 seaSurfacePosition = _seaSurfaceTransform.position;
            seaSurfacePosition.y = 17;
            _seaSurfaceTransform.position = seaSurfacePosition;
        }
    }

    public void Reset()
    {
        if (InGameStageOceanRun.Instance != null && InGameStageOceanRun.Instance.MainCharacter != null)
        {
            _characterTransform = InGameStageOceanRun.Instance.MainCharacter.transform;
        }
        // The predicate accepts every instance, so all shafts go back to the pool.
        _lightShaftsPool.DisposeAll(delegate { return true; });
        _activeLightShafts.Clear();
        _nextLightShaft = 1;
    }

    public void Init()
    {
        _lightShaftsPool.Start(transform.parent.gameObject, OnInstantiateLightShaft, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction);
    }

    static void OnInstantiateLightShaft(GameObject go)
    {
        LightShaft lightShaftComponent = go.GetComponent<LightShaft>();
        Renderer lightShaftRenderer = lightShaftComponent.lightShaftRenderer;
        // A separate material per shaft lets each alpha be set without touching the others; the
        // copy is stored on LightShaft so UpdateLightShafts can reach it.
        Material materialCopy = new Material(lightShaftRenderer.material);
        lightShaftRenderer.material = materialCopy;
        lightShaftComponent.material = materialCopy;
        // New instances stay inactive until the pool hands them out.
        Pool.DeactivateBasicFunction(go);
    }

    public void SetColor(Color color)
    {
        _lightColor = color;
    }

    private void UpdateLightShafts(float characterZPosition)
    {
        // Shafts are enqueued in spawn order, so disposal stops at the first one still ahead of
        // the character.
        while (_activeLightShafts.Count > 0 && _activeLightShafts.Peek().zPosition <= characterZPosition)
        {
            _lightShaftsPool.DisposeInstance(_activeLightShafts.Dequeue().gameObject);
        }
        // Fills the window ahead: with the character at 0, distance 30 and interval 5±2, shafts go
        // at 1, then about 6, 11 and so on until the next z passes 30.
        while (_nextLightShaft - characterZPosition <= _lightShaftDistance)
        {
            GameObject instance = _lightShaftsPool.GetInstance();
            if (instance == null)
            {
                // An empty pool ends spawning for this frame; the same z is tried again next
                // frame.
                break;
            }
            instance.transform.position = new Vector3(Random.Range(-_lightShaftWidthRange, _lightShaftWidthRange), 0, _nextLightShaft);
            _activeLightShafts.Enqueue(new LightShaftInfo(_nextLightShaft, instance.GetComponent<LightShaft>().material, instance));
            _nextLightShaft += _lightShaftIntervals + Random.Range(-1.0f, 1.0f) * _lightShaftIntervalsRandomness;
        }
        foreach (LightShaftInfo lightShaftInfo in _activeLightShafts)
        {
            float distance = lightShaftInfo.zPosition - characterZPosition;
            // Dividing by the window length maps a shaft at the far edge to about 1 and one at the
            // character to 0 before the curve is read.
            float alpha = _alphaByDistance.Evaluate(distance / _lightShaftDistance);
            // The cosine term lies between 0 and 1: with frequency 0.2 it is 1 at distance 0 and 0
            // near distance 15.7, so shafts pulse as they approach.
            alpha *= Mathf.Cos(_lightShaftBlinkFrequency * distance) * 0.5f + 0.5f;

            // Only alpha is scaled; the rgb comes from SetColor unchanged.
            lightShaftInfo.material.color = new Color(_lightColor.r, _lightColor.g, _lightColor.b, _lightColor.a * alpha);
        }
    }
}
