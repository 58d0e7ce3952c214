/*
 * Handles the shop side of bag packages: buying a low, medium or high tier bag and showing an
 * owned one for opening. A buy click shows the loading view and checks the balance against a fixed
 * price: money for the low bag, gold for the other two. Too little opens the pay screen; otherwise
 * GameUserData.GetPackage starts with the callback for that tier. On success the callback opens
 * the bag view, shows that tier and refreshes resources, and every callback closes the loading
 * view. Showing a bag passes its count and tier to OpengBagControl through static fields, which
 * that class reads when the player taps.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class OpenBag : MonoBehaviour
{
    [SerializeField]
    private GameObject open;
    [SerializeField]
    private Transform PackagePos;
    [SerializeField]
    private GameObject lowPackage;
    [SerializeField]
    private GameObject mediumPackage;
    [SerializeField]
    private GameObject highPackage;
    [SerializeField]
    private GameObject TipsPanel;

    public GameResources resources;

    // Bag Type;
    public enum bagType { green, whirt, gold }
    /// <summary>
    /// Read by OpengBagControl.CheckTap to choose which package tier to open. It is set only when
    /// the shown bag count is zero or more.
    /// </summary>
    public static bagType Type;
    private GameUserData.PackageType Bag_Type;
    /// <summary>
    /// Prices checked before a purchase. The checks use a strict less-than, so a balance of exactly
    /// 9000 money or 6 gold is enough.
    /// </summary>
    private int Monery_Low = 9000;
    private int Gold_Medium = 6;
    private int Gold_High = 18;

    // Show Bag
    public void OnClick_GreenBag()
    {
        refresh();
        RefreshPos(lowPackage, GameUserData.instance.lowPackage,bagType.green);
    }
    public void OnClick_WhirtBag()
    {
        refresh();
        RefreshPos(mediumPackage, GameUserData.instance.mediumPackage, bagType.whirt);
    }
    public void OnClick_GoldBag()
    {
        refresh();
        RefreshPos(highPackage, GameUserData.instance.highPackage, bagType.gold);
    }

    /// <summary>
    /// Hides all three bag models so that only the one chosen next is visible.
    /// </summary>
    private void refresh()
    {
        lowPackage.SetActive(false);
        mediumPackage.SetActive(false);
        highPackage.SetActive(false);
    }

    /// <summary>
    /// Always stores Num in OpengBagControl.bagNumber, including negative values, which that class
    /// treats as a cue to exit. Only when Num is zero or more does it set the tier, show the open
    /// view, move the model under PackagePos and disable this component.
    /// </summary>
    private void RefreshPos(GameObject package, int Num, bagType bagtype)
    {
        OpengBagControl.bagNumber = Num;

        if (Num >= 0)
        {
            Type = bagtype;
            open.SetActive(true);
            package.transform.SetParent(PackagePos);
            package.SetActive(true);
            this.enabled = false;
        } else {
            return;
        }
    }

    // 购买低级背包
    public void OnClick_BuyLowBag()
    {
        Bag_Type = GameUserData.PackageType.Low;
        UIManager.instance.OpenLoading();

        if (GameUserData.instance.money < Monery_Low)
        {
            UIManager.instance.OnClick_Pay();
        } else {
            StartCoroutine(GameUserData.instance.GetPackage(Bag_Type, BuyBag));
        }
    }

    public void OnClick_BuyMedium()
    {
        Bag_Type = GameUserData.PackageType.Medium;
        UIManager.instance.OpenLoading();

        if (GameUserData.instance.gold < Gold_Medium)
        {
            UIManager.instance.OnClick_Pay();
        } else {
            StartCoroutine(GameUserData.instance.GetPackage(Bag_Type, BuyMediumBag));
        }

    }


    public void OnClick_BuyHigh()
    {
        Bag_Type = GameUserData.PackageType.High;
        UIManager.instance.OpenLoading();
        if (GameUserData.instance.gold < Gold_High)
        {
            UIManager.instance.OnClick_Pay();
        }
        else {
            StartCoroutine(GameUserData.instance.GetPackage(Bag_Type, BuyHighBag));
        }
    }

    /// <summary>
    /// Callback for a low bag purchase. On success it opens the bag view and shows the low bag with
    /// the count GameUserData holds at that moment. On failure it shows the tips panel. The loading
    /// view closes in both cases.
    /// </summary>
    private void BuyBag(Boolean success)
    {

        if (success)
        {
            UIManager.instance.OnClick_Backage();
            OnClick_GreenBag();
            resources.Collect();
        }
        else
        {
            TipsPanel.SetActive(true);
        }

        UIManager.instance.CloseLoading();
    }

    /// <summary>
    /// Same flow as BuyBag, for the medium tier.
    /// </summary>
    private void BuyMediumBag(Boolean success)
    {
        if (success)
        {
            UIManager.instance.OnClick_Backage();
            OnClick_WhirtBag();
            resources.Collect();
        }
        else
        {
            TipsPanel.SetActive(true);
        }

        UIManager.instance.CloseLoading();
    }
    /// <summary>
    /// Same flow as BuyBag, for the high tier.
    /// </summary>
    private void BuyHighBag(Boolean success)
    {
        if (success)
        {
            UIManager.instance.OnClick_Backage();
            OnClick_GoldBag();
            resources.Collect();
        }
        else
        {
            TipsPanel.SetActive(true);
        }

        UIManager.instance.CloseLoading();
    }

    /// <summary>
    /// A non-empty partNames starts a low bag fetch on GameUserData's coroutine runner, so the
    /// fetch keeps running even if this object is deactivated. A null or empty list shows the tips
    /// panel instead.
    /// </summary>
    private void _On_Buybag(GameUserData.Item item)
    {
        Bag_Type = GameUserData.PackageType.Low;
        if (item.partNames != null && item.partNames.Length > 0)
        {
            GameUserData.instance.StartCoroutine(GameUserData.instance.GetPackage(Bag_Type, BuyBag));
        }
        else {
            TipsPanel.SetActive(true);
        }
    }

    /// <summary>
    /// Medium tier version of _On_Buybag.
    /// </summary>
    private void _On_BuyMediumbag(GameUserData.Item item)
    {
        Bag_Type = GameUserData.PackageType.Medium;
        if (item.partNames != null && item.partNames.Length > 0)
        {
            GameUserData.instance.StartCoroutine(GameUserData.instance.GetPackage(Bag_Type, BuyMediumBag));
        }
        else {
            TipsPanel.SetActive(true);
        }
    }
    /// <summary>
    /// High tier version of _On_Buybag.
    /// </summary>
    private void _On_BuyHighbag(GameUserData.Item item)
    {
        Bag_Type = GameUserData.PackageType.High;
        if (item.partNames != null && item.partNames.Length > 0)
        {
            GameUserData.instance.StartCoroutine(GameUserData.instance.GetPackage(Bag_Type, BuyHighBag));
        }
        else {
            TipsPanel.SetActive(true);
        }
    }
}
