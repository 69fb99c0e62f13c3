/*
 * Registers MainWindow as an NSWindow subclass that can be built from a native handle or decoded
 * from a nib.
 */
using System;

using MonoMac.Foundation;
using MonoMac.AppKit;

namespace Dratavo.Updater
{
	[Register("MainWindow")]
	public class MainWindow : NSWindow
	{
		public MainWindow (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		[Export ("initWithCoder:")]
		public MainWindow (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}

		private void ReleaseDesignerOutlets ()
		{
		}
	}
}
