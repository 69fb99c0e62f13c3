using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Bindings;
using Dratavo.Updater;
using Dratavo.UpdaterCore;
using MonoMac.AppKit;
using Xunit;

namespace Dratavo.Tests
{
	public class UpdaterTests
	{
		/// <summary>
		/// A URL whose version.txt cannot be read, standing for a server that does not answer.
		/// </summary>
		const string Missing = "file:///nonexistent/";
		static readonly string Stubs = AppDomain.CurrentDomain.BaseDirectory + "/../../../../../stubs/";

		static string NewPath()
		{
			return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Dratavo.app");
		}

		static string UpdateUrl(string version)
		{
			// NewPath here only supplies a fresh temp folder; the returned URL is the parent of
			// Release/, ending in a slash, because UpdateManager appends the channel itself.
			var channel = Path.GetDirectoryName(NewPath()) + "/Release/";
			Directory.CreateDirectory(channel);
			File.WriteAllText(channel + "version.txt", version);
			Process.Start("tar", "-czf " + channel + "update.tar.gz -C " + Stubs + "sample/Dratavo.app .").WaitForExit();
			return new Uri(channel + "../").AbsoluteUri;
		}

		static string Check(string path, ReleaseTypes actual, params string[] urls)
		{
			var events = "";
			EventHandler<UpdateEventArgs> available = (s, e) => events += "available:" + e.NeedsUpdate;
			EventHandler<UpdateCompleteEventArgs> complete = (s, e) => events += " complete";
			UpdateManager.Instance.UpdateAvailable += available;
			UpdateManager.Instance.UpdateComplete += complete;
			UpdateManager.Instance.ExecutablePath = path;
			// Always requests the Release channel, so passing Beta as the installed channel forces
			// an update; Wait makes both events land before events is returned.
			UpdateManager.Instance.MacCheckForUpdatesAsync(Array.ConvertAll(urls, u => new Uri(u)), ReleaseTypes.Release, actual).Wait();
			return events;
		}

		static string Launch(string input, string args)
		{
			// The input is piped to the launcher's standard input to answer the alert prompt, and
			// 2>&1 brings Logger's ERROR lines into the captured output.
			var command = "echo " + input + " | PATH=" + Stubs + "bin:$PATH http_proxy=http://127.0.0.1:9 mono Dratavo.Launcher.Mac.exe " + args + " 2>&1";
			using (var process = Process.Start(new ProcessStartInfo("sh", "-c '" + command + "'") { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory }))
			{
				var output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				Assert.Equal(0, process.ExitCode);
				return output;
			}
		}

		[Fact]
		public void InstallsFromTheSecondUrlThenUpdatesOnlyForANewerVersionOrAnotherChannel()
		{
			var path = NewPath();
			var url = UpdateUrl("2.1.0");
			// The first URL fails, the second installs 2.1.0 into an empty path.
			Assert.Equal("available:True complete", Check(path, ReleaseTypes.Release, Missing, url));
			Assert.Contains("<string>2.1.0</string>", File.ReadAllText(path + "/Contents/Info.plist"));
			Assert.Equal(UpdateManager.Instance.UpdateProgressMaximum, UpdateManager.Instance.UpdateProgress);
			// Same version on the same channel: no update, so no completion event.
			Assert.Equal("available:False", Check(path, ReleaseTypes.Release, url));
			Assert.Equal("available:True complete", Check(path, ReleaseTypes.Release, UpdateUrl("2.2.0")));
			Assert.Equal("available:True complete", Check(path, ReleaseTypes.Beta, url));
		}

		[Fact]
		public void NoUrlAnsweringOrAFailedDownloadStillLetsTheLauncherGoOn()
		{
			Assert.Equal("available:False", Check(NewPath(), ReleaseTypes.Release, Missing));
			var url = UpdateUrl("2.1.0");
			// Without the package the download throws, yet the update still counts as attempted
			// and completes.
			File.Delete(new Uri(url + "Release/update.tar.gz").LocalPath);
			Assert.Equal("available:True complete", Check(NewPath(), ReleaseTypes.Release, url));
			Assert.StartsWith("Failed to update Dratavo", UpdateManager.Instance.UpdateMessage);
		}

		/// <summary>
		/// Keeps the last posted callback instead of running it, so the test decides when UI work
		/// happens.
		/// </summary>
		class UIContext : SynchronizationContext
		{
			public SendOrPostCallback Posted;

			public override void Post(SendOrPostCallback d, object state)
			{
				Posted = d;
			}
		}

		[Fact]
		public async Task AChangeOnAnotherThreadReachesTheControlOnTheUIContext()
		{
			var ui = new UIContext();
			AppHelper.UIContext = ui;
			BindingManager.Instance.DefaultBindingDispatcher = new BindingDispatcher();
			var label = new NSTextField();
			label.Bind(UpdateManager.Instance, o => o.UpdateStep).To(o => o.StringValue);
			await Task.Run(() => UpdateManager.Instance.UpdateStep = "Binding test");
			Assert.NotEqual("Binding test", label.StringValue);
			// Running the captured callback performs the deferred set, as the UI thread would.
			ui.Posted(null);
			Assert.Equal("Binding test", label.StringValue);
		}

		[Fact]
		public void InstallsWithProgressShownThenOpensDratavoTrayed()
		{
			var path = NewPath();
			// An empty answer and a reachable channel; /trayed must reach the opened app.
			var output = Launch("", "/url=" + UpdateUrl("2.1.0") + " /path=" + path + " /trayed");
			Assert.Contains("StepLabel: Downloading update", output);
			Assert.Contains("open -g " + path + " --args /trayed", output);
			Assert.Contains("Dratavo started with: /trayed", output);
		}

		[Fact]
		public void AsksToDownloadAgainWhenNothingIsInstalledAndNoServerAnswers()
		{
			// "No" answers the prompt shown when nothing is installed and no server answered.
			var output = Launch("No", "/url=" + Missing + " /path=" + NewPath());
			Assert.Contains("ERROR: Update server " + Missing + " did not answer.", output);
			Assert.Contains("This install of Dratavo has become corrupted", output);
			Assert.DoesNotContain("open -", output);
		}
	}
}
