// Stand-in for the game's web back end (not in the repository): answers GameUserData's functions 0-17
// and GameServerData's 0-1 from per-uid state, in the byte layouts their BinaryReaders expect.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Backend
{
    public class Game
    {
        private const int __NORMAL = 0;
        private const int __COST = 1;
        private const int __COST_PER_DAY = 2;
        private const int __COST_MAX_PER_DAY = 3;
        private const int __TASK_ROUND = 1000;

        private static readonly JsonSerializerOptions __options = new JsonSerializerOptions
        {
            IncludeFields = true,
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
            WriteIndented = true,
        };

        private readonly Seed __seed;
        private readonly Dictionary<string, User> __users;
        private readonly string __statePath;
        private readonly Random __random = new Random();

        /// <summary>
        /// The clock the daily values, the sale of the day and the free resources follow.
        /// </summary>
        public Func<DateTime> now = () => DateTime.Now;

        public Game(string seedPath, string statePath)
        {
            __seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedPath), __options);
            __users = __seed.users ?? new Dictionary<string, User>();
            __statePath = statePath;
            if (!string.IsNullOrEmpty(statePath) && File.Exists(statePath))
            {
                __users = JsonSerializer.Deserialize<Dictionary<string, User>>(File.ReadAllText(statePath), __options);
            }
        }

        /// <summary>
        /// A copy of the record kept for uid, or null when there is none.
        /// </summary>
        public User Get(string uid)
        {
            lock (__users)
            {
                User user;
                return __users.TryGetValue(uid, out user) ? __Copy(user) : null;
            }
        }

        /// <summary>
        /// Answers one posted form; null when the form is not one the game sends. A form with
        /// "money" comes from GameServerData, any other from GameUserData.
        /// </summary>
        public byte[] Post(IDictionary<string, string> form)
        {
            string uid;
            int function;
            if (!form.TryGetValue("uid", out uid) || string.IsNullOrEmpty(uid) || !__Int(form, "function", out function))
            {
                return null;
            }
            lock (__users)
            {
                User user;
                if (!__users.TryGetValue(uid, out user))
                {
                    user = __Copy(__seed.defaults ?? new User());
                    __users[uid] = user;
                }
                __Roll(user);
                using (var stream = new MemoryStream())
                {
                    using (var writer = new BinaryWriter(stream))
                    {
                        var done = form.ContainsKey("money") ? __Server(function, user, form, writer) : __Client(function, user, form, writer);
                        if (!done)
                        {
                            return null;
                        }
                    }
                    if (!string.IsNullOrEmpty(__statePath))
                    {
                        File.WriteAllText(__statePath, JsonSerializer.Serialize(__users, __options));
                    }
                    return stream.ToArray();
                }
            }
        }

        /// <summary>
        /// GameServerData: 0 init (takes the fee, answers level, name and the posted parts the user
        /// owns), 1 finish (adds money and experience, levels up).
        /// </summary>
        private bool __Server(int function, User user, IDictionary<string, string> form, BinaryWriter writer)
        {
            int money;
            if (!__Int(form, "money", out money))
            {
                return false;
            }
            switch (function)
            {
                case 0:
                    user.money = Math.Max(0, user.money - Math.Max(money, 0));
                    string names;
                    form.TryGetValue("partNames", out names);
                    var owned = (names ?? string.Empty).Split(',').Where(x => user.parts.Contains(x)).ToArray();
                    writer.Write(user.level);
                    writer.Write(user.name);
                    __Write(writer, owned);
                    return true;
                case 1:
                    int experience;
                    if (!__Int(form, "experience", out experience))
                    {
                        return false;
                    }
                    var valid = money >= 0 && experience >= 0;
                    if (valid)
                    {
                        user.money += money;
                        user.experience += experience;
                        __LevelUp(user);
                    }
                    writer.Write((byte)(valid ? 1 : 0));
                    return true;
            }
            return false;
        }

        private bool __Client(int function, User user, IDictionary<string, string> form, BinaryWriter writer)
        {
            int id;
            switch (function)
            {
                case 0: // user data
                    writer.Write(user.name);
                    writer.Write(user.flag);
                    writer.Write(user.level);
                    writer.Write(user.experience);
                    writer.Write(__MaxExperience(user.level));
                    writer.Write(user.money);
                    writer.Write(user.gold);
                    writer.Write(user.lowPackage);
                    writer.Write(user.mediumPackage);
                    writer.Write(user.highPackage);
                    writer.Write(user.cost);
                    writer.Write(user.costPerDay);
                    writer.Write(user.costMaxPerDay);
                    __Write(writer, user.parts);
                    return true;
                case 1: // the tutorial's next step
                    user.flag++;
                    writer.Write((byte)1);
                    return true;
                case 2: // rename
                    string name;
                    var named = form.TryGetValue("name", out name) && !string.IsNullOrWhiteSpace(name);
                    if (named)
                    {
                        user.name = name;
                    }
                    writer.Write((byte)(named ? 1 : 0));
                    return true;
                case 3: // upgrade
                    __LevelUp(user);
                    writer.Write(user.level);
                    writer.Write(user.experience);
                    writer.Write(__MaxExperience(user.level));
                    return true;
                case 4: // seconds until the free resources
                    writer.Write(__FreeIn(user));
                    return true;
                case 5: // claim the free resources
                    return __ClaimFree(user, writer);
                case 6: // buy a bag
                    return __Int(form, "type", out id) && __BuyBag(user, id, writer);
                case 7: // open a bag
                    return __Int(form, "type", out id) && __OpenBag(user, id, writer);
                case 8: // spin the turntable
                    __Spin(user, writer);
                    return true;
                case 9: // the next spin's price, 0 while the daily free spin is unused
                    writer.Write(user.spun && __seed.turntable != null ? __seed.turntable.cost : 0);
                    return true;
                case 10: // shop items
                    var items = __seed.items ?? new Item[0];
                    writer.Write(items.Length);
                    foreach (var item in items)
                    {
                        __Write(writer, item);
                    }
                    return true;
                case 11: // buy an item
                    return __Int(form, "item_id", out id) && __Buy(user, (__seed.items ?? new Item[0]).FirstOrDefault(x => x.id == id), 1f, writer);
                case 12: // tasks
                    var tasks = __seed.tasks ?? new TaskInfo[0];
                    writer.Write(tasks.Length);
                    foreach (var task in tasks)
                    {
                        writer.Write(__TaskId(user, task));
                        writer.Write(task.type);
                        writer.Write(task.count);
                        writer.Write(task.money);
                        writer.Write(task.gold);
                    }
                    return true;
                case 13: // claim a task
                    return __Int(form, "user_task_id", out id) && __ClaimTask(user, id, writer);
                case 14: // goods
                    var goods = __seed.goods ?? new Good[0];
                    writer.Write(goods.Length);
                    foreach (var good in goods)
                    {
                        int count;
                        user.goods.TryGetValue(good.id, out count);
                        writer.Write(good.id);
                        writer.Write(good.type);
                        writer.Write(good.index);
                        writer.Write(good.cost);
                        writer.Write(good.capacity);
                        writer.Write(count);
                    }
                    return true;
                case 15: // take a good
                    return __Int(form, "good_id", out id) && __TakeGood(user, id, writer);
                case 16: // the sale of the day
                    float discount;
                    var product = __Sale(out discount);
                    __Write(writer, product ?? new Item { name = string.Empty });
                    writer.Write(discount);
                    return true;
                case 17: // buy the sale of the day
                    product = __Sale(out discount);
                    return __Buy(user, product, discount, writer);
            }
            return false;
        }

        /// <summary>
        /// A new day clears the day's spend, the daily goods taken and the free spin.
        /// </summary>
        private void __Roll(User user)
        {
            var day = now().ToString("yyyy-MM-dd");
            if (user.day == day)
            {
                return;
            }
            user.day = day;
            user.costPerDay = 0;
            user.costMaxPerDay = 0;
            user.spun = false;
            foreach (var good in __seed.goods ?? new Good[0])
            {
                if (good.type == __COST_PER_DAY || good.type == __COST_MAX_PER_DAY)
                {
                    user.goods.Remove(good.id);
                }
            }
        }

        private int __MaxExperience(int level)
        {
            var levels = __seed.levels;
            return levels == null || levels.Length == 0 ? 0 : levels[Math.Clamp(level - 1, 0, levels.Length - 1)];
        }

        private void __LevelUp(User user)
        {
            int max;
            while ((max = __MaxExperience(user.level)) > 0 && user.experience >= max)
            {
                user.experience -= max;
                user.level++;
            }
        }

        private int __FreeIn(User user)
        {
            return (int)Math.Max(0, user.freeAt - new DateTimeOffset(now()).ToUnixTimeSeconds());
        }

        /// <summary>
        /// Answers the wait until the next claim, then the money and gold given (0 and 0 while
        /// the countdown runs).
        /// </summary>
        private bool __ClaimFree(User user, BinaryWriter writer)
        {
            var free = __seed.freeResource ?? new FreeResource();
            var wait = __FreeIn(user);
            if (wait > 0)
            {
                writer.Write(wait);
                writer.Write(0);
                writer.Write(0);
                return true;
            }
            user.freeAt = new DateTimeOffset(now()).ToUnixTimeSeconds() + free.interval;
            user.money += free.money;
            user.gold += free.gold;
            writer.Write(free.interval);
            writer.Write(free.money);
            writer.Write(free.gold);
            return true;
        }

        private ref int __Package(User user, int type)
        {
            if (type == 0)
            {
                return ref user.lowPackage;
            }
            if (type == 1)
            {
                return ref user.mediumPackage;
            }
            return ref user.highPackage;
        }

        private Bag __Bag(int type)
        {
            var bags = __seed.bags;
            return bags == null || type < 0 || type >= bags.Length || type > 2 ? null : bags[type];
        }

        /// <summary>
        /// Answers the money and gold taken, 0 and 0 when the user can't pay.
        /// </summary>
        private bool __BuyBag(User user, int type, BinaryWriter writer)
        {
            var bag = __Bag(type);
            if (bag == null)
            {
                return false;
            }
            var paid = bag.money + bag.gold > 0 && user.money >= bag.money && user.gold >= bag.gold;
            if (paid)
            {
                user.money -= bag.money;
                user.gold -= bag.gold;
                __Package(user, type)++;
            }
            writer.Write(paid ? bag.money : 0);
            writer.Write(paid ? bag.gold : 0);
            return true;
        }

        /// <summary>
        /// Uses one bag of the type and draws its count (one to three) of different parts, parts
        /// the user lacks first; answers the count and the names (0 when no bag is left).
        /// </summary>
        private bool __OpenBag(User user, int type, BinaryWriter writer)
        {
            var bag = __Bag(type);
            if (bag == null)
            {
                return false;
            }
            ref var packages = ref __Package(user, type);
            var names = new string[0];
            if (packages > 0)
            {
                names = (bag.parts ?? new string[0]).Distinct()
                    .OrderBy(x => user.parts.Contains(x))
                    .ThenBy(x => __random.Next())
                    .Take(Math.Clamp(bag.count, 1, 3))
                    .ToArray();
            }
            if (names.Length > 0)
            {
                packages--;
                __Give(user, new Reward { parts = names });
            }
            __Write(writer, names);
            return true;
        }

        /// <summary>
        /// The daily free spin draws from the daily slots, later spins cost gold and draw from the
        /// lucky ones; answers money, gold and the three bag counts won (all 0 when the user can't
        /// pay).
        /// </summary>
        private void __Spin(User user, BinaryWriter writer)
        {
            var table = __seed.turntable ?? new Turntable();
            Reward[] slots = null;
            if (!user.spun)
            {
                user.spun = true;
                slots = table.daily;
            }
            else if (user.gold >= table.cost)
            {
                user.gold -= table.cost;
                slots = table.lucky;
            }
            var reward = slots == null || slots.Length == 0 ? new Reward() : slots[__random.Next(slots.Length)];
            reward = new Reward { money = reward.money, gold = reward.gold, lowPackage = reward.lowPackage, mediumPackage = reward.mediumPackage, highPackage = reward.highPackage };
            __Give(user, reward);
            writer.Write(reward.money);
            writer.Write(reward.gold);
            writer.Write(reward.lowPackage);
            writer.Write(reward.mediumPackage);
            writer.Write(reward.highPackage);
        }

        /// <summary>
        /// Buys a part not owned yet at its price times discount; answers one byte, 1 when bought.
        /// </summary>
        private bool __Buy(User user, Item item, float discount, BinaryWriter writer)
        {
            var bought = false;
            if (item != null)
            {
                var money = (int)Math.Round(item.money * discount);
                var gold = (int)Math.Round(item.gold * discount);
                bought = !user.parts.Contains(item.name) && user.money >= money && user.gold >= gold;
                if (bought)
                {
                    user.money -= money;
                    user.gold -= gold;
                    user.parts.Add(item.name);
                }
            }
            writer.Write((byte)(bought ? 1 : 0));
            return true;
        }

        /// <summary>
        /// The id the client sees for a task: a claimed task comes back under a new id, so its
        /// progress starts again.
        /// </summary>
        private int __TaskId(User user, TaskInfo task)
        {
            int round;
            user.taskRounds.TryGetValue(task.id, out round);
            return round * __TASK_ROUND + task.id;
        }

        /// <summary>
        /// Pays a task listed under that id; a claimed or unknown id answers 0. Goal counts are
        /// kept by the client only, so they can't be checked here.
        /// </summary>
        private bool __ClaimTask(User user, int id, BinaryWriter writer)
        {
            var task = (__seed.tasks ?? new TaskInfo[0]).FirstOrDefault(x => __TaskId(user, x) == id);
            if (task != null)
            {
                user.taskRounds[task.id] = id / __TASK_ROUND + 1;
                __Give(user, new Reward { money = task.money, gold = task.gold });
            }
            writer.Write((byte)(task != null ? 1 : 0));
            return true;
        }

        /// <summary>
        /// A Normal good is a paid one (the client posts it after the channel's billing said paid),
        /// so its price counts to the spend; the others need the total, the day's or the day's
        /// largest spend to reach their cost. Within capacity the reward is given and answered as
        /// money, gold, three bag counts, part count and names; otherwise all zero.
        /// </summary>
        private bool __TakeGood(User user, int id, BinaryWriter writer)
        {
            var good = (__seed.goods ?? new Good[0]).FirstOrDefault(x => x.id == id);
            int count = 0;
            var reached = false;
            if (good != null)
            {
                user.goods.TryGetValue(good.id, out count);
                switch (good.type)
                {
                    case __NORMAL: reached = true; break;
                    case __COST: reached = user.cost >= good.cost; break;
                    case __COST_PER_DAY: reached = user.costPerDay >= good.cost; break;
                    case __COST_MAX_PER_DAY: reached = user.costMaxPerDay >= good.cost; break;
                }
                reached = reached && (good.capacity == 0 || count < good.capacity);
            }
            if (!reached)
            {
                writer.Write(new byte[24]);
                return true;
            }
            if (good.type == __NORMAL)
            {
                user.cost += good.cost;
                user.costPerDay += good.cost;
                user.costMaxPerDay = Math.Max(user.costMaxPerDay, good.cost);
            }
            user.goods[good.id] = count + 1;
            __Give(user, good);
            writer.Write(good.money);
            writer.Write(good.gold);
            writer.Write(good.lowPackage);
            writer.Write(good.mediumPackage);
            writer.Write(good.highPackage);
            __Write(writer, good.parts ?? new string[0]);
            return true;
        }

        /// <summary>
        /// The sale of the day: the seed's sales take turns by date.
        /// </summary>
        private Item __Sale(out float discount)
        {
            discount = 1f;
            var sales = __seed.sales;
            if (sales == null || sales.Length == 0)
            {
                return null;
            }
            var sale = sales[(int)(now().Date.Ticks / TimeSpan.TicksPerDay % sales.Length)];
            discount = sale.discount;
            return (__seed.items ?? new Item[0]).FirstOrDefault(x => x.id == sale.id);
        }

        private static void __Give(User user, Reward reward)
        {
            user.money += reward.money;
            user.gold += reward.gold;
            user.lowPackage += reward.lowPackage;
            user.mediumPackage += reward.mediumPackage;
            user.highPackage += reward.highPackage;
            foreach (var part in reward.parts ?? new string[0])
            {
                if (!user.parts.Contains(part))
                {
                    user.parts.Add(part);
                }
            }
        }

        private static void __Write(BinaryWriter writer, Item item)
        {
            writer.Write(item.name);
            writer.Write(item.id);
            writer.Write(item.money);
            writer.Write(item.gold);
        }

        private static void __Write(BinaryWriter writer, ICollection<string> names)
        {
            writer.Write(names.Count);
            foreach (var name in names)
            {
                writer.Write(name);
            }
        }

        private static bool __Int(IDictionary<string, string> form, string key, out int value)
        {
            string text;
            value = 0;
            return form.TryGetValue(key, out text) && int.TryParse(text, out value);
        }

        private static User __Copy(User user)
        {
            return JsonSerializer.Deserialize<User>(JsonSerializer.Serialize(user, __options), __options);
        }
    }
}
