/*
 * Detection outcomes Skipped, NotFound and Found, fixed at 0, 1 and 2.
 */
namespace Garronia.Shared.Models.Enums
{
    public enum IdNumberDetectionStatus
    {
        Skipped = 0,
        NotFound = 1,
        Found = 2
    }
}
