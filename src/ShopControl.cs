/*
 * Fills a fixed pool of Grid slots with shop entries, one slot per list position, rather than
 * creating objects. Each tab handler toggles the List panel, sets the shared static Type,
 * highlights its button through RefreshBtn and then fills the slots. The money and gold tabs pass
 * a UILoad price list to RefreshGrid, while the my-ball tab fills slots from the player's owned
 * part names. RefreshGrid reads Type to pick each slot's price and currency icon, so Type must be
 * set before it runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShopControl : MonoBehaviour
{
    /// <summary>
    /// Shared across all instances; the money and gold tab handlers set it, and RefreshGrid reads
    /// it to pick the price column.
    /// </summary>
    public static BuyType Type;
    public enum BuyType
    {
        gold,money,
    }
    /// <summary>
    /// Slots are reused by index: both fill loops index Grid by list position, so there must be at
    /// least as many slots as the longest list shown.
    /// </summary>
    public List<Transform> Grid = new List<Transform>();
    public GameAvatarSystem gameAva;
    public GameResources resources;
    [SerializeField] private Transform Button;
    [SerializeField] private GameObject List;
    public static ShopControl instance;
    /// <summary>
    /// Not read by RefreshGrid, which takes each slot's stat text from the list passed in.
    /// </summary>
    public static GameUserData.Part[] name;

    private void Start()
    {
        instance = this;
        OnClick_Ball();
    }



    #region 按钮点击
    #region 钞票
    public void OnClick_Ball()
    {
        List.SetActive(true);
        Type = BuyType.money;
        RefreshBtn(0);

        RefreshGrid(UILoad.moneyList);
    }
    #endregion
    #region 黄金
    public void OnClick_HighBall()
    {
        List.SetActive(true);
        Type = BuyType.gold;
        RefreshBtn(1);
        RefreshGrid(UILoad.goldList);
    }
    #endregion
    #region 背包
    public void OnClick_Backage()
    {
        List.SetActive(false);
        RefreshBtn(3);
    }
    #endregion
    #region 我的球
    /// <summary>
    /// Slot i stays tied to owned part i, so a part unknown to the avatar database or belonging to
    /// a group leaves its slot hidden by CloseItem; UseID records i for a later lookup in
    /// partNames.
    /// </summary>
    public void OnClick_MyBall()
    {
        List.SetActive(true);
        CloseItem();
        RefreshBtn(2);
        string[] partNames = GameUserData.instance.partNames;
        var database = GameAvatarSystem.database;
        GameAvatarDatabase.Part item;
        var serverDatabase = GameServerData.instance.database;
        GameDatabase.Part stats;
        for (int i = 0; i < partNames.Length; i++)
        {
            if(database.parts.TryGetValue(partNames[i], out item) && string.IsNullOrEmpty(item.group))
            {
                Grid[i].gameObject.SetActive(true);
                item = database.parts[partNames[i]];
                Grid[i].GetChild(0).GetComponent<UnityEngine.UI.Image>().sprite = item.sprite;
                Grid[i].GetChild(0).GetChild(0).GetComponent<UnityEngine.UI.Text>().text = item.name;
                Grid[i].GetChild(2).gameObject.SetActive(false);
                Grid[i].GetChild(4).gameObject.SetActive(false);
                // Each stat above zero adds a segment of its label, the value and two spaces,
                // while the others stay null, which string concatenation treats as empty. Example:
                // accuracy 3, speed 2 and the rest 0 give only those two segments, followed by the
                // final space character.
                if (serverDatabase.parts.TryGetValue(partNames[i], out stats))
                {
                    var accuracy = (stats.accuracy) > 0 ? ("精准度: +" + stats.accuracy+ "  ") : null;
                    var catchRate = (stats.catchRate) > 0 ? ("抢断: +" + stats.catchRate+ "  ") : null;
                    var energy = (stats.energy) > 0 ? ("能量值: +" + stats.energy+ "  ") : null;
                    var holdRate = (stats.holdRate) > 0 ? ("护球: +" + stats.holdRate+ "  ") : null;
                    var jumpTime = (stats.jumpTime) > 0 ? ("封盖: +" + stats.jumpTime+ "  ") : null;
                    var luck = (stats.luck) > 0 ? ("幸运值: +" + stats.luck + "  ") : null;
                    var shootTime = (stats.shootTime) > 0 ? ("滞空: +" + stats.shootTime + "  ") : null;
                    var speed = (stats.speed) > 0 ? ("出手速度: +" + stats.speed + "  ") : null;
                    Grid[i].GetChild(1).GetComponent<UnityEngine.UI.Text>().text = (accuracy + catchRate + energy + holdRate +
                      jumpTime + luck + shootTime + speed + ' ');
                }
                else
                {
                    // A part without server stats gets a single space as its stat line.
                    Grid[i].GetChild(1).GetComponent<UnityEngine.UI.Text>().text = " ";
                }
                Grid[i].GetChild(5).gameObject.SetActive(true);
                Grid[i].GetComponent<PartID>().UseID = i;
            }
        }
    }
    #endregion

    #endregion

    #region Function

    /// <summary>
    /// Hides every slot, so entries left over from a longer previous list don't stay visible.
    /// </summary>
    private void CloseItem()
    {
        for (int i = 0; i < Grid.Count; i++)
        {
            Grid[i].gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Shows one slot per list entry, in order, after hiding all of them; PartID.Value and BuyID
    /// record the shown price and the list index.
    /// </summary>
    private void RefreshGrid(List<GameUserData.Part> part)
    {
        CloseItem();
        var database = GameAvatarSystem.database;
        for (int i = 0; i < part.Count; i++)
        {
            GameAvatarDatabase.Part avatarPart = database.parts[part[i].name];
            var serverDatabase = GameServerData.instance.database;
            Grid[i].gameObject.SetActive(true);
            Grid[i].GetChild(0).GetComponent<UnityEngine.UI.Image>().sprite = avatarPart.sprite;
            Grid[i].GetChild(0).GetChild(0).GetComponent<UnityEngine.UI.Text>().text = avatarPart.name;
            Grid[i].GetChild(2).gameObject.SetActive(true);
            if (serverDatabase.parts.TryGetValue(part[i].name, out GameDatabase.Part stats))
            {
                var accuracy = (GameServerData.instance.database.parts[part[i].name].accuracy) > 0? ("精准度: +" + stats.accuracy+ "  ") : null;
                var catchRate = (stats.catchRate) > 0 ? ("抢断: +" + stats.catchRate+ "  ") : null;
                var energy = (stats.energy) > 0? ("能量值: +" + stats.energy+ "  ") : null;
                var holdRate = (stats.holdRate) > 0? ("护球: +" + stats.holdRate+ "  ") : null;
                var jumpTime = (stats.jumpTime) > 0? ("封盖: +" + stats.jumpTime+ "    ") : null;
                var luck = (stats.luck) > 0? ("幸运值: +" + stats.luck+ "  ") : null;
                var shootTime = (stats.shootTime) > 0? ("滞空: +" + stats.shootTime+ "  ") : null;
                var speed = (stats.speed) > 0?("出手速度: +" + stats.speed+ "    ") : null; 
                Grid[i].GetChild(1).GetComponent<UnityEngine.UI.Text>().text = (accuracy + catchRate + energy + holdRate +
                    jumpTime + luck + shootTime + speed);
            }
            else
            {
                Grid[i].GetChild(1).GetComponent<UnityEngine.UI.Text>().text = " ";
            }
            // Under the money tab, a part with money 200 shows 200 with currency icon 0 and gets
            // Value 200; otherwise its gold price is shown with icon 1.
            if (Type == BuyType.money)
            {
                Grid[i].GetChild(2).GetComponent<UnityEngine.UI.Text>().text = part[i].money + string.Empty;
                Grid[i].GetChild(2).GetChild(0).gameObject.SetActive(true);
                Grid[i].GetChild(2).GetChild(1).gameObject.SetActive(false);
                Grid[i].GetComponent<PartID>().Value = part[i].money;
            }
            else
            {
                Grid[i].GetChild(2).GetComponent<UnityEngine.UI.Text>().text = part[i].gold + string.Empty;
                Grid[i].GetChild(2).GetChild(0).gameObject.SetActive(false);
                Grid[i].GetChild(2).GetChild(1).gameObject.SetActive(true);
                Grid[i].GetComponent<PartID>().Value = part[i].gold;
            }
            Grid[i].GetChild(4).gameObject.SetActive(true);
            Grid[i].GetChild(5).gameObject.SetActive(false);
            Grid[i].GetChild(6).gameObject.SetActive(false);
            Grid[i].GetComponent<PartID>().BuyID = i;
        }
    }
    //刷新Btn
    public void RefreshBtn(int index)
    {
        // Clears the highlight child of every tab button, then enables only the one at index; the
        // handlers pass 0 money, 1 gold, 2 my ball and 3 backpack.
        for (int i = 0; i < Button.childCount; i++)
        {
            Button.GetChild(i).GetChild(0).gameObject.SetActive(false);
        }
        Button.GetChild(index).GetChild(0).gameObject.SetActive(true);
    }
    //刷新购买
    public void RefreshBuy()
    {
        // Resets every slot, hidden ones included, to child 5 shown and child 6 hidden.
        for (int i = 0; i < Grid.Count; i++)
        {
            Grid[i].GetChild(5).gameObject.SetActive(true);
            Grid[i].GetChild(6).gameObject.SetActive(false);
        }
    }
    #endregion
}
