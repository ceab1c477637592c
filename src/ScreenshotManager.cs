using UnityEngine;

	public class ScreenshotManager : MonoBehaviour
	{
		static int screenshotIndex = 0;
		// Use this for initialization
		void Start ()
		{
		
		}
	
		// Update is called once per frame
		void Update ()
		{
			// GetKey is true for every frame the key is held, so holding S saves a file every
			// frame.
			if(Input.GetKey(KeyCode.S))
			{
				Debug.Log("Screenshot taken!");
				// Writes the capture at twice the screen resolution.
				Application.CaptureScreenshot("Screenshot" + screenshotIndex + ".png", 2);
				
				screenshotIndex++;
			}
		}
	}
