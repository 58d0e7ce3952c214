/*
 * Drives the activity page, which has a home tab and four other tabs. Each tab is marked by the
 * first child of a button under Button. Each click hides every marker and shows one, swaps between
 * FirstPanel and OtherPanel, and hides every Info text before showing the tab's own. The three pay
 * tabs also write the player's paid amount to PayText and pass it to UIManager; the preview tab
 * asks UIManager for news instead.
 */
using UnityEngine;
using UnityEngine.UI;
public class ActivityControl : MonoBehaviour {

    /// <summary>
    /// 活动页面的控制器
    /// </summary>
    
    #region private valiables
    
    [SerializeField]
    private GameObject FirstPanel;         //活动首页
    [SerializeField]
    private GameObject OtherPanel;          //活动其他页
    [SerializeField]
    private Transform Info;         //活动文本介绍
    [SerializeField]
    private Transform Button;       //按钮组
    [SerializeField]
    private Transform Panel;        //介绍
    [SerializeField]
    private Text PayText;           //活动充值Text
    #endregion
    #region Unity function
    private void Start()
    {
        Instance = this;
        isFirst = false;
        isAudio = false;
        // isAudio is false here, so this opening call makes no sound; the call turns isAudio on
        // for later clicks.
        OnClick_First();
    }
    #endregion
    #region public function
    /// <summary>
    /// 监听点击首页页面
    /// </summary>
    public void OnClick_First()
    {
        if(isAudio == true)
        {
            SoundsManager.instance.Built_PlayBuilt();
        }
        // With no Button group nothing changes, and both flags keep their values.
        if(Button != null)
        {
            for (int i = 0; i < Button.childCount; i++)
            {
                Button.GetChild(i).GetChild(0).gameObject.SetActive(false);
            }
            // Child 0 is the home tab; the other handlers mark children 1 to 4 through Refresh.
            Button.GetChild(0).GetChild(0).gameObject.SetActive(true);
            for (int i = 0; i < Info.childCount; i++)
            {
                Info.GetChild(i).gameObject.SetActive(false);
            }
            FirstPanel.SetActive(true);
            OtherPanel.SetActive(false);
            // Every Info child is hidden above; the home page shows its own, the first.
            Info.GetChild(0).gameObject.SetActive(true);
            isFirst = true;
            isAudio = true;
        }
        else{
            return;
        }
    }
    /// <summary>
    /// 监听点击每日充值活动
    /// </summary>
    public void OnClick_Everyday()
    {
        Refresh(1);
        // The stored amount is divided by 100 for display, so 2500 shows as 25.
        PayText.text = "今日已充值：" + (GameUserData.instance.costPerDay / 100);
        UIManager.instance.ReadType(GameUserData.GoodType.CostPerDay,GameUserData.instance.costPerDay);
        OpenOther(false);
        // This must follow OpenOther, which hides every Info child; Info children 1 to 3 belong to
        // the three pay tabs.
        Info.GetChild(1).gameObject.SetActive(true);
    }
    /// <summary>
    /// 监听点击每日单笔充值活动
    /// </summary>
    public void OnClick_Single()
    {
        Refresh(2);
        PayText.text = "今日单笔充值：" + (GameUserData.instance.costMaxPerDay / 100);
        UIManager.instance.ReadType(GameUserData.GoodType.CostMaxPerDay, GameUserData.instance.costMaxPerDay);
        OpenOther(false);
        Info.GetChild(2).gameObject.SetActive(true);
    }
    /// <summary>
    /// 监听点击累计充值活动
    /// </summary>
    public void OnClick_Accumulate()
    {
        Refresh(3);
        PayText.text = "累计充值：" + (GameUserData.instance.cost / 100);
        UIManager.instance.ReadType(GameUserData.GoodType.Cost, GameUserData.instance.cost);
        OpenOther(false);
        Info.GetChild(3).gameObject.SetActive(true);
    }
    /// <summary>
    /// 监听点击预告按钮
    /// </summary>
    public void OnClick_Preview()
    {
        // The preview tab turns on no Info child, so OtherPanel shows without a text.
        Refresh(4);
        UIManager.instance.ReadNews();
        OpenOther(false);
    }
    #endregion
    #region private function
    /// <summary>
    /// 刷新Button
    /// </summary>
    /// <param name="id">Button'id'</param>
    private void Refresh(int id)
    {
        // Unlike OnClick_First, this plays the sound whatever isAudio is.
        SoundsManager.instance.Built_PlayBuilt();
        for (int i = 0; i < Button.childCount; i++)
        {
            Button.GetChild(i).GetChild(0).gameObject.SetActive(false);
        }
        // id must be below Button.childCount, or GetChild throws.
        Button.GetChild(id).GetChild(0).gameObject.SetActive(true);
    }
    /// <summary>
    /// 打开隐藏不同的页
    /// </summary>
    /// <param name="showFirst">FirstPanel:OtherPanel</param>
    private void OpenOther(bool showFirst)
    {
        // Shows OtherPanel when showFirst is false and FirstPanel when it is true, then clears
        // every Info text so the caller can show one.
        OtherPanel.SetActive(!showFirst);
        FirstPanel.SetActive(showFirst);
        for (int i = 0; i < Info.childCount; i++)
        {
            Info.GetChild(i).gameObject.SetActive(false);
        }
    }
    #endregion
    #region  public valiables
    /// <summary>
    /// 静态对象
    /// </summary>
    public static ActivityControl Instance;
    /// <summary>
    /// 是否为第一个状态
    /// </summary>
    public static bool isFirst;
    /// <summary>
    /// 是否可以播放音效
    /// </summary>
    public static bool isAudio;
    #endregion
}
