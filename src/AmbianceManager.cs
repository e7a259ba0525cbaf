using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Gestiona la música de ambiente global del juego.
/// Diferencia entre niveles 1-3 y nivel 4.
/// Persiste entre escenas usando DontDestroyOnLoad.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class AmbianceManager : MonoBehaviour
{
    /// <summary>
    /// Keeps background music alive across scene loads: levels lvl1-lvl3 share one track, lvl4 has
    /// its own, and any other scene fades the music out and pauses it. All fades use unscaled time,
    /// so they still finish while the game is paused with timeScale at 0.
    /// </summary>
    [Header("Audio Settings")]
    [SerializeField, Range(0f, 1f)]
    private float volume = 0.5f;
    [SerializeField] private bool playOnAwake = true;
    [Tooltip("Seconds to fade in/out")]
    [SerializeField] private float fadeDuration = 1f;

    [Header("Music Tracks")]
    [SerializeField] private AudioClip levels1To3Track; // lvl1, lvl2, lvl3
    [SerializeField] private AudioClip level4Track;      // lvl4

    // Singleton
    public static AmbianceManager Instance { get; private set; }

    // Componentes y estado
    private AudioSource audioSource;
    private string currentScene;
    private bool isFading;
    private Coroutine fadeRoutine;

    /// <summary>
    /// The first instance to wake claims the singleton and survives scene loads. A copy placed in a
    /// later scene destroys itself before it subscribes to sceneLoaded, so the handler is never
    /// registered twice.
    /// </summary>
    void Awake()
    {
        Debug.Log("[AmbianceManager] Awake called");
        
        // Singleton pattern con persistencia
        if (Instance != null && Instance != this)
        {
            Debug.Log("[AmbianceManager] Duplicate instance found, destroying");
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject); // Mantener entre escenas
        Debug.Log($"[AmbianceManager] Singleton instance created and set to DontDestroyOnLoad. GameObject: {gameObject.name}");

        // Obtener o añadir AudioSource
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            Debug.Log("[AmbianceManager] AudioSource component added");
        }
        else
        {
            Debug.Log($"[AmbianceManager] AudioSource component found");
        }

        // Configurar AudioSource para música de fondo
        audioSource.loop = true;
        audioSource.volume = volume;
        // The source starts only through PlayMusicForScene. Unity's own playOnAwake is switched
        // off so the serialized playOnAwake field alone decides whether music starts in Start.
        audioSource.playOnAwake = false;
        Debug.Log($"[AmbianceManager] AudioSource configured - Loop: true, Volume: {volume}");

        // Suscribirse al evento de cambio de escena
        SceneManager.sceneLoaded += OnSceneLoaded;
        Debug.Log("[AmbianceManager] Subscribed to sceneLoaded event");
    }

    /// <summary>
    /// When playOnAwake is false, currentScene stays null here. Update then sees a scene change on
    /// its first frame and handles the scene anyway.
    /// </summary>
    void Start()
    {
        Debug.Log("[AmbianceManager] Start called");
        
        // Solo reproducir si playOnAwake está activado (útil para main menu/intro)
        if (playOnAwake)
        {
            currentScene = SceneManager.GetActiveScene().name;
            Debug.Log($"[AmbianceManager] Play on awake is true, current scene: {currentScene}");
            PlayMusicForScene(currentScene);
        }
        else
        {
            Debug.Log("[AmbianceManager] Play on awake is false, not starting music");
        }
    }

    /// <summary>
    /// This also runs on the duplicate instance that Awake destroys. Removing a handler that was
    /// never added does nothing.
    /// </summary>
    void OnDestroy()
    {
        Debug.LogWarning($"[AmbianceManager] OnDestroy called! GameObject: {gameObject.name}, Scene: {SceneManager.GetActiveScene().name}");
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    /// <summary>
    /// This compares the active scene with currentScene every frame. The check is skipped while a
    /// fade runs, so the fade-out started here is not restarted each frame. Once the fade clears
    /// isFading, currentScene already matches the scene, so nothing fires again.
    /// </summary>
    void Update()
    {
        // FALLBACK: Detectar cambio de escena manualmente por si OnSceneLoaded no se dispara
        string actualScene = SceneManager.GetActiveScene().name;
        if (actualScene != currentScene && !isFading)
        {
            Debug.LogWarning($"[AmbianceManager] Scene change detected in Update! Current: {currentScene}, Active: {actualScene}. OnSceneLoaded didn't fire, handling manually.");
            
            // oldScene must be read before currentScene is overwritten, because
            // ShouldChangeMusicTrack needs the previous name.
            string oldScene = currentScene; // Guardar escena anterior
            currentScene = actualScene;
            
            // Verificar si estamos entrando/saliendo de un nivel musical
            if (IsMusicLevel(actualScene))
            {
                // Estamos EN una escena de música
                if (ShouldChangeMusicTrack(oldScene, actualScene))
                {
                    Debug.Log($"[AmbianceManager] Music track should change from {oldScene} to {actualScene}");
                    PlayMusicForScene(actualScene);
                }
                else if (!audioSource.isPlaying)
                {
                    // No cambia de track pero necesita empezar a sonar
                    Debug.Log($"[AmbianceManager] Entering music zone but not playing, starting music for {actualScene}");
                    PlayMusicForScene(actualScene);
                }
                else
                {
                    Debug.Log($"[AmbianceManager] Music track should continue playing (no change needed)");
                }
            }
            else
            {
                // Estamos FUERA de una escena de música (menú, etc.)
                Debug.Log($"[AmbianceManager] Scene '{actualScene}' is not a music level, fading out and pausing music");
                // A paused source reports isPlaying false but may still hold volume. Testing
                // volume too means a source paused mid-fade is still faded to 0.
                if (audioSource.isPlaying || audioSource.volume > 0.01f)
                {
                    Debug.Log($"[AmbianceManager] FADE OUT TRIGGERED - isPlaying: {audioSource.isPlaying}, volume: {audioSource.volume}");
                    StopFadeRoutine();
                    fadeRoutine = StartCoroutine(FadeOutAndPause_Unscaled());
                }
                else
                {
                    Debug.Log("[AmbianceManager] Music already silent/paused, no fade needed");
                }
            }
        }
        
        // Debug: Mostrar que el Update está corriendo y qué escena está activa
        if (Time.frameCount % 300 == 0) // Cada 300 frames
        {
            Debug.Log($"[AmbianceManager] Still alive! Scene: {SceneManager.GetActiveScene().name}, Music playing: {audioSource != null && audioSource.isPlaying}, Volume: {(audioSource != null ? audioSource.volume : 0)}");
        }
    }

    // Callback cuando se carga una nueva escena
    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        string newScene = scene.name;
        Debug.Log($"[AmbianceManager] Scene loaded: {newScene}, previous scene: {currentScene}");

        // currentScene is updated on every branch. This keeps the Update fallback from seeing the
        // same load a second time.
        if (IsMusicLevel(newScene))
        {
            // Entrando EN un nivel temático con música
            if (ShouldChangeMusicTrack(currentScene, newScene))
            {
                Debug.Log($"[AmbianceManager] Music track should change from {currentScene} to {newScene}");
                currentScene = newScene;
                PlayMusicForScene(newScene);
            }
            else if (!audioSource.isPlaying || isFading)
            {
                // Primera vez, no está sonando (ej: volvemos de un menú) o un fade sigue en curso
                Debug.Log($"[AmbianceManager] Entering music zone but not playing or still fading, starting music for {newScene}");
                currentScene = newScene;
                PlayMusicForScene(newScene);
            }
            else
            {
                Debug.Log($"[AmbianceManager] Music track should continue playing (no change needed)");
                currentScene = newScene; // Actualizar escena actual
            }
        }
        else
        {
            // Saliendo de zona temática hacia escena sin música (Main Menu, Lobby, Intro, Credits)
            Debug.Log($"[AmbianceManager] Scene '{newScene}' is not a music level, fading out and pausing music");
            // currentScene is set before the fade starts. Update then matches the active scene and
            // does not start a second fade-out on the next frame.
            currentScene = newScene; // Actualizar ANTES de detener la rutina de fade
            if (audioSource.isPlaying || audioSource.volume > 0.01f)
            {
                Debug.Log($"[AmbianceManager] Triggering fade out - isPlaying: {audioSource.isPlaying}, volume: {audioSource.volume}");
                StopFadeRoutine();
                fadeRoutine = StartCoroutine(FadeOutAndPause_Unscaled());
            }
            else
            {
                Debug.Log("[AmbianceManager] Music already silent/paused, no fade needed");
            }
        }
    }

    // Verificar si una escena tiene música asignada
    bool IsMusicLevel(string sceneName)
    {
        return sceneName == "lvl1" || sceneName == "lvl2" || sceneName == "lvl3" || sceneName == "lvl4";
    }

    // Verificar si el cambio de escena requiere cambiar la musica
    bool ShouldChangeMusicTrack(string oldScene, string newScene)
    {
        bool wasLevel4 = (oldScene == "lvl4");
        bool isNowLevel4 = (newScene == "lvl4");
        
        // Cambiar SOLO si pasamos de nivel 4 a niveles 1-3 o viceversa
        
        return (wasLevel4 != isNowLevel4);
    }

    // Reproducir musica según la escena
    void PlayMusicForScene(string sceneName)
    {
        Debug.Log($"[AmbianceManager] PlayMusicForScene called for: {sceneName}");
        
        StopFadeRoutine();
        // StopFadeRoutine already clears it, because a stopped coroutine never reaches its own
        // reset. Without that, Update's fallback would stay blocked for good.
        isFading = false; // Reset fading flag para permitir cambio inmediato
        AudioClip newTrack = null;

        // Determinar qué track reproducir
        if (sceneName == "lvl4")
        {
            newTrack = level4Track;
            Debug.Log($"[AmbianceManager] Scene is lvl4, using level4Track: {(level4Track != null ? level4Track.name : "NULL")}");
        }
        else if (sceneName == "lvl1" || sceneName == "lvl2" || sceneName == "lvl3")
        {
            newTrack = levels1To3Track;
            Debug.Log($"[AmbianceManager] Scene is lvl1-3, using levels1To3Track: {(levels1To3Track != null ? levels1To3Track.name : "NULL")}");
        }
        else
        {
            Debug.Log($"[AmbianceManager] Scene '{sceneName}' is not a music level (lvl1-4), no music will play");
            return; // Si no es un nivel temático, no reproducir música
        }

        // A missing clip in the Inspector leaves the current music and volume exactly as they
        // were.
        if (newTrack == null)
        {
            Debug.LogWarning($"[AmbianceManager] No music track assigned for scene: {sceneName}. Check Inspector!");
            return;
        }

        Debug.Log($"[AmbianceManager] Current clip: {(audioSource.clip != null ? audioSource.clip.name : "NULL")}, Track to play: {newTrack.name}");
        Debug.Log($"[AmbianceManager] AudioSource is playing: {audioSource.isPlaying}");

        // Si es la misma canción, no cambiar
        if (audioSource.clip == newTrack)
        {
            if (!audioSource.isPlaying)
            {
                // Estaba pausada, reanudar con fade-in
                Debug.Log($"[AmbianceManager] Same track but not playing, restarting with fade in");
                audioSource.clip = newTrack;
                audioSource.Play();
                audioSource.volume = 0f;
                StopFadeRoutine();
                fadeRoutine = StartCoroutine(FadeIn_Unscaled());
                Debug.Log($"[AmbianceManager] audioSource.Play() called - isPlaying: {audioSource.isPlaying}");
            }
            else if (audioSource.volume != volume)
            {
                // A fade-out or crossfade stopped above left the volume part way: fade back from there
                Debug.Log($"[AmbianceManager] Same track playing at volume {audioSource.volume}, fading back in");
                fadeRoutine = StartCoroutine(FadeIn_Unscaled());
            }
            else
            {
                Debug.Log($"[AmbianceManager] Music already playing correctly, no action needed");
            }
            return;
        }

        // CROSSFADE: De la canción actual a la nueva
        Debug.Log($"[AmbianceManager] Crossfading track from {(audioSource.clip != null ? audioSource.clip.name : "NULL")} to {newTrack.name}");
        // The crossfade runs on the one AudioSource: it fades out fully, swaps the clip, then
        // fades in. The switch lasts twice fadeDuration, for example 2 s at the default of 1.
        StopFadeRoutine();
        fadeRoutine = StartCoroutine(CrossfadeTo_Unscaled(newTrack));
    }

    // Detener corutina actual si hace falta
    void StopFadeRoutine()
    {
        if (fadeRoutine != null)
        {
            StopCoroutine(fadeRoutine);
            fadeRoutine = null;
        }
        isFading = false;
    }

    // Corutina para fade out (volumen -> 0) y pausar
    IEnumerator FadeOutAndPause_Unscaled()
    {
        Debug.LogError($"[AmbianceManager] ====== FADE OUT (UNSCALED) STARTED ====== volume: {audioSource.volume}, isPlaying: {audioSource.isPlaying}");
        isFading = true;
        
        // Guardar el volumen actual
        float startVolume = audioSource.volume;
        
        // Si ya está silencioso, solo pausarlo
        if (startVolume <= 0.01f)
        {
            Debug.Log("[AmbianceManager] Volume already near zero, pausing immediately");
            audioSource.volume = 0f;
            audioSource.Pause();
            isFading = false;
            fadeRoutine = null;
            yield break;
        }
        
        float elapsed = 0f;
        // The 0.0001 floor keeps a fadeDuration of 0 or less from dividing by zero. In that case
        // the fade ends in one frame.
        float duration = Mathf.Max(0.0001f, fadeDuration);
        Debug.Log($"[AmbianceManager] Starting fade loop (unscaled), duration: {duration}");
        
        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            // Lerp clamps t to 1, so a long final frame cannot push the volume below 0.
            audioSource.volume = Mathf.Lerp(startVolume, 0f, elapsed / duration);
            yield return null; // esperar fotograma
        }

        // Aseguramos valores finales
        audioSource.volume = 0f;
        audioSource.Pause();

        Debug.LogError($"[AmbianceManager] ====== FADE OUT (UNSCALED) COMPLETE ====== volume: {audioSource.volume}, isPlaying: {audioSource.isPlaying}");
        isFading = false;
        fadeRoutine = null;
    }

    // Corutina para fade in (0 -> volumen)
    IEnumerator FadeIn_Unscaled()
    {
        Debug.Log($"[AmbianceManager] Starting fade in (unscaled) to volume {volume}");
        isFading = true;
        float elapsed = 0f;
        float duration = Mathf.Max(0.0001f, fadeDuration);

        // Empezar desde el volumen actual (0 tras una pausa) y asegurarse que la pista está sonando
        float startVolume = audioSource.volume;
        if (!audioSource.isPlaying)
            audioSource.Play();

        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            audioSource.volume = Mathf.Lerp(startVolume, volume, elapsed / duration);
            yield return null; // esperar fotograma
        }

        audioSource.volume = volume;
        Debug.Log("[AmbianceManager] Fade in (unscaled) complete");
        isFading = false;
        fadeRoutine = null;
    }

    // Corutina para crossfade entre dos canciones
    IEnumerator CrossfadeTo_Unscaled(AudioClip newClip)
    {
        isFading = true;
        float duration = Mathf.Max(0.0001f, fadeDuration);
        // The fade-out starts from the current volume, not the target. An interrupted fade
        // therefore continues from where it was, with no jump.
        float startVolume = audioSource.volume;

        // Fade out de la canción actual
        float t = 0f;
        while (t < duration)
        {
            t += Time.unscaledDeltaTime;
            audioSource.volume = Mathf.Lerp(startVolume, 0f, t / duration);
            yield return null;
        }

        // Asegurarse que volume == 0 antes de cambiar clip
        audioSource.volume = 0f;

        // Cambiar la canción y reproducir (volume sigue en 0)
        audioSource.clip = newClip;
        audioSource.Play();

        // Fade in de la nueva canción
        t = 0f;
        while (t < duration)
        {
            t += Time.unscaledDeltaTime;
            audioSource.volume = Mathf.Lerp(0f, volume, t / duration);
            yield return null;
        }

        audioSource.volume = volume;
        isFading = false;
        fadeRoutine = null;
    }

    // Métodos públicos para control externo
    public void SetVolume(float newVolume)
    {
        // During a fade only the target is stored. The running fade-in or crossfade reads volume
        // every frame, so it ends at the new level.
        volume = Mathf.Clamp01(newVolume);
        if (!isFading)
            audioSource.volume = volume;
    }

    /// <summary>
    /// StopMusic, ResumeMusic and PauseMusic each cancel a running fade. StopFadeRoutine clears
    /// isFading with it, so SetVolume and the Update fallback apply again at once.
    /// </summary>
    public void StopMusic()
    {
        StopFadeRoutine();
        audioSource.Stop();
    }

    public void ResumeMusic()
    {
        StopFadeRoutine();
        // A fade-out leaves the volume part way or at 0; resuming plays at the set volume.
        audioSource.volume = volume;
        if (!audioSource.isPlaying)
            audioSource.Play();
    }

    public void PauseMusic()
    {
        StopFadeRoutine();
        audioSource.Pause();
    }
}
