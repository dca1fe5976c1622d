// Stand-in for Outlook: mail files on the command line, and delivered mail in the outbox folder.
using System;
using System.IO;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;

namespace OutlookHost
{
    /// <summary>A mail as a JSON file: what the user composes, or what was delivered (with its attachments beside it).</summary>
    public class MailFile
    {
        public string Account { get; set; }
        public string To { get; set; }
        public string Cc { get; set; }
        public string Bcc { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public OlBodyFormat BodyFormat { get; set; } = OlBodyFormat.olFormatPlain;
        public string[] Attachments { get; set; } = new string[0];
        /// <summary>Ribbon checkboxes to click before sending, by label: "Mail Body", "Attachments".</summary>
        public string[] Click { get; set; } = new string[0];

        public static MailFile Read(string path) => JsonConvert.DeserializeObject<MailFile>(File.ReadAllText(path));

        public HostMailItem ToItem(HostApplication application, string baseFolder)
        {
            var item = new HostMailItem(application, new HostAccount(Account)) { To = To, CC = Cc, BCC = Bcc, Subject = Subject, BodyFormat = BodyFormat };
            switch (BodyFormat)
            {
                case OlBodyFormat.olFormatHTML: item.HTMLBody = Body; break;
                case OlBodyFormat.olFormatRichText: item.RTFBody = System.Text.Encoding.UTF8.GetBytes(Body ?? string.Empty); break;
                default: item.Body = Body; break;
            }
            foreach (var attachment in Attachments)
                item.Attachments.Add(Path.Combine(baseFolder, attachment), Type.Missing, Type.Missing, Type.Missing);
            return item;
        }

        /// <summary>The body in the item's own format, as the user sees it.</summary>
        public static string VisibleBody(HostMailItem item)
            => item.BodyFormat == OlBodyFormat.olFormatHTML ? item.HTMLBody
                : item.BodyFormat == OlBodyFormat.olFormatRichText ? new Garronia.OutlookItem(item).RtfBody
                : item.Body;

        public static string Deliver(HostMailItem item, string outboxFolder)
        {
            var folder = Path.Combine(outboxFolder, DateTime.UtcNow.ToString("HHmmss.fffffff") + "-" + Guid.NewGuid().ToString("N").Substring(0, 6));
            Directory.CreateDirectory(folder);
            var attachments = new System.Collections.Generic.List<string>();
            foreach (HostAttachment attachment in item.Attachments)
            {
                attachment.SaveAsFile(Path.Combine(folder, attachment.FileName));
                attachments.Add(attachment.FileName);
            }
            var mail = new MailFile
            {
                Account = item.SenderEmailAddress, To = item.To, Cc = item.CC, Bcc = item.BCC, Subject = item.Subject,
                BodyFormat = item.BodyFormat, Attachments = attachments.ToArray(),
                Body = VisibleBody(item)
            };
            var path = Path.Combine(folder, "mail.json");
            File.WriteAllText(path, JsonConvert.SerializeObject(mail, Formatting.Indented));
            return path;
        }
    }
}
