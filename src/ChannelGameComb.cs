/*
 * Android channel that logs in and pays through a static Java utility class created in Start.
 * Calls are posted to the activity's UI thread with this GameObject's name and a callback method
 * name, and replies arrive as strings in __OnLoginComplete and __OnPayComplete. The user id from
 * login is kept and prefixed to each payment's extra data, while goods maps a payment index to its
 * price, product name and order id.
 */
using System;
using UnityEngine;

public class ChannelGameComb : Channel
{
    /// <summary>
    /// Serializable so the goods list can be filled in on the component in the inspector.
    /// </summary>
    [Serializable]
    public struct Good
    {
        public int payMoney;
        public string productName;
        public string orderId;
        public string extraData;
    }

    public Good[] goods;

    private string __uid;

    private Action<ChannelUser> __onLoginComplete;
    private Action<bool> __onPayComplete;

    private AndroidJavaClass __utility;

    public override void Login(Action<ChannelUser> onComplete)
    {
        __onLoginComplete = onComplete;
        // context mono回调GameObject名称  mono回调方法 
        AndroidJavaClass klass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = klass.GetStatic<AndroidJavaObject>("currentActivity");
        // name is copied here because the lambda runs on the Android UI thread, and Unity object
        // properties must be read on the main thread.
        string gameObject = name;
        activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
        {
            // Null until Start runs, so a Login before Start posts a runnable that does nothing.
            if (this.__utility != null)
            {
                this.__utility.CallStatic("Login", activity, gameObject, "__OnLoginComplete");
            }
        }));
    }

    public override void Pay(int index, Action<bool> onComplete)
    {
        __onPayComplete = onComplete;

        // index must lie in 0..goods.Length-1; otherwise no payment is started.
        if (goods == null || goods.Length <= index || index < 0)
        {
            return;
        }

        // payamout(单位分), productName , 订单号, 厂商扩展信息(自定义的内容),gameObject, method(String)
        AndroidJavaClass klass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = klass.GetStatic<AndroidJavaObject>("currentActivity");
        string gameObject = name;
        activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
        {
            if (this.__utility != null)
            {
                Good good = goods[index];
                // Extra data is the login id, a comma and the good's extraData: id "42" with
                // "gold" sends "42,gold".
                this.__utility.CallStatic("Pay", activity, good.payMoney, good.productName, good.orderId, __uid + ',' + good.extraData, gameObject, "__OnPayComplete");
            }
        }));
    }

    private void __OnLoginComplete(string data)
    {
        // An empty reply starts login again with the same callback, so it repeats until a
        // non-empty id comes back.
        if (string.IsNullOrEmpty(data))
        {
            Login(__onLoginComplete);
            return;
        }
        __uid = data;
        if (__onLoginComplete != null)
        {
            // The returned string serves as both the user id and the name.
            __onLoginComplete(new ChannelUser(data, data));
        }
    }

    private void __OnPayComplete(string data)
    {
        if (__onPayComplete != null)
        {
            // Only the exact string "1" counts as success.
            __onPayComplete(data == "1");
        }
    }

    // Unity Mono脚本的创建函数。
    private void Start()
    {
        // 登陆时候会返回id 用于区分玩家
        __uid = string.Empty;

        __utility = new AndroidJavaClass("com.evtara.lqjx.Utility"); // 应该是和java代码相关
    }
}
