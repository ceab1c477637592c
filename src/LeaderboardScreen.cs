/*
 * When enabled, shows the leaderboard UI if the local user is signed in, otherwise starts
 * authentication. The log-in button also starts authentication and locks both buttons. The
 * authentication-complete event unlocks them and opens the leaderboard on success.
 */
using UnityEngine;

public class LeaderboardScreen : MonoBehaviour 
{
	public tk2dButton m_BackButton;
	public tk2dButton m_LoginButton;
	
	void Start()
	{
		// OnDestroy removes the handler.
		GameCenterInit.OnAuthenticationComplete += OnAuthenticationComplete;
	}
	
	void OnDestroy()
	{
		GameCenterInit.OnAuthenticationComplete -= OnAuthenticationComplete;
	}
	
	
	 
	void AchievementsPressed()
	{
		Social.ShowAchievementsUI();
	}
	
	void LeaderboardsPressed()
	{
		Social.ShowLeaderboardUI();
	}
	
	void LogInPressed()
	{
		if(!Social.localUser.authenticated)
		{
			m_BackButton.m_ButtonInvalid = true;
			m_LoginButton.m_ButtonInvalid = true;
			GameCenterInit.BeginAuthentication();
		}
	}
						
	void OnEnable()
	{
		if(Social.localUser.authenticated)
		{
			Social.ShowLeaderboardUI();
		}
		else
		{
			// The buttons are not locked on this path, only in LogInPressed.
			GameCenterInit.BeginAuthentication();			
		}
	}
	
	void OnAuthenticationComplete()
	{
		m_BackButton.m_ButtonInvalid = false;
		m_LoginButton.m_ButtonInvalid = false;
		
		if(Social.localUser.authenticated)
		{
			Social.ShowLeaderboardUI();
		}
	}
}
