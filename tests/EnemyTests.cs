using Enemies;
using Environment;
using UnityEngine;
using Xunit;
using static Level;

public class EnemyTests
{
    private readonly Level _level = Level.Build();

    private static WaypointGroup Waypoints(params float[] xs)
    {
        var group = Level.Make("Waypoints", 0f, 0f);
        foreach (var x in xs)
        {
            Level.Make("Waypoint", x, 0.4f, group.transform);
        }

        return group.AddComponent<WaypointGroup>();
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void TurnsAtItsWaypoint(bool ignoreWaypointY)
    {
        var ekonom = Level.Enemy<Ekonom>(-6f, 0.4f, Waypoints(-8f, -4.5f));
        ekonom.ignoreWaypointY = ignoreWaypointY;
        Level.ActivateAll();
        var turned = false;
        for (var i = 0; i < 300 && !turned; i++)
        {
            _level.Run(0.02f);
            turned = ekonom.Horizontal > 0f && ekonom.transform.position.x > -7f;
        }

        Assert.True(turned);
    }

    [Fact]
    public void PatrolsBackToItsFirstWaypoint()
    {
        var ekonom = Level.Enemy<Ekonom>(-7f, 0.4f, Waypoints(-8f, -6f, -4f));
        Level.ActivateAll();
        var reachedLast = false;
        var back = false;
        for (var i = 0; i < 1000 && !back; i++)
        {
            _level.Run(0.02f);
            reachedLast |= ekonom.transform.position.x > -4.3f;
            back = reachedLast && ekonom.transform.position.x < -7.7f;
        }

        Assert.True(back);
    }

    [Fact]
    public void ChasesAlbinJumpingAnObstacleAndTheGap()
    {
        Box(Make("Obstacle", 8f, 0.5f, layer: "Ground"), 0.5f, 1f);
        Level.ActivateAll();
        _level.Albin.transform.position = new Vector3(16f, 0.5f);
        _level.Ekonom.aggroRange = 12f;
        var jumpsAt = new System.Collections.Generic.List<float>();
        for (var i = 0; i < 400 && _level.Ekonom.gameObject.activeSelf; i++)
        {
            var wasJumping = _level.Ekonom.isJumping;
            _level.Run(0.02f);
            if (_level.Ekonom.isJumping && !wasJumping)
            {
                jumpsAt.Add(_level.Ekonom.transform.position.x);
            }
        }

        Assert.True(_level.Ekonom.foeRegistered);
        Assert.InRange(jumpsAt[0], 6.5f, 7.5f);
        Assert.InRange(jumpsAt[^1], 9f, 10.5f);
        Assert.False(_level.Ekonom.gameObject.activeSelf);
    }

    [Fact]
    public void DiesOnceDamageableDateitAfterItsDeathSound()
    {
        var dateit = Level.Enemy<Dateit>(-6f, 0.4f, Waypoints(-8f, -4.5f));
        Level.ActivateAll();
        _level.Run(0.6f);
        foreach (var enemy in new Enemy[] { _level.Ekonom, dateit })
        {
            enemy.health.TakeDamage(2, Vector2.zero);
            Assert.True(PlayerTests.Field<AudioSource>(enemy, "enemyDeathSound").isPlaying);
        }

        _level.Run(0.6f);
        Assert.False(_level.Ekonom.gameObject.activeSelf);
        Assert.True(dateit.gameObject.activeSelf);
        _level.Run(0.5f);
        Assert.False(dateit.gameObject.activeSelf);
    }

    [Fact]
    public void ReenabledEnemyStillSeesAlbin()
    {
        _level.Ekonom.gameObject.SetActive(false);
        _level.Albin.transform.position = new Vector3(5f, 0.5f);
        _level.Ekonom.gameObject.SetActive(true);
        _level.Run(0.3f);
        Assert.True(_level.Ekonom.foeRegistered);
    }

    [Fact]
    public void EnemyControllerResetsEveryEnemysHealth()
    {
        var dateit = Level.Enemy<Dateit>(-6f, 0.4f, Waypoints(-8f, -4.5f));
        Level.ActivateAll();
        _level.Ekonom.health.hitpoints = 1;
        dateit.health.hitpoints = 1;
        _level.EnemyController.ResetEnemyHealth();
        Assert.Equal(2, _level.Ekonom.health.hitpoints);
        Assert.Equal(2, dateit.health.hitpoints);
    }

    private BigBadWolf Wolf(int primaryAttackWeight, int secondaryAttackWeight, float albinX = 16f)
    {
        _level.Ekonom.gameObject.SetActive(false);
        _level.Albin.transform.position = new Vector3(albinX, 0.5f);
        var wolf = Enemy<BigBadWolf>(albinX - 2f, 3.5f, null);
        wolf.enemyLayerCollider.isTrigger = true;
        wolf.aggroRange = 30f;
        wolf.minDistanceToGround = 3f;
        wolf.liftForce = 60f;
        wolf.upDownDamping = 8f;
        wolf.leftRightDamping = 3f;
        wolf.radius = 3f;
        wolf.halfParabolaRange = 2f;
        wolf.primaryAttackCooldown = 1f;
        wolf.secondaryAttackSpeedMultiplier = 3f;
        wolf.secondaryAttackDuration = 1f;
        wolf.primaryAttackWeight = primaryAttackWeight;
        wolf.secondaryAttackWeight = secondaryAttackWeight;
        wolf.endOfDomain = Make("EndOfDomain", 22f, 0f).transform;
        wolf.Set("_albinLayer", (LayerMask)LayerMask.GetMask("Albin")).Set("acceleration", 5f)
            .Set("enemyAwakeSound", wolf.gameObject.AddComponent<AudioSource>());
        ActivateAll();
        return wolf;
    }

    [Theory]
    [InlineData(16f)]
    [InlineData(-4f)]
    public void WolfHoversAboveAlbinClosesInAndSlams(float albinX)
    {
        var wolf = Wolf(1, 0, albinX);
        _level.Run(1.9f);
        Assert.InRange(wolf.transform.position.x, albinX - 0.5f, albinX + 0.5f);
        Assert.InRange(wolf.transform.position.y, 3f, 4.5f);
        Assert.False(wolf.chargingUp);
        for (var i = 0; i < 200 && _level.AlbinHealth.hitpoints == 3; i++)
        {
            _level.Run(0.02f);
        }

        Assert.Equal(2, _level.AlbinHealth.hitpoints);
        Assert.Equal(0, wolf.primaryAttackWeight);
        Assert.InRange(wolf.transform.position.y, 0f, 1.5f);
    }

    [Fact]
    public void WolfSwoopsUnderItsCentreToTheArcEnd()
    {
        var wolf = Wolf(-1, -2);
        var lowest = new Vector2(0f, float.MaxValue);
        var swooped = false;
        for (var i = 0; i < 400 && !(swooped && !wolf.chargingUp); i++)
        {
            _level.Run(0.02f);
            swooped |= wolf.chargingUp;
            if (swooped && wolf.transform.position.y < lowest.y)
            {
                lowest = wolf.transform.position;
            }
        }

        Assert.Equal(-1, wolf.secondaryAttackWeight);
        Assert.Equal(16f, lowest.x, 0);
        Assert.Equal(0.1f, lowest.y, 1);
        Assert.Equal(18f, wolf.transform.position.x, 3);
        Assert.Equal(3.1f - System.MathF.Sqrt(5f), wolf.transform.position.y, 3);
    }

    [Fact]
    public void WolfStopsAtTheEndOfItsDomainResetsAndDies()
    {
        var wolf = Wolf(1, 0);
        _level.Albin.transform.position = new Vector3(25f, 0.5f);
        _level.Run(4.5f);
        Assert.True(wolf.transform.position.x > 22f);
        Assert.Equal(30f, wolf.minDistanceToGround);
        Assert.False(wolf.canAttack);

        wolf.health.hitpoints = 1;
        _level.EnemyController.ResetEnemyHealth();
        Assert.Equal(2, wolf.health.hitpoints);
        Assert.Equal(3f, wolf.minDistanceToGround);

        wolf.health.TakeDamage(2, Vector2.zero);
        Assert.DoesNotContain(wolf, _level.EnemyController.enemiesInScene);
        _level.Run(0.6f);
        Assert.False(wolf.gameObject.activeSelf);
    }
}
