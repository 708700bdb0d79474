using UnityEngine;

/// <summary>
/// Drives the kart from Thrust and Steering while canDrive, applies pickup effects and counts
/// race checkpoints and laps.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class KartController : MonoBehaviour {
    /// <summary>
    /// -1 to 1, set each frame by KartInput.
    /// </summary>
    [HideInInspector] public float Thrust, Steering;
    [HideInInspector] public bool canDrive;
    public GameObject playerModel;
    public AudioSource kartSource;
    public Transform exitTransform;
    public GameObject respawnParticles;
    public Renderer[] kartRenderers;
    [HideInInspector] public Vector3 startingPosition;
    [HideInInspector] public Quaternion startingRotation;
    [SerializeField] private float topSpeed = 20f;
    [SerializeField] private float acceleration = 30f;
    /// <summary>
    /// Degrees per second at full steering and top speed.
    /// </summary>
    [SerializeField] private float turnSpeed = 120f;
    [SerializeField] private float spinSpeed = 720f;
    [SerializeField] private float wiggleTurn = 180f;
    [SerializeField] private float wiggleRate = 15f;
    [SerializeField] private float jumpSpeed = 10f;
    [SerializeField] private float boostFactor = 1.5f;
    [SerializeField] private float boostTime = 2f;
    /// <summary>
    /// How far below its centre the kart still counts as grounded.
    /// </summary>
    [SerializeField] private float groundDistance = 0.6f;
    private float speedFactor = 1f, speedHold, speedRecovery;
    private float spinTime, wiggleTime;
    private Rigidbody rb;

    private void Awake() {
        rb = GetComponent<Rigidbody>();
        startingPosition = transform.position;
        startingRotation = transform.rotation;
    }

    private void FixedUpdate() {
        float dt = Time.fixedDeltaTime;
        Vector3 v = rb.velocity;
        Vector3 flat = new Vector3(v.x, 0f, v.z);
        if (!canDrive) {
            // Effects end and the kart brakes to a stop.
            spinTime = wiggleTime = speedHold = 0f;
            speedFactor = 1f;
            flat = Vector3.MoveTowards(flat, Vector3.zero, acceleration * dt);
        } else {
            speedHold -= dt;
            if (speedHold <= 0f) {
                speedFactor = Mathf.MoveTowards(speedFactor, 1f, speedRecovery * dt);
            }

            float turn = Steering * turnSpeed * Mathf.Clamp(Vector3.Dot(flat, transform.forward) / topSpeed, -1f, 1f);
            if (spinTime > 0f) {
                spinTime -= dt;
                turn = spinSpeed;
                flat = Vector3.zero;
            } else {
                if (wiggleTime > 0f) {
                    wiggleTime -= dt;
                    turn += Mathf.Sin(wiggleTime * wiggleRate) * wiggleTurn;
                }
                flat = Vector3.MoveTowards(flat, transform.forward * Thrust * topSpeed * speedFactor, acceleration * dt);
            }

            transform.Rotate(0f, turn * dt, 0f);
        }

        rb.velocity = flat + Vector3.up * v.y;
    }

    private void OnTriggerEnter(Collider other) {
        GameManager gm = GameManager.instance;
        if (gm.raceStarted && other.gameObject == gm.raceCheckpoints[gm.nextCheckpoint]) {
            gm.nextCheckpoint = (gm.nextCheckpoint + 1) % gm.raceCheckpoints.Length;
            if (gm.nextCheckpoint == 0) {
                gm.IncrementLap();
            }
        }
    }

    /// <summary>
    /// Turns the kart round on the spot for the given seconds.
    /// </summary>
    public void Spin(float time) {
        spinTime = time;
    }

    /// <summary>
    /// Sways the kart's heading for the given seconds.
    /// </summary>
    public void Wiggle(float time) {
        wiggleTime = time;
    }

    /// <summary>
    /// Gives an upward speed of jumpSpeed * strength when on the ground.
    /// </summary>
    public void Jump(float strength) {
        if (canDrive && Physics.Raycast(transform.position, Vector3.down, groundDistance)) {
            Vector3 v = rb.velocity;
            v.y = jumpSpeed * strength;
            rb.velocity = v;
        }
    }

    public void SpeedBoost() {
        SpeedPenalty(boostFactor, boostTime, 0.5f);
    }

    /// <summary>
    /// Top speed becomes amount times its normal value for duration seconds, then returns to
    /// normal over recovery seconds.
    /// </summary>
    public void SpeedPenalty(float amount = 0.5f, float duration = 2f, float recovery = 1f) {
        speedFactor = amount;
        speedHold = duration;
        speedRecovery = Mathf.Abs(1f - amount) / recovery;
    }
}
