// Stand-in for the 2D Toolkit button and UI items (tk2d): a press sends the button's message to its
// target, unless this button or every button is marked invalid. No touch hit-testing: the start
// presses a button by calling Press.
using UnityEngine;

public class tk2dButton : MonoBehaviour
{
	/// <summary>
	/// Blocks every button, as while a sign-in runs.
	/// </summary>
	public static bool sm_AllButtonsInvalid;

	public GameObject targetObject;
	public string messageName = "";
	public Camera viewCamera;
	public bool m_ButtonInvalid;
	public bool m_ButtonSoundEnabled = true;

	/// <summary>
	/// What a touch on the button does; works whatever the time scale. Returns whether it was sent.
	/// </summary>
	public bool Press()
	{
		if (sm_AllButtonsInvalid || m_ButtonInvalid || targetObject == null || string.IsNullOrEmpty(messageName))
		{
			return false;
		}
		targetObject.SendMessage(messageName);
		return true;
	}
}

public class tk2dUIItem : MonoBehaviour
{
}

public class tk2dUIToggleControl : MonoBehaviour
{
	public bool IsOn;
}
