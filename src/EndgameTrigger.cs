/*
 * When a 2D collider enters this trigger and belongs to the shared controller's player horse, that
 * horse's engine is switched off.
 */
using UnityEngine;

public class EndgameTrigger : MonoBehaviour
{
	void Start ()
    {
	
	}
	
	//-------------------------
	void OnTriggerEnter2D( Collider2D collider )
	//-------------------------
	{
		if ( collider.gameObject == GameController.SharedController.PlayerHorse.gameObject )
		{
			GameController.SharedController.PlayerHorse.SwitchEngineOff();
		}
	}
}
