/*
 * Buys a shop ball using the BuyID, price and currency stored on the button's parent PartID. Too
 * little money (for Ball) or gold (for any other type) opens the pay screen. Otherwise
 * GameUserData.BuyItem runs with a callback. On success the callback marks the item MyBall,
 * reloads the matching shop list through ShopLoad and refreshes resources. The loading view is
 * hidden on both outcomes.
 */
using UnityEngine;

public class ShopBuy : MonoBehaviour
{
    [SerializeField]
    private GameObject Loading;
    public void OnClick_BuyBall()
    {
        SoundsManager.instance.Built_PlayBuilt();
        int id = transform.parent.GetComponent<PartID>().BuyID;
        float price = transform.parent.GetComponent<PartID>().Value;
        PartID.ShopType shopType = transform.parent.GetComponent<PartID>().shopType;
        Loading.SetActive(true);
        if (shopType == PartID.ShopType.Ball)
        {
            BuyBall(id, price, GameUserData.instance.money, Buy);
        }
        else
        {
            BuyBall(id, price, GameUserData.instance.gold, Buy_high);
        }
    }

    public void Buy(bool success)
    {
        if (success)
        {
            // After this, the parent's type is no longer Ball, so a later click on this button
            // goes down the gold path.
            transform.parent.GetComponent<PartID>().shopType = PartID.ShopType.MyBall;
            ShopLoad.instance.OnClick_Ball();
            UIManager.instance.Resources.Collect();
        }
        else {
            Loading.SetActive(false);
            return;
        }
        Loading.SetActive(false);
    }

    public void Buy_high(bool success)
    {
        if (success)
        {
            transform.parent.GetComponent<PartID>().shopType = PartID.ShopType.MyBall;
            ShopLoad.instance.OnClick_HighBall();
            UIManager.instance.Resources.Collect();
        }
        else {
            Loading.SetActive(false);
            return;
        }
        Loading.SetActive(false);
    }

    /// <summary>
    /// The comparison is strict: a balance equal to the price buys, while 99 against a price of 100
    /// opens the pay screen.
    /// </summary>
    public void BuyBall(int id, float value, int user_value, System.Action<bool> buy)
    {
        if (user_value < value)
        {
            UIManager.instance.OnClick_Pay();
        }
        else
        {
            GameUserData.instance.StartCoroutine(GameUserData.instance.BuyItem(id, buy));
        }
    }
}
