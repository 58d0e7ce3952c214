/*
 * Builds an in-game avatar from a part database and drives the menus that choose its parts. Awake
 * loads the shared database and the avatar prefab, spawns the avatar, puts the saved parts back on
 * through __AddPart, and builds one toggle per database group with __BuildGroup. Leaf group
 * toggles fill a list of part toggles in AddGroup, sorted by summed stats, and those toggles call
 * AddPart and RemoveParts. AddPart and RemoveParts update the static __partMap and GameUserData.
 * The database, prefab and worn-part map are static, so they outlive this component and the next
 * Awake reuses them. A part's objects can show or hide depending on the labels of the other parts
 * worn.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ゲーム内のアバターを管理するためのクラス。
/// </summary>
public class GameAvatarSystem : MonoBehaviour {
    /// <summary>
    /// One worn part: its database part name and the objects it spawned, indexed like that part's
    /// infos array. A slot stays null when its spawn failed. Part is a struct, so a copy taken from
    /// a dictionary must be written back to change the stored entry.
    /// </summary>
    struct Part {
        public string       name;
        public GameObject[] gameObjects;
    }

    /// <summary>
    /// The first Awake loads this, and every instance and static helper shares it. Most methods
    /// quietly do nothing while it is null.
    /// </summary>
    private static GameAvatarDatabase    __database   = null;
    /// <summary>
    /// The AvatarSystem component of the avatar prefab. Create and Awake clone it, so while it is
    /// null no avatar is built and every part add returns early.
    /// </summary>
    private static AvatarSystem          __asset      = null;
    /// <summary>
    /// Parts worn by the shared avatar, keyed by database group, so a group holds at most one part.
    /// Adding another part of the same group replaces the one already there.
    /// </summary>
    private static Dictionary<string, Part> __partMap = null;

    /// <summary>
    /// Group button templates, indexed by the level __GetGroupDepth gives a group. Index 0 is for
    /// groups with no child groups, and higher indexes are for their ancestors. A level with no
    /// entry leaves its groups without a button.
    /// </summary>
    public AvatarStyle[]   groupStyles;
    /// <summary>
    /// Template for one part entry. Clones are placed under its parent, and ClearGroup destroys
    /// every sibling of the template but never the template itself.
    /// </summary>
    public AvatarPartStyle partStyle;
    /// <summary>
    /// Only Awake reads these four names, which pick the bundles and assets for the database and
    /// the avatar prefab.
    /// </summary>
    public string          databaseAssetBundleName;
    public string          databaseAssetName;
    public string          instanceAssetBundleName;
    public string          instanceAssetName;

    /// <summary>
    /// The avatar spawned for this component and parented under it at the end of Awake. AddPart and
    /// RemoveParts dress this avatar.
    /// </summary>
    private AvatarSystem                    __instance;
    /// <summary>
    /// Group buttons built so far, keyed by group name. Awake fills this, and parent group toggles
    /// scan it when they fire to show or hide their child buttons.
    /// </summary>
    private Dictionary<string, AvatarStyle> __groupStyles;

    /// <summary>
    /// パーツ名のリストを有効にすると設定する。
    /// </summary>
    /// <value>パーツ名のリスト。</value>
    public static IEnumerable<string> partNames {
        // The iterator is lazy: it reads __partMap when it is enumerated, not when the property is
        // read. The map must therefore not change while a caller walks it.
        get {
            if (__partMap == null) {
                yield break;
            }
            foreach(var pair in __partMap) {
                yield return pair.Value.name;
            }
        }
    }

    /// <summary>
    /// データベースを返すことによって、名称からアバターを生成できるようにする。
    /// </summary>
    /// <value>データベース。</value>
    public static GameAvatarDatabase database {
        get {
            return __database;
        }
    }

    /// <summary>
    /// データを合算して比較用の数値を出す。
    /// </summary>
    /// <param name="partStyle">Part style.</param>
    public static int GetComparisonValue(AvatarPartStyle partStyle) {
        // A null style scores 0, so it sorts as if it had no stats.
        if (partStyle == null) {
            return 0;
        }

        // Sums the eight stat labels as integers, and a null label or text that does not parse
        // adds nothing. Example: accuracy "3", speed "5" and the rest empty give 8. AddGroup fills
        // these labels from the server database before sorting.
        var value = 0;
        int tempValue;
        if (partStyle.accuracy.text != null && int.TryParse(partStyle.accuracy.text.text, out tempValue)) {
            value += tempValue;
        }
        if (partStyle.speed.text != null && int.TryParse(partStyle.speed.text.text, out tempValue)) {
            value += tempValue;
        }
        if (partStyle.luck.text != null && int.TryParse(partStyle.luck.text.text, out tempValue)) {
            value += tempValue;
        }
        if (partStyle.energy.text != null && int.TryParse(partStyle.energy.text.text, out tempValue)) {
            value += tempValue;
        }
        if (partStyle.jumpTime.text != null && int.TryParse(partStyle.jumpTime.text.text, out tempValue)) {
            value += tempValue;
        }
        if (partStyle.shootTime.text != null && int.TryParse(partStyle.shootTime.text.text, out tempValue)) {
            value += tempValue;
        }
        if (partStyle.catchRate.text != null && int.TryParse(partStyle.catchRate.text.text, out tempValue)) {
            value += tempValue;
        }
        if (partStyle.holdRate.text != null && int.TryParse(partStyle.holdRate.text.text, out tempValue)) {
            value += tempValue;
        }
        return value;
    }

    /// <summary>
    /// データを合算して比較用の数値で比較する。
    /// </summary>
    /// <param name="x">Part style.</param>
    /// <param name="y">Part style.</param>
    public static int Comparison(AvatarPartStyle x, AvatarPartStyle y) {
        // y minus x puts higher totals first. If x scores 8 and y scores 12, the result is 4, so x
        // goes after y.
        return GetComparisonValue(y) - GetComparisonValue(x);
    }

    /// <summary>
    /// パーツ名のリストから新規アバターを生成する。
    /// </summary>
    /// <param name="partNames">Part names.</param>
    public static AvatarSystem Create(IEnumerable<string> partNames) {
        // The fresh map keeps this avatar's parts apart from the shared __partMap. Its label
        // checks see only parts added in this same call.
        return __Create(partNames, new Dictionary<string, Part>());
    }

    private static AvatarSystem __Create(IEnumerable<string> partNames, Dictionary<string, Part> partMap) {
        // With no prefab the instance is null, and each __AddPart below returns at once, so the
        // result is null.
        var instance = __asset == null ? null : Object.Instantiate(__asset) as AvatarSystem;
        if (partNames != null) {
            // Parts go on in the given order. A later part of the same group replaces an earlier
            // one, and each part's visibility checks see only the parts added before it.
            foreach(var partName in partNames) {
                __AddPart(instance, partName, partMap);
            }
        }

        return instance;
    }

    /// <summary>
    /// True when the database entry of any given part carries the label. Parts missing from the
    /// database are skipped, and a null list or database gives false.
    /// </summary>
    private static bool __Check(IEnumerable<Part> parts, string label) {
        if (parts == null || __database == null || __database.parts == null) {
            return false;
        }

        GameAvatarDatabase.Part databasePart;
        foreach (var part in parts) {

            if (__database.parts.TryGetValue(part.name, out databasePart) && databasePart.label == label) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Wears one part on instance and returns the name of the part it replaced in the same group.
    /// It returns null and leaves the map alone when the instance, map or database is missing, the
    /// name is unknown, the part has no infos, or its bundle fails to load.
    /// </summary>
    private static string __AddPart(AvatarSystem instance, string partName, Dictionary<string, Part> partMap) {
        if (instance == null || partMap == null || __database == null || __database.parts == null) {
            return null;
        }

        GameAvatarDatabase.Part part;
        if (!__database.parts.TryGetValue(partName, out part) || part.infos == null) {
            return null;
        }

        // The part's label doubles as the name of the asset bundle its avatar infos are loaded
        // from.
        var assetBundle = AssetManager.Load(part.label);
        if (assetBundle == null) {
            return null;
        }

        Part p;
        // Starts from the group's current entry so that the replaced part's objects can be
        // destroyed. A group with no entry starts from an empty Part.
        if (!partMap.TryGetValue(part.group, out p)) {
            p = new Part();
        }

        if (p.gameObjects != null) {
            foreach(var gameObject in p.gameObjects) {
                // DestroyImmediate removes the old objects now, before the new ones are spawned in
                // this same call.
                Object.DestroyImmediate(gameObject);
            }
            p.gameObjects = null;
        }
        var oldName = p.name;
        p.name = partName;
        // Part is a struct, so the map still holds the replaced part: take it out, so it no longer
        // counts as worn in the checks below.
        partMap.Remove(part.group);

        int i, n;
        bool visible;
        n = part.infos == null ? 0 : part.infos.Length;
        if (n > 0) {
            p.gameObjects = new GameObject[n];
            // Spawns one object per info. Slot i of gameObjects matches infos[i], and the later
            // visibility passes rely on that.
            for (i = 0; i < n; ++i) {
                var info = part.infos [i];

                var avatarInfo = assetBundle.LoadAsset<AvatarInfo> (info.avatarName);
                var spawned = instance.Add(avatarInfo);
                Resources.UnloadAsset(avatarInfo);
                if (spawned == null) {
                    // A failed spawn is logged and leaves slot i null, and the loop goes on with
                    // the other infos.
                    Debug.LogError(info.avatarName + " loaded fail.(Part Name: " + partName + ')');
                    continue;
                }
                else {
                    visible = true;
                    // Visibility rule: visible starts at isNegative and flips to its opposite, then
                    // stops, at the first condition that holds. A plain condition holds when a
                    // worn part has its label. A negative condition holds when none does. With no
                    // conditions the object is always shown.
                    if (info.conditions != null && info.conditions.Length > 0) {
                        // Example: with isNegative false and one plain condition on label L,
                        // visible starts false and turns true only while a worn part has label L.
                        // With isNegative true, the same object hides while L is worn.
                        visible = info.isNegative;
                        foreach(var condition in info.conditions) {
                            // partMap holds neither the new part nor the one it replaces here.
                            // The check sees only the other parts worn before this call.
                            if (__Check(partMap.Values, condition.label)) {
                                if (!condition.isNegative) {
                                    visible = !info.isNegative;
                                }
                            }
                            else if (condition.isNegative) {
                                visible = !info.isNegative;
                            }
                            // The first condition that holds has already flipped visible, so the
                            // remaining conditions cannot change it.
                            if (visible != info.isNegative) {
                                break;
                            }
                        }
                    }
                    spawned.SetActive(visible);
                }
                p.gameObjects[i] = spawned;
            }
        }

        var group = part.group;
        var label = part.label;
        GameAvatarDatabase.Part oldPart;
        // The replaced part's label is read from the database by its name, because its map entry
        // was removed above.
        var oldLabel = __database.parts.TryGetValue(oldName, out oldPart) ? oldPart.label : null;

        // A part with a label, or replacing one with a label, can change whether other worn parts
        // show, so every conditional object of every worn part is checked again.
        if (!string.IsNullOrEmpty(label) || !string.IsNullOrEmpty(oldLabel)) {
            Part p_;
            GameAvatarDatabase.Info info_;
            GameObject gameObject;
            // The map still lacks the new part, so its label is matched directly through
            // condition.label == label below. The replaced part's label counts only if another
            // worn part also carries it.
            foreach (var v in partMap) {
                p_ = v.Value;
                if (__database.parts.TryGetValue(p_.name, out part) && part.infos != null) {
                    n = part.infos == null ? 0 : part.infos.Length;
                    for (i = 0; i < n; ++i) {
                        info_ = part.infos [i];
                        if (info_.conditions != null && info_.conditions.Length > 0 && p_.gameObjects != null && p_.gameObjects.Length > i) {
                            gameObject = p_.gameObjects[i];
                            if (gameObject != null) {
                                visible = info_.isNegative;
                                foreach(var condition in info_.conditions) {
                                    // The new part counts as worn for its own label, just as if it
                                    // were already in the map.
                                    if (condition.label == label) {
                                        if (!condition.isNegative) {
                                            visible = !info_.isNegative;
                                        }
                                    }
                                    else if (__Check(partMap.Values, condition.label)) {
                                        if (!condition.isNegative) {
                                            visible = !info_.isNegative;
                                        }
                                    }
                                    else if (condition.isNegative) {
                                        visible = !info_.isNegative;
                                    }
                                    if (visible != info_.isNegative) {
                                        break;
                                    }
                                }
                                gameObject.SetActive(visible);
                            }
                        }
                    }

                }
            }
        }

        // The part is stored only now, so the pass above never re-evaluated the new part's own
        // objects as one of the worn parts.
        partMap[group] = p;

        // The caller passes this name to user data as the part that stopped being used.
        return oldName;
    }

    /// <summary>
    /// Takes off the part worn in group and returns its name. It returns null when the map is null
    /// or the group wears nothing.
    /// </summary>
    private static string __RemoveParts(string group, Dictionary<string, Part> partMap) {
        Part part;
        if (partMap == null || !partMap.TryGetValue(group, out part)) {
            return null;
        }
        var partName = part.name;

        if (part.gameObjects != null) {
            foreach(var gameObject in part.gameObjects) {
                Object.DestroyImmediate(gameObject);
            }
        }

        // After this only the remaining parts are in the map, so the pass below treats the removed
        // part as gone.
        partMap.Remove(group);

        GameAvatarDatabase.Part part_;
        if (__database != null && __database.parts != null && __database.parts.TryGetValue(part.name, out part_)) {
            var label = part_.label;
            // Removing a part without a label cannot change any condition, so the visibility pass
            // is skipped.
            if (!string.IsNullOrEmpty(part_.label)) {
                bool visible;
                int i, n;
                GameAvatarDatabase.Info info_;
                GameObject gameObject;
                // Checks every conditional object of each remaining worn part again, reading each
                // object by its infos index.
                foreach (var v in partMap) {
                    part = v.Value;
                    if (__database.parts.TryGetValue(part.name, out part_) && part_.infos != null) {
                        n = part_.infos == null ? 0 : part_.infos.Length;
                        for (i = 0; i < n; ++i) {
                            info_ = part_.infos [i];
                            if (info_.conditions != null && info_.conditions.Length > 0) {
                                gameObject = part.gameObjects[i];
                                if (gameObject != null) {
                                    visible = info_.isNegative;
                                    foreach(var condition in info_.conditions) {
                                        // The removed label now counts as absent: only a negative
                                        // condition on it holds. A plain condition on it leaves visible
                                        // unchanged.
                                        if (condition.label == label) {
                                            if (condition.isNegative) {
                                                visible = !info_.isNegative;
                                            }
                                        }
                                        else if (__Check(partMap.Values, condition.label)) {
                                            if (!condition.isNegative) {
                                                visible = !info_.isNegative;
                                            }
                                        }
                                        else if (condition.isNegative) {
                                            visible = !info_.isNegative;
                                        }
                                        if (visible != info_.isNegative) {
                                            break;
                                        }
                                    }
                                    gameObject = part.gameObjects[i];
                                    if (gameObject != null) {
                                        gameObject.SetActive(visible);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        return partName;
    }

    /// <summary>
    /// パーツを装着する。
    /// </summary>
    /// <remarks>
    /// 同時に装着できないパーツは、装着している場合前のものを外してから装着する。
    /// 装着しているパーツと装着できないパーツは、装着しないが共存はする。
    /// <see cref="RemoveParts">装着しているパーツと装着できないパーツは、
    /// RemovePartsで指定したgroupのパーツを外す、
    /// 装着しているパーツのlabelまたはgroupの指定したgroupのパーツを装着する、
    /// とすると解決する。</see>
    /// </remarks>
    /// <param name="partName">Part name.</param>
    public void AddPart(string partName) {
        // Created on first use, so the shared map exists even when Awake found no saved parts.
        if (__partMap == null) {
            __partMap = new Dictionary<string, Part>();
        }
        // Wears the part on this component's avatar. oldName is the part it replaced in the same
        // group.
        var oldName = __AddPart(__instance, partName, __partMap);
        var userData = GameUserData.instance;
        if (userData != null) {
            // The replaced part is released before the new one is marked used.
            userData.UnusePart(oldName);
            userData.UsePart(partName);
            GameAvatarDatabase.Part part;
            if (userData.SetPart(partName) && __groupStyles != null && __database != null && __database.parts != null && __database.parts.TryGetValue(partName, out part)) {
                AvatarStyle groupStyle;
                GameAvatarDatabase.Group group;
                var groupName = part.group;
                // When SetPart returns true, the part's group and each ancestor group lose their
                // new-item mask as the loop follows each group's parent name. Example: a part in
                // C, where C's parent is B, B's parent is A and A's parent is empty, hides the
                // masks of C, B and A, then the loop stops.
                while (!string.IsNullOrEmpty(groupName)) {
                    if (__groupStyles.TryGetValue(groupName, out groupStyle) && groupStyle != null && groupStyle.newMask != null) {
                        groupStyle.newMask.SetActive(false);
                    }

                    if (__database.groups != null && __database.groups.TryGetValue(groupName, out group)) {
                        groupName = group.group;
                    }
                    else {
                        // A parent name the database does not know also ends the walk.
                        break;
                    }
                }

            }
        }
    }

    /// <summary>
    /// パーツを外す（指定したグループの全て）。
    /// </summary>
    /// <param name="group">Group name.</param>
    public void RemoveParts(string group) {
        // Unlike AddPart, this works on a group rather than a part name. A group that wears
        // nothing gives a null name, and that null is still passed to UnusePart.
        var partName = __RemoveParts(group, __partMap);
        var userData = GameUserData.instance;
        if (userData != null) {
            userData.UnusePart (partName);
        }
    }

    /// <summary>
    /// グループ内のUIを全て削除する。
    /// </summary>
    /// <param name="groupName">Group name.</param>
    public void ClearGroup(string groupName) {
        // Unselects the group in user data before its part list is torn down.
        var userData = GameUserData.instance;
        if (userData != null) {
            userData.UnselectedGroup(groupName);
        }
        var childTransform = partStyle == null ? null : partStyle.transform;
        var parent = childTransform == null ? null : childTransform.parent;
        if (parent != null) {
            // Every sibling of the template under its parent is a part entry from an earlier
            // AddGroup. The template itself is kept for cloning.
            foreach(Transform transform in parent) {
                if (transform != null && transform != childTransform) {
                    // Object.Destroy takes effect only at the end of the frame, so the entry is
                    // also deactivated to hide it at once.
                    transform.gameObject.SetActive(false);
                    Object.Destroy(transform.gameObject);
                }
            }
        }
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// グループを選択したときに、パーツ選択のUIを配置する。
    /// </summary>
    /// <param name="groupName">Group name.</param>
    public void AddGroup(string groupName) {
        // Clearing also unselects the group. The group is selected again below only when the
        // database knows it and user data exists.
        ClearGroup(groupName);
        if (__database == null || __database.groups == null || __database.parts == null) {
            return;
        }
        GameAvatarDatabase.Group group;
        if (!__database.groups.TryGetValue(groupName, out group)) {
            return;
        }

        var userData = GameUserData.instance;
        if (userData == null) {
            return;
        }
        userData.SelectGroup(groupName);
        // Only parts the user owns, as listed in userData.partNames, get an entry. An empty list
        // leaves the group with no entries.
        var partNames = userData.partNames;
        if (partNames == null || partNames.Length < 1) {
            return;
        }

        List<AvatarPartStyle> styles = null;

        GameServerData gameServerData = GameServerData.instance;
        GameDatabase database = (gameServerData == null) ? null : gameServerData.database;
        // Walks the database rather than the owned list, so entries follow the database's
        // enumeration order until the sort below.
        foreach (var v in __database.parts) {
            var name = v.Key;
            if (System.Array.IndexOf(partNames, name) == -1) {
                continue;
            }

            var part = v.Value;
            if (part.group == groupName) {
                // Clones the template for this part and activates the clone. A failed clone skips
                // the part.
                var partStyle = Object.Instantiate(this.partStyle) as AvatarPartStyle;
                if (partStyle == null) {
                    continue;
                }
                var gameObject = partStyle.gameObject;
                if (gameObject != null) {
                    gameObject.SetActive(true);
                }
                if (partStyle.toggle != null) {
                    var toggleGroup = partStyle.toggle.group;
                    if (toggleGroup != null) {
                        // The database group decides whether the user may switch every entry of
                        // the group off.
                        toggleGroup.allowSwitchOff = group.isAllowSwitchOff;
                    }

                    Part worn;
                    if (__partMap != null && __partMap.TryGetValue(groupName, out worn) && worn.name == name) {
                        // isOn is set before the listener is added below, so marking the worn part
                        // does not call AddPart again.
                        partStyle.toggle.isOn = true;
                    }

                    var onValueChanged = partStyle.toggle.onValueChanged;
                    if (onValueChanged == null) {
                        onValueChanged = new Toggle.ToggleEvent();
                        partStyle.toggle.onValueChanged = onValueChanged;
                    }
                    // name and groupName are captured for each entry. Switching an entry on wears
                    // its part, and switching it off takes off whatever the group currently wears.
                    onValueChanged.AddListener(delegate(bool isEnable) {
                        if (isEnable) {
                            AddPart(name);
                        }
                        else {
                            RemoveParts(groupName);
                        }
                    });
                }

                if (partStyle.image != null) {
                    partStyle.image.sprite = part.sprite;
                }

                GameDatabase.Part databasePart;
                // Stats come from the server database. Each stat above 0 is shown and written as
                // text, which GetComparisonValue reads back for the sort. Stats of 0 or below keep
                // the template's look and text.
                if (database != null && database.parts != null && database.parts.TryGetValue(name, out databasePart)) {

                    if (databasePart.accuracy > 0) {
                        if (partStyle.accuracy.gameObject != null) {
                            partStyle.accuracy.gameObject.SetActive (true);
                        }
                        if (partStyle.accuracy.text != null) {
                            partStyle.accuracy.text.text = databasePart.accuracy.ToString ();
                        }
                    }
                    if (databasePart.speed > 0) {
                        if (partStyle.speed.gameObject != null) {
                            partStyle.speed.gameObject.SetActive (true);
                        }
                        if (partStyle.speed.text != null) {
                            partStyle.speed.text.text = databasePart.speed.ToString ();
                        }
                    }
                    if (databasePart.luck > 0) {
                        if (partStyle.luck.gameObject != null) {
                            partStyle.luck.gameObject.SetActive (true);
                        }
                        if (partStyle.luck.text != null) {
                            partStyle.luck.text.text = databasePart.luck.ToString ();
                        }
                    }
                    if (databasePart.energy > 0) {
                        if (partStyle.energy.gameObject != null) {
                            partStyle.energy.gameObject.SetActive (true);
                        }
                        if (partStyle.energy.text != null) {
                            partStyle.energy.text.text = databasePart.energy.ToString ();
                        }
                    }
                    if (databasePart.jumpTime > 0) {
                        if (partStyle.jumpTime.gameObject != null) {
                            partStyle.jumpTime.gameObject.SetActive (true);
                        }
                        if (partStyle.jumpTime.text != null) {
                            partStyle.jumpTime.text.text = databasePart.jumpTime.ToString ();
                        }
                    }
                    if (databasePart.shootTime > 0) {
                        if (partStyle.shootTime.gameObject != null) {
                            partStyle.shootTime.gameObject.SetActive (true);
                        }
                        if (partStyle.shootTime.text != null) {
                            partStyle.shootTime.text.text = databasePart.shootTime.ToString ();
                        }
                    }
                    if (databasePart.catchRate > 0) {
                        if (partStyle.catchRate.gameObject != null) {
                            partStyle.catchRate.gameObject.SetActive (true);
                        }
                        if (partStyle.catchRate.text != null) {
                            partStyle.catchRate.text.text = databasePart.catchRate.ToString ();
                        }
                    }
                    if (databasePart.holdRate > 0) {
                        if (partStyle.holdRate.gameObject != null) {
                            partStyle.holdRate.gameObject.SetActive (true);
                        }
                        if (partStyle.holdRate.text != null) {
                            partStyle.holdRate.text.text = databasePart.holdRate.ToString ();
                        }
                    }
                }

                if (styles == null) {
                    styles = new List<AvatarPartStyle>();
                }
                styles.Add(partStyle);
            }
        }
        if (styles != null) {
            // Highest stat total first. Reparenting in that order, with local transform values
            // kept, places the clones under the template's parent one after another.
            styles.Sort(Comparison);
            var childTransform = this.partStyle == null ? null : this.partStyle.transform;
            var parent = childTransform == null ? null : childTransform.parent;
            foreach(var style in styles) {
                childTransform = style.transform;
                if (childTransform != null) {
                    childTransform.SetParent(parent, false);
                }
            }
        }
    }

    /// <summary>
    /// Counts the levels of child groups below name. It gives 0 when no group names it as parent,
    /// else 1 plus the value of the first child found. Example: A is the parent of B and B of C, so
    /// C is 0, B is 1 and A is 2. Without a database it gives -1.
    /// </summary>
    private int __GetGroupDepth(string name) {
        if (__database == null || __database.groups == null) {
            return -1;
        }

        foreach(var v in __database.groups) {
            var group = v.Value;
            if (group.group == name) {
                return __GetGroupDepth(v.Key) + 1;
            }
        }
        return 0;
    }

    /// <summary>
    /// Builds the button for one group and stores it under the group's name. It returns false when
    /// the button is already built, the group is unknown, or no template exists for the group's
    /// level.
    /// </summary>
    private bool __BuildGroup(Dictionary<string, AvatarStyle> groupStyles, string name) {
        if (groupStyles == null) {
            return false;
        }

        AvatarStyle avatarStyle;
        if (groupStyles.TryGetValue(name, out avatarStyle) && avatarStyle != null) {
            return false;
        }

        if (__database == null || __database.groups == null) {
            return false;
        }
        GameAvatarDatabase.Group group;
        if (!__database.groups.TryGetValue(name, out group)) {
            return false;
        }

        var n = __GetGroupDepth(name);
        // The template is picked by level, so leaf groups use groupStyles[0] and a level of -1
        // gets none.
        var groupStyle = n < 0 || this.groupStyles == null || this.groupStyles.Length <= n ? null : this.groupStyles[n];
        if (groupStyle == null) {
            return false;
        }

        avatarStyle = Object.Instantiate(groupStyle) as AvatarStyle;
        if (avatarStyle == null) {
            return false;
        }

        var userData = GameUserData.instance;
        var groupNames = userData == null ? null : userData.selectedGroupNames;
        // A group starts on when user data lists it as selected. isOn is set before any listener
        // is added, so this does not run the handlers below.
        var isEnable = groupNames != null && System.Array.IndexOf(groupNames, name) != -1;
        if (avatarStyle.toggle != null) {
            avatarStyle.toggle.isOn = isEnable;
            var onValueChanged = avatarStyle.toggle.onValueChanged;
            if (onValueChanged == null) {
                onValueChanged = new Toggle.ToggleEvent();
                avatarStyle.toggle.onValueChanged = onValueChanged;
            }
            // Groups with child groups only show or hide their children's buttons, while leaf
            // groups fill or clear the part list.
            if (n > 0) {
                onValueChanged.AddListener(delegate(bool isEnable_) {

                    if (userData != null) {
                        if (isEnable_) {
                            userData.SelectGroup(name);
                        }
                        else {
                            userData.UnselectedGroup(name);
                        }
                    }

                    groupNames = userData == null ? null : userData.selectedGroupNames;
                    // Scans the built buttons whose group names this group as parent. The shared
                    // dictionary is read when the toggle fires, so buttons built after this one
                    // are seen too.
                    foreach(var v in groupStyles) {
                        var name2 = v.Key;
                        GameAvatarDatabase.Group group2;
                        if (__database != null && __database.groups.TryGetValue(name2, out group2) && group2.group == name) {
                            var style = v.Value;
                            if (style != null) {
                                var gameObject = style.gameObject;
                                if (gameObject != null) {
                                    gameObject.SetActive(isEnable_);
                                }
                                // A selected child is switched on again so that it rebuilds its
                                // own contents. Setting isOn to the value it already has raises no
                                // event, so an already-on toggle gets its event invoked directly.
                                if (style.toggle != null && isEnable_ && groupNames != null && System.Array.IndexOf(groupNames, name2) != -1) {
                                    if (style.toggle.isOn) {
                                        style.toggle.onValueChanged.Invoke(true);
                                    }
                                    else {
                                        style.toggle.isOn = true;
                                    }
                                }
                            }
                        }
                    }
                });
            }
            else {
                onValueChanged.AddListener(delegate(bool isEnable_) {
                    if (isEnable_) {
                        AddGroup(name);
                    }
                    else {
                        ClearGroup(name);
                    }
                });
            }
        }

        if (avatarStyle.image != null) {
            avatarStyle.image.sprite = group.sprite;
        }

        var transform = avatarStyle.transform;
        if (transform != null) {
            // The clone goes under the template's parent, next to the other group buttons.
            var parent = groupStyle == null ? null : groupStyle.transform;
            parent = parent == null ? null : parent.parent;
            transform.SetParent(parent, false);
        }

        // The button is shown when the group is top level or its parent is selected, and a
        // selected leaf also builds its part list now. Other buttons keep the state cloned from
        // the template until a parent toggle shows them.
        if (string.IsNullOrEmpty(group.group) || (groupNames != null && System.Array.IndexOf(groupNames, group.group) != -1)) {
            if (n < 1 && isEnable) {
                AddGroup(name);
            }
            var instance = avatarStyle.gameObject;
            if (instance != null) {
                instance.SetActive(true);
            }
        }

        // The check at the top for a non-null entry under this name keeps Add from meeting a
        // duplicate key.
        groupStyles.Add(name, avatarStyle);
        return true;
    }

    void Awake() {
        AssetBundle assetBundle;

        // The database is static, so only the first Awake loads it. Unload(false) frees the bundle
        // but keeps the loaded asset alive.
        if (__database == null) {
            assetBundle = AssetManager.Load(databaseAssetBundleName);
            if (assetBundle != null) {
                __database = assetBundle.LoadAsset<GameAvatarDatabase>(databaseAssetName);
                assetBundle.Unload(false);
            }
        }

        if (__instance == null) {
            assetBundle = AssetManager.Load(instanceAssetBundleName);
            if (assetBundle != null) {
                var gameObject = assetBundle.LoadAsset<GameObject>(instanceAssetName);
                // Keeps the prefab's AvatarSystem component as the source every avatar is cloned
                // from.
                __asset = gameObject == null ? null : gameObject.GetComponent<AvatarSystem>();
                assetBundle.Unload(false);
            }
        }

        // On the first run this spawns the avatar and puts back on the parts user data saved as
        // used. The shared map is made only when such a list exists.
        if (__partMap == null) {
            __instance = __asset == null ? null : Instantiate(__asset) as AvatarSystem;

            var userData = GameUserData.instance;
            var usedPartNames = userData == null ? null : userData.usedPartNames;
            if (usedPartNames != null) {
                __partMap = new Dictionary<string, Part>();
                foreach(var partName in usedPartNames) {
                    __AddPart(__instance, partName, __partMap);
                }
            }
        }
        else {
            // Later instances rebuild the same outfit on a new avatar, and the existing map lets
            // __AddPart destroy each group's earlier objects first. The names are copied into an
            // array because partNames enumerates __partMap lazily, while __AddPart removes and
            // re-adds entries during the loop.
            __instance = __Create(new List<string>(GameAvatarSystem.partNames).ToArray(), __partMap);
        }

        if (__database != null && __database.groups != null) {
            foreach(var v in __database.groups) {
                // The button dictionary is created only when the database has at least one group.
                if (__groupStyles == null) {
                    __groupStyles = new Dictionary<string, AvatarStyle>();
                }
                __BuildGroup(__groupStyles, v.Key);
            }
        }

        var transform = __instance == null ? null : __instance.transform;
        if (transform != null) {
            // Places the avatar under this object and keeps its local position, rotation and
            // scale.
            transform.SetParent(this.transform, false);
        }
    }

    /// <summary>
    /// Unity calls this after Awake on an object that starts enabled, so the group buttons already
    /// exist. Each new part shows the new-item mask of its own group only, while AddPart clears
    /// masks along the whole group chain.
    /// </summary>
    void OnEnable() {
        if (__database != null && __database.parts != null && __groupStyles != null) {
            GameUserData userData;
            if (__database != null) {
                userData = GameUserData.instance;
                var newPartNames = userData == null ? null : userData.newPartNames;
                if (newPartNames != null) {
                    AvatarStyle groupStyle;
                    GameAvatarDatabase.Part part;
                    foreach(var partName in newPartNames) {
                        if (__database.parts.TryGetValue(partName, out part)) {
                            if (__groupStyles.TryGetValue(part.group, out groupStyle) && groupStyle != null && groupStyle.newMask != null) {
                                groupStyle.newMask.SetActive(true);
                            }
                        }
                    }
                }
            }
        }
    }
}
