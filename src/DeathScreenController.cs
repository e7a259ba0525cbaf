using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using System.Collections;
using System.Collections.Generic;

public class DeathScreenController : MonoBehaviour
{
    [Header("Scene Settings")]
    [Tooltip("Name of the first level scene to load when starting new game")]
    public string firstLevelSceneName = "Level1";
    
    [Header("Button References")]
    public Button restartButton;
    public Button exitButton;
    
    [Header("Controller Navigation")]
    [SerializeField] private float navigationCooldown = 0.2f;

    [Header("Async Music Fade (no AmbianceManager)")]
    [Tooltip("Fade duration for looping AudioSources (music) when restarting.")]
    [SerializeField] private float restartMusicFadeOutDuration = 0.75f;

    // Menu navigation variables
    private int currentButtonIndex = 0;
    private Button[] menuButtons;
    private float lastNavigationTime = 0f;
    private bool isUsingController = false;
    private bool isBusy = false; // Prevents button spam

    void Start()
    {
        // Set up button listeners
        if (restartButton != null)
            restartButton.onClick.AddListener(OnRestartClicked);
        else
            Debug.LogWarning("Restart button not assigned in DeathScreenManager!");

        if (exitButton != null)
            exitButton.onClick.AddListener(OnExitClicked);
        else
            Debug.LogWarning("Exit button not assigned in DeathScreenManager!");

        // Initialize button navigation
        menuButtons = new Button[] { restartButton, exitButton };

        // Cursor and time config
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
        // Time.timeScale is zero while this screen is up, so all timing here has to use unscaled
        // time; every exit path sets it back to 1.
        Time.timeScale = 0f;

        // Init navigation
        currentButtonIndex = 0;
        // Starting one cooldown in the past makes the first navigation input act at once instead
        // of waiting out navigationCooldown.
        lastNavigationTime = -navigationCooldown;
    }

    void Update()
    {
        if (isBusy) return;

        // Check for mouse movement to switch back to mouse mode
        if (Input.GetAxis("Mouse X") != 0 || Input.GetAxis("Mouse Y") != 0)
        {
            isUsingController = false;
        }

        HandleControllerNavigation();
    }

    private void HandleControllerNavigation()
    {
        // --- INPUT POLLING (Legacy + New) ---
        var gamepad = Gamepad.current;
        
        // Axes
        float horizontalInput = Input.GetAxis("Horizontal");

        // D-Pad (Legacy sometimes maps to axis, but New Input is safer)
        bool dPadLeftInput = false;
        bool dPadRightInput = false;

        if (gamepad != null)
        {
            dPadLeftInput = gamepad.dpad.left.wasPressedThisFrame;
            dPadRightInput = gamepad.dpad.right.wasPressedThisFrame;
             // Combine with left stick check
            if (Mathf.Abs(gamepad.leftStick.ReadValue().x) > 0.5f)
                horizontalInput = gamepad.leftStick.ReadValue().x;
        }

        // Keyboard Supplement
        bool arrowLeft = Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A);
        bool arrowRight = Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D);

        // --- NAVIGATION FLAGS ---
        bool cooldownPassed = (Time.unscaledTime - lastNavigationTime) >= navigationCooldown;
        
        // Detect ANY input that could be navigation
        bool anyNavigationInput = (horizontalInput > 0.5f || horizontalInput < -0.5f) || 
                                  dPadLeftInput || dPadRightInput || 
                                  arrowLeft || arrowRight;

        // --- INPUT MODE SWITCH ---
        if (anyNavigationInput && !isUsingController)
        {
            isUsingController = true;
            SetCurrentButton(currentButtonIndex);
            // Restarting the cooldown here means a held stick or key waits navigationCooldown
            // before its first real step.
            lastNavigationTime = Time.unscaledTime; // Force immediate cooldown start
            // The first navigation input only enters controller mode and warps the cursor onto the
            // current button, so the selection does not move on that same frame.
            return; // Don't process nav on the switch frame to avoid double-scroll
        }

        // --- NAVIGATION ACTION ---
        // Left
        if ((horizontalInput < -0.5f || dPadLeftInput || arrowLeft) && cooldownPassed)
        {
            NavigateLeft();
            lastNavigationTime = Time.unscaledTime;
        }
        // Right
        else if ((horizontalInput > 0.5f || dPadRightInput || arrowRight) && cooldownPassed)
        {
            NavigateRight();
            lastNavigationTime = Time.unscaledTime;
        }
        
        // --- CONFIRM ACTION ---
        bool confirmInput = false;
        if (gamepad != null) confirmInput = gamepad.buttonSouth.wasPressedThisFrame;
        if (gamepad == null)
        {
            // Legacy joystick button 1 is read only when the Input System reports no gamepad. On
            // pads that it does report, such as an Xbox pad, button 1 is the east (back) button.
            confirmInput = Input.GetKeyDown(KeyCode.JoystickButton1) || Input.GetKeyDown(KeyCode.Joystick1Button1);
        }

        // Keyboard confirm also switches to controller/keyboard mode
        if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            // Space or Enter switches into controller mode and confirms on the same frame, unlike
            // stick or arrow input, which only switch modes on their first frame.
            if (!isUsingController) 
            {
                isUsingController = true;
                SetCurrentButton(currentButtonIndex);
            }
            confirmInput = true;
        }

        // Only confirm if we are actually in controller/keyboard mode
        if (confirmInput && isUsingController)
        {
            ConfirmSelection();
        }
    }

    private void NavigateLeft()
    {
        int startIndex = currentButtonIndex;
        
        do
        {
            currentButtonIndex--;
            if (currentButtonIndex < 0)
                currentButtonIndex = menuButtons.Length - 1;
        }
        // The loop skips non-interactable buttons and stops once it returns to the starting index,
        // so it always ends even when every button is disabled. A null slot counts as selectable.
        while (currentButtonIndex != startIndex && 
               (menuButtons[currentButtonIndex] != null && !menuButtons[currentButtonIndex].interactable));
        
        SetCurrentButton(currentButtonIndex);
    }

    private void NavigateRight()
    {
        int startIndex = currentButtonIndex;
        
        do
        {
            currentButtonIndex++;
            if (currentButtonIndex >= menuButtons.Length)
                currentButtonIndex = 0;
        }
        // Same stopping rule as NavigateLeft, moving in the other direction.
        while (currentButtonIndex != startIndex && 
               (menuButtons[currentButtonIndex] != null && !menuButtons[currentButtonIndex].interactable));
        
        SetCurrentButton(currentButtonIndex);
    }

    private void SetCurrentButton(int index)
    {
        currentButtonIndex = index;
        Button targetButton = menuButtons[currentButtonIndex];
        
        // Move system cursor to follow controller
        if (isUsingController && targetButton != null)
        {
            RectTransform buttonRect = targetButton.GetComponent<RectTransform>();
            if (buttonRect != null)
            {
                Vector3 buttonWorldPosition = buttonRect.position;
                if (Mouse.current != null)
                {
                    // WarpCursorPosition takes screen coordinates. The RectTransform world
                    // position matches them only when the canvas is in screen-space overlay mode.
                    Mouse.current.WarpCursorPosition(buttonWorldPosition);
                }
            }
        }
    }

    private void ConfirmSelection()
    {
        // Every caller has already checked controller mode; this check also guards any future
        // caller.
        if (!isUsingController) return;

        Button currentButton = menuButtons[currentButtonIndex];
        if (currentButton != null && currentButton.interactable)
        {
            currentButton.onClick.Invoke();
        }
    }

    private void OnDestroy()
    {
        // Remove listeners to prevent memory leaks
        if (restartButton != null)
            restartButton.onClick.RemoveListener(OnRestartClicked);
        if (exitButton != null)
            exitButton.onClick.RemoveListener(OnExitClicked);
        
        // Reset time scale when leaving
        Time.timeScale = 1f;
    }

    public void OnRestartClicked()
    {
        if (isBusy) return;
        // The flag is set before any other work, so repeated clicks or confirm presses during the
        // transition return early. Update also stops polling once it is set.
        isBusy = true;

        Debug.Log("Restart button clicked");

        // Disable buttons to prevent spam
        if (restartButton != null) restartButton.interactable = false;
        // The buttons stay disabled: this object is expected to be replaced by the scene load, so
        // nothing re-enables them.
        if (exitButton != null) exitButton.interactable = false;

        // Start looping-music volume ramp-down using an unscaled-time coroutine.
        StartAsyncMusicFade(restartMusicFadeOutDuration);

        // Restore time scale for fade
        Time.timeScale = 1f;

        // Only the presence of SaveData is checked here; the saved values come from separate keys,
        // each with its own default.
        bool hasSavedGame = PlayerPrefs.HasKey("SaveData");
        if (hasSavedGame)
        {
            LoadSavedGame();
        }
        else
        {
            ResetAndStartLevel1();
        }
    }

    private void StartAsyncMusicFade(float duration)
    {
        // Create a dedicated background runner that survives the scene change.
        GameObject runnerGo = new GameObject("AsyncMusicFader");
        // DontDestroyOnLoad keeps the fader alive through the scene load started later in this
        // method; without it the runner would be destroyed with this scene and the fade would stop
        // partway.
        DontDestroyOnLoad(runnerGo);
        AsyncMusicFaderRunner runner = runnerGo.AddComponent<AsyncMusicFaderRunner>();
        runner.BeginFadeOutLoopingSources(duration);
    }

    private void LoadSavedGame()
    {
        Debug.Log("Loading saved game after death...");

        // Load saved data from PlayerPrefs
        if (GameManager.Instance != null)
        {
            // If the saved keys are missing, the defaults are 3 grenades and 0 parts, the same
            // values ResetAndStartLevel1 uses.
            GameManager.Instance.grenades = PlayerPrefs.GetInt("SavedGrenades", 3);
            GameManager.Instance.parts = PlayerPrefs.GetInt("SavedParts", 0);
            
            // RESET HEALTH - Player wakes up with full health after death
            GameManager.Instance.ResetHealthForNewGame();
            
            Debug.Log($"Loaded - Grenades: {GameManager.Instance.grenades}, Parts: {GameManager.Instance.parts}, Health: RESET TO FULL");
        }

        // Determine which level to load
        string levelToLoad = "";
        
        // Try to get level name first (more reliable)
        if (PlayerPrefs.HasKey("SavedLevel"))
        {
            levelToLoad = PlayerPrefs.GetString("SavedLevel", firstLevelSceneName);
            Debug.Log($"Loading saved level by name: {levelToLoad}");
        }
        // Fall back to level index if name not found
        else if (PlayerPrefs.HasKey("SavedLevelIndex"))
        {
            int savedLevelIndex = PlayerPrefs.GetInt("SavedLevelIndex", 0);
            // If the index is out of range this returns an empty string, which the branch below
            // turns into the first level.
            levelToLoad = SceneUtility.GetScenePathByBuildIndex(savedLevelIndex);
            
            // Extract just the scene name from full path
            if (!string.IsNullOrEmpty(levelToLoad))
            {
                // LoadScene takes a scene name, so "Assets/Scenes/Level2.unity" becomes "Level2".
                levelToLoad = System.IO.Path.GetFileNameWithoutExtension(levelToLoad);
                Debug.Log($"Loading saved level by index {savedLevelIndex}: {levelToLoad}");
            }
            else
            {
                levelToLoad = firstLevelSceneName;
                Debug.LogWarning($"Could not find scene at index {savedLevelIndex}, using default: {levelToLoad}");
            }
        }
        else
        {
            // No saved level, use first level
            levelToLoad = firstLevelSceneName;
            Debug.Log($"No saved level found, using default: {levelToLoad}");
        }

        // Trigger scene transition with fade
        if (ScreenFade.Instance != null)
        {
            ScreenFade.Instance.TriggerRestartTransition(levelToLoad, false);
        }
        else
        {
            SceneManager.LoadScene(levelToLoad);
        }
    }

    private void ResetAndStartLevel1()
    {
        Debug.Log("No save found - resetting values and starting level 1...");

        // Reset game manager values
        if (GameManager.Instance != null)
        {
            GameManager.Instance.grenades = 3;
            GameManager.Instance.parts = 0;
            Debug.Log("Game state reset to defaults");
        }

        // Trigger scene transition with fade and playerspawn message
        if (ScreenFade.Instance != null)
        {
            // Unlike LoadSavedGame, this path does not reset health directly when ScreenFade
            // exists; that is left to the transition call with true. The fallback below resets it
            // itself.
            ScreenFade.Instance.TriggerRestartTransition(firstLevelSceneName, true);
        }
        else
        {
            // Fallback if ScreenFade doesn't exist
            if (GameManager.Instance != null)
            {
                GameManager.Instance.ResetHealthForNewGame();
            }
            SceneManager.LoadScene(firstLevelSceneName);
        }
    }

    public void OnExitClicked()
    {
        if (isBusy) return;
        isBusy = true;

        Debug.Log("Exit button clicked");

        // Restore time scale before exiting
        Time.timeScale = 1f;

        // Reset controller lights before quitting
        if (GameManager.Instance != null)
        {
            GameManager.Instance.ResetControllerLight();
        }

        // Quit the game
        Application.Quit();
    }

    // Background runner: fades looping AudioSources to 0 using unscaled time, does not touch AmbianceManager.
    private class AsyncMusicFaderRunner : MonoBehaviour
    {
        public void BeginFadeOutLoopingSources(float duration)
        {
            StartCoroutine(FadeOutLoopingAudioSourcesUnscaled(duration));
        }

        private IEnumerator FadeOutLoopingAudioSourcesUnscaled(float duration)
        {
            // A zero or negative duration would divide by zero in the fade loop, so loops are
            // silenced at once instead.
            if (duration <= 0f)
            {
                // Instantly silence loops, then destroy runner.
                StopLoopingAudioSources();
                Destroy(gameObject);
                yield break;
            }

            // Passing true includes inactive objects, but the activeInHierarchy check below still
            // keeps only active, audible, looping sources.
            AudioSource[] allSources = FindObjectsOfType<AudioSource>(true);
            List<AudioSource> musicLike = new List<AudioSource>(allSources.Length);
            List<float> startVolumes = new List<float>(allSources.Length);

            foreach (AudioSource src in allSources)
            {
                if (src == null) continue;
                // Music: typically loop + currently audible.
                if (src.isPlaying && src.loop && src.volume > 0.001f && src.gameObject.activeInHierarchy)
                {
                    musicLike.Add(src);
                    startVolumes.Add(src.volume);
                }
            }

            if (musicLike.Count == 0)
            {
                Destroy(gameObject);
                yield break;
            }

            float t = 0f;
            while (t < duration)
            {
                t += Time.unscaledDeltaTime;
                // The clamp stops the final frame, where t overshoots duration, from passing 1 to
                // Lerp. For example, with a 0.75 s duration and t at 0.8 s, p is 1 instead of
                // about 1.07.
                float p = Mathf.Clamp01(t / duration);
                for (int i = 0; i < musicLike.Count; i++)
                {
                    AudioSource src = musicLike[i];
                    // Sources destroyed by the scene change during the fade are skipped, and their
                    // start volumes stay paired by index.
                    if (src == null) continue;
                    src.volume = Mathf.Lerp(startVolumes[i], 0f, p);
                }
                yield return null;
            }

            // Force silence + stop
            for (int i = 0; i < musicLike.Count; i++)
            {
                AudioSource src = musicLike[i];
                if (src == null) continue;
                src.volume = 0f;
                src.Stop();
            }

            Destroy(gameObject);
        }

        private void StopLoopingAudioSources()
        {
            AudioSource[] sources = FindObjectsOfType<AudioSource>(true);
            foreach (AudioSource src in sources)
            {
                if (src == null) continue;
                if (src.isPlaying && src.loop)
                {
                    src.volume = 0f;
                    src.Stop();
                }
            }
        }
    }
}
