/*
 * Routes binding value updates onto the UI context through AppHelper: Invoke waits for a result,
 * and BeginInvoke queues the update without waiting.
 */
using System;
using Dratavo.Bindings;

namespace Dratavo.Updater
{
	public class BindingDispatcher : IBindingDispatcher
	{
		public T Invoke<T>(Func<T> actionToDispatch)
		{
			return AppHelper.Invoke(actionToDispatch, "Dispatching a binding value update.");
		}

		public void BeginInvoke(Action actionToDispatch)
		{
			AppHelper.BeginInvoke(actionToDispatch, "Dispatching a binding value update.");
		}
	}
}
