using UnityEngine;
using System.Collections;

public class ApplyRandomImpulse : MonoBehaviour {

	[SerializeField]
	private Collider physicsCollider;

	private float randomVerticalForce;

	private float randomScatter;

	private float randomScatterZ;

	private CharacterMotor playerMotor;

	void Awake() {
		playerMotor = GameObject.FindGameObjectWithTag("Player").GetComponent<CharacterMotor>();

        //Freeze rotation on the x and z axes. For 2d characters also freeze the z position so
        //it doesn't shift on the 2d character's z axis when dead.
        if (playerMotor.sidescroller == true) {
            GetComponent<Rigidbody>().constraints =
                RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezePositionZ;
        } else {
            GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
        }

		// The upward push is between 15 and 20, and x and z each get their own sideways value
		// between -5 and 5, so items scatter in every direction.
		randomVerticalForce = Random.Range(15f, 20f);

		randomScatter = Random.Range(-5f, 5f);
		randomScatterZ = Random.Range(-5f, 5f);

		StartCoroutine(ColliderDelay());

	}

	IEnumerator ColliderDelay() {
		// The collider is off while the impulse is applied and for 0.3 seconds after, so the item
		// collides with nothing early in its flight.
		physicsCollider.enabled = false;

		GetComponent<Rigidbody>().AddForce(new Vector3(randomScatter, randomVerticalForce, randomScatterZ), ForceMode.Impulse);

		yield return new WaitForSeconds(0.3f);
		physicsCollider.enabled = true;
	}

}
