/*
 * Applies shorter per-layer cull distances to the main camera once at start, so details, boxes,
 * coins and enemies disappear before the far plane.
 */
using UnityEngine;

public class Camera_LayerCulling : MonoBehaviour {

	public float detailCullDistance = 100;

	public float coinCullDistance = 200;

	public float boxCullDistance = 200;

    public float enemyCullDistance = 250;

	void Start () {
		// Unity's layerCullDistances takes one entry per layer (32), and a zero entry falls back
		// to the camera's far clip plane, so only layers 9, 13, 14 and 15 cull early.
		float[] distances = new float[32];
		
		distances[13] = detailCullDistance;
		distances[14] = boxCullDistance;
		distances[15] = coinCullDistance;
        distances[9] = enemyCullDistance;
		
		Camera.main.layerCullDistances = distances;
	}
	
}
