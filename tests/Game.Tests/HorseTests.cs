/*
 * These tests drive the player horse in a run started on the shared scene: applying a power-up,
 * dying into the water, and using an extra life.
 */
using UnityEngine;
using Xunit;

[Collection("Scene")]
public class HorseTests
{
	private readonly SceneFixture m_Scene;

	public HorseTests(SceneFixture scene)
	{
		m_Scene = scene;
	}

	[Fact]
	public void PowerUpIsAppliedOnceHoweverOftenTheChestSequenceAppliesIt()
	{
		Horse horse = m_Scene.StartRun();
		int applied = 0;
		// Counts every OnPowerupApply call, so repeat applications would show up.
		horse.OnPowerupApply += () => ++applied;
		// For 30 frames, the same power-up is applied again every frame; only the first
		// application may fire the event.
		for (int i = 0; i < 30; ++i)
		{
			horse.ApplyPowerUp(ChestScript.PowerupType.Magnet);
			m_Scene.Frames(1);
		}
		Assert.Equal(1, applied);
		Assert.Equal(ChestScript.PowerupType.Magnet, horse.PowerUpState);
		m_Scene.Seconds(horse.m_MagnetDuration);
		// Max is the state the horse returns to once the magnet's duration has passed.
		Assert.Equal(ChestScript.PowerupType.Max, horse.PowerUpState);
	}

	[Fact]
	public void DeadHorseFallsIntoTheWaterAndTheGameIsOver()
	{
		Horse horse = m_Scene.StartRun();
		m_Scene.Seconds(1f);
		horse.TriggerExplodeDeath(true, 1f);
		Assert.Equal(Horse.ControlState.Dead, horse.CurrentControlState);
		// Death alone does not end the game; the state only turns to GameOver once the horse has
		// hit the water.
		Assert.Equal(GameController.GameState.Playing, GameController.CurrentGameState);
		m_Scene.Seconds(6f);
		Assert.True(horse.HasHitWater);
		Assert.Equal(GameController.GameState.GameOver, GameController.CurrentGameState);
	}

	[Fact]
	public void ExtraLifeSavesTheHorseFromOneKill()
	{
		Horse horse = m_Scene.StartRun();
		horse.ActivateExtraLife();
		horse.TriggerExplodeDeath(false, 1f);
		// The first kill only uses up the extra life; the second one kills.
		Assert.NotEqual(Horse.ControlState.Dead, horse.CurrentControlState);
		horse.TriggerExplodeDeath(false, 1f);
		Assert.Equal(Horse.ControlState.Dead, horse.CurrentControlState);
	}
}
