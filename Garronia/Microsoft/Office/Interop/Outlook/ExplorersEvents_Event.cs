using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	[ComEventInterface(typeof(ExplorersEvents), typeof(ExplorersEvents))]
	public interface ExplorersEvents_Event
	{
		event ExplorersEvents_NewExplorerEventHandler NewExplorer;
	}
}
