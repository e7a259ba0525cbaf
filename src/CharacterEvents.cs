/*
 * Shared static hooks for character damage and healing, each defaulting to an empty delegate.
 */
using UnityEngine;
using UnityEngine.Events;

public class CharacterEvents
{
    public static UnityAction<GameObject, int> characterDamaged = delegate { };
    public static UnityAction<GameObject, int> characterHealed = delegate { };
}
