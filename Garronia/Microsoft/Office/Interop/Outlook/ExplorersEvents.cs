using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("00063078-0000-0000-C000-000000000046")]
	public interface ExplorersEvents
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		[DispId(0xf001)]
		void NewExplorer([In, MarshalAs(UnmanagedType.Interface)] Explorer Explorer);
	}
}
