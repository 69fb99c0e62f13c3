/*
 * Update channels; UpdateManager uses the member name as a URL folder, such as Release/.
 */
namespace Dratavo.UpdaterCore
{
	public enum ReleaseTypes
	{
		Beta,
		Release
	}
}
