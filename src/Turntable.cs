/*
 * Switches between the ordinary and the luck wheel objects by the static isDay flag, which starts
 * true and is shared by every instance; instance points at the last one started.
 */
using UnityEngine;
using UnityEngine.UI;

public class Turntable : MonoBehaviour {

    [SerializeField] private GameObject LuckGold;
    [SerializeField] private GameObject LuckOrdinary;
    [SerializeField] private GameObject Down;

    public static Turntable instance;
    public static bool isDay = true;


    void Start ()
    {
        instance = this;
        Debug.Log(isDay);
        ShowWheel();
    }

    public void ShowWheel()
    {
        if (isDay)
        {
            LuckOrdinary.SetActive(true);
            LuckGold.SetActive(false);
        }
        else
        {
            LuckGold.SetActive(true);
            LuckOrdinary.SetActive(false);
        }
    }

    public void ExitTurntable()
    {
        SoundsManager.instance.Built_PlayBuilt();
        // Only hides this object; isDay and instance are left unchanged.
        gameObject.SetActive(false);
    }
}
