/*
 * Each test starts a run on the shared scene fixture and places prefabs or coin strings at offsets
 * from the horse. It then steps the scene by frames or seconds and asserts on the horse, the
 * controller and the scene's components. Input is a simulated mouse held or released at the screen
 * centre. Most tests that change PlayerPrefs, the physics step or the sound volume put them back,
 * because the other classes of the "Scene" collection use the same scene.
 */
using System.Collections.Generic;
using System.Reflection;
using Soomla.Store;
using UnityEngine;
using Xunit;

/// <summary>
/// A run, from the play button on: riding, coins, chests, power-ups and what the level holds,
/// through the scene the start builds. Level objects are placed ahead of the horse as the level
/// components place them.
/// </summary>
[Collection("Scene")]
public class RunTests
{
	/// <summary>
	/// This scene is shared by every class in the "Scene" collection, so a run from an earlier test
	/// may still be in it when StartRun is called.
	/// </summary>
	private readonly SceneFixture m_Scene;

	public RunTests(SceneFixture scene)
	{
		m_Scene = scene;
	}

	private void Hold(bool down)
	{
		// Pressing at the screen centre stands in for a touch anywhere on screen.
		Input.SetMouse(down, new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f));
	}

	/// <summary>
	/// A prefab the level data names, placed this far ahead of the horse.
	/// </summary>
	private GameObject Ahead(string prefab, float dx, float dy)
	{
		GameObject go = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Level/" + prefab));
		go.transform.position = m_Scene.Controller.PlayerHorse.transform.position + new Vector3(dx, dy, 0f);
		// Switching the object off and on again runs its enable-time setup with the new position,
		// just as a reused level object would.
		go.SetActive(false);
		go.SetActive(true);
		// The object is recorded in the fixture's Placed list; a later test takes the last entry
		// of that list to reach the coins it placed.
		m_Scene.Placed.Add(go);
		return go;
	}

	/// <summary>
	/// A coin string placed ahead of the horse, as a level component's Coins element spawns it.
	/// </summary>
	private void CoinsAhead(float dx, float dy)
	{
		// Spawns with no parent and at the origin, then is moved to its place before being
		// switched on.
		Transform coins = CoinManager.Instance.SpawnCoins(null, Vector3.zero, "i");
		coins.position = m_Scene.Controller.PlayerHorse.transform.position + new Vector3(dx, dy, 0f);
		coins.gameObject.SetActive(true);
		m_Scene.Placed.Add(coins.gameObject);
	}

	[Fact]
	public void PlayStartsARunWithAnEmptyScoreAndLoadsTheLevelAhead()
	{
		Horse horse = m_Scene.StartRun();
		Assert.Equal("x 0", m_Scene.Controller.m_ScoreText.text);
		Assert.True(horse.m_IsEngineOn);
		m_Scene.Seconds(2f);
		Transform chunk = null;
		// Takes the last active child of the level manager that has children, skipping the "Unused
		// Objects" holder. That chunk must lie ahead of the horse.
		foreach (Transform child in m_Scene.Controller.m_LevelComponentManager.transform)
		{
			if (child.gameObject.activeSelf && child.childCount > 0 && child.name != "Unused Objects")
			{
				chunk = child;
			}
		}
		Assert.NotNull(chunk);
		Assert.True(chunk.position.x > horse.transform.position.x);
	}

	[Fact]
	public void HoldingAcceleratesReleasingJumpsATouchInTheAirHoversAndAHighJumpIsReported()
	{
		Horse horse = m_Scene.StartRun();
		Hold(true);
		m_Scene.Seconds(3f);
		Assert.Equal(Horse.ControlState.Accelerating, horse.CurrentControlState);
		// Three seconds of holding is enough to reach the top horizontal speed, checked to one
		// decimal place.
		Assert.Equal(horse.m_MaxHorizontalVelocity, horse.CurrentVelocity.x, 1);
		int jump = horse.JumpIndex;
		Hold(false);
		m_Scene.Frames(2);
		Assert.Equal(Horse.ControlState.Jumping, horse.CurrentControlState);
		Assert.Equal(jump + 1, horse.JumpIndex);
		// After 1.4 seconds the horse is still in the air, so the next touch starts the hover,
		// reported as DoubleJumping.
		m_Scene.Seconds(1.4f);
		Hold(true);
		m_Scene.Frames(2);
		Assert.Equal(Horse.ControlState.DoubleJumping, horse.CurrentControlState);
		m_Scene.Seconds(2.5f);
		Hold(false);
		m_Scene.Seconds(4f);
		// The jump must top 17.5 and mark the HighJump achievement as completed.
		Assert.True(m_Scene.Controller.HighestJump > 17.5f);
		Assert.Contains(CompletedAchievements(), id => id == GameCenterInit.GetAchievementString(GameCenterInit.AchievementType.HighJump));
		Assert.True(horse.transform.position.x > 100f);
	}

	[Fact]
	public void TheHintFollowsTheControlState()
	{
		m_Scene.StartRun();
		tk2dTextMesh hint = m_Scene.Controller.m_Tutorial.GetComponentInChildren<tk2dTextMesh>();
		Assert.Equal("Hold to accelerate!", hint.text);
		Hold(true);
		m_Scene.Seconds(1f);
		Assert.Equal("Release to jump!", hint.text);
		Hold(false);
		m_Scene.Seconds(0.3f);
		Assert.Equal("Touch to hover!", hint.text);
	}

	[Fact]
	public void AnIncomingRocketGetsAWarningMarker()
	{
		m_Scene.StartRun();
		GameObject rocket = Ahead("Rocket", 60f, 2f);
		m_Scene.Seconds(0.5f);
		// Looks for the marker whose parent object is this rocket, placed 60 units ahead.
		WarningIcon marker = WarningManager.Instance.m_ActiveObjects.Find(icon => icon.m_ParentObject == rocket.transform);
		Assert.NotNull(marker);
		// A positive x scale shows that the marker has been shown.
		Assert.True(marker.transform.localScale.x > 0f);
		m_Scene.AssertNoExceptions();
	}

	private static List<string> CompletedAchievements()
	{
		List<string> completed = new List<string>();
		// The list is returned as the callback left it, so the results depend on the callback
		// running before LoadAchievements returns.
		Social.LoadAchievements(all =>
		{
			foreach (UnityEngine.SocialPlatforms.IAchievement a in all)
			{
				if (a.completed)
				{
					completed.Add(a.id);
				}
			}
		});
		return completed;
	}

	[Fact]
	public void CoinsAddToTheScoreAndItsTextAndTheMultiplierDoublesThem()
	{
		Horse horse = m_Scene.StartRun();
		// The coins sit 4 ahead and 1.5 up, and two seconds of holding carries the horse through
		// them.
		CoinsAhead(4f, 1.5f);
		m_Scene.Frames(1);
		Hold(true);
		m_Scene.Seconds(2f);
		Hold(false);
		Assert.True(horse.Score > 0);
		Assert.Equal("x " + horse.Score, m_Scene.Controller.m_ScoreText.text);
		int score = horse.Score;
		horse.SetCoinMultiplierActive();
		horse.AddScore(1);
		// With the multiplier on, AddScore(1) adds 2.
		Assert.Equal(score + 2, horse.Score);
	}

	[Fact]
	public void ChestSequenceSlowsTimeAppliesItsPowerUpOnceAndCountsTheChest()
	{
		Horse horse = m_Scene.StartRun();
		PlayerPrefs.SetInt("forceChestType", 4);
		int chests = m_Scene.Controller.ChestsOpened;
		int applied = 0;
		horse.OnPowerupApply += () => ++applied;
		// A chest 1 unit ahead is touched within the next three frames.
		Ahead("Chest", 1f, 0f);
		m_Scene.Frames(3);
		Assert.NotEqual(GameController.ChestOpenSequenceState.Inactive, GameController.ChestOpenState);
		m_Scene.Seconds(0.5f);
		// Half a second into the sequence, time runs slower than normal.
		Assert.True(Time.timeScale < 1f);
		m_Scene.Seconds(3f);
		PlayerPrefs.SetInt("forceChestType", 0);
		Assert.Equal(GameController.ChestOpenSequenceState.Inactive, GameController.ChestOpenState);
		Assert.Equal(chests + 1, m_Scene.Controller.ChestsOpened);
		Assert.Equal(1, applied);
		Assert.Equal(ChestScript.PowerupType.Magnet, horse.PowerUpState);
		Assert.True(m_Scene.Controller.m_LightningBolts.gameObject.activeSelf);
	}

	[Fact]
	public void PowerupButtonAppliesABoughtPowerUpTakesOneAndGreysOutAtZero()
	{
		// Enough coins are given that buying leaves exactly one jockey item, which the button
		// press then uses up.
		CurrencyStoreAssets.COIN_CURRENCY.Give(7500);
		((VirtualGood)StoreInfo.GetItemByItemId("jockeyItem")).Buy("jockeyItem");
		Horse horse = m_Scene.StartRun();
		PowerupButton button = m_Scene.Controller.m_JockeyPowerupButton;
		Assert.False(button.GetComponent<tk2dButton>().m_ButtonInvalid);
		Assert.True(button.GetComponent<tk2dButton>().Press());
		m_Scene.Frames(2);
		Assert.Equal(ChestScript.PowerupType.Jockey, horse.PowerUpState);
		Assert.True(horse.m_ForceRunning);
		Assert.Equal(0, StoreInfo.GetItemByItemId("jockeyItem").GetBalance());
		Assert.True(button.GetComponent<tk2dButton>().m_ButtonInvalid);
		// At a balance of 0 the button is marked invalid and a press returns false.
		Assert.False(button.GetComponent<tk2dButton>().Press());
	}

	[Fact]
	public void HittingAMonkeyOrABirdPausesShakesAndCountsTheHit()
	{
		Horse horse = m_Scene.StartRun();
		int hits = m_Scene.Controller.MonkeysHit;
		Ahead("Balloon Monkey", 2f, 0.5f);
		Ahead("Stationary Bird", 8f, 0.5f);
		Hold(true);
		bool paused = false;
		// Steps one frame at a time, for at most 60 frames, and stops at the first frame that
		// shows a hit pause.
		for (int i = 0; i < 60 && !paused; ++i)
		{
			m_Scene.Frames(1);
			paused = m_Scene.Controller.IsHitPaused;
		}
		Assert.True(paused);
		// The monkey 2 ahead is the first hit. The bird 8 ahead is reached during the next two
		// seconds.
		Assert.Equal(hits + 1, m_Scene.Controller.MonkeysHit);
		m_Scene.Seconds(2f);
		Hold(false);
		Assert.Equal(hits + 2, m_Scene.Controller.MonkeysHit);
	}

	[Fact]
	public void MinesAndPufferFishKillUnlessAnExtraLifeSaves()
	{
		Horse horse = m_Scene.StartRun();
		// The extra life takes the mine's kill. The puffer fish that follows then kills.
		horse.ActivateExtraLife();
		Ahead("Mine", 1.5f, 0.5f);
		Hold(true);
		m_Scene.Seconds(0.5f);
		Assert.NotEqual(Horse.ControlState.Dead, horse.CurrentControlState);
		Ahead("Puffer Fish", 1.5f, 0.5f);
		m_Scene.Seconds(0.5f);
		Hold(false);
		Assert.Equal(Horse.ControlState.Dead, horse.CurrentControlState);
	}

	[Fact]
	public void InvincibilityOptionKeepsTheHorseAlive()
	{
		PlayerPrefs.SetInt("invincibility", 1);
		Horse horse = m_Scene.StartRun();
		// The option is cleared right after the run starts, yet the horse survives, so the value
		// is read when the run starts.
		PlayerPrefs.SetInt("invincibility", 0);
		Ahead("Mine", 1.5f, 0.5f);
		Hold(true);
		m_Scene.Seconds(0.5f);
		Hold(false);
		Assert.NotEqual(Horse.ControlState.Dead, horse.CurrentControlState);
	}

	[Fact]
	public void BouncyFishLaunchesTheHorse()
	{
		Horse horse = m_Scene.StartRun();
		int jump = horse.JumpIndex;
		Ahead("Bouncy Fish", 1.5f, 0.5f);
		Hold(true);
		float rise = 0f;
		for (int i = 0; i < 60; ++i)
		{
			m_Scene.Frames(1);
			// Keeps the highest upward speed seen over the 60 frames, which must pass 10.
			rise = Mathf.Max(rise, horse.CurrentVelocity.y);
		}
		Hold(false);
		m_Scene.AssertNoExceptions();
		Assert.True(horse.JumpIndex > jump);
		Assert.True(rise > 10f);
	}

	[Fact]
	public void BalloonPopsAndDropsTheMonkeyItHeldUp()
	{
		Horse horse = m_Scene.StartRun();
		// The monkey hangs 2.5 below the horse, so the horse passes its balloon. Afterwards the
		// balloon is gone and its joint is off, so the monkey drops.
		GameObject monkey = Ahead("Balloon Monkey", 4f, -2.5f);
		Balloon balloon = monkey.GetComponentInChildren<Balloon>();
		Hold(true);
		m_Scene.Seconds(1.5f);
		Hold(false);
		m_Scene.AssertNoExceptions();
		Assert.False(balloon.gameObject.activeSelf);
		Assert.False(balloon.DistanceJoint.enabled);
	}

	[Fact]
	public void TrapDoorDropsAndStageCounterWobblesWhenTheHorsePasses()
	{
		Horse horse = m_Scene.StartRun();
		TrapDoorButton trapDoor = Ahead("Trap Door", 2f, 0.5f).GetComponent<TrapDoorButton>();
		StageCounter counter = Ahead("Stage Counter", 4f, 0.5f).GetComponent<StageCounter>();
		// The counter shows the difficulty plus one, so difficulty 0 reads "1".
		Assert.Equal((m_Scene.Controller.CurrentDifficulty + 1).ToString(), counter.m_StageMesh.text);
		float doorY = trapDoor.m_TrapDoor.transform.position.y;
		Hold(true);
		m_Scene.Seconds(1.5f);
		Hold(false);
		m_Scene.AssertNoExceptions();
		// The door stops being kinematic and falls more than 1 unit below where it started.
		Assert.False(trapDoor.m_TrapDoor.isKinematic);
		Assert.True(trapDoor.m_TrapDoor.transform.position.y < doorY - 1f);
		Assert.False(counter.collider2D.enabled);
	}

	[Fact]
	public void OneWayPlatformCarriesAHorseLandingOnItAndHorseRaisePushesUp()
	{
		Horse horse = m_Scene.StartRun();
		GameObject platform = Ahead("One Way Platform", 0f, 4f);
		// The horse is lifted 6 units, above the platform at 4, so it lands on the platform.
		horse.transform.position += new Vector3(0f, 6f, 0f);
		m_Scene.Seconds(1f);
		Assert.Equal(Horse.SurfaceState.Island, horse.CurrentSurfaceState);
		Assert.True(horse.transform.position.y > platform.transform.position.y);
		// The horse is moved back below the platform before the raise is placed ahead of it.
		horse.transform.position -= new Vector3(0f, 5f, 0f);
		m_Scene.Seconds(1f);
		Ahead("Horse Raise", 3f, 0f);
		float y = horse.transform.position.y;
		Hold(true);
		m_Scene.Seconds(0.5f);
		Hold(false);
		m_Scene.AssertNoExceptions();
		Assert.True(horse.transform.position.y > y + 1f);
	}

	[Fact]
	public void MonkeyShipComesWithItsChestOrCannonAndLeaves()
	{
		Horse horse = m_Scene.StartRun();
		MonkeyShip ship = m_Scene.Controller.m_MonkeyShip;
		// A Chest boat shows its chest and hides its cannon.
		m_Scene.Controller.SpawnMonkeyShip(3f, MonkeyShip.BoatType.Chest);
		m_Scene.Frames(2);
		Assert.True(ship.gameObject.activeSelf);
		Assert.True(ship.m_Chest.gameObject.activeSelf);
		Assert.False(ship.m_Cannon.gameObject.activeSelf);
		m_Scene.Seconds(2f);
		Assert.True(ship.transform.position.x > horse.transform.position.x);
		m_Scene.Seconds(8f);
		// After ten seconds the ship has stopped tracking the player.
		Assert.NotEqual(MonkeyShip.BoatState.TrackPlayer, ship.m_BoatState);
		m_Scene.Controller.SpawnMonkeyShip(20f, MonkeyShip.BoatType.Cannon);
		m_Scene.Seconds(10f);
		m_Scene.AssertNoExceptions();
		Assert.True(ship.m_Cannon.gameObject.activeSelf);
		// At least one cannon ball must have left the origin, which shows it has been fired.
		Assert.Contains(Scene.Components<ExplodeScript>(), ball => ball.name.StartsWith("Cannon Ball") && ball.transform.position != Vector3.zero);
	}

	[Fact]
	public void RocketPassingCloseCountsANearMissAndHittingKills()
	{
		// Popups are turned on so that the near-miss text appears. The first rocket passes 2.5
		// above the horse; the second, at 0.5, hits.
		PlayerPrefs.SetInt("popupTextEnabled", 1);
		Horse horse = m_Scene.StartRun();
		Ahead("Rocket", 30f, 2.5f);
		m_Scene.Seconds(4f);
		m_Scene.AssertNoExceptions();
		Assert.Contains(Scene.Components<PopupText>(), popup => popup.GetComponent<tk2dTextMesh>().text == "NEAR MISS!");
		Assert.NotEqual(Horse.ControlState.Dead, horse.CurrentControlState);
		Ahead("Rocket", 20f, 0.5f);
		m_Scene.Seconds(4f);
		Assert.Equal(Horse.ControlState.Dead, horse.CurrentControlState);
	}

	[Fact]
	public void DinghyMonkeysBombAndThePlanesMineKillTheHorse()
	{
		Horse horse = m_Scene.StartRun();
		Ahead("Dinghy Monkey", 4f, 2f);
		m_Scene.Seconds(2f);
		m_Scene.AssertNoExceptions();
		Assert.Equal(Horse.ControlState.Dead, horse.CurrentControlState);

		// A second StartRun begins a fresh run within the same test.
		horse = m_Scene.StartRun();
		Ahead("Monkey Plane", 3f, 4f);
		m_Scene.Seconds(2f);
		m_Scene.AssertNoExceptions();
		Assert.Equal(Horse.ControlState.Dead, horse.CurrentControlState);
	}

	[Fact]
	public void TreeAndSwingingMonkeysFallWhenHitAndCountAsHits()
	{
		Horse horse = m_Scene.StartRun();
		int hits = m_Scene.Controller.MonkeysHit;
		GameObject tree = Ahead("Tree Monkey", 2f, 0.5f);
		// The swinging monkey hangs 10 ahead and 3.5 up, where the held run reaches it within two
		// seconds.
		SwingingMonkeyBody swinger = Ahead("Swinging Monkey", 10f, 3.5f).GetComponentInChildren<SwingingMonkeyBody>();
		Hold(true);
		m_Scene.Seconds(2f);
		Hold(false);
		m_Scene.AssertNoExceptions();
		Assert.Equal(hits + 2, m_Scene.Controller.MonkeysHit);
		// The fall shows the legs hidden while it sat in the tree.
		Assert.True(tree.transform.Find("Monkey/Leg 2").gameObject.activeSelf);
		Assert.True(swinger.m_IsFalling);
		Assert.False(swinger.GetComponent<DistanceJoint2D>().enabled);
	}

	[Fact]
	public void TheTreeMonkeysBombAndTheTentaclesMineKillTheHorse()
	{
		Horse horse = m_Scene.StartRun();
		// Each MoveToNextArea raises the difficulty by one, so this is three levels up.
		for (int i = 0; i < 3; ++i)
		{
			m_Scene.Controller.MoveToNextArea();
		}
		// It holds a bomb at this difficulty more often than not.
		GameObject tree = Ahead("Tree Monkey", 4f, 2f);
		// Makes at most 20 tries; a tree whose bomb hangs on an enabled joint holds a bomb. If no
		// try gets one, the last tree is used anyway.
		for (int i = 0; i < 20 && !tree.GetComponentInChildren<ExplodeScript>().GetComponent<DistanceJoint2D>().enabled; ++i)
		{
			Object.Destroy(tree);
			tree = Ahead("Tree Monkey", 4f, 2f);
		}
		m_Scene.Seconds(2f);
		m_Scene.AssertNoExceptions();
		Assert.Equal(Horse.ControlState.Dead, horse.CurrentControlState);

		horse = m_Scene.StartRun();
		for (int i = 0; i < 3; ++i)
		{
			m_Scene.Controller.MoveToNextArea();
		}
		Ahead("Tentacle", 4f, 0.5f);
		Hold(true);
		m_Scene.Seconds(1f);
		Hold(false);
		m_Scene.AssertNoExceptions();
		Assert.Equal(Horse.ControlState.Dead, horse.CurrentControlState);
	}

	[Fact]
	public void MagnetPullsCoinsOutOfReachToTheHorse()
	{
		Horse horse = m_Scene.StartRun();
		// The coins are 6 units up, out of reach, so the score stays 0 until the magnet is
		// applied.
		CoinsAhead(2f, 6f);
		m_Scene.Seconds(1f);
		Assert.Equal(0, horse.Score);
		horse.ApplyPowerUp(ChestScript.PowerupType.Magnet);
		m_Scene.Seconds(2f);
		m_Scene.AssertNoExceptions();
		Assert.True(horse.Score > 0);
	}

	[Fact]
	public void NextAreaRaisesTheDifficultyAndChangesTheSky()
	{
		m_Scene.StartRun();
		int difficulty = m_Scene.Controller.CurrentDifficulty;
		m_Scene.Controller.MoveToNextArea();
		m_Scene.Controller.UpdateSky();
		m_Scene.Seconds(1f);
		Assert.Equal(difficulty + 1, m_Scene.Controller.CurrentDifficulty);
		// Reads the private target settings of the sky, whose name must match the new area type's
		// name.
		FieldInfo dest = typeof(GradientSky).GetField("m_DestSkySettings", BindingFlags.Instance | BindingFlags.NonPublic);
		Assert.Equal(m_Scene.Controller.CurrentAreaType.ToString(), ((GradientSky.SkySettings)dest.GetValue(m_Scene.Controller.m_Sky)).m_Name);
	}
	/// <summary>
	/// Counts the audio sources in the scene that are playing this clip at this moment.
	/// </summary>
	private static int Playing(AudioClip clip)
	{
		int playing = 0;
		foreach (AudioSource source in Scene.Components<AudioSource>())
		{
			if (source.clip == clip && source.isPlaying)
			{
				++playing;
			}
		}
		return playing;
	}

	[Fact]
	public void ABouncyFishSquashPlaysOneBounceSound()
	{
		m_Scene.StartRun();
		BouncyFish fish = Ahead("Bouncy Fish", 6f, 6f).GetComponent<BouncyFish>();
		// Long enough for a bounce sound from before to end.
		m_Scene.Seconds(1.1f);
		fish.TriggerBounce();
		m_Scene.Frames(12);
		// A single squash must leave exactly one source playing the first bounce clip.
		Assert.Equal(1, Playing(SFXManager.SharedManager.m_BounceSound.m_AudioClips[0]));
	}

	[Fact]
	public void MonkeysThatFellSitLockedAgainWhenReused()
	{
		m_Scene.StartRun();
		GameObject boat = Ahead("Dinghy Monkey", 20f, 2f);
		GameObject rocket = Ahead("Rocket", 40f, 8f);
		DinghyMonkey sailor = boat.GetComponentInChildren<DinghyMonkey>();
		RocketMonkey rider = rocket.GetComponentInChildren<RocketMonkey>();
		// Both monkeys fall, then their objects are switched off and on again as reuse would do.
		// Each must come back with a fixed angle.
		sailor.TriggerMonkeyFall();
		rider.TriggerMonkeyFall();
		m_Scene.Frames(1);
		boat.SetActive(false);
		rocket.SetActive(false);
		boat.SetActive(true);
		rocket.SetActive(true);
		m_Scene.Frames(1);
		Assert.True(sailor.rigidbody2D.fixedAngle);
		Assert.True(rider.rigidbody2D.fixedAngle);
	}

	[Fact]
	public void ABirdHittingSceneryWithoutABodyShedsFeathers()
	{
		m_Scene.StartRun();
		FlyingBird bird = Ahead("Flying Bird", 5f, 6f).GetComponent<FlyingBird>();
		// A bare GameObject with no body stands in for scenery. The collision is passed in
		// directly, and only the absence of exceptions is checked.
		GameObject rock = new GameObject("Rock");
		m_Scene.Placed.Add(rock);
		bird.HandleCollisionEvent(bird, rock, bird.transform.position);
		m_Scene.Frames(1);
		m_Scene.AssertNoExceptions();
	}

	[Fact]
	public void BirdsPlanesAndRocketsFlyAtTheirSpeedPerSecondWhateverThePhysicsStep()
	{
		m_Scene.StartRun();
		float fixedStep = Time.fixedDeltaTime;
		// A 50 Hz physics step under 60 frames a second.
		Time.fixedDeltaTime = 0.02f;
		try
		{
			FlyingBird bird = Ahead("Flying Bird", 14f, 10f).GetComponent<FlyingBird>();
			// With a fly speed of 5 and a 5% margin, the measured speed must lie between 4.75 and
			// 5.25.
			bird.m_FlySpeed = 5f;
			MonkeyPlane plane = Ahead("Monkey Plane", 14f, 16f).GetComponentInChildren<MonkeyPlane>();
			Rocket rocket = Ahead("Rocket", 14f, 22f).GetComponent<Rocket>();
			// The objects get half a second to settle. Their motion over the next two seconds,
			// divided by 2, gives their leftward speed per second.
			m_Scene.Seconds(0.5f);
			float birdX = bird.transform.position.x, planeX = plane.transform.position.x, rocketX = rocket.transform.position.x;
			m_Scene.Seconds(2f);
			Assert.InRange((birdX - bird.transform.position.x) / 2f, 4.75f, 5.25f);
			Assert.InRange((planeX - plane.transform.position.x) / 2f, 0.95f * plane.m_Speed, 1.05f * plane.m_Speed);
			Assert.InRange((rocketX - rocket.transform.position.x) / 2f, 0.95f * rocket.m_Speed, 1.05f * rocket.m_Speed);
		}
		finally
		{
			// Restores the physics step even if an assert fails, since the scene is shared.
			Time.fixedDeltaTime = fixedStep;
		}
	}

	private static Pupil MakePupil(Pupil parent)
	{
		GameObject go = new GameObject("Pupil");
		// The pupil is built inactive so that its renderer and parent eye are set before its
		// enable-time setup runs.
		go.SetActive(false);
		go.transform.position = Camera.main.transform.position + new Vector3(0f, 0f, 10f);
		go.AddComponent<MeshRenderer>();
		Pupil pupil = go.AddComponent<Pupil>();
		pupil.m_ParentEye = parent;
		go.SetActive(true);
		return pupil;
	}

	[Fact]
	public void PupilsSpinEachWayAndADestroyedChildLeavesItsParentEye()
	{
		m_Scene.Controller.SetGameState(GameController.GameState.CharacterSelect);
		m_Scene.Seconds(1f);
		Pupil pupil = MakePupil(null);
		Vector3 rest = pupil.transform.localPosition;
		float[] turns = new float[2];
		Pupil.Looktype[] spins = { Pupil.Looktype.SpinClockwise, Pupil.Looktype.SpinAntiClockwise };
		for (int i = 0; i < 2; ++i)
		{
			pupil.m_LookType = spins[i];
			m_Scene.Seconds(0.6f);
			Vector3 a = pupil.transform.localPosition - rest;
			m_Scene.Frames(1);
			Vector3 b = pupil.transform.localPosition - rest;
			// This is the z of the cross product of two positions one frame apart, and its sign
			// gives the spin direction. For example, a = (1,0) and b = (0,1) give +1,
			// anticlockwise. The two spins must give opposite signs.
			turns[i] = a.x * b.y - a.y * b.x;
		}
		Assert.True(turns[0] * turns[1] < 0f);

		Pupil child = MakePupil(pupil);
		// The child pupil subscribes to its parent's OnParentEyeUpdate. When the child is
		// destroyed it unsubscribes, and as it was the only subscriber the event becomes null.
		Assert.NotNull(pupil.OnParentEyeUpdate);
		Object.Destroy(child.gameObject);
		m_Scene.Frames(1);
		Assert.Null(pupil.OnParentEyeUpdate);
		Object.Destroy(pupil.gameObject);
	}

	[Fact]
	public void AGrinningMonkeysEyesStayEvilAfterABlink()
	{
		m_Scene.StartRun();
		GameObject monkey = Ahead("Balloon Monkey", 30f, 12f);
		MonkeyEyes eyes = monkey.GetComponentInChildren<MonkeyEyes>();
		MonkeyHead.MonkeyHeadState head = MonkeyHead.MonkeyHeadState.Normal;
		// Keeps track of the head state through its change event.
		monkey.GetComponentInChildren<MonkeyHead>().OnMonkeyHeadStateChanged += state => head = state;
		// The head grins now and then by itself; a blink that starts and ends within a grin is
		// watched.
		bool blinking = false;
		// Runs for at most 1800 frames. Any frame out of a grin forgets the blink. A closed-eye
		// frame during a grin starts one, and the first open frame after it must show evil eyes.
		for (int i = 0; i < 1800; ++i)
		{
			m_Scene.Frames(1);
			if (head != MonkeyHead.MonkeyHeadState.Grinning)
			{
				blinking = false;
			}
			else if (eyes.m_EyeState == MonkeyEyes.EyeState.eyesClosed)
			{
				blinking = true;
			}
			else if (blinking)
			{
				Assert.Equal(MonkeyEyes.EyeState.eyesEvil, eyes.m_EyeState);
				return;
			}
		}
		Assert.Fail("No blink within a grin");
	}
	[Fact]
	public void AnAimedKickGoesAheadPastTheShipBehindIt()
	{
		m_Scene.StartRun();
		m_Scene.Controller.SpawnMonkeyShip(10f, MonkeyShip.BoatType.Chest);
		PhysicsObject kicked = Ahead("Stationary Bird", 40f, 12f).GetComponent<PhysicsObject>();
		Ahead("Stationary Bird", 60f, 12f);
		m_Scene.Frames(2);
		// The ship, spawned 10 units out, must be behind the bird that gets kicked.
		Assert.True(m_Scene.Controller.m_MonkeyShip.transform.position.x < kicked.transform.position.x);
		object[] kick = { Vector3.zero };
		// GetKickVector is private and writes its vector back into the argument array, so kick[0]
		// holds the result after Invoke.
		Assert.True((bool)typeof(PhysicsObject).GetMethod("GetKickVector", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(kicked, kick));
		Assert.True(((Vector3)kick[0]).x > 0f);
	}

	[Fact]
	public void TheRocketLoopRisesToTheSoundVolumeSetting()
	{
		Horse horse = m_Scene.StartRun();
		SFXManager.SharedManager.SetSFXVolume(0.5f);
		try
		{
			horse.ApplyPowerUp(ChestScript.PowerupType.Rocket);
			m_Scene.Seconds(1f);
			Assert.Equal(ChestScript.PowerupType.Rocket, horse.PowerUpState);
			// The rocket loop's volume must match the 0.5 setting, to two decimal places. The
			// finally block puts the volume back to 1.
			Assert.Equal(0.5f, SFXManager.SharedManager.m_RocketLoopSound.volume, 2);
		}
		finally
		{
			SFXManager.SharedManager.SetSFXVolume(1f);
		}
	}

	[Fact]
	public void ACoinReusedWithoutTheMagnetListensForItOnce()
	{
		Horse horse = m_Scene.StartRun();
		CoinsAhead(30f, 6f);
		// The last Placed entry is the coin string that CoinsAhead just added.
		Collectable coin = m_Scene.Placed[m_Scene.Placed.Count - 1].GetComponentInChildren<Collectable>();
		for (int i = 0; i < 3; ++i)
		{
			coin.gameObject.SetActive(false);
			coin.gameObject.SetActive(true);
		}
		// After three off-and-on cycles, this coin must appear exactly once among the handlers of
		// OnPowerupApply.
		Assert.Single(horse.OnPowerupApply.GetInvocationList(), handler => handler.Target == coin);
	}
}
