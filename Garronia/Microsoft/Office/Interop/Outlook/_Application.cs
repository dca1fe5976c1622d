using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [Guid("00063001-0000-0000-C000-000000000046")]
    [ComImport]
    public interface _Application
    {
        [DispId(0xF000)]
        Application Application
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(0xF000)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(0xF00B)]
        NameSpace Session
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(0xF00B)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(0x0118)]
        Explorers Explorers
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(0x0118)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x010A)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object CreateItem([In] OlItemType ItemType);
    }
}
