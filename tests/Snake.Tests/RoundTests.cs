using System.Linq;
using Xunit;

namespace Snake.Tests
{
	// Job 2 (a round) and job 16 (remote debug drawing), through the start. The game-server stand-in's settings:
	// the snake spawns at tile (15,4) going up, food at (15,7), (15,10), (10,10) ...; the map is 30 x 30.
	public class RoundTests
	{
		const string Gui = "GameManager/Canvas/GameGUI/";
		static readonly string[] Connected = { "wait 5", "call GameManager.ConnectAndPlay", "wait 0.5", "key LeftArrow" };  // the key ends the controls tutorial

		static string Run(params string[] lines)
		{
			return PlayerRun.Run(Connected.Concat(lines).ToArray());
		}

		[Fact]
		public void ARoundIsPlayedToTheGameOverScreenWithTheScore()
		{
			string output = Run("wait 1.75", "screen", "key LeftArrow", "wait 1", "server status", "wait 10", "screen", "quit");
			Assert.Contains("text     " + Gui + "NameText(Clone): \"Player\"", output);
			Assert.Contains(Gui + "HUDPanel/Score: \"1\"", output);
			Assert.Contains(Gui + "HUDPanel/ScoreChangePopup/ScoreChangeText: \"+ 1\"", output);
			Assert.Contains("server: room-1 actor 1 tick 10 'Player' head 11.5,10.5 dir 3 length 5 score 2", output);
			Assert.Contains("death_cause=2", output);    // SnakeDeathCause.HitMapBounds
			Assert.Contains(Gui + "GameOverPanel/GameOverScore: \"3\"", output);
			Assert.Contains(Gui + "GameOverPanel/GameOverBestScore: \"Best: 3\"", output);
			Assert.Contains(Gui + "StatsPanel/Container/StatsEntry(Clone)/Value: \"3\"", output);    // food eaten
		}

		// A wrong local address fails to connect; the cloud pings its regions, picks the best and plays.
		[Fact]
		public void TheServerSettingsPickWhereToConnect()
		{
			string settings = "GameManager/Canvas/SettingsGUI/ServerSettings/";
			string output = PlayerRun.Run("wait 5", "call GameManager.OnOpenSettings", "wait 0.5", "call SettingsGUI.OpenServerSettings", "wait 0.5",
				"type " + settings + "ServerAddress 127.0.0.1:5999", "call ServerSettingsUI.Close", "call SettingsGUI.OnClose",
				"call GameManager.ConnectAndPlay", "wait 0.5", "key LeftArrow", "wait 2", "screen",
				"call GameManager.OnOpenSettings", "wait 0.5", "call SettingsGUI.OpenServerSettings", "wait 0.5",
				"toggle " + settings + "ServerTargetToggle on", "call ServerSettingsUI.Close", "call SettingsGUI.OnClose",
				"call GameManager.ConnectAndPlay", "wait 3", "screen", "quit");
			Assert.Contains(Gui + "StartMenuPanel/FailedToConnectText: \"Failed to connect. Please try again.\"", output);
			Assert.Contains("SERVER ADDRESS: 127.0.0.1:5055", output);
			Assert.Contains(Gui + "HUDPanel/Score:", output);
		}

		// Cancelled while connecting: back at the start menu, nothing left open; a refused outdated client: the update popup.
		[Fact]
		public void ConnectingCanBeCancelledOrRefusedAsOutdated()
		{
			string output = Run("call GameManager.OnCancelConnection", "wait 1", "server status",
				"server outdated", "call GameManager.ConnectAndPlay", "wait 2", "screen", "quit");
			Assert.Contains("server: 0 connection(s), no room", output);
			Assert.Contains(Gui + "PopupMessage/MessageText: \"A new version is available. Please update the game.\"", output);
			Assert.DoesNotContain(Gui + "HUDPanel/Score:", output);
		}

		// Leaving asks first and goes back to the start menu; a dropped connection while playing is reported.
		[Fact]
		public void LeavingAsksFirstAndADroppedConnectionIsReported()
		{
			string output = Run("wait 1", "call GameManager.OnClickHUDExit", "screen", "call ConfirmDialog.OnOK", "wait 1", "screen", "server status",
				"call GameManager.ConnectAndPlay", "wait 1.5", "server drop", "wait 1", "screen", "quit");
			Assert.Contains(Gui + "ConfirmDialog/MessageText: \"Leave this game?\"", output);
			Assert.Contains("server: 0 connection(s), no room", output);
			Assert.Contains(Gui + "PopupMessage/MessageText: \"You have been disconnected from the server.\"", output);
		}

		[Fact]
		public void TheServersDebugDrawingIsPrinted()
		{
			string output = Run("wait 1", "server debug log hello from the server", "server debug box", "server debug arrow", "wait 0.5", "quit");
			Assert.Contains("\nhello from the server", output);
			Assert.Contains("DebugExtension: box at (15.5, 0.5, ", output);
			Assert.Contains("DebugExtension: arrow from (15.5, 0.5, ", output);
		}
	}
}
