using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("0006302C-0000-0000-C000-000000000046")]
	public interface ApplicationEvents_11
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		[DispId(0xf002)]
		void ItemSend([In, MarshalAs(UnmanagedType.IDispatch)] object Item, [In, Out] ref bool Cancel);
	}
}
