using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop.Outlook
{
	[TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlImportance")]
	[CompilerGenerated]
	public enum OlImportance
	{
		olImportanceLow,
		olImportanceNormal,
		olImportanceHigh
	}
}
