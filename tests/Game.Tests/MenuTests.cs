/*
 * These tests drive the menus by sending button message names to the controller or to option rows,
 * then check the game state, the time scale, PlayerPrefs and the shown text. They share one scene
 * with the other "Scene" collection classes, so some tests put back the prefs or state they
 * changed.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// Accessories, pause and the options list, through the scene the start builds.
/// </summary>
[Collection("Scene")]
public class MenuTests
{
	private readonly SceneFixture m_Scene;

	public MenuTests(SceneFixture scene)
	{
		m_Scene = scene;
	}

	[Fact]
	public void AccessoryArrowsStepThroughOwnedAccessoriesShowAndSaveThem()
	{
		// Gives one fez, so there is an owned accessory for the arrow to step to.
		Soomla.Store.StoreInfo.GetItemByItemId("fez").Give(1);
		m_Scene.Controller.SetGameState(GameController.GameState.CharacterSelect);
		m_Scene.Frames(2);
		m_Scene.Controller.SendMessage("AccessorySelectRight");
		// The fez sits at accessory index 5. With no owned accessory after it, the next right step
		// wraps to 0.
		Assert.Equal(5, m_Scene.Controller.PlayerHorse.SelectedAccessoriesIndex);
		Assert.Equal("fez", m_Scene.Controller.m_AccessorySprite.CurrentSprite.name);
		// The choice is saved under the selected horse's name followed by "Accessories".
		Assert.Equal(5, PlayerPrefs.GetInt(m_Scene.Controller.SelectedHorse + "Accessories"));
		m_Scene.Controller.SendMessage("AccessorySelectRight");
		Assert.Equal(0, m_Scene.Controller.PlayerHorse.SelectedAccessoriesIndex);
	}

	[Fact]
	public void PauseFreezesTimeAndResumesAndWaitsForTheChestSequence()
	{
		m_Scene.StartRun();
		m_Scene.Seconds(1f);
		m_Scene.Controller.SendMessage("PauseButtonPressed");
		Assert.True(GameController.IsPaused);
		Assert.Equal(0f, Time.timeScale);
		Assert.True(m_Scene.Controller.m_PauseMenu.gameObject.activeSelf);
		m_Scene.Controller.SendMessage("PauseButtonPressed");
		Assert.False(GameController.IsPaused);
		Assert.Equal(1f, Time.timeScale);

		ChestScript chest = ((GameObject)Object.Instantiate(Resources.Load("Prefabs/Level/Chest"))).GetComponent<ChestScript>();
		// A pause press while the chest sequence runs does not pause at once.
		m_Scene.Controller.TriggerChestOpenSequence(chest);
		m_Scene.Controller.SendMessage("PauseButtonPressed");
		Assert.False(GameController.IsPaused);
		m_Scene.Seconds(3f);
		Assert.Equal(GameController.ChestOpenSequenceState.Inactive, GameController.ChestOpenState);
		// Once the sequence is over, the pause held back is applied, so the game is now paused.
		// The press below unpauses it for the tests that follow.
		Assert.True(GameController.IsPaused);
		m_Scene.Controller.SendMessage("PauseButtonPressed");
	}

	[Fact]
	public void PausingDuringAHitPauseStopsTimeUntilResumed()
	{
		m_Scene.StartRun();
		m_Scene.Controller.TriggerHitPause(false);
		m_Scene.Frames(1);
		Assert.True(m_Scene.Controller.IsHitPaused);
		m_Scene.Controller.SendMessage("PauseButtonPressed");
		// Pausing during a hit pause must keep time at 0 even after the hit pause would have run
		// out.
		m_Scene.Frames(3);
		Assert.Equal(0f, Time.timeScale);
		m_Scene.Controller.SendMessage("PauseButtonPressed");
		// After resuming, half a second is enough for the hit pause to end and for time to return
		// to normal speed.
		m_Scene.Seconds(0.5f);
		Assert.False(m_Scene.Controller.IsHitPaused);
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void OptionRowsToggleStepSaveAndShowTheirValues()
	{
		m_Scene.Controller.SetGameState(GameController.GameState.CharacterSelect);
		m_Scene.Controller.SetGameState(GameController.GameState.Options);
		m_Scene.Frames(2);
		int popup = PlayerPrefs.GetInt("popupTextEnabled");
		m_Scene.Row("popupTextEnabled").SendMessage("Clicked");
		Assert.Equal(1 - popup, PlayerPrefs.GetInt("popupTextEnabled"));
		// The expected text for the new value is "On" when the option was off before, and "Off\t",
		// as written, when it was on.
		Assert.Equal(popup == 1 ? "Off\t" : "On", m_Scene.Row("popupTextEnabled").m_ObjectCost.text);
		int volume = PlayerPrefs.GetInt("sfxVolume", 100);
		m_Scene.Row("sfxVolume").SendMessage("Clicked");
		// Each click lowers the volume by 10, and a value below 0 wraps to 100. For example, 100
		// gives 90, and 0 gives 100 because -10 is below 0.
		int stepped = volume - 10 < 0 ? 100 : volume - 10;
		Assert.Equal(stepped, PlayerPrefs.GetInt("sfxVolume"));
		Assert.Equal(stepped + "%", m_Scene.Row("sfxVolume").m_ObjectCost.text);
		// The manager holds the volume as a fraction, so 90 gives 0.9.
		Assert.Equal(stepped / 100f, SFXManager.SharedManager.SFXVolume, 3);
	}

	[Fact]
	public void ClearSaveAsksFirstCancelKeepsTheSaveAndYesWipesIt()
	{
		m_Scene.Controller.SetGameState(GameController.GameState.CharacterSelect);
		m_Scene.Controller.SetGameState(GameController.GameState.Options);
		m_Scene.Frames(2);
		PlayerPrefs.SetInt("lowQualityGFX", 1);
		m_Scene.Row("ClearSaveConfirm").SendMessage("Clicked");
		Assert.True(GameController.IsDisplayingMessageBox);
		// Press returns whether the button was pressed. The No button closes the box and leaves
		// the save as it was.
		Assert.True(m_Scene.Controller.m_MessageBox.m_NoButton.Press());
		Assert.False(GameController.IsDisplayingMessageBox);
		Assert.Equal(1, PlayerPrefs.GetInt("lowQualityGFX"));
		m_Scene.Row("ClearSaveConfirm").SendMessage("Clicked");
		Assert.True(m_Scene.Controller.m_MessageBox.m_YesButton.Press());
		// Yes wipes every saved pref, so the key set just before is gone.
		Assert.False(PlayerPrefs.HasKey("lowQualityGFX"));
		m_Scene.Seconds(3f);
		Assert.Equal(GameController.GameState.CharacterSelect, GameController.CurrentGameState);
	}

	[Fact]
	public void ReplayTutorialRowStartsTheTutorial()
	{
		m_Scene.Controller.SetGameState(GameController.GameState.CharacterSelect);
		m_Scene.Controller.SetGameState(GameController.GameState.Options);
		m_Scene.Frames(2);
		m_Scene.Row("ReplayTutorial").SendMessage("Clicked");
		m_Scene.Seconds(3f);
		Assert.Equal(GameController.GameState.Tutorial, GameController.CurrentGameState);
	}

	[Fact]
	public void DebugCameraRowOfThePauseMenuKeepsTimeFrozenAndADragPans()
	{
		m_Scene.StartRun();
		m_Scene.Seconds(1f);
		m_Scene.Controller.SendMessage("PauseButtonPressed");
		// The DebugCameraEnabled row appears in the pause menu. Resuming after turning it on must
		// still leave time frozen.
		m_Scene.Row("DebugCameraEnabled").SendMessage("Clicked");
		m_Scene.Controller.SendMessage("PauseButtonPressed");
		Assert.Equal(0f, Time.timeScale);
		Transform camera = Camera.main.transform;
		// A drag of 100 pixels to the left, from x 600 to 500, must move the camera 10 units to
		// the right.
		Input.SetMouse(true, new Vector3(600f, 300f, 0f));
		m_Scene.Frames(2);
		float before = camera.position.x;
		Input.SetMouse(true, new Vector3(500f, 300f, 0f));
		m_Scene.Frames(2);
		Input.SetMouse(false, new Vector3(500f, 300f, 0f));
		Assert.Equal(before + 10f, camera.position.x, 1);
		// Turns the debug camera off and leaves the run, so later tests in the shared scene start
		// normally.
		PlayerPrefs.SetInt("DebugCameraEnabled", 0);
		m_Scene.Controller.SetGameState(GameController.GameState.CharacterSelect);
	}
}
