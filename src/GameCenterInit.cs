/*
 * Wraps the social platform's sign-in and achievement progress in static state that all callers
 * share. Start copies the inspector flag into sm_GameCenterEnabled and turns on completion
 * banners, so a BeginAuthentication call made before any Start runs sees the default of true.
 * BeginAuthentication marks the wait and starts sign-in. ProcessAuthentication then loads
 * achievements on success, clears the wait and fires OnAuthenticationComplete whether or not
 * sign-in worked. ProcessLoadedAchievements caches the loaded list, and IncrementAchievementScore
 * reads that cache to turn increments into running totals before reporting.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms.GameCenter;

public class GameCenterInit : MonoBehaviour 
{
	
	public enum AchievementType
	{
		WatchIntro,
		HitRocketMonkey,
		HighJump,
		TreasureHunter,
		NearMisses,
		MonkeyHit,
		BuyOneItem,
		BuyEveryItem,
		CrabJuggler,
		GameComplete
	}
	
	public delegate void GameCenterFunction();
	public static GameCenterFunction OnAuthenticationComplete;
	
	public static bool sm_IsWaitingOnAuthentication = false;

	public bool m_GameCenterEnabled = true;
	public static bool sm_GameCenterEnabled = true;
	
	private static UnityEngine.SocialPlatforms.IAchievement[] sm_Achievements;
	
	public static bool sm_HasDoneInitialAuthentication = false;
	
	void Start()
	{
		GameCenterPlatform.ShowDefaultAchievementCompletionBanner(true);
		sm_GameCenterEnabled = m_GameCenterEnabled;
	}
	
	public static void BeginAuthentication()
	{
		if (sm_GameCenterEnabled)
		{
			sm_IsWaitingOnAuthentication = true;
			Social.localUser.Authenticate(ProcessAuthentication);
		}
	}

	
	/// <summary>
	/// Maps each enum value to the platform id that IncrementAchievementScore compares against
	/// IAchievement.id; all ten members have a case.
	/// </summary>
	public static string GetAchievementString(GameCenterInit.AchievementType type)
	{
		switch (type)
		{
			case AchievementType.BuyEveryItem : return "CgkIsLeDzrgZEAIQCA";
			case AchievementType.BuyOneItem : return "CgkIsLeDzrgZEAIQBw";
			case AchievementType.HighJump : return "CgkIsLeDzrgZEAIQBA";
			case AchievementType.HitRocketMonkey : return "CgkIsLeDzrgZEAIQBQ";
			case AchievementType.MonkeyHit : return "CgkIsLeDzrgZEAIQAg";
			case AchievementType.NearMisses : return "CgkIsLeDzrgZEAIQCg";
			case AchievementType.TreasureHunter : return "CgkIsLeDzrgZEAIQCQ";
			case AchievementType.WatchIntro : return "CgkIsLeDzrgZEAIQBg";
			case AchievementType.CrabJuggler : return "CgkIsLeDzrgZEAIQCw";
			case AchievementType.GameComplete : return "CgkIsLeDzrgZEAIQAw";
		}
		
		return string.Empty;
	}
	
	static void ProcessAuthentication(bool success)
	{

		if (success)
		{

			//request achievements
			Social.LoadAchievements(ProcessLoadedAchievements);
			// The PlayerPrefs flag limits the zero-score report to the first successful sign-in
			// recorded in this device's preferences.
			if (PlayerPrefs.GetInt("HasConnectedToGameCenter", 0) == 0)
			{
				GameController.SharedController.ReportScore(0);
				PlayerPrefs.SetInt("HasConnectedToGameCenter", 1);
			}
		}
		
		sm_IsWaitingOnAuthentication = false;
		
		// This also fires after a failed sign-in, so a call here does not prove the user is
		// authenticated.
		if(OnAuthenticationComplete != null)
		{
			OnAuthenticationComplete();
		}
	}
	
	static void ProcessLoadedAchievements(UnityEngine.SocialPlatforms.IAchievement[] achievements)
	{
		// An empty result keeps whatever was cached before, which may still be null.
		if (achievements.Length != 0)
		{
			sm_Achievements = achievements;
			
			for (int i = 0; i < sm_Achievements.Length; i++)
			{				
				Debug.Log(sm_Achievements[i].id + ": " + sm_Achievements[i].percentCompleted + "%");				
			}
		}
	}
	
	public static void IncrementAchievementScore(AchievementType achievementType, float valueIncrease)
	{		
		if (!Social.localUser.authenticated) return;
		
		// Zero or negative increments are ignored, so progress is never lowered here.
		if (valueIncrease <= 0) return;
		
		string achievementText = GetAchievementString(achievementType);
		if (sm_Achievements != null)
		{
			foreach(UnityEngine.SocialPlatforms.IAchievement achievement in sm_Achievements)
			{				
				if (achievement.id == achievementText)
				{					
					if (!achievement.completed)
					{					
						// The cached percentage grows with each report, so calls before the next load
						// add up.
						achievement.percentCompleted += valueIncrease;
						Social.ReportProgress (achievementText, achievement.percentCompleted, ProcessAchievement);	        
					}
					
					// A matching id ends the search, so completed achievements are not reported
					// again and the fallback below is skipped.
					return;
				}
			}
		}
		
		// With no cache or no matching id, the increment itself is sent as the progress, so two
		// calls of 10 each report 10, not 20.
		Social.ReportProgress (achievementText, valueIncrease, ProcessAchievement);
	}
	
	/// <summary>
	/// Report results are ignored.
	/// </summary>
	static void ProcessAchievement (bool success)
	{
	}
}
