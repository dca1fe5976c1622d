/*
 * Template options. UseEmailTemplate is nullable, so unset differs from false, and the format is
 * held as a string.
 */
namespace Garronia.Shared.Models.Api
{
    public class EmailTemplateSettingsApi
    {
        public bool? UseEmailTemplate { get; set; }
        public string EmailTemplateFormat { get; set; }
        public string EmailSubjectTemplate { get; set; }
        public string EmailTemplate { get; set; }
    }
}
