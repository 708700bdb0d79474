using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The host's part: loads level 0, plays typed lines (press KEY, hold KEY... SECONDS, axis N VALUE,
/// click NAME, wait SECONDS) and prints the screen after each.
/// </summary>
public static class Program
{
    static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    static KeyCode Key(string s) => int.TryParse(s, out _) ? throw new FormatException() : Enum.Parse<KeyCode>(s, true);

    public static void Main()
    {
        bool quit = false;
        Application.quitting += () => quit = true;
        Level.Register();
        Host.LoadLevel(0);
        Show();
        string line;
        while (!quit && (line = Console.ReadLine()) != null)
        {
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0 || w[0].StartsWith("#")) continue;
            Action act;
            try
            {
                act = (w[0], w.Length) switch
                {
                    ("press", 2) => Press(Key(w[1])),
                    ("hold", > 2) => Hold(w[1..^1].Select(Key).ToArray(), Num(w[^1])),
                    ("axis", 3) => Axis(int.Parse(w[1]), Num(w[2])),
                    ("click", 2) => () => { Host.Click(w[1]); Host.Step(); },
                    ("wait", 2) => Wait(Num(w[1])),
                    _ => throw new FormatException()
                };
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
            {
                Console.WriteLine("? cannot read: " + line);
                continue;
            }
            act();
            Show();
        }
    }

    static Action Press(KeyCode k) => () => Host.Press(k);
    static Action Wait(float s) => s < 0 ? throw new FormatException() : () => Host.Run(s);
    static Action Axis(int n, float v) => n < 0 || n > 9 ? throw new FormatException() : () => Host.SetJoystickAxis(n, v);
    static Action Hold(KeyCode[] keys, float s) => s < 0 ? throw new FormatException() : () =>
    {
        foreach (var k in keys) Host.Hold(k);
        Host.Run(s);
        foreach (var k in keys) Host.Release(k);
    };

    /// <summary>Shown when active and no CanvasGroup above it is fully transparent.</summary>
    static bool Visible(Transform t)
    {
        for (; t != null; t = t.parent)
            if (t.GetComponent<CanvasGroup>() is CanvasGroup g && g && g.alpha <= 0) return false;
        return true;
    }

    static string P(Vector3 v) => string.Format(CultureInfo.InvariantCulture, "({0:F1} {1:F1} {2:F1})", v.x, v.y, v.z);

    static void Show()
    {
        var texts = UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>().Where(t => !string.IsNullOrEmpty(t.text) && Visible(t.transform))
            .Select(t => t.gameObject.name + " \"" + t.text + "\"");
        var panels = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.gameObject.name.EndsWith("Panel") && Visible(t)).Select(t => t.gameObject.name);
        var sel = UnityEngine.Object.FindObjectOfType<EventSystem>()?.currentSelectedGameObject;
        Console.WriteLine($"t={Time.time.ToString("F2", CultureInfo.InvariantCulture)} panels: {string.Join(", ", panels)} | selected: {(sel ? sel.name : "-")}");
        if (texts.Any()) Console.WriteLine("  texts: " + string.Join(" | ", texts));
        var player = GameObject.FindGameObjectWithTag("Player");
        var kart = GameObject.FindGameObjectWithTag("Kart");
        var pm = player.GetComponent<PlayerMove>();
        Console.WriteLine($"  player {P(player.transform.position)} health {player.GetComponent<Health>().currentHealth}"
            + (pm.disableControl ? " no-control" : "") + (pm.groundPounding ? " pounding" : "")
            + $" | kart {P(kart.transform.position)}{(kart.GetComponent<KartController>().canDrive ? " driving" : "")}"
            + $" | camera {P(Camera.main.transform.position)}\n  music {SoundManager.CurrentMusic?.name ?? "-"}"
            + $" | screen {Screen.width}x{Screen.height}{(Screen.fullScreen ? " full" : "")}"
            + (RenderSettings.ambientIntensity != 1 ? $" | ambient {RenderSettings.ambientIntensity.ToString("F2", CultureInfo.InvariantCulture)}" : "")
            + " | health of others: " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<Health>().Where(h => h.gameObject != player).Select(h => h.gameObject.name + " " + h.currentHealth)));
    }
}
