/*
 * Sets this object's Animator "Selected" flag each frame, true only while associatedSlider is the
 * main event system's current selection, so the label highlights with its slider.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class HighlightSliderText : MonoBehaviour {

	[SerializeField]
	private GameObject associatedSlider;

	private Animator uiAnim;

	private UIManager ui;

	void Awake () {
		uiAnim = GetComponent<Animator>();
		ui = Camera.main.GetComponent<UIManager>();
	}
	
	void Update () {
		if(gameObject.activeSelf) {
			if(ui.mainEventSystem.currentSelectedGameObject == associatedSlider) {
				uiAnim.SetBool("Selected", true);
			}else {
				uiAnim.SetBool("Selected", false);
			}
		}
	}

}
