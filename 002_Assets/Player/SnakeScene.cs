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
        EngineHost.RegisterPrefab("Gold", Prefab<Gold>("Gold"));

        GameObject manager = Inactive("GameManager");
        manager.AddComponent<AudioSource>();
        manager.AddComponent<AppStoreInfo>();
        GameManager gameManager = manager.AddComponent<GameManager>();
        gameManager.PlayerColors = new[] { Color.red, Color.green, Color.blue, Color.yellow };
        gameManager.PlayerPrefab = Prefab<SnakePlayer>("PlayerPrefab");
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
        LeaderboardUI leaderboard = Child(gui, "LeaderboardUI").AddComponent<LeaderboardUI>();
        leaderboard.gameObject.AddComponent<ScrollRect>().content = leaderboard.LeaderboardContainer as RectTransform;
        Child(gui, "BulletinPopup").AddComponent<BulletinPopup>();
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
        Nest(gui.HUDPanel, gui.Score, gui.HUDExitButton, gui.TurboButton, gui.ScoreMultiplierPanel.transform, gui.ScoreMultiplierDownIcon, gui.LagIcon,
            gui.ScoreChangePopup, gui.KillMessagePopup, gui.KilledByPopup, gui.NewHighscoreText);
        Nest(gui.ScoreMultiplierPanel, gui.ScoreMultiplierUpText, gui.ScoreMultiplier, gui.ScoreMultiplierIncrease, gui.ScoreMultiplierPopup);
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
        foreach (string section in new[] { "Heads", "Bodies", "Tails" })
        {
            GameObject handle = At(gui.SnakeCustomization.gameObject, section + "/Container").transform.parent.gameObject;
            handle.AddComponent<BoxCollider>();
            handle.AddComponent<DragSnakeSegment>();
        }
        EngineHost.RegisterPrefab("ShopEntry", Prefab<ShopEntry>("ShopEntry"));
        foreach (string id in GoldPacks)
            At(gui.IapGUI.gameObject, id).AddComponent<IAPShopEntry>();
        foreach (Button buy in new[] { gui.SnakeCustomization.BuyHeadButton, gui.SnakeCustomization.BuyBodyButton, gui.SnakeCustomization.BuyTailButton })
            At(buy.gameObject, "Text").AddComponent<Text>();
        GameObject screenshotPanel = Child(gameManager.gameObject, "ScreenshotPanel");
        gameManager.ShareScreenshot.transform.SetParent(screenshotPanel.transform, false);
        At(screenshotPanel, "Centering/Center").AddComponent<RectTransform>();
        Nest(screenshotPanel, gameManager.ShareScreenshotButton);
        Nest(gameManager.ScreenshotScene, gameManager.ScreenshotScoreText, gameManager.ScreenshotNameText);
        foreach (GameObject hidden in new[] { gameManager.ScreenshotScene, gameManager.FPSText.gameObject, gui.ConnectingAnimation, gui.FailedToConnectText.gameObject })
            hidden.SetActive(false);
        foreach (GameObject screen in new[] { gui.SnakeCustomization.gameObject, gui.TrySnakeSkinGUI.gameObject, gui.ShopGUI.gameObject,
            gui.IapGUI.gameObject, gui.SettingsGUI.gameObject, gui.GatchaGUI.gameObject, gui.BuySnakeGUI.gameObject })
            screen.SetActive(false);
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
