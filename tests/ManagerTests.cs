using UnityEngine;
using UnityEngine.InputSystem.DualShock;
using Xunit;

public class ManagerTests
{
    private static AudioSource Music => AmbianceManager.Instance.GetComponent<AudioSource>();

    // Job 19: lvl1-lvl3 share a track, lvl4 has its own, other scenes fade the music out and pause it,
    // coming back fades it in; one instance; the public controls.
    [Fact]
    public void MusicFollowsTheLevels()
    {
        Play.Start("lvl1");
        AmbianceManager first = AmbianceManager.Instance;
        Play.Wait(2.1f);
        Assert.Equal(("Levels1To3Theme", true, 0.5f), (Music.clip.name, Music.isPlaying, Music.volume));
        Play.Load("lvl2");
        Assert.Equal(("Levels1To3Theme", true), (Music.clip.name, Music.isPlaying));
        // Back in a level with the same track while the fade-out runs, the music fades in again.
        Play.Load("menu");
        Play.Wait(0.5f);
        Play.Load("lvl3");
        Assert.True(Music.volume > 0.2f);
        Play.Wait(1.1f);
        Assert.Equal(("Levels1To3Theme", true, 0.5f), (Music.clip.name, Music.isPlaying, Music.volume));
        Play.Load("lvl4");
        Play.Wait(1.1f);
        Assert.Equal("Level4Theme", Music.clip.name);
        Play.Wait(1f);
        Play.Load("menu");
        Play.Wait(1.1f);
        Assert.Equal((false, 0f), (Music.isPlaying, Music.volume));
        Play.Load("lvl4");
        Assert.True(Music.isPlaying);
        Play.Wait(1.1f);
        Assert.Equal(0.5f, Music.volume);
        Assert.Same(first, AmbianceManager.Instance);
        Assert.Single(Object.FindObjectsOfType<AmbianceManager>());
        // Back to lvl4 while the crossfade away from its track still fades out: it fades in again.
        Play.Load("lvl3");
        Play.Wait(0.5f);
        Play.Load("lvl4");
        Play.Wait(1.1f);
        Assert.Equal(("Level4Theme", 0.5f), (Music.clip.name, Music.volume));
        // ResumeMusic during a fade-out, or after it paused the music, plays at the set volume.
        Play.Load("menu");
        Play.Wait(0.5f);
        first.ResumeMusic();
        first.SetVolume(0.4f);
        Assert.Equal((true, 0.4f), (Music.isPlaying, Music.volume));
        Play.Load("menu");
        Play.Wait(1.1f);
        first.ResumeMusic();
        Assert.Equal((true, 0.4f), (Music.isPlaying, Music.volume));

        first.SetVolume(0.3f);
        Assert.Equal(0.3f, Music.volume);
        first.PauseMusic();
        Assert.False(Music.isPlaying);
        first.ResumeMusic();
        Assert.True(Music.isPlaying);
        first.StopMusic();
        Assert.False(Music.isPlaying);
    }

    // Job 20: Escape, Xbox Start or PlayStation button 9 with the sticks centred quit after resetting
    // the light; a controller connection sets the light up again.
    [Fact]
    public void EscapeManagerQuits()
    {
        Play.Start("menu");
        DualShockGamepad pad = new DualShockGamepad();
        UnityEngine.InputSystem.Gamepad.current = pad;
        Input.ConnectJoystick("Wireless Controller");
        Play.Frames(1);
        Play.Near(GameManager.Instance.menuColor, pad.lightBarColor);
        Play.Tap(KeyCode.JoystickButton7);
        Input.SetAxis("3rd axis", 0.7f);
        Play.Tap(KeyCode.JoystickButton9);
        Input.SetAxis("3rd axis", 0f);
        Input.SetAxis("4th axis", -0.3f);
        Play.Tap(KeyCode.JoystickButton9);
        Assert.False(EngineHost.HasQuit);
        Input.SetAxis("4th axis", 0f);
        Play.Tap(KeyCode.JoystickButton9);
        Assert.True(EngineHost.HasQuit);
        Play.Near(Color.blue, pad.lightBarColor);

        Play.Start("menu");
        Input.ConnectJoystick("Xbox Controller");
        Play.Tap(KeyCode.JoystickButton7);
        Assert.True(EngineHost.HasQuit);

        Play.Start("menu");
        Play.Tap(KeyCode.Escape);
        Assert.True(EngineHost.HasQuit);
    }

    // Job 21: with VSync, vSyncCount 1 and the refresh rate; without, vSyncCount 0 and the target.
    [Fact]
    public void FrameRateManagerSetsThePacing()
    {
        Play.Start("GameOver");
        Screen.currentResolution = new Resolution { refreshRate = 144 };
        Play.Load("menu");
        Assert.Equal((1, 144), (QualitySettings.vSyncCount, Application.targetFrameRate));

        Play.Start("GameOver");
        GameObject holder = new GameObject("Pacing");
        holder.SetActive(false);
        FrameRateManager manager = holder.AddComponent<FrameRateManager>();
        manager.enableVSync = false;
        manager.targetFrameRate = 90;
        holder.SetActive(true);
        Assert.Equal((0, 90), (QualitySettings.vSyncCount, Application.targetFrameRate));
    }
}
