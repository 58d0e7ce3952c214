/*
 * Same pay flow as Pay. On success it refreshes GameClientLobby's resources instead of
 * UIManager's. MoneryOrGold is kept on the component for grouping.
 */
using UnityEngine;

public class PayLobby : MonoBehaviour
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

            GameClientLobby.instance.resources.Collect();
        }
        else {
            return;
        }
    }
}
