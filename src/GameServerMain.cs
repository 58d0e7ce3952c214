/*
 * On Start, calls Create on the MasterServer that RequireComponent keeps on this GameObject.
 */
using UnityEngine;

[RequireComponent(typeof(MasterServer))]
public class GameServerMain :
    MonoBehaviour
{
    private MasterServer __server;

    private void Start()
    {
        __server = GetComponent<MasterServer>();

        if (__server != null)
        {
            __server.Create();
        }
    }
}
