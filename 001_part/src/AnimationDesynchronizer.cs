/*
 * Starts the default clip at a random time on each enable, so copies of the object don't animate
 * in step.
 */
using UnityEngine;

public class AnimationDesynchronizer : MonoBehaviour {
	void OnEnable () {
		AnimationClip clip = animation.clip;
		animation[clip.name].time = Random.Range(0.0f, clip.length);
	}
}
