// Stand-in for the TeamUtility Input Manager 2.2.0 package: named buttons and axes read from player One's
// current configuration (configurations loaded from InputConfig.txt), and scans for new bindings.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

#pragma warning disable 67
namespace TeamUtility.IO
{
    public enum PlayerID { One, Two, Three, Four }

    public enum InputType { Button, DigitalAxis, AnalogAxis, AnalogButton }

    [Flags]
    public enum ScanFlags { None = 0, Key = 1, JoystickButton = 2, JoystickAxis = 4 }

    /// <summary>Return true to end the scan.</summary>
    public delegate bool ScanHandler(ScanResult result);

    public class ScanSettings
    {
        public ScanFlags scanFlags;
        public int joystick;
        public string cancelScanButton;
        public float timeout;
        public object userData;
    }

    /// <summary>What a scan found: a key (KeyCode.None when cancelled or timed out) or a joystick axis (-1 if none).</summary>
    public class ScanResult
    {
        public ScanFlags scanFlags;
        public KeyCode key = KeyCode.None;
        public int joystick;
        public int joystickAxis = -1;
        public float joystickAxisValue;
        public object userData;
    }

    /// <summary>One binding: keys for buttons and digital axes, a joystick axis for analog ones.</summary>
    public class AxisConfiguration
    {
        public string name;
        public KeyCode positive, negative, altPositive, altNegative;
        public int axis, joystick;
        public InputType type;
        public bool invert;
        internal bool was, before;
        internal int at;

        public void SetAnalogButton(int joystick, int axis) { type = InputType.AnalogButton; this.joystick = joystick; this.axis = axis; }

        public void SetAnalogAxis(int joystick, int axis) { type = InputType.AnalogAxis; this.joystick = joystick; this.axis = axis; }

        private float Raw => invert ? -Host.GetJoystickAxis(axis) : Host.GetJoystickAxis(axis);

        internal bool Pressed => type == InputType.AnalogButton ? Raw > 0.5f : Input.GetKey(positive) || Input.GetKey(altPositive);

        internal bool Down => type == InputType.AnalogButton ? Raw > 0.5f && !(at == Time.frameCount ? before : was) : Input.GetKeyDown(positive) || Input.GetKeyDown(altPositive);

        internal float Value => type == InputType.AnalogAxis ? Raw
            : type == InputType.DigitalAxis ? (Pressed ? 1 : 0) - (Input.GetKey(negative) || Input.GetKey(altNegative) ? 1 : 0)
            : Pressed ? 1 : 0;
    }

    /// <summary>Lives on a persistent object made by the first static call, which loads the configurations.</summary>
    public class InputManager : MonoBehaviour
    {
        private static InputManager s;
        private readonly Dictionary<string, AxisConfiguration> cfg = new Dictionary<string, AxisConfiguration>();
        private string current = "Keyboard";
        private ScanSettings scan;
        private ScanHandler handler;
        private float scanTime;

        public event Action Loaded;
        public event Action<string> ConfigurationDirty;

        /// <summary>The manager, once a static call has made it; null after it is destroyed.</summary>
        public static InputManager Instance => s;

        private static InputManager I
        {
            get
            {
                if (s == null) {
                    GameObject g = new GameObject("InputManager");
                    DontDestroyOnLoad(g);
                    s = g.AddComponent<InputManager>();
                    s.Load();
                }
                return s;
            }
        }

        /// <summary>Lines "Config Axis Type Positive Negative AxisIndex Invert"; '#' starts a comment line.</summary>
        private void Load()
        {
            foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "InputConfig.txt"))) {
                string[] f = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (f.Length < 7 || f[0][0] == '#') continue;
                cfg[f[0] + "/" + f[1]] = new AxisConfiguration {
                    name = f[1], type = Enum.Parse<InputType>(f[2]), positive = Enum.Parse<KeyCode>(f[3]),
                    negative = Enum.Parse<KeyCode>(f[4]), axis = int.Parse(f[5]), invert = f[6] == "true" };
            }
            Loaded?.Invoke();
        }

        private static AxisConfiguration A(string name) => I.cfg[I.current + "/" + name];

        public static bool GetButton(string name, PlayerID player = PlayerID.One) => A(name).Pressed;

        public static bool GetButtonDown(string name, PlayerID player = PlayerID.One) => A(name).Down;

        public static float GetAxis(string name, PlayerID player = PlayerID.One) => A(name).Value;

        /// <summary>The binding itself (edits take effect at once), or null.</summary>
        public static AxisConfiguration GetAxisConfiguration(string configName, string axisName)
        {
            I.cfg.TryGetValue(configName + "/" + axisName, out AxisConfiguration a);
            return a;
        }

        public static bool IsScanning => I.handler != null;

        public static void StartScan(ScanSettings settings, ScanHandler handler)
        {
            I.scan = settings;
            I.handler = handler;
            I.scanTime = 0;
        }

        private void Update()
        {
            if (handler == null) return;
            scanTime += Time.deltaTime;
            ScanResult r = new ScanResult { joystick = scan.joystick, userData = scan.userData };
            bool end = GetButtonDown(scan.cancelScanButton) || scanTime >= scan.timeout;
            if (!end && !Find(r)) return;
            ScanHandler h = handler;
            if (h(r) || end) handler = null;
        }

        private bool Find(ScanResult r)
        {
            foreach (KeyCode k in Enum.GetValues<KeyCode>()) {
                ScanFlags f = k < KeyCode.JoystickButton0 ? ScanFlags.Key : ScanFlags.JoystickButton;
                if (k != KeyCode.None && (scan.scanFlags & f) != 0 && Input.GetKeyDown(k)) {
                    r.key = k;
                    r.scanFlags = f;
                    return true;
                }
            }
            if ((scan.scanFlags & ScanFlags.JoystickAxis) != 0)
                for (int i = 0; i < 10; i++) {
                    float v = Host.GetJoystickAxis(i);
                    if (Mathf.Abs(v) >= 0.5f) {
                        r.joystickAxis = i;
                        r.joystickAxisValue = v;
                        r.scanFlags = ScanFlags.JoystickAxis;
                        return true;
                    }
                }
            return false;
        }

        /// <summary>Remembers each button's state, so an analog button's GetButtonDown compares with the frame before.</summary>
        private void LateUpdate()
        {
            foreach (AxisConfiguration a in cfg.Values) {
                a.before = a.was;
                a.was = a.Pressed;
                a.at = Time.frameCount;
            }
        }
    }
}
