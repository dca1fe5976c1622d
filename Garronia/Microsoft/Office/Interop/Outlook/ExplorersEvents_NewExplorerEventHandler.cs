using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;

namespace Microsoft.Office.Interop.Outlook
{
	public delegate void ExplorersEvents_NewExplorerEventHandler([In, MarshalAs(UnmanagedType.Interface)] Explorer Explorer);
}
