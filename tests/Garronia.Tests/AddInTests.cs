using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Garronia.Shared.Models.Enums;
using Microsoft.Office.Interop.Outlook;
using OutlookHost;
using Xunit;

namespace Garronia.Tests
{
    [Collection("server")]
    public class AddInTests
    {
        private readonly TenantServerFixture _server;

        public AddInTests(TenantServerFixture server)
        {
            _server = server;
            _server.SetRegistry(TenantServerFixture.LicensedTenant, _server.Address);
            _server.Settings["AttachmentsArchivingMode"] = "Archive";
            _server.Settings["EmailEncryptionMode"] = "AskEncrypt";
            _server.WriteTenants(DateTime.UtcNow, "Files.zip");
        }

        [Fact]
        public void StartupWiresTheRibbonTheExplorersAndTheSend()
        {
            Assert.Contains(Program.Factory.GetRibbonFactory().Ribbons, r => r is UserEncryptionAsk && r.RibbonType == "Microsoft.Outlook.Mail.Compose");
            var explorer = new HostExplorer(_server.Outlook);
            _server.Outlook.HostExplorers.Open(explorer);
            var item = new HostMailItem(_server.Outlook, null) { Body = "plain" };
            explorer.Select(item);
            Assert.Same(item, explorer.Selection[1]);

            // ItemSend is handled: a mail to a domain outside the white list is stopped.
            _server.Settings["UseDomainsWhiteList"] = true;
            _server.Settings["DomainsWhiteList"] = new Newtonsoft.Json.Linq.JArray("example.org");
            _server.WriteTenants(DateTime.UtcNow, "Files.zip");
            try
            {
                Assert.False(_server.Outlook.Send(new HostMailItem(_server.Outlook, _server.Outlook.Session.Accounts.Cast<Account>().First()) { To = "eve@elsewhere.net", Body = "x" }));
                // Outlook shows a contact by its display name: the check goes by the recipient's address.
                Assert.True(_server.Outlook.Send(new HostMailItem(_server.Outlook, _server.Outlook.Session.Accounts.Cast<Account>().First()) { To = "Bob Smith <bob@example.org>", Body = "x" }));
            }
            finally
            {
                _server.Settings.Remove("UseDomainsWhiteList");
                _server.Settings.Remove("DomainsWhiteList");
            }
        }

        [Fact]
        public void RibbonLoadSetsTheCheckboxesPerModeAndClicksSetTheFlags()
        {
            var ribbon = Program.LoadComposeRibbon();
            var attachments = Program.Checkbox(ribbon, "Attachments");
            var mailBody = Program.Checkbox(ribbon, "Mail Body");
            for (var waited = 0; waited < 5000 && attachments.Enabled; waited += 50) Thread.Sleep(50);

            Assert.True(attachments.Checked);
            Assert.False(attachments.Enabled);
            Assert.True(UserEncryptionAsk.UserChooseAttachments);
            Assert.True(mailBody.Checked);
            Assert.True(mailBody.Enabled);

            mailBody.PerformClick();
            Assert.False(UserEncryptionAsk.UserChooseMail);
            mailBody.PerformClick();
            Assert.True(UserEncryptionAsk.UserChooseMail);
        }

        [Fact]
        public void InactiveLicenceWarnsAndLeavesAnAuditRecord()
        {
            void LoadAndWaitForTheAudit(string error)
            {
                var dialogs = _server.DialogsClosed;
                Program.Factory.GetRibbonFactory().Ribbons.First().PerformLoad();
                string audit = null;
                for (var waited = 0; waited < 10000 && (audit == null || !audit.Contains(error)); waited += 100)
                {
                    Thread.Sleep(100);
                    audit = File.Exists(_server.Server.AuditFile) ? File.ReadAllText(_server.Server.AuditFile) : null;
                }
                Assert.Contains(error, audit);
                Assert.True(_server.DialogsClosed > dialogs);
            }

            _server.SetRegistry(TenantServerFixture.UnlicensedTenant, _server.Address);
            LoadAndWaitForTheAudit($"The licence of tenant {TenantServerFixture.UnlicensedTenant} is not valid.");

            // Without a tenant key the load warns and leaves a record too.
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\Outlook\Addins\GarroniaAddIn", true))
                key.DeleteValue("OrganizationApiKey");
            LoadAndWaitForTheAudit("The tenant key is not set.");
        }

        [Fact]
        public void RecipientSeesTheDecryptedBodyInItsFormatAndItIsNeverSaved()
        {
            _server.Settings["EmailEncryptionMode"] = "Encrypt";
            _server.WriteTenants(DateTime.UtcNow, "Files.zip");
            var account = _server.Outlook.Session.Accounts.Cast<Account>().First();
            var mail = new HostMailItem(_server.Outlook, account) { To = "bob@example.org", Subject = "s", BodyFormat = OlBodyFormat.olFormatHTML, HTMLBody = "<p>Secret</p>" };
            Assert.True(_server.Outlook.Send(mail));
            Assert.Equal(MailHelper.BodyForEncryptedMessage, mail.Body);
            Assert.DoesNotContain("Secret", mail.HTMLBody);

            var received = new HostMailItem(_server.Outlook, account) { EntryID = "received", BodyFormat = OlBodyFormat.olFormatHTML, HTMLBody = mail.HTMLBody };
            foreach (HostAttachment attachment in mail.Attachments)
            {
                var path = Path.Combine(_server.Folder, attachment.FileName);
                attachment.SaveAsFile(path);
                received.Attachments.Add(path, null, null, null);
            }
            var explorer = new HostExplorer(_server.Outlook);
            _server.Outlook.HostExplorers.Open(explorer);
            var user = _server.Outlook.HostSession.CurrentUser;
            _server.Outlook.HostSession.CurrentUser = new HostRecipient("bob@example.org");
            try
            {
                // Outlook raises SelectionChange on its UI thread, whose context runs posted work only once the thread is free.
                var ui = new Thread(() =>
                {
                    SynchronizationContext.SetSynchronizationContext(new System.Windows.Forms.WindowsFormsSynchronizationContext());
                    explorer.Select(received);
                });
                ui.SetApartmentState(ApartmentState.STA);
                ui.Start();
                Assert.True(ui.Join(TimeSpan.FromSeconds(20)), "Reading the mail froze the UI thread.");
            }
            finally
            {
                _server.Outlook.HostSession.CurrentUser = user;
            }

            Assert.Equal("Secret", received.HTMLBody);
            received.Save();
            Assert.False(received.Saved);
        }

        [Fact]
        public void SpansReachTheAgentOnThisMachine()
        {
            using var agent = new UdpClient(new IPEndPoint(IPAddress.Loopback, 6831));
            agent.Client.ReceiveTimeout = 5000;
            Program.Factory.GetRibbonFactory().Ribbons.First().PerformLoad();
            IPEndPoint from = null;
            var span = Encoding.UTF8.GetString(agent.Receive(ref from));
            Assert.Contains("Add-In::", span);
            Assert.Contains("garronia-add-in", span);
            // The load's last span ends after the settings cache is written: no load outlives the test.
            while (!span.Contains("Add-In::Handle-Tenant-Settings"))
                span = Encoding.UTF8.GetString(agent.Receive(ref from));
        }
    }
}
