using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Health of a character. A hit starts a short invincibility window, during which the velocity is
/// locked so the knockback is not overwritten by walking.
/// </summary>
public class Damageable : MonoBehaviour
{
    public UnityEvent<int, Vector2> damageableHit = new UnityEvent<int, Vector2>();

    [SerializeField] private int _maxHealth = 100;
    [SerializeField] private int _health = 100;
    [SerializeField] private float invincibilityTime = 0.25f;

    private bool isInvincible = false;
    private float timeSinceHit = 0f;

    public int MaxHealth
    {
        get { return _maxHealth; }
        set { _maxHealth = value; }
    }

    public int Health
    {
        get { return _health; }
        set { _health = value; }
    }

    public bool IsAlive
    {
        get { return _health > 0; }
    }

    public bool GodMode { get; set; }

    public bool LockVelocity { get; set; }

    private void Update()
    {
        if (isInvincible)
        {
            timeSinceHit += Time.deltaTime;
            if (timeSinceHit > invincibilityTime)
            {
                isInvincible = false;
                LockVelocity = false;
                timeSinceHit = 0f;
            }
        }
    }

    public bool Hit(int damage, Vector2 knockback)
    {
        if (!IsAlive || GodMode || isInvincible)
        {
            return false;
        }

        Health -= damage;
        isInvincible = true;
        timeSinceHit = 0f;
        LockVelocity = true;

        damageableHit.Invoke(damage, knockback);
        CharacterEvents.characterDamaged.Invoke(gameObject, damage);
        return true;
    }

    public bool Heal(int amount)
    {
        if (!IsAlive)
        {
            return false;
        }

        // Never heals past MaxHealth.
        int actualHeal = Mathf.Min(Mathf.Max(MaxHealth - Health, 0), amount);
        Health += actualHeal;
        CharacterEvents.characterHealed.Invoke(gameObject, actualHeal);
        return true;
    }
}
