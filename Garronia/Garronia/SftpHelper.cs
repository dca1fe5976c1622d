/*
 * Uploads local files to an SFTP server whose connection settings are held in one static field
 * shared by every caller. PrepareSftpInstance or SetSettings must run before UploadFile. Until
 * then, UploadFile returns an empty string instead of a link, and it does the same when the path
 * has no file name or the upload fails. Each upload opens its own connection and disconnects
 * afterwards.
 */
using Renci.SshNet;
using System;
using System.IO;

namespace Garronia
{
    public class SftpServerSettings
    {
        public string HostName { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Directory { get; set; }
    }

    public static class SftpHelper
    {
        private static int defaultPort = 22;
        private static string linkFormat = "sftp://{0}:{1}/{2}";

        /// <summary>
        /// Each call to SetSettings overwrites this reference, and every later upload uses it.
        /// </summary>
        private static SftpServerSettings SftpServerSettings;

        public static void SetSettings(SftpServerSettings settings)
        {
            SftpServerSettings = settings;
        }

        public static IOperationResult<SettingsHelper.TenantSettings> PrepareSftpInstance(SettingsHelper.TenantSettings tenantSettings)
        {
            // Missing SFTP settings leave any earlier settings in place; both branches report
            // success with the same tenantSettings.
            if (tenantSettings?.SftpSettings?.SftpServerSettings == null) return OperationResult.Success(tenantSettings);

            SetSettings(tenantSettings.SftpSettings.SftpServerSettings);

            return OperationResult.Success(tenantSettings);
        }

        public static string UploadFile(string filePath)
        {
            if (SftpServerSettings == null) return string.Empty;

            string fileName = Path.GetFileName(filePath);

            if (string.IsNullOrEmpty(fileName)) return string.Empty;

            // A fresh GUID prefix keeps uploads of same-named files from overwriting each other.
            fileName = Guid.NewGuid().ToString() + "_" + fileName;

            int port = SftpServerSettings.Port == 0 ? defaultPort : SftpServerSettings.Port;
            string destination = Path.Combine(SftpServerSettings.Directory, fileName).Replace("\\", "/");

            try
            {
                using (SftpClient client = new SftpClient(SftpServerSettings.HostName, port, SftpServerSettings.UserName, SftpServerSettings.Password))
                {
                    client.Connect();

                    using (Stream stream = File.OpenRead(filePath))
                    {
                        try
                        {
                            client.UploadFile(stream, destination);
                            client.Disconnect();

                            return string.Format(linkFormat, SftpServerSettings.HostName, port, destination);
                        }
                        catch
                        {
                            // A failed upload still disconnects and returns empty; the outer catch
                            // covers connect and file-open failures.
                            client.Disconnect();

                            return string.Empty;
                        }
                    }
                }
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
