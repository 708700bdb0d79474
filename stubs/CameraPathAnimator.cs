// Stand-in for the Camera Path Animator package: moves the main camera through its object's children in order.
using UnityEngine;

public class CameraPathAnimator : MonoBehaviour
{
    [SerializeField] private float duration = 10f;
    private float t;
    private bool playing;

    /// <summary>Starts or resumes; the camera is placed at once.</summary>
    public void Play() { playing = true; Place(); }

    public void Pause() => playing = false;

    /// <summary>Stops and rewinds to the start of the path.</summary>
    public void Stop() { playing = false; t = 0; }

    private void Update()
    {
        if (!playing) return;
        t = Mathf.Min(t + Time.deltaTime, duration);
        Place();
        if (t >= duration) playing = false;
    }

    /// <summary>Puts the camera on the path at time t, looking along the current leg.</summary>
    private void Place()
    {
        int n = transform.childCount;
        Transform cam = Camera.main.transform;
        if (n < 2) { cam.position = transform.GetChild(0).position; return; }
        float f = t / duration * (n - 1);
        int i = (int)Mathf.Min(f, n - 2);
        Vector3 a = transform.GetChild(i).position, b = transform.GetChild(i + 1).position;
        cam.position = Vector3.Lerp(a, b, f - i);
        if ((b - a).sqrMagnitude > 0) cam.rotation = Quaternion.LookRotation(b - a);
    }
}
