/// <summary>
/// Animator parameter names, kept in one place so the scripts and the animator controller agree.
/// </summary>
public static class AnimationStrings
{
    public const string hasTarget = "hasTarget";
    public const string canMove = "canMove";
    public const string attackCooldown = "attackCooldown";
}
