using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [Guid("00063507-0000-0000-C000-000000000046")]
    [ComImport]
    public interface Account
    {
        [DispId(0x2001)]
        string DisplayName
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(0x2001)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(0x2002)]
        Recipient CurrentUser
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(0x2002)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
