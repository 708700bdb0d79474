/*
 * Works as a kinematic trigger sensor that records contact with colliders whose tag is in
 * tagsToCheck. Other code reads three values. collided is a one-frame pulse on entry, colliding is
 * set on stay and cleared on exit, and hitObject is the last matching object. With an empty tag
 * list nothing is recorded.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class TriggerParent : MonoBehaviour {
    [SerializeField] private string[] tagsToCheck;
    [HideInInspector] public bool collided = false;
    [HideInInspector] public bool colliding = false;
    [HideInInspector] public GameObject hitObject;

    private void Awake() {
        // Kinematic, so the body is not moved by physics but its colliders still raise trigger
        // events.
        GetComponent<Rigidbody>().isKinematic = true;
    }

    private void OnTriggerEnter(Collider other) {
        if (tagsToCheck.Length > 0) {
            for (int i = 0; i < tagsToCheck.Length; i++) {
                if (other.CompareTag(tagsToCheck[i])) {
                    collided = true;
                    // hitObject keeps the last match and is not cleared on exit.
                    hitObject = other.gameObject;
                    break;
                }
            }
        } else {
            return;
        }
    }

    private void OnTriggerStay(Collider other) {
        if (tagsToCheck.Length > 0) {
            for (int i = 0; i < tagsToCheck.Length; i++) {
                if (other.CompareTag(tagsToCheck[i])) {
                    // Set on every physics step while a matching collider overlaps.
                    colliding = true;
                    hitObject = other.gameObject;
                    break;
                }
            }
        } else {
            return;
        }
    }

    private void OnTriggerExit(Collider other) {
        if (tagsToCheck.Length > 0) {
            for (int i = 0; i < tagsToCheck.Length; i++) {
                if (other.CompareTag(tagsToCheck[i])) {
                    // Clears colliding on any matching exit; another matching collider that still
                    // overlaps sets it again on its next stay call.
                    colliding = false;
                    break;
                }
            }
        } else {
            return;
        }
    }

    private void LateUpdate() {
        // Trigger callbacks run in the physics step before Update, so collided is visible to that
        // frame's Update calls and cleared here afterwards.
        if (collided) {
            collided = false;
        }
    }
}
