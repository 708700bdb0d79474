/*
 * Implements a floor switch that opens the race gates only when the player ground-pounds onto it.
 * On that hit, player control and pausing are locked. A coroutine then plays the press sound and
 * button animation, moves the camera to cameraTransform, and opens both gates held by GameManager
 * with sounds. Afterwards it hands back camera, control and pausing. gatesOpen makes this a single
 * event per instance.
 */
using UnityEngine;
using System.Collections;

public class RaceGateSwitch : MonoBehaviour {
    private bool gatesOpen;
    [SerializeField] private AudioClip pressedSound;
    [SerializeField] private AudioClip unclaspSound;
    [SerializeField] private AudioClip gateOpenSound;
    [SerializeField] private Transform cameraTransform;
    [SerializeField] private GameObject button;

    private void OnTriggerEnter(Collider other) {
        // gatesOpen is never reset, so the sequence runs at most once.
        if (other.CompareTag("Player") && !gatesOpen) {
            // Walking onto the switch does nothing; only a ground pound triggers it.
            if (other.GetComponent<PlayerMove>().groundPounding) {
                PlayerMove p = other.GetComponent<PlayerMove>();
                p.disableControl = true;
                GameManager.instance.canPause = false;
                StartCoroutine(OpenGates(p));
                // Set right after starting the coroutine, so later entries during the sequence are
                // ignored.
                gatesOpen = true;
            }
        }
    }

    private IEnumerator OpenGates(PlayerMove player) {
        CameraFollow cam = Camera.main.GetComponent<CameraFollow>();

        if (pressedSound) {
            SoundManager.PlaySFX(pressedSound, false, 0f, SoundManager.GetVolumeSFX() * 1f, 1f, transform.position, null, SoundDuckingSetting.DoNotDuck);
        }

        button.GetComponent<Animator>().SetBool("Pressed", true);
        yield return new WaitForSeconds(0.8f);
        // The camera override starts 0.8 seconds after the press, after the button animation has
        // begun.
        cam.SetOverridePosition(cameraTransform, 5f);
        yield return new WaitForSeconds(1f);

        if (unclaspSound) {
            SoundManager.PlaySFX(unclaspSound, false, 0f, SoundManager.GetVolumeSFX() * 1f, 1f, GameManager.instance.raceGateRight.transform.position, null, SoundDuckingSetting.DoNotDuck);
        }

        GameManager.instance.raceGateLeft.GetComponent<Animator>().SetBool("Open", true);
        GameManager.instance.raceGateRight.GetComponent<Animator>().SetBool("Open", true);
        // The gate sound follows the unclasp sound 0.1 seconds later, and both are placed at the
        // right gate.
        yield return new WaitForSeconds(0.1f);

        if (gateOpenSound) {
            SoundManager.PlaySFX(gateOpenSound, false, 0f, SoundManager.GetVolumeSFX() * 1f, 1f, GameManager.instance.raceGateRight.transform.position, null, SoundDuckingSetting.DoNotDuck);
        }

        yield return new WaitForSeconds(3f);
        // Clearing the override returns the camera to normal following. The whole sequence lasts
        // 0.8 + 1 + 0.1 + 3 = 4.9 seconds.
        cam.camPositionOverride = false;
        player.disableControl = false;
        GameManager.instance.canPause = true;
    }
}
