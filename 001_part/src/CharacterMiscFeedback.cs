/*
 * Switches the character's visual feedback. Torpedo mode swaps the surf and torpedo models and
 * trails and plays an in or out effect. Death and continue hide or show the surf, and a hit
 * toggles a hit trail and effect. BeginEndTorpedo starts a blink that Update applies to the
 * torpedo material until SetTorpedo(false) stops it. The null-checked helpers allow models and
 * trails to be left unset; the in, out and hit effects must be assigned.
 */
using UnityEngine;

public class CharacterMiscFeedback : MonoBehaviour 
{
	[SerializeField]
	private GameObject _surf = null;
	[SerializeField]
	private GameObject _torpille = null;
	
	[SerializeField]
	private ParticleSystem _baseTrail = null;
	[SerializeField]
	private ParticleSystem _torpedoTrail = null;
	[SerializeField]
	private ParticleSystem _additiveHitTrail = null;
	[SerializeField]
	private SimpleFx _torpedoIn;
	[SerializeField]
	private SimpleFx _torpedoOut;
	[SerializeField]
	private SimpleFx _hitFx;
	private bool _blinkTorpedo = false;
	private float _timeBlinkStart;
	
	[SerializeField]
	private Material _torpedoMaterial;

	public void SetTorpedo( bool torpedo )
	{
		SafeActivate(_torpille, torpedo);
		SafeEnableEmission(_torpedoTrail, torpedo);
		SafeActivate(_surf, !torpedo);
		SafeEnableEmission(_baseTrail, !torpedo);
		(torpedo ? _torpedoIn : _torpedoOut).StartFx();
		
		if (!torpedo)
			_blinkTorpedo = false;
	}
	
	public void OnCharacterDie()
	{
		SafeActivate(_surf, false);
		SafeEnableEmission(_baseTrail, false);
	}
	
	public void OnCharacterContinue()
	{
		SafeActivate(_surf, true);
		SafeEnableEmission(_baseTrail, true);
	}
	
	public void BeginEndTorpedo()
	{
		_blinkTorpedo = true;
		_timeBlinkStart = Time.time;
	}
	
	private void Update()
	{
		if (_blinkTorpedo)
		{
			// The cosine is mapped to 0..1, giving a gray-to-white pulse of about 3.2 cycles per
			// second (20 / 2π).
			float f = Mathf.Cos(20.0f * (Time.time - _timeBlinkStart)) * 0.5f + 0.5f;
			_torpedoMaterial.SetColor("_LightColor", new Color(f, f, f, 1.0f));			
		}
		else
		{
			// Written every frame when not blinking, which keeps the shared material white.
			_torpedoMaterial.SetColor("_LightColor", Color.white);
		}
	}
	
	public void SetHit( bool hit )
	{
		SafeEnableEmission(_additiveHitTrail, hit);
		// The hit effect restarts only after the previous one has finished.
		if (hit && !_hitFx.Playing)
			_hitFx.StartFx();
	}
	
	private void SafeActivate(GameObject go, bool activate)
	{
		if (go != null)
		{
			go.SetActive(activate);
		}
	}
	
	private void SafeEnableEmission(ParticleSystem particleSystem, bool activate)
	{
		if (particleSystem != null)
		{
			particleSystem.enableEmission = activate;
		}
	}
}
