using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [Guid("00063003-0000-0000-C000-000000000046")]
    [ComImport]
    public interface Explorer : ExplorerEvents_10_Event
    {
        [DispId(0xF000)]
        Application Application
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(0xF000)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(0x2204)]
        Selection Selection
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(0x2204)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
