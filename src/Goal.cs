using UnityEngine;


/// <summary>
/// This class pushes a player (or optionally any ridgidbody-based object) up into the air when the player touches it,
/// and loads the next level once the player has stayed inside it long enough.
/// 
/// USE:
/// Attach this script to any game object with a Collider (must be a capsule collider for now).
/// </summary>
[RequireComponent(typeof(CapsuleCollider))]
public class Goal : MonoBehaviour
{
	public float lift;
	public float loadDelay;
	public int nextLevelIndex;

	private float counter;


	void Awake ()
	{
		// Forced to a trigger so the player passes into the zone and OnTriggerStay runs.
		GetComponent<Collider>().isTrigger = true;
	}


	void OnTriggerStay( Collider other )
	{
		Rigidbody body = other.GetComponent<Rigidbody>();
		if( body )
		{
			// Lifts any rigidbody inside the zone, not only the player.
			body.AddForce( Vector3.up * lift, ForceMode.Force );
		}

		if(other.tag == "Player")
        {
			// Counts time spent inside the zone; leaving resets it, so loadDelay must be spent
			// without leaving.
			counter += Time.deltaTime;
			if(counter > loadDelay)
            {
				Application.LoadLevel(nextLevelIndex);
			}
        }
	}


    void OnTriggerExit(Collider other)
    {
        if(other.tag == "Player")
        {
			counter = 0;
        }
    }
}
