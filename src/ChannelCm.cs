/*
 * Routes login, exit and payment through a Java billing class on Android. Each call is posted to
 * the current activity's UI thread and gives the native side this GameObject's name plus a
 * callback method name. The result later returns as a string message to __OnLoginComplete or
 * __OnPayComplete. The callback passed to Login or Pay waits in a field until that message
 * arrives, so a second call before the first answers replaces the pending callback.
 */
using System;
using UnityEngine;

public class ChannelCm : Channel
{
    // 登录未知。
    private const int __LOGIN_UNKOWN = 0;
    // 隐式登录成功，一般是用暗记启动走完免签约的激活相应后默认为按月。
    private const int __LOGIN_SUCCESS_IMPLICIT = 1;
    // 隐式登录失败。
    private const int __LOGIN_FAILED_IMPLICIT = 11;
    // 显式登录成功，一般是用户发送“ＹＤ”相应关键字按月或包月激活后。
    private const int __LOGIN_SUCCESS_EXPLICIT = 2;
    // 显式登录失败。
    private const int __LOGIN_FAILED_EXPLICIT = 22;

    // 计费未知。
    private const string __BILLING_NONE = "0";
    // 计费成功。
    private const string __BILLING_SUCCESS = "1";
    // 计费失败。
    private const string __BILLING_FAILED = "2";
    // 计费取消。
    private const string __BILLING_CANCELLED = "3";

    // 支付回调。
    Action<bool> __onPayComplete;
    // 登录结果。
    Action<ChannelUser> __onLoginComplete;
    // 游戏桥梁机。
    private AndroidJavaClass __klass = new AndroidJavaClass("cn.cmgame.billing.api.GamePayUnity");

    public override void Login(Action<ChannelUser> onComplete)
    {
        // Stored before the UI-thread post so the callback is in place when the native reply
        // arrives.
        __onLoginComplete = onComplete;

        // 游戏的Activity？
        AndroidJavaClass klass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = klass.GetStatic<AndroidJavaObject>("currentActivity");
        activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
        {
            AndroidJavaClass klass2 = new AndroidJavaClass("cn.cmgame.billing.api.GamePayUnity");
            // 初始化参数：Activity，RuntimePackage?，BuildConfig?，请求权限码，禁用大厅返回键，mono回调GameOject名称，mono回调方法名，一般必要的是GameObject和method。
            klass2.CallStatic("initializeApp", activity, null, null, null, null, name, "__OnLoginComplete");
        }));
    }

    public override void Logout(Action onComplete)
    {
    }

    public override void Exit()
    {
        AndroidJavaClass klass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = klass.GetStatic<AndroidJavaObject>("currentActivity");
        activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
        {
            if (this.__klass != null)
            {
                this.__klass.CallStatic("exit", activity);    // 所在Activity
            }
        }));
    }

    /// <summary>
    /// id is passed to the SDK unchanged as the billing point ID.
    /// </summary>
    public override void Pay(int id, Action<bool> onComplete)
    {
        __onPayComplete = onComplete;

        // 游戏的Activity？
        AndroidJavaClass klass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = klass.GetStatic<AndroidJavaObject>("currentActivity");
        activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
        {
            // 不显示计费界面：Activity，计费界面动态加载资源包文件名，界面资源文件密钥，计费点的ID，cp透传数据，mono回调GameOject名称，mono回调方法名。
            __klass.CallStatic("doBilling", activity, false, false, id/*计费点的ID*/, null/*cp透传数据（如玩家ID等用于回调时确定游戏玩家）*/, name, "__OnPayComplete");
        }));
    }

    // 返回计费结果
    // 【返回参数】返回计费日志使用的信息，含计费结果：计费结果,计费金额,计费代码（在MM后台可能看到不同计费代码）,计费通道,交易流水号
    // （示例返回值 0,2,30000816307915,yonghang,DO0)
    // 【计费结果（result）】1：成功；2：失败；3：取消
    //【计费金额（fee）】单位：分
    //【计费代码（code）】
    //【计费通道（method）】使用的计费方式
    //【交易流水号（flowid）】脉莫付融合计费SDK平台生成的订单号
    //【备用参数】
    private void __OnPayComplete(string result)
    {
        if (__onPayComplete != null)
        {
            // Only the first comma field is the result. A message starting "1," reports true; "2"
            // or "3" (failure, cancel) report false. A null or empty message falls back to "0",
            // also false.
            string code = string.IsNullOrEmpty(result) ? __BILLING_NONE : result.Split(',')[0].Trim();
            __onPayComplete(code == __BILLING_SUCCESS);
        }
    }

    // 返回登录结果
    //【返回参数】   返回登录相应关键字激活结果信息：关键字,登录结果,备用参数（其中关键字登录结果以英文逗号分隔,比如：TYD,1）
    // 【关键字（key）】
    //【登录结果（result）】0：登录尚未结束；1：隐式登录成功；2：显式登录成功；11：隐式登录失败（30秒超时）：22：显式登录失败（60秒超时）
    //【备用参数】
    private void __OnLoginComplete(string result)
    {
        if (this.__onLoginComplete != null)
        {
            // The result string is not read: any login message gives the game the device
            // identifier as user id with an empty name.
            this.__onLoginComplete(new ChannelUser(SystemInfo.deviceUniqueIdentifier, string.Empty));
        }
    }
}
