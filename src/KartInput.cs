/*
 * Maps input onto the KartController each frame: Jump sets thrust 1, Attack sets -1, and
 * Horizontal steers. Optional debug keys trigger kart effects directly.
 */
using UnityEngine;

[RequireComponent(typeof(KartController))]
public class KartInput : MonoBehaviour
{
    [SerializeField]
    bool allowDebugInputs = false;
    KartController kart = null;

    void Start()
    {
        kart = GetComponent<KartController>();
    }

    void Update()
    {
        // Jump wins when both buttons are held, and releasing both sets thrust to zero.
        if (TeamUtility.IO.InputManager.GetButton("Jump"))
            kart.Thrust = 1f;
        else if (TeamUtility.IO.InputManager.GetButton("Attack"))
            kart.Thrust = -1f;
        else
            kart.Thrust = 0f;

        kart.Steering = TeamUtility.IO.InputManager.GetAxis("Horizontal");

        if (allowDebugInputs) {
            // Debug keys read Unity's Input directly, bypassing the InputManager mappings.
            if (Input.GetKeyDown(KeyCode.Q))
                kart.Spin(2f);

            if (Input.GetKeyDown(KeyCode.E))
                kart.Wiggle(2f);

            if (Input.GetKeyDown(KeyCode.Space))
                kart.Jump(1f);

            if (Input.GetKeyDown(KeyCode.LeftShift))
                kart.SpeedBoost();

            if (Input.GetKeyDown(KeyCode.S))
                kart.SpeedPenalty();
        }
    }
}
