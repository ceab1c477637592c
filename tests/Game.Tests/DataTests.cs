/*
 * These tests read what the game's loaders put into the shared scene: the level component
 * definitions, and the rows of the shop, options and post-game lists. Some of the data lives in
 * private fields, which the tests read by reflection, so renaming those fields breaks the tests.
 * The fixture comes from the xUnit "Scene" collection, so one scene is shared with the other
 * classes in that collection and its tests never run at the same time as theirs.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The shipped data files, as the game's own parsers read them into the scene.
/// </summary>
[Collection("Scene")]
public class DataTests
{
	private readonly SceneFixture m_Scene;

	public DataTests(SceneFixture scene)
	{
		m_Scene = scene;
	}

	[Fact]
	public void LevelComponentsCoverTheQueuesAndEveryObjectPathLoads()
	{
		// If the private field is renamed, field is null and the GetValue call below throws.
		FieldInfo field = typeof(LevelComponentManager).GetField("m_LevelComponentDefs", BindingFlags.Instance | BindingFlags.NonPublic);
		List<LevelComponentDef> defs = (List<LevelComponentDef>)field.GetValue(m_Scene.Controller.m_LevelComponentManager);
		HashSet<string> found = new HashSet<string>();
		foreach (LevelComponentDef def in defs)
		{
			// Keys combine component type and difficulty, for example "EndGame@7".
			found.Add(def.m_ComponentType + "@" + def.m_Difficulty);
			foreach (LevelObjectDef levelObject in def.m_LevelObjects)
			{
				// A coin entry must carry its coin string; any other entry must name a prefab that
				// Resources.Load returns as a GameObject.
				Assert.True(levelObject.m_IsCoins ? levelObject.m_CoinString != null : Resources.Load(levelObject.m_PrefabPool.m_PrefabName) is GameObject);
			}
		}
		// xUnit's Subset takes the superset first, so this passes when all five required keys are
		// among those found, whatever else there is.
		Assert.Subset(found, new HashSet<string> { "Obstacle@0", "Island@0", "Transition@0", "EndGamePrepare@7", "EndGame@7" });
	}

	[Fact]
	public void ShopOptionsAndPostGameListsHaveTheirRows()
	{
		// Visiting Shop and then Options builds both lists, so the rows of both can be collected
		// in one pass.
		m_Scene.Controller.SetGameState(GameController.GameState.Shop);
		m_Scene.Controller.SetGameState(GameController.GameState.Options);
		m_Scene.Frames(2);
		FieldInfo id = typeof(ShopObject).GetField("m_SaveGameID", BindingFlags.Instance | BindingFlags.NonPublic);
		HashSet<string> rows = new HashSet<string>();
		foreach (ShopObject row in Scene.Components<ShopObject>())
		{
			// Each row is identified by its private m_SaveGameID, read by reflection.
			rows.Add((string)id.GetValue(row));
		}
		foreach (string item in new string[] { "pona_unlock_ID", "una_unlock_ID", "magnetItem", "extraLifeItem", "crown", "crazyhorse_coinpack_standard", "tutorialEnabled", "sfxVolume", "ReplayTutorial", "ClearSaveConfirm" })
		{
			Assert.Contains(item, rows);
		}
		Assert.Contains("CoinCheat", rows);
		// Exactly five post-game stat components must exist in the whole scene.
		Assert.Equal(5, Scene.Components<PostGameStat>().Count);
	}
}
