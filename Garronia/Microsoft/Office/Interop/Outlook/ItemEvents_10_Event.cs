using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	[ComEventInterface(typeof(ItemEvents_10), typeof(ItemEvents_10))]
	public interface ItemEvents_10_Event
	{
		event ItemEvents_10_WriteEventHandler Write;
	}
}
