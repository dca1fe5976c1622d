/*
 * SFTP connection settings, with the port kept as a string rather than a number.
 */
namespace Garronia.Shared.Models.Api
{
    public class SftpServerSettingsApi
    {
        public string Host { get; set; }
        public string Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Directory { get; set; }
    }
}
