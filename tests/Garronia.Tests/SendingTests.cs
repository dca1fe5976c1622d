using System;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json.Linq;
using OutlookHost;
using Xunit;

namespace Garronia.Tests
{
    [Collection("server")]
    public class SendingTests
    {
        private readonly TenantServerFixture _server;

        public SendingTests(TenantServerFixture server)
        {
            _server = server;
            _server.SetRegistry(TenantServerFixture.LicensedTenant, _server.Address);
            var settings = _server.Settings;
            settings["AttachmentsArchivingMode"] = "Archive";
            settings["AttachmentsDeliveryTransportType"] = "Outlook";
            settings["EmailEncryptionMode"] = "NotEncrypt";
            settings["AuditFor"] = "All";
            settings["UseExtensionFilter"] = true;
            settings["ExtensionFilterList"] = new JArray("txt");
            settings["UseBccEmail"] = true;
            settings["BccEmailAddresses"] = new JArray("records@example.org");
        }

        private HostMailItem Send(string subject, string body, params string[] attachments)
        {
            _server.WriteTenants(DateTime.UtcNow, "Files.zip");
            var mail = new HostMailItem(_server.Outlook, _server.Outlook.Session.Accounts.Cast<Account>().First()) { To = "bob@example.org", Subject = subject, Body = body };
            foreach (var name in attachments)
            {
                var path = Path.Combine(_server.Folder, name);
                File.WriteAllText(path, "content of " + name);
                mail.Attachments.Add(path, null, null, null);
            }
            Assert.True(_server.Outlook.Send(mail));
            return mail;
        }

        private HostMailItem SentWithSubject(string subject) => _server.Outlook.Sent.Last(m => m.Subject == subject);

        [Fact]
        public void IdNumberInBodyOrAttachmentAddsTheBccAddresses()
        {
            Assert.Equal("records@example.org", Send("id in body", "Patient 1234567890123").BCC);
            Assert.Equal("records@example.org", Send("id in attachment", "see file", "id-1234567890123.pdf").BCC);
            Assert.Null(Send("no id", "Nothing here 12345").BCC);
        }

        [Fact]
        public void AttachmentsAreZippedWithThePasswordSentToTheRecipients()
        {
            var mail = Send("zipped", "files", "a.txt", "b.pdf");

            Assert.Equal(new[] { "b.pdf", "Files.zip" }, mail.Attachments.Cast<HostAttachment>().Select(a => a.FileName).OrderBy(n => n));
            var passwordEmail = SentWithSubject("[zipped] password");
            Assert.Equal("bob@example.org", passwordEmail.To);

            var archive = mail.Attachments.Cast<HostAttachment>().Single(a => a.FileName == "Files.zip");
            using var zip = new ZipFile(new MemoryStream(archive.Content)) { Password = passwordEmail.Body };
            var entry = zip.GetEntry("a.txt");
            using var reader = new StreamReader(zip.GetInputStream(entry));
            Assert.Equal("content of a.txt", reader.ReadToEnd());
            Assert.Equal(1, zip.Count);
        }

        [Fact]
        public void WithSftpDeliveryTheArchiveIsUploadedAndTheLinkSent()
        {
            _server.Settings["AttachmentsDeliveryTransportType"] = "Sftp";
            _server.Settings["SftpSettings"]["ServerSettings"] = new JObject
            {
                ["Host"] = "127.0.0.1", ["Port"] = "2222", ["Username"] = "garronia", ["Password"] = "garronia-sftp", ["Directory"] = "upload"
            };
            try
            {
                var mail = Send("by sftp", "files", "c.txt");

                Assert.Empty(mail.Attachments.Cast<HostAttachment>());
                var linkEmail = SentWithSubject("[by sftp] SFTP link");
                var link = linkEmail.Body.Split('\n')[0].Replace("Link: ", "").Trim();
                Assert.StartsWith("sftp://127.0.0.1:2222/upload/", link);
                Assert.True(File.Exists(Path.Combine("/home/garronia/upload", Path.GetFileName(link))));
            }
            finally
            {
                _server.Settings["SftpSettings"]["ServerSettings"] = new JObject { ["Host"] = "127.0.0.1", ["Port"] = "22", ["Username"] = "u", ["Password"] = "p", ["Directory"] = "/" };
            }
        }

        [Fact]
        public void EncryptionReplacesTheBodyAndAttachesTheProtectedMessage()
        {
            _server.Settings["EmailEncryptionMode"] = "Encrypt";
            var mail = Send("encrypted", "Confidential text");

            Assert.Equal(MailHelper.BodyForEncryptedMessage, mail.Body);
            Assert.Equal(new[] { "message.pve", "settings.pvs" }, mail.Attachments.Cast<HostAttachment>().Select(a => a.FileName));
        }

        [Fact]
        public void AuditRecordFollowsAuditFor()
        {
            Send("audited plain", "text");
            _server.Settings["AuditFor"] = "WithAttachments";
            Send("unaudited plain", "text");
            Send("audited with file", "text", "d.txt");

            var audit = File.ReadAllText(_server.Server.AuditFile);
            Assert.Contains("\"Subject\":\"audited plain\"", audit);
            Assert.DoesNotContain("\"Subject\":\"unaudited plain\"", audit);
            Assert.Contains("\"Subject\":\"audited with file\"", audit);
        }
    }
}
