/*
 * Archiving modes NotArchive, AskArchive and Archive, fixed at 0, 1 and 2.
 */
namespace Garronia.Shared.Models.Enums
{
    public enum AttachmentsArchivingMode
    {
        NotArchive = 0,
        AskArchive = 1,
        Archive = 2
    }
}
