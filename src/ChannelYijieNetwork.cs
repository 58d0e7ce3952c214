/*
 * Android channel for an online SDK reached through native plugin functions that take the
 * activity's raw JNI pointer. Login and logout share one listener, __OnLogComplete, which reads a
 * JSON result. Logout runs the logout callback and failure starts login again. Success starts a
 * coroutine that checks the session with an HTTP GET to URL before the login callback gets the
 * user. Payment sends a good's price, name and info with the url field as server callback address.
 * Exit lets the SDK decide whether the game quits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

/// <summary>
/// http://wiki.huoyun-sdk.com/cn/yijie.html#id1 意杰网游系统
/// </summary>
public class ChannelYijieNetwork : Channel
{
    /// <summary>
    /// Serializable so goods can be filled in the inspector; Pay picks one by index.
    /// </summary>
    [Serializable]
    public struct Good
    {
        public int unitPrice;
        public string unitName;
        public string info;
    }

    public const string URL = "http://sync.1sdk.cn/login/check.html";
    /// <summary>
    /// Values of the result field in the shared login/logout listener reply.
    /// </summary>
    public const string LOGOUT = "0";
    public const string LOGIN_SUCCESS = "1";
    public const string LOGIN_FAILED = "2";

    /// <summary>
    /// Values of the result field in the exit reply.
    /// </summary>
    public const string SDKEXIT = "0";
    public const string SDKEXIT_NO_PROVIDE = "1";

    /// <summary>
    /// Values of the result field in the payment reply.
    /// </summary>
    public const string PAY_SUCCESS = "0";
    public const string PAY_FAILURE = "1";
    public const string PAY_ORDER_NO = "2";

    public Good[] goods;
    /// <summary>
    /// Server callback address handed to the SDK with every payment; unlike URL it is not used for
    /// login verification.
    /// </summary>
    public string url;

    // 登录回调。
    Action<ChannelUser> __onLoginComplete;

    Action __onLogoutComplete;
    // 支付回调。
    Action<bool> __onPayComplete;

    // DLL引用 unity头部必须有着引用
    [DllImport("gangaOnlineUnityHelper")]
    private static extern void login(IntPtr context, string customParams);

    [DllImport("gangaOnlineUnityHelper")]
    private static extern void logout(IntPtr context, string customParams);

    [DllImport("gangaOnlineUnityHelper")]
    private static extern void exit(IntPtr context, string gameObject, string listener);

    [DllImport("gangaOnlineUnityHelper")]
    private static extern void setLoginListener(IntPtr context, string gameObject, string listener);

    [DllImport("gangaOnlineUnityHelper")]
    private static extern void pay(IntPtr context, string gameObject, int unitPrice, string unitName, int count, string callBackInfo, string callBackUrl, string payResultListener);

    // 对URL进行编码？
    public static string ToUrlEncode(string url)
    {
        // Every byte is escaped, not only reserved ones: "ab" becomes "%61%62", and a multi-byte
        // UTF-8 character yields one escape per byte.
        StringBuilder sb = new StringBuilder();
        byte[] byStr = System.Text.Encoding.UTF8.GetBytes(url);
        foreach (byte item in byStr)
        {
            sb.Append("%" + Convert.ToString(item, 16));
        }
        return sb.ToString();
    }

    // 开始登录。
    public override void Login(Action<ChannelUser> onComplete)
    {
        using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                IntPtr ctx = activity.GetRawObject();
                // 只有这两个回调都为空，才设回调，看来只有上次回调成功才会执行下次回调。
                if (__onLoginComplete == null && __onLogoutComplete == null && onComplete != null)
                {
                    // Once a Login or Logout has stored a callback, later calls skip this, since
                    // one listener serves both; a first call with a null callback registers
                    // nothing.
                    setLoginListener(ctx, name, "__OnLogComplete");
                }
                login(ctx, string.Empty);
            }
        }
        // Stored after the native call; the result arrives later through the listener.
        __onLoginComplete = onComplete;
    }

    // 开始注销，这并不会引发OnLogout回调，OnLogout回调仅会在登录后由于各种原因注销时引发的。
    public override void Logout(Action onComplete)
    {
        using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                IntPtr ctx = activity.GetRawObject();
                if (__onLoginComplete == null && __onLogoutComplete == null && onComplete != null)
                {
                    setLoginListener(ctx, name, "__OnLogComplete");
                }
                logout(ctx, string.Empty);
            }
        }
        // Kept for the LOGOUT branch of __OnLogComplete, which runs it when the SDK reports a
        // logout.
        __onLogoutComplete = onComplete;
    }

    // 关闭游戏
    public override void Exit()
    {
        using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                // The SDK answers with __OnExitComplete, which decides whether to quit.
                exit(activity.GetRawObject(), name, "__OnExitComplete");
            }

        }
    }

    // 开始支付。
    public override void Pay(int index, Action<bool> onComplete)
    {
        // index must lie within goods; otherwise nothing is sent and no callback is stored.
        if (goods == null || goods.Length <= index || index < 0)
        {
            return;
        }

        using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                Good temp = goods[index];
                // Count is fixed at 1, so each call buys one unit at unitPrice. info travels as
                // the callback info, and url as the server notification address.
                pay(activity.GetRawObject(), name, temp.unitPrice, temp.unitName, 1, temp.info, url, "__OnPayComplete");
            }

        }
        __onPayComplete = onComplete;
    }

    // 登录及登出回调
    private void __OnLogComplete(string info)
    {
        JSONObject json = new JSONObject(info);
        string result = (string)json.get("result");
        if (LOGOUT == result)
        {
            // 退出 登出
            if (this.__onLogoutComplete != null)
            {
                this.__onLogoutComplete();
            }
        }
        else if (LOGIN_SUCCESS == result)
        {
            // Only a success reply carrying a userinfo object starts verification; without it the
            // login callback does not run for this reply.
            JSONObject userinfo = (JSONObject)json.get("userinfo");
            if (userinfo != null)
            {
                // Verification runs as a coroutine on this component so the web request does not
                // block the frame. The reply's customParams goes in as message and is not used
                // there.
                base.StartCoroutine(__SendLoginInfo((string)json.get("customParams"), (string)userinfo.get("username"), (string)userinfo.get("productcode"), (string)userinfo.get("channelid"), (string)userinfo.get("channeluserid"), (string)userinfo.get("token")));
            }
        }
        else if (LOGIN_FAILED == result)
        {
            // 登录失败 重新调起登录操作
            Login(this.__onLoginComplete);
        }
    }

    // 退出游戏回调
    private void __OnExitComplete(string info)
    {
        JSONObject json = new JSONObject(info);
        string result = (string)json.get("result");
        string data = (string)json.get("data");
        // Result "0" means the SDK handled the exit prompt: data "true" quits, "false" keeps the
        // game running. Result "1" means the SDK offers no exit UI, so the game quits itself.
        if (SDKEXIT == result)
        {
            // 执行default退出操作
            if ("true".Equals(data))
            {
                Application.Quit();
            }
            else if ("false".Equals(data))
            {
                //  不做任何事
            }
        }
        else if (SDKEXIT_NO_PROVIDE == result)
        {
            // 这个默认退出
            Application.Quit();
        }
    }

    // 支付回调。
    private void __OnPayComplete(string info)
    {
        JSONObject json = new JSONObject(info);
        string result = (string)json.get("result");
        switch (result)
        {
            case PAY_SUCCESS:
                if (__onPayComplete != null)
                {
                    __onPayComplete(true);
                }
                break;

            case PAY_FAILURE:
                if (__onPayComplete != null)
                {
                    __onPayComplete(false);
                }
                break;

            // PAY_ORDER_NO and any other value leave the callback uncalled.
            default:
                break;
        }
    }

    // 登录验证Http请求,参数会敏感，文档参考：http://wiki.huoyun-sdk.com/cn/yijie.html#id7
    private IEnumerator __SendLoginInfo(string message, string username, string productCode, string channelId, string channelUserId, string token)
    {
        // Builds URL?app=…&sdk=…&uin=…&sess=…; only uin and sess are percent-escaped, while
        // product code and channel id go in as they are.
        StringBuilder sb = new StringBuilder();
        sb.Append(URL);
        sb.Append("?app=");
        sb.Append(productCode);
        sb.Append("&sdk=");
        sb.Append(channelId);
        sb.Append("&uin=");
        sb.Append(ToUrlEncode(channelUserId));
        sb.Append("&sess=");
        sb.Append(ToUrlEncode(token));
        WWW www = new WWW(sb.ToString());
        // Suspends the coroutine until the request finishes.
        yield return www;

        // Success is judged only by an empty error; the response body is not read.
        string error = www.error;
        if (!string.IsNullOrEmpty(error))
        {
            // 验证失败 重新调起登录操作
            Debug.LogError(error);
            // A failed check starts login again with the same callback.
            Login(this.__onLoginComplete);
            yield break;
        }

        if (this.__onLoginComplete != null)
        {
            // An empty channel user id falls back to the device identifier; the username becomes
            // the name.
            this.__onLoginComplete(new ChannelUser(string.IsNullOrEmpty(channelUserId) ? SystemInfo.deviceUniqueIdentifier : channelUserId, username));
        }
    }
}
