using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Snake.Tests
{
	public class ServicesTests
	{
		const string Gui = "GameManager/Canvas/GameGUI/";

		// Job 6: a gold pack and remove-ads in the gold shop: billing answers unpaid -> "not available", no gold, ads kept.
		[Fact]
		public void BuyingAGoldPackOrRemoveAdsEndsUnpaidWithNoGoldGranted()
		{
			string output = PlayerRun.Run("wait 5", "call GameManager.OnOpenIapGUI", "wait 1",
				"call IapGUI.OnPurchase " + Gui + "IapGUI/sack_of_gold", "wait 1", "screen", "call PopupMessage.OnOK",
				"call IapGUI.OnPurchase " + Gui + "IapGUI/remove_ads", "wait 1", "screen", "quit");
			Assert.Equal(3, output.Split("Purchasing: BuyProductID FAIL. Not initialized.").Length);
			string[] screens = output.Split("> screen");
			foreach (string screen in new[] { screens[1], screens[2] })
			{
				Assert.Contains(Gui + "PopupMessage/MessageText: \"The store is not available right now.", screen);
				Assert.Contains(Gui + "GlobalHUD/HUDGold: \"150\"", screen);
				Assert.Contains(Gui + "IapGUI/remove_ads/PriceText", screen);
				Assert.DoesNotContain("ConnectingText", screen);
			}
		}

		// Job 11: after a share the rate-the-game popup shows; OK opens the store page and it is never asked again.
		[Fact]
		public void AfterAShareTheRatePopupAsksAndOkOpensTheStorePageOnce()
		{
			string prefs = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			string[] parts = PlayerRun.RunWith(prefs, null, "wait 5", "call GameManager.OnShareScreenshot", "wait 3", "screen",
				"call RateGamePopup.OnClickOK", "wait 1", "screen", "quit").Split("> screen");
			Assert.Contains("AndroidNative: share intent:", parts[0]);
			Assert.Contains("RateGamePopup(Clone)/TitleText: \"Enjoying the game?\"", parts[1]);
			Assert.Contains("AndroidNative: rating page opened: https://play.google.com/store/apps/details?id=com.example.snaketest", parts[1]);
			Assert.DoesNotContain("RateGamePopup", parts[2]);
			string again = PlayerRun.RunWith(prefs, null, "wait 5", "call GameManager.OnShareScreenshot", "wait 3", "screen", "quit");
			Assert.DoesNotContain("RateGamePopup", again);
		}

		// The popup is not asked for again after three "No"s.
		[Fact]
		public void ThreeRejectionsStopTheRatePopup()
		{
			string prefs = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			for (int i = 0; i < 3; i++)
				Assert.Contains("RateGamePopup(Clone)/TitleText", PlayerRun.RunWith(prefs, null, "wait 5", "call GameManager.OnShareScreenshot",
					"wait 3", "screen", "call RateGamePopup.OnClickNo", "quit"));
			Assert.DoesNotContain("RateGamePopup", PlayerRun.RunWith(prefs, null, "wait 5", "call GameManager.OnShareScreenshot", "wait 3", "screen", "quit"));
		}

		// Job 13: the seven tips once at the first start (ids 112.., a day apart); on losing focus the free gift (when one
		// was just claimed) and the weekly leaderboard; on a later start with no tip pending, the daily play-now reminder.
		[Fact]
		public void NotificationsAreScheduledWithTheirIdsAndDelays()
		{
			string prefs = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			string first = PlayerRun.RunWith(prefs, null, "wait 5", "call GameManager.OnFreeGift", "wait 2", "call GameManager.OnShowLeaderboard",
				"wait 2", "focus off", "call AndroidNotificationManager.PrintPending", "quit");
			for (int i = 0; i < 7; i++)
				Assert.Contains("notification scheduled in " + 86400 * (i + 1) + " s #" + (112 + i) + " ", first);
			Assert.Matches(new Regex("notification scheduled in 2(1600|159[0-9]) s #119 .*Free gift"), first);
			Assert.Contains("#123 at ", first);
			Assert.Contains("every 604800 s: Weekly tournament", first);
			Assert.Contains("AndroidNative: 9 pending notifications", first);
			Assert.DoesNotContain("#121", first);

			string later = PlayerRun.RunWith(prefs, null, "wait 5", "focus off", "quit");
			Assert.DoesNotContain("#112", later);
			Assert.Contains("notification scheduled in 172800 s #121 ", later);
			Assert.Contains("every 86400 s: Play now", later);
		}

		// Job 15: the developer links open their pages.
		[Fact]
		public void DeveloperLinksOpenTheirPages()
		{
			string output = PlayerRun.Run("wait 1", "call GameManager.OnOpenPrivacy", "call GameManager.OnOpenTOS",
				"call GameManager.OnOpenRalradexGamesFacebook", "call GameManager.OnOpenRalradexGamesTwitter", "quit");
			Assert.Contains("OpenURL: https://www.publisher.example/privacy_policy/", output);
			Assert.Contains("OpenURL: http://www.publisher.example/tos/", output);
			Assert.Contains("OpenURL: https://www.facebook.com/examplepage/", output);
			Assert.Contains("OpenURL: https://twitter.com/examplestudio", output);
		}

		// The FPID is asked of the server at the first start only; the next start loads it from PlayerPrefs.
		[Fact]
		public void TheFpidIsCreatedOnceAndReusedFromPlayerPrefs()
		{
			string prefs = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			string first = PlayerRun.RunWith(prefs, null, "wait 5", "quit");
			Assert.Contains("[web] POST /account/user -> 200", first);
			Assert.Contains("FunPlusID: FPID fp-10001 (new user)", first);
			string second = PlayerRun.RunWith(prefs, null, "wait 5", "quit");
			Assert.DoesNotContain("/account/user", second);
			Assert.Contains("FPID loaded: fp-10001", second);
			Assert.Contains("FunPlusID: FPID fp-10001\n", second.Replace("\r", ""));    // the SDK is told the loaded id
			Assert.Contains("[web] POST /user/info -> 200", second);
		}

		// A web server that cannot be reached is asked for the FPID again after a pause, not at once.
		[Fact]
		public void AnUnreachableServerIsAskedForTheFpidAgainAfterAPause()
		{
			string data = PlayerRun.CopyOfWebData();
			string enter = Path.Combine(data, "enter.json");
			File.WriteAllText(enter, File.ReadAllText(enter).Replace("https://snake-global.example", "http://localhost:1"));
			string output = PlayerRun.RunWith(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), data, "wait 5", "quit");
			int tries = output.Split("http://localhost:1/account/user failed").Length - 1;
			Assert.InRange(tries, 2, 4);
		}
	}
}
