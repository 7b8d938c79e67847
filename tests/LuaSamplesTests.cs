/*
 * Runs each LuaInterface sample component for a set number of engine frames with Console output
 * captured, and checks what its Lua code printed or created. RunFrames resets the engine loop,
 * adds the component to a new GameObject and applies the optional setup before the first frame. It
 * puts Console.Out back even when a frame throws. Lines joins the output lines with single spaces,
 * so multi-line prints compare as one string.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// The LuaInterface samples, each run from its component by the engine's loop.
public class LuaSamplesTests
{
    static string RunFrames<T>(int frames, Action<T> setup = null) where T : MonoBehaviour
    {
        // Reset before the component is made, so each call starts on a fresh loop.
        EngineLoop.Reset(Path.Combine(Path.GetTempPath(), "client-tests"));
        StringWriter output = new StringWriter();
        TextWriter old = Console.Out;
        Console.SetOut(output);
        try
        {
            T component = new GameObject("Sample").AddComponent<T>();
            if (setup != null)
            {
                // Runs before any frame, so fields such as scriptFile are set before the sample
                // first updates.
                setup(component);
            }
            for (int i = 0; i < frames; i++)
            {
                EngineLoop.Frame();
            }
        }
        finally
        {
            // Restored in finally, so a throwing sample does not leave later tests writing into
            // this buffer.
            Console.SetOut(old);
        }
        return output.ToString();
    }

    [Fact]
    public void HelloWorldPrintsThroughLua()
    {
        Assert.Contains("hello world 世界", RunFrames<HelloWorld>(1));
    }

    [Fact]
    public void CallLuaFunctionPrintsTheMessageAndTheAnswer()
    {
        Assert.Equal("I called a lua function! 42", Lines(RunFrames<CallLuaFunction>(1)));
    }

    [Fact]
    public void CreateGameObjectMakesNewObjWithAParticleSystem()
    {
        RunFrames<CreateGameObject>(1);
        GameObject created = GameObject.Find("NewObj");
        Assert.NotNull(created.GetComponent<ParticleSystem>());
    }

    [Fact]
    public void LuaCoroutinesPrintFibonacciAboutASecondApartThenExitOnce()
    {
        // 30 frames a second: after 2.2 s three values are out, after 13 s all eleven and the exit.
        string early = Lines(RunFrames<LuaCoroutines>(66));
        Assert.Equal("Coroutine started 0 1 1", early);
        // The second call resets and adds a new component, so its output repeats the start; 30 ×
        // 13 = 390 frames is 13 s.
        Assert.Equal("Coroutine started 0 1 1 2 3 5 8 13 21 34 55 Coroutine ended Coroutine has exited.", Lines(RunFrames<LuaCoroutines>(30 * 13)));
    }

    static string Lines(string output)
    {
        // Trimming also drops '\r', and empty entries are removed, e.g. "a\r\n\nb\n" becomes "a
        // b".
        return string.Join(" ", output.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
    }

    [Fact]
    public void ScriptsFromFileRunsTheWholeText()
    {
        // Three lines of script, so the output "21" (20 + 1) shows the whole text ran, not only
        // its first line.
        string output = RunFrames<ScriptsFromFile>(1, s => s.scriptFile = new TextAsset("local a = 20\nprint(a + 1)\nprint('done')"));
        Assert.Contains("21", output);
        Assert.Contains("done", output);
    }
}
