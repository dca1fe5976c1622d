/*
 * Pairs an encryption key string with an array of recipient addresses.
 */
namespace Garronia.Shared.Models.Api
{
    public class EmailEncryptionInfoApi
    {
        public string EncryptionKey { get; set; }
        public string[] RecipientsAddresses { get; set; }
    }
}
