using UnityEngine;

/// <summary>
/// Moves a rigidbody along the ground and turns it to face the way it goes.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class CharacterMotor : MonoBehaviour {
    /// <summary>
    /// A sidescroller moves only in x and y; its z stays where it started.
    /// </summary>
    public bool sidescroller;
    [SerializeField] private float turnSpeed = 15f;
    /// <summary>
    /// How fast the horizontal velocity reaches the wanted one, so a knock-back dies away.
    /// </summary>
    [SerializeField] private float acceleration = 120f;
    private Rigidbody rb;
    private float startZ;

    private void Awake() {
        rb = GetComponent<Rigidbody>();
        startZ = transform.position.z;
    }

    /// <summary>
    /// Brings the horizontal velocity toward direction * speed, keeping the vertical velocity.
    /// </summary>
    public void MoveTo(Vector3 direction, float speed) {
        direction.y = 0f;
        if (sidescroller) {
            direction.z = 0f;
            Vector3 p = transform.position;
            p.z = startZ;
            transform.position = p;
        }

        Vector3 flat = new Vector3(rb.velocity.x, 0f, rb.velocity.z);
        flat = Vector3.MoveTowards(flat, direction * speed, acceleration * Time.deltaTime);
        rb.velocity = new Vector3(flat.x, rb.velocity.y, flat.z);
        if (direction != Vector3.zero) {
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(direction), turnSpeed * Time.deltaTime);
        }
    }
}
