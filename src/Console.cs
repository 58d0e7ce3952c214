/*
 * Collects each log message with its stack trace from Start onward, and draws the growing text
 * across the whole screen each GUI pass, tinted by color.
 */
using UnityEngine;

public class Console : MonoBehaviour {

    private string __text;

    public Color color;

    private void __OnLog( string logString, string stackTrace, LogType type ) {
        __text += "\n[LOG]" + logString + "\n[TRACE]" + stackTrace;
    }

    void Start () {
	    Application.logMessageReceived += __OnLog;
	}

    void OnDestroy() {
        Application.logMessageReceived -= __OnLog;
    }

    void OnGUI() {
        GUI.color = color;
        GUI.Label(new Rect(Vector2.zero, new Vector2(Screen.width, Screen.height)), __text);
    }
}
