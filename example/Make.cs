// The host's building blocks for scenes and prefabs, as a designer lays them out in Unity's editor: objects
// are built under an inactive root, given their fields, then the root is activated so Awake sees them whole.
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static class Make
    {
        /// <summary>An inactive root: build under it, then call root.SetActive(true).</summary>
        public static GameObject Root(string name, bool ui = true)
        {
            GameObject go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            go.SetActive(false);
            return go;
        }

        /// <summary>A child object; UI objects get a RectTransform.</summary>
        public static GameObject Node(string name, Transform parent, bool ui = true)
        {
            GameObject go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>A child object holding one component.</summary>
        public static T Node<T>(string name, Transform parent, bool ui = true) where T : Component
        {
            return Node(name, parent, ui).AddComponent<T>();
        }

        public static Text Text(string name, Transform parent, string text = "")
        {
            Text t = Node<Text>(name, parent);
            t.text = text;
            return t;
        }

        public static Image Image(string name, Transform parent, string sprite = null)
        {
            Image image = Node<Image>(name, parent);
            image.sprite = sprite == null ? null : Sprite(sprite);
            return image;
        }

        /// <summary>A button whose click calls target's method, wired as a designer would (kept by Instantiate).</summary>
        public static Button Button(string name, Transform parent, Object target = null, string method = null, string argument = null)
        {
            Button button = Node<Button>(name, parent);
            Node<Image>("Image", button.transform);
            if (target != null)
            {
                button.onClick.AddPersistentListener(target, method, argument);
            }
            return button;
        }

        static readonly Dictionary<string, AssetBundle> __assets = new Dictionary<string, AssetBundle>();

        /// <summary>
        /// An asset the player is built with, as a scene references it: a bundle file (the stand-in's format)
        /// in the example's Assets folder.
        /// </summary>
        public static T Asset<T>(string bundle, string name) where T : Object
        {
            if (!__assets.TryGetValue(bundle, out AssetBundle b) || b == null)
            {
                b = AssetBundle.LoadFromFile(Path.Combine(System.AppContext.BaseDirectory, "Assets", bundle));
                __assets[bundle] = b;
            }
            return b == null ? null : b.LoadAsset<T>(name);
        }

        /// <summary>Sets a serialized field, private ones too, as the editor's inspector does.</summary>
        public static void Set(object target, string field, object value)
        {
            System.Reflection.FieldInfo f = null;
            for (System.Type t = target.GetType(); f == null && t != null; t = t.BaseType)
            {
                f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            }
            if (f == null)
            {
                throw new System.ArgumentException("no field " + field + " in " + target.GetType().Name);
            }
            f.SetValue(target, value);
        }

        /// <summary>A blank placeholder for art.</summary>
        public static Sprite Sprite(string name)
        {
            return new Sprite { name = name };
        }
    }
}
