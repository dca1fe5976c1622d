using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [Guid("0006310A-0000-0000-C000-000000000046")]
    [ComImport]
    public interface ExchangeUser
    {
        [DispId(0xFB18)]
        string PrimarySmtpAddress
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(0xFB18)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
}
