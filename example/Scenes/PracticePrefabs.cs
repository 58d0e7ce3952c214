// The host's part: the practice master's prefabs on the client's boot object, as its first scene holds them:
// the server-side GameServerController with the match tuning and the client-side GameClientController with the
// drag tuning, the same prefabs a match uses, so practice follows a match's rules in-process.
using UnityEngine;

namespace Example
{
    public static class PracticePrefabs
    {
        public static void Build(Master master)
        {
            GameObject prefabs = Make.Root("PracticePrefabs", false);
            Object.DontDestroyOnLoad(prefabs);
            master.serverPrefab = ServerBoot.ControllerPrefab(prefabs.transform);
            master.clientPrefab = LobbyScene.ControllerPrefab(prefabs.transform);
        }
    }
}
