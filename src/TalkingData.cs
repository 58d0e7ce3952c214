/*
 * Starts the analytics session when the component starts and ends it on destroy. In between it
 * listens to GameClientMain's onLogin event. On each login it registers the current GameUserData
 * id as the analytics account, or null when no user data exists.
 */
using UnityEngine;

public class TalkingData : MonoBehaviour
{
    private TDGAAccount __account;

    private void __OnLogin()
    {
        GameUserData current = GameUserData.instance;
        __account = TDGAAccount.SetAccount(current == null ? null : current.id);
    }

    // Unity Mono脚本的创建函数。
    private void Start()
    {
        TalkingDataGA.OnStart("YOUR_TALKINGDATA_APP_ID", "your_channel_id");

        GameClientMain gameClientMain = GameClientMain.instance;
        if (gameClientMain != null)
        {
            // Subscribes only if the client exists at Start; OnDestroy removes the same handler.
            gameClientMain.onLogin += __OnLogin;
        }
    }

    // Unity Mono脚本的销毁函数。
    private void OnDestroy()
    {
        GameClientMain gameClientMain = GameClientMain.instance;
        if (gameClientMain != null)
        {
            gameClientMain.onLogin -= __OnLogin;
        }

        TalkingDataGA.OnEnd();
    }
}
