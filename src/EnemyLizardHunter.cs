/*
 * Drives a 2D enemy that patrols at walkSpeed, turning at walls and cliffs, until it finds a live
 * Player-tagged object, then hunts at huntSpeed while facing that player until the player's
 * Damageable reports dead or the reference is lost. Each frame, Update handles death first, then
 * picks the hunting state, logs the player's ground positions, checks for camping, sets the
 * attack-target flag and looks for vertical teleports; FixedUpdate then applies turning and
 * horizontal velocity. Teleports run through one coroutine that sets isTeleporting and is stored
 * in activeTeleportCoroutine, which the death branch cancels. The rolling list of logged player
 * positions feeds both the vertical teleport search and the anti-camp nearby search, and
 * StopHunting clears it. On death the collider is reshaped, boss objects are shown, and the sprite
 * fades before the object is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Awake also fetches an Animator and a SpriteRenderer and the code uses them without null checks,
/// so the object needs those too; the CapsuleCollider2D is optional because ShrinkCollider and the
/// gizmo code test it for null.
/// </summary>
[RequireComponent(typeof(Rigidbody2D), typeof(TouchingDirections), typeof(Damageable))]
public class EnemyLizardHunter : MonoBehaviour
{
    [Header("Boss Settings")]
    [Tooltip("Enable this to make this enemy a boss")]
    public bool isBoss = false;
    [Tooltip("GameObjects to unhide when boss dies")]
    public GameObject[] objectsToUnhideOnDeath;
    
    // Private
    private float flipCooldown = 0f;
    private const float flipCooldownDuration = 1f;
    /// <summary>
    /// Latch that makes the death branch in Update run once; on later frames a dead hunter returns
    /// straight away.
    /// </summary>
    private bool hasShrunkenCollider = false;
    /// <summary>
    /// FadeOutAndDestroy waits this long before fading and then fades over fadeDuration, so with
    /// the defaults the object is destroyed about 2 + 1 = 3 seconds after death.
    /// </summary>
    public float deathDelay = 2f;
    public float fadeDuration = 1f;
    /// <summary>
    /// Set by the first run of FadeOutAndDestroy so a second run returns at once.
    /// </summary>
    private bool isFading = false;
    private SpriteRenderer spriteRenderer;
    public float walkSpeed = 4f;
    public float huntSpeed = 6f;
    /// <summary>
    /// Lerp factor applied to horizontal velocity each physics step while CanMove is false: 4
    /// becomes 4 × 0.95 = 3.8, and after ten steps it is about 2.39.
    /// </summary>
    public float walkStopRate = 0.05f;
    /// <summary>
    /// Update reads detectedColliders[0] and calls GetComponent&lt;Damageable&gt;() on it without a
    /// null check, so the first collider this zone reports has to carry a Damageable.
    /// </summary>
    public DetectionZone attackZone;
    /// <summary>
    /// During patrol, a grounded hunter turns around when this zone reports no colliders, which the
    /// code treats as no ground ahead.
    /// </summary>
    public DetectionZone cliffDetectionZone;
    /// <summary>
    /// Optional, because it is null-checked; only a collider tagged Player with a live Damageable
    /// counts as a detection.
    /// </summary>
    public DetectionZone huntingZone;
    /// <summary>
    /// Layers that the downward raycast in HasGroundBelow can hit; every teleport target chosen
    /// from a search has to pass that test.
    /// </summary>
    public LayerMask groundLayer;

    // Hunter specific
    public enum HunterState
    {
        Patrol,
        Hunting,
        Attacking
    }

    [Header("Debug Info (Read Only)")]
    [SerializeField] private HunterState currentState = HunterState.Patrol;
    /// <summary>
    /// Set when the player is detected or hits the hunter, and cleared by StopHunting. The hunting
    /// branches of Update dereference it only after they check it for null.
    /// </summary>
    private Transform playerTransform;
    private Vector2 lastKnownPlayerPosition;
    /// <summary>
    /// Serialized for display only; it is refreshed every frame while hunting.
    /// </summary>
    [SerializeField] private float distanceToPlayer;
    
    /// <summary>
    /// Radius of the fallback distance check in UpdateHuntingState, also drawn as the yellow wire
    /// sphere.
    /// </summary>
    public float huntingRange = 15f;
    public float verticalTeleportCheckDistance = 8f; // How far to check for vertical teleport opportunity
    /// <summary>
    /// CheckVerticalTeleport compares this with lastTeleportTime, which the anti-camp teleport also
    /// sets, so an anti-camp jump delays the next vertical jump as well.
    /// </summary>
    public float verticalTeleportCooldown = 3f; // Cooldown between teleports
    /// <summary>
    /// Starts far in the past so the first cooldown check passes at once: Time.time − (−999) is
    /// well above 3.
    /// </summary>
    private float lastTeleportTime = -999f;
    /// <summary>
    /// Gates the log calls. The checks that run every frame also use Time.frameCount modulo 60 or
    /// 120 to log only about once per second or two.
    /// </summary>
    public bool debugMode = true;

    // Player tracking
    private List<TrackedPosition> playerGroundPositions = new List<TrackedPosition>();
    private const int maxTrackedPositions = 10;
    /// <summary>
    /// The player's position on the previous tracking frame; Vector2.zero is the "not started"
    /// value that StopHunting restores so tracking seeds itself again.
    /// </summary>
    private Vector2 lastPlayerPosition = Vector2.zero;
    /// <summary>
    /// Time of the last logging attempt; positionLogInterval is measured from this value.
    /// </summary>
    private float lastPositionLogTime = 0f;
    /// <summary>
    /// Also used as the radius of the wire spheres drawn at logged positions.
    /// </summary>
    private const float positionLogInterval = 0.3f; // Log position every 0.3 seconds
    /// <summary>
    /// Used in two tests: the player's vertical change since the previous frame (grounded or not)
    /// and the height change against the last logged entry (valid for teleport or not).
    /// </summary>
    private const float groundHeightTolerance = 0.5f; // Height difference to consider "same level"

    // Anti-camping system
    [Header("Anti-Camping Settings")]
    [Tooltip("Enable anti-camping detection system")]
    public bool enableAntiCamping = true;
    
    [Tooltip("Radius in units to detect if player is camping")]
    [Range(0f, 10f)]
    public float campingDetectionRadius = 3f;
    
    [Tooltip("Time in seconds before triggering anti-camp teleport")]
    [Range(0f, 30f)]
    public float campingTimeThreshold = 8f;
    
    [Tooltip("Teleport directly on player (true) or nearby (false)")]
    public bool teleportOnPlayer = true;
    
    [Tooltip("If teleporting nearby, horizontal offset distance from player")]
    [Range(2f, 10f)]
    public float nearbyTeleportDistance = 3f;
    
    [Tooltip("Color of the camping detection circle in gizmos")]
    public Color campingWarningColor = Color.red;
    
    /// <summary>
    /// Time at which the player entered the current camping circle.
    /// </summary>
    private float playerCampingStartTime = 0f;
    /// <summary>
    /// Centre of the camping circle; Vector2.zero means not yet seeded, and StopHunting puts it
    /// back to that value.
    /// </summary>
    private Vector2 playerCampingPosition = Vector2.zero;
    /// <summary>
    /// Set when the camping threshold is reached so only one anti-camp teleport starts per camp.
    /// While it is set, CheckVerticalTeleport is not called.
    /// </summary>
    private bool isCamping = false;

    // Teleport state tracking
    private Coroutine activeTeleportCoroutine = null;
    /// <summary>
    /// True for the whole run of TeleportToPosition; the manual test, the vertical check and
    /// AntiCampTeleport each refuse to start a teleport while it is set.
    /// </summary>
    private bool isTeleporting = false;
    
    /// <summary>
    /// Length of each teleport phase; with the defaults plus the 0.1 s pause between them, one
    /// teleport takes about 0.7 s.
    /// </summary>
    public float teleportFadeOutDuration = 0.3f;
    public float teleportFadeInDuration = 0.3f;
    /// <summary>
    /// The sprite is tinted toward this colour while fading out and back from it while fading in.
    /// </summary>
    public Color teleportColor = new Color(0.5f, 0f, 1f, 1f); // Purple

    [Header("Collider Gizmo Debug")]
    public bool drawColliderGizmos = true;
    /// <summary>
    /// Colours for the two capsule outlines that DrawOffsetColliderGizmos draws: the live collider
    /// and the shape used after death.
    /// </summary>
    public Color colliderCurrentColor = new Color(0f, 1f, 0f, 0.9f);
    public Color colliderShrunkPreviewColor = new Color(1f, 0f, 1f, 0.9f);

    /// <summary>
    /// Shape that ShrinkCollider gives the capsule at death; the gizmo code draws the same values
    /// as a preview.
    /// </summary>
    [SerializeField] private Vector2 shrunkColliderOffset = new Vector2(0.9314284f, -1.080723f);
    [SerializeField] private Vector2 shrunkColliderSize = new Vector2(3.093381f, 0.3781498f);
    [SerializeField] private CapsuleDirection2D shrunkColliderDirection = CapsuleDirection2D.Horizontal;

    public enum WalkableDirection { Left, Right }

    /// <summary>
    /// Awake swaps this value, so at runtime the hunter starts facing the opposite way from the
    /// direction set in the Inspector.
    /// </summary>
    [SerializeField] private WalkableDirection _walkDirection = WalkableDirection.Right;
    /// <summary>
    /// The setter acts only on a real change. It mirrors the object by negating localScale.x and
    /// updates walkDirectionVector, which FixedUpdate multiplies by the speed.
    /// </summary>
    public WalkableDirection WalkDirection
    {
        get { return _walkDirection; }

        set
        {
            if (_walkDirection != value)
            {
                // Negating the current x scale assumes its sign still matches the old direction;
                // Awake sets that sign explicitly for this reason.
                gameObject.transform.localScale = new Vector2(gameObject.transform.localScale.x * -1, gameObject.transform.localScale.y);
                if (value == WalkableDirection.Right)
                {
                    walkDirectionVector = Vector2.right;
                }
                else if (value == WalkableDirection.Left)
                {
                    walkDirectionVector = Vector2.left;
                }
            }

            _walkDirection = value;
        }
    }

    /// <summary>
    /// Public backing field; setting HasTarget also copies the value into the animator's hasTarget
    /// parameter.
    /// </summary>
    public bool _hasTarget = false;
    private Vector2 walkDirectionVector = Vector2.right;

    public bool HasTarget
    {
        get { return _hasTarget; }
        private set
        {
            _hasTarget = value;
            animator.SetBool(AnimationStrings.hasTarget, value);
        }
    }

    /// <summary>
    /// Read from an animator parameter, so the animation states decide when FixedUpdate may drive
    /// the hunter.
    /// </summary>
    public bool CanMove
    {
        get { return animator.GetBool(AnimationStrings.canMove); }
    }

    /// <summary>
    /// Stored as an animator float; the setter clamps it at zero, so Update's countdown stops at 0
    /// instead of going negative (0.02 − 0.033 gives 0).
    /// </summary>
    public float AttackCooldown
    {
        get { return animator.GetFloat(AnimationStrings.attackCooldown); }
        private set
        {
            animator.SetFloat(AnimationStrings.attackCooldown, Mathf.Max(value, 0));
        }
    }

    // Components
    Rigidbody2D rb;
    Animator animator;
    TouchingDirections touchingDirections;
    Damageable damageable;
    CapsuleCollider2D capsuleCollider;

    /// <summary>
    /// Caches components, hides the boss objects, and sets the starting direction and scale sign.
    /// It has to run before Update and FixedUpdate use damageable, animator and spriteRenderer.
    /// </summary>
    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        animator = GetComponent<Animator>();
        touchingDirections = GetComponent<TouchingDirections>();
        damageable = GetComponent<Damageable>();
        capsuleCollider = GetComponent<CapsuleCollider2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        
        // Hide boss-related objects initially
        if (isBoss && objectsToUnhideOnDeath != null && objectsToUnhideOnDeath.Length > 0)
        {
            // Null entries in the array are skipped; the remaining objects stay hidden until
            // OnBossDeath.
            foreach (GameObject obj in objectsToUnhideOnDeath)
            {
                if (obj != null)
                {
                    obj.SetActive(false);
                    if (debugMode)
                        Debug.Log($"Boss {gameObject.name}: Hiding {obj.name} initially");
                }
            }
        }
        
        // Set initial direction
        _walkDirection = _walkDirection == WalkableDirection.Right ? WalkableDirection.Left : WalkableDirection.Right;
        // Set directly rather than through WalkDirection, because the setter would negate the
        // scale instead of setting it absolutely.
        walkDirectionVector = _walkDirection == WalkableDirection.Right ? Vector2.right : Vector2.left;
        
        // Initial facing direction
        if (_walkDirection == WalkableDirection.Left)
        {
            // Uses Mathf.Abs so the result does not depend on the sign of the scale in the prefab:
            // Left always gives a negative x, Right a positive x.
            gameObject.transform.localScale = new Vector2(-Mathf.Abs(gameObject.transform.localScale.x), gameObject.transform.localScale.y);
        }
        else
        {
            gameObject.transform.localScale = new Vector2(Mathf.Abs(gameObject.transform.localScale.x), gameObject.transform.localScale.y);
        }
    }

    /// <summary>
    /// The death check comes first and returns, so a dead hunter runs none of the later steps.
    /// UpdateHuntingState runs before position tracking, so a player found this frame is tracked in
    /// the same frame.
    /// </summary>
    private void Update()
    {
        // The first dead frame stops any teleport, reshapes the collider, handles the boss objects
        // and starts the fade; the latch keeps these from repeating.
        if (!damageable.IsAlive)
        {
            if (!hasShrunkenCollider)
            {
                // CANCEL any active teleport before dying
                if (activeTeleportCoroutine != null)
                {
                    // Stopping the coroutine keeps it from moving or recolouring the body. Its own
                    // cleanup then never runs, so the flag, the handle and the colour are reset
                    // here.
                    StopCoroutine(activeTeleportCoroutine);
                    activeTeleportCoroutine = null;
                    isTeleporting = false;
                    spriteRenderer.color = Color.white; // Reset color
                }

                ShrinkCollider();
                hasShrunkenCollider = true;
                
                // Handle boss death - unhide objects
                if (isBoss)
                {
                    OnBossDeath();
                }
                
                // FadeOutAndDestroy starts from spriteRenderer.color, which is white here if a
                // teleport was just cancelled.
                StartCoroutine(FadeOutAndDestroy());
            }
            return;
        }

        // MANUAL TELEPORT TEST (Press T key)
        if (Input.GetKeyDown(KeyCode.T) && playerTransform != null && !isTeleporting)
        {
            // Debug key: teleports to the newest logged position marked valid, without the ground
            // check that the other teleport paths apply.
            Debug.Log("=== MANUAL TELEPORT TEST ===");
            Debug.Log($"Player positions logged: {playerGroundPositions.Count}");
            
            // Find most recent VALID position
            TrackedPosition bestPosition = null;
            // Walks from the newest entry back to the oldest, so the first valid entry found is
            // the most recent one.
            for (int i = playerGroundPositions.Count - 1; i >= 0; i--)
            {
                if (playerGroundPositions[i].isValidForTeleport)
                {
                    bestPosition = playerGroundPositions[i];
                    break;
                }
            }
            
            if (bestPosition != null)
            {
                Debug.Log($"Teleporting to most recent VALID position: {bestPosition.position}");
                // The handle is stored so the death branch can stop this teleport.
                activeTeleportCoroutine = StartCoroutine(TeleportToPosition(bestPosition.position));
            }
            else
            {
                Debug.Log("No VALID positions logged yet!");
            }
        }

        UpdateHuntingState();
        
        // Track player position if hunting
        if (currentState == HunterState.Hunting && playerTransform != null)
        {
            // Only runs while hunting with a player, so the position log covers just the current
            // hunt.
            TrackPlayerPosition();
            
            // Check for camping
            if (enableAntiCamping)
            {
                // The camping check runs before the vertical teleport check in the same frame, so
                // once it sets isCamping, the vertical check is skipped that frame.
                CheckPlayerCamping();
            }
        }
        
        // Attack detection
        HasTarget = attackZone.detectedColliders.Count > 0 && attackZone.detectedColliders[0].GetComponent<Damageable>().IsAlive;
        
        // Counts the animator-held cooldown down in real time; the clamping setter stops it at
        // zero.
        if (AttackCooldown > 0)
        {
            AttackCooldown -= Time.deltaTime;
        }
        
        // Check for vertical teleport opportunities
        if (currentState == HunterState.Hunting && playerTransform != null && !isCamping)
        {
            // Skipped while a camping teleport is pending, so the two teleport systems do not
            // compete.
            CheckVerticalTeleport();
        }
    }

    // Handle boss death logic
    private void OnBossDeath()
    {
        // Runs once, from the death branch of Update; it reactivates what Awake hid.
        if (debugMode)
            Debug.Log($"Boss {gameObject.name} has been defeated!");
        
        // Unhide all assigned objects
        if (objectsToUnhideOnDeath != null && objectsToUnhideOnDeath.Length > 0)
        {
            foreach (GameObject obj in objectsToUnhideOnDeath)
            {
                if (obj != null)
                {
                    obj.SetActive(true);
                    if (debugMode)
                        Debug.Log($"Unhiding object: {obj.name}");
                }
            }
        }
        else
        {
            if (debugMode)
                Debug.LogWarning("Boss: No objects assigned to unhide on death!");
        }
    }

    /// <summary>
    /// Treats the player as grounded when their y has changed by at most 0.5 since the previous
    /// call; for example 1.0 to 1.3 counts, 1.0 to 1.8 does not. At most every 0.3 s, a grounded
    /// player who has moved more than 2 units from the last entry is logged. The previous-frame
    /// position is stored at the end of every call after the first.
    /// </summary>
    private void TrackPlayerPosition()
    {
        Vector2 currentPlayerPos = playerTransform.position;
        
        // Initialize last position on first track
        if (lastPlayerPosition == Vector2.zero)
        {
            // The first call only seeds the previous position and the timer; nothing is logged
            // until a later frame has something to compare against.
            lastPlayerPosition = currentPlayerPos;
            lastPositionLogTime = Time.time;
            
            if (debugMode)
            {
                Debug.Log($"Hunter: First position check at {currentPlayerPos}");
            }
            return;
        }

        // Calculate height difference
        float heightDiff = Mathf.Abs(currentPlayerPos.y - lastPlayerPosition.y);
        
        // Check if player is on ground
        bool isPlayerOnGround = heightDiff <= groundHeightTolerance;
        
        // DEBUG: Show height check
        if (debugMode && Time.frameCount % 60 == 0) // Every ~1 second
        {
            Debug.Log($"Hunter: Height check - Current: {currentPlayerPos.y:F2}, Last: {lastPlayerPosition.y:F2}, Diff: {heightDiff:F2}, OnGround: {isPlayerOnGround}");
        }
        
        // Track position if on ground and enough time has passed
        if (isPlayerOnGround && Time.time - lastPositionLogTime >= positionLogInterval)
        {
            // Only log if player has moved significantly OR this is a new position
            if (playerGroundPositions.Count == 0 || 
                Vector2.Distance(playerGroundPositions[playerGroundPositions.Count - 1].position, currentPlayerPos) > 2f)
            {
                // Determine if this position is VALID for teleport
                bool isValidForTeleport = false;
                
                // An entry is marked valid only if it is within 0.5 in height of the previous
                // entry: last y 2.0 and current 2.4 is valid, current 5.0 is logged but not valid.
                // The first entry is always valid.
                if (playerGroundPositions.Count == 0)
                {
                    // First position is always valid
                    isValidForTeleport = true;
                }
                else
                {
                    // Check if height is similar to previous position
                    Vector2 lastLoggedPos = playerGroundPositions[playerGroundPositions.Count - 1].position;
                    float heightFromLastLogged = Mathf.Abs(currentPlayerPos.y - lastLoggedPos.y);
                    
                    if (heightFromLastLogged <= groundHeightTolerance)
                    {
                        isValidForTeleport = true;
                        if (debugMode)
                        Debug.Log($"Hunter: ✓ VALID for teleport - same height as previous ({lastLoggedPos.y:F2})");
                    }
                    else
                    {
                        if (debugMode)
                            Debug.Log($"Hunter: ✗ NOT valid for teleport - different height. Last: {lastLoggedPos.y:F2}, Current: {currentPlayerPos.y:F2}");
                    }
                }
                
                // Log this position to permanent record
                TrackedPosition trackedPosition = new TrackedPosition(currentPlayerPos, isValidForTeleport, Time.time);
                // Appended at the end, which keeps the list in time order; the searches and the
                // debug key rely on that order.
                playerGroundPositions.Add(trackedPosition);

                if (debugMode)
                {
                    string validStatus = isValidForTeleport ? "★ VALID" : "○ TRACKED";
                    Debug.Log($"Hunter: {validStatus} position #{playerGroundPositions.Count} at {currentPlayerPos}");
                }
                
                // Keep only last N positions
                if (playerGroundPositions.Count > maxTrackedPositions)
                {
                    // Removes the oldest entry, so an eleventh add brings the count back to ten.
                    playerGroundPositions.RemoveAt(0);
                }
            }
            
            // The timer restarts even when nothing was logged because the player had not moved 2
            // units, so the next attempt comes 0.3 s later.
            lastPositionLogTime = Time.time;
        }
        else if (debugMode && Time.frameCount % 120 == 0 && !isPlayerOnGround)
        {
            // Logged only when the reason for skipping was the height change, not the interval.
            Debug.Log($"Hunter: Skipping position - player is in air (height diff: {heightDiff:F2})");
        }

        // Store for next frame
        lastPlayerPosition = currentPlayerPos;
    }

    // Anti-camping detection and response
    private void CheckPlayerCamping()
    {
        // Keeps a circle of campingDetectionRadius centred where the player was when the timer
        // started. If the player stays inside it for campingTimeThreshold seconds, one anti-camp
        // teleport starts. Leaving the circle moves its centre to the player and restarts the
        // timer.
        if (playerTransform == null)
            return;

        Vector2 currentPlayerPos = playerTransform.position;

        // Initialize camping position on first check
        if (playerCampingPosition == Vector2.zero)
        {
            // The first call only seeds the circle, so timing starts from this frame.
            playerCampingPosition = currentPlayerPos;
            playerCampingStartTime = Time.time;
            isCamping = false;
            return;
        }

        // Check if player is still within camping radius
        float distanceFromCampPos = Vector2.Distance(currentPlayerPos, playerCampingPosition);

        // The centre stays fixed while the player is inside: with radius 3, a player 2.5 units
        // from the centre keeps the timer running, and one at 3.1 recentres it.
        if (distanceFromCampPos <= campingDetectionRadius)
        {
            // Player is still in camping zone
            float campingDuration = Time.time - playerCampingStartTime;

            // Check if player has been camping long enough
            if (campingDuration >= campingTimeThreshold && !isCamping)
            {
                // Set before the coroutine starts so later frames do not start it again while the
                // teleport is in progress.
                isCamping = true;

                if (debugMode)
                    Debug.Log($"Hunter: Player has been CAMPING for {campingDuration:F1}s at {playerCampingPosition}! Initiating anti-camp teleport!");

                // TRIGGER ANTI-CAMP TELEPORT
                StartCoroutine(AntiCampTeleport());
            }
            else if (debugMode && Time.frameCount % 60 == 0)
            {
                Debug.Log($"Hunter: Player camping for {campingDuration:F1}s / {campingTimeThreshold}s");
            }
        }
        else
        {
            // Player moved outside camping radius - reset timer
            if (isCamping && debugMode)
                Debug.Log($"Hunter: Player stopped camping, resetting timer");
            
            // Recentering on exit means the player has to stay still again for the full threshold
            // to trigger a teleport.
            playerCampingPosition = currentPlayerPos;
            playerCampingStartTime = Time.time;
            isCamping = false;
        }
    }

    // Anti-camping teleport coroutine
    private IEnumerator AntiCampTeleport()
    {
        // Check if já está teleporting
        if (isTeleporting)
        {
            if (debugMode)
                Debug.Log("Hunter: Already teleporting, cancelling anti-camp");
            // Cleared so the camping check can start the anti-camp teleport once this one ends.
            isCamping = false;
            yield break;
        }

        // Picks a target, runs TeleportToPosition and waits for it, then recentres the camping
        // circle on the player and restarts the timer. Both branches end the same way, including
        // setting lastTeleportTime, which also holds back vertical teleports for the cooldown.
        if (debugMode)
            Debug.Log("Hunter: ANTI-CAMP TELEPORT INITIATED!");

        Vector2 teleportPos = Vector2.zero;

        // In on-player mode the target is the player's current position; otherwise
        // FindSafePositionNearPlayer searches and returns Vector2.zero when it finds nothing.
        if (teleportOnPlayer)
        {
            // Teleport directly on top of player
            teleportPos = playerTransform.position;
            
            if (debugMode)
                Debug.Log($"Hunter: Teleporting DIRECTLY ON PLAYER at {teleportPos}");
        }
        else
        {
            // Teleport near player (slightly offset)
            teleportPos = FindSafePositionNearPlayer();
            
            // Vector2.zero is the "not found" result of the search, so the log only runs when a
            // target was found.
            if (debugMode && teleportPos != Vector2.zero)
                Debug.Log($"Hunter: Teleporting NEAR player at {teleportPos} (player at {playerTransform.position})");
        }

        // Execute teleport
        if (teleportPos != Vector2.zero)
        {
            // Use the STORED coroutine reference
            activeTeleportCoroutine = StartCoroutine(TeleportToPosition(teleportPos));
            
            // Wait for it to complete
            yield return activeTeleportCoroutine;
            // The player may have died meanwhile, and StopHunting has then reset the camping state.
            if (playerTransform == null)
                yield break;

            // Reset camping timer after teleport
            playerCampingPosition = playerTransform.position;
            // The circle is recentred on where the player is after the teleport, so another jump
            // needs a new full camping period.
            playerCampingStartTime = Time.time;
            isCamping = false;
            lastTeleportTime = Time.time;
        }
        else
        {
            // Reached when the nearby search found nothing; it falls back to the player's
            // position, which is not given a ground check.
            if (debugMode)
                Debug.Log("Hunter: Could not find safe position near player for anti-camp teleport, teleporting on player instead");
            
            // Fallback: teleport on player
            activeTeleportCoroutine = StartCoroutine(TeleportToPosition(playerTransform.position));
            yield return activeTeleportCoroutine;
            // The player may have died meanwhile, and StopHunting has then reset the camping state.
            if (playerTransform == null)
                yield break;

            // Reset camping timer
            playerCampingPosition = playerTransform.position;
            playerCampingStartTime = Time.time;
            isCamping = false;
            lastTeleportTime = Time.time;
        }
    }

    // Find safe position near player for anti-camp teleport
    private Vector2 FindSafePositionNearPlayer()
    {
        // Tries horizontal offsets at the player's height in a fixed order. With a distance of 3
        // the order is +3, −3, +4.5, −4.5, +1.5, −1.5, and the first offset with ground within 2
        // units below it wins. Otherwise it falls back to logged positions. Vector2.zero means
        // failure.
        if (playerTransform == null)
            return Vector2.zero;

        Vector2 playerPos = playerTransform.position;

        // Try multiple horizontal offsets from player
        float[] offsets = new float[] 
        { 
            nearbyTeleportDistance,     // Right of player
            -nearbyTeleportDistance,    // Left of player
            nearbyTeleportDistance * 1.5f,  // Far right
            -nearbyTeleportDistance * 1.5f, // Far left
            nearbyTeleportDistance * 0.5f,  // Close right
            -nearbyTeleportDistance * 0.5f  // Close left
        };

        foreach (float offset in offsets)
        {
            // Keeps the player's y, so the hunter arrives level with the player.
            Vector2 testPos = new Vector2(playerPos.x + offset, playerPos.y);
            
            // Check if this position has ground below
            if (HasGroundBelow(testPos))
            {
                if (debugMode)
                    Debug.Log($"Hunter: Found safe anti-camp position at {testPos} (offset {offset} from player)");
                return testPos;
            }
        }

        // If can't find safe nearby position, use most recent logged position
        foreach (TrackedPosition trackedPos in playerGroundPositions)
        {
            // Walks the log from index 0, the oldest entry, and returns the first valid entry
            // within twice nearbyTeleportDistance (6 units by default) that has ground below it.
            if (trackedPos.isValidForTeleport && 
                Vector2.Distance(trackedPos.position, playerPos) <= nearbyTeleportDistance * 2f)
            {
                if (HasGroundBelow(trackedPos.position))
                {
                    if (debugMode)
                        Debug.Log($"Hunter: Using logged position {trackedPos.position} for anti-camp teleport");
                    return trackedPos.position;
                }
            }
        }

        if (debugMode)
            Debug.Log("Hunter: No safe anti-camp position found!");

        return Vector2.zero;
    }

    /// <summary>
    /// The order matters: a dead player ends the hunt first; a hunt with a player only refreshes
    /// the distance and facing and returns; a lost player ends the hunt; only a patrolling hunter
    /// scans the zone and then the distance to the player.
    /// </summary>
    private void UpdateHuntingState()
    {
        // Check if player is dead or doesn't exist
        if (playerTransform != null)
        {
            // Looked up every frame so the hunt ends on the frame the player's Damageable reports
            // dead.
            Damageable playerDamageable = playerTransform.GetComponent<Damageable>();
            if (playerDamageable != null && !playerDamageable.IsAlive)
            {
                if (debugMode)
                    Debug.Log("Hunter: Player died, returning to patrol mode");
                
                StopHunting();
                return;
            }
        }
        
        // If already hunting, always face the player
        if (currentState == HunterState.Hunting && playerTransform != null)
        {
            // Returning here means the detection scan is not repeated during a hunt, so the hunt
            // lasts until StopHunting.
            distanceToPlayer = Vector2.Distance(transform.position, playerTransform.position);
            FaceTarget(playerTransform.position);
            return;
        }
        
        // If we lose the player reference while hunting, stop hunting
        if (currentState == HunterState.Hunting && playerTransform == null)
        {
            if (debugMode)
                Debug.Log("Hunter: Lost player reference, returning to patrol mode");
            
            // Reached when the player reference compares equal to null, for example when the
            // player object has been destroyed.
            StopHunting();
            return;
        }
        
        // Not hunting yet - check for player detection
        GameObject detectedPlayer = null;
        
        // Check detection zone
        if (huntingZone != null && huntingZone.detectedColliders.Count > 0)
        {
            // Stops at the first live Player-tagged collider.
            foreach (Collider2D col in huntingZone.detectedColliders)
            {
                // Only a collider tagged Player that carries a live Damageable is the player.
                if (col.CompareTag("Player"))
                {
                    Damageable potentialPlayer = col.GetComponent<Damageable>();
                    if (potentialPlayer != null && potentialPlayer.IsAlive)
                    {
                        detectedPlayer = col.gameObject;
                        if (debugMode)
                        {
                            Debug.Log("Hunter: Player detected via hunting zone!");
                        }
                        break;
                    }
                }
            }
        }
        
        // Also check direct distance
        if (detectedPlayer == null)
        {
            // Fallback used when the zone is missing or found nothing; it looks up one
            // Player-tagged object and checks its distance.
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            if (player != null)
            {
                Damageable playerDamageable = player.GetComponent<Damageable>();
                if (playerDamageable != null && playerDamageable.IsAlive)
                {
                    float distance = Vector2.Distance(transform.position, player.transform.position);
                    // The range is measured centre to centre: with huntingRange 15, a player 14.9
                    // units away is detected and one 15.1 units away is not.
                    if (distance <= huntingRange)
                    {
                        detectedPlayer = player;
                        if (debugMode)
                            Debug.Log("Hunter: Player detected via distance check!");
                    }
                }
            }
        }
        
        // ENTER HUNTING MODE AND STAY IN IT UNTIL PLAYER DIES!
        if (detectedPlayer != null)
        {
            // Also refreshed when a detection happens while the state is not Patrol.
            playerTransform = detectedPlayer.transform;
            lastKnownPlayerPosition = playerTransform.position;
            distanceToPlayer = Vector2.Distance(transform.position, playerTransform.position);
            
            // Only Patrol changes to Hunting here.
            if (currentState == HunterState.Patrol)
            {
                currentState = HunterState.Hunting;
                
                if (debugMode)
                    Debug.Log("Hunter: ENTERED HUNTING MODE - Will hunt until player dies!");
            }
        }
        
        // ALWAYS face player while hunting
        if (currentState == HunterState.Hunting && playerTransform != null)
        {
            // On later frames the early return above handles facing, so this call only runs on the
            // frame the hunt begins.
            FaceTarget(playerTransform.position);
        }
        
        if (debugMode && Time.frameCount % 60 == 0)
        {
            // Logged about once every 60 frames; the distance shows −1 when there is no player.
            Debug.Log($"Hunter State: {currentState}, Has Player: {playerTransform != null}, Distance: {(playerTransform != null ? distanceToPlayer : -1f)}");
        }
    }

    /// <summary>
    /// Resets every player-derived value, including the zero "not started" values, so the next hunt
    /// seeds tracking and camping again. It leaves the teleport flag, the handle and
    /// lastTeleportTime unchanged.
    /// </summary>
    private void StopHunting()
    {
        currentState = HunterState.Patrol;
        playerTransform = null;
        playerGroundPositions.Clear();
        lastKnownPlayerPosition = Vector2.zero;
        lastPlayerPosition = Vector2.zero;
        isCamping = false;
        playerCampingPosition = Vector2.zero;
        playerCampingStartTime = 0f;
    }

    /// <summary>
    /// Turns toward the target unless the flip cooldown is running. Each turn starts the one-second
    /// cooldown, which keeps the hunter from flipping back and forth every frame.
    /// </summary>
    private void FaceTarget(Vector2 targetPosition)
    {
        if (flipCooldown > 0f)
        {
            return;
        }
        
        // A 0.1 dead band: a target 0.05 to the right causes no flip, one 0.2 to the right does.
        float directionToTarget = targetPosition.x - transform.position.x;
        
        if (directionToTarget > 0.1f && WalkDirection == WalkableDirection.Left)
        {
            WalkDirection = WalkableDirection.Right;
            flipCooldown = flipCooldownDuration;
        }
        else if (directionToTarget < -0.1f && WalkDirection == WalkableDirection.Right)
        {
            WalkDirection = WalkableDirection.Left;
            flipCooldown = flipCooldownDuration;
        }
    }

    /// <summary>
    /// Checks, in order: not teleporting, cooldown elapsed, at least one logged position, and a
    /// vertical gap of at least 3. It then searches above or below. Example: player y 10 and hunter
    /// y 4 give a gap of 6, so it searches above.
    /// </summary>
    private void CheckVerticalTeleport()
    {
        // Check if already teleporting
        if (isTeleporting)
        {
            if (debugMode && Time.frameCount % 120 == 0)
                Debug.Log("Hunter: Already teleporting, skipping vertical check");
            return;
        }

        // Check cooldown
        if (Time.time - lastTeleportTime < verticalTeleportCooldown)
        {
            if (debugMode && Time.frameCount % 120 == 0)
                Debug.Log($"Hunter: Teleport on cooldown. Time remaining: {verticalTeleportCooldown - (Time.time - lastTeleportTime)}");
            return;
        }

        // Check if we have any tracked positions
        if (playerGroundPositions.Count == 0)
        {
            if (debugMode && Time.frameCount % 120 == 0)
                Debug.Log("Hunter: No player positions tracked yet!");
            return;
        }

        float verticalDistance = playerTransform.position.y - transform.position.y;

        if (debugMode && Time.frameCount % 120 == 0)
            Debug.Log($"Hunter: Vertical distance to player: {verticalDistance}. Tracked positions: {playerGroundPositions.Count}");

        // Gaps under 3 units in either direction are handled by normal movement.
        if (Mathf.Abs(verticalDistance) < 3f)
        {
            if (debugMode && Time.frameCount % 120 == 0)
                Debug.Log($"Hunter: Vertical distance too small ({verticalDistance}), need at least 3 units");
            return;
        }

        if (debugMode)
            Debug.Log($"Hunter: Attempting to find teleport position. Player is {(verticalDistance > 0 ? "ABOVE" : "BELOW")}");

        // Determine target height (above or below)
        Vector2 bestTeleportPos = FindSafeTeleportPosition(verticalDistance > 0);

        if (bestTeleportPos != Vector2.zero)
        {
            if (debugMode)
                Debug.Log($"Hunter: TELEPORTING to {bestTeleportPos}!");

            // StartCoroutine runs TeleportToPosition up to its first yield immediately, so
            // isTeleporting is already true when this returns.
            activeTeleportCoroutine = StartCoroutine(TeleportToPosition(bestTeleportPos));
            // The cooldown counts from the start of the teleport, so it includes the roughly 0.7 s
            // animation.
            lastTeleportTime = Time.time;
        }
        else
        {
            if (debugMode)
                Debug.Log("Hunter: No valid teleport position found!");
        }
    }

    /// <summary>
    /// Keeps valid entries more than 2 units above or below the hunter (the caller needs a 3-unit
    /// gap, the filter only 2), sorts them newest first, and returns the first one with ground
    /// below it, or Vector2.zero. Example: hunter y 0 with valid entries at 2.5 and 1.5 leaves only
    /// 2.5.
    /// </summary>
    private Vector2 FindSafeTeleportPosition(bool searchAbove)
    {
        if (debugMode)
            Debug.Log($"Hunter: Searching for SAFE teleport position. Looking {(searchAbove ? "ABOVE" : "BELOW")}. Total positions: {playerGroundPositions.Count}");

        // Get all valid positions in the desired direction
        List<TrackedPosition> candidatePositions = new List<TrackedPosition>();
        
        for (int i = 0; i < playerGroundPositions.Count; i++)
        {
            TrackedPosition trackedPos = playerGroundPositions[i];
            
            // Only consider positions marked as valid
            if (!trackedPos.isValidForTeleport)
                continue;
            
            float heightDiff = trackedPos.position.y - transform.position.y;

            // Check if position is in desired direction (with minimum height difference)
            if ((searchAbove && heightDiff > 2f) || (!searchAbove && heightDiff < -2f))
            {
                candidatePositions.Add(trackedPos);
            }
        }
        
        if (candidatePositions.Count == 0)
        {
            if (debugMode)
                Debug.Log("Hunter: No candidate positions found in desired direction");
            return Vector2.zero;
        }
        
        if (debugMode)
            Debug.Log($"Hunter: Found {candidatePositions.Count} candidate positions, checking for ground...");
        
        // Sort by most recent first
        candidatePositions.Sort((a, b) => b.timestamp.CompareTo(a.timestamp));
        
        // Find first position with ground below it
        foreach (TrackedPosition candidatePos in candidatePositions)
        {
            if (HasGroundBelow(candidatePos.position))
            {
                if (debugMode)
                    Debug.Log($"Hunter: ✓ Found SAFE teleport position at {candidatePos.position} with ground below!");
                return candidatePos.position;
            }
            else
            {
                if (debugMode)
                    Debug.Log($"Hunter: ✗ Position {candidatePos.position} has no ground below, skipping...");
            }
        }
        
        if (debugMode)
            Debug.Log("Hunter: ✗ No safe teleport positions found (all would result in falling)");
        
        return Vector2.zero;
    }
    
    /// <summary>
    /// Casts a ray 2 units straight down on groundLayer; any hit counts as ground. The gizmo
    /// methods also call it, so with debugMode on it logs during scene drawing.
    /// </summary>
    private bool HasGroundBelow(Vector2 position)
    {
        // Raycast downward from the position
        float maxDistance = 2f; // How far down to check for ground
        RaycastHit2D hit = Physics2D.Raycast(position, Vector2.down, maxDistance, groundLayer);
        
        if (hit.collider != null)
        {
            if (debugMode)
                Debug.Log($"Hunter: Ground check at {position}: HIT at distance {hit.distance}, collider: {hit.collider.name}");
            return true;
        }
        else
        {
            if (debugMode)
                Debug.Log($"Hunter: Ground check at {position}: NO GROUND within {maxDistance} units");
            return false;
        }
    }

    /// <summary>
    /// Returns the result of FindSafeTeleportPosition unchanged.
    /// </summary>
    private Vector2 FindLoggedTeleportPosition(bool searchAbove)
    {
        // This is now handled by FindSafeTeleportPosition
        return FindSafeTeleportPosition(searchAbove);
    }

    /// <summary>
    /// Three phases: fade out while tinting toward teleportColor and shrinking to half scale, then
    /// move and pause 0.1 s, then reverse. The scale is rebuilt as ±value from the sign of
    /// localScale.x, so facing survives, and the object ends at a magnitude of exactly 1.
    /// </summary>
    private IEnumerator TeleportToPosition(Vector2 position)
    {
        isTeleporting = true;

        if (debugMode)
            Debug.Log($"Hunter: Starting teleport to {position}");

        // Store original values
        Color originalColor = spriteRenderer.color;

        // Fade out with color change
        float elapsedTime = 0f;
        while (elapsedTime < teleportFadeOutDuration)
        {
            elapsedTime += Time.deltaTime;
            // On the last frame the progress can exceed 1; Color.Lerp and Mathf.Lerp clamp t to
            // [0, 1]. With a duration of 0 the loop is skipped and no division happens.
            float progress = elapsedTime / teleportFadeOutDuration;
            
            // Lerp to teleport color and fade out
            Color newColor = Color.Lerp(originalColor, teleportColor, progress);
            newColor.a = Mathf.Lerp(1f, 0f, progress);
            spriteRenderer.color = newColor;
            
            // Scale down slightly
            float scale = Mathf.Lerp(1f, 0.5f, progress);
            // The sign of the current x scale is kept, so a hunter facing left keeps facing left
            // while it shrinks.
            transform.localScale = new Vector3(transform.localScale.x > 0 ? scale : -scale, scale, 1f);
            
            yield return null;
        }

        // Ensure fully faded
        spriteRenderer.color = new Color(teleportColor.r, teleportColor.g, teleportColor.b, 0f);

        // Move to new position
        transform.position = position;
        
        // Brief pause
        yield return new WaitForSeconds(0.1f);

        // Fade in with color change
        elapsedTime = 0f;
        // The fade-in mirrors the fade-out: tint back to the original colour, alpha 0 to 1, scale
        // 0.5 to 1.
        while (elapsedTime < teleportFadeInDuration)
        {
            elapsedTime += Time.deltaTime;
            float progress = elapsedTime / teleportFadeInDuration;
            
            // Lerp from teleport color back to original and fade in
            Color newColor = Color.Lerp(teleportColor, originalColor, progress);
            newColor.a = Mathf.Lerp(0f, 1f, progress);
            spriteRenderer.color = newColor;
            
            // Scale up
            float scale = Mathf.Lerp(0.5f, 1f, progress);
            transform.localScale = new Vector3(transform.localScale.x > 0 ? scale : -scale, scale, 1f);
            
            yield return null;
        }

        // Ensure fully faded in and back to normal scale
        spriteRenderer.color = originalColor;
        // The final colour and scale are set exactly, since the loop may stop just short of
        // progress 1.
        transform.localScale = new Vector3(transform.localScale.x > 0 ? 1f : -1f, 1f, 1f);

        // Clearing the flag here lets the gated callers start a new teleport.
        isTeleporting = false;
        activeTeleportCoroutine = null; // Clear reference when done

        if (debugMode)
            Debug.Log("Hunter: Teleport complete!");
    }

    /// <summary>
    /// Dead hunters are left to physics. Turning at walls and cliffs happens only in Patrol; while
    /// hunting, the direction comes from FaceTarget. The speed depends on the state, and
    /// Damageable.LockVelocity skips all velocity changes here.
    /// </summary>
    private void FixedUpdate()
    {
        if (!damageable.IsAlive)
        {
            return;
        }
        
        // Handle flip cooldown
        if (flipCooldown > 0f)
        {
            flipCooldown -= Time.fixedDeltaTime;
        }
        
        // Only restrict movement in patrol mode, allow free movement when hunting
        if (currentState == HunterState.Patrol)
        {
            // Flip on walls
            if (flipCooldown <= 0f && !touchingDirections.IsGrounded && touchingDirections.IsOnWall)
            {
                // In the air, touching a wall is enough to turn around.
                FlipDirection();
                flipCooldown = flipCooldownDuration;
            }
            
            // Flip at cliffs or walls
            if (flipCooldown <= 0f && touchingDirections.IsGrounded)
            {
                // A grounded hunter turns at a wall or when the cliff zone sees nothing ahead.
                if (touchingDirections.IsOnWall || cliffDetectionZone.detectedColliders.Count == 0)
                {
                    FlipDirection();
                    flipCooldown = flipCooldownDuration;
                }
            }
        }
        
        // Movement
        if (!damageable.LockVelocity)
        {
            if (CanMove)
            {
                bool shouldStop = false;
                
                // Only check wall collision, not ground or cliffs when hunting
                if (WalkDirection == WalkableDirection.Right)
                {
                    // This code treats WallSide 1 as a wall on the right and −1 as a wall on the
                    // left, and only a wall on the side it is walking toward stops it.
                    if (touchingDirections.WallSide == 1)
                    {
                        shouldStop = true;
                    }
                }
                else
                {
                    if (touchingDirections.WallSide == -1)
                    {
                        shouldStop = true;
                    }
                }
                
                if (shouldStop)
                {
                    // Only horizontal velocity is cleared; gravity and any vertical velocity are
                    // kept.
                    rb.velocity = new Vector2(0, rb.velocity.y);
                }
                else
                {
                    // For example, hunting to the left gives 6 × −1 = −6 units per second, and
                    // patrolling to the right gives 4.
                    float currentSpeed = currentState == HunterState.Hunting ? huntSpeed : walkSpeed;
                    rb.velocity = new Vector2(
                        currentSpeed * walkDirectionVector.x,
                        rb.velocity.y
                    );
                }
            }
            else
            {
                // With the default rate, each step keeps 95% of the horizontal speed, so the
                // hunter slides to a stop.
                rb.velocity = new Vector2(
                    Mathf.Lerp(rb.velocity.x, 0, walkStopRate),
                    rb.velocity.y
                );
            }
        }
    }

    /// <summary>
    /// Starts from the sprite's current colour after deathDelay and fades its alpha to 0 over
    /// fadeDuration, then destroys the object. The isFading latch allows only one run.
    /// </summary>
    private IEnumerator FadeOutAndDestroy()
    {
        if (isFading)
        {
            yield break;
        }

        isFading = true;
        yield return new WaitForSeconds(deathDelay);

        float elapsedTime = 0f;
        Color startColor = spriteRenderer.color;
        while (elapsedTime < fadeDuration)
        {
            elapsedTime += Time.deltaTime;
            // With fadeDuration 1, half a second in gives alpha 0.5; a fadeDuration of 0 skips the
            // loop.
            float alpha = Mathf.Lerp(1f, 0f, elapsedTime / fadeDuration);
            spriteRenderer.color = new Color(startColor.r, startColor.g, startColor.b, alpha);
            yield return null;
        }

        spriteRenderer.color = new Color(startColor.r, startColor.g, startColor.b, 0f);
        Destroy(gameObject);
    }

    /// <summary>
    /// Replaces the capsule's direction, offset and size with the serialized death shape; it does
    /// nothing when there is no capsule.
    /// </summary>
    private void ShrinkCollider()
    {
        if (capsuleCollider != null)
        {
            capsuleCollider.direction = shrunkColliderDirection;
            capsuleCollider.offset = shrunkColliderOffset;
            capsuleCollider.size = shrunkColliderSize;
        }
    }

    /// <summary>
    /// Goes through the WalkDirection setter so the scale and the movement vector change together.
    /// The error branch can only be reached with a value cast outside the enum.
    /// </summary>
    private void FlipDirection()
    {
        if (WalkDirection == WalkableDirection.Right)
        {
            WalkDirection = WalkableDirection.Left;
        }
        else if (WalkDirection == WalkableDirection.Left)
        {
            WalkDirection = WalkableDirection.Right;
        }
        else
        {
            Debug.LogError("Current walkable direction is not set to legal value");
        }
    }

    /// <summary>
    /// A hit during patrol locks on to a live Player-tagged object, starts the hunt and tries to
    /// face it, subject to the flip cooldown. The knockback replaces x velocity and adds to y
    /// velocity: velocity (6, −1) with knockback (3, 2) becomes (3, 1).
    /// </summary>
    public void OnHit(int damage, Vector2 knockback)
    {
        if (currentState == HunterState.Patrol)
        {
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            if (player != null)
            {
                Damageable playerDamageable = player.GetComponent<Damageable>();
                if (playerDamageable != null && playerDamageable.IsAlive)
                {
                    playerTransform = player.transform;
                    currentState = HunterState.Hunting;
                    FaceTarget(playerTransform.position);
                }
            }
        }
        
        rb.velocity = new Vector2(knockback.x, rb.velocity.y + knockback.y);
    }

    // Draw gizmos for debugging
    private void OnDrawGizmosSelected()
    {
        // Draw hunting range
        Gizmos.color = Color.yellow;
        // Same radius as the distance check in UpdateHuntingState.
        Gizmos.DrawWireSphere(transform.position, huntingRange);
        
        // Draw tracked player positions
        if (playerGroundPositions.Count > 0)
        {
            for (int i = 0; i < playerGroundPositions.Count; i++)
            {
                TrackedPosition trackedPos = playerGroundPositions[i];
                
                // Check if this position has ground below
                bool hasGroundBelow = Application.isPlaying ? HasGroundBelow(trackedPos.position) : true;
                
                // Color based on validity AND ground below status
                if (trackedPos.isValidForTeleport && hasGroundBelow)
                {
                    Gizmos.color = Color.cyan; // VALID with ground - CYAN!
                }
                else if (trackedPos.isValidForTeleport && !hasGroundBelow)
                {
                    Gizmos.color = Color.yellow; // VALID but NO GROUND - YELLOW WARNING!
                }
                else
                {
                    Gizmos.color = Color.gray; // Not valid - GRAY
                }
                
                // Reuses the 0.3 logging interval as the sphere radius.
                Gizmos.DrawWireSphere(trackedPos.position, positionLogInterval);
                
                // Draw ground check ray for valid positions
                if (trackedPos.isValidForTeleport && Application.isPlaying)
                {
                    Gizmos.color = hasGroundBelow ? Color.green : Color.red;
                    // The ray length matches the 2-unit reach of HasGroundBelow, so the green or
                    // red ray shows exactly what that test sees.
                    Gizmos.DrawRay(trackedPos.position, Vector2.down * 2f);
                }
                
                // Draw lines connecting positions
                if (i > 0)
                {
                    Gizmos.color = trackedPos.isValidForTeleport ? 
                        new Color(0f, 1f, 1f, 0.5f) : // Cyan transparent for valid
                        new Color(0.5f, 0.5f, 0.5f, 0.3f); // Gray transparent for tracked
                    Gizmos.DrawLine(playerGroundPositions[i - 1].position, trackedPos.position);
                }
            }
            
            // Draw last position to hunter
            Gizmos.color = Color.magenta;
            // Magenta line from the hunter to the newest logged position.
            Gizmos.DrawLine(transform.position, playerGroundPositions[playerGroundPositions.Count - 1].position);
        }
        
        // Draw player height check
        if (playerTransform != null && currentState == HunterState.Hunting)
        {
            // Draw line to player
            Gizmos.color = Color.red;
            Gizmos.DrawLine(transform.position, playerTransform.position);
            
            // Draw height difference indicator
            Gizmos.color = playerTransform.position.y - transform.position.y > 0 ? Color.green : Color.blue;
            // Both points use the hunter's x, so this is a vertical line showing only the height
            // gap: green when the player is higher, blue otherwise.
            Vector3 hunterPos = new Vector3(transform.position.x, transform.position.y, 0);
            Vector3 playerPos = new Vector3(transform.position.x, playerTransform.position.y, 0);
            Gizmos.DrawLine(hunterPos, playerPos);
        }

        DrawOffsetColliderGizmos();
    }
    
    /// <summary>
    /// Draws in play mode while hunting: the player's grounded state, the logged trail with ground
    /// checks, the camping circle and the vertical teleport hint. It calls HasGroundBelow for every
    /// entry on every draw.
    /// </summary>
    private void OnDrawGizmos()
    {
        // Draw camping detection system
        if (Application.isPlaying && currentState == HunterState.Hunting)
        {
            // Draw hunter's vision/aggro
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position + Vector3.up * 2f, 0.5f);
            
            // Draw last known player position
            if (playerTransform != null)
            {
                Vector2 currentPlayerPos = playerTransform.position;
                // Uses the same on-ground test as TrackPlayerPosition and treats an unseeded
                // previous position as grounded.
                float heightDiff = lastPlayerPosition != Vector2.zero ? Mathf.Abs(currentPlayerPos.y - lastPlayerPosition.y) : 0f;
                bool isOnGround = heightDiff <= groundHeightTolerance;
                
                // Color based on ground status
                Gizmos.color = isOnGround ? Color.green : Color.red;
                Gizmos.DrawWireCube(playerTransform.position, Vector3.one * 0.5f);
                
                // Show ground indicator
                if (isOnGround)
                {
                    Gizmos.color = new Color(0f, 1f, 0f, 0.3f);
                    Gizmos.DrawCube(playerTransform.position, Vector3.one * 0.5f);
                }
                
                // Draw line to player
                if (lastPlayerPosition != Vector2.zero)
                {
                    Gizmos.color = isOnGround ? Color.green : Color.yellow;
                    Gizmos.DrawLine(lastPlayerPosition, currentPlayerPos);
                }
            }
            
            // Draw all valid ground-tracked positions
            if (playerGroundPositions.Count > 0)
            {
                for (int i = 0; i < playerGroundPositions.Count; i++)
                {
                    TrackedPosition trackedPos = playerGroundPositions[i];
                    
                    // Check if this position has ground below
                    bool hasGroundBelow = HasGroundBelow(trackedPos.position);
                    
                    // Color based on validity AND ground below
                    if (trackedPos.isValidForTeleport && hasGroundBelow)
                    {
                        Gizmos.color = new Color(0f, 1f, 1f, 0.8f); // VALID with ground - brighter cyan
                        Gizmos.DrawSphere(trackedPos.position, 0.25f);
                    }
                    else if (trackedPos.isValidForTeleport && !hasGroundBelow)
                    {
                        Gizmos.color = new Color(1f, 1f, 0f, 0.6f); // VALID but NO GROUND - yellow
                        Gizmos.DrawSphere(trackedPos.position, 0.2f);
                    }
                    else
                    {
                        Gizmos.color = new Color(0.5f, 0.5f, 0.5f, 0.3f); // Not valid - gray
                        Gizmos.DrawSphere(trackedPos.position, 0.15f);
                    }
                    
                    // Show trail with colors based on validity
                    if (i > 0)
                    {
                        Gizmos.color = trackedPos.isValidForTeleport ? 
                            new Color(0f, 1f, 1f, 0.4f) : 
                            new Color(0.3f, 0.3f, 0.3f, 0.2f);
                        Gizmos.DrawLine(
                            playerGroundPositions[i - 1].position,
                            trackedPos.position
                        );
                    }
                }
                
                // Highlight last/most recent known position
                TrackedPosition lastPos = playerGroundPositions[playerGroundPositions.Count - 1];
                bool lastHasGround = HasGroundBelow(lastPos.position);
                Gizmos.color = lastPos.isValidForTeleport && lastHasGround ? Color.magenta : Color.gray;
                Gizmos.DrawWireSphere(lastPos.position, 0.4f);
            }
            
            // Draw camping detection system
            if (enableAntiCamping && playerCampingPosition != Vector2.zero && playerTransform != null)
            {
                // Calculate camping progress (0 to 1)
                float campingProgress = Mathf.Clamp01((Time.time - playerCampingStartTime) / campingTimeThreshold);
                
                // Draw camping detection radius with color based on progress
                float radiusGrowing = campingDetectionRadius + (Mathf.Sin(Time.time * 3f) * 0.5f * campingProgress);
                // The colour moves from green toward campingWarningColor as progress goes from 0
                // to 1. The radius pulses by up to ±0.5 × progress, so at progress 0.5 it swings
                // ±0.25 around campingDetectionRadius.
                Gizmos.color = Color.Lerp(
                    new Color(0f, 1f, 0f, 0.3f), // Green when safe
                    new Color(campingWarningColor.r, campingWarningColor.g, campingWarningColor.b, 0.8f), // Red when camping threshold reached
                    campingProgress
                );
                Gizmos.DrawWireSphere(playerCampingPosition, radiusGrowing);
                
                // Draw solid camping zone when close to threshold
                if (campingProgress > 0.7f)
                {
                    // The filled sphere appears only after 70% of the threshold, and its alpha
                    // rises to 0.2 at 100%.
                    Gizmos.color = new Color(campingWarningColor.r, campingWarningColor.g, campingWarningColor.b, 0.2f * campingProgress);
                    Gizmos.DrawSphere(playerCampingPosition, campingDetectionRadius);
                }
                
                // Draw teleport target indicator based on mode
                if (teleportOnPlayer && campingProgress > 0.5f)
                {
                    // Draw red warning on player
                    Gizmos.color = new Color(1f, 0f, 0f, campingProgress);
                    // Warning box on the player, shown only in on-player mode after half the
                    // threshold.
                    Gizmos.DrawWireCube(playerTransform.position, Vector3.one * 1.5f);
                }
            }
            
            // Draw teleport target if hunting
            if (playerTransform != null && Mathf.Abs(playerTransform.position.y - transform.position.y) >= 3f)
            {
                Gizmos.color = Color.cyan;
                // Three parallel lines at x offsets −0.1, 0 and 0.1, drawn when the gap reaches
                // the 3-unit vertical teleport threshold.
                for (int i = 0; i < 3; i++)
                {
                    Vector3 offset = new Vector3(i * 0.1f - 0.1f, 0, 0);
                    Gizmos.DrawLine(transform.position + offset, new Vector3(transform.position.x, playerTransform.position.y, 0) + offset);
                }
            }

            DrawOffsetColliderGizmos();
        }
    }

    private void DrawOffsetColliderGizmos()
    {
        if (!drawColliderGizmos)
            return;

        // Falls back to GetComponent because capsuleCollider is only cached in Awake, which does
        // not run in edit mode.
        CapsuleCollider2D reference = capsuleCollider != null ? capsuleCollider : GetComponent<CapsuleCollider2D>();
        if (reference == null)
            return;

        // Desenha o collider atual configurado no Inspector.
        DrawCapsuleCollider2DGizmo(
            reference,
            reference.offset,
            reference.size,
            reference.direction,
            colliderCurrentColor
        );

        // Desenha o collider que será usado ao morrer.
        DrawCapsuleCollider2DGizmo(
            reference,
            shrunkColliderOffset,
            shrunkColliderSize,
            shrunkColliderDirection,
            colliderShrunkPreviewColor
        );
    }

    /// <summary>
    /// The local offset is turned into a world centre that includes scale and rotation. The size is
    /// scaled by the absolute lossyScale, so a mirrored hunter still gets positive sizes. The gizmo
    /// matrix carries rotation only, since the size is already scaled.
    /// </summary>
    private void DrawCapsuleCollider2DGizmo(CapsuleCollider2D reference, Vector2 localOffset, Vector2 size, CapsuleDirection2D direction, Color color)
    {
        Gizmos.color = color;

        Transform t = reference.transform;
        // TransformPoint applies the scale to the local offset, as the collider itself does.
        Vector3 worldCenter = t.TransformPoint(new Vector3(localOffset.x, localOffset.y, 0));

        float sizeX = Mathf.Abs(size.x * t.lossyScale.x);
        float sizeY = Mathf.Abs(size.y * t.lossyScale.y);

        // The previous matrix is restored at the end so later gizmos are not drawn in this space.
        Matrix4x4 oldMatrix = Gizmos.matrix;
        Gizmos.matrix = Matrix4x4.TRS(worldCenter, t.rotation, Vector3.one);

        // CapsuleCollider2D.direction usa referência de espaço local, não world space.
        if (direction == CapsuleDirection2D.Vertical)
        {
            DrawWireCapsuleLocal(new Vector2(sizeX, sizeY));
        }
        else
        {
            // Horizontal: size is still width by height in local space; only the caps turn.
            DrawWireCapsuleLocal(new Vector2(sizeX, sizeY));
        }

        Gizmos.matrix = oldMatrix;
    }

    /// <summary>
    /// Draws a wire box of the capsule's width and height centred at the matrix origin; the rounded
    /// ends are not drawn.
    /// </summary>
    private void DrawWireCapsuleLocal(Vector2 size)
    {
        // Aproximação por caixa para manter o tamanho local do collider.
        float width = size.x;
        float height = size.y;

        Gizmos.DrawWireCube(Vector3.zero, new Vector3(width, height, 0f));
    }
}
