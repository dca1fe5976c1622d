using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("0006300F-0000-0000-C000-000000000046")]
	public interface ExplorerEvents_10
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		[DispId(0xf007)]
		void SelectionChange();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		[DispId(0xf008)]
		void Close();
	}
}
