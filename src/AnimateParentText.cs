/*
 * Sets this object's Animator "Selected" flag each frame, true only while the linked UI element is
 * the main event system's current selection.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class AnimateParentText : MonoBehaviour {

	[SerializeField]
	private GameObject associatedUIObject;

	private Animator uiAnim;

	private UIManager ui;

	void Awake () {
		uiAnim = GetComponent<Animator>();
		ui = Camera.main.GetComponent<UIManager>();
	}
	
	void Update () {
		if(gameObject.activeSelf) {
			// The comparison is by object reference, so a null associatedUIObject matches whenever
			// nothing is selected.
			if(ui.mainEventSystem.currentSelectedGameObject == associatedUIObject) {
				uiAnim.SetBool("Selected", true);
			}else {
				uiAnim.SetBool("Selected", false);
			}
		}
	}
}
