using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ralradex.Snake.Client;
using UnityEngine;
using WebServer;
using Xunit;

namespace Snake.Tests
{
	public class WebTests
	{
		const string Board = "GameManager/Canvas/GameGUI/LeaderboardUI/";

		// Job 9: this week's table with the player's row pinned when scrolled off, more loaded at the bottom, a past week.
		[Fact]
		public void LeaderboardPinsTheOwnRowLoadsMoreAndOpensAPastWeek()
		{
			string data = PlayerRun.CopyOfWebData();
			Edit(Path.Combine(data, "player.json"), "\"best_score\": 0", "\"best_score\": 1500");
			string output = PlayerRun.RunWith(TempFile(), data, "wait 5", "call GameManager.OnShowLeaderboard", "wait 1",
				"scroll " + Board + "TopScoresTable/LeaderboardContainer 30", "screen",
				"scroll " + Board + "TopScoresTable/LeaderboardContainer 30", "wait 1", "screen",
				"toggle " + Board + "HistoryToggle on", "wait 1",
				"click " + Board + "WeekListTable/EntriesContainer/WeekEntry(Clone)/Button", "wait 1", "screen",
				"call LeaderboardUI.Close", "screen", "quit");
			string[] screens = Screens(output);
			Assert.Contains(Board + "TopScoresTable/LeaderboardContainer/LeaderboardEntry(Clone)/Name: \"Viper\"", screens[1]);
			Assert.Contains(Board + "TopScoresTable/AnchoredEntry/Name: \"Player\"", screens[1]);
			Assert.Contains("\"start_rank\":8", output);
			Assert.Contains(Board + "TopScoresTable/LeaderboardContainer/LeaderboardMessage: \"Up to date\"", screens[2]);
			Assert.Contains(Board + "WeekListTable/EntriesContainer/WeekEntry(Clone)/WinnerNameText: \"Mamba\"", screens[3]);
			Assert.Contains(Board + "WeekListTable/PastRankingsTable/EntriesContainer/RankingEntry(Clone)/Score: \"1488\"", screens[3]);
			Assert.DoesNotContain(Board + "TopScoresTable", screens[3]);
			Assert.DoesNotContain(Board, screens[4]);
		}

		// Job 1's error path: no enter.json anywhere -> two tries, one at the fallback host, the popup; OK starts over.
		[Fact]
		public void WithoutEnterJsonTheStartRetriesThenShowsProblemConnecting()
		{
			string data = PlayerRun.CopyOfWebData();
			File.Delete(Path.Combine(data, "enter.json"));
			string[] parts = PlayerRun.RunWith(TempFile(), data, "wait 5", "screen", "call PopupMessage.OnOK", "wait 1", "quit").Split("> call");
			Assert.Equal(2, Count(parts[0], "DownloadEnterJson: https://assets.example/config/enter.json"));
			Assert.Equal(1, Count(parts[0], "DownloadEnterJson: https://config.example/config/enter.json"));
			Assert.Contains("PopupMessage/MessageText: \"There was a problem connecting to the server.", parts[0]);
			Assert.DoesNotContain("StartMenuPanel/NicknameInput", parts[0]);
			Assert.Contains("DownloadEnterJson: https://assets.example/config/enter.json", parts[1]);
		}

		// enter.json's entry for this version sets the server, the config path and Photon (cloud); without one, the defaults.
		[Fact]
		public void EnterJsonSetsTheServerConfigPathAndPhoton()
		{
			string data = PlayerRun.CopyOfWebData();
			Edit(Path.Combine(data, "enter.json"), "\"taptap_10_17\": { \"server\": \"https://snake-global.example\", \"conf\": \"/config/global/\", \"photon\": \"127.0.0.1:5055\" }",
				"\"taptap_10_17\": { \"server\": \"https://snake-test.example\", \"conf\": \"/config/test/\", \"photon\": \"cloud\" }");
			NetworkManager network = Serve(data);
			JSONObject enter = null;
			network.StartCoroutine(HostingServer.DownloadEnterJson("https://assets.example/config/enter.json", (ok, json) => enter = json));
			WaitFor(() => enter != null);
			HostingServer.SetConfig(enter);
			Assert.Equal("https://snake-test.example/config/test/", HostingServer.WebserverUrl);
			Assert.False(HostingServer.IsProduction);
			Assert.Equal(ServerLocation.Cloud, SnakeClient.TargetServer);

			HostingServer.SetConfig(new JSONObject("{}"));
			Assert.Equal("https://snake-global.example/config/global/", HostingServer.WebserverUrl);
			Assert.Equal(ServerLocation.LocalNetwork, SnakeClient.TargetServer);
			WebServerStandIn.Stop();
		}

		// The history: the weeks list and one week's table parse; a week missing a key voids the list (shown as a network error).
		[Fact]
		public void LeaderboardHistoryListAndAWeeksTableParse()
		{
			string data = PlayerRun.CopyOfWebData();
			NetworkManager network = Serve(data);
			SnakeClient.TargetServer = ServerLocation.LocalNetwork;
			List<LeaderboardWeek> weeks = null;
			List<LeaderboardRanking> rankings = null;
			network.StartCoroutine(HostingServer.DownloadLeaderboardWeekList(list => weeks = list));
			WaitFor(() => weeks != null);
			Assert.Equal(new[] { 202649L, 202648L }, weeks.Select(w => w.WeeklyId));
			Assert.Equal(new DateTime(2026, 11, 30), weeks[0].Start);
			Assert.Equal(new DateTime(2026, 12, 7), weeks[0].End);
			Assert.Equal("Viper", weeks[0].Winner);
			network.StartCoroutine(HostingServer.DownloadPastLeaderboard(weeks[0].WeeklyId, "local", list => rankings = list));
			WaitFor(() => rankings != null);
			Assert.Equal(4, rankings.Count);
			Assert.Equal(("Player", "fp-10001", 3, 1488), (rankings[2].Name, rankings[2].UserId, rankings[2].Ranking, rankings[2].Score));

			Edit(Path.Combine(data, "weekly_history", "list_1.json"), "\"winner\": \"Mamba\", ", "");
			weeks = new List<LeaderboardWeek>();
			network.StartCoroutine(HostingServer.DownloadLeaderboardWeekList(list => weeks = list));
			WaitFor(() => weeks == null);
			Assert.Null(weeks);
			WebServerStandIn.Stop();
		}

		// The first host for enter.json unreachable: retried, then the fallback host answers and the start goes on;
		// the user info then fills gold, name, owned and equipped skins (and the tutorial flag).
		[Fact]
		public void AfterTheFallbackEnterJsonTheUserInfoFillsTheAccount()
		{
			string data = PlayerRun.CopyOfWebData();
			Edit(Path.Combine(data, "player.json"), "\"gold\": 150", "\"gold\": 321");
			Edit(Path.Combine(data, "player.json"), "\"Player\"", "\"Tester\"");
			Edit(Path.Combine(data, "player.json"), "\"classic-tail\"]", "\"classic-tail\", \"robot-head\"]");
			Edit(Path.Combine(data, "player.json"), "\"skin_head\": \"classic-head\"", "\"skin_head\": \"robot-head\"");
			Edit(Path.Combine(data, "player.json"), "\"tutorial\": 1", "\"tutorial\": 0");
			SnakeScene.Build(0, data, TempFile());
			try
			{
				EngineHost.HostMap["assets.example"] = "127.0.0.1:1";
				EngineHost.Wait(5);
				Assert.False(EngineHost.FindPath("GameManager/Canvas/GameGUI/PopupMessage").activeInHierarchy);
				Assert.Equal(321, GameManager.currentGold);
				Assert.Equal("Tester", GameGUI.instance.NicknameInput.text);
				Assert.True(GameManager.IsSnakePartUnlocked("robot-head"));
				Assert.False(GameManager.IsSnakePartUnlocked("robot-body"));
				Assert.Equal("robot-head", GameManager.instance.SelectedHead);
				Assert.Equal("classic-body", GameManager.instance.SelectedBody);
				Assert.True(GameManager.IsTutorialCompleted);
			}
			finally
			{
				SnakeScene.Stop();
			}
		}

		// The web stand-in on a free port serving this data, the game's hosts mapped to it, and the NetworkManager.
		static NetworkManager Serve(string data)
		{
			EngineHost.Reset();
			WebServerStandIn.Start(0, data);
			foreach (string host in new[] { "assets.example", "config.example", "snake-assets.example", "snake-global.example" })
				EngineHost.HostMap[host] = "127.0.0.1:" + WebServerStandIn.Port;
			return new GameObject("NetworkManager").AddComponent<NetworkManager>();
		}

		// Frames until the reply came (a request keeps the frames at the clock's pace), ten seconds at most.
		static void WaitFor(Func<bool> done)
		{
			for (int i = 0; i < 300 && !done(); i++)
				EngineHost.Frame();
		}

		static void Edit(string file, string from, string to)
		{
			string text = File.ReadAllText(file);
			Assert.Contains(from, text);
			File.WriteAllText(file, text.Replace(from, to));
		}

		// The output cut at each `screen`: [0] up to the first screen, [1] from it to the next, ...
		static string[] Screens(string output)
		{
			return output.Split("> screen");
		}

		static int Count(string text, string what)
		{
			return text.Split(what).Length - 1;
		}

		static string TempFile()
		{
			return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		}
	}
}
