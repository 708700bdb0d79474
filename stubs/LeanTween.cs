// Stand-in for the LeanTween tweening package: tweens of scale, local rotation, canvas alpha and plain values,
// stepped each frame by a component on a persistent object made on first use.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType { linear, easeInQuad, easeOutQuad, easeInOutQuad }

/// <summary>One running tween.</summary>
public class LTDescr
{
    internal GameObject go;
    internal float time, t;
    internal Action<float> set;
    internal LeanTweenType ease;

    public LTDescr setEase(LeanTweenType ease) { this.ease = ease; return this; }

    /// <summary>Advances by dt and applies the eased fraction (exactly 1 at the end); true when done.</summary>
    internal bool Step(float dt)
    {
        t += dt;
        float p = time > 0 ? t / time : 1;
        if (p >= 1) { set(1); return true; }
        set(ease == LeanTweenType.easeInQuad ? p * p
            : ease == LeanTweenType.easeOutQuad ? p * (2 - p)
            : ease == LeanTweenType.easeInOutQuad ? (p < 0.5f ? 2 * p * p : 1 - 2 * (1 - p) * (1 - p))
            : p);
        return false;
    }
}

public static class LeanTween
{
    private static LeanTweenRunner r;

    private static List<LTDescr> All
    {
        get
        {
            if (r == null) {
                GameObject g = new GameObject("LeanTween");
                GameObject.DontDestroyOnLoad(g);
                r = g.AddComponent<LeanTweenRunner>();
            }
            return r.tweens;
        }
    }

    private static float L(float a, float b, float e) => e >= 1 ? b : a + (b - a) * e;

    private static Vector3 L(Vector3 a, Vector3 b, float e) => new Vector3(L(a.x, b.x, e), L(a.y, b.y, e), L(a.z, b.z, e));

    private static LTDescr Add(GameObject go, float time, Action<float> set)
    {
        LTDescr d = new LTDescr { go = go, time = time, set = set };
        All.Add(d);
        return d;
    }

    public static LTDescr scale(GameObject go, Vector3 to, float time)
    {
        Vector3 a = go.transform.localScale;
        return Add(go, time, e => go.transform.localScale = L(a, to, e));
    }

    /// <summary>Turns the local Euler angles from their current values to <paramref name="to"/>.</summary>
    public static LTDescr rotateLocal(GameObject go, Vector3 to, float time)
    {
        Vector3 a = go.transform.localEulerAngles;
        return Add(go, time, e => go.transform.localEulerAngles = L(a, to, e));
    }

    public static LTDescr alphaCanvas(CanvasGroup group, float to, float time)
    {
        float a = group.alpha;
        return Add(group.gameObject, time, e => group.alpha = L(a, to, e));
    }

    public static LTDescr value(GameObject go, Action<float> callback, float from, float to, float time) =>
        Add(go, time, e => callback(L(from, to, e)));

    public static bool isTweening(GameObject go) => All.Exists(d => d.go == go);

    /// <summary>Stops the object's tweens where they are.</summary>
    public static void cancel(GameObject go) => All.RemoveAll(d => d.go == go);

    public static void reset() => All.Clear();
}

/// <summary>Steps the tweens each frame; tweens of destroyed objects are dropped.</summary>
public class LeanTweenRunner : MonoBehaviour
{
    internal readonly List<LTDescr> tweens = new List<LTDescr>();

    private void Update()
    {
        foreach (LTDescr d in tweens.ToArray())
            if (tweens.Contains(d) && (d.go == null || d.Step(Time.deltaTime))) tweens.Remove(d);
    }
}
