/*
 * Runs a headless client from the console. Main takes the data folder and log switch from the
 * arguments, resets EngineLoop, registers the code-built start scene and loads it, then loops
 * until the engine asks to quit. A background thread copies console lines into a blocking queue
 * and adds "quit" when input ends, so the main loop never waits on the console. Each pass either
 * handles one queued command, unless a wait is running, or plays one fixed 1/30 s frame at its
 * real-time slot.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Runs the client as Unity would: loads the start scene, plays 30 frames a second in real time
/// and between frames takes the typed commands: click &lt;object path&gt;, key &lt;KeyCode&gt;,
/// wait &lt;seconds&gt;, show, quit. Usage: Player [data folder, default <temp>/player-data] [-v (engine log on)].
/// </summary>
public static class Program
{
    const float FRAME = 1f / 30;

    public static int Main(string[] args)
    {
        // The first argument not starting with "-" is the folder. For example, "Player -v data"
        // gives "data"; with no such argument the temp-folder default is used.
        string folder = Array.Find(args, a => !a.StartsWith("-")) ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "player-data");
        Debug.logger.logEnabled = Array.IndexOf(args, "-v") >= 0;
        EngineLoop.Reset(System.IO.Path.GetFullPath(folder));
        StartScene.Register();
        Application.LoadLevel(StartScene.NAME);

        var commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                commands.Add(line);
            }
            commands.Add("quit");
        }) { IsBackground = true }.Start();

        Stopwatch clock = Stopwatch.StartNew();
        // Both values are in seconds since the clock started. next is when the coming frame is
        // due; busyUntil is when the last wait command ends.
        double next = 0, busyUntil = 0;
        string opened = null;
        while (!EngineLoop.QuitRequested)
        {
            string line;
            // During a wait, commands stay queued but frames keep playing. Otherwise, every queued
            // command is handled before the next frame runs.
            if (clock.Elapsed.TotalSeconds >= busyUntil && commands.TryTake(out line))
            {
                Console.WriteLine("> " + line);
                // Splits at the first space only, so "click UI Root/Btn" gives the argument "UI
                // Root/Btn".
                string[] words = line.Trim().Split(new[] { ' ' }, 2);
                string arg = words.Length > 1 ? words[1].Trim() : "";
                switch (words[0])
                {
                    case "click":
                        GameObject go = GameObject.Find(arg);
                        if (go == null)
                        {
                            Console.WriteLine("no active object " + arg);
                        }
                        else
                        {
                            UICamera.Send(go, "OnClick");
                        }
                        break;
                    case "key":
                        KeyCode key;
                        if (Enum.TryParse(arg, out key))
                        {
                            EngineLoop.KeyUp(key);
                        }
                        break;
                    case "wait":
                        // For example, "wait 2" given at 5.0 s sets busyUntil to 7.0. The
                        // invariant culture makes "0.5" parse on any locale.
                        busyUntil = clock.Elapsed.TotalSeconds + double.Parse(arg, CultureInfo.InvariantCulture);
                        break;
                    case "show":
                        Console.Write(ScreenText.Describe());
                        break;
                    case "quit":
                        // Returns without printing the line that a quit from inside the engine
                        // prints.
                        return 0;
                    case "":
                        break;
                    default:
                        Console.WriteLine("commands: click <object path>, key <KeyCode>, wait <seconds>, show, quit");
                        break;
                }
                continue;
            }
            // If frames fell behind, the wait is not positive and frames run back to back until
            // next catches up. For example, a 0.1 s stall gives three frames with no sleep.
            double wait = next - clock.Elapsed.TotalSeconds;
            if (wait > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            next += FRAME;
            EngineLoop.Frame(FRAME);
            // Prints the engine's opened URL once each time it changes.
            if (EngineLoop.OpenedUrl != opened)
            {
                opened = EngineLoop.OpenedUrl;
                Console.WriteLine("opened " + opened);
            }
        }
        Console.WriteLine("the client quit");
        return 0;
    }
}
