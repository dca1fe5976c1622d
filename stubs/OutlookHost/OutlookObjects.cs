// Stand-in for Outlook, the host program: the interop interfaces the add-in calls, implemented in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    public class HostPropertyAccessor : PropertyAccessor
    {
        private readonly string _smtpAddress;
        public HostPropertyAccessor(string smtpAddress) => _smtpAddress = smtpAddress;

        /// <summary>Answers the primary SMTP address properties (PR_SMTP_ADDRESS, 0x39FE).</summary>
        public object GetProperty(string SchemaName)
            => SchemaName.IndexOf("0x39FE", StringComparison.OrdinalIgnoreCase) >= 0 ? _smtpAddress : throw new ArgumentException("Unknown property " + SchemaName);
    }

    public class HostAddressEntry : AddressEntry
    {
        public HostAddressEntry(string address) => PropertyAccessor = new HostPropertyAccessor(address);
        public string Type { get; set; } = "SMTP";
        public PropertyAccessor PropertyAccessor { get; }
        public ExchangeUser GetExchangeUser() => null;
    }

    public class HostRecipient : Recipient
    {
        private static readonly Regex NamedEntry = new Regex(@"^(.*)<(.+)>\s*$");

        /// <summary>A recipient as typed: an address, or "Name &lt;address&gt;", which Outlook resolves and shows as Name.</summary>
        public HostRecipient(string entry)
        {
            var named = NamedEntry.Match(entry);
            Address = (named.Success ? named.Groups[2].Value : entry).Trim();
            Name = named.Success ? named.Groups[1].Value.Trim() : Address;
            AddressEntry = new HostAddressEntry(Address);
            PropertyAccessor = new HostPropertyAccessor(Address);
        }

        public string Address { get; }
        public AddressEntry AddressEntry { get; set; }
        public string Name { get; }
        public PropertyAccessor PropertyAccessor { get; }
    }

    public class HostRecipients : Recipients
    {
        private readonly HostMailItem _item;
        public HostRecipients(HostMailItem item) => _item = item;

        private IEnumerable<Recipient> All => _item.Entries
            .SelectMany(line => (line ?? string.Empty).Split(';'))
            .Where(address => address.Trim().Length > 0)
            .Select(address => new HostRecipient(address));

        public bool ResolveAll() => true;
        public IEnumerator GetEnumerator() => All.GetEnumerator();
    }

    public class HostAttachment : Attachment
    {
        private readonly HostAttachments _parent;

        public HostAttachment(HostAttachments parent, string fileName, byte[] content)
        {
            _parent = parent;
            FileName = fileName;
            Content = content;
        }

        public string FileName { get; }
        public byte[] Content { get; }
        public OlAttachmentType Type => OlAttachmentType.olByValue;
        public void Delete() => _parent.Items.Remove(this);
        public void SaveAsFile(string Path) => File.WriteAllBytes(Path, Content);
    }

    public class HostAttachments : Attachments
    {
        public List<HostAttachment> Items { get; } = new List<HostAttachment>();
        public int Count => Items.Count;
        public Attachment this[object Index] => Items[Convert.ToInt32(Index) - 1];

        public Attachment Add(object Source, object Type, object Position, object DisplayName)
        {
            var path = (string)Source;
            var attachment = new HostAttachment(this, Path.GetFileName(path), File.ReadAllBytes(path));
            Items.Add(attachment);
            return attachment;
        }

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    public class HostAccount : Account
    {
        public HostAccount(string address)
        {
            DisplayName = address;
            CurrentUser = new HostRecipient(address);
        }

        public string DisplayName { get; }
        public Recipient CurrentUser { get; }
    }

    public class HostAccounts : Accounts
    {
        public List<Account> Items { get; } = new List<Account>();
        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public class HostNameSpace : NameSpace
    {
        public Recipient CurrentUser { get; set; }
        public Accounts Accounts { get; } = new HostAccounts();
    }

    public class HostMailItem : MailItem
    {
        private readonly HostApplication _application;

        public HostMailItem(HostApplication application, Account account)
        {
            _application = application;
            SendUsingAccount = account;
            Recipients = new HostRecipients(this);
        }

        public string EntryID { get; set; }
        public string Subject { get; set; }
        private string _to, _cc, _bcc;

        /// <summary>As in Outlook, the address fields show each recipient's display name.</summary>
        public string To { get => Shown(_to); set => _to = value; }
        public string CC { get => Shown(_cc); set => _cc = value; }
        public string BCC { get => Shown(_bcc); set => _bcc = value; }
        internal string[] Entries => new[] { _to, _cc, _bcc };
        private static string Shown(string line) => line == null ? null : string.Join(";", line.Split(';').Select(entry => entry.Contains("<") ? new HostRecipient(entry).Name : entry));
        private string _body;
        private string _htmlBody;
        private object _rtfBody;

        /// <summary>As in Outlook: the plain-text view of the one body; setting it replaces the formatted body too.</summary>
        public string Body
        {
            get => _body;
            set
            {
                _body = value;
                if (BodyFormat == OlBodyFormat.olFormatHTML) _htmlBody = value;
                else if (BodyFormat == OlBodyFormat.olFormatRichText) _rtfBody = Encoding.UTF8.GetBytes(value ?? string.Empty);
            }
        }

        public string HTMLBody
        {
            get => _htmlBody;
            set
            {
                _htmlBody = value;
                BodyFormat = OlBodyFormat.olFormatHTML;
                _body = HtmlText(value);
            }
        }

        public object RTFBody
        {
            get => _rtfBody;
            set
            {
                _rtfBody = value;
                BodyFormat = OlBodyFormat.olFormatRichText;
                _body = RtfText(new Garronia.OutlookItem(this).RtfBody);
            }
        }

        public OlBodyFormat BodyFormat { get; set; } = OlBodyFormat.olFormatPlain;
        public string SenderEmailAddress => SendUsingAccount?.CurrentUser.Address;
        public string SenderEmailType => "SMTP";
        public Account SendUsingAccount { get; set; }
        public Recipients Recipients { get; }
        public Attachments Attachments { get; } = new HostAttachments();
        public bool Saved { get; private set; }

        public event ItemEvents_10_WriteEventHandler Write;

        /// <summary>Saves the item unless a Write handler cancels; gives it an EntryID on its first save.</summary>
        public void Save()
        {
            var cancel = false;
            Write?.Invoke(ref cancel);
            if (cancel) return;
            EntryID = EntryID ?? Guid.NewGuid().ToString("N");
            Saved = true;
        }

        /// <summary>The text of an HTML body: head and scripts dropped, tags gone, entities decoded.</summary>
        private static string HtmlText(string html)
        {
            if (html == null) return null;
            var text = Regex.Replace(html, @"<(head|script|style)\b.*?</\1\s*>", string.Empty, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<(br|/p|/div|/li|/tr|/h\d)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            return WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", string.Empty)).Trim();
        }

        /// <summary>The text of a rich-text body, as Windows Forms' RichTextBox reads it; a body that is not RTF is its own text.</summary>
        private static string RtfText(string rtf)
        {
            if (rtf == null || !rtf.TrimStart().StartsWith(@"{\rtf", StringComparison.Ordinal)) return rtf;
            using (var box = new System.Windows.Forms.RichTextBox())
            {
                box.Rtf = rtf;
                return box.Text.Trim();
            }
        }

        public void SaveAs(string Path, object Type) => File.WriteAllText(Path, Body);
        public void Send() => _application.Send(this);

        public void Close(OlInspectorClose SaveMode)
        {
            if (SaveMode == OlInspectorClose.olSave) Save();
        }
    }

    public class HostSelection : Selection
    {
        public List<object> Items { get; } = new List<object>();
        public int Count => Items.Count;
        public object this[object Index] => Items[Convert.ToInt32(Index) - 1];
    }

    public class HostExplorer : Explorer
    {
        public HostExplorer(HostApplication application) => Application = application;

        public Application Application { get; }
        public Selection Selection => HostSelection;
        public HostSelection HostSelection { get; } = new HostSelection();

        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
        public event ExplorerEvents_CloseEventHandler Close;

        /// <summary>What the user does by clicking an item in the list.</summary>
        public void Select(object item)
        {
            HostSelection.Items.Clear();
            HostSelection.Items.Add(item);
            SelectionChange?.Invoke();
        }

        public void CloseWindow() => Close?.Invoke();
    }

    public class HostExplorers : Explorers
    {
        public List<Explorer> Items { get; } = new List<Explorer>();

        public event ExplorersEvents_NewExplorerEventHandler NewExplorer;

        public void Open(Explorer explorer)
        {
            Items.Add(explorer);
            NewExplorer?.Invoke(explorer);
        }

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    /// <summary>The Outlook application: sends items through ItemSend and delivers them into the outbox.</summary>
    public class HostApplication : Application
    {
        public HostApplication(string currentUser, string outboxFolder)
        {
            OutboxFolder = outboxFolder;
            var account = new HostAccount(currentUser);
            ((HostAccounts)HostSession.Accounts).Items.Add(account);
            HostSession.CurrentUser = account.CurrentUser;
        }

        public string OutboxFolder { get; }
        public List<HostMailItem> Sent { get; } = new List<HostMailItem>();
        public HostNameSpace HostSession { get; } = new HostNameSpace();
        public HostExplorers HostExplorers { get; } = new HostExplorers();

        public Application Application => this;
        public NameSpace Session => HostSession;
        public Explorers Explorers => HostExplorers;

        public event ApplicationEvents_11_ItemSendEventHandler ItemSend;

        public object CreateItem(OlItemType ItemType)
            => ItemType == OlItemType.olMailItem ? new HostMailItem(this, HostSession.Accounts.Cast<Account>().First()) : throw new NotSupportedException(ItemType.ToString());

        /// <summary>Raises ItemSend; unless a handler cancels, delivers the item. Returns whether it was sent.</summary>
        public bool Send(HostMailItem item)
        {
            var cancel = false;
            ItemSend?.Invoke(item, ref cancel);
            if (cancel) return false;
            Sent.Add(item);
            if (OutboxFolder != null) MailFile.Deliver(item, OutboxFolder);
            return true;
        }
    }
}
