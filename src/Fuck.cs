/*
 * Draws an immediate-mode test GUI that starts the MasterServer and MasterClient components on
 * this GameObject, then drives client registration and lobby readiness. Each frame, the top slot
 * shows Create Server until a server is cached, then its nodeCount. The second slot moves from
 * Create Client to Register or Unregister depending on localPlayer. A third slot appears only when
 * that player is a MasterLobbyBehaviour.
 */
using UnityEngine;
using UnityEngine.Networking.NetworkSystem;

public class Fuck : MonoBehaviour {

	MasterServer __server;
	MasterClient __client;


	void OnGUI() {
		if (__server == null) {
			if (GUI.Button(new Rect(new Vector2(0f, 0f), new Vector2(100f, 100f)), "Create Server")) {
				__server = gameObject.GetComponent<MasterServer>();
				__server.Create();
			}
		} else {
			GUI.Label(new Rect(new Vector2(0f, 0f), new Vector2(100f, 100f)), __server.nodeCount.ToString());
		}

		if (__client == null) {
			if (GUI.Button(new Rect(new Vector2(0f, 100f), new Vector2(100f, 100f)), "Create Client")) {
				__client = gameObject.GetComponent<MasterClient>();
				__client.Create();
			}
		} else {
			// 註冊
			MasterBehaviour behavior = __client.localPlayer;
			if (behavior == null) {
				if (GUI.Button(new Rect(new Vector2(0f, 100f), new Vector2(100f, 100f)), "Register")) {
					__client.Register(new EmptyMessage());
				}

			// 取消註冊
			} else {
				if (GUI.Button(new Rect(new Vector2(0f, 100f), new Vector2(100f, 100f)), "Unregister")) {
					__client.Unregister(behavior.index, null);
				}

				// 準備
				MasterLobbyBehaviour lobbyBehavior = behavior as MasterLobbyBehaviour;
				if (lobbyBehavior != null) {
					// The caption reads Not Ready while isReady is true and Ready otherwise.
					if (GUI.Button(new Rect(new Vector2(0f, 200f), new Vector2(100f, 100f)), lobbyBehavior.isReady ? "Not Ready" : "Ready")) {
						lobbyBehavior.SendReadyMessage();
					}
				}
			}
		}
	}
}
