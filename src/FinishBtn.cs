/*
 * Submits task targetId through a GameUserData coroutine; in its callback, collects resources if
 * one is assigned and hides this object's child 1.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FinishBtn : MonoBehaviour
{
    public GameResources resources;
    public int targetId;
    public void OnClick_Finish()
    {
        StartCoroutine(GameUserData.instance.SubmitTask(targetId, () =>
        {
            if (resources != null)
            {
                resources.Collect();
            }
            transform.GetChild(1).gameObject.SetActive(false);
        }));
    }
}
