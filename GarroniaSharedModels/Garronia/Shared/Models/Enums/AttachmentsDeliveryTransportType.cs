/*
 * Delivery transports Outlook, Sftp and Gmail, fixed at 0, 1 and 2.
 */
namespace Garronia.Shared.Models.Enums
{
    public enum AttachmentsDeliveryTransportType
    {
        Outlook = 0,
        Sftp = 1,
        Gmail = 2
    }
}
