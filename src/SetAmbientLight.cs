/*
 * Fades RenderSettings.ambientIntensity when the player crosses this trigger. An Enter instance
 * fades to ambientIntensity on entry, and an Exit instance fades back to 1 on exit. Both use
 * transitionTime and an ease-in-quad curve.
 */
using UnityEngine;

public class SetAmbientLight : MonoBehaviour {
    public enum triggerType {
        Enter,
        Exit
    }

    public triggerType trigger;
    [SerializeField] private float ambientIntensity = 1f;
    [SerializeField] private float transitionTime = 2f;

    private void OnTriggerEnter(Collider other) {
        // Skipped when intensity already matches the target, so re-entering does not restart a
        // finished fade.
        if (other.CompareTag("Player") && trigger == triggerType.Enter && !Mathf.Approximately(RenderSettings.ambientIntensity, ambientIntensity)) {
            if (LeanTween.isTweening(gameObject)) {
                // Cancelling stops two tweens on this object writing intensity at once. The new
                // tween starts from the current value, so a half-finished fade carries on without
                // a jump.
                LeanTween.cancel(gameObject);
            }

            LeanTween.value(gameObject, UpdateAmbientIntensity, RenderSettings.ambientIntensity, ambientIntensity, transitionTime)
                     .setEase(LeanTweenType.easeInQuad);
        }
    }

    private void OnTriggerExit(Collider other) {
        if (other.CompareTag("Player") && trigger == triggerType.Exit && !Mathf.Approximately(RenderSettings.ambientIntensity, 1f)) {
            if (LeanTween.isTweening(gameObject)) {
                LeanTween.cancel(gameObject);
            }

            // Exit always returns to 1, not to the value from before entry.
            LeanTween.value(gameObject, UpdateAmbientIntensity, RenderSettings.ambientIntensity, 1f, transitionTime).setEase(LeanTweenType.easeInQuad);
        }
    }

    /// <summary>
    /// LeanTween calls this each frame with the interpolated value.
    /// </summary>
    private void UpdateAmbientIntensity(float newIntensity) {
        RenderSettings.ambientIntensity = newIntensity;
    }
}
