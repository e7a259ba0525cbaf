using UnityEngine;

public class MacheteTrail : MonoBehaviour
{
    [SerializeField] private TrailRenderer tr;

    /// <summary>
    /// Reset runs when the component is added or reset in the editor, filling the field
    /// automatically.
    /// </summary>
    void Reset() => tr = GetComponent<TrailRenderer>();   // for easy Inspector hookup

    void Awake()
    {
        // Falls back to the sibling TrailRenderer if the Inspector field was left empty.
        if (!tr) tr = GetComponent<TrailRenderer>();
        tr.emitting = false;   // we’ll turn it on only during the swing
        tr.Clear();            // wipe any leftover verts
    }

    /// <summary> Call this the instant the collider turns /on/ for a new swing. </summary>
    public void TrailOn()
    {
        // Cleared first so the new swing does not join the previous ribbon's points.
        tr.Clear();           // brand‑new ribbon
        tr.emitting = true;
    }

    /// <summary> Call this when the active collider turns /off/ (end of hit‑window). </summary>
    public void TrailOff()
    {
        tr.emitting = false;  // old ribbon stays until its fade time ends
    }

    void OnDisable()
    {
        // Stop the ribbon and clear any verts immediately when the object disappears
        if (tr != null)
        {
            tr.emitting = false;
            // Cleared as well as stopped so re-enabling does not show a stale ribbon.
            tr.Clear();
        }
    }
}
