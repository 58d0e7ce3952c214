/*
 * Android channel that overrides only login, sending it through a static Java utility with this
 * GameObject's name and a callback method name. The activity and utility are fetched in Start. The
 * reply string becomes both user id and name, and an empty reply triggers another login.
 */
using System;
using UnityEngine;

public class ChannelMi : Channel
{
    private AndroidJavaObject __player;
    private AndroidJavaClass __utility;

    private Action<ChannelUser> __onLoginComplete;

    public override void Login(Action<ChannelUser> onComplete)
    {
        // Before Start sets __player, Login returns without storing the callback or contacting the
        // SDK.
        if (__player == null)
        {
            return;
        }
        __onLoginComplete = onComplete;
        // Copied so the UI-thread runnable does not read a Unity property off the main thread.
        string gameObject = name;
        __player.Call("runOnUiThread", new AndroidJavaRunnable(() =>
        {
            if (__utility != null)
            {
                __utility.CallStatic("Login", __player, gameObject, "__OnLoginComplete");
            }
        }));
    }

    private void __OnLoginComplete(string data)
    {
        if (string.IsNullOrEmpty(data))
        {
            Login(__onLoginComplete);
            return;
        }

        if (__onLoginComplete != null)
        {
            __onLoginComplete(new ChannelUser(data, data));
        }
    }

    private void Start()
    {
        AndroidJavaClass klass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        __player = klass == null ? null : klass.GetStatic<AndroidJavaObject>("currentActivity");
        __utility = new AndroidJavaClass("com.lqjx.evtara.mi.Utility"); // 应该是和java代码相关
    }
}
