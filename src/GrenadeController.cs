using UnityEngine;
using UnityEngine.InputSystem;

public class GrenadeController : MonoBehaviour
{
    [Header("Grenade Prefab")]
    public GameObject grenadePrefab;

    [Header("Throw Settings")]
    public Transform throwPoint;
    public float minThrowForce = 5f;
    public float maxThrowForce = 20f;
    public float throwAngle = 45f;

    [Header("Charge Settings")]
    public float minChargeTime = 0.2f;
    public float maxChargeTime = 2f;
    public float maxFuseTime = 3f;

    [Header("Cooldown")]
    public float throwCooldown = 1f;
    /// <summary>
    /// Negative infinity lets the first throw pass the cooldown check immediately.
    /// </summary>
    private float lastThrowTime = -Mathf.Infinity;

    [Header("Visual Feedback")]
    public bool showTrajectory = true;
    public LineRenderer trajectoryLine;
    public int trajectoryPoints = 20;
    public float trajectoryTimeStep = 0.1f;
    public string trajectorySortingLayer = "Default";
    public int trajectorySortingOrder = 10;

    [Header("Force Feedback")]
    public bool enableThrowRumble = true;
    public float throwRumbleIntensity = 0.2f;
    public float throwRumbleDuration = 0.1f;

    private GameObject currentGrenade;
    private float chargeStartTime;
    private bool isCharging = false;
    private PlayerController playerController;

    void Awake()
    {
        playerController = GetComponent<PlayerController>();
        
        // Setup trajectory line if needed
        if (showTrajectory && trajectoryLine == null)
        {
            GameObject lineObj = new GameObject("TrajectoryLine");
            lineObj.transform.parent = transform;
            trajectoryLine = lineObj.AddComponent<LineRenderer>();
            trajectoryLine.startWidth = 0.05f;
            trajectoryLine.endWidth = 0.05f;
            // The count is fixed at creation. Changing trajectoryPoints later needs positionCount
            // updated or SetPosition goes out of range.
            trajectoryLine.positionCount = trajectoryPoints;
            trajectoryLine.enabled = false;
            // Sprites/Default is used so the vertex colours (white to black) display without a
            // custom material.
            trajectoryLine.material = new Material(Shader.Find("Sprites/Default"));
            trajectoryLine.startColor = Color.white;
            trajectoryLine.endColor = Color.black;
            trajectoryLine.sortingLayerName = trajectorySortingLayer;
            trajectoryLine.sortingOrder = trajectorySortingOrder;
        }
        else if (trajectoryLine != null)
        {
            trajectoryLine.positionCount = trajectoryPoints;
            trajectoryLine.sortingLayerName = trajectorySortingLayer;
            trajectoryLine.sortingOrder = trajectorySortingOrder;
        }
    }

    void Update()
    {
        if (isCharging && currentGrenade != null)
        {
            UpdateGrenadePosition();
            if (showTrajectory && trajectoryLine != null)
            {
                DrawTrajectory();
            }
        }
    }

    // Keep the held grenade synced to the throw point after other updates
    void LateUpdate()
    {
        if (isCharging && currentGrenade != null)
        {
            // Repeated after other updates so the held grenade does not lag a throw point moved
            // later in the frame.
            UpdateGrenadePosition();
        }
    }

    public void OnGrenadeThrow(InputAction.CallbackContext context)
    {
        // Input is ignored when the player is dead or unable to move.
        if (!playerController.IsAlive || !playerController.CanMove)
            return;

        // Pressing starts the charge and releasing throws, so the hold time sets the force.
        if (context.started && CanThrow())
        {
            StartCharge();
        }
        else if (context.canceled && isCharging)
        {
            ThrowGrenade();
        }
    }

    private bool CanThrow()
    {
        if (GameManager.Instance == null || GameManager.Instance.grenades <= 0)
            return false;

        return Time.time >= lastThrowTime + throwCooldown && !isCharging;
    }

    private void StartCharge()
    {
        // Re-checked because StartCharge may run without CanThrow.
        if (GameManager.Instance == null || GameManager.Instance.grenades <= 0)
            return;

        isCharging = true;
        chargeStartTime = Time.time;
        
        // Spawn grenade at throw point
        Vector3 spawnPos = throwPoint != null ? throwPoint.position : transform.position;
        // The grenade is spawned at press time, so its fuse starts then and a long hold eats into
        // the flight time.
        currentGrenade = Instantiate(grenadePrefab, spawnPos, Quaternion.identity);
        
        // Initialize grenade timer
        Grenade grenadeScript = currentGrenade.GetComponent<Grenade>();
        if (grenadeScript != null)
        {
            grenadeScript.Initialize(maxFuseTime);
        }

        // Make grenade kinematic while charging
        Rigidbody2D rb = currentGrenade.GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            // Simulation is off so the body ignores gravity and collisions while it is placed by
            // hand each frame.
            rb.simulated = false;
            rb.isKinematic = true;
            rb.velocity = Vector2.zero;
            rb.angularVelocity = 0f;
        }

        // Ensure collider is disabled during charging and position can be updated
        Collider2D collider = currentGrenade.GetComponent<Collider2D>();
        if (collider != null)
        {
            collider.enabled = false;
        }

        // Enable trajectory line
        if (trajectoryLine != null)
        {
            trajectoryLine.enabled = true;
        }
    }

    private void ThrowGrenade()
    {
        if (currentGrenade == null)
            return;

        // Calculate throw force based on charge time
        float chargeTime = Mathf.Clamp(Time.time - chargeStartTime, minChargeTime, maxChargeTime);
        // The charge is clamped before dividing. With min 0.2 and max 2, a quick tap gives 0.1 of
        // the force range: 5 plus 0.1 times 15 gives 6.5.
        float chargePercent = chargeTime / maxChargeTime;
        float throwForce = Mathf.Lerp(minThrowForce, maxThrowForce, chargePercent);

        // Calculate throw direction
        float angleInRadians = throwAngle * Mathf.Deg2Rad;
        // Use player's facing direction from PlayerController
        int direction = playerController.IsFacingRight ? 1 : -1;
        // With the default 45 degrees this is about (±0.707, 0.707). Facing only flips x.
        Vector2 throwDirection = new Vector2(Mathf.Cos(angleInRadians) * direction, Mathf.Sin(angleInRadians));

        // Re-enable collider for physics
        Collider2D collider = currentGrenade.GetComponent<Collider2D>();
        if (collider != null)
        {
            collider.enabled = true;
        }

        // Re-enable physics and apply throw force
        Rigidbody2D rb = currentGrenade.GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            rb.isKinematic = false;
            rb.simulated = true;
            // Cleared before Throw sets the launch velocity, so nothing carries over from the held
            // state.
            rb.velocity = Vector2.zero; // Reset any existing velocity
            rb.angularVelocity = 0f;    // Reset any existing rotation
        }

        // Get grenade script and initiate the throw
        Grenade grenadeScript = currentGrenade.GetComponent<Grenade>();
        if (grenadeScript != null)
        {
            grenadeScript.Throw(throwDirection, throwForce);
            grenadeScript.RegisterPlayer(playerController);
        }

        // Use up a grenade
        if (GameManager.Instance != null)
        {
            // One grenade is spent only on release; cancelling a charge spends none.
            GameManager.Instance.ModifyGrenades(-1);
        }

        // Trigger throw rumble on the right motor only
        if (enableThrowRumble && playerController != null)
        {
            playerController.TriggerRumble(
                0f,  // Always exactly zero for left motor
                throwRumbleIntensity,
                throwRumbleDuration
            );
        }

        // Reset state
        isCharging = false;
        currentGrenade = null;
        // The cooldown starts at release, not at press.
        lastThrowTime = Time.time;

        // Hide trajectory
        if (trajectoryLine != null)
        {
            trajectoryLine.enabled = false;
        }
    }

    private void UpdateGrenadePosition()
    {
        if (currentGrenade != null)
        {
            Vector3 throwPos = throwPoint != null ? throwPoint.position : transform.position;
            currentGrenade.transform.position = throwPos;
            
            // Also update rigidbody position
            Rigidbody2D rb = currentGrenade.GetComponent<Rigidbody2D>();
            if (rb != null)
            {
                // Both are set because the body is not simulated while held, and the transform
                // alone may not move it.
                rb.position = throwPos;
            }
        }
    }

    private void DrawTrajectory()
    {
        if (trajectoryLine == null || currentGrenade == null)
            return;

        // Calculate current throw parameters
        float chargeTime = Mathf.Clamp(Time.time - chargeStartTime, minChargeTime, maxChargeTime);
        float chargePercent = chargeTime / maxChargeTime;
        float throwForce = Mathf.Lerp(minThrowForce, maxThrowForce, chargePercent);

        // Calculate throw direction
        float angleInRadians = throwAngle * Mathf.Deg2Rad;
        int direction = playerController.IsFacingRight ? 1 : -1;
        Vector2 throwDirection = new Vector2(Mathf.Cos(angleInRadians) * direction, Mathf.Sin(angleInRadians));
        
        // Calculate initial velocity
        Vector2 velocity = throwDirection.normalized * throwForce;

        // Use throw point as starting position
        Vector3 startPos = throwPoint != null ? throwPoint.position : transform.position;

        // Calculate points along the trajectory starting from the actual start position
        for (int i = 0; i < trajectoryPoints; i++)
        {
            // This matches Throw's launch from the same point and speed with gravity scale 1.
            // Bounces and drag are not modelled.
            float timeStep = i * trajectoryTimeStep;
            
            // Calculate position using physics equation starting from start position
            Vector3 point = startPos + (Vector3)(velocity * timeStep);
            
            // Apply gravity to y-position
            point.y += 0.5f * Physics2D.gravity.y * timeStep * timeStep;

            trajectoryLine.SetPosition(i, point);
        }
    }

    // Charge percentage for UI feedback
    public float GetChargePercent()
    {
        if (!isCharging)
            return 0f;

        // The start time is not clamped to the minimum, unlike the force calculation, so the UI
        // reads 0 at press while the throw uses at least the minimum.
        return Mathf.Clamp01((Time.time - chargeStartTime) / maxChargeTime);
    }

    // Whether a grenade is currently being charged
    public bool IsCharging()
    {
        return isCharging;
    }

    // Cancel the current charge and discard the held grenade
    public void CancelGrenade()
    {
        if (currentGrenade != null)
        {
            // Destroying the held grenade stops its fuse, so it never explodes. No ammo is
            // consumed.
            Destroy(currentGrenade);
            currentGrenade = null;
        }
        
        isCharging = false;
        
        if (trajectoryLine != null)
        {
            trajectoryLine.enabled = false;
        }
    }
}
