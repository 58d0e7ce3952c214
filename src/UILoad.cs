/*
 * Shows Loading while GameUserData checks the turntable, then opens the turntable when the check
 * reports a cost of zero or less.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class UILoad : MonoBehaviour
{
    #region private valiables
    /// <summary>
    /// loading
    /// </summary>
    [SerializeField]
    private GameObject Loading;
    #endregion
    public static List<GameUserData.Part> moneyList = new List<GameUserData.Part>();
    public static List<GameUserData.Part> goldList = new List<GameUserData.Part>();
    #region Unity function
    private void Awake()
    {
        Loading.SetActive(true);
        StartCoroutine(GameUserData.instance.CheckTurntable((cost) =>
        {
            // A cost of zero or less marks today's free spin; that cost is stored in
            // TurintableControl.cost_gold before the turntable opens.
            if (cost <= 0)
            {
                Turntable.isDay = true;
                TurintableControl.isFirst = true;
                TurintableControl.cost_gold = cost;
                UIManager.instance.OnClick_TrunTable();
            }
            else
            {
                Turntable.isDay = false;
            }
            // Loading is hidden on both paths.
            Loading.SetActive(false);
        }));
    }
    #endregion
}
