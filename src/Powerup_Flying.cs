/*
 * Spins a pickup in place. When a collider tagged Player enters it, the player's PlayerMove gets
 * flying, an optional sound and pooled particle effect play, and the pickup hides. It then counts
 * down and reappears. respawnTime is reused as the live countdown, and startingPowerupTime holds
 * the configured value to reset it.
 */
using PathologicalGames;
using UnityEngine;

public class Powerup_Flying : MonoBehaviour {
    [SerializeField] private Vector3 idleRotation = new Vector3(0f, 80f, 0f);
    [SerializeField] private float respawnTime = 20f;
    /// <summary>
    /// Copy of the inspector respawnTime, taken in Awake, because respawnTime itself is decremented
    /// while the pickup is hidden.
    /// </summary>
    private float startingPowerupTime;
    [SerializeField] private GameObject pickupParticleEffect;
    [SerializeField] private AudioClip pickupSound;
    private Collider col;
    private Renderer rend;
    private Light powerupLight;
    private bool powerupActive = true;

    private void Awake() {
        col = GetComponent<Collider>();
        rend = GetComponent<Renderer>();
        powerupLight = GetComponentInChildren<Light>();
        startingPowerupTime = respawnTime;

        // Forced to a trigger so the player passes through and OnTriggerEnter fires instead of a
        // physical collision.
        col.isTrigger = true;
    }

    private void Update() {
        transform.Rotate(idleRotation * Time.deltaTime, Space.World);

        if (!powerupActive) {
            // The countdown runs only while hidden. With 20, the pickup returns once just over 20
            // seconds have passed, and the counter is restored for the next pickup.
            respawnTime -= Time.deltaTime;
            if (respawnTime < 0f) {
                respawnTime = startingPowerupTime;
                TogglePowerup(true);
            }
        }
    }

    private void OnTriggerEnter(Collider other) {
        // powerupActive blocks collection while the pickup is hidden.
        if (powerupActive && other.CompareTag("Player")) {
            CollectPowerup(other.GetComponent<PlayerMove>());
        }
    }

    private void CollectPowerup(PlayerMove player) {
        player.ActivateFlyingPowerup();

        if (pickupSound) {
            SoundManager.PlaySFX(pickupSound, false, 0f, SoundManager.GetVolumeSFX() * 1f, 1f, transform.position, null, SoundDuckingSetting.DoNotDuck);
        }

        if (pickupParticleEffect) {
            Transform p = PoolManager.Pools["PoolManager"].Spawn(pickupParticleEffect.transform, transform.position, transform.rotation);
            // Hands the effect back to the pool after its particle duration, so the instance is
            // reused rather than destroyed.
            PoolManager.Pools["PoolManager"].Despawn(p, p.GetComponent<ParticleSystem>().duration);
        }

        TogglePowerup(false);
    }

    /// <summary>
    /// Collider, renderer, child light and flag always switch together, and disabling the collider
    /// stops trigger events while hidden.
    /// </summary>
    private void TogglePowerup(bool activating) {
        col.enabled = activating;
        rend.enabled = activating;
        powerupLight.enabled = activating;
        powerupActive = activating;
    }
}
