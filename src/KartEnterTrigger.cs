/*
 * Handles repairing and boarding the kart. While the player stands in this trigger, Attack either
 * starts a timed repair, once GameManager reports the kart part, or starts the kart race once the
 * kart is repaired. The repair coroutine locks controls and pausing, plays particles and sound,
 * and runs a screen fade. A second coroutine swaps the kart's materials from dirty to fixed during
 * that fade, and then canEnterKart becomes true.
 */
using System.Collections;
using UnityEngine;

public class KartEnterTrigger : MonoBehaviour {
    [SerializeField] ParticleSystem fixingParticles;

    [SerializeField] float fadeTime = 0.5f;
    [SerializeField] float waitTime = 1f;
    [SerializeField] Color fadeColor = Color.white;

    [SerializeField] AudioClip fixingSound;

    /// <summary>
    /// fixing is set when the repair coroutine starts and cleared at its end, so repeated presses
    /// start only one repair.
    /// </summary>
    bool fixing;
    bool inThisTrigger;

    [SerializeField] Material dirtyMaterial;
    [SerializeField] Material fixedMaterial;

    bool canEnterKart;

    UIManager ui;

    PlayerMove player;
    KartController kart;

    void Awake() {
        ui = Camera.main.GetComponent<UIManager>();
        kart = GameObject.FindGameObjectWithTag("Kart").GetComponent<KartController>();

        fixingParticles.Stop();

        // The kart shows the dirty material until a repair swaps it.
        for (var i = 0; i < kart.kartRenderers.Length; i++) {
            kart.kartRenderers[i].sharedMaterial = dirtyMaterial;
        }
    }

    void Update() {
        if (player && player.inDialogArea && inThisTrigger && 
            TeamUtility.IO.InputManager.GetButtonDown("Attack") && !player.disableControl) {
            if (GameManager.instance.hasKartPart && !canEnterKart && !fixing) {
                StartCoroutine(FixKart(player));
                fixing = true;
            } else if (canEnterKart) {
                ui.HideActivationPrompt();
                GameManager.instance.InitializeKartRace();
            }
        }
    }

    void OnTriggerEnter(Collider other) {
        // Entry is ignored once the race has started, but exit below is handled regardless.
        if (other.CompareTag("Player") && !GameManager.instance.raceStarted) {
            player = other.GetComponent<PlayerMove>();
            player.inDialogArea = true;
            inThisTrigger = true;

            if (GameManager.instance.hasKartPart && !canEnterKart) {
                ui.ShowActivationPrompt("Press 'Attack' to fix the Kart");
            } else if (canEnterKart) {
                ui.ShowActivationPrompt("Press 'Attack' to drive the Kart");
            } else {
                ui.ShowActivationPrompt("The Kart appears to be broken");
            }
        }
    }

    void OnTriggerExit(Collider other) {
        if (other.CompareTag("Player")) {
            player = null;
            other.GetComponent<PlayerMove>().inDialogArea = false;
            ui.HideActivationPrompt();
            inThisTrigger = false;
        }
    }

    IEnumerator FixKart (PlayerMove playerMove) {
        Vector3 kartPos = kart.transform.position;
        // Aims at the kart at the player's own height, so LookAt turns the player only around the
        // vertical axis.
        kartPos.y = player.transform.position.y;
        playerMove.transform.LookAt(kartPos);
        fixingParticles.Play();

        if (fixingSound) {
            SoundManager.PlaySFX(fixingSound, false, 0f, SoundManager.GetVolumeSFX() * 1f, 1f, transform.position, null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
        }

        playerMove.disableControl = true;
        GameManager.instance.canPause = false;
        yield return new WaitForSeconds(1f);

        StartCoroutine(MaskedUpdates());

        ui.CallFade(fadeTime, waitTime, fadeColor);
        // With the defaults (0.5 fade, 1 wait) this waits 2 s, so controls return about 3 s after
        // the press.
        yield return new WaitForSeconds(fadeTime + waitTime + 0.5f);

        fixing = false;
        canEnterKart = true;

        ui.ShowActivationPrompt("Press 'Attack' to drive the Kart");
        playerMove.disableControl = false;
        GameManager.instance.canPause = true;
    }

    IEnumerator MaskedUpdates () {
        // Waits slightly longer than fadeTime, so with the 0.5 default the materials swap 0.6 s
        // into the fade.
        yield return new WaitForSeconds(fadeTime + 0.1f);

        for (var i = 0; i < kart.kartRenderers.Length; i++) {
            kart.kartRenderers[i].sharedMaterial = fixedMaterial;
        }

        fixingParticles.Stop();
    }
}
