/*
 * Groups SFTP server settings and email template settings in one object.
 */
namespace Garronia.Shared.Models.Api
{
    public class SftpSettingsApi
    {
        public SftpServerSettingsApi ServerSettings { get; set; }
        public EmailTemplateSettingsApi EmailTemplateSettings { get; set; }
    }
}
