using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Collections;

namespace Microsoft.Office.Interop.Outlook
{
    [Guid("0006303B-0000-0000-C000-000000000046")]
    [ComImport, DefaultMember("Item")]
    public interface Recipients : IEnumerable
	{
		[DispId(126)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		bool ResolveAll();
	}
}
