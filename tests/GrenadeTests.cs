using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class GrenadeTests
{
    private static GrenadeController Thrower => Play.Find<GrenadeController>();
    private static GameObject Held => Play.Get<GameObject>(Thrower, "currentGrenade");

    private static Grenade Spawn(float x, float y, float fuse)
    {
        Grenade grenade = Object.Instantiate(Thrower.grenadePrefab, new Vector3(x, y, 0f), Quaternion.identity).GetComponent<Grenade>();
        grenade.GetComponent<Rigidbody2D>().simulated = false;
        grenade.RegisterPlayer(Play.Find<PlayerController>());
        grenade.Initialize(fuse);
        return grenade;
    }

    // Job 22: a held grenade follows the throw point with the trajectory showing, and is thrown on
    // release in the facing direction with force by hold time; one grenade is spent, the right motor
    // rumbles, a cooldown follows; no throw without grenades, for a dead player, or after a cancel.
    [Fact]
    public void HoldAndReleaseThrowsAGrenade()
    {
        Play.Start("lvl1");
        Gamepad pad = new Gamepad();
        Gamepad.current = pad;
        Program.Press(KeyCode.F);
        GameObject grenade = Held;
        Assert.True(Thrower.IsCharging());
        Assert.Equal(Thrower.throwPoint.position, grenade.transform.position);
        Assert.False(grenade.GetComponent<Collider2D>().enabled);
        Play.Wait(1f);
        Assert.True(Thrower.trajectoryLine.enabled);
        Assert.Equal(0.5f, Thrower.GetChargePercent(), 2);
        Thrower.transform.position += new Vector3(1f, 0f, 0f);
        Play.Frames(1);
        Assert.Equal(Thrower.throwPoint.position, grenade.transform.position);
        Program.Release(KeyCode.F);
        Vector2 velocity = grenade.GetComponent<Rigidbody2D>().velocity;
        // Held 1.02 s of the 2 s maximum: 5 + 15 × 0.51, at 45 degrees.
        Assert.Equal(12.65f * 0.7071f, velocity.x, 2);
        Assert.Equal(velocity.x, velocity.y, 3);
        Assert.Equal(2, GameManager.Instance.grenades);
        Assert.Equal((0f, 0.2f), (pad.lowFrequencyMotorSpeed, pad.highFrequencyMotorSpeed));
        Assert.False(Thrower.trajectoryLine.enabled);

        Program.Press(KeyCode.F);
        Assert.False(Thrower.IsCharging());
        Play.Wait(1.1f);
        Thrower.transform.localScale = new Vector3(-1f, 1f, 1f);
        Program.Press(KeyCode.F);
        Play.Frames(1);
        grenade = Held;
        Program.Release(KeyCode.F);
        Assert.Equal(-6.5f * 0.7071f, grenade.GetComponent<Rigidbody2D>().velocity.x, 1);

        Play.Wait(1.1f);
        GameManager.Instance.grenades = 3;
        Program.Press(KeyCode.F);
        Play.Wait(2.5f);
        grenade = Held;
        Program.Release(KeyCode.F);
        Assert.Equal(20f, grenade.GetComponent<Rigidbody2D>().velocity.magnitude, 3);

        Play.Wait(1.1f);
        Program.Press(KeyCode.F);
        grenade = Held;
        Assert.NotNull(grenade);
        Thrower.CancelGrenade();
        Play.Frames(1);
        Assert.True(grenade == null && !Thrower.IsCharging());
        Assert.Equal(2, GameManager.Instance.grenades);
        GameManager.Instance.grenades = 0;
        Program.Press(KeyCode.F);
        Assert.False(Thrower.IsCharging());

        GameManager.Instance.grenades = 3;
        Play.Object("Player").GetComponent<Damageable>().Health = 0;
        Program.Press(KeyCode.F);
        Assert.Null(Held);

        // A trajectory line set in the Inspector gets a point for each trajectory step.
        Play.Start("lvl1");
        EngineHost.RegisterScene("line", () =>
        {
            Scenes.Level();
            GameObject.Find("Player").GetComponent<GrenadeController>().trajectoryLine = new GameObject("Line").AddComponent<LineRenderer>();
        });
        Play.Load("line");
        Program.Press(KeyCode.F);
        Play.Frames(1);
        Assert.Equal(Thrower.trajectoryPoints, Thrower.trajectoryLine.positionCount);
    }

    // Job 23: the explosion plays its effect and sound, shakes the camera, damages and pushes each
    // Damageable on the damage layers less with distance, and rumbles by the thrower's distance.
    [Fact]
    public void ExplosionDamagesWithFalloffAndRumbles()
    {
        Play.Start("lvl1");
        Gamepad pad = new Gamepad();
        Gamepad.current = pad;
        Damageable hunter = Play.Object("LizardHunter").GetComponent<Damageable>();
        hunter.GetComponent<Animator>().SetBool(AnimationStrings.canMove, false);
        hunter.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        Vector3 at = hunter.transform.position;
        Damageable player = Play.Object("Player").GetComponent<Damageable>();
        player.transform.position = at + new Vector3(-1f, 0f, 0f);
        Grenade grenade = Spawn(at.x + 2.5f, at.y, 0.01f);
        CinemachineImpulseCount impulses = new CinemachineImpulseCount(grenade);
        Play.Frames(1);
        Assert.Null(Play.Object("Grenade(Clone)"));
        Assert.Equal(1, impulses.Count);
        Assert.Contains(EngineHost.clipsPlayedAtPoint, c => c.name == "Explosion");
        Assert.NotNull(Play.Object("ExplosionEffect(Clone)"));
        Assert.Equal(75, hunter.Health);
        Assert.Equal(100, player.Health);
        Assert.Equal(-15f, hunter.GetComponent<Rigidbody2D>().velocity.x, 3);
        // The rumble is strongest at the explosion: the player stood 3.5 away (factor 0.233).
        float factor = 3.5f / 15f;
        float expected = Mathf.Lerp(1f, 0.15f, factor) * AnimationCurve.EaseInOut(0f, 1f, 1f, 0.2f).Evaluate(factor);
        Assert.Equal(expected, pad.lowFrequencyMotorSpeed, 3);
        Play.Wait(2.1f);
        Assert.Null(Play.Object("ExplosionEffect(Clone)"));
        Assert.Equal((0f, 0f), (pad.lowFrequencyMotorSpeed, pad.highFrequencyMotorSpeed));

        player.transform.position = Vector3.zero;
        Spawn(0f, 0f, 0.01f);
        Play.Frames(1);
        Assert.Equal((1f, 0.8f), (pad.lowFrequencyMotorSpeed, pad.highFrequencyMotorSpeed));
        Play.Wait(1f);
        Spawn(at.x + 30f, at.y + 3f, 0.01f);
        Play.Frames(1);
        Assert.Equal(0.15f, pad.lowFrequencyMotorSpeed, 3);
        Assert.Equal(100, player.Health);
        Assert.Equal(75, hunter.Health);

        // With no impulse source the explosion still hurts, and the grenade is gone.
        Play.Wait(0.3f);
        grenade = Spawn(hunter.transform.position.x + 2.5f, hunter.transform.position.y, 0.01f);
        EngineHost.Set(grenade, "impulseSource", null);
        Play.Frames(1);
        Assert.Null(Play.Object("Grenade(Clone)"));
        Assert.True(hunter.Health < 75);
    }

    private class CinemachineImpulseCount
    {
        private readonly Cinemachine.CinemachineImpulseSource source;

        public CinemachineImpulseCount(Grenade grenade) { source = grenade.GetComponent<Cinemachine.CinemachineImpulseSource>(); }

        public int Count => source.impulseCount;
    }

    // Job 23: in flight the grenade spins, skips the player just after the throw, and sounds on impact;
    // it comes to rest on the floor and its explosion there hurts the hunter standing by.
    [Fact]
    public void ThrownGrenadeSpinsAndSoundsOnImpact()
    {
        Play.Start("lvl1");
        Play.Object("Player").transform.position = Vector3.zero;
        GameObject hunter = Play.Object("LizardHunter");
        hunter.transform.position = new Vector3(10f, 0f, 0f);
        hunter.GetComponent<Animator>().SetBool(AnimationStrings.canMove, false);
        hunter.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        Program.Press(KeyCode.F);
        Play.Frames(1);
        GameObject grenade = Held;
        Program.Release(KeyCode.F);
        Play.Frames(2);
        Assert.NotEqual(0f, grenade.transform.rotation.z);
        Assert.False(Play.Get<bool>(grenade.GetComponent<Grenade>(), "playerCollisionEnabled"));
        Play.Wait(0.4f);
        Assert.True(Play.Get<bool>(grenade.GetComponent<Grenade>(), "playerCollisionEnabled"));
        Play.Wait(1.5f);
        Assert.Contains(EngineHost.clipsPlayedAtPoint, c => c.name == "GrenadeBounce");
        Play.Wait(1.2f);
        Assert.True(hunter.GetComponent<Damageable>().Health < 100);
    }

    // Job 24: the grenade blinks and pulses in its last seconds only.
    [Fact]
    public void GrenadeBlinksNearTheEnd()
    {
        Play.Start("lvl1");
        Grenade calm = Spawn(0f, 10f, 3f);
        Grenade late = Spawn(3f, 10f, 1.4f);
        bool blinked = false, pulsed = false;
        for (int i = 0; i < 20; i++)
        {
            Play.Frames(1);
            Assert.Equal(Color.white, calm.GetComponent<SpriteRenderer>().color);
            Assert.Equal(Vector3.one, calm.transform.localScale);
            blinked |= late.GetComponent<SpriteRenderer>().color.g < 0.9f;
            pulsed |= late.transform.localScale != Vector3.one;
        }
        Assert.True(blinked && pulsed);
    }

    // Job 25: TrailOn clears and emits, TrailOff stops, disabling clears.
    [Fact]
    public void MacheteTrailFollowsTheSwing()
    {
        Play.Start("lvl1");
        GameObject machete = Play.Object("Machete");
        TrailRenderer trail = machete.GetComponent<TrailRenderer>();
        Assert.False(trail.emitting);
        int cleared = trail.clearCount;
        machete.GetComponent<MacheteTrail>().TrailOn();
        Assert.True(trail.emitting);
        Assert.Equal(cleared + 1, trail.clearCount);
        machete.GetComponent<MacheteTrail>().TrailOff();
        Assert.False(trail.emitting);
        Assert.Equal(cleared + 1, trail.clearCount);
        machete.GetComponent<MacheteTrail>().TrailOn();
        machete.SetActive(false);
        Assert.False(trail.emitting);
        Assert.Equal(cleared + 3, trail.clearCount);
    }
}
