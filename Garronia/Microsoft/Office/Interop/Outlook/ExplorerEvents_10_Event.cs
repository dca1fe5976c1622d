using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	[ComEventInterface(typeof(ExplorerEvents_10), typeof(ExplorerEvents_10))]
	public interface ExplorerEvents_10_Event
	{
		event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
		event ExplorerEvents_CloseEventHandler Close;
	}
}
