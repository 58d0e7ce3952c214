/*
 * Plays the attached AudioSource once at start, but only by chance.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RandomSounds : MonoBehaviour {

    public int max;
    public int min;
    public int ran;
    AudioSource randomAudio;
    UnityEngine.Random random;

	// Use this for initialization
	void Start () {
        randomAudio = GetComponent<AudioSource>();
        // Integer Range excludes max, so with max 10 and min 2 the rolls are 0 to 9 and only 0, 1
        // and 2 play, 3 in 10.
        ran = UnityEngine.Random.Range(0, max);
        if (ran <= min)
            randomAudio.Play();
        else
            return;
    }
}
