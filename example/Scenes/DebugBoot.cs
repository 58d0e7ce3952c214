// The host's part: the network debug scene. One object holds the Fuck panel with a lobby MasterServer and a
// MasterClient (both pointed at --address/--port), whose GUI buttons create the server and the client,
// register, flip ready and unregister, and whose label shows the server's node count.
using UnityEngine;

namespace Example
{
    public static class DebugBoot
    {
        public static Fuck Build()
        {
            GameObject prefabs = Make.Root("Prefabs", false);
            MasterLobbyBehaviour player = Make.Node<MasterLobbyBehaviour>("Player", prefabs.transform, false);

            GameObject root = Make.Root("Debug", false);
            MasterLobbySever server = root.AddComponent<MasterLobbySever>();
            server.port = Settings.port;
            server.serverPrefab = player;
            MasterLobbyClient client = root.AddComponent<MasterLobbyClient>();
            client.address = Settings.address;
            client.port = Settings.port;
            client.clientPrefab = player;
            Fuck panel = root.AddComponent<Fuck>();
            root.SetActive(true);
            return panel;
        }
    }
}
