// The start: plays the engine's part. It loads "menu", then reads standard input line by line:
//   KEY [KEY...]       taps keys (down for one frame, up the next), by KeyCode name
//   hold KEY SECONDS   holds a key
//   wait SECONDS       runs frames of 0.02 s
//   load SCENE         plays a scene directly, as the editor can
// The grenade action is bound to F, as PlayerInput would call it. The game's Debug.Log lines are the output.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public static class Program
{
    public static void Main()
    {
        Scenes.Register();
        SceneManager.LoadScene("menu");
        EngineHost.Frame();
        string line;
        while (!EngineHost.HasQuit && (line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                continue;
            }
            switch (words[0])
            {
                case "wait":
                    EngineHost.Wait(Seconds(words[1]));
                    break;
                case "hold":
                    Press(Key(words[1]));
                    EngineHost.Wait(Seconds(words[2]));
                    Release(Key(words[1]));
                    EngineHost.Frame();
                    break;
                case "load":
                    SceneManager.LoadScene(words[1]);
                    EngineHost.Frame();
                    break;
                default:
                    foreach (string word in words)
                    {
                        Press(Key(word));
                    }
                    EngineHost.Frame();
                    foreach (string word in words)
                    {
                        Release(Key(word));
                    }
                    EngineHost.Frame();
                    break;
            }
        }
    }

    private static float Seconds(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    private static KeyCode Key(string name) => Enum.Parse<KeyCode>(name, true);

    /// <summary>Presses a key; F is the grenade action's binding and starts it.</summary>
    public static void Press(KeyCode key)
    {
        Input.Press(key);
        if (key == KeyCode.F)
        {
            UnityEngine.Object.FindObjectOfType<GrenadeController>()?.OnGrenadeThrow(new InputAction.CallbackContext(InputActionPhase.Started));
        }
    }

    /// <summary>Releases a key; releasing F cancels the grenade action, which throws.</summary>
    public static void Release(KeyCode key)
    {
        Input.Release(key);
        if (key == KeyCode.F)
        {
            UnityEngine.Object.FindObjectOfType<GrenadeController>()?.OnGrenadeThrow(new InputAction.CallbackContext(InputActionPhase.Canceled));
        }
    }
}
