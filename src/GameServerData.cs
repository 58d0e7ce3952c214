/*
 * Talks to a game server by HTTP POST and keeps an index of configured positions by depth. Awake
 * groups the indices of the positions array by depth and records the depth range, and
 * GetPositionIndices looks depths up in that index. Init and Finish are coroutines run through
 * StartCoroutine. Each posts the user id, a function code and amounts to url, reads the binary
 * reply and hands the parsed result to its callback. instance points at the first enabled
 * component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using UnityEngine;

public class GameServerData :
   MonoBehaviour
{
   [Serializable]
   public struct Position
   {
       public int depth;
       public int score;
       public float time;
       public float offset;
       public Rect range;
   }

   [Serializable]
   public struct BackboardItem
   {
       public int score;
       public float probability;
   }

   private const char __SEPARATOR = ',';

   private const int __FUNCTION_INIT = 0;
   private const int __FUNCTION_FINISH = 1;

   public static GameServerData instance;
   public string url;
   public GameDatabase database;
   public Position[] positions;
   public BackboardItem[] backboardItems;
   public int[] scoreLevels;

   private Dictionary<int, ReadOnlyCollection<int>> __positions;
   private int __minDepth;
   private int __maxDepth;

   public int minDepth
   {
      get { return __minDepth; }
   }

   public int maxDepth
   {
      get { return __maxDepth; }
   }

   /// <summary>
   /// Returns the indices for depth, or for the next greater depth that has some, and updates depth
   /// to the one found. With depths 1 and 4 configured, asking for 2 moves depth to 4. Past
   /// maxDepth, or before Awake has built the index, it returns null.
   /// </summary>
   public ReadOnlyCollection<int> GetPositionIndices(ref int depth)
   {
      if (__positions == null)
      {
         return null;
      }

      ReadOnlyCollection<int> indices;

      while (!__positions.TryGetValue(depth, out indices) || indices == null)
      {
         if (depth < __maxDepth)
         {
            ++depth;
            continue;
         }

         break;
      }

      return indices;
   }

   public IEnumerator Init(string id, int money, string[] partNames, Action<int, string, string[]> onComplete)
   {
      WWWForm form = new WWWForm();

      form.AddField("uid", id);
      form.AddField("function", __FUNCTION_INIT);
      form.AddField("money", money);

      if (partNames != null)
      {
         // Part names are sent as one field joined with commas, for example "a,b".
         form.AddField("partNames", string.Join(__SEPARATOR.ToString(), partNames));
      }

      WWW www = new WWW(url, form);

      yield return www;

      // These defaults, and the partNames passed in, reach the callback when the request fails.
      int level = 0;
      string name = string.Empty;
      string error = www.error;

      if (string.IsNullOrEmpty(error))
      {
         using (MemoryStream memoryStream = new MemoryStream(www.bytes))
         {
            using (BinaryReader reader = new BinaryReader(memoryStream))
            {
               // The reply is read in order: an Int32 level, a length-prefixed name, an Int32
               // count, then that many strings. A count of zero or less yields null part names.
               level = reader.ReadInt32();
               name = reader.ReadString();

               int count = reader.ReadInt32();

               if (count > 0)
               {
                  partNames = new string[count];

                  for (int i = 0; i < count; ++i)
                  {
                     partNames[i] = reader.ReadString();
                  }
               }
               else
               {
                  partNames = null;
               }
            }
         }
      }
      else
      {
         Debug.LogError(error);
      }

      if (onComplete != null)
      {
         // The callback runs on success and on failure alike.
         onComplete(level, name, partNames);
      }
   }

   public IEnumerator Finish(string id, int money, int experience, Action<bool> onComplete)
   {
      WWWForm form = new WWWForm();

      form.AddField("uid", id);
      form.AddField("function", __FUNCTION_FINISH);
      form.AddField("money", money);
      form.AddField("experience", experience);

      WWW www = new WWW(url, form);

      yield return www;

      string error = www.error;
      bool result = false;

      if (string.IsNullOrEmpty(error))
      {
         using (MemoryStream memoryStream = new MemoryStream(www.bytes))
         {
            // Success is a first reply byte above zero; an empty reply gives -1 from ReadByte and
            // so false.
            if (memoryStream.ReadByte() > 0)
            {
               result = true;
            }
         }
      }
      else
      {
         Debug.LogError(error);
      }

      if (onComplete != null)
      {
         onComplete(result);
      }
   }

   private void Awake()
   {
      // Each position's array index goes into the list for its depth. For example, depths {2, 5,
      // 2} give depth 2 the list [0, 2] and depth 5 the list [1].
      int count = positions == null ? 0 : positions.Length;

      if (count > 0)
      {
         Position position;
         List<int> list;
         Dictionary<int, List<int>> listsByDepth = null;

         for (int i = 0; i < count; ++i)
         {
            position = positions[i];

            if (listsByDepth == null)
            {
               listsByDepth = new Dictionary<int, List<int>>();
            }

            if (!listsByDepth.TryGetValue(position.depth, out list) || listsByDepth == null)
            {
               list = new List<int>();

               listsByDepth.Add(position.depth, list);
            }

            list.Add(i);

            // Both bounds start at 0, so the range always includes 0; depths 3 and 7 give a
            // minDepth of 0 and a maxDepth of 7.
            __minDepth = Mathf.Min(__minDepth, position.depth);
            __maxDepth = Mathf.Max(__maxDepth, position.depth);
         }

         if (listsByDepth != null)
         {
            foreach (KeyValuePair<int, List<int>> kvp in listsByDepth)
            {
               list = kvp.Value;

               if (__positions == null)
               {
                  __positions = new Dictionary<int, ReadOnlyCollection<int>>();
               }

               // The lists are wrapped read-only so callers of GetPositionIndices cannot change
               // the index.
               __positions[kvp.Key] = list == null ? null : list.AsReadOnly();
            }
         }
      }
   }

   private void OnEnable()
   {
      // Only the first enabled component becomes instance; OnDisable clears it only if it is this
      // one.
      if (instance == null)
      {
         instance = this;
      }
   }

   private void OnDisable()
   {
      if (instance == this)
      {
         instance = null;
      }
   }
}
