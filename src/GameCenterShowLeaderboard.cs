/*
 * Opens the platform leaderboard UI whenever the pointer enters this object's collider.
 */
using UnityEngine;

public class GameCenterShowLeaderboard : MonoBehaviour 
{		
	private void OnMouseEnter()
	{
		Social.ShowLeaderboardUI();		
	}
}
