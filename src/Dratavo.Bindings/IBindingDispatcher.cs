/*
 * Runs delegates for callers; of these members, Binding calls only BeginInvoke.
 */
using System;

namespace Dratavo.Bindings
{
	public interface IBindingDispatcher
	{
		T Invoke<T>(Func<T> actionToDispatch);

		void BeginInvoke(Action actionToDispatch);
	}
}
