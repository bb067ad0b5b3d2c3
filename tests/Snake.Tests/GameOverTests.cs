using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Snake.Tests
{
	public class GameOverTests
	{
		const string Gui = "GameManager/Canvas/GameGUI/";
		const string Over = Gui + "GameOverPanel/";
		const string Gatcha = Gui + "GatchaScene/GatchaGUI/";

		// A round ended by a bot's kill, then the game over screen (the controls tutorial is seeded as done).
		static readonly string[] Round = { "wait 5", "call GameManager.ConnectAndPlay", "wait 4", "server snake spawn", "wait 1", "server kill", "wait 8" };

		// Job 5: a spin takes the cost and shows the won skin; share it; OK closes with the skin equipped.
		// 150 gold leaves 50, too little for another spin: play-again is not interactable.
		[Fact]
		public void GatchaSpinWinsASkinForItsCost()
		{
			string[] screens = PlayerRun.Run("wait 5", "call GameManager.OnGatcha", "wait 1", "screen", "click " + Gatcha + "GoButton", "wait 5", "screen",
				"click " + Gatcha + "ResultButtons/PlayAgainButton", "call GatchaGUI.OnShareSkinPortrait", "click " + Gatcha + "ResultButtons/OkButton", "wait 1",
				"screen", "quit").Split("> screen");
			Assert.Contains(Gatcha + "GoButton/GachaPrice: \"100\"", screens[1]);
			Assert.Contains("[web] POST /user/gatcha -> 200 {\"success\":true", screens[1]);
			Assert.Contains(Gui + "GlobalHUD/HUDGold: \"50\"", screens[2]);
			Assert.Contains(Gatcha + "NewSign/NewSkinText: \"New skin!\"", screens[2]);
			Assert.Contains(Gatcha + "ResultButtons/EquipToggle [on]", screens[2]);
			Assert.Contains(Gatcha + "ResultButtons/PlayAgainButton is not interactable", screens[2]);
			Assert.Contains("share intent: \"I just won the", screens[2]);
			Assert.Contains("[web] POST /user/set -> 200", screens[2]);
			Assert.DoesNotContain(Gatcha, screens[3]);
		}

		// Job 7: the gift offered on the game over screen gives gold (the web server's skin chance set to 0 here).
		[Fact]
		public void FreeGiftOnGameOverGivesGold()
		{
			string data = Seed("\"skin_chance\": 0.25", "\"skin_chance\": 0");
			string[] screens = PlayerRun.RunWith(TempFile(), data, With(Round, "screen", "click " + Over + "FreeGiftButton", "wait 1", "screen", "wait 2", "screen", "quit")).Split("> screen");
			Assert.Contains(Over + "FreeGiftButton/FreeGiftButtonText: \"Free gift\"", screens[1]);
			Assert.Contains("[web] POST /user/freegift -> 200 {\"success\":true,\"result\":{\"gift\":{\"type\":\"gold\",\"gold\":50}", screens[1]);
			Assert.Contains(Gui + "GlobalHUD/HUDGold: \"200\"", screens[2]);
			Assert.Contains(Gui + "GoldRewardPopup/text: \"50\"", screens[2]);
			Assert.Contains(Over + "FreeGiftMessage/FreeGiftTimeText: \"50\"", screens[2]);
			Assert.DoesNotContain(Over + "FreeGiftButton", screens[2]);
			Assert.DoesNotContain("GoldRewardPopup", screens[3]);    // the popup's clip closes it
		}

		// Job 8: the game over screen offers the video (a gift claimed lately), and the watched video adds snake.json's
		// video_reward. The video is then used up: asked again, it is requested and plays once it loads.
		[Fact]
		public void RewardedVideoOnGameOverGivesGold()
		{
			string data = Seed("\"freegift\": 0", "\"freegift\": " + DateTimeOffset.UtcNow.ToUnixTimeSeconds());
			string[] screens = PlayerRun.RunWith(TempFile(), data, With(Round, "screen", "click " + Over + "EarnGoldButton", "wait 0.5", "screen",
				"call GameManager.OnEarnGold", "wait 0.5", "screen", "quit")).Split("> screen");
			Assert.Contains(Over + "EarnGoldButton [interactable]", screens[1]);
			Assert.Contains(Gui + "GlobalHUD/HUDGold: \"150\"", screens[1]);
			Assert.Contains("AdvertManager: rewarded video Finished", screens[2]);
			Assert.Contains(Gui + "GlobalHUD/HUDGold: \"170\"", screens[2]);
			Assert.Contains(Gui + "GoldRewardPopup/text: \"20\"", screens[2]);
			Assert.DoesNotContain(Over + "EarnGoldButton", screens[2]);
			Assert.Contains("rewarded video requested (rewarded_video): available", screens[2]);    // the second ask
			Assert.Contains(Gui + "GlobalHUD/HUDGold: \"190\"", screens[3]);
		}

		// Job 12: the death screenshot of a round is shared with the score and best score.
		[Fact]
		public void GameOverScreenshotIsShared()
		{
			string output = PlayerRun.RunWith(TempFile(), Seed(), With(Round, "screen", "click GameManager/ScreenshotPanel/ShareScreenshotButton", "quit"));
			Assert.Contains("button   GameManager/ScreenshotPanel/ShareScreenshotButton [interactable]", output);
			Assert.Contains("share intent: \"I scored 5 points in Snake! My best is 5. Can you beat it? https://play.google.com/store/apps/details?id=com.ralradex.snake\" with a 1280x720 image", output);
		}

		// The rule under job 5: a spin is paid while gold lasts; play-again spins again; short of gold the server refuses.
		[Fact]
		public void GatchaSpinsWhileGoldLastsThenIsRefused()
		{
			string data = Seed("\"gold\": 150", "\"gold\": 200");
			string[] screens = PlayerRun.RunWith(TempFile(), data, "wait 5", "call GameManager.OnGatcha", "wait 1", "call GatchaGUI.OnStartGatcha", "wait 5", "screen",
				"click " + Gatcha + "ResultButtons/PlayAgainButton", "wait 7", "screen", "call GatchaGUI.OnPlayAgain", "wait 7", "screen", "quit").Split("> screen");
			Assert.Contains(Gui + "GlobalHUD/HUDGold: \"100\"", screens[1]);
			Assert.Contains(Gatcha + "ResultButtons/PlayAgainButton [interactable]", screens[1]);
			Assert.Contains("[web] POST /user/gatcha -> 200 {\"success\":true", screens[1]);
			Assert.Contains(Gui + "GlobalHUD/HUDGold: \"0\"", screens[2]);
			Assert.Contains(Gatcha + "ResultButtons/PlayAgainButton [not interactable]", screens[2]);
			Assert.Contains("\"error\":\"not enough gold\"", screens[2]);
			Assert.Contains(Gui + "PopupMessage/MessageText: \"Something went wrong.", screens[3]);
			Assert.Contains(Gui + "GlobalHUD/HUDGold: \"0\"", screens[3]);
			Assert.Contains(Gatcha + "GoButton [interactable]", screens[3]);
		}

		// The rules under job 7: a gift claimed lately is not due: the game over screen shows the countdown instead
		// (and offers the video), and a claim is refused without gold.
		[Fact]
		public void FreeGiftNotDueShowsTheCountdown()
		{
			string data = Seed("\"freegift\": 0", "\"freegift\": " + DateTimeOffset.UtcNow.ToUnixTimeSeconds());
			string[] screens = PlayerRun.RunWith(TempFile(), data, With(Round, "screen", "call GameManager.OnFreeGift", "wait 1", "screen", "quit")).Split("> screen");
			Assert.Contains(Over + "FreeGiftMessage/FreeGiftHeader: \"Free gift in\"", screens[1]);
			Assert.Contains(Over + "FreeGiftMessage/FreeGiftTimeText: \"5h 59m\"", screens[1]);
			Assert.Contains(Over + "EarnGoldButton [interactable]", screens[1]);
			Assert.DoesNotContain(Over + "FreeGiftButton", screens[1]);
			Assert.Contains("\"error\":\"free gift not due\"", screens[1]);
			Assert.Contains(Gui + "GlobalHUD/HUDGold: \"150\"", screens[2]);
			Assert.DoesNotContain("GoldRewardPopup", screens[2]);
		}

		// The other branch of job 7: a skin trial; the next round is played with the trial skin set.
		[Fact]
		public void FreeGiftSkinTrialIsPlayedInTheNextRound()
		{
			string data = Seed("\"skin_chance\": 0.25", "\"skin_chance\": 1");
			string output = PlayerRun.RunWith(TempFile(), data, With(Round, "call GameManager.OnFreeGift", "wait 1", "screen", "call TrySnakeSkinGUI.OnConfirm",
				"call GameManager.ConnectAndPlay", "wait 4", "server snake spawn", "wait 1", "server kill", "wait 8", "quit"));
			Assert.Contains("GameManager/Canvas/TrySnakeSkinGUI/TitleText: \"Try it now!\"", output);
			Assert.Contains("skin_id=1,101,201", output);
			int skin = int.Parse(Regex.Match(output, "FREE GIFT: type: Skin, gold: 0, skinID: (\\d+), context: REDEEMED").Groups[1].Value);
			Assert.Contains("skin_id=" + skin + "," + (100 + skin) + "," + (200 + skin), output);
		}

		// A copy of the web data with the controls tutorial done, and the edit made.
		static string Seed(string from = null, string to = null)
		{
			string data = PlayerRun.CopyOfWebData();
			foreach (string file in Directory.GetFiles(data, "*.json"))
			{
				string text = File.ReadAllText(file).Replace("\"tutorial\": 1", "\"tutorial\": 0");
				File.WriteAllText(file, from == null ? text : text.Replace(from, to));
			}
			return data;
		}

		static string[] With(string[] first, params string[] then)
		{
			string[] lines = new string[first.Length + then.Length];
			first.CopyTo(lines, 0);
			then.CopyTo(lines, first.Length);
			return lines;
		}

		static string TempFile()
		{
			return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		}
	}
}
