/*
 * Attacks enemies and breakable objects overlapping this trigger while the parent PlayerMove is
 * ground pounding, and shakes the camera on each hit.
 */
using UnityEngine;

[RequireComponent(typeof(DealDamage))]
public class GroundPoundTrigger : MonoBehaviour {
    DealDamage attackDamage;
    PlayerMove playerMove;
    CameraFollow camFollow;

    public float enemyPushForce = 35f;
    public float otherPushForce = 5f;

    void Awake() {
        attackDamage = GetComponent<DealDamage>();
        playerMove = GetComponentInParent<PlayerMove>();
        camFollow = Camera.main.GetComponent<CameraFollow>();

        // Forced to be a trigger so that overlaps call OnTriggerStay instead of collision events.
        GetComponent<Collider>().isTrigger = true;
    }

    void OnTriggerStay(Collider other) {
        // This runs on every physics step while the objects overlap, and only objects with a
        // Rigidbody are considered.
        if (playerMove.groundPounding && other.GetComponent<Rigidbody>()) {
            if (other.CompareTag("Player") || other.CompareTag("Coin") || other.CompareTag("Untagged")) {
                return;
            } else if (other.CompareTag("Enemy")) {
                // Skipping flashing enemies stops the per-step trigger from attacking again while
                // that flag is set; breakables below have no such check.
                if (!other.GetComponentInParent<Health>().flashing) {
                    camFollow.CameraShake(0.35f, 0.125f);
                    attackDamage.Attack(other.gameObject, playerMove.groundPoundDamage, 0f, enemyPushForce);
                }
            } else if (other.CompareTag("Breakable") && other.GetComponent<Health>()) {
                camFollow.CameraShake(0.15f, 0.125f);
                attackDamage.Attack(other.gameObject, playerMove.groundPoundDamage, 0f, otherPushForce);
            }
        }
    }
}
