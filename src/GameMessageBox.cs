/*
 * Only holds references to a message text and yes and no buttons.
 */
using UnityEngine;

public class GameMessageBox : MonoBehaviour
{
	public tk2dTextMesh m_MessageText;
	public tk2dButton m_YesButton;
	public tk2dButton m_NoButton;
	
	
	
	
	void Start ()
	{
	}
}
