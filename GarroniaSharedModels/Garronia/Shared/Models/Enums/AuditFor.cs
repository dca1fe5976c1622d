/*
 * Audit scope values, with WithAttachments as 0 and All as 1.
 */
namespace Garronia.Shared.Models.Enums
{
    public enum AuditFor
    {
        WithAttachments = 0,
        All = 1
    }
}
