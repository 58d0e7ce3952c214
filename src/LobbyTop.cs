using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs the recharge shop on the lobby top bar. Goods come from the server, and images come from
/// the malldata asset bundle.
/// </summary>
public class LobbyTop : MonoBehaviour
{
    #region  private valiables
    /// <summary>
    /// 充值界面
    /// </summary>
    [SerializeField]
    private GameObject PayPanel;
    /// <summary>
    /// 充值页面预设
    /// </summary>
    [SerializeField]
    private GameObject PayItem;
    /// <summary>
    /// 充值组
    /// </summary>
    [SerializeField]
    private Transform Group_pay;
    /// <summary>
    /// 按钮组
    /// </summary>
    [SerializeField]
    private Transform Btn;
    /// <summary>
    /// 转圈加载UI
    /// </summary>
    [SerializeField]
    private GameObject Loading;

    /// <summary>
    /// 静态对象
    /// </summary>
    public static LobbyTop instance;
    #endregion
    #region private valiables
    /// <summary>
    /// 是否打开商店
    /// </summary>
    private bool isOpen;
    private AssetBundle assetBundle;
    private GameMallDatabase database;

    #endregion
    #region Unity function
    private void Awake()
    {
        // When the bundle is missing, database is null.
        assetBundle = AssetManager.Load("malldata");
        database = assetBundle == null ? null : assetBundle.LoadAsset<GameMallDatabase>("GameMallDatabase");
        instance = this;
    }
    private void Start()
    {
        isOpen = false;
    }
	#endregion
	#region public function
    /// <summary>
    /// 监听退出
    /// </summary>
    public void OnClick_Exit()
    {
	    SoundsManager.instance.Built_PlayBuilt();
        // Sprites on the shop items are unloaded when leaving. The next OnClick_Pay destroys those
        // items and builds new ones.
        for (int i = 0; i < Group_pay.childCount; i++)
        {
            Sprite sp = Group_pay.GetChild(i).GetComponent<Image>().sprite;
            Resources.UnloadAsset(sp);
        }
        isOpen = false;
        PayPanel.SetActive(false);
        Resources.UnloadUnusedAssets();
    }

	/// <summary>
	/// 监听Test-XAIOMI
	/// </summary>
	public void OnClick_TestXIAOMI()
	{
		OnClick_Pay();
	}
    /// <summary>
    /// 监听充值按钮
    /// </summary>
    public void OnClick_Pay()
    {
        SoundsManager.instance.Built_PlayBuilt();
        // isOpen stops repeated taps from starting another fetch while the shop is already filled.
        if(!isOpen)
        {
            //打开Loading界面
            Loading.SetActive(true);
            //清除之前打开的预设
            for (int i = 0; i < Group_pay.childCount; i++)
            {
                Object.Destroy(Group_pay.GetChild(i).gameObject);
            }
            GameUserData.instance.StartCoroutine(GameUserData.instance.GetGoods(pay_OnComplete));
            PayPanel.SetActive(true);
        }
    }
    /// <summary>
    /// 监听Mony按钮
    /// </summary>
    public void OnClick_Money()
    {
        _RefreshBtn(true);
        _isValue(1);
    }
    /// <summary>
    /// 监听Gold按钮
    /// </summary>
    public void OnClick_Gold()
    {
        _RefreshBtn(false);
        _isValue(2);
    }
	#endregion
	#region private function
    /// <summary>
    /// 商品读取完成
    /// </summary>
    /// <param name="goods">商品</param>
    private void pay_OnComplete(GameUserData.Good[] goods)
    {
        isOpen = true;
        int num = 0;
        //获取其他预设
        for (int i = 0;database != null && i < goods.Length ;i++)
        {
            // Only plain goods with no time limit are shown. The first six become money items (num
            // 0 to 5), the next four become gold items (num 6 to 9), and anything after that is
            // left out. Without the mall data no item is built, and the panel still opens.
            if (goods[i].type == GameUserData.GoodType.Normal && database.goods[i].time == string.Empty && num <= 5)
            {
                Sprite sp = assetBundle.LoadAsset<Sprite>(database.goods[i].imageName);
                GameObject obj = Instantiate(PayItem);
                obj.transform.SetParent(Group_pay);
                obj.transform.localScale = new Vector2(1.0f, 1.0f);
                //物品ID
                obj.GetComponent<PayLobby>().payID = i;
                //物品类别
                obj.GetComponent<PayLobby>().MoneryOrGold = 1;
                obj.GetComponent<Image>().sprite = sp;
                num++;
            }
            else if (goods[i].type == GameUserData.GoodType.Normal && database.goods[i].time == string.Empty && num >= 6 && num < 10)
            {
                Sprite sp = assetBundle.LoadAsset<Sprite>(database.goods[i].imageName);
                GameObject obj = Instantiate(PayItem);
                obj.transform.SetParent(Group_pay);
                obj.transform.localScale = new Vector2(1.0f, 1.0f);
                //物品ID
                obj.GetComponent<PayLobby>().payID = i;
                //物品类别
                obj.GetComponent<PayLobby>().MoneryOrGold = 2;
                obj.GetComponent<Image>().sprite = sp;
                num++;
            }
        }
        PayPanel.SetActive(true);  
        Loading.SetActive(false);
        // The money tab opens by default.
        OnClick_Money(); 
    }
    /// <summary>
    /// 刷新按钮颜色
    /// </summary>
    /// <param name="open">bool值</param>
    private void _RefreshBtn(bool open)
    {
        Btn.GetChild(0).GetChild(0).gameObject.SetActive(open);
        Btn.GetChild(1).GetChild(0).gameObject.SetActive(!open);
    }
    /// <summary>
    /// 判断Mony和赞石
    /// </summary>
    /// <param name="num">Mony ： Gold</param>
    private void _isValue(int num)
    {
        for (int i = 0; i < Group_pay.childCount; i++)
        {
            Group_pay.GetChild(i).gameObject.SetActive(false);
            PayLobby payLobby = Group_pay.GetChild(i).GetComponent<PayLobby>();
            if (payLobby.MoneryOrGold == num)
            {
                Group_pay.GetChild(i).gameObject.SetActive(true);
            }
        }
    }
    #endregion
}
