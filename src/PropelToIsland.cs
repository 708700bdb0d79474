/*
 * Acts as a launch point. While the player stands in its trigger, a prompt is shown, and pressing
 * Attack snaps the player here, turns off gravity and control, and then fires an impulse toward
 * fireLocation. Ten seconds later the camera near clip, gravity and control are restored. The
 * player reference is set on enter and cleared on exit, and Update acts only while it is set.
 */
using TeamUtility.IO;
using UnityEngine;
using System.Collections;

public class PropelToIsland : MonoBehaviour {
    [SerializeField] private Transform fireLocation;
    [SerializeField] private float fireForce = 100f;
    private UIManager ui;
    private PlayerMove player;
    
    private void Awake() {
        ui = Camera.main.GetComponent<UIManager>();
    }

    private void Update() {
        // The disableControl check stops a press during a launch from starting a second coroutine.
        if (player && player.inDialogArea && InputManager.GetButtonDown("Attack") && !player.disableControl) {
            StartCoroutine(FirePlayer(player.GetComponent<Rigidbody>(), player));
        }
    }
    
    private void OnTriggerEnter(Collider other) {
        if (other.CompareTag("Player")) {
            player = other.GetComponent<PlayerMove>();
            player.inDialogArea = true;
            ui.ShowActivationPrompt("Press 'Attack' to fire off");
        }
    }

    private void OnTriggerExit(Collider other) {
        if (other.CompareTag("Player")) {
            player = null;
            other.GetComponent<PlayerMove>().inDialogArea = false;
            ui.HideActivationPrompt();
        }
    }

    private IEnumerator FirePlayer(Rigidbody playerRB, PlayerMove pl) {
        pl.disableControl = true;
        var originalClip = Camera.main.nearClipPlane;
        // Near clip is raised to 2 for the flight, and the previous value is kept so it can be put
        // back.
        Camera.main.nearClipPlane = 2f;

        playerRB.useGravity = false;
        playerRB.transform.position = transform.position;
        yield return new WaitForSeconds(0.25f);

        // Normalizing makes the impulse equal fireForce whatever the distance to fireLocation.
        var dir = fireLocation.position - transform.position;
        dir = dir.normalized;
        playerRB.AddForce(dir * fireForce, ForceMode.Impulse);
        // Restoration runs on a fixed 10 second timer, not on landing.
        yield return new WaitForSeconds(10f);
        Camera.main.nearClipPlane = originalClip;
        playerRB.useGravity = true;
        pl.disableControl = false;
    }
}
