/*
 * Shows a randomly chosen loading tip in TipsText at start and then again every 1000 frames.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingTips : MonoBehaviour {

    #region  private valiables
    /// <summary>
    /// 文字Text
    /// </summary>
    [SerializeField]
    private Text TipsText;
    /// <summary>
    /// 计数器
    /// </summary>
    private int count;
    /// <summary>
    /// string Text
    /// </summary>
    private string tips;
    #endregion
    #region Unity function
    private void Start()
    {
        Loading_Tips();
    }
    private void Update()
    {
        // The count is in frames, not seconds, so the interval depends on frame rate: 1000 frames
        // at 60 per second is about 16.7 seconds.
        count ++;
        if(count >= 1000)
        {
            Loading_Tips();
            count = 0;
        }
    }
    #endregion
    #region  public function
    /// <summary>
    /// 监听随机提示Text
    /// </summary>
    public void Loading_Tips()
    {
        // Random.Range with int arguments excludes the upper bound, so the result is 0 to 9 and
        // every case is reachable. The same tip can come up twice in a row.
        switch (Random.Range(0, 10))
        {
            case 0:
                tips = "一个好的篮球可以帮助你更容易的获得胜利";
                break;
            case 1:
                tips = "每天完成训练任务可以获得丰厚的奖励";
                break;
            case 2:
                tips = "训练任务可以在任意模式下完成";
                break;
            case 3:
                tips = "越高级的服装包可以开出属性越好的装备";
                break;
            case 4:
                tips = "购买篮球后记得在“我的篮球”里装备哦";
                break;
            case 5:
                tips = "没有钞票比赛了可以在福利里定时领取";
                break;
            case 6:
                tips = "抓住篮球冒火的时机得分，这个时间得分双倍！";
                break;
            case 7:
                tips = "看看今天的活动吧，可能有你喜欢的";
                break;
            case 8:
                tips = "每天有一次免费的转盘机会，不要错过啦";
                break;
            case 9:
                tips = "向下滑动可以做出投篮的假动作";
                break;
        }
        // The chosen tip is shown after a fixed prefix.
        TipsText.text = "小提示:"+ tips;
    }
    #endregion
}
