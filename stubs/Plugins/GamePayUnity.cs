// Stands in for the China Mobile game billing SDK's Unity class (Java cn.cmgame.billing.api.GamePayUnity):
// initializeApp signs in implicitly and answers "keyword,result"; doBilling charges nothing and answers
// "result,fee,code,method,flowid" with result 2 (failed) unless a test has set paid; exit ends the game.
using System;
using UnityEngine;

namespace cn.cmgame.billing.api
{
    public static class GamePayUnity
    {
        private const string __LOGIN_SUCCESS_IMPLICIT = "1";
        private const string __BILLING_SUCCESS = "1";
        private const string __BILLING_FAILED = "2";

        /// <summary>Set only by a test: billing then answers paid.</summary>
        public static bool paid;

        public static void initializeApp(AndroidJavaObject activity, object runtimePackage, object buildConfig, object permissionCode, object disableBackKey, string gameObject, string method)
        {
            __Answer(gameObject, method, "YD," + __LOGIN_SUCCESS_IMPLICIT);
        }

        public static void doBilling(AndroidJavaObject activity, bool uiPackage, bool uiKey, int billingIndex, string cpParam, string gameObject, string method)
        {
            string result = paid ? __BILLING_SUCCESS : __BILLING_FAILED;
            string flowId = paid ? Guid.NewGuid().ToString("N") : string.Empty;
            Debug.Log("China Mobile billing: point " + billingIndex + (paid ? " paid" : " not paid"));
            __Answer(gameObject, method, result + ",0," + billingIndex + ",stand-in," + flowId);
        }

        public static void exit(AndroidJavaObject activity)
        {
            Application.Quit();
        }

        private static void __Answer(string gameObject, string method, string message)
        {
            new AndroidJavaClass("com.unity3d.player.UnityPlayer").CallStatic("UnitySendMessage", gameObject, method, message);
        }
    }
}
