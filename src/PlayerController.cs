using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The player's state as other scripts read it. It registers its health with GameManager and starts
/// the death sequence once when that health runs out.
/// </summary>
[RequireComponent(typeof(Damageable), typeof(Animator))]
public class PlayerController : MonoBehaviour
{
    private Damageable damageable;
    private Animator animator;
    private bool deathSequenceStarted = false;
    private Coroutine rumbleCoroutine;

    public bool IsAlive
    {
        get { return damageable.IsAlive; }
    }

    public bool CanMove
    {
        get { return animator.GetBool(AnimationStrings.canMove); }
    }

    public bool IsFacingRight
    {
        get { return transform.localScale.x > 0; }
    }

    private void Awake()
    {
        damageable = GetComponent<Damageable>();
        animator = GetComponent<Animator>();
    }

    private void Start()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.RegisterPlayer(damageable);
        }
    }

    private void Update()
    {
        if (!deathSequenceStarted && !damageable.IsAlive)
        {
            deathSequenceStarted = true;
            Debug.Log("Player died");
            if (GameManager.Instance != null)
            {
                GameManager.Instance.TriggerDeathSequence();
            }
        }
    }

    public void TriggerRumble(float lowFrequency, float highFrequency, float duration)
    {
        Gamepad gamepad = Gamepad.current;
        if (gamepad == null)
        {
            return;
        }

        if (rumbleCoroutine != null)
        {
            StopCoroutine(rumbleCoroutine);
        }
        rumbleCoroutine = StartCoroutine(Rumble(gamepad, lowFrequency, highFrequency, duration));
    }

    private IEnumerator Rumble(Gamepad gamepad, float lowFrequency, float highFrequency, float duration)
    {
        gamepad.SetMotorSpeeds(lowFrequency, highFrequency);
        yield return new WaitForSeconds(duration);
        gamepad.SetMotorSpeeds(0f, 0f);
        rumbleCoroutine = null;
    }
}
