/*
 * Looks up the newest version on an update channel across a list of servers and compares it with
 * the bundle's Info.plist version. If needed, it downloads a tar.gz and swaps it in for the
 * bundle. MacCheckForUpdatesAsync runs this on a pool thread and needs ExecutablePath set first.
 * Status and progress are published through properties set with SetField. UpdateAvailable fires
 * before any download, and UpdateComplete fires only after an update was attempted, whether or not
 * it succeeded.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Dratavo.Logging;
using Dratavo.Updater;

namespace Dratavo.UpdaterCore
{
	public class UpdateManager : BaseClass
	{
		#region Instance
		static readonly UpdateManager instance = new UpdateManager();

		public static UpdateManager Instance
		{
			get { return instance; }
		}

		UpdateManager()
		{
		}
		#endregion

		#region Properties
		string updateStep;
		public string UpdateStep
		{
			get { return updateStep; }
			set { SetField(ref updateStep, value, "UpdateStep"); }
		}

		string updateMessage;
		public string UpdateMessage
		{
			get { return updateMessage; }
			set { SetField(ref updateMessage, value, "UpdateMessage"); }
		}

		bool isProgressUnknown;
		public bool IsProgressUnknown
		{
			get { return isProgressUnknown; }
			set { SetField(ref isProgressUnknown, value, "IsProgressUnknown"); }
		}

		double updateProgressMaximum;
		public double UpdateProgressMaximum
		{
			get { return updateProgressMaximum; }
			set { SetField(ref updateProgressMaximum, value, "UpdateProgressMaximum"); }
		}

		double updateProgress;
		public double UpdateProgress
		{
			get { return updateProgress; }
			set { SetField(ref updateProgress, value, "UpdateProgress"); }
		}

		/// <summary>
		/// Folder of the app bundle: GetInstalledVersion reads Contents/Info.plist under it, and
		/// Install replaces it with the unpacked package.
		/// </summary>
		public string ExecutablePath { get; set; }
		#endregion

		#region Events
		public event EventHandler<UpdateEventArgs> UpdateAvailable;
		public event EventHandler<UpdateCompleteEventArgs> UpdateComplete;
		#endregion

		#region Logging
		public void Log(string message)
		{
			Console.WriteLine(message);
		}

		public void LogError(Exception ex, string message)
		{
			Logger.Error(ex, message);
		}
		#endregion

		#region Check For Updates
		public Task MacCheckForUpdatesAsync(Uri[] urls, ReleaseTypes releaseType, ReleaseTypes actualReleaseType)
		{
			return Task.Run(() => CheckForUpdates(urls, releaseType, actualReleaseType));
		}

		void CheckForUpdates(Uri[] urls, ReleaseTypes releaseType, ReleaseTypes actualReleaseType)
		{
			UpdateStep = "Checking for updates";
			IsProgressUnknown = true;
			Uri channelUrl = null;
			Version latestVersion = null;
			// Servers are tried in order, and the first whose version.txt parses as a Version
			// wins; any exception, including a malformed version string, moves on to the next URL.
			foreach (var url in urls)
			{
				try
				{
					Log("Checking for updates at " + url);
					channelUrl = new Uri(url, releaseType + "/");
					using (var client = new WebClient())
						latestVersion = new Version(client.DownloadString(new Uri(channelUrl, "version.txt")).Trim());
					break;
				}
				catch (Exception ex)
				{
					LogError(ex, "Update server " + url + " did not answer.");
				}
			}
			// Reached when every URL failed or the array was empty; UpdateComplete is not raised
			// on this path.
			if (latestVersion == null)
			{
				Log("No update server answered.");
				OnUpdateAvailable(false);
				return;
			}

			var installedVersion = GetInstalledVersion();
			// Version compares part by part, so 2.10.0 is newer than 2.9.0; a differing channel or
			// no readable installed version forces an update even at an equal number.
			var needsUpdate = installedVersion == null || latestVersion > installedVersion || releaseType != actualReleaseType;
			Log("Latest version: " + latestVersion + ", installed: " + installedVersion + ", needs update: " + needsUpdate);
			OnUpdateAvailable(needsUpdate);
			if (!needsUpdate)
				return;

			try
			{
				// Download and install failures are caught so UpdateComplete still fires; the
				// reason stays in UpdateMessage.
				Install(Download(new Uri(channelUrl, "update.tar.gz"), latestVersion));
			}
			catch (Exception ex)
			{
				LogError(ex, "Failed to update Dratavo.");
				UpdateMessage = "Failed to update Dratavo: " + ex.Message;
			}
			var handler = UpdateComplete;
			if (handler != null)
				handler(this, new UpdateCompleteEventArgs());
		}

		Version GetInstalledVersion()
		{
			// A missing file, a missing CFBundleVersion key or an unparsable value all give null,
			// which CheckForUpdates treats as nothing installed.
			var plist = Path.Combine(ExecutablePath, "Contents/Info.plist");
			if (!File.Exists(plist))
				return null;
			var match = Regex.Match(File.ReadAllText(plist), @"<key>CFBundleVersion</key>\s*<string>([^<]*)</string>");
			Version version;
			return match.Success && Version.TryParse(match.Groups[1].Value, out version) ? version : null;
		}

		void OnUpdateAvailable(bool needsUpdate)
		{
			var handler = UpdateAvailable;
			if (handler != null)
				handler(this, new UpdateEventArgs { NeedsUpdate = needsUpdate });
		}

		string Download(Uri packageUrl, Version version)
		{
			UpdateStep = "Downloading update";
			UpdateMessage = "Downloading Dratavo " + version;
			Log("Downloading " + packageUrl);
			var package = Path.GetTempFileName();
			using (var response = WebRequest.Create(packageUrl).GetResponse())
			using (var stream = response.GetResponseStream())
			using (var file = File.Create(package))
			{
				UpdateProgress = 0;
				// ContentLength is the size the server announced, or -1 when none; after a
				// complete download of an announced size, UpdateProgress equals it.
				UpdateProgressMaximum = response.ContentLength;
				IsProgressUnknown = false;
				var buffer = new byte[81920];
				int read;
				while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					file.Write(buffer, 0, read);
					UpdateProgress += read;
				}
			}
			return package;
		}

		void Install(string package)
		{
			UpdateStep = "Installing update";
			IsProgressUnknown = true;
			// Unpacking into a sibling folder first leaves the old bundle in place unless tar
			// succeeds; a leftover folder from an earlier run is deleted first.
			var folder = ExecutablePath + ".update";
			Log("Installing update at " + ExecutablePath);
			if (Directory.Exists(folder))
				Directory.Delete(folder, true);
			Directory.CreateDirectory(folder);
			var tar = Process.Start(new ProcessStartInfo("tar", "-xzf \"" + package + "\" -C \"" + folder + "\"") { UseShellExecute = false });
			tar.WaitForExit();
			// The package is deleted before the exit code is checked, so it is gone even when tar
			// failed.
			File.Delete(package);
			if (tar.ExitCode != 0)
				throw new IOException("tar failed with exit code " + tar.ExitCode + ".");
			// Directory.Move throws if the destination exists, so the old bundle is deleted first;
			// between the two calls, no bundle exists at ExecutablePath.
			if (Directory.Exists(ExecutablePath))
				Directory.Delete(ExecutablePath, true);
			Directory.Move(folder, ExecutablePath);
			Log("Update installed.");
		}
		#endregion
	}
}
