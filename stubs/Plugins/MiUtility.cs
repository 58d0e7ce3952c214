// Stands in for the Xiaomi channel SDK's Unity bridge (Java com.lqjx.evtara.mi.Utility): Login answers the
// channel's user id (made from the device id).
using UnityEngine;

namespace com.lqjx.evtara.mi
{
    public static class Utility
    {
        public static void Login(AndroidJavaObject activity, string gameObject, string method)
        {
            new AndroidJavaClass("com.unity3d.player.UnityPlayer").CallStatic("UnitySendMessage", gameObject, method, "mi-" + SystemInfo.deviceUniqueIdentifier);
        }
    }
}
