/*
 * The host's part: builds one small level from the game's own classes, with the serialized
 * fields set and the events wired as the scene file would, and plays its animation events.
 */
using System.Collections.Generic;
using Cinemachine;
using Enemies;
using Environment;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Assembles a small level in code and then drives it. Build unloads what came before, then makes
/// ground, an abyss trigger, three interactables, Albin with his handler and camera, and one Ekonom
/// enemy on two waypoints. It sets their fields and wires their events. Make creates every root
/// inactive and records it in Roots, so no component's Awake or OnEnable runs until ActivateAll
/// switches them all on at the end. Run steps the Host loop 0.02 s at a time and calls Albin's two
/// animation-event methods when the Bashing or Jumping bool turns on.
/// </summary>
public class Level
{
    public Albin Albin;
    public Health AlbinHealth;
    public AlbinHandler Handler;
    public Ekonom Ekonom;
    public EnemyController EnemyController;
    public ChargingStation Station;
    public Computer Computer;
    public DateVatten Vatten;
    public GameController GameController;
    private static readonly List<GameObject> Roots = new List<GameObject>();
    private Animator _albinAnimator;
    private bool _wasBashing, _wasJumping;

    public static Level Build()
    {
        // LoadScene calls Host.Unload, which destroys every existing object and clears the
        // behaviour, coroutine, contact and pressed-key lists, so it must run before anything of
        // the new level is made.
        SceneManager.LoadScene("Level 1");
        Time.timeScale = 1f;
        var level = new Level();
        level.EnemyController = Make("EnemyController", 0f, 0f).AddComponent<EnemyController>();
        // Ground tops sit at y 0, spanning x -10 to 10 and 13 to 30; the abyss trigger below fills
        // the gap, x 10 to 13 between y -2 and -1, so anything falling through the gap enters it.
        Box(Make("Ground", 0f, -0.5f, layer: "Ground"), 20f, 1f);
        Box(Make("Ground", 21.5f, -0.5f, layer: "Ground"), 17f, 1f);
        var abyss = Make("Abyss", 11.5f, -1.5f, layer: "Abyss");
        Box(abyss, 3f, 1f, true);

        level.Station = Interactable<ChargingStation>("ChargingStation", -3f);
        level.Computer = Interactable<Computer>("Computer", -6f);
        level.Computer.animator = level.Computer.gameObject.AddComponent<Animator>();
        // animator is public and set directly, while computerSoundEffect goes through Set, which
        // finds a public or SerializeField field by exact name; a name that matches none makes
        // First throw.
        level.Computer.Set("computerSoundEffect", level.Computer.gameObject.AddComponent<AudioSource>());
        level.Vatten = Interactable<DateVatten>("DateVatten", 20f);
        level.Vatten.animator = level.Vatten.gameObject.AddComponent<Animator>();
        level.Vatten.winCanvas = new GameObject("WinCanvas").AddComponent<Canvas>();
        level.Vatten.Set("winSoundEffect", level.Vatten.gameObject.AddComponent<AudioSource>());
        level.GameController = Make("GameController", 0f, 0f).AddComponent<GameController>();
        // GameController gets the Vatten's own Canvas object, so Program's click continue tests
        // the enabled flag of that same win canvas.
        level.GameController.WinCanvas = level.Vatten.winCanvas;
        level.GameController.Set("continueSoundEffect", level.GameController.gameObject.AddComponent<AudioSource>());

        level.Albin = BuildAlbin(0f, 0.5f);
        level.AlbinHealth = level.Albin.GetComponent<Health>();
        // Index 0 is the Representation child's Animator: the Albin root has none, the search
        // lists the root and then the children in parenting order, and Representation was parented
        // before Kossu, the only other child with one.
        level._albinAnimator = level.Albin.transform.GetComponentsInChildren<Animator>()[0];
        level.Handler = Make("AlbinHandler", 0f, 0.5f).AddComponent<AlbinHandler>();
        level.Handler.mSpawnPoint = level.Handler.transform;
        level.Handler.mAlbin = level.Albin;
        level.Handler.cs = level.Station;
        level.Handler.cm = Make("Camera", 0f, 0f).AddComponent<CinemachineVirtualCamera>();
        level.Handler.cm.Follow = level.Albin.transform;
        level.Station.interactionEvent.AddListener(level.AlbinHealth.HealToFull);
        level.Vatten.interactionEvent.AddListener(level.Handler.PickUpKossu);
        level.AlbinHealth.onPlayerDeath.AddListener(level.Handler.ResetAlbin);
        level.AlbinHealth.onPlayerHeal.AddListener(level.Albin.Heal);
        abyss.AddComponent<Abyss>().reset.AddListener(level.Handler.ResetAlbin);

        var waypoints = Make("Waypoints", 0f, 0f);
        Make("Waypoint", 4f, 0.4f, waypoints.transform);
        Make("Waypoint", 8f, 0.4f, waypoints.transform);
        // The waypoints at x 4 and 8 are children of the Waypoints root, so they activate with it;
        // the Ekonom starts between them at x 6.
        level.Ekonom = Enemy<Ekonom>(6f, 0.4f, waypoints.AddComponent<WaypointGroup>());
        // Only here do the roots turn on, so every Awake and OnEnable finds its fields and
        // listeners already set; Start waits for the first Host.Advance step.
        ActivateAll();
        return level;
    }

    /// <summary>Advances the world step by step, calling the clips' animation events as the Animator would.</summary>
    public void Run(float seconds)
    {
        // Rounds to whole 0.02 s steps: 1 s gives 50 steps, and anything under 0.01 s gives none.
        for (var i = Mathf.RoundToInt(seconds / 0.02f); i > 0; i--)
        {
            Host.Advance(0.02f);
            var bashing = _albinAnimator.GetBool("Bashing");
            var jumping = _albinAnimator.GetBool("Jumping");
            // Only the step where Bashing turns from false to true calls it, so a bash held over
            // many steps applies damage once.
            if (bashing && !_wasBashing)
            {
                Albin.ApplyDamageCollision2D();
            }

            if (jumping && !_wasJumping)
            {
                Albin.ResetAbilityCooldowns();
            }

            _wasBashing = bashing;
            _wasJumping = jumping;
        }
    }

    public static Albin BuildAlbin(float x, float y)
    {
        var go = Make("Albin", x, y, layer: "Albin");
        go.tag = "Albin";
        var rb = go.AddComponent<Rigidbody2D>();
        rb.gravityScale = 3f;
        rb.drag = 4f;
        rb.mass = 3f;
        Box(go, 0.5f, 1f);
        AddHealth(go, 3);
        var representation = Make("Representation", x, y, go.transform);
        var kossu = Make("Kossu", x, y + 0.6f, go.transform);
        var attack = Make("PAttack", x + 0.6f, y, go.transform);
        var albin = go.AddComponent<Albin>();
        // GroundCheck sits 0.52 below centre, 0.02 under the box's bottom edge. Each Set returns
        // the Albin so the calls chain. The LayerMask cast matters because FieldInfo.SetValue
        // applies no user-defined conversion and throws when the value's type does not fit the
        // field.
        albin.Set("rb", rb).Set("gravityScale", 3f).Set("groundCheck", Make("GroundCheck", x, y - 0.52f, go.transform).transform)
            .Set("pAttack", attack.transform).Set("albinRepresentation", representation)
            .Set("enemyLayer", (LayerMask)LayerMask.GetMask("Enemy"))
            .Set("kossuAnimator", new[] { kossu.AddComponent<Animator>() })
            .Set("moveSpeed", 5f).Set("jumpForce", 45f).Set("acceleration", 120f)
            .Set("timeInvulnerable", 1f).Set("damage", 1).Set("knockbackMultiplier", 15f);
        foreach (var sound in new[] { "jumpSoundEffect", "deathSoundEffect", "walkSoundEffect", "dashSoundEffect", "bashSoundEffect", "healSoundEffect", "damageSoundEffect" })
        {
            albin.Set(sound, go.AddComponent<AudioSource>());
        }

        representation.AddComponent<Animator>();
        albin.albinRender = representation.AddComponent<SpriteRenderer>();
        albin.pAttackRender = attack.AddComponent<SpriteRenderer>();
        albin.mixer = new AudioMixerGroup { audioMixer = new AudioMixer() };
        albin.snapshots = new[] { new AudioMixerSnapshot(), new AudioMixerSnapshot() };
        return albin;
    }

    /// <summary>An enemy facing left, its sensors ahead of it: feet, the gap below and the obstacle in front.</summary>
    public static T Enemy<T>(float x, float y, WaypointGroup waypoints) where T : Enemy, new()
    {
        var go = Make(typeof(T).Name, x, y, layer: "Enemy");
        go.tag = "Enemy";
        var rb = go.AddComponent<Rigidbody2D>();
        rb.gravityScale = 2f;
        rb.drag = 2f;
        var body = Box(go, 0.8f, 0.8f);
        var health = AddHealth(go, 2);
        var enemy = go.AddComponent<T>();
        enemy.wg = waypoints;
        enemy.health = health;
        enemy.enemyLayerCollider = body;
        enemy.representation = go.AddComponent<SpriteRenderer>();
        enemy.grounded = Box(Make("Grounded", x, y - 0.45f, go.transform), 0.6f, 0.1f, true);
        // The 0.8-square body ends 0.4 from centre; Grounded spans 0.40 to 0.50 below centre,
        // straddling the bottom, and both jump sensors sit 0.6 left, 0.2 past the left edge:
        // JumpGap 0.5 to 0.7 below centre, JumpObstacle 0.2 either side of it.
        enemy.jumpGap = Box(Make("JumpGap", x - 0.6f, y - 0.6f, go.transform), 0.1f, 0.2f, true);
        enemy.jumpObstacle = Box(Make("JumpObstacle", x - 0.6f, y, go.transform), 0.1f, 0.4f, true);
        enemy.aggroRange = 2f;
        enemy.checkAlbinInterval = 0.2f;
        enemy.ignoreWaypointY = true;
        enemy.Set("moveSpeed", 2f).Set("acceleration", 10f).Set("jumpForce", 9f).Set("timeInvulnerable", 0.5f).Set("damage", 1);
        foreach (var sound in new[] { "enemyJumpSound", "enemyMoveSound", "enemyDeathSound", "enemyHurtSound", "enemyHitSound" })
        {
            var source = go.AddComponent<AudioSource>();
            source.clip = new AudioClip { length = 1f };
            enemy.Set(sound, source);
        }

        return enemy;
    }

    public static Health AddHealth(GameObject go, int hitpoints)
    {
        var health = go.AddComponent<Health>();
        health._hpMax = hitpoints;
        // The canvas and bar are plain GameObjects, not made with Make, so they are not children
        // of go and are active from the start instead of waiting for ActivateAll.
        health.canvas = new GameObject(go.name + "HealthCanvas").AddComponent<Canvas>();
        health.representation = new GameObject(go.name + "HealthBar").AddComponent<Image>();
        return health;
    }

    private static T Interactable<T>(string name, float x) where T : InteractableBase, new()
    {
        var go = Make(name, x, 0.5f, layer: "Interactable");
        Box(go, 1f, 1f, true);
        var interactable = go.AddComponent<T>();
        interactable.interactText = new GameObject(name + "Prompt").AddComponent<Canvas>();
        return interactable;
    }

    /// <summary>A new object at a world position: a root waits inactive until ActivateAll, as a scene being loaded.</summary>
    public static GameObject Make(string name, float x, float y, Transform parent = null, string layer = "Default")
    {
        var go = new GameObject(name) { layer = LayerMask.NameToLayer(layer) };
        // Position is set before SetParent, which keeps world position, so x and y are world
        // coordinates for children too.
        go.transform.position = new Vector3(x, y);
        go.transform.SetParent(parent);
        if (parent == null)
        {
            go.SetActive(false);
            Roots.Add(go);
        }

        return go;
    }

    public static BoxCollider2D Box(GameObject go, float width, float height, bool trigger = false)
    {
        var box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(width, height);
        box.isTrigger = trigger;
        return box;
    }

    public static void ActivateAll()
    {
        Roots.ForEach(go => go.SetActive(true));
        // Cleared so a later ActivateAll or Build does not switch on objects from before.
        Roots.Clear();
    }
}
