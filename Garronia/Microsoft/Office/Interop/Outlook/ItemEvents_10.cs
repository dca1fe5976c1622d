using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("0006302B-0000-0000-C000-000000000046")]
	public interface ItemEvents_10
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		[DispId(0xf002)]
		void Write([In, Out] ref bool Cancel);
	}
}
