/*
 * Adds a part from the my-ball list to the avatar: it takes the parent item's PartID.UseID as an
 * index into partNames, then rebuilds that list.
 */
using UnityEngine;

public class UseBall : MonoBehaviour
{
    public void OnClick_UseBall()
    {
        SoundsManager.instance.Built_PlayBuilt();
        var gameAvatarSystem = ShopLoad.instance.gameAva;
        string[] partNames = GameUserData.instance.partNames;
        var usedId = transform.parent.GetComponent<PartID>().UseID;
        gameAvatarSystem.AddPart(partNames[usedId]);
        ShopLoad.instance.OnClick_MyBall();
        transform.parent.GetChild(5).gameObject.SetActive(true);
    }
}
