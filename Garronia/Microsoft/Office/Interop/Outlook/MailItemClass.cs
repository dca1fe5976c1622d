using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [Guid("00061033-0000-0000-C000-000000000046")]
    [ComImport, ClassInterface(ClassInterfaceType.None)]
    public class MailItemClass
    {
    }
}
