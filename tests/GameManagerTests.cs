using TMPro;
using UnityEngine;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;

public class GameManagerTests
{
    private static GameManager Manager => GameManager.Instance;
    private static Damageable Player => Play.Object("Player").GetComponent<Damageable>();
    private static float Fill => Play.Object("Canvas").transform.Find("HealthBarContainer/FillImage").localScale.x;

    private static void StartLevel()
    {
        Play.Start("lvl1");
        Play.Wait(0.15f);
    }

    private static void SetHealth(int health)
    {
        Player.Health = health;
        Manager.UpdateUI();
    }

    // Job 5: the HUD shows the counts and the health fill, in whole segments when snapping, and is
    // found again after a scene load.
    [Fact]
    public void HudShowsCountsAndHealthBar()
    {
        StartLevel();
        Assert.Equal("3", Play.Object("Canvas").transform.Find("GrenadesText").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal(1f, Fill, 3);
        SetHealth(51);
        Assert.Equal(0.51f, Fill, 3);
        Manager.snapToSegments = true;
        Manager.UpdateUI();
        Assert.Equal(8f / 14f, Fill, 3);
        SetHealth(50);
        Assert.Equal(0.5f, Fill, 3);
        SetHealth(1);
        Assert.Equal(1f / 14f, Fill, 3);

        Manager.parts = 2;
        Play.Load("lvl2");
        Play.Wait(0.15f);
        Assert.Equal("2", Play.Object("Canvas").transform.Find("PartsText").GetComponent<TextMeshProUGUI>().text);

        // A fill set in the Inspector keeps its full width as the baseline, whatever the health
        // that the player registers with before the lookup.
        EngineHost.Reset();
        Scenes.Register();
        EngineHost.RegisterScene("hud", () =>
        {
            Scenes.Level();
            GameObject.Find("GameManager").GetComponent<GameManager>().healthBarFill = (RectTransform)GameObject.Find("Canvas").transform.Find("HealthBarContainer/FillImage");
        });
        PlayerPrefs.SetInt("SaveData", 1);
        PlayerPrefs.SetInt("SavedHealth", 50);
        Play.Load("hud");
        Play.Wait(0.15f);
        Assert.Equal(0.5f, Fill, 3);
    }

    // Job 6: a registered player gets the saved health back, or its health is recorded.
    [Fact]
    public void RegisteredPlayerGetsSavedHealthBack()
    {
        StartLevel();
        Assert.Equal(100, Play.Get<int>(Manager, "savedHealth"));
        Manager.DamagePlayer(30, Vector2.zero);
        Play.Load("lvl2");
        Assert.Equal(70, Player.Health);
    }

    // Job 7: the player's damage and heal events save its health at once and refresh the HUD.
    [Fact]
    public void DamageAndHealSaveHealthAtOnce()
    {
        StartLevel();
        Play.Tap(KeyCode.J);
        Assert.Equal(90, PlayerPrefs.GetInt("SavedHealth"));
        Assert.Equal(0.9f, Fill, 3);
        Play.Tap(KeyCode.H);
        Assert.Equal(100, PlayerPrefs.GetInt("SavedHealth"));
        Assert.Equal(1f, Fill, 3);
    }

    // Job 8: critical loop at 25% or less, medium at 50% or less, none above or in the menu.
    [Fact]
    public void LowHealthSoundFollowsTheBands()
    {
        StartLevel();
        AudioSource source = Manager.lowHealthAudioSource;
        SetHealth(51);
        Assert.False(source.isPlaying);
        SetHealth(50);
        Assert.Equal(Manager.mediumHealthSound, source.clip);
        Assert.True(source.isPlaying);
        SetHealth(26);
        Assert.Equal(Manager.mediumHealthSound, source.clip);
        SetHealth(25);
        Assert.Equal(Manager.criticalHealthSound, source.clip);
        Assert.True(source.isPlaying);
        SetHealth(75);
        Assert.False(source.isPlaying);

        Play.Load("menu");
        Damageable other = new GameObject("MenuCharacter").AddComponent<Damageable>();
        other.Health = 10;
        Manager.RegisterPlayer(other);
        Assert.False(source.isPlaying);
    }

    // Job 9: chromatic aberration intensity follows lost health through the curve.
    [Fact]
    public void ChromaticAberrationFollowsLostHealth()
    {
        StartLevel();
        Play.Find<Volume>().profile.TryGet(out ChromaticAberration aberration);
        SetHealth(50);
        Assert.Equal(0.5f, aberration.intensity.value, 3);
        SetHealth(25);
        Assert.Equal(0.84375f, aberration.intensity.value, 3);
        SetHealth(100);
        Assert.Equal(0f, aberration.intensity.value, 3);
    }

    // Job 10: a PlayStation pad's light bar shows health bands, the menu colour, and blue on quit.
    [Fact]
    public void ControllerLightBarFollowsHealth()
    {
        StartLevel();
        DualShockGamepad pad = new DualShockGamepad();
        UnityEngine.InputSystem.Gamepad.current = pad;
        Play.Frames(2);
        Play.Near(Manager.healthFullColor, pad.lightBarColor);
        SetHealth(50);
        Play.Frames(1);
        Play.Near(Color.Lerp(Manager.healthMediumColor, Manager.healthHighColor, 0.17f / 0.33f), pad.lightBarColor);
        SetHealth(10);
        Play.Frames(1);
        Play.Near(Color.Lerp(Manager.healthLowColor, Manager.healthMediumColor, 0.1f / 0.33f), pad.lightBarColor);
        SetHealth(80);
        Play.Frames(1);
        Play.Near(Color.Lerp(Manager.healthHighColor, Manager.healthFullColor, 0.14f / 0.34f), pad.lightBarColor);

        Play.Load("menu");
        Play.Wait(0.15f);
        Play.Near(Manager.menuColor, pad.lightBarColor);
        UnityEngine.InputSystem.Gamepad.current = new DualSenseGamepadHID();
        Play.Frames(2);
        Play.Near(Manager.menuColor, ((DualSenseGamepadHID)UnityEngine.InputSystem.Gamepad.current).lightBarColor);
        Application.Quit();
        Play.Frames(1);
        Play.Near(Color.blue, ((DualSenseGamepadHID)UnityEngine.InputSystem.Gamepad.current).lightBarColor);
    }

    // Job 11: the debug keys change health, god mode, grenades and parts.
    [Fact]
    public void DebugKeysChangeTheGame()
    {
        StartLevel();
        Play.Tap(KeyCode.J);
        Assert.Equal(90, Player.Health);
        Play.Tap(KeyCode.H);
        Assert.Equal(100, Player.Health);
        Play.Tap(KeyCode.Alpha1);
        Assert.Equal(10, Player.Health);
        Play.Tap(KeyCode.L);
        Assert.Equal(100, Player.Health);
        KeyCode[] setKeys = { KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5 };
        int[] setHealth = { 25, 50, 75, 100 };
        for (int i = 0; i < setKeys.Length; i++)
        {
            Play.Tap(setKeys[i]);
            Assert.Equal(setHealth[i], Player.Health);
        }
        Play.Tap(KeyCode.G);
        Play.Wait(0.3f);
        Play.Tap(KeyCode.J);
        Assert.Equal(100, Player.Health);
        Play.Tap(KeyCode.G);
        Play.Tap(KeyCode.Equals);
        Play.Tap(KeyCode.KeypadPlus);
        Play.Tap(KeyCode.Minus);
        Assert.Equal(4, Manager.grenades);
        Play.Tap(KeyCode.P);
        Play.Tap(KeyCode.P);
        Play.Tap(KeyCode.O);
        Assert.Equal(1, Manager.parts);
        Play.Tap(KeyCode.K);
        Assert.False(Player.IsAlive);
    }

    // Job 12: SaveGame marks a save and stores grenades, parts, level and health.
    [Fact]
    public void SaveGameStoresTheGame()
    {
        StartLevel();
        Manager.grenades = 2;
        Manager.parts = 4;
        Player.Health = 60;
        Manager.SaveGame();
        Assert.Equal(1, PlayerPrefs.GetInt("SaveData"));
        Assert.Equal(2, PlayerPrefs.GetInt("SavedGrenades"));
        Assert.Equal(4, PlayerPrefs.GetInt("SavedParts"));
        Assert.Equal("lvl1", PlayerPrefs.GetString("SavedLevel"));
        Assert.Equal(60, PlayerPrefs.GetInt("SavedHealth"));
    }

    // Job 13: on death the health sound fades out and the screen fades to the GameOver scene.
    [Fact]
    public void DeathFadesToGameOver()
    {
        StartLevel();
        Play.Tap(KeyCode.K);
        AudioSource source = Manager.lowHealthAudioSource;
        Assert.Equal(Manager.criticalHealthSound, source.clip);
        Play.Wait(0.5f);
        Assert.True(source.volume < Manager.lowHealthVolume);
        Assert.Equal("lvl1", Play.Scene);
        Play.Wait(0.6f);
        Assert.Equal("GameOver", Play.Scene);
        Assert.False(source.isPlaying);
    }

    // Job 14: counts never go below 0; damage, heal, and saving, loading and resetting health.
    [Fact]
    public void CountsAndHealthCalls()
    {
        StartLevel();
        Manager.ModifyGrenades(-5);
        Manager.ModifyParts(-1);
        Assert.Equal(0, Manager.grenades);
        Assert.Equal(0, Manager.parts);
        Manager.DamagePlayer(30, Vector2.zero);
        Manager.HealPlayer(10);
        Assert.Equal(80, Player.Health);
        Player.Health = 0;
        Manager.SaveHealth();
        Assert.Equal(80, PlayerPrefs.GetInt("SavedHealth"));
        Player.Health = 40;
        Manager.SaveHealth();
        Manager.ResetHealthForNewGame();
        Assert.Equal(-1, Play.Get<int>(Manager, "savedHealth"));
        Assert.False(PlayerPrefs.HasKey("SavedHealth"));
        PlayerPrefs.SetInt("SavedHealth", 0);
        Manager.LoadHealthFromPlayerPrefs();
        Assert.Equal(1, Play.Get<int>(Manager, "savedHealth"));
    }
}
