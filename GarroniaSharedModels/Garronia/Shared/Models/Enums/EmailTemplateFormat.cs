/*
 * Template formats. Html is 0, so it is the enum's default value.
 */
namespace Garronia.Shared.Models.Enums
{
    public enum EmailTemplateFormat
    {
        Html = 0,
        Text = 1
    }
}
