// The engine's part that a scene file and the editor would play: builds the objects the game's
// scripts look up, sets the few serialized values without which a script cannot run, and
// registers the prefabs the game loads by name. Art and sound stay blank.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GameScene
{
	/// <summary>
	/// Store item ids of the power-up buttons, by PowerupButton.PowerUpType.
	/// </summary>
	private static readonly string[] PowerupItemIds = { "rocketBoostItem", "jockeyItem", "coinMultiplierItem", "magnetItem", "bombbounce", "extraLifeItem" };

	/// <summary>
	/// Every sprite name the scripts and the data ask for; the first stays unused so that no real
	/// sprite has id 0.
	/// </summary>
	private static IEnumerable<string> SpriteNames()
	{
		// The fixed names come first, and the loops below append generated names after them in a
		// set order: bird parts, then the three shop names per horse, then the power-up store ids,
		// then the accessory ids.
		List<string> names = new List<string> { "blank", "none", "coconut", "coinPack", "headNormal", "headSquint", "headPuff", "headGasp",
			"eyesOpen", "eyesClosed", "eyesEvil", "mouthNormal", "mouthGrin", "mouthGasp", "mouthGrinAlt", "balloonRed", "balloonGreen",
			"balloonBlue", "GoldfishEyes", "GoldfishEyesClosed", "UniChainedFrontend", "UniChained", "powerupBalloon", "rocket",
			"powerupCarrot", "magnet" };
		// Two colours times five parts give ten names, each built as "bird" + colour + part, for
		// example "birdBlueWingFlying" or "birdBrownBody".
		foreach (string colour in new string[] { "Blue", "Brown" })
		{
			foreach (string part in new string[] { "Eyes", "WingFlying", "BodyFlying", "Wing", "Body" })
			{
				names.Add("bird" + colour + part);
			}
		}
		// The enum is stepped by one from Horace and the loop stops before Max, adding three names
		// per step; enum concatenation uses the member name, so Horace gives "shopHeadHorace",
		// "shopItemBgHorace" and "HoraceLockedCrate".
		for (GameController.HorseType horse = GameController.HorseType.Horace; horse < GameController.HorseType.Max; ++horse)
		{
			names.Add("shopHead" + horse);
			names.Add("shopItemBg" + horse);
			names.Add(horse + "LockedCrate");
		}
		// The power-up store ids double as sprite names, so every entry of PowerupItemIds also
		// gets a sprite of the same name.
		names.AddRange(PowerupItemIds);
		// Each id in the accessory category's GoodItemIds is likewise added as a sprite name.
		names.AddRange(CurrencyStoreAssets.ACCESSORY_CATEGORY.GoodItemIds);
		return names;
	}

	/// <summary>
	/// Creates a named object, parents it when a parent is given, and adds each listed component
	/// type that the object does not already carry.
	/// </summary>
	private static GameObject Make(string name, Transform parent, params Type[] components)
	{
		GameObject go = new GameObject(name);
		// A null parent leaves the object at the root. Passing false to SetParent keeps the new
		// object's local pose, so it lands at its parent's origin, and callers set localPosition
		// afterwards when they need an offset.
		if (parent != null)
		{
			go.transform.SetParent(parent, false);
		}
		foreach (Type type in components)
		{
			// The check turns a type that is listed twice, or one already on the object, into a
			// no-op instead of a second copy.
			if (go.GetComponent(type) == null)
			{
				go.AddComponent(type);
			}
		}
		return go;
	}

	private static T Make<T>(string name, Transform parent, params Type[] components) where T : Component
	{
		GameObject go = Make(name, parent, components);
		// Returns the T that the list already added, or adds one. Build passes MonkeyShip both as
		// T and in the list, and this lookup keeps the ship script to a single component.
		return go.GetComponent<T>() ?? go.AddComponent<T>();
	}

	private static T Need<T>(Component owner) where T : Component
	{
		// Ensures that the owner's object has a T and returns it, adding one only when none is
		// there; Complete and Body use it to give a script the sibling components it reads from
		// its own object.
		return owner.GetComponent<T>() ?? owner.gameObject.AddComponent<T>();
	}

	/// <summary>
	/// Makes a prefab: kept out of the scene and copied by Instantiate.
	/// </summary>
	private static GameObject Prefab(string name, params Type[] components)
	{
		// The previous flag value is saved and restored rather than cleared. A call nested inside
		// a run that already has the flag on, such as Body inside LevelPrefabs, therefore leaves
		// it on for the rest of that run.
		bool making = Scene.sm_MakingPrefabs;
		Scene.sm_MakingPrefabs = true;
		// The flag is forced on only while the root is made. Children that callers add afterwards
		// get whatever the flag is at that time, which is why ShopRowPrefab and StatRowPrefab
		// switch it on themselves.
		GameObject go = Make(name, null, components);
		Scene.sm_MakingPrefabs = making;
		return go;
	}

	private static T Prefab<T>(string name, params Type[] components) where T : Component
	{
		GameObject go = Prefab(name, components);
		return go.GetComponent<T>() ?? go.AddComponent<T>();
	}

	private static void SetLayer(GameObject go, string layer)
	{
		// NameToLayer maps a layer name from the project's layer settings to its index. The names
		// used in this class are "Horse Body", "Ground", "GroundOcean" and "Physics Object".
		go.layer = LayerMask.NameToLayer(layer);
	}

	/// <summary>
	/// Builds the scene and wakes it, as loading the game's one scene does.
	/// </summary>
	public static GameController Build()
	{
		// The sprite collection is installed as the default before anything else is created, so it
		// already exists when the prefabs and scene objects below are built.
		tk2dSpriteCollectionData.sm_Default = new tk2dSpriteCollectionData("Game Sprites", SpriteNames());
		// Prefab registration runs with the flag on and before BeginLoad. The chest that is
		// instantiated for the ship further down loads the path that LevelPrefabs registers, so
		// LevelPrefabs must stay ahead of that call.
		Scene.sm_MakingPrefabs = true;
		LevelPrefabs();
		HorsePrefabs();
		TutorialFishPrefab();
		Scene.sm_MakingPrefabs = false;

		// Objects made between here and EndLoad belong to the scene. Later prefabs made through
		// Prefab switch the flag on only for their own root.
		Scene.BeginLoad();

		GameController controller = Make<GameController>("GameController", null);
		// The inner Make builds the "Legal Screen" parent inline, and only the text under it is
		// kept on the controller; the shadow made next is a child of that text.
		controller.m_LegalText = Make<tk2dTextMesh>("Legal Text", Make("Legal Screen", null).transform);
		Make("Legal Text Shadow", controller.m_LegalText.transform, typeof(MeshRenderer));
		// Both font materials are built from a null shader, in line with the blank art.
		controller.m_BigFontMaterial = new Material((Shader)null);
		controller.m_SmallFontMaterial = new Material((Shader)null);
		// The first game's control hints, on an anchor shown while playing.
		controller.m_Tutorial = Make("Tutorial Anchor", null, typeof(UIAnchor));
		controller.m_Tutorial.GetComponent<UIAnchor>().m_ValidGameState = GameController.GameState.Playing;
		Make("Tutorial Text", controller.m_Tutorial.transform, typeof(tk2dTextMesh), typeof(TutorialText));
		// "Accessory Selector" is made only to serve as the parent; the controller keeps the
		// sprite under it.
		controller.m_AccessorySprite = Make<tk2dSprite>("Accessory Image", Make("Accessory Selector", null).transform);
		controller.m_MessageBox = Make<GameMessageBox>("Message Box", null);
		controller.m_MessageBox.m_MessageText = Make<tk2dTextMesh>("Message", controller.m_MessageBox.transform);
		controller.m_MessageBox.m_YesButton = Make<tk2dButton>("YesButton", controller.m_MessageBox.transform);
		// Yes and No both send their messages to the controller's object, not to the message box.
		controller.m_MessageBox.m_YesButton.targetObject = controller.gameObject;
		controller.m_MessageBox.m_NoButton = Make<tk2dButton>("NoButton", controller.m_MessageBox.transform);
		controller.m_MessageBox.m_NoButton.targetObject = controller.gameObject;
		controller.m_CharacterSelectCoinStashText = Make<tk2dTextMesh>("Coin Stash", Make("Coin Stash Label", null).transform);
		// The stash text starts as "0", so it holds a number before any coin count is written to
		// it.
		controller.m_CharacterSelectCoinStashText.text = "0";
		controller.m_HorseSpawnPosition = Make("Horse Spawn", null).transform;
		controller.m_HorseSpawnPosition.position = new Vector3(0f, 0.3f, 0f);
		controller.m_DeadPauseTime = 0.5f;
		controller.m_HitPauseTime = 0.1f;
		controller.m_HitPauseTimeScale = 0.1f;

		OceanScript ocean = Make<OceanScript>("Ocean", null, typeof(MeshFilter), typeof(MeshRenderer));
		// The "Ocean" tag lets other code find this object by tag.
		ocean.gameObject.tag = "Ocean";
		// The collider is a separate child so that it can have its own layer and sit offset below
		// the ocean's origin.
		GameObject oceanCollider = Make("Ocean Collider", ocean.transform, typeof(BoxCollider2D), typeof(Rigidbody2D));
		SetLayer(oceanCollider, "GroundOcean");
		// With its centre at y -1 and a height of 2, the box spans local y -2 to 0, so its top
		// edge is level with the ocean's origin; a width of 400 covers x from -200 to 200.
		oceanCollider.transform.localPosition = new Vector3(0f, -1f, 0f);
		oceanCollider.GetComponent<BoxCollider2D>().size = new Vector2(400f, 2f);
		// A kinematic body is not moved by gravity or by contacts.
		oceanCollider.GetComponent<Rigidbody2D>().isKinematic = true;
		// There are two entries. The Boat entry is reached by casting WakeType.Boat to an index,
		// so that value must be 0 or 1. The other entry keeps its default type.
		ocean.m_WakeSettings = new WakeSettings[] { new WakeSettings(), new WakeSettings() };
		ocean.m_WakeSettings[(int)WakeType.Boat].type = WakeType.Boat;
		// The loop fills whatever length the array already has. Each wave's stretch is 0.5 more
		// than the one before, so the first three get 0.5, 1.0 and 1.5, and all share an amplitude
		// of 0.1 and a speed of 1.
		for (int i = 0; i < ocean.m_BackgroundWaveDefinitions.Length; ++i)
		{
			ocean.m_BackgroundWaveDefinitions[i] = new OceanSineWaveDef();
			ocean.m_BackgroundWaveDefinitions[i].m_Amplitude = 0.1f;
			ocean.m_BackgroundWaveDefinitions[i].m_Stretch = 0.5f * (i + 1);
			ocean.m_BackgroundWaveDefinitions[i].m_WaveSpeed = 1f;
		}

		GameObject camera = Make("Main Camera", null, typeof(Camera), typeof(GameCamera));
		// Camera.main finds the camera through the MainCamera tag; the UI camera is told apart by
		// its own tag.
		camera.tag = "MainCamera";
		// The sequence is a separate scene object built by IntroSequence; the camera only holds a
		// reference to it.
		camera.GetComponent<GameCamera>().m_IntroCameraSequence = IntroSequence();
		Make("UI Camera", null, typeof(Camera)).tag = "UICamera";
		// Both fades run the FadeToWhite script and differ only in their tag; only the white one
		// is kept on the controller.
		controller.m_FadeToWhite = Make<FadeToWhite>("Fade To White", null, typeof(MeshRenderer));
		controller.m_FadeToWhite.tag = "Fade To White";
		Make("Fade To Black", null, typeof(MeshRenderer), typeof(FadeToWhite)).tag = "Fade To Black";

		Make("SFXManager", null, typeof(SFXManager));
		ParticleManager particles = Make<ParticleManager>("ParticleManager", null);
		particles.m_ParticleDefinitions = new List<ParticleManager.ParticleDefinition>();
		// Each name is both the definition's identifier and its prefab's name. "Mine Explosion"
		// and "Explosion" are the strings the explode scripts here and in LevelPrefabs set as
		// their effect, so renaming an entry means renaming those too.
		foreach (string effect in new string[] { "MonkeySmoke", "Water Bubbles", "Hit Marker", "Hit Marker Player", "Feathers", "Balloon Explosion", "Cannon Fire", "CoinCollect", "Mine Explosion", "Explosion" })
		{
			ParticleManager.ParticleDefinition definition = new ParticleManager.ParticleDefinition();
			definition.m_Identifier = effect;
			definition.m_MaxInstances = 4;
			// These prefabs are made after BeginLoad, and Prefab switches the flag on just for
			// each root.
			definition.m_Prefab = Prefab(effect, typeof(ParticleSystem));
			particles.m_ParticleDefinitions.Add(definition);
		}
		PopupTextManager popups = Make<PopupTextManager>("PopupTextManager", null);
		// Three popup texts, each a child of the manager, share the same speeds and a pause of 1.
		popups.m_TextObjects = new PopupText[3];
		for (int i = 0; i < popups.m_TextObjects.Length; ++i)
		{
			popups.m_TextObjects[i] = Make<PopupText>("Popup Text " + i, popups.transform, typeof(tk2dTextMesh));
			popups.m_TextObjects[i].m_ActivationSpeed = 4f;
			popups.m_TextObjects[i].m_PauseDuration = 1f;
			popups.m_TextObjects[i].m_DeactivateSpeed = 4f;
		}
		CoinManager coins = Make<CoinManager>("CoinManager", null);
		// The coin is a trigger on a kinematic body: it reports overlaps but is neither pushed nor
		// pulled down.
		coins.m_OriginalCoin = Prefab("Coin", typeof(Collectable), typeof(MeshRenderer), typeof(CircleCollider2D), typeof(Rigidbody2D));
		coins.m_OriginalCoin.GetComponent<Rigidbody2D>().isKinematic = true;
		coins.m_OriginalCoin.GetComponent<Collectable>().m_Value = 1;
		coins.m_OriginalCoin.GetComponent<CircleCollider2D>().isTrigger = true;

		ObjectPool pool = Make<ObjectPool>("ObjectPool", null);
		pool.m_PooledObjectTypes = new List<ObjectPool.ObjectType>();
		// Complete gives every CoinEmitter the name "Coin" and every MineEmitter "MonkeyMine", the
		// same strings as two of these pool entries.
		foreach (string type in new string[] { "MovementTrail", "Sliced Sprite", "Cannon Ball", "MonkeyMine", "Coin" })
		{
			ObjectPool.ObjectType pooled = new ObjectPool.ObjectType();
			pooled.name = type;
			// Each pooled type is capped at 4 instances.
			pooled.maxIntances = 4;
			// MovementTrail gets only a trail renderer; every other type gets a body, a circle
			// collider and a renderer.
			pooled.prefab = type == "MovementTrail" ? Prefab(type, typeof(TrailRenderer)) : Prefab(type, typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(MeshRenderer));
			if (type == "Cannon Ball" || type == "MonkeyMine")
			{
				// Fired and dropped by the monkey ship; they blow up on what they hit.
				pooled.prefab.AddComponent<ExplodeScript>().m_ExplodeEffect = "Mine Explosion";
			}
			pool.m_PooledObjectTypes.Add(pooled);
		}
		WarningManager warnings = Make<WarningManager>("WarningManager", null);
		warnings.m_BaseIconObject = Prefab("Warning Icon", typeof(MeshRenderer), typeof(WarningIcon));
		// At most four warning icons are made from the base icon.
		warnings.m_MaxWarningIcons = 4;
		Make("GameCenterInit", null, typeof(GameCenterInit));
		LevelComponentManager levels = Make<LevelComponentManager>("LevelComponentManager", null);
		controller.m_LevelComponentManager = levels;
		// Both arrays have Max + 1 slots. The loop below fills slots 0 to Max - 1 of the near
		// array only, so its last slot and every slot of the distant array stay null.
		levels.m_BGParallaxObjects = new ParallaxObject[(int)GameController.AreaType.Max + 1];
		levels.m_DistantBGParallaxObjects = new ParallaxObject[(int)GameController.AreaType.Max + 1];
		Make("ParallaxObjectManager", null, typeof(ParallaxObjectManager));
		for (int i = 0; i < (int)GameController.AreaType.Max; ++i)
		{
			// Each area's background is the area switch: once it scrolls past, the transition comes.
			ParallaxObject background = Make<ParallaxObject>("Area Background " + (GameController.AreaType)i, null);
			Make("Sprite", background.transform, typeof(MeshRenderer));
			background.m_Static = true;
			background.m_IsAreaSwitchTrigger = true;
			// Minimum sprite bounds of 200 by 20 and a press-start offset of 150 along x. The area
			// filters below are set to empty arrays rather than left null.
			background.m_MinSpriteBounds = new Vector3(200f, 20f, 0f);
			background.m_PressStartOffset = new Vector3(150f, 0f, 0f);
			background.m_SpecificAreaTypes = new GameController.AreaType[0];
			background.m_InvalidAreaTypes = new GameController.AreaType[0];
			levels.m_BGParallaxObjects[i] = background;
		}

		GradientSky sky = Make<GradientSky>("GradientSky", null);
		controller.m_Sky = sky;
		// One sky per area, named after it, in area order.
		sky.m_SkySettings = new GradientSky.SkySettings[(int)GameController.AreaType.Max];
		sky.m_SkyMappings = new GradientSky.SkyMapping[(int)GameController.AreaType.Max];
		// The loop runs over the mappings' length, which equals the settings' length, so each
		// index i fills one setting and one mapping.
		for (int i = 0; i < sky.m_SkyMappings.Length; ++i)
		{
			sky.m_SkySettings[i] = new GradientSky.SkySettings();
			sky.m_SkySettings[i].m_Name = ((GameController.AreaType)i).ToString();
			sky.m_SkyMappings[i] = new GradientSky.SkyMapping();
			sky.m_SkyMappings[i].m_AreaType = (GameController.AreaType)i;
			// skyType is set to the setting's name, which links each mapping to the setting at the
			// same index; area 0 maps to the setting named after area 0.
			sky.m_SkyMappings[i].skyType = sky.m_SkySettings[i].m_Name;
		}
		sky.m_BackgroundObject = Make("Background", sky.transform, typeof(MeshRenderer));
		sky.m_DistantBackgroundObject = Make("Distant Background", sky.transform, typeof(MeshRenderer));
		sky.m_WorldColorObject = Make("World Color", sky.transform, typeof(MeshRenderer));
		// MonkeyShip appears both as the type argument and in the list. Make adds it once and
		// Make<T> then finds it, so the ship ends up with one script.
		MonkeyShip ship = Make<MonkeyShip>("MonkeyShip", null, typeof(MonkeyShip), typeof(OceanObject), typeof(Rigidbody2D));
		// Instantiate copies the registered chest prefab, and only the copy is parented to the
		// ship. The cast expects Load to return a GameObject.
		GameObject shipChest = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Level/Chest"));
		// Passing false keeps the copy's local pose, so the chest sits at the ship's origin.
		shipChest.transform.SetParent(ship.transform, false);
		ship.m_Chest = shipChest.transform;
		// The intro: the ship sails in from the left to where the camera's later steps look, and
		// away to the right with its chest.
		ship.transform.position = new Vector3(-30f, 0f, 0f);
		ship.m_IntroShipPosition = Make("Intro Ship Position", null).transform;
		ship.m_IntroShipPosition.position = new Vector3(40f, 0f, 0f);
		ship.m_IntroApproachSpeed = 10f;
		ship.m_IntroEscapeSpeed = 10f;

		// The screens are built after the ship and before the power-up buttons, and all of these
		// exist before FillReferences runs.
		Screens(controller);

		// Five buttons are kept on the controller. The sixth, BombBounce, is not stored there.
		controller.m_RocketPowerupButton = MakePowerupButton(PowerupButton.PowerUpType.Rocket);
		controller.m_JockeyPowerupButton = MakePowerupButton(PowerupButton.PowerUpType.Jockey);
		controller.m_CoinBoostPowerupButton = MakePowerupButton(PowerupButton.PowerUpType.CoinMultiplier);
		controller.m_MagnetPowerupButton = MakePowerupButton(PowerupButton.PowerUpType.Magnet);
		controller.m_ExtraLifePowerupButton = MakePowerupButton(PowerupButton.PowerUpType.ExtraLife);
		// transform.parent is the anchor that MakePowerupButton made, so the DeadSpecific flag
		// lands on the BombBounce anchor.
		MakePowerupButton(PowerupButton.PowerUpType.BombBounce).transform.parent.GetComponent<UIAnchor>().m_DeadSpecific = true;

		// Complete looks up components across the scene, so it runs after FillReferences has set
		// the scene's references and before EndLoad closes the load.
		Scene.FillReferences();
		Complete();
		Scene.EndLoad();
		return controller;
	}

	/// <summary>
	/// The menus: shop, options, the pause menu's list, trophies with the leaderboard list, and game
	/// over with its stats and rank wheel. Screens that read the store start inactive; the game-over
	/// screen starts active and the intro hides it.
	/// </summary>
	private static void Screens(GameController controller)
	{
		// One row prefab serves the three shop lists, the options list, the pause list and the
		// leaderboard alike.
		GameObject shopRow = ShopRowPrefab();

		controller.m_Shop = Make("Shop", null, typeof(ShopScreen));
		ShopScreen shop = controller.m_Shop.GetComponent<ShopScreen>();
		// Each list reads its rows from the source path it is given, and all three shop lists
		// share the same row.
		shop.m_HorseList = List("Horses", shop.transform, shopRow, "Lists/ShopHorses");
		shop.m_ItemList = List("Items", shop.transform, shopRow, "Lists/ShopItems");
		shop.m_AccessoryList = List("Accessories", shop.transform, shopRow, "Lists/ShopAccessories");
		foreach (string tab in new string[] { "Horses", "Items", "Accessories" })
		{
			GameObject button = Make(tab + "Tab", shop.transform, typeof(tk2dButton));
			button.GetComponent<tk2dButton>().targetObject = shop.gameObject;
			// The tab name picks the handler: "Horses" sends OnHorseButtonPressed, "Items" sends
			// OnItemButtonPressed, and anything else sends OnAccessoriesButtonPressed, all to the
			// shop object.
			button.GetComponent<tk2dButton>().messageName = tab == "Horses" ? "OnHorseButtonPressed" : (tab == "Items" ? "OnItemButtonPressed" : "OnAccessoriesButtonPressed");
			// The shop keeps this label sprite for each tab, not the button it sits under.
			GameObject label = Make(tab + " Label", button.transform, typeof(tk2dSprite));
			if (tab == "Horses") shop.m_HorsesButton = label;
			if (tab == "Items") shop.m_ItemsButton = label;
			if (tab == "Accessories") shop.m_AccessoriesButton = label;
		}
		controller.m_Shop.SetActive(false);

		controller.m_OptionsScreen = Make("Options", null);
		List("Options List", controller.m_OptionsScreen.transform, shopRow, "Lists/Options");
		controller.m_OptionsScreen.SetActive(false);

		controller.m_PauseMenu = Make("Pause Menu", null).transform;
		// Unlike the other menus, the pause menu is left active here.
		List("Pause List", controller.m_PauseMenu, shopRow, "Lists/PauseOptions");

		controller.m_TrophiesScreen = Make("Trophies", null, typeof(LeaderboardScreen)).transform;
		// The leaderboard list has no source file and is flagged as a leaderboard instead.
		List("Leaderboard", controller.m_TrophiesScreen, shopRow, null).GetComponent<ShopObjectList>().m_IsLeaderboard = true;
		controller.m_TrophiesScreen.gameObject.SetActive(false);

		controller.m_GameOverScreen = Make("Game Over", null).transform;
		// The stats list is a child of the game-over screen, which is left active.
		PostGameStatList stats = Make<PostGameStatList>("Post Game Stats", controller.m_GameOverScreen);
		stats.m_SourceFile = "Lists/PostGameStats";
		stats.m_IsPostGameScreen = true;
		// Stat rows use their own prefab rather than the shop row.
		stats.m_ListItemPrefab = StatRowPrefab();
		stats.m_RestartButton = Make("RestartButton", controller.m_GameOverScreen, typeof(UIAnchor), typeof(tk2dButton));
		// The restart button's anchor belongs to the GameOver state, and a press goes to the
		// controller as RestartButtonPressed.
		stats.m_RestartButton.GetComponent<UIAnchor>().m_ValidGameState = GameController.GameState.GameOver;
		stats.m_RestartButton.GetComponent<tk2dButton>().messageName = "RestartButtonPressed";
		stats.m_RestartButton.GetComponent<tk2dButton>().targetObject = controller.gameObject;
		Transform wheel = Make<RouletteWheel>("Rank Wheel", controller.m_GameOverScreen).transform;
		// Eight spokes, each with a text under it reading "Rank 0" through "Rank 7".
		for (int i = 0; i < 8; ++i)
		{
			Make<tk2dTextMesh>("Rank " + i, Make("Spoke " + i, wheel).transform).text = "Rank " + i;
		}
	}

	/// <summary>
	/// A power-up button on its own anchor, named after its store item, e.g. "rocketBoostItemButton".
	/// </summary>
	private static PowerupButton MakePowerupButton(PowerupButton.PowerUpType type)
	{
		// The type's integer value indexes PowerupItemIds, so the enum order must match that
		// array's order; a value past the array's end would throw.
		GameObject anchor = Make(PowerupItemIds[(int)type] + "Anchor", null, typeof(UIAnchor));
		anchor.GetComponent<UIAnchor>().m_ValidGameState = GameController.GameState.Playing;
		// The button is a child of its own anchor, which is how line-for-line lookups of
		// transform.parent in Build reach the anchor.
		PowerupButton button = Make<PowerupButton>(PowerupItemIds[(int)type] + "Button", anchor.transform, typeof(tk2dButton));
		button.m_PowerupType = type;
		// The button sends "Toggle" to its own object.
		button.GetComponent<tk2dButton>().messageName = "Toggle";
		button.GetComponent<tk2dButton>().targetObject = button.gameObject;
		return button;
	}

	/// <summary>
	/// A shop or options row: its box, icons and texts, and the button that sends it Clicked.
	/// </summary>
	private static GameObject ShopRowPrefab()
	{
		// Prefab switches the flag on only while it makes the root and then restores the earlier
		// value, which is off because this runs after BeginLoad.
		ShopObject row = Prefab<ShopObject>("Shop Row", typeof(tk2dSprite), typeof(tk2dButton));
		// The flag is switched on again so that the row's children are made as part of the prefab.
		// At the end it is set to off rather than restored.
		Scene.sm_MakingPrefabs = true;
		row.GetComponent<tk2dButton>().messageName = "Clicked";
		row.GetComponent<tk2dButton>().targetObject = row.gameObject;
		row.m_HorseColorCircle = Make<tk2dSprite>("Horse Colour", row.transform);
		row.m_HorseHeadSprite = Make<tk2dSprite>("Horse Head", row.transform);
		row.m_ObjectSprite = Make<tk2dSprite>("Icon", row.transform);
		row.m_CoinSprite = Make<tk2dSprite>("Coin", row.transform);
		row.m_ObjectName = Make<tk2dTextMesh>("Name", row.transform);
		row.m_ObjectCost = Make<tk2dTextMesh>("Cost", row.transform);
		row.m_ObjectDescription = Make<tk2dTextMesh>("Description", row.transform);
		row.m_ItemCount = Make<tk2dTextMesh>("Item Count", row.transform);
		row.m_PositionOrdinal = Make<tk2dTextMesh>("Position", row.transform);
		Scene.sm_MakingPrefabs = false;
		return row.gameObject;
	}

	private static GameObject StatRowPrefab()
	{
		// Built in the same way as the shop row: the root comes from Prefab, and the children are
		// made with the flag on.
		PostGameStat row = Prefab<PostGameStat>("Stat Row");
		Scene.sm_MakingPrefabs = true;
		row.m_ObjectSprite = Make<tk2dSprite>("Icon", row.transform);
		row.m_CoinSprite = Make<tk2dSprite>("Coin", row.transform);
		row.m_ObjectName = Make<tk2dTextMesh>("Name", row.transform);
		// The stat's value text is stored in m_ObjectCost.
		row.m_ObjectCost = Make<tk2dTextMesh>("Value", row.transform);
		row.m_ObjectMultiplier = Make<tk2dTextMesh>("Multiplier", row.transform);
		Scene.sm_MakingPrefabs = false;
		return row.gameObject;
	}

	/// <summary>
	/// Makes a ShopObjectList under the given parent, with the shared row prefab, a source path
	/// (which may be null) and a spacing of 1.
	/// </summary>
	private static GameObject List(string name, Transform parent, GameObject rowPrefab, string source)
	{
		ShopObjectList list = Make<ShopObjectList>(name, parent);
		list.m_ListItemPrefab = rowPrefab;
		list.m_SourceFile = source;
		list.m_Spacing = 1f;
		return list.gameObject;
	}

	/// <summary>
	/// Gives the objects the scene filler made what their scripts take from the same object.
	/// </summary>
	private static void Complete()
	{
		// Every PannedVolumeSound gets an AudioSource on its object if it does not already have
		// one.
		foreach (PannedVolumeSound sound in Scene.Components<PannedVolumeSound>())
		{
			Need<AudioSource>(sound);
		}
		foreach (FadeToWhite fade in Scene.Components<FadeToWhite>())
		{
			Need<MeshRenderer>(fade);
		}
		foreach (MonkeyHead head in Scene.Components<MonkeyHead>())
		{
			// A mouth is added only when the head has no direct child called "Mouth". Heads built
			// by MonkeyHead already have one, so they are not given a second.
			if (head.transform.Find("Mouth") == null)
			{
				Make("Mouth", head.transform, typeof(tk2dSprite));
			}
		}
		// This overwrites any name set earlier with the pool entry names.
		foreach (CoinEmitter emitter in Scene.Components<CoinEmitter>())
		{
			emitter.m_ParticleName = "Coin";
		}
		foreach (MineEmitter emitter in Scene.Components<MineEmitter>())
		{
			emitter.m_ParticleName = "MonkeyMine";
		}
		foreach (PowerupButton button in Scene.Components<PowerupButton>())
		{
			Need<tk2dButton>(button);
			// The save id comes from the same table as the button's name, indexed by its type.
			button.m_SaveGameID = PowerupItemIds[(int)button.m_PowerupType];
		}
		foreach (OceanObject floating in Scene.Components<OceanObject>())
		{
			// A null array becomes an empty one, and an existing array is kept as it is.
			floating.m_AttachedBodies = floating.m_AttachedBodies ?? new Rigidbody2D[0];
		}
		foreach (LevelComponentManager levels in Scene.Components<LevelComponentManager>())
		{
			// Each background object that the manager references gets a MeshRenderer if it lacks
			// one.
			Need<MeshRenderer>(levels.m_BGObject.transform);
			Need<MeshRenderer>(levels.m_DistantBGObject.transform);
		}
		foreach (Cannon cannon in Scene.Components<Cannon>())
		{
			// Every cannon gets the same values, whatever was set before, and its aim is limited
			// to -90 through 90.
			cannon.m_FireRate = 2f;
			cannon.m_FiringForce = 10f;
			cannon.m_MinAngle = -90f;
			cannon.m_MaxAngle = 90f;
		}
		foreach (RandomizedSound sound in Scene.Components<RandomizedSound>())
		{
			// Each randomized sound gets a single blank clip, so its clip list is never empty.
			sound.m_AudioClips = new AudioClip[] { new AudioClip() };
		}
		foreach (SFXManager sfx in Scene.Components<SFXManager>())
		{
			// The menu-error sound gets a blank clip.
			sfx.m_MenuError.clip = new AudioClip();
		}
	}

	/// <summary>
	/// The intro's camera path: a long skippable opening (it starts under the legal screens), a step
	/// that waits for a tap, the ship's approach, a monkey's jump aboard and the ship's escape.
	/// </summary>
	private static ScriptedCameraSequence IntroSequence()
	{
		// The sequence and its target transforms are scene objects made after BeginLoad.
		ScriptedCameraSequence sequence = Make<ScriptedCameraSequence>("Intro Camera Sequence", null);
		sequence.m_CameraPositions = new ScriptedCameraSequence.CameraPostion[5];
		// Five steps. Target i sits at x = 20 × i, so step 0 is at 0, step 2 at 40 (the ship's
		// intro position) and step 4 at 80; all sit at y 5 and z -10.
		for (int i = 0; i < sequence.m_CameraPositions.Length; ++i)
		{
			ScriptedCameraSequence.CameraPostion step = new ScriptedCameraSequence.CameraPostion();
			step.m_TargetTransform = Make("Intro Camera Target " + i, null).transform;
			step.m_TargetTransform.position = new Vector3(i * 20f, 5f, -10f);
			step.m_TargetZoom = 0.25f;
			step.m_StateTime = 2f;
			step.m_TransitionTime = 1f;
			step.m_SequenceEvents = new ScriptedCameraSequence.SequenceEvent[0];
			step.m_SlowdownPoints = new ScriptedCameraSequence.SlowdownPoint[0];
			sequence.m_CameraPositions[i] = step;
		}
		// Step 0 replaces the default state time of 2 with 12 and can be skipped.
		sequence.m_CameraPositions[0].m_Skippable = true;
		sequence.m_CameraPositions[0].m_StateTime = 12f;
		sequence.m_CameraPositions[1].m_TapToAdvance = true;
		string[] events = { "approach", "jump", "escape" };
		// The three events go to steps 2, 3 and 4 in order, each at a time fraction of 0.5; steps
		// 0 and 1 keep their empty event arrays.
		for (int i = 0; i < events.Length; ++i)
		{
			ScriptedCameraSequence.SequenceEvent story = new ScriptedCameraSequence.SequenceEvent();
			story.m_EventName = events[i];
			story.m_TimeFraction = 0.5f;
			sequence.m_CameraPositions[2 + i].m_SequenceEvents = new ScriptedCameraSequence.SequenceEvent[] { story };
		}
		return sequence;
	}

	/// <summary>
	/// One prefab per horse: the Horse, its body and both colliders on the root, the body sprite
	/// below it and the head two levels down; and the crate shown for a locked horse.
	/// </summary>
	private static void HorsePrefabs()
	{
		// The horses are stepped through as in SpriteNames. Each prefab is registered under
		// "Prefabs/Horses/" plus the horse's enum name, for example "Prefabs/Horses/Horace".
		for (GameController.HorseType type = GameController.HorseType.Horace; type < GameController.HorseType.Max; ++type)
		{
			GameObject root = Prefab(type.ToString(), typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(PolygonCollider2D), typeof(Horse));
			// Only the root is put on the "Horse Body" layer; the children keep the default layer.
			SetLayer(root, "Horse Body");
			GameObject body = Make("Body", root.transform, typeof(tk2dSprite));
			Horse horse = root.GetComponent<Horse>();
			horse.m_BodySprite = body.GetComponent<tk2dSprite>();
			// The head is a child of the body at local (0.8, 0.8), which puts it two levels below
			// the root.
			HorseHead head = Make<HorseHead>("Head", body.transform, typeof(tk2dSprite));
			head.transform.localPosition = new Vector3(0.8f, 0.8f, 0f);
			head.m_HeadPuffSprite = Make<tk2dSprite>("Head Puff", head.transform);
			// The accessory sprite hangs off the head but is kept on the Horse.
			horse.m_AccessorySprite = Make<tk2dSprite>("Accessory", head.transform);
			Resources.Register("Prefabs/Horses/" + type, root);
		}
		// A single locked-crate prefab is shared by all horses.
		Resources.Register("Prefabs/Horses/Horse Locked Crate", Prefab("Horse Locked Crate", typeof(tk2dSprite)));
	}

	/// <summary>
	/// The tutorial's fish with its speech screens, each printing a line and ending the screen.
	/// </summary>
	private static void TutorialFishPrefab()
	{
		// The fish prefab carries its AudioSource on the root.
		TutorialFish fish = Prefab<TutorialFish>("Tutorial Fish", typeof(AudioSource));
		fish.m_Background = Make<MeshRenderer>("Background", fish.transform);
		// m_Background keeps the renderer itself, while m_AltBackground keeps the whole object.
		fish.m_AltBackground = Make("Alt Background", fish.transform, typeof(MeshRenderer));
		fish.m_Mouth = Make("Mouth", fish.transform, typeof(tk2dSprite)).transform;
		fish.m_SpeechBubble = Make("Speech Bubble", fish.transform, typeof(tk2dSprite)).transform;
		fish.m_ContinueButton = Make("Continue Button", fish.transform, typeof(tk2dSprite));
		fish.m_LeftFin = Make<TransformOscillator>("Left Fin", fish.transform);
		fish.m_RightFin = Make<TransformOscillator>("Right Fin", fish.transform);
		string[] lines = { "Hold to accelerate, release to jump.", "Touch in the air to hover.", "Collect coins and open chests!" };
		fish.m_TutorialScreens = new GameObject[lines.Length];
		// There is one screen per line, each a child of the fish. Every screen is marked final and
		// auto-activating, and gets an empty linked-sprite array rather than null.
		for (int i = 0; i < lines.Length; ++i)
		{
			GameTutorialText text = Make<GameTutorialText>("Screen " + i, fish.transform, typeof(tk2dTextMesh));
			text.GetComponent<tk2dTextMesh>().text = lines[i];
			text.m_AutoActivate = true;
			text.m_IsFinalText = true;
			text.m_PrintRate = 0.02f;
			text.m_LinkedSprites = new GameObject[0];
			fish.m_TutorialScreens[i] = text.gameObject;
		}
		Resources.Register("Prefabs/Tutorial/Tutorial Fish", fish.gameObject);
	}

	/// <summary>
	/// A level object's body: a physics object with its rigidbody (floating until something moves
	/// it), collider and renderer.
	/// </summary>
	private static T Body<T>(string name, params Type[] components) where T : PhysicsObject
	{
		// The body is a prefab root made with the flag on. It is marked kickable and given zero
		// gravity; callers that want it to fall, such as the balloon and swinging monkeys, set
		// gravityScale back to 1 afterwards.
		T body = Prefab<T>(name, components);
		body.m_Kickable = true;
		// Need keeps a Rigidbody2D that the caller already listed and only then sets its gravity.
		Need<Rigidbody2D>(body).gravityScale = 0f;
		Need<CircleCollider2D>(body);
		Need<MeshRenderer>(body);
		// All level bodies made here share the "Physics Object" layer.
		SetLayer(body.gameObject, "Physics Object");
		return body;
	}

	/// <summary>
	/// A monkey's head: its mouth, and eyes with pupils.
	/// </summary>
	private static MonkeyHead MonkeyHead(Transform parent)
	{
		// The mouth is made here, so the mouth check in Complete finds it and adds no second one.
		MonkeyHead head = Make<MonkeyHead>("Head", parent, typeof(tk2dSprite));
		Make("Mouth", head.transform, typeof(tk2dSprite));
		// Both pupils and both eyebrows are children of the eyes, not of the head.
		Transform eyes = Make("Eyes", head.transform, typeof(MonkeyEyes)).transform;
		Make("Pupil Left", eyes, typeof(Pupil), typeof(MeshRenderer));
		Make("Pupil Right", eyes, typeof(Pupil), typeof(MeshRenderer));
		Make("Eyebrow Left", eyes, typeof(tk2dSprite));
		Make("Eyebrow Right", eyes, typeof(tk2dSprite));
		return head;
	}

	/// <summary>
	/// A balloon tied by a distance joint to what it holds up.
	/// </summary>
	private static Balloon Balloon(Transform parent)
	{
		Balloon balloon = Make<Balloon>("Balloon", parent, typeof(tk2dSprite), typeof(Rigidbody2D), typeof(DistanceJoint2D), typeof(CircleCollider2D));
		// The balloon sits 3 units above the parent's origin and is kinematic, so gravity does not
		// pull it down.
		balloon.transform.localPosition = new Vector3(0f, 3f, 0f);
		balloon.GetComponent<Rigidbody2D>().isKinematic = true;
		// The string's LineRenderer lives on a separate object under the same parent, not on the
		// balloon itself.
		balloon.m_LineRenderer = Make<LineRenderer>("String", parent);
		return balloon;
	}

	private static List<Transform> Legs(Transform monkey, int count)
	{
		List<Transform> legs = new List<Transform>();
		for (int i = 0; i < count; ++i)
		{
			legs.Add(Make("Leg " + i, monkey, typeof(tk2dSprite)).transform);
		}
		return legs;
	}

	/// <summary>
	/// A bomb that a monkey holds on a string and that blows up on what it hits but its holder.
	/// </summary>
	private static ExplodeScript Bomb(string name, Transform holder, GameObject ignored)
	{
		// The bomb hangs 1.5 below the holder's origin, and its joint distance is also 1.5, so a
		// monkey at that origin starts exactly one rope length from the bomb; callers choose which
		// body the joint connects to.
		ExplodeScript bomb = Make<ExplodeScript>(name, holder, typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(DistanceJoint2D), typeof(PhysicsObject), typeof(MeshRenderer));
		bomb.transform.localPosition = new Vector3(0f, -1.5f, 0f);
		bomb.GetComponent<DistanceJoint2D>().distance = 1.5f;
		bomb.m_ExplodeEffect = "Mine Explosion";
		// The bomb ignores collisions with the object it is given and with the ground.
		bomb.m_IgnoreCollisionParent = ignored;
		bomb.m_IgnoreGroundCollisions = true;
		return bomb;
	}

	private static void Bird(Transform bird, out Transform eyes, out Transform wingLeft, out Transform wingRight, out Pupil pupilLeft, out Pupil pupilRight)
	{
		// All five parts are made here and passed back through out parameters, so that callers can
		// bind them straight to their own fields.
		eyes = Make("Eyes", bird, typeof(tk2dSprite)).transform;
		wingLeft = Make("Wing Left", bird, typeof(tk2dSprite)).transform;
		wingRight = Make("Wing Right", bird, typeof(tk2dSprite)).transform;
		pupilLeft = Make<Pupil>("Pupil Left", eyes, typeof(MeshRenderer));
		pupilRight = Make<Pupil>("Pupil Right", eyes, typeof(MeshRenderer));
	}

	/// <summary>
	/// One prefab for each kind of level object the level data names.
	/// </summary>
	private static void LevelPrefabs()
	{
		// The chest is a 2 by 2 trigger whose power-up is chosen at random.
		ChestScript chest = Prefab<ChestScript>("Chest", typeof(BoxCollider2D));
		chest.GetComponent<BoxCollider2D>().isTrigger = true;
		chest.GetComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
		chest.m_ChestLid = Make("Lid", chest.transform, typeof(tk2dSprite)).transform;
		chest.m_LidInside = Make("Lid Inside", chest.transform, typeof(tk2dSprite)).transform;
		chest.m_LidLight = Make("Lid Light", chest.transform, typeof(tk2dSprite)).transform;
		chest.m_Powerup = Make("Powerup", chest.transform, typeof(tk2dSprite)).transform;
		chest.m_Confetti = Make<ParticleSystem>("Confetti", chest.transform);
		chest.m_RayParticles = Make<ParticleSystem>("Rays", chest.transform);
		chest.m_PowerupType = ChestScript.PowerupType.RandomPowerup;
		Resources.Register("Prefabs/Level/Chest", chest.gameObject);

		// The mine is kinematic and ignores the ground, so it stays where it is placed until
		// something sets it off.
		ExplodeScript mine = Prefab<ExplodeScript>("Mine", typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(tk2dSprite));
		mine.GetComponent<Rigidbody2D>().isKinematic = true;
		mine.m_ExplodeEffect = "Mine Explosion";
		mine.m_IgnoreGroundCollisions = true;
		SetLayer(mine.gameObject, "Physics Object");
		Resources.Register("Prefabs/Level/Mine", mine.gameObject);

		IslandScript island = Prefab<IslandScript>("Island", typeof(MeshFilter), typeof(MeshRenderer), typeof(RageSpline));
		SetLayer(island.gameObject, "Ground");
		// A triangle with a 50-wide base at y -2 and its peak at y 4. RecalculateBounds makes the
		// bounds match, spanning x -25 to 25 and y -2 to 4.
		Mesh mesh = new Mesh();
		mesh.vertices = new Vector3[] { new Vector3(-25f, -2f, 0f), new Vector3(25f, -2f, 0f), new Vector3(0f, 4f, 0f) };
		mesh.RecalculateBounds();
		island.GetComponent<MeshFilter>().sharedMesh = mesh;
		// The spline outline rises from y -1 at both ends to 3 at the middle, which stays inside
		// the mesh's bounds.
		island.GetComponent<RageSpline>().m_Points = new Vector3[] { new Vector3(-25f, -1f, 0f), new Vector3(-15f, 2.5f, 0f), new Vector3(0f, 3f, 0f), new Vector3(15f, 2.5f, 0f), new Vector3(25f, -1f, 0f) };
		Resources.Register("Prefabs/Level/Island", island.gameObject);

		// A monkey sits at its holder's origin (it resets there when enabled), so the prefab's root
		// holds it, its balloon and its string.
		Transform holder = Prefab("Balloon Monkey").transform;
		// Body makes the monkey as its own prefab root, and SetParent then moves it under the
		// holder, at the holder's origin.
		BalloonMonkey monkey = Body<BalloonMonkey>("Monkey");
		monkey.transform.SetParent(holder, false);
		monkey.m_IsMonkey = true;
		monkey.m_MonkeyHead = MonkeyHead(monkey.transform);
		monkey.m_Legs = Legs(monkey.transform, 2);
		// The balloon hangs off the holder 3 units above the origin, and a joint distance of 3 to
		// the monkey's body matches that starting gap.
		monkey.m_Balloon = Balloon(holder);
		monkey.m_Balloon.m_AttachedMonkey = monkey;
		monkey.m_Balloon.GetComponent<DistanceJoint2D>().connectedBody = monkey.GetComponent<Rigidbody2D>();
		monkey.m_Balloon.GetComponent<DistanceJoint2D>().distance = 3f;
		// Body set gravity to 0; this monkey is given normal gravity again.
		monkey.GetComponent<Rigidbody2D>().gravityScale = 1f;
		Resources.Register("Prefabs/Level/Balloon Monkey", holder.gameObject);

		FlyingBird flyingBird = Body<FlyingBird>("Flying Bird", typeof(tk2dSprite));
		flyingBird.m_IsBird = true;
		// The out parameters bind the eyes, wings and pupils directly to the bird's fields.
		Bird(flyingBird.transform, out flyingBird.m_Eyes, out flyingBird.m_WingLeft, out flyingBird.m_WingRight, out flyingBird.m_PupilLeft, out flyingBird.m_PupilRight);
		Resources.Register("Prefabs/Level/Flying Bird", flyingBird.gameObject);

		StationaryBird bird = Body<StationaryBird>("Stationary Bird", typeof(tk2dSprite));
		bird.m_IsBird = true;
		Bird(bird.transform, out bird.m_Eyes, out bird.m_WingLeft, out bird.m_WingRight, out bird.m_PupilLeft, out bird.m_PupilRight);
		Resources.Register("Prefabs/Level/Stationary Bird", bird.gameObject);

		BouncyFish bouncy = Prefab<BouncyFish>("Bouncy Fish", typeof(CircleCollider2D), typeof(tk2dSprite));
		// The bouncy fish is a trigger with a jump force of 15.
		bouncy.GetComponent<CircleCollider2D>().isTrigger = true;
		bouncy.m_JumpForce = 15f;
		bouncy.m_EyeLeft = Make("Eye Left", bouncy.transform, typeof(tk2dSprite)).transform;
		bouncy.m_EyeRight = Make("Eye Right", bouncy.transform, typeof(tk2dSprite)).transform;
		// Each eye gets its own child pupil, both named "Pupil".
		Make("Pupil", bouncy.m_EyeLeft, typeof(Pupil), typeof(MeshRenderer));
		Make("Pupil", bouncy.m_EyeRight, typeof(Pupil), typeof(MeshRenderer));
		bouncy.m_Mouth = Make("Mouth", bouncy.transform, typeof(tk2dSprite)).transform;
		bouncy.m_FlipperLeft = Make("Flipper Left", bouncy.transform, typeof(tk2dSprite)).transform;
		bouncy.m_FlipperRight = Make("Flipper Right", bouncy.transform, typeof(tk2dSprite)).transform;
		Resources.Register("Prefabs/Level/Bouncy Fish", bouncy.gameObject);

		PufferFish puffer = Prefab<PufferFish>("Puffer Fish", typeof(tk2dSprite), typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(AudioSource));
		// The puffer is a kinematic trigger.
		puffer.GetComponent<Rigidbody2D>().isKinematic = true;
		puffer.GetComponent<CircleCollider2D>().isTrigger = true;
		puffer.m_EyeLid = Make("Eye Lid", puffer.transform, typeof(tk2dSprite)).transform;
		Make("Pupil Left", puffer.transform, typeof(Pupil), typeof(MeshRenderer));
		Make("Pupil Right", puffer.transform, typeof(Pupil), typeof(MeshRenderer));
		Resources.Register("Prefabs/Level/Puffer Fish", puffer.gameObject);

		// A monkey riding a rocket that blows up on what it hits.
		Rocket rocket = Prefab<Rocket>("Rocket", typeof(tk2dSprite), typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(AudioSource), typeof(ExplodeScript));
		// The rocket's explosion uses "Explosion" rather than the "Mine Explosion" that the bombs
		// and mines use.
		rocket.m_ParticleSystem = Make<ParticleSystem>("Flame", rocket.transform);
		rocket.m_Speed = 8f;
		rocket.GetComponent<ExplodeScript>().m_ExplodeEffect = "Explosion";
		rocket.GetComponent<ExplodeScript>().m_IgnoreGroundCollisions = true;
		RocketMonkey rider = Body<RocketMonkey>("Rocket Monkey", typeof(DistanceJoint2D));
		// The rider sits at the rocket's origin, and its joint ties it to the rocket's body.
		rider.transform.SetParent(rocket.transform, false);
		rider.m_IsMonkey = true;
		rider.m_MonkeyHead = MonkeyHead(rider.transform);
		rider.m_Legs = Legs(rider.transform, 2);
		rider.m_ExplodingObject = rocket.GetComponent<ExplodeScript>();
		rider.GetComponent<DistanceJoint2D>().connectedBody = rocket.GetComponent<Rigidbody2D>();
		// The rocket's explosion ignores collisions with its own rider.
		rocket.GetComponent<ExplodeScript>().m_IgnoreCollisionParent = rider.gameObject;
		rocket.m_AttachedMonkey = rider;
		Resources.Register("Prefabs/Level/Rocket", rocket.gameObject);

		// A monkey in a dinghy that throws its bomb at the horse.
		Transform boat = Prefab("Dinghy Monkey").transform;
		// The sailor is a Body parented under the boat root, with four legs.
		DinghyMonkey sailor = Body<DinghyMonkey>("Monkey", typeof(DistanceJoint2D));
		sailor.transform.SetParent(boat, false);
		sailor.m_IsMonkey = true;
		sailor.m_MonkeyHead = MonkeyHead(sailor.transform);
		sailor.m_Legs = Legs(sailor.transform, 4);
		// The dinghy sits 1 unit below the sailor and is kinematic, and the sailor's joint ties
		// him to it.
		sailor.m_Dinghy = Make<Dinghy>("Dinghy", boat, typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(tk2dSprite));
		sailor.m_Dinghy.transform.localPosition = new Vector3(0f, -1f, 0f);
		sailor.m_Dinghy.GetComponent<Rigidbody2D>().isKinematic = true;
		sailor.m_Dinghy.m_AttachedMonkey = sailor;
		sailor.GetComponent<DistanceJoint2D>().connectedBody = sailor.m_Dinghy.GetComponent<Rigidbody2D>();
		// The bomb ignores the sailor through the Bomb helper and the dinghy through the second
		// ignore field; its joint connects it to the sailor.
		sailor.m_ExplodingObject = Bomb("Bomb", boat, sailor.gameObject);
		sailor.m_ExplodingObject.GetComponent<DistanceJoint2D>().connectedBody = sailor.GetComponent<Rigidbody2D>();
		sailor.m_ExplodingObject.m_IgnoreCollisionParent2 = sailor.m_Dinghy.gameObject;
		sailor.m_BombThrowDistance = 12f;
		// The throw goes left and up: -400 in x and 150 in y. The tree monkey uses the same force.
		sailor.m_ThrowForce = new Vector2(-400f, 150f);
		Resources.Register("Prefabs/Level/Dinghy Monkey", boat.gameObject);

		// A monkey's plane that drops its mine on the horse below; like the monkeys, it sits at its
		// holder's origin.
		Transform flight = Prefab("Monkey Plane").transform;
		MonkeyPlane plane = Make<MonkeyPlane>("Plane", flight, typeof(Rigidbody2D), typeof(PhysicsObject), typeof(BoxCollider2D), typeof(MeshRenderer), typeof(AudioSource));
		plane.m_SmokeParticles = Make("Smoke", plane.transform).transform;
		plane.m_SmokeParticleSystem = Make<ParticleSystem>("Exhaust", plane.transform);
		plane.m_MonkeyHead = MonkeyHead(plane.transform);
		plane.m_Propellor = Make("Propellor", plane.transform, typeof(tk2dSprite)).transform;
		// The plane's mine hangs under the flight root and ignores collisions with the plane.
		plane.m_ExplodeObject = Bomb("Plane Mine", flight, plane.gameObject);
		plane.m_Speed = 6f;
		// The plane has a speed of 6 and a mine-drop distance of 10.
		plane.m_MineDropDistance = 10f;
		Resources.Register("Prefabs/Level/Monkey Plane", flight.gameObject);

		// A monkey in a tree that may hold a bomb to throw at the horse; leaves in front of it swap
		// behind it when it falls. Like the other monkeys, it sits at its holder's origin.
		Transform tree = Prefab("Tree Monkey").transform;
		TreeMonkey treeMonkey = Body<TreeMonkey>("Monkey");
		treeMonkey.transform.SetParent(tree, false);
		treeMonkey.m_IsMonkey = true;
		treeMonkey.m_MonkeyHead = MonkeyHead(treeMonkey.transform);
		treeMonkey.m_Legs = Legs(treeMonkey.transform, 4);
		// As with the dinghy, the bomb is jointed to the monkey's body and ignores the monkey.
		treeMonkey.m_ExplodingObject = Bomb("Bomb", tree, treeMonkey.gameObject);
		treeMonkey.m_ExplodingObject.GetComponent<DistanceJoint2D>().connectedBody = treeMonkey.GetComponent<Rigidbody2D>();
		treeMonkey.m_ThrowForce = new Vector2(-400f, 150f);
		// The leaves are a sibling of the monkey under the tree root and hold a reference to the
		// monkey.
		Make<TreeMonkeyLayerSwapper>("Leaves", tree, typeof(MeshRenderer)).m_ParentMonkey = treeMonkey;
		Resources.Register("Prefabs/Level/Tree Monkey", tree.gameObject);

		// A monkey hanging on a rope from a fixed point above it.
		Transform swing = Prefab("Swinging Monkey").transform;
		// A kinematic anchor at the holder's origin gives the rope a fixed point.
		Rigidbody2D ropeAnchor = Make<Rigidbody2D>("Rope Anchor", swing);
		ropeAnchor.isKinematic = true;
		SwingingMonkeyBody swinger = Body<SwingingMonkeyBody>("Monkey", typeof(DistanceJoint2D));
		swinger.transform.SetParent(swing, false);
		// The monkey hangs 3 below the anchor, and a joint distance of 3 keeps the rope at full
		// length from the start.
		swinger.transform.localPosition = new Vector3(0f, -3f, 0f);
		swinger.m_IsMonkey = true;
		swinger.m_Head = MonkeyHead(swinger.transform);
		swinger.m_Legs = Legs(swinger.transform, 2);
		swinger.GetComponent<Rigidbody2D>().gravityScale = 1f;
		swinger.GetComponent<DistanceJoint2D>().connectedBody = ropeAnchor;
		swinger.GetComponent<DistanceJoint2D>().distance = 3f;
		// The awake force is 100 along x, and the mine-drop distance is 6.
		swinger.m_AwakeForce = new Vector2(100f, 0f);
		swinger.m_MineDropDistance = 6f;
		// The rope object references both the monkey's transform and its body script.
		SwingingMonkey rope = Make<SwingingMonkey>("Rope", swing, typeof(tk2dSprite));
		rope.m_ParentObject = swinger.transform;
		rope.m_ParentMonkey = swinger;
		Resources.Register("Prefabs/Level/Swinging Monkey", swing.gameObject);

		// A tentacle out of the water that may carry a mine from the pool.
		Resources.Register("Prefabs/Level/Tentacle", Prefab("Tentacle", typeof(Tentacle), typeof(tk2dSprite)));

		// The trap door is a trigger; the door itself is a child rigidbody with its own box
		// collider.
		TrapDoorButton trapDoor = Prefab<TrapDoorButton>("Trap Door", typeof(BoxCollider2D));
		trapDoor.GetComponent<BoxCollider2D>().isTrigger = true;
		trapDoor.m_WheelTransform = Make("Wheel", trapDoor.transform, typeof(tk2dSprite)).transform;
		trapDoor.m_TrapDoor = Make<Rigidbody2D>("Door", trapDoor.transform, typeof(BoxCollider2D));
		trapDoor.m_GreenLight = Make<tk2dSprite>("Green Light", trapDoor.transform);
		trapDoor.m_RedLight = Make<tk2dSprite>("Red Light", trapDoor.transform);
		Resources.Register("Prefabs/Level/Trap Door", trapDoor.gameObject);

		// The stage counter is a trigger with a text child for the stage.
		StageCounter counter = Prefab<StageCounter>("Stage Counter", typeof(BoxCollider2D));
		counter.GetComponent<BoxCollider2D>().isTrigger = true;
		counter.m_StageMesh = Make<tk2dTextMesh>("Stage", counter.transform);
		Resources.Register("Prefabs/Level/Stage Counter", counter.gameObject);

		OneWayPlatform platform = Prefab<OneWayPlatform>("One Way Platform", typeof(Rigidbody2D), typeof(BoxCollider2D));
		platform.GetComponent<Rigidbody2D>().isKinematic = true;
		// The collider is 8 by 0.5, so its half-width is 4 and its half-height 0.25. The points at
		// (-4, 0.25) and (4, 0.25) mark the two ends of its top edge.
		platform.GetComponent<BoxCollider2D>().size = new Vector2(8f, 0.5f);
		SetLayer(platform.gameObject, "Ground");
		platform.m_PointA = Make("Point A", platform.transform).transform;
		platform.m_PointA.localPosition = new Vector3(-4f, 0.25f, 0f);
		platform.m_PointB = Make("Point B", platform.transform).transform;
		platform.m_PointB.localPosition = new Vector3(4f, 0.25f, 0f);
		Resources.Register("Prefabs/Level/One Way Platform", platform.gameObject);

		HorseRaise raise = Prefab<HorseRaise>("Horse Raise", typeof(BoxCollider2D));
		// A 6 by 6 box with an upward force of 3600; unlike the triggers around it, isTrigger is
		// not set.
		raise.GetComponent<BoxCollider2D>().size = new Vector2(6f, 6f);
		raise.m_Force = new Vector2(0f, 3600f);
		Resources.Register("Prefabs/Level/Horse Raise", raise.gameObject);

		EndgameTrigger end = Prefab<EndgameTrigger>("Endgame Trigger", typeof(BoxCollider2D));
		end.GetComponent<BoxCollider2D>().isTrigger = true;
		// The endgame trigger is a thin strip, 2 wide and 40 tall.
		end.GetComponent<BoxCollider2D>().size = new Vector2(2f, 40f);
		Resources.Register("Prefabs/Level/Endgame Trigger", end.gameObject);
	}
}
