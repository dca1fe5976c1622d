using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Garronia.Tests
{
    /// <summary>The tenant server stand-in on a free loopback port, and the add-in's registry values pointing at it.</summary>
    public sealed class TenantServerFixture : IDisposable
    {
        public static readonly Guid LicensedTenant = Guid.Parse("11111111-1111-1111-1111-111111111111");
        public static readonly Guid UnlicensedTenant = Guid.Parse("22222222-2222-2222-2222-222222222222");
        private const string RegistryPath = @"Software\Microsoft\Office\Outlook\Addins\GarroniaAddIn";

        public TenantServerFixture()
        {
            Folder = Path.Combine(Path.GetTempPath(), "garronia-tests-" + Guid.NewGuid().ToString("N"));
            DataFolder = Path.Combine(Folder, "addin");
            Directory.CreateDirectory(DataFolder);
            TenantsFile = Path.Combine(Folder, "tenants.json");
            WriteTenants(new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc), "Files.zip");

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Address = $"http://127.0.0.1:{port}";
            Server = new TenantServer.Server(Address + "/", TenantsFile, Path.Combine(Folder, "server"));
            Server.Start();
            SetRegistry(LicensedTenant, Address);

            Environment.SetEnvironmentVariable("JAEGER_AGENT_HOST", "127.0.0.1");
            Outlook = OutlookHost.Program.Start("alice@example.org", Path.Combine(Folder, "outbox"));
            new System.Threading.Thread(CloseDialogs) { IsBackground = true }.Start();
        }

        public OutlookHost.HostApplication Outlook { get; }

        /// <summary>Answers each message box as a user closing it would (Cancel), and counts them.</summary>
        public int DialogsClosed { get; private set; }

        private void CloseDialogs()
        {
            while (true)
            {
                System.Threading.Thread.Sleep(100);
                foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToArray())
                {
                    DialogsClosed++;
                    form.BeginInvoke(new Action(form.Close));
                }
            }
        }

        public string Folder { get; }
        public string DataFolder { get; }
        public string TenantsFile { get; }
        public string Address { get; }
        public TenantServer.Server Server { get; }

        public JObject Settings { get; } = new JObject
        {
            ["AttachmentsArchivingMode"] = "Archive",
            ["AttachmentsDeliveryTransportType"] = "Outlook",
            ["EmailEncryptionMode"] = "Encrypt",
            ["AuditFor"] = "All",
            ["SftpSettings"] = new JObject
            {
                ["ServerSettings"] = new JObject { ["Host"] = "127.0.0.1", ["Port"] = "22", ["Username"] = "u", ["Password"] = "p", ["Directory"] = "/" },
                ["EmailTemplateSettings"] = new JObject { ["UseEmailTemplate"] = false, ["EmailTemplateFormat"] = "text/plain" }
            }
        };

        public void WriteTenants(DateTime lastChangedAt, string archiveName)
        {
            Settings["ArchiveName"] = archiveName;
            File.WriteAllText(TenantsFile, new JArray
            {
                new JObject { ["TenantKey"] = LicensedTenant, ["IsLicenseValid"] = true, ["LastChangedAt"] = lastChangedAt, ["Settings"] = Settings },
                new JObject { ["TenantKey"] = UnlicensedTenant, ["IsLicenseValid"] = false, ["LastChangedAt"] = lastChangedAt, ["Settings"] = Settings }
            }.ToString());
        }

        public void SetRegistry(Guid tenantKey, string serverAddress)
        {
            using var key = Registry.CurrentUser.CreateSubKey(RegistryPath);
            key.SetValue("OrganizationApiKey", tenantKey.ToString());
            key.SetValue("DataFolderName", DataFolder);
            key.SetValue("ServerAddress", serverAddress);
        }

        public void Dispose()
        {
            Server.Dispose();
            Registry.CurrentUser.DeleteSubKeyTree(RegistryPath, false);
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<TenantServerFixture>
    {
    }
}
