/*
 * A thrown grenade that counts down a fuse, spins in flight and then explodes with effects,
 * controller rumble, radial damage and knockback. Awake zeroes gravity so the grenade hangs still
 * until Throw turns gravity on and sets its velocity. The fuse only runs after Initialize, and
 * that can happen before Throw, as GrenadeController does at spawn. Start ignores collisions with
 * Player-tagged colliders, and Update restores them playerCollisionDelay seconds after Throw.
 * Explode runs once, guarded by hasExploded, then destroys the object.
 */
using UnityEngine;
using Cinemachine;

[RequireComponent(typeof(Rigidbody2D), typeof(CircleCollider2D))]
public class Grenade : MonoBehaviour
{
    /// <summary>
    /// Fetched in Awake and may be null; it is fired only when the explosion prefab path is taken.
    /// </summary>
    private CinemachineImpulseSource impulseSource;
    [Header("Explosion Settings")]
    public float explosionRadius = 5f;
    public float explosionDamage = 50f;
    public float explosionForce = 10f;
    public LayerMask damageableLayers;

    [Header("Timer Settings")]
    public float maxFuseTime = 3f; // 3 seconds fuse time
    /// <summary>
    /// Stays 0 until Initialize sets it, then falls by deltaTime each frame and may dip slightly
    /// below zero on the frame it explodes.
    /// </summary>
    private float currentFuseTime;
    private bool timerStarted = false;
    /// <summary>
    /// Time.time at Throw, the base for re-enabling player collisions.
    /// </summary>
    private float thrownTime;

    [Header("Visual Effects")]
    public ParticleSystem explosionEffect;
    public GameObject explosionEffectPrefab;
    [Header("Visual Settings")]
    public float spinSpeed = 360f;
    public bool randomSpinDirection = true;

    [Header("Collision Settings")]
    public float playerCollisionDelay = 0.3f;
    /// <summary>
    /// Either +1 or -1, and it multiplies spinSpeed in Update.
    /// </summary>
    private float spinDirection = 1f;
    /// <summary>
    /// NameToLayer returns -1 when no "Player" layer exists, which turns off both the ignore step
    /// in Start and the restore step in Update.
    /// </summary>
    private int playerLayer;
    private bool playerCollisionEnabled = false;
    public float minCollisionVelocity = 2f;

    [Header("Audio")]
    public AudioClip explosionSound;
    public AudioClip collisionSound;
    public float collisionSoundCooldown = 0.1f;
    public float collisionSoundVolume = 0.5f;
    /// <summary>
    /// Starts at 0, so a bounce in the first collisionSoundCooldown seconds of play stays silent.
    /// </summary>
    private float lastCollisionSoundTime;

    [Header("Force Feedback")]
    public bool enableRumble = true;
    public float maxRumbleIntensity = 1.0f;
    public float rumbleDuration = 0.5f;
    public float rumbleFeedbackRange = 15f;
    public float minRumbleIntensity = 0.15f;
    /// <summary>
    /// Runs from 1 at distance factor 0 down to 0.2 at factor 1, and is multiplied into the lerped
    /// rumble intensity.
    /// </summary>
    public AnimationCurve rumbleFalloff = AnimationCurve.EaseInOut(0f, 1f, 1f, 0.2f);

    private Rigidbody2D rb;
    private bool hasExploded = false;
    private bool isThrown = false;
    private PlayerController registeredPlayer;

    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        // Without this the grenade would fall while held, before Throw sets gravityScale to 1.
        rb.gravityScale = 0;
        playerLayer = LayerMask.NameToLayer("Player");
        impulseSource = GetComponent<CinemachineImpulseSource>();
    }

    void Start()
    {
        // Ignore collisions with player until the post-throw delay has passed
        if (playerLayer != -1)
        {
            DisablePlayerCollision();
        }
    }

    private void DisablePlayerCollision()
    {
        // Matches by tag, not layer, and uses only the first Collider2D on each tagged object.
        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        foreach (GameObject player in players)
        {
            Collider2D playerCollider = player.GetComponent<Collider2D>();
            Collider2D grenadeCollider = GetComponent<Collider2D>();
            if (playerCollider != null && grenadeCollider != null)
            {
                Physics2D.IgnoreCollision(grenadeCollider, playerCollider, true);
            }
        }
    }

    private void EnablePlayerCollision()
    {
        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        foreach (GameObject player in players)
        {
            Collider2D playerCollider = player.GetComponent<Collider2D>();
            Collider2D grenadeCollider = GetComponent<Collider2D>();
            if (playerCollider != null && grenadeCollider != null)
            {
                Physics2D.IgnoreCollision(grenadeCollider, playerCollider, false);
            }
        }
    }

    void Update()
    {
        // Update fuse timer
        if (timerStarted && !hasExploded)
        {
            // With a fuse of 3 s at 60 fps, about 180 frames pass before the value reaches 0 and
            // Explode fires.
            currentFuseTime -= Time.deltaTime;
            if (currentFuseTime <= 0)
            {
                Explode();
            }
        }

        // Update spin
        if (isThrown && !hasExploded)
        {
            // spinSpeed is in degrees per second, so 360 with direction -1 gives one full
            // clockwise turn each second.
            transform.Rotate(0, 0, spinSpeed * spinDirection * Time.deltaTime);
        }

        // Check if we should enable player collision
        if (isThrown && !playerCollisionEnabled && playerLayer != -1)
        {
            // Thrown at 5.0 s with a 0.3 s delay, collisions come back on the first frame at or
            // after 5.3 s. The flag keeps this from running again.
            if (Time.time >= thrownTime + playerCollisionDelay)
            {
                EnablePlayerCollision();
                playerCollisionEnabled = true;
            }
        }
    }

    public void Initialize(float fuseTime)
    {
        // The fuse can start here while the grenade is still held, so a long charge shortens its
        // flight time.
        currentFuseTime = fuseTime;
        timerStarted = true;
    }

    public void RegisterPlayer(PlayerController player)
    {
        registeredPlayer = player;
    }

    public void Throw(Vector2 direction, float throwForce)
    {
        isThrown = true;
        thrownTime = Time.time;
        
        // Enable gravity
        rb.gravityScale = 1;
        
        // Apply throw force
        rb.velocity = direction.normalized * throwForce;
        
        // Determine spin direction
        if (randomSpinDirection)
        {
            // Random.value lies in [0, 1], so each direction has about an even chance.
            spinDirection = Random.value > 0.5f ? 1 : -1;
        }
    }

    /// <summary>
    /// Only plays bounce sounds; contact never triggers an explosion.
    /// </summary>
    void OnCollisionEnter2D(Collision2D collision)
    {
        // Check for bounce impact sound
        if (isThrown && !hasExploded)
        {
            // Check cooldown
            if (Time.time - lastCollisionSoundTime < collisionSoundCooldown)
                return;

            // Get collision velocity
            float impactVelocity = collision.relativeVelocity.magnitude;
            
            // Only play sound for impacts above threshold
            if (impactVelocity >= minCollisionVelocity && collisionSound != null)
            {
                // Scale volume based on impact velocity
                float velocityScale = Mathf.Clamp01(impactVelocity / 10f); // Adjust divisor to change sensitivity
                // An impact of 6 gives a scale of 0.6 and, with the default 0.5 volume, 0.3.
                // Impacts of 10 or more play at full collisionSoundVolume.
                float finalVolume = collisionSoundVolume * velocityScale;
                
                // Play the collision sound with calculated volume
                AudioSource.PlayClipAtPoint(collisionSound, transform.position, finalVolume);
                // Only played sounds restart the cooldown, so soft bumps below
                // minCollisionVelocity don't suppress the next audible one.
                lastCollisionSoundTime = Time.time;

                Debug.Log($"Grenade collision sound played - Velocity: {impactVelocity:F2}, Volume: {finalVolume:F2}");
            }
        }
    }

    void Explode()
    {
        // Update can reach this again before the deferred Destroy takes effect, so the flag stops
        // a second explosion.
        if (hasExploded) return;
        hasExploded = true;

        // Play explosion effect
        if (explosionEffectPrefab != null)
        {
            // The prefab takes precedence over the child particle system, and the camera impulse
            // fires only on this branch.
            GameObject explosion = Instantiate(explosionEffectPrefab, transform.position, Quaternion.identity);
            if (impulseSource != null)
                impulseSource.GenerateImpulse();
            // Removed after a fixed 2 s, whatever the effect's own length.
            Destroy(explosion, 2f);
        }
        else if (explosionEffect != null)
        {
            // Unparenting lets the child effect outlive the Destroy(gameObject) at the end of
            // Explode.
            explosionEffect.transform.parent = null;
            explosionEffect.Play();
            Destroy(explosionEffect.gameObject, explosionEffect.main.duration);
        }

        // Play explosion sound
        if (explosionSound != null)
        {
            // PlayClipAtPoint creates its own temporary source, so the sound keeps playing after
            // the grenade is destroyed.
            AudioSource.PlayClipAtPoint(explosionSound, transform.position);
        }

        // Trigger rumble based on distance
        TriggerExplosionRumble();

        // Deal damage
        DealExplosionDamage();

        // Destroy the grenade
        Destroy(gameObject);
    }

    /// <summary>
    /// Example with range 15 at distance 7.5: the factor is 0.5, the lerp of 1 and 0.15 gives
    /// 0.575, the curve at 0.5 gives 0.6, so the intensity is 0.345 and the second motor gets
    /// 0.276.
    /// </summary>
    private void TriggerExplosionRumble()
    {
        // registeredPlayer is set only by RegisterPlayer after a throw, so a grenade that explodes
        // while still held gives no rumble.
        if (!enableRumble || registeredPlayer == null) return;

        // Calculate distance to player (gun)
        float distanceToPlayer = Vector2.Distance(transform.position, registeredPlayer.transform.position);

        // Beyond range the player still gets the minimum intensity, at half duration.
        if (distanceToPlayer <= rumbleFeedbackRange)
        {
            // Calculate distance factor (0 at the explosion, 1 at max range)
            float distanceFactor = Mathf.Clamp01(distanceToPlayer / rumbleFeedbackRange);
            
            // Use linear interpolation between max and min intensity based on distance
            float rumbleIntensity = Mathf.Lerp(maxRumbleIntensity, minRumbleIntensity, distanceFactor);
            
            // Apply the rumble curve
            rumbleIntensity *= rumbleFalloff.Evaluate(distanceFactor);

            // Ensure minimum feedback
            rumbleIntensity = Mathf.Max(rumbleIntensity, minRumbleIntensity);

            // Apply the calculated intensity
            registeredPlayer.TriggerRumble(
                rumbleIntensity, 
                rumbleIntensity * 0.8f, // Second motor slightly weaker
                rumbleDuration
            );

            Debug.Log($"Explosion rumble triggered at distance {distanceToPlayer:F2} with intensity {rumbleIntensity:F2}");
        }
        else
        {
            // For explosions outside max range, give minimal feedback
            registeredPlayer.TriggerRumble(
                minRumbleIntensity,
                minRumbleIntensity * 0.8f,
                rumbleDuration * 0.5f // Shorter duration for distant explosions
            );
            Debug.Log($"Explosion rumble triggered (far) at distance {distanceToPlayer:F2} with minimum intensity");
        }
    }

    /// <summary>
    /// Distance is measured to each collider's transform position, not its edge, so an object whose
    /// centre is outside the radius gets zero damage and force. An object with several matching
    /// colliders is processed once per collider.
    /// </summary>
    void DealExplosionDamage()
    {
        // Get all colliders within explosion radius
        Collider2D[] affectedColliders = Physics2D.OverlapCircleAll(transform.position, explosionRadius, damageableLayers);
        
        Debug.Log($"Explosion detected {affectedColliders.Length} objects in radius");

        foreach (Collider2D col in affectedColliders)
        {
            Debug.Log($"Checking collision with: {col.gameObject.name}");
            
            // Handle damage
            Damageable damageable = col.GetComponent<Damageable>();
            if (damageable != null)
            {
                // Calculate damage based on distance
                float distance = Vector2.Distance(transform.position, col.transform.position);
                float damagePercent = Mathf.Clamp01(1f - (distance / explosionRadius));
                // With radius 5, damage 50 and distance 2, the percent is 0.6, giving 30 damage.
                int finalDamage = Mathf.RoundToInt(explosionDamage * damagePercent);
                
                Debug.Log($"Dealing {finalDamage} damage to {col.gameObject.name}");
                
                // Calculate knockback direction
                Vector2 knockback = (col.transform.position - transform.position).normalized * explosionForce;
                
                // Apply damage and knockback
                damageable.Hit(finalDamage, knockback);
            }
            else
            {
                Debug.Log($"No Damageable component on {col.gameObject.name}");
            }

            // Handle physics force
            Rigidbody2D rb = col.GetComponent<Rigidbody2D>();
            // This local shadows the grenade's own rb field. Objects with both components get the
            // Hit knockback argument and this impulse as well.
            if (rb != null)
            {
                Vector2 forceDirection = (col.transform.position - transform.position).normalized;
                float distance = Vector2.Distance(transform.position, col.transform.position);
                float forceStrength = Mathf.Clamp01(1f - (distance / explosionRadius));
                // The impulse is scaled by the same falloff as damage, so with force 10 at 60% the
                // impulse is 6, while the Hit knockback above is always the full explosionForce.
                rb.AddForce(forceDirection * explosionForce * forceStrength, ForceMode2D.Impulse);
                Debug.Log($"Applied force to {col.gameObject.name}");
            }
        }
    }

    // Remaining fuse time, used by visual effects
    public float GetRemainingFuseTime()
    {
        // Returns 0 before Initialize, which GrenadeVisualFeedback treats as outside the danger
        // window.
        return currentFuseTime;
    }

    // True during the last second of the fuse
    public bool IsDangerZone()
    {
        // The timerStarted check keeps the default 0 from counting as danger before Initialize.
        return timerStarted && currentFuseTime < 1f;
    }

    // Debug visualization
    void OnDrawGizmosSelected()
    {
        // Draw explosion radius
        Gizmos.color = Color.red;
        // Damage reach, matching the OverlapCircleAll radius.
        Gizmos.DrawWireSphere(transform.position, explosionRadius);

        // Draw rumble feedback range
        Gizmos.color = Color.yellow;
        // Beyond this circle the rumble drops to its minimum at half duration.
        Gizmos.DrawWireSphere(transform.position, rumbleFeedbackRange);

        // If in play mode and danger zone, draw an extra indicator
        if (Application.isPlaying && IsDangerZone())
        {
            Gizmos.color = Color.red;
            // Drawn 20% larger than the blast radius so it stands apart from the red radius
            // circle.
            Gizmos.DrawWireSphere(transform.position, explosionRadius * 1.2f);
        }
    }
}
