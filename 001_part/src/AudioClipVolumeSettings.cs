/*
 * Applies a per-clip volume ratio from the inspector list to each listed clip through SystemAudio.
 * If SystemAudio is enabled at Start, the ratios are applied at once. Otherwise a flag makes
 * Update check every frame until audio is enabled, then apply them and clear the flag, so the list
 * is pushed exactly once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Valbezo;

public class AudioClipVolumeSettings : MonoBehaviour
{
    [Serializable]
    private class VolumeSettings
    {
        public AudioClip Clip;

        /// <summary>
        /// Defaults to 1, which leaves the clip's volume unchanged wherever SystemAudio's clip
        /// ratio is multiplied in.
        /// </summary>
        public float VolumeRatio = 1.0f;
    }

    [SerializeField] private List<VolumeSettings> _volumeSettingsList;

    private bool _waitSystemAudioInit = false;

    private void Initialize()
    {
        foreach (VolumeSettings volumeSettings in _volumeSettingsList)
        {
            SystemAudio.SetClipVolumeRatio(volumeSettings.Clip, volumeSettings.VolumeRatio);
        }
    }

    void Start()
    {
        if (SystemAudio.IsEnable)
        {
            Initialize();
        }
        else
        {
            _waitSystemAudioInit = true;
        }
    }

    void Update()
    {
        if (_waitSystemAudioInit)
        {
            if (SystemAudio.IsEnable)
            {
                Initialize();
                _waitSystemAudioInit = false;
            }
        }
    }
}
