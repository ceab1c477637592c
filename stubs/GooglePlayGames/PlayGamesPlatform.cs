// Stand-in for the Google Play Games plug-in: activating it routes the engine's Social API to the
// sign-in stand-in in stubs/UnityEngine/Social.cs.
namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		private static readonly PlayGamesPlatform sm_Instance = new PlayGamesPlatform();

		public static PlayGamesPlatform Activate() { return sm_Instance; }
	}
}
