using UnityEngine;

/// <summary>
/// Sets the frame pacing once, when the first instance wakes. Changing these fields later has no
/// effect.
/// </summary>
public class FrameRateManager : MonoBehaviour
{
    public static FrameRateManager Instance;

    [Header("Frame Rate Settings")]
    public bool useRefreshRate = true;
    public int targetFrameRate = 60;
    public bool enableVSync = true;

    private void Awake()
    {
        // Singleton - asegurar que solo haya una instancia
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            SetFrameRate();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void SetFrameRate()
    {
        // VSync está activo - detecta el refresh rate del monitor
        if (enableVSync)
        {
            // With vSyncCount above 0, Unity ignores targetFrameRate, so the refresh-rate value
            // assigned here has no effect. If useRefreshRate is false, the current targetFrameRate
            // is left as it is.
            if (useRefreshRate)
            {
                // Usa el refresh rate del monitor (60Hz, 120Hz, 144Hz, etc)
                Application.targetFrameRate = Screen.currentResolution.refreshRate;
            }
            QualitySettings.vSyncCount = 1;
        }
        else
        {
            // Sin VSync, permite frame rate más alto
            QualitySettings.vSyncCount = 0;
            // This is only applied when VSync is off. For example, 60 caps the game at 60 fps, and
            // -1 uses the platform default.
            Application.targetFrameRate = targetFrameRate;
        }

        Debug.Log($"Frame Rate Manager - Target: {Application.targetFrameRate}fps | VSync: {enableVSync}");
    }
}
