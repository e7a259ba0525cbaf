using UnityEngine;

/// <summary>
/// Casts short rays out of this object's collider each physics step to tell whether ground is just
/// below and a wall just to the side.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
public class TouchingDirections : MonoBehaviour
{
    [SerializeField] private LayerMask groundLayer;
    [SerializeField] private float groundDistance = 0.05f;
    [SerializeField] private float wallDistance = 0.2f;

    private Collider2D touchingCol;

    public bool IsGrounded { get; private set; }
    public bool IsOnWall { get; private set; }

    /// <summary>
    /// 1 for a wall just to the right, -1 just to the left, 0 for none.
    /// </summary>
    public int WallSide { get; private set; }

    private void Awake()
    {
        touchingCol = GetComponent<Collider2D>();
    }

    private void FixedUpdate()
    {
        Bounds b = touchingCol.bounds;
        IsGrounded = Physics2D.Raycast(new Vector2(b.center.x, b.min.y), Vector2.down, groundDistance, groundLayer).collider != null;

        bool wallRight = Physics2D.Raycast(new Vector2(b.max.x, b.center.y), Vector2.right, wallDistance, groundLayer).collider != null;
        bool wallLeft = Physics2D.Raycast(new Vector2(b.min.x, b.center.y), Vector2.left, wallDistance, groundLayer).collider != null;
        WallSide = wallRight ? 1 : wallLeft ? -1 : 0;

        // A positive x scale faces right.
        int facing = transform.localScale.x > 0 ? 1 : -1;
        IsOnWall = WallSide == facing;
    }
}
