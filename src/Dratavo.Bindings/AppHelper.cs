using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Threading;
using Dratavo.Logging;
using Microsoft.Win32;


namespace Dratavo.Updater
{
	public static class AppHelper
	{	
		private const int InvokeTimeout = -1;
		private const int InvokeResultTimeout = -1;
		
		public static System.Threading.SynchronizationContext UIContext { get; set; }
		
		public static bool CheckAccess()
		{
			try
			{
				return (UIContext != null && UIContext == System.Threading.SynchronizationContext.Current);
			}
			catch(Exception ex)
			{
				Logger.Error(ex);
				return false;
			}
		}
		
		#region BeginInvoke
		public static void BeginInvoke(Action action, string message = null)
		{
			BeginInvoke(DispatcherPriority.Normal, action, message);
		}

		public static void BeginInvoke(DispatcherPriority priority, Action action, string message = null)
		{
			action = Wrap(action);
			try
			{
				var sc = UIContext;
				if(sc != null)
				{
					sc.Post(_ => action(), null);
				}
				#if DEBUG
				if(sc == null)
				System.Diagnostics.Debugger.Break();
				#endif
			}
			catch (Exception ex)
			{
				Logger.Error(ex, message);
			}
		}
		#endregion
		
		#region Invoke
		public static void Invoke(Action action, string message = null)
		{
			Invoke(DispatcherPriority.Send, action, message);
		}

		public static void Invoke(DispatcherPriority priority, Action action, string message = null)
		{
			try
			{
				var sc = UIContext;
				if(sc != null)
				{
					sc.Send(_ => Wrap(action)(), null);
				}
				#if DEBUG
				if(sc == null)
					System.Diagnostics.Debugger.Break();
				#endif
			}
			catch (Exception ex)
			{
				Logger.Error(ex, message);
			}
		}
		
		static Action Wrap(Action action)
		{
			return () =>
			{
				try
				{
					action();
				}
				catch (Exception ex)
				{
					Logger.Error(ex);
				}
			};
		}
		#endregion

		#region Invoke<T>
		public static T Invoke<T>(Func<T> func, string message = null)
		{
			return Invoke(DispatcherPriority.Send, func, message);			
		}

		public static T Invoke<T>(DispatcherPriority priority, Func<T> func, string message = null)
		{
			try
			{
				var sc = UIContext;
				if(sc != null)
				{
					T result = default(T);
					sc.Send(_ => result = Wrap<T>(func)(), null);
					return result;
				}
				#if DEBUG
				else
					System.Diagnostics.Debugger.Break();
				#endif
			}
			catch (Exception ex)
			{
				Logger.Error(ex, message);
			}
			return default(T);
		}
		
		static Func<T> Wrap<T>(Func<T> func)
		{
			return () =>
			{
				try
				{
					return func();
				}
				catch (Exception ex)
				{
					Logger.Error(ex);
					return default(T);
				}
			};
		}
		#endregion

		#region Helpers
		static object TryInvoke(string name, int timeout, DispatcherOperation op)
		{
			var result = op.Wait(TimeSpan.FromMilliseconds(timeout));

			if (result == DispatcherOperationStatus.Pending)
			{
				var timeoutTrace = new System.Diagnostics.StackTrace(2, true);
				Logger.Error(
					string.Format("{0} timeout after {1}ms", name, timeout), 
                    new { timeoutTrace });
				return null;
			}

			// force an exception if not processed
			op.Wait();

			return op.Result;
		}
		#endregion
	}
}
