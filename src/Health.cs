using System.Collections;
using UnityEngine;

/// <summary>
/// Hit points of the player, enemies and breakables. A hit flashes the object and shields it for
/// a moment; at zero an enemy or breakable is switched off and the player respawns where it
/// started.
/// </summary>
public class Health : MonoBehaviour {
    public int originalHealth = 3;
    [HideInInspector] public int currentHealth;
    [HideInInspector] public bool dead;
    [HideInInspector] public bool flashing;
    [SerializeField] private float flashTime = 1f;
    [SerializeField] private float flashInterval = 0.1f;
    [SerializeField] private float respawnDelay = 2f;
    private Vector3 startPosition;

    private void Awake() {
        currentHealth = originalHealth;
        startPosition = transform.position;
    }

    /// <summary>
    /// Ignored while flashing or dead.
    /// </summary>
    public void TakeDamage(int amount) {
        if (flashing || dead) {
            return;
        }

        currentHealth = Mathf.Max(currentHealth - amount, 0);
        if (currentHealth > 0) {
            StartCoroutine(Flash());
        } else if (CompareTag("Player")) {
            StartCoroutine(Respawn());
        } else {
            dead = true;
            gameObject.SetActive(false);
        }
    }

    public void ToggleRenderer(bool on) {
        foreach (Renderer r in GetComponentsInChildren<Renderer>()) {
            r.enabled = on;
        }
    }

    private IEnumerator Flash() {
        flashing = true;
        bool on = true;
        for (float t = 0f; t < flashTime; t += flashInterval) {
            on = !on;
            ToggleRenderer(on);
            yield return new WaitForSeconds(flashInterval);
        }

        ToggleRenderer(true);
        flashing = false;
    }

    private IEnumerator Respawn() {
        dead = true;
        PlayerMove move = GetComponent<PlayerMove>();
        move.disableControl = true;
        ToggleRenderer(false);
        yield return new WaitForSeconds(respawnDelay);

        transform.position = startPosition;
        GetComponent<Rigidbody>().velocity = Vector3.zero;
        currentHealth = originalHealth;
        ToggleRenderer(true);
        dead = false;
        move.disableControl = false;
    }
}
