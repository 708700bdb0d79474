using System.Collections;
using UnityEngine;

/// <summary>
/// Base of kart pickups: a kart entering the trigger collects it, then it hides until
/// respawnTime has passed.
/// </summary>
public abstract class PickupItemBase : MonoBehaviour {
    [SerializeField] private float respawnTime = 5f;
    private Collider col;
    private Renderer rend;

    protected abstract void OnPickupCollected(KartController kart);

    private void Awake() {
        col = GetComponent<Collider>();
        rend = GetComponentInChildren<Renderer>();
        col.isTrigger = true;
    }

    private void OnTriggerEnter(Collider other) {
        KartController kart = other.GetComponentInParent<KartController>();
        // The enabled check stops a second kart collider collecting it in the same step.
        if (kart && col.enabled) {
            StartCoroutine(Collect(kart));
        }
    }

    private IEnumerator Collect(KartController kart) {
        col.enabled = rend.enabled = false;
        OnPickupCollected(kart);
        yield return new WaitForSeconds(respawnTime);
        col.enabled = rend.enabled = true;
    }
}
