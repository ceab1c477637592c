/*
 * These tests run the game host as a whole program on a fresh save file and a script of text
 * commands, then check the text it prints and what it wrote back to the save. Every script begins
 * with the same steps that get from launch into a run, and each test appends its own commands
 * after them. The save is built from tab-separated key and value lines, which set options such as
 * the tutorial, invincibility or the starting stage. The printed lines checked are state reports,
 * Social reports and the exception count, which must be zero in every test.
 */
using System.IO;
using Xunit;

/// <summary>
/// Whole runs from the start: areas, the end of the course and game over.
/// </summary>
public class CourseTests
{
	/// <summary>
	/// Every test's script starts with these steps, which get into a run. They end with "hold", so
	/// the touch is still down afterwards; the game-over test lets it go with "release".
	/// </summary>
	private static readonly string[] ToPlaying = { "wait 8", "tap", "wait 5", "press GameController PlayButtonPressed", "wait 1", "hold" };

	/// <summary>
	/// Copies ToPlaying first and the given commands after it, so Then("wait 45", "state") gives
	/// eight commands: the six of ToPlaying, then the two.
	/// </summary>
	private static string[] Then(params string[] commands)
	{
		string[] all = new string[ToPlaying.Length + commands.Length];
		ToPlaying.CopyTo(all, 0);
		commands.CopyTo(all, ToPlaying.Length);
		return all;
	}

	[Fact]
	public void PassingTheAreaSwitchMovesToTheNextAreaAndDifficulty()
	{
		// Invincibility keeps the horse alive long enough to reach the area switch. Tutorial off
		// means the run starts without the tutorial.
		string output = HostRun.Run(HostRun.NewSave("tutorialEnabled\t0", "invincibility\t1"), Then("wait 45", "state"));
		Assert.Contains("area beach2, difficulty 1,", output);
		Assert.Contains("exceptions: 0", output);
	}

	[Fact]
	public void AtDifficultySevenTheEndGameLoadsAndTheTriggerFinishesTheRun()
	{
		// The save starts at stage 6, so the run reaches the end of the course within the 130
		// waited.
		string output = HostRun.Run(HostRun.NewSave("tutorialEnabled\t0", "invincibility\t1", "startStage\t6"), Then("wait 130", "state"));
		Assert.Contains("Social: achievement " + GameCenterInit.GetAchievementString(GameCenterInit.AchievementType.GameComplete) + " at 100%", output);
		Assert.Contains("state: GameOver, coins", output);
		// Checking that no state line reports Dead shows that the end trigger finished the run,
		// not a death.
		Assert.DoesNotContain(", Dead,", output);
		Assert.Contains("exceptions: 0", output);
	}

	[Fact]
	public void GameOverTalliesAndPaysTheStatsSavesTheRankAndRestartReturnsToCharacterSelect()
	{
		string save = HostRun.NewSave("tutorialEnabled\t0");
		// Without invincibility, the horse is left to die after "release". The second state report
		// comes 14 later, after the game-over tally. The last report follows the restart button.
		string output = HostRun.Run(save, Then("wait 40", "release", "state", "wait 14", "state", "press RestartButton RestartButtonPressed", "wait 3", "state"));
		// The newline matters: it matches a state line that ends right after GameOver, unlike the
		// ", coins" form seen later.
		Assert.Contains("state: GameOver\n", output);
		Assert.Contains("Social: score ", output);
		// Reads the number after the last "Social: score " (14 characters long) up to the next
		// space. For example, "Social: score 37 ..." gives 37.
		int paid = int.Parse(output.Substring(output.LastIndexOf("Social: score ") + 14).Split(' ')[0]);
		Assert.True(paid > 0);
		// The coins in the CharacterSelect report must equal the paid score exactly, which shows
		// the run's score was credited as coins.
		Assert.Contains("state: CharacterSelect, coins " + paid + ",", output);
		Assert.Contains("BestDifficulty\t", File.ReadAllText(save));
		Assert.Contains("GamesPlayed\t1", File.ReadAllText(save));
		Assert.Contains("exceptions: 0", output);
	}
}
