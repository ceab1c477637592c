/*
 * Runs the game as a single controller: it steps a GameState machine through the legal screens,
 * intro, tutorial, character select, playing, shop, options and game over, and builds the world
 * for each state when it is entered. It spawns the selected horse, or a locked crate in its place,
 * and keeps pause, hit-pause and chest-open timing by changing Time.timeScale. Awake stores the
 * static instance, caches cameras and layer indices, and checks the save version. Start sets up
 * the Soomla store and loads PlayerPrefs, and then each Update runs input, state timers and the
 * chest sequence and recomputes the camera extents that the position helpers read. Other
 * components follow progress through the public delegates, and saved data lives in PlayerPrefs and
 * in Soomla item balances.
 */
using System.Collections;
using UnityEngine;
using Soomla.Store;

/// <summary>
/// Awake writes itself into sm_GameController, which every static accessor reads, so a second
/// instance in the scene would replace the first as the shared controller.
/// </summary>
public class GameController : MonoBehaviour
{
    /// <summary>
    /// Max is not the last entry here: it means "no state" for m_PrevGameState and is the state
    /// passed to m_FadeToBlack.FadeToState when dimming for the pause menu and the message box.
    /// </summary>
    public enum GameState
    {
        Intro, CharacterSelect, Playing, Max, Shop,
        LegalScreen, LegalScreen2, GameOver, Options, Trophies, Tutorial
    }
    /// <summary>
    /// Max is the count used to size the per-horse arrays. HorseSelectLeft and HorseSelectRight
    /// step through this order, and UpdateUnlockedHorses maps horse index i to
    /// HORSE_CATEGORY.GoodItemIds[i-1], so Horace at index 0 has no store item.
    /// </summary>
    public enum HorseType
    {
        Horace, Pona, Clint, Troy, Stallios, Una, Max
    }
    /// <summary>
    /// m_CurrentAreaType holds Max until ResetGame asks m_Sky for the type of the starting area
    /// index.
    /// </summary>
    public enum AreaType
    {
        beach, beach2, rock, ships, Max
    }
    /// <summary>
    /// The steps that UpdateChestOpenSequence handles run SlowDown, then Apply, then ZoomOut, and
    /// then back to Inactive.
    /// </summary>
    public enum ChestOpenSequenceState
    {
        Inactive, SlowDown, ZoomIn, Apply, ZoomOut
    }
    /// <summary>
    /// Named values of CurrentDifficulty, an int that rises by one each area.
    /// </summary>
    public static class DifficultyType
    {
        public const int Easy = 0, Normal = 1, Hard = 2;
    }

    /// <summary>
    /// direction is +1 when called from MoveToNextArea and -1 when called from MoveToPreviousArea.
    /// </summary>
    public delegate void AreaChangeFunction(int direction);
    public delegate void GameControllerFunction();

    public AreaChangeFunction   OnAreaTypeChanged;
    public GameControllerFunction OnStartSkyInterpolation;
    /// <summary>
    /// SetGameState checks this for null before invoking it, but ShowMessageBox, CancelMessageBox
    /// and PauseButtonPressed invoke it directly, so those paths need at least one subscriber.
    /// </summary>
    public GameControllerFunction OnGameStateChanged;
    /// <summary>
    /// Invoked directly, with no null check, when Playing is entered while m_HasGameStarted is
    /// false, so a subscriber must exist by then.
    /// </summary>
    public GameControllerFunction OnGameStarted;
    public GameControllerFunction OnHorseReloaded;
    public GameControllerFunction OnRandomizeParallaxObjects;
    public GameControllerFunction OnCoinStashChanged;

    /// <summary>
    /// Set in Awake. While it is null, the static accessors below return fixed defaults: Inactive,
    /// Playing or Vector3.zero.
    /// </summary>
    static GameController sm_GameController;
    /// <summary>
    /// Static so any script can read IsPaused. PauseButtonPressed toggles it and ResetGame clears
    /// it.
    /// </summary>
    static bool sm_Paused = false;
    /// <summary>
    /// Raised by ShowMessageBox and cleared by CancelMessageBox. Other scripts read it through
    /// IsDisplayingMessageBox.
    /// </summary>
    static bool sm_DisplayingMessageBox = false;

    public tk2dTextMesh         m_ScoreText;
    public tk2dTextMesh         m_LegalText;
    public tk2dTextMesh         m_CoinStashText;
    public tk2dTextMesh         m_CharacterSelectCoinStashText;
    public Transform            m_SeahorseCove;
    public Transform            m_SeahorseCoveIntroOnly;
    public PannedVolumeSound    m_SeahorseCoveWaterFallSound;
    public GameObject           m_Shop;
    public GameObject           m_OptionsScreen;
    public Transform            m_PauseMenu;
    public GameMessageBox       m_MessageBox;
    public GradientSky          m_Sky;
    public Transform            m_TrophiesScreen;
    public Transform            m_GameOverScreen;
    public Transform            m_SeahorseCoveExtraIsland;
    public Transform            m_HorseSelectLeft;
    public Transform            m_HorseSelectRight;
    public Transform            m_LightningBolts;
    public Transform            m_CoinRing;
    public GameObject           m_ShopNewText;
    public UnlockScreen         m_UnlockScreen;
    public MonkeyShip           m_MonkeyShip;
    public GameObject           m_Tutorial;
    public tk2dButton           m_PauseButton;

    /// <summary>
    /// Starts at LegalScreen, so the first frames run the LegalScreen branch of UpdateState. The
    /// entry code in SetGameState does not run for this starting value.
    /// </summary>
    GameState                   m_GameState = GameState.LegalScreen;
    /// <summary>
    /// Max here means that no state change has happened yet.
    /// </summary>
    GameState                   m_PrevGameState = GameState.Max;

    /// <summary>
    /// One-shot developer flags. UpdateDebug acts on each flag and clears it again.
    /// </summary>
    public bool                 m_MoveToNextArea;
    public bool                 m_ResetParallax;
    /// <summary>
    /// When set, Start hides the legal text and jumps straight to CharacterSelect, whose entry code
    /// destroys the intro and legal objects.
    /// </summary>
    public bool                 m_QuickLaunch;
    public bool                 m_DeveloperMode;
    /// <summary>
    /// Public, but entering Playing overwrites it from the "lowQualityGFX" pref: wobbles are on
    /// when that pref is 0.
    /// </summary>
    public bool                 m_WobblesEnabled;

    /// <summary>
    /// Both are read from PlayerPrefs each time Playing is entered. m_LockStage stops
    /// MoveToNextArea only; MoveToPreviousArea ignores it.
    /// </summary>
    bool                        m_Invincible;
    bool                        m_LockStage;

    /// <summary>
    /// Checked first in Awake and wipes all saved data before anything is loaded.
    /// </summary>
    public bool                 m_ClearSave;
    /// <summary>
    /// Indexed by (int)HorseType. UpdateUnlockedHorses sets Horace to true and takes the other
    /// entries from store balances.
    /// </summary>
    bool[]                      m_UnlockedHorses = new bool[(int)HorseType.Max];
    /// <summary>
    /// Per-horse accessory index, loaded from keys such as "ClintAccessories" and written back by
    /// the accessory arrows.
    /// </summary>
    int[]                       m_HorseAccessories = new int[(int)HorseType.Max];

    /// <summary>
    /// m_HitPauseTime is counted down in real seconds, because Update uses unscaledDeltaTime.
    /// m_HitPauseTimeScale is the Time.timeScale applied while that count runs.
    /// </summary>
    public float                m_HitPauseTime;
    public float                m_HitPauseTimeScale;
    public float                m_DeadPauseTime;
    public float                m_HitPauseShakeStrength;
    public float                m_HitPauseShakeDuration;
    public float                m_DeadPauseShakeStrength;
    public float                m_DeadPauseShakeDuration;
    /// <summary>
    /// Spawn point for the horse or crate. Update also uses its position as the player position
    /// whenever no horse transform exists.
    /// </summary>
    public Transform            m_HorseSpawnPosition;
    
    public Vector3              m_HorseParticleSpawnOffset;

    
    
    /// <summary>
    /// SetAccessoryImage sets this sprite. CharacterSelect shows its parent only when the current
    /// horse has more than one accessory.
    /// </summary>
    public tk2dSprite               m_AccessorySprite;
    
    /// <summary>
    /// Switched to RadialBlur during the chest slow-down, driven by m_RadialSampleDist, and turned
    /// Off when the chest sequence ends and when CharacterSelect is entered.
    /// </summary>
    public PostProcessRenderer      m_PostProcessRenderer;

    public LevelComponentManager    m_LevelComponentManager;

    public GameObject               m_PressStartScreen;
    public GameObject               m_LegalScreen;
    
    /// <summary>
    /// Both share the "_LerpStrength" tint: Awake sets it to 0 for the legal screens, and Intro and
    /// CharacterSelect set it to 1.
    /// </summary>
    public Material                 m_BigFontMaterial;
    public Material                 m_SmallFontMaterial;

    /// <summary>
    /// Hidden on CharacterSelect until the "GamesPlayed" pref is above 0, so a first-time player
    /// sees neither shop nor leaderboards.
    /// </summary>
    public GameObject               m_ShopButton;
    public GameObject               m_LeaderboardButton;
    public GameObject               m_LeaderboardButton2;
    
    public PowerupButton            m_JockeyPowerupButton;
    public PowerupButton            m_RocketPowerupButton;
    public PowerupButton            m_CoinBoostPowerupButton;
    public PowerupButton            m_MagnetPowerupButton;
    public PowerupButton            m_ExtraLifePowerupButton;

    public GameObject               m_CharacterSelect;

    /// <summary>
    /// Layer indices filled in Awake by LayerMask.NameToLayer, which gives -1 for a layer name that
    /// does not exist.
    /// </summary>
    public static int s_GroundLayer;
    public static int s_GroundOceanLayer;
    public static int s_BodyLayer;
    public static int s_LegLayer;
    public static int s_BirdLayer;
    public static int s_BirdCollidedLayer;
    public static int s_PhysicsObjectCollidedLayer;
    public static int s_TriggerLayer;
    public static int s_OceanObjectCollidedLayer;
    public static int s_PhysicsObjectLayer;
    public static int s_PhysicsObjectWaterLayer;
    public static int s_OceanObjectLayer;

    /// <summary>
    /// Awake deletes every PlayerPrefs key when the stored "saveGameVersion" differs from this, so
    /// raising it erases all saved progress on the next launch.
    /// </summary>
    static int sm_SaveGameVersion = 1;

    /// <summary>
    /// Any state other than Inactive needs m_ActivePowerupChest to be set, because SlowDown and
    /// ZoomOut read its lid light every frame.
    /// </summary>
    ChestOpenSequenceState      m_ChestOpenSequenceState = ChestOpenSequenceState.Inactive;

    ChestScript                 m_ActivePowerupChest;

    /// <summary>
    /// Written to the "Selected Horse" pref whenever Playing is entered, and restored by LoadGame
    /// only if that horse is still unlocked.
    /// </summary>
    HorseType                   m_SelectedHorse = HorseType.Horace;

    AreaType                    m_CurrentAreaType = AreaType.Max;

    /// <summary>
    /// Both start from the "startStage" pref in ResetGame and move by one together in
    /// MoveToNextArea and MoveToPreviousArea.
    /// </summary>
    int                         m_CurrentAreaIndex;
    int                         m_Difficulty;

    public FadeToWhite          m_FadeToWhite;
    /// <summary>
    /// A FadeToWhite component on the object tagged "Fade To Black". It dims the screen behind the
    /// pause menu, the message box and the game over screen.
    /// </summary>
    FadeToWhite                 m_FadeToBlack;

    OceanScript                 m_Ocean;

    /// <summary>
    /// Created once by LoadTutorial and destroyed when CharacterSelect is entered.
    /// </summary>
    GameObject                  m_TutorialFish = null;

    /// <summary>
    /// Set by ReloadHorse. Only one of horse and crate exists at a time: the crate shows while the
    /// selected horse is locked.
    /// </summary>
    Horse                       m_PlayerHorse;
    GameObject                  m_PlayerCrate;
    Transform                   m_PlayerTransform;
    Rigidbody2D                 m_PlayerRigidBody;

    GameCamera                  m_GameCamera;
    Camera                      m_UICamera;
    Camera                      m_Camera;

    /// <summary>
    /// Cleared each time Playing is entered, so the high-jump achievement is sent at most once per
    /// run.
    /// </summary>
    bool                        m_HasReportedJumpAchievment = false;

    Vector3                     m_CurrentPlayerPosition;
    /// <summary>
    /// Worked out each frame by UpdateChestOpenSequence and read through
    /// ChestOpenSequenceCameraPosition and ChestSequenceZoom while the chest sequence is active.
    /// </summary>
    Vector3                     m_ChestOpenSequenceCameraPosition;

    /// <summary>
    /// Camera position and zoom captured by TriggerChestOpenSequence. ZoomOut eases back to them.
    /// </summary>
    Vector3                     m_ChestOpenSequenceCameraStartPosition;

    Transform                   m_GameCameraTransform;
    Transform                   m_UICameraTransform;
    UIAnchor                    m_TutorialAnchor;

    float                       m_ChestOpenSequenceCameraStartZoom;

    /// <summary>
    /// Above 0 while a hit or death pause is running. Update counts it down in real time.
    /// </summary>
    float                       m_HitPauseTimer;
    /// <summary>
    /// All four extents are recomputed at the end of every Update from the cameras' orthographic
    /// size and aspect.
    /// </summary>
    float                       m_CameraWidth;
    float                       m_DefaultCameraWidth;
    float                       m_CameraHeight;
    float                       m_UICameraWidth;
    float                       m_UICameraHeight;
    /// <summary>
    /// m_GameTime counts only while Playing and is reset on entry to Playing. m_StateTime counts in
    /// any state and is reset by every state change.
    /// </summary>
    float                       m_GameTime;
    float                       m_StateTime;
    /// <summary>
    /// Time.time of the last area change, or of the start of Playing.
    /// </summary>
    float                       m_LastDifficultySwitchTime;
    float                       m_ChestOpenSequenceTimer;
    float                       m_ChestOpenSequenceZoom;
    /// <summary>
    /// Set once when GameOver is entered, as the current x minus m_HorseStartPosition.
    /// </summary>
    float                       m_DistanceTravelled;
    float                       m_HorseStartPosition;
    /// <summary>
    /// Highest world y reached while jumping, reset by ResetGame.
    /// </summary>
    float                       m_HighestJump = 0f;

    int                         m_MonkeysHit = 0;
    int                         m_ChestsOpened = 0;
    
    /// <summary>
    /// Read from and saved to the "Coin Total" pref. The coin texts and CoinTotal read the Soomla
    /// coin balance, not this field.
    /// </summary>
    int                         m_TotalCoins = 0;
    
    /// <summary>
    /// Cleared by ResetGame and set on entry to Playing, so OnGameStarted fires only on the first
    /// Playing entry after a reset.
    /// </summary>
    bool                        m_HasGameStarted = false;
    bool                        m_IsFirstGame = false;
    /// <summary>
    /// Set when the pause button is pressed mid chest sequence. ZoomOut then performs the pause
    /// when it finishes.
    /// </summary>
    bool                        m_PauseOnChestSequenceFinish;
    /// <summary>
    /// Set by the trophy and leaderboard buttons so that OnAuthenticationComplete knows which UI to
    /// open.
    /// </summary>
    bool                        m_AuthenticatingForTrophies = false;
    bool                        m_AuthenticatingForAchievements = false;
    
    /// <summary>
    /// Unity's bool conversion of a component is false for a missing or destroyed controller, so
    /// each of these returns its fixed default in that case.
    /// </summary>
    public static ChestOpenSequenceState ChestOpenState { get { return sm_GameController ? sm_GameController.m_ChestOpenSequenceState : ChestOpenSequenceState.Inactive; } }
    public static GameState CurrentGameState { get { return sm_GameController ? sm_GameController.m_GameState : GameState.Playing; } }
    public static GameState PrevGameState { get { return sm_GameController ? sm_GameController.m_PrevGameState : GameState.Playing; } }

    public static GameController SharedController { get { return sm_GameController; } }
    public static bool IsPaused { get { return sm_Paused; } }
    public static bool IsDisplayingMessageBox { get { return sm_DisplayingMessageBox; } }
    public float LastDifficultySwitchTime { get { return m_LastDifficultySwitchTime; } }
    public AreaType CurrentAreaType { get { return m_CurrentAreaType; } }
    public int CurrentAreaIndex { get { return m_CurrentAreaIndex; } }
    public static Vector3 CurrentPlayerPosition { get { return sm_GameController != null ? sm_GameController.m_CurrentPlayerPosition : Vector3.zero; } }
    public Rigidbody2D PlayerRigidBody { get { return m_PlayerRigidBody; } }
    public Horse PlayerHorse { get { return m_PlayerHorse; } }
    /// <summary>
    /// Kept by UpdateInput each frame from mouse button 0.
    /// </summary>
    public bool TouchInProgress { get; set; }
    public OceanScript Ocean { get { return m_Ocean; } }
    public Camera Camera { get { return m_Camera; } }
    public GameCamera GameCamera { get{ return m_GameCamera; } }
    public Camera UICamera { get { return m_UICamera; } }
    public Transform UICameraTransform { get { return m_UICameraTransform; } }
    public Transform GameCameraTransform { get { return m_GameCameraTransform; } }

    public float CameraWidth { get { return m_CameraWidth; } }
    public float DefaultCameraWidth { get { return m_DefaultCameraWidth; } }
    public float UICameraWidth { get { return m_UICameraWidth; } }
    public float CameraHeight { get { return m_CameraHeight; } }
    public float DistanceTravelled { get { return m_DistanceTravelled; } }
    public HorseType SelectedHorse { get { return m_SelectedHorse; } }
    public int MonkeysHit { get { return m_MonkeysHit; } }
    public int ChestsOpened { get { return m_ChestsOpened; } }
    /// <summary>
    /// Asks the Soomla coin currency directly, so it always shows the store balance rather than
    /// m_TotalCoins.
    /// </summary>
    public int CoinTotal { get { return CurrencyStoreAssets.COIN_CURRENCY.GetBalance(); } }
    public int CurrentDifficulty { get { return m_Difficulty; } }
    public float HighestJump { get { return m_HighestJump; } }
    public float UICameraHeight { get { return m_UICameraHeight; } }
    public float ChestSequenceZoom { get { return m_ChestOpenSequenceZoom; } }
    public ChestScript ActivePowerupChest { get { return m_ActivePowerupChest; } }
    public Vector3 ChestOpenSequenceCameraPosition { get { return m_ChestOpenSequenceCameraPosition; } }
    public bool HasGameStarted { get { return m_HasGameStarted; } }
    public bool InvincibilityEnabled { get { return m_Invincible; } }
    public bool WobblesEnabled { get { return m_WobblesEnabled; } }
    public float StateTime { get { return m_StateTime; } }
    /// <summary>
    /// True while a hit or death pause timer is running.
    /// </summary>
    public bool IsHitPaused { get { return m_HitPauseTimer > 0f; } }

    // Use this for initialization
    void Awake()
    {
        // Clearing happens before the version check, which a cleared save passes, as the clear
        // stamps the current version.
        if(m_ClearSave)
        {
            ClearSaveData();
        }

        // If our save game version has changed, delete it.
        if (PlayerPrefs.GetInt("saveGameVersion", 0) != sm_SaveGameVersion)
        {
            // DeleteAll also removes the tutorial and popup flags, and the missing-key checks
            // further down then put them back at their defaults.
            PlayerPrefs.DeleteAll();
            // Stamping the version straight away stops the next launch from wiping the data again.
            PlayerPrefs.SetInt("saveGameVersion", sm_SaveGameVersion);
        }

        // Activated before any Social call, including the authentication that UpdateState starts
        // on the legal screen.
        GooglePlayGames.PlayGamesPlatform.Activate();

        // Assigned before the lookups below, so static accessors already return this controller
        // when they run.
        sm_GameController = this;
        
        Application.targetFrameRate = 60;
        
        // Each tagged object must exist in the scene, because GetComponent is called on the result
        // of FindGameObjectWithTag.
        m_Ocean = GameObject.FindGameObjectWithTag("Ocean").GetComponent<OceanScript>();
        m_FadeToWhite = GameObject.FindGameObjectWithTag("Fade To White").GetComponent<FadeToWhite>();
        m_FadeToBlack = GameObject.FindGameObjectWithTag("Fade To Black").GetComponent<FadeToWhite>();
        m_Camera = Camera.main.GetComponent<Camera>();
        m_UICamera = GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>();
        // m_Tutorial must be assigned in the inspector. Its UIAnchor is forced inactive after 30
        // seconds of a first game.
        m_TutorialAnchor = m_Tutorial.GetComponent<UIAnchor>();
        // Fonts stay untinted for the legal screens. Intro and CharacterSelect raise the tint to
        // 1.
        SetMaterialTintFraction(0f);
        
        m_UICameraTransform = m_UICamera.transform;
        m_GameCamera = Camera.main.GetComponent<GameCamera>();
        m_GameCameraTransform = Camera.main.transform;

        // These overlays start hidden: pause and message-box code, and the power-up code
        // elsewhere, turn them on when needed.
        m_PauseMenu.gameObject.SetActive(false);
        m_MessageBox.gameObject.SetActive(false);
        m_LightningBolts.gameObject.SetActive(false);
        m_CoinRing.gameObject.SetActive(false);

        s_BodyLayer = LayerMask.NameToLayer("Horse Body");
        s_GroundLayer = LayerMask.NameToLayer("Ground");
        s_GroundOceanLayer = LayerMask.NameToLayer("GroundOcean");
        s_LegLayer = LayerMask.NameToLayer("Horse Leg");
        // The bird-collided layer uses the same "Physics Object Collided" name, so it has the same
        // index as s_PhysicsObjectCollidedLayer.
        s_BirdCollidedLayer = LayerMask.NameToLayer("Physics Object Collided");
        s_PhysicsObjectCollidedLayer = LayerMask.NameToLayer("Physics Object Collided");
        s_TriggerLayer = LayerMask.NameToLayer("Trigger");
        s_PhysicsObjectWaterLayer = LayerMask.NameToLayer("Physics Object Water");
        s_PhysicsObjectLayer = LayerMask.NameToLayer("Physics Object");
        s_OceanObjectLayer = LayerMask.NameToLayer("Ocean Object");
        s_OceanObjectCollidedLayer = LayerMask.NameToLayer("Ocean Object Collided");
        s_BirdLayer = LayerMask.NameToLayer("Flying Bird");

        // Camera sequence events are routed to OnCameraSequenceEvent, which handles intro end or
        // skip, the parallax reset and the waterfall sound.
        ScriptedCameraSequence.OnScriptedCameraSequenceEvent += OnCameraSequenceEvent;
        
        m_UnlockScreen.gameObject.SetActive(false);


        // The defaults apply only when the key is missing, that is, on a fresh install or after a
        // version wipe. ClearSaveData writes 0, so the tutorial stays off after a manual clear.
        if (!PlayerPrefs.HasKey("tutorialEnabled"))
        {
            PlayerPrefs.SetInt("tutorialEnabled", 1);
        }

        if (!PlayerPrefs.HasKey("popupTextEnabled"))
        {
            PlayerPrefs.SetInt("popupTextEnabled", 1);
        }

        // The handler only acts on authentications requested by the trophy and leaderboard
        // buttons.
        GameCenterInit.OnAuthenticationComplete += OnAuthenticationComplete;
    }

    void Start()
    {
        // The store is set up before LoadGame, whose UpdateUnlockedHorses looks horse items up in
        // StoreInfo.
        SoomlaStore.Initialize(new CurrencyStoreAssets());
        // A purchase recomputes which horses are unlocked, and any balance change refreshes the
        // coin text.
        StoreEvents.OnItemPurchased += OnItemPurchased;
        StoreEvents.OnCurrencyBalanceChanged += OnCurrencyBalanceChanged;

        //Initialize class static vars!
        PhysicsObject.InitClass();
        Rocket.InitClass();
        MonkeyPlane.InitClass();
        Balloon.InitClass();
        Dinghy.InitClass();
        Cannon.InitClass();
        Collectable.InitClass();

        // Loads unlocks, accessories, the coin total and the selected horse before the first horse
        // is spawned on entry to Tutorial or CharacterSelect.
        LoadGame();

        if(m_QuickLaunch)
        {
            // Hides the legal text's parent so it cannot show when the intro and legal states are
            // skipped.
            m_LegalText.transform.parent.gameObject.SetActive(false);
            SetGameState(GameState.CharacterSelect);
        }
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Tell's you whether the currently selected horse
    //              is unlocked.
    //////////////////////////////////////////////////////////////////
    public bool IsCurrentHorseUnlocked()
    {
        // Indexes with the current selection, so it reports the state from the last
        // UpdateUnlockedHorses call.
        return m_UnlockedHorses[(int)m_SelectedHorse];
    }

    void OnCurrencyBalanceChanged(VirtualCurrency virtualCurrency, int balance, int amountAdded)
    {       
        // The callback arguments are ignored; the text reads the balance again from the store.
        UpdateCoinStashText();
    }

    void OnItemPurchased(PurchasableVirtualItem item, string info)
    {
        UpdateUnlockedHorses();
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Sets the material's font tint fraction which
    //              determines the strength of teh pixel tinting
    //              shader.
    //////////////////////////////////////////////////////////////////
    void SetMaterialTintFraction(float fraction)
    {
        // Sets the same shader float on both font materials, so big and small text always share
        // one tint strength.
        m_BigFontMaterial.SetFloat("_LerpStrength", fraction);
        m_SmallFontMaterial.SetFloat("_LerpStrength", fraction);
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Clears saved data.
    //////////////////////////////////////////////////////////////////
    void ClearSaveData()
    {
        // Resets the in-memory selection and coin total. m_UnlockedHorses keeps its values until
        // UpdateUnlockedHorses runs again.
        m_SelectedHorse = HorseType.Horace;
        m_TotalCoins = 0;

        PlayerPrefs.DeleteAll();
        // Re-stamping the version means Awake's version check passes right after a clear.
        PlayerPrefs.SetInt("saveGameVersion", sm_SaveGameVersion);
        PlayerPrefs.Save();

        // Written after the wipe, so the key exists with 0 and Awake's default of 1 does not
        // switch the tutorial back on.
        PlayerPrefs.SetInt("tutorialEnabled", 0);
        PlayerPrefs.Save();

        // When this runs from Awake, m_FadeToWhite holds only its inspector value, because the tag
        // lookup happens later in Awake.
        if (m_FadeToWhite)
            m_FadeToWhite.FadeToState(GameState.CharacterSelect);
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Callback for  clear save data message box.
    //////////////////////////////////////////////////////////////////
    void ClearSaveConfirm()
    {
        // The second and third strings become the yes and no buttons' messageName, so they must
        // match method names here, ClearSaveConfirmed and CancelMessageBox.
        ShowMessageBox("Are you sure you want\nto delete all save data?", "ClearSaveConfirmed", "CancelMessageBox");
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Callback for replay tutorial message box.
    //////////////////////////////////////////////////////////////////
    void ReplayTutorial()
    {
        // Entering Tutorial destroys the intro objects, disables the intro camera sequence, spawns
        // the tutorial fish once and reloads the horse.
        m_FadeToWhite.FadeToState(GameState.Tutorial);
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Callback for clear save data confirmed.
    //////////////////////////////////////////////////////////////////
    void ClearSaveConfirmed()
    {
        // Clears first, and then closes the message box so the fade from black and the state event
        // follow.
        ClearSaveData();
        CancelMessageBox();
    }

    // Loads the game from the player prefs
    void LoadGame()
    {
        // Load Unlocked
        UpdateUnlockedHorses();

        // m_TotalCoins comes from PlayerPrefs and has no link to the Soomla balance shown on
        // screen.
        m_TotalCoins = PlayerPrefs.GetInt("Coin Total", 0);

        // Load selected horse.
        m_SelectedHorse = (HorseType)PlayerPrefs.GetInt("Selected Horse", 0);
        // UpdateUnlockedHorses has to run first so this check sees current ownership. For example,
        // a saved Troy (3) whose store balance is 0 falls back to Horace.
        if (!m_UnlockedHorses[(int)m_SelectedHorse])
            m_SelectedHorse = HorseType.Horace;
    }
    
    // Saves the game to the player prefs
    public void SaveGame()
    {
        PlayerPrefs.SetInt("Coin Total", m_TotalCoins);

        // PlayerPrefs.Save writes out every pending key, not just the coin total set above.
        PlayerPrefs.Save();
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Grabs the unlocked horses from the soomla item
    //              balance and stores them in m_UnlockedHorses.
    //////////////////////////////////////////////////////////////////
    void UpdateUnlockedHorses()
    { 
        int numUnlocked = 1;
        // Horace has no store item and is set unlocked unconditionally.
        m_UnlockedHorses[(int)HorseType.Horace] = true;
        for (int i = 1; i < (int)HorseType.Max; ++i)
        {
            // Horse index i maps to the (i-1)th horse item: Pona (1) uses the first id and Una (5)
            // the fifth. When an item is not found, the entry keeps its earlier value, which
            // starts as false.
            VirtualItem item = StoreInfo.GetItemByItemId(CurrencyStoreAssets.HORSE_CATEGORY.GoodItemIds[i-1]);
            if(item != null)
            {
                // Any non-zero balance counts as owned.
                m_UnlockedHorses[i] = (item.GetBalance() == 0) ? false : true;
                if(m_UnlockedHorses[i])
                {
                    ++numUnlocked;
                }
            }
        }

        for(int i = 0; i < (int)HorseType.Max; ++i)
        {
            // The key is the enum name plus "Accessories", so renaming a HorseType entry orphans
            // its saved accessory.
            m_HorseAccessories[i] = PlayerPrefs.GetInt(((HorseType)i).ToString() + "Accessories", 0);
        }


        // Until one game has ended, GameOver having raised "GamesPlayed", the horse arrows stay
        // hidden, so a first-time player cannot switch away from the loaded horse.
        bool firstGame = PlayerPrefs.GetInt("GamesPlayed", 0) == 0;

        m_HorseSelectLeft.gameObject.SetActive(!firstGame);
        m_HorseSelectRight.gameObject.SetActive(!firstGame);
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Randomize the parallax objects on the main and 
    //              UI camera.
    //////////////////////////////////////////////////////////////////
    public void RandomizeParallaxObjects()
    {
        // Also fired by the "parallaxreset" camera event and by the m_ResetParallax debug flag.
        if (OnRandomizeParallaxObjects != null)
            OnRandomizeParallaxObjects();
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Event callback for camera sequence events.
    //////////////////////////////////////////////////////////////////
    void OnCameraSequenceEvent(string eventName)
    {
        // Event names come as plain strings from ScriptedCameraSequence, and unknown names are
        // ignored.
        switch(eventName)
        {
            case "parallaxreset": RandomizeParallaxObjects(); break;
            // Skipping and finishing the intro lead to the same place: the tutorial while
            // "tutorialEnabled" is 1, and character select otherwise.
            case "introskip": case "introend":
            {
                if (m_FadeToWhite)
                {
                    if (PlayerPrefs.GetInt("tutorialEnabled", 0) == 1)
                        m_FadeToWhite.FadeToState(GameState.Tutorial);
                    else
                        m_FadeToWhite.FadeToState(GameState.CharacterSelect);
                }
                break;
            }
            case "jump":
            {
                // The waterfall sound is switched on when the sequence reaches its "jump" event.
                m_SeahorseCoveWaterFallSound.enabled = true;
                break;
            }
        }
    }

    void Update()
    {
        // No horse transform exists before the first spawn or while a locked crate is shown.
        // Unity's null check also treats a destroyed horse as missing.
        if(m_PlayerTransform)
        {
            m_CurrentPlayerPosition = m_PlayerTransform.position;

            // Only jumps count toward the highest point, so being carried upward in other control
            // states does not raise it.
            if(m_PlayerHorse.CurrentControlState == Horse.ControlState.Jumping ||
                m_PlayerHorse.CurrentControlState == Horse.ControlState.DoubleJumping)
            {
                m_HighestJump = Mathf.Max(m_CurrentPlayerPosition.y, m_HighestJump);

                if(!m_HasReportedJumpAchievment)
                {
                    // Fires once per run when the jump peak passes world y 17.5, sending a score
                    // of 100 for the HighJump achievement.
                    if(m_HighestJump > 17.5f)
                    {
                        GameCenterInit.IncrementAchievementScore(GameCenterInit.AchievementType.HighJump, 100f);
                        m_HasReportedJumpAchievment = true;
                    }
                }
            }
        }
        else
        {
            m_CurrentPlayerPosition = m_HorseSpawnPosition.position;
        }

        // Order matters: state code may switch states before the chest sequence changes
        // Time.timeScale, and the hit pause runs last, so its time scale is the one left in effect
        // when both are active.
        UpdateInput();

        UpdateState();

        UpdateChestOpenSequence();

        // Hit Pause, held while the pause menu keeps time stopped
        if(m_HitPauseTimer > 0f && !sm_Paused)
        {
            // fixedDeltaTime is scaled to keep 60 physics steps per real second: at a scale of 0.1
            // a step becomes about 0.00167 s. With a scale of 0, the earlier step length is kept.
            Time.timeScale = m_HitPauseTimeScale;
            if (Time.timeScale > 0f)
                Time.fixedDeltaTime = (1f / 60f) * Time.timeScale;

            if(!sm_Paused)
            {
                // Real time is used, so the pause lasts m_HitPauseTime seconds however low the
                // time scale is.
                m_HitPauseTimer -= Time.unscaledDeltaTime;

                if(m_HitPauseTimer <= 0f)
                {
                    // Restores normal time when the pause ends, which also overrides a time scale
                    // set by the chest sequence this frame.
                    Time.timeScale = 1f;
                    Time.fixedDeltaTime = 1f / 60f;
                }
            }
        }

        // With orthographic size 5 and a 16:9 aspect, height is 10 and width is about 17.78.
        // DefaultCameraWidth always assumes a height of 10, so it ignores zoom changes.
        m_CameraHeight = 2f * m_Camera.orthographicSize;
        m_CameraWidth = m_CameraHeight * m_Camera.aspect;
        float normalizedRatio = 10f;
        m_DefaultCameraWidth = normalizedRatio * m_Camera.aspect;
        m_UICameraHeight = 2f * m_UICamera.orthographicSize;
        m_UICameraWidth = m_UICameraHeight * m_UICamera.aspect;
        
        if (m_PlayerHorse != null && m_LightningBolts.gameObject.activeSelf)
        {
            // Lightning bolts follow the horse's head while they are shown.
            m_LightningBolts.position = m_PlayerHorse.Head.position;
        }

        if (m_PlayerHorse != null && m_CoinRing.gameObject.activeSelf)
        {
            Vector3 coinRingOffset = Vector3.zero;
           
            // Clint and Troy carry the coin ring further forward (x 0.4). Every other horse uses x
            // 0.15, and all horses use y 0.6.
            switch(m_SelectedHorse)
            {
                default:            coinRingOffset = new Vector3(0.15f, 0.6f, 0f); break;
                case HorseType.Clint:
                case HorseType.Troy: coinRingOffset = new Vector3(0.4f, 0.6f, 0f); break;
            }
            
            m_CoinRing.position = m_CurrentPlayerPosition + coinRingOffset;
        }
    }

    public static bool Is43Mode()
    {
        // 1024x768 gives 1.333 and 1.5 gives true, while 1136x640 gives 1.775 and returns false.
        float screenAspect = (float) Screen.width / (float) Screen.height;

        if (screenAspect <= 1.5f)
            return true;

        return false;
    }

    public void TriggerChestOpenSequence(ChestScript chest)
    {
        // Captures the camera pose that ZoomOut eases back to. m_ChestOpenSequenceTimer is not
        // reset here and starts from the 0 left by the last finished sequence.
        m_ChestOpenSequenceCameraStartPosition = m_GameCamera.transform.position;
        m_ChestOpenSequenceCameraStartZoom = m_GameCamera.CurrentZoom;

        m_ChestOpenSequenceCameraPosition = m_ChestOpenSequenceCameraStartPosition;
        m_ChestOpenSequenceZoom = m_ChestOpenSequenceCameraStartZoom;

        // The next UpdateChestOpenSequence starts slowing time toward 0.
        m_ChestOpenSequenceState = ChestOpenSequenceState.SlowDown;

        m_ActivePowerupChest = chest;

        // Tells the camera that a chest sequence has started, which it follows through
        // ChestOpenSequenceCameraPosition and ChestSequenceZoom.
        m_GameCamera.OnChestUnlockSequenceActivate();
    }

    public void UpdateChestOpenSequence()
    {
        // Unscaled time, because this sequence pushes Time.timeScale to 0 and scaled time would
        // then stop.
        if (m_ChestOpenSequenceState != ChestOpenSequenceState.Inactive)
            m_ChestOpenSequenceTimer += Time.unscaledDeltaTime;

        // Slow Down
        if (m_ChestOpenSequenceState == ChestOpenSequenceState.SlowDown)
        {
            // Aims at the midpoint between player and chest lid light, keeping the camera's
            // original z so only x and y move.
            Vector3 cameraTarget = (CurrentPlayerPosition + m_ActivePowerupChest.m_LidLight.position) * 0.5f;
            cameraTarget.z = m_ChestOpenSequenceCameraStartPosition.z;
            float timeScale = 0.2f;
            float speedScale = 0.1f;

            // The camera reaches the midpoint in 0.2 s of real time while the time scale falls
            // from 1 to 0 over 0.1 s. At 0.05 s the time scale is 0.5.
            float moveToMidPointFraction = Mathf.Clamp01(m_ChestOpenSequenceTimer / timeScale);
            float moveToMidPointFractionEased = MathHelpers.EaseValueOut(moveToMidPointFraction, 1f);
            float timeScaleFraction = Mathf.Clamp01(m_ChestOpenSequenceTimer / speedScale);
            
            m_ChestOpenSequenceCameraPosition = Vector3.Lerp(m_ChestOpenSequenceCameraStartPosition, cameraTarget, moveToMidPointFractionEased);
            Time.timeScale = 1f - timeScaleFraction;

            float zoomTarget = 1.3f;

            float zoomTime = 1f;
            // Zoom bounces from the start zoom toward 1.3 over one real second, which is also how
            // long the SlowDown step lasts.
            float bounceFraction = MathHelpers.BounceTime(Mathf.Clamp01(m_ChestOpenSequenceTimer / zoomTime));

            m_ChestOpenSequenceZoom = Mathf.Lerp(m_ChestOpenSequenceCameraStartZoom, zoomTarget, bounceFraction);

            m_PostProcessRenderer.SetRenderMode(PostProcessRenderer.RenderMode.RadialBlur);

            // A triangle curve: intensity peaks at 1 when the bounce fraction is 0.5, and both
            // 0.25 and 0.75 give 0.5. The blur sample distance therefore peaks at 4.
            float speedLineIntensity = (bounceFraction > .5f) ? 1f - (bounceFraction - .5f) / .5f : bounceFraction / .5f;
            m_PostProcessRenderer.m_RadialSampleDist = 4f * speedLineIntensity;

            // Music pitch 0 holds the music still while time is frozen.
            SFXManager.SharedManager.m_InGameMusic.pitch = 0f;

            if (m_ChestOpenSequenceTimer > zoomTime)
            {
                // The chest is counted once the slow-down ends, and the timer restarts for the
                // Apply step. Time.timeScale stays at 0 until ZoomOut finishes.
                ++m_ChestsOpened;

                m_ChestOpenSequenceState = ChestOpenSequenceState.Apply;
                m_ChestOpenSequenceTimer = 0f;
            }
        }
        // Apply Powerup
        else if (m_ChestOpenSequenceState == ChestOpenSequenceState.Apply)
        {
            // Called on every frame of the Apply step, not just once.
            m_PlayerHorse.ApplyPowerUp(m_ActivePowerupChest.SelectedPowerupType);

            // Hold time for Apply: 1 s for Magnet and 0.5 s for everything else, Rocket included.
            float waitTime = 0.5f;
            if(m_ActivePowerupChest.SelectedPowerupType == ChestScript.PowerupType.Magnet)
            {
                waitTime = 1f;
            }
            else if(m_ActivePowerupChest.SelectedPowerupType == ChestScript.PowerupType.Rocket)
            {
                waitTime = 0.5f;
            }

            if(m_ChestOpenSequenceTimer > waitTime)
            {
                m_ChestOpenSequenceState = ChestOpenSequenceState.ZoomOut;
                m_ChestOpenSequenceTimer = 0f;
            }
        }
        // Zoom Out
        else if (m_ChestOpenSequenceState == ChestOpenSequenceState.ZoomOut)
        {
            float zoomOutTime = .3f;
            // Runs 1 to 0 over 0.3 s, so the zoom begins at 1.3 and eases back to the start zoom.
            float zoomOutFractionEased = 1f - MathHelpers.EaseValueInOut((Mathf.Clamp01(m_ChestOpenSequenceTimer / zoomOutTime)), 1f);
            float zoomTarget = 1.3f;

            m_ChestOpenSequenceZoom = Mathf.Lerp(m_ChestOpenSequenceCameraStartZoom, zoomTarget, zoomOutFractionEased);

            Vector3 cameraTarget = (CurrentPlayerPosition + m_ActivePowerupChest.m_LidLight.position) * 0.5f;
            cameraTarget.z = m_ChestOpenSequenceCameraStartPosition.z;
            // The position eases the other way, from the chest midpoint back to the captured
            // camera position, over the same 0.3 s.
            m_ChestOpenSequenceCameraPosition = Vector3.Lerp(cameraTarget, m_ChestOpenSequenceCameraStartPosition, MathHelpers.EaseValueInOut((Mathf.Clamp01(m_ChestOpenSequenceTimer / zoomOutTime)), 1f));

            // Same triangle as SlowDown: the speed lines rise again to full at the middle of the
            // zoom-out and fade to 0 at the end.
            float speedLineIntensity = (zoomOutFractionEased > .5f) ? 1f - (zoomOutFractionEased - .5f) / .5f : zoomOutFractionEased / .5f;
            m_PostProcessRenderer.m_RadialSampleDist = 4f * speedLineIntensity;

            if (m_ChestOpenSequenceTimer > zoomOutTime)
            {
                // Restores normal play: effects off, timer reset to 0 for the next chest, and time
                // back to full speed.
                m_PostProcessRenderer.SetRenderMode(PostProcessRenderer.RenderMode.Off);

                m_ChestOpenSequenceState = ChestOpenSequenceState.Inactive;
                m_ChestOpenSequenceTimer = 0f;
                Time.timeScale = 1f;

                // Rocket and Jockey power-ups resume music at a raised pitch of 1.3348, while the
                // others resume at 1.
                if (m_PlayerHorse.PowerUpState == ChestScript.PowerupType.Rocket || m_PlayerHorse.PowerUpState == ChestScript.PowerupType.Jockey)
                    SFXManager.SharedManager.m_InGameMusic.pitch = 1.3348f;
                else
                    SFXManager.SharedManager.m_InGameMusic.pitch = 1f;

                // Performs a pause that was requested during the sequence, now that the state is
                // Inactive and PauseButtonPressed will accept it.
                if (m_PauseOnChestSequenceFinish)
                {
                    PauseButtonPressed();
                    m_PauseOnChestSequenceFinish = false;
                }
            }
        }
    }

    void UpdateState()
    {
        // Scaled time, so the state timers stop while paused and slow down during hit pauses.
        m_StateTime += Time.deltaTime;

        switch (m_GameState)
        {
            case GameState.Playing:
            {
                m_GameTime += Time.deltaTime;

                // Two seconds into a run, the cove and the character select UI are switched off.
                if (m_GameTime > 2f)
                {
                    m_SeahorseCove.gameObject.SetActive(false);
                    m_CharacterSelect.SetActive(false);
                }

                // In a player's first game, the tutorial anchor is forced inactive after 30
                // seconds of play. CharacterSelect clears that force again.
                if (m_IsFirstGame && !m_TutorialAnchor.m_ForceInactive)
                {
                    if (m_GameTime > 30f)
                    {
                        m_TutorialAnchor.m_ForceInactive = true;
                        m_TutorialAnchor.GameStateChange();
                    }
                }

                break;
            }
            case GameState.LegalScreen:
            {
                // Start authenticating once
                if (!GameCenterInit.sm_HasDoneInitialAuthentication)
                {
                    GameCenterInit.BeginAuthentication();
                    // The flag is static, so authentication starts only once per app run even if
                    // the legal screen is entered again.
                    GameCenterInit.sm_HasDoneInitialAuthentication = true;
                }

                if (m_StateTime > 3f)
                {
                    // Moves the legal text onto the fade's sorting layer so it stays drawn during
                    // the fade to the second legal screen.
                    m_LegalText.renderer.sortingLayerName = "FadeToWhite";
                    m_LegalText.transform.GetChild(0).renderer.sortingLayerName = "FadeToWhite";
                    m_FadeToWhite.FadeToState(GameState.LegalScreen2);
                }
                break;
            }
            case GameState.LegalScreen2:
            {
                if (m_StateTime > 3f)
                {
                    // Stays at least 3 s, then waits for authentication to finish, giving up after
                    // 10 s in this state.
                    if ((GameCenterInit.sm_HasDoneInitialAuthentication &&
                        !GameCenterInit.sm_IsWaitingOnAuthentication) || m_StateTime > 10f)
                    {                        
                        // Puts the text back on the UI layer before the intro.
                        m_LegalText.renderer.sortingLayerName = "UI";
                        m_LegalText.transform.GetChild(0).renderer.sortingLayerName = "UI";
                        m_FadeToWhite.FadeToState(GameState.Intro);
                        Handheld.StopActivityIndicator();
                    }
                    else
                    {
                        // Sets the spinner style while authentication is still pending.
                        Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Large);
                    }
                }
                break;
            }
        }
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Handle any developer only events.
    //////////////////////////////////////////////////////////////////
    void UpdateDebug()
    {
        // Not called from Update here, so these inspector flags act only when UpdateDebug is
        // invoked.
        if (m_MoveToNextArea)
        {
            MoveToNextArea();
            m_MoveToNextArea = false;
        }

        if (m_ResetParallax)
        {
            if (OnRandomizeParallaxObjects != null)
                OnRandomizeParallaxObjects();

            m_ResetParallax = false;
        }
    }
    

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Event receiver for play button, switches to the
    //              Playing game state.
    //////////////////////////////////////////////////////////////////
    public void PlayButtonPressed()
    {
        // Nothing happens while a locked crate is shown.
        if (m_UnlockedHorses[(int)m_SelectedHorse])
        {
            SetGameState(GameState.Playing);
        }
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Event receiver for selecting the horse selection
    //              indicator arrows.
    //////////////////////////////////////////////////////////////////
    public void HorseSelectLeft()
    {
        // Steps back with wrap-around: Horace (0) minus 1 gives -1, which becomes Una, the last
        // real horse.
        m_SelectedHorse = m_SelectedHorse - 1;
        if ((int)m_SelectedHorse < 0)
            m_SelectedHorse = HorseType.Una;

        // true keeps the current rotation and ground height, so the new horse or crate appears in
        // the same pose.
        ReloadHorse(true);
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Event receiver for selecting the horse selection
    //              indicator arrows.
    //////////////////////////////////////////////////////////////////
    public void HorseSelectRight()
    {
        // Una plus 1 reaches Max, which wraps to Horace.
        m_SelectedHorse = m_SelectedHorse + 1;
        if (m_SelectedHorse >= HorseType.Max)
            m_SelectedHorse = HorseType.Horace;

        ReloadHorse(true);
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Event receiver for accessory selection indicator
    //              arrows.
    //////////////////////////////////////////////////////////////////
    public void AccessorySelectLeft()
    {
        // Only an unlocked horse with a live instance can change accessory. The new index is
        // stored in memory and in PlayerPrefs but is not flushed with Save here.
        if (m_PlayerHorse && m_UnlockedHorses[(int)m_SelectedHorse])
        {
            m_PlayerHorse.SelectAccessoryLeft();

            m_HorseAccessories[(int)m_SelectedHorse] = m_PlayerHorse.SelectedAccessoriesIndex;

            PlayerPrefs.SetInt(m_SelectedHorse.ToString() + "Accessories", m_PlayerHorse.SelectedAccessoriesIndex);
        }
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Event receiver for accessory selection indicator
    //              arrows.
    //////////////////////////////////////////////////////////////////
    public void AccessorySelectRight()
    {
        if (m_PlayerHorse && m_UnlockedHorses[(int)m_SelectedHorse])
        {
            m_PlayerHorse.SelectAccessoryRight();
            m_HorseAccessories[(int)m_SelectedHorse] = m_PlayerHorse.SelectedAccessoriesIndex;

            PlayerPrefs.SetInt(m_SelectedHorse.ToString() + "Accessories", m_PlayerHorse.SelectedAccessoriesIndex);
        }
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Displays the custom message box.
    //////////////////////////////////////////////////////////////////
    public void ShowMessageBox(string messageName, string yesButtonMessage, string noButtonMessage)
    {
        // Sorting order 15 puts the dimmer above the pause menu, which PauseButtonPressed places
        // at order 0.
        m_FadeToBlack.FadeToState(GameState.Max);
        m_FadeToBlack.renderer.sortingOrder = 15;

        m_MessageBox.m_MessageText.text = messageName;

        sm_DisplayingMessageBox = true;
        m_MessageBox.gameObject.SetActive(true);

        // The buttons carry method names, so the caller decides what yes and no do.
        m_MessageBox.m_YesButton.messageName = yesButtonMessage;
        m_MessageBox.m_NoButton.messageName = noButtonMessage;

        OnGameStateChanged();
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Hides the custom message box and switch back to
    //              whatever game/paused state was before the message
    //              box was displayed.
    //////////////////////////////////////////////////////////////////
    public void CancelMessageBox()
    {
        // Starts the dimmer fading back out. The message box object is not deactivated here.
        m_FadeToBlack.m_FadeState = FadeToWhite.FadeState.FadeFromWhite;

        sm_DisplayingMessageBox = false;

        OnGameStateChanged();
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Set the accessory as the current selected one.
    //////////////////////////////////////////////////////////////////
    public void SetAccessoryImage(string spriteName, Vector3 scale)
    {
        // The scale is applied even when there is no head. The sprite name must exist in the
        // collection of the head's sprite.
        m_AccessorySprite.scale = scale;

        if (m_PlayerHorse.Head)
        {
            m_AccessorySprite.SetSprite(m_PlayerHorse.Head.GetComponent<tk2dSprite>().Collection, spriteName);
        }
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Give yourself ridiculous amount of money.
    //////////////////////////////////////////////////////////////////
    public void CoinCheat()
    {
        Debug.LogWarning("Coin cheat pressed!");

        // Adds coins to the Soomla balance and sets "BestDifficulty" to 7 in the prefs.
        CurrencyStoreAssets.COIN_CURRENCY.Give(10000);

        PlayerPrefs.SetInt("BestDifficulty", 7);
        PlayerPrefs.Save();
        
        UpdateCoinStashText();
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Call when spending coins (ex: buying a horse)
    //////////////////////////////////////////////////////////////////
    public void SpendCoins(int amount)
    {
        // Lowers only the local m_TotalCoins and saves it; the text shown is the Soomla balance,
        // which this call does not change.
        m_TotalCoins -= amount;
        UpdateCoinStashText();
        SaveGame();
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Call when adding coins (ex: buying a coin bag)
    //////////////////////////////////////////////////////////////////
    public void AddCoins(int amount)
    {
        // A zero amount is ignored. Otherwise the coins go to the Soomla balance and the stash
        // text is refreshed.
        if (amount == 0)
            return;

        CurrencyStoreAssets.COIN_CURRENCY.Give(amount);
        UpdateCoinStashText();
    }

    //////////////////////////////////////////////////////////////////////////////
    // Fades the game back to the character select screen.
    //////////////////////////////////////////////////////////////////////////////
    public void ShopBackPressed()
    {
        m_FadeToWhite.FadeToState(GameState.CharacterSelect);
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Event receiver for shop button.
    //////////////////////////////////////////////////////////////////
    public void ShopPressed()
    {
        // Guarding against Shop stops a second fade and a second music-filter coroutine while
        // already in the shop.
        if (CurrentGameState != GameState.Shop)
        {
            m_FadeToWhite.FadeToState(GameState.Shop);
            // The coroutine is started by name on SFXManager, so the name must match a coroutine
            // there.
            SFXManager.SharedManager.StartCoroutine("FadeInMenuMusicFilter");
        }
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Event receiver for options button.
    //////////////////////////////////////////////////////////////////
    public void OptionsPressed()
    {
        m_FadeToWhite.FadeToState(GameState.Options);
        SFXManager.SharedManager.StartCoroutine("FadeInMenuMusicFilter");
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Event receiver for trophy button.
    //////////////////////////////////////////////////////////////////
    public void TrophiesPressed()
    {
        // Without sign-in, shows a spinner, turns off all tk2d buttons and starts authentication.
        // Setting both flags makes OnAuthenticationComplete open achievements.
        if (!Social.localUser.authenticated)
        {
            Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Large);
            tk2dButton.sm_AllButtonsInvalid = true;
            m_AuthenticatingForTrophies = true;
            m_AuthenticatingForAchievements = true;
            GameCenterInit.BeginAuthentication();
        }
        else
        {
            Social.ShowAchievementsUI();
        }
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Event receiver for leaderboard button.
    //////////////////////////////////////////////////////////////////
    public void PodiumPressed()
    {
        if (!Social.localUser.authenticated)
        {
            Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Large);
            tk2dButton.sm_AllButtonsInvalid = true;
            m_AuthenticatingForTrophies = true;
            // Same as the trophy path, but with the achievements flag false, so a successful
            // sign-in opens the leaderboard.
            m_AuthenticatingForAchievements = false;
            GameCenterInit.BeginAuthentication();
        }
        else
        {
            Social.ShowLeaderboardUI();
        }
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Event receiver for when the game center completes
    //              authentication.
    //////////////////////////////////////////////////////////////////
    public void OnAuthenticationComplete()
    {
        // Only requests from the trophy or leaderboard buttons set this flag, so the first sign-in
        // on the legal screen opens no UI.
        if(m_AuthenticatingForTrophies)
        {
            m_AuthenticatingForTrophies = false;
            Handheld.StopActivityIndicator();

            // A successful sign-in opens whichever UI was asked for. On failure the error sound
            // plays.
            if (Social.localUser.authenticated && m_AuthenticatingForAchievements)
                Social.ShowAchievementsUI();
            else if (Social.localUser.authenticated)
                Social.ShowLeaderboardUI();
            else
                SFXManager.SharedManager.PlayError();

            // Buttons come back in every outcome once a button-requested authentication ends.
            tk2dButton.sm_AllButtonsInvalid = false;
        }
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Update the text that displays how many coins the
    //              player has in stash.
    //////////////////////////////////////////////////////////////////
    void UpdateCoinStashText(bool updateCharacterSelect = false)
    {
        // The balance comes from Soomla. The character select text changes only when asked, so
        // BounceCoinStash can reveal a new total with animation.
        int balance = CurrencyStoreAssets.COIN_CURRENCY.GetBalance();

        if(m_CoinStashText)
        {
            m_CoinStashText.text = balance.ToString();
        }
        
        if (updateCharacterSelect)
            m_CharacterSelectCoinStashText.text = balance.ToString();

        if (OnCoinStashChanged != null)
            OnCoinStashChanged();
    }

    public void ReportScore(int score)
    {
        if (Social.localUser.authenticated)
        {
            // Nothing is sent without sign-in. The score is widened to long, and the outcome is
            // only logged by ProcessScoreReport.
            Social.ReportScore((long) score, "YOUR_LEADERBOARD_ID", ProcessScoreReport);
        }
    }

    void ProcessScoreReport(bool success)
    {
        if (!success)
        {
            Debug.Log("Score did not process successfully!");
        }
        else
        {
            Debug.Log("Score processed successfully!");
        }
    }

    IEnumerator BounceCoinStash()
    {
        bool hasPlayedSound = false;

        // WaitForSeconds uses scaled time, but the bounce below is timed with
        // realtimeSinceStartup.
        yield return new WaitForSeconds(1f);

        float bounceSize = .15f;
        float bounceTime = .2f;
        Vector3 defaultScale = new Vector3(.8f, .8f, 1f);
        float startScale = (m_CharacterSelectCoinStashText.transform.parent.localScale.x);
        
        float t0 = Time.realtimeSinceStartup;
        Vector3 scale = defaultScale;
        // A 0.2 s squash-and-stretch in thirds. At the end of the first third Y is 1.15 and X
        // 0.85, and with the 0.8 base the scale becomes (0.68, 0.92).
        for(float t = 0f; t < bounceTime; t = Time.realtimeSinceStartup - t0)
        {
            float normalized = Mathf.Clamp01(t / bounceTime);

            float scaleX = 1f;
            float scaleY = 1f;
            float lerpFrac = 0f;

            if (normalized < .333f) // lerp from non-scaled to taller ( 1.1)
            {
                lerpFrac = normalized / .333f;
                scaleY = Mathf.Lerp(startScale, 1f + 1f * bounceSize, lerpFrac);
                scaleX = Mathf.Lerp(startScale, 1f - 1f * bounceSize, lerpFrac);
            }
            else if(normalized < .666f) //lerp from tall to short
            {
                // On the first frame of the middle third, the text switches to the new balance and
                // the coin sound plays once.
                if(!hasPlayedSound)
                {
                    m_CharacterSelectCoinStashText.text = CurrencyStoreAssets.COIN_CURRENCY.GetBalance().ToString();
                    SFXManager.SharedManager.PlaySFX(ref SFXManager.SharedManager.m_CoinCollect);
                    hasPlayedSound = true;
                }

                lerpFrac = (normalized - .333f) / .333f;
                scaleY = Mathf.Lerp(1f + 1f * bounceSize, 1f - 1f * bounceSize, lerpFrac);
                scaleX = Mathf.Lerp(1f - 1f * bounceSize, 1f + 1f * bounceSize, lerpFrac);
            }
            else //lerp from short to non-scaled
            {
                lerpFrac = ((normalized - .666f) / .333f);
                scaleY = Mathf.Lerp(1f - 1f * bounceSize, 1f, lerpFrac);
                scaleX = Mathf.Lerp(1f + 1f * bounceSize, 1f, lerpFrac);
            }
            
            scale = new Vector3(defaultScale.x * scaleX, defaultScale.y * scaleY, defaultScale.z);
            m_CharacterSelectCoinStashText.transform.parent.localScale = scale;

            // The colour tints toward (1, 0.5, 0.5), reaching it at the halfway point, and returns
            // to white by the end.
            if (normalized < .5f)
            {
                m_CharacterSelectCoinStashText.color = Color.Lerp(Color.white, new Color(1f, .5f, .5f), normalized / .5f);
            }
            else
            {
                m_CharacterSelectCoinStashText.color = Color.Lerp(Color.white, new Color(1f, .5f, .5f), 1f - (normalized - .5f) / .5f);
            }

            // Yields for one frame, then reads the real time again.
            yield return 0;
        }

        // Snaps back to the exact base scale and white, since the last frame can stop short of
        // normalized 1.
        m_CharacterSelectCoinStashText.transform.parent.localScale = defaultScale;
        m_CharacterSelectCoinStashText.color = Color.white;
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Event receiver for restarting the game when the
    //              restart button is pressed.
    //////////////////////////////////////////////////////////////////
    public void RestartButtonPressed()
    {
        // Starts the dimmer fading out along with the white fade to character select, whose entry
        // code resets the run.
        m_FadeToBlack.m_FadeState = FadeToWhite.FadeState.FadeFromWhite;
        m_FadeToWhite.FadeToState(GameState.CharacterSelect);
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Event receiver for the monkey being hit by horse.
    //////////////////////////////////////////////////////////////////
    public void OnMonkeyHit()
    {
        m_MonkeysHit++;
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Event receiver for pause button, pauses the game.
    //////////////////////////////////////////////////////////////////
    public void PauseButtonPressed()
    {
        // During a chest sequence the press is remembered and carried out when ZoomOut finishes.
        if (m_ChestOpenSequenceState == ChestOpenSequenceState.Inactive)
        {
            // Pausing needs a horse with its engine on and no white fade on screen, so menus and
            // transitions cannot be paused.
            if(m_PlayerHorse && m_PlayerHorse.m_IsEngineOn && !m_FadeToWhite.renderer.enabled)
            {
                if(!sm_Paused)
                {
                    // Order 0 puts the dimmer below the pause menu. ShowMessageBox raises it to
                    // 15.
                    m_FadeToBlack.renderer.sortingOrder = 0;
                    m_FadeToBlack.FadeToState(GameState.Max);

                    m_PauseMenu.gameObject.SetActive(true);

                    // A time scale of 0 stops scaled time, so UpdateState's timers and the
                    // hit-pause countdown halt.
                    Time.timeScale = 0f;
                    sm_Paused = true;

                    OnGameStateChanged();
                }
                else
                {
                    m_FadeToBlack.m_FadeState = FadeToWhite.FadeState.FadeFromWhite;

                    // While "DebugCameraEnabled" is 1, resuming turns on the debug camera, and
                    // this branch does not set Time.timeScale.
                    if(PlayerPrefs.GetInt("DebugCameraEnabled") == 1)
                    {
                        m_GameCamera.EnableDebugCamera();
                    }
                    else
                    {
                        m_GameCamera.ResetDebugCamera();
                        m_GameCamera.m_DebugCameraActive = false;
                        Time.timeScale = 1f;
                    }

                    sm_Paused = false;

                    OnGameStateChanged();
                }
            }
        }
        else
        {
            m_PauseOnChestSequenceFinish = true;
        }
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Interpolates to the target color for the sky which
    //              will transition the color of the sky as well as
    //              the particle effects associated with it.
    //////////////////////////////////////////////////////////////////
    public void UpdateSky()
    {
        // Listeners on OnStartSkyInterpolation start the sky colour change. CharacterSelect calls
        // this after ResetGame sets the area.
        if (OnStartSkyInterpolation != null)
            OnStartSkyInterpolation();
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Temporarily pauses the game and optionally applies
    //              screen shake.
    //////////////////////////////////////////////////////////////////
    public void TriggerHitPause(bool applyScreenShake)
    {
        // A pause already running is not lengthened, so repeated hits during it keep the original
        // end time.
        if(m_HitPauseTimer <= 0f)
        {
            m_HitPauseTimer = m_HitPauseTime;
        }
        
        if(applyScreenShake)
        {
            // Shakes the camera and plays the hit sound, panned by the player's x within the
            // camera view.
            m_GameCamera.TriggerScreenShake(m_HitPauseShakeStrength, m_HitPauseShakeDuration, GameCamera.ScreenShakeCause.Collision);

            if (applyScreenShake)
                SFXManager.SharedManager.m_HorseHit.Play(SFXManager.SharedManager.SFXVolume, CalculateSoundPan(m_CurrentPlayerPosition.x));
        }
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Calculates the sound pan which determines if a 
    //              sound equalizes off to the left or right speakers.
    //////////////////////////////////////////////////////////////////
    public float CalculateSoundPan(float xCoord)
    {
        // Maps the camera's left edge to -1 and its right edge to +1. With the camera at x 10 and
        // width 20, x 5 gives 0.25 and a pan of -0.5, and off-screen points clamp.
        return -1f + 2f * Mathf.Clamp01((xCoord - (m_GameCameraTransform.position.x - m_CameraWidth * 0.5f)) / m_CameraWidth);
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Calculates the sound pan without clamping the
    //              value.
    //////////////////////////////////////////////////////////////////
    public float CalculateUnClampedSoundPan(float xCoord)
    {
        // The same mapping without clamping: with the camera at x 10 and width 20, x 25 gives 1.5.
        return -1f + 2f * (xCoord - (m_GameCameraTransform.position.x - m_CameraWidth * 0.5f)) / m_CameraWidth;
    }


    //////////////////////////////////////////////////////////////////
    //  Purpose:    Triggers a hit pause as well as screen shake.
    //////////////////////////////////////////////////////////////////
    public void TriggerDeathPause()
    {
        // Unlike TriggerHitPause, this always replaces the timer, so a death pause overrides a hit
        // pause that is still running.
        m_HitPauseTimer = m_DeadPauseTime;
        m_GameCamera.TriggerScreenShake(m_DeadPauseShakeStrength, m_DeadPauseShakeDuration, GameCamera.ScreenShakeCause.Death);

        m_GameCamera.OnDeathSequenceActivate();
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Checks whether the position lies within the
    //              visible width of the game camera.
    //////////////////////////////////////////////////////////////////
    public bool ShouldTriggerParticleEffect(float xCoord)
    {
        // Strictly inside the visible width; a point exactly on an edge returns false.
        if (xCoord > m_GameCameraTransform.position.x - m_CameraWidth * 0.5f)
            if(xCoord < m_GameCameraTransform.position.x + m_CameraWidth * 0.5f)
                return true;

        return false;
    }

    public bool ShouldCleanupParticleEffect(float xCoord)
    {
        // True while x is within one full camera width of the camera centre, which is half a
        // screen beyond each visible edge.
        if (xCoord > m_GameCameraTransform.position.x - m_CameraWidth)
            if (xCoord < m_GameCameraTransform.position.x + m_CameraWidth)
                return true;

        return false;
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Checks to see if the very large object should be
    //              destroyed.
    //////////////////////////////////////////////////////////////////
    public bool ShouldCleanupPhysicsObject(Vector2 position)
    {
        Vector3 cameraPosition = m_GameCameraTransform.position;

        // True when the object is more than one width behind the camera centre or three widths
        // ahead, below y -2, or more than 30 above the camera.
        if (position.x < cameraPosition.x - m_CameraWidth ||
            position.x > cameraPosition.x + m_CameraWidth * 3f ||
            position.y < -2f ||
            position.y > cameraPosition.y + 30f)
            return true;

        return false;
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Resets gameplayish variables.
    //////////////////////////////////////////////////////////////////
    void ResetGame()
    {
        // The "startStage" pref sets both index and difficulty: a value of 2 starts at difficulty
        // Hard, and the sky supplies the matching area type.
        m_CurrentAreaIndex = PlayerPrefs.GetInt("startStage", 0);
        m_Difficulty = m_CurrentAreaIndex;
        m_CurrentAreaType = m_Sky.GetAreaType(m_CurrentAreaIndex);
        Time.timeScale = 1f;
        m_PauseOnChestSequenceFinish = false;
        m_DistanceTravelled = 0f;

        m_HighestJump = 0f;
        m_MonkeysHit = 0;
        m_ChestsOpened = 0;
        // Clears pause and time scale directly, so a run never starts frozen, even after leaving
        // mid-pause.
        sm_Paused = false;
        m_HasGameStarted = false;
    }

    //////////////////////////////////////////////////////////////////
    //  Purpose:    Sets the new game state.
    //////////////////////////////////////////////////////////////////
    public void SetGameState(GameState newState)
    {
        // Setting the current state again does nothing, not even the change event.
        if (m_GameState != newState) 
        {
            m_PrevGameState = m_GameState;
            m_GameState = newState;
            
            switch (newState)
            {
                case GameState.Tutorial:
                {
                    // Tutorial and CharacterSelect both remove the intro-only objects, since
                    // either can follow the intro.
                    if (m_PressStartScreen != null)
                    {
                        Destroy(m_PressStartScreen);
                        m_PressStartScreen = null;
                    }

                    if (m_SeahorseCoveIntroOnly)
                    {
                        Destroy(m_SeahorseCoveIntroOnly.gameObject);
                        m_SeahorseCoveIntroOnly = null;
                    }

                    if (m_LegalScreen != null)
                    {
                        Destroy(m_LegalScreen);
                        m_LegalScreen = null;
                        // m_LegalText is dropped with its screen, and Intro reads it, so Intro
                        // must come before any state that destroys the legal screen.
                        m_LegalText = null;
                    }

                    m_OptionsScreen.SetActive(false);

                    SFXManager.SharedManager.StartCoroutine("FadeInMenuMusicWithFilter", 1f);

                    // The intro camera sequence is turned off before the horse loads for the
                    // tutorial.
                    m_GameCamera.m_IntroCameraSequence.enabled = false;
                    LoadTutorial();
                    // Loaded here, which is why CharacterSelect skips ReloadHorse when it follows
                    // Tutorial.
                    ReloadHorse(false);
                    break;
                }
                case GameState.Intro:
                    {
                        m_GameOverScreen.gameObject.SetActive(false);
                        m_LegalText.transform.parent.gameObject.SetActive(false);
                        SetMaterialTintFraction(1f);
                        UpdateCoinStashText(true);
                        m_Camera.enabled = true;

                        break;
                    }
                case GameState.CharacterSelect:
                {
                    // Entering CharacterSelect resets a run: it removes the tutorial and intro
                    // objects, restores the cove, camera and fades, resets gameplay values and
                    // refreshes coins and unlocks.
                    DestroyTutorial();

                    if(m_PressStartScreen != null)
                    {
                        Destroy(m_PressStartScreen);
                        m_PressStartScreen = null;
                    }

                    if (m_SeahorseCoveIntroOnly)
                    {
                        Destroy(m_SeahorseCoveIntroOnly.gameObject);
                        m_SeahorseCoveIntroOnly = null;
                    }

                    if(m_LegalScreen != null)
                    {
                        Destroy(m_LegalScreen);
                        m_LegalScreen = null;
                        m_LegalText = null;
                    }
                    if(m_ShopNewText)
                    {
                        // The "New" badge is shown only while the "ShowNewIcon" pref is 1, and
                        // entering Shop clears it.
                        m_ShopNewText.SetActive(PlayerPrefs.GetInt("ShowNewIcon", 0) == 1);
                    }
                    m_UnlockScreen.gameObject.SetActive(false);

                    if(PlayerPrefs.GetInt("GamesPlayed", 0) == 0)
                    {
                        m_ShopButton.SetActive(false);
                        m_LeaderboardButton.SetActive(false);
                        m_LeaderboardButton2.SetActive(false);
                    }
                    else
                    {
                        m_ShopButton.SetActive(true);
                        m_LeaderboardButton2.SetActive(true);
                        m_LeaderboardButton.SetActive(true);
                    }

                    if(m_PrevGameState == GameState.Shop)
                    {
                        // Stops the in-app billing service that entering Shop started.
                        SoomlaStore.StopIabServiceInBg();
                    }

                    m_CoinRing.gameObject.SetActive(false);

                    m_Shop.SetActive(false);
                    m_OptionsScreen.SetActive(false);
                    m_Camera.enabled = true;
                    SetMaterialTintFraction(1f);
                    // Sets the dimmer's target fraction to -1 and its fade speed to 5.
                    m_FadeToBlack.m_TargetFraction = -1f;
                    m_FadeToBlack.m_FadeSpeed = 5f;

                    m_CharacterSelect.SetActive(true);
                    m_SeahorseCove.gameObject.SetActive(true);
                    m_SeahorseCoveWaterFallSound.enabled = true;
                    m_TutorialAnchor.m_ForceInactive = false;
                    m_SeahorseCoveWaterFallSound.m_VolumeRangeScale = 5f;
                    m_GameOverScreen.gameObject.SetActive(false);
                    m_Sky.m_RainEffect.Stop();
                    m_Sky.m_RainEffect.Clear();


                    m_GameCamera.ResetShake();
                    m_PauseMenu.gameObject.SetActive(false);
                    m_LightningBolts.gameObject.SetActive(false);

                    if (m_SeahorseCoveExtraIsland != null)
                        m_SeahorseCoveExtraIsland.gameObject.SetActive(false);

                    // Debug camera settings do not carry into the next run.
                    PlayerPrefs.SetInt("DebugCameraEnabled", 0);
                    m_GameCamera.ResetDebugCamera();
                    m_GameCamera.m_DebugCameraActive = false;
                    Time.timeScale = 1f;

                    ResetGame();


                    // Coming from Tutorial, the horse was already loaded on entry to Tutorial.
                    if (m_PrevGameState != GameState.Tutorial)
                    {
                        ReloadHorse(false);
                    }

                    UpdateSky();
                    UpdateCoinStashText(false);
                    UpdateUnlockedHorses();

                    // Needs m_PlayerHorse to be set. The accessory picker is shown only when the
                    // horse has more than one accessory.
                    m_AccessorySprite.transform.parent.gameObject.SetActive(m_PlayerHorse.GetNumAvailableAccessories() > 1);
                    m_PostProcessRenderer.SetRenderMode(PostProcessRenderer.RenderMode.Off);

                    PlayerPrefs.Save();

                    // The text must hold a plain integer. After a game over, a changed total such
                    // as 120 becoming 150 is revealed by BounceCoinStash; from other states it is
                    // set directly.
                    if (int.Parse(m_CharacterSelectCoinStashText.text) != CurrencyStoreAssets.COIN_CURRENCY.GetBalance())
                    {
                        if (m_PrevGameState == GameState.GameOver)
                            StartCoroutine("BounceCoinStash");
                        else
                            m_CharacterSelectCoinStashText.text = CurrencyStoreAssets.COIN_CURRENCY.GetBalance().ToString();
                    }

                    break;
                }
                case GameState.Shop:
                    {
                        // Billing runs in the background only while the shop is open.
                        SoomlaStore.StartIabServiceInBg();

                        m_Shop.gameObject.SetActive(true);
                        PlayerPrefs.SetInt("ShowNewIcon", 0);
                        PlayerPrefs.Save();
                        m_UnlockScreen.gameObject.SetActive(true);
                        UpdateCoinStashText(false);
                        // The world camera is switched off behind the shop and options screens and
                        // switched back on by CharacterSelect.
                        m_Camera.enabled = false;
                        break;
                    }
                case GameState.Options:
                    {
                        m_OptionsScreen.gameObject.SetActive(true);
                        m_Camera.enabled = false;
                        break;
                    }
                case GameState.Trophies:
                    {
                        m_TrophiesScreen.gameObject.SetActive(true);
                        break;
                    }
                case GameState.GameOver:
                    {
                        int gamesPlayed = PlayerPrefs.GetInt("GamesPlayed", 0);
                        // The first finished game switches the tutorial off, and the count then
                        // reaches 1, which unlocks arrows and buttons on CharacterSelect.
                        if (gamesPlayed == 0)
                        {
                            PlayerPrefs.SetInt("tutorialEnabled", 0);
                        }

                        PlayerPrefs.SetInt("GamesPlayed", gamesPlayed + 1);
                        PlayerPrefs.Save();
                        // A run from x 3 to x 153 gives a distance of 150.
                        m_DistanceTravelled = m_CurrentPlayerPosition.x - m_HorseStartPosition;
                        m_GameOverScreen.gameObject.SetActive(true);
                        // Dims the world to 0.8 behind the game over screen at speed 1.
                        m_FadeToBlack.FadeToFraction(.8f);
                        m_FadeToBlack.renderer.sortingOrder = 0;
                        m_FadeToBlack.m_FadeSpeed = 1f;
                        SFXManager.SharedManager.m_GameOverSound.volume = SFXManager.SharedManager.SFXVolume;
                        SFXManager.SharedManager.m_GameOverSound.Play();
                        break;
                    }
                case GameState.Playing:
                    {
                        if (PlayerPrefs.GetInt("GamesPlayed", 0) == 0)
                        {
                            m_IsFirstGame = true;
                        }

                        // Popup text follows the "popupTextEnabled" pref, which is on by default.
                        PopupTextManager.sm_PopupTextManager.m_IsEnabled = PlayerPrefs.GetInt("popupTextEnabled", 1) == 1;

                        if (!m_HasGameStarted)
                            OnGameStarted();

                        PlayerPrefs.SetInt("Selected Horse", (int)m_SelectedHorse);
                        PlayerPrefs.Save();
                        m_PlayerHorse.SwitchEngineOn();
                        m_ScoreText.text = "x 0";
                        m_ScoreText.Commit();
                        m_GameTime = 0f;
                        m_HasReportedJumpAchievment = false;
                        m_HasGameStarted = true;
                        // The run's starting x. GameOver measures DistanceTravelled from it.
                        m_HorseStartPosition = m_CurrentPlayerPosition.x;
                        m_Invincible = PlayerPrefs.GetInt("invincibility", 0) == 1;
                        m_LockStage = PlayerPrefs.GetInt("lockStage", 0) == 1;
                        m_WobblesEnabled = PlayerPrefs.GetInt("lowQualityGFX", 0) == 0;
                        SFXManager.SharedManager.m_ShowDebugMixer = PlayerPrefs.GetInt("sfxMixerEnabled", 0) == 1;
                        m_LevelComponentManager.gameObject.SetActive(true);
                        // Starts the difficulty timer at the start of the run.
                        m_LastDifficultySwitchTime = Time.time;

                        if(m_MonkeyShip)
                        {
                            m_MonkeyShip.gameObject.SetActive(false);
                        }
                        break;
                    }
            }

            // The state timer resets after the entry code, and listeners hear the change last,
            // with the new and previous states already set.
            m_StateTime = 0f;
            
            if(OnGameStateChanged != null)
                OnGameStateChanged();
        }
    }

    void LoadTutorial()
    {
        // The fish is created only once and placed at a fixed offset from the UI camera, at z 0
        // and scale 0.45. Clearing "tutorialEnabled" stops the intro leading to the tutorial
        // again.
        if (!m_TutorialFish)
        {
            string prefabName = "Prefabs/Tutorial/Tutorial Fish";
            Object prefab = Resources.Load(prefabName);
            m_TutorialFish = (GameObject)Instantiate(prefab);
            Vector3 pos = m_UICamera.transform.position + new Vector3(3.597027f, -2.946573f, 0f);
            pos.z = 0;
            m_TutorialFish.transform.position = pos;
            m_TutorialFish.transform.localScale = new Vector3(.45f, .45f, 1f);

            PlayerPrefs.SetInt("tutorialEnabled", 0);
        }
    }

    void DestroyTutorial()
    {
        // Destroying the object leaves the field on a destroyed object, which Unity's bool check
        // treats as missing, so LoadTutorial can create it again.
        if (m_TutorialFish)
            Destroy(m_TutorialFish);
    }
    
    void ReloadHorse(bool preserveRotation)
    {
        // floppyPosY records a ground height for a crate that replaces the horse. It stays null
        // when the pose is not preserved, and the crate then uses the spawn height.
        float? floppyPosY = null;
        Vector3 horseEuler = Vector3.zero;
        Vector3 crateEuler = Vector3.zero;
        bool destroyedHorse = false;
        if (m_PlayerTransform != null)
        {
            if (preserveRotation)
            {
                var wheelCollider = m_PlayerHorse.GetComponent<CircleCollider2D>();
                // The bottom of the wheel collider: with y 2, centre y -0.5 and radius 0.5, this
                // gives 1.0.
                floppyPosY = m_PlayerTransform.position.y + wheelCollider.center.y - wheelCollider.radius;
                horseEuler = m_PlayerTransform.eulerAngles;
            }

            destroyedHorse = true;
            Destroy(m_PlayerTransform.gameObject);
        }

        if (m_PlayerCrate != null)
        {
            // If a crate is already shown and the new horse is also locked, only the crate's label
            // sprite changes. The method returns early, with no asset unload and no
            // OnHorseReloaded.
            if (!m_UnlockedHorses[(int)m_SelectedHorse])
            {
                var sprite = m_PlayerCrate.GetComponent<tk2dSprite>();
                sprite.SwapSprite(sprite.GetSpriteIdByName(m_SelectedHorse.ToString() + "LockedCrate"));
                return;
            }

            if (preserveRotation)
            {
                // For a crate the saved height is its own y, so no offset is added below.
                floppyPosY = m_PlayerCrate.transform.position.y;
                horseEuler = m_PlayerCrate.transform.eulerAngles;
            }

            Destroy(m_PlayerCrate);
        }
        
        if(m_UnlockedHorses[(int)m_SelectedHorse])
        {
            // The prefab path is the enum name, so each HorseType must have a matching prefab
            // under Resources.
            string prefabName = "Prefabs/Horses/" + m_SelectedHorse.ToString();
            Object prefab = Resources.Load(prefabName);
            GameObject loadedHorse = (GameObject)Instantiate(prefab);
            m_PlayerTransform = loadedHorse.transform;

            Vector3 spawnPos = m_HorseSpawnPosition.position;

            m_PlayerHorse = loadedHorse.GetComponent<Horse>();
            // The height comes from the horse itself. The rotation is either preserved or zero.
            spawnPos.y = m_PlayerHorse.GetDesiredCharacterSelectHeight(spawnPos);
            m_PlayerTransform.position = spawnPos;
            m_PlayerTransform.eulerAngles = horseEuler;


            m_PlayerRigidBody = loadedHorse.GetComponent<Rigidbody2D>();
            m_PlayerTransform.gameObject.SetActive(true);
            
            // Restores the accessory saved for this horse.
            m_PlayerHorse.SelectedAccessoriesIndex = m_HorseAccessories[(int)m_SelectedHorse];
        }
        else
        {
            string prefabLocked = "Prefabs/Horses/Horse Locked Crate";

            Object prefab = Resources.Load(prefabLocked);
            m_PlayerCrate = (GameObject)Instantiate(prefab);


            Vector3 spawnPos = m_HorseSpawnPosition.position;
            if(floppyPosY != null)
            {
                spawnPos.y = (float)floppyPosY;
                if(destroyedHorse)
                {
                    // When a crate replaces a horse, it is raised 1.025 above the wheel bottom: a
                    // bottom of 1.0 puts it at 2.025.
                    spawnPos.y += 1.025f;
                }
            }
            m_PlayerCrate.transform.position = spawnPos;

            m_PlayerCrate.transform.eulerAngles = horseEuler;

            var sprite = m_PlayerCrate.GetComponent<tk2dSprite>();
            // The locked crate shows the label for the selected horse, named like
            // "ClintLockedCrate".
            sprite.SwapSprite(sprite.GetSpriteIdByName(m_SelectedHorse.ToString() + "LockedCrate"));
        }

        // Releases assets of the destroyed horse or crate now that no scene object uses them.
        Resources.UnloadUnusedAssets();

        if (OnHorseReloaded != null)
            OnHorseReloaded();
    }

    public void CoinPileBought()
    {
        // Starts the Soomla purchase of the coin pack. Coins arrive through the balance-changed
        // event.
        CurrencyStoreAssets.HUND_COIN_PACK.Buy(CurrencyStoreAssets.HUND_COIN_PACK.ItemId);
    }

    ////////////////////////////////////////////////////////////////////////////////////
    // Sets the "New" flag on the shop icon to be true since a new horse was purchased.
    ////////////////////////////////////////////////////////////////////////////////////
    public void ShowNewIcon()
    {
        // Not flushed here. CharacterSelect reads the key, and its entry code calls
        // PlayerPrefs.Save.
        PlayerPrefs.SetInt("ShowNewIcon", 1);
    }


    public void SpawnMonkeyShip(float duration, MonkeyShip.BoatType boatType)
    {
        if (m_MonkeyShip)
        {
            // Restarts the ship's tracking with a new duration.
            m_MonkeyShip.m_BoatState = MonkeyShip.BoatState.TrackPlayer;
            m_MonkeyShip.m_RemainingDuration = duration;
            m_MonkeyShip.m_StateTimer = 0f;
            
            m_MonkeyShip.m_ChestParticleSystem.gameObject.SetActive(false);

            m_MonkeyShip.m_BoatType = boatType;
            // Each boat type turns on its own parts and turns off all the others, so leftovers
            // from an earlier spawn never show.
            switch(boatType)
            {
                case MonkeyShip.BoatType.Cannon:
                {
                    m_MonkeyShip.m_Cannon.gameObject.SetActive(true);
                    m_MonkeyShip.m_ChestMonkey.gameObject.SetActive(false);
                    m_MonkeyShip.m_Chest.gameObject.SetActive(false);
                    m_MonkeyShip.m_TrapDoor.gameObject.SetActive(false);
                    m_MonkeyShip.m_MineEmitter.gameObject.SetActive(false);
                    m_MonkeyShip.m_BoomboxMonkey.gameObject.SetActive(false);
                    break;
                }
                case MonkeyShip.BoatType.Chest:
                {
                    m_MonkeyShip.m_Cannon.gameObject.SetActive(false);
                    m_MonkeyShip.m_ChestMonkey.gameObject.SetActive(true);
                    m_MonkeyShip.m_Chest.gameObject.SetActive(true);
                    m_MonkeyShip.m_TrapDoor.gameObject.SetActive(false);
                    m_MonkeyShip.m_MineEmitter.gameObject.SetActive(false);
                    m_MonkeyShip.m_BoomboxMonkey.gameObject.SetActive(false);
                    break;
                }
                case MonkeyShip.BoatType.Mines:
                {
                    m_MonkeyShip.m_Cannon.gameObject.SetActive(false);
                    m_MonkeyShip.m_ChestMonkey.gameObject.SetActive(false);
                    m_MonkeyShip.m_Chest.gameObject.SetActive(false);
                    m_MonkeyShip.m_TrapDoor.gameObject.SetActive(true);
                    m_MonkeyShip.m_MineEmitter.gameObject.SetActive(true);
                    m_MonkeyShip.m_BoomboxMonkey.gameObject.SetActive(true);
                    break;
                }
            }

            // Set offset pos slightly to right so it won't be detected on its first frame.
            m_MonkeyShip.m_TrackingAdditionalOffset = 6f;

            // Set position in shadow's pos + offset.
            Transform shipTransform = m_MonkeyShip.transform;
            Vector3 pos = shipTransform.position;
            // Places the ship one camera width right of the camera centre, which is half a screen
            // beyond the right edge.
            pos.x = m_GameCameraTransform.position.x + m_CameraWidth;
            shipTransform.position = pos;

            // Synchronize shadow with main.
            Transform shadowTransform = m_MonkeyShip.m_PhysicsBody.transform;
            // The physics body is moved onto the ship's pose before both are activated.
            shadowTransform.position = shipTransform.position;
            shadowTransform.eulerAngles = shipTransform.eulerAngles;

            // Activate shadow and ship.
            m_MonkeyShip.m_PhysicsBody.gameObject.SetActive(true);
            // The captured figure is hidden when the player rides Una.
            m_MonkeyShip.m_UniCaptured.gameObject.SetActive(m_SelectedHorse != HorseType.Una);
            m_MonkeyShip.gameObject.SetActive(true);
        }
    }

    public void GetWorldStartEndPositions(ref float start, ref float end)
    {
        // Computed from the camera directly rather than from the cached fields, so it gives
        // correct values even before the first Update.
        float orthographicHeight = 2f * m_Camera.orthographicSize;
        float screenWidth = orthographicHeight * m_Camera.aspect;
        start = m_GameCameraTransform.position.x - screenWidth * 0.5f;
        end = m_GameCameraTransform.position.x + screenWidth * 0.5f;
    }

    public void MoveToNextArea()
    {
        // Locking the stage freezes area and difficulty. Otherwise both go up by one, the area
        // type comes from the sky, and listeners get +1.
        if(!m_LockStage)
        {
            m_CurrentAreaIndex++;
            m_Difficulty++;
            m_LastDifficultySwitchTime = Time.time;
            m_CurrentAreaType = m_Sky.GetAreaType(m_CurrentAreaIndex);

            if (OnAreaTypeChanged != null)
                OnAreaTypeChanged(1);
        }
    }

    public void MoveToPreviousArea()
    {
        // Ignores m_LockStage and lowers the index and difficulty by one, with listeners told -1.
        m_CurrentAreaIndex--;
        m_Difficulty--;
        m_LastDifficultySwitchTime = Time.time;
        m_CurrentAreaType = m_Sky.GetAreaType(m_CurrentAreaIndex);

        if (OnAreaTypeChanged != null)
            OnAreaTypeChanged(-1);
    }

    void UpdateInput()
    {
        // TouchInProgress follows mouse button 0, which Unity also reports for the primary touch
        // on mobile by default.
        if( Input.GetMouseButton(0) )
        {
            if(!TouchInProgress)
            {
                TouchInProgress = true;
            }
        }
        else if(TouchInProgress)
        {
            TouchInProgress = false;
        }
    }
}
