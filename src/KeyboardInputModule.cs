using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Menu input module that UIManager switches off during menu transitions.
/// </summary>
public class KeyboardInputModule : StandaloneInputModule {
    [HideInInspector] public bool allowInput = true;

    public override void Process() {
        if (allowInput) {
            base.Process();
        }
    }
}
