// Stand-in for the game engine's UI (UnityEngine.Events, UnityEngine.UI, UnityEngine.EventSystems)
// and the TextMeshPro text component: plain state, with clicks and the Return key handled by the
// input module as the engine's event system does.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { calls.Add(call); }
        public void Invoke() { foreach (UnityAction c in calls.ToList()) c(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { calls.Add(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in calls.ToList()) c(arg0); }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }
    public class RawImage : Graphic { }
    public class Image : Graphic { }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool on;
        public bool isOn
        {
            get => on;
            set { if (on != value) { on = value; onValueChanged.Invoke(value); } }
        }
    }

    public class Scrollbar : Selectable
    {
        public class ScrollEvent : UnityEvent<float> { }
        public ScrollEvent onValueChanged = new ScrollEvent();
        public int numberOfSteps;
        float v;
        public float value
        {
            get => v;
            // With numberOfSteps above 1 the engine snaps the value to the nearest step; this stub
            // only clamps to 0..1, so 0.3 stays 0.3 with 3 steps instead of becoming 0.5.
            set { value = Mathf.Clamp01(value); if (v != value) { v = value; onValueChanged.Invoke(value); } }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
        void Awake() { current = this; }
        void Update() { GetComponent<BaseInputModule>()?.Process(); }
    }

    public abstract class BaseInputModule : MonoBehaviour
    {
        public abstract void Process();
    }

    /// <summary>Return clicks the selected object; a pointer click queued by the host clicks its object.</summary>
    public class StandaloneInputModule : BaseInputModule
    {
        public override void Process()
        {
            EventSystem es = GetComponent<EventSystem>();
            Selectable selected = Usable(es.currentSelectedGameObject);
            if (Input.GetKeyDown(KeyCode.Return)) Submit(selected);
            if (selected is Scrollbar bar)
            {
                float step = bar.numberOfSteps > 1 ? 1f / (bar.numberOfSteps - 1) : 0.1f;
                if (Input.GetKeyDown(KeyCode.LeftArrow)) bar.value -= step;
                if (Input.GetKeyDown(KeyCode.RightArrow)) bar.value += step;
            }
            foreach (string name in Host.clicks.ToList())
            {
                Selectable target = Usable(Host.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy));
                if (target == null) continue;
                es.SetSelectedGameObject(target.gameObject);
                Submit(target);
            }
            Host.clicks.Clear();
        }

        /// <summary>The object's Selectable, if it is active, interactable and under no blocking CanvasGroup.</summary>
        static Selectable Usable(GameObject target)
        {
            if (target == null || !target.activeInHierarchy) return null;
            for (Transform t = target.transform; t != null; t = t.parent)
                if (t.GetComponent<CanvasGroup>() is CanvasGroup g && !g.interactable) return null;
            Selectable s = target.GetComponent<Selectable>();
            return s != null && s.interactable ? s : null;
        }

        static void Submit(Selectable s)
        {
            if (s is Button b) b.onClick.Invoke();
            else if (s is Toggle tg) tg.isOn = !tg.isOn;
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text = "";
    }
}
