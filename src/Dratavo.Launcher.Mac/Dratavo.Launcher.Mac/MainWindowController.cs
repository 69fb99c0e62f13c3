/*
 * Loads the MainWindow nib and, once its outlets are connected, binds the two labels and the
 * progress bar to UpdateManager's step, message and progress properties. This keeps the window
 * tracking the update.
 */
using System;

using MonoMac.Foundation;
using MonoMac.AppKit;
using Dratavo.Bindings;
using Dratavo.UpdaterCore;

namespace Dratavo.Updater
{
	[Register("MainWindowController")]
	public class MainWindowController : NSWindowController
	{
		#region Computed Properties
		public new MainWindow Window 
		{ 
			get { return (MainWindow)base.Window; } 
		}
		#endregion
		
		#region Constructors
		public MainWindowController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		[Export ("initWithCoder:")]
		public MainWindowController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		/// <summary>
		/// Loads the window from the nib named MainWindow.
		/// </summary>
		public MainWindowController () : base ("MainWindow")
		{
			Initialize ();
		}

		void Initialize ()
		{
		}
		#endregion

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			
			// Bindings are set up here because the outlets stay null until the nib has loaded.
			StepLabel.Bind(UpdateManager.Instance, o => o.UpdateStep)
				.To(o => o.StringValue);
			
			StatusLabel.Bind(UpdateManager.Instance, o => o.UpdateMessage)
				.To(o => o.StringValue);
			
			// Only the minimum is fixed here; the maximum, the current value and the indeterminate
			// state all come from bindings.
			UpdateProgress.MinValue = 0;
			UpdateProgress.Bind(UpdateManager.Instance, o => o.IsProgressUnknown)
				.To(o => o.Indeterminate);
			UpdateProgress.Bind(UpdateManager.Instance, o => o.UpdateProgressMaximum)
				.To(o=>o.MaxValue);
			UpdateProgress.Bind(UpdateManager.Instance, o=>o.UpdateProgress)
				.To(o=>o.DoubleValue);
		}

		#region Outlets
		[Outlet]
		NSTextField StatusLabel { get; set; }

		[Outlet]
		NSTextField StepLabel { get; set; }

		[Outlet]
		NSProgressIndicator UpdateProgress { get; set; }

		/// <summary>
		/// Disposes each connected outlet and clears it, skipping any outlet that was never
		/// connected.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (StatusLabel != null) {
				StatusLabel.Dispose ();
				StatusLabel = null;
			}

			if (UpdateProgress != null) {
				UpdateProgress.Dispose ();
				UpdateProgress = null;
			}

			if (StepLabel != null) {
				StepLabel.Dispose ();
				StepLabel = null;
			}
		}
		#endregion
	}
}
