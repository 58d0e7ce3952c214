/*
 * Keeps the player's profile and inventory in PlayerPrefs and keeps it in step with a server
 * through form POSTs to url. Profile values such as name, level, currencies, package counts,
 * spending and comma-joined name lists are properties that read and write PlayerPrefs directly.
 * Several of them fall back to inspector defaults, which they save the first time they are read.
 * LoadUserData must run first: it stores the id, overwrites the profile from a binary reply and
 * sets the online flag that every other request coroutine waits for before sending. Each request
 * posts the uid and a numeric function code, parses the reply with BinaryReader and adjusts the
 * stored values. Fetched tasks, goods, parts and the offered product are cached in fields that
 * later calls index into.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
/**------------------------------------
 * 游戏用户数据
 */
public class GameUserData : MonoBehaviour
{
    /**------------------------------------
     * 金额包
     */
    public enum PackageType : int
    {
        /// <summary>
        /// The integer value of this enum is sent as the "type" form field by GetPackage and
        /// OpenPackage, and it selects which package counter they change.
        /// </summary>
        Low,   // 低
        Medium, // 中
        High,    // 高
    }
    /**------------------------------------
     * 物品类型
     */
    public enum TaskType : int
    {
        /// <summary>
        /// In AddTaskCount a Normal task advances on every event, while Rebound and Net tasks
        /// advance only when the reported type matches.
        /// </summary>
        Normal, // 普通
        Rebound, // 跳板
        Net,     // 网子
    }
    /**------------------------------------
     * 指引类型
     */
    public enum FlagType : int
    {
        GuideChallenge,
        GuideTournament,
    }
    /**------------------------------------
     * 支付类型
     */
    public enum GoodType : int
    {
        /// <summary>
        /// Only Normal goods go through the channel payment step in PayGood before the server
        /// request; the other types go straight to the server.
        /// </summary>
        Normal,
        Cost,
        CostPerDay,
        CostMaxPerDay,
    }
    /**------------------------------------
     * 物品数据
     */
    public struct Part
    {
        public string name;
        public int id;
        /// <summary>
        /// money and gold are prices: BuyItem subtracts them as they are, and BuyProduct first
        /// scales them by the current discount.
        /// </summary>
        public int money;
        public int gold;

        public Part(string name, int id, int money, int gold)
        {
            this.name = name;
            this.id = id;
            this.money = money;
            this.gold = gold;
        }
    }
    /**------------------------------------
     * 任务资源
     */
    public struct Task
    {
        public int id;
        public TaskType type;
        /// <summary>
        /// count is the cap on the progress counter kept by AddTaskCount; money and gold are the
        /// reward SubmitTask adds; isNew is true when no progress key existed when GetTasks ran.
        /// </summary>
        public int count;
        public int money;
        public int gold;
        public bool isNew;

        public Task(int id, TaskType type, int count, int money, int gold, bool isNew)
        {
            this.id = id;
            this.type = type;
            this.count = count;
            this.money = money;
            this.gold = gold;
            this.isNew = isNew;
        }
    }
    /**------------------------------------
     * 商品资源
     */
    public struct Good
    {
        public int id;
        public GoodType type;
        /// <summary>
        /// index is the value handed to the channel's Pay call, and cost feeds the spending totals
        /// once that payment succeeds.
        /// </summary>
        public int index;
        public int cost;
        public int capacity;
        public int count;

        public Good(int id, GoodType type, int index, int cost, int capacity, int count)
        {
            this.id = id;
            this.type = type;
            this.index = index;
            this.cost = cost;
            this.capacity = capacity;
            this.count = count;
        }
    }
    /**------------------------------------
     * 资源项
     */
    public struct Item
    {
        /// <summary>
        /// Holds amounts that __Add(Item) adds to the stored profile; partNames stays null unless a
        /// package opening returned names.
        /// </summary>
        public int money;
        public int gold;

        public int lowPackage;
        public int mediumPackage;
        public int highPackage;

        public string[] partNames;
    }
    /**------------------------------------
     * 支付状态
     */
    public enum PayStatus : int
    {
        /// <summary>
        /// PayGood polls while the status is Waiting, and __OnPayComplete ends the wait by setting
        /// Success or Failure.
        /// </summary>
        Waiting,
        Success,
        Failure,
    }
    // 数据分隔符
    private const char __SEPARATOR = ',';
    // 用户数据
    private const int __FUNCTION_USER_DATA = 0;
    // 本地功能
    private const int __FUNCTION_FLAG = 1;
    private const int __FUNCTION_RENAME = 2;
    private const int __FUNCTION_UPGRADE = 3;
    private const int __FUNCTION_GIFTS = 4;
    private const int __FUNCTION_GIFT = 5;
    private const int __FUNCTION_PACKAGES = 6;
    private const int __FUNCTION_PACKAGE = 7;
    /// <summary>
    /// RESOURCE is sent by CheckTurntable and RESOURCES by PlayTurntable, while GIFTS and GIFT are
    /// sent by CheckResources and GetResources.
    /// </summary>
    private const int __FUNCTION_RESOURCES = 8;
    private const int __FUNCTION_RESOURCE = 9;
    private const int __FUNCTION_ITEMS = 10;
    private const int __FUNCTION_ITEM = 11;
    private const int __FUNCTION_TASKS = 12;
    private const int __FUNCTION_TASK = 13;
    private const int __FUNCTION_GOODS = 14;
    private const int __FUNCTION_GOOD = 15;
    private const int __FUNCTION_PRODUCTS = 16;
    private const int __FUNCTION_PRODUCT = 17;
    // 关键字
    private const string __KEY_ID = "id";
    private const string __KEY_NAME = "name";
    private const string __KEY_FLAG = "flag";
    private const string __KEY_LEVEL = "level";
    private const string __KEY_EXPERIENCE = "experience";
    private const string __KEY_MAX_EXPERIENCE = "maxExperience";
    private const string __KEY_MONEY = "money";
    private const string __KEY_GOLD = "gold";
    private const string __KEY_LOW_PACKAGE = "lowPackage";
    private const string __KEY_MEDIUM_PACKAGE = "mediumPackage";
    private const string __KEY_HIGH_PACKAGE = "highPackage";
    private const string __KEY_COST = "cost";
    private const string __KEY_COST_PER_DAY = "costPerDay";
    private const string __KEY_COST_MAX_PER_DAY = "costMaxPerDay";
    private const string __KEY_PART_NAMES = "partNames";
    private const string __KEY_USED_PART_NAMES = "usedPartNames";
    private const string __KEY_NEW_PART_NAMES = "newPartNames";
    private const string __KEY_SELECTED_GROUP_NAMES = "selectedGroupNames";
    /// <summary>
    /// Used as a prefix joined with a task id, so progress for task 7 is stored under the key
    /// "taskIds7".
    /// </summary>
    private const string __KEY_TASK_IDS = "taskIds";
    // 实例
    private static GameUserData __instance;
    // 连接超时时间
    public float timeout;
    // 服务器地址
    public string url;
    // 默认资源数量
    public int defaultMoney;
    public int defaultGold;
    public int defaultLowPackage;
    public int defaultMediumPackage;
    public int defaultHighPackage;
    // 默认物品名称
    public string[] defaultPartNames;
    // 默认使用物品名称
    public string[] defaultUsedPartNames;
    // 默认选择组名称
    public string[] defaultSelectedGroupNames;
    // 任务
    private Task[] __tasks;
    // 商品
    private Good[] __goods;
    // 物品
    private Part[] __parts;
    // 当前物品
    private Part __part;
    // 物品折扣
    private float __discount;
    // 间隔时间
    private int __freeTime;
    // 抽奖金额
    private int __turntableGold;
    // 支付状态
    private PayStatus __payStatus;
    // 联网状态
    private bool __isOnline;
    /**------------------------------------
     * 实例
     */
    public static GameUserData instance
    {
        get { return __instance; }
    }
    /**------------------------------------
     * 物品列表
     */
    public Part[] parts
    {
        get { return __parts; }
    }
    /**------------------------------------
     * 任务
     */
    public Task[] tasks
    {
        get { return __tasks; }
    }
    /**------------------------------------
     * 商品
     */
    public Good[] goods
    {
        get { return __goods; }
    }
    /**------------------------------------
     * 用户编号
     */
    public string id
    {
        get { return PlayerPrefs.GetString(__KEY_ID); }
        private set
        {
            // Assigning the same id again changes nothing, so reloading the same user keeps the
            // local data.
            if (id == value)
                return;

            // Changing users wipes every PlayerPrefs key, including task progress and name lists,
            // before the new id is stored.
            PlayerPrefs.DeleteAll();
            PlayerPrefs.SetString(__KEY_ID, value);
        }
    }
    /**------------------------------------
     * 用户名
     */
    public string username
    {
        get { return PlayerPrefs.GetString(__KEY_NAME); }
        private set { PlayerPrefs.SetString(__KEY_NAME, value); }
    }
    /**------------------------------------
     * 间隔时间
     */
    public int freeTime
    {
        get { return __freeTime; }
    }
    /**------------------------------------
     * 标记
     */
    public int flag
    {
        // Incremented by Next when the server confirms; reads as 0 when no value is stored.
        get { return PlayerPrefs.GetInt(__KEY_FLAG); }
        private set { PlayerPrefs.SetInt(__KEY_FLAG, value); }
    }
    /**------------------------------------
     * 等级
     */
    public int level
    {
        get { return PlayerPrefs.GetInt(__KEY_LEVEL); }
        private set { PlayerPrefs.SetInt(__KEY_LEVEL, value); }
    }
    /**------------------------------------
     * 经验
     */
    public int experience
    {
        get { return PlayerPrefs.GetInt(__KEY_EXPERIENCE); }
        private set { PlayerPrefs.SetInt(__KEY_EXPERIENCE, value); }
    }
    /**------------------------------------
     * 最大经验
     */
    public int maxExperience
    {
        get { return PlayerPrefs.GetInt(__KEY_MAX_EXPERIENCE); }
        private set { PlayerPrefs.SetInt(__KEY_MAX_EXPERIENCE, value); }
    }
    /**------------------------------------
     * 金币
     */
    public int money
    {
        get
        {
            // With no stored key the getter saves defaultMoney and then returns it, so a compound
            // assignment such as money -= x on a new profile starts from the default.
            if (PlayerPrefs.HasKey(__KEY_MONEY))
                return PlayerPrefs.GetInt(__KEY_MONEY);
            money = defaultMoney;
            return defaultMoney;
        }
        private set { PlayerPrefs.SetInt(__KEY_MONEY, value); }
    }
    /**------------------------------------
     * 钻石
     */
    public int gold
    {
        get
        {
            // Same first-read default as money, using defaultGold.
            if (PlayerPrefs.HasKey(__KEY_GOLD))
                return PlayerPrefs.GetInt(__KEY_GOLD);
            gold = defaultGold;
            return defaultGold;
        }
        private set { PlayerPrefs.SetInt(__KEY_GOLD, value); }
    }
    /**------------------------------------
     * 低级金额包
     */
    public int lowPackage
    {
        get
        {
            // The three package counters follow the same first-read default pattern; GetPackage
            // increments them and OpenPackage decrements them.
            if (PlayerPrefs.HasKey(__KEY_LOW_PACKAGE))
                return PlayerPrefs.GetInt(__KEY_LOW_PACKAGE);
            lowPackage = defaultLowPackage;
            return defaultLowPackage;
        }
        private set { PlayerPrefs.SetInt(__KEY_LOW_PACKAGE, value); }
    }
    /**------------------------------------
     * 中档金额包
     */
    public int mediumPackage
    {
        get
        {
            if (PlayerPrefs.HasKey(__KEY_MEDIUM_PACKAGE))
                return PlayerPrefs.GetInt(__KEY_MEDIUM_PACKAGE);
            mediumPackage = defaultMediumPackage;
            return defaultMediumPackage;
        }
        private set { PlayerPrefs.SetInt(__KEY_MEDIUM_PACKAGE, value); }
    }
    /**------------------------------------
     * 高档金额包
     */
    public int highPackage
    {
        get
        {
            if (PlayerPrefs.HasKey(__KEY_HIGH_PACKAGE))
                return PlayerPrefs.GetInt(__KEY_HIGH_PACKAGE);
            highPackage = defaultHighPackage;
            return defaultHighPackage;
        }
        private set { PlayerPrefs.SetInt(__KEY_HIGH_PACKAGE, value); }
    }
    /**------------------------------------
     * 消费
     */
    public int cost
    {
        // Reads as 0 when no value is stored; PayGood adds the cost of each paid good.
        get { return PlayerPrefs.GetInt(__KEY_COST); }
        private set { PlayerPrefs.SetInt(__KEY_COST, value); }
    }
    /**------------------------------------
     * 每天消费
     */
    public int costPerDay
    {
        // Grows by the cost of each Normal good that PayGood pays for.
        get { return PlayerPrefs.GetInt(__KEY_COST_PER_DAY); }
        private set { PlayerPrefs.SetInt(__KEY_COST_PER_DAY, value); }
    }
    /**------------------------------------
     * 每天最高消费
     */
    public int costMaxPerDay
    {
        // Holds the largest single good cost seen by PayGood, not a sum: stored 30 and a payment
        // of 60 give 60, and a later payment of 10 keeps 60.
        get { return PlayerPrefs.GetInt(__KEY_COST_MAX_PER_DAY); }
        private set { PlayerPrefs.SetInt(__KEY_COST_MAX_PER_DAY, value); }
    }
    /**------------------------------------
     * 物品名称
     */
    public string[] partNames
    {
        get
        {
            var value = PlayerPrefs.GetString(__KEY_PART_NAMES);
            // An empty stored string saves and returns the defaults; the array returned is
            // defaultPartNames itself rather than a copy.
            if (string.IsNullOrEmpty(value))
            {
                partNames = defaultPartNames;
                return defaultPartNames;
            }
            return value.Split(__SEPARATOR);
        }
        // A null array makes string.Join throw, and an empty array stores an empty string, which
        // the getter then replaces with the defaults.
        private set { PlayerPrefs.SetString(__KEY_PART_NAMES, string.Join(__SEPARATOR.ToString(), value)); }
    }
    /**------------------------------------
     * 使用物品名称
     */
    public string[] usedPartNames
    {
        get
        {
            var value = PlayerPrefs.GetString(__KEY_USED_PART_NAMES);
            // If UnusePart removes the last name, an empty string is stored and the next read
            // brings the default list back.
            if (string.IsNullOrEmpty(value))
            {
                usedPartNames = defaultUsedPartNames;
                return defaultUsedPartNames;
            }
            return value.Split(__SEPARATOR);
        }
        private set { PlayerPrefs.SetString(__KEY_USED_PART_NAMES, string.Join(__SEPARATOR.ToString(), value)); }
    }
    /**------------------------------------
     * 新物品名称
     */
    public string[] newPartNames
    {
        get
        {
            var value = PlayerPrefs.GetString(__KEY_NEW_PART_NAMES);
            // Unlike the other lists this has no default: an empty value reads as null, and
            // SetPart relies on that.
            if (string.IsNullOrEmpty(value))
                return null;
            return value.Split(__SEPARATOR);
        }
        // An empty array stores an empty string, which the getter reads back as null.
        private set { PlayerPrefs.SetString(__KEY_NEW_PART_NAMES, string.Join(__SEPARATOR.ToString(), value)); }
    }
    /**------------------------------------
     * 选择组名称
     */
    public string[] selectedGroupNames
    {
        get
        {
            var value = PlayerPrefs.GetString(__KEY_SELECTED_GROUP_NAMES);
            // Empty stored value falls back to and saves defaultSelectedGroupNames, the same way
            // as usedPartNames.
            if (string.IsNullOrEmpty(value))
            {
                selectedGroupNames = defaultSelectedGroupNames;
                return defaultSelectedGroupNames;
            }
            return value.Split(__SEPARATOR);
        }
        private set { PlayerPrefs.SetString(__KEY_SELECTED_GROUP_NAMES, string.Join(__SEPARATOR.ToString(), value)); }
    }
    /**------------------------------------
     * 初始化
     */
    public void Init()
    {
        // Each link of the chain can be null, and a missing client, scene list or out-of-range
        // scene index makes the call do nothing.
        var main = GameClientMain.instance;
        var client = main == null ? null : main.client;
        var sceneInfos = client == null ? null : client.sceneInfos;
        if (sceneInfos == null)
            return;
        var index = client.sceneIndex;
        if (index < 0 || index >= sceneInfos.Length)
            return;
        var data = sceneInfos[index].data;
        // Every call deducts the fee again, so calling Init twice for one match charges twice.
        money -= data.money;  // 扣除报名费
    }
    /**------------------------------------
     * 完成游戏
     */
    public void Finish(Action<bool> onUpgrade)
    {
        var main = GameClientMain.instance;
        var client = main == null ? null : main.client;
        // A loss with different scores ends here without reward, while a draw with equal scores
        // goes on to the single reward.
        if (!client.isWin)
        {
            if (client.local.score != client.opponent.score)
                return;
        }
        var sceneInfos = client == null ? null : client.sceneInfos;
        if (sceneInfos == null)
            return;
        var index = client.sceneIndex;
        if (index < 0 || index >= sceneInfos.Length)
            return;
        var data = sceneInfos[index].data;
        // Shifting left by one doubles the amount for a win: with data.money 50, a win adds 100
        // and a draw adds 50.
        money += data.money << (client.isWin ? 1 : 0); // 奖励金币, 赢得比赛奖励双倍
        experience += data.experience;               // 累积经验
        // Experience is added locally first; if it reaches the threshold, Upgrade asks the server
        // and replaces level, experience and maxExperience with what it returns.
        if (experience >= maxExperience)            // 检查升级
        {
            StartCoroutine(Upgrade(onUpgrade));
        }
    }
    /**------------------------------------
     * 使用物品
     */
    public bool UsePart(string name)
    {
        // Reads the raw string instead of the getter so that the defaults can be merged here.
        var value = PlayerPrefs.GetString(__KEY_USED_PART_NAMES);
        if (string.IsNullOrEmpty(value))
            value = string.Join(__SEPARATOR.ToString(), defaultUsedPartNames);
        // The name is appended without a duplicate check, so it can appear twice; UnusePart later
        // removes every copy, and the method always returns true.
        PlayerPrefs.SetString(__KEY_USED_PART_NAMES, value + __SEPARATOR + name);
        return true;
    }
    /**------------------------------------
     * 不使用物品
     */
    public bool UnusePart(string name)
    {
        var list = new List<string>(usedPartNames);
        // Returns false without writing anything when the name is absent; otherwise every matching
        // entry goes.
        if (list.RemoveAll(x => x == name) < 1)
            return false;
        usedPartNames = list.ToArray();
        return true;
    }
    /**------------------------------------
     * 确定物品
     */
    public bool SetPart(string name)
    {
        // Clears the new mark on a part; returns false when there are no new names or when the
        // name is not among them.
        var names = newPartNames;
        var list = names == null ? null : new List<string>(newPartNames);
        if (list == null || list.RemoveAll(x => x == name) < 1)
            return false;
        newPartNames = list.ToArray();
        return true;
    }
    /**------------------------------------
     * 选择组
     */
    public bool SelectGroup(string name)
    {
        // Works like UsePart on the selected group list, including seeding from the defaults and
        // appending duplicates.
        var value = PlayerPrefs.GetString(__KEY_SELECTED_GROUP_NAMES);
        if (string.IsNullOrEmpty(value))
            value = string.Join(__SEPARATOR.ToString(), defaultSelectedGroupNames);
        PlayerPrefs.SetString(__KEY_SELECTED_GROUP_NAMES, value + __SEPARATOR + name);
        return true;
    }
    /**------------------------------------
     * 取消选择组
     */
    public bool UnselectedGroup(string name)
    {
        // Works like UnusePart; removing the last group stores an empty string, so the default
        // groups come back on the next read.
        var list = new List<string>(selectedGroupNames);
        if (list.RemoveAll(x => x == name) < 1)
            return false;
        selectedGroupNames = list.ToArray();
        return true;
    }
    /**------------------------------------
     * 获取任务次数
     */
    public int GetTaskCount(int id)
    {
        // PlayerPrefs.GetInt returns 0 for a missing key, so a task with no progress counts as 0.
        return PlayerPrefs.GetInt(__KEY_TASK_IDS + id);
    }
    /**------------------------------------
     * 添加任务次数
     */
    public void AddTaskCount(TaskType type)
    {
        if (__tasks == null) return;

        foreach (var task in __tasks)
        {
            // Normal tasks count every event; other tasks skip events of a different type.
            if (task.type != TaskType.Normal && task.type != type)
                continue;

            var n = GetTaskCount(task.id);
            // Progress is capped at task.count: with count 3 and a stored value of 3, nothing
            // changes.
            if (n >= task.count)
                continue;

            // Only PlayerPrefs is updated; the cached task structs keep their isNew value until
            // GetTasks runs again.
            PlayerPrefs.SetInt(__KEY_TASK_IDS + task.id, n + 1);
        }
    }
    /**------------------------------------
     * 加载用户数据
     */
    public IEnumerator LoadUserData(string id)
    {
        WWWForm form = new WWWForm();
        form.AddField("uid", id);
        form.AddField("function", __FUNCTION_USER_DATA);
        WWW www = new WWW(url, form);
        // Polls once per frame; if the limit passes, the request is disposed and the coroutine
        // ends with no id set and no online flag, so other requests keep waiting.
        if (timeout > 0f)
        {
            // 超时
            float time = Time.time;
            while (!www.isDone)
            {
                yield return null;
                if (Time.time - time > timeout)
                {
                    www.Dispose();
                    yield break;
                }
            }
        }
        // Waits for the request to finish; after the polling loop it is already done.
        yield return www;

        string error = www.error;
        // On a network error nothing local changes and the online flag stays false.
        if (!string.IsNullOrEmpty(error))
        {
            Debug.LogError(error);
            yield break;
        }

        // The id is set before parsing so that a user switch runs DeleteAll first; the other way
        // round, the freshly loaded values would be wiped.
        this.id = id;

        using (var ms = new MemoryStream(www.bytes))
        {
            using (var reader = new BinaryReader(ms))
            {
                // Reply layout is a length-prefixed name, twelve Int32 values in this exact order,
                // then a name count followed by that many strings, and it must match the server
                // byte for byte.
                username = reader.ReadString();
                flag = reader.ReadInt32();
                level = reader.ReadInt32();
                experience = reader.ReadInt32();
                maxExperience = reader.ReadInt32();
                money = reader.ReadInt32();
                gold = reader.ReadInt32();
                lowPackage = reader.ReadInt32();
                mediumPackage = reader.ReadInt32();
                highPackage = reader.ReadInt32();
                cost = reader.ReadInt32();
                costPerDay = reader.ReadInt32();
                costMaxPerDay = reader.ReadInt32();
                var count = reader.ReadInt32();
                // A count of zero keeps the locally stored part names.
                if (count > 0)
                {
                    var names = new string[count];
                    for (int i = 0; i < count; ++i)
                    {
                        names[i] = reader.ReadString();
                    }
                    partNames = names;
                }
            }
        }
        __isOnline = true;
    }
    /**------------------------------------
     * 指引
     */
    public IEnumerator Next(Action<bool> onComplete)
    {
        // 等待连接
        while (!__isOnline)
            yield return null;

        WWWForm form = new WWWForm();
        form.AddField("uid", id);
        form.AddField("function", __FUNCTION_FLAG);
        WWW www = new WWW(url, form);
        yield return www;

        string error = www.error;
        if (!string.IsNullOrEmpty(error))
        {
            Debug.LogError(error);
        }

        // The reply is one byte read after any error is logged; an empty reply makes ReadByte
        // return -1, which leaves result false.
        var result = false;
        using (var ms = new MemoryStream(www.bytes))
        {
            if (ms.ReadByte() > 0)
            {
                // The guide flag advances by one step on each confirmed call.
                flag++;
                result = true;
            }
        }

        onComplete(result);
    }
    /**------------------------------------
     * 重命名
     */
    public IEnumerator Rename(string name, Action<bool> onComplete)
    {
        // 等待连接
        while (!__isOnline)
            yield return null;

        WWWForm form = new WWWForm();
        form.AddField("uid", id);
        form.AddField("function", __FUNCTION_RENAME);
        form.AddField(__KEY_NAME, name);
        WWW www = new WWW(url, form);
        yield return www;

        string error = www.error;
        if (!string.IsNullOrEmpty(error))
        {
            Debug.LogError(error);
        }

        // The local username changes only when the first reply byte is positive, so a refused name
        // leaves the old one.
        var result = false;
        using (var ms = new MemoryStream(www.bytes))
        {
            if (ms.ReadByte() > 0)
            {
                username = name;
                result = true;
            }
        }

        onComplete(result);
    }
    /**------------------------------------
     * 升级
     */
    public IEnumerator Upgrade(Action<bool> onComplete)
    {
        // 等待连接
        while (!__isOnline)
            yield return null;

        WWWForm form = new WWWForm();
        form.AddField("uid", id);
        form.AddField("function", __FUNCTION_UPGRADE);
        WWW www = new WWW(url, form);
        yield return www;

        string error = www.error;
        if (!string.IsNullOrEmpty(error))
        {
            Debug.LogError(error);
            onComplete(false);
            yield break;
        }

        // Reply is level, experience and maxExperience; result is true only if one of them differs
        // from the stored value.
        var result = false;
        using (var ms = new MemoryStream(www.bytes))
        {
            using (var reader = new BinaryReader(ms))
            {
                var l = reader.ReadInt32();
                var e = reader.ReadInt32();
                var me = reader.ReadInt32();
                if (l != level || e != experience || me != maxExperience)
                {
                    // Server values replace the local ones outright instead of being added, which
                    // corrects the experience that Finish added locally.
                    level = l;
                    experience = e;
                    maxExperience = me;
                    result = true;
                }
            }
        }

        onComplete(result);
    }
    /**------------------------------------
     * 检查资源
     */
    public IEnumerator CheckResources(Action<int> onComplete)
    {
        // 等待连接
        while (!__isOnline)
            yield return null;

        WWWForm form = new WWWForm();
        form.AddField("uid", id);
        form.AddField("function", __FUNCTION_GIFTS);
        WWW www = new WWW(url, form);
        yield return www;

        string error = www.error;
        if (!string.IsNullOrEmpty(error))
        {
            Debug.LogError(error);
        }

        using (var ms = new MemoryStream(www.bytes))
        {
            using (var reader = new BinaryReader(ms))
            {
                // The single Int32 is passed straight to the callback and no stored value changes.
                onComplete(reader.ReadInt32());
            }
        }
    }
    /**------------------------------------
     * 获取资源
     */
    public IEnumerator GetResources(Action<bool> onComplete)
    {
        // 等待连接
        while (!__isOnline)
            yield return null;

        WWWForm form = new WWWForm();
        form.AddField("uid", id);
        form.AddField("function", __FUNCTION_GIFT);
        WWW www = new WWW(url, form);
        yield return www;

        string error = www.error;
        if (!string.IsNullOrEmpty(error))
        {
            Debug.LogError(error);
            onComplete(false);
            yield break;
        }

        bool result = false;
        using (var ms = new MemoryStream(www.bytes))
        {
            using (var reader = new BinaryReader(ms))
            {
                // Reply is freeTime, then money and gold to add; both are added even when zero,
                // and result is true if either is positive.
                __freeTime = reader.ReadInt32();
                var m = reader.ReadInt32();
                var g = reader.ReadInt32();
                result = m > 0 || g > 0;
                money += m;
                gold += g;
            }
        }

        onComplete(result);
    }
    /**------------------------------------
     * 获取金额包
     */
    public IEnumerator GetPackage(PackageType type, Action<bool> onComplete)
    {
        // 等待连接
        while (!__isOnline)
            yield return null;

        WWWForm form = new WWWForm();
        form.AddField("uid", id);
        form.AddField("function", __FUNCTION_PACKAGES);
        form.AddField("type", (int)type);
        WWW www = new WWW(url, form);
        yield return www;

        string error = www.error;
        if (!string.IsNullOrEmpty(error))
        {
            Debug.LogError(error);
            onComplete(false);
            yield break;
        }

        var result = false;
        using (var ms = new MemoryStream(www.bytes))
        {
            using (var reader = new BinaryReader(ms))
            {
                // m and g are the package price, deducted locally; a reply with neither positive
                // counts as a refusal and changes nothing.
                var m = reader.ReadInt32();
                var g = reader.ReadInt32();
                if (m > 0 || g > 0)
                {
                    // For example a reply of 100 and 0 for a Low package takes 100 money and
                    // raises lowPackage by one.
                    money -= m;
                    gold -= g;
                    switch (type)
                    {
                        case PackageType.Low: lowPackage++; break;
                        case PackageType.Medium: mediumPackage++; break;
                        case PackageType.High: highPackage++; break;
                    }
                    result = true;
                }
            }
        }

        onComplete(result);
    }
    /**------------------------------------
     * 打开金额包
     */
    public IEnumerator OpenPackage(PackageType type, Action<Item> onComplete)
    {
        // 等待连接
        while (!__isOnline)
            yield return null;

        WWWForm form = new WWWForm();
        form.AddField("uid", id);
        form.AddField("function", __FUNCTION_PACKAGE);
        form.AddField("type", (int)type);
        WWW www = new WWW(url, form);
        yield return www;

        string error = www.error;
        if (!string.IsNullOrEmpty(error))
        {
            Debug.LogError(error);
        }

        using (var ms = new MemoryStream(www.bytes))
        {
            using (var reader = new BinaryReader(ms))
            {
                // Only partNames is filled, so __Add(item) adds no currency and only records the
                // names.
                Item item = default(Item);
                // 物品
                var count = reader.ReadInt32();
                // The package counter is decremented only when names came back; with a count of
                // zero the callback still gets an item whose partNames is null.
                if (count > 0)
                {
                    item.partNames = new string[count];
                    for (int i = 0; i < count; ++i)
                    {
                        item.partNames[i] = reader.ReadString();
                    }
                    switch (type)
                    {
                        case PackageType.Low: lowPackage--; break;
                        case PackageType.Medium: mediumPackage--; break;
                        case PackageType.High: highPackage--; break;
                    }
                }
                __Add(item);
                onComplete(item);
            }
        }
    }
    /**------------------------------------
     * 检查转盘资源
     */
    public IEnumerator CheckTurntable(Action<int> onComplete)
    {
        // 等待连接
        while (!__isOnline)
            yield return null;

        WWWForm form = new WWWForm();
        form.AddField("uid", id);
        form.AddField("function", __FUNCTION_RESOURCE);
        WWW www = new WWW(url, form);
        yield return www;

        string error = www.error;
        if (!string.IsNullOrEmpty(error))
        {
            Debug.LogError(error);
        }

        using (var ms = new MemoryStream(www.bytes))
        {
            using (var reader = new BinaryReader(ms))
            {
                // The price is cached for PlayTurntable as well as being passed to the callback.
                onComplete(__turntableGold = reader.ReadInt32());
            }
        }
    }
    /**------------------------------------
     * 玩匹波转盘
     */
    public IEnumerator PlayTurntable(Action<Item> onComplete)
    {
        // The price is taken before the request, even before the online wait, and refunded if the
        // request fails, in which case the callback is not called.
        gold -= __turntableGold;

        // 等待连接
        while (!__isOnline)
            yield return null;

        WWWForm form = new WWWForm();
        form.AddField("uid", id);
        form.AddField("function", __FUNCTION_RESOURCES);
        WWW www = new WWW(url, form);
        yield return www;

        string error = www.error;
        if (!string.IsNullOrEmpty(error))
        {
            Debug.LogError(error);
            gold += __turntableGold;
            yield break;
        }

        using (var ms = new MemoryStream(www.bytes))
        {
            using (var reader = new BinaryReader(ms))
            {
                Item item = default(Item);
                // Reply is five Int32 amounts that __Add adds to the profile.
                item.money = reader.ReadInt32();
                item.gold = reader.ReadInt32();
                item.lowPackage = reader.ReadInt32();
                item.mediumPackage = reader.ReadInt32();
                item.highPackage = reader.ReadInt32();

                __Add(item);
                onComplete(item);
            }
        }
    }
    /**------------------------------------
     * 获取物品
     */
    public IEnumerator GetItems(Action<Part[]> onComplete)
    {
        // 等待连接
        while (!__isOnline)
            yield return null;

        WWWForm form = new WWWForm();
        form.AddField("uid", id);
        form.AddField("function", __FUNCTION_ITEMS);
        WWW www = new WWW(url, form);
        yield return www;

        string error = www.error;
        if (!string.IsNullOrEmpty(error))
        {
            Debug.LogError(error);
        }

        using (var ms = new MemoryStream(www.bytes))
        {
            using (var reader = new BinaryReader(ms))
            {
                Part[] parts = null;
                // Per part the reply holds a name, id, money and gold; a count of zero or less
                // caches and returns null.
                var count = reader.ReadInt32();
                if (count > 0)
                {
                    parts = new Part[count];
                    for (int i = 0; i < count; ++i)
                    {
                        var partName = reader.ReadString();
                        var id = reader.ReadInt32();
                        var m = reader.ReadInt32();
                        var g = reader.ReadInt32();
                        parts[i] = new Part(partName, id, m, g);
                    }
                }
                __parts = parts;
                onComplete(parts);
            }
        }
    }
    /**------------------------------------
     * 购买物品
     */
    public IEnumerator BuyItem(int index, Action<bool> onComplete)
    {
        // 等待连接
        while (!__isOnline)
            yield return null;

        // The index is read against the cached list after the online wait, so GetItems must have
        // filled __parts first.
        var part = __parts[index];

        WWWForm form = new WWWForm();
        form.AddField("uid", id);
        form.AddField("function", __FUNCTION_ITEM);
        form.AddField("item_id", part.id);
        WWW www = new WWW(url, form);
        yield return www;

        string error = www.error;
        if (!string.IsNullOrEmpty(error))
        {
            Debug.LogError(error);
        }

        var result = false;
        using (var ms = new MemoryStream(www.bytes))
        {
            if (ms.ReadByte() > 0)
            {
                // On a positive reply byte the listed prices are deducted locally and the name
                // goes into both the owned and new lists.
                money -= part.money;
                gold -= part.gold;

                __Add(part.name);

                result = true;
            }
        }

        onComplete(result);
    }
    /**------------------------------------
     * 获取任务
     */
    public IEnumerator GetTasks(Action<Task[]> onComplete)
    {
        // 等待连接
        while (!__isOnline)
            yield return null;

        WWWForm form = new WWWForm();
        // this.id is written out because the loop below declares a local id that shadows the
        // property.
        form.AddField("uid", this.id);
        form.AddField("function", __FUNCTION_TASKS);
        WWW www = new WWW(url, form);
        yield return www;

        string error = www.error;
        if (!string.IsNullOrEmpty(error))
        {
            Debug.LogError(error);
        }

        using (var ms = new MemoryStream(www.bytes))
        {
            using (var reader = new BinaryReader(ms))
            {
                // Per task the reply holds id, type, count, money and gold; with a count of zero
                // or less the cache stays as it was and the callback is not called.
                var count = reader.ReadInt32();
                if (count > 0)
                {
                    var tasks = new List<Task>();
                    for (int i = 0; i < count; ++i)
                    {
                        var id = reader.ReadInt32();
                        var t = reader.ReadInt32();
                        var n = reader.ReadInt32();
                        var m = reader.ReadInt32();
                        var g = reader.ReadInt32();
                        tasks.Add(new Task(id,
                                           (TaskType)t,
                                           n,
                                           m,
                                           g,
                                           !PlayerPrefs.HasKey(__KEY_TASK_IDS + id)));
                    }
                    __tasks = tasks.ToArray();
                    onComplete(__tasks);
                }
            }
        }
    }
    /**------------------------------------
     * 提交任务
     */
    public IEnumerator SubmitTask(int index, Action onComplete)
    {
        // 等待连接
        while (!__isOnline)
            yield return null;

        // Indexes the list cached by GetTasks.
        var task = __tasks[index];

        WWWForm form = new WWWForm();
        form.AddField("uid", id);
        form.AddField("function", __FUNCTION_TASK);
        form.AddField("user_task_id", task.id);
        WWW www = new WWW(url, form);
        yield return www;

        string error = www.error;
        if (!string.IsNullOrEmpty(error))
        {
            Debug.LogError(error);
        }

        using (var ms = new MemoryStream(www.bytes))
        {
            if (ms.ReadByte() > 0)
            {
                money += task.money;
                gold += task.gold;
                // Deleting the progress key resets the counter to 0 and makes the task read as new
                // on the next GetTasks; the callback runs only on success.
                PlayerPrefs.DeleteKey(__KEY_TASK_IDS + task.id);

                onComplete();
            }
        }
    }
    /**------------------------------------
     * 获取商品
     */
    public IEnumerator GetGoods(Action<Good[]> onComplete)
    {
        // 等待连接
        while (!__isOnline)
            yield return null;

        WWWForm form = new WWWForm();
        form.AddField("uid", id);
        form.AddField("function", __FUNCTION_GOODS);
        WWW www = new WWW(url, form);
        yield return www;

        string error = www.error;
        if (!string.IsNullOrEmpty(error))
        {
            Debug.LogError(error);
            // On an error the coroutine ends without calling the callback.
            yield break;
        }

        using (var ms = new MemoryStream(www.bytes))
        {
            using (var reader = new BinaryReader(ms))
            {
                // Per good the reply holds six Int32 values: id, type, index, cost, capacity and
                // count.
                var count = reader.ReadInt32();
                if (count > 0)
                {
                    var goods = new List<Good>();
                    for (int i = 0; i < count; ++i)
                    {
                        var id = reader.ReadInt32();
                        var t = reader.ReadInt32();
                        var index = reader.ReadInt32();
                        var cost = reader.ReadInt32();
                        var capacity = reader.ReadInt32();
                        var goodCount = reader.ReadInt32();
                        goods.Add(new Good(id,
                                          (GoodType)t,
                                          index,
                                          cost,
                                          capacity,
                                          goodCount));
                    }
                    __goods = goods.ToArray();
                    onComplete(__goods);
                }
            }
        }
    }
    /**------------------------------------
     * 支付商品
     */
    public IEnumerator PayGood(int index, Action<bool> onComplete)
    {
        // 等待连接
        while (!__isOnline)
            yield return null;

        // Reads from the list cached by GetGoods through the goods property.
        var good = goods[index];
        if (good.type == GoodType.Normal) // 普通商品
        {
            // 调用SDK支付
            Channel channel = Channel.current;
            // With no current channel the payment step is skipped and the server request is sent
            // directly.
            if (channel != null)
            {
                __payStatus = PayStatus.Waiting;
                channel.Pay(good.index, __OnPayComplete);
                // Yields each frame until __OnPayComplete sets a final status.
                while (__payStatus == PayStatus.Waiting)
                    yield return null;
                if (__payStatus == PayStatus.Failure)
                {
                    // 支付失败
                    onComplete(false);
                    yield break;
                }

                // 支付成功
                cost += good.cost;
                costPerDay += good.cost;
                costMaxPerDay = Mathf.Max(costMaxPerDay, good.cost);
            }
        }

        WWWForm form = new WWWForm();
        form.AddField("uid", id);
        form.AddField("function", __FUNCTION_GOOD);
        form.AddField("good_id", good.id);
        WWW www = new WWW(url, form);
        yield return www;

        string error = www.error;
        if (!string.IsNullOrEmpty(error))
        {
            Debug.LogError(error);
            // A server error after a successful payment ends the coroutine without calling the
            // callback.
            yield break;
        }

        var result = false;
        using (var ms = new MemoryStream(www.bytes))
        {
            using (var reader = new BinaryReader(ms))
            {
                var m = reader.ReadInt32();
                var g = reader.ReadInt32();
                // These locals shadow the package properties, which is why the updates below go
                // through this.
                var lowPackage = reader.ReadInt32();
                var mediumPackage = reader.ReadInt32();
                var highPackage = reader.ReadInt32();
                var count = reader.ReadInt32();
                // Any positive amount or a positive name count applies the whole grant; the names
                // follow the six Int32 values in the reply.
                if (m > 0 || g > 0 || lowPackage > 0 || mediumPackage > 0 || highPackage > 0 || count > 0)
                {
                    money += m;
                    gold += g;
                    this.lowPackage += lowPackage;
                    this.mediumPackage += mediumPackage;
                    this.highPackage += highPackage;

                    // 奖励物品
                    for (int i = 0; i < count; ++i)
                    {
                        __Add(reader.ReadString());
                    }

                    result = true;
                }
            }
        }

        onComplete(result);
    }
    /**------------------------------------
     * 获取商品
     */
    public IEnumerator GetProducts(Action<Part, float> onComplete)
    {
        // 等待连接
        while (!__isOnline)
            yield return null;

        WWWForm form = new WWWForm();
        form.AddField("uid", id);
        form.AddField("function", __FUNCTION_PRODUCTS);
        WWW www = new WWW(url, form);
        yield return www;

        string error = www.error;
        if (!string.IsNullOrEmpty(error))
        {
            Debug.LogError(error);
            yield break;
        }

        using (var ms = new MemoryStream(www.bytes))
        {
            using (var reader = new BinaryReader(ms))
            {
                // C# evaluates arguments left to right, so the reads follow the reply order: name,
                // id, money, gold, then a Single discount.
                __part = new Part(reader.ReadString(),
                                 reader.ReadInt32(),
                                 reader.ReadInt32(),
                                 reader.ReadInt32());
                __discount = reader.ReadSingle();
                onComplete(__part, __discount);
            }
        }
    }
    /**------------------------------------
     * 购买商品
     */
    public IEnumerator BuyProduct(Action<bool> onComplete)
    {
        // 等待连接
        while (!__isOnline)
            yield return null;

        WWWForm form = new WWWForm();
        form.AddField("uid", id);
        form.AddField("function", __FUNCTION_PRODUCT);
        WWW www = new WWW(url, form);
        yield return www;

        string error = www.error;
        if (!string.IsNullOrEmpty(error))
        {
            Debug.LogError(error);
        }

        var result = false;
        using (var ms = new MemoryStream(www.bytes))
        {
            if (ms.ReadByte() > 0)
            {
                // Prices are scaled by the discount and rounded: money 100 at 0.8 costs 80, and
                // Mathf.RoundToInt rounds 12.5 to the even value 12.
                money -= Mathf.RoundToInt(__part.money * __discount);
                gold -= Mathf.RoundToInt(__part.gold * __discount);

                __Add(__part.name);

                result = true;
            }
        }

        onComplete(result);
    }
    /**------------------------------------
     * 支付完成
     */
    private void __OnPayComplete(bool result)
    {
        // Setting the status ends the wait loop in PayGood.
        __payStatus = result ? PayStatus.Success : PayStatus.Failure;
    }
    /**------------------------------------
     * 添加物品
     */
    private void __Add(string partName)
    {
        // Unlike UsePart, an empty stored list is not seeded with the defaults, so the first added
        // name becomes the whole list.
        var v = PlayerPrefs.GetString(__KEY_PART_NAMES);
        if (string.IsNullOrEmpty(v))
            v = partName;
        else
            v += __SEPARATOR + partName;
        PlayerPrefs.SetString(__KEY_PART_NAMES, v);

        // Every added part is also marked new until SetPart clears the mark; names are appended
        // without a duplicate check.
        v = PlayerPrefs.GetString(__KEY_NEW_PART_NAMES);
        if (string.IsNullOrEmpty(v))
            v = partName;
        else
            v += __SEPARATOR + partName;
        PlayerPrefs.SetString(__KEY_NEW_PART_NAMES, v);
    }
    /**------------------------------------
     * 添加
     */
    private void __Add(Item item)
    {
        // Each line reads the property, which may store its default first, and writes the sum
        // back.
        money += item.money;
        gold += item.gold;
        lowPackage += item.lowPackage;
        mediumPackage += item.mediumPackage;
        highPackage += item.highPackage;
        if (item.partNames != null)
        {
            foreach (var part in item.partNames)
            {
                __Add(part);
            }
        }
    }
    /**------------------------------------
     * 启动
     */
    private void OnEnable()
    {
        // The first instance to be enabled wins; later instances do not replace it while it stays
        // registered.
        if (__instance == null)
        {
            __instance = this;
        }
    }
    /**------------------------------------
     * 退出
     */
    private void OnDisable()
    {
        // Only the registered instance clears the static, so disabling a second instance leaves
        // the first one in place.
        if (__instance == this)
        {
            __instance = null;
        }
    }
}
