using UnityEngine;

/// <summary>
/// Hurts a victim and knocks it away from this object.
/// </summary>
public class DealDamage : MonoBehaviour {
    /// <summary>
    /// Health and Rigidbody are looked up on the victim or its parents; a victim without Health is
    /// only pushed.
    /// </summary>
    public void Attack(GameObject victim, int damage, float pushHeight, float pushForce) {
        Health health = victim.GetComponentInParent<Health>();
        if (health) {
            health.TakeDamage(damage);
        }

        Rigidbody body = victim.GetComponentInParent<Rigidbody>();
        if (body) {
            Vector3 away = victim.transform.position - transform.position;
            away.y = 0f;
            body.AddForce(away.normalized * pushForce + Vector3.up * pushHeight, ForceMode.VelocityChange);
        }
    }
}
