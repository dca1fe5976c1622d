using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using DispIdAttribute = System.Runtime.InteropServices.DispIdAttribute;

namespace Microsoft.Office.Interop.Outlook
{
    [Guid("00063007-0000-0000-C000-000000000046")]
    [ComImport]
    public interface Attachment
	{
		[DispId(0x3704)]
		string FileName
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(0x3704)]
			get;
		}
        [DispId(0x3705)]
		OlAttachmentType Type
		{
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(0x3705)]
			get;
		}

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x69)]
		void Delete();
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(104)]
		void SaveAsFile([In, MarshalAs(UnmanagedType.BStr)] string Path);
	}
}
