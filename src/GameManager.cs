/*
 * Keeps a single GameManager alive across scene loads that holds the grenade and part counts and
 * the player's health between scenes, and mirrors that state into HUD text, a health bar's
 * x-scale, a chromatic aberration intensity, a looping low-health sound and a PlayStation
 * controller light bar. A Damageable hands itself over through RegisterPlayer, which either
 * restores the remembered health or records the player's own values. Damage and heal events for
 * objects tagged Player then write health to PlayerPrefs and call UpdateUI, the one refresh point
 * for the bar, effect, light and audio. After each scene load a short delayed setup finds the
 * Canvas elements and the Volume again before refreshing. TriggerDeathSequence fades the health
 * sound while handing the scene change to ScreenFade.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake; any later copy destroys itself, so other code
    /// reaches the manager through this field.
    /// </summary>
    public static GameManager Instance;

    /// <summary>
    /// ModifyGrenades and ModifyParts keep both counts at zero or above, and SaveGame writes both
    /// to PlayerPrefs.
    /// </summary>
    public int grenades = 3;
    public int parts;

    /// <summary>
    /// Stays null until RegisterPlayer runs; most health-related methods check for null and then do
    /// nothing.
    /// </summary>
    private Damageable playerHealth;

    // Saved health across scenes
    private int savedHealth = -1;
    /// <summary>
    /// A savedHealth of -1 means nothing is remembered yet, which makes RegisterPlayer adopt the
    /// player's values instead of overwriting them.
    /// </summary>
    private int savedMaxHealth = 100;

    // UI References
    public TextMeshProUGUI grenadesText;
    public TextMeshProUGUI partsText;
    public RectTransform healthBarFill;
    /// <summary>
    /// Full-health scale of the fill. UpdateHealthBar multiplies only its x by the health fraction,
    /// so it has to be captured while the bar is still full.
    /// </summary>
    private Vector3 healthBarInitialScale;

    [Header("Health Bar Settings")]
    public int totalSegments = 14; // 7 hearts * 2 segments each
    /// <summary>
    /// With 14 segments, health 50/100 gives 7 segments and stays 0.5, while 51/100 gives 7.14 and
    /// rounds up to 8/14 ≈ 0.571. Any health above zero therefore shows at least one segment.
    /// </summary>
    public bool snapToSegments;

    [Header("Post Processing")]
    private Volume postProcessVolume;
    /// <summary>
    /// Stays null when no Volume is found or its profile has no ChromaticAberration override;
    /// UpdateChromaticAberration then does nothing.
    /// </summary>
    private ChromaticAberration chromaticAberration;
    public float minChromaticAberration = 0f;
    [Header("Chromatic Aberration Settings")]
    public float maxChromaticAberration = 1f;
    /// <summary>
    /// The damage fraction (1 minus health) runs through this curve before being mapped between the
    /// min and max intensity.
    /// </summary>
    public AnimationCurve chromaticCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    [Header("Controller Light Bar Settings")]
    public bool enableControllerLight = true;
    public Color healthFullColor = Color.black;
    public Color healthHighColor = Color.green;
    public Color healthMediumColor = Color.yellow;
    public Color healthLowColor = Color.red;
    public Color menuColor = new Color(0.1f, 0.4f, 0.1f, 1f); // Dark green for menu
    /// <summary>
    /// Compared case-insensitively by IsInMenuScene.
    /// </summary>
    public string menuSceneName = "menu"; // Name of your menu scene

    private Gamepad currentGamepad;
    /// <summary>
    /// Set by InitializeControllerLight and cleared whenever the pad changes or disconnects.
    /// </summary>
    private bool hasInitializedController = false;

    [Header("Debug Controls")]
    public bool enableDebugControls = true;

    [Header("Low Health Audio")]
    public AudioSource lowHealthAudioSource;
    public AudioClip mediumHealthSound;
    public AudioClip criticalHealthSound;
    /// <summary>
    /// The resting volume; it is restored after a death fade and whenever a scene load stops a
    /// playing health sound.
    /// </summary>
    [Range(0f, 1f)]
    public float lowHealthVolume = 0.5f;

    /// <summary>
    /// These flags record which clip was started, so UpdateLowHealthAudio, which runs on every UI
    /// refresh, doesn't restart the loop each time. StopAllHealthSounds clears both.
    /// </summary>
    private bool isPlayingMediumHealthSound = false;
    private bool isPlayingCriticalHealthSound = false;

    [Header("Death Settings")]
    public string deathSceneName = "GameOver";
    /// <summary>
    /// The fade uses unscaled time, so it keeps running when Time.timeScale is zero. A duration of
    /// zero skips the loop and drops the volume to zero at once.
    /// </summary>
    public float audioFadeOutDuration = 1f;
    /// <summary>
    /// While true, UpdateLowHealthAudio leaves the source alone and OnSceneLoaded doesn't stop it,
    /// so the death fade continues through the scene change.
    /// </summary>
    private bool isFadingOut = false;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            // Only the surviving instance is kept across loads; its serialized references to scene
            // objects are found again later by FindUIElements.
            DontDestroyOnLoad(gameObject);

            // A fill set in the Inspector is measured before a registering player can shrink it.
            if (healthBarFill != null)
                healthBarInitialScale = healthBarFill.localScale;

            // Load saved health from PlayerPrefs on first load
            LoadSavedHealth();
        }
        else
        {
            // A duplicate arriving with a new scene is removed, so the counts and saved health in
            // the first instance are the ones that persist.
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Runs once for the surviving instance. The final UpdateUI shows the starting counts, and the
    /// bar as well once a player is registered.
    /// </summary>
    private void Start()
    {
        FindPostProcessVolume();

        // Initialize controller detection
        InitializeControllerLight();

        // Setup audio source
        SetupAudioSource();

        UpdateUI();
    }

    /// <summary>
    /// Polls the gamepad every frame, then handles the debug keys through the legacy Input class
    /// when they are enabled.
    /// </summary>
    private void Update()
    {
        // Check for controller connection changes
        CheckForControllerConnection();

        if (enableDebugControls)
        {
            // Health controls
            if (Input.GetKeyDown(KeyCode.H))
            {
                // These go through the Damageable and don't call UpdateUI here; the HUD refreshes
                // when OnCharacterDamaged or OnCharacterHealed receives the matching event.
                HealPlayer(10);
                Debug.Log("Healed 10 HP");
            }

            if (Input.GetKeyDown(KeyCode.J))
            {
                DamagePlayer(10, Vector2.zero);
                Debug.Log("Took 10 damage");
            }

            if (Input.GetKeyDown(KeyCode.K))
            {
                if (playerHealth != null)
                {
                    // Damage equal to the current health, for example 37 at 37 health, aims to
                    // bring it to exactly zero.
                    DamagePlayer(playerHealth.Health, Vector2.zero);
                    Debug.Log("Player killed");
                }
            }

            if (Input.GetKeyDown(KeyCode.L))
            {
                if (playerHealth != null)
                {
                    HealPlayer(playerHealth.MaxHealth);
                    Debug.Log("Full heal");
                }
            }

            // Health set controls
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                // The number keys write Health directly, bypassing Hit, Heal and the character
                // events. UpdateUI is therefore called by hand, and the new value isn't saved to
                // PlayerPrefs. The values are absolute, so they are only percentages when
                // MaxHealth is 100.
                if (playerHealth != null)
                    playerHealth.Health = 10;
                UpdateUI();
                Debug.Log("Health set to 10");
            }

            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                if (playerHealth != null)
                    playerHealth.Health = 25;
                UpdateUI();
                Debug.Log("Health set to 25");
            }

            if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                if (playerHealth != null)
                    playerHealth.Health = 50;
                UpdateUI();
                Debug.Log("Health set to 50");
            }

            if (Input.GetKeyDown(KeyCode.Alpha4))
            {
                if (playerHealth != null)
                    playerHealth.Health = 75;
                UpdateUI();
                Debug.Log("Health set to 75");
            }

            if (Input.GetKeyDown(KeyCode.Alpha5))
            {
                if (playerHealth != null)
                    playerHealth.Health = 100;
                UpdateUI();
                Debug.Log("Health set to 100");
            }

            // God Mode toggle
            if (Input.GetKeyDown(KeyCode.G))
            {
                if (playerHealth != null)
                {
                    playerHealth.GodMode = !playerHealth.GodMode;
                    Debug.Log("God Mode: " + playerHealth.GodMode);
                }
            }

            // Grenade controls
            if (Input.GetKeyDown(KeyCode.Equals) || Input.GetKeyDown(KeyCode.KeypadPlus))
            {
                ModifyGrenades(1);
                Debug.Log("Added 1 grenade");
            }

            if (Input.GetKeyDown(KeyCode.Minus) || Input.GetKeyDown(KeyCode.KeypadMinus))
            {
                ModifyGrenades(-1);
                Debug.Log("Removed 1 grenade");
            }

            // Parts controls
            if (Input.GetKeyDown(KeyCode.P))
            {
                ModifyParts(1);
                Debug.Log("Added 1 part");
            }

            if (Input.GetKeyDown(KeyCode.O))
            {
                ModifyParts(-1);
                Debug.Log("Removed 1 part");
            }
        }
    }

    /// <summary>
    /// Repaints the light bar every frame after all Update-time changes, but only for DualShock or
    /// DualSense pads; UpdateControllerLight also returns early when the light is disabled.
    /// </summary>
    private void LateUpdate()
    {
        // Update controller light after all health changes are processed
        if (currentGamepad != null && playerHealth != null)
        {
            if (currentGamepad is DualShockGamepad || currentGamepad is DualSenseGamepadHID)
            {
                UpdateControllerLight();
            }
        }
    }

    /// <summary>
    /// Subscriptions are paired with OnDisable, so a destroyed duplicate leaves no handlers behind
    /// on the scene or character events.
    /// </summary>
    private void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;

        CharacterEvents.characterDamaged += OnCharacterDamaged;
        CharacterEvents.characterHealed += OnCharacterHealed;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;

        CharacterEvents.characterDamaged -= OnCharacterDamaged;
        CharacterEvents.characterHealed -= OnCharacterHealed;
    }

    private void OnApplicationQuit()
    {
        // Reset controller to default color when game closes
        ResetControllerLight();
    }

    /// <summary>
    /// A playing health sound is cut on every load except during a death fade, which has to
    /// continue into the next scene.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Stop death sounds when a new scene loads
        if (lowHealthAudioSource != null && lowHealthAudioSource.isPlaying && !isFadingOut)
        {
            StopAllHealthSounds();
            lowHealthAudioSource.volume = lowHealthVolume; // Reset volume
        }

        // Scene objects are looked up after a short delay rather than inside the load callback.
        StartCoroutine(DelayedSceneSetup());
    }

    private System.Collections.IEnumerator DelayedSceneSetup()
    {
        // The wait is in scaled time. After it, the Canvas and Volume of the new scene are
        // searched and the UI is refreshed.
        yield return new WaitForSeconds(0.1f);
        FindUIElements();
        FindPostProcessVolume();
        UpdateUI();
    }

    /// <summary>
    /// The created source is a child of this object, so it survives scene loads with the manager.
    /// It loops, so a clip repeats until StopAllHealthSounds runs.
    /// </summary>
    private void SetupAudioSource()
    {
        // Create audio source if not assigned
        if (lowHealthAudioSource == null)
        {
            GameObject audioObj = new GameObject("LowHealthAudio");
            audioObj.transform.SetParent(transform);
            lowHealthAudioSource = audioObj.AddComponent<AudioSource>();
            lowHealthAudioSource.loop = true;
            lowHealthAudioSource.playOnAwake = false;
            lowHealthAudioSource.volume = lowHealthVolume;
        }
    }

    /// <summary>
    /// Health is split into three bands. At 25/100 (0.25) the critical clip plays, 26 to 50 plays
    /// the medium clip, and 51 or more stops both. Moving between bands calls StopAllHealthSounds
    /// first, which clears the other band's flag so the new clip can start.
    /// </summary>
    private void UpdateLowHealthAudio()
    {
        // Don't play sounds if player is dead or no audio source
        if (playerHealth == null || lowHealthAudioSource == null)
        {
            StopAllHealthSounds();
            return;
        }

        // Don't interfere with death transition audio fade
        if (isFadingOut)
        {
            return;
        }

        // Don't play health sounds in menu or end scene
        if (IsInMenuScene())
        {
            StopAllHealthSounds();
            return;
        }

        float healthPercent = Mathf.Clamp01((float)playerHealth.Health / playerHealth.MaxHealth);

        if (healthPercent <= 0.25f)
        {
            // Critical health (last heart) - play critical health sound
            if (!isPlayingCriticalHealthSound && criticalHealthSound != null)
            {
                StopAllHealthSounds();
                lowHealthAudioSource.clip = criticalHealthSound;
                lowHealthAudioSource.volume = lowHealthVolume; // Ensure volume is set
                lowHealthAudioSource.Play();
                isPlayingCriticalHealthSound = true;
                Debug.Log("Playing critical health sound");
            }
        }
        else if (healthPercent > 0.25f && healthPercent <= 0.5f)
        {
            // Medium health (2nd-4th hearts) - play medium health sound
            if (!isPlayingMediumHealthSound && mediumHealthSound != null)
            {
                StopAllHealthSounds();
                lowHealthAudioSource.clip = mediumHealthSound;
                lowHealthAudioSource.volume = lowHealthVolume; // Ensure volume is set
                lowHealthAudioSource.Play();
                isPlayingMediumHealthSound = true;
                Debug.Log("Playing medium health sound");
            }
        }
        else
        {
            // Good health (5th heart or more) - stop all health sounds
            StopAllHealthSounds();
        }
    }

    /// <summary>
    /// The flags are cleared even when nothing was playing, so the next UpdateLowHealthAudio call
    /// is free to start a clip.
    /// </summary>
    private void StopAllHealthSounds()
    {
        if (lowHealthAudioSource != null && lowHealthAudioSource.isPlaying)
        {
            lowHealthAudioSource.Stop();
        }
        isPlayingMediumHealthSound = false;
        isPlayingCriticalHealthSound = false;
    }

    /// <summary>
    /// Lowers the volume from its current value to zero over audioFadeOutDuration. With a start of
    /// 0.5 and a duration of 1, the volume is 0.3 after 0.4 s. Lerp clamps t, so the last step
    /// can't go below zero. The volume is restored afterwards so the next Play isn't silent.
    /// </summary>
    private System.Collections.IEnumerator FadeOutHealthSounds()
    {
        if (lowHealthAudioSource == null || !lowHealthAudioSource.isPlaying)
        {
            yield break;
        }

        isFadingOut = true;
        float startVolume = lowHealthAudioSource.volume;
        float elapsed = 0f;

        while (elapsed < audioFadeOutDuration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = elapsed / audioFadeOutDuration;
            lowHealthAudioSource.volume = Mathf.Lerp(startVolume, 0f, t);
            yield return null;
        }

        lowHealthAudioSource.volume = 0f;
        StopAllHealthSounds();

        // Reset volume for next use
        lowHealthAudioSource.volume = lowHealthVolume;
        isFadingOut = false;
    }

    /// <summary>
    /// Gamepad.current moves to whichever pad was last used or connected, so switching between two
    /// connected pads also counts as a change and repaints the new one.
    /// </summary>
    private void CheckForControllerConnection()
    {
        Gamepad newGamepad = Gamepad.current;

        // Check if controller changed
        if (newGamepad != null && newGamepad != currentGamepad)
        {
            currentGamepad = newGamepad;
            hasInitializedController = false;
            Debug.Log($"Controller detected: {currentGamepad.GetType().Name} - reinitializing lights");

            // Initialize the new controller
            StartCoroutine(DelayedControllerInit());
        }
        else if (newGamepad == null && currentGamepad != null)
        {
            Debug.Log("Controller disconnected");
            currentGamepad = null;
            hasInitializedController = false;
        }
    }

    /// <summary>
    /// Waits one frame before touching the new pad's light bar.
    /// </summary>
    private System.Collections.IEnumerator DelayedControllerInit()
    {
        // Wait a frame for controller to properly connect
        yield return null;
        InitializeControllerLight();
    }

    /// <summary>
    /// Public so other code can trigger it. It falls back to Gamepad.current and marks any pad as
    /// initialized, but only DualShock and DualSense pads get a color from UpdateControllerLight.
    /// </summary>
    public void InitializeControllerLight()
    {
        if (!enableControllerLight) return;

        // Check for connected gamepad
        if (currentGamepad == null)
        {
            currentGamepad = Gamepad.current;
        }

        if (currentGamepad == null)
        {
            Debug.Log("No controller found for light initialization");
            return;
        }

        // Check if it's a PlayStation controller that supports light bar
        if (currentGamepad is DualShockGamepad)
        {
            Debug.Log("Initializing DualShock controller light");
        }
        else if (currentGamepad is DualSenseGamepadHID)
        {
            Debug.Log("Initializing DualSense controller light");
        }
        else
        {
            Debug.Log($"Controller type: {currentGamepad.GetType().Name} (light bar may not be supported)");
        }

        hasInitializedController = true;
        UpdateControllerLight();
    }

    /// <summary>
    /// Takes the first Volume that FindObjectsOfType returns. Reading profile rather than
    /// sharedProfile gives that Volume its own profile instance, so intensity changes don't write
    /// into the shared asset.
    /// </summary>
    private void FindPostProcessVolume()
    {
        Volume[] volumes = FindObjectsOfType<Volume>();
        if (volumes.Length > 0)
        {
            postProcessVolume = volumes[0];
            if (postProcessVolume != null &&
                postProcessVolume.profile.TryGet<ChromaticAberration>(out ChromaticAberration ca))
            {
                chromaticAberration = ca;
                Debug.Log("Found and connected to Global Volume");
            }
        }
        else
        {
            Debug.LogWarning("No Volume found in scene");
        }
    }

    /// <summary>
    /// Because the manager survives scene loads, a player spawning at 100 in a new scene is set
    /// back to, for example, the 40/100 remembered from the previous one. MaxHealth is assigned
    /// before Health so the restored value is set against the saved maximum.
    /// </summary>
    public void RegisterPlayer(Damageable damageable)
    {
        playerHealth = damageable;
        Debug.Log($"RegisterPlayer called. Current player health: {damageable.Health}, savedHealth: {savedHealth}");

        // Restore saved health if it exists
        if (savedHealth >= 0)
        {
            playerHealth.MaxHealth = savedMaxHealth;
            playerHealth.Health = savedHealth;
            Debug.Log($"✓ Restored player health to {savedHealth}/{savedMaxHealth}");
        }
        else
        {
            // First time - save current health (should be 100/100)
            savedHealth = playerHealth.Health;
            savedMaxHealth = playerHealth.MaxHealth;
            playerHealth.Health = savedHealth; // Explicitly set it again
            Debug.Log($"✓ Initialized saved health to {savedHealth}/{savedMaxHealth}");
        }

        UpdateUI();
    }

    /// <summary>
    /// Runs only when the SaveData flag written by SaveGame exists. Missing keys default to 100,
    /// and the clamp keeps a loaded value at 1 or above, so a stored 0 with a max of 100 becomes 1.
    /// </summary>
    private void LoadSavedHealth()
    {
        if (PlayerPrefs.HasKey("SaveData"))
        {
            savedHealth = PlayerPrefs.GetInt("SavedHealth", 100);
            savedMaxHealth = PlayerPrefs.GetInt("SavedMaxHealth", 100);

            // Clamp health to valid range
            savedHealth = Mathf.Clamp(savedHealth, 1, savedMaxHealth);

            Debug.Log($"Loaded saved health from PlayerPrefs: {savedHealth}/{savedMaxHealth}");
        }
    }

    /// <summary>
    /// Checks for the SavedHealth key instead of SaveData. SaveHealth writes that key on every
    /// damage or heal, even when SaveGame has never run.
    /// </summary>
    public void LoadHealthFromPlayerPrefs()
    {
        // Called by main menu Load button
        if (PlayerPrefs.HasKey("SavedHealth"))
        {
            savedHealth = PlayerPrefs.GetInt("SavedHealth", 100);
            savedMaxHealth = PlayerPrefs.GetInt("SavedMaxHealth", 100);

            // Clamp health to valid range
            savedHealth = Mathf.Clamp(savedHealth, 1, savedMaxHealth);

            Debug.Log($"Manually loaded health from PlayerPrefs: {savedHealth}/{savedMaxHealth}");
        }
    }

    /// <summary>
    /// Does nothing for a dead or missing player. Otherwise the value is clamped to 1..MaxHealth
    /// and written to PlayerPrefs at once, so health survives a restart without a full SaveGame.
    /// </summary>
    public void SaveHealth()
    {
        if (playerHealth != null && playerHealth.IsAlive)
        {
            savedHealth = playerHealth.Health;
            savedMaxHealth = playerHealth.MaxHealth;

            // Validate health before saving (prevent saving 0 or negative health)
            savedHealth = Mathf.Clamp(savedHealth, 1, savedMaxHealth);

            // Immediately save to PlayerPrefs for persistence across builds
            PlayerPrefs.SetInt("SavedHealth", savedHealth);
            PlayerPrefs.SetInt("SavedMaxHealth", savedMaxHealth);
            PlayerPrefs.Save();
            Debug.Log($"Health saved: {savedHealth}/{savedMaxHealth}");
        }
        else if (playerHealth != null && !playerHealth.IsAlive)
        {
            Debug.Log("Player is dead - not saving health");
        }
    }

    /// <summary>
    /// Returning to -1 makes the next RegisterPlayer adopt the player's starting values. The
    /// SaveData flag, grenades and parts are left untouched.
    /// </summary>
    public void ResetHealthForNewGame()
    {
        savedHealth = -1;
        savedMaxHealth = 100;

        // Delete from PlayerPrefs
        PlayerPrefs.DeleteKey("SavedHealth");
        PlayerPrefs.DeleteKey("SavedMaxHealth");

        Debug.Log("Health reset for new game");
    }

    /// <summary>
    /// Paths are relative to a root object named Canvas. The two text fields are reassigned even
    /// when their objects are missing, which makes them null, while an existing health fill is kept
    /// when no new one is found.
    /// </summary>
    private void FindUIElements()
    {
        GameObject canvas = GameObject.Find("Canvas");
        if (canvas != null)
        {
            grenadesText = canvas.transform.Find("GrenadesText")?.GetComponent<TextMeshProUGUI>();
            partsText = canvas.transform.Find("PartsText")?.GetComponent<TextMeshProUGUI>();

            Transform healthFill = canvas.transform.Find("HealthBarContainer/FillImage");
            // The fill already held, for example from the Inspector, was measured before.
            if (healthFill != null && healthFill != healthBarFill)
            {
                healthBarFill = healthFill.GetComponent<RectTransform>();
                if (healthBarFill != null)
                {
                    healthBarInitialScale = healthBarFill.localScale;
                }
            }
        }
    }

    /// <summary>
    /// Reacts to any object tagged Player, not only the registered Damageable. Health is saved only
    /// while the player is alive, so a killing blow leaves the last living value stored.
    /// </summary>
    private void OnCharacterDamaged(GameObject character, int damage)
    {
        if (character.CompareTag("Player"))
        {
            // Save health immediately after damage
            if (playerHealth != null && playerHealth.IsAlive)
            {
                SaveHealth();
            }

            UpdateUI();
            // UpdateControllerLight() is now called in UpdateUI()
        }
    }

    /// <summary>
    /// SaveHealth checks for a living player itself, so no alive check is needed here.
    /// </summary>
    private void OnCharacterHealed(GameObject character, int healAmount)
    {
        if (character.CompareTag("Player"))
        {
            // Save health immediately after healing
            SaveHealth();

            UpdateUI();
            // UpdateControllerLight() is now called in UpdateUI()
        }
    }

    /// <summary>
    /// Every health or count change ends here. The bar, the controller light and the low-health
    /// audio are refreshed in that order from the same health values.
    /// </summary>
    public void UpdateUI()
    {
        if (grenadesText != null)
            grenadesText.text = grenades.ToString();

        if (partsText != null)
            partsText.text = parts.ToString();

        UpdateHealthBar();
        UpdateControllerLight();
        UpdateLowHealthAudio();
    }

    /// <summary>
    /// At 30/100 the fill's x becomes 0.3 times its full-health x, while y and z keep their initial
    /// values. The chromatic aberration uses the same, possibly snapped, fraction and is skipped
    /// while either the player or the fill is missing.
    /// </summary>
    private void UpdateHealthBar()
    {
        if (playerHealth != null && healthBarFill != null)
        {
            float healthPercent = Mathf.Clamp01((float)playerHealth.Health / playerHealth.MaxHealth);

            if (snapToSegments)
            {
                healthPercent = Mathf.CeilToInt(healthPercent * totalSegments) / (float)totalSegments;
            }

            Vector3 newScale = healthBarInitialScale;
            newScale.x = healthBarInitialScale.x * healthPercent;
            healthBarFill.localScale = newScale;

            UpdateChromaticAberration(healthPercent);
        }
    }

    /// <summary>
    /// With the default 0-to-1 EaseInOut curve and 0..1 intensity, 25% health gives a damage
    /// fraction of 0.75, a curve value of about 0.84 and an intensity of about 0.84.
    /// </summary>
    private void UpdateChromaticAberration(float healthPercent)
    {
        if (chromaticAberration != null)
        {
            float damagePercent = 1f - healthPercent;
            float curvedIntensity = chromaticCurve.Evaluate(damagePercent);
            float targetIntensity = Mathf.Lerp(minChromaticAberration, maxChromaticAberration, curvedIntensity);
            chromaticAberration.intensity.value = targetIntensity;
        }
    }

    /// <summary>
    /// The name "end" is matched in addition to the configurable menu scene; both comparisons
    /// ignore case.
    /// </summary>
    private bool IsInMenuScene()
    {
        string currentSceneName = SceneManager.GetActiveScene().name.ToLower();
        // Check if it's the menu scene or any other scene where player shouldn't exist
        return currentSceneName == menuSceneName.ToLower() || currentSceneName == "end";
    }

    /// <summary>
    /// Each band blends toward the next color up. At 80% health, t = (0.8 − 0.66) / 0.34 ≈ 0.41
    /// between high and full; at 50%, t ≈ 0.52 between medium and high; at 20%, t ≈ 0.61 between
    /// low and medium. Exactly 0.66 falls in the medium band with t = 1, so the color is continuous
    /// at each border.
    /// </summary>
    private void UpdateControllerLight()
    {
        if (!enableControllerLight) return;

        // Check if controller exists
        if (currentGamepad == null)
        {
            return; // No controller connected, skip silently
        }

        Color targetColor;

        // Check if we're in the menu scene
        if (IsInMenuScene())
        {
            targetColor = menuColor;
        }
        else if (playerHealth != null)
        {
            // Gameplay scene - show health-based colors
            float healthPercent = Mathf.Clamp01((float)playerHealth.Health / playerHealth.MaxHealth);

            // Interpolate between colors based on health
            if (healthPercent > 0.66f)
            {
                // High health: transition from high to full
                float t = (healthPercent - 0.66f) / 0.34f;
                targetColor = Color.Lerp(healthHighColor, healthFullColor, t);
            }
            else if (healthPercent > 0.33f)
            {
                // Medium health: transition from medium to high
                float t = (healthPercent - 0.33f) / 0.33f;
                targetColor = Color.Lerp(healthMediumColor, healthHighColor, t);
            }
            else
            {
                // Low health: transition from low to medium
                float t = healthPercent / 0.33f;
                targetColor = Color.Lerp(healthLowColor, healthMediumColor, t);
            }
        }
        else
        {
            // No player health yet - default to full health color
            targetColor = healthFullColor;
        }

        // Apply color to controller
        if (currentGamepad is DualShockGamepad dualShock)
        {
            dualShock.SetLightBarColor(targetColor);
        }
        else if (currentGamepad is DualSenseGamepadHID dualSense)
        {
            dualSense.SetLightBarColor(targetColor);
        }
    }

    /// <summary>
    /// Called on application quit. It falls back to Gamepad.current, and only PlayStation pads are
    /// recolored.
    /// </summary>
    public void ResetControllerLight()
    {
        // Check if controller exists before resetting
        if (currentGamepad == null)
        {
            currentGamepad = Gamepad.current;
        }

        if (currentGamepad == null)
        {
            return; // No controller connected
        }

        // Reset to PlayStation default blue
        Color defaultBlue = Color.blue;

        if (currentGamepad is DualShockGamepad dualShock)
        {
            dualShock.SetLightBarColor(defaultBlue);
        }
        else if (currentGamepad is DualSenseGamepadHID dualSense)
        {
            dualSense.SetLightBarColor(defaultBlue);
        }

        Debug.Log("Controller light reset to PlayStation default blue");
    }

    /// <summary>
    /// Clamped after adding, so 0 plus −1 gives 0, not −1.
    /// </summary>
    public void ModifyGrenades(int amount)
    {
        grenades += amount;
        grenades = Mathf.Max(0, grenades);
        UpdateUI();
    }

    public void ModifyParts(int amount)
    {
        parts += amount;
        parts = Mathf.Max(0, parts);
        UpdateUI();
    }

    /// <summary>
    /// No UI refresh happens here; it comes from the character events handled above.
    /// </summary>
    public void DamagePlayer(int damage, Vector2 knockback)
    {
        if (playerHealth != null)
        {
            playerHealth.Hit(damage, knockback);
        }
    }

    public void HealPlayer(int healAmount)
    {
        if (playerHealth != null)
        {
            playerHealth.Heal(healAmount);
        }
    }

    /// <summary>
    /// The SaveData flag is what LoadSavedHealth checks on the next launch. Grenades, parts and the
    /// level name are written even when SaveHealth skips a dead player.
    /// </summary>
    public void SaveGame()
    {
        PlayerPrefs.SetInt("SaveData", 1);
        PlayerPrefs.SetInt("SavedGrenades", grenades);
        PlayerPrefs.SetInt("SavedParts", parts);
        PlayerPrefs.SetString("SavedLevel", SceneManager.GetActiveScene().name);

        SaveHealth();

        PlayerPrefs.Save();
        Debug.Log($"Game saved! Scene: {SceneManager.GetActiveScene().name}, Grenades: {grenades}, Parts: {parts}");
    }

    /// <summary>
    /// If no health sound is playing, the critical clip is started so there is something to fade.
    /// StartCoroutine runs FadeOutHealthSounds up to its first yield immediately, so isFadingOut is
    /// already true before ScreenFade starts the transition. Without a critical clip, no fade
    /// happens.
    /// </summary>
    public void TriggerDeathSequence()
    {
        // Start fading out sounds with custom duration
        if (lowHealthAudioSource != null && criticalHealthSound != null)
        {
            // If playing health sound, continue it for fade effect
            if (!lowHealthAudioSource.isPlaying)
            {
                lowHealthAudioSource.clip = criticalHealthSound;
                lowHealthAudioSource.volume = lowHealthVolume; // Start at current volume
                lowHealthAudioSource.Play();
                isPlayingCriticalHealthSound = true;
                Debug.Log("Started critical health sound for death sequence");
            }
            StartCoroutine(FadeOutHealthSounds());
        }

        // Trigger screen fade
        if (ScreenFade.Instance != null)
        {
            ScreenFade.Instance.TriggerDeathTransition(deathSceneName);
        }
    }
}
