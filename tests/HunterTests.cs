using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class HunterTests
{
    private static EnemyLizardHunter Hunter => Play.Find<EnemyLizardHunter>();
    private static GameObject Player => Play.Object("Player");
    private static string State => Play.Get<EnemyLizardHunter.HunterState>(Hunter, "currentState").ToString();

    // Whether the hunter stands at that spot on some frame within the time.
    private static bool Reaches(float x, float y, float seconds)
    {
        for (int i = 0; i < seconds / 0.02f; i++)
        {
            Play.Frames(1);
            if (Hunter.transform.position == new Vector3(x, y, 0f))
            {
                return true;
            }
        }
        return false;
    }

    // Starts a teleport as the hunter's own checks do, keeping its coroutine where death stops it.
    private static void StartTeleport(EnemyLizardHunter hunter, Vector2 to)
        => EngineHost.Set(hunter, "activeTeleportCoroutine", hunter.StartCoroutine((IEnumerator)Play.Call(hunter, "TeleportToPosition", to)));

    private static void Put(GameObject go, float x, float y)
    {
        go.transform.position = new Vector3(x, y, 0f);
        go.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
    }

    // Job 26: patrolling, it turns at a wall and at a cliff edge, at most once a second.
    [Fact]
    public void PatrolTurnsAtWallsAndCliffEdges()
    {
        Play.Start("lvl1");
        Hunter.huntingRange = 0f;
        Put(Hunter.gameObject, -18f, 0f);
        Play.Wait(0.6f);
        Assert.Equal(EnemyLizardHunter.WalkableDirection.Left, Hunter.WalkDirection);
        Assert.True(Hunter.GetComponent<TouchingDirections>().IsOnWall);
        Play.Wait(0.5f);
        Assert.Equal(EnemyLizardHunter.WalkableDirection.Right, Hunter.WalkDirection);
        Play.Wait(0.3f);
        Assert.True(Hunter.transform.position.x > -19f && Hunter.GetComponent<Rigidbody2D>().velocity.x > 0f);

        Put(Player, 10f, 0f);
        Play.Wait(1f);
        Put(Hunter.gameObject, -3f, 4f);
        Play.Wait(0.5f);
        Assert.Equal(EnemyLizardHunter.WalkableDirection.Left, Hunter.WalkDirection);
        Assert.Equal(4f, Hunter.transform.position.y, 2);
        Assert.Equal("Patrol", State);
    }

    // Job 27: it finds the player by range, zone or a hit, faces and chases it at hunt speed until it
    // dies; HasTarget while a live target is in the attack zone; the attack cooldown runs down. Only
    // the player is hunted, not another enemy in its zone.
    [Fact]
    public void HuntsThePlayerUntilItDies()
    {
        Play.Start("lvl1");
        Put(Player, -18f, 0f);
        GameObject other = new GameObject("OtherEnemy", typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(Damageable));
        other.layer = Scenes.EnemyLayer;
        Put(other, 16f, 0.5f);
        Play.Wait(0.5f);
        Assert.Equal("Patrol", State);

        Hunter.GetComponent<Damageable>().Hit(1, Vector2.zero);
        Play.Wait(0.3f);
        Assert.Equal("Hunting", State);
        Assert.Equal(-6f, Hunter.GetComponent<Rigidbody2D>().velocity.x, 2);
        Assert.False(Hunter.HasTarget);
        Put(Player, Hunter.transform.position.x - 1.2f, 0f);
        Play.Frames(2);
        Assert.True(Hunter.HasTarget);
        Put(Player, Hunter.transform.position.x - 4f, 0f);
        Play.Frames(1);
        Assert.Empty(Hunter.attackZone.detectedColliders);
        Put(Player, Hunter.transform.position.x - 1.2f, 0f);
        Play.Frames(1);
        Hunter.GetComponent<Animator>().SetFloat(AnimationStrings.attackCooldown, 1f);
        Play.Wait(0.5f);
        Assert.Equal(0.5f, Hunter.AttackCooldown, 1);

        Player.GetComponent<Damageable>().Health = 0;
        Play.Frames(2);
        Assert.Equal("Patrol", State);
        Assert.False(Hunter.HasTarget);

        Play.Start("lvl1");
        Play.Wait(2f);
        Assert.Equal("Hunting", State);
        Assert.Equal(EnemyLizardHunter.WalkableDirection.Left, Hunter.WalkDirection);
    }

    // Job 28: it logs the player's grounded spots and teleports (fade, colour, shrink) up to the
    // newest with ground under it; T teleports to the newest valid spot.
    [Fact]
    public void TeleportsUpToTheLedge()
    {
        Play.Start("lvl1");
        bool faded = false;
        for (int i = 0; i < 200 && Hunter.transform.position.y < 3.9f; i++)
        {
            Play.Frames(1);
            SpriteRenderer sprite = Hunter.GetComponent<SpriteRenderer>();
            faded |= sprite.color.a < 0.5f && sprite.color.b > 0.5f && Mathf.Abs(Hunter.transform.localScale.y) < 0.8f;
        }
        Assert.True(faded);
        Assert.Equal(new Vector3(-6f, 4f, 0f), Hunter.transform.position);
        Assert.Equal(new Vector2(-6f, 4f), Play.Get<List<TrackedPosition>>(Hunter, "playerGroundPositions")[0].position);
        Play.Wait(0.5f);
        Assert.Equal(Vector3.one, new Vector3(Mathf.Abs(Hunter.transform.localScale.x), Hunter.transform.localScale.y, 1f));

        Put(Hunter.gameObject, 10f, 0f);
        Play.Tap(KeyCode.T);
        Assert.True(Reaches(-6f, 4f, 0.8f));
    }

    // Job 28's rule: the newest valid spot in the right direction with ground under it.
    [Fact]
    public void TeleportCandidateIsTheNewestValidSpotWithGround()
    {
        Play.Start("lvl1");
        Put(Hunter.gameObject, 14f, 0f);
        List<TrackedPosition> log = Play.Get<List<TrackedPosition>>(Hunter, "playerGroundPositions");
        log.Clear();
        log.Add(new TrackedPosition(new Vector2(-7f, 4f), true, 1f));
        log.Add(new TrackedPosition(new Vector2(-5f, 4f), true, 2f));
        log.Add(new TrackedPosition(new Vector2(-4f, 4f), false, 5f));
        log.Add(new TrackedPosition(new Vector2(10f, 4f), true, 6f));
        log.Add(new TrackedPosition(new Vector2(3f, 1f), true, 7f));
        Assert.Equal(new Vector2(-5f, 4f), Play.Call(Hunter, "FindSafeTeleportPosition", true));
        Assert.Equal(Vector2.zero, Play.Call(Hunter, "FindSafeTeleportPosition", false));
        Put(Hunter.gameObject, -6f, 4f);
        Assert.Equal(Vector2.zero, Play.Call(Hunter, "FindSafeTeleportPosition", true));
        log.Add(new TrackedPosition(new Vector2(2f, 0f), true, 8f));
        Assert.Equal(new Vector2(2f, 0f), Play.Call(Hunter, "FindSafeTeleportPosition", false));
    }

    // Job 29: a player that stays within the radius for the threshold gets the hunter teleported
    // onto it, or beside it; moving out of the radius restarts the timer.
    [Fact]
    public void AntiCampingTeleportsOntoOrBesideThePlayer()
    {
        Play.Start("lvl1");
        Hunter.campingTimeThreshold = 1f;
        Hunter.huntingRange = 40f;
        Put(Player, 4f, 0f);
        Play.Wait(0.2f);
        Put(Player, 8f, 0f);
        Play.Frames(1);
        Assert.Equal(Time.time, Play.Get<float>(Hunter, "playerCampingStartTime"));
        Put(Hunter.gameObject, -15f, 0f);
        Assert.True(Reaches(8f, 0f, 1.5f));

        Play.Start("lvl1");
        Hunter.campingTimeThreshold = 1f;
        Hunter.teleportOnPlayer = false;
        Hunter.huntingRange = 40f;
        Put(Player, 4f, 0f);
        Put(Hunter.gameObject, -15f, 0f);
        Assert.True(Reaches(7f, 0f, 1.5f));

        // A threshold reached during a vertical teleport gives the anti-camp teleport after it.
        Play.Start("lvl1");
        Hunter.campingTimeThreshold = 1f;
        Hunter.huntingRange = 40f;
        Put(Player, 8f, 0f);
        Put(Hunter.gameObject, -15f, 0f);
        Play.Wait(0.8f);
        EnemyLizardHunter hunter = Hunter;
        StartTeleport(hunter, new Vector2(-15f, 0f));
        Assert.True(Reaches(8f, 0f, 1.5f));
    }

    // Job 30: a hit knocks it back; at death the collider shrinks, a teleport stops, it fades without
    // sinking into the floor and is destroyed, and a boss shows its hidden objects.
    [Fact]
    public void HitAndDeath()
    {
        Play.Start("lvl1");
        EngineHost.RegisterScene("boss", () =>
        {
            Scenes.Level();
            EnemyLizardHunter boss = GameObject.Find("LizardHunter").GetComponent<EnemyLizardHunter>();
            boss.isBoss = true;
            boss.objectsToUnhideOnDeath = new[] { new GameObject("Exit") };
        });
        Play.Load("boss");
        Assert.Null(Play.Object("Exit"));
        Put(Player, -18f, 0f);
        Damageable health = Hunter.GetComponent<Damageable>();
        health.Hit(10, new Vector2(5f, 2f));
        Assert.Equal(5f, Hunter.GetComponent<Rigidbody2D>().velocity.x);
        Play.Wait(0.6f);

        EnemyLizardHunter hunter = Hunter;
        StartTeleport(hunter, new Vector2(0f, 0f));
        Play.Frames(3);
        health.Health = 0;
        Play.Frames(1);
        float standing = hunter.transform.position.y;
        Play.Near(Color.white, hunter.GetComponent<SpriteRenderer>().color);
        Assert.Equal(new Vector2(3.093381f, 0.3781498f), hunter.GetComponent<CapsuleCollider2D>().size);
        Assert.NotNull(Play.Object("Exit"));
        Play.Wait(2.5f);
        Assert.NotEqual(0f, hunter.transform.position.x);
        Assert.Equal(standing, hunter.transform.position.y);
        Assert.True(hunter.GetComponent<SpriteRenderer>().color.a < 1f);
        Play.Wait(0.6f);
        Assert.Null(Play.Find<EnemyLizardHunter>());
    }

    // Job 31: the gizmos draw its ranges, logged spots and colliders, the collider where it is.
    [Fact]
    public void GizmosDrawTheColliderWhereItIs()
    {
        Play.Start("lvl1");
        Play.Wait(3f);
        CapsuleCollider2D capsule = Hunter.GetComponent<CapsuleCollider2D>();
        capsule.offset = new Vector2(0.5f, 1f);
        Hunter.WalkDirection = EnemyLizardHunter.WalkableDirection.Left;
        Assert.True(Hunter.transform.localScale.x < 0f && State == "Hunting");
        Gizmos.wireCubeCenters.Clear();
        Play.Call(Hunter, "OnDrawGizmos");
        Assert.Contains(Gizmos.wireCubeCenters, c => c == Player.transform.position);
        Assert.Contains(Gizmos.wireCubeCenters, c => c == capsule.bounds.center);
        Gizmos.wireCubeCenters.Clear();
        Play.Call(Hunter, "OnDrawGizmosSelected");
        Assert.Contains(Gizmos.wireCubeCenters, c => c == capsule.bounds.center);
    }

    // Damageable's rules: a hit opens an invincibility window that locks velocity; GodMode and death
    // refuse hits; heals stop at MaxHealth and not for the dead.
    [Fact]
    public void DamageableWindowAndGodMode()
    {
        Play.Start("lvl1");
        Damageable health = Player.GetComponent<Damageable>();
        int healed = -1;
        UnityEngine.Events.UnityAction<GameObject, int> onHealed = (character, amount) => healed = amount;
        CharacterEvents.characterHealed += onHealed;
        Assert.True(health.Hit(10, Vector2.zero));
        Assert.True(health.LockVelocity);
        Assert.False(health.Hit(10, Vector2.zero));
        Play.Wait(0.3f);
        Assert.False(health.LockVelocity);
        health.GodMode = true;
        Assert.False(health.Hit(10, Vector2.zero));
        health.GodMode = false;
        Assert.True(health.Hit(10, Vector2.zero));
        Assert.Equal(80, health.Health);
        Assert.True(health.Heal(50));
        Assert.Equal((100, 20), (health.Health, healed));
        Play.Wait(0.3f);
        Assert.True(health.Hit(100, Vector2.zero));
        Play.Wait(0.3f);
        Assert.False(health.Hit(10, Vector2.zero) || health.Heal(10));
        CharacterEvents.characterHealed -= onHealed;
    }
}
