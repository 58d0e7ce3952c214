/*
 * Buys the product with this payID. The click plays a sound, shows the loading view and starts
 * GameUserData.PayGood. The result hides the loading view, and on success it refreshes UIManager's
 * resources. MoneryOrGold decides which PayControl tab shows this button.
 */
using UnityEngine;

public class Pay : MonoBehaviour
{
    [SerializeField]
    private GameObject Loading;
    public int payID;
    public int MoneryOrGold;

    public void Pay_btn()
    {
        SoundsManager.instance.Built_PlayBuilt();
        Loading.SetActive(true);
        StartCoroutine(GameUserData.instance.PayGood(payID, _onComplete));
    }

    private void _onComplete(bool success)
    {
        Loading.SetActive(false);
        if (success == true)
        {
            UIManager.instance.Resources.Collect();
        }
        else {
            return;
        }
    }
}
