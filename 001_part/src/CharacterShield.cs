/*
 * Turns shield particle emission on or off. Turning it off plays the end effects only if the
 * shield was on, judged by the first shield system's emission.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterShield : MonoBehaviour 
{	
	[SerializeField]
	private List<ParticleSystem> _shieldFxs = new List<ParticleSystem>();
	[SerializeField]
	private List<ParticleSystem> _shieldEndFxs = new List<ParticleSystem>();
	
	public void Enable(bool enable)
	{
		if (!enable && _shieldFxs.Count > 0 && _shieldFxs[0].enableEmission == true)
		{
			foreach (ParticleSystem pSystem in _shieldEndFxs)
				pSystem.Play();
		}

		foreach (ParticleSystem pSystem in _shieldFxs)
			pSystem.enableEmission = enable;
	}
}
