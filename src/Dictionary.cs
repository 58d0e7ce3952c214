using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 문자열 키로 찾는 직렬화 사전. 키와 값은 같은 순서의 두 배열에 저장된다.
/// </summary>
/// <typeparam name="T">값 유형</typeparam>
[System.Serializable]
public class Dictionary<T> : IEnumerable<KeyValuePair<string, T>>
{
    [SerializeField]
    string[] __keys;

    [SerializeField]
    T[] __values;

    [System.NonSerialized]
    Dictionary<string, int> __indices;

    /// <summary>
    /// 키의 값. 없는 키는 KeyNotFoundException.
    /// </summary>
    /// <param name="key">키</param>
    public T this[string key]
    {
        get
        {
            T value;
            if (!TryGetValue(key, out value))
            {
                throw new KeyNotFoundException(key);
            }

            return value;
        }
    }

    /// <summary>
    /// 키의 값을 찾는다. 같은 키가 여럿이면 첫 값.
    /// </summary>
    /// <param name="key">키</param>
    /// <param name="value">값</param>
    /// <returns>키가 있으면 참</returns>
    public bool TryGetValue(string key, out T value)
    {
        int index;
        if (key == null || !__GetIndices().TryGetValue(key, out index))
        {
            value = default(T);

            return false;
        }

        value = __values[index];

        return true;
    }

    /// <summary>
    /// 저장 순서로 키와 값을 돌려준다.
    /// </summary>
    public IEnumerator<KeyValuePair<string, T>> GetEnumerator()
    {
        var count = __GetCount();
        for (int i = 0; i < count; ++i)
        {
            yield return new KeyValuePair<string, T>(__keys[i], __values[i]);
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    int __GetCount()
    {
        return __keys == null || __values == null ? 0 : Mathf.Min(__keys.Length, __values.Length);
    }

    Dictionary<string, int> __GetIndices()
    {
        // Built on first use, after the engine has filled the serialized arrays.
        if (__indices == null)
        {
            __indices = new Dictionary<string, int>();

            var count = __GetCount();
            for (int i = 0; i < count; ++i)
            {
                if (__keys[i] != null && !__indices.ContainsKey(__keys[i]))
                {
                    __indices.Add(__keys[i], i);
                }
            }
        }

        return __indices;
    }
}
