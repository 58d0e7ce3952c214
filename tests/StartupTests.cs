/*
 * Drives the game client through start-up in process and checks what it leaves behind: the loading
 * screen's steps, the unpacked and updated data folder, the signed-in user, the player panel,
 * quitting and the console. Most tests start the back end, sometimes on their own asset folder,
 * then start a client for a user id and poll with Until for sign-in or a scene change before
 * asserting. The last group calls AssetManager's Load coroutine directly on hand-built asset lists
 * to pin down the update rules. Helpers build those lists, run a coroutine to its end and read UI
 * text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// C1, C2, C23, C24, C25: the client from its first scene as the example builds it, against the back end stand-in
// in process; and the update rules start-up rests on.
public class StartupTests : GameTest
{
    /// <summary>
    /// Step objects under the loading screen, in the order they must appear; the first test finds
    /// the active one by name and requires the recorded sequence to follow this order.
    /// </summary>
    static readonly string[] __steps = { "Unzip", "DownloadResources", "DownloadScene", "Load" };

    /// <summary>
    /// Counts as signed in only once the client's instance exists and reports a login; most tests
    /// poll this.
    /// </summary>
    static bool __SignedIn()
    {
        return GameClientMain.instance != null && GameClientMain.instance.isLogin;
    }

    static string __Text(string path)
    {
        return HostConsole.Find(path).GetComponent<Text>().text;
    }

    /// <summary>
    /// Returns the hash recorded for name in the list file at list, so the back end's list and the
    /// client's can be compared entry by entry.
    /// </summary>
    static string __Hash(string list, string name)
    {
        new AssetManager(list).Get(name, out AssetManager.Asset asset);
        return asset.hash;
    }

    /// <summary>Runs one of AssetManager's coroutines on a scene object to its end.</summary>
    static void __Run(IEnumerator routine)
    {
        // The flag is set only by __Then after the routine is done, so polling it keeps the caller
        // waiting until the whole coroutine has run.
        bool done = false;
        new GameObject("runner").AddComponent<MonoBehaviour>().StartCoroutine(__Then(routine, () => done = true));
        Until(() => done);
    }

    static IEnumerator __Then(IEnumerator routine, Action then)
    {
        // Yielding the routine makes this wrapper wait for it, including anything it yields,
        // before then runs.
        yield return routine;
        then();
    }

    /// <summary>
    /// Creates folder with a Data list in it and writes each file's content as UTF-8 under its name
    /// with the given hash; with no files the list is empty.
    /// </summary>
    static AssetManager __List(string folder, params (string name, string hash, string content)[] files)
    {
        AssetManager.CreateDirectory(folder);
        AssetManager list = AssetManager.Create(Path.Combine(folder, "Data"), null);
        foreach ((string name, string hash, string content) in files)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(content);
            list.Create(name, new AssetManager.Asset(hash), bytes, 0, bytes.Length);
        }
        return list;
    }

    [Fact]
    public void StartOnAnEmptyDataFolderUnpacksTakesNewerFilesAndLoadsTheMainScene()
    {
        StartBackend();
        GameClientMain main = StartClient("ace");
        GameObject loading = main.progressbarInfo.root;
        List<string> shown = new List<string>();
        bool unpackedBeforeUpdate = false;
        // A step is recorded only when it differs from the last one recorded, so a step that stays
        // active over many frames is logged once. When DownloadResources first shows, the poll
        // also notes whether malldata is already on disk.
        Until(() =>
        {
            string step = Array.Find(__steps, s => loading.transform.Find(s).gameObject.activeSelf);
            if (step != null && (shown.Count == 0 || shown[shown.Count - 1] != step))
            {
                shown.Add(step);
                unpackedBeforeUpdate |= step == "DownloadResources" && File.Exists(Path.Combine(data, "malldata"));
            }
            return __SignedIn();
        });

        Assert.Equal("Main", SceneManager.activeSceneName);
        Assert.False(loading.activeSelf);
        // Sorting by position in __steps and comparing with the recorded list passes only if steps
        // came in order: Unzip, DownloadResources, Load passes; Load, Unzip fails.
        Assert.Equal(shown.OrderBy(s => Array.IndexOf(__steps, s)).ToArray(), shown.ToArray());
        Assert.Contains("DownloadResources", shown);
        Assert.Contains("Load", shown);
        string backendAssets = Path.Combine(AppContext.BaseDirectory, "BackendAssets");
        // The shipped files are unpacked before the update; the back end's newer venue list replaces the shipped one.
        Assert.True(unpackedBeforeUpdate);
        Assert.Equal(File.ReadAllText(Path.Combine(backendAssets, "scenedata")), File.ReadAllText(Path.Combine(data, "scenedata")));
        Assert.Equal(__Hash(Path.Combine(backendAssets, "Data"), "scenedata"), __Hash(Path.Combine(data, "Data"), "scenedata"));
        // The first venue is installed; the venue only the back end has waits for its download button.
        Assert.True(main.CheckScene("Play.unity", __Hash(Path.Combine(backendAssets, "Scenes", "Scenes"), "Play.unity")));
        Assert.False(File.Exists(Path.Combine(data, "Scenes", "Street.unity")));
        Assert.Equal("150K", __Text("PlayerPanel/Money"));
    }

    [Fact]
    public void SecondStartReusesTheUnpackedFilesAndFetchesOnlyWhatChanged()
    {
        // Copies the back end's assets to a folder of its own, so this test can change malldata
        // and repack without touching the shared BackendAssets.
        string assets = data + "-backend";
        foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "BackendAssets"), "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(assets, Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "BackendAssets"), file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        try
        {
            StartBackend(assets);
            StartClient("ace");
            Until(__SignedIn);
            EngineLoop.Reset();
            // Snapshots write times after the first start, skipping .json files and paths ending
            // in Data or Scenes, so the second start can be checked for which content files it
            // rewrote.
            string[] files = Directory.GetFiles(data, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".json") && !f.EndsWith("Data") && !f.EndsWith("Scenes")).ToArray();
            Dictionary<string, DateTime> written = files.ToDictionary(f => f, File.GetLastWriteTimeUtc);
            // The extra newline changes malldata's content, and Pack rebuilds the back end's list
            // so that entry's hash differs.
            File.AppendAllText(Path.Combine(assets, "malldata"), "\n");
            Program.Pack(assets);

            StartClient("ace");
            Until(__SignedIn);

            Assert.Equal(File.ReadAllText(Path.Combine(assets, "malldata")), File.ReadAllText(Path.Combine(data, "malldata")));
            // Only malldata may have a new write time; any other changed time means content with
            // an unchanged hash was fetched again.
            Assert.Equal(new[] { Path.Combine(data, "malldata") }, files.Where(f => File.GetLastWriteTimeUtc(f) != written[f]));
        }
        finally
        {
            // Runs even when an assertion fails, so the copied folder never outlives the test.
            Directory.Delete(assets, true);
        }
    }

    [Fact]
    public void SignInReadsTheUserFromTheBackEndAndOpensTheMenu()
    {
        StartBackend();
        StartClient("rookie");
        Until(__SignedIn);

        GameUserData user = GameUserData.instance;
        Assert.Equal("rookie", user.id);
        Assert.Equal("Rookie", user.username);
        Assert.Equal(2, user.flag);
        Assert.Equal(1, user.level);
        Assert.Equal(300, user.money);
        Assert.Equal(0, user.gold);
        // Part names must match the back end's stored record for this user, in the same order.
        Assert.Equal(backend.game.Get("rookie").parts.ToArray(), user.partNames);
        Assert.NotNull(GameObject.Find("Menu/Home/Practice"));
    }

    [Fact]
    public void NewUserIsSentToTheTutorial()
    {
        StartBackend();
        GameClientMain main = StartClient("newcomer");
        // Waits for the Play scene instead of sign-in; a flag of 0 is expected to route the client
        // there instead of the menu.
        Until(() => SceneManager.activeSceneName == "Play");

        Assert.Equal(0, GameUserData.instance.flag);
        Assert.Equal(0, backend.game.Get("newcomer").flag);
        Assert.Equal("Play", main.client.onlineSceneName);
        Assert.Null(GameObject.Find("Menu"));
    }

    [Fact]
    public void PlayerPanelShowsLevelNameExperienceAndResourcesWithSuffixes()
    {
        StartBackend();
        StartClient("ace");
        Until(__SignedIn);
        // Gives the client one more frame after sign-in before the panel's texts are read.
        EngineLoop.Step();

        Assert.Equal("5", __Text("PlayerPanel/Rank"));
        Assert.Equal("5", __Text("PlayerPanel/Level"));
        Assert.Equal("Ace", __Text("PlayerPanel/Name"));
        // Experience 120 of 800 fills the bar to 120 / 800 = 0.15, compared to three decimals.
        Assert.Equal("120/800", __Text("PlayerPanel/ExperienceText"));
        Assert.Equal(0.15f, HostConsole.Find("PlayerPanel/Experience").GetComponent<Slider>().value, 3);
        // Money is shown with a K suffix, while gold at 60 is shown as is.
        Assert.Equal("150K", __Text("PlayerPanel/Money"));
        Assert.Equal("60", __Text("PlayerPanel/Gold"));
    }

    [Fact]
    public void EscapeOrTheExitButtonEndsTheProgram()
    {
        StartBackend();
        StartClient("ace");
        Until(__SignedIn);
        EngineLoop.Step();

        // One step after the key press lets the client read Escape and ask to quit.
        Input.__PressKey(KeyCode.Escape);
        EngineLoop.Step();
        Assert.True(EngineLoop.quitRequested);

        // Reset clears the quit request and engine state, so the exit button is tested from a
        // fresh start; the next assert confirms the flag begins false.
        EngineLoop.Reset();
        StartClient("ace");
        Until(__SignedIn);
        Assert.False(EngineLoop.quitRequested);
        HostConsole.Click(HostConsole.Find("ExitGame"), Vector2.zero);
        Assert.True(EngineLoop.quitRequested);
    }

    [Fact]
    public void LoadingScreenSoundsAndConsoleDoWhatTheirScriptsSay()
    {
        StartBackend();
        // Set before the client starts, so the console is present when logs are written.
        Settings.console = true;
        GameClientMain main = StartClient("ace");
        Transform spinner = main.progressbarInfo.root.transform.Find("Spinner");
        EngineLoop.Step();

        Canvas depth = main.progressbarInfo.root.GetComponent<Canvas>();
        Assert.True(depth.overrideSorting);
        Assert.Equal(100, depth.sortingOrder);
        Assert.StartsWith("小提示:", __Text("Loading/Tips"));
        float angle = spinner.localEulerAngles.z;
        EngineLoop.Step();
        // Expects the spinner to turn by -180 degrees per second over a 0.02-second step, that is
        // 3.6 degrees, wrapped into 0 to 360: from 2 degrees it should read 358.4.
        Assert.Equal(Mathf.Repeat(angle - 180f * 0.02f, 360f), spinner.localEulerAngles.z, 2);

        Until(__SignedIn);
        Assert.Equal(1f, main.progressbarInfo.instance.value);
        AudioSource sounds = HostConsole.Find("Canvas/Sounds").GetComponent<AudioSource>();
        Assert.True(sounds.isPlaying);
        Assert.Equal("online_cheer", sounds.clip.name);
        RandomSounds crowd = HostConsole.Find("Canvas/Crowd").GetComponent<RandomSounds>();
        // The crowd source plays exactly when ran is at most min.
        Assert.Equal(crowd.ran <= crowd.min, crowd.GetComponent<AudioSource>().isPlaying);

        Debug.Log("marker");
        EngineLoop.Step();
        // The logged message must appear in a console label with the [LOG] prefix after one step.
        Assert.Contains(GUI.labels, label => label.Contains("[LOG]marker"));

        Slider slider = HostConsole.Find("Canvas/SliderControl/Slider").GetComponent<Slider>();
        Scrollbar scrollbar = HostConsole.Find("Canvas/SliderControl/Scrollbar").GetComponent<Scrollbar>();
        // Setting the scrollbar must carry over to the slider on the next step.
        scrollbar.value = 0.3f;
        EngineLoop.Step();
        Assert.Equal(0.3f, slider.value, 3);
        // After the slider is clicked, its value must carry back to the scrollbar.
        HostConsole.Click(slider.gameObject, Vector2.zero);
        slider.value = 0.7f;
        EngineLoop.Step();
        Assert.Equal(0.7f, scrollbar.value, 3);
    }

    [Fact]
    public void UpdateKeepsLocalFilesWhenTheListCannotBeRead()
    {
        // No back end is started, so the remote list cannot be read; the local entry and its file
        // must survive.
        AssetManager local = __List(data, ("malldata", "h1", "local"));

        __Run(local.Load(Settings.backend + "/Data", null, 5f));

        Assert.True(new AssetManager(Path.Combine(data, "Data")).Check("malldata", "h1"));
        Assert.Equal("local", File.ReadAllText(Path.Combine(data, "malldata")));
    }

    [Fact]
    public void UpdateDeletesEntriesGoneFromTheListAndFetchesOnlyChangedHashes()
    {
        string remote = data + "-remote";
        // The sub folder must exist before __List writes sub/nested into it.
        Directory.CreateDirectory(Path.Combine(remote, "sub"));
        // same keeps hash h1 with different content, so "local" staying proves an equal hash is
        // not fetched; changed gets a new hash, added and sub/nested exist only remotely, gone
        // exists only locally. That leaves 4 entries.
        __List(remote, ("same", "h1", "remote"), ("changed", "h2b", "new"), ("added", "h3", "added"), ("sub/nested", "h5", "nested"));
        AssetManager local = __List(data, ("same", "h1", "local"), ("changed", "h2", "old"), ("gone", "h4", "gone"));
        StartBackend(remote);
        try
        {
            __Run(local.Load(Settings.backend + "/Data", null, 600f));
        }
        finally
        {
            Directory.Delete(remote, true);
        }

        AssetManager reread = new AssetManager(Path.Combine(data, "Data"));
        Assert.Equal("local", File.ReadAllText(Path.Combine(data, "same")));
        Assert.Equal("new", File.ReadAllText(Path.Combine(data, "changed")));
        Assert.Equal("added", File.ReadAllText(Path.Combine(data, "added")));
        Assert.Equal("nested", File.ReadAllText(Path.Combine(data, "sub", "nested")));
        Assert.True(reread.Check("changed", "h2b"));
        Assert.False(File.Exists(Path.Combine(data, "gone")));
        Assert.False(reread.Get("gone", out _));
        Assert.Equal(4, reread.assetCount);
    }

    [Fact]
    public void ADownloadThatFailsEndsWithoutRecordingTheAsset()
    {
        string remote = data + "-remote";
        __List(remote, ("venue", "h1", "venue"));
        // The list still names venue but its file is gone, so the download fails.
        File.Delete(Path.Combine(remote, "venue"));
        // Starts from an empty local list.
        AssetManager local = __List(data);
        StartBackend(remote);
        try
        {
            // The progress callback does nothing; only the end state is checked.
            __Run(local.Load(Settings.backend + "/Data", "venue", (name, progress, bytes, index, count) => { }, 600f));
        }
        finally
        {
            Directory.Delete(remote, true);
        }

        Assert.False(local.Get("venue", out _));
        Assert.False(File.Exists(Path.Combine(data, "venue")));
    }

    [Fact]
    public void BackEndThatCannotBeReachedLeavesTheUserOffline()
    {
        // No back end is started, so every request from the client fails.
        GameClientMain main = StartClient("ace");
        Until(__SignedIn);

        // Start-up went on with the shipped content; the user record was never read.
        Assert.Equal(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "scenedata")), File.ReadAllText(Path.Combine(data, "scenedata")));
        GameUserData user = GameUserData.instance;
        // Both fields are empty because the user record was never read.
        Assert.Equal("", user.id);
        Assert.Equal("", user.username);
        bool answered = false;
        // Within 50 steps CheckResources must not call back while the back end is unreachable.
        user.StartCoroutine(user.CheckResources(n => answered = true));
        for (int i = 0; i < 50; i++)
        {
            EngineLoop.Step();
        }
        Assert.False(answered);
    }
}
