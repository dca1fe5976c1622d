using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [Guid("00063005-0000-0000-C000-000000000046")]
    [ComImport]
    public interface Inspector
    {
    }
}
