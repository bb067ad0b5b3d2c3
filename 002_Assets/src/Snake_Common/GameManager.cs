/*
 * Runs the snake game client from one singleton object. At startup it downloads an entry config,
 * then loads user info and several JSON files, each of which advances the loading screen; it also
 * owns the player's gold, unlocked skins, equipped skins and trial skin. A static game state
 * (Unconnected, Connecting, Playing, GameOver, Disconnecting) decides how network callbacks such
 * as disconnects are handled. Most static members read through the instance stored in Awake, so
 * they need Awake to have run first. ConnectAndPlay joins a room, and spawn callbacks create or
 * reuse players and hook their events. The local player's death triggers a screenshot, GameOver
 * and, five seconds later, the game-over screen, which saves the high score and disconnects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using HSMiniJSON;
using Ralradex;
using Ralradex.Snake;
using Ralradex.Snake.WebClient;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    public const string FirstLaunchKey = "FirstLaunch";

    private const string SnakeFacebookURL = "https://www.facebook.com/examplepage/";

    private const string RalradexGamesTwitterURL = "https://twitter.com/examplestudio";

    public const int MAP_WIDTH = 30;

    public const int MAP_HEIGHT = 30;

    public const int MAP_HWIDTH = 15;

    public const int MAP_HHEIGHT = 15;

    public const int FOOD_SCORE = 1;

    public const int BEST_NUM_PLAYERS_PER_ROOM = 8;

    public const int SKIN_TRIAL_EVERY_NUM_PLAYS = 8;

    /// <summary>
    /// The map is centred on the origin: the rect starts at (-15, -15) and is 30 wide and 30 high,
    /// so both x and y run from -15 to 15.
    /// </summary>
    private static Rect MAP_BOUNDS = new Rect(-MAP_HWIDTH, -MAP_HHEIGHT, MAP_WIDTH, MAP_HEIGHT);

    private const string ScoreProperty = "score";

    private const string FoodProperty = "food";

    public AudioClip GotGoldSound;

    public AudioClip CameraSound;
    
    public Text FPSText;

    private AudioSource mAudioSource;

    /// <summary>
    /// Set once in Awake by the first GameManager. Every static helper below dereferences it, so
    /// calling one before Awake throws a NullReferenceException.
    /// </summary>
    private static GameManager mInstance;

    private static Camera mCamera;

    /// <summary>
    /// Layer indices are resolved by name in Awake. They stay 0 until then, and become -1 if the
    /// layer names do not exist in the project.
    /// </summary>
    public static int mSnakeBodyLayer;

    public static int mSnakeHeadLayer;

    public GameObject PlayerPrefab;

    /// <summary>
    /// Prefab names of the saved part selection, not store item IDs. EquipSnakePart writes them and
    /// the SnakeAssets Find*ByName lookups read them.
    /// </summary>
    public string SelectedHead;

    public string SelectedBody;

    public string SelectedTail;

    public delegate void GoldChanged(int currentGold);

    /// <summary>
    /// Raised by AlterGold with the new total after clamping. It is not raised when the amount is
    /// zero.
    /// </summary>
    public static event GoldChanged OnGoldChanged;

    public static bool IsFirstLaunch
    {
        // True unless the FirstLaunch pref holds exactly 1. Nothing shown here ever writes that
        // pref.
        get;
        private set;
    }

    public static bool IsTutorialCompleted
    {
        get;
        private set;
    }

    public static bool IsPayingUser
    {
        get;
        private set;
    }

    public static Camera mainCamera
    {
        get
        {
            return mCamera;
        }
    }

    public static int SnakeHeadLayer
    {
        get
        {
            return mSnakeHeadLayer;
        }
    }

    public static int SnakeBodyLayer
    {
        get
        {
            return mSnakeBodyLayer;
        }
    }

    public static Rect mapBounds
    {
        get
        {
            return MAP_BOUNDS;
        }
    }

    /// <summary>
    /// Shared across the whole game. ConnectAndPlay sets Connecting, BeginGame sets Playing,
    /// GameOver sets GameOver, cancel and confirmed exit set Disconnecting, and OnExitGame or a
    /// completed cancel sets Unconnected. OnDisconnected, OnClickHUDExit and OnOpenIapGUI branch on
    /// it.
    /// </summary>
    private static GameState mGameState = GameState.Unconnected;

    private int mGold;

    public static int currentGold
    {
        get
        {
            // Reads through the singleton, so this is only valid after Awake.
            return mInstance.mGold;
        }
    }

    /// <summary>
    /// The player who currently wears the high-score crown, or null. It changes only through
    /// SetCrownHolder.
    /// </summary>
    private SnakePlayer mCrownHolder;

    private RectTransform mCrownTransform;

    /// <summary>
    /// The crown is drawn 2.5 world units above the crown holder's head.
    /// </summary>
    public readonly Vector3 CROWN_OFFSET = new Vector3(0.0f, 2.5f, 0.0f);

    /// <summary>
    /// Actor ID of the room's top scorer, as reported by RoomRankingUI; 0 means no one. It is kept
    /// so that a player spawned later can still receive the crown.
    /// </summary>
    private int mHighScorerActorID;

    /// <summary>
    /// Best score across sessions, loaded from the "Highscore" pref in Start and written back in
    /// GameOverScreen.
    /// </summary>
    private int mLastHighscore;

    /// <summary>
    /// Best score the local player reached in the current game. It is reset when the local player
    /// is first created and merged into mLastHighscore on the game-over screen.
    /// </summary>
    private int mSessionHighscore;

    /// <summary>
    /// Makes sure the new-highscore message appears at most once per game. BeginGame clears it.
    /// </summary>
    private bool mHighscorePassed;

    private float mNextBotSpawnTime = float.MaxValue;

    public GameManager()
    {
        // Defaults to normal controls, so the on-screen joystick stays off unless NormalCtrl is
        // set to false.
        this._normalCtrl = true;
    }


    public static GameManager instance
    {
        get
        {
            return mInstance;
        }
    }

    /// <summary>
    /// Adds a signed amount to the gold total. A zero amount does nothing at all, including no
    /// event and no sound. A result below zero is clamped: with 10 gold, AlterGold(-15) gives -5,
    /// which becomes 0. Listeners then receive 0, while the floating text still shows -15.
    /// </summary>
    public static void AlterGold(int amount, bool playSoundEffect = true, bool goldChangeText = true)
    {
        if (amount == 0)
            return;

        mInstance.mGold += amount;
        if (mInstance.mGold < 0)
        {
            Debug.LogWarning("Gold is somehow negative. Will reset to zero.");
            mInstance.mGold = 0;
        }

        if (OnGoldChanged != null)
            OnGoldChanged(mInstance.mGold);

        if (playSoundEffect)
            PlayGotGoldSound();

        if (goldChangeText)
            GameGUI.ShowGoldChangeText(amount);
    }

    public static void PlayGotGoldSound(float volume = 1)
    {
        // Setting the volume on the shared AudioSource also changes later PlayOneShot calls that
        // pass no volume of their own.
        mInstance.mAudioSource.volume = volume;
        mInstance.mAudioSource.PlayOneShot(mInstance.GotGoldSound);
    }

    /// <summary>
    /// Returns the saved prefab name for a part. Any other enum value, such as SnakeParts.Count,
    /// logs an error and returns null.
    /// </summary>
    public static string GetSelectedSnakePartFromSavedData(SnakeParts part)
    {
        if (part == SnakeParts.Head)
        {
            return mInstance.SelectedHead;
        }
        else if (part == SnakeParts.Body)
        {
            return mInstance.SelectedBody;
        }
        else if (part == SnakeParts.Tail)
        {
            return mInstance.SelectedTail;
        }

        Debug.LogError("Invalid snake part.");
        return null;
    }

    public static event Action<string> OnUnlockSnakeSkin;
    public static event Action<SnakeParts, string> OnEquipSnakeSkin;

    /// <summary>
    /// A trial skin takes priority over the saved selection, but only for parts whose model array
    /// reaches that index. For example, with trial index 3 and only two tail models, the head and
    /// body use model 3 while the tail falls back to the saved tail.
    /// </summary>
    public static string GetEquippedSkinPrefabName(SnakeParts part)
    {
        if (mTrialSkinIndex != -1 && mTrialSkinIndex < SnakeAssets.GetModels((int)part).Length)
        {
            return SnakeAssets.GetModels((int)part)[mTrialSkinIndex].name;
        }

        return GetSelectedSnakePartFromSavedData(part);
    }

    public static void EquipSkinById(string skinId)
    {
        SkinPartDetails details;
        // The boolean result of the lookup is ignored here, so details must hold a prefab for the
        // skin ID or the next line fails.
        SnakeAssets.GetSkinPartDetails(skinId, out details);
        EquipSnakePart(details.skinPart, details.prefab.name);
    }

    /// <summary>
    /// Stores the prefab name for one part and notifies listeners. For an invalid part it logs an
    /// error but still raises OnEquipSnakeSkin.
    /// </summary>
    public static void EquipSnakePart(SnakeParts part, string prefabName)
    {
        switch (part)
        {
            case SnakeParts.Head:
                mInstance.SelectedHead = prefabName;
                break;

            case SnakeParts.Body:
                mInstance.SelectedBody = prefabName;
                break;

            case SnakeParts.Tail:
                mInstance.SelectedTail = prefabName;
                break;

            default:
                Debug.LogError("Equipping invalid snake part");
                break;
        }

        if (OnEquipSnakeSkin != null)
            OnEquipSnakeSkin(part, prefabName);
    }

    public Color[] PlayerColors;

    public static int GetRandomPlayerColorIndex()
    {
        // Unity's integer Random.Range excludes its upper bound, so the result is a valid index
        // into PlayerColors. It is 0 when the array is empty.
        return UnityEngine.Random.Range(0, mInstance.PlayerColors.Length);
    }

    public static Color GetPlayerColor(int index)
    {
        return mInstance.PlayerColors[index];
    }

    private Material[] mPlayerColorMaterials;

    /// <summary>
    /// Materials are created lazily, one per colour index, and cached for the lifetime of the
    /// instance. The cache array is sized from PlayerColors the first time, so an index outside
    /// that range throws.
    /// </summary>
    public static Material GetPlayerColorMaterial(int colorIndex)
    {
        if (mInstance.mPlayerColorMaterials == null)
            mInstance.mPlayerColorMaterials = new Material[mInstance.PlayerColors.Length];

        Material material = mInstance.mPlayerColorMaterials[colorIndex];
        if (material == null)
            mInstance.mPlayerColorMaterials[colorIndex] = material = mInstance.CreatePlayerColorMaterial(colorIndex);

        return material;
    }

    public Material CreatePlayerColorMaterial(int colorIndex)
    {
        // The shared template material is loaded from Resources and copied, so setting the colour
        // never changes the template or other players' materials.
        Material material = Resources.Load<Material>("Materials/playerColor");
        Material newMaterial = Material.Instantiate(material);
        newMaterial.color = PlayerColors[colorIndex];
        
        return newMaterial;
    }

    public static void PlaySound(AudioClip clip, float volume = 1)
    {
        mInstance.mAudioSource.PlayOneShot(clip, volume);
    }

    public void OnOpenSettings()
    {
        GameGUI.ShowSettingsGUI(true);
    }

    public void OnOpenPrivacy()
    {
        Application.OpenURL("https://www.publisher.example/privacy_policy/");
    }

    public void OnOpenTOS()
    {
        Application.OpenURL("http://www.publisher.example/tos/");
    }

    /// <summary>
    /// During a match the store opens only after the player confirms leaving the game, through
    /// onConfirmExitIAP. Outside a match it opens at once.
    /// </summary>
    public void OnOpenIapGUI()
    {
        if (mGameState == GameState.Playing)
        {
            ConfirmDialog.ShowConfirmDialog("Exit game and continue to store?", new ConfirmDialog.ConfirmDialogResult(onConfirmExitIAP));
        }
        else
        {
            GameGUI.ShowIapGUI(true);
        }
    }

    /// <summary>
    /// Index of a temporary trial skin into the part model arrays; -1 means no trial. GameOver
    /// resets it, so a trial lasts one game.
    /// </summary>
    public static int mTrialSkinIndex = -1;

    public static void SetTrialSnakeSkin(int skinIndex)
    {
        // Accepted range is -1 up to the last head index, with -1 clearing the trial. Body and
        // tail arrays may be shorter, and GetEquippedSkinPrefabName handles that.
        if (skinIndex < -1 || skinIndex > SnakeAssets.heads.Length - 1)
        {
            Debug.LogError("Invalid skin index: " + skinIndex);
            return;
        }

        mTrialSkinIndex = skinIndex;
    }

    public void OnOpenRalradexGamesFacebook()
    {
        Application.OpenURL(SnakeFacebookURL);
        SnakeEvent.OnOpenDeveloperFacebook();
    }

    public void OnOpenRalradexGamesTwitter()
    {
        Application.OpenURL(RalradexGamesTwitterURL);
        SnakeEvent.OnOpenDeveloperTwitter();
    }

    /// <summary>
    /// Store item IDs of owned skin parts, with no duplicates thanks to AddUnlockedSnakePart. It is
    /// rebuilt from the server in OnLoadUserInfoSuccess.
    /// </summary>
    private List<string> mUnlockedSnakeParts = new List<string>();

    /// <summary>
    /// Picks a random head index to offer as a trial. Index i counts as locked only if none of head
    /// i, body i or tail i matches an entry in the unlocked list; body and tail are checked only
    /// when their arrays reach i. Returns -1 when nothing is locked.
    /// </summary>
    public static int GetRandomSnakeSkinForTrial()
    {
        List<GameObject> lockedSkins = new List<GameObject>();
        for (int i = 0; i < SnakeAssets.heads.Length; i++)
        {
            var locked = true;
            for (int j = 0; j < mInstance.mUnlockedSnakeParts.Count; ++j)
            {
                if (mInstance.mUnlockedSnakeParts[j] == SnakeAssets.heads[i].name)
                    locked = false;

                if (i < SnakeAssets.bodies.Length && mInstance.mUnlockedSnakeParts[j] == SnakeAssets.bodies[i].name)
                    locked = false;

                if (i < SnakeAssets.tails.Length && mInstance.mUnlockedSnakeParts[j] == SnakeAssets.tails[i].name)
                    locked = false;
            }

            if (locked)
            {
                lockedSkins.Add(SnakeAssets.heads[i]);
            }
        }

        if (lockedSkins.Count > 0)
        {
            var randomLockedSkin = lockedSkins[UnityEngine.Random.Range(0, lockedSkins.Count)].name;
            // The chosen name is mapped back to its index in the head array, which is the form
            // SetTrialSnakeSkin expects.
            return SnakeAssets.FindIndexOfSnakePart((int)SnakeParts.Head, randomLockedSkin);
        }

        return -1;
    }

    public static bool IsSnakePartUnlocked(string itemID)
    {
        return mInstance.mUnlockedSnakeParts.Contains(itemID);
    }

    public static int GetNumUnlockedSkins()
    {
        return mInstance.mUnlockedSnakeParts.Count;
    }

    /// <summary>
    /// Returns a random owned item ID, or null if nothing is owned or if only default-skin parts
    /// are owned and those are excluded.
    /// </summary>
    public static string GetRandomUnlockedSkin(bool includeDefaultSkin)
    {
        if (mInstance.mUnlockedSnakeParts.Count == 0)
            return null;

        List<string> skinList;
        if (includeDefaultSkin)
        {
            skinList = mInstance.mUnlockedSnakeParts;
        }
        else
        {
            // Clone unlocked parts and remove default skin
            skinList = new List<string>(mInstance.mUnlockedSnakeParts);
            foreach (GameObject part in SnakeAssets.defaultSkin)
            {
                skinList.Remove(part.GetComponent<StoreItemInfo>().ItemID);
            }
        }

        if (skinList.Count == 0)
            return null;

        return skinList[UnityEngine.Random.Range(0, skinList.Count)];
    }

    /// <summary>
    /// Adding an ID that is already owned is a no-op with no event. Each new ID raises
    /// OnUnlockSnakeSkin and, when the social service is connected, bumps the skin-collector
    /// achievement.
    /// </summary>
    public static void AddUnlockedSnakePart(StoreItemInfo itemInfo)
    {
        if (mInstance.mUnlockedSnakeParts.Contains(itemInfo.ItemID))
            return;

        mInstance.mUnlockedSnakeParts.Add(itemInfo.ItemID);

        if (OnUnlockSnakeSkin != null)
            GameManager.OnUnlockSnakeSkin(itemInfo.ItemID);

        if (SocialGamingManager.instance.IsConnected)
        {
            SocialGamingManager.instance.IncrementAchievement(SnakeAchievements.SkinCollector, 1, 5);
        }
    }

    /// <summary>
    /// Starts the boot chain: the entry config, then the SDK manager init, then ConnectToWebserver.
    /// The first two tries use the primary host and later tries the fallback. Trace: the first try
    /// has 0 retries and uses the primary; a failure raises the count to 1 and retries the primary;
    /// a second failure raises it to 2 and uses the fallback; a third failure raises it to 3 and
    /// shows the retry popup instead.
    /// </summary>
    public void DownloadEnterJson()
    {
        LoadingUI.instance.Show(5);

        if (downloadRetries < 2)
        {
            StartCoroutine(HostingServer.DownloadEnterJson("https://assets.example/config/enter.json", OnEnterJsonDownloaded));
        }
        else
        {
            StartCoroutine(HostingServer.DownloadEnterJson("https://config.example/config/enter.json", OnEnterJsonDownloaded));
        }
    }

    /// <summary>
    /// One failure counter shared by every startup download and by user-info loading, so failures
    /// of different requests add up. Only OnRetryDownload sets it back to 0.
    /// </summary>
    private int downloadRetries;

    private void OnEnterJsonDownloaded(bool success, JSONObject enterJson)
    {
        // Any failure, whether a transport error, a null result or a JSON null, goes through the
        // shared retry logic. A retry is started only while that logic has not yet given up.
        if (!success || enterJson == null || enterJson.IsNull)
        {
            if (!PromptRetryOnRepeatFailures())
                DownloadEnterJson();

            return;
        }

        HostingServer.SetConfig(enterJson);
        FunplusSDKManager.instance.init();
        GameManager.ConnectToWebserver();
    }

    /// <summary>
    /// Subscribes the loading-complete handler, starts the user-info load and the four JSON
    /// downloads in parallel, and resets the GUI to a neutral state. Each of the five loaders calls
    /// AddProgress(1) on success, which matches the 5 passed to Show. User info is loaded now if
    /// the SDK ID already exists, or else later when OnFunplusIDAvailable fires.
    /// </summary>
    public static void ConnectToWebserver()
    {
        LoadingUI.OnCompleted += mInstance.OnLoadingCompleted;
        if (!LoadingUI.instance.isOpen)
            LoadingUI.instance.Show(5);


        if (!string.IsNullOrEmpty(FunplusSDKManager.instance.funplusID))
        {
            SnakeWebClient.instance.LoadUserInfo();
        }
        else
        {
            FunplusSDKManager.OnFunplusIDAvailable += mInstance.OnFunplusIDAvailable;
        }

        mInstance.DownloadItemsJson();
        mInstance.DownloadConfigJson();
        mInstance.DownloadStoreJson();
        mInstance.DownloadBulletinJson();

        // Cancels a game-over screen that may still be pending from GameOver's five-second Invoke.
        mInstance.CancelInvoke("GameOverScreen");

        mInstance.ShareScreenshot.transform.parent.gameObject.SetActive(false);
        GameGUI.ShowStartMenu(false, false);
        GameGUI.ShowCustomizationScreen(false, null);
        GameGUI.ShowHUD(false);
        GameGUI.ShowGatchaScreen(false);
        GameGUI.SetGUIDistance(mCamera, 2);
        GameGUI.CloseGameOver();

        GameGUI.ShowShopScreen(false);
        GameGUI.ShowIapGUI(false);
        GameGUI.ShowSettingsGUI(false);
        LeaderboardUI.instance.Close();
        GameGUI.ShowGlobalHUD(true, true);
    }

    public void OnShowLeaderboard()
    {
        LeaderboardUI.Show();
    }

    /// <summary>
    /// One-shot callback for the iOS URL check: it unsubscribes itself first, then opens the app
    /// link if the app can handle it and the web page otherwise.
    /// </summary>
    private void OnCheckRalradexGamesTwitterURL(ISN_CheckUrlResult result)
    {
        IOSSharedApplication.OnUrlCheckResultAction -= OnCheckRalradexGamesTwitterURL;

        if (result.IsSucceeded)
            Application.OpenURL("twitter://user?screen_name=examplestudio");
        else
            Application.OpenURL(RalradexGamesTwitterURL);

        SnakeEvent.OnOpenDeveloperTwitter();
    }
    
    /// <summary>
    /// Same pattern as the handler above, for the Facebook page.
    /// </summary>
    private void OnCheckRalradexGamesFacebookURL(ISN_CheckUrlResult result)
    {
        IOSSharedApplication.OnUrlCheckResultAction -= OnCheckRalradexGamesFacebookURL;

        if (result.IsSucceeded)
            Application.OpenURL("fb://profile/100000000000000");
        else
            Application.OpenURL(SnakeFacebookURL);

        SnakeEvent.OnOpenDeveloperFacebook();
    }

    /// <summary>
    /// Only the first GameManager initializes and subscribes to events; any later one returns early
    /// and is left inert. The frame-rate cap is set before that check, so it applies either way.
    /// </summary>
    void Awake()
    {
        Application.targetFrameRate = 60;

        if (mInstance != null)
        {
            return;
        }

        Fabric.Runtime.Fabric.Initialize();

        IsFirstLaunch = PlayerPrefs.GetInt(GameManager.FirstLaunchKey, 0) != 1;
        MuteSoundToggle.Initialize();
        
        mInstance = this;
        mCamera = Camera.main;
        mAudioSource = GetComponent<AudioSource>();

        mSnakeBodyLayer = LayerMask.NameToLayer("Snake Body");
        mSnakeHeadLayer = LayerMask.NameToLayer("Snake Head");

        // These handlers are added once and never removed in the code shown, so they live as long
        // as the app.
        SnakeWebClient.OnLoadUserInfoSuccess += OnLoadUserInfoSuccess;
        SnakeWebClient.OnLoadUserInfoFail += OnLoadUserInfoFail;
        SnakeWebClient.OnClientOutOfDate += OnClientOutOfDate;
        
        // Add all methods that respond to server events
        NetworkManager.OnRequestingPlayerSpawn += OnRequestingPlayerSpawn;
        NetworkManager.OnSpawnPlayer += OnSpawnPlayer;
        NetworkManager.OnDisconnected += OnDisconnected;
        NetworkManager.OnSpawnFood += OnSpawnFood;
        NetworkManager.OnSpawnGold += OnSpawnGold;
        NetworkManager.OnClientOutOfDate += OnClientOutOfDate;

        AdvertManager.OnRewardedVideoAdResult += OnRewardedVideoAdResult;
        AdvertManager.OnVideoAdReward += OnVideoAdReward;

        PurchaseManager.OnPurchaseResult += OnPurchaseResult;

        SnakeEvent.OnPurchaseItem += OnPurchaseItem;
        SnakeEvent.OnFirstSkinBought += OnFirstSkinBought;
    }

    // Use this for initialization
    void Start()
    {
        // Start runs after every Awake, so the events hooked here and the first download can rely
        // on the singleton already existing.
        mNextBotSpawnTime = Time.time + 3;
        mLastHighscore = PlayerPrefs.GetInt("Highscore", 0);

        SnakeEvent.OnPlayerAboutToDie += OnPlayerAboutToDie;
        SnakeEvent.OnIgnoreRewardedVideoAd += OnIgnoreRewardedVideoAd;
        PlayerManager.OnPlayerCached += OnPlayerCached;
        RoomRankingUI.OnHighScorerUpdated += OnHighScorerUpdated;
        
        DownloadEnterJson();
        ETCInput.SetControlActivated("Joystick", false);
    }
    
    void Update()
    {
        if (mCrownHolder != null && mCrownHolder.snakeHead != null)
        {
            // Follows the crown holder's head every frame. The null check on snakeHead covers a
            // holder whose head is already gone.
            mCrownTransform.position = mCrownHolder.snakeHead.Position + CROWN_OFFSET;
        }

        mNumFrames++;
        mTimeLeft -= Time.deltaTime;
        mSumFPS += Time.timeScale / Time.deltaTime;
        if (mTimeLeft <= 0.0)
        {
            mTimeLeft = 0.5f;
            mSumFPS = 0;
            mNumFrames = 0;
        }

        // The Back or Escape key goes to the last active EscapeButtonEvent under this object;
        // GetComponentsInChildren skips inactive ones by default. If none is open on Android, the
        // activity is sent to the background instead of quitting the app.
        if (Input.GetButtonUp("Cancel"))
        {
            EscapeButtonEvent[] escapeEvents = gameObject.GetComponentsInChildren<EscapeButtonEvent>();
            if (escapeEvents.Length > 0)
            {
                escapeEvents[escapeEvents.Length - 1].OnEscape();
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
                activity.Call<bool>("moveTaskToBack", true);
            }
        }
    }

    private float mSumFPS;   // sum of FPS during evaluated period
    private int mNumFrames;  // frames during evaluated period
    private float mTimeLeft = 0.5f;  // left time for current period

    /// <summary>
    /// Called when the local player's game ends. It fixes the final score shown, schedules
    /// GameOverScreen five seconds later, and clears the trial skin. A score of 0 is not submitted
    /// to the leaderboard.
    /// </summary>
    public static void GameOver()
    {
        mGameState = GameState.GameOver;

        SnakeEvent.OnGameSessionEnded();

        int currentScore = PlayerManager.localPlayer.score;

        if (currentScore != 0)
        {
            if (SocialGamingManager.instance.IsConnected)
            {
                // Submit high score
                SocialGamingManager.instance.SubmitScore(currentScore);
            }
        }
        
        GameGUI.instance.HUDExitButton.gameObject.SetActive(false);
        GameGUI.instance.TurboButton.gameObject.SetActive(false);
        GameGUI.instance.ScoreMultiplierPanel.SetActive(false);

        if (!instance.NormalCtrl)
        {
            ETCInput.SetControlActivated("Joystick", false);
        }

        // The best shown is the largest of the saved best, this game's best and the final score.
        // For example, saved 40, session peak 55 and final 30 gives 55.
        int highestScore = Mathf.Max(mInstance.mLastHighscore, mInstance.mSessionHighscore);
        GameGUI.SetGameOverScore(currentScore, Mathf.Max(currentScore, highestScore));

        // Invoked by method name, so renaming GameOverScreen breaks this silently.
        // ConnectToWebserver cancels the invoke by the same name.
        mInstance.Invoke("GameOverScreen", 5);
        GameGUI.ShowGameStats(true, 5);

        SnakeEvent.OnGameOver(PlayerManager.localPlayer.score, PlayerManager.localPlayer.turboDuration);

        SetTrialSnakeSkin(-1);

        ConfirmDialog.ForceClose();
    }

    /// <summary>
    /// The gatcha button is hidden as soon as it is used, so it can be pressed only once per
    /// game-over screen.
    /// </summary>
    public void OnGatcha()
    {
        GameGUI.instance.GatchaButton.gameObject.SetActive(false);
        GameGUI.ShowGatchaScreen(true);

        SnakeEvent.OnPlayGatcha();
    }

    /// <summary>
    /// Blocks all GUI input until OnClaimFreeGift runs, which re-enables it whatever the result.
    /// </summary>
    public void OnFreeGift()
    {
        GameGUI.ShowConnectingAnimation(true);
        GameGUI.instance.canvasGroup.interactable = false;
        FreeGiftManager.instance.RequestFreeGift(OnClaimFreeGift);
    }

    public void OnEarnGold()
    {
        SnakeEvent.OnPlayRewardedVideoAd();

        AdvertManager.instance.ShowRewardedVideoAd();

        GameGUI.instance.EarnGoldButton.gameObject.SetActive(false);

        // Clicking to watch an ad resets the ignored-ad count that OnIgnoreRewardedVideoAd
        // increments.
        mNumVideoAdsIgnored = 0;
    }

    private static int mNumVideoAdsIgnored = 0;

    /// <summary>
    /// Returns to the start menu: it sets Unconnected, removes the crown, hides the HUD and clears
    /// all players. It does not disconnect by itself, so callers that need a disconnect do that
    /// afterwards.
    /// </summary>
    public static void OnExitGame()
    {
        mGameState = GameState.Unconnected;

        mInstance.ShareScreenshot.transform.parent.gameObject.SetActive(false);

        if (!instance.NormalCtrl)
        {
            ETCInput.SetControlActivated("Joystick", false);
        }

        mInstance.SetCrownHolder(null);
        GameGUI.ShowHUD(false);
        GameGUI.ShowStartMenu(true, true);
        GameGUI.CloseGameOver();
        PlayerManager.Clear();
    }

    /// <summary>
    /// Gold gifts add gold with a sound but no floating text, because a reward popup and coin
    /// particles are shown instead. Skin gifts only open the trial GUI for that skin index.
    /// </summary>
    public static void OnClaimFreeGift(bool success, FreeGift gift, DateTime lastGiftTime)
    {
        if (success)
        {
            if (gift.Type == FreeGiftType.Gold)
            {
                GameManager.AlterGold(gift.GoldAmount, true, false);
                GameOverUI.instance.ShowReceivedFreeGift(gift.GoldAmount);
                VisualEffects.ShowCoinParticles(GameOverUI.instance.FreeGiftButtonText.transform.position, GameGUI.instance.IapButton.transform.position);

                SnakeEvent.OnClaimFreeGift(FreeGiftType.Gold, gift.GoldAmount, -1);
                GameGUI.ShowGoldRewardPopup(gift.GoldAmount.ToString());
                SnakeEvent.OnCoinTransaction(CoinTransactionType.GIFT, gift.GoldAmount, "");

                // Offer gatcha to players close to gold amount
                if (mInstance.mGold >= GatchaGUI.GatchaCost * 0.5f && mInstance.mGold < GatchaGUI.GatchaCost)
                {
                    GameOverUI.instance.ShowGatchaRequiredGold(GatchaGUI.GatchaCost - mInstance.mGold);
                }
            }
            else if (gift.Type == FreeGiftType.Skin)
            {
                GameGUI.ShowTrySnakeSkinGUI(gift.SkinIndex);
                SnakeEvent.OnOfferFreeGift(FreeGiftType.Skin, 0, gift.SkinIndex);
            }
        }

        // Runs on both success and failure, so the blocking set up by OnFreeGift is always lifted.
        GameGUI.ShowConnectingAnimation(false);
        GameGUI.instance.canvasGroup.interactable = true;
        GameGUI.instance.FreeGiftButton.gameObject.SetActive(false);
    }

    public void ConnectAndPlay()
    {
        // The first play runs the controls tutorial instead of connecting. Its completion handler
        // sets IsTutorialCompleted and calls this method again, which then takes the connect path.
        if (!IsTutorialCompleted)
        {
            ControlsTutorial.OnCompleted += OnControlsTutorialCompleted;
            ControlsTutorial.StartTutorial();
        }
        else
        {
            // Keeps the connection alive while the app is unfocused. OnDisconnected turns this off
            // again.
            Application.runInBackground = true;

            PoolManager.instance.Clear();

            ShareScreenshot.transform.parent.gameObject.SetActive(false);
            GameGUI.CloseGameOver();

            GameGUI.instance.HUDExitButton.gameObject.SetActive(false);
            GameGUI.instance.StartButton.SetActive(false);
            GameGUI.instance.CustomizeButton.gameObject.SetActive(false);
            GameGUI.instance.MainLeaderboardButton.gameObject.SetActive(false);
            GameGUI.instance.SettingsButton.gameObject.SetActive(false);
            GameGUI.instance.LikeButton.gameObject.SetActive(false);
            GameGUI.instance.TweetButton.gameObject.SetActive(false);

            GameGUI.instance.ConnectingAnimation.SetActive(true);
            GameGUI.instance.NicknameInput.interactable = false;

            GameGUI.ShowCancelConnectionButton(true);
            GameGUI.ShowFailedToConnectText(false, 5);
            GameGUI.ShowLagIcon(false, new Color());

            // Any old connection and its players are dropped before a new connect, so stale
            // players cannot mix into the new room.
            NetworkManager.Disconnect();
            PlayerManager.Clear();

            SendUserInfo();

            // The map decoration set comes from a MapObjects component on the selected head
            // prefab, so the head choice also changes the map.
            MapManager.instance.customMapObjects = SnakeAssets.FindHeadByName(SelectedHead).GetComponent<MapObjects>();
            GameGUI.ShowGlobalHUD(true, false);
            
            // Set before Connect, so a disconnect during connecting takes the Connecting branch
            // and shows the failed-to-connect text.
            mGameState = GameState.Connecting;

            Food.Reset(new[] { MapManager.instance.FoodPrefab, MapManager.instance.GoldFoodPrefab });
            Gold.Reset();

            AdvertManager.instance.EnableDownloads(false);

            NetworkManager.Connect(GameGUI.nickname);
            SnakeEvent.OnStartGame();
        }
    }

    /// <summary>
    /// Sends the nickname and the store item IDs of the saved head, body and tail, looked up from
    /// their prefab names. It uses the saved selection, not any trial skin.
    /// </summary>
    public void SendUserInfo()
    {
        SnakeWebClient.instance.SetUserInfo(
            GameGUI.nickname,
            SnakeAssets.FindHeadByName(SelectedHead).GetComponent<StoreItemInfo>().ItemID,
            SnakeAssets.FindBodyByName(SelectedBody).GetComponent<StoreItemInfo>().ItemID,
            SnakeAssets.FindTailByName(SelectedTail).GetComponent<StoreItemInfo>().ItemID,
            -1);
    }

    public void OnClickHUDExit()
    {
        // During a match the player must confirm leaving, handled by OnConfirmExit. Otherwise the
        // exit is immediate, and any connection, live or in progress, is closed.
        if (mGameState == GameState.Playing)
        {
            ConfirmDialog.ShowConfirmDialog(LocaleManager.instance.GetString(StringKeys.LEAVE_GAME), OnConfirmExit);
        }
        else
        {
            OnExitGame();
            if (NetworkManager.IsConnected || NetworkManager.IsConnecting)
                NetworkManager.Disconnect();
        }
    }

    /// <summary>
    /// Writes the equipped skin IDs into the spawn request in the order head, body, tail; these
    /// honour the trial skin when one is set.
    /// </summary>
    private void OnRequestingPlayerSpawn(Ralradex.Snake.NetStream writeStream)
    {
        string head = GetEquippedSkinPrefabName(SnakeParts.Head);
        string body = GetEquippedSkinPrefabName(SnakeParts.Body);
        string tail = GetEquippedSkinPrefabName(SnakeParts.Tail);

        writeStream.Append(SnakeAssets.FindIdOfSkinName(head));
        writeStream.Append(SnakeAssets.FindIdOfSkinName(body));
        writeStream.Append(SnakeAssets.FindIdOfSkinName(tail));
    }

    /// <summary>
    /// Either reuses a player object that is still tracked or cached for this actor, or creates a
    /// new one. After that, it re-applies the crown if this actor is the current top scorer.
    /// </summary>
    private void OnSpawnPlayer(int actorID, string nickname, int playerColor, int[] snakeSkinIds, Ralradex.Snake.NetStream streamReader)
    {
        // Check if this player is being possessed
        SnakePlayer player = PlayerManager.GetPlayerByActorID(actorID);
        
        // If not, try finding it from the cached list
        if (player == null)
            player = PlayerManager.GetCachedPlayer(actorID);

        ClientPlayer clientPlayer = NetworkManager.GetOrCreateRemotePlayer(actorID, nickname);

        if (player != null)
        {
            player.Initialize(clientPlayer, playerColor, snakeSkinIds, streamReader);
            // re-attach what OnPlayerRemoved took off (once: -= first)
            player.OnPlayerGameOver -= OnPlayerGameOver;
            player.OnPlayerGameOver += OnPlayerGameOver;
            player.OnPlayerDestroyed -= OnPlayerDestroyed;
            player.OnPlayerDestroyed += OnPlayerDestroyed;
            if (clientPlayer.IsLocal)
            {
                player.OnScoreChanged -= OnPlayerScoreChanged;
                player.OnScoreChanged += OnPlayerScoreChanged;
            }
        }
        else
        {
            // Do these before actually SPAWNING my own player
            if (clientPlayer.IsLocal)
                BeginGame();

            player = PlayerManager.CreatePlayer(PlayerPrefab, clientPlayer, playerColor, snakeSkinIds, streamReader);
            player.OnPlayerGameOver += OnPlayerGameOver;
            player.OnPlayerDestroyed += OnPlayerDestroyed;

            if (clientPlayer.IsLocal)
            {
                // The session best resets only when the local player is freshly created, not when
                // a cached object is reused.
                mSessionHighscore = 0;
                player.OnScoreChanged += OnPlayerScoreChanged;
            }
        }

        // Covers a top-scorer update that arrived before this player existed.
        if (player.clientPlayer.ID == mHighScorerActorID)
            SetCrownHolder(player);

    }
    
    private void OnSpawnFood(int foodID, FoodTypes type, Vector3 position, int syncNum)
    {
        Food.CreateFoodAt(foodID, type, position, syncNum);
    }

    private void OnSpawnGold(int goldID, Vector3 position, int syncNum)
    {
        Gold.CreateAt(goldID, position, syncNum);
    }
    
    /// <summary>
    /// How a disconnect is handled depends on the state at that moment. Playing shows a popup and
    /// ends the session. Connecting shows the failure text and leaves. Disconnecting leaves
    /// quietly. GameOver only drops the crown, because GameOverScreen handles the rest. Unconnected
    /// matches no case.
    /// </summary>
    private void OnDisconnected()
    {
        Application.runInBackground = false;

        AdvertManager.instance.EnableDownloads(true);

        switch (mGameState)
        {
            case GameState.Playing:
                OnExitGame();
                PopupMessage.Show(LocaleManager.instance.GetString(StringKeys.DISCONNECTED));
                SnakeEvent.OnGameSessionEnded();
                break;

            case GameState.Connecting:
            case GameState.Disconnecting:

                if (mGameState == GameState.Connecting)
                    GameGUI.ShowFailedToConnectText(true, 5);

                GameGUI.instance.ConnectingAnimation.SetActive(false);
                OnExitGame();
                break;

            case GameState.GameOver:
                Debug.Log("GameManager: OnDisconnected: GameOver");
                SetCrownHolder(null);
                break;
        }

        mHighScorerActorID = 0;
    }

    /// <summary>
    /// Shows the update prompt. OnConfirmUpdateApp calls this again after OK, so the prompt keeps
    /// reappearing and can never be dismissed.
    /// </summary>
    private void OnClientOutOfDate()
    {
        PopupMessage.ClickedOKHandler += OnConfirmUpdateApp;
        PopupMessage.Show(LocaleManager.instance.GetString(StringKeys.PLEASE_UPDATE));
    }

    private void OnConfirmUpdateApp()
    {
        PopupMessage.ClickedOKHandler -= OnConfirmUpdateApp;
        OnClientOutOfDate();
    }

    public void OnCustomizeSnake()
    {
        GameGUI.ShowStartMenu(false, true);
        GameGUI.ShowCustomizationScreen(true, OnConfirmCustomization);
    }

    public void OnSnakeShop()
    {
        GameGUI.ShowShopScreen(true);
    }

    /// <summary>
    /// Disconnecting is set first so that a disconnect callback takes the quiet path without
    /// failure text. If the network is already fully disconnected afterwards, the state settles to
    /// Unconnected at once.
    /// </summary>
    public void OnCancelConnection()
    {
        mGameState = GameState.Disconnecting;
        NetworkManager.Disconnect();
        GameGUI.SetGUIDistance(null, 2);

        if (NetworkManager.IsDisconnected)
        {
            mGameState = GameState.Unconnected;
        }
    }

    /// <summary>
    /// Appends the store link and opens the native share sheet on iOS or a share intent on Android;
    /// other platforms share nothing. A rating prompt is scheduled two seconds later in every case.
    /// </summary>
    public static void ShareImageOnSocialNetwork(string text, Texture2D image)
    {
        string storeUrl = AppStoreUtil.GetPlayStoreUrl(Application.bundleIdentifier);
        text += " " + storeUrl;

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            IOSSocialManager.Instance.ShareMedia(text, image);
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            AndroidSocialGate.StartShareIntent(string.Empty, text, image, string.Empty);
        }

        SnakeWebClient.instance.WaitNextFocus();

        mInstance.Invoke("AskToRateGame", 2);
    }

    public void OnShareScreenshot()
    {
        // The localized format receives the game-over score text as argument 0 and the saved best
        // as argument 1.
        string text = string.Format(LocaleManager.instance.GetString(StringKeys.SHARE_TEXT), GameGUI.instance.GameOverScore.text, mLastHighscore);

        ShareImageOnSocialNetwork(text, mScreenshotTexture);
    }

    private void OnConfirmCustomization()
    {
        GameGUI.ShowStartMenu(true, true);
        GameGUI.ShowCustomizationScreen(false, null);
    }

    /// <summary>
    /// Setting the same holder again does nothing. The crown object is created once from Resources
    /// on first use and afterwards only hidden or shown, never destroyed.
    /// </summary>
    private void SetCrownHolder(SnakePlayer crownHolder)
    {
        if (crownHolder == mCrownHolder)
            return;

        mCrownHolder = crownHolder;
        if (mCrownHolder == null)
        {
            if (mCrownTransform != null)
            {
                mCrownTransform.gameObject.SetActive(false);
            }
        }
        else
        {
            if (mCrownTransform == null)
            {
                GameObject prefab = Resources.Load<GameObject>("HighscoreCrown");
                GameObject newCrown = GameObject.Instantiate(prefab);
                mCrownTransform = newCrown.GetComponent<RectTransform>();
                // worldPositionStays is false, so the crown keeps its prefab layout under the GUI.
                // First-sibling order makes it draw beneath the other GUI elements.
                mCrownTransform.SetParent(GameGUI.instance.transform, false);
                mCrownTransform.SetAsFirstSibling();
            }
            else
            {
                mCrownTransform.gameObject.SetActive(true);
            }

            mCrownTransform.position = mCrownHolder.snakeHead.Position + CROWN_OFFSET;
        }
    }

    /// <summary>
    /// Runs five seconds after GameOver. If the player has already gone back to the start menu, the
    /// panels are not shown, but the high-score save, disconnect and player cleanup still run.
    /// </summary>
    private void GameOverScreen()
    {
        if (!GameGUI.instance.StartMenuPanel.activeInHierarchy)
        {
            if (mScreenshotTexture != null)
            {
                ShareScreenshot.transform.parent.gameObject.SetActive(true);
            }

            GameGUI.instance.GameOverPanel.GatchaCostText.text = GatchaGUI.GatchaCost.ToString();
            GameGUI.ShowGameOver();
            GameGUI.ShowHUD(true);
            GameGUI.ShowGlobalHUD(true, true);
            GameGUI.instance.Score.gameObject.SetActive(false);
        }

        if (mScreenshotTexture == null)
        {
            ScreenshotLayoutPlaceholder.SetActive(false);
        }

        bool shouldOfferGift = FreeGiftManager.instance.IsGiftTime();
        GameOverUI.instance.WatchAdsRewardText.text = AdvertManager.VideoAdRewardAmount.ToString();

        // The ad-reward button and the free gift are never offered together; the gift wins
        // whenever it is due.
        bool showEarnGoldBtn = AdvertManager.instance.ShouldShowRewardedAd() && !shouldOfferGift;
        GameGUI.instance.EarnGoldButton.gameObject.SetActive(showEarnGoldBtn);

        if (!AdvertManager.instance.rewardedVideoAdAvailable)
        {
            AdvertManager.instance.RequestRewardedVideoAd(false);
        }
        else
        {
            GameGUI.instance.EarnGoldButton.interactable = true;
        }

        if (showEarnGoldBtn)
            SnakeEvent.OnOfferRewardedVideoAd();

        GameGUI.instance.FreeGiftButton.gameObject.SetActive(shouldOfferGift);
        if (!shouldOfferGift)
        {
            GameOverUI.instance.ShowFreeGiftTimer(FreeGiftManager.instance.nextGiftTime);
        }
        else
        {
            SnakeEvent.OnOfferFreeGift(FreeGiftType.Gold, 0, -1);
        }

        bool showGatchaBtn = mGold >= GatchaGUI.GatchaCost;
        GameGUI.instance.GatchaButton.gameObject.SetActive(showGatchaBtn);

        // Offer gatcha to players close to gold amount
        if (!showGatchaBtn && mGold >= GatchaGUI.GatchaCost * 0.5f)
        {
            GameOverUI.instance.ShowGatchaRequiredGold(GatchaGUI.GatchaCost - mGold);
        }

        var localPlayer = PlayerManager.localPlayer;

        // A snake length of 15 or more at death triggers a rating prompt.
        if (localPlayer.snakeLength >= 15)
        {
            AskToRateGame();
        }

        // The new best is saved to prefs only when this game beat the stored best.
        if (mSessionHighscore > mLastHighscore)
        {
            mLastHighscore = mSessionHighscore;
            PlayerPrefs.SetInt("Highscore", mLastHighscore);
        }

        // The disconnect happens here rather than in GameOver. Because the state is GameOver by
        // then, OnDisconnected only removes the crown.
        NetworkManager.Disconnect();
        PlayerManager.Clear();

        SnakeEvent.OnGameOverOpened();
    }

    private void AskToRateGame()
    {
        AppStoreInfo appStoreInfo = GetComponent<AppStoreInfo>();
        RateGamePopup.AskForRating(appStoreInfo.AppId, LocaleManager.instance.GetString(StringKeys.ENJOYING_GAME), LocaleManager.instance.GetString(StringKeys.PLEASE_RATE));
    }

    /// <summary>
    /// OnExitGame sets Unconnected before Disconnect runs. The resulting OnDisconnected therefore
    /// matches no case, and the session-ended event comes from here instead.
    /// </summary>
    private void OnConfirmExit(bool ok)
    {
        if (ok)
        {
            mGameState = GameState.Disconnecting;
            OnExitGame();
            NetworkManager.Disconnect();
            SnakeEvent.OnGameSessionEnded();
        }
    }

    private void onConfirmExitIAP(bool ok)
    {
        if (ok)
        {
            OnExitGame();
            GameGUI.ShowIapGUI(true);
        }
    }

    private void SpawnBots()
    {
        if (Time.time < mNextBotSpawnTime)
            return;

        float numPlayers = PlayerManager.numPlayers;

        float minTime, maxTime;
        float activePercent = numPlayers / BEST_NUM_PLAYERS_PER_ROOM;

        if (activePercent < 0.8f)
        {
            minTime = 5f;
            maxTime = 10f;
        }
        else
        {
            minTime = 10f;
            maxTime = 40f;
        }

        mNextBotSpawnTime = Time.time + UnityEngine.Random.Range(minTime, maxTime);
    }

    /// <summary>
    /// Every way a player leaves, whether game over, destroyed or cached, goes through
    /// OnPlayerRemoved. Only the local player's game over starts the game-over flow.
    /// </summary>
    private void OnPlayerGameOver(SnakePlayer player)
    {
        OnPlayerRemoved(player);

        if (player.isLocal)
            GameOver();
    }

    private void OnPlayerDestroyed(SnakePlayer player)
    {
        OnPlayerRemoved(player);
    }

    private void OnPlayerScoreChanged(SnakePlayer player)
    {
        // The congratulation needs an earlier saved best and fires once per game. With a saved
        // best of 50, a score of 51 shows it, and 52 and higher do not.
        if (player.score > mLastHighscore && !mHighscorePassed && mLastHighscore > 0)
        {
            GameGUI.NewHighscoreCongratulations(player.score);

            mHighscorePassed = true;
        }

        if (player.score > mSessionHighscore)
            mSessionHighscore = player.score;
    }

    private void OnPlayerCached(SnakePlayer player)
    {
        OnPlayerRemoved(player);
    }

    public TMPro.TextMeshProUGUI ScreenshotScoreText;
    public TMPro.TextMeshProUGUI ScreenshotNameText;

    /// <summary>
    /// Only the local player's death triggers this. It stages a separate screenshot scene with the
    /// score and the player's name, then captures it in a coroutine.
    /// </summary>
    private void OnPlayerAboutToDie(SnakePlayer player)
    {
        if (player != PlayerManager.localPlayer)
            return;

        mAudioSource.PlayOneShot(CameraSound);

        ScreenshotScene.SetActive(true);
        // The screenshot camera stays off while the scene is staged and is enabled only in
        // TakeScreenshot, right before the capture.
        ScreenshotCamera.gameObject.SetActive(false);

        ScreenshotScoreText.text = player.score.ToString();
        
        ScreenshotCamera.transform.localPosition = mainCamera.transform.localPosition;

        ScreenshotNameText.text = PlayerManager.localPlayer.nameText.text;
        Vector3 nameWorldPos = PlayerManager.localPlayer.snakeHead.Position + SnakePlayer.PLAYER_NAME_OFFSET;
        Vector3 viewportPoint = ScreenshotCamera.WorldToViewportPoint(nameWorldPos);
        // Viewport coordinates run from 0 to 1, so subtracting 0.5 and scaling by the pixel size
        // gives an offset from the centre. For example, viewport x 0.75 on a 1080-pixel-wide
        // camera gives 270 pixels right of centre.
        viewportPoint.x = (viewportPoint.x - 0.5f) * ScreenshotCamera.pixelWidth;
        viewportPoint.y = (viewportPoint.y - 0.5f) * ScreenshotCamera.pixelHeight;
        viewportPoint.z = 0;
        ScreenshotNameText.rectTransform.anchoredPosition = viewportPoint;

        // Forces the text and layout changes above to apply before the capture renders the canvas.
        Canvas.ForceUpdateCanvases();

        StartCoroutine(TakeScreenshot());
    }

    public UnityEngine.UI.RawImage ShareScreenshot;
    public Camera ScreenshotCamera;
    public GameObject ScreenshotScene;
    public RawImage GameOverGUIScreenshot;
    public GameObject ScreenshotLayoutPlaceholder;
    public Button ShareScreenshotButton;
    public Image CameraFlash;

    private System.Collections.IEnumerator TakeScreenshot()
    {
        // Yields so the staged screenshot scene is in place for at least one frame before capture.
        yield return new WaitForSeconds(0.001f);

        // The render target is created once at the current screen size with a 24-bit depth buffer
        // and reused. It is released after each capture, and Unity recreates its contents on the
        // next use.
        if (mRenderTexture == null)
            mRenderTexture = new RenderTexture(Screen.width, Screen.height, 24);
            
        ScreenshotCamera.gameObject.SetActive(true);
        Screenshot.Capture(ScreenshotCamera, onScreenshotResult, mScreenshotTexture, mRenderTexture, 0, 0);
    }

    private void OnUpdateCameraFlash(Color color)
    {
        CameraFlash.color = color;
    }

    private void OnCameraFlashFinish()
    {
        CameraFlash.gameObject.SetActive(false);
    }

    private Texture2D mScreenshotTexture;
    private RenderTexture mRenderTexture;

    /// <summary>
    /// Receives the captured texture, plays a white flash that fades out, and pops the screenshot
    /// at screen centre. It then starts the move into the game-over frame. The flash tween calls
    /// OnUpdateCameraFlash and OnCameraFlashFinish by name.
    /// </summary>
    private void onScreenshotResult(Texture2D result)
    {
        mRenderTexture.DiscardContents();
        mRenderTexture.Release();

        result.filterMode = FilterMode.Bilinear;
        result.anisoLevel = 5;

        mScreenshotTexture = result;

        ScreenshotScene.SetActive(false);
        ScreenshotLayoutPlaceholder.SetActive(true);

        CameraFlash.gameObject.SetActive(true);
        iTween.ValueTo(gameObject, iTween.Hash("from", Color.white, "to", new Color(1, 1, 1, 0), "time", 0.3f, "onupdate", "OnUpdateCameraFlash", "oncomplete", "OnCameraFlashFinish"));

        RectTransform screenshotFrame = ShareScreenshot.rectTransform;
        // The frame keeps its width and takes its height from the image's aspect ratio. For
        // example, a 1920x1080 capture gives a ratio of 0.5625, so an 800-wide frame becomes 450
        // high.
        float ratio = (float)mScreenshotTexture.height / (float)mScreenshotTexture.width;
        screenshotFrame.sizeDelta = new Vector2(screenshotFrame.sizeDelta.x, screenshotFrame.sizeDelta.x * ratio);

        LayoutElement le = GameOverGUIScreenshot.GetComponent<LayoutElement>();
        le.preferredHeight = le.preferredWidth * ratio;

        ShareScreenshot.gameObject.SetActive(true);
        screenshotFrame.parent.gameObject.SetActive(true);
        // The share button stays hidden until MoveScreenshotToGameOverFrame finishes.
        ShareScreenshotButton.gameObject.SetActive(false);

        Canvas.ForceUpdateCanvases();
        RectTransform center = screenshotFrame.parent.FindChild("Centering/Center").GetComponent<RectTransform>();
        screenshotFrame.anchoredPosition = center.anchoredPosition;

        screenshotFrame.localScale = Vector3.one;
        screenshotFrame.localRotation = Quaternion.identity;

        ShareScreenshot.texture = mScreenshotTexture;
        ShareScreenshot.color = Color.white;

        // Scales up to 1.2 over 0.4 s, and a second tween starting at 0.35 s scales it back to 1,
        // which gives a short pop.
        iTween.ScaleTo(ShareScreenshot.gameObject, iTween.Hash("scale", new Vector3(1.2f, 1.2f, 1.2f), "easetype", iTween.EaseType.easeOutCirc, "time", 0.4f));
        iTween.ScaleTo(ShareScreenshot.gameObject, iTween.Hash("scale", Vector3.one, "time", 0.4f, "delay", 0.35f));

        StartCoroutine(MoveScreenshotToGameOverFrame());
    }

    /// <summary>
    /// After one second, it animates the screenshot over half a second to the game-over frame's
    /// position, size and rotation, then reveals the share button.
    /// </summary>
    private System.Collections.IEnumerator MoveScreenshotToGameOverFrame()
    {
        yield return new WaitForSeconds(1f);

        float duration = 0.5f;
        float time = 0;

        RectTransform screenshotTransf = ShareScreenshot.rectTransform;
        RectTransform frameTransf = GameOverGUIScreenshot.rectTransform;

        Vector2 startPosition = screenshotTransf.anchoredPosition3D;
        Vector2 endPosition = frameTransf.anchoredPosition3D;

        // The scale that makes the screenshot's rect match the frame's rect on each axis.
        Vector3 endScale = new Vector3(frameTransf.rect.width / screenshotTransf.rect.width, frameTransf.rect.height / screenshotTransf.rect.height, 1);

        // Subtracting 360 makes the tween spin almost a full turn. For a frame tilted 10 degrees,
        // the angle runs from 0 to -350, which ends at the same orientation as 10.
        float endDegrees = frameTransf.localRotation.eulerAngles.z - 360;

        while (time < duration)
        {
            time += Time.deltaTime;

            float t = time / duration;
            // Clamping makes the last step land exactly on the target even when the last deltaTime
            // overshoots the duration.
            if (t > 1f)
                t = 1f;

            screenshotTransf.anchoredPosition = Vector2.Lerp(startPosition, endPosition, t);
            screenshotTransf.localRotation = Quaternion.Euler(0, 0, t * endDegrees);
            screenshotTransf.localScale = Vector3.Lerp(Vector3.one, endScale, t);

            yield return null;
        }

        ShareScreenshotButton.gameObject.SetActive(true);

    }

    private void OnIgnoreRewardedVideoAd()
    {
        mNumVideoAdsIgnored++;
    }
    
    /// <summary>
    /// Switches to in-game UI and the Playing state, and re-arms the once-per-game highscore
    /// message.
    /// </summary>
    private void BeginGame()
    {
        GameGUI.ShowStartMenu(false, false);
        GameGUI.ShowHUD(true);
        GameGUI.instance.TurboButton.gameObject.SetActive(true);
        GameGUI.instance.ScoreMultiplierPanel.SetActive(true);

        GameGUI.SetGUIDistance(mainCamera, 2);
        GameGUI.instance.ConnectingAnimation.SetActive(false);

        mGameState = GameState.Playing;
        mHighscorePassed = false;

        AdvertManager.instance.EnableDownloads(true);

        if (!instance.NormalCtrl)
        {
            ETCInput.SetControlActivated("Joystick", true);
        }
    }

    private void OnRewardedVideoAdResult(AdvertResult result)
    {
        // On a finished ad, the GUI stays blocked until OnVideoAdReward delivers the reward
        // message. The earn-gold button is hidden whatever the result.
        if (result == AdvertResult.Finished)
        {
            GameOverUI.instance.ShowEarnedGold(true, AdvertManager.VideoAdRewardAmount);

            SnakeEvent.OnCompleteRewardedVideoAd();

            // Show connection GUI while receiving videoAdReward msg
            GameGUI.ShowConnectingAnimation(true);
            GameGUI.instance.canvasGroup.interactable = false;
        }

        GameGUI.instance.EarnGoldButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Lifts the blocking set by OnRewardedVideoAdResult. A non-positive amount counts as a failed
    /// reward and shows an error.
    /// </summary>
    private void OnVideoAdReward(int rewardAmount)
    {
        GameGUI.ShowConnectingAnimation(false);
        GameGUI.instance.canvasGroup.interactable = true;

        if (rewardAmount > 0)
        {
            VisualEffects.ShowCoinParticles(GameOverUI.instance.WatchAdsButtonText.transform.position, GameGUI.instance.IapButton.transform.position);
            GameManager.AlterGold(rewardAmount, false, false);
            GameGUI.ShowGoldRewardPopup(rewardAmount.ToString());
            SnakeEvent.OnCoinTransaction(CoinTransactionType.VIDEO, rewardAmount, "");
        }
        else
        {
            GameOverUI.instance.ShowEarnedGold(false, 0);
            PopupMessage.Show(LocaleManager.instance.GetString(StringKeys.GENERIC_ERROR_MESSAGE));
        }
    }

    private void InitializePurchasing()
    {
        bool addSkinsAlso = false;
        if (!addSkinsAlso)
            return;

        for (int partIndex = 0; partIndex < (int)SnakeParts.Count; partIndex++)
        {
            foreach (GameObject model in SnakeAssets.GetModels(partIndex))
            {
                StoreItemInfo itemInfo = model.GetComponent<StoreItemInfo>();
                if (itemInfo.TransactionType == TransactionType.InAppPurchase)
                {
                    if (itemInfo.Type == StoreItemType.Consumable)
                        PurchaseManager.instance.AddConsumableProduct(itemInfo.ItemID, itemInfo.IOSID, itemInfo.AndroidID);
                    else
                        PurchaseManager.instance.AddNonConsumableProduct(itemInfo.ItemID, itemInfo.IOSID, itemInfo.AndroidID);
                }
            }
        }

        Dictionary<string, StoreItemInfo> iapItems = SnakeAssets.IAPItems;
        foreach (var iapItem in iapItems)
        {
            if (iapItem.Value.Type == StoreItemType.Consumable)
            {
                PurchaseManager.instance.AddConsumableProduct(iapItem.Key, iapItem.Value.IOSID, iapItem.Value.AndroidID);
            }
            else
            {
                PurchaseManager.instance.AddNonConsumableProduct(iapItem.Key, iapItem.Value.IOSID, iapItem.Value.AndroidID);
            }
        }

        PurchaseManager.instance.InitializePurchasing();
    }

    /// <summary>
    /// An actor ID of 0 clears the crown. A top scorer who is not found or whose game is over gets
    /// no crown now, and OnSpawnPlayer can still assign it later.
    /// </summary>
    private void OnHighScorerUpdated(int actorID)
    {
        mHighScorerActorID = actorID;

        SnakePlayer crownHolder = null;

        if (mHighScorerActorID != 0)
        {
            crownHolder = PlayerManager.GetPlayerByActorID(mHighScorerActorID);

            if (crownHolder != null && crownHolder.gameOver)
                crownHolder = null;
        }

        SetCrownHolder(crownHolder);
    }

    /// <summary>
    /// Detaches everything this manager hooked on the player, clears its shadow positions and takes
    /// back the crown, so a reused or cached player starts clean.
    /// </summary>
    void OnPlayerRemoved(SnakePlayer playerRemoved)
    {
        playerRemoved.clientPlayer.RemoveAllEventData();

        if (mCrownHolder == playerRemoved)
            SetCrownHolder(null);

        playerRemoved.ShadowPositionList.Clear();

        playerRemoved.OnPlayerGameOver -= OnPlayerGameOver;
        playerRemoved.OnPlayerDestroyed -= OnPlayerDestroyed;
        playerRemoved.OnScoreChanged -= OnPlayerScoreChanged;
    }

    private void DownloadConfigJson()
    {
        StartCoroutine(HostingServer.DownloadConfigJson(OnConfigJsonDownloaded));
    }

    /// <summary>
    /// Applies the remote config to the free gift, ads and gatcha systems, then recomputes the
    /// interstitial interval, which depends on both config and owned skins.
    /// </summary>
    private void OnConfigJsonDownloaded(JSONObject configJson)
    {
        if (configJson == null || configJson.IsNull)
        {
            if (!PromptRetryOnRepeatFailures())
                DownloadConfigJson();

            return;
        }

        FreeGiftManager.SetConfig(configJson);
        AdvertManager.instance.SetConfig(configJson);
        GatchaGUI.SetConfig(configJson);

        LoadingUI.instance.AddProgress(1);

        UpdateInterstitialInterval();
    }

    private void DownloadItemsJson()
    {
        StartCoroutine(HostingServer.DownloadFile("items.json", OnItemsJsonDownloaded));
    }

    /// <summary>
    /// JSON is parsed only when the request reports no error and has text. For every known item
    /// that has a cost entry, the iOS and Android product IDs are copied onto its StoreItemInfo;
    /// unknown items are logged and skipped.
    /// </summary>
    private void OnItemsJsonDownloaded(bool success, WWW www)
    {
        Dictionary<string, object> itemsJson = null;
        if (string.IsNullOrEmpty(www.error) && !string.IsNullOrEmpty(www.text))
            itemsJson = (Dictionary<string, object>)Json.Deserialize(www.text);

        if (!success || itemsJson == null)
        {
            if (!PromptRetryOnRepeatFailures())
                DownloadItemsJson();

            return;
        }

        foreach (var item in itemsJson)
        {
            StoreItemInfo itemInfo = SnakeAssets.GetStoreItemInfo(item.Key);
            if (itemInfo != null)
            {
                Dictionary<string, System.Object> itemAttributes = (Dictionary<string, System.Object>)item.Value;

                object cost;
                if (itemAttributes.TryGetValue("cost", out cost))
                {
                    Dictionary<string, object> costAttributes = (Dictionary<string, object>)cost;
                    itemInfo.IOSID = (string)costAttributes["ios_id"];
                    itemInfo.AndroidID = (string)costAttributes["android_id"];
                }
            }
            else
            {
                Debug.LogWarning("Item not found: " + item.Key);
            }
        }

        InitializePurchasing();

        LoadingUI.instance.AddProgress(1);
    }

    private void DownloadStoreJson()
    {
        StartCoroutine(HostingServer.DownloadFile("store.json", OnStoreJsonDownloaded));
    }

    private void OnStoreJsonDownloaded(bool success, WWW www)
    {
        Dictionary<string, object> storeJson = null;
        if (!string.IsNullOrEmpty(www.text))
            storeJson = (Dictionary<string, object>)Json.Deserialize(www.text);

        if (!success || storeJson == null)
        {
            if (!PromptRetryOnRepeatFailures())
                DownloadStoreJson();

            return;
        }

        GameGUI.instance.ShopGUI.InitializeShop(storeJson);

        LoadingUI.instance.AddProgress(1);
    }

    /// <summary>
    /// This loader is not started as a coroutine here; HostingServer is handed the callback
    /// directly.
    /// </summary>
    private void DownloadBulletinJson()
    {
        HostingServer.DownloadBulletinJson(mInstance.OnDownloadBulletinResult);
    }

    private void OnDownloadBulletinResult(Dictionary<string, object> bulletinJson)
    {
        if (bulletinJson == null)
        {
            if (!PromptRetryOnRepeatFailures())
                DownloadBulletinJson();

            return;
        }

        LoadingUI.instance.AddProgress(1);

        BulletinPopup.Show(bulletinJson);
    }

    private void OnPurchaseItem(string productID)
    {
        // Rating prompts are scheduled by method name two seconds after a purchase, just as after
        // sharing.
        Invoke("AskToRateGame", 2);
    }

    private void OnFirstSkinBought(string skinId)
    {
        Invoke("AskToRateGame", 2);
    }

    /// <summary>
    /// Returns true once the caller should stop retrying. The third shared failure shows one retry
    /// popup; every later failure also returns true but shows no second popup.
    /// </summary>
    private bool PromptRetryOnRepeatFailures()
    {
        ++downloadRetries;
        if (downloadRetries >= 3)
        {
            if (downloadRetries == 3)
            {
                PopupMessage.ClickedOKHandler += OnRetryDownload;
                PopupMessage.Show(LocaleManager.instance.GetString(StringKeys.PROBLEM_CONNECTING));
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Resets the shared counter, unsubscribes itself, and closes the loading screen while
    /// detaching its completion handler. That detach matters because restarting DownloadEnterJson
    /// leads to ConnectToWebserver subscribing the handler again.
    /// </summary>
    private void OnRetryDownload()
    {
        downloadRetries = 0;
        PopupMessage.ClickedOKHandler -= OnRetryDownload;

        LoadingUI.OnCompleted -= mInstance.OnLoadingCompleted;
        LoadingUI.instance.Close();

        DownloadEnterJson();
    }

    private void OnPurchaseResult(string productId, bool completed, bool realCurrency)
    {
        // Only completed purchases unlock anything, and product IDs that are not skin parts are
        // ignored.
        if (!completed)
            return;

        SkinPartDetails details;
        if (SnakeAssets.GetSkinPartDetails(productId, out details))
        {
            AddUnlockedSnakePart(details.prefab.GetComponent<StoreItemInfo>());
        }
    }

    /// <summary>
    /// One-shot handler: it unsubscribes itself before acting, so each login attempt reacts once.
    /// </summary>
    private void OnLoginAndOpenLeaderboard(bool connected)
    {
        SocialGamingManager.OnConnectResult -= OnLoginAndOpenLeaderboard;

        if (connected)
        {
            SocialGamingManager.instance.ShowLeaderboard();
        }
        else
        {
            PopupMessage.Show(LocaleManager.instance.GetString(StringKeys.GPLAY_NO_LOGIN));
        }
    }

    private void OnLoadUserInfoSuccess(Dictionary<string, object> userInfo)
    {
        // The JSON parser returns whole numbers as Int64, hence the double cast; the result fills
        // both the HUD and the gold field.
        GameGUI.hudGold = mGold = (int)(System.Int64)userInfo["gold"];
        GameGUI.instance.NicknameInput.text = (string)userInfo["name"];
        List<object> ownedSkins = (List<object>)userInfo["owned_skins"];

        // The owned list is rebuilt from scratch. Each owned skin goes through
        // AddUnlockedSnakePart, so each one raises OnUnlockSnakeSkin again.
        mUnlockedSnakeParts.Clear();
        foreach (string itemID in ownedSkins)
        {
            SkinPartDetails details;
            if (SnakeAssets.GetSkinPartDetails(itemID, out details))
            {
                AddUnlockedSnakePart(details.prefab.GetComponent<StoreItemInfo>());
            }
        }

        UpdateInterstitialInterval();

        EquipSkinById((string)userInfo["skin_head"]);
        EquipSkinById((string)userInfo["skin_body"]);
        EquipSkinById((string)userInfo["skin_tail"]);

        IsTutorialCompleted = (System.Int64)userInfo["tutorial"] == 0;

        // The purchased flag is optional in the response; when it is absent, IsPayingUser keeps
        // its current value.
        if (userInfo.ContainsKey("purchased"))
        {
            IsPayingUser = (System.Int64)userInfo["purchased"] == 1;
        }

        LoadingUI.instance.AddProgress(1);
    }

    /// <summary>
    /// A failed user-info load uses the same shared retry counter as the downloads.
    /// </summary>
    private void OnLoadUserInfoFail()
    {
        if (!PromptRetryOnRepeatFailures())
            SnakeWebClient.instance.LoadUserInfo();
    }

    /// <summary>
    /// Owning 10 or more skin parts sets the interstitial interval to 3; otherwise the ad manager's
    /// default applies. Both the config download and user-info load call this, and the last caller
    /// wins.
    /// </summary>
    private void UpdateInterstitialInterval()
    {
        if (mUnlockedSnakeParts.Count >= 10)
        {
            AdvertManager.instance.currentInterstitialInterval = 3;
        }
        else
        {
            AdvertManager.instance.currentInterstitialInterval = AdvertManager.DefaultInterstitialInterval;
        }
    }

    /// <summary>
    /// One-shot handler: it unsubscribes itself, so the start menu opens once per loading run.
    /// </summary>
    private void OnLoadingCompleted()
    {
        LoadingUI.OnCompleted -= OnLoadingCompleted;
        LoadingUI.instance.Close();

        GameGUI.ShowStartMenu(true, true);
    }

    /// <summary>
    /// Waits for the SDK ID before loading user info, then unsubscribes so the load happens only
    /// once.
    /// </summary>
    private void OnFunplusIDAvailable(string funplusID)
    {
        FunplusSDKManager.OnFunplusIDAvailable -= mInstance.OnFunplusIDAvailable;
        SnakeWebClient.instance.LoadUserInfo();
    }

	private void OnControlsTutorialCompleted()
    {
        IsTutorialCompleted = true;
        ControlsTutorial.OnCompleted -= OnControlsTutorialCompleted;
        ConnectAndPlay();
    }

    private bool _normalCtrl;

    /// <summary>
    /// When false, the on-screen joystick is turned on in BeginGame and turned off on game over and
    /// on exit.
    /// </summary>
    public bool NormalCtrl
    {
        get
        {
            return this._normalCtrl;
        }
        set
        {
            this._normalCtrl = value;
        }
    }
}
