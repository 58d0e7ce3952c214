/*
 * Drives a timed reward panel. A click asks GameUserData for the seconds left, Update counts them
 * down, and once the count reaches zero a second click claims the reward. Both requests run as
 * coroutines on GameUserData and answer through _OnComplete and _Receive, which close the loading
 * screen that each click opened. ok_Receiv and no_Receiv are always switched together, so exactly
 * one of the two button states shows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TimeReceive : MonoBehaviour {

    [SerializeField] private Text Receive_time;
    [SerializeField] private GameObject Receive;
    [SerializeField] private GameObject ok_Receiv;
    [SerializeField] private GameObject no_Receiv;
    [SerializeField] private GameObject texiao;

    TimeSpan ts;
    private int secondsLeft;
    /// <summary>
    /// Fraction of a second built up since the last tick; it is reset to 0 on each tick, so
    /// anything past one second is dropped.
    /// </summary>
    private float time;
    public static TimeReceive instance;


    void Start () {
        instance = this;
	}
	
	
	/// <summary>
	/// Takes off one second each time a full second has built up. Stops once secondsLeft reaches 0,
	/// and then shows the claim button.
	/// </summary>
	void Update () {
        time += Time.deltaTime;
        if (secondsLeft > 0 && time >= 1)
        {
            secondsLeft --;
            ts = new TimeSpan(0, 0, secondsLeft);
            // Parts are not zero-padded, so 3725 seconds shows as 1:2:5.
            Receive_time.text = ts.Hours + ":" + ts.Minutes + ":" + ts.Seconds;
            time = 0;
            if (secondsLeft == 0)
            {
                ok_Receiv.SetActive(true);
                no_Receiv.SetActive(false);
            }
        }
    }

    public void OnClick_Receiv_tiem()
    {
        SoundsManager.instance.Built_PlayBuilt();
        UIManager.instance.OpenLoading();
        // Started on GameUserData's object, so hiding this panel does not stop the request.
        GameUserData.instance.StartCoroutine(GameUserData.instance.CheckResources(_OnComplete));
    }
    public void OnClick_Receive()
    {
        SoundsManager.instance.OnLine_reciv();
        UIManager.instance.OpenLoading();
        GameUserData.instance.StartCoroutine(GameUserData.instance.GetResources(_Receive));
    }

    void _OnComplete(int seconds)
    {
        secondsLeft = seconds;
        ts = new TimeSpan(0, 0, seconds);
        Receive_time.text = ts.Hours + ":" + ts.Minutes + ":" + ts.Seconds;
        if (seconds > 0)
        {
            ok_Receiv.SetActive(false);
            no_Receiv.SetActive(true);
        }
        else
        {
            ok_Receiv.SetActive(true);
            no_Receiv.SetActive(false);
        }
        UIManager.instance.CloseLoading();
    }
    void _Receive(bool receive)
    {
        UIManager.instance.CloseLoading();
        ok_Receiv.SetActive(false);
        no_Receiv.SetActive(true);
        // A refused claim gives nothing: no reward, no effect, and the panel stays.
        if (!receive)
        {
            return;
        }
        UIManager.instance.Resources.Collect();
        // The effect shows for 0.8 s, and then the whole panel hides.
        StartCoroutine(wait(0.8f));
    }

    IEnumerator wait(float time)
    {
        texiao.SetActive(true);
        yield return new WaitForSeconds(time);
        texiao.SetActive(false);
        Receive.SetActive(false);
    }
}
