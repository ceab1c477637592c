// Stand-in for the engine's Social API (Game Center / Google Play Games): a plain sign-in stand-in
// with a local user that signs in at once; reported scores and achievement progress are kept in
// memory and printed when the leaderboard or achievements UI is asked for.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface IAchievement
	{
		string id { get; }
		double percentCompleted { get; set; }
		bool completed { get; }
	}

	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
	public static class GameCenterPlatform
	{
		public static void ShowDefaultAchievementCompletionBanner(bool value) { }
	}
}

namespace UnityEngine
{
	public static class Social
	{
		private class LocalUser : ILocalUser
		{
			public bool authenticated { get; set; }

			public void Authenticate(Action<bool> callback)
			{
				authenticated = true;
				callback(true);
			}
		}

		private class Achievement : IAchievement
		{
			public string id { get; set; }
			public double percentCompleted { get; set; }
			public bool completed { get { return percentCompleted >= 100.0; } }
		}

		private static readonly LocalUser sm_LocalUser = new LocalUser();
		private static readonly Dictionary<string, Achievement> sm_Achievements = new Dictionary<string, Achievement>();
		private static readonly Dictionary<string, long> sm_Scores = new Dictionary<string, long>();

		public static ILocalUser localUser { get { return sm_LocalUser; } }

		/// <summary>
		/// For tests only: the local user is signed out, as a declined sign-in leaves it.
		/// </summary>
		public static void SignOutForTest() { sm_LocalUser.authenticated = false; }

		public static void LoadAchievements(Action<IAchievement[]> callback)
		{
			// Each load hands out copies, as a service's answer would be.
			List<IAchievement> loaded = new List<IAchievement>();
			foreach (Achievement achievement in sm_Achievements.Values)
			{
				loaded.Add(new Achievement { id = achievement.id, percentCompleted = achievement.percentCompleted });
			}
			callback(loaded.ToArray());
		}

		public static void ReportProgress(string achievementId, double progress, Action<bool> callback)
		{
			Achievement achievement;
			if (!sm_Achievements.TryGetValue(achievementId, out achievement))
			{
				achievement = new Achievement();
				achievement.id = achievementId;
				sm_Achievements[achievementId] = achievement;
			}
			achievement.percentCompleted = progress;
			Debug.Log("Social: achievement " + achievementId + " at " + progress + "%");
			callback(true);
		}

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			sm_Scores[board] = score;
			Debug.Log("Social: score " + score + " on " + board);
			callback(true);
		}

		public static void ShowLeaderboardUI()
		{
			Debug.Log("Social: leaderboard");
			foreach (KeyValuePair<string, long> score in sm_Scores)
			{
				Debug.Log("  " + score.Key + ": " + score.Value);
			}
		}

		public static void ShowAchievementsUI()
		{
			Debug.Log("Social: achievements");
			foreach (Achievement achievement in sm_Achievements.Values)
			{
				Debug.Log("  " + achievement.id + ": " + achievement.percentCompleted + "%");
			}
		}
	}
}
