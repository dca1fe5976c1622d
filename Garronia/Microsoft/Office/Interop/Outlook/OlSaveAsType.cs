using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop.Outlook
{
	public enum OlSaveAsType
	{
		olTXT,
		olRTF,
		olTemplate,
		olMSG,
		olDoc,
		olHTML,
		olVCard,
		olVCal,
		olICal,
		olMSGUnicode,
		olMHTML
	}
}
