/*
 * Shop item data that ShopBuy and SaleBuy read from a buy button's parent.
 */
using UnityEngine;

public class PartID : MonoBehaviour
{
    public enum ShopType { Ball,highBall, MyBall };
    public int BuyID;
    public int UseID;
    public float Value;

    public ShopType shopType;
}
