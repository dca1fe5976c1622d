/*
 * Bundles a Base64-encoded file and its name with SFTP server settings.
 */
namespace Garronia.Shared.Models.Api
{
    public class SftpSendingFileApi
    {
        public SftpServerSettingsApi ServerSettings { get; set; }
        public string FileBase64 { get; set; }
        public string FileName { get; set; }
    }
}
