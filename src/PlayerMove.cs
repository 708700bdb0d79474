using TeamUtility.IO;
using UnityEngine;

/// <summary>
/// Player control relative to the main camera: walk, jump, glide, ground pound and the flying
/// powerup.
/// </summary>
[RequireComponent(typeof(CharacterMotor))]
[RequireComponent(typeof(Rigidbody))]
public class PlayerMove : MonoBehaviour {
    [SerializeField] private float moveSpeed = 8f;
    [SerializeField] private float jumpSpeed = 9f;
    [SerializeField] private float glideFallSpeed = 2f;
    [SerializeField] private float poundSpeed = 25f;
    [SerializeField] private float flyingTime = 15f;
    /// <summary>
    /// Distance from the body's centre to its feet; the ground ray reaches a little past it.
    /// </summary>
    [SerializeField] private float halfHeight = 1f;
    public int groundPoundDamage = 1;
    /// <summary>
    /// While set, no input is read and the rigidbody is left to whoever set it.
    /// </summary>
    [HideInInspector] public bool disableControl;
    [HideInInspector] public bool inDialogArea;
    [HideInInspector] public bool groundPounding;
    private bool glideAborted;
    private float flyingLeft;
    private CharacterMotor motor;
    private Rigidbody rb;

    private void Awake() {
        motor = GetComponent<CharacterMotor>();
        rb = GetComponent<Rigidbody>();
    }

    private void Update() {
        bool grounded = Physics.Raycast(transform.position, Vector3.down, halfHeight + 0.1f);
        if (grounded) {
            groundPounding = false;
        }

        if (disableControl) {
            return;
        }

        flyingLeft -= Time.deltaTime;
        if (groundPounding) {
            rb.velocity = Vector3.down * poundSpeed;
            return;
        }

        Transform cam = Camera.main.transform;
        Vector3 forward = cam.forward, right = cam.right;
        forward.y = right.y = 0f;
        Vector3 dir = forward.normalized * InputManager.GetAxis("Vertical") + right.normalized * InputManager.GetAxis("Horizontal");
        motor.MoveTo(Vector3.ClampMagnitude(dir, 1f), moveSpeed);

        Vector3 v = rb.velocity;
        if (InputManager.GetButtonDown("Jump") && (grounded || flyingLeft > 0f)) {
            v.y = jumpSpeed;
        }

        // A glide lasts while Glide is held in the air; after AbortGlide it needs a fresh press.
        if (grounded || !InputManager.GetButton("Glide")) {
            glideAborted = false;
        } else if (!glideAborted) {
            v.y = Mathf.Max(v.y, -glideFallSpeed);
        }

        if (!grounded && InputManager.GetButtonDown("Pound")) {
            groundPounding = true;
            v = Vector3.down * poundSpeed;
        }

        rb.velocity = v;
    }

    public void AbortGlide() {
        glideAborted = true;
    }

    /// <summary>
    /// For flyingTime seconds, Jump lifts the player again while in the air.
    /// </summary>
    public void ActivateFlyingPowerup() {
        flyingLeft = flyingTime;
    }
}
