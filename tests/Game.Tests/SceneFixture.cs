using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The game's scene, built once by the start's own GameScene in this test process (the game's
/// singletons allow one scene a process), in developer mode, with its save in a temporary file.
/// </summary>
public class SceneFixture
{
	public readonly GameController Controller;

	/// <summary>
	/// Objects a test placed; the next run starts without them.
	/// </summary>
	public readonly System.Collections.Generic.List<GameObject> Placed = new System.Collections.Generic.List<GameObject>();

	public SceneFixture()
	{
		PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid() + ".txt");
		Controller = GameScene.Build();
		// In developer mode, as the start's "developer" argument sets it, so the lists hold their
		// developer rows.
		Controller.m_DeveloperMode = true;
		Frames(10);
	}

	/// <summary>
	/// The shown list row whose save-game id is given.
	/// </summary>
	public ShopObject Row(string saveGameId)
	{
		System.Reflection.FieldInfo id = typeof(ShopObject).GetField("m_SaveGameID", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
		foreach (ShopObject row in Scene.Components<ShopObject>())
		{
			if (row.gameObject.activeInHierarchy && (string)id.GetValue(row) == saveGameId)
			{
				return row;
			}
		}
		return null;
	}

	private int m_Exceptions;

	/// <summary>
	/// The game threw nothing since the run started.
	/// </summary>
	public void AssertNoExceptions()
	{
		Assert.Equal(m_Exceptions, Debug.sm_ExceptionCount);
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
		Input.SetMouse(false, Vector3.zero);
		foreach (GameObject go in Placed)
		{
			UnityEngine.Object.Destroy(go);
		}
		Placed.Clear();
		Controller.SetGameState(GameController.GameState.CharacterSelect);
		Seconds(1f);
		Controller.SendMessage("PlayButtonPressed");
		Seconds(0.5f);
		m_Exceptions = Debug.sm_ExceptionCount;
		Assert.Equal(GameController.GameState.Playing, GameController.CurrentGameState);
		return Controller.PlayerHorse;
	}
}

[CollectionDefinition("Scene")]
public class SceneCollection : ICollectionFixture<SceneFixture>
{
}
