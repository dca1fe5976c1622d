using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Collections;

namespace Microsoft.Office.Interop.Outlook
{
    [Guid("0006300A-0000-0000-C000-000000000046")]
    [ComImport]
    public interface Explorers : IEnumerable, ExplorersEvents_Event
    {
    }
}
