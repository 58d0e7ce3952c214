using UnityEngine;

/// <summary>
/// 产品类型ID
/// </summary>
public class TypeID : MonoBehaviour {
    /// <summary>
    /// 类型(包括无,每日充值,每日单笔充值)
    /// </summary>
    public GameUserData.GoodType type;
    /// <summary>
    /// 判断是限时礼包还是预告，1为限时  0为预告
    /// </summary>
    public int news;
    /// <summary>
    /// 该物品所需的金钱数
    /// </summary>
    public int cost;
    /// <summary>
    /// 该物品的已购买个数
    /// </summary>
    public int count;
    /// <summary>
    /// 该物品购买的全部个数
    /// </summary>
    public int capacity;
    /// <summary>
    /// 礼包倒计时
    /// </summary>
    public string time;
}
