using Xunit;

namespace Snake.Tests
{
	public class StartUpTests
	{
		[Fact]
		public void StartUpReachesTheStartMenuWithThePlayersNameAndGold()
		{
			string output = PlayerRun.Run("wait 5", "screen", "quit");
			Assert.Contains("[web] GET /config/enter.json -> 200", output);
			Assert.Contains("Photon Addr: 127.0.0.1:5055", output);
			Assert.Contains("input    GameManager/Canvas/GameGUI/StartMenuPanel/NicknameInput: \"Player\"", output);
			Assert.Contains("GameManager/Canvas/GameGUI/GlobalHUD/HUDGold: \"150\"", output);
			Assert.Contains("BulletinPopup/ContentText: \"Welcome back!", output);
		}
	}
}
