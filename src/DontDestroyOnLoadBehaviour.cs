/*
 * Keeps the GameObject this is attached to alive across scene loads.
 */
using UnityEngine;

public class DontDestroyOnLoadBehaviour : MonoBehaviour
{
    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}
