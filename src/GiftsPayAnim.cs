using UnityEngine;
using UnityEngine.UI;

public class GiftsPayAnim : MonoBehaviour {

    [SerializeField] private Animator anim;
    float time;
	// Update is called once per frame
	void Update () {
        // Counts frames, not seconds: at 60 fps the trigger fires every 3 seconds.
        time++;
        if(time >= 180 && anim != null)
        {
            anim.SetTrigger("start");
            time = 0;
        }
	}
}
