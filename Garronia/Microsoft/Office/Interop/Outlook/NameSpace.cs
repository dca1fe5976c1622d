using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [Guid("00063002-0000-0000-C000-000000000046")]
    [ComImport]
    public interface NameSpace
    {
        [DispId(0x2101)]
        Recipient CurrentUser
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(0x2101)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(0xFAD6)]
        Accounts Accounts
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(0xFAD6)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
