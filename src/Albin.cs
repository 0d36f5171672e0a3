/*
 * Drives the player character. Callbacks from the PlayerControls action map store horizontal input
 * and start jump, dash, attack and interact coroutines. FixedUpdate applies facing and movement,
 * and Update switches the falling and landing animator bools. Damage arrives through Health's
 * onPlayerHurt event in ApplyDamage, which starts knockback, a short loss of input and a sprite
 * flash that all end when IsDamageable reports the invulnerability window over. Several coroutines
 * turn off collisions between the Albin layer and the Enemy and Water layers, and each one
 * restores them by resetting the whole mask to _all, so whichever ends first turns collisions back
 * on for all of them.
 */
using System;
using System.Collections;
using Extension;
using UI;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Serialization;
using UnityEngine.InputSystem;

[Serializable]
public sealed class Albin : DamageableBehaviour, PlayerControls.IPlayerActions
{
    [SerializeField]
    private Rigidbody2D rb;
    private bool _isFacingRight = true;

    [SerializeField]
    private float gravityScale;

    [SerializeField]
    private Transform groundCheck;

    [SerializeField]
    private Transform pAttack;

    public SpriteRenderer pAttackRender;
    public SpriteRenderer albinRender;

    [SerializeField]
    private GameObject albinRepresentation;

    [SerializeField]
    private LayerMask enemyLayer;

    /// <summary>
    /// Layer indices looked up by name in Awake; NameToLayer returns -1 for a layer name that
    /// doesn't exist.
    /// </summary>
    private int _albinLIdx;
    private int _enemyLIdx;
    private int _waterIdx;

    [SerializeField]
    private Animator animator;

    /// <summary>
    /// Extra animators that get the same Jumping, Falling, Landed, Moving and Dashing values as the
    /// main animator, so they stay in step with it; Bashing and Win are set only on the main one.
    /// </summary>
    [SerializeField]
    private Animator[] kossuAnimator;

    private static readonly int Jumping = Animator.StringToHash("Jumping");

    private static readonly int Dashing = Animator.StringToHash("Dashing");

    private static readonly int Moving = Animator.StringToHash("Moving");

    private static readonly int Bashing = Animator.StringToHash("Bashing");

    private static readonly int Falling = Animator.StringToHash("Falling");

    private static readonly int Landed = Animator.StringToHash("Landed");

    private static readonly int Win = Animator.StringToHash("Win");

    [SerializeField]
    private AudioSource jumpSoundEffect;

    [SerializeField]
    private AudioSource deathSoundEffect;

    [SerializeField]
    private AudioSource walkSoundEffect;

    [SerializeField]
    private AudioSource dashSoundEffect;

    [SerializeField]
    private AudioSource bashSoundEffect;

    [SerializeField]
    private AudioSource healSoundEffect;

    [SerializeField]
    private AudioSource damageSoundEffect;

    public AudioMixerGroup mixer;

    [FormerlySerializedAs("Snapshots")]
    public AudioMixerSnapshot[] snapshots;

    private float _timeSinceDash;
    private float _timeSinceJump;

    /// <summary>
    /// Cleared at the start of Dash and set again only at its very end, so OnDash ignores presses
    /// for the whole dash plus its cooldown.
    /// </summary>
    public bool canDash = true;
    public bool isDashing;

    public bool canAttack = true;

    [FormerlySerializedAs("_isAttacking")]
    public bool isAttacking;

    [FormerlySerializedAs("_isMoving")]
    public bool isMoving;

    public float atkTime = 1f;
    public float atkCd = 0.5f;

    /// <summary>
    /// Gates the air jump in Jump; a ground jump clears it, and in this class only
    /// ResetAbilityCooldowns sets it.
    /// </summary>
    public bool canJumpAgain;

    public float dashTime = 0.15f;
    public float dashCd = 1f;

    private float _horizontal;

    private PlayerControls _playerControls;

    /// <summary>
    /// Layers the Albin layer normally collides with; every coroutine that drops collisions ends by
    /// restoring this mask.
    /// </summary>
    private LayerMask _all;
    /// <summary>
    /// Ground-check layers: Interactable and Water objects don't count as something to stand on.
    /// </summary>
    private LayerMask _excludeInteractables;

    [FormerlySerializedAs("Kontainer")]
    public AlbinBehaviour.KossuKontainer kontainer;

    /// <summary>
    /// Set while falling and cleared on the first grounded frame, so the landing bools are written
    /// once per fall.
    /// </summary>
    private bool _updateAnimations;

    private void Awake()
    {
        // Starting the hit timer at zero makes ApplyDamage ignore hits until timeInvulnerable
        // seconds have passed.
        timeSinceHit = 0;

        _albinLIdx = LayerMask.NameToLayer("Albin");
        _enemyLIdx = LayerMask.NameToLayer("Enemy");
        _waterIdx = LayerMask.NameToLayer("Water");

        _playerControls = new PlayerControls();
        // Routes the Player map's callbacks to the On* methods below; the map stays off until
        // OnEnable enables it.
        _playerControls.Player.SetCallbacks(this);

        health = GetComponent<Health>();
        // Remove before add, because OnEnable calls Awake again; without the removal each
        // re-enable would subscribe ApplyDamage once more and one hit would run it several times.
        health.onPlayerHurt.RemoveListener(ApplyDamage);
        health.onPlayerHurt.AddListener(ApplyDamage);
        pAttackRender.enabled = false;
        // Replaces any inspector-assigned animator with the one on the visual child.
        animator = albinRepresentation.GetComponent<Animator>();
        _all = LayerMask.GetMask("Ground", "Enemy", "Abyss", "Interactable", "Water");
        _excludeInteractables = LayerMask.GetMask("Ground", "Enemy", "Abyss");
        Physics2D.SetLayerCollisionMask(_albinLIdx, _all);
        // Switches to the first mixer snapshot at once; snapshots needs at least one entry here
        // and two for the blends in ApplyDamage and Death.
        snapshots[0].TransitionTo(0f);
    }

    public string SaveToJson()
    {
        // Pretty-printed JSON of this component's serializable fields: the public ones and those
        // marked SerializeField.
        return JsonUtility.ToJson(this, true);
    }

    public void ResetAbilityCooldowns()
    {
        canJumpAgain = true;
        isDashing = false;
        canDash = true;
    }

    private void FixedUpdate()
    {
        // Inside FixedUpdate, Time.deltaTime returns the fixed step, so the hit timer counts
        // physics time.
        timeSinceHit += Time.deltaTime;

        // Facing follows the sign of the input; zero input keeps the current facing.
        if ((!_isFacingRight && _horizontal > 0) || (_isFacingRight && _horizontal < 0))
        {
            Flip();
        }

        // Flip still runs while dashing, but Dash sets its velocity once from the scale at its
        // start and Move is skipped, so turning mid-dash doesn't change the dash direction.
        if (isDashing || isAttacking)
        {
            return;
        }

        Move();
    }

    private void Update()
    {
        // The small negative threshold keeps jitter around zero from counting as a fall.
        if (rb.velocity.y < -0.1f)
        {
            animator.SetBool(Landed, false);
            animator.SetBool(Falling, true);
            animator.SetBool(Jumping, false);

            foreach (var ani in kossuAnimator)
            {
                ani.SetBool(Landed, false);
                ani.SetBool(Falling, true);
                ani.SetBool(Jumping, false);
            }


            _updateAnimations = true;
        }

        // The latch is cleared below, so standing on the ground doesn't rewrite these bools every
        // frame.
        if (!IsGrounded() || !_updateAnimations)
        {
            return;
        }

        animator.SetBool(Landed, true);
        animator.SetBool(Falling, false);
        foreach (var ani in kossuAnimator)
        {
            ani.SetBool(Landed, true);
            ani.SetBool(Falling, false);
        }

        _updateAnimations = false;
    }

    public IEnumerator AddKossuToAlbin(DateVatten vatten)
    {
        // Input and enemy collisions are switched off before the 2 s win wait and are not turned
        // back on here; the kontainer is notified after the wait.
        animator.SetBool(Win, true);
        _playerControls.Disable();
        Physics2D.IgnoreLayerCollision(_albinLIdx, _enemyLIdx);
        yield return new WaitForSeconds(2f);
        kontainer.OnKossuAdded(vatten);
    }

    private IEnumerator DisableControls()
    {
        // Blocks all player input for 0.7 s after a hit, while the knockback impulse still moves
        // the body.
        _playerControls.Disable();

        yield return new WaitForSeconds(.7f);

        _playerControls.Enable();
    }

    private IEnumerator DisableCollisionWithEnemy(Func<bool> predicate)
    {
        // Water collisions are dropped along with enemy ones, and the full _all mask comes back
        // once predicate is true; for a dash, that is when Dash clears isDashing.
        Physics2D.IgnoreLayerCollision(_albinLIdx, _enemyLIdx);
        Physics2D.IgnoreLayerCollision(_albinLIdx, _waterIdx);
        yield return new WaitUntil(predicate);
        Physics2D.SetLayerCollisionMask(_albinLIdx, _all);
    }

    public void Heal()
    {
        // The transition time in seconds equals the missing hit points: with _hpMax 10 and
        // hitpoints 7 it fades to the first snapshot over 3 s.
        snapshots[0].TransitionTo(health._hpMax - health.hitpoints);

        healSoundEffect.HandleSoundEffectPlay();
    }

    protected override IEnumerator OnDamageTaken(Func<bool> predicate, Vector2 hitFrom)
    {
        // Direction from the body to the hit source; for a source 2 units to the right it
        // normalizes to (1, 0), giving a force of (-knockbackMultiplier, 30).
        var hit = hitFrom - (Vector2)transform.position;

        hit.Normalize();

        // The force is in the body's local frame; the x part points away from the source and the
        // upward 30 is fixed.
        rb.AddRelativeForce(new Vector2(-hit.x * knockbackMultiplier, 30), ForceMode2D.Impulse);

        Physics2D.IgnoreLayerCollision(_albinLIdx, _enemyLIdx);
        Physics2D.IgnoreLayerCollision(_albinLIdx, _waterIdx);

        // ApplyDamage passes IsDamageable here, so collisions return when the invulnerability
        // window ends.
        yield return new WaitUntil(predicate);

        Physics2D.SetLayerCollisionMask(_albinLIdx, _all);
    }

    protected override void ApplyDamage(Vector2 hitFrom)
    {
        //if the time passed since last hit is smaller than invulnerability time or player is dashing do nothing
        if (timeInvulnerable > timeSinceHit || isDashing)
        {
            return;
        }

        //reset parameter
        timeSinceHit = 0;

        //reset velocity
        rb.velocity = Vector2.zero;

        //start coroutine 
        StartCoroutine(DisableControls());

        // OnDamageTaken and Flash both end on IsDamageable, that is, once timeSinceHit exceeds
        // timeInvulnerable.
        StartCoroutine(OnDamageTaken(IsDamageable, hitFrom));

        StartCoroutine(Flash(IsDamageable, 0.05f, albinRender));
        // Health raises onPlayerHurt before it subtracts damage, so these weights use the hit
        // points from before this hit: with _hpMax 10 and 5 left, the weights are 5 and 50*10/5 =
        // 100.
        mixer.audioMixer.TransitionToSnapshots(snapshots, new float[] { health.hitpoints, 50f * health._hpMax / health.hitpoints }, 1);
        damageSoundEffect.HandleSoundEffectPlay();
    }

    /// <summary>
    /// Reached through Die; resetting the hit timer starts a new invulnerability window, so the
    /// flash runs for timeInvulnerable seconds.
    /// </summary>
    protected override void Death()
    {
        //reset parameter
        timeSinceHit = 0;

        //start coroutine
        StartCoroutine(Flash(IsDamageable, 0.05f, albinRender));

        // Fixed weights of 1000 and 0.1 put the blend almost entirely on the first snapshot.
        mixer.audioMixer.TransitionToSnapshots(snapshots, new float[] { 1000f, 0.1f }, 1);
        deathSoundEffect.HandleSoundEffectPlay();

        //reset health
        health.Reset();
    }

    public override IEnumerator Die()
    {
        Death();
        // All the work happens in Death before the first yield; the yield only lets this be
        // started as a coroutine.
        yield return null;
    }

    private bool IsGrounded()
    {
        // The check is a zero-height strip 0.54 units wide centred on groundCheck; any Ground,
        // Enemy or Abyss collider touching it counts, and the returned collider converts to true
        // when one is found.
        var halfSprite = new Vector2(.27f, 0f);
        var groundPos = (Vector2)groundCheck.position;
        return Physics2D.OverlapArea(groundPos - halfSprite, groundPos + halfSprite, _excludeInteractables);
    }

    private void Flip()
    {
        // Facing is locked during an attack, so a swing keeps the direction it started in.
        if (isAttacking)
        {
            return;
        }

        _isFacingRight = !_isFacingRight;

        var albinTransform = transform;
        var localScale = albinTransform.localScale;
        // Mirrors the whole object by negating the x scale; Dash reads this sign as its direction.
        localScale.x *= -1;
        albinTransform.localScale = localScale;
    }

    private void OnEnable()
    {
        // On first activation Unity has just run Awake, so the setup runs twice, and each run
        // builds a fresh PlayerControls, which is the instance enabled below.
        Awake();
        _playerControls.Enable();
    }

    private void OnDisable()
    {
        _playerControls.Disable();
    }

    public void OnJump(InputAction.CallbackContext context)
    {
        if (context.started)
        {
            StartCoroutine(Jump());
        }
    }

    public void OnInteract(InputAction.CallbackContext context)
    {
        if (context.started)
        {
            CheckInteractables();
        }
    }

    private void CheckInteractables()
    {
        // Only one collider within 0.5 units on the Interactable layer is used; a collider without
        // an InteractableBase component is ignored.
        var col = Physics2D.OverlapCircle(transform.position, 0.5f, LayerMask.GetMask("Interactable"));
        if (col != null && col.gameObject.TryGetComponent(out InteractableBase interactable))
        {
            interactable.Interact();
        }
    }

    public void OnDash(InputAction.CallbackContext context)
    {
        // Both the started and performed phases pass, but Dash clears canDash before its first
        // yield, so a second callback for the same press returns here.
        if ((!context.started && !context.performed) || !canDash)
        {
            return;
        }

        animator.SetBool(Moving, false);
        animator.SetBool(Dashing, true);
        StartCoroutine(Dash());
        StartCoroutine(DisableCollisionWithEnemy(() => !isDashing));
    }

    public void OnMove(InputAction.CallbackContext context)
    {
        _horizontal = context.ReadValue<Vector2>().x;

        // isMoving is false for the canceled phase; FixedUpdate reads _horizontal for facing and
        // Move reads it for force.
        isMoving = context.started || context.performed;
    }

    protected override void Move()
    {
        if (disableMovement)
        {
            return;
        }

        // The clamp runs before this step's force, so speed can overshoot moveSpeed by one step's
        // acceleration until the next FixedUpdate clamps it.
        var velocity = rb.velocity;
        velocity.x = Mathf.Clamp(velocity.x, -moveSpeed, moveSpeed);
        rb.velocity = velocity;
        // Passes true when not moving, not grounded or dashing.
        walkSoundEffect.HandlePlayContinousSound(!isMoving || !IsGrounded() || isDashing);

        if (isMoving)
        {
            rb.AddRelativeForce(new Vector2(acceleration * _horizontal, 0), ForceMode2D.Force);
            animator.SetBool(Moving, true);
            foreach (var ani in kossuAnimator)
            {
                ani.SetBool(Moving, true);
            }

            return;
        }

        animator.SetBool(Moving, false);
        foreach (var ani in kossuAnimator)
        {
            ani.SetBool(Moving, false);
        }
    }

    protected override IEnumerator Jump()
    {
        if (IsGrounded())
        {
            // A ground jump also clears canJumpAgain, so the air branch runs only after
            // ResetAbilityCooldowns has set it.
            canJumpAgain = false;
            animator.SetBool(Jumping, true);
            foreach (var ani in kossuAnimator)
            {
                ani.SetBool(Jumping, true);
            }

            rb.AddForce(new Vector2(0f, jumpForce), ForceMode2D.Impulse);
            jumpSoundEffect.HandleSoundEffectPlay();
            // Waits for vertical speed near zero, at the apex or on landing, before clearing
            // Jumping.
            yield return new WaitUntil(() => Mathf.Approximately(rb.velocity.y, 0));
            animator.SetBool(Jumping, false);
            foreach (var ani in kossuAnimator)
            {
                ani.SetBool(Jumping, false);
            }
        }
        else
        {
            if (!canJumpAgain)
            {
                yield break;
            }

            canJumpAgain = false;

            var velocity = rb.velocity;
            // Zeroing vertical speed first makes the air jump independent of the fall speed; its
            // impulse is 1.1 times jumpForce, for example 11 for a jumpForce of 10.
            velocity.y = 0;
            rb.velocity = velocity;


            animator.SetBool(Jumping, true);
            foreach (var ani in kossuAnimator)
            {
                ani.SetBool(Jumping, true);
            }

            rb.AddForce(new Vector2(0f, jumpForce * 1.1f), ForceMode2D.Impulse);
            jumpSoundEffect.HandleSoundEffectPlay();
            yield return new WaitUntil(() => Mathf.Approximately(rb.velocity.y, 0));
            animator.SetBool(Jumping, false);
            foreach (var ani in kossuAnimator)
            {
                ani.SetBool(Jumping, false);
            }
        }
    }

    public void OnPAtk(InputAction.CallbackContext context)
    {
        if (context.started)
        {
            if (canAttack)
            {
                StartCoroutine(PrimaryAttack());
            }
        }
    }

    public void ApplyDamageCollision2D()
    {
        // The one-slot buffer means at most one enemy collider within 0.5 units of pAttack takes
        // damage per call.
        var colliders = new Collider2D[1];
        if (Physics2D.OverlapCircleNonAlloc(pAttack.position, 0.5f, colliders, enemyLayer) == 0)
        {
            return;
        }

        if (colliders[0] is null)
        {
            return;
        }

        if (!colliders[0].TryGetComponent(out Health health))
        {
            return;
        }

        // Albin's position is the hit source that the target's onPlayerHurt listeners receive.
        health.TakeDamage(damage, transform.position);
    }


    protected override IEnumerator PrimaryAttack()
    {
        // With atkTime 1 and atkCd 0.5, the player hangs in place with gravity off for 1 s and can
        // attack again 1.5 s after starting.
        canAttack = false;
        isAttacking = true;
        disableMovement = true;
        rb.velocity = Vector2.zero;
        rb.gravityScale = 0.0f;
        animator.SetBool(Bashing, true);
        bashSoundEffect.HandleSoundEffectPlay();
        yield return new WaitForSeconds(atkTime);
        animator.SetBool(Bashing, false);
        isAttacking = false;
        disableMovement = false;
        // Gravity returns to the serialized gravityScale, not to whatever value it had before the
        // attack.
        rb.gravityScale = gravityScale;
        yield return new WaitForSeconds(atkCd);
        canAttack = true;
    }

    private IEnumerator Dash()
    {
        animator.SetBool(Dashing, true);
        foreach (var ani in kossuAnimator)
        {
            ani.SetBool(Dashing, true);
        }

        // Speed is 15 times the x scale, so a scale of -1 gives -15. With dashTime 0.15 and dashCd
        // 1, the dash moves for 0.15 s, holds still for 0.1 s, clears isDashing at 0.25 s and
        // allows another dash at 1.15 s.
        rb.velocity = Vector2.zero;
        canDash = false;
        isDashing = true;
        rb.gravityScale = 0f;
        var facingDirection = transform.localScale.x;
        rb.velocity = new Vector2(facingDirection * 15f, 0);
        dashSoundEffect.HandleSoundEffectPlay();

        yield return new WaitForSeconds(dashTime);
        rb.velocity = Vector2.zero;
        // Holding still without gravity for a tenth of the cooldown keeps isDashing set, and with
        // it the damage immunity and the dropped collisions, a little past the motion itself.
        yield return new WaitForSeconds(dashCd * 0.1f);

        rb.gravityScale = gravityScale;
        isDashing = false;
        animator.SetBool(Dashing, false);
        foreach (var ani in kossuAnimator)
        {
            ani.SetBool(Dashing, false);
        }

        yield return new WaitForSeconds(dashCd * 0.9f);
        canDash = true;
    }
}
