/*
 * Shows the player's name, level and experience from GameUserData. Start fills only the two level
 * texts. Rank fills everything, and it has to be called to show the name and the experience bar.
 */
using UnityEngine;
using UnityEngine.UI;
public class PlayerRank : MonoBehaviour
{
    /// <summary>
    /// 玩家等级
    /// </summary>
    #region private valiables
    /// <summary>
    /// 暗的等级Text
    /// </summary>
    [SerializeField]
    private Text PlayerRankText;
    /// <summary>
    /// 亮的等级Text
    /// </summary>
    [SerializeField]
    private Text PlayerPanelText;
    /// <summary>
    /// 进度条
    /// </summary>
    [SerializeField]
    private Slider PlayerExe;
    /// <summary>
    /// 经验Text
    /// </summary>
    [SerializeField]
    private Text PlayerPanelNExe;
    /// <summary>
    /// 玩家名字
    /// </summary>
    [SerializeField]
    private Text PlayerName;
    /// <summary>
    /// 玩家当前经验
    /// </summary>
    private float experience;
    /// <summary>
    /// 玩家最大经验
    /// </summary>
    private float maxExperience;
    /// <summary>
    /// 进度条初始值
    /// </summary>
    private float progress;
	#endregion
	#region Unity function
	private void Start()
	{
        PlayerRankText.text = PlayerPanelText.text = GameUserData.instance.level + "";
    }
    #endregion
    #region public function
    /// <summary>
    /// 读取玩家数据
    /// </summary>
    public void Rank()
    {
        string name = GameUserData.instance.username;
        // With no username yet, nothing is updated and the texts keep their previous values.
        if(string.IsNullOrEmpty(name))
        {
            return;
        }
        PlayerName.text = GameUserData.instance.username;
        PlayerRankText.text = PlayerPanelText.text = GameUserData.instance.level + "";
        experience = GameUserData.instance.experience;
        maxExperience = GameUserData.instance.maxExperience;
        // Both values are floats, so the ratio keeps its fraction: 30 of 120 experience sets the
        // slider to 0.25.
        progress = experience / maxExperience;
        PlayerExe.value = progress;
        // The text shows the raw numbers, such as 30/120, not the ratio.
        PlayerPanelNExe.text = GameUserData.instance.experience + "/" + GameUserData.instance.maxExperience;
	}
	#endregion
}
