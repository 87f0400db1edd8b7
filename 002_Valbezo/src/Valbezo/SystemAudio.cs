/*
 * Holds the user's sound and music volumes. Initialize loads them once from the Options save, and
 * the setters write each change back. Sound volume is also pushed to NGUITools.soundVolume, while
 * music volume is only stored and returned. Per-clip volume ratios live in memory only and default
 * to 1.
 */
using UnityEngine;
using System.Collections.Generic;


namespace Valbezo
{
	/// <summary>
	/// This class handle the sound volume and musics volume and leave the sound being played from unity (e.g neither loop or pitch management).
	/// 
	/// The sound volume management is a copy of NGUITools.soundVolume. I use it in order to have a Getter and to be clearer.
	/// </summary>
	public static class SystemAudio
	{
		static bool _initialized = false;
		//this value is the value used by the user.
		static float _baseSoundVolume = 1f;
		static float _baseMusicVolume = 1f;
		
		static Dictionary<AudioClip, float> _volumesModifiersByAudioClip = new Dictionary<AudioClip, float>();
		
		public static void Initialize(System.Action callback)
		{
			if (!_initialized)
			{
				// GetStoredValue writes the out field whatever happens, so a missing key must be
				// reset to 1 explicitly.
				if (!UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.Options, "SoundVolume", out _baseSoundVolume))
					_baseSoundVolume = 1f;
				
				NGUITools.soundVolume = _baseSoundVolume;
				
				
				if (!UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.Options, "MusicVolume", out _baseMusicVolume))
					_baseMusicVolume = 1f;
				
				_initialized = true;
			}
			
			// The callback runs on every call, including calls after the first.
			callback();
		}
		
		public static bool IsEnable{ get{ return _initialized; } }
		
		public static void SetSoundVolume(float volume)
		{
			// Clamp01 keeps the saved value between 0 and 1: 1.4 becomes 1 and -0.2 becomes 0.
			_baseSoundVolume = Mathf.Clamp01(volume);
			NGUITools.soundVolume =  _baseSoundVolume;
			UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.Options, "SoundVolume", _baseSoundVolume);
			
		}
		
		public static float GetSoundVolume()
		{
			return _baseSoundVolume;
		}
		
		public static void SetClipVolumeRatio(AudioClip clip, float volumeRatio)
		{
			// The indexer overwrites any previous ratio for the clip; ratios are neither clamped
			// nor saved.
			_volumesModifiersByAudioClip[clip] = volumeRatio;
		}
		
		public static float GetClipVolumeRatio(AudioClip clip)
		{
			// A null clip returns 1 without a lookup, since Dictionary.ContainsKey throws on a
			// null key.
			if(clip != null && _volumesModifiersByAudioClip.ContainsKey(clip))
				return _volumesModifiersByAudioClip[clip];
			else
				return 1f;
		}
		
		public static void SetMusicVolume(float volume)
		{
			_baseMusicVolume = Mathf.Clamp01(volume);
			// Unlike sound, music volume is not pushed to NGUI; callers must read GetMusicVolume
			// themselves.
			UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.Options, "MusicVolume", _baseMusicVolume);
		}
		
		public static float GetMusicVolume()
		{
			return _baseMusicVolume;
		}
		
	}
}
