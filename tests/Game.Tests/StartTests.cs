using Xunit;

public class StartTests
{
	[Fact]
	public void StartGoesThroughTheLegalScreensAndIntroToCharacterSelect()
	{
		string output = HostRun.Run(HostRun.NewSave("tutorialEnabled\t0"), "wait 8", "tap", "wait 5", "state");
		Assert.Contains("state: LegalScreen2\nstate: Intro\n", output);
		Assert.Contains("state: CharacterSelect, coins 0", output);
		Assert.Contains("exceptions: 0", output);
	}
}
