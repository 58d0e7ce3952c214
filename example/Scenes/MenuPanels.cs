// The host's part: the main scene's panels (avatar, shop, bags, turntable, tasks, activities, top-up, gift
// packs, free resources, rename) with the objects and references their scripts use, buttons wired as a
// designer would. Child order matters where the scripts read children by index; the comments say which.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Builds the main scene's panels in code under the canvas. The controllers share one UIManager
    /// object, their fields are filled by name through Make.Set, and item templates are kept under
    /// an inactive Prefabs node.
    /// </summary>
    public static class MenuPanels
    {
        /// <summary>The avatar database bundle and the avatar prefab bundle (see StreamingAssets).</summary>
        public const string AvatarDatabaseBundle = "avatardatabase";
        /// <summary>
        /// Avatar reads these two as the instance bundle and asset names.
        /// </summary>
        public const string AvatarBundle = "avatar";
        public const string AvatarAsset = "Avatar";

        /// <summary>Builds the panels under the scene's canvas; its scene root is still inactive.</summary>
        public static void Build(Transform canvas)
        {
            // The scene's topmost transform, searched for objects built elsewhere: resources, the
            // main camera, the sound manager and the client menu.
            Transform root = canvas.root;
            GameObject loading = Loading(canvas);
            // Templates under the inactive Prefabs node stay inactive in the hierarchy, so they
            // never show themselves and serve only as prefabs.
            GameObject prefabs = Make.Node("Prefabs", canvas);
            prefabs.SetActive(false);

            GameObject holder = Make.Node("UIManager", canvas);
            // All the panel controllers sit on the one UIManager object, so each panel's buttons
            // can be wired to whichever controller they call.
            UIManager ui = holder.AddComponent<UIManager>();
            PayControl payControl = holder.AddComponent<PayControl>();
            ShopLoad shopLoad = holder.AddComponent<ShopLoad>();
            GiftsControl gifts = holder.AddComponent<GiftsControl>();
            // Tasks load when the scene starts, so goals in matches count before the panel is opened.
            TargetPanelControl tasks = holder.AddComponent<TargetPanelControl>();
            Make.Set(holder.AddComponent<UILoad>(), "Loading", loading);
            // Passing true includes inactive objects, which matters while the scene root is still
            // inactive.
            GameResources resources = root.GetComponentInChildren<GameResources>(true);
            ui.Resources = resources;
            Make.Set(ui, "Loading", loading);

            // Cameras: the scene's main camera looks at the menu, the bag camera at the avatar and bags.
            Camera main = Array.Find(root.GetComponentsInChildren<Camera>(true), c => c.gameObject.tag == "MainCamera");
            // The bag camera is created disabled.
            Camera bagCamera = Make.Node<Camera>("BagCamera", canvas, false);
            bagCamera.enabled = false;
            Make.Set(ui, "MainCamera", main);
            Make.Set(ui, "BagCamera", bagCamera);

            // Order matters here. Menu makes MenuButtons, which Avatar, Tasks and FreeResources
            // find by name to add their buttons, and Avatar runs before Shop because the shop is
            // given the avatar system.
            Menu(canvas, ui, gifts);
            GameAvatarSystem avatar = Avatar(canvas, ui);
            Shop(canvas, ui, shopLoad, avatar, loading, prefabs.transform);
            Bags(canvas, ui, resources);
            Turntable(canvas, ui, resources);
            Tasks(canvas, ui, tasks, resources, loading, prefabs.transform);
            Activity(canvas, ui, loading, prefabs.transform);
            Pay(canvas, ui, payControl, loading, prefabs.transform);
            Gifts(canvas, ui, gifts, loading);
            Help(canvas, ui);
            FreeResources(canvas);
            Rename(canvas, root.GetComponentInChildren<GameClientMenu>(true));
            // The loading panel is moved to the last sibling so that it sits after every panel
            // added later.
            loading.transform.SetAsLastSibling();
        }

        /// <summary>An inactive panel with a blank background.</summary>
        public static GameObject Panel(string name, Transform parent)
        {
            GameObject go = Make.Image(name, parent).gameObject;
            go.SetActive(false);
            return go;
        }

        /// <summary>A button on an existing object (its children keep their order), wired to target's method.</summary>
        public static Button Wire(GameObject go, UnityEngine.Object target, string method, string argument = null)
        {
            // An existing Button is reused, otherwise one is added; the listener is appended after
            // any that are already there.
            Button button = go.GetComponent<Button>() ?? go.AddComponent<Button>();
            button.onClick.AddPersistentListener(target, method, argument);
            return button;
        }

        /// <summary>Tab buttons whose first child is the "Selected" marker the scripts switch.</summary>
        public static Transform Tabs(Transform parent, UnityEngine.Object target, params string[] nameAndMethod)
        {
            Transform tabs = Make.Node("Tabs", parent).transform;
            // Names and methods come in pairs, and a lone trailing name makes no tab. ("Money",
            // "OnClick_Ball", "Gold", "OnClick_HighBall") gives two tabs in that order.
            for (int i = 0; i + 1 < nameAndMethod.Length; i += 2)
            {
                Button tab = Make.Button(nameAndMethod[i], tabs, target, nameAndMethod[i + 1]);
                // The button's first child is renamed "Selected" and hidden, so each tab starts
                // unselected.
                tab.transform.GetChild(0).name = "Selected";
                tab.transform.GetChild(0).gameObject.SetActive(false);
            }
            return tabs;
        }

        static GameObject Loading(Transform canvas)
        {
            GameObject loading = Panel("Loading", canvas);
            Make.Text("Text", loading.transform, "加载中...");
            return loading;
        }

        static void Menu(Transform canvas, UIManager ui, GiftsControl gifts)
        {
            Transform menu = Make.Node("MenuButtons", canvas).transform;
            // The buttons appear in this order under MenuButtons; Dress, Tasks and Free are
            // appended later by their panels.
            Make.Button("Shop", menu, ui, "OnClick_Shop");
            Make.Button("Bag", menu, ui, "OnClick_Backage");
            Make.Button("Turntable", menu, ui, "OnClick_TrunTable");
            Make.Button("Activity", menu, ui, "OnClick_ActivityPanel");
            Make.Button("Pay", menu, ui, "OnClick_Pay");
            Make.Button("Help", menu, ui, "OnClick_Tips");
            Make.Button("Limited", menu, gifts, "OnClick_xianshi");
            Make.Button("Newbie", menu, gifts, "OnClick_xinshou");
            Make.Button("Fashion", menu, gifts, "OnClick_shizhuang");
            Make.Button("Value", menu, gifts, "OnClick_chaozhi");
        }

        static AvatarStyle GroupStyle(string name, Transform parent, ToggleGroup group)
        {
            GameObject go = Make.Node(name, parent);
            go.SetActive(false);
            // Only the name "PartStyle" gets the AvatarPartStyle subtype, which the cast in Avatar
            // relies on; every other name gets a plain AvatarStyle.
            AvatarStyle style = name == "PartStyle" ? go.AddComponent<AvatarPartStyle>() : go.AddComponent<AvatarStyle>();
            // The toggle joins the given group; a null group leaves it independent.
            style.toggle = go.AddComponent<Toggle>();
            style.toggle.group = group;
            style.image = Make.Image("Icon", go.transform);
            style.newMask = Make.Text("New", go.transform, "NEW").gameObject;
            // The NEW mark starts hidden.
            style.newMask.SetActive(false);
            return style;
        }

        static AvatarPartStyle.Info Stat(string name, Transform parent)
        {
            Text text = Make.Text(name, parent);
            // Each stat text starts hidden, and the Info keeps both its object and its text.
            text.gameObject.SetActive(false);
            return new AvatarPartStyle.Info { gameObject = text.gameObject, text = text };
        }

        /// <summary>The avatar (always awake, so the menu shows it) and its dressing panel with the drag area.</summary>
        static GameAvatarSystem Avatar(Transform canvas, UIManager ui)
        {
            GameObject go = Make.Node("Avatar", canvas, false);
            // The rotator and the avatar system share the Avatar node, and the drag area below
            // turns the rotator.
            GameRotator rotator = go.AddComponent<GameRotator>();
            rotator.scale = new Vector2(1f, 1f);
            rotator.smoothTime = new Vector2(0.1f, 0.1f);
            rotator.maxSpeed = new Vector2(2000f, 2000f);
            GameAvatarSystem avatar = go.AddComponent<GameAvatarSystem>();
            // The database and the instance are named by bundle and asset; both bundle names are
            // the constants above.
            avatar.databaseAssetBundleName = AvatarDatabaseBundle;
            avatar.databaseAssetName = "GameAvatarDatabase";
            avatar.instanceAssetBundleName = AvatarBundle;
            avatar.instanceAssetName = AvatarAsset;

            GameObject panel = Panel("AvatarPanel", canvas);
            Transform groups = Make.Node<ToggleGroup>("Groups", panel.transform).transform;
            // allowSwitchOff lets the open group be switched off, so that no group is selected.
            groups.GetComponent<ToggleGroup>().allowSwitchOff = true;
            // By depth: 0 lists a group's parts, 1 opens and closes its child groups.
            AvatarStyle leaf = GroupStyle("GroupStyle", groups, groups.GetComponent<ToggleGroup>());
            // The parent style gets no group, so its toggles never switch each other off.
            AvatarStyle parent = GroupStyle("ParentStyle", groups, null);
            avatar.groupStyles = new[] { leaf, parent };
            ToggleGroup parts = Make.Node<ToggleGroup>("Parts", panel.transform);
            // The cast holds because GroupStyle made an AvatarPartStyle for this name.
            AvatarPartStyle part = (AvatarPartStyle)GroupStyle("PartStyle", parts.transform, parts);
            Transform stats = Make.Node("Stats", part.transform).transform;
            part.accuracy = Stat("Accuracy", stats);
            part.speed = Stat("Speed", stats);
            part.luck = Stat("Luck", stats);
            part.energy = Stat("Energy", stats);
            part.shootTime = Stat("ShootTime", stats);
            part.jumpTime = Stat("JumpTime", stats);
            part.catchRate = Stat("CatchRate", stats);
            part.holdRate = Stat("HoldRate", stats);
            avatar.partStyle = part;

            RectTransformDragHandler drag = Make.Node<RectTransformDragHandler>("DragArea", panel.transform);
            drag.scale = new Vector2(1f, 1f);
            // Each event is created new before its listener is added: moves call Rotate, and the
            // end of the drag calls Reset.
            drag.onMove = new RectTransformDragHandler.OffsetEvent();
            drag.onMove.AddPersistentListener(rotator, "Rotate");
            drag.onEnd = new RectTransformDragHandler.OffsetEvent();
            drag.onEnd.AddPersistentListener(rotator, "Reset");

            SoundsManager sounds = canvas.root.GetComponentInChildren<SoundsManager>(true);
            // The Dress button lives in MenuButtons, so Menu must run first. Opening shows the
            // panel, switches the camera and plays a sound, and Close hides the panel, switches
            // the camera back and plays the exit sound.
            Button open = Make.Button("Dress", canvas.Find("MenuButtons"), panel, "SetActive", "true");
            open.onClick.AddPersistentListener(ui, "Camera_Backage");
            open.onClick.AddPersistentListener(sounds, "Avtar_OpenAvta");
            Button close = Make.Button("Close", panel.transform, panel, "SetActive", "false");
            close.onClick.AddPersistentListener(ui, "Camera_People");
            close.onClick.AddPersistentListener(sounds, "Avtar_ExitAvta");
            return avatar;
        }

        /// <summary>
        /// The shop: tabs (money, gold, my balls, bag), the item list, and the item prefab: 0 icon with its
        /// name, 1 price with money and gold marks, 2 stats, 3 buy, 4 use, 5 in use.
        /// </summary>
        static void Shop(Transform canvas, UIManager ui, ShopLoad shopLoad, GameAvatarSystem avatar, GameObject loading, Transform prefabs)
        {
            GameObject panel = Panel("ShopPanel", canvas);
            Make.Set(ui, "ShopPanel", panel);
            // The three tabs call ShopLoad. The bag tab added next calls UIManager instead, so it
            // goes into the same Tabs node as child 3 and gets its hidden Selected marker by hand.
            Transform tabs = Tabs(panel.transform, shopLoad, "Money", "OnClick_Ball", "Gold", "OnClick_HighBall", "Mine", "OnClick_MyBall");
            Transform bagTab = Make.Button("Bag", tabs, ui, "OnClick_avtarShop").transform.GetChild(0);
            bagTab.name = "Selected";
            bagTab.gameObject.SetActive(false);
            // Items go under List/Items, and the slider is a sibling of List.
            GameObject list = Make.Node("List", panel.transform);
            Transform items = Make.Node("Items", list.transform).transform;
            Slider slider = Make.Node<Slider>("Slider", panel.transform);
            Make.Button("Close", panel.transform, ui, "OnClick_ExitShopPanel");

            GameObject item = Make.Node("ShopItem", prefabs);
            // The children are made in the order the summary lists: Icon with Name, Price with its
            // Money and Gold marks, Stats, Buy, Use, InUse.
            item.AddComponent<PartID>();
            Make.Text("Name", Make.Image("Icon", item.transform).transform);
            Text price = Make.Text("Price", item.transform);
            Make.Image("Money", price.transform, "money");
            Make.Image("Gold", price.transform, "gold");
            Make.Text("Stats", item.transform);
            GameObject buy = Make.Text("Buy", item.transform, "购买").gameObject;
            // The buy script gets the loading panel and is wired to the Buy text itself, which
            // becomes the button.
            Make.Set(buy.AddComponent<ShopBuy>(), "Loading", loading);
            Wire(buy, buy.GetComponent<ShopBuy>(), "OnClick_BuyBall");
            GameObject use = Make.Text("Use", item.transform, "使用").gameObject;
            Wire(use, use.AddComponent<UseBall>(), "OnClick_UseBall");
            // Use and InUse start hidden, so a fresh item shows only Buy.
            use.SetActive(false);
            Make.Text("InUse", item.transform, "使用中").gameObject.SetActive(false);

            // Make.Set fills ShopLoad's fields by name; the tabs are given as its "Button".
            Make.Set(shopLoad, "ShopItem", item);
            Make.Set(shopLoad, "ShopGroup", items);
            Make.Set(shopLoad, "Button", tabs);
            Make.Set(shopLoad, "List", list);
            Make.Set(shopLoad, "slider", slider);
            shopLoad.gameAva = avatar;
        }

        /// <summary>One bag kind: 0 count, 1 state (0 none, 1 open), 2 buy; the model to open sits under the bag models.</summary>
        static GameObject Bag(string name, Transform panel, OpenBag openBag, string open, string buy, Transform models)
        {
            Transform bag = Make.Node(name, panel).transform;
            // Creating Count, State and Buy in this order gives the child indices the summary
            // names; State holds None and then Open.
            Make.Text("Count", bag, "0个");
            Transform state = Make.Node("State", bag).transform;
            Make.Text("None", state, "无");
            Make.Button("Open", state, openBag, open);
            Make.Button("Buy", bag, openBag, buy);

            // A model with the same name goes under the bag models with an Animator and an Effect
            // particle system, and starts hidden.
            GameObject model = Make.Node(name, models, false);
            model.AddComponent<Animator>();
            Make.Node<ParticleSystem>("Effect", model.transform, false);
            model.SetActive(false);
            return model;
        }

        /// <summary>
        /// Bags: children 0-2 are the low, medium and high bags (UIManager reads their counts by index); the
        /// open view taps to open one (OpengBagControl) and reveals up to three parts on the cards.
        /// </summary>
        static void Bags(Transform canvas, UIManager ui, GameResources resources)
        {
            GameObject panel = Panel("BagPanel", canvas);
            OpenBag openBag = panel.AddComponent<OpenBag>();
            openBag.resources = resources;
            Transform models = Make.Node("BagModels", canvas, false).transform;
            // These are made first, so the three bags are the panel's children 0, 1 and 2 in this
            // order.
            GameObject low = Bag("LowBag", panel.transform, openBag, "OnClick_GreenBag", "OnClick_BuyLowBag", models);
            GameObject medium = Bag("MediumBag", panel.transform, openBag, "OnClick_WhirtBag", "OnClick_BuyMedium", models);
            GameObject high = Bag("HighBag", panel.transform, openBag, "OnClick_GoldBag", "OnClick_BuyHigh", models);
            Make.Set(ui, "OpenBag", panel);
            // The State nodes are found by path under the panel, so these names must match the
            // ones Bag gave.
            Make.Set(ui, "lowPackageBtn", panel.transform.Find("LowBag/State"));
            Make.Set(ui, "medumPackageBtn", panel.transform.Find("MediumBag/State"));
            Make.Set(ui, "highPackageBtn", panel.transform.Find("HighBag/State"));

            GameObject tips = Panel("Tips", panel.transform);
            Make.Text("Text", tips.transform, "背包不足");
            // Tips closes itself by switching its own object off.
            Make.Button("Close", tips.transform, tips, "SetActive", "false");

            GameObject open = Panel("Open", panel.transform);
            OpengBagControl control = open.AddComponent<OpengBagControl>();
            Transform position = Make.Node("PackagePos", open.transform).transform;
            GameObject cards = Panel("Cards", open.transform);
            // The three cards share one sprite, and each is wired as a button that opens that
            // card.
            Image up = Make.Image("Up", cards.transform, "card");
            Image left = Make.Image("Left", cards.transform, "card");
            Image right = Make.Image("Right", cards.transform, "card");
            Wire(up.gameObject, control, "OnClick_OpenUp");
            Wire(left.gameObject, control, "OnClick_OpenLeft");
            Wire(right.gameObject, control, "OnCLick_OpenRight");
            Make.Button("Back", cards.transform, control, "OnClick_cardPanelExit");
            GameObject reward = Panel("Reward", open.transform);
            Make.Text("Text", reward.transform, "获得奖励");
            Make.Button("Exit", open.transform, control, "OnClick_Exit");
            // The card's back, put on the cards before each opening.
            Image back = Make.Image("Card", open.transform, "card");
            back.gameObject.SetActive(false);
            Make.Set(control, "testImage", back);
            Make.Set(control, "PackagePos", position);
            // zeroPos is the bag models' parent node.
            Make.Set(control, "zeroPos", models);
            Make.Set(control, "cardPanl", cards);
            Make.Set(control, "panel", reward);
            Make.Set(control, "TipsPanel", tips);
            // The three cards go to S_Up, S_Right and S_Down in the order up, left, right.
            Make.Set(control, "S_Up", up);
            Make.Set(control, "S_Right", left);
            Make.Set(control, "S_Down", right);

            // OpenBag gets the open view, the same PackagePos as the control, the three hidden
            // models and the same Tips.
            Make.Set(openBag, "open", open);
            Make.Set(openBag, "PackagePos", position);
            Make.Set(openBag, "lowPackage", low);
            Make.Set(openBag, "mediumPackage", medium);
            Make.Set(openBag, "highPackage", high);
            Make.Set(openBag, "TipsPanel", tips);
            Make.Button("Close", panel.transform, ui, "OnClick_ExitBackage");
        }

        /// <summary>The turntable: the daily and gold wheels, eight slots (0 holds the prize), spin, the prize tip.</summary>
        static void Turntable(Transform canvas, UIManager ui, GameResources resources)
        {
            GameObject panel = Panel("Turntable", canvas);
            // Both scripts sit on the turntable panel: Turntable holds the two wheels and the
            // exit, and TurintableControl holds everything else.
            Turntable turntable = panel.AddComponent<Turntable>();
            TurintableControl control = panel.AddComponent<TurintableControl>();
            Make.Set(turntable, "LuckOrdinary", Make.Image("LuckOrdinary", panel.transform, "wheel").gameObject);
            Make.Set(turntable, "LuckGold", Make.Image("LuckGold", panel.transform, "wheel_gold").gameObject);
            Transform pan = Make.Node<Animator>("Pan", panel.transform).transform;
            // Eight slots, each an Icon and a Value, are added to rewordList in order, so list
            // index i is Slot i and index 0 is the prize slot.
            for (int i = 0; i < 8; i++)
            {
                Transform slot = Make.Node("Slot" + i, pan).transform;
                Make.Image("Icon", slot);
                Make.Text("Value", slot);
                control.rewordList.Add(slot.gameObject);
            }
            Make.Set(control, "panAnim", pan.GetComponent<Animator>());
            Make.Set(control, "dengAnim", Make.Node<Animator>("Lights", panel.transform));
            Make.Set(control, "BackAnim", Make.Node<Animator>("Back", panel.transform));
            Make.Set(control, "topAnim", Make.Node<Animator>("Top", panel.transform));
            Transform prizes = Make.Node("Prizes", panel.transform).transform;
            // The prize images sit under a hidden Prizes node.
            prizes.gameObject.SetActive(false);
            Make.Set(control, "gold", Make.Image("Gold", prizes, "gold"));
            Make.Set(control, "monery", Make.Image("Money", prizes, "money"));
            Make.Set(control, "green_bag", Make.Image("LowBag", prizes, "bag_low"));
            Make.Set(control, "white_bag", Make.Image("MediumBag", prizes, "bag_medium"));
            Make.Set(control, "gold_bag", Make.Image("HighBag", prizes, "bag_high"));
            Make.Set(control, "StartTurntable", Make.Button("Start", panel.transform, control, "OnClick_StartButton"));
            Make.Set(control, "Exit", Make.Button("Exit", panel.transform, turntable, "ExitTurntable"));
            // The prize tip: its first child is the obtain button.
            GameObject tips = Panel("Tips", panel.transform);
            // Obtain is made first, so it is the tip's child 0, and its Text comes after it.
            Make.Set(control, "Obtain", Make.Button("Obtain", tips.transform, control, "OnClick_Obtain"));
            Make.Set(control, "ObtainText", Make.Text("Text", tips.transform));
            Make.Set(control, "Tips", tips);
            GameObject effect = Make.Node("Effect", panel.transform);
            // The effect starts hidden.
            effect.SetActive(false);
            Make.Set(control, "TeXiao", effect);
            Make.Set(control, "gameResources", resources);
            Make.Set(ui, "TurnTable", panel);
        }

        /// <summary>
        /// Tasks, and the task prefab: 0 icon, 1 name and reward, 2 progress, 3 claim (FinishBtn: 0 label,
        /// 1 claimable mark, 2 the cover shown until the goal is reached).
        /// </summary>
        static void Tasks(Transform canvas, UIManager ui, TargetPanelControl control, GameResources resources, GameObject loading, Transform prefabs)
        {
            GameObject panel = Panel("TargetPanel", canvas);
            // The task list goes under Tasks, and Close calls the task control rather than
            // UIManager.
            Transform tasks = Make.Node("Tasks", panel.transform).transform;
            Make.Button("Close", panel.transform, control, "OnClick_ExitTargetPanel");

            GameObject item = Make.Node("TargetItem", prefabs);
            // The children are made in the order the summary gives: Icon, Info with Name and
            // Reward, Progress, Finish.
            Make.Image("Icon", item.transform, "task");
            Transform info = Make.Node("Info", item.transform).transform;
            Make.Text("Name", info);
            Make.Text("Reward", info);
            Make.Text("Progress", item.transform);
            GameObject finish = Make.Node("Finish", item.transform);
            FinishBtn button = finish.AddComponent<FinishBtn>();
            button.resources = resources;
            // The Finish node itself is the button, and its children are Label, Claim and Cover in
            // that order.
            Wire(finish, button, "OnClick_Finish");
            Make.Text("Label", finish.transform, "领取");
            Make.Image("Claim", finish.transform, "claim");
            Make.Text("Cover", finish.transform, "未完成");

            // The control gets the template, its list node, its panel and the loading panel.
            Make.Set(control, "targetItem", item);
            Make.Set(control, "Group", tasks);
            Make.Set(control, "TargetPanel", panel);
            control.Loading = loading;
            Make.Set(ui, "TargetPanel", panel);
            // The Tasks button first opens the panel through UIManager and then calls the
            // control's OnClick_Target.
            Button open = Make.Button("Tasks", canvas.Find("MenuButtons"), ui, "OnClick_TargetPanel");
            open.onClick.AddPersistentListener(control, "OnClick_Target");
        }

        /// <summary>A reward's state object: TypeID and Pay, children 0 limit reached, 1 claim, 2 not reached.</summary>
        static GameObject RewardState(Transform parent, GameObject loading, int payID)
        {
            GameObject state = Make.Node("State", parent);
            // TypeID and Pay share the state object, and payID is handed to Pay as given.
            state.AddComponent<TypeID>();
            Pay pay = state.AddComponent<Pay>();
            pay.payID = payID;
            Make.Set(pay, "Loading", loading);
            // Done, Claim and Locked are children 0, 1 and 2, all hidden; Claim is a button that
            // calls Pay_btn.
            Make.Text("Done", state.transform, "已领取").gameObject.SetActive(false);
            Wire(Make.Text("Claim", state.transform, "领取").gameObject, pay, "Pay_btn").gameObject.SetActive(false);
            Make.Text("Locked", state.transform, "未达成").gameObject.SetActive(false);
            return state;
        }

        /// <summary>Activities: tabs 0 first top-up, 1 daily, 2 single, 3 accumulated, 4 preview; their info texts 0-3.</summary>
        static void Activity(Transform canvas, UIManager ui, GameObject loading, Transform prefabs)
        {
            GameObject panel = Panel("ActivityPanel", canvas);
            ActivityControl control = panel.AddComponent<ActivityControl>();
            // There are five tabs in this order, and only the first four have an info text.
            Transform tabs = Tabs(panel.transform, control, "First", "OnClick_First", "Daily", "OnClick_Everyday",
                "Single", "OnClick_Single", "Accumulated", "OnClick_Accumulate", "Preview", "OnClick_Preview");
            Transform texts = Make.Node("Info", panel.transform).transform;
            // The info texts follow tab order as children 0 to 3.
            Make.Text("First", texts, "首次充值任意金额即可领取");
            Make.Text("Daily", texts, "每日累计充值达到金额可领取");
            Make.Text("Single", texts, "每日单笔充值达到金额可领取");
            Make.Text("Accumulated", texts, "累计充值达到金额可领取");
            GameObject first = Make.Node("FirstPanel", panel.transform);
            Transform firstInfo = Make.Image("Gift", first.transform).transform;
            // The first top-up reward uses payID 0, as does the activity item template below.
            RewardState(firstInfo, loading, 0);
            GameObject other = Make.Node("OtherPanel", panel.transform);
            Text payText = Make.Text("PayText", other.transform);
            Transform items = Make.Node("Items", other.transform).transform;
            // The panel for the other tabs starts hidden, so the first top-up view is what shows
            // first.
            other.SetActive(false);
            Make.Button("Close", panel.transform, ui, "OnClick_ExitActivityPanel");

            GameObject item = Make.Image("ActivityItem", prefabs).gameObject;
            RewardState(item.transform, loading, 0);
            GameObject news = Make.Image("NewsItem", prefabs).gameObject;
            // The news template holds only a TypeID on a child named State.
            Make.Node<TypeID>("State", news.transform);

            Make.Set(control, "FirstPanel", first);
            Make.Set(control, "OtherPanel", other);
            Make.Set(control, "Info", texts);
            Make.Set(control, "Button", tabs);
            Make.Set(control, "PayText", payText);
            Make.Set(ui, "ActivityPanel", panel);
            Make.Set(ui, "FirstPanel_Info", firstInfo);
            Make.Set(ui, "Group", items);
            Make.Set(ui, "ActivityItem", item);
            Make.Set(ui, "NewsItem", news);
        }

        /// <summary>Top-up: money and gold tabs, the goods list, the pay item prefab.</summary>
        static void Pay(Transform canvas, UIManager ui, PayControl control, GameObject loading, Transform prefabs)
        {
            GameObject panel = Panel("PayPanel", canvas);
            // Two tabs, both calling PayControl.
            Transform tabs = Tabs(panel.transform, control, "Money", "OnClick_isMonery", "Gold", "OnClick_isGold");
            Transform items = Make.Node("Items", panel.transform).transform;
            Make.Button("Close", panel.transform, ui, "OnClick_ExitPay");

            GameObject item = Make.Image("PayItem", prefabs).gameObject;
            Pay pay = item.AddComponent<Pay>();
            Make.Set(pay, "Loading", loading);
            // The template itself is the button and calls Pay_btn on its own Pay.
            Wire(item, pay, "Pay_btn");

            // The goods list node is shared: PayControl has it as PayGroup and UIManager as
            // Group_pay.
            Make.Set(control, "PayGroup", items);
            Make.Set(control, "Btn", tabs);
            Make.Set(ui, "PayPanel", panel);
            Make.Set(ui, "Group_pay", items);
            Make.Set(ui, "PayItem", item);
        }

        /// <summary>Gift packs: four slots (limited, newbie, fashion, value), each with its buy button as child 1.</summary>
        static void Gifts(Transform canvas, UIManager ui, GiftsControl control, GameObject loading)
        {
            GameObject panel = Panel("GiftsPanel", canvas);
            Transform packs = Make.Node("Packs", panel.transform).transform;
            // The loop order makes the packs children 0 to 3 as limited, newbie, fashion, value;
            // in each pack, Title is child 0 and Buy child 1.
            foreach (string name in new[] { "Limited", "Newbie", "Fashion", "Value" })
            {
                GameObject pack = Make.Image(name, packs).gameObject;
                pack.AddComponent<TypeID>();
                Make.Text("Title", pack.transform, name);
                GameObject buy = Make.Text("Buy", pack.transform, "购买").gameObject;
                Pay pay = buy.AddComponent<Pay>();
                Make.Set(pay, "Loading", loading);
                Wire(buy, pay, "Pay_btn");
                // Every pack starts hidden.
                pack.SetActive(false);
            }
            GiftsPayAnim anim = panel.AddComponent<GiftsPayAnim>();
            // The glow animator goes to GiftsPayAnim.
            Make.Set(anim, "anim", Make.Node<Animator>("Glow", panel.transform));
            Make.Button("Close", panel.transform, ui, "OnClick_ExitGiftsPanel");
            // The packs node is shared by GiftsControl and UIManager.
            Make.Set(control, "ImageGroup", packs);
            Make.Set(ui, "GiftsGroup", packs);
            Make.Set(ui, "GiftsPanel", panel);
        }

        static void Help(Transform canvas, UIManager ui)
        {
            GameObject tips = Panel("Tips", canvas);
            Make.Text("Text", tips.transform, "滑动屏幕投篮，进球越多奖励越多");
            Make.Button("Close", tips.transform, ui, "OnClick_ExitTips");
            Make.Set(ui, "Tips", tips);
        }

        /// <summary>Free resources: the menu button asks for the countdown and opens the claim panel.</summary>
        static void FreeResources(Transform canvas)
        {
            GameObject go = Make.Node("FreeResources", canvas);
            TimeReceive receive = go.AddComponent<TimeReceive>();
            // The claim panel hangs under the FreeResources node, which holds TimeReceive.
            GameObject panel = Panel("Receive", go.transform);
            Make.Set(receive, "Receive", panel);
            Make.Set(receive, "Receive_time", Make.Text("Time", panel.transform));
            // Claim or wait: whichever the back end's countdown says.
            GameObject claim = Make.Button("Claim", panel.transform, receive, "OnClick_Receive").gameObject;
            GameObject wait = Make.Text("Wait", panel.transform, "未到领取时间").gameObject;
            // Claim and Wait both start hidden; TimeReceive gets both, plus the hidden effect.
            claim.SetActive(false);
            wait.SetActive(false);
            Make.Set(receive, "ok_Receiv", claim);
            Make.Set(receive, "no_Receiv", wait);
            GameObject effect = Make.Node("Effect", panel.transform);
            effect.SetActive(false);
            Make.Set(receive, "texiao", effect);
            Make.Button("Close", panel.transform, panel, "SetActive", "false");
            // The Free button calls TimeReceive first and then opens the panel; Close only hides
            // the panel.
            Button open = Make.Button("Free", canvas.Find("MenuButtons"), receive, "OnClick_Receiv_tiem");
            open.onClick.AddPersistentListener(panel, "SetActive", "true");
        }

        /// <summary>Rename: the menu's sign-in asks NewName whether the user still needs a name.</summary>
        static void Rename(Transform canvas, GameClientMenu menu)
        {
            GameObject go = Make.Node("NewName", canvas);
            NewName newName = go.AddComponent<NewName>();
            GameObject panel = Panel("NewNamePanel", go.transform);
            InputField input = Make.Node<InputField>("Name", panel.transform);
            input.textComponent = Make.Text("Text", input.transform);
            Make.Set(newName, "Peoplename", input);
            GameObject tip = Make.Text("Tip", panel.transform, "名字不能为空").gameObject;
            // The tip starts hidden.
            tip.SetActive(false);
            Make.Set(newName, "tipsText", tip);
            Make.Set(newName, "NewNamePanel", panel);
            Make.Button("Confirm", panel.transform, newName, "OnClick_Confirm");
            // Without a client menu in the scene there is no sign-in hook, but the panel is still
            // built.
            if (menu != null)
            {
                // A missing onLogin event is created first, so the listener always has an event to
                // join; Names is appended after any listeners already there.
                if (menu.onLogin == null)
                {
                    menu.onLogin = new UnityEngine.Events.UnityEvent();
                }
                menu.onLogin.AddPersistentListener(newName, "Names");
            }
        }
    }
}
