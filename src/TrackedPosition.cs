using UnityEngine;

/// <summary>
/// One logged player position: where it was, whether the hunter may teleport there, and when.
/// </summary>
[System.Serializable]
public class TrackedPosition
{
    public Vector2 position;
    public bool isValidForTeleport;
    public float timestamp;

    public TrackedPosition(Vector2 position, bool isValidForTeleport, float timestamp)
    {
        this.position = position;
        this.isValidForTeleport = isValidForTeleport;
        this.timestamp = timestamp;
    }
}
