// Stand-in for Unity's Instantiate: copies a GameObject tree (or a ScriptableObject) through its serialized
// fields only, retargeting references into the copied tree, as Unity's serializer does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (source == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject clone = CreateTree(source, map);
            clone.name = source.name + "(Clone)";
            foreach (KeyValuePair<object, object> pair in map)
            {
                if (pair.Key is Component c)
                {
                    CopyFields(c, (Component)pair.Value, map, 0);
                }
            }
            Vector3 worldPosition = source.transform.position;
            Quaternion worldRotation = source.transform.rotation;
            if (parent != null)
            {
                clone.transform.SetParent(parent, false);
            }
            if (position.HasValue)
            {
                clone.transform.position = position.Value;
                clone.transform.rotation = rotation.Value;
            }
            else if (worldSpace)
            {
                clone.transform.position = worldPosition;
                clone.transform.rotation = worldRotation;
            }
            if (source.activeSelf)
            {
                clone.SetActive(true);
            }
            return (Object)map[original];
        }

        static GameObject CreateTree(GameObject source, Dictionary<object, object> map)
        {
            GameObject clone = new GameObject(source.name);
            clone.__activeSelf = false;
            clone.tag = source.tag;
            clone.layer = source.layer;
            map[source] = clone;
            foreach (Component c in source.__components)
            {
                map[c] = clone.__AddComponentInactive(c.GetType());
            }
            foreach (Transform child in source.transform.__children)
            {
                GameObject childClone = CreateTree(child.gameObject, map);
                childClone.transform.SetParent(clone.transform, false);
                childClone.__activeSelf = child.gameObject.activeSelf;
            }
            return clone;
        }

        /// <summary>The fields Unity serializes: public or [SerializeField], not static, readonly, const or [NonSerialized].</summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsInitOnly && !f.IsNotSerialized && IsSerializable(f.FieldType))
                    {
                        yield return f;
                    }
                }
            }
        }

        internal static bool IsSerializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && IsSerializable(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializable(type.GetGenericArguments()[0]);
            }
            if (typeof(Delegate).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface || type.IsGenericTypeDefinition)
            {
                return false;
            }
            // Any class marked [Serializable] passes here, including collections such as
            // Dictionary, which Unity never serializes.
            return type.IsValueType ? !type.IsGenericType : type.IsSerializable;
        }

        static object New(Type t)
        {
            return t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
        }

        /// <summary>As Unity's serializer does for a new component or asset: no serialized string, array,
        /// list or serializable class is left null.</summary>
        internal static void FillDefaults(object target, int depth)
        {
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                Type t = f.FieldType;
                object value = f.GetValue(target);
                if (value == null && !typeof(Object).IsAssignableFrom(t))
                {
                    value = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : depth < 7 ? New(t) : null;
                    f.SetValue(target, value);
                    if (value != null && !t.IsArray && !(value is IList) && !(value is string))
                    {
                        FillDefaults(value, depth + 1);
                    }
                }
                else if (value != null && t.IsValueType && !t.IsPrimitive && !t.IsEnum && depth < 7)
                {
                    FillDefaults(value, depth + 1);
                    f.SetValue(target, value);
                }
            }
        }

        static void CopyFields(object source, object target, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(source.GetType()))
            {
                f.SetValue(target, CopyValue(f.GetValue(source), f.FieldType, map, depth));
            }
        }

        static object CopyValue(object value, Type type, Dictionary<object, object> map, int depth)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Object o)
            {
                return o == null ? null : map.TryGetValue(o, out object mapped) ? mapped : o;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || depth > 10)
            {
                return value;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), t.GetElementType(), map, depth + 1), i);
                }
                return copy;
            }
            if (value is IList list && t.IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, t.GetGenericArguments()[0], map, depth + 1));
                }
                return copy;
            }
            object result = t.IsValueType ? value : New(t);
            CopyFields(value, result, map, depth + 1);
            return result;
        }
    }
}
