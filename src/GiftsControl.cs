/*
 * Switches between four gift packs. Each button plays the click sound, sets UIManager.giftsNum,
 * opens the gifts panel through UIManager, then shows the pack's image under ImageGroup.
 */
using UnityEngine;

public class GiftsControl : MonoBehaviour {
    #region  private valiables
    [SerializeField]
    private Transform ImageGroup;
    public static GiftsControl instance;
    #endregion
    #region Unity function
    private void Start()
    {
        instance = this;
    }
    #endregion
    #region  public function
    public void OnClick_xianshi()
    {
        SoundsManager.instance.Built_PlayBuilt();
        UIManager.giftsNum = 17;
        UIManager.instance.OnClick_GiftsPanel();
        // GiftsTime is set only after OnClick_GiftsPanel has run.
        ReadGroup(0);
    }
    public void OnClick_xinshou()
    {
        SoundsManager.instance.Built_PlayBuilt();
        UIManager.giftsNum = 18;
        UIManager.instance.OnClick_GiftsPanel();
        ReadGroup(1);
    }
    public void OnClick_shizhuang()
    {
        SoundsManager.instance.Built_PlayBuilt();
        UIManager.giftsNum = 19;
        UIManager.instance.OnClick_GiftsPanel();
        ReadGroup(2);
    }
    public void OnClick_chaozhi()
    {
        SoundsManager.instance.Built_PlayBuilt();
        UIManager.giftsNum = 20;
        UIManager.instance.OnClick_GiftsPanel();
        ReadGroup(3);
    }
    #endregion
    #region private function
    /// <summary>
    /// 读取礼包非活动期
    /// </summary>
    private void ReadGroup(int Num)
    {
        // Hides every image, shows child Num and copies that child's TypeID.time into
        // UIManager.GiftsTime, so the child must carry a TypeID. Num runs from 0 to 3 in button
        // order.
        for (int i = 0; i < ImageGroup.childCount; i++)
        {
            ImageGroup.GetChild(i).gameObject.SetActive(false);
        }
        ImageGroup.GetChild(Num).gameObject.SetActive(true);
        UIManager.GiftsTime = ImageGroup.GetChild(Num).GetComponent<TypeID>().time;
    }
    #endregion
}
