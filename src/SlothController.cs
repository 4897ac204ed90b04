/*
 * Runs one pooled sloth character from spawn to despawn. While IsSpawning is set Update does
 * nothing; after NotSpawning, Update reads a human's Rewired input, with dead zones and a mouse or
 * stick aim mode, or a bot's AIMoveAxis, pushes the rigidbody with Move, stores the aim with Aim
 * and flips sprite and hat to face it. Once the match ends it plays a single win or fail animation
 * instead. PlayDeathAnimation applies friendly-fire and invulnerability rules, stops the body,
 * drops carried items and reports the death and any kill to the PlayerSpawner, whose Spawned state
 * then sees the character gone; Die returns the object to the pool.
 */
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using UnityEngine.Analytics;
using System.Collections.Generic;
using System;

public class SlothController : PoolSpawned {
    public BSPlayer myPlayer;
    public PlayerSpawner mySpawner;

    private Animator anim;
    protected Rigidbody2D rb;
    public SpriteRenderer spriteRenderer;
    /// <summary>
    /// Set on each spawn and while dancing; PlayDeathAnimation ignores hits while it is true.
    /// </summary>
    public bool myIsInvulnerable = false;
    private SlothCameraScript myCameraScript;
    /// <summary>
    /// Cleared on each spawn and fetched again in Update, since a pooled character can be reused
    /// for another player slot.
    /// </summary>
    private Player rewiredPlayer;

    public GameObject bloodStainPrefab;

    public float myMovementForce = 10f;
    public float myDefaultDrag = 10f;
    /// <summary>
    /// Last aim above the 0.1 threshold; here only its x sign is used, to flip the sprite.
    /// </summary>
    public Vector3 previousAimDirection = new Vector3(1, 0, 0);
    public Vector3 myPreviousWalkDirection = new Vector3(0, 1, 0);

    protected bool inputEnabled = false;
    public bool InputEnabled {
        get { return inputEnabled; }
    }

    private bool myIsAlive = true;
    public bool IsSpawning = true;

    private HoverboardUser myHoverboardUser;
    public PizzaCollector MyPizzaCollector;
    public ColaCollector MyColaCollector;
    protected WeaponUser myWeaponUser;
    public Collider2D myCollider;
    /// <summary>
    /// Delegates to the spawner, which decides whether this slot is a bot.
    /// </summary>
    public bool isSlowBot {
        get {
            return mySpawner.isSlowBot;
        }
    }
    public Vector2 AIMoveAxis { get; set; }

    private HatWearer _hatWearer;

    [SerializeField]
    private string[] winDanceStrings;
    [SerializeField]
    private string[] failAnimStrings;

    private bool _StartedDancing;

    [SoundGroup]
    public string DeathSound;

    [SoundGroup]
    public string NoAmmoSound;

    /// <summary>
    /// Looked up by player id rather than team; supplies the hue applied in LateUpdate.
    /// </summary>
    public TeamInfo myTeamInfo {
        get {
            return BattleSlothsMain.Instance.GetTeamInfo(myPlayer);
        }
    }

    protected virtual void Awake() {
        anim = GetComponent<Animator>();
        rb = GetComponent<Rigidbody2D>();
        myHoverboardUser = GetComponent<HoverboardUser>();
        MyPizzaCollector = GetComponent<PizzaCollector>();
        MyColaCollector = GetComponent<ColaCollector>();
        myWeaponUser = GetComponent<WeaponUser>();
        _hatWearer = GetComponent<HatWearer>();
        GameObject camera = GameObject.FindGameObjectWithTag("MainCamera");
        // The main camera's script supplies the camera used to turn the character's position into
        // screen space for mouse aim.
        myCameraScript = camera.GetComponent<SlothCameraScript>();

        rb.isKinematic = false;
        SetLinearDrag(myDefaultDrag);
    }

    /// <summary>
    /// Runs each time the pool hands this object out, resetting per-life flags; the character
    /// starts invulnerable and in IsSpawning until NotSpawning is called.
    /// </summary>
    protected virtual void OnSpawned() {
        base.OnSpawned();

        rb.isKinematic = false;

        rewiredPlayer = null;
        myIsAlive = true;
        myIsInvulnerable = true;
        _StartedDancing = false;
        if( myCollider != null ) {
            myCollider.enabled = true;
        }
        if (anim)
        {
            anim.SetTrigger("SlothSpawn");
            IsSpawning = true;
        }
    }

    void Start() {
        EnableInput();
    }

    public void EnableInput() {
        inputEnabled = true;
    }

    public void DisableInput() {
        inputEnabled = false;
        if (rb) {
            rb.velocity = Vector2.zero;
        }
        if (anim) {
            anim.SetBool("Walking", false);
        }
    }

    /// <summary>
    /// Ends the spawn phase: input comes back on and hits count again.
    /// </summary>
    public void NotSpawning() {
        IsSpawning = false;
        inputEnabled = true;
        myIsInvulnerable = false;
    }

    private bool isMouseMode = false;
    private Vector2 lastStick = new Vector2(0, 0);
    private Vector2 lastMousePos = new Vector2(0, 0);

    /// <summary>
    /// In mouse mode, any change in the aim stick's value switches back to stick aiming; lastStick
    /// is only updated while in mouse mode.
    /// </summary>
    public void CheckGamePadSwitch() {
        if( isMouseMode ) {
            Vector2 currStick = new Vector2(rewiredPlayer.GetAxis(BSUI.AimHorizontal), rewiredPlayer.GetAxis(BSUI.AimVertical));
            if( lastStick != currStick ) {
                lastStick = currStick;
                isMouseMode = false;
            }
        }
    }

    /// <summary>
    /// Outside mouse mode, a moved cursor on a player that owns a mouse switches to mouse aiming;
    /// in mouse mode the cursor is tracked every frame so aim follows it.
    /// </summary>
    public void CheckMouseSwitch() {
        Vector2 currMousePos = rewiredPlayer.controllers.Mouse.screenPosition;
        if( !isMouseMode && rewiredPlayer.controllers.hasMouse ) {
            if( lastMousePos != currMousePos ) {
                lastMousePos = currMousePos;
                isMouseMode = true;
            }
        } else {
            lastMousePos = currMousePos;
        }
    }

    public void Update() {
        // Fetches the Rewired player from the spawner's slot after OnSpawned cleared it.
        if (rewiredPlayer == null && !isSlowBot && mySpawner) {
            rewiredPlayer = ReInput.players.GetPlayer((int)mySpawner.myPlayer);
        }
        if (IsSpawning) {
            return;
        }

        // After the match, a living character picks one random win or fail animation once, drops
        // its weapon and becomes invulnerable; every later frame returns here so input stays off.
        if ( BattleSlothsMain.Instance.IsMatchOver() && IsAlive()) {
            inputEnabled = false;
            string[] danceStrings = mySpawner.GetWinner() ? winDanceStrings : failAnimStrings;

            if (!_StartedDancing) {
                if (mySpawner.GetWinner() && _winnerImage) {
                    _winnerImage.gameObject.SetActive(true);
                }

                _StartedDancing = true;
                myIsInvulnerable = true;
                anim.SetTrigger(danceStrings[UnityEngine.Random.Range(0, danceStrings.Length)]);

                if (myWeaponUser) {
                    myWeaponUser.DropWeapon();
                }
            }
            return;
        }

        if (!inputEnabled) {
            return;
        }

        if (isSlowBot) {
            Move(AIMoveAxis);
        } else {
            if (rewiredPlayer != null) {
                myHoverboardUser.SetIsSkating(rewiredPlayer.GetButton(BSUI.Hoverboard));

                Vector2 moveAxis = new Vector2(rewiredPlayer.GetAxis(BSUI.MoveHorizontal), rewiredPlayer.GetAxis(BSUI.MoveVertical));
                Vector2 aimAxis = new Vector2(rewiredPlayer.GetAxis(BSUI.AimHorizontal), rewiredPlayer.GetAxis(BSUI.AimVertical));

                CheckGamePadSwitch();
                CheckMouseSwitch();

                if( isMouseMode ) {
                    // get player's screen position.
                    Vector3 playerScreenPos = myCameraScript._myCamera.WorldToScreenPoint(transform.position );
                    // calculate vector from screen pos to player pos.
                    Vector2 screenPlayerPos = (Vector2)playerScreenPos;
                    // In mouse mode the aim is the pixel offset from the character to the cursor,
                    // replacing the stick values.
                    Vector2 vector = lastMousePos - screenPlayerPos;

                    aimAxis.x = vector.x;
                    aimAxis.y = vector.y;
                }

                // Dead zone rescale: magnitudes below 0.25 become zero, and above it 0.25 to 1
                // maps onto 0 to 1, so a stick at 0.625 gives (0.625 - 0.25) / 0.75 = 0.5 in the
                // same direction.
                const float inputDeadZone = 0.25f;

                if (moveAxis.magnitude < inputDeadZone) { moveAxis = Vector2.zero; }
                else { moveAxis = moveAxis.normalized * ((moveAxis.magnitude - inputDeadZone) / (1.0f - inputDeadZone)); }

                if (aimAxis.magnitude < inputDeadZone) { aimAxis = Vector2.zero; }
                else { aimAxis = aimAxis.normalized * ((aimAxis.magnitude - inputDeadZone) / (1.0f - inputDeadZone)); }

                Move(moveAxis);
                Aim(aimAxis);
            } else {
                rewiredPlayer = ReInput.players.GetPlayer((int)myPlayer);
            }
        }

        // sprite rotation to face direction of aim vector
        Vector3 euler = Vector3.zero;
        // Aim with x below zero turns sprite and hat 180 degrees around y; zero or positive x
        // faces them right.
        if (previousAimDirection.x < 0) {
            euler.y = 180;
        } else {
            euler.y = 0;
        }

        Quaternion rotation = new Quaternion();
        rotation.eulerAngles = euler;

        if (spriteRenderer != null) {
            spriteRenderer.transform.rotation = rotation;
        }
        if (_hatWearer) {
            _hatWearer.myHatTransform.rotation = rotation;
        }
    }

    /// <summary>
    /// Records the walk direction only for non-zero input, so it keeps the last heading while
    /// standing still.
    /// </summary>
    protected void Move(Vector2 move ) {
        if( move.magnitude > 0 ) {
            myPreviousWalkDirection = move.normalized;
            myPreviousWalkDirection.z = 0;
        }

        if( rb == null ) {
            return;
        }

        // Force is scaled by frame time, and the drag set through SetLinearDrag slows the body
        // once input stops.
        rb.AddForce(move * myMovementForce * Time.deltaTime);

        if (myHoverboardUser != null && myHoverboardUser.GetIsSkating()) {
            anim.SetBool("Walking", false);
        } else {
            // The walking animation runs when squared speed is above 0.05, about 0.22 units per
            // second, and never while skating.
            anim.SetBool("Walking", rb.velocity.sqrMagnitude > .05f);
        }
    }

    public void Aim( Vector2 aim ) {
        if( aim.magnitude > 0.1 ) {
            previousAimDirection = new Vector3(aim.x, aim.y, 0);
        }
    }

    void LateUpdate() {
        if (mySpawner == null) {
            return;
        }

        SpriteRenderer s = transform.FindChild("CharacterArt").gameObject.GetComponent<SpriteRenderer>();
        if (s != null) {
            float h = myTeamInfo.Hue;
            s.material.SetFloat("_COLOR", h);
        }
    }

    /// <summary>
    /// A hit from a sloth on the same team, this one included, is ignored unless FriendlyDamage is
    /// true; an allowed friendly death gives no kill but tells the pizza collector it was friendly.
    /// </summary>
    public void PlayDeathAnimation( GameObject instigator, string deathAnim, bool FriendlyDamage = false ) {
        bool isFriendlyDamage = false;
        if( instigator != null ) {
            SlothController sc = instigator.GetComponent<SlothController>();
            if( sc && sc.mySpawner.myTeam == this.mySpawner.myTeam ) {
                isFriendlyDamage = true;

                if( !FriendlyDamage ) {
                    return;
                }
            }
        }

        // Invulnerable or already dead characters ignore the hit, so a death is counted only once
        // per life.
        if (!myIsInvulnerable && myIsAlive ) {
            rb.velocity = Vector2.zero;
            // Kinematic with zero velocity so the body stays in place during the death animation.
            rb.isKinematic = true;

            var deathCollider = GetComponent<PolygonCollider2D>();
            DisableInput();

            MasterAudio.PlaySound3DAtTransformAndForget(DeathSound, transform);

            if (myWeaponUser) {
                myWeaponUser.DropWeapon();
            }
            if( myIsAlive ) {
                if (MyPizzaCollector != null) {
                    MyPizzaCollector.OnDeath(isFriendlyDamage);
                }
                if (MyColaCollector != null) {
                    MyColaCollector.OnDeath();
                }
            }
            anim.SetTrigger(deathAnim);

            myCollider.enabled = false;
            myIsAlive = false;
            myHoverboardUser.SetIsSkating(false);
            // Reports to the spawner, which clears its character reference and moves toward
            // respawn or game over.
            AddDeath();

            if (instigator != null) {
                SlothController sc = instigator.GetComponent<SlothController>();
                if (sc != null && !isFriendlyDamage) {
                    sc.AddKill();
                }
            }
        }
    }

    /// <summary>
    /// Sends a custom analytics event named death with the instigator's instance id, weapon name
    /// and bot flag, plus the slices and bombs this character carried.
    /// </summary>
    private void DeathAnalytics( GameObject instigator ) {
        SlothController sc = instigator.GetComponent<SlothController>();
        if( sc ) {
            string eventName = "death";
            Dictionary<string, object> eventData = new Dictionary<string, object>();
            eventData.Add("instigator", sc.gameObject.GetInstanceID());
            eventData.Add("weapon", sc.GetComponent<WeaponUser>().myWeapon.uiWeaponName);
            eventData.Add("slicesCarried", MyPizzaCollector.GetNumFollowingSlices());
            eventData.Add("bombsCarried", MyColaCollector.GetNumObjects());
            eventData.Add("isSlowBot", sc.isSlowBot);

            Analytics.CustomEvent(eventName, eventData);
        }
    }

    public void LeaveBloodStain() {
        if( bloodStainPrefab ) {
            GameObject bloodStain = EZ_Pooling.EZ_PoolManager.Spawn(bloodStainPrefab.transform, transform.position, Quaternion.identity).gameObject;
            if( bloodStain ) {
                Renderer r = bloodStain.GetComponent<Renderer>();
                // A random seed per stain lets the shader vary each one.
                r.material.SetFloat("_RandomSeed", UnityEngine.Random.Range(0.0f, 1.0f));
            }
        }
    }

    private void AddDeath() {
        if( mySpawner != null ) {
            mySpawner.AddDeath( 1 );
        }
    }
        
    public void AddKill() {
        if (mySpawner != null) {
            mySpawner.AddKill(1);
        }
    }

    /// <summary>
    /// IsSpawning stops Update work before the object goes back to the pool.
    /// </summary>
    public void Die() {
        IsSpawning = true;
        EZ_Pooling.EZ_PoolManager.Despawn(transform);
    }

    public void EnterDeathCam() {
        DisableInput();
    }

    public void ExitDeathCam() {
        EnableInput();
    }

    public Player GetRewiredPlayer() {
        return rewiredPlayer;
    }

    /// <summary>
    /// Restores the default drag at once.
    /// </summary>
    public void LerpToOriginalSpeed(float _lerpTime) {
        SetLinearDrag(myDefaultDrag);
    }

    public void SetLinearDrag(float _linearDrag) {
        if (rb) {
            rb.drag = _linearDrag;
        }
    }

    public bool IsAlive() {
        return myIsAlive;
    }

    /// <summary>
    /// Shown once the match ends if this character's spawner is marked the winner.
    /// </summary>
    [SerializeField]
    private UnityEngine.UI.Image _winnerImage;
}
