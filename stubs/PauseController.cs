// Stand-in for EleckTek's pause controller: suspends the given objects' behaviours and rigidbodies without
// touching the time scale, and gives back exactly what it took.
using System.Collections.Generic;
using UnityEngine;

namespace EleckTek
{
    public class PauseController : MonoBehaviour
    {
        [SerializeField] private GameObject[] objectsToPause;
        private readonly List<MonoBehaviour> disabled = new List<MonoBehaviour>();
        private readonly List<(Rigidbody body, bool kinematic, Vector3 velocity)> bodies = new List<(Rigidbody, bool, Vector3)>();

        /// <summary>Disables the enabled behaviours on the objects and their children and freezes their rigidbodies.</summary>
        public void ActivatePauseProtocol()
        {
            foreach (GameObject g in objectsToPause) {
                foreach (MonoBehaviour m in g.GetComponentsInChildren<MonoBehaviour>())
                    if (m.enabled) { m.enabled = false; disabled.Add(m); }
                foreach (Rigidbody b in g.GetComponentsInChildren<Rigidbody>()) {
                    bodies.Add((b, b.isKinematic, b.velocity));
                    b.velocity = Vector3.zero;
                    b.isKinematic = true;
                }
            }
        }

        /// <summary>Re-enables what was disabled and restores the bodies (latest first, so repeated pauses unwind).</summary>
        public void DeactivatePauseProtocol()
        {
            foreach (MonoBehaviour m in disabled) m.enabled = true;
            for (int i = bodies.Count - 1; i >= 0; i--) {
                bodies[i].body.isKinematic = bodies[i].kinematic;
                bodies[i].body.velocity = bodies[i].velocity;
            }
            disabled.Clear();
            bodies.Clear();
        }
    }
}
