/*
 * Damages and pushes objects whose tag is in effectedTags, on collision, on trigger entry, or
 * both, depending on the two flags.
 */
using UnityEngine;

[RequireComponent(typeof(DealDamage))]
public class Hazard : MonoBehaviour {

    public int damage = 1;

    public float pushForce = 25f;
    public float pushHeight = 6f;

    public bool collisionEnter = true;
    public bool triggerEnter = false;

    /// <summary>
    /// Each matching entry triggers its own attack, so a tag listed twice attacks twice.
    /// </summary>
    public string[] effectedTags = new string[1] { "Player" };

    public AudioClip hitSound;

    DealDamage dealDamage;

    void Awake() {
        dealDamage = GetComponent<DealDamage>();
    }

    void OnCollisionEnter (Collision col) {
        if (!collisionEnter) {
            return;
        }

        foreach (string tag in effectedTags) {
            if (col.transform.CompareTag(tag)) {
                dealDamage.Attack(col.gameObject, damage, pushHeight, pushForce);
                if (hitSound) {
                    // The sound and the glide abort below happen only on the collision path, not
                    // on trigger entry.
                    SoundManager.PlaySFX(hitSound, false, 0f, SoundManager.GetVolumeSFX() * 1f, 1f, transform.position, null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
                }

                if (col.transform.CompareTag("Player")) {
                    // Assumes the Player-tagged object carries PlayerMove on the same transform it
                    // collided with.
                    col.transform.GetComponent<PlayerMove>().AbortGlide();
                }
            }
        }
    }

    void OnTriggerEnter (Collider other) {
        if (!triggerEnter) {
            return;
        }

        foreach (string tag in effectedTags) {
            if (other.transform.CompareTag(tag)) {
                dealDamage.Attack(other.gameObject, damage, pushHeight, pushForce);
            }
        }
    }
}
