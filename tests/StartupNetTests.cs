/*
 * Runs the game's start-up and login against a local server host, with the engine loop driven
 * frame by frame from the test thread. The constructor points the engine at a fresh temp folder
 * and clears the cached instance of several singletons through reflection. It also signs out of
 * the SDK, writes an entrance list with two game servers and a CDN version whose res.list is
 * empty, and hooks counters to three messages. Each test calls StartUp, then LogIn, then polls
 * with RunUntil for a counter or a message seen by the servers. Dispose removes the listeners,
 * disconnects and stops the servers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

public class StartupNetTests : IDisposable
{
    /// <summary>
    /// A new Guid per instance gives every test its own folder, so files written by one test are
    /// not seen by another.
    /// </summary>
    string m_folder = Path.Combine(Path.GetTempPath(), "net_" + Guid.NewGuid().ToString("N"));
    Servers.ServerHost m_servers;
    int m_notified;
    int m_failState;
    int m_reloads;
    /// <summary>
    /// The handlers are kept in fields because Dispose must pass the same delegate instances to
    /// RemoveListener; a new lambda there would not match.
    /// </summary>
    Action m_onNotify;
    Action<int> m_onFail;
    Action m_onReload;

    public StartupNetTests()
    {
        EngineLoop.Reset(Path.Combine(m_folder, "device"));
        foreach (Type t in new[] { typeof(GameInit), typeof(SYSServerSystem), typeof(GameCfgManager), typeof(ScriptMgr), typeof(SdkInterface), typeof(SYSLogin), typeof(NetworkSystem) })
        {
            // Sets the private static m_instance of Singleton<T> to null for each listed type, so
            // no state carries over from an earlier test.
            typeof(Singleton<>).MakeGenericType(t).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }
        Singleton<SdkInterface>.Instance().Logout();
        // Server 1 is used by most tests and 123456789 by the id-splitting test; the failure test
        // asks for 99, which is not listed here.
        Write("entrance.json", "{\"CMMServer\":{\"State\":0},\"GameServer\":[{\"ID\":1,\"Name\":\"S1\",\"State\":1},{\"ID\":123456789,\"Name\":\"S2\",\"State\":1}]}");
        // Version 1.0.100 is what the enter-game message later reports as uabVersion 100.
        Write("cdn/V.txt", "1.0.100");
        Write("cdn/100/res.list", "");
        MessageHelper.AddListener(MessageName.MN_NOTIFY_UPDATE_UAB, m_onNotify = () => m_notified++);
        MessageHelper.AddListener(MessageName.MN_NOTIFY_LOGIN_FAIL, m_onFail = s => m_failState = s);
        MessageHelper.AddListener(MessageName.MN_RELOAD_LOGIN_VIEW, m_onReload = () => m_reloads++);
    }

    public void Dispose()
    {
        MessageHelper.RemoveListener(MessageName.MN_NOTIFY_UPDATE_UAB, m_onNotify);
        MessageHelper.RemoveListener(MessageName.MN_NOTIFY_LOGIN_FAIL, m_onFail);
        MessageHelper.RemoveListener(MessageName.MN_RELOAD_LOGIN_VIEW, m_onReload);
        Singleton<NetworkSystem>.Instance().Disconnect();
        // Null-conditional because StartUp may have failed, or not run, before m_servers was set.
        m_servers?.Dispose();
    }

    void Write(string name, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(m_folder, name)));
        File.WriteAllText(Path.Combine(m_folder, name), text);
    }

    // Servers up (their app key may differ from the client's), then Game's start up to init finish.
    void StartUp(string serverAppKey = "standin-app-key")
    {
        string settings = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Settings.txt"));
        // Only the app_key line changes, so a different serverAppKey makes the servers disagree
        // with the client's key while every other setting stays the same.
        Write("Settings.txt", settings.Replace("app_key=standin-app-key", "app_key=" + serverAppKey));
        m_servers = new Servers.ServerHost(Path.Combine(m_folder, "Settings.txt"), m_folder);
        m_servers.Start();
        new GameObject("Game").AddComponent<Game>();
        Assert.True(RunUntil(() => Game.Instance().IsInitialized));
    }

    static bool RunUntil(Func<bool> done)
    {
        Stopwatch watch = Stopwatch.StartNew();
        // Gives up after 10 seconds; the final done() call still counts a condition that became
        // true on the last frame.
        while (!done() && watch.Elapsed.TotalSeconds < 10)
        {
            EngineLoop.Frame();
            Thread.Sleep(2);
        }
        return done();
    }

    string[] Received(string type)
    {
        // The list is copied under a lock on itself, so it is not read while other code holding
        // the same lock changes it.
        lock (m_servers.GameMessages)
        {
            // Messages are recorded as the type, a space, then the payload; the trailing space
            // stops "CS_LOGOUT" from also matching a longer type name that starts with it.
            return m_servers.GameMessages.Where(m => m.StartsWith(type + " ")).ToArray();
        }
    }

    // The first call only signs in through the SDK; the second logs in (what the login view does).
    void LogIn(int serverId)
    {
        Singleton<SYSServerSystem>.Instance().SelectServerID = serverId;
        Singleton<SYSLogin>.Instance().Login(0, true);
        Assert.True(Singleton<SdkInterface>.Instance().IsLogined());
        Singleton<SYSLogin>.Instance().Login(0, true);
    }

    [Fact]
    public void Login_EntersGame_AndLogoutSendsCsLogout()
    {
        StartUp();
        LogIn(1);
        // m_notified counts MN_NOTIFY_UPDATE_UAB, which here marks a finished login.
        Assert.True(RunUntil(() => m_notified == 1));
        string enter = Received("N_ENTER_GAME").Single();
        Assert.Contains("\"accountID\":\"1:tester\"", enter);
        Assert.Contains("\"uabVersion\":100", enter);
        Assert.Contains("\"serverid\":1,\"logic_serverid\":1,", enter);

        Singleton<SYSServerSystem>.Instance().Logout();
        // The connection is already closed when Logout returns, but the CS_LOGOUT record reaches
        // the servers later, so it is polled for.
        Assert.False(Singleton<NetworkSystem>.Instance().Connected);
        Assert.True(RunUntil(() => Received("CS_LOGOUT").Length == 1));
    }

    [Fact]
    public void Login_SplitsLongServerIds()
    {
        StartUp();
        LogIn(123456789);
        Assert.True(RunUntil(() => m_notified == 1));
        // With id 123456789, serverid carries the first seven digits, 1234567, while
        // logic_serverid keeps the whole id; for id 1 both are 1.
        Assert.Contains("\"serverid\":1234567,\"logic_serverid\":123456789,", Received("N_ENTER_GAME").Single());
    }

    [Fact]
    public void Login_WithoutAllSteps_ReusesTheLastKey()
    {
        StartUp();
        LogIn(1);
        Assert.True(RunUntil(() => m_notified == 1));
        Singleton<SYSServerSystem>.Instance().Logout();

        // Passing false skips the SDK step and logs in again with what the first login left
        // behind; the two enter messages must match exactly, key included.
        Singleton<SYSLogin>.Instance().Login(0, false);
        Assert.True(RunUntil(() => m_notified == 2));
        string[] enters = Received("N_ENTER_GAME");
        Assert.Equal(2, enters.Length);
        Assert.Equal(enters[0], enters[1]);
    }

    // State 4 (bad session) logs the player out; any other failure is broadcast with its state.
    [Theory]
    [InlineData("another-key", 1, 0, true)]
    [InlineData("standin-app-key", 99, 3, false)]
    public void Login_FailureStates(string serverAppKey, int serverId, int failState, bool loggedOut)
    {
        StartUp(serverAppKey);
        LogIn(serverId);
        // Either a broadcast failure state or a login-view reload ends the wait; the differing key
        // leads to the reload with m_failState still 0, and server 99 leads to state 3.
        Assert.True(RunUntil(() => m_failState != 0 || m_reloads != 0));
        Assert.Equal(failState, m_failState);
        Assert.Equal(loggedOut, Singleton<SdkInterface>.Instance().HasLogout());
        Assert.Equal(loggedOut, !Singleton<SdkInterface>.Instance().IsLogined());
        Assert.Empty(Received("N_ENTER_GAME"));
    }
}
