// Stand-in for MonoMac.AppKit (Cocoa needs macOS): the members that the launcher calls, over the console.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using MonoMac.Foundation;

namespace MonoMac.AppKit
{
	public class NSApplication : NSObject
	{
		internal static readonly MainLoop MainLoop = new MainLoop();
		public static readonly NSApplication SharedApplication = new NSApplication();

		public NSApplicationDelegate Delegate { get; set; }

		/// <summary>
		/// Does nothing in this stub, while MonoMac's Init sets up the Objective-C bridge before
		/// any Cocoa call.
		/// </summary>
		public static void Init()
		{
		}

		/// <summary>
		/// Reads Info.plist from the program folder and drains a queue of actions on this thread,
		/// where MonoMac's Main runs the Cocoa event loop.
		/// </summary>
		public static void Main(string[] args)
		{
			var plist = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Info.plist"));
			NibLoader.Load(Regex.Match(plist, @"<key>NSMainNibFile</key>\s*<string>([^<]*)</string>").Groups[1].Value, SharedApplication);
			MainLoop.Post(_ => SharedApplication.Delegate.DidFinishLaunching(null), null);
			MainLoop.Run();
		}

		public void Terminate(NSObject sender)
		{
			Environment.Exit(0);
		}
	}

	class MainLoop : SynchronizationContext
	{
		readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		Thread thread;

		public override void Post(SendOrPostCallback d, object state)
		{
			queue.Add(() => d(state));
		}

		public override void Send(SendOrPostCallback d, object state)
		{
			if (Thread.CurrentThread == thread)
			{
				d(state);
				return;
			}
			Exception error = null;
			var done = new ManualResetEventSlim();
			Post(_ =>
			{
				try
				{
					d(state);
				}
				catch (Exception ex)
				{
					error = ex;
				}
				done.Set();
			}, null);
			done.Wait();
			if (error != null)
				throw new TargetInvocationException(error);
		}

		public void Run()
		{
			thread = Thread.CurrentThread;
			SetSynchronizationContext(this);
			foreach (var action in queue.GetConsumingEnumerable())
				action();
		}
	}

	public class NSApplicationDelegate : NSObject
	{
		public virtual void DidFinishLaunching(NSNotification notification)
		{
		}

		public virtual bool ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows)
		{
			return false;
		}
	}

	public class NSWindowController : NSObject
	{
		/// <summary>
		/// The handle is ignored in this stub; in MonoMac this constructor wraps an existing native
		/// object.
		/// </summary>
		public NSWindowController(IntPtr handle)
		{
		}

		public NSWindowController(NSCoder coder)
		{
		}

		public NSWindowController(string windowNibName)
		{
			NibLoader.Load(windowNibName, this);
		}

		public NSWindow Window { get; set; }
	}

	[Register("NSWindow")]
	public class NSWindow : NSObject
	{
		bool isOnScreen;

		public NSWindow(IntPtr handle)
		{
		}

		public NSWindow(NSCoder coder)
		{
		}

		public bool IsKeyWindow { get; private set; }

		public void MakeKeyAndOrderFront(NSObject sender)
		{
			isOnScreen = true;
			MakeKeyWindow();
		}

		public void MakeKeyWindow()
		{
			IsKeyWindow = isOnScreen;
			if (isOnScreen)
				Show("in front, key window");
		}
	}

	[Register("NSTextField")]
	public class NSTextField : NSObject
	{
		string stringValue;

		public string StringValue
		{
			get { return stringValue; }
			set { stringValue = value; Show(value); }
		}
	}

	[Register("NSProgressIndicator")]
	public class NSProgressIndicator : NSObject
	{
		double doubleValue;
		bool indeterminate;

		public double MinValue { get; set; }

		public double MaxValue { get; set; }

		public double DoubleValue
		{
			get { return doubleValue; }
			set { doubleValue = value; ShowProgress(); }
		}

		public bool Indeterminate
		{
			get { return indeterminate; }
			set { indeterminate = value; ShowProgress(); }
		}

		void ShowProgress()
		{
			Show(indeterminate ? "busy" : doubleValue + " of " + MaxValue);
		}
	}

	public enum NSAlertStyle
	{
		Warning,
		Informational,
		Critical
	}

	public class NSAlert : NSObject
	{
		readonly List<string> buttons = new List<string>();

		public string MessageText { get; set; }

		public NSAlertStyle AlertStyle { get; set; }

		public void AddButton(string title)
		{
			buttons.Add(title);
		}

		// An answer that names no button stands for the last one.
		public int RunModal()
		{
			Console.WriteLine(AlertStyle + " alert: " + MessageText + " [" + string.Join("/", buttons) + "]");
			var answer = (Console.ReadLine() ?? "").Trim();
			var index = buttons.FindIndex(b => string.Equals(b, answer, StringComparison.OrdinalIgnoreCase));
			return 1000 + (index < 0 ? buttons.Count - 1 : index);
		}
	}
}
