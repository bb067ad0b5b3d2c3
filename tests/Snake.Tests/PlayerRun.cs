using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

// The engine stand-in is static and single-threaded: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Snake.Tests
{
	// Runs the start (002_Assets/Player) as the README does: a fresh process on a free port, fed console lines.
	public static class PlayerRun
	{
		public static string Run(params string[] lines)
		{
			return RunWith(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), null, lines);
		}

		// prefsFile: PlayerPrefs kept between runs; dataDir: the web server's data (null: the shipped data).
		public static string RunWith(string prefsFile, string dataDir, params string[] lines)
		{
			string script = Path.GetTempFileName();
			File.WriteAllLines(script, lines);
			string args = "Player.dll --port 0 --script \"" + script + "\" --prefs \"" + prefsFile + "\"";
			if (dataDir != null)
				args += " --data \"" + dataDir + "\"";
			var info = new ProcessStartInfo("dotnet", args)
			{
				WorkingDirectory = System.AppContext.BaseDirectory,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
			};
			var output = new StringBuilder();
			using (var process = Process.Start(info))
			{
				process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
				process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
				process.BeginOutputReadLine();
				process.BeginErrorReadLine();
				bool exited = process.WaitForExit(120000);
				if (!exited)
					process.Kill(true);
				process.WaitForExit();
				Assert.True(exited, "the program did not quit:\n" + output);
			}
			return output.ToString();
		}

		// A copy of the shipped web data, for a test that seeds the player otherwise.
		public static string CopyOfWebData()
		{
			string from = Path.Combine(System.AppContext.BaseDirectory, "WebServer", "data");
			string to = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
			{
				string target = Path.Combine(to, Path.GetRelativePath(from, file));
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(file, target);
			}
			return to;
		}
	}
}
