using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Outlook;

namespace Garronia
{
    internal partial class OutlookExplorer
    {
        public OutlookExplorer(Explorer explorer)
        {
            m_Window = explorer;
            items = new Dictionary<MailItem, string>();
            _tracer = Globals.ThisAddIn?.Tracer;

            var events = (ExplorerEvents_10_Event)explorer;
            events.SelectionChange += m_Window_SelectionChange;
            events.Close += () => Close?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Decrypts the body in place, and keeps the item from being saved with it.</summary>
        private async Task<IOperationResult<bool>> DecryptEmail(OutlookItem item, string currentAddress)
        {
            ((ItemEvents_10_Event)item.MailItem).Write += Mail_Write;
            return await MailHelper.DecryptEmailBody(item, currentAddress);
        }
    }
}
