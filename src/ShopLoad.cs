/*
 * Builds the shop list by instantiating one ShopItem per part, then shows or hides items by their
 * PartID.shopType instead of rebuilding on each tab switch. Start shows the loading overlay,
 * resets the tab highlights to tab 0 and starts the GameUserData item request. Its callback,
 * LoadEquipList, replaces all items, tags each as Ball or highBall, opens the Ball tab and closes
 * the overlay. The my-ball tab works differently: RefreshMayBall destroys and recreates the MyBall
 * items from the player's used and owned part names each time. The static instance lets UseBall
 * reach gameAva and reopen that tab.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShopLoad : MonoBehaviour
{
    [SerializeField] private GameObject ShopItem;
    [SerializeField] private Transform ShopGroup;
    [SerializeField] private Transform Button;
    [SerializeField] private GameObject List;
    [SerializeField] private Slider slider;

    public GameAvatarSystem gameAva;

    /// <summary>
    /// Assigned in Start, so it stays null until this component's Start has run.
    /// </summary>
    public static ShopLoad instance;


    #region Function
    private void Start()
    {
        instance = this;
        UIManager.instance.OpenLoading();

        //清空按钮状态
        for (int i = 0; i < Button.childCount; i++)
        {
            Button.GetChild(i).GetChild(0).gameObject.SetActive(false);
        }
        Button.GetChild(0).GetChild(0).gameObject.SetActive(true);
        // LoadEquipList runs only when the coroutine delivers its result, so the loading overlay
        // stays up until then.
        StartCoroutine(GameUserData.instance.GetItems(LoadEquipList));
    }

    private void LoadEquipList(GameUserData.Part[] part)
    {
        //先摧毁所有的ShopItem

        for (int i = 0; i < ShopGroup.childCount; i++)
        {
            // Destroy is deferred to the end of the frame, so ShopGroup.childCount and the child
            // indexes stay stable while this loop runs.
            Destroy(ShopGroup.GetChild(i).gameObject);
        }

        var gameAvatarDatabase = GameAvatarSystem.database;
        var database = GameServerData.instance.database;
        //实例化所有的ShopItem
        for (int i = 0; i < part.Length; i++)
        {
            GameAvatarDatabase.Part avatarPart;
            // A part missing from the local avatar database is left out of the list.
            if (!gameAvatarDatabase.parts.TryGetValue(part[i].name, out avatarPart))
            {
                continue;
            }

            // SetParent keeps world scale by default, so localScale is reset right after it to
            // keep items at prefab size whatever ShopGroup's scale is.
            var items1 = Instantiate(ShopItem).transform;
            PartID AddItem = items1.GetComponent<PartID>();
            items1.SetParent(ShopGroup);
            items1.localScale = new Vector2(1, 1);
            items1.GetChild(0).GetComponent<Image>().sprite = avatarPart.sprite;
            items1.GetChild(0).GetChild(0).GetComponent<Text>().text = avatarPart.name;
            // BuyID is the index in the server array, skipped parts counted, so it points back to
            // the same entry in that array.
            AddItem.BuyID = i;
            // The money price takes precedence: any part with money above 0 goes under the Ball
            // tab, and every other part becomes highBall and shows its gold price. Example: money
            // 0 and gold 50 give a highBall item priced 50.
            if (part[i].money > 0)
            {
                items1.GetComponent<PartID>().shopType = PartID.ShopType.Ball;
                items1.GetChild(1).GetComponent<Text>().text = part[i].money + string.Empty;
                items1.GetChild(1).GetChild(0).gameObject.SetActive(true);
                items1.GetChild(1).GetChild(1).gameObject.SetActive(false);
                AddItem.Value = part[i].money;
            }   //钞票Type
            else
            {
                items1.GetComponent<PartID>().shopType = PartID.ShopType.highBall;
                items1.GetChild(1).GetComponent<Text>().text = part[i].gold + string.Empty;
                items1.GetChild(1).GetChild(0).gameObject.SetActive(false);
                items1.GetChild(1).GetChild(1).gameObject.SetActive(true);
                AddItem.Value = part[i].gold;
            }
            // The stat line is built as in the other lists: one label, value and spacing per stat
            // above zero, with null segments adding nothing.
            if (database.parts.TryGetValue(part[i].name, out GameDatabase.Part stats))
            {
                var accuracy = (GameServerData.instance.database.parts[part[i].name].accuracy) > 0 ?
                    ("精准度: +" + stats.accuracy + "  ") : null;
                var catchRate = (stats.catchRate) > 0 ? ("抢断: +" + stats.catchRate + "  ") : null;
                var energy = (stats.energy) > 0 ? ("能量值: +" + stats.energy + "  ") : null;
                var holdRate = (stats.holdRate) > 0 ? ("护球: +" + stats.holdRate + "  ") : null;
                var jumpTime = (stats.jumpTime) > 0 ? ("封盖: +" + stats.jumpTime + "    ") : null;
                var luck = (stats.luck) > 0 ? ("幸运值: +" + stats.luck + "  ") : null;
                var shootTime = (stats.shootTime) > 0 ? ("滞空: +" + stats.shootTime + "  ") : null;
                var speed = (stats.speed) > 0 ? ("出手速度: +" + stats.speed + "    ") : null;
                items1.GetChild(2).GetComponent<Text>().text = (
                    accuracy + catchRate + energy + holdRate + jumpTime + luck + shootTime + speed);
            }
            else
            {
                items1.GetChild(2).GetComponent<Text>().text = " ";
            }

        }
        // Opens the Ball tab once the list is rebuilt, so a fresh load always lands on the money
        // items.
        OnClick_Ball();
        UIManager.instance.CloseLoading();
    }
    //点击钞票按钮
    public void OnClick_Ball()
    {
        // The slider is shown for every list tab and hidden only by the backpack tab.
        slider.gameObject.SetActive(true);
        List.SetActive(true);
        RefreshBtn(0);
        RefreshPanel(PartID.ShopType.Ball);
    }
    //点击黄金按钮
    public void OnClick_HighBall()
    {
        slider.gameObject.SetActive(true);
        List.SetActive(true);
        RefreshBtn(1);
        RefreshPanel(PartID.ShopType.highBall);
    }
    //点击我的球
    public void OnClick_MyBall()
    {
        // RefreshPanel runs before RefreshMayBall, so it hides the Ball and highBall items; the
        // MyBall items created afterwards are not passed through its filter.
        slider.gameObject.SetActive(true);
        List.SetActive(true);
        RefreshBtn(2);
        RefreshPanel(PartID.ShopType.MyBall);
        RefreshMayBall();
    }



    //点击背包按钮
    public void OnClick_Backage()
    {
        slider.gameObject.SetActive(false);
        List.SetActive(false);
        RefreshBtn(3);
    }
    //刷新Btn
    private void RefreshBtn(int index)
    {
        for (int i = 0; i < Button.childCount; i++)
        {
            Button.GetChild(i).GetChild(0).gameObject.SetActive(false);
        }
        Button.GetChild(index).GetChild(0).gameObject.SetActive(true);
    }
    //选择刷新
    public void RefreshPanel(PartID.ShopType type)
    {
        // Hides every item, then shows again only those whose shopType matches, also enabling
        // their child 3.
        for (int i = 0; i < ShopGroup.childCount; i++)
        {
            ShopGroup.GetChild(i).gameObject.SetActive(false);
            // Every child must carry a PartID, because each one's shopType is read here.
            var shoptype = ShopGroup.GetChild(i).GetComponent<PartID>();
            if (shoptype.shopType == type)
            {
                ShopGroup.GetChild(i).gameObject.SetActive(true);
                ShopGroup.GetChild(i).GetChild(3).gameObject.SetActive(true);
            }
        }
    }
    //刷新MyBall
    public void RefreshMayBall()
    {
        // Removes the previous MyBall items first; because Destroy is deferred, they remain
        // children of ShopGroup until the frame ends.
        DestroyItem();
        string[] partNames = GameUserData.instance.partNames;
        string[] usedPartNames = GameUserData.instance.usedPartNames;
        var database = GameAvatarSystem.database;
        var serverDatabase = GameServerData.instance.database;
        GameDatabase.Part stats;
        // usedId advances on every pass, skipped names included, so each item's UseID is its index
        // in usedPartNames.
        var usedId = 0;
        for (int i = 0; i < usedPartNames.Length; i++)
        {
            if (database.parts.TryGetValue(usedPartNames[i], out GameAvatarDatabase.Part avatarPart)
                && string.IsNullOrEmpty(avatarPart.group))
            {
                var item = Instantiate(ShopItem).transform;
                item.SetParent(ShopGroup);
                item.localScale = new Vector2(1, 1);
                item.GetComponent<PartID>().shopType = PartID.ShopType.MyBall;
                item.GetChild(1).gameObject.SetActive(false);
                item.GetChild(0).GetComponent<Image>().sprite = avatarPart.sprite;
                item.GetChild(0).GetChild(0).GetComponent<Text>().text = avatarPart.name;
                // Used entries show child 5 and hide child 4; the unused loop below does the
                // reverse.
                item.GetChild(3).gameObject.SetActive(false);
                item.GetChild(4).gameObject.SetActive(false);
                item.GetChild(5).gameObject.SetActive(true);
                item.GetComponent<PartID>().UseID = usedId;
                if (serverDatabase.parts.TryGetValue(usedPartNames[i], out stats))
                {
                    var accuracy = (GameServerData.instance.database.parts[usedPartNames[i]].accuracy) > 0 ?
                    ("精准度: +" + stats.accuracy + "  ") : null;
                    var catchRate = (stats.catchRate) > 0 ? ("抢断: +" + stats.catchRate + "  ") : null;
                    var energy = (stats.energy) > 0 ? ("能量值: +" + stats.energy + "  ") : null;
                    var holdRate = (stats.holdRate) > 0 ? ("护球: +" + stats.holdRate + "  ") : null;
                    var jumpTime = (stats.jumpTime) > 0 ? ("封盖: +" + stats.jumpTime + "    ") : null;
                    var luck = (stats.luck) > 0 ? ("幸运值: +" + stats.luck + "  ") : null;
                    var shootTime = (stats.shootTime) > 0 ? ("滞空: +" + stats.shootTime + "  ") : null;
                    var speed = (stats.speed) > 0 ? ("出手速度: +" + stats.speed + "    ") : null;
                    item.GetChild(2).GetComponent<Text>().text = (accuracy + catchRate + energy + holdRate +
                        jumpTime + luck + shootTime + speed);
                }
                else
                {
                    item.GetChild(2).GetComponent<Text>().text = " ";
                }

            }
            usedId++;
        }

        // noUsedId likewise counts every position, so UseID here is the index in partNames, not a
        // count of created items.
        var noUsedId = 0;
        for (int i = 0; i < partNames.Length; i++)
        {
            if (database.parts.TryGetValue(partNames[i], out GameAvatarDatabase.Part avatarPart)
                && string.IsNullOrEmpty(avatarPart.group) && Array.IndexOf(usedPartNames, partNames[i]) == -1)
            {
                var unusedItem = Instantiate(ShopItem).transform;

                unusedItem.SetParent(ShopGroup);
                unusedItem.localScale = new Vector2(1, 1);
                unusedItem.GetComponent<PartID>().shopType = PartID.ShopType.MyBall;
                unusedItem.GetChild(1).gameObject.SetActive(false);
                unusedItem.GetChild(0).GetComponent<Image>().sprite = avatarPart.sprite;
                unusedItem.GetChild(0).GetChild(0).GetComponent<Text>().text = avatarPart.name;
                unusedItem.GetChild(3).gameObject.SetActive(false);
                unusedItem.GetChild(4).gameObject.SetActive(true);
                unusedItem.GetChild(5).gameObject.SetActive(false);
                unusedItem.GetComponent<PartID>().UseID = noUsedId;
                if (serverDatabase.parts.TryGetValue(partNames[i], out stats))
                {
                    var accuracy = (GameServerData.instance.database.parts[partNames[i]].accuracy) > 0 ?
                    ("精准度: +" + stats.accuracy + "  ") : null;
                    var catchRate = (stats.catchRate) > 0 ? ("抢断: +" + stats.catchRate + "  ") : null;
                    var energy = (stats.energy) > 0 ? ("能量值: +" + stats.energy + "  ") : null;
                    var holdRate = (stats.holdRate) > 0 ? ("护球: +" + stats.holdRate + "  ") : null;
                    var jumpTime = (stats.jumpTime) > 0 ? ("封盖: +" + stats.jumpTime + "    ") : null;
                    var luck = (stats.luck) > 0 ? ("幸运值: +" + stats.luck + "  ") : null;
                    var shootTime = (stats.shootTime) > 0 ? ("滞空: +" + stats.shootTime + "  ") : null;
                    var speed = (stats.speed) > 0 ? ("出手速度: +" + stats.speed + "    ") : null;
                    unusedItem.GetChild(2).GetComponent<Text>().text = (accuracy + catchRate + energy + holdRate +
                        jumpTime + luck + shootTime + speed);
                }
                else
                {
                    unusedItem.GetChild(2).GetComponent<Text>().text = " ";
                }

            }
            noUsedId++;
        }


    }
    //刷新购买
    public void RefreshBuy()
    {
        // Applies to every child whatever its shopType, hidden ones included.
        for (int i = 0; i < ShopGroup.childCount; i++)
        {
            ShopGroup.GetChild(i).GetChild(4).gameObject.SetActive(true);
            ShopGroup.GetChild(i).GetChild(5).gameObject.SetActive(false);
        }
    }
    //摧毁所有MyBallItem
    public void DestroyItem()
    {
        // Only MyBall items are removed; the Ball and highBall items built by LoadEquipList
        // persist across tab switches.
        for (int i = 0; i < ShopGroup.childCount; i++)
        {
            var item = ShopGroup.GetChild(i).GetComponent<PartID>().shopType;
            if (item == PartID.ShopType.MyBall)
            {
                Destroy(ShopGroup.GetChild(i).gameObject);
            }
        }
    }
    #endregion
}
