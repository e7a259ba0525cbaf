/*
 * Runs the game's scenes under EngineHost for the tests: Start resets the host, captures console
 * output and registers the scenes, then Load loads the scene and steps frames. Tap, Frames and
 * Wait advance input and time, and Get and Call reach private members by reflection. Tests run one
 * at a time because they share this static state and the engine's.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game's scenes on the stand-in and drives it, as example/ does.</summary>
public static class Play
{
    public static StringWriter Log;

    static Play()
    {
        // Points PlayerPrefs at a temp file with a fresh GUID in its name, once per test process,
        // so separate runs never share saves.
        Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", Path.Combine(Path.GetTempPath(), $"playerprefs-{Guid.NewGuid():N}.txt"));
    }

    /// <summary>A new run with the game's scenes, in the given one once its objects have started.</summary>
    public static void Start(string scene)
    {
        Log = new StringWriter();
        Console.SetOut(Log);
        EngineHost.Reset();
        Scenes.Register();
        Load(scene);
    }

    public static void Load(string scene)
    {
        SceneManager.LoadScene(scene);
        // Two frames run so that the new scene's objects have started before the caller goes on.
        EngineHost.Frame();
        EngineHost.Frame();
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            EngineHost.Frame();
        }
    }

    public static void Wait(float seconds) => EngineHost.Wait(seconds);

    /// <summary>Down for one frame, up the next.</summary>
    public static void Tap(KeyCode key)
    {
        // The key stays down for one frame, and the release frame makes the next Tap a fresh
        // press.
        Program.Press(key);
        EngineHost.Frame();
        Program.Release(key);
        EngineHost.Frame();
    }

    public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    public static GameObject Object(string name) => GameObject.Find(name);

    public static T Get<T>(object target, string field)
    {
        // Walks up the base types with DeclaredOnly so that private fields of base classes are
        // found too; the most derived match wins, and an unknown name throws ArgumentException
        // carrying that name.
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null)
            {
                return (T)f.GetValue(target);
            }
        }
        throw new ArgumentException(field);
    }

    public static object Call(object target, string method, params object[] args)
        => target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, args);

    public static void Near(Color expected, Color actual)
    {
        // Sums the absolute differences of the four channels, so blue (0,0,1,1) against
        // (0,0,0.9995,1) gives 0.0005 and passes.
        Assert.True(Mathf.Abs(expected.r - actual.r) + Mathf.Abs(expected.g - actual.g) + Mathf.Abs(expected.b - actual.b) + Mathf.Abs(expected.a - actual.a) < 1e-3f, $"{expected} != {actual}");
    }

    public static string Scene => SceneManager.GetActiveScene().name;
}
