// The game's scenes, built in code with the values their Inspector would hold, in the engine's place.
// Clips, sprites and art are blank named placeholders.
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Cinemachine;
using TMPro;

public static class Scenes
{
    public const int PlayerLayer = 8;
    public const int EnemyLayer = 9;
    public const int GroundLayer = 10;
    // The hunter's attack zone touches only the player, as the project's collision matrix sets it.
    public const int AttackZoneLayer = 11;

    /// <summary>Registers the scenes in build order.</summary>
    public static void Register()
    {
        EngineHost.RegisterScene("menu", Menu);
        foreach (string level in new[] { "lvl1", "lvl2", "lvl3", "lvl4" })
        {
            EngineHost.RegisterScene(level, Level);
        }
        EngineHost.RegisterScene("GameOver", GameOver);
        EngineHost.RegisterScene("end", End);
    }

    public static GameObject Child(string name, Transform parent, float x = 0f, float y = 0f, params Type[] types)
    {
        GameObject go = new GameObject(name, types);
        go.transform.SetParent(parent);
        go.transform.localPosition = new Vector3(x, y, 0f);
        return go;
    }

    private static BoxCollider2D Box(string name, Transform parent, float x, float y, float width, float height, int layer)
    {
        GameObject go = Child(name, parent, x, y);
        go.layer = layer;
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(width, height);
        return box;
    }

    private static Button UIButton(string name, Transform parent)
    {
        return Child(name, parent, 0f, 0f, typeof(RectTransform)).AddComponent<Button>();
    }

    private static Image UIImage(string name, Transform parent, float alpha)
    {
        Image image = Child(name, parent, 0f, 0f, typeof(RectTransform)).AddComponent<Image>();
        image.color = new Color(0f, 0f, 0f, alpha);
        return image;
    }

    private static AudioSource Music(string clip)
    {
        AudioSource music = new GameObject(clip).AddComponent<AudioSource>();
        music.clip = new AudioClip(clip);
        music.loop = true;
        return music;
    }

    // The singletons each scene holds; copies destroy themselves when one already lives.
    private static void Managers(bool inMenu)
    {
        GameManager gameManager = new GameObject("GameManager").AddComponent<GameManager>();
        gameManager.menuSceneName = "menu";
        gameManager.deathSceneName = "GameOver";
        gameManager.mediumHealthSound = new AudioClip("MediumHealthLoop");
        gameManager.criticalHealthSound = new AudioClip("CriticalHealthLoop");

        AmbianceManager ambiance = new GameObject("AmbianceManager", typeof(AudioSource)).AddComponent<AmbianceManager>();
        EngineHost.Set(ambiance, "levels1To3Track", new AudioClip("Levels1To3Theme"));
        EngineHost.Set(ambiance, "level4Track", new AudioClip("Level4Theme"));

        if (inMenu)
        {
            new GameObject("EscapeManager").AddComponent<EscapeManager>();
        }
        new GameObject("FrameRateManager").AddComponent<FrameRateManager>();

        GameObject fade = new GameObject("ScreenFade");
        EngineHost.Set(fade.AddComponent<ScreenFade>(), "fadeImage", UIImage("FadeImage", fade.transform, 0f));
    }

    public static void Menu()
    {
        Managers(true);
        Transform canvas = new GameObject("Canvas", typeof(RectTransform)).transform;
        GameObject mainPanel = Child("MainMenuPanel", canvas, 0f, 0f, typeof(RectTransform));
        MainMenuController menu = new GameObject("MainMenu").AddComponent<MainMenuController>();
        EngineHost.Set(menu, "continueButton", UIButton("ContinueButton", mainPanel.transform));
        EngineHost.Set(menu, "newGameButton", UIButton("NewGameButton", mainPanel.transform));
        EngineHost.Set(menu, "exitButton", UIButton("ExitButton", mainPanel.transform));
        EngineHost.Set(menu, "mainMenuPanel", mainPanel);
        EngineHost.Set(menu, "keybindsPanel", Child("KeybindsPanel", canvas, 0f, 0f, typeof(RectTransform)));
        EngineHost.Set(menu, "introPanel", Child("IntroPanel", canvas, 0f, 0f, typeof(RectTransform)));
        EngineHost.Set(menu, "hideContinue", Child("HideContinue", mainPanel.transform, 0f, 0f, typeof(RectTransform)));
        EngineHost.Set(menu, "fadeImage", UIImage("FadeImage", canvas, 0f));
        EngineHost.Set(menu, "backgroundMusic", Music("MenuTheme"));
        EngineHost.Set(menu, "gameSceneName", "lvl1");
    }

    public static void Level()
    {
        Managers(false);
        EngineHost.NameLayer(PlayerLayer, "Player");
        EngineHost.NameLayer(EnemyLayer, "Enemy");
        EngineHost.NameLayer(GroundLayer, "Ground");
        EngineHost.NameLayer(AttackZoneLayer, "EnemyAttackZone");
        for (int layer = 0; layer < 32; layer++)
        {
            Physics2D.IgnoreLayerCollision(AttackZoneLayer, layer, layer != PlayerLayer);
        }
        LayerMask ground = LayerMask.GetMask("Ground");

        // A floor from -20 to 20 with its top at 0, walls at its ends, a ledge with its top at 4.
        Transform level = new GameObject("Level").transform;
        Box("Floor", level, 0f, -0.5f, 40f, 1f, GroundLayer);
        Box("WallLeft", level, -20.5f, 5f, 1f, 12f, GroundLayer);
        Box("WallRight", level, 20.5f, 5f, 1f, 12f, GroundLayer);
        Box("Ledge", level, -6f, 3.75f, 8f, 0.5f, GroundLayer);

        GameObject player = new GameObject("Player", typeof(Rigidbody2D));
        player.tag = "Player";
        player.layer = PlayerLayer;
        player.transform.position = new Vector3(-6f, 4f, 0f);
        BoxCollider2D playerBox = player.AddComponent<BoxCollider2D>();
        playerBox.size = new Vector2(1f, 2f);
        playerBox.offset = new Vector2(0f, 1f);
        player.AddComponent<Damageable>();
        EngineHost.Set(player.AddComponent<TouchingDirections>(), "groundLayer", ground);
        player.AddComponent<Animator>().SetBool(AnimationStrings.canMove, true);
        player.AddComponent<PlayerController>();
        GrenadeController grenades = player.AddComponent<GrenadeController>();
        grenades.throwPoint = Child("ThrowPoint", player.transform, 0.5f, 1.5f).transform;
        grenades.grenadePrefab = GrenadePrefab();
        GameObject machete = Child("Machete", player.transform, 0.6f, 1f, typeof(TrailRenderer));
        machete.AddComponent<MacheteTrail>();

        GameObject hunter = new GameObject("LizardHunter", typeof(Rigidbody2D));
        hunter.layer = EnemyLayer;
        hunter.transform.position = new Vector3(14f, 0f, 0f);
        CapsuleCollider2D capsule = hunter.AddComponent<CapsuleCollider2D>();
        capsule.size = new Vector2(1f, 2f);
        capsule.offset = new Vector2(0f, 1f);
        hunter.AddComponent<SpriteRenderer>();
        Damageable hunterHealth = hunter.AddComponent<Damageable>();
        EngineHost.Set(hunter.AddComponent<TouchingDirections>(), "groundLayer", ground);
        hunter.AddComponent<Animator>().SetBool(AnimationStrings.canMove, true);
        EnemyLizardHunter hunterScript = hunter.AddComponent<EnemyLizardHunter>();
        // Awake turns the serialized direction round, and the first physics step turns it back.
        EngineHost.Set(hunterScript, "_walkDirection", EnemyLizardHunter.WalkableDirection.Left);
        hunterHealth.damageableHit.AddListener(hunterScript.OnHit);
        hunterScript.attackZone = Zone("AttackZone", hunter.transform, 1.2f, 1f, 1.4f, 1.8f, AttackZoneLayer);
        hunterScript.cliffDetectionZone = Zone("CliffDetectionZone", hunter.transform, 0.8f, -0.1f, 0.3f, 0.3f, 0);
        hunterScript.huntingZone = Zone("HuntingZone", hunter.transform, 0f, 1f, 10f, 4f, 0);
        hunterScript.groundLayer = ground;

        Transform canvas = new GameObject("Canvas", typeof(RectTransform)).transform;
        Child("GrenadesText", canvas, 0f, 0f, typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
        Child("PartsText", canvas, 0f, 0f, typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
        GameObject bar = Child("HealthBarContainer", canvas, 0f, 0f, typeof(RectTransform));
        Child("FillImage", bar.transform, 0f, 0f, typeof(RectTransform)).AddComponent<Image>();

        new GameObject("GlobalVolume").AddComponent<Volume>().profile.Add<ChromaticAberration>();
    }

    private static DetectionZone Zone(string name, Transform hunter, float x, float y, float width, float height, int layer)
    {
        BoxCollider2D box = Box(name, hunter, x, y, width, height, layer);
        box.isTrigger = true;
        return box.gameObject.AddComponent<DetectionZone>();
    }

    private static GameObject GrenadePrefab()
    {
        GameObject grenade = new GameObject("Grenade", typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(SpriteRenderer));
        grenade.GetComponent<CircleCollider2D>().radius = 0.25f;
        Grenade script = grenade.AddComponent<Grenade>();
        script.damageableLayers = LayerMask.GetMask("Enemy");
        script.explosionSound = new AudioClip("Explosion");
        script.collisionSound = new AudioClip("GrenadeBounce");
        GameObject effect = new GameObject("ExplosionEffect", typeof(ParticleSystem));
        EngineHost.MakePrefab(effect);
        script.explosionEffectPrefab = effect;
        grenade.AddComponent<GrenadeVisualFeedback>();
        grenade.AddComponent<CinemachineImpulseSource>();
        EngineHost.MakePrefab(grenade);
        return grenade;
    }

    public static void GameOver()
    {
        Transform canvas = new GameObject("Canvas", typeof(RectTransform)).transform;
        DeathScreenController death = new GameObject("DeathScreen").AddComponent<DeathScreenController>();
        death.restartButton = UIButton("RestartButton", canvas);
        death.exitButton = UIButton("ExitButton", canvas);
        death.firstLevelSceneName = "lvl1";
    }

    public static void End()
    {
        Transform canvas = new GameObject("Canvas", typeof(RectTransform)).transform;
        EndScreenController end = new GameObject("EndScreen").AddComponent<EndScreenController>();
        EngineHost.Set(end, "badText", Child("BadEndingText", canvas, 0f, 0f, typeof(RectTransform)).AddComponent<TextMeshProUGUI>().gameObject);
        EngineHost.Set(end, "goodText", Child("GoodEndingText", canvas, 0f, 0f, typeof(RectTransform)).AddComponent<TextMeshProUGUI>().gameObject);
        EngineHost.Set(end, "slideshowImage", UIImage("Slideshow", canvas, 1f));
        EngineHost.Set(end, "badEndingSlides", new[] { new Sprite("BadSlide1"), new Sprite("BadSlide2") });
        EngineHost.Set(end, "goodEndingSlides", new[] { new Sprite("GoodSlide1"), new Sprite("GoodSlide2") });
        EngineHost.Set(end, "fadeImage", UIImage("FadeImage", canvas, 0f));
        EngineHost.Set(end, "backgroundMusic", Music("EndTheme"));
        EngineHost.Set(end, "menuSceneName", "menu");
    }
}
