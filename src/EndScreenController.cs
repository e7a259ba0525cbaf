/*
 * Runs the end-of-game screen. On start it reads the collected part count from GameManager to pick
 * the good or bad ending, then plays that ending's slides with per-slide fades. It then swaps to
 * the matching ending text behind a full-screen fade. A later press fades out the screen and the
 * music and loads the menu scene. A small state enum gates input: Update forwards a press only in
 * the slideshow or text states, and ProgressEndScreen clears canAcceptInput until TransitionToText
 * finishes. The slideshow coroutine is kept so a press can stop it early; if it runs out on its
 * own, it starts the same text transition.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;

public class EndScreenController : MonoBehaviour
{
    [Header("UI Elements - Bad Ending")]
    [SerializeField] private GameObject badText;
    
    [Header("UI Elements - Good Ending")]
    [SerializeField] private GameObject goodText;
    
    [Header("Slideshow Settings")]
    [SerializeField] private Image slideshowImage;
    /// <summary>
    /// Only one of the two arrays is used per run, chosen by the ending. An unassigned or empty
    /// array moves to the text after one second.
    /// </summary>
    [SerializeField] private Sprite[] badEndingSlides;
    [SerializeField] private Sprite[] goodEndingSlides;
    /// <summary>
    /// Seconds each slide stays fully visible, including the last one before the automatic move to
    /// text. Example with 3 slides, 3 s here and a 0.5 s fade: 0.5 + 2 × (3 + 0.5 + 0.5) + 3 = 11.5
    /// s before the text transition starts.
    /// </summary>
    [SerializeField] private float slideDisplayTime = 3f;
    [SerializeField] private float slideFadeDuration = 0.5f;
    
    [Header("Required Parts")]
    [SerializeField] private int requiredParts = 5;
    
    [Header("Audio Settings")]
    [SerializeField] private AudioSource backgroundMusic;
    /// <summary>
    /// TransitionToMenu waits for this fade as well as the screen fade. With the defaults (1 s
    /// screen, 2 s here), the menu loads after about 2 s.
    /// </summary>
    [SerializeField] private float audioFadeDuration = 2f;
    
    [Header("Fade Settings")]
    [SerializeField] private Image fadeImage;
    [SerializeField] private float fadeDuration = 1f;
    
    [Header("Scene Settings")]
    [SerializeField] private string menuSceneName = "menu";
    
    private enum EndScreenState
    {
        ShowingSlideshow,
        FadingToText,
        ShowingText,
        FadingToMenu,
        ReadyToExit
    }
    
    /// <summary>
    /// Start sets this through ShowSlideshow. When the slideshow image is missing, ShowText has
    /// already run and the state is ShowingText.
    /// </summary>
    private EndScreenState currentState = EndScreenState.ShowingSlideshow;
    private bool isGoodEnding = false;
    private float originalMusicVolume;
    /// <summary>
    /// Set by FadeOutAudio. TransitionToMenu checks it so a second music fade is not started.
    /// </summary>
    private bool isFadingAudio = false;
    /// <summary>
    /// Gate for Update. It is false for the first inputCooldown seconds and from a press until
    /// TransitionToText completes.
    /// </summary>
    private bool canAcceptInput = false;
    private float inputCooldown = 0.5f;
    private int currentSlideIndex = 0;
    /// <summary>
    /// Handle to PlaySlideshow, so a press can stop it before starting the text transition.
    /// </summary>
    private Coroutine slideshowCoroutine;
    
    void Start()
    {
        // Every step of this screen is driven by presses or timers, never clicks, so the cursor is
        // hidden and locked.
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
        
        // A transparent overlay at start keeps the first slide visible. Fade later keeps this
        // colour's RGB and changes only its alpha.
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
        else
        {
            // The fallback takes whichever AudioSource FindObjectOfType returns, which with
            // several sources in the scene need not be the music.
            backgroundMusic = FindObjectOfType<AudioSource>();
            if (backgroundMusic != null)
            {
                originalMusicVolume = backgroundMusic.volume;
                Debug.Log("Auto-found AudioSource for background music");
            }
        }
        
        // The ending is decided and the slideshow coroutine started inside this call, before input
        // is enabled.
        CheckPartsAndShowEnding();
        // Presses during the first inputCooldown seconds (0.5 s) are ignored, because
        // canAcceptInput starts false.
        StartCoroutine(EnableInputAfterDelay());
    }
    
    IEnumerator EnableInputAfterDelay()
    {
        yield return new WaitForSeconds(inputCooldown);
        canAcceptInput = true;
        Debug.Log("Input enabled");
    }
    
    void Update()
    {
        if (canAcceptInput && CheckAnyInput())
        {
            // Presses during a fade or after leaving are dropped here, so ProgressEndScreen only
            // receives these two states.
            if (currentState == EndScreenState.ShowingSlideshow)
            {
                ProgressEndScreen();
            }
            else if (currentState == EndScreenState.ShowingText)
            {
                ProgressEndScreen();
            }
        }
    }
    
    bool CheckAnyInput()
    {
        // Gamepad.current is null when no pad is connected; then only the keyboard, mouse and
        // legacy button checks apply.
        var gamepad = Gamepad.current;
        if (gamepad != null)
        {
            if (gamepad.dpad.up.wasPressedThisFrame || 
                gamepad.dpad.down.wasPressedThisFrame || 
                gamepad.dpad.left.wasPressedThisFrame || 
                gamepad.dpad.right.wasPressedThisFrame)
            {
                return true;
            }
            
            if (gamepad.buttonSouth.wasPressedThisFrame || 
                gamepad.buttonNorth.wasPressedThisFrame || 
                gamepad.buttonEast.wasPressedThisFrame || 
                gamepad.buttonWest.wasPressedThisFrame)
            {
                return true;
            }
        }
        
        // The legacy checks run after the pad checks, so any keyboard key, mouse button or mapped
        // virtual button also counts as a press.
        if (Input.anyKeyDown)
        {
            return true;
        }
        
        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2))
        {
            return true;
        }
        
        if (Input.GetButtonDown("Submit") || Input.GetButtonDown("Cancel") || 
            Input.GetButtonDown("Jump") || Input.GetButtonDown("Fire1"))
        {
            return true;
        }
        
        return false;
    }
    
    void CheckPartsAndShowEnding()
    {
        // Without a GameManager the part count can't be read, so the bad ending is used.
        if (GameManager.Instance != null)
        {
            int collectedParts = GameManager.Instance.parts;
            isGoodEnding = collectedParts >= requiredParts;
            
            Debug.Log($"End Screen: Collected {collectedParts}/{requiredParts} parts - {(isGoodEnding ? "Good" : "Bad")} Ending");
        }
        else
        {
            Debug.LogError("GameManager.Instance is null! Cannot check parts count.");
            isGoodEnding = false;
        }
        
        ShowSlideshow();
    }
    
    void ShowSlideshow()
    {
        // Both texts are hidden first, so only the slideshow image shows at the start.
        HideAllElements();
        
        if (slideshowImage != null)
        {
            slideshowImage.gameObject.SetActive(true);
            slideshowCoroutine = StartCoroutine(PlaySlideshow());
        }
        else
        {
            Debug.LogWarning("Slideshow image not assigned!");
            ShowText();
        }
        
        // With no slideshow image the text is already shown, so the next press leaves.
        currentState = slideshowImage != null ? EndScreenState.ShowingSlideshow : EndScreenState.ShowingText;
    }
    
    void HideAllElements()
    {
        if (badText != null) badText.SetActive(false);
        if (goodText != null) goodText.SetActive(false);
        if (slideshowImage != null) slideshowImage.gameObject.SetActive(false);
    }
    
    void ProgressEndScreen()
    {
        // Cleared first, so no further press starts a second transition. TransitionToText sets it
        // back, and TransitionToMenu never does because the scene is replaced.
        canAcceptInput = false;
        
        switch (currentState)
        {
            case EndScreenState.ShowingSlideshow:
                // Stopping the slideshow keeps it from later starting a second TransitionToText
                // when its slides run out.
                if (slideshowCoroutine != null)
                {
                    StopCoroutine(slideshowCoroutine);
                    slideshowCoroutine = null;
                }
                
                Debug.Log("Transitioning from slideshow to text");
                StartCoroutine(TransitionToText());
                break;
                
            case EndScreenState.ShowingText:
                Debug.Log("Transitioning from text to menu");
                StartCoroutine(TransitionToMenu());
                break;
                
            case EndScreenState.FadingToText:
            case EndScreenState.FadingToMenu:
            case EndScreenState.ReadyToExit:
                break;
        }
    }
    
    IEnumerator TransitionToText()
    {
        // Setting the state first makes Update ignore presses for the whole transition. This also
        // covers the automatic start from PlaySlideshow, where canAcceptInput is still true.
        currentState = EndScreenState.FadingToText;
        
        yield return StartCoroutine(Fade(0f, 1f));
        
        // The text is swapped while the overlay is fully opaque, so the change is hidden.
        ShowText();
        
        yield return StartCoroutine(Fade(1f, 0f));
        
        currentState = EndScreenState.ShowingText;
        // Input comes back only after the fade back in has completed.
        canAcceptInput = true;
        
        Debug.Log("Text transition complete, input re-enabled");
    }
    
    IEnumerator TransitionToMenu()
    {
        currentState = EndScreenState.FadingToMenu;
        
        // The screen and music fades are started together and run in parallel.
        Coroutine screenFadeCoroutine = StartCoroutine(Fade(0f, 1f));
        
        Coroutine audioFadeCoroutine = null;
        if (!isFadingAudio && backgroundMusic != null && backgroundMusic.isPlaying)
        {
            Debug.Log("Fading out audio with screen transition");
            audioFadeCoroutine = StartCoroutine(FadeOutAudio());
        }
        
        // Waiting on both handles in turn means the scene loads after the longer of the two fades.
        yield return screenFadeCoroutine;
        
        if (audioFadeCoroutine != null)
        {
            yield return audioFadeCoroutine;
        }
        
        currentState = EndScreenState.ReadyToExit;
        LoadMenu();
    }
    
    void ShowText()
    {
        if (slideshowImage != null) 
        {
            slideshowImage.gameObject.SetActive(false);
            Debug.Log("Hiding slideshow");
        }
        
        if (isGoodEnding)
        {
            if (goodText != null) 
            {
                goodText.SetActive(true);
                Debug.Log("Showing good text");
            }
        }
        else
        {
            if (badText != null) 
            {
                badText.SetActive(true);
                Debug.Log("Showing bad text");
            }
        }
    }
    
    IEnumerator PlaySlideshow()
    {
        // The slides follow isGoodEnding, so CheckPartsAndShowEnding must have set it before this
        // coroutine starts.
        Sprite[] slides = isGoodEnding ? goodEndingSlides : badEndingSlides;
        
        if (slides == null || slides.Length == 0)
        {
            Debug.LogWarning("No slides assigned for " + (isGoodEnding ? "good" : "bad") + " ending!");
            // The state stays ShowingSlideshow for this second, so a press can still move to the
            // text sooner.
            yield return new WaitForSeconds(1f);
            StartCoroutine(TransitionToText());
            yield break;
        }
        
        currentSlideIndex = 0;
        // The first sprite is set while alpha is zero and then faded in, so it never flashes at
        // full opacity.
        slideshowImage.sprite = slides[0];
        
        Color slideColor = slideshowImage.color;
        slideColor.a = 0f;
        slideshowImage.color = slideColor;
        
        yield return StartCoroutine(FadeSlide(0f, 1f));
        
        // The loop stops at the last index. Each pass holds the current slide, fades it out, swaps
        // the sprite while it is invisible, and fades the next one in.
        while (currentSlideIndex < slides.Length - 1)
        {
            yield return new WaitForSeconds(slideDisplayTime);
            
            yield return StartCoroutine(FadeSlide(1f, 0f));
            
            currentSlideIndex++;
            slideshowImage.sprite = slides[currentSlideIndex];
            
            yield return StartCoroutine(FadeSlide(0f, 1f));
        }
        
        // The last slide gets the same hold time before the text transition starts automatically.
        yield return new WaitForSeconds(slideDisplayTime);
        
        Debug.Log("Slideshow complete - auto-progressing to text");
        StartCoroutine(TransitionToText());
    }
    
    IEnumerator FadeSlide(float startAlpha, float endAlpha)
    {
        if (slideshowImage == null) yield break;
        
        float elapsedTime = 0f;
        Color c = slideshowImage.color;
        
        // If slideFadeDuration is zero or less, the loop is skipped and alpha jumps to endAlpha
        // below. Lerp clamps its factor, so a last frame that overshoots the duration still gives
        // endAlpha.
        while (elapsedTime < slideFadeDuration)
        {
            elapsedTime += Time.deltaTime;
            c.a = Mathf.Lerp(startAlpha, endAlpha, elapsedTime / slideFadeDuration);
            slideshowImage.color = c;
            yield return null;
        }
        
        c.a = endAlpha;
        slideshowImage.color = c;
    }
    
    void LoadMenu()
    {
        Debug.Log("Loading menu scene: " + menuSceneName);
        // menuSceneName must name a scene in the build settings for this load to succeed.
        SceneManager.LoadScene(menuSceneName);
    }
    
    IEnumerator Fade(float startAlpha, float endAlpha)
    {
        if (fadeImage == null)
        {
            Debug.LogWarning("Fade image not assigned, skipping fade");
            yield break;
        }
        
        float elapsedTime = 0f;
        Color c = fadeImage.color;
        
        // Alpha follows elapsed time over fadeDuration. Example with fadeDuration 1: after 0.25 s
        // of frames, fading from 0 to 1 gives alpha 0.25.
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
            Debug.LogWarning("No background music assigned, skipping audio fade");
            yield break;
        }
        
        isFadingAudio = true;
        
        float elapsedTime = 0f;
        float startVolume = backgroundMusic.volume;
        
        // Volume falls linearly from its current value, so a source at 0.5 is at 0.25 halfway
        // through.
        while (elapsedTime < audioFadeDuration)
        {
            elapsedTime += Time.deltaTime;
            backgroundMusic.volume = Mathf.Lerp(startVolume, 0f, elapsedTime / audioFadeDuration);
            yield return null;
        }
        
        backgroundMusic.volume = 0f;
        // The source is stopped once silent, so isPlaying is false afterwards.
        backgroundMusic.Stop();
        
        Debug.Log("Background music faded out");
    }
}
