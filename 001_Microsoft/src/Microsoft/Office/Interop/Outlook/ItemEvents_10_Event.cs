using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	[ComEventInterface(typeof(ItemEvents_10), typeof(ItemEvents_10)), CompilerGenerated, TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ItemEvents_10_Event")]
	public interface ItemEvents_10_Event
	{
		event ItemEvents_10_WriteEventHandler Write;
	}
}
