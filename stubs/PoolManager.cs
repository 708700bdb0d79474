// Stand-in for the PoolManager object pooling package (PathologicalGames): pools found by scene object name,
// spawning clones of prefabs and reusing the despawned ones.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public static class PoolManager
    {
        public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
    }

    /// <summary><c>Pools[name]</c> is the SpawnPool on the active scene object of that name.</summary>
    public class SpawnPoolsDict
    {
        public SpawnPool this[string name] => GameObject.Find(name).GetComponent<SpawnPool>();
    }

    public class SpawnPool : MonoBehaviour
    {
        private readonly Dictionary<Transform, Transform> prefabOf = new Dictionary<Transform, Transform>();

        /// <summary>Places and activates a despawned (inactive) clone of the prefab, or a new clone.</summary>
        public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot)
        {
            Transform t = null;
            foreach (KeyValuePair<Transform, Transform> p in prefabOf)
                if (p.Value == prefab && !p.Key.gameObject.activeSelf) { t = p.Key; break; }
            if (t == null) {
                t = (Transform)Instantiate(prefab, pos, rot);
                prefabOf[t] = prefab;
            }
            t.position = pos;
            t.rotation = rot;
            t.gameObject.SetActive(true);
            return t;
        }

        /// <summary>Deactivates the clone after the given seconds.</summary>
        public void Despawn(Transform clone, float seconds) => StartCoroutine(Hide(clone, seconds));

        private IEnumerator Hide(Transform clone, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            clone.gameObject.SetActive(false);
        }
    }
}
