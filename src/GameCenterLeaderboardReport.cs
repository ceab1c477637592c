using UnityEngine;

public class GameCenterLeaderboardReport : MonoBehaviour 
{	
	// Use this for initialization
	private void Start () 
	{				
	}
}
