/*
 * Lets a menu button rebind one key slot or axis of a named input configuration through the
 * TeamUtility InputManager. Awake looks up the axis configuration and writes its current binding
 * into the label, and that is redone when the manager loads or marks this configuration dirty. A
 * click calls ScanForNewKey, which waits a frame, shows the map panel and starts a scan whose
 * flags and callback depend on m_rebindType. The chosen handler validates the result, writes it
 * into the shared m_axisConfig, refreshes the label, hides the panel and re-enables remapping
 * after 0.3 seconds through ResetRemap.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;
using System;
using System.Collections;
using TeamUtility.IO;
using TMPro;

/// <summary>
/// Remap behaviour for Input Manager 2.2.0.
/// </summary>
public class RemapKey : MonoBehaviour 
{
	/// <summary>
	/// Indexed by the configuration's axis number to build labels, so axis 0 shows "X" and axis 2
	/// shows "3rd".
	/// </summary>
	private static string[] m_axisNames = new string[] {"X","Y","3rd","4th","5th","6th","7th","8th","9th","10th"};

	private string m_cancelButton = "CancelMap";

	[SerializeField]
	private TextMeshProUGUI m_CurrentKey;

	[SerializeField]
	private string m_inputConfigName = "Keyboard";

	public string m_Input;

	/// <summary>
	/// Together with m_changeAltKey this selects one of four slots: positive, altPositive, negative
	/// or altNegative.
	/// </summary>
	[SerializeField]
	private bool m_changePositiveKey = false;

	[SerializeField]
	private bool m_changeAltKey = false;

	[SerializeField]
	private bool m_allowAnalogButton = false;
	
	[SerializeField]
	private int m_joystick;

	/// <summary>
	/// Seconds passed to the scanner as its timeout.
	/// </summary>
	private float m_timeout = 5.0f;

	[SerializeField]
	private RebindType m_rebindType;

	private AxisConfiguration m_axisConfig;
	
	private Image m_image;

	/// <summary>
	/// Boolean used to decide if we can remap a button or not.
	/// </summary>
	private bool canRemap = true;

	public enum RebindType
	{
		Keyboard,
		GamepadButton,
		GamepadAxis
	}

	/// <summary>
	/// Reads the configuration immediately, then re-reads it whenever the manager reloads; the same
	/// handlers are removed in OnDestroy.
	/// </summary>
	private void Awake() 
	{
		InitializeAxisConfig();
		InputManager.Instance.Loaded += InitializeAxisConfig;
		InputManager.Instance.ConfigurationDirty += HandleConfigurationDirty;
	}

	private void OnDestroy() 
	{
        // Skips unsubscribing when no InputManager instance remains.
        if (InputManager.Instance != null) {
            InputManager.Instance.Loaded -= InitializeAxisConfig;
            InputManager.Instance.ConfigurationDirty -= HandleConfigurationDirty;
        }
    }

	/// <summary>
	/// Initialize the text depending of the key configuration.
	/// </summary>
	private void InitializeAxisConfig() 
	{
		m_axisConfig = InputManager.GetAxisConfiguration(m_inputConfigName, m_Input);
		
		// A null result means the configuration or axis name was not found; the label is cleared
		// and an error is logged.
		if(m_axisConfig != null) {
			if(m_rebindType == RebindType.Keyboard || m_rebindType == RebindType.GamepadButton) {
				if(m_changePositiveKey) {
					if(m_changeAltKey) {
						// A zero KeyCode (None) is shown as a blank label rather than "None".
						m_CurrentKey.text = (m_axisConfig.altPositive != 0) ? m_axisConfig.altPositive.ToString() : string.Empty;
					}else {
						m_CurrentKey.text = (m_axisConfig.positive != 0) ? m_axisConfig.positive.ToString() : string.Empty;
					}	
				}else {
					if(m_changeAltKey) {
						m_CurrentKey.text = (m_axisConfig.altNegative != 0) ? m_axisConfig.altNegative.ToString() : string.Empty;
					}else {
						m_CurrentKey.text = (m_axisConfig.negative != 0) ? m_axisConfig.negative.ToString() : string.Empty;
					}	
				}
			}else {
				// GamepadAxis bindings show the axis name from m_axisNames instead of a key.
				m_CurrentKey.text = m_axisNames[m_axisConfig.axis];
			}
		}else {
			m_CurrentKey.text = string.Empty;
			Debug.LogError(string.Format("Input configuration '{0}' does not exist or axis '{1}' does not exist", m_inputConfigName, m_Input));
		}
	}

	/// <summary>
	/// Handle the modification of a configuration file.
	/// </summary>
	/// <param name="configName"></param>
	private void HandleConfigurationDirty(string configName) 
	{
		if(configName == m_inputConfigName) {
			InitializeAxisConfig();
		}
	}

	/// <summary>
	/// Used to scan for a new key. Used by onClick event within the button that uses this script.
	/// </summary>
	public void ScanForNewKey() 
	{
		// canRemap stays false from the start of a scan until 0.3 seconds after its result, so
		// clicks in between are ignored.
		if(canRemap) {
			StartCoroutine(StartInputScanDelayed());
		}
	}

	/// <summary>
	/// Start a delayed remap that helps to remove two presses on button press.
	/// </summary>
	/// <returns></returns>
	private IEnumerator StartInputScanDelayed() 
	{
		// Waiting one frame makes the scan start on the frame after the click rather than the same
		// one.
		yield return null;

		// If a scan is already running or no configuration was found, nothing happens and canRemap
		// stays true.
		if(!InputManager.IsScanning && m_axisConfig != null) {
			canRemap = false;

			UIManager ui = Camera.main.GetComponent<UIManager>();
			ui.ShowMapPanel();

			m_CurrentKey.text = ". . .";

			ScanSettings handler = new ScanSettings();
			handler.joystick = m_joystick;
			handler.cancelScanButton = m_cancelButton;
			handler.timeout = m_timeout;
			handler.userData = null;

			if(m_rebindType == RebindType.GamepadAxis) {
				handler.scanFlags = ScanFlags.JoystickAxis;
				InputManager.StartScan(handler, HandleJoystickAxisScan);
			}else if(m_rebindType == RebindType.GamepadButton) {
				handler.scanFlags = ScanFlags.JoystickButton;

				// Adding JoystickAxis lets a trigger or stick act as a button; such results reach
				// the non-button branch of HandleJoystickButtonScan.
				if(m_allowAnalogButton) {
					handler.scanFlags |= ScanFlags.JoystickAxis;
				}

				InputManager.StartScan(handler, HandleJoystickButtonScan);
			}else {
				handler.scanFlags = ScanFlags.Key;
				InputManager.StartScan(handler, HandleKeyScan);
			}
		}
	}

	private bool HandleKeyScan(ScanResult result) 
	{
		// Returning false rejects the key without hiding the panel or scheduling ResetRemap.
		if(!IsKeyValid(result.key)) {
			return false;
		}
		
		if(result.key != KeyCode.None) {
			// Backspace clears the slot by storing None, which then shows as a blank label.
			if(result.key == KeyCode.Backspace) {
				result.key = KeyCode.None;
			}

			if(m_changePositiveKey) {
				if(m_changeAltKey) {
					m_axisConfig.altPositive = result.key;
				}else {
					m_axisConfig.positive = result.key;
				}
			}else {
				if(m_changeAltKey) {
					m_axisConfig.altNegative = result.key;
				}else {
					m_axisConfig.negative = result.key;
				}
			}

			m_CurrentKey.text = (result.key != KeyCode.None) ? result.key.ToString() : string.Empty;
		}else {
			// A None result leaves the binding unchanged and restores the label from the stored
			// slot.
			KeyCode keyCode = GetCurrentKeyCode();
			m_CurrentKey.text = (keyCode != KeyCode.None) ? keyCode.ToString() : string.Empty;
		}
		
		UIManager ui = Camera.main.GetComponent<UIManager>();
		ui.HideMapPanel();

		StartCoroutine(ResetRemap());

		return true;
	}


	/// <summary>
	/// Used to check weither the key is valid or not.
	/// </summary>
	/// <param name="key"></param>
	/// <returns></returns>
	private bool IsKeyValid(KeyCode key) 
	{
		bool isValid = true;

		if(m_rebindType == RebindType.Keyboard) {
			// Joystick codes sit at or above JoystickButton0 in KeyCode, so they are rejected
			// along with Command and Windows keys; any other rebind type rejects every key.
			if(key >= KeyCode.JoystickButton0) {
				isValid = false;
			}else if(key == KeyCode.LeftCommand || key == KeyCode.RightCommand) {
				isValid = false;
			}else if(key == KeyCode.LeftWindows || key == KeyCode.RightWindows) {
				isValid = false;
			}
		}else {
			isValid = false;
		}

		return isValid;
	}

	/// <summary>
	/// Scan for a controller button.
	/// </summary>
	/// <param name="result"></param>
	/// <returns></returns>
	private bool HandleJoystickButtonScan(ScanResult result) 
	{
		
		// Only a result whose flags are exactly JoystickButton takes the button path; an axis
		// result goes to the analog branch.
		if(result.scanFlags == ScanFlags.JoystickButton) {
			if(!IsJoystickButtonValid(result.key)) {
				return false;
			}
			
			if(result.key != KeyCode.None) {
				if(result.key == KeyCode.Backspace) {
					result.key = KeyCode.None;
				}
				
				// Writing a button forces the type to Button, so an earlier analog-button binding
				// is replaced.
				m_axisConfig.type = InputType.Button;
				
				if(m_changePositiveKey) {
					if(m_changeAltKey) {
						m_axisConfig.altPositive = result.key;
					}else {
						m_axisConfig.positive = result.key;
					}
				}else {
					if(m_changeAltKey) {
						m_axisConfig.altNegative = result.key;
					}else {
						m_axisConfig.negative = result.key;
					}
				}

				m_CurrentKey.text = (result.key != KeyCode.None) ? result.key.ToString() : string.Empty;
			}else {
				// With no new button, the label follows the existing type: a key name for buttons,
				// or the signed axis name otherwise.
				if(m_axisConfig.type == InputType.Button) {
					KeyCode keyCode = GetCurrentKeyCode();
					m_CurrentKey.text = (keyCode != KeyCode.None) ? keyCode.ToString() : string.Empty;
				}else {
					m_CurrentKey.text = (m_axisConfig.invert ? "-" : "+") + m_axisNames[m_axisConfig.axis];
				}
			}

		}else {
			// A non-negative joystickAxis means an axis was moved; a negative value sets invert,
			// giving a label such as "-X" when the axis is 0.
			if(result.joystickAxis >= 0) {
				m_axisConfig.type = InputType.AnalogButton;
				m_axisConfig.invert = result.joystickAxisValue < 0f;
				m_axisConfig.SetAnalogButton(m_joystick, result.joystickAxis);
				m_CurrentKey.text = (m_axisConfig.invert ? "-" : "+") + m_axisNames[m_axisConfig.axis];
			}else {
				if(m_axisConfig.type == InputType.AnalogButton) {
					m_CurrentKey.text = (m_axisConfig.invert ? "-" : "+") + m_axisNames[m_axisConfig.axis];
				}else {
					KeyCode keyCode = GetCurrentKeyCode();
					m_CurrentKey.text = (keyCode != KeyCode.None) ? keyCode.ToString() : string.Empty;
				}
			}
		}

		UIManager ui = Camera.main.GetComponent<UIManager>();
		ui.HideMapPanel();

		StartCoroutine(ResetRemap());

		return true;
	}

	/// <summary>
	/// Checks for the joystick button validity.
	/// </summary>
	/// <param name="key"></param>
	/// <returns></returns>
	private bool IsJoystickButtonValid(KeyCode key) 
	{
		bool isValid = true;

		if(m_rebindType == RebindType.GamepadButton) {
			// Keyboard keys are refused, but None and Backspace pass so cancel and clear still
			// work.
			if(key < KeyCode.JoystickButton0 && key != KeyCode.None && key != KeyCode.Backspace) {
				isValid = false;
			}
		}else {
			isValid = false;
		}

		return isValid;
	}

	/// <summary>
	/// Scans for a joystick axis.
	/// </summary>
	/// <param name="result"></param>
	/// <returns></returns>
	private bool HandleJoystickAxisScan(ScanResult result) 
	{

		// A negative joystickAxis leaves the axis unchanged and only redraws its label.
		if(result.joystickAxis >= 0) {
			m_axisConfig.SetAnalogAxis(m_joystick, result.joystickAxis);
		}

		m_CurrentKey.text = m_axisNames[m_axisConfig.axis];

		UIManager ui = Camera.main.GetComponent<UIManager>();
		ui.HideMapPanel();

		StartCoroutine(ResetRemap());

		return true;
	}

	/// <summary>
	/// Helper function that gets the actual key code of the input. Used to reset canceled remaps.
	/// </summary>
	/// <returns></returns>
	private KeyCode GetCurrentKeyCode() 
	{

		// Axis rebinds have no key slot, so None is returned.
		if(m_rebindType == RebindType.GamepadAxis) {
			return KeyCode.None;
		}
		
		if(m_changePositiveKey) {
			if(m_changeAltKey) {
				return m_axisConfig.altPositive;
			}
			return m_axisConfig.positive;
		}
		
		if(m_changeAltKey) {
			return m_axisConfig.altNegative;
		}
		
		return m_axisConfig.negative;

	}

	/// <summary>
	/// Delayed function that restes the canRemap boolean to true. Helps to delayed this operation, since there would be two button presses at least.
	/// </summary>
	/// <returns></returns>
	private IEnumerator ResetRemap() 
	{
		// The 0.3 second wait matches ColliderDelay-style short delays and keeps the releasing
		// press from starting a new scan.
		yield return new WaitForSeconds(0.3f);
		canRemap = true;
	}
}
