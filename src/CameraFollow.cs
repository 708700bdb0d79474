using TeamUtility.IO;
using UnityEngine;

/// <summary>
/// Main camera: moves to followTarget, which orbits the target with CamX/CamY (or sits behind
/// the kart in kartMode), unless a camera path or an override position has it.
/// </summary>
public class CameraFollow : MonoBehaviour {
    public Transform target;
    /// <summary>
    /// Holds the camera's wanted place; its offset to target is kept between frames, so turning it
    /// around target turns the view.
    /// </summary>
    public Transform followTarget;
    [HideInInspector] public bool kartMode;
    /// <summary>
    /// Set while a camera path moves the camera; this component then leaves it alone.
    /// </summary>
    [HideInInspector] public bool camOnPath;
    [HideInInspector] public bool camPositionOverride;
    public bool allowDebugFunctions;
    [SerializeField] private float followSpeed = 10f;
    /// <summary>
    /// Orbit speed and pitch limits are in radians.
    /// </summary>
    [SerializeField] private float orbitSpeed = 2.5f;
    [SerializeField] private float minPitch = -0.2f;
    [SerializeField] private float maxPitch = 1.2f;
    [SerializeField] private float kartDistance = 8f;
    [SerializeField] private float kartHeight = 3f;
    private float distance;
    /// <summary>
    /// Where target stood when followTarget was last placed, so the target's own movement does not
    /// turn the view.
    /// </summary>
    private Vector3 lastTargetPosition;
    private Transform overridePosition;
    private float overrideSpeed;
    private float shakeMagnitude, shakeTime;

    private void Start() {
        distance = Vector3.Distance(followTarget.position, target.position);
        lastTargetPosition = target.position;
    }

    private void LateUpdate() {
        if (camOnPath) {
            return;
        }

        float dt = Time.deltaTime;
        if (camPositionOverride) {
            transform.position = Vector3.Lerp(transform.position, overridePosition.position, overrideSpeed * dt);
            transform.rotation = Quaternion.Slerp(transform.rotation, overridePosition.rotation, overrideSpeed * dt);
        } else {
            Vector3 offset = followTarget.position - lastTargetPosition;
            if (kartMode) {
                offset = -target.forward * kartDistance + Vector3.up * kartHeight;
            } else {
                float yaw = Mathf.Atan2(offset.x, offset.z) + InputManager.GetAxis("CamX") * orbitSpeed * dt;
                float pitch = Mathf.Clamp(Mathf.Asin(offset.y / offset.magnitude) + InputManager.GetAxis("CamY") * orbitSpeed * dt, minPitch, maxPitch);
                float flat = Mathf.Cos(pitch) * distance;
                offset = new Vector3(Mathf.Sin(yaw) * flat, Mathf.Sin(pitch) * distance, Mathf.Cos(yaw) * flat);
            }

            followTarget.position = target.position + offset;
            lastTargetPosition = target.position;
            transform.position = Vector3.Lerp(transform.position, followTarget.position, followSpeed * dt);
            transform.LookAt(target);
        }

        if (shakeTime > 0f) {
            shakeTime -= dt;
            transform.position += Random.insideUnitSphere * shakeMagnitude;
        }
    }

    /// <summary>
    /// Eases the camera to the given transform's place and facing until camPositionOverride is
    /// cleared.
    /// </summary>
    public void SetOverridePosition(Transform position, float speed) {
        overridePosition = position;
        overrideSpeed = speed;
        camPositionOverride = true;
    }

    public void CameraShake(float magnitude, float duration) {
        shakeMagnitude = magnitude;
        shakeTime = duration;
    }
}
