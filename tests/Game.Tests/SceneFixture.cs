using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The game's scene, built once by the start's own GameScene in this test process (the game's
/// singletons allow one scene a process), with its save in a temporary file.
/// </summary>
public class SceneFixture
{
	public readonly GameController Controller;

	public SceneFixture()
	{
		PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid() + ".txt");
		Controller = GameScene.Build();
		Frames(10);
	}

	public void Frames(int count)
	{
		for (int i = 0; i < count; ++i)
		{
			Scene.Frame(1f / 60f);
		}
	}

	public void Seconds(float seconds)
	{
		Frames(Mathf.RoundToInt(seconds * 60f));
	}

	/// <summary>
	/// Starts a fresh run with the selected horse, as the play button does from character select.
	/// </summary>
	public Horse StartRun()
	{
		Controller.SetGameState(GameController.GameState.CharacterSelect);
		Frames(2);
		Controller.SendMessage("PlayButtonPressed");
		Frames(2);
		Assert.Equal(GameController.GameState.Playing, GameController.CurrentGameState);
		return Controller.PlayerHorse;
	}
}

[CollectionDefinition("Scene")]
public class SceneCollection : ICollectionFixture<SceneFixture>
{
}
