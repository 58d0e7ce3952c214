/*
 * Drives the lobby menus: most OnClick handlers play a click sound, swap between the main and bag
 * cameras, or toggle a panel. The activity, pay and gifts panels are built asynchronously: the
 * handler shows the loading overlay and asks GameUserData.instance.GetGoods for the goods array. A
 * matching *_OnComplete callback then pairs each goods entry with the same index in the
 * GameMallDatabase from the "malldata" bundle, filling sprites and TypeID/Pay components.
 * RefreshOtherBtn and RefreshFirstBtn later read those TypeID values back to pick which of three
 * child objects each item shows. The pay, gifts and activity exit handlers unload item sprites
 * before hiding their panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class UIManager : MonoBehaviour {
	[SerializeField]
	Camera MainCamera;
	[SerializeField]
	Camera BagCamera;
	[SerializeField]
	GameObject TurnTable;
	[SerializeField]
	GameObject OpenBag;
	[SerializeField]
	GameObject ShopPanel;
	[SerializeField]
	GameObject PayPanel;
	[SerializeField]
	GameObject GiftsPanel;
	[SerializeField]
	GameObject ActivityPanel;
	[SerializeField]
	GameObject TargetPanel;
	[SerializeField]
	GameObject Tips;
	[SerializeField]
	private Transform lowPackageBtn;
	[SerializeField]
	private Transform medumPackageBtn;
	[SerializeField]
	private Transform highPackageBtn;
    [SerializeField]
    GameObject panel;

    public GameResources Resources;

	[SerializeField]
	Transform FirstPanel_Info;
	[SerializeField]
	Transform OtherPanel_Panel;
	[SerializeField]
	GameObject NewsItem;    
	[SerializeField]
	GameObject ActivityItem;
	[SerializeField]
	Transform Group;
	[SerializeField]
	Transform Group_pay;
	[SerializeField]
	GameObject PayItem;
	[SerializeField]
	Transform GiftsGroup;
    /// <summary>
    /// 加载页面
    /// </summary>
    [SerializeField]
    GameObject Loading;
	[SerializeField]
	GameObject zanweikaifang00000000000;
	public Text GiftsText;
	public static string GiftsTime;
	public static UIManager instance;
	/// <summary>
	/// Set while the activity panel is open, so OnClick_Pay can close it and release its sprites
	/// first.
	/// </summary>
	bool Activity_isOpen;
	/// <summary>
	/// True from the moment pay items are built until OnClick_ExitPay, so further pay clicks don't
	/// build a second set of items.
	/// </summary>
	bool PayIsOpen;

	/// <summary>
	/// Loaded once in Awake; every sprite lookup below assumes both this and database are present.
	/// </summary>
	AssetBundle assetBundle;
	/// <summary>
	/// Null when the bundle failed to load.
	/// </summary>
	GameMallDatabase database;
	/// <summary>
	/// Set outside this class; gifts_OnComplete acts only on 17 to 20.
	/// </summary>
	public static int giftsNum;



	private static Action<int> qt;

	private void Awake() {
		assetBundle = AssetManager.Load("malldata");
		database = null == assetBundle ? null : assetBundle.LoadAsset<GameMallDatabase>("GameMallDatabase");
	}

	void Start () {
		// Assigned in Start rather than Awake, so other scripts' Awake cannot read it yet.
		instance = this;
		PayIsOpen = false;
	}
	void Update() {
		// Escape asks the current channel, if there is one, to exit, the same as OnClick_ExitGame.
		if(Input.GetKeyDown(KeyCode.Escape)) {			
			Channel channel = Channel.current;
			if(null != channel) {
				channel.Exit();
			}
		}
	}
	public void OpenLoading() {
		Loading.SetActive(true);
    }
    public void CloseLoading()
    {
        Loading.SetActive(false);
    }
	#region 转盘

	public void OnClick_TrunTable() {
		SoundsManager.instance.Turntable_OpenTurn();
	 
		// The wheel cost is fetched only while Turntable.isDay is false; the callback stores it in
		// TurintableControl.cost_gold before ShowWheel. The panel below is activated at once,
		// before the coroutine reports back.
		if (!Turntable.isDay)
		StartCoroutine(GameUserData.instance.CheckTurntable(cost => {
			TurintableControl.cost_gold = cost;
			Turntable.instance.ShowWheel();
		}));

		TurnTable.SetActive(true);
	}
	#endregion

	#region 坦克背包
	public void OnClick_Backage() {
		SoundsManager.instance.Built_PlayBuilt();
		// Counts and bag buttons are refreshed on every open, so they match GameUserData's current
		// package totals.
		PackageNumber();
		Camera_Backage();
		OpenBag.SetActive(true);
	}
	public void Camera_Backage() {
		// Exactly one of the two cameras renders at a time; Camera_People is the inverse.
		MainCamera.enabled = false;
		BagCamera.enabled = true;
	}
	public void Camera_People() {
		MainCamera.enabled = true;
		BagCamera.enabled = false;
	}
	public void OnClick_ExitBackage() {
		SoundsManager.instance.Built_PlayBuilt();
		Camera_People();
		OpenBag.SetActive(false);
	}
	#endregion

	#region 商店
	public void OnClick_Shop() {
		SoundsManager.instance.Built_PlayBuilt();
		PackageNumber();
		Camera_Backage();
		ShopPanel.SetActive(true);
	}
	public void OnClick_avtarShop() {
		SoundsManager.instance.Built_PlayBuilt();
		PackageNumber();
		Camera_Backage();
		ShopPanel.SetActive(true);
		// Opens the shop and the bag together, then lets ShopLoad switch to its bag view.
		OpenBag.SetActive(true);
		ShopLoad.instance.OnClick_Backage();
	}
	public void OnClick_ExitShopPanel() {
		SoundsManager.instance.Built_PlayBuilt();
		Camera_People();
		ShopPanel.SetActive(false);
	}

	public void OnClick_TestXIAOMI() {
		zanweikaifang00000000000.SetActive(true);
	}

	#endregion

	#region 支付

	public void OnClick_Pay() {
		SoundsManager.instance.Built_PlayBuilt();
		// PayIsOpen stops a second set of pay items being built while one exists.
		if (!PayIsOpen)
		{
			OpenLoading();
			// Closing the activity panel first releases its sprites and clears Activity_isOpen.
			if (Activity_isOpen) {
				OnClick_ExitActivityPanel();
			}
			// Destroy is deferred to the end of the frame, so childCount stays fixed and indexing
			// by i reaches every old item.
			for (int i = 0; i < Group_pay.childCount; i++) {
				GameObject.Destroy(Group_pay.GetChild(i).gameObject);
			}
			// The coroutine runs on GameUserData.instance; pay_OnComplete sets PayIsOpen and shows
			// the panel.
			GameUserData.instance.StartCoroutine(GameUserData.instance.GetGoods(pay_OnComplete));			
		}
	}
	public void OnClick_ExitPay() {
		PayIsOpen = false;
		SoundsManager.instance.Built_PlayBuilt();
		// Each item's sprite is released before hiding, and UnloadUnusedAssets then frees whatever
		// is no longer referenced.
		for (int i = 0; i < Group_pay.childCount; i++) {
			Sprite sprite = Group_pay.GetChild(i).GetComponent<Image>().sprite;
			UnityEngine.Resources.UnloadAsset(sprite);
		}
		PayPanel.SetActive(false);
		UnityEngine.Resources.UnloadUnusedAssets();
	}
	#endregion

	#region 增益
	public void OnClick_GiftsPanel() {
        OpenLoading();
		// Gift slots are fixed GiftsGroup children that get overwritten, so nothing is destroyed
		// first.
		GameUserData.instance.StartCoroutine(GameUserData.instance.GetGoods(gifts_OnComplete));
	}
	public void OnClick_ExitGiftsPanel() {
		SoundsManager.instance.Built_PlayBuilt();
		for (int i = 0; i < GiftsGroup.childCount; i++) {
			Sprite sprite = GiftsGroup.GetChild(i).GetComponent<Image>().sprite;
			UnityEngine.Resources.UnloadAsset(sprite);
		}
		GiftsPanel.SetActive(false);
		UnityEngine.Resources.UnloadUnusedAssets();

	}
	#endregion

	#region 活动
	public void OnClick_ActivityPanel() {
		ActivityControl.isAudio = false;
		// Set before the goods request returns, so OnClick_Pay treats the panel as open from this
		// click on.
		Activity_isOpen = true;
		SoundsManager.instance.Built_PlayBuilt();
		OpenLoading();
		// Old activity and news items are removed, so huodong_OnComplete starts from an empty
		// Group.
		for (int i = 0; i < Group.childCount; i++) {
			GameObject.Destroy(Group.GetChild(i).gameObject);
		}
		GameUserData.instance.StartCoroutine(GameUserData.instance.GetGoods(huodong_OnComplete));
	}
	public void OnClick_ExitActivityPanel() {
		Activity_isOpen = false;
		SoundsManager.instance.Built_PlayBuilt();
		// The first panel's image is released along with the image of every item in Group.
		Sprite firstSprite = FirstPanel_Info.GetComponent<Image>().sprite;
		UnityEngine.Resources.UnloadAsset(firstSprite);
		for (int i = 0; i < Group.childCount; i++) {
			Sprite sprite = Group.GetChild(i).GetComponent<Image>().sprite;
			UnityEngine.Resources.UnloadAsset(sprite);
		}
		ActivityPanel.SetActive(false);
		UnityEngine.Resources.UnloadUnusedAssets();
	}

	#endregion

	#region 目标
	public void OnClick_TargetPanel() {
		SoundsManager.instance.Built_PlayBuilt();
		TargetPanel.SetActive(true);
    }
	public void OnClick_ExitTargetPanel() {
		SoundsManager.instance.Built_PlayBuilt();
		TargetPanel.SetActive(false);
    }
    #endregion

    #region 帮助
    public void OnClick_Tips() {
		Tips.SetActive(true);
    }
	public void OnClick_ExitTips() {
		SoundsManager.instance.Built_PlayBuilt();
		Tips.SetActive(false);
	}
	#endregion

	#region 各个背包
	/// <summary>
	/// 判断是否有背包
	/// </summary>
	public void PackageNumber() {
		PackageNum();
		// Each tier with a positive count overwrites OpengBagControl.bagNumber, so the last one
		// checked wins: low 2, medium 0, high 1 leaves it at 1; if all three are zero it keeps its
		// previous value.
		if (GameUserData.instance.lowPackage > 0) {
			lowPackageBtn.GetChild(0).gameObject.SetActive(false);
			lowPackageBtn.GetChild(1).gameObject.SetActive(true);
			OpengBagControl.bagNumber = GameUserData.instance.lowPackage;
		}
		else {
			lowPackageBtn.GetChild(0).gameObject.SetActive(true);
			lowPackageBtn.GetChild(1).gameObject.SetActive(false);
		}

		if (GameUserData.instance.mediumPackage > 0) {
			medumPackageBtn.GetChild(0).gameObject.SetActive(false);
			medumPackageBtn.GetChild(1).gameObject.SetActive(true);
			OpengBagControl.bagNumber = GameUserData.instance.mediumPackage;
		}
		else {
			medumPackageBtn.GetChild(0).gameObject.SetActive(true);
			medumPackageBtn.GetChild(1).gameObject.SetActive(false);
		}

		if (GameUserData.instance.highPackage > 0) {
			highPackageBtn.GetChild(0).gameObject.SetActive(false);
			highPackageBtn.GetChild(1).gameObject.SetActive(true);
			OpengBagControl.bagNumber = GameUserData.instance.highPackage;
		}
		else {
			highPackageBtn.GetChild(0).gameObject.SetActive(true);
			highPackageBtn.GetChild(1).gameObject.SetActive(false);
		}
	}
	/// <summary>
	/// 背包显示数量
	/// </summary>
	void PackageNum() {
		// OpenBag's first three children are checked in the same low, medium, high order; each
		// first grandchild Text gets the count plus "个", e.g. "3个".
		OpenBag.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = GameUserData.instance.lowPackage + "个";
		OpenBag.transform.GetChild(1).GetChild(0).GetComponent<Text>().text = GameUserData.instance.mediumPackage + "个";
		OpenBag.transform.GetChild(2).GetChild(0).GetComponent<Text>().text = GameUserData.instance.highPackage + "个";
	}
	#endregion

	#region 退出游戏
	public void OnClick_ExitGame() {
		SoundsManager.instance.Built_PlayBuilt();
		Channel channel = Channel.current;
		if(null != channel) {
			channel.Exit();
		}
	}
	#endregion

	#region 读取支付四组大item
	public void ReadPay(int id,Transform trans) {
		// id indexes database.goods directly, so it must be within that array.
		trans.GetComponent<Image>().sprite = assetBundle.LoadAsset <Sprite>(database.goods[id].imageName);
	}
	public void ReadPay_child(int id,Transform trans) {
		trans.GetComponent<Image>().sprite = assetBundle.LoadAsset<Sprite>(database.goods[id].imageName);
	}
	#endregion

	#region 写数据
	/// <summary>
	/// Fills activity, pay and gift views from one goods array in a single pass; goods is indexed
	/// in parallel with database.goods, and timed entries also read goods[i + 1].
	/// </summary>
	void _OnComplete(GameUserData.Good[] goods) {
		//设置赠送礼包的基础数据
		FirstPanel_Info.GetComponent<Image>().sprite = assetBundle.LoadAsset<Sprite>(database.goods[0].imageName);
		FirstPanel_Info.GetChild(0).GetComponent<TypeID>().count = goods[0].count;
		FirstPanel_Info.GetChild(0).GetComponent<TypeID>().capacity = goods[0].capacity;

		// Next GiftsGroup child to fill; GiftsGroup needs at least as many children as the
		// database has timed entries.
		int giftSlot = 0;
		// Index 0 feeds the first panel above, so the items start at 1.
		for (int i = 1; i < goods.Length; i++) {

			GameObject obj1 = Instantiate(ActivityItem);
			obj1.transform.SetParent(Group);
			obj1.transform.localScale = new Vector2(1, 1);
			Pay pay = obj1.transform.GetChild(0).GetComponent<Pay>();
			TypeID typeID = obj1.transform.GetChild(0).GetComponent<TypeID>();
			pay.payID = i;

			typeID.type = goods[i].type;
			typeID.cost = goods[i].cost;
			typeID.count = goods[i].count;
			typeID.capacity = goods[i].capacity;



			obj1.GetComponent<Image>().sprite = assetBundle.LoadAsset<Sprite>(database.goods[i].imageName);
		}
		// Counts pay items made so far: the first six untimed Normal goods get MoneryOrGold 1 and
		// every later one gets 2, e.g. the seventh gets 2; this loop has no upper cap.
		int payTime = 0;
		for (int i = 0; i < goods.Length; i++) {
			if (goods[i].type == GameUserData.GoodType.Normal
				&& database.goods[i].time == string.Empty && payTime <= 5) {
				GameObject obj2 = Instantiate(PayItem);
				obj2.transform.SetParent(Group_pay);
				obj2.transform.localScale = new Vector2(1, 1);
				obj2.GetComponent<Pay>().payID = i;
				obj2.GetComponent<Pay>().MoneryOrGold = 1;
				obj2.GetComponent<Image>().sprite = assetBundle.LoadAsset<Sprite>(database.goods[i].imageName);
				payTime++;
			}
			else if (goods[i].type == GameUserData.GoodType.Normal
				 && database.goods[i].time == string.Empty && payTime >= 6) {
				GameObject obj2 = Instantiate(PayItem);
				obj2.transform.SetParent(Group_pay);
				obj2.transform.localScale = new Vector2(1, 1);
				obj2.GetComponent<Pay>().payID = i;
				obj2.GetComponent<Pay>().MoneryOrGold = 2;
				obj2.GetComponent<Image>().sprite = assetBundle.LoadAsset<Sprite>(database.goods[i].imageName);
				payTime++;
			}
		}
		//设置数据，并且read每一项的状态
		for (int i = 0; i < database.goods.Length; i++) {
			// Database entries with id 0 also get a NewsItem tagged news 1, which ReadNews shows.
			if (database.goods[i].id == 0) {
				GameObject item = Instantiate(NewsItem);
				item.transform.SetParent(Group);
				item.transform.localScale = new Vector2(1, 1);
				item.transform.GetChild(0).GetComponent<TypeID>().news = 1;
				item.GetComponent<Image>().sprite = assetBundle.LoadAsset<Sprite>(database.goods[i].imageName);
			}

			if (database.goods[i].time != string.Empty) {

				Transform trans = GiftsGroup.GetChild(giftSlot);
				TypeID typeID = trans.GetComponent<TypeID>();
				trans.GetComponent<Image>().sprite = assetBundle.LoadAsset<Sprite>(database.goods[i].imageName);
				// Count and capacity come from goods one index past the database entry, e.g.
				// database entry 16 reads goods[17].
				trans.GetChild(1).GetComponent<Pay>().payID = i;

				typeID.count = goods[i + 1].count;        //count为0只显示领取，数字大于0可以显示购买按钮
				typeID.capacity = goods[i + 1].capacity;
				typeID.time = database.goods[i].time;
				giftSlot++;
			}
		}

	}
	void huodong_OnComplete(GameUserData.Good[] goods) {
		FirstPanel_Info.GetComponent<Image>().sprite = assetBundle.LoadAsset<Sprite>(database.goods[0].imageName);
		FirstPanel_Info.GetChild(0).GetComponent<TypeID>().count = goods[0].count;
		FirstPanel_Info.GetChild(0).GetComponent<TypeID>().capacity = goods[0].capacity;

		// Builds exactly 15 items for indexes 1 to 15, so goods and database.goods need at least
		// 16 entries whatever their length.
		for (int i = 1; i < 16; i++) {
			Sprite sprite = assetBundle.LoadAsset<Sprite>(database.goods[i].imageName);
			GameObject obj = Instantiate(ActivityItem);
			obj.transform.SetParent(Group);
			obj.transform.localScale = new Vector2(1, 1);
			Pay pay = obj.transform.GetChild(0).GetComponent<Pay>();
			TypeID typeID = obj.transform.GetChild(0).GetComponent<TypeID>();
			pay.payID = i;

			typeID.type = goods[i].type;
			typeID.cost = goods[i].cost;
			typeID.count = goods[i].count;
			typeID.capacity = goods[i].capacity;

			obj.GetComponent<Image>().sprite = sprite;
		}

		// News items are appended after those 15 in Group.
		for (int i = 0; i < database.goods.Length; i++) {
			if (database.goods[i].id == 0) {
				Sprite sprite = assetBundle.LoadAsset<Sprite>(database.goods[i].imageName);
				GameObject item = Instantiate(NewsItem);
				item.transform.SetParent(Group);
				item.transform.localScale = new Vector2(1, 1);
				item.transform.GetChild(0).GetComponent<TypeID>().news = 1;
				item.GetComponent<Image>().sprite = sprite;
			}
		}
		ActivityPanel.SetActive(true);
        // Each of GameUserData's three totals is compared only with items of its own type; each
        // call also refreshes the first panel.
        RefreshOtherBtn(GameUserData.instance.costPerDay, GameUserData.GoodType.CostPerDay);
        RefreshOtherBtn(GameUserData.instance.costMaxPerDay, GameUserData.GoodType.CostMaxPerDay);
        RefreshOtherBtn(GameUserData.instance.cost, GameUserData.GoodType.Cost);
		// When ActivityControl.isFirst is set, control passes to
		// ActivityControl.Instance.OnClick_First once the panel is visible.
		if (ActivityControl.isFirst) {
			ActivityControl.Instance.OnClick_First();
		}
		CloseLoading();
	}
	void pay_OnComplete(GameUserData.Good[] goods) {
		PayIsOpen = true;
		int payTime = 0;
		// At most ten items are built: the first six qualifying entries get 1 and the next four
		// get 2. With twelve qualifying entries, items 1–6 get 1, items 7–10 get 2, and the last
		// two get none.
		for (int i = 0; i < goods.Length; i++) {
			if (goods[i].type == GameUserData.GoodType.Normal
				&& database.goods[i].time == string.Empty && payTime <= 5) {
				Sprite sprite = assetBundle.LoadAsset<Sprite>(database.goods[i].imageName);
				GameObject obj = Instantiate(PayItem);
				obj.transform.SetParent(Group_pay);
				obj.transform.localScale = new Vector2(1, 1);
				obj.GetComponent<Pay>().payID = i;
				obj.GetComponent<Pay>().MoneryOrGold = 1;
				obj.GetComponent<Image>().sprite = sprite;
				payTime++;
			}
			else if (goods[i].type == GameUserData.GoodType.Normal
				 && database.goods[i].time == string.Empty && payTime >= 6 && payTime < 10) {
				Sprite sprite = assetBundle.LoadAsset<Sprite>(database.goods[i].imageName);
				GameObject obj = Instantiate(PayItem);
				obj.transform.SetParent(Group_pay);
				obj.transform.localScale = new Vector2(1, 1);
				obj.GetComponent<Pay>().payID = i;
				obj.GetComponent<Pay>().MoneryOrGold = 2;
				obj.GetComponent<Image>().sprite = sprite;
				payTime++;
			}
		}
		PayPanel.SetActive(true);
		CloseLoading();
		// Runs after the panel is active and loading is closed.
		PayControl.instance.OnClick_isMonery();
	}
	void gifts_OnComplete(GameUserData.Good[] goods) {
        // Loading closes for every giftsNum, but only 17 to 20 fill a slot; any other value leaves
        // the gifts panel closed.
        CloseLoading();
        switch (giftsNum) {
			case 17:
				// giftsNum maps to a database index one lower and to slots 0 to 3, e.g. 19 fills
				// slot 2 from database entry 18 and goods entry 19.
				Gifts_Num(16, 0, goods);
				break;
			case 18:
				Gifts_Num(17, 1, goods);
				break;
			case 19:
				Gifts_Num(18, 2, goods);
				break;
			case 20:
				Gifts_Num(19, 3, goods);
				break;
			default:
				break;
		}
	}
	void Gifts_Num(int count, int num, GameUserData.Good[] goods) {
		Sprite sprite = assetBundle.LoadAsset<Sprite>(database.goods[count].imageName);

		Transform trans = GiftsGroup.GetChild(num);

		TypeID typeID = trans.GetComponent<TypeID>();
		trans.GetComponent<Image>().sprite = sprite;
		trans.GetChild(1).GetComponent<Pay>().payID = count;

		typeID.count = goods[count + 1].count;        //count为0只显示领取，数字大于0可以显示购买按钮
		typeID.capacity = goods[count + 1].capacity;
		typeID.time = database.goods[count].time;

		// The panel opens only for a positive capacity; otherwise the slot is still written but
		// stays hidden.
		if(typeID.capacity > 0) {
			GiftsPanel.SetActive(true);
		} else {
			return;
		}
	}
	#endregion

	#region 刷新数据
	public void RefreshGrid() {
		for (int i = 0; i < Group.childCount; i++) {
			// Hides every Group child; ReadType and ReadNews then re-enable a subset.
			Group.GetChild(i).gameObject.SetActive(false);
		}
	}
	public void ReadType(GameUserData.GoodType type, float payValue) {
		RefreshGrid();
		for (int i = 0; i < Group.childCount; i++) {
			// Each Group child's first child carries the TypeID set when the item was built.
			if (Group.GetChild(i).GetChild(0).GetComponent<TypeID>().type == type) {
				Group.GetChild(i).gameObject.SetActive(true);
			}
		}
		RefreshOtherBtn(payValue, type);
	}

	/// <summary>
	/// 切换道具库
	/// </summary>
	public void ReadNews() {
		RefreshGrid();
		for (int i = 0; i < Group.childCount; i++) {
			if (Group.GetChild(i).GetChild(0).GetComponent<TypeID>().news == 1) {
				Group.GetChild(i).gameObject.SetActive(true);
			}
		}
	}
	void RefreshOtherBtn(float payValue, GameUserData.GoodType type) {
		RefreshFirstBtn();
		for (int i = 0; i < Group.childCount; i++) {
			TypeID typeID = Group.GetChild(i).GetChild(0).GetComponent<TypeID>();
			// Only non-news items of the given type are touched, and each ends with exactly one of
			// its first three children active.
			if (typeID.news == 0 && typeID.type == type) {
				// A zero cost or a payValue below the cost selects child 2; otherwise a capacity
				// of 0 counts as unlimited. For example, with cost 100, payValue 150 and capacity
				// 3, count 2 selects child 1 and count 3 selects child 0, while payValue 80
				// selects child 2.
				if (typeID.cost != 0 && payValue >= typeID.cost) {
					if (typeID.capacity == 0 || typeID.count < typeID.capacity) {
						typeID.transform.GetChild(2).gameObject.SetActive(false);
						typeID.transform.GetChild(1).gameObject.SetActive(true);
						typeID.transform.GetChild(0).gameObject.SetActive(false);
					} else {
						typeID.transform.GetChild(2).gameObject.SetActive(false);
						typeID.transform.GetChild(1).gameObject.SetActive(false);
						typeID.transform.GetChild(0).gameObject.SetActive(true);
					}
				} else {
					typeID.transform.GetChild(2).gameObject.SetActive(true);
					typeID.transform.GetChild(1).gameObject.SetActive(false);
					typeID.transform.GetChild(0).gameObject.SetActive(false);
				}
			}
		}
	}

	void RefreshFirstBtn() {
		TypeID firstTypeID = FirstPanel_Info.GetChild(0).GetComponent<TypeID>();
		// The first panel ignores payValue and checks whether GameUserData.instance.cost is
		// positive, using the same capacity rule.
		if (GameUserData.instance.cost > 0) {
			if (firstTypeID.capacity == 0 || firstTypeID.count < firstTypeID.capacity) {
				firstTypeID.transform.GetChild(0).gameObject.SetActive(false);
				firstTypeID.transform.GetChild(1).gameObject.SetActive(true);
				firstTypeID.transform.GetChild(2).gameObject.SetActive(false);

			} else {
				firstTypeID.transform.GetChild(0).gameObject.SetActive(true);
				firstTypeID.transform.GetChild(1).gameObject.SetActive(false);
				firstTypeID.transform.GetChild(2).gameObject.SetActive(false);
			}
		} else {
			firstTypeID.transform.GetChild(0).gameObject.SetActive(false);
			firstTypeID.transform.GetChild(1).gameObject.SetActive(false);
			firstTypeID.transform.GetChild(2).gameObject.SetActive(true);
		}
	}
		#endregion

	#region 检查是否购买超值礼包

	public bool Judge_chaozhi() {

		// Reads the fourth gift slot, filled for giftsNum 20 or by _OnComplete: false once its
		// count is positive, true at zero or below.
		if (GiftsGroup.GetChild(3).GetComponent<TypeID>().count > 0) {
			return false;
		}
		return true;
	}
    #endregion


    /// <summary>
    /// Does the same two steps as the callback in OnClick_TrunTable.
    /// </summary>
    static void OnTurntableChecked(int cost)
    {
		TurintableControl.cost_gold = cost;
		Turntable.instance.ShowWheel();
	}

}
