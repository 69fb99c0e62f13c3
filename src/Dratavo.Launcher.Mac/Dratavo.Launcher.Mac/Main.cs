/*
 * Starts the Mac updater. It reads command-line switches into static settings, captures the UI
 * context for binding updates and shows the progress window. It then checks for updates against a
 * primary and a backup URL. When no update is needed, or an update completes, it launches the
 * installed app with the open command and terminates.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Dratavo.Bindings;
using Dratavo.Logging;
using Dratavo.UpdaterCore;
using MonoMac.AppKit;
using MonoMac.Foundation;

namespace Dratavo.Updater
{
	class MainClass
	{
		static void Main(string[] args)
		{
			NSApplication.Init();
			// Args is set before NSApplication.Main runs, but DidFinishLaunching overwrites it
			// with the process arguments.
			AppDelegate.Args = args;
			NSApplication.Main(args);
		}		
	}
	
	[Register("AppDelegate")]
	public class AppDelegate : NSApplicationDelegate
	{
		#region Command Line Args
		public static string[] Args;
		public static Uri UpdaterUrl = new Uri("https://updates.example/osx/");
		public static Uri AlternateUpdaterUrl = new Uri("https://updates-backup.example/osx/");
		/// <summary>
		/// Both values are passed to the update check; /releasetype= sets the first and /actual=
		/// sets the second.
		/// </summary>
		public static ReleaseTypes ReleaseType = ReleaseTypes.Release;
		public static ReleaseTypes ActualReleaseType = ReleaseTypes.Release;
		public static string ApplicationPath = "/Applications/Dratavo.app"; 
		public static bool IsTrayed = false;
		public static bool ShowActivated = true;
		#endregion
		
		public static string ApplicationFolder
		{
			get {return Path.GetDirectoryName(ApplicationPath);}
		}
		
		MainWindowController mainWindowController;
		
		public AppDelegate()
		{
		}
		
		public override void DidFinishLaunching (MonoMac.Foundation.NSNotification notification)
		{
			//Command Line Arguments
			Args = NSProcessInfo.ProcessInfo.Arguments;
			// The first process argument is the executable itself, so it is dropped; with no
			// switches this leaves an empty array.
			Args = Args.Skip(1).ToArray();
			if(Args != null)
				UpdateManager.Instance.Log("Starting updater with args: " + string.Join(",",Args));
			else
				UpdateManager.Instance.Log("Starting updater without args...");
				
			foreach(var arg in Args)
			{
				//ReleaseType
				if(arg.ToLowerInvariant().StartsWith("/releasetype="))
				{
					var strReleaseType = arg.Remove(0, "/releasetype=".Length);
					// The prefix is matched case-insensitively, but Enum.Parse is case-sensitive
					// and throws for a name that is not a ReleaseTypes member.
					ReleaseType = (ReleaseTypes)Enum.Parse(typeof(ReleaseTypes), strReleaseType);
				}
				
				//Actual ReleaseType
				else if(arg.ToLowerInvariant().StartsWith("/actual="))
				{
					var strReleaseType = arg.Remove(0, "/actual=".Length);
					ActualReleaseType = (ReleaseTypes)Enum.Parse(typeof(ReleaseTypes), strReleaseType);
				}
				
				//UpdateUrl
				else if(arg.ToLowerInvariant().StartsWith("/url="))
				{
					var strUrl = arg.Remove(0, "/url=".Length);
					// Only the primary URL can be overridden; a malformed value is ignored, and
					// the backup URL is always kept.
					if(!string.IsNullOrEmpty(strUrl) && Uri.IsWellFormedUriString(strUrl, UriKind.Absolute))
					{
						UpdaterUrl = new Uri(strUrl);
					}
				}
				
				//Trayed
				else if(arg.ToLowerInvariant() == "/trayed")
				{
					UpdateManager.Instance.Log("Updater Mode: Trayed");
					IsTrayed = true;
				}
				
				//Activated
				else if(arg.ToLowerInvariant() == "/noactivate")
				{
					UpdateManager.Instance.Log("Updater Mode: No Activate");
					ShowActivated = false;
				}
				
				//Path
				else if(arg.ToLowerInvariant().StartsWith( "/path=" ) )
				{
					var path = arg.Remove(0, "/path=".Length);
					ApplicationPath = path;
				}
			}
			
			//Binding Context
			AppHelper.UIContext = SynchronizationContext.Current;
			// The context captured on the main thread must be in place before this dispatcher and
			// the window's bindings start dispatching through AppHelper.
			BindingManager.Instance.DefaultBindingDispatcher = new BindingDispatcher();
			
			//Show MainWindow
			mainWindowController = new MainWindowController();

			//Show
			UpdateManager.Instance.Log("Setting updater as key window.");
			// A trayed or /noactivate start still makes the window key but does not bring it to
			// the front.
			if (!IsTrayed && ShowActivated)
			{
				
				UpdateManager.Instance.Log("Forcing window in front.");
				mainWindowController.Window.MakeKeyAndOrderFront (this);
			}
			else
				mainWindowController.Window.MakeKeyWindow();
			UpdateManager.Instance.Log("DratavoUpdater(Mac) - " + DateTime.Now);
			
			//Hook Events
			UpdateManager.Instance.UpdateComplete += Instance_UpdateComplete;
			// Both handlers are attached before the check starts, so no result can arrive
			// unhandled.
			UpdateManager.Instance.UpdateAvailable += Instance_UpdateAvailable;
			UpdateManager.Instance.ExecutablePath = ApplicationPath;
			
			//asynchrnously check for updates
			UpdateManager.Instance.MacCheckForUpdatesAsync(new[] { UpdaterUrl, AlternateUpdaterUrl }, ReleaseType, ActualReleaseType);
		}
		
		/// <summary>
		/// When an update is needed nothing happens here; the launch waits for UpdateComplete
		/// instead.
		/// </summary>
		void Instance_UpdateAvailable (object sender, UpdateEventArgs e)
		{
			//no update, just launch the app
			if(!e.NeedsUpdate)
			{
				StartApp(ApplicationPath);
				CloseApp();
			}
		}
		
		private void CloseApp()
		{
			// Termination is marshalled onto the main thread so that it works whichever thread
			// raised the update event.
			base.InvokeOnMainThread(delegate {	NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication);	});
		}
		
		private void StartApp(string path)
		{
			try
			{
				// An .app bundle is a directory, so a missing one means a broken install. The user
				// is offered a download and nothing is launched, but the callers still close the
				// updater.
				if(!Directory.Exists(path))
				{
					base.InvokeOnMainThread(delegate
					{
						 var alert = new NSAlert()
							{
								MessageText = "This install of Dratavo has become corrupted. Would you like to download it again?",
								AlertStyle = NSAlertStyle.Critical,
							};
						alert.AddButton("Yes");
						alert.AddButton("No");
						
						var buttonClick = alert.RunModal();
						
						// 1000 is the AppKit return code for the first added button, here Yes.
						if (buttonClick == 1000)
						{
							//download
							System.Diagnostics.Process.Start("http://beta.example");

						}
						return;
					});
					
					return;
				}
					
			
				string openArgs = "-a";
				string appArgs = " --args ";
				// InvokeOnMainThread blocks until the delegate has run, so both argument strings
				// are final before the process starts.
				base.InvokeOnMainThread(delegate
				{
					// Plain -a brings the app forward; -g keeps it in the background when the
					// updater window is not key or the start is trayed.
					if(!mainWindowController.Window.IsKeyWindow) 
					{
						openArgs = "-g";
	                }
	                if (IsTrayed){
						openArgs = "-g";
						appArgs += "/trayed";
					}
				});
					
				UpdateManager.Instance.Log("Starting client with open args: " + openArgs + " and app args: " + appArgs);
				// The path is single-quoted, with each embedded quote written as '\''; everything
				// after --args is passed to the launched app.
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("open", openArgs +" '" + ApplicationPath.Replace("'", "'\\''") + "' " + appArgs ) { UseShellExecute = false });
			}
			catch(Exception ex)
			{
				UpdateManager.Instance.LogError(ex, "Failed to start app.");
			}
		}
		
		void Instance_UpdateComplete (object sender, UpdateCompleteEventArgs e)
		{
			StartApp(ApplicationPath);
			CloseApp();
		}
		
		public void InitializeBindingDispatcher(System.Action action)
		{
			AppHelper.Invoke(action);
		}
		
		/// <summary>
		/// A dock-icon reopen brings the updater window forward; returning false leaves AppKit
		/// nothing more to do.
		/// </summary>
		public override bool ApplicationShouldHandleReopen (NSApplication sender, bool hasVisibleWindows)
		{
			mainWindowController.Window.MakeKeyAndOrderFront (this);
			return false;
		}
	}
}
