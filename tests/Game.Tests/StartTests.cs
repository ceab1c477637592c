/*
 * Starts the built game through HostRun with a save file and a list of typed commands, then checks
 * the text it prints and the save it leaves behind: the legal screens and intro, the tutorial,
 * horse choice, what survives a restart and developer mode. Each state line lists coins, score,
 * position, area, horse, accessory and item counts, and the output ends with an exception count
 * that the tests expect at 0.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Start-up, intro, tutorial, horse choice, the save and developer mode, each played from the
/// start on typed commands.
/// </summary>
public class StartTests
{
	[Fact]
	public void StartGoesThroughTheLegalScreensAndIntroToCharacterSelect()
	{
		// tutorialEnabled 0 skips the tutorial, so the tap after eight seconds leads straight to
		// character select.
		string output = HostRun.Run(HostRun.NewSave("tutorialEnabled\t0"), "state", "rows", "wait 8", "tap", "wait 5", "state");
		Assert.Contains("state: LegalScreen2\nstate: Intro\n", output);
		Assert.Contains("state: CharacterSelect, coins 0", output);
		Assert.Contains("exceptions: 0", output);
	}

	[Fact]
	public void IntroWaitsForATapThenPlaysTheShipsStoryEndsInTheTutorialAndReportsWatchIntro()
	{
		// A save without a tutorialEnabled key starts the tutorial after the intro.
		string output = HostRun.Run(HostRun.NewSave(), "wait 16", "state", "tap", "wait 1.5", "state", "wait 1.5", "state",
			"wait 2", "state", "wait 0.5", "state", "wait 3", "state");
		Assert.Contains("> wait 16\n", output);
		Assert.Contains("state: Intro, coins", output);
		// Takes the first two IntroEscaping positions that follow the approach and jump lines, in
		// that order.
		Match story = Regex.Match(output, "ship IntroApproaching[\\s\\S]*ship MonkeyJumping[\\s\\S]*ship IntroEscaping at x ([-0-9.]+)[\\s\\S]*ship IntroEscaping at x ([-0-9.]+)");
		Assert.True(story.Success);
		// InvariantCulture reads the dot as the decimal point whatever the machine's locale; the
		// second x must be the larger one.
		Assert.True(float.Parse(story.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture) > float.Parse(story.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture));
		// "at 100%" is the completed intro achievement, absent when the intro is skipped.
		Assert.Contains("at 100%", output);
		Assert.Contains("state: Tutorial, coins", output);
	}

	[Fact]
	public void TappingTheIntroOpeningSkipsItWithoutTheAchievement()
	{
		// The tap at eight seconds lands during the opening and skips the rest of it.
		string output = HostRun.Run(HostRun.NewSave("tutorialEnabled\t0"), "wait 8", "tap", "wait 5", "state");
		Assert.DoesNotContain("at 100%", output);
		Assert.Contains("state: CharacterSelect, coins", output);
	}

	[Fact]
	public void TutorialScreensAdvanceOnTapsEndInCharacterSelectAndTurnTheTutorialOff()
	{
		string save = HostRun.NewSave();
		string output = HostRun.Run(save, "wait 8", "tap", "wait 5", "state", "tap", "wait 2", "tap", "wait 2", "state", "tap", "wait 4", "state");
		Assert.Contains("state: Tutorial, coins", output);
		// The run must end in character select with zero coins and no exceptions, and the save
		// must turn the tutorial off.
		Assert.EndsWith("state: CharacterSelect\n> state\nstate: CharacterSelect, coins 0, score 0, distance 0.0, x 0.0, area beach, difficulty 0, horse Horace, accessory 0, Default, power-up Max, rocketBoostItem 0, jockeyItem 0, coinMultiplierItem 0, magnetItem 0, extraLifeItem 0, bombbounce 0\nexceptions: 0\n", output);
		Assert.Contains("tutorialEnabled\t0", File.ReadAllText(save));
	}

	[Fact]
	public void HorseSelectionWrapsLockedHorsesCannotPlayAndThePlayedHorseIsSaved()
	{
		string save = HostRun.NewSave("tutorialEnabled\t0", "soomla.balance.pona_unlock_ID\t1");
		// Left from Horace wraps to Una, who stays locked and cannot start; two steps right then
		// land on Pona, who plays and is saved as Selected Horse 1.
		string output = HostRun.Run(save, "wait 8", "tap", "wait 5",
			"press GameController HorseSelectLeft", "state",
			"press GameController PlayButtonPressed", "state",
			"press GameController HorseSelectRight", "press GameController HorseSelectRight", "state",
			"press GameController PlayButtonPressed", "state");
		Assert.Contains("horse Una (locked),", output);
		Assert.DoesNotContain("state: Playing, coins 0, score 0, distance 0.0, x 0.0, area beach, difficulty 0, horse Una", output);
		Assert.Contains("state: Playing, coins 0, score 0, distance 0.0, x 0.0, area beach, difficulty 0, horse Pona,", output);
		Assert.Contains("Selected Horse\t1", File.ReadAllText(save));
	}

	[Fact]
	public void CoinsHorsesItemsSelectionAndOptionsSurviveARestart()
	{
		string save = HostRun.NewSave("tutorialEnabled\t0", "soomla.balance.coin_currency_ID\t20000");
		// 20000 less Pona at 10000 and a magnet at 5000 leaves 5000; the CoinCheat press adds
		// nothing outside developer mode, so the restart must show exactly 5000.
		HostRun.Run(save, "wait 8", "tap", "wait 5", "press GameController ShopPressed", "wait 3",
			"press pona_unlock_ID Clicked", "wait 1", "press ItemsTab OnItemButtonPressed", "press magnetItem Clicked", "wait 1",
			"press GameController ShopBackPressed", "wait 3", "press GameController HorseSelectRight", "press GameController PlayButtonPressed",
			"wait 1", "press GameController OptionsPressed", "wait 1", "press CoinCheat Clicked");
		string output = HostRun.Run(save, "wait 8", "tap", "wait 5", "state");
		Assert.Contains("state: CharacterSelect, coins 5000, score 0, distance 0.0, x 0.0, area beach, difficulty 0, horse Pona, accessory 0, Default, power-up Max, rocketBoostItem 0, jockeyItem 0, coinMultiplierItem 0, magnetItem 1,", output);
	}

	[Fact]
	public void CoinsEarnedAfterClearingTheSaveSurviveARestart()
	{
		string save = HostRun.NewSave("tutorialEnabled\t0", "soomla.balance.coin_currency_ID\t20000");
		string output = HostRun.Run(save, "wait 8", "tap", "wait 5", "press GameController OptionsPressed", "wait 2",
			"press ClearSaveConfirm Clicked", "press YesButton ClearSaveConfirmed", "wait 3",
			"press GameController PlayButtonPressed", "wait 1", "hold", "wait 40", "release", "wait 14", "state");
		// The coins of the finished run must show again after the restart; an empty match means
		// none were earned.
		string coins = Regex.Match(output, "state: GameOver, coins ([1-9][0-9]*),").Groups[1].Value;
		Assert.NotEqual("", coins);
		Assert.Contains("state: CharacterSelect, coins " + coins + ",", HostRun.Run(save, "wait 8", "tap", "wait 5", "state"));
	}

	[Fact]
	public void DeveloperModeShowsTheDeveloperRowsAndTheCoinCheatPays()
	{
		string save = HostRun.NewSave("tutorialEnabled\t0");
		// Closing the quote and opening a new one adds developer as a further argument after the
		// save path.
		string output = HostRun.Run(save + "\" \"developer", "wait 8", "tap", "wait 5", "press GameController OptionsPressed", "wait 3",
			"press CoinCheat Clicked", "press invincibility Clicked", "press startStage Clicked", "press GameController ShopBackPressed", "wait 3", "state");
		// CoinCheat pays 10000 from zero; the invincibility and startStage rows are saved as on,
		// and BestDifficulty 7 is saved with them.
		Assert.Contains("state: CharacterSelect, coins 10000,", output);
		string saved = File.ReadAllText(save);
		Assert.Contains("invincibility\t1", saved);
		Assert.Contains("startStage\t1", saved);
		Assert.Contains("BestDifficulty\t7", saved);
	}
}
