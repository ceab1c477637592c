/*
 * Spawns short messages into a fixed pool of PopupText objects, at most one per second unless
 * overridden. Nothing spawns while the manager is disabled or the player horse is dead.
 */
using UnityEngine;

public class PopupTextManager : MonoBehaviour
{
	public PopupText[] m_TextObjects;
	public bool m_IsEnabled;
	
	// Privates
	private float m_LastMessageTime;
	public static PopupTextManager sm_PopupTextManager;
	
	
	
	
	void Awake()
	{
		sm_PopupTextManager = this;
	}
	
	public void SpawnText(string text, bool allowOverride = false)
	{
		if (m_IsEnabled == false || GameController.SharedController.PlayerHorse.CurrentControlState == Horse.ControlState.Dead)
		{
			return;
		}
		
		if (allowOverride == false && (Time.time - m_LastMessageTime) < 1f)
		{
			return;
		}
		
		bool firstSet = false;
		// Only the first inactive popup takes the text, and every active popup has its pause
		// cancelled; if all are active, the message is dropped.
		for (int i=0; i<m_TextObjects.Length; ++i)
		{
			if (m_TextObjects[i].gameObject.activeSelf == false)
			{
				if (firstSet == false)
				{
					m_TextObjects[i].SetText(text);
					m_TextObjects[i].gameObject.SetActive(true);
					firstSet = true;
					m_LastMessageTime = Time.time;
				}
			}
			else
			{
				m_TextObjects[i].CancelPause();
			}
		}
	}
}
