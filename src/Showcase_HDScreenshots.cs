/*
 * Captures a timestamped screenshot into a screenshots folder beside the data folder when the
 * configured key is pressed, only when CameraFollow allows debug functions.
 */
using UnityEngine;
using System;
using System.IO;

public class Showcase_HDScreenshots : MonoBehaviour {

	[Range(1, 6)]
	public int enlarge = 1;

    [SerializeField]
    private KeyCode screenshotKey = KeyCode.F8;
    
    void Awake() {
        // Disabling the component stops Update from running, so the key does nothing.
        if(GetComponent<CameraFollow>().allowDebugFunctions == false) {
            enabled = false;
        }
    }

	void Update ()
	{
		if(Input.GetKeyDown(screenshotKey))
		{
			string fileName = ScreenShotName();
			if (!Directory.Exists(Application.dataPath + "/../screenshots/"))
				Directory.CreateDirectory(Application.dataPath + "/../screenshots/");
			// enlarge is the supersize factor, so 2 renders at twice the screen resolution.
			Application.CaptureScreenshot(fileName, enlarge);
			Debug.Log(string.Format("Took screenshot to: {0}",fileName)); 
		}
		
	}
	
	public static string ScreenShotName()
	{
        // The timestamp is month-day-year plus hour-minute-second, giving names like
        // Screen_05-14-2021_13-02-09.png.
        return Application.dataPath + string.Format("/../screenshots/Screen_{0}.png", DateTime.Now.ToString("MM-dd-yyyy_HH-mm-ss"));
	}
}
