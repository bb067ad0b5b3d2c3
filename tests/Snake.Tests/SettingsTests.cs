using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Snake.Tests
{
	public class SettingsTests
	{
		const string Settings = "GameManager/Canvas/SettingsGUI/";

		// Job 10: turbo side, support, restore (fails here), account link (not signed in), version taps showing the
		// server settings applied (a local address, then the cloud), and another config key, read from enter.json again.
		[Fact]
		public void SettingsSwapTurboRestoreLinkAndApplyServerSettings()
		{
			string taps = string.Concat(Enumerable.Repeat("click " + Settings + "VersionTextButton\n", 9));
			string[] parts = PlayerRun.Run(("wait 5\ncall GameManager.OnOpenSettings\nwait 1\nscreen\ncall SettingsGUI.OnSwapTurboButton\n" +
				"call SettingsGUI.OpenFAQ\ncall SettingsGUI.OpenContact\ncall SettingsGUI.OnPlatformLogin\ncall SettingsGUI.OnRestorePurchases\nscreen\n" +
				"call SettingsGUI.OpenServerSettings\nwait 1\ntype " + Settings + "ServerSettings/ServerAddress 127.0.0.1:5099\ncall ServerSettingsUI.Close\n" +
				"call SettingsGUI.OnClose\ncall GameManager.OnOpenSettings\n" + taps + "screen\n" +
				"call SettingsGUI.OpenServerSettings\ntoggle " + Settings + "ServerSettings/ServerTargetToggle on\n" +
				"call ServerSettingsUI.Close\ncall SettingsGUI.OnClose\ncall GameManager.OnOpenSettings\n" + taps + "screen\n" +
				"call SettingsGUI.OpenServerSettings\ntype " + Settings + "ServerSettings/ServerDropdown 2\ncall ServerSettingsUI.Close\nwait 2\nquit").Split('\n')).Split("> screen");
			Assert.Contains(Settings + "TurboButtonText: \"Move turbo to the left\"", parts[1]);
			Assert.DoesNotContain("RestorePurchaseButton", parts[1]);
			Assert.Contains(Settings + "TurboButtonText: \"Move turbo to the right\"", parts[2]);
			Assert.Contains("Helpshift: FAQ shown (user fp-10001", parts[1]);
			Assert.Contains("Helpshift: conversation opened (user fp-10001", parts[1]);
			Assert.Contains("SocialGamingManager: not signed in", parts[1]);
			Assert.Contains("PopupMessage/MessageText: \"Your purchases could not be restored.\"", parts[2]);
			Assert.Contains(Settings + "VersionText: \"GAME SERVER : 127.0.0.1:5099\"", parts[3]);
			Assert.Contains(Settings + "VersionText: \"GAME SERVER : CLOUD\"", parts[4]);
			Assert.Contains("VersionKey: taptap_10_46", parts[4]);
		}

		// The sound toggle mutes, and the next start stays muted.
		[Fact]
		public void TheSoundToggleMutesAndIsSaved()
		{
			string prefs = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			string first = PlayerRun.RunWith(prefs, null, "wait 5", "call GameManager.OnOpenSettings", "wait 1",
				"toggle " + Settings + "SoundToggle off", "call AudioListener.get_volume", "quit");
			Assert.Contains("> call AudioListener.get_volume\n=> 0", first.Replace("\r", ""));
			string second = PlayerRun.RunWith(prefs, null, "wait 5", "call AudioListener.get_volume", "call GameManager.OnOpenSettings", "wait 1", "screen", "quit");
			Assert.Contains("> call AudioListener.get_volume\n=> 0", second.Replace("\r", ""));
			Assert.Contains("toggle   " + Settings + "SoundToggle [off]", second);
		}

		// Choosing another language in the list changes the texts of the open screens.
		[Fact]
		public void ChangingTheLanguageChangesTheTexts()
		{
			string[] screens = PlayerRun.Run("wait 5", "key Escape", "call GameManager.OnOpenSettings", "wait 1", "call SettingsGUI.OnLanguageSelection", "wait 1",
				"screen", "call LanguageOptionsUI.OnSelectLanguage Deutsch", "call LanguageOptionsUI.Close", "screen", "quit").Split("> screen");
			Assert.Contains("LanguageSelection/Container/LanguageEntry(Clone)/LanguageNameText: \"Deutsch\"", screens[1]);
			Assert.Contains(Settings + "SettingsText: \"Settings\"", screens[1]);
			Assert.Contains(Settings + "SettingsText: \"Einstellungen\"", screens[2]);
			Assert.Contains(Settings + "LanguageButtonText: \"Deutsch\"", screens[2]);
			Assert.Contains("StartMenuScene/PlayButtonText: \"Spielen\"", screens[2]);
			Assert.DoesNotContain("LanguageSelection", screens[2]);
		}

		// Job 17: the back button closes the top dialog (the bulletin, the language list before the settings), then the others;
		// with none open the app goes to the background.
		[Fact]
		public void TheBackButtonClosesTheTopDialog()
		{
			string[] screens = PlayerRun.Run("wait 5", "key Escape", "call GameManager.OnOpenSettings", "wait 1", "call SettingsGUI.OnLanguageSelection", "wait 1",
				"key Escape", "screen", "key Escape", "screen", "call GameManager.OnOpenIapGUI", "key Escape", "screen",
				"call GameManager.OnShowLeaderboard", "wait 1", "key Escape", "screen", "key Escape", "quit").Split("> screen");
			Assert.DoesNotContain("BulletinPopup", screens[1]);
			Assert.DoesNotContain("LanguageSelection", screens[1]);
			Assert.Contains(Settings + "SettingsText", screens[1]);
			Assert.DoesNotContain("SettingsGUI", screens[2]);
			Assert.DoesNotContain("IapGUI", screens[3]);
			Assert.DoesNotContain("LeaderboardUI", screens[4]);
			Assert.Contains("moveTaskToBack(True)", screens[4]);
			Assert.DoesNotContain("moveTaskToBack", screens[3]);
		}

		// Screens taken down (their scripts destroyed, as by a scene change) stop listening: the language list to a language picked, the past weeks
		// to a week picked and to the language, a past week's table to the language.
		[Fact]
		public void ScreensTakenDownStopListening()
		{
			EngineHost.Reset();
			new GameObject("LocaleManager").AddComponent<LocaleManager>();
			LanguageOptionsUI options = new GameObject("LanguageSelection").AddComponent<LanguageOptionsUI>();
			LeaderboardHistoryUI weeks = new GameObject("WeekListTable").AddComponent<LeaderboardHistoryUI>();
			LeaderboardTable table = new GameObject("PastRankingsTable").AddComponent<LeaderboardTable>();
			LanguageEntry language = new GameObject("LanguageEntry").AddComponent<LanguageEntry>();
			LeaderboardWeekUI week = new GameObject("WeekEntry").AddComponent<LeaderboardWeekUI>();
			language.LanguageNameText.text = "Deutsch";
			EngineHost.Frame();
			LanguageEntry[] entries = options.Container.GetComponentsInChildren<LanguageEntry>();
			Assert.Equal(2, entries.Length);
			UnityEngine.Object.DestroyImmediate(options);
			UnityEngine.Object.DestroyImmediate(weeks);
			UnityEngine.Object.DestroyImmediate(table);
			try
			{
				language.Button.onClick.Invoke();
				week.Button.onClick.Invoke();
				SmartLocalization.LanguageManager.Instance.ChangeLanguage("de-DE");
				Assert.Equal(new[] { true, false }, entries.Select(entry => entry.isSelected));
				Assert.Equal("Week", weeks.WeekLabel.text);
				Assert.Equal("Rank", table.RankText.text);
			}
			finally
			{
				SmartLocalization.LanguageManager.Instance.ChangeLanguage("en-US");
			}
		}

		// The confirm dialog answers once: false on cancel, true on OK, and closes.
		[Fact]
		public void AConfirmDialogCallsBackOnOkAndNotOnCancel()
		{
			EngineHost.Reset();
			ConfirmDialog dialog = new GameObject("ConfirmDialog").AddComponent<ConfirmDialog>();
			List<bool> answers = new List<bool>();
			ConfirmDialog.ShowConfirmDialog("Leave?", ok => answers.Add(ok));
			dialog.OnCancel();
			Assert.False(dialog.gameObject.activeSelf);
			ConfirmDialog.ShowConfirmDialog("Leave?", ok => answers.Add(ok));
			Assert.Equal("Leave?", dialog.MessageText.text);
			dialog.OnOK();
			dialog.OnOK();
			Assert.Equal(new[] { false, true }, answers);
			Assert.False(dialog.gameObject.activeSelf);
		}

		// The loading bar completes when the progress reaches its target, and refuses a second start meanwhile.
		[Fact]
		public void TheLoadingBarCompletesAtItsTarget()
		{
			EngineHost.Reset();
			LoadingUI loading = new GameObject("LoadingUI").AddComponent<LoadingUI>();
			int completed = 0;
			Action onCompleted = () => completed++;
			LoadingUI.OnCompleted += onCompleted;
			try
			{
				loading.Show(2);
				loading.AddProgress(1);
				Assert.Equal(0, completed);
				loading.Show(5);
				loading.AddProgress(1);
				Assert.Equal(1, completed);
				Assert.Equal(2, loading.currentProgress);
			}
			finally
			{
				LoadingUI.OnCompleted -= onCompleted;
			}
		}
	}
}
