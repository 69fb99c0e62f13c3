/*
 * Holds one process-wide instance whose DefaultBindingDispatcher, when set, runs Binding's change
 * updates instead of running them inline.
 */
namespace Dratavo.Bindings
{
	public class BindingManager
	{
		static readonly BindingManager instance = new BindingManager();

		public static BindingManager Instance
		{
			get { return instance; }
		}

		public IBindingDispatcher DefaultBindingDispatcher { get; set; }
	}
}
