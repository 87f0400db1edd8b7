/*
 * Gives components a helper that builds their scene path, and plays looping sounds through a
 * cached AudioListener. PlaySoundLoop attaches a new looping AudioSource to the listener's object
 * on each call and returns it. StopSoundLoop later finds the sources on that object by clip, then
 * stops and destroys them.
 */
using UnityEngine;

public static class NGUIToolsValbezo
{

    /// <summary>
    /// Prefixes the names of the ancestors up to the root, so a Button under Panel under Root
    /// yields "/Root/Panel/Button".
    /// </summary>
    public static string GetFullName(this Component comp)
    {
        Transform trans = comp.transform;
        string fullName = comp.name;

        while (trans.parent != null)
        {
            trans = trans.parent;
            fullName = trans.name + "/" + fullName;
        }

        return "/" + fullName;
    }

    /// <summary>
    /// Found or created on first use by either loop method, then reused.
    /// </summary>
    static AudioListener mListener;
    public static AudioSource PlaySoundLoop(AudioClip clip)
    {
        return PlaySoundLoop(clip, 1f, 1f);
    }

    public static AudioSource PlaySoundRandom(AudioClip[] clipTab)
    {
        // The integer overload of Random.Range excludes its upper bound, so the result is always a
        // valid index into a non-empty array.
        int rand= Random.Range(0, clipTab.Length);
        return NGUITools.PlaySound(clipTab[rand]);
    }

    static public AudioSource PlaySoundLoop(AudioClip clip, float volume, float pitch)
    {
        return PlaySoundLoop(clip, volume, pitch, true);
    }

    /// <summary>
    /// With UseNGUIVolume set, the volume is first scaled by NGUITools.soundVolume. For example,
    /// 0.5 at a setting of 0.01 becomes 0.005, which is under the 0.01 cutoff, so nothing plays and
    /// null is returned.
    /// </summary>
    static public AudioSource PlaySoundLoop(AudioClip clip, float volume, float pitch, bool UseNGUIVolume)
    {
        if (UseNGUIVolume)
        {
            volume *= NGUITools.soundVolume;
        }
        if (clip != null && volume > 0.01f)
        {
            // If the scene has no listener, one is added to the main camera, or to any camera when
            // there is no main camera.
            if (mListener == null)
            {
                mListener = Object.FindObjectOfType(typeof(AudioListener)) as AudioListener;

                if (mListener == null)
                {
                    Camera cam = Camera.main;
                    if (cam == null) cam = Object.FindObjectOfType(typeof(Camera)) as Camera;
                    if (cam != null) mListener = cam.gameObject.AddComponent<AudioListener>();
                }
            }

            // If we have a listener, let's play the sound
            if (mListener != null)
            {
                AudioSource source = mListener.gameObject.AddComponent<AudioSource>();
                source.pitch = pitch;
                source.clip = clip;
                source.volume = volume;
                source.loop = true;
                source.Play();
                return source;
            }
        }
        return null;
    }

    static public void StopSoundLoop(AudioClip clip)
    {
        if (clip != null)
        {
            if (mListener == null)
            {
                mListener = Object.FindObjectOfType(typeof(AudioListener)) as AudioListener;

                if (mListener == null)
                {
                    Camera cam = Camera.main;
                    if (cam == null) cam = Object.FindObjectOfType(typeof(Camera)) as Camera;
                    if (cam != null) mListener = cam.gameObject.AddComponent<AudioListener>();
                }
            }

            // If we have a listener, stop and remove the sources playing this clip
            if (mListener != null)
            {
                // Every source on the listener object that plays this clip is removed, so several
                // loops of the same clip all stop.
                foreach(AudioSource source in mListener.GetComponents<AudioSource>())
                {
                    if (source.clip == clip)
                    {
                        source.Stop();
                        Object.Destroy(source);
                    }
                }

                
            }
        }

    }
}
