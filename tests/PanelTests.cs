/*
 * Plays the main menu's panels and the lobby's top bar and sale through clicks on the running
 * client. Each test starts with a fresh back end and resets the static state that the menu scripts
 * keep between loads. __Start signs a device in and waits until the menu has settled, with the
 * turntable, loading overlay and tutorial redirect resolved. __Click, __Items and __Text then
 * drive and read the UI. After each purchase or claim, __SameMoney checks that the client's money
 * and gold match the back end's record. Tests that need a failing request point the user's URL at
 * a free port and run the coroutine themselves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using cn.cmgame.billing.api;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// C12-C22: the main scene's panels from their buttons, as a player would, after the client's own start-up and
// sign-in against the back end stand-in (in process); the lobby's top bar and sale (C18, C20) in the lobby.
public class PanelTests : GameTest
{
    public PanelTests()
    {
        // A new start of the player: the game's statics as the scripts load them.
        Turntable.isDay = true;
        // isFirst starts false, so the wait on it in __Start passes only once the turntable has
        // opened itself in this run.
        TurintableControl.isFirst = false;
        // The avatar system's cached database, asset and part map are private statics; they are
        // cleared through reflection so one test's content cannot carry into the next.
        foreach (string name in new[] { "__database", "__asset", "__partMap" })
        {
            typeof(GameAvatarSystem).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }
        // TargetPanelControl's private isStart is set back to true in the same way.
        typeof(TargetPanelControl).GetField("isStart", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, true);
        // The back end runs before any client starts, so a test may still change its clock or seed
        // before calling __Start.
        StartBackend();
    }

    public override void Dispose()
    {
        // paid is a static that the top-up test sets; clearing it keeps billing unpaid for the
        // next test.
        GamePayUnity.paid = false;
        base.Dispose();
    }

    /// <summary>Starts the client on its empty data folder as the device uid and waits for the signed-in menu.</summary>
    private static GameUserData __Start(string uid, string channel = "Channel")
    {
        // The channel is static and set before start-up, so the client reads the test's value from
        // its first frame.
        Settings.channel = channel;
        StartClient(uid);
        // Signed in, and the menu's UI manager is present.
        Until(() => GameClientMain.instance.isLogin && GameObject.Find("Canvas/UIManager") != null);
        // UILoad's check has answered (the day's free spin opens the turntable by itself, else the wheel is not
        // free today); the tasks share the loading overlay and may hide it first. A new user leaves for the tutorial.
        Until(() => TurintableControl.isFirst || !Turntable.isDay || GameUserData.instance.flag == 0);
        // Then the loading overlay is gone, and two more frames let the panels' start code run.
        Until(() => GameObject.Find("Canvas/Loading") == null);
        HostConsole.Frames(2);
        return GameUserData.instance;
    }

    private static void __Click(string path)
    {
        HostConsole.Click(HostConsole.Find(path), Vector2.zero);
        // One engine step, so the click's immediate effects are visible to the next lookup.
        EngineLoop.Step();
    }

    private static void __Click(Transform t)
    {
        HostConsole.Click(t.gameObject, Vector2.zero);
        EngineLoop.Step();
    }

    private static bool __Shown(string path)
    {
        return GameObject.Find(path) != null;
    }

    private static string __Text(string path)
    {
        return HostConsole.Find(path).GetComponent<Text>().text;
    }

    /// <summary>The active children of a list.</summary>
    private static Transform[] __Items(string path)
    {
        return __Items(HostConsole.Find(path).transform);
    }

    private static Transform[] __Items(Transform list)
    {
        // Direct children only, and only those whose own active flag is set; inactive rows are
        // skipped.
        return list.Cast<Transform>().Where(t => t.gameObject.activeSelf).ToArray();
    }

    private Backend.User __Backend(string uid)
    {
        return backend.game.Get(uid);
    }

    /// <summary>
    /// The client's money and gold must equal the back end's after every change, so a purchase is
    /// never counted on one side only.
    /// </summary>
    private void __SameMoney(GameUserData user, string uid)
    {
        Assert.Equal(__Backend(uid).money, user.money);
        Assert.Equal(__Backend(uid).gold, user.gold);
    }

    [Fact]
    public void Avatar_ListsOwnedPartsSortedByStatsWearsThemAndTurnsOnDrag()
    {
        GameUserData user = __Start("ace");
        Transform avatar = HostConsole.Find("Canvas/Avatar").transform;
        Transform instance = avatar.GetComponentInChildren<AvatarSystem>().transform;
        // ace starts out wearing the blue shirt.
        Assert.NotNull(instance.Find("shirt_blue"));

        __Click("Canvas/MenuButtons/Dress");
        // The style list opens from ParentStyle(Clone); its active children are the part groups in
        // this order, with shirt third.
        __Click("Canvas/AvatarPanel/Groups/ParentStyle(Clone)");
        Transform[] groups = __Items("Canvas/AvatarPanel/Groups");
        Assert.Equal(new[] { "clothes", "hair", "shirt", "pants", "shoes", "band" }, groups.Select(g => g.Find("Icon").GetComponent<Image>().sprite.name));
        __Click(groups[2]);

        // The owned shirts, highest stat total first (red: energy 3, catch 2; blue: energy 1); the worn one is on.
        Transform[] rows = __Items("Canvas/AvatarPanel/Parts");
        Assert.Equal(new[] { "shirt_red", "shirt_blue" }, rows.Select(r => r.Find("Icon").GetComponent<Image>().sprite.name));
        Assert.Equal(new[] { "3", "2" }, __Items(rows[0].Find("Stats")).Select(t => t.GetComponent<Text>().text));
        Assert.False(rows[0].GetComponent<Toggle>().isOn);
        Assert.True(rows[1].GetComponent<Toggle>().isOn);

        // Choosing red swaps the part on the avatar and in usedPartNames.
        __Click(rows[0]);
        Assert.NotNull(instance.Find("shirt_red"));
        Assert.Null(instance.Find("shirt_blue"));
        Assert.Contains("shirt_red", user.usedPartNames);
        Assert.DoesNotContain("shirt_blue", user.usedPartNames);
        // Opening another group, whose worn row is marked on, keeps the shirt worn.
        __Click(groups[1]);
        __Click(groups[2]);
        Assert.NotNull(instance.Find("shirt_red"));
        Assert.Contains("shirt_red", user.usedPartNames);

        // A drag turns the avatar; resetTime (4 s) later it turns back.
        float yaw = avatar.eulerAngles.y;
        HostConsole.Drag(HostConsole.Find("Canvas/AvatarPanel/DragArea"), new Vector2(120f, 0f));
        // 30 frames, 0.6 s, are enough to see the turn.
        HostConsole.Frames(30);
        Assert.NotEqual(yaw, avatar.eulerAngles.y);
        // 400 frames are 8 s, past the 4 s resetTime. Adding 361 keeps the difference positive
        // before the modulo, so a yaw within a degree either side passes: an angle 0.5° below
        // gives 359.5 − 0 + 361 = 720.5, and 720.5 % 360 = 0.5.
        HostConsole.Frames(400);
        Assert.InRange((avatar.eulerAngles.y - yaw + 361f) % 360f, 0f, 2f);
    }

    [Fact]
    public void Avatar_ABandHidesTheLongHairsTopAndShowsItsKnotOverHair()
    {
        __Start("ace");
        GameAvatarSystem avatar = HostConsole.Find("Canvas/Avatar").GetComponent<GameAvatarSystem>();
        Transform instance = avatar.GetComponentInChildren<AvatarSystem>().transform;

        // With long hair alone, its top piece shows.
        avatar.AddPart("hair_long");
        Assert.True(instance.Find("hair_long_top").gameObject.activeSelf);
        // A band hides the hair's top and shows the band's knot; removing the band brings the top
        // back.
        avatar.AddPart("band_red");
        Assert.False(instance.Find("hair_long_top").gameObject.activeSelf);
        Assert.True(instance.Find("band_red_knot").gameObject.activeSelf);
        avatar.RemoveParts("band");
        Assert.True(instance.Find("hair_long_top").gameObject.activeSelf);
        // With no hair worn, the gold band's knot stays hidden.
        avatar.RemoveParts("hair");
        avatar.AddPart("band_gold");
        Assert.False(instance.Find("band_gold_knot").gameObject.activeSelf);
    }

    [Fact]
    public void Shop_ListsItemsUnderMoneyAndGoldTabsBuysAndEquipsABall()
    {
        GameUserData user = __Start("ace");
        __Click("Canvas/MenuButtons/Shop");
        // The names of the listed items, in list order.
        Func<string[]> shown = () => __Items("Canvas/ShopPanel/List/Items").Select(t => t.Find("Icon/Name").GetComponent<Text>().text).ToArray();
        Assert.Equal(new[] { "Fire Ball", "Ice Ball", "Thunder Ball" }, shown());
        __Click("Canvas/ShopPanel/Tabs/Gold");
        Assert.Equal(new[] { "Star Ball", "Gold Ball", "Rainbow Ball" }, shown());

        __Click("Canvas/ShopPanel/Tabs/Money");
        Transform ice = __Items("Canvas/ShopPanel/List/Items")[1];
        // The ice ball costs 12000 money, and ace starts with 150000.
        Assert.Equal("12000", ice.Find("Price").GetComponent<Text>().text);
        __Click(ice.Find("Buy"));
        // The purchase is done once the part is in the client's list; the bought ball then leaves
        // the money tab.
        Until(() => user.partNames.Contains("ball_ice"));
        Assert.Equal(150000 - 12000, user.money);
        __SameMoney(user, "ace");
        Assert.Contains("ball_ice", __Backend("ace").parts);
        Assert.Equal(new[] { "Fire Ball", "Thunder Ball" }, shown());

        // My balls: the one in use, then the others with a use button.
        __Click("Canvas/ShopPanel/Tabs/Mine");
        Transform[] mine = __Items("Canvas/ShopPanel/List/Items");
        // The Mine tab lists the ball in use first, with its in-use mark.
        Assert.Equal(new[] { "Classic Ball", "Fire Ball", "Ice Ball" }, mine.Select(t => t.Find("Icon/Name").GetComponent<Text>().text));
        Assert.True(mine[0].Find("InUse").gameObject.activeSelf);
        // Using the ice ball replaces the classic ball among the worn parts.
        __Click(mine[2].Find("Use"));
        Assert.Contains("ball_ice", user.usedPartNames);
        Assert.DoesNotContain("ball_classic", user.usedPartNames);
    }

    [Fact]
    public void Shop_APartTheAvatarDatabaseLacksIsLeftOutOfTheList()
    {
        // The back end sells a ball newer than the client's content.
        Backend.Seed seed = Seed;
        // The extra item is put first, so it would head the list if it were shown; since the
        // client's avatar database has no ball_new, it is left out.
        seed.items = new[] { new Backend.Item { name = "ball_new", id = 7, money = 100 } }.Concat(seed.items).ToArray();
        __Start("ace");
        __Click("Canvas/MenuButtons/Shop");
        // Waiting for the loading overlay to close means the list is complete when it is read.
        Until(() => !__Shown("Canvas/Loading"));
        Assert.Equal(new[] { "Fire Ball", "Ice Ball", "Thunder Ball" }, __Items("Canvas/ShopPanel/List/Items").Select(t => t.Find("Icon/Name").GetComponent<Text>().text));
    }

    [Fact]
    public void Shop_BuyingWithTooLittleMoneyOpensThePayPanel()
    {
        GameUserData user = __Start("rookie");
        __Click("Canvas/MenuButtons/Shop");
        // rookie has 300 money, too little for the first item; the pay panel opens and nothing
        // changes on either side.
        __Click(__Items("Canvas/ShopPanel/List/Items")[0].Find("Buy"));
        Until(() => __Shown("Canvas/PayPanel"));
        Assert.Equal(300, user.money);
        Assert.DoesNotContain("ball_fire", __Backend("rookie").parts);
    }

    [Fact]
    public void Bags_BuyOneWithMoneyOpenItAndSeeItsPartMarkedNew()
    {
        GameUserData user = __Start("ace");
        __Click("Canvas/MenuButtons/Bag");
        // ace owns two low bags, one medium and no high bag; a kind with none left shows its None
        // state.
        Assert.Equal(new[] { "2个", "1个", "0个" }, new[] { "LowBag", "MediumBag", "HighBag" }.Select(b => __Text("Canvas/BagPanel/" + b + "/Count")));
        Assert.True(__Shown("Canvas/BagPanel/HighBag/State/None"));

        // Buying a low bag with money raises its count to 3 on both sides and shows the open view.
        __Click("Canvas/BagPanel/LowBag/Buy");
        Until(() => __Shown("Canvas/BagPanel/Open"));
        Assert.Equal("3个", __Text("Canvas/BagPanel/LowBag/Count"));
        Assert.Equal(3, __Backend("ace").lowPackage);
        __SameMoney(user, "ace");

        // A tap opens the bag shown: one part, revealed on its card.
        int parts = user.partNames.Length;
        // A mouse press opens the bag on show: the count drops to 2 on both sides, and exactly one
        // part is added and marked new.
        Input.__PressMouseButton(0);
        EngineLoop.Step();
        Until(() => __Shown("Canvas/BagPanel/Open/Cards/Up"));
        Assert.Equal(2, user.lowPackage);
        Assert.Equal(2, __Backend("ace").lowPackage);
        Assert.Equal(parts + 1, user.partNames.Length);
        string part = user.newPartNames.Single();
        Assert.Contains(part, __Backend("ace").parts);
        __Click("Canvas/BagPanel/Open/Cards/Up");
        // Tapping the face-down card flips it to the part's sprite.
        Until(() => HostConsole.Find("Canvas/BagPanel/Open/Cards/Up").GetComponent<Image>().sprite.name == part);

        // Back in the menu the new part's group is marked until the part is worn.
        GameObject menu = HostConsole.Find("Canvas");
        // Reloading the main scene destroys the old canvas; Unity's == then reports the held
        // reference as null.
        GameClientMain.instance.LoadMainScene();
        Until(() => menu == null && __Shown("Canvas/Avatar"));
        __Click("Canvas/MenuButtons/Dress");
        __Click("Canvas/AvatarPanel/Groups/ParentStyle(Clone)");
        // The part's group in the avatar database picks out its group row, whose New mark stays on
        // until the part is worn.
        string group = GameAvatarSystem.database.parts[part].group;
        Transform style = __Items("Canvas/AvatarPanel/Groups").Single(g => g.Find("Icon").GetComponent<Image>().sprite.name == group);
        Assert.True(style.Find("New").gameObject.activeSelf);
        HostConsole.Find("Canvas/Avatar").GetComponent<GameAvatarSystem>().AddPart(part);
        Assert.False(style.Find("New").gameObject.activeSelf);
    }

    [Fact]
    public void Bags_ATapOnABagWithNoneLeftSendsNothingAndLeavesNoLoading()
    {
        __Start("ace");
        __Click("Canvas/MenuButtons/Bag");
        // The high bag, of which ace has none, shown by its own handler.
        HostConsole.Find("Canvas/BagPanel").GetComponent<OpenBag>().OnClick_GoldBag();
        // The tap that would open the bag must send no request, so no loading overlay appears
        // while the open view stays.
        Input.__PressMouseButton(0);
        EngineLoop.Step();
        Assert.True(__Shown("Canvas/BagPanel/Open"));
        Assert.False(__Shown("Canvas/Loading"));
    }

    [Fact]
    public void Turntable_TheDailySpinIsFreeAndOpensItselfLaterSpinsCostTwoGold()
    {
        GameUserData user = __Start("ace");
        // The day's spin is free, so the ordinary wheel shows and the gold wheel does not.
        Assert.True(__Shown("Canvas/Turntable/LuckOrdinary"));
        Assert.False(__Shown("Canvas/Turntable/LuckGold"));

        __Click("Canvas/Turntable/Start");
        Until(() => __Shown("Canvas/Turntable/Tips"));
        // The result text starts with the prize message.
        Assert.StartsWith("恭喜：获得了", __Text("Canvas/Turntable/Tips/Text"));
        Assert.True(__Backend("ace").spun);
        // ace starts with 60 gold, and the free spin's prize adds either 0 or 10 gold.
        Assert.Contains(__Backend("ace").gold - 60, new[] { 0, 10 });
        __SameMoney(user, "ace");

        __Click("Canvas/Turntable/Tips/Obtain");
        // After collecting the prize the gold wheel shows, and a spin now costs 2 gold.
        Until(() => __Shown("Canvas/Turntable/LuckGold") && TurintableControl.cost_gold == 2);
        int gold = __Backend("ace").gold;
        __Click("Canvas/Turntable/Start");
        Until(() => __Shown("Canvas/Turntable/Tips"));
        // The change in gold plus the 2 gold paid is the prize: 0, 10 or 100.
        Assert.Contains(__Backend("ace").gold - gold + 2, new[] { 0, 10, 100 });
        __SameMoney(user, "ace");
    }

    [Fact]
    public void Tasks_CountGoalsByTypeAndAReachedTaskPaysItsReward()
    {
        GameUserData user = __Start("ace");
        // The task list must have loaded before the panel is opened.
        Until(() => user.tasks != null);
        __Click("Canvas/MenuButtons/Tasks");
        // Four task rows with targets 20, 5, 10 and 100, all at 0 progress.
        Until(() => !__Shown("Canvas/Loading") && __Items("Canvas/TargetPanel/Tasks").Length == 4);
        Assert.Equal(new[] { "累计进球(0/20)", "打板进球(0/5)", "空心进球(0/10)", "累计进球(0/100)" }, __Items("Canvas/TargetPanel/Tasks").Select(t => t.Find("Progress").GetComponent<Text>().text));

        // Goals as a match counts them: every goal counts for the plain tasks, each kind for its own.
        for (int i = 0; i < 5; i++)
        {
            // Five rebound goals and one net goal: every goal counts for the two plain tasks (6),
            // and each kind counts for its own task (5 and 1).
            user.AddTaskCount(GameUserData.TaskType.Rebound);
        }
        user.AddTaskCount(GameUserData.TaskType.Net);
        // Closing and reopening rebuilds the rows from the new counts.
        __Click("Canvas/TargetPanel/Close");
        __Click("Canvas/MenuButtons/Tasks");
        Until(() => !__Shown("Canvas/Loading") && __Items("Canvas/TargetPanel/Tasks").Length == 4);
        Transform[] tasks = __Items("Canvas/TargetPanel/Tasks");
        Assert.Equal(new[] { "累计进球(6/20)", "打板进球(5/5)", "空心进球(1/10)", "累计进球(6/100)" }, tasks.Select(t => t.Find("Progress").GetComponent<Text>().text));
        // The cover is on for the first task, which is not reached, and off for the rebound task,
        // which is.
        Assert.True(tasks[0].Find("Finish/Cover").gameObject.activeSelf);
        Assert.False(tasks[1].Find("Finish/Cover").gameObject.activeSelf);

        // Claiming the rebound task's reward raises gold from 60 to 62 and hides its claim button.
        __Click(tasks[1].Find("Finish"));
        Until(() => !tasks[1].Find("Finish/Claim").gameObject.activeSelf);
        Assert.Equal(62, user.gold);
        __SameMoney(user, "ace");
    }

    [Fact]
    public void Tasks_AClaimTheBackEndNeverGetsPaysNothing()
    {
        GameUserData user = __Start("ace");
        Until(() => user.tasks != null);
        for (int i = 0; i < 5; i++)
        {
            user.AddTaskCount(GameUserData.TaskType.Rebound);
        }
        // A free port with nothing listening, so the claim request fails.
        user.url = "http://127.0.0.1:" + FreePort() + "/user";
        bool paid = false, done = false;
        // A local coroutine waits for SubmitTask to finish before setting done, so the test knows
        // the failure has been handled.
        IEnumerator Submit()
        {
            yield return user.SubmitTask(1, () => paid = true);
            done = true;
        }
        user.StartCoroutine(Submit());
        Until(() => done);

        // The reward callback never runs and gold stays at 60.
        Assert.False(paid);
        Assert.Equal(60, user.gold);
    }

    [Fact]
    public void Activity_ButtonsShowClaimableReachedAndNotReached()
    {
        GameUserData user = __Start("ace");
        __Click("Canvas/MenuButtons/Activity");
        Until(() => __Shown("Canvas/ActivityPanel/FirstPanel"));
        // Two frames let the panel set its buttons' states.
        HostConsole.Frames(2);
        // Any spend unlocks the first top-up gift.
        Assert.True(__Shown("Canvas/ActivityPanel/FirstPanel/Gift/State/Claim"));

        __Click("Canvas/ActivityPanel/Tabs/Accumulated");
        // ace's top-up total label ends in 6; none of the five accumulated rewards is reached, and
        // the preview tab lists two.
        Assert.Equal("累计充值：6", __Text("Canvas/ActivityPanel/OtherPanel/PayText"));
        Transform[] items = __Items("Canvas/ActivityPanel/OtherPanel/Items");
        Assert.Equal(5, items.Length);
        Assert.All(items, t => Assert.True(t.Find("State/Locked").gameObject.activeSelf));
        __Click("Canvas/ActivityPanel/Tabs/Preview");
        Assert.Equal(2, __Items("Canvas/ActivityPanel/OtherPanel/Items").Length);

        __Click("Canvas/ActivityPanel/Tabs/First");
        // Claiming the first top-up gift adds the gold shirt and 20000 money, from 150000 to
        // 170000; on reopening the gift shows as done.
        __Click("Canvas/ActivityPanel/FirstPanel/Gift/State/Claim");
        Until(() => user.partNames.Contains("shirt_gold"));
        Assert.Equal(170000, user.money);
        __SameMoney(user, "ace");
        __Click("Canvas/ActivityPanel/Close");
        __Click("Canvas/MenuButtons/Activity");
        Until(() => __Shown("Canvas/ActivityPanel/FirstPanel/Gift/State/Done"));
        Assert.False(__Shown("Canvas/ActivityPanel/FirstPanel/Gift/State/Claim"));
    }

    [Fact]
    public void TopUp_MoneyAndGoldTabsPayingIsRefusedUntilTheBillingSaysPaid()
    {
        // The pay panel lists six money goods and four gold goods, identified by their sprites.
        GameUserData user = __Start("ace", "ChannelCm");
        __Click("Canvas/MenuButtons/Pay");
        Until(() => __Shown("Canvas/PayPanel"));
        Func<string[]> shown = () => __Items("Canvas/PayPanel/Items").Select(t => t.GetComponent<Image>().sprite.name).ToArray();
        Assert.Equal(new[] { "good21", "good22", "good23", "good24", "good25", "good26" }, shown());
        __Click("Canvas/PayPanel/Tabs/Gold");
        Assert.Equal(new[] { "good27", "good28", "good29", "good30" }, shown());

        __Click("Canvas/PayPanel/Tabs/Money");
        Transform good = __Items("Canvas/PayPanel/Items")[1];
        // While billing reports unpaid, the click ends with the loading overlay gone and no money
        // added.
        __Click(good);
        Until(() => !__Shown("Canvas/Loading"));
        Assert.Equal(150000, user.money);
        __SameMoney(user, "ace");

        // With paid set, the same good adds 66000 money; the back end's total spend becomes 600 +
        // 600, and the client's total for the day becomes 600.
        GamePayUnity.paid = true;
        __Click(good);
        Until(() => user.money == 150000 + 66000);
        __SameMoney(user, "ace");
        Assert.Equal(600 + 600, __Backend("ace").cost);
        Assert.Equal(600, user.costPerDay);
    }

    [Fact]
    public void GiftPacks_TheChosenPackShowsWhileInStockAndIsPaidThroughTheChannel()
    {
        GameUserData user = __Start("ace");
        __Click("Canvas/MenuButtons/Value");
        Until(() => __Shown("Canvas/GiftsPanel"));
        // Only the Value pack is in stock, shown with its sprite and a time of 72h.
        Assert.Equal(new[] { "Value" }, __Items("Canvas/GiftsPanel/Packs").Select(t => t.name));
        Assert.Equal("good19", HostConsole.Find("Canvas/GiftsPanel/Packs/Value").GetComponent<Image>().sprite.name);
        Assert.Equal("72h", HostConsole.Find("Canvas/GiftsPanel/Packs/Value").GetComponent<TypeID>().time);
        // Buying goes through the channel's billing, which reports unpaid here, so gold stays at
        // 60.
        __Click("Canvas/GiftsPanel/Packs/Value/Buy");
        Until(() => !__Shown("Canvas/Loading"));
        Assert.Equal(60, user.gold);
        __SameMoney(user, "ace");
    }

    [Fact]
    public void FreeResources_ClaimAddsMoneyAndGoldThenTheCountdownRuns()
    {
        // A fixed back-end clock that the test moves by hand below.
        DateTime now = new DateTime(2025, 3, 1, 12, 0, 0);
        backend.game.now = () => now;
        GameUserData user = __Start("ace");
        __Click("Canvas/MenuButtons/Free");
        Until(() => !__Shown("Canvas/Loading"));
        Assert.True(__Shown("Canvas/FreeResources/Receive/Claim"));
        Assert.False(__Shown("Canvas/FreeResources/Receive/Wait"));

        // The claim adds 2000 money and 2 gold, and then the receive area hides.
        __Click("Canvas/FreeResources/Receive/Claim");
        Until(() => user.money == 152000);
        Assert.Equal(62, user.gold);
        __SameMoney(user, "ace");
        Until(() => !__Shown("Canvas/FreeResources/Receive"));

        // 1 h 2 min 5 s before the next claim, shown without padding and counting down.
        now = now.AddSeconds(14400 - 3725);
        // The wait before the next claim is 14400 s, so the 10675 s step leaves 3725 s.
        __Click("Canvas/MenuButtons/Free");
        Until(() => !__Shown("Canvas/Loading"));
        Assert.True(__Shown("Canvas/FreeResources/Receive/Wait"));
        Assert.Equal("1:2:5", __Text("Canvas/FreeResources/Receive/Time"));
        // 51 frames are 1.02 s, which takes one second off the count: 1:2:4.
        HostConsole.Frames(51);
        Assert.Equal("1:2:4", __Text("Canvas/FreeResources/Receive/Time"));

        // Two seconds before the next claim: the countdown ends on the claim button.
        now = now.AddSeconds(3723);
        __Click("Canvas/MenuButtons/Free");
        Until(() => !__Shown("Canvas/Loading"));
        // 3725 − 3723 leaves 2 s; the countdown runs out on screen and the claim button comes back
        // without reopening the panel.
        Until(() => __Shown("Canvas/FreeResources/Receive/Claim"));
        Assert.False(__Shown("Canvas/FreeResources/Receive/Wait"));
    }

    [Fact]
    public void FreeResources_AClaimTheBackEndRefusesGivesNothingAndShowsTheWait()
    {
        GameUserData user = __Start("ace");
        __Click("Canvas/MenuButtons/Free");
        Until(() => !__Shown("Canvas/Loading"));
        Assert.True(__Shown("Canvas/FreeResources/Receive/Claim"));
        // Claimed meanwhile (as from another device): the back end refuses the panel's claim.
        bool claimed = false;
        // A direct claim made before the panel's own, so the back end refuses the panel's claim.
        user.StartCoroutine(user.GetResources(ok => claimed = ok));
        Until(() => claimed);

        __Click("Canvas/FreeResources/Receive/Claim");
        Until(() => !__Shown("Canvas/Loading"));
        // A refused claim plays no effect, shows the wait and adds nothing: money stays at the
        // single claim's 152000.
        Assert.False(__Shown("Canvas/FreeResources/Receive/Effect"));
        Assert.True(__Shown("Canvas/FreeResources/Receive/Wait"));
        Assert.Equal(152000, user.money);
        __SameMoney(user, "ace");
    }

    [Fact]
    public void Rename_AskedAfterTheTutorialRefusesAnEmptyNameAndStoresOne()
    {
        // A new user is sent to the tutorial, whose end advances the flag and loads the menu.
        GameUserData user = __Start("newbie");
        // A new user is sent to the Play scene first.
        Until(() => UnityEngine.SceneManagement.SceneManager.activeSceneName == "Play");
        bool next = false;
        // Next is called directly to advance the flag, and then the main scene is loaded.
        user.StartCoroutine(user.Next(ok => next = ok));
        Until(() => next);
        GameClientMain.instance.LoadMainScene();
        Until(() => __Shown("Canvas/NewName/NewNamePanel"));

        // Confirming with an empty name shows the tip instead of renaming.
        __Click("Canvas/NewName/NewNamePanel/Confirm");
        Until(() => __Shown("Canvas/NewName/NewNamePanel/Tip"));
        // A rename the back end never gets keeps the name unset.
        string url = user.url;
        user.url = "http://127.0.0.1:" + FreePort() + "/user";
        bool? renamed = null;
        user.StartCoroutine(user.Rename("Bob", ok => renamed = ok));
        Until(() => renamed.HasValue);
        // The failed rename leaves the username empty.
        Assert.False(renamed.Value);
        Assert.Equal("", user.username);
        user.url = url;
        // With the URL put back, a typed name confirmed through the panel is stored on both sides,
        // and the panel closes.
        HostConsole.Find("Canvas/NewName/NewNamePanel/Name").GetComponent<InputField>().text = "Bob";
        __Click("Canvas/NewName/NewNamePanel/Confirm");
        Until(() => !__Shown("Canvas/NewName/NewNamePanel"));
        Assert.Equal("Bob", user.username);
        Assert.Equal("Bob", __Backend("newbie").name);
    }

    [Fact]
    public void LobbyTop_ListsMoneyAndGoldGoodsAndUnpaidIsRefused()
    {
        GameUserData user = __Start("ace");
        // The lobby is built and stepped once so that its scripts start.
        LobbyScene.Build();
        EngineLoop.Step();
        __Click("Lobby/LobbyTop/Pay");
        // Six money goods once loaded; the gold tab shows four.
        Until(() => __Items("Lobby/LobbyTop/PayPanel/Items").Length == 6);
        __Click("Lobby/LobbyTop/PayPanel/Tabs/Gold");
        Assert.Equal(new[] { "good27", "good28", "good29", "good30" }, __Items("Lobby/LobbyTop/PayPanel/Items").Select(t => t.GetComponent<Image>().sprite.name));
        // An unpaid gold good leaves gold at 60.
        __Click(__Items("Lobby/LobbyTop/PayPanel/Items")[0]);
        Until(() => !__Shown("Lobby/Loading"));
        Assert.Equal(60, user.gold);
        __SameMoney(user, "ace");
    }

    [Fact]
    public void Sale_ShowsTodaysDiscountedItemWithItsStatsAndBuysIt()
    {
        // The back end's sales take turns by date; this day's is the ice ball at 80%.
        DateTime day = new DateTime(2025, 3, 1);
        // Ticks / TicksPerDay is the day's number; subtracting that number mod 3 moves back to a
        // day whose number is a multiple of 3, so a remainder of 2 goes back two days. This fixes
        // which sale is current.
        day = day.AddDays(-(day.Ticks / TimeSpan.TicksPerDay % 3));
        backend.game.now = () => day;
        GameUserData user = __Start("ace");
        LobbyScene.Build();
        EngineLoop.Step();
        // The sale's PartID is searched among inactive children too, and it is set once the sale
        // has loaded.
        Until(() => HostConsole.Find("Lobby/Sale").GetComponentInChildren<PartID>(true).Value > 0);
        __Click("Lobby/Sale/SaleTip");
        Assert.Equal("Ice Ball", __Text("Lobby/Sale/SalePanel/Name"));
        Assert.Equal("8.0折", __Text("Lobby/Sale/SalePanel/Discount"));
        // 80% of the ice ball's 12000 is 9600, shown with the money icon.
        Assert.Equal("9600", __Text("Lobby/Sale/SalePanel/Price/Value"));
        Assert.True(__Shown("Lobby/Sale/SalePanel/Price/Money"));

        __Click("Lobby/Sale/SalePanel/Offer/Buy");
        Until(() => __Shown("Lobby/Sale/Result"));
        Assert.Equal("购买成功", __Text("Lobby/Sale/Result/Box/Text"));
        // 150000 − 9600 leaves 140400, and the back end now lists the ball too.
        Assert.Equal(150000 - 9600, user.money);
        __SameMoney(user, "ace");
        Assert.Contains("ball_ice", __Backend("ace").parts);
    }

    [Fact]
    public void Sale_TooLittleMoneyOpensTheLobbysPayPanel()
    {
        GameUserData user = __Start("rookie");
        LobbyScene.Build();
        EngineLoop.Step();
        Until(() => HostConsole.Find("Lobby/Sale").GetComponentInChildren<PartID>(true).Value > 0);
        __Click("Lobby/Sale/SaleTip");
        // rookie's 300 money is too little, so buying opens the lobby's pay panel with its six
        // money goods, and nothing is spent.
        __Click("Lobby/Sale/SalePanel/Offer/Buy");
        Until(() => __Items("Lobby/LobbyTop/PayPanel/Items").Length == 6);
        Assert.Equal(300, user.money);
        __SameMoney(user, "rookie");
    }
}
