using System.IO;
using Xunit;

namespace Snake.Tests
{
	public class ShopTests
	{
		const string Shop = "GameManager/Canvas/GameGUI/ShopGUI/";
		const string Customization = "GameManager/Canvas/GameGUI/UIContainer/";
		const string BuySnake = "GameManager/Canvas/GameGUI/BuySnakeScene/BuySnakeGUI/";
		const string Preview = "GameManager/Canvas/GameGUI/StartMenuScene/SnakePreview/HeadPlaceholder/";

		// The shipped web data with the player owning (and wearing) the Robot head besides the classic skin.
		static string RobotHeadPlayer()
		{
			string data = PlayerRun.CopyOfWebData();
			string player = Path.Combine(data, "player.json");
			File.WriteAllText(player, File.ReadAllText(player)
				.Replace("\"owned_skins\": [", "\"owned_skins\": [\"robot-head\", ")
				.Replace("\"skin_head\": \"classic-head\"", "\"skin_head\": \"robot-head\""));
			return data;
		}

		// A head entry as the screen shows it when it is the equipped one.
		static string Equipped(string name)
		{
			string entry = Shop + "HeadPanel/HeadsContainer/ShopEntry(Clone)/";
			return entry + "nameText: \"" + name + "\"\nbutton   " + entry + "button [interactable]\ntext     " + entry + "EquippedLabel/Label: \"Equipped\"";
		}

		static string Run(string data, params string[] lines)
		{
			return PlayerRun.RunWith(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), data, lines);
		}

		[Fact]
		public void SkinShopShowsOwnedSkinsEquipsAnOwnedOneAndSendsALockedOneToTheGacha()
		{
			string output = Run(RobotHeadPlayer(), "wait 5", "call GameManager.OnSnakeShop", "wait 1",
				"click " + Shop + "FeaturedPanel/FeaturedContainer/ShopEntry(Clone)/button", "screen", "call PopupMessage.OnOK",
				"call ShopGUI.OnViewHeads", "toggle " + Shop + "OwnedFilter on", "screen",
				"click " + Shop + "HeadPanel/HeadsContainer/ShopEntry(Clone)/button", "wait 1", "screen",
				"call ShopGUI.OnClose", "wait 1", "call EngineHost.FindPath " + Preview + "classic-head(Clone)", "screen", "quit");
			string[] screens = output.Split("> screen");
			Assert.Contains("PopupMessage/MessageText: \"Win this skin with the prize machine after a game!\"", screens[1]);
			Assert.Contains(Equipped("Robot"), screens[2].Replace("\r", ""));
			Assert.DoesNotContain(Equipped("Classic"), screens[2].Replace("\r", ""));
			Assert.DoesNotContain("nameText: \"Zebra\"", screens[2]);
			Assert.Contains(Equipped("Classic"), screens[3].Replace("\r", ""));
			Assert.DoesNotContain(Equipped("Robot"), screens[3].Replace("\r", ""));
			Assert.Contains("=> classic-head(Clone)", screens[3]);
			Assert.Contains("StartMenuPanel/NicknameInput: \"Player\"", screens[4]);
			Assert.DoesNotContain("ShopGUI", screens[4]);
		}

		[Fact]
		public void CustomisationDragsTheListsAutoMatchesAndGoesBackToTheStartMenu()
		{
			string output = PlayerRun.Run("wait 5", "call GameManager.OnCustomizeSnake", "wait 1",
				"mouse 515 360 down", "mouse 515 260", "mouse 515 260 up", "wait 1", "screen",
				"call SnakeCustomization.OnAutoMatchSkin", "wait 1", "screen",
				"click " + Customization + "OKButton", "wait 1", "screen", "quit");
			string[] screens = output.Split("> screen");
			Assert.Contains(Customization + "BuyHeadButton/Text: \"100\"", screens[1]);
			Assert.DoesNotContain("SkinNameText", screens[1]);
			Assert.Contains(Customization + "SkinName/SkinNameText: \"Zebra\"", screens[2]);
			Assert.DoesNotContain("BuyBodyButton", screens[2]);
			Assert.DoesNotContain("UIContainer", screens[3]);
			Assert.Contains("StartMenuPanel/NicknameInput: \"Player\"", screens[3]);
		}

		[Fact]
		public void DeepLinksOpenTheShopTabTheLeaderboardHistoryTheGoldShopAndSettings()
		{
			string output = PlayerRun.Run("wait 5", "call SnakeUrl.OpenURL shop/robot-body", "wait 1", "screen", "call ShopGUI.OnClose",
				"call SnakeUrl.OpenURL ranking/history", "wait 2", "screen", "call LeaderboardUI.Close",
				"call SnakeUrl.OpenURL goldshop", "wait 1", "screen", "call IapGUI.OnClose",
				"call SnakeUrl.OpenURL settings", "wait 1", "screen", "quit");
			string[] screens = output.Split("> screen");
			Assert.Contains(Shop + "BodyPanel/BodiesContainer/ShopEntry(Clone)/nameText: \"Robot\"", screens[1]);
			Assert.Contains(Shop + "BodyToggle [on]", screens[1]);
			Assert.Contains("LeaderboardUI/HistoryToggle [on]", screens[2]);
			Assert.Contains("IapGUI/TitleText: \"Get more gold\"", screens[3]);
			Assert.Contains("SettingsGUI/SettingsText: \"Settings\"", screens[4]);
		}

		// Rules: an unknown skin id in a shop link falls back to the featured tab; an unknown screen opens nothing.
		[Fact]
		public void DeepLinkToAnUnknownSkinShowsFeaturedAndToAnUnknownScreenNothing()
		{
			string output = PlayerRun.Run("wait 5", "call SnakeUrl.OpenURL shop", "wait 1", "call ShopGUI.OnViewHeads",
				"call SnakeUrl.OpenURL shop/no-such-skin", "wait 1", "screen", "call ShopGUI.OnClose",
				"call SnakeUrl.OpenURL nowhere/at-all", "wait 1", "screen", "quit");
			string[] screens = output.Split("> screen");
			Assert.Contains(Shop + "FeaturedToggle [on]", screens[1]);
			Assert.DoesNotContain("HeadPanel", screens[1]);
			Assert.DoesNotContain("Exception", output.Substring(output.IndexOf("shop/no-such-skin")));
			Assert.Contains("StartMenuPanel/NicknameInput", screens[2]);
			Assert.DoesNotContain("ShopGUI", screens[2]);
			Assert.DoesNotContain("IapGUI", screens[2]);
			Assert.DoesNotContain("SettingsGUI", screens[2]);
		}

		// Store data naming an unknown skin and lacking the tails: the rest is listed, tabs and the owned filter work.
		// A player with only the default skin has no other to draw at random.
		[Fact]
		public void StoreDataWithAnUnknownSkinOrAMissingSectionStillGivesAWorkingShop()
		{
			string data = PlayerRun.CopyOfWebData();
			string store = Path.Combine(data, "store.json");
			File.WriteAllText(store, File.ReadAllText(store).Replace("\"robot-body\",", "\"no-such-skin\",")
				.Replace(",\n\t\"skin_tail\": [\"classic-tail\", \"zebra-tail\", \"robot-tail\", \"dragon-tail\"]", ""));
			string output = Run(data, "wait 5", "call GameManager.OnSnakeShop", "wait 1", "screen", "call ShopGUI.OnViewTails",
				"toggle " + Shop + "OwnedFilter on", "call ShopGUI.OnViewHeads", "wait 1", "screen", "call GameManager.GetRandomUnlockedSkin false", "quit");
			string[] screens = output.Split("> screen");
			Assert.Contains("Invalid skin: no-such-skin", screens[0]);
			Assert.Contains(Shop + "FeaturedPanel/FeaturedContainer/ShopEntry(Clone)/nameText: \"Dragon\"", screens[1]);
			Assert.Contains(Shop + "TitleText: \"Skins\"", screens[1]);
			Assert.Contains(Equipped("Classic"), screens[2].Replace("\r", ""));
			Assert.DoesNotContain("nameText: \"Zebra\"", screens[2]);
			Assert.DoesNotContain("Exception", output);
			Assert.DoesNotContain("failed", output);
		}

		// Issue 6: the buy dialog (opened as the shop entry's buy branch opens it) takes the price in gold and
		// unlocks and equips the skin; with too little gold nothing is taken and nothing unlocked.
		[Fact]
		public void BuyingASkinWithGoldTakesThePriceAndUnlocksItAndTooLittleGoldDoesNothing()
		{
			string output = PlayerRun.Run("wait 5", "call GameManager.OnSnakeShop", "call GameGUI.ShowBuySnakeGUI true 1 Head", "wait 1",
				"click " + BuySnake + "BuyButton", "wait 2", "call GameManager.IsSnakePartUnlocked zebra-head",
				"call GameManager.GetEquippedSkinPrefabName Head", "screen",
				"call GameGUI.ShowBuySnakeGUI true 3 Tail", "wait 2", "click " + BuySnake + "BuyButton", "wait 2",
				"call GameManager.IsSnakePartUnlocked dragon-tail", "screen", "quit");
			string[] screens = output.Split("> screen");
			Assert.Contains("IsSnakePartUnlocked zebra-head\n=> True", screens[0].Replace("\r", ""));
			Assert.Contains("GetEquippedSkinPrefabName Head\n=> zebra-head", screens[0].Replace("\r", ""));
			Assert.Contains("GlobalHUD/HUDGold: \"50\"", screens[1]);
			Assert.DoesNotContain(BuySnake + "SnakeNameText", screens[1]);
			Assert.Contains("IsSnakePartUnlocked dragon-tail\n=> False", screens[1].Replace("\r", ""));
			Assert.Contains("GlobalHUD/HUDGold: \"50\"", screens[2]);
			Assert.Contains(BuySnake + "SnakeNameText: \"Buy the Dragon tail?\"", screens[2]);
			Assert.DoesNotContain("Sink 300", output);
		}
	}
}
