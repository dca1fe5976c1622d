using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	[ComEventInterface(typeof(ApplicationEvents_11), typeof(ApplicationEvents_11))]
	public interface ApplicationEvents_11_Event
	{
		event ApplicationEvents_11_ItemSendEventHandler ItemSend;
	}
}
