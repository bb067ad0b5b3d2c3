using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;
using UnityEngine.UI;
using WebServer;

// The main scene of the game as the engine would load it: the scene's root objects with their components, and the
// prefabs the code instantiates, with what a scene file would have set on them. No game logic lives here.
public static class SnakeScene
{
    static readonly string[] WebHosts = { "assets.example", "config.example", "snake-assets.example", "snake-global.example" };
    static readonly string[] GoldPacks = { "sack_of_gold", "bag_of_gold", "box_of_gold", "chest_of_gold", "remove_ads" };

    public static void Build(int webPort = 8480, string webData = null, string prefsFile = null)
    {
        EngineHost.Reset();
        EngineHost.ResourcesPath = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");
        EngineHost.PrefsFile = prefsFile;
        WebServerStandIn.Start(webPort, webData);
        foreach (string host in WebHosts)
            EngineHost.HostMap[host] = "127.0.0.1:" + WebServerStandIn.Port;
        GameServerStandIn.Address = PhotonAddress(webData ?? WebServerStandIn.DefaultDataDir);
        UIConsole.Register();
        GameServerStandIn.RegisterConsoleCommands();

        GameObject camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.AddComponent<AudioListener>();

        Root<LocaleManager>("LocaleManager");
        Root<FunplusSDKManager>("FunplusSDKManager");
        Root<Ralradex.Snake.WebClient.SnakeWebClient>("SnakeWebClient");
        Root<GameAnalyticsManager>("GameAnalyticsManager");
        Root<HelpshiftManager>("HelpshiftManager");
        Root<LocalNotificationManager>("LocalNotificationManager");
        Root<PushNotificationManager>("PushNotificationManager");
        Root<AdvertManager>("AdvertManager");
        Root<SocialGamingManager>("SocialGamingManager");
        Root<PurchaseManager>("PurchaseManager");
        Root<FreeGiftManager>("FreeGiftManager");
        Root<PoolManager>("PoolManager");
        Root<VisualEffects>("VisualEffects");
        Root<NetworkManager>("NetworkManager");
        Root<PlayerManager>("PlayerManager");

        GameObject assets = Inactive("SnakeAssets");
        SnakeAssets snakeAssets = assets.AddComponent<SnakeAssets>();
        BuildSkins(snakeAssets);
        foreach (string id in GoldPacks)
        {
            StoreItemInfo pack = assets.AddComponent<StoreItemInfo>();
            pack.ItemID = id;
            pack.TransactionType = TransactionType.InAppPurchase;
            pack.ContentType = id == "remove_ads" ? ContentType.RemoveAds : ContentType.GoldPack;
            pack.Type = id == "remove_ads" ? StoreItemType.NonConsumable : StoreItemType.Consumable;
        }
        assets.SetActive(true);

        GameObject map = Inactive("MapManager");
        MapManager mapManager = map.AddComponent<MapManager>();
        mapManager.FoodPrefab = Prefab<Food>("Food");
        mapManager.GoldFoodPrefab = Prefab<Food>("GoldFood");
        map.SetActive(true);
        GameObject gold = Prefab<Animation>("Gold");
        gold.AddComponent<Gold>();
        EngineHost.RegisterPrefab("Gold", gold);
        EngineHost.RegisterPrefab("HighscoreCrown", Prefab<RectTransform>("HighscoreCrown"));

        GameObject manager = Inactive("GameManager");
        manager.AddComponent<AudioSource>();
        manager.AddComponent<AppStoreInfo>();
        GameManager gameManager = manager.AddComponent<GameManager>();
        gameManager.PlayerColors = new[] { Color.red, Color.green, Color.blue, Color.yellow };
        gameManager.PlayerPrefab = Prefab<AudioSource>("PlayerPrefab");
        SnakePlayer snake = gameManager.PlayerPrefab.AddComponent<SnakePlayer>();
        snake.NameTextPrefab = Prefab<TMPro.TextMeshProUGUI>("NameText");
        snake.EatFoodSounds = new[] { Resources.Load<AudioClip>("EatFood") };
        snake.WaterSplashSounds = new[] { Resources.Load<AudioClip>("WaterSplash") };
        gameManager.SelectedHead = SnakeAssets.defaultSkin[0].name;
        gameManager.SelectedBody = SnakeAssets.defaultSkin[1].name;
        gameManager.SelectedTail = SnakeAssets.defaultSkin[2].name;

        // The screens sit under the GameManager, which hands the back button to the last open EscapeButtonEvent;
        // GameGUI wakes its direct children and hides them, so the dialogs with an instance sit there too.
        GameObject canvas = Child(manager, "Canvas");
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<CanvasGroup>();
        GameObject gui = Child(canvas, "GameGUI");
        gui.AddComponent<Canvas>();
        GameGUI gameGUI = gui.AddComponent<GameGUI>();
        BuildScreens(gameGUI, gameManager);
        Child(gui, "LoadingUI").AddComponent<LoadingUI>();
        GameObject board = Child(gui, "LeaderboardUI");
        board.AddComponent<RectTransform>();
        LeaderboardUI leaderboard = board.AddComponent<LeaderboardUI>();
        // The top scores tab holds the scrolled list (its message is the list's last row) and the pinned row; the tabs are a group.
        leaderboard.TopScoresTable.gameObject.AddComponent<ScrollRect>().content = leaderboard.LeaderboardContainer as RectTransform;
        Nest(leaderboard.TopScoresTable.gameObject, leaderboard.LeaderboardContainer, leaderboard.AnchoredEntry);
        Nest(leaderboard.LeaderboardContainer.gameObject, leaderboard.LeaderboardMessage);
        leaderboard.TopScoresToggle.group = leaderboard.HistoryToggle.group = board.AddComponent<ToggleGroup>();
        // One rankings table (the history's), the row prefabs in place of the engine's placeholder rows, the pinned row hidden.
        UnityEngine.Object.DestroyImmediate(leaderboard.PastRankingsTable.gameObject);
        leaderboard.PastRankingsTable = leaderboard.WeekListTable.PastRankingsTable;
        UnityEngine.Object.DestroyImmediate(leaderboard.LeaderboardEntryPrefab);
        leaderboard.LeaderboardEntryPrefab = UIPrefab<LeaderboardEntry>("LeaderboardEntry").gameObject;
        UnityEngine.Object.DestroyImmediate(leaderboard.WeekListTable.WeekEntryPrefab.gameObject);
        leaderboard.WeekListTable.WeekEntryPrefab = UIPrefab<LeaderboardWeekUI>("WeekEntry");
        UnityEngine.Object.DestroyImmediate(leaderboard.PastRankingsTable.RankingEntryPrefab.gameObject);
        leaderboard.PastRankingsTable.RankingEntryPrefab = UIPrefab<LeaderboardEntry>("RankingEntry");
        leaderboard.AnchoredEntry.gameObject.SetActive(false);
        Escape(leaderboard, leaderboard.Close);
        // The bulletin closes with its button or the back button (the scene wires both to hiding it).
        BulletinPopup bulletin = Child(gui, "BulletinPopup").AddComponent<BulletinPopup>();
        At(bulletin.gameObject, "CloseButton").AddComponent<Button>().onClick.AddListener(() => bulletin.gameObject.SetActive(false));
        Escape(bulletin, () => bulletin.gameObject.SetActive(false));
        Child(gui, "RestoreUserDialog").AddComponent<RestoreUserDialog>();
        Child(gui, "ControlsTutorial").AddComponent<ControlsTutorial>();
        Child(gui, "TurboButtonTutorial").AddComponent<TurboButtonTutorial>();
        Child(gui, "ScoreMultiplierTutorial").AddComponent<ScoreMultiplierTutorial>();
        manager.SetActive(true);
    }

    // What the scene file holds under the screens: the named children the code looks up, and the shop's entries.
    static void BuildScreens(GameGUI gui, GameManager gameManager)
    {
        At(gui.gameObject, "PopupMessage").AddComponent<PopupMessage>();
        Nest(gui.GameOverPanel.gameObject, gui.GameOverScore, gui.GameOverBestScore, gui.FreeGiftButton, gui.EarnGoldButton, gui.GatchaButton, gui.GoldAnimation.transform);
        GameOverUI over = gui.GameOverPanel;
        Nest(gui.FreeGiftButton.gameObject, over.FreeGiftButtonText);
        Nest(gui.EarnGoldButton.gameObject, over.WatchAdsButtonText, over.WatchAdsRewardText);
        Nest(gui.GatchaButton.gameObject, over.GatchaButtonText, over.GatchaCostText);
        Nest(over.EarnedGoldMessage, over.WatchAdsBannerText, over.EarnedGoldText);
        Nest(over.FreeGiftMessage, over.FreeGiftHeader, over.FreeGiftTimeText, over.FreeGiftIcon);
        Nest(over.GatchaMessage, over.GatchaRequiredGoldText);
        gui.FreeGiftButton.onClick.AddListener(gameManager.OnFreeGift);
        gui.EarnGoldButton.onClick.AddListener(gameManager.OnEarnGold);
        gui.GatchaButton.onClick.AddListener(gameManager.OnGatcha);
        gameManager.ShareScreenshotButton.onClick.AddListener(gameManager.OnShareScreenshot);
        Nest(gui.HUDPanel, gui.Score, gui.HUDExitButton, gui.TurboButton, gui.ScoreMultiplierPanel.transform, gui.ScoreMultiplierDownIcon, gui.LagIcon,
            gui.ScoreChangePopup, gui.KillMessagePopup, gui.KilledByPopup, gui.NewHighscoreText);
        gui.TurboButton.gameObject.AddComponent<PointerEventListener>();
        // The gold popup's clip ends with an event that closes it.
        gui.GoldRewardPopup.gameObject.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController(
            new[] { new AnimationClip { name = "goldpopup", length = 2f, events = new[] { new AnimationEvent { functionName = "OnClosed", time = 2f } } } },
            new Dictionary<string, string>());
        gui.ScoreMultiplierPopup.gameObject.AddComponent<CanvasGroup>();
        gui.StatsPanel.gameObject.AddComponent<RectTransform>();
        gui.StatsPanel.StatsEntryPrefab = UIPrefab<GameStatsEntry>("StatsEntry").gameObject;
        gameManager.GameOverGUIScreenshot.gameObject.AddComponent<LayoutElement>();
        GameObject rankingPanel = At(gui.HUDPanel, "RoomRankingUI");
        rankingPanel.AddComponent<RectTransform>();
        RoomRankingUI ranking = rankingPanel.AddComponent<RoomRankingUI>();
        ranking.RankEntryPrefab = UIPrefab<RoomRankingEntry>("RankEntry").gameObject;
        Nest(gui.ScoreMultiplierPanel, gui.ScoreMultiplier, gui.ScoreMultiplierPopup);
        Nest(gui.ScoreMultiplierPopup.gameObject, gui.ScoreMultiplierUpText, gui.ScoreMultiplierIncrease);
        Nest(gui.ScoreChangePopup.gameObject, gui.ScoreChangeText);
        Nest(gui.KillMessagePopup.gameObject, gui.KillPopupText);
        Nest(gui.KilledByPopup.gameObject, gui.KilledByPopupText);
        Nest(gui.StartMenuPanel, gui.NicknameInput, gui.StartButton.transform, gui.CustomizeButton, gui.SettingsButton, gui.LikeButton, gui.TweetButton,
            gui.CancelConnectButton, gui.MainLeaderboardButton, gui.ConnectingAnimation.transform, gui.FailedToConnectText);
        Nest(gui.ConnectingAnimation, gui.ConnectingText);
        Nest(gui.GlobalHUD, gui.HUDGold, gui.IapButton);
        string[] parts = { "HeadPlaceholder", "BodyPlaceholder", "TailPlaceholder" };
        foreach (string part in parts)
        {
            At(gui.StartMenuScene.gameObject, "SnakePreview/" + part + "/Content");
            At(gui.TrySnakeSkinGUI.gameObject, "SnakePreview/" + part);
            At(gui.BuySnakeGUI.BuySnakeScene, "SnakePreview/" + part);
            At(gui.GatchaGUI.GatchaScene, part);
            At(gui.SnakeCustomization.gameObject, part);
        }
        At(gui.GatchaGUI.GatchaScene, "Camera").AddComponent<Camera>();
        At(gui.GatchaGUI.GatchaScene, "SkinFocusPosition");
        At(gui.GatchaGUI.GatchaScene, "PreviewSnake");
        // The slot machine's screen is its scene (Show toggles it), with the GatchaGUI canvas inside.
        gui.GatchaGUI.GatchaScene.transform.SetParent(gui.transform, false);
        gui.GatchaGUI.transform.SetParent(gui.GatchaGUI.GatchaScene.transform, false);
        GatchaGUI gatcha = gui.GatchaGUI;
        Nest(gatcha.GoButton.gameObject, gatcha.GoButtonText, gatcha.GachaPrice);
        Nest(gatcha.ResultButtons, gatcha.PlayAgainButton, gatcha.RollAgainPrice, gatcha.EquipToggle, gatcha.EquipText, gatcha.OkButton);
        Nest(gatcha.NewSign, gatcha.NewSkinText);
        gatcha.GoButton.onClick.AddListener(gatcha.OnStartGatcha);
        gatcha.PlayAgainButton.onClick.AddListener(gatcha.OnPlayAgain);
        gatcha.OkButton.onClick.AddListener(gatcha.OnClickedOK);
        gatcha.ExitButton.onClick.AddListener(gatcha.OnClickedOK);
        gatcha.SlotMachineAnimator.runtimeAnimatorController = new RuntimeAnimatorController(
            new[] { new AnimationClip { name = "SlotMachine_Intro", length = 1f }, new AnimationClip { name = "EndSpin", length = 1.5f } },
            new Dictionary<string, string> { { "end_spin", "EndSpin" } });
        foreach (string section in new[] { "Heads", "Bodies", "Tails" })
        {
            GameObject handle = At(gui.SnakeCustomization.gameObject, section + "/Container").transform.parent.gameObject;
            handle.AddComponent<BoxCollider>();
            handle.AddComponent<DragSnakeSegment>();
        }
        BuildShop(gui.ShopGUI);
        BuildCustomization(gui);
        BuildBuySnake(gui);
        foreach (string id in GoldPacks)
            At(gui.IapGUI.gameObject, id).AddComponent<IAPShopEntry>();
        gui.IapGUI.gameObject.AddComponent<CanvasGroup>();
        // Settings: the sound toggle, the language list, the server settings (its toggle wired); the turbo button is a UI rect.
        gui.SettingsGUI.gameObject.AddComponent<CanvasGroup>();
        gui.TurboButton.gameObject.AddComponent<RectTransform>();
        At(gui.SettingsGUI.gameObject, "SoundToggle").AddComponent<MuteSoundToggle>();
        LanguageOptionsUI languages = gui.SettingsGUI.LanguageSelection.AddComponent<LanguageOptionsUI>();
        UnityEngine.Object.DestroyImmediate(languages.LanguageEntryPrefab.gameObject);
        languages.LanguageEntryPrefab = UIPrefab<LanguageEntry>("LanguageEntry");
        ServerSettingsUI server = gui.SettingsGUI.ServerSettings.AddComponent<ServerSettingsUI>();
        server.ServerTargetToggle.onValueChanged.AddListener(on => server.ToggleTargetServer());
        EngineHost.RegisterPrefab("RateGamePopup", Prefab<RateGamePopup>("RateGamePopup"));
        // The back button closes the open dialog: each carries an EscapeButtonEvent wired to its close/cancel handler.
        Escape(gui.ConfirmDialog, gui.ConfirmDialog.OnCancel);
        Escape(gui.ShopGUI, gui.ShopGUI.OnClose);
        Escape(gui.IapGUI, gui.IapGUI.OnClose);
        Escape(gui.SettingsGUI, gui.SettingsGUI.OnClose);
        Escape(gui.BuySnakeGUI, gui.BuySnakeGUI.OnClose);
        Escape(gui.TrySnakeSkinGUI, gui.TrySnakeSkinGUI.OnClose);
        // Beside GameGUI, not among the children it wakes at start: the skin trial can only show once a gift chose its
        // skin set, the settings once enter.json named the servers.
        gui.TrySnakeSkinGUI.transform.SetParent(gui.transform.parent, false);
        gui.SettingsGUI.transform.SetParent(gui.transform.parent, false);
        Escape(languages, languages.Close);
        Escape(server, server.Close);
        foreach (Button buy in new[] { gui.SnakeCustomization.BuyHeadButton, gui.SnakeCustomization.BuyBodyButton, gui.SnakeCustomization.BuyTailButton })
            At(buy.gameObject, "Text").AddComponent<Text>();
        GameObject screenshotPanel = Child(gameManager.gameObject, "ScreenshotPanel");
        gameManager.ShareScreenshot.transform.SetParent(screenshotPanel.transform, false);
        At(screenshotPanel, "Centering/Center").AddComponent<RectTransform>();
        Nest(screenshotPanel, gameManager.ShareScreenshotButton);
        Nest(gameManager.ScreenshotScene, gameManager.ScreenshotScoreText, gameManager.ScreenshotNameText);
        foreach (GameObject hidden in new[] { gameManager.ScreenshotScene, gameManager.FPSText.gameObject, gui.ConnectingAnimation, gui.FailedToConnectText.gameObject,
            gui.ScoreMultiplierPopup.gameObject, gui.ScoreChangePopup.gameObject, gui.KillMessagePopup.gameObject, gui.KilledByPopup.gameObject, gui.NewHighscoreText.gameObject })
            hidden.SetActive(false);
        foreach (GameObject screen in new[] { gui.SnakeCustomization.gameObject, gui.TrySnakeSkinGUI.gameObject, gui.ShopGUI.gameObject,
            gui.IapGUI.gameObject, gui.SettingsGUI.gameObject, gui.GatchaGUI.GatchaScene, gui.BuySnakeGUI.BuySnakeScene })
            screen.SetActive(false);
    }

    // The customisation screen is a 3D scene of its own beside the canvas: its camera looks at the three drag handles
    // (one list each, side by side); its buttons and the skin name (in a panel) sit in the canvas, in UIContainer.
    static void BuildCustomization(GameGUI gui)
    {
        SnakeCustomization custom = gui.SnakeCustomization;
        custom.transform.SetParent(gui.transform.parent.parent, false);
        custom.transform.localPosition = new Vector3(100f, 0f, 0f);
        custom.Camera.transform.localPosition = new Vector3(0f, 0f, -10f);
        string[] sections = { "Heads", "Bodies", "Tails" };
        for (int i = 0; i < sections.Length; i++)
        {
            Transform handle = custom.transform.Find(sections[i]);
            handle.localPosition = new Vector3(2f * i - 2f, 0f, 0f);
            handle.GetComponent<BoxCollider>().size = new Vector3(1.5f, 10f, 1f);
        }
        custom.UIContainer.transform.SetParent(gui.transform, false);
        Nest(custom.UIContainer, custom.OKButton, custom.BuyHeadButton, custom.BuyBodyButton, custom.BuyTailButton);
        Nest(At(custom.UIContainer, "SkinName"), custom.SkinNameText);
        custom.OKButton.onClick.AddListener(custom.OnOK);
    }

    // The buy-skin dialog is its scene (Show toggles it), with the BuySnakeGUI canvas and its buttons inside.
    static void BuildBuySnake(GameGUI gui)
    {
        BuySnakeGUI buy = gui.BuySnakeGUI;
        buy.BuySnakeScene.transform.SetParent(gui.transform, false);
        buy.transform.SetParent(buy.BuySnakeScene.transform, false);
        buy.BuyButton.onClick.AddListener(buy.OnBuySnake);
        buy.CloseButton.onClick.AddListener(buy.OnClose);
    }

    // The skin shop: each tab's container in its scrolling panel, the tabs and the owned filter wired, and the entry
    // prefab (a UI rect) with its button wired to the entry and a label in its "equipped" mark.
    static void BuildShop(ShopGUI shop)
    {
        GameObject[] panels = { shop.FeaturedPanel, shop.HeadPanel, shop.BodyPanel, shop.TailPanel };
        RectTransform[] containers = { shop.FeaturedContainer, shop.HeadsContainer, shop.BodiesContainer, shop.TailsContainer };
        for (int i = 0; i < panels.Length; i++)
        {
            panels[i].AddComponent<RectTransform>();
            panels[i].AddComponent<ScrollRect>().content = containers[i];
            Nest(panels[i], containers[i]);
        }
        shop.OwnedFilter.onValueChanged.AddListener(on => shop.UpdateOwnedFilter());
        shop.FeaturedToggle.onValueChanged.AddListener(on => shop.OnViewFeatured());
        shop.HeadToggle.onValueChanged.AddListener(on => shop.OnViewHeads());
        shop.BodyToggle.onValueChanged.AddListener(on => shop.OnViewBodies());
        shop.TailToggle.onValueChanged.AddListener(on => shop.OnViewTails());
        GameObject prefab = EngineHost.CreatePrefab("ShopEntry");
        prefab.AddComponent<RectTransform>();
        ShopEntry entry = prefab.AddComponent<ShopEntry>();
        UnityEditor.Events.UnityEventTools.AddPersistentListener(entry.button.onClick, entry.OnShopEntryClick);
        At(entry.EquippedLabel, "Label").AddComponent<TMPro.TextMeshProUGUI>().text = "Equipped";
        EngineHost.RegisterPrefab("ShopEntry", prefab);
    }

    static void Escape(Component dialog, UnityEngine.Events.UnityAction close)
    {
        dialog.gameObject.AddComponent<EscapeButtonEvent>().OnEscapePressed.AddListener(close);
    }

    // Puts the objects of these components under the panel, as the scene's layout has them.
    static void Nest(GameObject panel, params Component[] members)
    {
        foreach (Component member in members)
            member.transform.SetParent(panel.transform, false);
    }

    // The child at "a/b/c" under the object, made where missing.
    static GameObject At(GameObject parent, string path)
    {
        Transform at = parent.transform;
        foreach (string name in path.Split('/'))
        {
            Transform next = at.Find(name);
            at = next != null ? next : Child(at.gameObject, name).transform;
        }
        return at.gameObject;
    }

    public static void Stop()
    {
        WebServerStandIn.Stop();
    }

    static string PhotonAddress(string dataDir)
    {
        if (!File.Exists(Path.Combine(dataDir, "enter.json")))
            return null; // data without enter.json (its error path): no game server either
        using (JsonDocument enter = JsonDocument.Parse(File.ReadAllText(Path.Combine(dataDir, "enter.json"))))
            foreach (JsonProperty version in enter.RootElement.EnumerateObject())
                return version.Value.GetProperty("photon").GetString();
        return null;
    }

    // One skin prefab per name in the skin-names data, carrying what SnakeAssets, the shop and the snake read.
    static void BuildSkins(SnakeAssets snakeAssets)
    {
        TextAsset names = Resources.Load<TextAsset>("snake-skin-names");
        using (JsonDocument json = JsonDocument.Parse(names.text))
        {
            snakeAssets.Heads = Skins(json.RootElement.GetProperty("heads"), true);
            snakeAssets.Bodies = Skins(json.RootElement.GetProperty("bodies"), false);
            snakeAssets.Tails = Skins(json.RootElement.GetProperty("tails"), false);
        }
        snakeAssets.DefaultSkin = new[] { snakeAssets.Heads[0], snakeAssets.Bodies[0], snakeAssets.Tails[0] };
    }

    static GameObject[] Skins(JsonElement list, bool heads)
    {
        List<GameObject> skins = new List<GameObject>();
        foreach (JsonElement entry in list.EnumerateArray())
        {
            string name = entry.GetProperty("name").GetString();
            GameObject skin = EngineHost.CreatePrefab(name);
            StoreItemInfo info = skin.AddComponent<StoreItemInfo>();
            info.ItemID = name;
            info.DisplayName = char.ToUpperInvariant(name[0]) + name.Substring(1, name.IndexOf('-') - 1);
            info.TransactionType = TransactionType.VirtualCurrency;
            info.ContentType = ContentType.Skin;
            info.Price = 100 * skins.Count; // Classic 0, Zebra 100, Robot 200, Dragon 300 gold
            if (heads)
            {
                skin.AddComponent<SnakeHead>();
                skin.AddComponent<BoxCollider>();
            }
            skin.AddComponent<FixedSegment>();
            skins.Add(skin);
        }
        return skins.ToArray();
    }

    // A UI prefab: on a RectTransform, so the parts the engine fills in are UI objects too.
    static T UIPrefab<T>(string name) where T : Component
    {
        GameObject prefab = EngineHost.CreatePrefab(name);
        prefab.AddComponent<RectTransform>();
        return prefab.AddComponent<T>();
    }

    static GameObject Prefab<T>(string name) where T : Component
    {
        GameObject prefab = EngineHost.CreatePrefab(name);
        prefab.AddComponent<T>();
        return prefab;
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static GameObject Inactive(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    static T Root<T>(string name) where T : Component
    {
        return new GameObject(name).AddComponent<T>();
    }
}
