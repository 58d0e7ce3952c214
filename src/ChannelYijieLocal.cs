/*
 * Android channel for a single-player SDK reached through native plugin functions. Each function
 * takes the activity's raw JNI pointer plus this GameObject's name and a callback method name.
 * Login, exit and payment fetch the current activity, call the plugin, and later receive a string
 * message in __OnLogin, __OnExit or __OnPay. Payment replies are JSON whose result field picks
 * success or failure; login always reports the device identifier.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

///
/// http://wiki.huoyun-sdk.com/cn/yijie.html#id3 意杰-单机类
/// 
public class ChannelYijieLocal : Channel
{
    /// <summary>
    /// Values of the JSON result field sent to __OnPay.
    /// </summary>
    public const string PAY_SUCCESS = "0";
    public const string PAY_FAILURE = "1";
    public const string PAY_CANNEL = "2";

    // 登录回调。
    Action<ChannelUser> __onLoginComplete;
    // 支付回调。
    Action<bool> __onPayComplete;

    // DLL引用 unity头部必须有着引用
    [DllImport("sfunityoffline")]
    private static extern void onExitWithUI(IntPtr context, string gameObject, string runtimeScriptMethod);

    [DllImport("sfunityoffline")]
    private static extern void onInit_listener(IntPtr context, string gameObject, string listener);

    [DllImport("sfunityoffline")]
    private static extern void pay(IntPtr context, string id, string gameObject, string runtimeScriptMethod);

    // 开始登录。
    public override void Login(Action<ChannelUser> onComplete)
    {
        // using releases the Java class and activity references once the native call returns; the
        // raw pointer is only used inside this block.
        using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                onInit_listener(activity.GetRawObject(), name, "__OnLogin");
            }
        }
        // Stored after the plugin call; the reply is expected later as a message, not during
        // onInit_listener.
        __onLoginComplete = onComplete;
    }

    // 开始注销，这并不会引发OnLogout回调，OnLogout回调仅会在登录后由于各种原因注销时引发的。
    public override void Logout(Action onComplete)
    {

    }

    // 关闭游戏
    public override void Exit()
    {
        using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                // The plugin shows its own exit UI and answers with __OnExit, which quits whatever
                // the reply says.
                onExitWithUI(activity.GetRawObject(), name, "__OnExit");
            }

        }
    }

    // 退出游戏回调
    private void __OnExit(string info)
    {
        // 直接退出
        Application.Quit();
    }

    // 开始支付。
    public override void Pay(int index, Action<bool> onComplete)
    {
        using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                // The payment index goes to the plugin as its decimal string, so 3 becomes "3".
                pay(activity.GetRawObject(), index.ToString(), name, "__OnPay");
            }

        }
        __onPayComplete = onComplete;
    }

    // 支付回调。
    private void __OnPay(string info)
    {
        JSONObject json = new JSONObject(info);
        // The result field is cast straight to string before the switch.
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

            // Any other value, including PAY_CANNEL, leaves the stored callback uncalled.
            default:
                break;
        }
    }

    // 登录回调。
    private void __OnLogin(string result)
    {
        if (__onLoginComplete != null)
        {
            // The login reply text is not read; the user id is always the device identifier with
            // an empty name.
            __onLoginComplete(new ChannelUser(SystemInfo.deviceUniqueIdentifier, string.Empty));
        }
    }
}
