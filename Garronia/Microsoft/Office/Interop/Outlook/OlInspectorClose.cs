using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop.Outlook
{
	public enum OlInspectorClose
	{
		olSave,
		olDiscard,
		olPromptForSave
	}
}
