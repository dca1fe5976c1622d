// Stand-in for the tenant server: a small HTTP server on 127.0.0.1 that answers the add-in's routes
// (tenant status and settings, audit, email-encryption keys) from its own tenants file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TenantServer
{
    public class Server : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _tenantsFile;
        private readonly string _dataFolder;
        private readonly object _lock = new object();

        /// <param name="prefix">For example http://127.0.0.1:8085/</param>
        /// <param name="tenantsFile">A JSON array of tenants: TenantKey, IsLicenseValid, LastChangedAt, Settings.</param>
        /// <param name="dataFolder">Where audit records and encryption keys are kept.</param>
        public Server(string prefix, string tenantsFile, string dataFolder)
        {
            _tenantsFile = tenantsFile;
            _dataFolder = dataFolder;
            Directory.CreateDirectory(dataFolder);
            _listener.Prefixes.Add(prefix);
        }

        public string AuditFile => Path.Combine(_dataFolder, "audit.jsonl");
        private string KeysFile => Path.Combine(_dataFolder, "keys.json");

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose() => _listener.Close();

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string body;
            lock (_lock)
            {
                try
                {
                    body = Route(context.Request);
                }
                catch (Exception ex)
                {
                    body = Error(ex.Message);
                }
            }
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private string Route(HttpListenerRequest request)
        {
            var path = request.Url.AbsolutePath.TrimEnd('/');
            var parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (request.HttpMethod == "GET" && parts.Length >= 2 && parts[0] == "tenant")
            {
                var tenant = FindTenant(parts[1]);
                if (tenant == null) return Error($"Unknown tenant key {parts[1]}");
                if (parts.Length == 3 && parts[2] == "status")
                    return new JObject
                    {
                        ["TenantKey"] = tenant["TenantKey"],
                        ["IsLicenseValid"] = tenant["IsLicenseValid"],
                        ["LastChangedAt"] = tenant["LastChangedAt"]
                    }.ToString();
                var settings = (JObject)(tenant["Settings"]?.DeepClone() ?? new JObject());
                settings["TenantKey"] = tenant["TenantKey"];
                settings["LastChangedAt"] = tenant["LastChangedAt"];
                return settings.ToString();
            }
            if (request.HttpMethod == "POST" && path == "/audit")
            {
                var record = JObject.Parse(ReadBody(request));
                File.AppendAllText(AuditFile, record.ToString(Formatting.None) + Environment.NewLine);
                return new JObject { ["Result"] = "stored" }.ToString();
            }
            if (request.HttpMethod == "POST" && path == "/emailencryption/key")
            {
                var info = JObject.Parse(ReadBody(request));
                var keys = ReadKeys();
                var lookupId = Guid.NewGuid().ToString();
                keys[lookupId] = info;
                File.WriteAllText(KeysFile, keys.ToString());
                return JsonConvert.SerializeObject(lookupId);
            }
            if (request.HttpMethod == "GET" && path == "/emailencryption/key")
            {
                var stored = ReadKeys()[request.QueryString["lookupid"] ?? string.Empty];
                var recipient = request.QueryString["recipientemailaddress"] ?? string.Empty;
                var listed = stored?["RecipientsAddresses"]?.Values<string>()
                    .Any(address => string.Equals(address.Trim(), recipient.Trim(), StringComparison.OrdinalIgnoreCase)) ?? false;
                return listed ? (string)stored["EncryptionKey"] : string.Empty;
            }
            return Error($"No route for {request.HttpMethod} {path}");
        }

        private JObject FindTenant(string key)
            => JArray.Parse(File.ReadAllText(_tenantsFile)).OfType<JObject>()
                .FirstOrDefault(t => Guid.TryParse(key, out var guid) && Guid.TryParse((string)t["TenantKey"], out var tenantKey) && guid == tenantKey);

        private JObject ReadKeys() => File.Exists(KeysFile) ? JObject.Parse(File.ReadAllText(KeysFile)) : new JObject();

        private static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                return reader.ReadToEnd();
        }

        private static string Error(string message) => new JObject { ["ErrorMessage"] = message }.ToString();
    }

    public static class Program
    {
        /// <summary>TenantServer.exe [prefix] [tenants file] [data folder]</summary>
        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8085/";
            var tenants = args.Length > 1 ? args[1] : "tenants.json";
            var data = args.Length > 2 ? args[2] : "server-data";
            using (var server = new Server(prefix, tenants, data))
            {
                server.Start();
                Console.WriteLine($"Tenant server listening on {prefix}");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
