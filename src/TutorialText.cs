/*
 * Shows a hint line chosen from the player horse's active power-up or, failing that, its control
 * state. The text changes only after the wanted hint has stayed the same for longer than
 * m_MinStateChangeTime.
 */
using UnityEngine;

public class TutorialText : MonoBehaviour 
{
	private enum TutorialTextState
	{
		Accelerate,
		Jump,
		Hover,
		Puff,
		Jockey,
		Rocket,
		None
	}

	private tk2dTextMesh m_TextMesh;

	private TutorialTextState m_CurrentTextState = TutorialTextState.None;
	private TutorialTextState m_PrevTextState = TutorialTextState.None;

	private float m_TimeAtCurrentControlState;
	public float m_MinStateChangeTime = 0.1f;

	private void Awake ()
	{
		m_TextMesh = GetComponent<tk2dTextMesh>();
		// m_CurrentTextState starts at None, so this first call always writes the accelerate hint.
		SetTutorialString (TutorialTextState.Accelerate);
	}

	private void SetTutorialString (TutorialTextState textState)
	{
		if (textState == m_CurrentTextState)
		{
			return;
		}

		switch (textState)
		{
		case TutorialTextState.Accelerate:
			m_TextMesh.text = "Hold to accelerate!";
			break;
		case TutorialTextState.Hover:
			m_TextMesh.text = "Touch to hover!";
			break;
		case TutorialTextState.Jockey:
			m_TextMesh.text = "Tap to jump!";
			break;
		case TutorialTextState.Jump:
			m_TextMesh.text = "Release to jump!";
			break;
		case TutorialTextState.Puff:
			m_TextMesh.text = "Touch to float!";
			break;
		case TutorialTextState.Rocket:
			m_TextMesh.text = "Hold on!!!";
			break;
		}

		// None has no case, so choosing it keeps the old text but records None; a later return to
		// that same hint then rewrites it.
		m_CurrentTextState = textState;
	}

	private TutorialTextState GetDesiredTutorialTextState ()
	{
		Horse playerHorse = GameController.SharedController.PlayerHorse;
		if (playerHorse)
		{
			// Power-ups are checked before control state, in the order balloon, jockey, rocket.
			if (playerHorse.PowerUpState == ChestScript.PowerupType.Balloon)
			{
				return TutorialTextState.Puff;
			}
			
			if (playerHorse.PowerUpState == ChestScript.PowerupType.Jockey)
			{
				return TutorialTextState.Jockey;
			}
			if (playerHorse.PowerUpState == ChestScript.PowerupType.Rocket)
			{
				return TutorialTextState.Rocket;
			}
			
			switch (playerHorse.CurrentControlState)
			{
			case Horse.ControlState.Accelerating:
				if (!playerHorse.m_ForceRunning)
				{
					return TutorialTextState.Jump;
				}
				// Accelerating while m_ForceRunning is set falls through to None.
				break;
			case Horse.ControlState.Default:
				return TutorialTextState.Accelerate;
			case Horse.ControlState.Jumping:
			case Horse.ControlState.Falling:
				return TutorialTextState.Hover;
			}
		}
		return TutorialTextState.None;
	}

	private void Update () 
	{
		Horse playerHorse = GameController.SharedController.PlayerHorse;
		if (playerHorse)
		{
			TutorialTextState desiredState = GetDesiredTutorialTextState ();
			if (desiredState == m_PrevTextState)
			{
				m_TimeAtCurrentControlState += Time.deltaTime;
			}
			else
			{
				// Any change of wanted hint restarts the count; e.g. at 60 fps with the 0.1 s
				// default, the count passes 0.1 about seven frames later.
				m_TimeAtCurrentControlState = 0.0f;
			}

			if (m_TimeAtCurrentControlState > m_MinStateChangeTime)
			{
				SetTutorialString (desiredState);
			}

			m_PrevTextState = desiredState;
		}
	}
}
