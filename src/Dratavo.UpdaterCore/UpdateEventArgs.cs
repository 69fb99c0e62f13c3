/*
 * Event data for an update check; only the availability event carries a value.
 */
using System;

namespace Dratavo.UpdaterCore
{
	public class UpdateEventArgs : EventArgs
	{
		public bool NeedsUpdate { get; set; }
	}

	public class UpdateCompleteEventArgs : EventArgs
	{
	}
}
