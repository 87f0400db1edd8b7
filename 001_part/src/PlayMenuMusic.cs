/*
 * Tells the music manager the menu was entered every time this object is enabled.
 */
using UnityEngine;

public class PlayMenuMusic : MonoBehaviour
{

    void OnEnable()
    {
        MusicManager.Instance.OnMenuEnter();
    }

}
