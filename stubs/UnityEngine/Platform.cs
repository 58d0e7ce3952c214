// Stand-in for Unity's platform services: Debug, Application, PlayerPrefs, Input, Screen, SystemInfo,
// Handheld and Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        static void __Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.Error.WriteLine((type == LogType.Log ? "" : type + ": ") + text);
            // Plain Log messages reach logMessageReceived with an empty stack trace, while Unity
            // passes one by default.
            Application.__Log(text, type == LogType.Log ? "" : Environment.StackTrace, type);
        }

        public static void Log(object message)
        {
            __Write(LogType.Log, message);
        }

        public static void LogWarning(object message)
        {
            __Write(LogType.Warning, message);
        }

        public static void LogError(object message)
        {
            __Write(LogType.Error, message);
        }

        public static void LogException(Exception exception)
        {
            __Write(LogType.Exception, exception);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>Set by the host: the folder for the player's data.</summary>
        public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-stand-in");

        /// <summary>Set by the host: the folder of the content shipped with the player.</summary>
        public static string streamingAssetsPath = "StreamingAssets";

        internal static void __Log(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        public static void Quit()
        {
            EngineLoop.quitRequested = true;
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> __values;
        static string __path;

        static Dictionary<string, string> __Values()
        {
            string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
            if (__values == null || __path != path)
            {
                __path = path;
                __values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
            }
            return __values;
        }

        /// <summary>
        /// Every set writes the whole file at once, while Unity holds changes until Save or quit.
        /// </summary>
        static void __Set(string key, string value)
        {
            __Values()[key] = value;
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(__path, JsonSerializer.Serialize(__Values()));
        }

        public static bool HasKey(string key)
        {
            return __Values().ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            if (__Values().Remove(key))
            {
                Save();
            }
        }

        public static void DeleteAll()
        {
            __Values().Clear();
            Save();
        }

        public static void SetInt(string key, int value)
        {
            __Set(key, value.ToString());
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            // Values are stored untyped here, so GetInt reads a number saved with SetString. Unity
            // returns the default when the key's type differs.
            return __Values().TryGetValue(key, out string s) && int.TryParse(s, out int v) ? v : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            __Set(key, value);
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return __Values().TryGetValue(key, out string s) ? s : defaultValue;
        }
    }

    public enum KeyCode
    {
        Escape = 27
    }

    /// <summary>Input for one frame, set by the host before EngineLoop.Step and cleared after it.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> __keysDown = new HashSet<KeyCode>();
        static readonly HashSet<int> __buttonsDown = new HashSet<int>();

        public static void __PressKey(KeyCode key)
        {
            __keysDown.Add(key);
        }

        public static void __PressMouseButton(int button)
        {
            __buttonsDown.Add(button);
        }

        internal static void __EndFrame()
        {
            __keysDown.Clear();
            __buttonsDown.Clear();
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return __keysDown.Contains(key);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return __buttonsDown.Contains(button);
        }
    }

    public static class Screen
    {
        public static int width = 1280;
        public static int height = 720;
        public static bool fullScreen;

        /// <summary>
        /// The new size shows at once here, while Unity switches at the end of the frame.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public static class SystemInfo
    {
        /// <summary>Stable for a data folder: kept in it once made, unless the host sets one.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "device-id");
                if (__device != null)
                {
                    return __device;
                }
                if (!File.Exists(path))
                {
                    Directory.CreateDirectory(Application.persistentDataPath);
                    File.WriteAllText(path, Guid.NewGuid().ToString("N"));
                }
                return File.ReadAllText(path).Trim();
            }
            // Unity's deviceUniqueIdentifier is read-only. This setter exists only in the stub.
            set { __device = value; }
        }

        static string __device;
    }

    public enum FullScreenMovieControlMode
    {
        CancelOnInput
    }

    public enum FullScreenMovieScalingMode
    {
        None
    }

    public static class Handheld
    {
        /// <summary>
        /// No movie plays here: the path is logged and true is returned.
        /// </summary>
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
        {
            Debug.Log("Handheld.PlayFullScreenMovie " + path);
            return true;
        }
    }

    public static class Resources
    {
        /// <summary>
        /// The body is empty, so nothing is released, unlike Unity, which unloads the asset from
        /// memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.__Complete();
            return op;
        }
    }
}
