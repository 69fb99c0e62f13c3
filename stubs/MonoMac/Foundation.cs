// Stand-in for MonoMac.Foundation (Cocoa needs macOS): the members that the launcher calls, and a .xib loader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using MonoMac.AppKit;

namespace MonoMac.Foundation
{
	public class RegisterAttribute : Attribute
	{
		public RegisterAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	public class ExportAttribute : Attribute
	{
		/// <summary>
		/// The selector is dropped in this stub, unlike MonoMac, whose attribute keeps it to expose
		/// the member to Objective-C.
		/// </summary>
		public ExportAttribute(string selector)
		{
		}
	}

	public class OutletAttribute : Attribute
	{
	}

	public class NSCoder : NSObject
	{
	}

	public class NSNotification : NSObject
	{
	}

	public class NSProcessInfo : NSObject
	{
		public static NSProcessInfo ProcessInfo
		{
			get { return new NSProcessInfo(); }
		}

		public string[] Arguments
		{
			get { return Environment.GetCommandLineArgs(); }
		}
	}

	public class NSObject : IDisposable
	{
		internal string OutletName;
		string shown;

		// The console is the screen: a line each time what an outlet shows changes.
		internal void Show(string what)
		{
			if (what == shown)
				return;
			shown = what;
			Console.WriteLine(OutletName + ": " + what);
		}

		public virtual void AwakeFromNib()
		{
		}

		public void InvokeOnMainThread(Action action)
		{
			NSApplication.MainLoop.Send(_ => action(), null);
		}

		/// <summary>
		/// Does nothing in this stub; MonoMac's NSObject releases its native object here.
		/// </summary>
		public void Dispose()
		{
		}
	}

	static class NibLoader
	{
		// Makes NAME.xib's objects (a customClass: the type that [Register] names), sets its outlets, calls AwakeFromNib.
		public static void Load(string name, NSObject owner)
		{
			var registered = Assembly.GetEntryAssembly().GetTypes().Concat(typeof(NSObject).Assembly.GetTypes())
				.Where(t => t.IsDefined(typeof(RegisterAttribute), false))
				.ToDictionary(t => ((RegisterAttribute)t.GetCustomAttributes(typeof(RegisterAttribute), false)[0]).Name);
			var elements = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".xib")).Descendants().ToList();
			var objects = new Dictionary<string, NSObject> { { "-2", owner } };
			foreach (var element in elements.Where(e => e.Attribute("id") != null && !e.Attribute("id").Value.StartsWith("-")))
			{
				var className = (string)element.Attribute("customClass") ?? "NS" + char.ToUpper(element.Name.LocalName[0]) + element.Name.LocalName.Substring(1);
				Type type;
				if (registered.TryGetValue(className, out type))
					objects[element.Attribute("id").Value] = (NSObject)Activator.CreateInstance(type, type.GetConstructor(Type.EmptyTypes) == null ? new object[] { IntPtr.Zero } : null);
			}
			foreach (var outlet in elements.Where(e => e.Name.LocalName == "outlet"))
			{
				var source = objects[outlet.Parent.Parent.Attribute("id").Value];
				var destination = objects[outlet.Attribute("destination").Value];
				destination.OutletName = outlet.Attribute("property").Value;
				source.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
					.First(p => p.CanWrite && string.Equals(p.Name, destination.OutletName, StringComparison.OrdinalIgnoreCase))
					.SetValue(source, destination, null);
			}
			foreach (var obj in objects.Values)
				obj.AwakeFromNib();
		}
	}
}
