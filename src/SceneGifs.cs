/*
 * Shows one gift bundle per scene, rotating through good IDs 33 to 38 across scenes by way of the
 * static SceneGiftsNUM.Gifts_NUM. Awake loads the mall database from the malldata asset bundle.
 * Start reads the rotation index and requests the goods list. The callback maps index 0 to 5 onto
 * IDs 33 to 38, and Gifts_NUM fills the bundle image, pay ID and counts, skipping sold-out bundles
 * by recursion. Closing the panel unloads unused assets and quits the level 3.5 seconds later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;


public class SceneGifs : MonoBehaviour
{
    [SerializeField]
    private GameObject GiftsPanel;
    [SerializeField]
    private Transform GiftsGroup;
    /// <summary>
    /// Rotation index copied from SceneGiftsNUM.Gifts_NUM. Any value outside 0 to 5 leaves the
    /// bundle unset.
    /// </summary>
    private int Num;

    private AssetBundle assetBundle;
    private GameMallDatabase database;

    /// <summary>
    /// Number of bundles tried in this scene.
    /// </summary>
    private int count;
    private void Awake()
    {
        assetBundle = AssetManager.Load("malldata");
        database = assetBundle == null ? null : assetBundle.LoadAsset<GameMallDatabase>("GameMallDatabase");
    }
    // Use this for initialization
    void Start()
    {
        Num = SceneGiftsNUM.Gifts_NUM;
        GameUserData.instance.StartCoroutine(GameUserData.instance.GetGoods(Gifts_OnComplete));
    }

    private void Gifts_OnComplete(GameUserData.Good[] goods)
    {
        switch (Num)
        {
            case 0:
                Gifts_NUM(33, goods);
                break;
            case 1:
                Gifts_NUM(34, goods);
                break;
            case 2:
                Gifts_NUM(35, goods);
                break;
            case 3:
                Gifts_NUM(36, goods);
                break;
            case 4:
                Gifts_NUM(37, goods);
                break;
            case 5:
                Gifts_NUM(38, goods);
                break;
            default:
                break;
        }

    }

    

    /// <summary>
    /// Shows good ID Num and advances the shared index. A bundle with no capacity moves on to the
    /// next ID, and once the index passes 5 it wraps to 0 and restarts at ID 33. Example: index 5
    /// shows ID 38; if it is sold out, the index becomes 6, wraps to 0, and ID 33 is tried next.
    /// goods is indexed directly by good ID, so it needs at least 39 entries.
    /// </summary>
    private void Gifts_NUM(int Num, GameUserData.Good[] goods)
    {
        count++;
        TypeID typeID = GiftsGroup.GetComponent<TypeID>();
        var sprite = assetBundle.LoadAsset<Sprite>(database.goods[Num].imageName);
        GiftsGroup.GetComponent<Image>().sprite = sprite;
        //ID
        GiftsGroup.GetComponent<SceneGiftsPay>().payID = Num;
        // 购买数量，礼包个数 

        typeID.count = goods[Num].count;
        typeID.capacity = goods[Num].capacity;
        SceneGiftsNUM.Gifts_NUM++;
        this.Num = SceneGiftsNUM.Gifts_NUM;
        // The count limit allows at most seven tries, so a full loop of sold-out bundles ends
        // instead of recursing forever.
        if (typeID.capacity <= 0 && count < 7)
        {
            SceneGiftsNUM.isOver = false;
            Num++;
            if (this.Num <= 5)
            {
                Gifts_NUM(Num, goods);
            }
            else
            {
                SceneGiftsNUM.Gifts_NUM = 0;
                this.Num = SceneGiftsNUM.Gifts_NUM;
                // After wrapping, the rotation goes on at the first good ID.
                Gifts_NUM(33, goods);
            }
        }
        else
        {
            // Not over when the count limit stopped the search on a sold-out bundle.
            SceneGiftsNUM.isOver = typeID.capacity > 0;
            // After the last bundle the next scene starts again at the first.
            if (SceneGiftsNUM.Gifts_NUM > 5)
            {
                SceneGiftsNUM.Gifts_NUM = 0;
            }
        }
    }

    public void OnClick_OpenGiftsPanel()
    {
        GiftsPanel.SetActive(true);
    }
    /// <summary>
    /// Called by SceneGiftsPay after a successful payment. The level quits after a 3.5 second
    /// delay.
    /// </summary>
    public void OnClick_CloseGiftsPanel()
    {
        Resources.UnloadUnusedAssets();
        StartCoroutine(Wait());

    }

    private IEnumerator Wait()
    {
        yield return new WaitForSeconds(3.5f);
        GameLevel.instance.Quit();
    }
}
