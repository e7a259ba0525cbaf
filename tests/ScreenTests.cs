using UnityEngine;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.UI;
using Xunit;

public class ScreenTests
{
    private static DeathScreenController Death => Play.Find<DeathScreenController>();
    private static Damageable Player => Play.Object("Player").GetComponent<Damageable>();

    // Job 15: Restart goes back to the saved level with the saved counts and full health, or to the
    // first level with new counts; looping music fades out and time runs again.
    [Fact]
    public void RestartReturnsToTheSavedOrFirstLevel()
    {
        Play.Start("lvl1");
        GameManager.Instance.grenades = 0;
        GameManager.Instance.DamagePlayer(60, Vector2.zero);
        Play.Load("GameOver");
        Assert.Equal(0f, Time.timeScale);
        AudioSource music = new GameObject("Music").AddComponent<AudioSource>();
        music.loop = true;
        music.Play();
        Play.Tap(KeyCode.Return);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(3, GameManager.Instance.grenades);
        Play.Wait(0.8f);
        Assert.False(music.isPlaying);
        Play.Wait(0.4f);
        Assert.Equal("lvl1", Play.Scene);
        Play.Frames(1);
        Assert.Equal(100, Player.Health);

        Play.Load("lvl2");
        GameManager.Instance.grenades = 2;
        GameManager.Instance.parts = 4;
        GameManager.Instance.DamagePlayer(60, Vector2.zero);
        GameManager.Instance.SaveGame();
        Play.Load("GameOver");
        Death.OnRestartClicked();
        Play.Wait(1.2f);
        Assert.Equal("lvl2", Play.Scene);
        Play.Frames(1);
        Assert.Equal((2, 4, 100), (GameManager.Instance.grenades, GameManager.Instance.parts, Player.Health));
    }

    // Job 16: Exit resets the light bar and quits.
    [Fact]
    public void ExitResetsTheLightAndQuits()
    {
        Play.Start("lvl1");
        DualShockGamepad pad = new DualShockGamepad();
        UnityEngine.InputSystem.Gamepad.current = pad;
        Play.Load("GameOver");
        Death.exitButton.onClick.Invoke();
        Play.Near(Color.blue, pad.lightBarColor);
        Play.Frames(1);
        Assert.True(EngineHost.HasQuit);
    }

    // Job 17: Left/Right move between the buttons in unscaled time while paused; Enter confirms.
    [Fact]
    public void NavigationWorksWhilePaused()
    {
        Play.Start("GameOver");
        int Index() => Play.Get<int>(Death, "currentButtonIndex");
        Play.Tap(KeyCode.RightArrow);
        Assert.Equal(0, Index());
        Play.Wait(0.2f);
        Play.Tap(KeyCode.D);
        Assert.Equal(1, Index());
        Play.Tap(KeyCode.A);
        Assert.Equal(1, Index());
        Play.Wait(0.2f);
        Play.Tap(KeyCode.LeftArrow);
        Assert.Equal(0, Index());
        Play.Wait(0.2f);
        Play.Tap(KeyCode.LeftArrow);
        Assert.Equal(1, Index());
        // With a pad that the Input System reports, legacy button 1 (east on common pads) is no confirm.
        UnityEngine.InputSystem.Gamepad.current = new UnityEngine.InputSystem.Gamepad();
        Play.Tap(KeyCode.JoystickButton1);
        Assert.False(EngineHost.HasQuit);
        Play.Tap(KeyCode.Return);
        Assert.True(EngineHost.HasQuit);
    }

    // Job 18: parts at requiredParts give the good ending's slides and text, fewer the bad; a key
    // skips ahead, and from the text the screen fades to the menu.
    [Fact]
    public void EndingFollowsThePartsCollected()
    {
        Play.Start("menu");
        GameManager.Instance.parts = 5;
        Play.Load("end");
        Image slides = Play.Object("Slideshow").GetComponent<Image>();
        Play.Wait(0.6f);
        Assert.Equal("GoodSlide1", slides.sprite.name);
        Assert.Equal(1f, slides.color.a);
        Play.Wait(3.6f);
        Assert.Equal("GoodSlide2", slides.sprite.name);
        Play.Wait(5.5f);
        Assert.NotNull(Play.Object("GoodEndingText"));
        Assert.Null(Play.Object("BadEndingText"));
        Play.Tap(KeyCode.Space);
        Play.Wait(2.1f);
        Assert.Equal("menu", Play.Scene);

        GameManager.Instance.parts = 4;
        Play.Load("end");
        Play.Wait(0.6f);
        Assert.Equal("BadSlide1", Play.Object("Slideshow").GetComponent<Image>().sprite.name);
        Play.Tap(KeyCode.Return);
        Play.Wait(2.1f);
        Assert.NotNull(Play.Object("BadEndingText"));
        Assert.Null(Play.Object("Slideshow"));
    }
}
