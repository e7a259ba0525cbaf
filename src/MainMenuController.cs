/*
 * Drives the main menu: the continue, new game and exit buttons work by mouse click, or by
 * keyboard or gamepad selection that warps the cursor onto the chosen button and invokes its
 * onClick. Continue is enabled only when a SaveData key exists in PlayerPrefs; it copies saved
 * values into GameManager and loads the saved scene. New game clears the save, then shows a
 * keybinds panel and an intro panel, each dismissed by any press, before loading the game scene.
 * Every panel change and scene load sits behind a full-screen fade, and scene loads also fade out
 * the music.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class MainMenuController : MonoBehaviour
{
    [Header("Menu Buttons")]
    [SerializeField] private Button continueButton;
    [SerializeField] private Button newGameButton;
    [SerializeField] private Button exitButton;
    
    [Header("UI Panels")]
    [SerializeField] private GameObject mainMenuPanel;
    [SerializeField] private GameObject keybindsPanel;
    [SerializeField] private GameObject introPanel;
    /// <summary>
    /// Its active state is set to the inverse of whether save data exists, in
    /// CheckContinueAvailable.
    /// </summary>
    [SerializeField] private GameObject hideContinue;
    
    [Header("Fade Settings")]
    [SerializeField] private Image fadeImage;
    [SerializeField] private float fadeDuration = 1f;
    
    [Header("Audio Settings")]
    [SerializeField] private AudioSource backgroundMusic;
    [SerializeField] private float audioFadeDuration = 1f;
    
    [Header("Scene Settings")]
    [SerializeField] private string gameSceneName = "GameScene";
    
    [Header("Debug Settings")]
    [SerializeField] private bool skipKeybindsAndIntro = false;
    
    [Header("Controller Navigation")]
    [SerializeField] private float navigationCooldown = 0.2f;
    
    /// <summary>
    /// True only while a keybinds or intro panel has fully faded in and waits for a press; the two
    /// flags below say which one.
    /// </summary>
    private bool waitingForInput = false;
    private bool showingKeybinds = false;
    private bool showingIntro = false;
    private float originalMusicVolume;
    
    private int currentButtonIndex = 0;
    /// <summary>
    /// Fixed order: continue, new game, exit. The navigation methods move between indices into this
    /// array.
    /// </summary>
    private Button[] menuButtons;
    private float lastNavigationTime = 0f;
    /// <summary>
    /// Keyboard or gamepad mode. Only in this mode does a pad submit confirm the selection and
    /// SetCurrentButton warp the cursor; mouse movement clears it.
    /// </summary>
    private bool isUsingController = false;
    
    void Start()
    {
        // Each button must be assigned, since a missing one throws here.
        continueButton.onClick.AddListener(OnContinueClicked);
        newGameButton.onClick.AddListener(OnNewGameClicked);
        exitButton.onClick.AddListener(OnExitClicked);
        
        menuButtons = new Button[] { continueButton, newGameButton, exitButton };
        
        // This must run before the starting index is chosen below, because it sets
        // continueButton.interactable.
        CheckContinueAvailable();
        
        if (keybindsPanel != null)
        {
            keybindsPanel.SetActive(false);
        }
        
        if (introPanel != null)
        {
            introPanel.SetActive(false);
        }
        
        if (fadeImage != null)
        {
            Color c = fadeImage.color;
            c.a = 0f;
            fadeImage.color = c;
        }
        
        if (backgroundMusic != null)
        {
            originalMusicVolume = backgroundMusic.volume;
        }
        
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
        
        // The selection starts on Continue when a save exists, otherwise on New Game (index 1).
        if (continueButton.interactable)
        {
            currentButtonIndex = 0;
        }
        else
        {
            currentButtonIndex = 1;
        }
        
        // Backdating the last move makes the first navigation ready at once: at time 0, 0 - (-0.2)
        // = 0.2 meets a 0.2 s cooldown.
        lastNavigationTime = -navigationCooldown;
    }
    
    void Update()
    {
        // Any mouse movement leaves controller mode, so the next key or pad press only reselects
        // the current button.
        if (Input.GetAxis("Mouse X") != 0 || Input.GetAxis("Mouse Y") != 0)
        {
            isUsingController = false;
        }
        
        // Menu navigation runs only while the menu panel is shown, so it stops once the keybinds
        // panel replaces it.
        if (mainMenuPanel != null && mainMenuPanel.activeSelf)
        {
            HandleControllerNavigation();
        }
        
        if (waitingForInput)
        {
            // Any key, mouse button, d-pad or face button advances from keybinds to intro, or from
            // intro to the game.
            if (Input.anyKeyDown || Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2) || CheckControllerInput())
            {
                if (showingKeybinds)
                {
                    SkipKeybinds();
                }
                else if (showingIntro)
                {
                    SkipIntro();
                }
            }
        }
    }
    
    /// <summary>
    /// Logs the d-pad directions and face buttons pressed this frame, and any left-stick deflection
    /// beyond 0.1.
    /// </summary>
    void DebugControllerInputs()
    {
        var gamepad = Gamepad.current;
        
        if (gamepad != null)
        {
            if (gamepad.dpad.up.wasPressedThisFrame)
            {
                Debug.Log("*** D-PAD UP ***");
            }
            if (gamepad.dpad.down.wasPressedThisFrame)
            {
                Debug.Log("*** D-PAD DOWN ***");
            }
            if (gamepad.dpad.left.wasPressedThisFrame)
            {
                Debug.Log("*** D-PAD LEFT ***");
            }
            if (gamepad.dpad.right.wasPressedThisFrame)
            {
                Debug.Log("*** D-PAD RIGHT ***");
            }
            
            Vector2 leftStick = gamepad.leftStick.ReadValue();
            if (Mathf.Abs(leftStick.x) > 0.1f || Mathf.Abs(leftStick.y) > 0.1f)
            {
                Debug.Log($"Left Stick: ({leftStick.x:F2}, {leftStick.y:F2})");
            }
            
            if (gamepad.buttonSouth.wasPressedThisFrame)
            {
                Debug.Log("*** BUTTON SOUTH (X/A) ***");
            }
            if (gamepad.buttonWest.wasPressedThisFrame)
            {
                Debug.Log("*** BUTTON WEST (Square/X) ***");
            }
            if (gamepad.buttonNorth.wasPressedThisFrame)
            {
                Debug.Log("*** BUTTON NORTH (Triangle/Y) ***");
            }
            if (gamepad.buttonEast.wasPressedThisFrame)
            {
                Debug.Log("*** BUTTON EAST (Circle/B) ***");
            }
        }
        else
        {
            Debug.Log("No gamepad detected!");
        }
    }
    
    void HandleControllerNavigation()
    {
        var gamepad = Gamepad.current;
        // The legacy Vertical axis is the default, and a pad's left stick beyond 0.5 replaces it.
        float verticalInput = Input.GetAxis("Vertical");
        bool upPressed = false;
        bool downPressed = false;
        
        if (gamepad != null)
        {
            upPressed = gamepad.dpad.up.wasPressedThisFrame;
            downPressed = gamepad.dpad.down.wasPressedThisFrame;
            
            Vector2 leftStick = gamepad.leftStick.ReadValue();
            if (Mathf.Abs(leftStick.y) > 0.5f)
            {
                verticalInput = leftStick.y;
            }
        }
        
        // Keys are read as held rather than pressed, so holding one repeats a move every
        // navigationCooldown seconds, while each d-pad press moves once.
        bool upKeyPressed = Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.W);
        bool downKeyPressed = Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.S);
        
        bool navigationReady = Time.time - lastNavigationTime >= navigationCooldown;
        
        // The first directional input after mouse use only enters controller mode and warps to the
        // current button, without moving. The return skips the submit check for this frame.
        if ((verticalInput > 0.5f || verticalInput < -0.5f || upPressed || downPressed || upKeyPressed || downKeyPressed) && !isUsingController)
        {
            isUsingController = true;
            SetCurrentButton(currentButtonIndex);
            lastNavigationTime = Time.time;
            return;
        }
        else if ((verticalInput > 0.5f || upPressed || upKeyPressed) && navigationReady)
        {
            // Up is tested before down, so pressing both moves up. Each move needs the cooldown to
            // have passed since the last one.
            NavigateUp();
            lastNavigationTime = Time.time;
        }
        else if ((verticalInput < -0.5f || downPressed || downKeyPressed) && navigationReady)
        {
            NavigateDown();
            lastNavigationTime = Time.time;
        }
        
        // A confirm comes from the pad's south button when the Input System reports a pad,
        // otherwise from the legacy joystick button below.
        bool submitPressed = false;
        if (gamepad != null)
        {
            submitPressed = gamepad.buttonSouth.wasPressedThisFrame;
        }
        if (gamepad == null)
        {
            // A legacy joystick button is checked instead, for pads the new Input System does not
            // report. On pads that it does report, such as an Xbox pad, button 1 is east (back).
            submitPressed = Input.GetKeyDown(KeyCode.JoystickButton1) || Input.GetKeyDown(KeyCode.Joystick1Button1);
        }
        
        bool keySubmitPressed = Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter);
        
        // Space, Return or keypad Enter enters controller mode and confirms in the same frame, so
        // no direction press is needed first.
        if (keySubmitPressed)
        {
            if (!isUsingController)
            {
                isUsingController = true;
                SetCurrentButton(currentButtonIndex);
            }
            submitPressed = true;
        }
        
        // A pad submit after mouse movement does nothing until a direction press or a keyboard
        // submit re-enters controller mode.
        if (submitPressed && isUsingController)
        {
            ConfirmSelection();
        }
    }
    
    void NavigateUp()
    {
        // The start index is kept so the wrap-around search stops after one full circle when no
        // other button is interactable.
        int startIndex = currentButtonIndex;
        
        do
        {
            // Example with Continue disabled at index 1: up goes to 0, which is skipped, then
            // wraps to 2, Exit.
            currentButtonIndex--;
            if (currentButtonIndex < 0)
            {
                currentButtonIndex = menuButtons.Length - 1;
            }
        }
        while (currentButtonIndex != startIndex && !menuButtons[currentButtonIndex].interactable);
        
        SetCurrentButton(currentButtonIndex);
    }
    
    void NavigateDown()
    {
        int startIndex = currentButtonIndex;
        
        do
        {
            // Example with Continue disabled at index 2: down wraps to 0, which is skipped, then
            // moves to 1, New Game.
            currentButtonIndex++;
            if (currentButtonIndex >= menuButtons.Length)
            {
                currentButtonIndex = 0;
            }
        }
        while (currentButtonIndex != startIndex && !menuButtons[currentButtonIndex].interactable);
        
        SetCurrentButton(currentButtonIndex);
    }
    
    void SetCurrentButton(int index)
    {
        currentButtonIndex = index;
        
        Button button = menuButtons[currentButtonIndex];
        
        // The cursor moves only in controller mode and only when the Input System reports a mouse.
        // The button's transform position is passed as the cursor's screen position.
        if (isUsingController && button != null)
        {
            RectTransform rectTransform = button.GetComponent<RectTransform>();
            if (rectTransform != null)
            {
                Vector3 buttonPosition = rectTransform.position;
                if (Mouse.current != null)
                {
                    Mouse.current.WarpCursorPosition(buttonPosition);
                }
            }
        }
    }
    
    void ConfirmSelection()
    {
        if (!isUsingController)
        {
            return;
        }
        
        Button currentButton = menuButtons[currentButtonIndex];
        if (currentButton != null && currentButton.interactable)
        {
            // Invoking onClick runs the same listeners a mouse click would.
            currentButton.onClick.Invoke();
        }
    }
    
    /// <summary>
    /// Returns the lowest index whose button is interactable, or 0 when none is.
    /// </summary>
    int GetFirstInteractableButtonIndex()
    {
        for (int i = 0; i < menuButtons.Length; i++)
        {
            if (menuButtons[i].interactable)
            {
                return i;
            }
        }
        return 0;
    }
    
    bool CheckControllerInput()
    {
        var gamepad = Gamepad.current;
        if (gamepad != null)
        {
            if (gamepad.dpad.up.wasPressedThisFrame || gamepad.dpad.down.wasPressedThisFrame ||
                gamepad.dpad.left.wasPressedThisFrame || gamepad.dpad.right.wasPressedThisFrame)
            {
                return true;
            }
            
            if (gamepad.buttonSouth.wasPressedThisFrame || gamepad.buttonNorth.wasPressedThisFrame ||
                gamepad.buttonEast.wasPressedThisFrame || gamepad.buttonWest.wasPressedThisFrame)
            {
                return true;
            }
        }
        
        // Legacy virtual buttons count too, so their Input Manager mappings decide which extra
        // keys or pad buttons dismiss a panel.
        return Input.GetButtonDown("Submit") || Input.GetButtonDown("Cancel") || 
               Input.GetButtonDown("Jump") || Input.GetButtonDown("Fire1");
    }
    
    void OnContinueClicked()
    {
        Debug.Log("Continue Game");
        // Saved values are copied into GameManager before the fade and scene load start.
        LoadSaveData();
        StartCoroutine(FadeOutAndLoadScene(true));
    }
    
    void OnNewGameClicked()
    {
        Debug.Log("New Game");
        ClearSaveData();
        
        if (skipKeybindsAndIntro)
        {
            Debug.Log("Debug mode: Skipping keybinds and intro");
            StartCoroutine(FadeOutAndLoadScene(false));
        }
        else
        {
            StartCoroutine(FadeToKeybinds());
        }
    }
    
    void LoadSaveData()
    {
        if (GameManager.Instance != null)
        {
            // Defaults of 3 grenades and 0 parts apply when a key is absent.
            GameManager.Instance.grenades = PlayerPrefs.GetInt("SavedGrenades", 3);
            GameManager.Instance.parts = PlayerPrefs.GetInt("SavedParts", 0);
            
            Debug.Log($"Loaded save data: Grenades={GameManager.Instance.grenades}, Parts={GameManager.Instance.parts}");
        }
    }
    
    void ClearSaveData()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.grenades = 3;
            GameManager.Instance.parts = 0;
            GameManager.Instance.ResetHealthForNewGame();
        }
        
        // Deleting SaveData is what disables Continue the next time CheckContinueAvailable runs.
        // PlayerPrefs.Save then writes the deletions to disk.
        PlayerPrefs.DeleteKey("SaveData");
        PlayerPrefs.DeleteKey("SavedGrenades");
        PlayerPrefs.DeleteKey("SavedParts");
        PlayerPrefs.DeleteKey("SavedHealth");
        PlayerPrefs.DeleteKey("SavedMaxHealth");
        PlayerPrefs.DeleteKey("SavedLevel");
        PlayerPrefs.DeleteKey("SavedLevelIndex");
        PlayerPrefs.Save();
        Debug.Log("Save data cleared for new game");
    }
    
    IEnumerator FadeToKeybinds()
    {
        // The panels are swapped while the overlay is opaque; mainMenuPanel and keybindsPanel must
        // be assigned here.
        yield return StartCoroutine(Fade(0f, 1f));
        
        mainMenuPanel.SetActive(false);
        keybindsPanel.SetActive(true);
        
        // The cursor is hidden and locked for the panels, since any press rather than a click
        // advances them.
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
        
        yield return StartCoroutine(Fade(1f, 0f));
        
        // These flags are set only after the fade in, so presses during the fades, including the
        // one that chose New Game, don't skip the panel.
        waitingForInput = true;
        showingKeybinds = true;
        showingIntro = false;
    }
    
    void SkipKeybinds()
    {
        // Cleared at once, so further presses are ignored until FadeToIntro waits again.
        waitingForInput = false;
        showingKeybinds = false;
        StartCoroutine(FadeToIntro());
    }
    
    IEnumerator FadeToIntro()
    {
        yield return StartCoroutine(Fade(0f, 1f));
        
        keybindsPanel.SetActive(false);
        introPanel.SetActive(true);
        
        yield return StartCoroutine(Fade(1f, 0f));
        
        waitingForInput = true;
        showingKeybinds = false;
        showingIntro = true;
    }
    
    void SkipIntro()
    {
        waitingForInput = false;
        showingIntro = false;
        StartCoroutine(FadeOutAndLoadScene(false));
    }
    
    IEnumerator FadeOutAndLoadScene(bool loadSavedLevel)
    {
        // The screen and music fades run in parallel, and the load waits for the longer of
        // fadeDuration and audioFadeDuration.
        Coroutine screenFadeCoroutine = StartCoroutine(Fade(0f, 1f));
        Coroutine audioFadeCoroutine = StartCoroutine(FadeOutAudio());
        
        yield return screenFadeCoroutine;
        yield return audioFadeCoroutine;
        
        if (loadSavedLevel)
        {
            // A saved scene name wins over a saved build index, which wins over gameSceneName.
            // Example: an empty name with index 2 loads build index 2, and no keys at all load
            // gameSceneName.
            string savedLevelName = PlayerPrefs.GetString("SavedLevel", "");
            int savedLevelIndex = PlayerPrefs.GetInt("SavedLevelIndex", -1);
            
            if (!string.IsNullOrEmpty(savedLevelName))
            {
                SceneManager.LoadScene(savedLevelName);
            }
            else if (savedLevelIndex >= 0)
            {
                SceneManager.LoadScene(savedLevelIndex);
            }
            else
            {
                SceneManager.LoadScene(gameSceneName);
            }
        }
        else
        {
            SceneManager.LoadScene(gameSceneName);
        }
    }
    
    IEnumerator Fade(float startAlpha, float endAlpha)
    {
        if (fadeImage == null)
        {
            yield break;
        }
        
        float elapsedTime = 0f;
        Color c = fadeImage.color;
        
        // If fadeDuration is zero or less, the loop is skipped and alpha is set to endAlpha below.
        // Lerp clamps its factor, so an overshooting last frame still lands on endAlpha.
        while (elapsedTime < fadeDuration)
        {
            elapsedTime += Time.deltaTime;
            c.a = Mathf.Lerp(startAlpha, endAlpha, elapsedTime / fadeDuration);
            fadeImage.color = c;
            yield return null;
        }
        
        c.a = endAlpha;
        fadeImage.color = c;
    }
    
    IEnumerator FadeOutAudio()
    {
        if (backgroundMusic == null)
        {
            yield break;
        }
        
        float elapsedTime = 0f;
        float startVolume = backgroundMusic.volume;
        
        while (elapsedTime < audioFadeDuration)
        {
            elapsedTime += Time.deltaTime;
            // Volume falls linearly from its current value to zero, and the source is then
            // stopped.
            backgroundMusic.volume = Mathf.Lerp(startVolume, 0f, elapsedTime / audioFadeDuration);
            yield return null;
        }
        
        backgroundMusic.volume = 0f;
        backgroundMusic.Stop();
    }
    
    void OnExitClicked()
    {
        Debug.Log("Exit Game");
        // Application.Quit has no effect when running in the editor.
        Application.Quit();
    }
    
    void CheckContinueAvailable()
    {
        // Only the SaveData key decides whether Continue is available; the other saved keys are
        // not checked.
        bool hasSaveData = PlayerPrefs.HasKey("SaveData");
        continueButton.interactable = hasSaveData;
        
        if (hideContinue != null)
        {
            hideContinue.SetActive(!hasSaveData);
        }
    }
    
    void OnDestroy()
    {
        // Removes the same listeners that Start added to each button.
        continueButton.onClick.RemoveListener(OnContinueClicked);
        newGameButton.onClick.RemoveListener(OnNewGameClicked);
        exitButton.onClick.RemoveListener(OnExitClicked);
    }
}
