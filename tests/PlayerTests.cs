/*
 * Tests for player behaviour, driven by simulated keyboard input on a freshly built Level. Each
 * test presses keys, advances time with Run, and reads results from components, animator flags and
 * private fields. The assembly attribute runs all tests one at a time, because they share static
 * state such as Time, SceneManager, the input system and the save file.
 */
using System.IO;
using System.Reflection;
using System.Text.Json;
using Extension;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PlayerTests
{
    private readonly Level _level = Level.Build();
    private Albin Albin => _level.Albin;
    private Animator AlbinAnimator => Albin.transform.GetComponentsInChildren<Animator>()[0];
    private Rigidbody2D Body => Albin.GetComponent<Rigidbody2D>();

    /// <summary>
    /// Searches from the runtime type up through its base types. A plain GetField on the derived
    /// type does not return private fields declared in a base class.
    /// </summary>
    public static T Field<T>(object target, string name)
    {
        for (var type = target.GetType(); ; type = type.BaseType)
        {
            var field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (field != null)
            {
                return (T)field.GetValue(target);
            }
        }
    }

    /// <summary>
    /// Keys are named by their keyboard control path, for example "space" or "leftShift".
    /// </summary>
    public static void Press(string key) => InputSystem.Press("<Keyboard>/" + key);

    public static void Release(string key) => InputSystem.Release("<Keyboard>/" + key);

    /// <summary>
    /// The default y of 0.5 is Albin's resting height on the ground, as the jump test confirms.
    /// </summary>
    private void Teleport(float x, float y = 0.5f) => Albin.transform.position = new Vector3(x, y);

    [Fact]
    public void MovesWithTheKeysAndFacesTheWayOfTravel()
    {
        Press("a");
        _level.Run(0.5f);
        Assert.True(Albin.transform.position.x < -1f);
        // A negative x scale means Albin faces left after walking left.
        Assert.True(Albin.transform.localScale.x < 0f);
        Assert.All(Albin.transform.GetComponentsInChildren<Animator>(), a => Assert.True(a.GetBool("Moving")));
        var walk = Field<AudioSource>(Albin, "walkSoundEffect");
        Assert.True(walk.isPlaying);
        // A false predicate makes the continuous walk sound stop.
        walk.HandlePlayContinousSound(() => false);
        Assert.False(walk.isPlaying);

        Release("a");
        Press("d");
        _level.Run(0.1f);
        Assert.True(Albin.transform.localScale.x > 0f);
        Release("d");
        _level.Run(0.1f);
        Assert.False(AlbinAnimator.GetBool("Moving"));
    }

    [Fact]
    public void JumpsAndJumpsOnceMoreInTheAir()
    {
        Press("space");
        _level.Run(0.2f);
        Assert.True(AlbinAnimator.GetBool("Jumping"));
        var rising = Body.velocity.y;
        Release("space");
        Press("space");
        // The second press happens in the air with no Run in between, and it lifts the vertical
        // speed by more than 5 at once.
        Assert.True(Body.velocity.y > rising + 5f);
        Release("space");
        _level.Run(0.1f);
        var afterAirJump = Body.velocity.y;
        // A third press changes nothing, so only one extra jump is allowed in the air.
        Press("space");
        Assert.Equal(afterAirJump, Body.velocity.y);

        _level.Run(2f);
        Assert.Equal(0.5f, Albin.transform.position.y, 2);
        Assert.False(AlbinAnimator.GetBool("Jumping"));
        Assert.True(AlbinAnimator.GetBool("Landed"));
    }

    [Fact]
    public void DashesThroughAnEnemyUnhurtThenCoolsDown()
    {
        // Albin starts 1.2 units left of the enemy. The dash moves it at more than 13 units per
        // second with gravity off, carrying it past the enemy within 0.22 s without losing
        // hitpoints.
        Teleport(_level.Ekonom.transform.position.x - 1.2f);
        Press("leftShift");
        _level.Run(0.02f);
        Assert.True(Body.velocity.x > 13f);
        Assert.Equal(0f, Body.gravityScale);
        _level.Run(0.2f);
        Assert.True(Albin.transform.position.x > _level.Ekonom.transform.position.x + 0.45f);
        Assert.Equal(3, _level.AlbinHealth.hitpoints);
        Assert.False(Albin.canDash);
        // The dash cooldown ends within one more second, even though shift is still held.
        _level.Run(1f);
        Assert.True(Albin.canDash);
        Release("leftShift");
        Assert.False(Albin.isDashing);
    }

    [Fact]
    public void BashHurtsTheEnemyInFront()
    {
        _level.Run(0.6f);
        Teleport(_level.Ekonom.transform.position.x - 1.2f);
        Press("j");
        _level.Run(0.02f);
        Assert.True(AlbinAnimator.GetBool("Bashing"));
        // The bash lowers the enemy to 1 hitpoint and knocks it away from Albin toward +x. It also
        // sets the enemy's sprite alpha to 0.1, the same alpha Albin shows while blinking.
        Assert.Equal(1, _level.Ekonom.health.hitpoints);
        Assert.True(_level.Ekonom.GetComponent<Rigidbody2D>().velocity.x > 0f);
        Assert.Equal(0.1f, _level.Ekonom.representation.color.a, 3);
        Assert.False(Albin.canAttack);
    }

    [Fact]
    public void InteractingNearTheComputerBootsIt()
    {
        var interactions = 0;
        _level.Computer.interactionEvent.AddListener(() => interactions++);
        Teleport(_level.Computer.transform.position.x);
        _level.Run(0.1f);
        Assert.True(_level.Computer.interactText.enabled);
        Press("e");
        // The interaction event fires on the key press itself, before any Run.
        Assert.Equal(1, interactions);
        Assert.True(_level.Computer.animator.GetBool("Boot"));
        Assert.True(Field<AudioSource>(_level.Computer, "computerSoundEffect").isPlaying);

        Teleport(0f);
        _level.Run(0.1f);
        Assert.False(_level.Computer.interactText.enabled);
    }

    [Fact]
    public void ChargingStationHealsOnceUntilReset()
    {
        // The helper deals damage, waits, moves Albin to the station, then releases and presses e
        // so the press counts as new. It then waits 2.1 s for the heal.
        void HurtThenInteract(int damage)
        {
            _level.AlbinHealth.TakeDamage(damage, Vector2.zero);
            _level.Run(1f);
            Teleport(_level.Station.transform.position.x);
            Release("e");
            Press("e");
            _level.Run(2.1f);
        }

        HurtThenInteract(2);
        // 3 - 2 = 1 hitpoint is healed back to 3, and the first snapshot's timeToReach ends at 0.
        Assert.Equal(3, _level.AlbinHealth.hitpoints);
        Assert.Equal(0f, Albin.snapshots[0].timeToReach);
        Assert.True(Field<AudioSource>(Albin, "healSoundEffect").isPlaying);

        HurtThenInteract(1);
        // The second visit heals nothing, so Albin stays at 3 - 1 = 2 until the station is reset.
        Assert.Equal(2, _level.AlbinHealth.hitpoints);

        _level.Station.Reset();
        Release("e");
        Press("e");
        _level.Run(0.6f);
        Assert.Equal(3, _level.AlbinHealth.hitpoints);

        _level.Run(0.5f);
        // HealToFull is called a second time while the first heal is still running, and health
        // still settles at full.
        _level.AlbinHealth.TakeDamage(1, Vector2.zero);
        _level.AlbinHealth.HealToFull();
        _level.Run(0.3f);
        _level.AlbinHealth.HealToFull();
        _level.Run(2f);
        Assert.Equal(3, _level.AlbinHealth.hitpoints);
    }

    [Fact]
    public void PickingUpTheKossuWins()
    {
        Teleport(_level.Vatten.transform.position.x);
        _level.Run(0.1f);
        Press("e");
        Assert.True(AlbinAnimator.GetBool("Win"));
        Assert.True(_level.Vatten.animator.GetBool("Win"));
        // Walking input during the win animation must not move Albin away from the pickup.
        Press("a");
        _level.Run(1.9f);
        Assert.Equal(0, Albin.kontainer.kossuCount);
        Assert.Equal(_level.Vatten.transform.position.x, Albin.transform.position.x, 2);
        Assert.False(_level.GameController.WinCanvas.enabled);

        // The pickup completes between 1.9 s and 2.1 s. At that point the count rises, the win
        // canvas shows and the pickup object is deactivated.
        _level.Run(0.2f);
        Assert.Equal(1, Albin.kontainer.kossuCount);
        Assert.True(_level.GameController.WinCanvas.enabled);
        Assert.False(_level.Vatten.gameObject.activeSelf);
    }

    [Fact]
    public void TouchingAnEnemyHurtsKnocksBackAndGivesInvulnerability()
    {
        _level.Run(1.1f);
        Teleport(_level.Ekonom.transform.position.x - 0.5f);
        _level.Run(0.04f);
        Assert.Equal(2, _level.AlbinHealth.hitpoints);
        // 2 of 3 hitpoints gives a fill of about 0.667.
        Assert.Equal(2f / 3f, _level.AlbinHealth.representation.fillAmount, 3);
        Assert.True(_level.AlbinHealth.canvas.enabled);
        Assert.True(Body.velocity.y > 0f);
        Assert.Equal(new[] { 3f, 50f }, Albin.mixer.audioMixer.weights);
        Assert.True(Field<AudioSource>(Albin, "damageSoundEffect").isPlaying);
        var alphas = new System.Collections.Generic.HashSet<float>();
        // Ten 0.02 s samples during invulnerability see only alpha 0.1 and 1, so the sprite blinks
        // between those two values.
        for (var i = 0; i < 10; i++)
        {
            _level.Run(0.02f);
            alphas.Add(Albin.albinRender.color.a);
        }

        Assert.Equal(new System.Collections.Generic.HashSet<float> { 0.1f, 1f }, alphas);
        // Standing on the enemy while still invulnerable costs no further hitpoint.
        Teleport(_level.Ekonom.transform.position.x);
        _level.Run(0.1f);
        Assert.Equal(2, _level.AlbinHealth.hitpoints);
        Teleport(-5f);
        _level.Run(2f);
        Assert.False(_level.AlbinHealth.canvas.enabled);
    }

    [Fact]
    public void DyingOrFallingIntoTheAbyssRespawnsAndResets()
    {
        _level.Ekonom.health.hitpoints = 1;
        _level.Station.drained = true;
        Teleport(-4f);
        // Lethal damage has an immediate effect: the camera stops following, the enemy gets 2
        // hitpoints back and the station is no longer drained. Respawning at x = 0 with full
        // health and a following camera comes within 1.1 s.
        _level.AlbinHealth.TakeDamage(3, Vector2.zero);
        Assert.Null(_level.Handler.cm.Follow);
        Assert.Equal(2, _level.Ekonom.health.hitpoints);
        Assert.False(_level.Station.drained);
        _level.Run(1.1f);
        Assert.Equal(0f, Albin.transform.position.x, 1);
        Assert.Equal(3, _level.AlbinHealth.hitpoints);
        Assert.Equal(Albin.transform, _level.Handler.cm.Follow);
        Assert.True(Field<AudioSource>(Albin, "deathSoundEffect").isPlaying);

        // A fall from (11.5, 1) also ends with a respawn at (0, 0.5) within 1.8 s.
        Teleport(11.5f, 1f);
        _level.Run(1.8f);
        Assert.Equal(0f, Albin.transform.position.x, 1);
        Assert.Equal(0.5f, Albin.transform.position.y, 1);
    }

    [Fact]
    public void NextSceneSavesAlbin()
    {
        Albin.kontainer.kossuCount = 1;
        var file = Path.Combine(Application.persistentDataPath, "albin.json");
        // Deleting first means the test reads the file that NextScene writes. File.Delete does not
        // throw when the file is absent.
        File.Delete(file);
        _level.GameController.NextScene("Level 2");
        Assert.True(Field<AudioSource>(_level.GameController, "continueSoundEffect").isPlaying);
        Assert.Equal("Level 2", SceneManager.loadedScene);
        var json = JsonDocument.Parse(File.ReadAllText(file)).RootElement;
        // The saved JSON nests kossuCount under kontainer and stores moveSpeed as 5.
        Assert.Equal(1, json.GetProperty("kontainer").GetProperty("kossuCount").GetInt32());
        Assert.Equal(5f, json.GetProperty("moveSpeed").GetSingle());
    }
}
