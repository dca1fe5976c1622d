using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using DispIdAttribute = System.Runtime.InteropServices.DispIdAttribute;

namespace Microsoft.Office.Interop.Outlook
{
    [Guid("0006303C-0000-0000-C000-000000000046")]
    [ComImport]
    public interface Attachments : IEnumerable
	{
		[DispId(80)]
		int Count
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
			[DispId(80)]
			get;
		}

		[DispId(0)]
		Attachment this[[In, MarshalAs(UnmanagedType.Struct)] object Index]
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(0)]
			get;
		}

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x65)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Attachment Add([In, MarshalAs(UnmanagedType.Struct)] object Source, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Type, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Position, [In, Optional, MarshalAs(UnmanagedType.Struct)] object DisplayName);
	}
}
