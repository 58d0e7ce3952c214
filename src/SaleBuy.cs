/*
 * Buys the sale item whose price and currency are stored on the parent's PartID by SaleControl.
 * The click shows the loading view and compares the price with money for Ball items or with gold
 * otherwise. If the balance is too low, it hands off to LobbyTop. Otherwise
 * GameUserData.BuyProduct runs with a callback. Both callbacks hide the loading view and write a
 * result message into the tips panel. On success they also refresh lobby resources and close the
 * sale panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class SaleBuy : MonoBehaviour
{
    [SerializeField]
    private GameObject SaleGiftsPanel;
    [SerializeField]
    private GameObject TipsPanel;
    [SerializeField]
    private GameObject Loading;

    private void Buy(bool success)
    {
        Loading.SetActive(false);
        if (success == true)
        {
            GameClientLobby.instance.resources.Collect();
            TipsPanel.SetActive(true);
            // The message text sits on the tips panel's first grandchild.
            TipsPanel.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = "购买成功";
            SaleGiftsPanel.SetActive(false);
        }
        else {
            TipsPanel.SetActive(true);
            TipsPanel.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = "购买失败";
        }
    }

    /// <summary>
    /// Gold-path callback. It handles the result the same way as Buy.
    /// </summary>
    private void Buy_high(bool success)
    {
        Loading.SetActive(false);
        if (success)
        {
            GameClientLobby.instance.resources.Collect();
            TipsPanel.SetActive(true);
            TipsPanel.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = "购买成功";
            SaleGiftsPanel.SetActive(false);
        }
        else {
            TipsPanel.SetActive(true);
            TipsPanel.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = "购买失败";
        }

    }

    public void OnClick_BuyBall()
    {
        float price = transform.parent.GetComponent<PartID>().Value;
        PartID.ShopType shopType = transform.parent.GetComponent<PartID>().shopType;
        Loading.SetActive(true);

        if (shopType == PartID.ShopType.Ball)
        {
            BuyBall(price, GameUserData.instance.money, Buy);
        }
        else
        {
            BuyBall(price, GameUserData.instance.gold, Buy_high);
        }
    }




    /// <summary>
    /// The price is a float compared with an int balance. For example, a discounted price of 899.5
    /// needs a balance of at least 900.
    /// </summary>
    private void BuyBall(float value, int user_value, System.Action<bool> buy)
    {
        if (user_value < value)
        {
            LobbyTop.instance.OnClick_TestXIAOMI();
        }
        else
        {
            GameUserData.instance.StartCoroutine(GameUserData.instance.BuyProduct(buy));
        }
    }
}
