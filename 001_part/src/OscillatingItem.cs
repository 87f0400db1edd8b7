/*
 * Bobs an item up and down as a sine of the character's z distance to it. The phase is set so that
 * when the character reaches the item's z, the height is a chosen fraction of the amplitude,
 * rising or falling. Init fixes speed, base height and phase from the initialization info, Update
 * applies them each frame, and DrawGizmos repeats the same formula for a simulated character.
 */
using UnityEngine;

public class OscillatingItem : AbstractItemComponent
{
    [SerializeField]
    private float _amplitude = 2;
    [SerializeField]
    private float _speedRatio = 0.8f;

    private float _phase;
    private float _speed;
    private float _baseYPosition;

    public override void Init(ItemInitializationInfo info)
    {
        // Angular rate per unit of z distance: speed 15 and ratio 0.8 give 0.12 radians, one full
        // wave about every 52 units.
        _speed = info.speed * _speedRatio * 0.01f;
        _baseYPosition = transform.position.y;

        float sinus;
        if (info.oscillatingDirectionUpAtHit)
        {
            // At the hit the sine argument equals the phase, so the height is ratio times
            // amplitude. Using asin keeps the slope positive, and π minus it gives the same height
            // on the falling side. Ratio 0.5 gives phase about 0.52 up or 2.62 down. A ratio
            // outside -1 to 1 yields NaN.
            sinus = Mathf.Asin(info.oscillatingAmplitudeRatioAtHit);
            _phase = sinus;
        }
        else
        {
            sinus = Mathf.Asin(info.oscillatingAmplitudeRatioAtHit);
            _phase = Mathf.PI - sinus;
        }
    }

    private void Update()
    {
        Vector3 position = transform.position;
        // Base height comes from Init, so the item oscillates around where it was spawned.
        position.y = _baseYPosition + _amplitude * Mathf.Sin((InGameStageOceanRun.Instance.CharacterZPosition - transform.position.z) * _speed + _phase);
        transform.position = position;
    }

    public override void DrawGizmos(Vector3 position, ItemInitializationInfo info, Vector3 simulatedCharacterPos)
    {
        Gizmos.color = Color.grey;
        Gizmos.DrawLine(position + _amplitude * Vector3.up, position - _amplitude * Vector3.up);
        Valbezo.ValbezoGizmos.DrawCubeDiagonals(position + (info.oscillatingAmplitudeRatioAtHit * _amplitude) * Vector3.up);

        Gizmos.color = Color.white;
        float relativeValbezoZPosition = simulatedCharacterPos.z - position.z;
        Gizmos.DrawWireSphere(position + Vector3.forward * relativeValbezoZPosition, 0.5f);

        float speed = info.speed * _speedRatio * 0.01f;

        float phase = 0;
        float sinus;
        if (info.oscillatingDirectionUpAtHit)
        {
            sinus = Mathf.Asin(info.oscillatingAmplitudeRatioAtHit);
            phase = sinus;
        }
        else
        {
            sinus = Mathf.Asin(info.oscillatingAmplitudeRatioAtHit);
            phase = Mathf.PI - sinus;
        }

        Gizmos.color = Color.red;
        // The runner's z relative to the item gives the same preview height as Update
        // produces.
        float yPosition = _amplitude * Mathf.Sin(relativeValbezoZPosition * speed + phase);
        Gizmos.DrawWireSphere(position + Vector3.up * yPosition, 0.5f);
    }
}
