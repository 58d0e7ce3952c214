/*
 * Tests each channel component on its own: login and pay go through helpers that step the engine
 * loop until the callback answers. For channels that only call a native library, the private
 * completion delegates are set by reflection. Their callback methods are then fed JSON strings
 * through SendMessage. The constructor fixes the frame time and gives each instance its own
 * persistent data folder, and Dispose destroys every object the test made. A second class runs the
 * whole game against a backend and a client. It checks that the signed-in user becomes the
 * analytics account and that a refused top-up changes neither money nor goods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using cn.cmgame.billing.api;
using Example;
using UnityEngine;
using Xunit;

// C26, C27: each channel through its own code. The Yijie SDKs are native Android libraries: their calls are
// followed through the code, and their callbacks get the SDK's JSON answers as UnitySendMessage would bring them.
public class ChannelTests : IDisposable
{
    /// <summary>
    /// Every object made by __Create is kept here so Dispose can destroy it. xUnit builds a fresh
    /// instance for each test, so the list only ever holds one test's objects.
    /// </summary>
    private readonly List<GameObject> __objects = new List<GameObject>();

    public ChannelTests()
    {
        // Sets captureDeltaTime to 0.02 s, which in Unity gives every frame that fixed time step,
        // so a run does not depend on wall-clock speed.
        Time.captureDeltaTime = 0.02f;
        // Each instance gets a new folder under the temp path, named by a fresh GUID, so data
        // saved by one test is never read by another.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "channel-tests-" + Guid.NewGuid().ToString("N"));
    }

    public void Dispose()
    {
        foreach (GameObject go in __objects)
        {
            UnityEngine.Object.DestroyImmediate(go);
        }
    }

    private T __Create<T>(string name) where T : Component
    {
        GameObject go = new GameObject(name);
        __objects.Add(go);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// The login callback may arrive on a later frame, so the loop is stepped until it fires. The
    /// assert fails the test if the limit is reached first, and only after that is user.Value read.
    /// </summary>
    private static ChannelUser __Login(Channel channel)
    {
        ChannelUser? user = null;
        channel.Login(u => user = u);
        Assert.True(EngineLoop.StepUntil(() => user.HasValue, 5));
        return user.Value;
    }

    /// <summary>
    /// Unlike __Login, running out of steps is not checked here; the result is then null. The
    /// callers' Assert.True and Assert.False still fail on null, because xUnit's nullable overloads
    /// accept only a real true or false.
    /// </summary>
    private static bool? __Pay(Channel channel, int index)
    {
        bool? paid = null;
        channel.Pay(index, ok => paid = ok);
        EngineLoop.StepUntil(() => paid.HasValue, 5);
        return paid;
    }

    // The state the channel is in once its native SDK call has returned.
    private static void __Listen(Channel channel, string field, Delegate handler)
    {
        // Only non-public instance fields of the channel's own type are searched. With a wrong
        // name GetField gives null, and SetValue then throws NullReferenceException.
        channel.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(channel, handler);
    }

    [Fact]
    public void ChannelCm_SignsInAsTheDeviceAndBillingAnswersUnpaid()
    {
        ChannelCm channel = __Create<ChannelCm>("ChannelCmTest");

        Assert.Equal(SystemInfo.deviceUniqueIdentifier, __Login(channel).id);
        Assert.False(__Pay(channel, 3));
        // The flag is static and shared by every test, so finally puts it back even when the
        // assert fails.
        GamePayUnity.paid = true;
        try
        {
            Assert.True(__Pay(channel, 3));
        }
        finally
        {
            GamePayUnity.paid = false;
        }
    }

    [Fact]
    public void ChannelGameComb_SignsInAsTheSdkUserAndPayAnswersUnpaid()
    {
        ChannelGameComb channel = __Create<ChannelGameComb>("ChannelGameCombTest");
        channel.goods = new[] { new ChannelGameComb.Good { payMoney = 600, productName = "gold", orderId = "7", extraData = "x" } };
        EngineLoop.Step();

        ChannelUser user = __Login(channel);
        Assert.False(string.IsNullOrEmpty(user.id));
        Assert.NotEqual(SystemInfo.deviceUniqueIdentifier, user.id);
        Assert.False(__Pay(channel, 0));
    }

    [Fact]
    public void ChannelMi_SignsInAsTheSdkUserAndPayAnswersUnpaid()
    {
        ChannelMi channel = __Create<ChannelMi>("ChannelMiTest");
        EngineLoop.Step();

        ChannelUser user = __Login(channel);
        Assert.False(string.IsNullOrEmpty(user.id));
        Assert.False(__Pay(channel, 0));
    }

    [Fact]
    public void ChannelYijieLocal_CallbacksParseTheSdkAnswers()
    {
        ChannelYijieLocal channel = __Create<ChannelYijieLocal>("ChannelYijieLocalTest");
        // Both calls go straight into the native library and throw DllNotFoundException here. The
        // callbacks below are therefore driven by hand.
        Assert.Throws<DllNotFoundException>(() => channel.Login(u => { }));
        Assert.Throws<DllNotFoundException>(() => channel.Pay(0, ok => { }));

        ChannelUser? user = null;
        bool? paid = null;
        __Listen(channel, "__onLoginComplete", (Action<ChannelUser>)(u => user = u));
        __Listen(channel, "__onPayComplete", (Action<bool>)(ok => paid = ok));
        // SendMessage reaches the private callback by its name, the way the native answer would
        // arrive. A result of "0" signs in with the device identifier as the user id.
        channel.SendMessage("__OnLogin", "{\"result\":\"0\"}");
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, user.Value.id);
        // Traced by the asserts: result "2" leaves paid null (no answer yet), "1" gives false and
        // "0" gives true.
        channel.SendMessage("__OnPay", "{\"result\":\"2\"}");
        Assert.Null(paid);
        channel.SendMessage("__OnPay", "{\"result\":\"1\"}");
        Assert.False(paid);
        channel.SendMessage("__OnPay", "{\"result\":\"0\"}");
        Assert.True(paid);
    }

    [Fact]
    public void ChannelYijieNetwork_CallbacksParseTheSdkAnswers()
    {
        ChannelYijieNetwork channel = __Create<ChannelYijieNetwork>("ChannelYijieNetworkTest");
        channel.goods = new[] { new ChannelYijieNetwork.Good { unitPrice = 600, unitName = "gold", info = "x" } };
        Assert.Throws<DllNotFoundException>(() => channel.Login(u => { }));
        Assert.Throws<DllNotFoundException>(() => channel.Pay(0, ok => { }));

        bool loggedOut = false;
        bool? paid = null;
        __Listen(channel, "__onLogoutComplete", (Action)(() => loggedOut = true));
        __Listen(channel, "__onPayComplete", (Action<bool>)(ok => paid = ok));
        // The same "0" result on __OnLogComplete fires the logout delegate, not a login.
        channel.SendMessage("__OnLogComplete", "{\"result\":\"0\"}");
        Assert.True(loggedOut);
        channel.SendMessage("__OnPayComplete", "{\"result\":\"2\"}");
        Assert.Null(paid);
        channel.SendMessage("__OnPayComplete", "{\"result\":\"1\"}");
        Assert.False(paid);
        channel.SendMessage("__OnPayComplete", "{\"result\":\"0\"}");
        Assert.True(paid);
    }
}

// The example started with a Java-bridge channel: the SDK's user becomes the analytics account; the SDK answers
// the channel's own object, a top-up from the pay panel comes back unpaid and changes nothing, and Escape exits
// through the SDK (issue 7's "done when").
public class ChannelExampleTests : GameTest
{
    [Fact]
    public void TalkingData_AccountIsTheSignedInUser()
    {
        // The channel is chosen by its class name; the asserts expect the login name "ace" to come
        // back as "mi-ace" in both the user data and the analytics account.
        Settings.channel = "ChannelMi";
        StartBackend();
        StartClient("ace");
        Until(() => GameClientMain.instance.isLogin);

        Assert.Equal("mi-ace", GameUserData.instance.id);
        Assert.Equal("mi-ace", TalkingDataGA.account.accountId);
    }

    [Fact]
    public void ChannelCm_SignsInRefusesATopUpAndExitsThroughTheSdk()
    {
        List<string> errors = new List<string>();
        // Only errors and exceptions are collected. The handler is removed in finally, so later
        // tests' log messages never land in this list.
        Application.LogCallback onLog = (condition, stackTrace, type) =>
        {
            if (type == LogType.Error || type == LogType.Exception)
            {
                errors.Add(condition);
            }
        };
        Application.logMessageReceived += onLog;
        try
        {
            Settings.channel = "ChannelCm";
            StartBackend();
            StartClient("ace");
            Until(() => GameClientMain.instance.isLogin && GameObject.Find("Main/Canvas/MenuButtons/Pay") != null);

            HostConsole.Click(HostConsole.Find("Main/Canvas/MenuButtons/Pay"), Vector2.zero);
            Until(() => GameObject.Find("Main/Canvas/PayPanel/Items/PayItem(Clone)") != null);
            // What the first top-up item's button starts (Pay.Pay_btn), with its answer kept.
            Pay item = HostConsole.Find("Main/Canvas/PayPanel/Items/PayItem(Clone)").GetComponent<Pay>();
            bool? paid = null;
            // The pay request runs as a coroutine on GameUserData itself. The Until loop waits on
            // the kept answer, not on the coroutine.
            GameUserData.instance.StartCoroutine(GameUserData.instance.PayGood(item.payID, ok => paid = ok));
            Until(() => paid.HasValue);

            Assert.False(paid.Value);
            // Both the client's copy and the backend record are expected to stay at 150000 with no
            // goods, so the refused top-up changed neither side.
            Assert.Equal(150000, GameUserData.instance.money);
            Assert.Equal(150000, backend.game.Get("ace").money);
            Assert.Empty(backend.game.Get("ace").goods);
            // The billing answer reached the channel alone (GameUserData has a method of the same name).
            Assert.Empty(errors);
            // Escape is pressed only after the checks; the test ends once the engine loop reports
            // a quit request.
            Input.__PressKey(KeyCode.Escape);
            Until(() => EngineLoop.quitRequested);
        }
        finally
        {
            Application.logMessageReceived -= onLog;
        }
    }
}
