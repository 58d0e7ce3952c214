/*
 * Fires the Animator's start trigger every 180 rendered frames, so the interval depends on frame
 * rate.
 */
using UnityEngine;
using UnityEngine.UI;

public class GiftsPayAnim : MonoBehaviour {

    [SerializeField] private Animator anim;
    float frames;
	// Update is called once per frame
	void Update () {
        frames++;
        if(frames >= 180 && anim != null)
        {
            anim.SetTrigger("start");
            frames = 0;
        }
	}
}
