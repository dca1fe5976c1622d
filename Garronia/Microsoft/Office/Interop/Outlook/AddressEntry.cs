using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [Guid("0006304B-0000-0000-C000-000000000046")]
    [ComImport]
    public interface AddressEntry
    {
        [DispId(0x3002)]
        string Type
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(0x3002)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(0x3002)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(0xFAFD)]
		PropertyAccessor PropertyAccessor {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(0xFAFD)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xFAF1)]
		[return: MarshalAs(UnmanagedType.Interface)]
		ExchangeUser GetExchangeUser();
    }
}
