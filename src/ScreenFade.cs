using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Full-screen fade between scenes. The first instance lives across scenes; copies destroy
/// themselves. Fades use unscaled time, because the death screen stops time.
/// </summary>
public class ScreenFade : MonoBehaviour
{
    public static ScreenFade Instance;

    [SerializeField] private Image fadeImage;
    [SerializeField] private float fadeDuration = 1f;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void TriggerDeathTransition(string sceneName)
    {
        StartCoroutine(FadeAndLoad(sceneName, false));
    }

    /// <summary>
    /// With resetHealth true, the saved health is cleared before the load, so the player starts the
    /// scene at full health.
    /// </summary>
    public void TriggerRestartTransition(string sceneName, bool resetHealth)
    {
        StartCoroutine(FadeAndLoad(sceneName, resetHealth));
    }

    private IEnumerator FadeAndLoad(string sceneName, bool resetHealth)
    {
        yield return StartCoroutine(Fade(0f, 1f));

        if (resetHealth && GameManager.Instance != null)
        {
            GameManager.Instance.ResetHealthForNewGame();
        }

        Debug.Log($"ScreenFade: loading {sceneName}");
        SceneManager.LoadScene(sceneName);
        // The load happens at the end of this frame.
        yield return null;

        yield return StartCoroutine(Fade(1f, 0f));
    }

    private IEnumerator Fade(float startAlpha, float endAlpha)
    {
        if (fadeImage == null)
        {
            yield break;
        }

        float elapsedTime = 0f;
        Color c = fadeImage.color;

        while (elapsedTime < fadeDuration)
        {
            elapsedTime += Time.unscaledDeltaTime;
            c.a = Mathf.Lerp(startAlpha, endAlpha, elapsedTime / fadeDuration);
            fadeImage.color = c;
            yield return null;
        }

        c.a = endAlpha;
        fadeImage.color = c;
    }
}
