/*
 * Walks a rigidbody character back and forth along the positions waypoints. It moves to the
 * current waypoint, stops within 0.3 units, waits delay seconds, then heads for the next,
 * reversing at either end. Update handles turning, arrival, waiting and the Animator "Moving"
 * flag. FixedUpdate moves the body while it has not arrived.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class TitlePlayerController : MonoBehaviour {
    [SerializeField] private Transform[] positions;
    public float speed;
    public float delay;
    private int currentWp;
    private float arrivalTime;
    private bool forward = true, arrived;
    private Rigidbody rb;
    private Animator anim;

    private void Awake() {
        rb = GetComponent<Rigidbody>();
        anim = GetComponent<Animator>();
        for (int i = 0; i < positions.Length; i++) {
            // Waypoints are detached from their parents so they stay put in world space.
            positions[i].transform.parent = null;
        }
    }

    private void Update() {
        // look at target
        Vector3 vectorToTarget = positions[currentWp].position - transform.position;
        if (vectorToTarget != Vector3.zero) {
            Quaternion rotation = Quaternion.LookRotation(vectorToTarget);
            // Turns a fraction of the way toward the target each frame instead of snapping.
            transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * 4f);
        }

        // move to target
        if (!arrived) {
            if (Vector3.Distance(transform.position, positions[currentWp].position) < 0.3f) {
                anim.SetBool("Moving", false);
                arrivalTime = Time.time;
                arrived = true;
            }
        } else {
            // Waits delay seconds after arrival before starting toward the next waypoint.
            if (Time.time > arrivalTime + delay) {
                anim.SetBool("Moving", true);
                GetNextWP();
                arrived = false;
            }
        }
    }

    private void FixedUpdate() {
        if (!arrived) {
            Vector3 dirToTarget = positions[currentWp].position - transform.position;
            // Moves at constant speed; normalizing makes speed equal to units per second.
            rb.MovePosition(transform.position +  dirToTarget.normalized * speed * Time.fixedDeltaTime);
        }
    }

    private void GetNextWP() {
        // Ping-pongs through the list. With three waypoints the index runs 0, 1, 2, 1, 0, 1, and
        // so on, because direction flips only at the last and first index.
        if (currentWp == positions.Length - 1) {
            forward = false;
        } else if (currentWp == 0) {
            forward = true;
        }

        currentWp += forward ? 1 : -1;
    }
#region ComplementaryCode
    private void OnDrawGizmos() {
        Gizmos.color = Color.cyan;

        // In the editor, draws cyan spheres at child transforms tagged Waypoint.
        foreach(Transform child in transform) {
            if (child.tag == "Waypoint") {
                Gizmos.DrawSphere(child.position, 0.7f);
            }
        }
    }
#endregion
}
