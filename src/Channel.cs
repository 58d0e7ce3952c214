/*
 * Defines the login identity handed back to the game and a base channel component with defaults
 * for builds without a store SDK. By default, login yields the device identifier, logout finishes
 * at once, exit quits the application and payment always reports failure. Subclasses override
 * these to talk to a native SDK and report through the same callbacks. The first enabled instance
 * becomes Channel.current and survives scene loads.
 */
using System;
using UnityEngine;

/// <summary>
/// 渠道用户标识结构体。
/// </summary>
public struct ChannelUser
{
    public string id;
    public string name;

    public ChannelUser(string id, string name)
    {
        this.id = id;
        this.name = name;
    }
}

/// <summary>
/// 渠道基类。
/// </summary>
public class Channel : MonoBehaviour
{
    /// <summary>
    /// Set only by OnEnable when empty and cleared only by the same instance in OnDisable, so a
    /// second enabled channel never replaces the first.
    /// </summary>
    private static Channel __current;

    public static Channel current { get { return __current; } }

    /// <summary>
    /// 开始登录。
    /// </summary>
    /// <param name="onComplete">登录结束回调，无论成功和失败都会执行，该回调有一个ChannelUser参数，可以从中得到登录返回的用户标识信息。</param>
    public virtual void Login(Action<ChannelUser> onComplete)
    {
        // 默认实现，用在使用Unity进行最终打包时。
        if (onComplete != null)
        {
            // 若平台没有提供用户id，使用硬件的唯一表示做用户id。
            onComplete(new ChannelUser(SystemInfo.deviceUniqueIdentifier, string.Empty));
        }
    }

    /// <summary>
    /// 开始注销，这并不会引发OnLogout回调，OnLogout回调仅会在登录后由于各种原因注销时引发的。
    /// </summary>
    /// <param name="onComplete">注销结束回调。</param>
    public virtual void Logout(Action onComplete)
    {
        // 默认实现，用在使用Unity进行最终打包时。
        if (onComplete != null)
        {
            onComplete();
        }
    }

    /// <summary>
    /// 关闭游戏。
    /// </summary>
    public virtual void Exit()
    {
        // 默认实现，用在使用Unity进行最终打包时。
        Application.Quit();
    }

    /// <summary>
    /// 开始支付。
    /// </summary>
    /// <param name="onComplete">支付结束回调，无论成功还是中途取消都会回调。</param>
    public virtual void Pay(int index, Action<bool> onComplete)
    {
        // 默认实现，用在使用Unity进行最终打包时。
        if (onComplete != null)
        {
            // No payment is attempted; the callback always receives false.
            onComplete(false);
        }
    }

    public void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    public void OnEnable()
    {
        if (__current == null)
        {
            __current = this;
        }
    }

    public void OnDisable()
    {
        if (__current == this)
        {
            __current = null;
        }
    }
}
