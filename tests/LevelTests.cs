/*
 * Tests for level objects and UI parts. Each test adds game objects through Level's static
 * helpers, then calls ActivateAll, then advances simulated time with Run. It checks positions,
 * health, drag, active state and animator flags. Components are always configured before
 * ActivateAll, so the values are in place when the objects start.
 */
using Environment;
using Projectiles;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Level;

public class LevelTests
{
    /// <summary>
    /// xUnit creates a new instance of the test class for every test, so each test starts from its
    /// own freshly built Level.
    /// </summary>
    private readonly Level _level = Build();
    private Vector3 AlbinPosition => _level.Albin.transform.position;

    /// <summary>
    /// Makes a horizontal route with two child waypoints, at (x, y) and (x + length, y). The
    /// WaypointGroup is added only after both children exist.
    /// </summary>
    private static WaypointGroup Path(float x, float y, float length)
    {
        var path = Make("Path", 0f, 0f);
        Make("Waypoint", x, y, path.transform);
        Make("Waypoint", x + length, y, path.transform);
        return path.AddComponent<WaypointGroup>();
    }

    [Fact]
    public void PlatformsMoveInStepAndCarryTheirRider()
    {
        // Two platforms share one controller, start at x = -8 with speed 2, and have route lengths
        // of 4 and 2. After 1 s the long one has moved 2 units to -6 and the short one 1 unit to
        // -7. Both therefore reach their ends together, at about 2 s.
        var group = Make("Platforms", 0f, 0f);
        MovingPlatform Platform(float y, float length)
        {
            var go = Make("Platform", -8f, y, group.transform, "Ground");
            Box(go, 2f, 0.5f);
            var platform = go.AddComponent<MovingPlatform>();
            platform.waypoints = Path(-8f, y, length);
            platform.speed = 2f;
            return platform;
        }

        var far = Platform(3f, 4f);
        var near = Platform(6f, 2f);
        group.AddComponent<PlatformGroupController>();
        ActivateAll();
        // Albin is placed just above the lower platform so it lands on it, becomes its child and
        // is carried along to x = -6.
        _level.Albin.transform.position = new Vector3(-8f, 3.8f);
        _level.Run(1f);
        Assert.Equal(far.transform, _level.Albin.transform.parent);
        Assert.Equal(-6f, far.transform.position.x, 0.15f);
        Assert.Equal(-7f, near.transform.position.x, 0.15f);
        Assert.Equal(-6f, AlbinPosition.x, 0.15f);

        // Running 1.1 s passes the 2 s mark, so each platform sits at its far end (-4 and -6)
        // despite the different lengths.
        _level.Run(1.1f);
        Assert.Equal(-4f, far.transform.position.x, 0.15f);
        Assert.Equal(-6f, near.transform.position.x, 0.15f);
        _level.Run(1f);
        // One more second of the return trip brings both platforms back to their midpoints, so
        // they reverse together.
        Assert.Equal(-6f, far.transform.position.x, 0.15f);
        Assert.Equal(-7f, near.transform.position.x, 0.15f);
    }

    [Theory]
    [InlineData(0.5f)]
    [InlineData(1.5f)]
    public void WaterWaveHurtsWhatItTouchesThenIsGone(float waypointY)
    {
        var go = Make("Wave", -8f, 0.5f, layer: "Water");
        Box(go, 0.5f, 1f, true);
        var water = go.AddComponent<Water>();
        water.rb = go.AddComponent<Rigidbody2D>();
        water.rb.gravityScale = 0f;
        water.waypoint = Make("WaveEnd", -2f, waypointY).transform;
        water.speed = 5f;
        water.damage = 1;
        water.Set("waveSoundEffect", go.AddComponent<AudioSource>());
        _level.Albin.transform.position = new Vector3(-5f, 0.5f);
        ActivateAll();
        // The wave sound must already be playing right after activation, before any time passes.
        Assert.True(PlayerTests.Field<AudioSource>(water, "waveSoundEffect").isPlaying);
        _level.Run(1.2f);
        // Albin stood at -5, in the wave's path, and loses one of its three hitpoints.
        Assert.Equal(2, _level.AlbinHealth.hitpoints);
        Assert.False(go.activeSelf);
        Assert.InRange(go.transform.position.x, -2.5f, -2f);
    }

    [Fact]
    public void AuraSlowsWhoeverIsInside()
    {
        var aura = Make("Aura", -6f, 0.5f, layer: "Water");
        Box(aura, 2f, 2f, true);
        aura.AddComponent<Aura>();
        ActivateAll();
        var body = _level.Albin.GetComponent<Rigidbody2D>();
        _level.Albin.transform.position = new Vector3(-6f, 0.5f);
        // A single short step is enough for the trigger overlap to register and set the drag.
        // Moving out and stepping again clears it.
        _level.Run(0.04f);
        Assert.Equal(10f, body.drag);
        _level.Albin.transform.position = new Vector3(-2f, 0.5f);
        _level.Run(0.04f);
        Assert.Equal(0f, body.drag);
    }

    [Fact]
    public void ProjectileFliesAtItsParentsTargetAndEnds()
    {
        // The wide aggro range and the 0.3 s run let the enemy act before the projectile is made.
        _level.Ekonom.aggroRange = 30f;
        _level.Run(0.3f);
        var go = Make("Projectile", _level.Ekonom.transform.position.x - 1.5f, 1f, layer: "Enemy");
        Box(go, 0.2f, 0.2f, true);
        var projectile = go.AddComponent<Projectile>();
        projectile.parent = _level.Ekonom;
        projectile.rb = go.AddComponent<Rigidbody2D>();
        projectile.rb.gravityScale = 0f;
        projectile.projectileForce = 500f;
        projectile.projectileSpeed = 10f;
        projectile.timeToLive = 1f;
        projectile.damage = 1;
        ActivateAll();
        // The projectile starts 1.5 units left of its parent, and its velocity already points left
        // at close to projectileSpeed as soon as it is activated.
        Assert.True(projectile.rb.velocity.x < -9f);
        _level.Run(0.6f);
        Assert.Equal(2, _level.AlbinHealth.hitpoints);
        Assert.False(go.activeSelf);

        // The projectile is moved away from Albin, stopped, and its parent's override is cleared
        // before reactivating. With timeToLive = 1 it is still alive at 0.9 s and gone by 1.1 s,
        // so reactivation restarts the lifetime.
        go.transform.position = new Vector3(-5f, 8f);
        projectile.rb.velocity = Vector2.zero;
        _level.Ekonom.overrideTransform = null;
        go.SetActive(true);
        _level.Run(0.9f);
        Assert.True(go.activeSelf);
        _level.Run(0.2f);
        Assert.False(go.activeSelf);
    }

    [Fact]
    public void GameControllerHidesTheWinCanvasAndRunsSlowAtTimeScaleZero()
    {
        Assert.False(_level.GameController.WinCanvas.enabled);
        _level.GameController.timeScale = 0f;
        _level.Run(0.02f);
        // A requested time scale of 0 ends up as 0.05. One second of Run then advances game time
        // by only 0.05.
        Assert.Equal(0.05f, Time.timeScale);
        var start = Time.time;
        _level.Run(1f);
        Assert.Equal(0.05f, Time.time - start, 3);
    }

    [Fact]
    public void InformationLetsGoLoadsLevelOne()
    {
        // The Menu scene is loaded first, so the later check proves the button switched scenes.
        SceneManager.LoadScene("Menu");
        var information = new GameObject("Information").AddComponent<Information>();
        var click = information.gameObject.AddComponent<AudioSource>();
        information.Set("clickSound", click).onLetsGoPressed();
        Assert.True(click.isPlaying);
        Assert.Equal("Level 1", SceneManager.loadedScene);
    }

    [Fact]
    public void DecoupledAnimatorAndHealthbarSetTheirParts()
    {
        var go = new GameObject("Ui");
        go.AddComponent<Animator>();
        var decoupled = go.AddComponent<DecoupledAnimator>();
        // Each TransitionTo sets its first flag and clears the second. Going from Idle to Run
        // leaves Run true and Idle false. TransitionFrom takes a hash and clears that flag.
        decoupled.TransitionTo("Idle");
        decoupled.TransitionTo("Run", "Idle");
        Assert.True(decoupled.animator.GetBool("Run"));
        Assert.False(decoupled.animator.GetBool("Idle"));
        decoupled.TransitionFrom(Animator.StringToHash("Run"));
        Assert.False(decoupled.animator.GetBool("Run"));

        var healthbar = go.AddComponent<Healthbar>();
        healthbar.representation = go.AddComponent<Image>();
        // 1 of 4 hitpoints gives a fill of 0.25.
        healthbar.UpdateHealthbar(1, 4);
        Assert.Equal(0.25f, healthbar.representation.fillAmount);
    }
}
