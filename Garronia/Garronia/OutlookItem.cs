using System.Text;
using Microsoft.Office.Interop.Outlook;

namespace Garronia
{
    /// <summary>The mail item that a reader selects, with its body in each format as text.</summary>
    public class OutlookItem
    {
        public OutlookItem(MailItem mailItem)
        {
            MailItem = mailItem;
        }

        public MailItem MailItem { get; }

        public string EntryID => MailItem.EntryID;

        public Attachments Attachments => MailItem.Attachments;

        public string Body
        {
            get => MailItem.Body;
            set => MailItem.Body = value;
        }

        public string HtmlBody
        {
            get => MailItem.HTMLBody;
            set => MailItem.HTMLBody = value;
        }

        public string RtfBody
        {
            get => MailItem.RTFBody is byte[] rtf ? Encoding.UTF8.GetString(rtf) : MailItem.RTFBody as string;
            set => MailItem.RTFBody = Encoding.UTF8.GetBytes(value ?? string.Empty);
        }
    }
}
