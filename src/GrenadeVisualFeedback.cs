/*
 * Tints and pulses the grenade's sprite as the fuse nears zero, polling
 * Grenade.GetRemainingFuseTime each frame. Inside dangerTimeThreshold the oscillation speed ramps
 * from 3 to 10 as time runs out. Outside that window, colour and scale are reset.
 */
using UnityEngine;

[RequireComponent(typeof(Grenade))]
public class GrenadeVisualFeedback : MonoBehaviour
{
    [Header("Blinking Settings")]
    public float dangerTimeThreshold = 1.5f;
    public float blinkSpeed = 5f;
    public Color normalColor = Color.white;
    public Color dangerColor = Color.red;
    
    [Header("Scale Pulse")]
    public bool pulseScale = true;
    public float pulseAmount = 0.2f;
    
    private Grenade grenade;
    private SpriteRenderer spriteRenderer;
    private Vector3 originalScale;
    private float blinkTimer;

    void Awake()
    {
        grenade = GetComponent<Grenade>();
        // May be null. The colour steps then skip, but scale pulsing still runs.
        spriteRenderer = GetComponent<SpriteRenderer>();
        
        if (spriteRenderer != null)
        {
            spriteRenderer.color = normalColor;
        }

        // Captured once, so pulsing always scales from the size at Awake.
        originalScale = transform.localScale;
    }

    void Update()
    {
        if (grenade == null)
            return;

        float remainingTime = grenade.GetRemainingFuseTime();
        
        // Requiring more than 0 keeps an uninitialized grenade, whose remaining time is 0, in the
        // normal state.
        if (remainingTime > 0 && remainingTime <= dangerTimeThreshold)
        {
            blinkTimer += Time.deltaTime * blinkSpeed;

            // Fraction of the danger time still remaining (1 to 0)
            float remainingRatio = remainingTime / dangerTimeThreshold;
            
            // Blink speed increases as time runs out
            float currentBlinkSpeed = Mathf.Lerp(10f, 3f, remainingRatio);
            
            // Apply color blinking
            if (spriteRenderer != null)
            {
                // The sine is mapped from [-1, 1] to [0, 1]. At half the danger time left, the
                // speed is 6.5.
                float blinkValue = (Mathf.Sin(Time.time * currentBlinkSpeed) + 1f) * 0.5f;
                spriteRenderer.color = Color.Lerp(normalColor, dangerColor, blinkValue);
            }
            
            // Apply scale pulse if enabled
            if (pulseScale)
            {
                // With pulseAmount 0.2 the scale swings between 0.8 and 1.2 times the original, in
                // step with the colour.
                float pulseValue = Mathf.Sin(Time.time * currentBlinkSpeed) * pulseAmount;
                transform.localScale = originalScale * (1f + pulseValue);
            }
        }
        else
        {
            // Reset to normal state when outside danger zone
            if (spriteRenderer != null)
            {
                spriteRenderer.color = normalColor;
            }
            
            if (pulseScale)
            {
                transform.localScale = originalScale;
            }
        }
    }

    void OnDestroy()
    {
        // Cleanup when grenade explodes
        if (pulseScale)
        {
            // Restores the Awake scale on this object as it is torn down.
            transform.localScale = originalScale;
        }
    }
}
