// Stands in for TalkingData's game-analytics plug-in (TalkingDataGA, TDGAAccount): logs the session that
// OnStart opens and OnEnd closes, and keeps the account signed in to it, instead of reporting them to the service.
using System;
using UnityEngine;

public static class TalkingDataGA
{
    public static TDGAAccount account { get; internal set; }

    public static void OnStart(string appId, string channelId)
    {
        account = null;
        Debug.Log("TalkingData: session started, app " + appId + ", channel " + channelId);
    }

    public static void OnEnd()
    {
        Debug.Log("TalkingData: session ended" + (account == null ? string.Empty : ", account " + account.accountId));
        account = null;
    }
}

public sealed class TDGAAccount
{
    public string accountId { get; private set; }

    /// <summary>Makes accountId the session's account; no id, no account.</summary>
    public static TDGAAccount SetAccount(string accountId)
    {
        if (string.IsNullOrEmpty(accountId))
        {
            Debug.LogWarning("TalkingData: no account id");
            return null;
        }
        TalkingDataGA.account = new TDGAAccount { accountId = accountId };
        Debug.Log("TalkingData: account " + accountId);
        return TalkingDataGA.account;
    }
}
