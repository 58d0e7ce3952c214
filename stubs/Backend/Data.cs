// Stand-in for the game's web back end (not in the repository): the seed and state records it keeps.
using System.Collections.Generic;

namespace Backend
{
    /// <summary>
    /// What a good, a turntable slot or a free claim hands out.
    /// </summary>
    public class Reward
    {
        public int money;
        public int gold;
        public int lowPackage;
        public int mediumPackage;
        public int highPackage;
        public string[] parts;
    }

    /// <summary>
    /// A shop part (GameUserData.Part).
    /// </summary>
    public class Item
    {
        public string name;
        public int id;
        public int money;
        public int gold;
    }

    /// <summary>
    /// A bag kind (GameUserData.PackageType order): its price and the parts an opening draws from.
    /// </summary>
    public class Bag
    {
        public int money;
        public int gold;
        public int count;
        public string[] parts;
    }

    /// <summary>
    /// A task template (GameUserData.Task); type is GameUserData.TaskType.
    /// </summary>
    public class TaskInfo
    {
        public int id;
        public int type;
        public int count;
        public int money;
        public int gold;
    }

    /// <summary>
    /// A good (GameUserData.Good); type is GameUserData.GoodType, cost is the price (Normal) or the
    /// spend to reach, capacity how often one user may take it (0: no limit).
    /// </summary>
    public class Good : Reward
    {
        public int id;
        public int type;
        public int index;
        public int cost;
        public int capacity;
    }

    /// <summary>
    /// A day's sale: a shop item by id at a discount factor.
    /// </summary>
    public class Sale
    {
        public int id;
        public float discount;
    }

    public class Turntable
    {
        public int cost;
        public Reward[] daily;
        public Reward[] lucky;
    }

    public class FreeResource
    {
        public int interval;
        public int money;
        public int gold;
    }

    public class User
    {
        public string name = string.Empty;
        public int flag;
        public int level = 1;
        public int experience;
        public int money;
        public int gold;
        public int lowPackage;
        public int mediumPackage;
        public int highPackage;
        public int cost;
        public int costPerDay;
        public int costMaxPerDay;
        public List<string> parts = new List<string>();
        // The day the daily values belong to, and whether its free spin is used.
        public string day;
        public bool spun;
        // Unix seconds from which the free resources can be claimed.
        public long freeAt;
        // Good id -> times this user took it.
        public Dictionary<int, int> goods = new Dictionary<int, int>();
        // Task template id -> times claimed (part of the task's id as the client sees it).
        public Dictionary<int, int> taskRounds = new Dictionary<int, int>();
    }

    public class Seed
    {
        public User defaults;
        // Experience to reach the next level, by level (1 first; the last repeats).
        public int[] levels;
        public Dictionary<string, User> users;
        public Item[] items;
        public Bag[] bags;
        public Turntable turntable;
        public TaskInfo[] tasks;
        public Good[] goods;
        public Sale[] sales;
        public FreeResource freeResource;
    }
}
