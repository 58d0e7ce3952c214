using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 번호로 찾는 값 모음. 비운 번호는 다음 추가에 다시 쓴다.
/// </summary>
/// <typeparam name="T">값 유형</typeparam>
public class Pool<T> : IEnumerable<KeyValuePair<int, T>>
{
    List<T> __values = new List<T>();

    List<bool> __isUsed = new List<bool>();

    /// <summary>
    /// 값을 비어 있는 가장 작은 번호에 넣는다.
    /// </summary>
    /// <param name="value">값</param>
    /// <returns>값의 번호</returns>
    public int Add(T value)
    {
        var key = __isUsed.IndexOf(false);
        if (key == -1)
        {
            key = __isUsed.Count;
        }

        Insert(key, value);

        return key;
    }

    /// <summary>
    /// 값을 번호에 넣는다. 있던 값은 바뀐다.
    /// </summary>
    /// <param name="key">번호 (0 이상)</param>
    /// <param name="value">값</param>
    public void Insert(int key, T value)
    {
        if (key < 0)
        {
            throw new System.ArgumentOutOfRangeException("key");
        }

        while (__isUsed.Count <= key)
        {
            __values.Add(default(T));
            __isUsed.Add(false);
        }

        __values[key] = value;
        __isUsed[key] = true;
    }

    /// <summary>
    /// 번호의 값을 찾는다.
    /// </summary>
    /// <param name="key">번호</param>
    /// <param name="value">값</param>
    /// <returns>값이 있으면 참</returns>
    public bool TryGetValue(int key, out T value)
    {
        if (key < 0 || key >= __isUsed.Count || !__isUsed[key])
        {
            value = default(T);

            return false;
        }

        value = __values[key];

        return true;
    }

    /// <summary>
    /// 번호의 값을 지운다.
    /// </summary>
    /// <param name="key">번호</param>
    /// <returns>값이 있었으면 참</returns>
    public bool RemoveAt(int key)
    {
        if (key < 0 || key >= __isUsed.Count || !__isUsed[key])
        {
            return false;
        }

        __values[key] = default(T);
        __isUsed[key] = false;

        return true;
    }

    /// <summary>
    /// 값이 들어 있는 첫 번호를 찾는다.
    /// </summary>
    /// <param name="value">값</param>
    /// <returns>번호, 없으면 -1</returns>
    public int IndexOf(T value)
    {
        var comparer = EqualityComparer<T>.Default;
        for (int i = 0; i < __isUsed.Count; ++i)
        {
            if (__isUsed[i] && comparer.Equals(__values[i], value))
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// 번호 순서로 번호와 값을 돌려준다.
    /// </summary>
    public IEnumerator<KeyValuePair<int, T>> GetEnumerator()
    {
        for (int i = 0; i < __isUsed.Count; ++i)
        {
            if (__isUsed[i])
            {
                yield return new KeyValuePair<int, T>(i, __values[i]);
            }
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
