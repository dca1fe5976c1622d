using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop.Outlook
{
	public enum OlBodyFormat
	{
		olFormatUnspecified,
		olFormatPlain,
		olFormatHTML,
		olFormatRichText
	}
}
