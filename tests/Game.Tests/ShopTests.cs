/*
 * Drives the live game scene shared through SceneFixture to check buying horses, accessories,
 * power-ups and coin packs, signing in from the podium, the leaderboard rows and achievement
 * progress. It then runs the built game on typed commands through HostRun and checks the text it
 * prints. The scene tests all share one scene, so each leaves it as the others expect: horses are
 * stepped back, a bought beard is taken back, and store and console switches are reset in finally
 * blocks. The command tests each start from a fresh save made of tab-separated key and value
 * lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Soomla.Store;
using UnityEngine;
using Xunit;

/// <summary>
/// Buying in the shop, signing in and the leaderboard list, through the scene the start builds.
/// </summary>
[Collection("Scene")]
public class ShopTests
{
	/// <summary>
	/// The one scene that every test in the "Scene" collection drives in turn; nothing in this
	/// class rebuilds it between tests.
	/// </summary>
	private readonly SceneFixture m_Scene;

	public ShopTests(SceneFixture scene)
	{
		m_Scene = scene;
	}

	/// <summary>
	/// Enters the shop with the coins and best rank given and presses a tab, e.g. "OnItemButtonPressed".
	/// </summary>
	private void OpenShop(int coins, int bestDifficulty, string tab)
	{
		// Taking the whole current balance empties the coins, so the Give that follows sets the
		// total to exactly the coins asked for.
		CurrencyStoreAssets.COIN_CURRENCY.Take(CurrencyStoreAssets.COIN_CURRENCY.GetBalance());
		CurrencyStoreAssets.COIN_CURRENCY.Give(coins);
		PlayerPrefs.SetInt("BestDifficulty", bestDifficulty);
		// Passing through CharacterSelect first means the Shop state is always entered from there,
		// even if the shop was already showing.
		m_Scene.Controller.SetGameState(GameController.GameState.CharacterSelect);
		m_Scene.Controller.SetGameState(GameController.GameState.Shop);
		// Long enough for a sound from before to end.
		m_Scene.Seconds(1.1f);
		// Calls the tab's handler by name, as its button would; the frame after it lets the rows
		// show.
		m_Scene.Controller.m_Shop.SendMessage(tab);
		m_Scene.Frames(1);
	}

	/// <summary>
	/// True only while some AudioSource is playing the menu error clip; a sound that has already
	/// ended does not count, which is why OpenShop waits over a second first.
	/// </summary>
	private bool ErrorSoundPlays()
	{
		foreach (AudioSource source in Scene.Components<AudioSource>())
		{
			if (source.clip == SFXManager.SharedManager.m_MenuError.clip && source.isPlaying)
			{
				return true;
			}
		}
		return false;
	}

	[Fact]
	public void BuyingAHorseTakesItsPriceShowsItUnlockedAndItCanBePlayed()
	{
		// 15000 coins less the 5000 left afterwards puts the Pona price at 10000.
		OpenShop(15000, 0, "OnHorseButtonPressed");
		m_Scene.Row("pona_unlock_ID").SendMessage("Clicked");
		m_Scene.Frames(2);
		Assert.Equal(5000, m_Scene.Controller.CoinTotal);
		Assert.Equal("Sold!", m_Scene.Row("pona_unlock_ID").m_ObjectCost.text);
		Assert.True(m_Scene.Controller.m_UnlockScreen.IsActive);
		Assert.Equal("UNLOCKED!", m_Scene.Controller.m_UnlockScreen.m_PurchasedText.text);
		// Back in character select, one step right lands on Pona, which now starts a run.
		m_Scene.Controller.SetGameState(GameController.GameState.CharacterSelect);
		m_Scene.Controller.SendMessage("HorseSelectRight");
		m_Scene.Controller.SendMessage("PlayButtonPressed");
		Assert.Equal(GameController.GameState.Playing, GameController.CurrentGameState);
		Assert.Equal(GameController.HorseType.Pona, m_Scene.Controller.SelectedHorse);
		// Stepping left again puts the selection back where the next test expects it.
		m_Scene.Controller.SetGameState(GameController.GameState.CharacterSelect);
		m_Scene.Controller.SendMessage("HorseSelectLeft");
	}

	[Fact]
	public void AHorseBoughtWhileItsCrateShowsIsShownAfterGoingBackAndRides()
	{
		// Una starts locked, so selecting her leaves no PlayerHorse; she is bought while selected
		// and must appear once the shop closes.
		m_Scene.Controller.SetGameState(GameController.GameState.CharacterSelect);
		m_Scene.Controller.SendMessage("HorseSelectLeft");
		m_Scene.Frames(1);
		Assert.Equal(GameController.HorseType.Una, m_Scene.Controller.SelectedHorse);
		Assert.True(m_Scene.Controller.PlayerHorse == null);
		m_Scene.Controller.SendMessage("ShopPressed");
		m_Scene.Seconds(3f);
		m_Scene.Controller.m_Shop.SendMessage("OnHorseButtonPressed");
		// Coins are given after the shop opens so the Una purchase can succeed.
		CurrencyStoreAssets.COIN_CURRENCY.Give(40000);
		m_Scene.Row("una_unlock_ID").SendMessage("Clicked");
		m_Scene.Frames(2);
		m_Scene.Controller.SendMessage("ShopBackPressed");
		m_Scene.Seconds(3f);
		Assert.Equal(GameController.GameState.CharacterSelect, GameController.CurrentGameState);
		Assert.True(m_Scene.Controller.PlayerHorse != null);
		m_Scene.Controller.SendMessage("PlayButtonPressed");
		m_Scene.Seconds(0.5f);
		// Holding the middle of the screen for two seconds must carry the newly bought horse past
		// x = 10.
		Input.SetMouse(true, new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f));
		m_Scene.Seconds(2f);
		Input.SetMouse(false, Vector3.zero);
		Assert.True(m_Scene.Controller.PlayerHorse.transform.position.x > 10f);
		// Stepping right from Una restores the selection the other tests start from.
		m_Scene.Controller.SetGameState(GameController.GameState.CharacterSelect);
		m_Scene.Controller.SendMessage("HorseSelectRight");
	}

	[Fact]
	public void WithoutEnoughCoinsNothingIsBoughtAndTheErrorSoundPlays()
	{
		// 100 coins is below the Clint price, so the click must fail, leave the balance at 100 and
		// keep the item at zero.
		OpenShop(100, 0, "OnHorseButtonPressed");
		m_Scene.Row("clint_unlock_ID").SendMessage("Clicked");
		m_Scene.Frames(2);
		Assert.True(ErrorSoundPlays());
		Assert.Equal(100, m_Scene.Controller.CoinTotal);
		Assert.Equal(0, StoreInfo.GetItemByItemId("clint_unlock_ID").GetBalance());
	}

	[Fact]
	public void AccessoriesNeedTheirRankAndPowerUpsStopAtThree()
	{
		// BestDifficulty 2 is below the beard's 'Rank 3', so the row shows the lock text and a
		// click buys nothing.
		OpenShop(50000, 2, "OnAccessoriesButtonPressed");
		ShopObject beard = m_Scene.Row("beard");
		Assert.Equal("Locked!", beard.m_ObjectName.text);
		Assert.Equal("Achieve a ranking of 'Rank 3' or better to unlock!", beard.m_ObjectDescription.text);
		Assert.Equal("Achieve a ranking of 'Rank 7' to unlock!", m_Scene.Row("crown").m_ObjectDescription.text);
		beard.SendMessage("Clicked");
		m_Scene.Frames(2);
		Assert.Equal(0, StoreInfo.GetItemByItemId("beard").GetBalance());

		// At BestDifficulty 3 the beard shows its own name and can be bought; 50000 less the 42000
		// left puts its price at 8000.
		OpenShop(50000, 3, "OnAccessoriesButtonPressed");
		Assert.Equal("beard", m_Scene.Row("beard").m_ObjectName.text);
		m_Scene.Row("beard").SendMessage("Clicked");
		m_Scene.Frames(2);
		Assert.Equal(1, StoreInfo.GetItemByItemId("beard").GetBalance());
		// Taken back so that the accessories other tests step through stay as they were.
		StoreInfo.GetItemByItemId("beard").Take(1);
		Assert.Equal(42000, m_Scene.Controller.CoinTotal);

		m_Scene.Controller.m_Shop.SendMessage("OnItemButtonPressed");
		m_Scene.Frames(1);
		int owned = StoreInfo.GetItemByItemId("coinMultiplierItem").GetBalance();
		// Runs 4 - owned clicks, one more than reaching the cap of three needs, so the last click
		// must fail with the error sound. With none owned: four clicks, three bought at 10000
		// each, leaving 42000 - 30000 = 12000.
		for (int i = owned; i < 4; ++i)
		{
			m_Scene.Row("coinMultiplierItem").SendMessage("Clicked");
		}
		m_Scene.Frames(2);
		Assert.Equal(3, StoreInfo.GetItemByItemId("coinMultiplierItem").GetBalance());
		Assert.Equal("3", m_Scene.Row("coinMultiplierItem").m_ItemCount.text);
		Assert.Equal(42000 - (3 - owned) * 10000, m_Scene.Controller.CoinTotal);
		Assert.True(ErrorSoundPlays());
	}

	[Fact]
	public void CoinPackAddsItsCoinsOnlyWhenTheMarketPays()
	{
		// Starting from zero coins, the 50000 credited can only come from the pack.
		OpenShop(0, 0, "OnItemButtonPressed");
		// The market answers as paid only inside try; finally turns it back off so later purchases
		// stay unpaid even if the click throws.
		SoomlaStore.SetMarketPaysForTest(true);
		try
		{
			m_Scene.Row("crazyhorse_coinpack_standard").SendMessage("Clicked");
			m_Scene.Frames(2);
		}
		finally
		{
			SoomlaStore.SetMarketPaysForTest(false);
		}
		Assert.Equal(50000, m_Scene.Controller.CoinTotal);
		Assert.Equal("Sold!", m_Scene.Row("crazyhorse_coinpack_standard").m_ObjectCost.text);
		Assert.Equal("PURCHASED!", m_Scene.Controller.m_UnlockScreen.m_PurchasedText.text);
	}

	[Fact]
	public void PodiumSignsInWhenSignedOutThenShowsTheLeaderboardAndFreesTheButtons()
	{
		m_Scene.Controller.SetGameState(GameController.GameState.CharacterSelect);
		// Signing out first makes the podium go through sign-in before it shows the board.
		Social.SignOutForTest();
		StringWriter log = new StringWriter();
		TextWriter console = Console.Out;
		// The Social calls write what they show to the console, so output is captured here;
		// finally puts the original writer back even when the press throws.
		Console.SetOut(log);
		try
		{
			m_Scene.Controller.SendMessage("PodiumPressed");
		}
		finally
		{
			Console.SetOut(console);
		}
		Assert.True(Social.localUser.authenticated);
		// No button may stay blocked once sign-in and the board are done.
		Assert.False(tk2dButton.sm_AllButtonsInvalid);
		// The sign-in lists the loaded achievements first, then the leaderboard shows, not the
		// achievements.
		Assert.Contains("Social: leaderboard", log.ToString());
		Assert.DoesNotContain("Social: achievements", log.ToString());
	}

	[Fact]
	public void LeaderboardListShowsItsEntriesWithOrdinalsAndDropsThemWhenHidden()
	{
		m_Scene.Controller.SetGameState(GameController.GameState.CharacterSelect);
		m_Scene.Controller.SetGameState(GameController.GameState.Trophies);
		m_Scene.Frames(1);
		List<ShopObject> rows = new List<ShopObject>(m_Scene.Controller.m_TrophiesScreen.GetComponentsInChildren<ShopObject>());
		// The list holds 100 entries, the first being Player 1 with 100000.
		Assert.Equal(100, rows.Count);
		Assert.Equal("1st Player 1 100000", rows[0].m_PositionOrdinal.text + " " + rows[0].m_ObjectName.text + " " + rows[0].m_ObjectCost.text);
		// Ordinals take English suffixes: 3rd, the teens take th as in 12th, and 22nd takes nd.
		Assert.Equal("3rd", rows[2].m_PositionOrdinal.text);
		Assert.Equal("12th", rows[11].m_PositionOrdinal.text);
		Assert.Equal("22nd", rows[21].m_PositionOrdinal.text);
		// Hiding the screen is what drops the rows.
		m_Scene.Controller.m_TrophiesScreen.gameObject.SetActive(false);
		m_Scene.Frames(1);
		// Passing true includes inactive children, so an empty result means the rows were
		// destroyed, not just hidden.
		Assert.Empty(m_Scene.Controller.m_TrophiesScreen.GetComponentsInChildren<ShopObject>(true));
		// The dropped rows no longer hear purchases.
		Assert.DoesNotContain(StoreEvents.OnItemPurchased.GetInvocationList(), handler => handler.Target is ShopObject && !(ShopObject)handler.Target);
	}

	/// <summary>
	/// Returns the percentCompleted of the achievement with that id, or 0.0 when it is not listed;
	/// the value is only seen if LoadAchievements runs its callback before it returns.
	/// </summary>
	private static double Progress(string achievement)
	{
		double progress = 0.0;
		Social.LoadAchievements(all =>
		{
			foreach (UnityEngine.SocialPlatforms.IAchievement a in all)
			{
				if (a.id == achievement)
				{
					progress = a.percentCompleted;
				}
			}
		});
		return progress;
	}

	[Fact]
	public void AchievementIncrementsBeforeTheNextLoadAddUp()
	{
		string id = GameCenterInit.GetAchievementString(GameCenterInit.AchievementType.CrabJuggler);
		GameCenterInit.IncrementAchievementScore(GameCenterInit.AchievementType.CrabJuggler, 10f);
		// Signing in loads the achievements the game then adds to.
		GameCenterInit.BeginAuthentication();
		// Progress is read after sign-in, so the two later increments of 10 must raise it by
		// exactly 20, to three decimal places.
		double before = Progress(id);
		GameCenterInit.IncrementAchievementScore(GameCenterInit.AchievementType.CrabJuggler, 10f);
		GameCenterInit.IncrementAchievementScore(GameCenterInit.AchievementType.CrabJuggler, 10f);
		Assert.Equal(before + 20.0, Progress(id), 3);
	}
}

/// <summary>
/// The shop, the store and the leaderboard, played from the start on typed commands.
/// </summary>
public class ShopStartTests
{
	[Fact]
	public void ShopListsEachTabWithPricesOwnedGoodsAndTheBalanceAndBackReturns()
	{
		// Save lines are tab-separated key and value: 12000 coins, Pona owned and two magnets.
		string save = HostRun.NewSave("tutorialEnabled\t0", "GamesPlayed\t1", "soomla.balance.coin_currency_ID\t12000", "soomla.balance.pona_unlock_ID\t1", "soomla.balance.magnetItem\t2");
		List<string> commands = new List<string>(HostRun.ToCharacterSelect);
		commands.AddRange(new string[] { "press GameController ShopPressed", "wait 3", "rows", "press ItemsTab OnItemButtonPressed", "rows",
			"press GameController ShopBackPressed", "wait 3", "state" });
		string output = HostRun.Run(save, commands.ToArray());
		// Each row prints name, cost, count and an empty last field; an owned horse shows Sold! in
		// place of its price.
		Assert.Contains("state: Shop\n> rows\nshop coins: 12000\nrow  Pona | Sold! |  | \nrow  Clint | 20000 |  | \n", output);
		Assert.Contains("> rows\nshop coins: 12000\nrow  Rocket | 7500 | 0 | \n", output);
		// The magnet count of 2 comes straight from the save.
		Assert.Contains("row  Magnet | 5000 | 2 | \n", output);
		// The coin pack is priced in money, 1.99, and is the last row listed before going back.
		Assert.Contains("row  50000 Coins | 1.99 |  | \n> press GameController ShopBackPressed", output);
		// Leaving the shop keeps the 12000 coins unchanged.
		Assert.Contains("state: CharacterSelect, coins 12000,", output);
	}

	[Fact]
	public void CoinPackRowAndCoinPileBoughtAreNotPaid()
	{
		string save = HostRun.NewSave("tutorialEnabled\t0", "soomla.balance.coin_currency_ID\t300");
		List<string> commands = new List<string>(HostRun.ToCharacterSelect);
		commands.AddRange(new string[] { "press GameController ShopPressed", "wait 3", "press ItemsTab OnItemButtonPressed",
			"press crazyhorse_coinpack_standard Clicked", "press GameController CoinPileBought", "wait 1", "state" });
		string output = HostRun.Run(save, commands.ToArray());
		// The pack row and the CoinPileBought handler each try the same market item; neither is
		// paid, so the line shows exactly twice and the coins stay at 300.
		Assert.Equal(2, Regex.Matches(output, "market purchase of coins_50000_ID not paid").Count);
		Assert.Contains("state: Shop, coins 300, score 0, distance 0.0, x 0.0, area beach, difficulty 0, horse Horace, accessory 0, Default, power-up Max, rocketBoostItem", output);
	}

	[Fact]
	public void ARunReportsItsScoreAndAchievementsWhichThePodiumAndTrophiesShow()
	{
		List<string> commands = new List<string>(HostRun.ToCharacterSelect);
		commands.AddRange(new string[] { "press GameController PlayButtonPressed", "wait 1", "hold", "wait 3", "release", "wait 0.5", "tap", "wait 2",
			"hold", "wait 40", "release", "wait 14", "press GameController PodiumPressed", "press GameController TrophiesPressed" });
		string output = HostRun.Run(HostRun.NewSave("tutorialEnabled\t0"), commands.ToArray());
		// The score must be nonzero, and the podium must list that same score on the board.
		Match score = Regex.Match(output, "Social: score ([1-9][0-9]*) on YOUR_LEADERBOARD_ID\n");
		Assert.True(score.Success, output);
		Assert.Contains("Social: leaderboard\n  YOUR_LEADERBOARD_ID: " + score.Groups[1].Value + "\n", output);
		Match achievement = Regex.Match(output, "Social: achievement (\\S+) at ([0-9.]+)%\n");
		Assert.True(achievement.Success, output);
		// Trophies must list the reported achievement at the same percentage that was reported.
		Assert.Contains("Social: achievements\n  " + achievement.Groups[1].Value + ": " + achievement.Groups[2].Value + "%\n", output);
	}
}
