using System;
using System.IO;
using System.Threading.Tasks;
using NLog;
using Xunit;

namespace Garronia.Tests
{
    [Collection("server")]
    public class ServerHelpersTests
    {
        private readonly TenantServerFixture _server;

        public ServerHelpersTests(TenantServerFixture server)
        {
            _server = server;
            _server.SetRegistry(TenantServerFixture.LicensedTenant, _server.Address);
        }

        private static string Describe<T>(IOperationResult<T> result)
            => result.Match(value => "ok", error => "error: " + error, exception => "exception: " + exception.Message);

        [Fact]
        public async Task LicenceIsCheckedOnTheTenantStatus()
        {
            var licensed = await LicenseHelper.GetTenantStatusAsync(TenantServerFixture.LicensedTenant);
            var status = licensed.Match(s => s, _ => null, _ => null);
            Assert.Equal(TenantServerFixture.LicensedTenant, status.TenantKey);
            Assert.Equal("ok", Describe(LicenseHelper.CheckLicense(status)));

            var unlicensed = (await LicenseHelper.GetTenantStatusAsync(TenantServerFixture.UnlicensedTenant)).Match(s => s, _ => null, _ => null);
            Assert.StartsWith("error:", Describe(LicenseHelper.CheckLicense(unlicensed)));

            var unknown = await LicenseHelper.GetTenantStatusAsync(Guid.NewGuid());
            Assert.StartsWith("error: Unknown tenant key", Describe(unknown));
            // The machine is online: the error stands.
            Assert.StartsWith("error:", Describe(LicenseHelper.GetPermissiveStatusIfOffline("down", Guid.NewGuid())));
        }

        [Fact]
        public async Task SettingsAreCachedThenRefreshedWhenTheTenantChanged()
        {
            var logger = LogManager.GetCurrentClassLogger();
            File.Delete(Path.Combine(_server.DataFolder, TenantServerFixture.LicensedTenant.ToString("N") + "-settings.json"));
            var first = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            _server.WriteTenants(first, "Files.zip");
            var status = new LicenseHelper.TenantStatus { TenantKey = TenantServerFixture.LicensedTenant, LastChangedAt = first, IsLicenseValid = true };

            var fetched = (await SettingsHelper.GetTenantSettingsAsync(status, logger)).Match(s => s, _ => null, _ => null);
            Assert.Equal("Files.zip", fetched.ArchiveName);
            Assert.Equal(Shared.Models.Enums.AuditFor.All, fetched.AuditFor);

            _server.WriteTenants(first.AddDays(1), "Newer");
            var cached = (await SettingsHelper.GetTenantSettingsAsync(status, logger)).Match(s => s, _ => null, _ => null);
            Assert.Equal("Files.zip", cached.ArchiveName);

            status.LastChangedAt = first.AddDays(1);
            var refreshed = (await SettingsHelper.GetTenantSettingsAsync(status, logger)).Match(s => s, _ => null, _ => null);
            Assert.Equal("Newer.zip", refreshed.ArchiveName);

            // A tenant without SFTP settings still gets its settings applied.
            var sftp = _server.Settings["SftpSettings"];
            _server.Settings.Remove("SftpSettings");
            try
            {
                _server.WriteTenants(first.AddDays(2), "NoSftp");
                status.LastChangedAt = first.AddDays(2);
                var withoutSftp = (await SettingsHelper.GetTenantSettingsAsync(status, logger)).Match(s => s, _ => null, _ => null);
                Assert.Equal("NoSftp.zip", withoutSftp.ArchiveName);
                Assert.Null(withoutSftp.SftpSettings);
            }
            finally
            {
                _server.Settings["SftpSettings"] = sftp;
            }
        }

        [Fact]
        public async Task EncryptedBodyIsDecryptedOnlyWithTheRecipientsKey()
        {
            var encrypted = EncryptionHelper.Encrypt("Secret body").Match(d => d, _ => null, _ => null);
            var lookup = (await EncryptionHelper.GetLookupId(encrypted.Key, new[] { "bob@example.org", " " })).Match(l => l, _ => null, _ => null);
            Assert.Equal(EncryptEmailMode.Encrypt, lookup.Mode);

            var key = (await EncryptionHelper.GetKey(lookup.LookupId, "Bob@Example.org")).Match(k => k, _ => null, _ => null);
            Assert.Equal("Secret body", EncryptionHelper.Decrypt(encrypted.EncryptedMessage, Convert.FromBase64String(key)).Match(t => t, e => e, e => e.Message));

            Assert.Equal(string.Empty, (await EncryptionHelper.GetKey(lookup.LookupId, "eve@example.org")).Match(k => k, e => e, e => e.Message));
        }

        [Fact]
        public async Task ErrorAuditRecordIsPostedOrStoredWhenTheServerIsDown()
        {
            await AuditHelper.SendOrStoreTenantErrorAuditRecordAsync(TenantServerFixture.LicensedTenant, "posted error");
            Assert.Contains("posted error", File.ReadAllText(_server.Server.AuditFile));

            _server.SetRegistry(TenantServerFixture.LicensedTenant, "http://127.0.0.1:1");
            var stored = (await AuditHelper.SendOrStoreTenantErrorAuditRecordAsync(TenantServerFixture.LicensedTenant, "stored error")).Match(p => p, _ => null, _ => null);
            Assert.StartsWith(_server.DataFolder, stored);
            Assert.Contains("stored error", File.ReadAllText(stored));
        }
    }
}
