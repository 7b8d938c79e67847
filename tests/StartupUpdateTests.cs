/*
 * Covers the hot-update and version-check part of start-up. A local server host serves an entrance
 * list and one or more CDN folders written under Served, and GameInit downloads the package list,
 * picks packages and unpacks them into persistentDataPath. The constructor wipes the shared data
 * folder, resets the engine, clears every direct Singleton<> subclass in the game assembly and the
 * CDN index by reflection, writes a default entrance and starts the host. Helpers build zip bytes,
 * write packages and their res.list lines, and run frames until a condition holds. Some tests run
 * the full start through the Game component; others step a HotBytesUpdater by hand with Pump, or
 * call UabInfo.Diff without the engine.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Ionic.Zip;
using UnityEngine;
using Xunit;

// Hot update and the version check against the servers' stand-in.
public class StartupUpdateTests : IDisposable
{
    // One folder for the whole run: HotBytesUpdater.UAB_ROOT_PATH is fixed at first use.
    static readonly string Data = Path.Combine(Path.GetTempPath(), "startup-tests-" + Environment.ProcessId);
    /// <summary>
    /// The host serves this folder; each CDN, such as "cdn" or "cdn2", is a subfolder of it.
    /// </summary>
    static readonly string Served = Path.Combine(Data, "served");
    Servers.ServerHost m_host;

    public StartupUpdateTests()
    {
        if (Directory.Exists(Data))
        {
            // The folder is shared across tests, so it is emptied first to keep an earlier test's
            // downloads from counting as already present.
            Directory.Delete(Data, true);
        }
        EngineLoop.Reset(Data);
        foreach (Type t in typeof(Game).Assembly.GetTypes())
        {
            // Only types whose direct base is Singleton<T> are reset; a type that inherits it
            // further down is not.
            if (t.BaseType != null && t.BaseType.IsGenericType && t.BaseType.GetGenericTypeDefinition() == typeof(Singleton<>))
            {
                t.BaseType.GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
        }
        // Puts CdnStrategy back on its first CDN, so every test starts on "cdn"; the retry test
        // relies on this before moving to "cdn2".
        typeof(CdnStrategy).GetField("m_index", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
        Directory.CreateDirectory(Served);
        // The default entrance has no game servers and minor_force_update 0; a test may overwrite
        // it before the game starts.
        Entrance(0);
        m_host = new Servers.ServerHost(Path.Combine(AppContext.BaseDirectory, "Resources", "Settings.txt"), Served);
        m_host.Start();
    }

    public void Dispose()
    {
        m_host.Dispose();
    }

    static GameInit Init { get { return Singleton<GameInit>.Instance(); } }

    static string Local(string name)
    {
        return Path.Combine(Application.persistentDataPath, name);
    }

    static void Entrance(int minorForce)
    {
        File.WriteAllText(Path.Combine(Served, "entrance.json"), "{\"CMMServer\":{\"State\":0},\"GameServer\":[],\"minor_force_update\":" + minorForce + "}");
    }

    static byte[] Zip(params string[] pathsAndTexts)
    {
        using (ZipFile zip = new ZipFile())
        using (MemoryStream stream = new MemoryStream())
        {
            // Arguments come in pairs, entry path then text; an odd count would index past the end
            // at i + 1.
            for (int i = 0; i < pathsAndTexts.Length; i += 2)
            {
                zip.AddEntry(pathsAndTexts[i], pathsAndTexts[i + 1]);
            }
            zip.Save(stream);
            return stream.ToArray();
        }
    }

    // Serves bytes under <cdn>/files/; the res.list line lists those of listed.
    static string Package(string cdn, string name, byte[] bytes, int code, int full = 0, int parts = 1, byte[] listed = null)
    {
        string path = Path.Combine(Served, cdn, "files", name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, bytes);
        // When listed differs from bytes, the list line describes content other than what is
        // served, so the size and MD5 checks see a mismatch.
        listed = listed ?? bytes;
        // For example, Package("cdn", "inc_101.zip", pkg, 101) gives
        // "inc_101.zip|length|md5|101|0|1", with the fields name, size, MD5, code, full and parts.
        return string.Join("|", name, listed.Length, Md5Sum.Calc(listed), code, full, parts);
    }

    static void Cdn(string cdn, string v, params string[] resList)
    {
        // The list always goes into the 102 folder, whatever version string v holds.
        Directory.CreateDirectory(Path.Combine(Served, cdn, "102"));
        File.WriteAllText(Path.Combine(Served, cdn, "V.txt"), v);
        // A null resList writes no list; the "nolist" case expects FailedToAccessV from that.
        if (resList != null)
        {
            File.WriteAllLines(Path.Combine(Served, cdn, "102", "res.list"), resList);
        }
    }

    static bool Run(Func<bool> done)
    {
        // Allows 20 seconds of wall-clock time before giving up.
        DateTime end = DateTime.Now.AddSeconds(20);
        while (!done() && DateTime.Now < end)
        {
            EngineLoop.Frame();
            Thread.Sleep(2);
        }
        return done();
    }

    // Steps a coroutine by hand, so Game's own start (Init) never runs.
    static void Pump(IEnumerator routine)
    {
        // Yielded IEnumerators are run to the end in place; any other yielded value is passed over
        // after a short sleep, and no engine frame runs.
        while (routine.MoveNext())
        {
            if (routine.Current is IEnumerator nested)
            {
                Pump(nested);
            }
            Thread.Sleep(2);
        }
    }

    [Fact]
    public void HotUpdateUnpacksTheChosenPackagesInOrder()
    {
        byte[] split = Zip("uabs/x.txt", "102", "uabs/y.txt", "102");
        // inc_102 is served as two parts: part1 is the first half of the zip bytes, rounded down,
        // and part2 is the rest.
        byte[] part1 = split.Take(split.Length / 2).ToArray(), part2 = split.Skip(part1.Length).ToArray();
        Cdn("cdn", "1.0.102",
            Package("cdn", "full_100.zip", Zip("uabs/x.txt", "100", "uabs/Lua/a.lua.txt", "return 1"), 100, 1),
            Package("cdn", "inc_101.zip", Zip("uabs/x.txt", "101", "uabs/y.txt", "101"), 101),
            Package("cdn", "inc_102.zip.part01", part1, 102, 0, 2),
            Package("cdn", "inc_102.zip.part02", part2, 102, 0, 2));
        new GameObject("Game").AddComponent<Game>();
        // Reads the private static DownloadingObjects list so the test can record the most
        // downloads in flight at once.
        IList inFlight = (IList)typeof(HotBytesUpdater).GetField("DownloadingObjects", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        int most = 0;
        string saved = "";

        Assert.True(Run(() =>
        {
            most = Math.Max(most, inFlight.Count);
            string v = File.Exists(Local("V.txt")) ? File.ReadAllText(Local("V.txt")) : "";
            // Appends the saved version only when it changes. While V.txt is missing, v is "" and
            // EndsWith("") is true, so nothing is added; reading "1.0.100" on several frames adds
            // it once.
            saved += saved.EndsWith(v) ? "" : " " + v;
            return Init.State == CLIENT_INIT_STATE.CIS_Init_Finish;
        }));
        // x and y come from inc_102, which overrides the earlier packages, and Lua/a.lua exists
        // only in the full package.
        Assert.Equal("102 102 return 1", string.Join(" ", ResourceMgr.LoadText("x"), ResourceMgr.LoadText("y"), ResourceMgr.LoadText("Lua/a.lua")));
        // The saved version must step through 100, 101 and 102 in order, and at most two downloads
        // may run together.
        Assert.Equal(" 1.0.100 1.0.101 1.0.102 2", saved + " " + most);
        // No zip or part files may stay behind after unpacking.
        Assert.Empty(Directory.GetFiles(Application.persistentDataPath, "*.zip*"));
        Assert.True(Game.Instance().IsResFirstDownloaded);
    }

    [Theory]
    [InlineData("2.0.102", "ok", CLIENT_INIT_ERROR_STATE.VersionOld)]
    [InlineData("1.0.99", "ok", CLIENT_INIT_ERROR_STATE.VersionNew)]
    [InlineData("1.0", "ok", CLIENT_INIT_ERROR_STATE.ZeroVersionInV)]
    [InlineData("1.0.102", "force", CLIENT_INIT_ERROR_STATE.MinorVersionOld)]
    [InlineData("1.0.102", "nolist", CLIENT_INIT_ERROR_STATE.FailedToAccessV)]
    [InlineData("1.0.102", "noV", CLIENT_INIT_ERROR_STATE.FailedToAccessV)]
    [InlineData("1.0.102", "badlist", CLIENT_INIT_ERROR_STATE.LackOfSpace)]
    [InlineData("1.0.102", "badpkg", CLIENT_INIT_ERROR_STATE.FailedToDownloadRes)]
    public void WhatTheCdnServesSetsTheStartUpError(string v, string served, CLIENT_INIT_ERROR_STATE expected)
    {
        byte[] pkg = Zip("uabs/x.txt", "101");
        Entrance(served == "force" ? 1 : 0);
        // "badlist" gives a size that is not a number; "badpkg" serves a zip different from the
        // listed pkg, so size and MD5 do not match.
        Cdn("cdn", v, served == "nolist" ? null : served == "badlist" ? new[] { "inc_101.zip|big|0|101|0|1" }
            : new[] { Package("cdn", "inc_101.zip", served == "badpkg" ? Zip("uabs/x.txt", "bad") : pkg, 101, 0, 1, pkg) });
        new GameObject("Game").AddComponent<Game>();
        // For "noV", V.txt is deleted only after the announcement stage is reached, so the first
        // read succeeds and a later one fails; the && keeps other cases from waiting.
        if (served == "noV" && Run(() => Init.State == CLIENT_INIT_STATE.GetAnnouncement))
        {
            File.Delete(Path.Combine(Served, "cdn", "V.txt"));
        }

        Assert.True(Run(() => Init.ErrorState != CLIENT_INIT_ERROR_STATE.None));
        Assert.Equal(expected, Init.ErrorState);
    }

    [Fact]
    public void RetryAfterAFailedDownloadSwitchesCdn()
    {
        byte[] pkg = Zip("uabs/x.txt", "101");
        Cdn("cdn", "1.0.102", Package("cdn", "inc_101.zip", Zip("uabs/x.txt", "bad"), 101, 0, 1, pkg));
        Cdn("cdn2", "1.0.102", Package("cdn2", "inc_101.zip", pkg, 101));
        new GameObject("Game").AddComponent<Game>();
        Assert.True(Run(() => Init.ErrorState == CLIENT_INIT_ERROR_STATE.FailedToDownloadRes));

        // Retrying means resetting the resource URL, clearing the error and asking Game to fetch
        // server info again; the second attempt must succeed from cdn2.
        Init.ResetResourceUrl();
        Init.ErrorState = CLIENT_INIT_ERROR_STATE.None;
        Game.Instance().UpdateServerInfoAgain();

        Assert.True(Run(() => Init.State == CLIENT_INIT_STATE.CIS_Init_Finish));
        Assert.Equal("101", ResourceMgr.LoadText("x"));
    }

    [Fact]
    public void APackageThatFailsToUnpackIsReportedOnce()
    {
        // Three bytes that are not a zip; the list line matches them, so the download passes and
        // only unpacking fails.
        Cdn("cdn", "1.0.102", Package("cdn", "inc_101.zip", new byte[] { 1, 2, 3 }, 101));
        new GameObject("Game").AddComponent<Game>();
        Assert.True(Run(() => Init.ErrorState != CLIENT_INIT_ERROR_STATE.None));
        Assert.Equal(CLIENT_INIT_ERROR_STATE.WriteDownloadFileFailed, Init.ErrorState);

        Init.ErrorState = CLIENT_INIT_ERROR_STATE.None;
        // Ten more frames must not raise the error again once it is cleared.
        for (int i = 0; i < 10; i++)
        {
            EngineLoop.Frame();
        }
        Assert.Equal(CLIENT_INIT_ERROR_STATE.None, Init.ErrorState);
    }

    /// <summary>
    /// Sizes 1000, 200 and 30 are distinct, so a total shows which packages were chosen; only
    /// full_100 has the full flag set.
    /// </summary>
    static readonly string[] List = { "full_100.zip|1000|a|100|1|1", "inc_101.zip|200|b|101|0|1", "inc_102.zip|30|c|102|0|1" };

    static HotBytesUpdater FetchList(bool firstDownloaded, int current)
    {
        Cdn("cdn", "1.0.102", List);
        new GameObject("Game").AddComponent<Game>();
        Game.Instance().IsResFirstDownloaded = firstDownloaded;
        Init.SvnVersion = "102";
        // These values are set by hand because the start that would normally set them never runs
        // in these tests.
        Init.CurrentVersion = new GameVersion(current);
        HotBytesUpdater updater = new HotBytesUpdater(Singleton<GameCfgManager>.Instance().GetSetting("url", "cdn_url"));
        // Pump runs the list download on the test thread without engine frames.
        Pump(updater.DownloadHotBytesList());
        return updater;
    }

    // The sizes tell which packages were chosen.
    [Theory]
    [InlineData(false, 101, 1030)]
    [InlineData(true, 100, 230)]
    public void PackagesAreChosenByCurrentVersion(bool firstDownloaded, int current, long expectedSize)
    {
        // From 101 with no first download, 1000 + 30 = 1030 covers full_100 and inc_102; from 100
        // after a first download, 200 + 30 = 230 covers inc_101 and inc_102.
        Assert.Equal(expectedSize, FetchList(firstDownloaded, current).TotalDownloadableSize);
    }

    [Fact]
    public void AChangedListStepsTheVersionBackAndFilesOnDiskCountAsDownloaded()
    {
        // The local list has inc_101 with MD5 "old", while the served list says "b".
        File.WriteAllLines(Local("res.list"), new[] { List[0], "inc_101.zip|200|old|101|0|1" });
        File.WriteAllText(Local("inc_102.zip"), "on disk");

        HotBytesUpdater updater = FetchList(true, 102);

        // Because the listed inc_101 changed, the saved version falls back to 1.0.100; inc_101 and
        // inc_102 are then both due, and inc_102 already on disk counts as downloaded.
        Assert.Equal("1.0.100", File.ReadAllText(Local("V.txt")));
        Assert.Equal(2, updater.TotalDownloadableCount);
        Assert.Equal(1, updater.DownloadedCount);
        updater.DownloadHotBytes();
        // Starting the download does not add to DownloadedCount for the file already on disk.
        Assert.Equal(1, updater.DownloadedCount);
        // Only inc_101 is fetched; it is not served, and its failure ends the fetch.
        Assert.True(Run(() => Init.ErrorState == CLIENT_INIT_ERROR_STATE.FailedToDownloadRes));
    }

    [Fact]
    public void UabDiffMarksDeviceOnlyDeleteAndServerOnlyNew()
    {
        UabInfo local = new UabInfo("l"), remote = new UabInfo("r");
        foreach (char k in "abc")
        {
            local.UabsMap[k + ""] = new UabItem(1, UabIOState.Keep);
            // Local holds a, b and c, all at 1; remote holds d, b and c, with c at 2. So a is
            // Delete, b is Keep, c is Update and d is New.
            remote.UabsMap[k == 'a' ? "d" : k + ""] = new UabItem(k == 'c' ? 2u : 1u, UabIOState.Keep);
        }

        UabInfo diff = UabInfo.Diff(local, remote);

        Assert.Equal("Delete Keep Update New", string.Join(" ", "abcd".Select(k => diff.UabsMap[k.ToString()].IOState)));
    }
}
