/*
 * Drives the main menu through its real scene: each test starts a fresh run with Play.Start, sets
 * saves and GameManager counts, taps keys frame by frame, waits out fades, and then reads the
 * controller's private fields by reflection or checks the active scene. GameManager.Instance and
 * PlayerPrefs carry state between the scenes loaded within one test, and that state is what
 * Continue and New Game act on.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// Looked up again on every use, so after a Start or Load it points at the current scene's
    /// controller rather than one from a scene already unloaded.
    /// </summary>
    private static MainMenuController Menu => Play.Find<MainMenuController>();

    // Job 1: New Game clears the save, then keybinds, intro and the game scene.
    [Fact]
    public void NewGameClearsTheSaveAndGoesThroughKeybindsAndIntro()
    {
        Play.Start("menu");
        PlayerPrefs.SetInt("SavedParts", 4);
        PlayerPrefs.SetInt("SavedHealth", 40);
        GameManager.Instance.grenades = 1;
        GameManager.Instance.parts = 4;
        Assert.False(Play.Get<Button>(Menu, "continueButton").interactable);
        Assert.True(Play.Get<GameObject>(Menu, "hideContinue").activeSelf);

        // With Continue disabled, the selection starts on New Game, so Return picks it.
        Play.Tap(KeyCode.Return);
        Assert.False(PlayerPrefs.HasKey("SavedParts") || PlayerPrefs.HasKey("SavedHealth"));
        Assert.Equal(3, GameManager.Instance.grenades);
        Assert.Equal(0, GameManager.Instance.parts);
        Play.Wait(2.1f);
        Assert.True(Play.Get<GameObject>(Menu, "keybindsPanel").activeSelf);
        Play.Tap(KeyCode.Space);
        Play.Wait(2.1f);
        Assert.True(Play.Get<GameObject>(Menu, "introPanel").activeSelf);
        AudioSource music = Play.Get<AudioSource>(Menu, "backgroundMusic");
        Play.Tap(KeyCode.X);
        // At 0.96 s the music has faded below 0.1, and 0.2 s later the game scene is active.
        Play.Wait(0.96f);
        Assert.True(music.volume < 0.1f);
        Play.Wait(0.2f);
        Assert.Equal("lvl1", Play.Scene);

        Play.Start("menu");
        // With the flag set, New Game goes straight to lvl1 within 1.1 s, without passing the
        // keybinds or intro panels.
        EngineHost.Set(Menu, "skipKeybindsAndIntro", true);
        Play.Tap(KeyCode.Return);
        Play.Wait(1.1f);
        Assert.Equal("lvl1", Play.Scene);
    }

    // Job 2: Continue loads the saved counts and the level saved by SaveGame (by name, else index).
    [Fact]
    public void ContinueLoadsTheSavedGame()
    {
        Play.Start("lvl2");
        GameManager.Instance.grenades = 5;
        GameManager.Instance.parts = 2;
        GameManager.Instance.SaveGame();
        Play.Load("menu");
        // Zeroing the count here shows that Continue loads the saved 5 rather than keeping the
        // live value.
        GameManager.Instance.grenades = 0;
        Assert.True(Play.Get<Button>(Menu, "continueButton").interactable);
        Assert.False(Play.Get<GameObject>(Menu, "hideContinue").activeSelf);

        Play.Tap(KeyCode.Return);
        Assert.Equal(5, GameManager.Instance.grenades);
        Assert.Equal(2, GameManager.Instance.parts);
        Play.Wait(1.1f);
        Assert.Equal("lvl2", Play.Scene);

        // With the level name gone, Continue falls back to the saved index, and index 3 is
        // expected to open lvl3.
        PlayerPrefs.DeleteKey("SavedLevel");
        PlayerPrefs.SetInt("SavedLevelIndex", 3);
        Play.Load("menu");
        Play.Tap(KeyCode.Return);
        Play.Wait(1.1f);
        Assert.Equal("lvl3", Play.Scene);
    }

    // Job 3: Up/Down move between buttons, skip the disabled Continue, wait out the cooldown;
    // mouse movement goes back to mouse mode.
    [Fact]
    public void NavigationSkipsTheDisabledButton()
    {
        Play.Start("menu");
        UnityEngine.InputSystem.Mouse.current = new UnityEngine.InputSystem.Mouse();
        Play.Frames(1);
        int Index() => Play.Get<int>(Menu, "currentButtonIndex");
        Assert.Equal(1, Index());

        // Trace: the first Down only switches to controller mode (index stays 1), the S right
        // after is still inside the cooldown, then after 0.2 s S moves to 2, Up returns to 1, and
        // W from 1 wraps to 2, passing over the disabled Continue at 0.
        Play.Tap(KeyCode.DownArrow);
        Assert.Equal(1, Index());
        Assert.True(Play.Get<bool>(Menu, "isUsingController"));
        Play.Tap(KeyCode.S);
        Assert.Equal(1, Index());
        Play.Wait(0.2f);
        Play.Tap(KeyCode.S);
        Assert.Equal(2, Index());
        Play.Wait(0.2f);
        Play.Tap(KeyCode.UpArrow);
        Assert.Equal(1, Index());
        Play.Wait(0.2f);
        Play.Tap(KeyCode.W);
        Assert.Equal(2, Index());
        // With a pad that the Input System reports, legacy button 1 (east on common pads) is no confirm.
        UnityEngine.InputSystem.Gamepad.current = new UnityEngine.InputSystem.Gamepad();
        Play.Tap(KeyCode.JoystickButton1);
        Assert.False(EngineHost.HasQuit);

        // Mouse movement needs the Mouse device set at the start of this test, and the switch back
        // to mouse mode shows only after a frame has run.
        Input.SetAxis("Mouse X", 1f);
        Play.Frames(1);
        Assert.False(Play.Get<bool>(Menu, "isUsingController"));
    }

    // Job 4: Exit quits.
    [Fact]
    public void ExitQuits()
    {
        Play.Start("menu");
        Play.Get<Button>(Menu, "exitButton").onClick.Invoke();
        // The quit is checked only after one more frame has run.
        Play.Frames(1);
        Assert.True(EngineHost.HasQuit);
    }
}
