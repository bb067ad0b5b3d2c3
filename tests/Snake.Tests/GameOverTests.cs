using System.IO;
using Xunit;

namespace Snake.Tests
{
	public class GameOverTests
	{
		const string Gui = "GameManager/Canvas/GameGUI/";
		const string Gatcha = Gui + "GatchaScene/GatchaGUI/";

		// Job 5: a spin takes the cost and shows the won skin; share it; OK closes with the skin equipped.
		// 150 gold leaves 50 after the spin, too little for another: play-again is not interactable.
		[Fact]
		public void GatchaSpinWinsASkinForItsCost()
		{
			string[] screens = PlayerRun.Run("wait 5", "call GameManager.OnGatcha", "wait 1", "screen", "call GatchaGUI.OnStartGatcha", "wait 5", "screen",
				"call GatchaGUI.OnShareSkinPortrait", "call GatchaGUI.OnClickedOK", "wait 1", "screen", "quit").Split("> screen");
			Assert.Contains(Gatcha + "GoButton/GachaPrice: \"100\"", screens[1]);
			Assert.Contains("[web] POST /user/gatcha -> 200 {\"success\":true", screens[1]);
			Assert.Contains(Gui + "GlobalHUD/HUDGold: \"50\"", screens[2]);
			Assert.Contains(Gatcha + "NewSign/NewSkinText: \"New skin!\"", screens[2]);
			Assert.Contains(Gatcha + "ResultButtons/EquipToggle [on]", screens[2]);
			Assert.Contains(Gatcha + "ResultButtons/PlayAgainButton [not interactable]", screens[2]);
			Assert.Contains("share intent: \"I just won the", screens[2]);
			Assert.Contains("[web] POST /user/set -> 200", screens[2]);
			Assert.DoesNotContain(Gatcha, screens[3]);
		}

		// Job 7: the gift claimed from the game over screen gives gold (the web server's skin chance set to 0 here).
		[Fact]
		public void FreeGiftGivesGold()
		{
			string data = PlayerRun.CopyOfWebData();
			Edit(Path.Combine(data, "snake.json"), "\"skin_chance\": 0.25", "\"skin_chance\": 0");
			string output = PlayerRun.RunWith(TempFile(), data, "wait 5", "call GameManager.OnFreeGift", "wait 1", "screen", "quit");
			Assert.Contains("[web] POST /user/freegift -> 200 {\"success\":true,\"result\":{\"gift\":{\"type\":\"gold\",\"gold\":50}", output);
			Assert.Contains(Gui + "GlobalHUD/HUDGold: \"200\"", output);
			Assert.Contains(Gui + "GoldRewardPopup/text: \"50\"", output);
		}

		// Job 8: no video is available from the ads stand-in, so no gold.
		[Fact]
		public void RewardedVideoUnavailableGivesNoGold()
		{
			string output = PlayerRun.Run("wait 5", "call GameManager.OnEarnGold", "wait 2", "screen", "quit");
			Assert.Contains("rewarded video requested (rewarded_video): none available", output);
			Assert.Contains("AdvertManager: rewarded video Failed", output);
			Assert.Contains(Gui + "GlobalHUD/HUDGold: \"150\"", output);
			Assert.DoesNotContain("GoldRewardPopup", output);
		}

		// The rule under job 5: a spin is paid while gold lasts; play-again spins again; short of gold the server refuses.
		[Fact]
		public void GatchaSpinsWhileGoldLastsThenIsRefused()
		{
			string data = PlayerRun.CopyOfWebData();
			Edit(Path.Combine(data, "player.json"), "\"gold\": 150", "\"gold\": 200");
			string[] screens = PlayerRun.RunWith(TempFile(), data, "wait 5", "call GameManager.OnGatcha", "wait 1", "call GatchaGUI.OnStartGatcha", "wait 5", "screen",
				"call GatchaGUI.OnPlayAgain", "wait 7", "screen", "call GatchaGUI.OnPlayAgain", "wait 7", "screen", "quit").Split("> screen");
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

		static void Edit(string file, string from, string to)
		{
			string text = File.ReadAllText(file);
			Assert.Contains(from, text);
			File.WriteAllText(file, text.Replace(from, to));
		}

		static string TempFile()
		{
			return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		}
	}
}
