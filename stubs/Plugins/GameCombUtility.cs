// Stands in for the GameComb channel SDK's Unity bridge (Java com.evtara.lqjx.Utility): Login answers the
// channel's user id (made from the device id); Pay charges nothing and answers "0" (not paid).
using UnityEngine;

namespace com.evtara.lqjx
{
    public static class Utility
    {
        private const string __PAY_FAILED = "0";

        public static void Login(AndroidJavaObject activity, string gameObject, string method)
        {
            __Answer(gameObject, method, "gamecomb-" + SystemInfo.deviceUniqueIdentifier);
        }

        public static void Pay(AndroidJavaObject activity, int payMoney, string productName, string orderId, string extraData, string gameObject, string method)
        {
            Debug.Log("GameComb: " + productName + " (" + payMoney + " fen, order " + orderId + ") not paid");
            __Answer(gameObject, method, __PAY_FAILED);
        }

        private static void __Answer(string gameObject, string method, string message)
        {
            new AndroidJavaClass("com.unity3d.player.UnityPlayer").CallStatic("UnitySendMessage", gameObject, method, message);
        }
    }
}
